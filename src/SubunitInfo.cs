using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Swap_Configuration
{
    /// <summary>
    /// Serializable so the whole subunit state, including its antenna and calibration tables, can
    /// be serialized as one object graph; every field type must stay serializable or serializing a
    /// SubunitInfo will throw.
    /// </summary>
    [Serializable]
    public class SubunitInfo
    {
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

        private string _installDate;

        private string _installerID;

        private string _baseStationID;

        private string _sectorID;

        /// <summary>
        /// Signed, unlike the tilt limits, so a bearing value can be negative.
        /// </summary>
        private long _antennaBearing;

        /// <summary>
        /// MaxTilt and MinTilt are stored as given; nothing here checks that MinTilt is at most
        /// MaxTilt or that the current, actual and stored tilts fall between them.
        /// </summary>
        private uint _maxTilt;

        private uint _minTilt;

        /// <summary>
        /// Signed, unlike the electrical tilt fields, so it can hold a negative mechanical tilt.
        /// </summary>
        private long _mechTilt;

        /// <summary>
        /// CurrentTilt, ActualTilt and StoredTilt are separate values that can differ; setting one
        /// never updates the others.
        /// </summary>
        private uint _currentTilt;

        private uint _actualTilt;

        private uint _storedTilt;

        private uint _actualCounts;

        private uint _overallSensorRange;

        private uint _threeGPPReleaseID;

        /// <summary>
        /// Retracted and extended sensor limits and the overall range are independent fields; their
        /// consistency with CurrentSensorPosition is not enforced here.
        /// </summary>
        private uint _maxRetractedSensorPosition;

        private uint _maxExtendedSensorPosition;

        private uint _currentSensorPosition;

        /// <summary>
        /// Signed counters with no lower bound, so a negative value is accepted as written.
        /// </summary>
        private int _motorJamRetriesBefore;

        private int _motorJamRetriesAfter;

        /// <summary>
        /// Defaults to the sentinel set in the constructor, not to zero.
        /// </summary>
        private float _temperature;
        private SubunitAntennaData _subunitAntennaData;
        private IList<SubunitAntennaTableMember> _subunitAntennaTable;
        private IList<SubunitCalibrationTableMember> _subunitCalibrationTable;

        public string SubAddress
        {
            // NoInlining is applied to every accessor in this class, so each property read or
            // write stays a real method call.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _subAddress; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _subAddress = value;
            }
        }

        public string SubunitID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _subunitID; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _subunitID = value;
            }
        }

        public string TiltID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _tiltID; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _tiltID = value;
            }
        }

        public string SubunitNr
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _subunitNr; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _subunitNr = value;
            }
        }

        public bool Calibrated
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _calibrated; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _calibrated = value;
            }
        }

        public bool Configured
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _configured; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _configured = value;
            }
        }

        public int MotoNum
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _motoNum; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _motoNum = value;
            }
        }

        public string AntennaModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _antennaModel; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _antennaModel = value;
            }
        }

        public string AntennaSerial
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _antennaSerial; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _antennaSerial = value;
            }
        }

        public string AntennaFreqBands3
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _antennaFreqBands3; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _antennaFreqBands3 = value;
            }
        }

        public string AntennaBeamWidth
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _antennaBeamWidth; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _antennaBeamWidth = value;
            }
        }

        public string InstallDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _installDate; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _installDate = value;
            }
        }

        public string InstallerID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _installerID; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _installerID = value;
            }
        }

        public string BaseStationID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _baseStationID; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _baseStationID = value;
            }
        }

        public string SectorID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _sectorID; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _sectorID = value;
            }
        }

        public long AntennaBearing
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _antennaBearing; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _antennaBearing = value;
            }
        }

        public uint MaxTilt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _maxTilt; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _maxTilt = value;
            }
        }

        public uint MinTilt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _minTilt; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _minTilt = value;
            }
        }

        public long MechTilt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _mechTilt; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _mechTilt = value;
            }
        }

        public uint CurrentTilt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentTilt; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _currentTilt = value;
            }
        }

        public uint ActualTilt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _actualTilt; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _actualTilt = value;
            }
        }

        public uint StoredTilt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _storedTilt; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _storedTilt = value;
            }
        }

        public uint ActualCounts
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _actualCounts; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _actualCounts = value;
            }
        }

        public uint OverallSensorRange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _overallSensorRange; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _overallSensorRange = value;
            }
        }

        public uint ThreeGPPReleaseID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _threeGPPReleaseID; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _threeGPPReleaseID = value;
            }
        }

        public uint MaxRetractedSensorPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _maxRetractedSensorPosition; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _maxRetractedSensorPosition = value;
            }
        }

        public uint MaxExtendedSensorPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _maxExtendedSensorPosition; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _maxExtendedSensorPosition = value;
            }
        }

        public uint CurrentSensorPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentSensorPosition; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _currentSensorPosition = value;
            }
        }

        public int MotorJamRetriesBefore
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _motorJamRetriesBefore; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _motorJamRetriesBefore = value;
            }
        }

        public int MotorJamRetriesAfter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _motorJamRetriesAfter; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _motorJamRetriesAfter = value;
            }
        }

        public float Temperature
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _temperature;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _temperature = value;
            }
        }

        public SubunitAntennaData AntennaData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Returns the same instance held by this subunit, so changes made through it
                // persist here.
                return _subunitAntennaData;
            }
        }

        public IList<SubunitAntennaTableMember> AntennaTable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Returns the live list, not a copy, so anything a caller adds or removes changes
                // this subunit's table directly.
                return _subunitAntennaTable;
            }
        }

        public IList<SubunitCalibrationTableMember> CalibrationTable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Returns the live list, not a copy; edits by callers change the stored
                // calibration table.
                return _subunitCalibrationTable;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SubunitInfo()
        {
            // -999 is a sentinel meaning no temperature has been read yet; a real reading replaces
            // it, so code that shows or compares Temperature should treat -999 as absent rather
            // than as a measured value.
            _temperature = -999f;
            // The antenna data and both tables are created here and have no setters, so after
            // construction they are never null and callers fill them in place instead of replacing
            // them.
            _subunitAntennaData = new SubunitAntennaData();
            // Starts empty; an empty antenna table is the normal state for a subunit whose tables
            // have not been read.
            _subunitAntennaTable = new List<SubunitAntennaTableMember>();
            // Starts empty like the antenna table; the Calibrated flag is stored separately and is
            // not derived from whether this list has entries.
            _subunitCalibrationTable = new List<SubunitCalibrationTableMember>();
        }
    }
}
