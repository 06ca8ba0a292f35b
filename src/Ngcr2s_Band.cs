/*
 * Holds the settings for one numbered band as a plain set of properties, with attributes that
 * shape how a property editor that honors them displays the values. Clone copies each property
 * into a new instance. Two nested string converters give the OverShootDirection and DriveRodId
 * properties fixed drop-down lists that allow no other entries.
 */
using System;
using System.ComponentModel;

namespace Swap_Configuration
{
    public class Ngcr2s_Band : ICloneable
    {
        

        public int BandNumber { get; set; }
        public string AntennaModel { get; set; }
        /// <summary>
        /// ArrayId and DriveRodId start as empty strings, while the other string properties start
        /// as null until they are assigned.
        /// </summary>
        public string ArrayId { get; set; } = string.Empty;
        /// <summary>
        /// When the value is edited through a type descriptor, it is limited to the six strings
        /// that DriveRodIdItem returns.
        /// </summary>
        [TypeConverter(typeof(DriveRodIdItem))]
        public string DriveRodId { get; set; } = string.Empty;
        public int ConnectorNumber { get; set; }
        /// <summary>
        /// The ReadOnly attribute only blocks editing in designers; code can still assign the
        /// setter, and Clone does.
        /// </summary>
        [ReadOnly(true)]
        public int SensorLength { get; set; }
        public int NumberOfPoints { get; set; }
        [TypeConverter(typeof(OverShootDirectionItem))]
        public string OverShootDirection { get; set; }
        public int OverShootAmount { get; set; }
        public float MinTilt { get; set; }
        public float MaxTilt { get; set; }
        public int LowFreq { get; set; }
        public int HighFreq { get; set; }
        public string BeamWidth { get; set; }
        public string Gain { get; set; }
        public string TiltValues { get; set; }
        public string SensorValues { get; set; }
        public int TravelRange { get; set; }

        /// <summary>
        /// The result is a new Ngcr2s_Band, returned as object, so callers must cast it. Every
        /// property here is a string or a value type, so the copy shares no mutable state with the
        /// original. Any new property must also be copied here, or clones will keep its default.
        /// </summary>
        public object Clone()
        {
            Ngcr2s_Band clone = new Ngcr2s_Band();
            clone.AntennaModel = this.AntennaModel;
            clone.ArrayId = this.ArrayId;
            clone.BandNumber = this.BandNumber;
            clone.BeamWidth = this.BeamWidth;
            clone.ConnectorNumber = this.ConnectorNumber;
            clone.DriveRodId = this.DriveRodId;
            clone.Gain = this.Gain;
            clone.HighFreq = this.HighFreq;
            clone.LowFreq = this.LowFreq;
            clone.MaxTilt = this.MaxTilt;
            clone.MinTilt = this.MinTilt;
            clone.NumberOfPoints = this.NumberOfPoints;
            clone.OverShootAmount = this.OverShootAmount;
            clone.OverShootDirection = this.OverShootDirection;
            clone.SensorLength = this.SensorLength;
            clone.SensorValues = this.SensorValues;
            clone.TiltValues = this.TiltValues;
            clone.TravelRange = this.TravelRange;
            return clone;
        }

        /// <summary>
        /// The list is exclusive, so an editor accepts only Down, Up or Off.
        /// </summary>
        private class OverShootDirectionItem : StringConverter
        {
            public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(
                    new string[] {
                "Down",
                "Up",
                "Off"});
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                // true if other values are not allowed
                return true;
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                // true if we are using a list of values
                return true;
            }
        }

        /// <summary>
        /// The six entries are offered exactly as written, and no other value is accepted.
        /// </summary>
        private class DriveRodIdItem : StringConverter
        {
            public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(
                    new string[] {
                "0",
                "SN.2A498",
                "SN.2A500",
                "SN2A501",
                "SN.2A502",
                "factoryDefault"});
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                // true if other values are not allowed
                return true;
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                // true if we are using a list of values
                return true;
            }
        }
    }
}
