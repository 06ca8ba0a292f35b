/*
 * Serializable record of a device's header values: Antenna_Model, MotoNum and AISG_Connector_Num,
 * the drive and index power levels in normal and boost form, Boost_Temperature, Protocal_Mode and
 * PositionSensing. Every property is a plain get/set over its private field with no checks, so
 * callers fill the record directly, and Clear puts it back to its starting values.
 */
using System;

namespace Swap_Configuration
{
    [Serializable]
    public class DeviceHeader
    {
        private string _antenna_Model;
        private int _motoNum;
        private int _aisg_Connector_Num;
        private int _drive_Moto_Power_Level;
        private int _index_Moto_Power_Level;
        private string _protocal_Mode;
        private float _boost_Temperature;
        private int _drive_Moto_Boost_Power_Level;
        private int _index_Moto_Boost_Power_Level;
        private int _positionSensing;


        public string Antenna_Model { get { return _antenna_Model; } set { _antenna_Model = value; } }
        public int MotoNum { get { return _motoNum; } set { _motoNum = value; } }
        public int AISG_Connector_Num { get { return _aisg_Connector_Num; } set { _aisg_Connector_Num = value; } }
        public int Drive_Moto_Power_Level { get { return _drive_Moto_Power_Level; } set { _drive_Moto_Power_Level = value; } }
        public int Index_Moto_Power_Level { get { return _index_Moto_Power_Level; } set { _index_Moto_Power_Level = value; } }
        public string Protocal_Mode { get { return _protocal_Mode; } set { _protocal_Mode = value; } }

        public float Boost_Temperature { get { return _boost_Temperature; } set { _boost_Temperature = value; } }
        public int Drive_Moto_Boost_Power_Level { get { return _drive_Moto_Boost_Power_Level; } set { _drive_Moto_Boost_Power_Level = value; } }
        public int Index_Moto_Boost_Power_Level { get { return _index_Moto_Boost_Power_Level; } set { _index_Moto_Boost_Power_Level = value; } }
        public int PositionSensing { get { return _positionSensing; } set { _positionSensing = value; } }
        

        /// <summary>
        /// Clear sets the power levels, Boost_Temperature and PositionSensing to -999 and the two
        /// counts to 0. A cleared header can therefore be told apart from one holding zero power
        /// levels or a zero temperature. Antenna_Model becomes "Unknown" and Protocal_Mode becomes
        /// empty.
        /// </summary>
        public void Clear()
        {
            this.Antenna_Model = "Unknown";
            this.MotoNum = 0;
            this.AISG_Connector_Num = 0;
            this.Drive_Moto_Power_Level = -999;
            this.Index_Moto_Power_Level = -999;
            this.Protocal_Mode = string.Empty;


            this.Boost_Temperature = -999;
            this.Drive_Moto_Boost_Power_Level = -999;
            this.Index_Moto_Boost_Power_Level = -999;
           
            // This int property shares its name with the PositionSensing class but holds a single
            // int value.
            this.PositionSensing = -999;
        }
    }
}
