/*
 * Defines plain data holders for an antenna configuration tool: force sensor samples and limits,
 * AISG bus mappings, per-subunit tilt/position tables, mechanical subunit data and encoder
 * readings. Each class only stores values behind get/set properties and carries no logic, apart
 * from the encoder reset method. Collection members are created empty in constructors and exposed
 * without setters, so callers fill them in place instead of replacing them. Classes without
 * constructors rely on the language's default values, so their numbers start at 0 and their
 * strings at null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Swap_Configuration
{
    // Force sensor data points
    [Serializable]
    public class ForceData
    {
        /// <summary>
        /// Time stamp of one sample; paired with Volt to form one point of the sensor's reading
        /// series.
        /// </summary>
        public decimal Seconds { get; set; }
        public decimal Volt { get; set; }
    }

    /// <summary>
    /// Settings and limits for one force sensor channel, plus the list of samples read from it.
    /// </summary>
    [Serializable]
    public class ForceSensor
    {
        private IList<ForceData> _dataList;
        private decimal _voltOffset;
        private int _index;
        private string _daqChannel;
        /// <summary>
        /// Public field backing Enable, so code can change it directly or through the property with
        /// the same effect.
        /// </summary>
        public bool _enable;
        private string _tiltID;
        private string _serieName;
        // Max angle
        private decimal _max;
        // Min angle
        private decimal _min;
        /// <summary>
        /// Kept apart from _max and _min, so the angle limits and the tilt limits can hold
        /// different values.
        /// </summary>
        private decimal _maxTilt;
        private decimal _minTilt;
        /// <summary>
        /// Public field backing SampleValue; the constructor does not set it, so it starts at the
        /// decimal default of 0.
        /// </summary>
        public decimal _sampleValue;

        /// <summary>
        /// The setter lets callers swap in a whole new list; the constructor's empty list is only
        /// the starting value.
        /// </summary>
        public IList<ForceData> DataList { get { return _dataList; } set { _dataList = value; } }
        public decimal VoltOffset { get { return _voltOffset; } set { _voltOffset = value; } }
        public int Index { get { return _index; } set { _index = value; } }
        public string DAQChannel { get { return _daqChannel; } set { _daqChannel = value; } }
        public bool Enable { get { return _enable; } set { _enable = value; } }
        public string TiltID { get { return _tiltID; } set { _tiltID = value; } }
        public string SerieName { get { return _serieName; } set { _serieName = value; } }
        public decimal Max { get { return _max; } set { _max = value; } }
        public decimal Min { get { return _min; } set { _min = value; } }
        public decimal MaxTilt { get { return _maxTilt; } set { _maxTilt = value; } }
        public decimal MinTilt { get { return _minTilt; } set { _minTilt = value; } }
        public decimal SampleValue { get { return _sampleValue; } set { _sampleValue = value; } }

        /// <summary>
        /// Starts every string as empty rather than null, so callers can read DAQChannel, TiltID or
        /// SerieName without a null check.
        /// </summary>
        public ForceSensor()
        {
            _dataList = new List<ForceData>();
            _voltOffset = 0;
            _index = 0;
            _daqChannel = string.Empty;
            _enable = false;
            _tiltID = string.Empty;
            _serieName = string.Empty;
            _max = 0;
            _min = 0;
            _maxTilt = 0;
            _minTilt = 0;
        }
    }

    // ************************************************装置相关数据***************************************
    [Serializable]
    public class AntConfigData
    {
        #region Private Fields

        /// <summary>
        /// Created once in the constructor and exposed read-only, so entries are added to this same
        /// list and never replaced.
        /// </summary>
        IList<BusMap> _aisgBusMap;
        /// <summary>
        /// Not set in the constructor, so AntModel stays null until assigned.
        /// </summary>
        string _antModel;
        #endregion Private Fields

        #region AISG Unit
        public string AntModel { get { return _antModel; } set { _antModel = value; } }
        /// <summary>
        /// Has no setter; callers add BusMap entries to the returned list.
        /// </summary>
        public IList<BusMap> AISGBusMap { get { return _aisgBusMap; } }
        #endregion AISG Unit

        #region C'tors

        public AntConfigData()
        {
            _aisgBusMap = new List<BusMap>();
        }

        #endregion C'tors
    }

    /// <summary>
    /// One AISG port entry: the port number, its protocol mode and the drive rod identifiers on it.
    /// </summary>
    [Serializable]
    public class BusMap
    {
        #region Private Fields
        /// <summary>
        /// Identifiers are held one character per entry in a list, not as a string.
        /// </summary>
        IList<char> _driveRodID;
        private enumProtocolMode _protocolMode;
        /// <summary>
        /// A byte, so port numbers range from 0 to 255.
        /// </summary>
        private byte _aisgPortNum;
        #endregion Private Fields

        #region AISG Unit
        public byte AISGPortNum { get { return _aisgPortNum; } set { _aisgPortNum = value; } }
        public enumProtocolMode ProtocolMode { get { return _protocolMode; } set { _protocolMode = value; } }
        /// <summary>
        /// Read-only like AISGBusMap; characters are added to the list created in the constructor.
        /// </summary>
        public IList<char> DriveRodID { get { return _driveRodID; } }
        #endregion AISG Unit

        #region C'tors

        public BusMap()
        {
            _driveRodID = new List<char>();
        }

        #endregion C'tors
    }

    // ************************************Subunit antenna disk table********************************
    [Serializable]
    public class SubunitAntennaTableMember
    {
        /// <summary>
        /// Which motor this table row belongs to; starts at 0 because the constructor leaves it
        /// unset.
        /// </summary>
        private int _motoNum;
        private IList<int> _tilt;  // Array recording forward/backward sensor tilt angles
        private IList<int> _position; // Array recording forward/backward sensor positions

        public int MotoNum { get { return _motoNum; } set { _motoNum = value; } }
        /// <summary>
        /// Nothing here keeps Tilt and Sensor_Position the same length; any pairing by index is
        /// left to the code that fills them.
        /// </summary>
        public IList<int> Tilt { get { return _tilt; } }
        public IList<int> Sensor_Position { get { return _position; } }

        /// <summary>
        /// Only the two lists are created; MotoNum keeps its default of 0.
        /// </summary>
        public SubunitAntennaTableMember()
        {
            _tilt = new List<int>();
            _position = new List<int>();

        }
    }

    // ****************************************Subunit calibration disk*****************************
    [Serializable]
    public class SubunitCalibrationTableMember
    {
        /// <summary>
        /// Same layout as the antenna table member, kept as its own type for calibration rows.
        /// </summary>
        private int _motoNum;
        private IList<int> _tilt;  // Array recording forward/backward sensor tilt angles
        private IList<int> _position; // Array recording forward/backward sensor positions

        public int MotoNum { get { return _motoNum; } set { _motoNum = value; } }
        public IList<int> Tilt { get { return _tilt; } }
        public IList<int> Sensor_Position { get { return _position; } }

        /// <summary>
        /// Both lists start empty, so reading Tilt or Sensor_Position never gives null.
        /// </summary>
        public SubunitCalibrationTableMember()
        {
            _tilt = new List<int>();
            _position = new List<int>();
        }
    }

    // Subunit mechanical info
    [Serializable]
    public class SubunitAntennaData
    {

        /// <summary>
        /// With no constructor, every int field here starts at 0 and both strings start at null.
        /// </summary>
        private int _motoNum; // drive rod serial number
        private int _connectorNum;// joint quantity
        private int _sensorlength;//Drive rod size
        /// <summary>
        /// Backs the Data_Pairs_Num property; several properties here have names unlike their
        /// fields, so find the field by the accessor.
        /// </summary>
        private int _lutpairs;//Drive rod of table number
        private int _overshootdirection; // overshoot direction 0x00 nonsupport overshoot mode 0x01clockwise forward over 0x02 anticlockwise overshoot 
        private int _overshootamount;//overshoot value 
        private int _tiltmin;
        private int _tiltmax;
        /// <summary>
        /// The three band fields are indexed 1 to 3, while the beamwidth and gain fields below run
        /// 1 to 4.
        /// </summary>
        private int _ope1;
        private int _ope2;
        private int _ope3;
        private int _beam1;
        private int _beam2;
        private int _beam3;
        private int _beam4;
        private int _gain1;
        private int _gain2;
        private int _gain3;
        private int _gain4;
        private string _driveRodID; //drive rod number
        private string _arrayName;

        public int MotoNum { get { return _motoNum; } set { _motoNum = value; } }
        public int Connector_Num { get { return _connectorNum; } set { _connectorNum = value; } }
        public int Sensor_Length { get { return _sensorlength; } set { _sensorlength = value; } }
        public int Data_Pairs_Num { get { return _lutpairs; } set { _lutpairs = value; } }
        public int Overshoot_Direction { get { return _overshootdirection; } set { _overshootdirection = value; } }
        public int Overshoot_Amount { get { return _overshootamount; } set { _overshootamount = value; } }
        public int Min_Tilt { get { return _tiltmin; } set { _tiltmin = value; } }
        public int Max_Tilt { get { return _tiltmax; } set { _tiltmax = value; } }
        public int Operation_Band1 { get { return _ope1; } set { _ope1 = value; } }
        public int Operation_Band2 { get { return _ope2; } set { _ope2 = value; } }
        public int Operation_Band3 { get { return _ope3; } set { _ope3 = value; } }
        public int Beamwidth_Value1 { get { return _beam1; } set { _beam1 = value; } }
        public int Beamwidth_Value2 { get { return _beam2; } set { _beam2 = value; } }
        public int Beamwidth_Value3 { get { return _beam3; } set { _beam3 = value; } }
        public int Beamwidth_Value4 { get { return _beam4; } set { _beam4 = value; } }
        public int Gain_Value1 { get { return _gain1; } set { _gain1 = value; } }
        public int Gain_Value2 { get { return _gain2; } set { _gain2 = value; } }
        public int Gain_Value3 { get { return _gain3; } set { _gain3 = value; } }
        public int Gain_Value4 { get { return _gain4; } set { _gain4 = value; } }
        public string Drive_Rod_ID { get { return _driveRodID; } set { _driveRodID = value; } }
        /// <summary>
        /// Backed by _arrayName, not by a field named after the ID.
        /// </summary>
        public string Array_ID { get { return _arrayName; } set { _arrayName = value; } }
    }

    // Encoder statistics
    [Serializable]
    public class EncoderStatisticsItems
    {
        /// <summary>
        /// Backs AbsolutePosition; all five values are uint, so none can hold a negative reading.
        /// </summary>
        private uint _absTiltValue;
        private uint _relTiltValue;
        private uint _zeroPointValue;
        private uint _setDirection;
        private uint _devStatus;

        public uint AbsolutePosition { get { return _absTiltValue; } set { _absTiltValue = value; } }
        public uint RelativePosition { get { return _relTiltValue; } set { _relTiltValue = value; } }
        public uint ZeroPositionReading { get { return _zeroPointValue; } set { _zeroPointValue = value; } }
        public uint DirectionSetting { get { return _setDirection; } set { _setDirection = value; } }
        /// <summary>
        /// Backed by _devStatus; Clear sets it to 0 along with the other readings.
        /// </summary>
        public uint Status { get { return _devStatus; } set { _devStatus = value; } }

        //Clear the encoder statistics
        public void Clear()
        {
            // Goes through the properties, not the fields, so each reading returns to 0 just as a
            // caller's assignment would.
            AbsolutePosition = 0;
            RelativePosition = 0;
            ZeroPositionReading = 0;
            DirectionSetting = 0;
            Status = 0;
        }
    }
}
