/*
 * Holds one set of OEM antenna data as strings: identity codes, manufacturing year, week and
 * sequence, six per-band model and frequency values, and six numeric flags. Each property carries
 * Category and Description attributes, which a PropertyGrid uses to group and describe it. The
 * properties store values as given, with no validation. The flags only take on meaning in the mask
 * method, which packs them into bits 15 to 10 of a 16-bit word. The band lookups map a 1-based
 * band number onto the matching property, and Clone yields an independent copy that includes the
 * read-only active state.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace Swap_Configuration
{
    public class Ngcr2s_OEM : ICloneable
    {
        /// <summary>
        /// Backing fields are hidden from the debugger's variable views, so only the public
        /// properties show there; each is a string, including the flags, and any not set in the
        /// constructor starts as null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _OEM_VendorCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _OEM_FactoryCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _OEM_MfgYear;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _OEM_MfgWeek;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _OEM_SequenceNo;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _OEM_UIDPrefix;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _OEM_UIDSuffix;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _OEM_ProductNum;

        /// <summary>
        /// These three flags and the three write-enable flags below are parsed as bytes by the mask
        /// method, so each must hold null or a whole number from 0 to 255.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _ant_serial_num_uses_prefix;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _ant_serial_num_uses_suffix;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _ant_serial_num_uses_array_id;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _beamwidth_is_write_enabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _gain_is_write_enabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _op_bands_is_write_enabled;              

        /// <summary>
        /// Model and frequency strings for bands 1 to 6, reached by number through
        /// GetOEM_Band_model and GetOEM_Band_freqs.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band1_model;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band2_model;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band3_model;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band4_model;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band5_model;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band6_model;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band1_freqs;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band2_freqs;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band3_freqs;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band4_freqs;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band5_freqs;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _band6_freqs;

        // Vendor_Code
        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string OEM_VendorCode
        {
            get { return _OEM_VendorCode; }
            set { _OEM_VendorCode = value; }
        }

        // OEM_ Values
        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string OEM_FactoryCode
        {
            get { return _OEM_FactoryCode; }
            set { _OEM_FactoryCode = value; }
        }

        /// <summary>
        /// Year, week and sequence number start as empty strings from the constructor, unlike
        /// vendor code, UID parts, product number, band values and flags, which start as null.
        /// </summary>
        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string OEM_MfgYear
        {
            get { return _OEM_MfgYear; }
            set { _OEM_MfgYear = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string OEM_MfgWeek
        {
            get { return _OEM_MfgWeek; }
            set { _OEM_MfgWeek = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string OEM_SequenceNo
        {
            get { return _OEM_SequenceNo; }
            set { _OEM_SequenceNo = value; }
        }

         [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string OEM_UIDPrefix
        {
            get { return _OEM_UIDPrefix; }
            set { _OEM_UIDPrefix = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string OEM_UIDSuffix
        {
            get { return _OEM_UIDSuffix; }
            set { _OEM_UIDSuffix = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string OEM_ProductNum
        {
            get { return _OEM_ProductNum; }
            set { _OEM_ProductNum = value; }
        }

        /// <summary>
        /// In the mask, any value greater than zero counts as set, while "0" and null both count as
        /// clear.
        /// </summary>
        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string ant_serial_num_uses_prefix
        {
            get { return _ant_serial_num_uses_prefix; }
            set { _ant_serial_num_uses_prefix = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string ant_serial_num_uses_suffix
        {
            get { return _ant_serial_num_uses_suffix; }
            set { _ant_serial_num_uses_suffix = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string ant_serial_num_uses_array_id
        {
            get { return _ant_serial_num_uses_array_id; }
            set { _ant_serial_num_uses_array_id = value; }
        }

        /// <summary>
        /// The write-enable flags are stored the same way as the serial-number flags and fill the
        /// lower three mask bits: op bands bit 12, beamwidth bit 11, gain bit 10.
        /// </summary>
        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string beamwidth_is_write_enabled
        {
            get { return _beamwidth_is_write_enabled; }
            set { _beamwidth_is_write_enabled = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string gain_is_write_enabled
        {
            get { return _gain_is_write_enabled; }
            set { _gain_is_write_enabled = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string op_bands_is_write_enabled
        {
            get { return _op_bands_is_write_enabled; }
            set { _op_bands_is_write_enabled = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band1_model
        {
            get { return _band1_model; }
            set { _band1_model = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band2_model
        {
            get { return _band2_model; }
            set { _band2_model = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band3_model
        {
            get { return _band3_model; }
            set { _band3_model = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band4_model
        {
            get { return _band4_model; }
            set { _band4_model = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band5_model
        {
            get { return _band5_model; }
            set { _band5_model = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band6_model
        {
            get { return _band6_model; }
            set { _band6_model = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band1_freqs
        {
            get { return _band1_freqs; }
            set { _band1_freqs = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band2_freqs
        {
            get { return _band2_freqs; }
            set { _band2_freqs = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band3_freqs
        {
            get { return _band3_freqs; }
            set { _band3_freqs = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band4_freqs
        {
            get { return _band4_freqs; }
            set { _band4_freqs = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band5_freqs
        {
            get { return _band5_freqs; }
            set { _band5_freqs = value; }
        }

        [Category("OEM")]
        [Description("Nokia OEM Data")]
        public string band6_freqs
        {
            get { return _band6_freqs; }
            set { _band6_freqs = value; }
        }

        /// <summary>
        /// Maps a 1-based band number to its model string, so band 3 returns band3_model. Band 0, 7
        /// or any negative number throws a plain Exception naming the band. The result can be null
        /// if the property was never assigned.
        /// </summary>
        public string GetOEM_Band_model(int band)
        {
            switch (band)
            {
                case 1: return band1_model;     
                case 2: return band2_model;        
                case 3: return band3_model;        
                case 4: return band4_model;        
                case 5: return band5_model;        
                case 6: return band6_model;
                default: throw new Exception(String.Format("Invaild Band: {0}", band));
            }
        }

        /// <summary>
        /// Same 1-to-6 mapping as GetOEM_Band_model but for the frequency strings, with the same
        /// exception for any other number.
        /// </summary>
        public string GetOEM_Band_freqs(int band)
        {
            switch (band)
            {
                case 1: return band1_freqs;
                case 2: return band2_freqs;
                case 3: return band3_freqs;
                case 4: return band4_freqs;
                case 5: return band5_freqs;
                case 6: return band6_freqs;
                default: throw new Exception(String.Format("Invaild Band: {0}", band));
            }
        }

        /// <summary>
        /// Builds a 16-bit mask with one bit per flag, from bit 15 down to bit 10; bits 9 to 0 are
        /// always zero. Each flag goes through Convert.ToByte, where null gives 0, a non-numeric
        /// string throws FormatException and a value above 255 throws OverflowException. Example:
        /// prefix "1", array id "1", gain "1", others "0" gives 32768 + 8192 + 1024 = 41984
        /// (0xA400).
        /// </summary>
        public UInt16 GetOEM_Nokia_Mask()
        {
            UInt16 temp = 0;

            // Each step adds a power of two as a double and casts back to UInt16. The largest
            // possible total, 64512 (0xFC00), still fits, so no cast overflows.
            temp = (UInt16)(temp + (Convert.ToByte(ant_serial_num_uses_prefix) > 0 ? Math.Round(Math.Pow(2, 15)) : 0));
            temp = (UInt16)(temp + (Convert.ToByte(ant_serial_num_uses_suffix) > 0 ? Math.Round(Math.Pow(2, 14)) : 0));
            temp = (UInt16)(temp + (Convert.ToByte(ant_serial_num_uses_array_id) > 0 ? Math.Round(Math.Pow(2, 13)) : 0));
            temp = (UInt16)(temp + (Convert.ToByte(op_bands_is_write_enabled) > 0 ? Math.Round(Math.Pow(2, 12)) : 0));
            temp = (UInt16)(temp + (Convert.ToByte(beamwidth_is_write_enabled) > 0 ? Math.Round(Math.Pow(2, 11)) : 0));
            temp = (UInt16)(temp + (Convert.ToByte(gain_is_write_enabled) > 0 ? Math.Round(Math.Pow(2, 10)) : 0));

            return temp;
        }

        /// <summary>
        /// Within this class, _is_Active is only set to false by the constructor and copied by
        /// Clone; Is_Active exposes it without a setter.
        /// </summary>
        private bool _is_Active;
        public bool Is_Active { get { return _is_Active; } }

        /// <summary>
        /// Copies every field into a new instance through the property setters. Strings are
        /// immutable, so sharing their references gives an independent copy.
        /// </summary>
        public object Clone()
        {
            Ngcr2s_OEM clone = new Ngcr2s_OEM();

            clone.ant_serial_num_uses_array_id = this.ant_serial_num_uses_array_id;
            clone.ant_serial_num_uses_prefix = this.ant_serial_num_uses_prefix;
            clone.ant_serial_num_uses_suffix = this.ant_serial_num_uses_suffix;
            clone.band1_freqs = this.band1_freqs;
            clone.band1_model = this.band1_model;
            clone.band2_freqs = this.band2_freqs;
            clone.band2_model = this.band2_model;
            clone.band3_freqs = this.band3_freqs;
            clone.band3_model = this.band3_model;
            clone.band4_freqs = this.band4_freqs;
            clone.band4_model = this.band4_model;
            clone.band5_freqs = this.band5_freqs;
            clone.band5_model = this.band5_model;
            clone.band6_freqs = this.band6_freqs;
            clone.band6_model = this.band6_model;
            clone.beamwidth_is_write_enabled = this.beamwidth_is_write_enabled;
            clone.gain_is_write_enabled = this.gain_is_write_enabled;
            // Assigned through the private field because Is_Active has no setter; without this
            // line the clone would always report false.
            clone._is_Active = this._is_Active;
            clone.OEM_FactoryCode = this.OEM_FactoryCode;
            clone.OEM_MfgWeek = this.OEM_MfgWeek;
            clone.OEM_MfgYear = this.OEM_MfgYear;
            clone.OEM_ProductNum = this.OEM_ProductNum;
            clone.OEM_SequenceNo = this.OEM_SequenceNo;
            clone.OEM_UIDSuffix = this.OEM_UIDSuffix;
            clone.OEM_UIDPrefix = this.OEM_UIDPrefix;
            clone.OEM_VendorCode = this.OEM_VendorCode;
            clone.op_bands_is_write_enabled = this.op_bands_is_write_enabled;
  
            return clone;
        }

        /// <summary>
        /// Only factory code, year, week and sequence number become empty strings; every other
        /// string stays null until assigned. Callers of the band lookups may therefore receive
        /// null, while the mask treats a null flag as 0.
        /// </summary>
        public Ngcr2s_OEM()
        {
            // OEM 
            _OEM_FactoryCode = string.Empty;
            _OEM_MfgYear = string.Empty;
            _OEM_MfgWeek = string.Empty;
            _OEM_SequenceNo = string.Empty;
            _is_Active = false;
        }
    }
}
