/*
 * Holds one subunit's settings and readings as a mutable, serializable record: identifiers,
 * install details, tilt limits and values, sensor positions, motor jam retry counts, a
 * temperature, and antenna data with two tables. Each scalar property reads and writes its backing
 * field directly, with no validation, range checks or change notification. The antenna data object
 * and both table lists are created once in the constructor and exposed only through getters.
 * Callers fill them by changing the returned objects, not by replacing them. Every holder of the
 * same instance therefore sees those changes.
 */
using System;
using System.Collections.Generic;

namespace Swap_Configuration
{
    /// <summary>
    /// With this attribute the runtime serializers write the private fields, not the properties.
    /// Renaming or retyping a field changes the stored shape. Serializing also fails if any
    /// referenced antenna or table type is not itself serializable.
    /// </summary>
    [Serializable]
    public class SubunitInfo
    {
        /// <summary>
        /// String fields start as null until set, and setters accept null or empty values
        /// unchanged.
        /// </summary>
        private string _subAddress;

        private string _subunitID;

        private string _tiltID;

        private string _subunitNr;

        private bool _calibrated;

        private bool _configured;

        private int _motoNum;

        private string _antennaModel;

        private string _antennaSerial;

        private string _antennaFreqBands3;

        private string _antennaBeamWidth;

        /// <summary>
        /// The install date is kept as free text and never parsed, so no format is enforced here.
        /// </summary>
        private string _installDate;

        private string _installerID;

        private string _baseStationID;

        private string _sectorID;

        /// <summary>
        /// Bearing and mechanical tilt are signed longs and may hold negative values. The
        /// electrical tilt fields below are unsigned.
        /// </summary>
        private long _antennaBearing;

        /// <summary>
        /// Nothing here keeps MinTilt at or below MaxTilt. It also doesn't check that the current,
        /// actual or stored tilt lies between them.
        /// </summary>
        private uint _maxTilt;

        private uint _minTilt;

        private long _mechTilt;

        private uint _currentTilt;

        /// <summary>
        /// Being uint, these tilt fields cannot hold negatives. A caller casting a negative int
        /// into them gets a large wrapped value, for example -1 becomes 4294967295.
        /// </summary>
        private uint _actualTilt;

        private uint _storedTilt;

        private uint _actualCounts;

        private uint _overallSensorRange;

        private uint _threeGPPReleaseID;

        /// <summary>
        /// No check keeps the current sensor position between the retracted and extended limits, or
        /// within the overall sensor range.
        /// </summary>
        private uint _maxRetractedSensorPosition;

        private uint _maxExtendedSensorPosition;

        private uint _currentSensorPosition;

        /// <summary>
        /// Signed counts, so nothing prevents a negative retry count from being stored.
        /// </summary>
        private int _motorJamRetriesBefore;

        private int _motorJamRetriesAfter;

        /// <summary>
        /// The constructor sets this to -999 rather than the float default of 0.
        /// </summary>
        private float _temperature;
        /// <summary>
        /// These three references have no setters. After construction they can only be changed
        /// through their own members, or restored by deserialization.
        /// </summary>
        private SubunitAntennaData _subunitAntennaData;
        private IList<SubunitAntennaTableMember> _subunitAntennaTable;
        private IList<SubunitCalibrationTableMember> _subunitCalibrationTable;

        public string SubAddress
        {
            get { return _subAddress; }
            set
            {
                _subAddress = value;
            }
        }

        public string SubunitID
        {
            get { return _subunitID; }
            set
            {
                _subunitID = value;
            }
        }

        public string TiltID
        {
            get { return _tiltID; }
            set
            {
                _tiltID = value;
            }
        }

        public string SubunitNr
        {
            get { return _subunitNr; }
            set
            {
                _subunitNr = value;
            }
        }

        public bool Calibrated
        {
            get { return _calibrated; }
            set
            {
                _calibrated = value;
            }
        }

        public bool Configured
        {
            get { return _configured; }
            set
            {
                _configured = value;
            }
        }

        public int MotoNum
        {
            get { return _motoNum; }
            set
            {
                _motoNum = value;
            }
        }

        public string AntennaModel
        {
            get { return _antennaModel; }
            set
            {
                _antennaModel = value;
            }
        }

        public string AntennaSerial
        {
            get { return _antennaSerial; }
            set
            {
                _antennaSerial = value;
            }
        }

        public string AntennaFreqBands3
        {
            get { return _antennaFreqBands3; }
            set
            {
                _antennaFreqBands3 = value;
            }
        }

        public string AntennaBeamWidth
        {
            get { return _antennaBeamWidth; }
            set
            {
                _antennaBeamWidth = value;
            }
        }

        public string InstallDate
        {
            get { return _installDate; }
            set
            {
                _installDate = value;
            }
        }

        public string InstallerID
        {
            get { return _installerID; }
            set
            {
                _installerID = value;
            }
        }

        public string BaseStationID
        {
            get { return _baseStationID; }
            set
            {
                _baseStationID = value;
            }
        }

        public string SectorID
        {
            get { return _sectorID; }
            set
            {
                _sectorID = value;
            }
        }

        public long AntennaBearing
        {
            get { return _antennaBearing; }
            set
            {
                _antennaBearing = value;
            }
        }

        public uint MaxTilt
        {
            get { return _maxTilt; }
            set
            {
                _maxTilt = value;
            }
        }

        public uint MinTilt
        {
            get { return _minTilt; }
            set
            {
                _minTilt = value;
            }
        }

        public long MechTilt
        {
            get { return _mechTilt; }
            set
            {
                _mechTilt = value;
            }
        }

        public uint CurrentTilt
        {
            get { return _currentTilt; }
            set
            {
                _currentTilt = value;
            }
        }

        public uint ActualTilt
        {
            get { return _actualTilt; }
            set
            {
                _actualTilt = value;
            }
        }

        public uint StoredTilt
        {
            get { return _storedTilt; }
            set
            {
                _storedTilt = value;
            }
        }

        public uint ActualCounts
        {
            get { return _actualCounts; }
            set
            {
                _actualCounts = value;
            }
        }

        public uint OverallSensorRange
        {
            get { return _overallSensorRange; }
            set
            {
                _overallSensorRange = value;
            }
        }

        public uint ThreeGPPReleaseID
        {
            get { return _threeGPPReleaseID; }
            set
            {
                _threeGPPReleaseID = value;
            }
        }

        public uint MaxRetractedSensorPosition
        {
            get { return _maxRetractedSensorPosition; }
            set
            {
                _maxRetractedSensorPosition = value;
            }
        }

        public uint MaxExtendedSensorPosition
        {
            get { return _maxExtendedSensorPosition; }
            set
            {
                _maxExtendedSensorPosition = value;
            }
        }

        public uint CurrentSensorPosition
        {
            get { return _currentSensorPosition; }
            set
            {
                _currentSensorPosition = value;
            }
        }

        public int MotorJamRetriesBefore
        {
            get { return _motorJamRetriesBefore; }
            set
            {
                _motorJamRetriesBefore = value;
            }
        }

        public int MotorJamRetriesAfter
        {
            get { return _motorJamRetriesAfter; }
            set
            {
                _motorJamRetriesAfter = value;
            }
        }

        public float Temperature
        {
            get
            {
                return _temperature;
            }
            set
            {
                _temperature = value;
            }
        }

        /// <summary>
        /// Returns the same object on each call. Edits through it change this subunit's data
        /// directly.
        /// </summary>
        public SubunitAntennaData AntennaData
        {
            get
            {
                return _subunitAntennaData;
            }
        }

        /// <summary>
        /// Returns the live list, so callers add, remove or clear entries on it. No copy is made,
        /// and nothing checks for duplicate or null entries.
        /// </summary>
        public IList<SubunitAntennaTableMember> AntennaTable
        {
            get
            {
                return _subunitAntennaTable;
            }
        }

        /// <summary>
        /// Same live-list behaviour as the antenna table. Ordering is whatever order callers insert
        /// entries.
        /// </summary>
        public IList<SubunitCalibrationTableMember> CalibrationTable
        {
            get
            {
                return _subunitCalibrationTable;
            }
        }

        /// <summary>
        /// Runs for code that news up an instance. Formatters using [Serializable] restore fields
        /// from the stream without calling this constructor.
        /// </summary>
        public SubunitInfo()
        {
            // A fresh instance reports -999 until a reading is assigned.
            _temperature = -999f;
            // The tables and antenna data are created here, so the getters never return null on a
            // constructed instance. Code iterating the tables needs no null check after normal
            // construction.
            _subunitAntennaData = new SubunitAntennaData();
            _subunitAntennaTable = new List<SubunitAntennaTableMember>();
            _subunitCalibrationTable = new List<SubunitCalibrationTableMember>();
        }
    }
}
