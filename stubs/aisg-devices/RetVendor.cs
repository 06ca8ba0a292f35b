// Stand-in for the AISG devices of the bench tool: not a real device.
// The vendor procedure 0x90 of the stand-in tilt units. Request: prefix, sub-command, the motor
// number for the sub-commands that take one, then arguments. Reply: the first 2 bytes of the
// prefix, the sub-command, the motor number if one was sent, the return code, then data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AisgDevices
{
    internal sealed partial class RetDevice
    {
        private static readonly string[] TextPrefixes = { "000219", "001221", "2A E4", "2B 0D" };
        private static readonly byte[][] BytePrefixes =
        {
            new byte[] { 0x2A, 0xE4 }, new byte[] { 0x2B, 0x0D }, new byte[] { 0x06, 0x00 },
            new byte[] { 0x05, 0x05 }, new byte[] { (byte)'C', (byte)'C' }, new byte[] { (byte)'C', (byte)'E' },
        };

        /// <summary>Sub-commands followed by a motor number (the host's CommandNeedSubunitNr list).</summary>
        private static readonly HashSet<byte> MotorCommands = new HashSet<byte>
        {
            0x60, 0x61, 0xA2, 0xA3, 0xA4, 0xA5, 0xBC, 0xD0, 0xD1, 0xD2, 0xD3, 0xD4, 0xD5, 0xE3,
        };

        /// <summary>Factory writes: refused while factory mode is locked.</summary>
        private static readonly HashSet<byte> FactoryWrites = new HashSet<byte>
        {
            0xA1, 0xA3, 0xA5, 0xA6, 0xA8, 0xAB, 0xB0, 0xB1, 0xB5, 0xB6, 0xB8, 0xD9, 0x63, 0x64,
        };

        private byte[] header;
        private byte[] configRecords;
        private byte[] motorBoost = { 0x00 };
        private byte[] operationDate = new byte[0];
        private byte[] protocolMode;
        private string pcbSerial;
        private string productionDate = "2024-01-15";
        private bool jamRetries;
        private byte driveIndex = 1;
        private byte baudIndex;

        private void InitVendorState()
        {
            string model = "ANT-MODEL-1";
            byte mode = multi ? (byte)0x11 : (byte)0x01;
            header = Concat(new[] { (byte)antennas.Count, (byte)1 }, U16(528), Padded(model, 15),
                U16(400), U16(250), U16(600), U16(450), new byte[] { 1 });
            var rods = antennas.Select(a => a.Data[29]).ToArray();
            configRecords = Concat(new[] { (byte)0x01 }, Text(model),
                new[] { (byte)0x02, (byte)(2 + rods.Length), (byte)1, mode }, rods);
            protocolMode = new[] { (byte)1, mode, mode };
            pcbSerial = "PCB-" + UniqueId.Substring(UniqueId.Length - 6);
        }

        private static int PrefixLength(byte[] p)
        {
            foreach (string text in TextPrefixes)
                if (p.Length >= text.Length && Encoding.ASCII.GetString(p, 0, text.Length) == text)
                    return text.Length;
            foreach (byte[] prefix in BytePrefixes)
                if (p.Length >= 2 && p[0] == prefix[0] && p[1] == prefix[1])
                    return 2;
            return 0;
        }

        private EpResult Vendor(byte[] p)
        {
            int prefixLength = PrefixLength(p);
            if (prefixLength == 0 || p.Length <= prefixLength)
                return EpResult.Fast(Fail, ReasonUnknownProcedure);
            byte cmd = p[prefixLength];
            int i = prefixLength + 1;
            var head = new List<byte> { p[0], p[1], cmd };
            Antenna a = null;
            if (MotorCommands.Contains(cmd))
            {
                if (i >= p.Length)
                    return EpResult.Fast(Refuse(head.ToArray(), ReasonUnsupportedValue));
                byte motor = p[i++];
                head.Add(motor);
                int n = motor == 0 && !multi ? 1 : motor;
                if (n < 1 || n > antennas.Count)
                    return EpResult.Fast(Refuse(head.ToArray(), ReasonOutOfRange));
                a = antennas[n - 1];
            }
            byte[] h = head.ToArray();
            byte[] args = p.Skip(i).ToArray();
            if (FactoryWrites.Contains(cmd) && !factoryUnlocked)
                return EpResult.Fast(Refuse(h, ReasonUnsupportedProcedure));
            return VendorCommand(cmd, a, args, h);
        }

        private static byte[] Reply(byte[] head, params byte[][] data)
        {
            return Concat(head, new[] { Ok }, Concat(data));
        }

        private static byte[] Refuse(byte[] head, byte reason)
        {
            return Concat(head, new[] { Fail, reason });
        }

        private static EpResult Done(byte[] head, params byte[][] data)
        {
            return EpResult.Fast(Reply(head, data));
        }

        private static EpResult Refused(byte[] head, byte reason)
        {
            return EpResult.Fast(Refuse(head, reason));
        }

        private static EpResult LongOp(byte[] head, Func<byte[]> complete)
        {
            return EpResult.Long(complete, Refuse(head, ReasonBusy));
        }

        private EpResult VendorCommand(byte cmd, Antenna a, byte[] args, byte[] h)
        {
            Antenna first = antennas[0];
            switch (cmd)
            {
                case 0x40: // unlock factory mode
                    factoryUnlocked = true;
                    return Done(h);
                case 0x41: // lock factory mode
                    factoryUnlocked = false;
                    return Done(h);
                case 0x90: // baud rate index 0/1/2; the port itself stays as it is
                    if (args.Length != 1 || args[0] > 2)
                        return Refused(h, ReasonOutOfRange);
                    baudIndex = args[0];
                    options.Log(UniqueId + ": baud rate index " + baudIndex);
                    return Done(h);
                case 0x60: // life counters
                    return Done(h, U32(a.LifeMoves), U16(a.LifeCalibrations), U16(0), U16(0), U16(1), U16(0),
                        U16(jamRetries ? 3 : 0));
                case 0x61: // performance counters
                    int hours = (int)((DateTime.UtcNow - a.PerfSince).TotalHours * 100);
                    return Done(h, U16(a.PerfMoves), U16(0), U16(0), U16(0), U16(0), U16(0), U16(0),
                        U16(a.PerfClockwise), U16(0), U16(hours), U16(a.PerfMoves * 2), U16(0), U16(a.PerfClockwise * 2));
                case 0x63: // life counters init
                    antennas.ForEach(x => { x.LifeMoves = 0; x.LifeCalibrations = 0; });
                    return Done(h);
                case 0x64: // performance (temperature) counters init
                    antennas.ForEach(x => { x.PerfMoves = 0; x.PerfClockwise = 0; x.PerfSince = DateTime.UtcNow; });
                    return Done(h);
                case 0xA0: // device header
                    return Done(h, header);
                case 0xA1: // write device header
                    if (args.Length == 0)
                        return Refused(h, ReasonUnsupportedValue);
                    header = args;
                    return Done(h);
                case 0xA2: // antenna data; the tilt limits are the antenna's current ones
                    byte[] data = (byte[])a.Data.Clone();
                    if (data.Length >= 9)
                        Array.Copy(Concat(U16(a.MinTilt), U16(a.MaxTilt)), 0, data, 5, 4);
                    return Done(h, data);
                case 0xA3: // write antenna data; bytes 5..8 set the tilt limits
                    if (args.Length < 9 || S16(args, 5) > S16(args, 7))
                        return Refused(h, ReasonUnsupportedValue);
                    a.Data = args;
                    a.MinTilt = S16(args, 5);
                    a.MaxTilt = S16(args, 7);
                    return Done(h);
                case 0xA4: // antenna table: (tilt, position) pairs
                    return Done(h, a.Table ?? TablePoints(a, false));
                case 0xA5: // write antenna table
                    if (args.Length == 0 || args.Length % 4 != 0)
                        return Refused(h, ReasonUnsupportedValue);
                    a.Table = args;
                    return Done(h);
                case 0xA6: // reset calibration of every motor
                    antennas.ForEach(x => x.Calibrated = false);
                    return Done(h);
                case 0xA7: // motor boost
                    return Done(h, motorBoost);
                case 0xA8: // write motor boost
                    motorBoost = args;
                    return Done(h);
                case 0xA9: // cRET config: n, then (band, rod ID, array ID 2 chars) per antenna
                    var config = new List<byte> { (byte)antennas.Count };
                    foreach (Antenna x in antennas)
                        config.AddRange(new[] { DataByte(x, 9, 1), DataByte(x, 29, (byte)'A'), DataByte(x, 27, (byte)'R'), DataByte(x, 28, (byte)'1') });
                    return Done(h, config.ToArray());
                case 0xAA: // antenna config data: the records of the last 0xAB write
                    return Done(h, configRecords);
                case 0xAB: // write antenna config data: "CASM" 0xFA, then records
                    byte[] records = ParseConfig(args);
                    if (records == null)
                        return Refused(h, ReasonUnsupportedValue);
                    configRecords = records;
                    return Done(h);
                case 0xB0: // initialize operational date
                    operationDate = args;
                    return Done(h);
                case 0xB1: // AISG serial number (reported by GetInformation)
                    serial = ParseText(args);
                    options.Log(UniqueId + ": AISG serial number " + serial);
                    return Done(h);
                case 0xB4: // PCB serial number
                    return Done(h, Text(pcbSerial));
                case 0xB5: // write PCB serial number
                    pcbSerial = ParseText(args);
                    return Done(h);
                case 0xB6: // write production date
                    productionDate = ParseText(args);
                    return Done(h);
                case 0xB7: // software version and production date
                    return Done(h, Text("1.00"), Text(productionDate));
                case 0xB8: // write protocol mode: port, port-1 mode, port-2 mode
                    if (args.Length != 3)
                        return Refused(h, ReasonUnsupportedValue);
                    protocolMode = args;
                    return Done(h);
                case 0xBA: // protocol mode
                    return Done(h, protocolMode);
                case 0xBB: // jam retries on/off
                    if (args.Length < 1)
                        return Refused(h, ReasonUnsupportedValue);
                    jamRetries = args[0] != 0;
                    return Done(h);
                case 0xBC: // set tilt to target: index speed, drive speed, target tilt
                    if (args.Length < 4)
                        return Refused(h, ReasonUnsupportedValue);
                    int targetTilt = args[2] | (args[3] << 8);
                    if (targetTilt < a.MinTilt || targetTilt > a.MaxTilt)
                        return Refused(h, ReasonOutOfRange);
                    return MoveToPosition(a, a.PositionOf(targetTilt), h);
                case 0xD0: // start calibration
                    return LongOp(h, () => { CalibrateNow(a); return Reply(h); });
                case 0xD1: // calibration table: (position, tilt) pairs
                    return Done(h, TablePoints(a, true));
                case 0xD3: // physical position
                    return Done(h, U16(a.Position));
                case 0xD4: // set position: target counts
                    if (args.Length < 2)
                        return Refused(h, ReasonUnsupportedValue);
                    return MoveToPosition(a, args[0] | (args[1] << 8), h);
                case 0xD5: // find physical range: runs to both ends and back
                    return LongOp(h, () => Reply(h, U16(a.Retracted), U16(a.Extended)));
                case 0xD6: // run motor
                case 0xDD: // accelerometer mount calibration
                    return LongOp(h, () => Reply(h));
                case 0xD7: // encoder calibration: the present positions become the zero readings
                    antennas.ForEach(x => x.EncoderZero = x.Position);
                    return Done(h);
                case 0xD8: // drive index
                    return Done(h, new[] { driveIndex });
                case 0xD9: // write drive index
                    if (args.Length != 1)
                        return Refused(h, ReasonUnsupportedValue);
                    driveIndex = args[0];
                    return Done(h);
                case 0xDA: // accelerometer ping
                    return Done(h);
                case 0xE0: // telemetry: temperature/100, voltages in mV, current/10000 A, protocol text
                    return Done(h, U16(2350), U16(24000), U16(12000), U16(Moving ? 3500 : 450),
                        Encoding.ASCII.GetBytes(multi ? "AISG2.0 MRET" : "AISG2.0 SRET"));
                case 0xE1: // temperature in hundredths of a degree
                    return Done(h, U16(2350));
                case 0xE3: // position state
                    return Done(h, U16(a.Tilt), U16(a.StoredTilt), U16(a.Position), U16(a.Retracted),
                        U16(a.Extended), U16(a.Extended - a.Retracted), new[] { release });
                case 0xE4: // encoder statistics: absolute, relative, zero, direction, status (0 = OK)
                    return Done(h, U16(first.Position), U16(first.Position - first.EncoderZero), U16(first.EncoderZero), U16(0), U16(0));
                case 0xE8: // position sensing: one byte, tilt, roll, azimuth (tenths), x, y, z
                    return Done(h, new byte[] { 1 }, U16(first.Tilt), U16(0), U16(0), U16(0), U16(0), U16(1000));
                default:
                    return Refused(h, ReasonUnknownProcedure);
            }
        }

        private EpResult MoveToPosition(Antenna a, int target, byte[] h)
        {
            if (target < a.Retracted || target > a.Extended)
                return Refused(h, ReasonOutOfRange);
            return LongOp(h, () =>
            {
                a.MoveToPosition(target, a.TiltOf(target));
                options.Log(UniqueId + ": motor " + a.Number + " position " + target);
                return Reply(h);
            });
        }

        /// <summary>Eleven points over the tilt range, as (tilt, position) or (position, tilt) pairs.</summary>
        private static byte[] TablePoints(Antenna a, bool positionFirst)
        {
            var table = new List<byte>();
            for (int i = 0; i <= 10; i++)
            {
                int tilt = a.MinTilt + (a.MaxTilt - a.MinTilt) * i / 10;
                byte[] t = U16(tilt), pos = U16(a.PositionOf(tilt));
                table.AddRange(positionFirst ? Concat(pos, t) : Concat(t, pos));
            }
            return table.ToArray();
        }

        private static byte DataByte(Antenna a, int index, byte fallback)
        {
            return index < a.Data.Length ? a.Data[index] : fallback;
        }

        /// <summary>
        /// The 0xAB payload: "CASM", 0xFA, then records 0x01 (length, model text) and 0x02
        /// (length, port, mode, rod IDs). Returns the records, or null when malformed.
        /// </summary>
        private static byte[] ParseConfig(byte[] p)
        {
            if (p.Length < 7 || Encoding.ASCII.GetString(p, 0, 4) != "CASM" || p[4] != 0xFA)
                return null;
            int i = 5;
            while (i < p.Length)
            {
                if ((p[i] != 0x01 && p[i] != 0x02) || i + 1 >= p.Length)
                    return null;
                int length = p[i + 1];
                if ((p[i] == 0x02 && length < 2) || i + 2 + length > p.Length)
                    return null;
                i += 2 + length;
            }
            return p.Skip(5).ToArray();
        }

        /// <summary>Text sent as [length][chars], as [length][chars][0], or as bare characters.</summary>
        private static string ParseText(byte[] p)
        {
            if (p.Length >= 1 && (p[0] == p.Length - 1 || (p[0] == p.Length - 2 && p[p.Length - 1] == 0)))
                return Encoding.ASCII.GetString(p, 1, p[0]);
            return Encoding.ASCII.GetString(p).TrimEnd('\0');
        }

        private static byte[] U32(uint v)
        {
            return BitConverter.GetBytes(v);
        }
    }
}
