using System;

namespace Swap_Configuration
{
    /// <summary>
    /// Header, hardware and RET settings of one NGCR2 model, editable in a property grid beside
    /// Ngcr2s_OEM and Ngcr2s_Band.
    /// </summary>
    public class Ngcr2s_Header : ICloneable
    {
        public string AntennaFullModel { get; set; }
        public string AntennaModel { get; set; }
        public int NumberOfBands { get; set; }
        public string NumberOfConnectors { get; set; }
        public int DrivePowerLevel { get; set; }
        public int IndexPowerLevel { get; set; }
        public float BoostTemp { get; set; }
        public int DriveBoostPowerLevel { get; set; }
        public int IndexBoostPowerLevel { get; set; }
        public string ProtocolMode { get; set; }
        public float ScrewPitch { get; set; }
        public int SbtPort { get; set; }
        public string ShipOffsetTilt { get; set; }
        public int PositionSensing { get; set; }
        public string RetMap { get; set; }
        public string SbtMap { get; set; }
        public string AilpMap { get; set; }
        public string CalPort { get; set; }
        public string BeamMaster { get; set; }
        public string AilpNumber { get; set; }
        public string HideRetArr { get; set; }
        public string cRETv2s_pn { get; set; }
        public string cRETv2s_type { get; set; }

        /// <summary>
        /// All properties are value types or strings, so a member-wise copy shares no mutable
        /// state with the source.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
