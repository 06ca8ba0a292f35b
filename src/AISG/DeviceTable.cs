/*
 * Keeps one active list of AISG devices plus one stored device table per bus mode, and moves
 * tables between them. Every transfer goes through a BinaryFormatter serialize/deserialize round
 * trip in memory. That round trip gives deep copies, so the active list, the stored tables and the
 * caller's lists never share Device objects. It also requires Device to be serializable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;
using System.IO;


namespace Swap_Configuration.AISG
{
   public static class DeviceTable
    {

        public static Object Mutex = new Object();
        public static enumAISGVersion DevicesBusMode;
        /// <summary>
        /// Working list for DevicesBusMode; getDevicesFromBusModeDeviceTables replaces the whole
        /// instance, so any reference taken earlier still points at the old list.
        /// </summary>
        public static IList<Device> Devices = new List<Device>();
        /// <summary>
        /// One snapshot per bus mode, each held as an independent copy made by
        /// BusModeDeviceTablesAdd.
        /// </summary>
        public static Dictionary<enumAISGVersion, IList<Device>> BusModeDeviceTables = new Dictionary<enumAISGVersion, IList<Device>>();


        /// <summary>
        /// Linear search of Devices on UniqueID with string equality; returns null when nothing
        /// matches, including when the list is empty.
        /// </summary>
        public static Device getDevice(String deviceID)
        {
            foreach (Device device in Devices)
            {
                if (deviceID == device.UniqueID)
                {
                    return device;
                }
            }
            return null;  
        }

        /// <summary>
        /// Finds the smallest address from 1 up that no device in Devices holds. For example, with
        /// addresses {1, 2, 4} the candidate rises 1→2→3, a full scan finds no 3, and 3 is
        /// returned.
        /// </summary>
        public static byte getNextAvailableAddress(String deviceID)
        {
            byte availablePosition = 1;
            bool bIsVacalPos = true;
            Device dev = DeviceTable.getDevice(deviceID);
            // A result of 0 means the ID is already registered; otherwise the candidate starts at
            // 1 and only grows.
            if (dev != null)
                return 0;

            do
            {
                bIsVacalPos = true;
                // The scan restarts after each increment because a device already passed may hold
                // the new candidate.
                foreach (var _device in Devices)
                {
                    if (_device.Address == availablePosition)
                    {
                        availablePosition++;
                        bIsVacalPos = false;
                        break;
                    }
                }
            } while (!bIsVacalPos);

            return availablePosition;
        }

        public static void getDevicesFromBusModeDeviceTables(enumAISGVersion busMode)
        {
            // With no stored table for this mode, the active list is emptied and DevicesBusMode
            // keeps its previous value.
            if (BusModeDeviceTables == null || BusModeDeviceTables.Count == 0 || !BusModeDeviceTables.ContainsKey(busMode))
            {
                Devices.Clear();
            }
            else
            {
                using (var ms = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();
                    // The round trip produces a deep copy, so editing the active devices leaves
                    // the stored table unchanged.
                    formatter.Serialize(ms, BusModeDeviceTables[busMode]);
                    ms.Position = 0;
                    Devices = formatter.Deserialize(ms) as List<Device>;

                    DevicesBusMode = busMode;
                }
            }
        }

        public static IList<Device> getListFromBusModeDeviceTablesDict(enumAISGVersion busMode)
        {
            if (BusModeDeviceTables == null || BusModeDeviceTables.Count == 0 || !BusModeDeviceTables.ContainsKey(busMode))
            {
                // Returns null, not an empty list, when no table exists for the mode.
                return null;
            }
            else
            {
                using (var ms = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(ms, BusModeDeviceTables[busMode]);
                    ms.Position = 0;
                    return formatter.Deserialize(ms) as List<Device>;
                }
            }
        }

        public static void BusModeDeviceTablesAdd(enumAISGVersion busMode, IList<Device> deviceTable)
        {
            // Adding a mode that already exists replaces its table instead of throwing from
            // Dictionary.Add.
            if (BusModeDeviceTables.ContainsKey(busMode))
            {
                BusModeDeviceTables.Remove(busMode);
            }
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                // A copy is stored, so later changes to the caller's list or its devices do not
                // reach the snapshot.
                formatter.Serialize(ms, deviceTable);
                ms.Position = 0;
                BusModeDeviceTables.Add(busMode, formatter.Deserialize(ms) as List<Device>);
            }
        }
    }
}
