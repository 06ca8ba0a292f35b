/*
 * Holds one device's identity, bus and protocol settings, and its nested position, antenna,
 * encoder, telemetry and drive data as a serializable object. Most properties are plain get/set;
 * the rest are backed by fields that start with empty strings, false or newly created objects, so
 * they read as non-null until a caller assigns null. A static helper turns the bus-mode enum into
 * a version label.
 */
namespace Swap_Configuration
{
    using System;
    using System.Collections.Generic;

    using Swap_Configuration.AISG;

	/// <summary>
	/// Being marked serializable means every field's type, including the nested objects and list
	/// items, must also be serializable for runtime serialization to succeed.
	/// </summary>
	[Serializable]
	public class DeviceInfo
	{
		public enum enumBusModeSupport
		{
			enumAISG11,
			enumAISG20
		}

		/// <summary>
		/// Only enumAISG11 maps to "v1.1"; every other value, enumAISG20 or an out-of-range cast
		/// integer alike, falls through to "v2.0".
		/// </summary>
		public static string ConvertBusModeSupportToString(enumBusModeSupport busMode)
		{
			switch (busMode)
			{
				case enumBusModeSupport.enumAISG11:
					return "v1.1";
			}

            return "v2.0";
		}

		/// <summary>
		/// Starts as an empty string, so SWBuildDate reads "" before it is set, while
		/// auto-properties such as SW read null.
		/// </summary>
		private string _swBuildDate = "";

		private bool _supportBoost = false;

		private bool _supportedJamRetires = false;

		private bool _jamRetriesEnable = false;

		/// <summary>
		/// The nested objects are created here so callers can fill their members directly; each
		/// setter accepts any value, null included, and replaces the instance.
		/// </summary>
		private DeviceHeader _Device_Header = new DeviceHeader();

		private PositionSensing _posSensing = new PositionSensing();

		private DeviceHeader _TargetDevice_Header = new DeviceHeader();

        private AntConfigData _antnnaConfigData = new AntConfigData();

		/// <summary>
		/// The getters hand out these lists by reference, so adding to TargetAntennaData or
		/// TargetAntennaTable changes this object's own list.
		/// </summary>
		private IList<SubunitAntennaData> _subunitAntennaData = new List<SubunitAntennaData>();

		private IList<SubunitAntennaTableMember> _subunitAntennaTable = new List<SubunitAntennaTableMember>();

		private EncoderStatisticsItems _Encoder = new EncoderStatisticsItems();

		private TelemetryItems _Telemetry = new TelemetryItems();

		private IList<AntDriveConfig> _driveConfig = new List<AntDriveConfig>();

		public string DeviceID { get; set; }

        public byte Address { get; set; }

        public string COMPort { get; set; }

        public string Vendor { get; set; }

        public string SerialNumber { get; set; }

        public string Type { get; set; }

        public string ProductType { get; set; }

        public string AISGMode { get; set; }

        public string HW { get; set; }

        public string SW { get; set; }

        public string SWBuildDate
		{  get { return _swBuildDate; }
            set { _swBuildDate = value; }
		}

        public enum3GPPRelease ThreeGPPRelease { get; set; }

        public string PCBSN { get; set; }
	
		public bool SupportedBoost
		{ get { return _supportBoost; }
            set { _supportBoost = value; }
		}

		public bool SupportedJamRetries
		{
			get
			{
				return _supportedJamRetires;
			}
			set
			{
				_supportedJamRetires = value;
			}
		}

		public bool JamRetriesEnable
		{  get { return _jamRetriesEnable; }
            set
			{
				_jamRetriesEnable = value;
			}
		}


		public byte AISGPort { get; set; }

        public enumProtocolMode AISGPort1Protocol { get; set; }

        public enumProtocolMode AISGPort2Protocol { get; set; }
	
		public DeviceHeader Device_Header
		{  get { return _Device_Header; }
			set
			{
				_Device_Header = value;
			}
		}

		public PositionSensing Position_Sensing
		{  get { return _posSensing; }
            set { _posSensing = value; }
		}

		public DeviceHeader TargetDevice_Header
		{ get { return _TargetDevice_Header; }
            set
			{
				_TargetDevice_Header = value;
			}
		}

		public AntConfigData AntennaConfigData
		{
		  get { return _antnnaConfigData; }
			set
			{
				_antnnaConfigData = value;
			}
		}

		public IList<SubunitAntennaData> TargetAntennaData
		{  get { return _subunitAntennaData; }
			set
			{
				_subunitAntennaData = value;
			}
		}

		public IList<SubunitAntennaTableMember> TargetAntennaTable
		{
			get
			{
				return _subunitAntennaTable;
			}
			set
			{
				_subunitAntennaTable = value;
			}
		}

		public EncoderStatisticsItems Encoder
		{
			get
			{
				return _Encoder;
			}
			set
			{
				_Encoder = value;
			}
		}

		public TelemetryItems Telemetry
		{
			get
			{
				return _Telemetry;
			}
			set
			{
				_Telemetry = value;
			}
		}

		public IList<AntDriveConfig> AntDriveConfigs
		{ get { return _driveConfig; }
			set
			{
				_driveConfig = value;
			}
		}
	}
}
