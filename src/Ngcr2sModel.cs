/*
 * Loads one antenna configuration INI file into a header, an OEM block and a list of per-band
 * records, and can split that model into several models, one per pipe-separated RetMap entry. The
 * filename constructor sets the path on ReadIni and reads the header first, because the band count
 * found there decides how many band sections are read. SplitToSubList checks that the
 * pipe-separated maps line up, then builds each sub-model from a deep copy made by Clone. In a
 * sub-model the maps are narrowed to one entry, the chosen bands are renumbered from 1 and
 * HideRetArr is filtered. Any parsing or lookup error goes back to the caller as an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;

namespace Swap_Configuration
{
    /// <summary>
    /// MODEL.
    /// Data from NGCR2sDefault.ini
    /// </summary>
    public class Ngcr2sModel : ICloneable
    {
        /// <summary>
        /// One entry per band section read from the file, with BandNumber running from 1 in file
        /// order; SplitToSubList looks bands up by that number and renumbers the copies it keeps.
        /// </summary>
        public List<Ngcr2s_Band> Bands;
        public Ngcr2s_Header Header;
        public Ngcr2s_OEM OEM;

        /// <summary>
        /// Zero for a model loaded from a file; in models returned by SplitToSubList it is the
        /// position of that model's entry in the pipe-separated RetMap.
        /// </summary>
        public int RetIndex
        {
            get;
            set;
        }
        /// <summary>
        /// Path passed to every read in the loaders; Clone does not copy it, so cloned and split
        /// models hold an empty string here.
        /// </summary>
        public string IniFile
        {
            get;
            set;
        }

        /// <summary>
        /// Builds an empty model without reading any file; Clone starts from this and then replaces
        /// the header, OEM and band list.
        /// </summary>
        public Ngcr2sModel()
        {
            this.RetIndex = 0;
            this.IniFile = string.Empty;
            this.Bands = new List<Ngcr2s_Band>();
            this.Header = new Ngcr2s_Header();
            this.OEM = new Ngcr2s_OEM();
        }

        /// <summary>
        /// Builds a model and fills it at once from the given INI path.
        /// </summary>
        public Ngcr2sModel(string filename)
        {
            this.RetIndex = 0;
            this.IniFile = filename;
            this.Bands = new List<Ngcr2s_Band>();
            this.Header = new Ngcr2s_Header();
            this.OEM = new Ngcr2s_OEM();

            // Set on ReadIni itself rather than on this instance, so the last model constructed
            // from a file decides this value for every user of ReadIni.
            ReadIni.INI_File = filename;
            LoadDataFromFile();
        }

        private void LoadDataFromFile()
        {
            LoadHeaderDataFromFile();
            // Band sections are read only when the header reports a positive count; zero, a
            // negative value or a missing key leaves Bands empty.
            if (this.Header.NumberOfBands > 0) LoadBandDataFromFile();
        }

        private void LoadHeaderDataFromFile()
        {
            // Takes the text after the backslash before the last "\Vendor_" and strips the file
            // name: "C:\cfg\Vendor_A\M1\NGCR2sDefault.ini" gives "Vendor_A\M1". If "\Vendor_" is
            // absent, LastIndexOf returns -1, the +1 makes it 0, and the whole path is kept apart
            // from the file name.
            this.Header.AntennaFullModel = IniFile.Substring(IniFile.LastIndexOf("\\Vendor_") + 1).Replace("\\NGCR2sDefault.ini", "");
            this.Header.AntennaModel = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[Header]", "AntennaModel", String.Empty, IniFile));
            // A value that cannot be converted makes Convert throw and stops loading; of the
            // header reads only NumberOfConnectors below guards against that.
            this.Header.NumberOfBands = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile("[Header]", "NumberOfBands", 0, IniFile));

            try
            {
                // NumberOfConnectors is held as text; the value is passed through an int
                // conversion first, so "02" is stored as "2".
                this.Header.NumberOfConnectors = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile("[Header]", "NumberOfConnectors", 1, IniFile)).ToString();
            }
            catch
            {
                // Any failure while reading or converting this key falls back to one connector.
                this.Header.NumberOfConnectors = "1";
            }

            this.Header.DrivePowerLevel = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile("[Header]", "DrivePowerLevel", 350, IniFile));
            this.Header.IndexPowerLevel = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile("[Header]", "IndexPowerLevel", 250, IniFile));
            this.Header.BoostTemp = Convert.ToSingle(ReadIni.LoadNGCRDataFromFile("[Header]", "BoostTemp", -25.0f, IniFile));
            this.Header.DriveBoostPowerLevel = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile("[Header]", "DriveBoostPowerLevel", 500, IniFile));
            this.Header.IndexBoostPowerLevel = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile("[Header]", "IndexBoostPowerLevel", 300, IniFile));
            this.Header.ProtocolMode = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[Header]", "ProtocolMode", String.Empty, IniFile));
            this.Header.ScrewPitch = Convert.ToSingle(ReadIni.LoadNGCRDataFromFile("[Header]", "ScrewPitch", 2.116f, IniFile));

            // Apart from the [Header] keys above, the header also takes values from the [Hardware]
            // and [RET] sections.
            this.Header.SbtPort = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile("[Hardware]", "SbtPort", 0, IniFile));
            this.Header.ShipOffsetTilt = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[RET]", "ShipOffsetTilt", "", IniFile));
            this.Header.PositionSensing = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile("[RET]", "PositionSensing", 0, IniFile));
            // RetMap, SbtMap, AilpMap, cRETv2s_pn and cRETv2s_type are pipe-separated lists that
            // SplitToSubList later splits entry by entry and checks against each other.
            this.Header.RetMap = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[RET]", "RetMap", String.Empty, IniFile));
            this.Header.SbtMap = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[RET]", "SbtMap", String.Empty, IniFile));
            this.Header.AilpMap = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[RET]", "AilpMap", String.Empty, IniFile));
            this.Header.CalPort = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[RET]", "CalPort", String.Empty, IniFile));
            this.Header.BeamMaster = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[RET]", "BeamMaster", String.Empty, IniFile));
            this.Header.AilpNumber = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[RET]", "AilpNumber", String.Empty, IniFile));
            // Only HideRetArr and cRETv2s_pn are trimmed of surrounding white space; the other
            // [RET] strings are stored as read.
            this.Header.HideRetArr = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[RET]", "HideRetArr", String.Empty, IniFile)).Trim();
            this.Header.cRETv2s_pn = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[RET]", "cRETv2s_pn", String.Empty, IniFile)).Trim();
            this.Header.cRETv2s_type = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[RET]", "cRETv2s_type", String.Empty, IniFile));

            // All OEM values are kept as strings, and the six band model and frequency pairs are
            // read whatever NumberOfBands says.
            this.OEM.OEM_VendorCode = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "OEM_VendorCode", String.Empty, IniFile));
            this.OEM.OEM_UIDPrefix = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "OEM_UIDPrefix", String.Empty, IniFile));
            this.OEM.OEM_UIDSuffix = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "OEM_UIDSuffix", String.Empty, IniFile));
            this.OEM.OEM_FactoryCode = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "OEM_FactoryCode", String.Empty, IniFile));
            this.OEM.OEM_MfgYear = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "OEM_MfgYear", String.Empty, IniFile));
            this.OEM.OEM_MfgWeek = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "OEM_MfgWeek", String.Empty, IniFile));
            this.OEM.OEM_SequenceNo = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "OEM_SequenceNo", String.Empty, IniFile));
            this.OEM.OEM_ProductNum = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "OEM_ProductNum", String.Empty, IniFile));
            this.OEM.ant_serial_num_uses_prefix = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "ant_serial_num_uses_prefix", String.Empty, IniFile));
            this.OEM.ant_serial_num_uses_suffix = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "ant_serial_num_uses_suffix", String.Empty, IniFile));
            this.OEM.ant_serial_num_uses_array_id = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "ant_serial_num_uses_array_id", String.Empty, IniFile));
            this.OEM.op_bands_is_write_enabled = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "op_bands_is_write_enabled", String.Empty, IniFile));
            this.OEM.beamwidth_is_write_enabled = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "beamwidth_is_write_enabled", String.Empty, IniFile));
            this.OEM.gain_is_write_enabled = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "gain_is_write_enabled", String.Empty, IniFile));
            this.OEM.band1_model = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band1_model", String.Empty, IniFile));
            this.OEM.band2_model = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band2_model", String.Empty, IniFile));
            this.OEM.band3_model = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band3_model", String.Empty, IniFile));
            this.OEM.band4_model = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band4_model", String.Empty, IniFile));
            this.OEM.band5_model = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band5_model", String.Empty, IniFile));
            this.OEM.band6_model = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band6_model", String.Empty, IniFile));
            this.OEM.band1_freqs = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band1_freqs", String.Empty, IniFile));
            this.OEM.band2_freqs = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band2_freqs", String.Empty, IniFile));
            this.OEM.band3_freqs = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band3_freqs", String.Empty, IniFile));
            this.OEM.band4_freqs = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band4_freqs", String.Empty, IniFile));
            this.OEM.band5_freqs = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band5_freqs", String.Empty, IniFile));
            this.OEM.band6_freqs = Convert.ToString(ReadIni.LoadNGCRDataFromFile("[VINP]", "band6_freqs", String.Empty, IniFile));
        }

        private void LoadBandDataFromFile()
        {
            // Bounds are inclusive, so NumberOfBands = 3 reads sections "[Ngcr2s_Band1]" through
            // "[Ngcr2s_Band3]".
            for (var i = 1; i <= this.Header.NumberOfBands; i++)
            {
                var band = new Ngcr2s_Band();
                var Ngcr2s_BandX = "[Ngcr2s_Band" + i.ToString() + "]";

                // BandNumber comes from the loop index and not from the file, which is what the
                // numbers in RetMap are matched against.
                band.BandNumber = i;
                band.AntennaModel = Convert.ToString(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "AntennaModel", String.Empty, IniFile));
                band.ArrayId = Convert.ToString(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "ArrayId", String.Empty, IniFile));
                band.DriveRodId = Convert.ToString(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "DriveRodId", String.Empty, IniFile));
                band.ConnectorNumber = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "ConnectorNumber", 1, IniFile));
                band.SensorLength = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "SensorLength", 105, IniFile));
                band.OverShootDirection = Convert.ToString(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "OverShootDirection", "DownTilt", IniFile));
                band.OverShootAmount = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "OverShootAmount", 779, IniFile));
                band.MinTilt = Convert.ToSingle(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "MinTilt", 0.0f, IniFile));
                band.MaxTilt = Convert.ToSingle(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "MaxTilt", 0.0f, IniFile));
                band.LowFreq = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "LowFreq", 0, IniFile));
                band.HighFreq = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "HighFreq", 0, IniFile));
                band.BeamWidth = Convert.ToString(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "BeamWidth", string.Empty, IniFile));
                band.Gain = Convert.ToString(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "Gain", string.Empty, IniFile));
                band.TiltValues = Convert.ToString(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "TiltValues", String.Empty, IniFile));
                band.SensorValues = Convert.ToString(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "SensorValues", String.Empty, IniFile));
                band.TravelRange = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "TravelRange", 0, IniFile));
                band.NumberOfPoints = Convert.ToInt32(ReadIni.LoadNGCRDataFromFile(Ngcr2s_BandX, "NumberOfPoints", 2, IniFile));

                Bands.Add(band);
            }
        }

        /// <summary>
        /// if 2 or more RETv2s are cascaded.
        /// Split to sublist for individual RETv2
        /// programming will match to each RETv2 to
        /// program and operate their separately.
        /// </summary>
        /// <returns></returns>
        public List<Ngcr2sModel> SplitToSubList()
        {
            // Exceptions from the checks, the number parsing or the band lookup are caught only to
            // be thrown again to the caller.
            try
            {
                var result = new List<Ngcr2sModel>();

                // Each map is split on '|', one segment per sub-model; for example RetMap "1,2|3"
                // has two segments, so SbtMap and AilpMap must also have two.
                var retmap_arr = Header.RetMap.Split('|');
                var retmap_count = retmap_arr.Count();

                var sbtmap_arr = Header.SbtMap.Split('|');
                var sbtmap_count = sbtmap_arr.Count();

                var ailpmap_arr = Header.AilpMap.Split('|');
                var ailpmap_count = ailpmap_arr.Count();

                var cRETv2spn_arr = Header.cRETv2s_pn.Split('|');
                var cRETv2spn_count = cRETv2spn_arr.Count();

                var cRETv2stype_arr = Header.cRETv2s_type.Split('|');
                var cRETv2stype_count = cRETv2stype_arr.Count();

                if (retmap_count == 0) throw new Exception("Parsing Issue! RetMap[] has empty value");
                // SbtMap and AilpMap must always have as many segments as RetMap, otherwise no
                // sub-models are returned.
                if (sbtmap_count != retmap_count) throw new Exception("Inconsistent sbtMap[] Parsing Results");
                if (ailpmap_count != retmap_count) throw new Exception("Inconsistent ailpMap[] Parsing Results");

                // With a single RetMap segment the part-number and type lists are not checked and
                // are copied whole into the one sub-model.
                if (retmap_count > 1)
                {
                    if (cRETv2spn_count != retmap_count) throw new Exception("Inconsistent cRETv2_pn[] Parsing Results");
                    if (cRETv2stype_count != retmap_count) throw new Exception("Inconsistent cRETv2_type[] Parsing Results");
                }

                for (var m = 0; m < retmap_count; m++)
                {
                    // Every sub-model starts as a full deep copy, so changes below do not touch
                    // this model or the other sub-models.
                    var ngcr2s = this.Clone() as Ngcr2sModel;

                    /**
                     * build retmap, sbtmap, ailpmap, cRETv2s[] for each combine RETv2
                     */
                    ngcr2s.RetIndex = m;
                    // The segment's own band numbers are replaced by a 1-based sequence that keeps
                    // the same separators, matching the renumbering of the bands below.
                    ngcr2s.Header.RetMap = BuildSubRetMapString(retmap_arr[m]);
                    ngcr2s.Header.SbtMap = sbtmap_arr[m];
                    ngcr2s.Header.AilpMap = ailpmap_arr[m];

                    if (retmap_count > 1)
                    {
                        ngcr2s.Header.cRETv2s_pn = cRETv2spn_arr[m];
                        ngcr2s.Header.cRETv2s_type = cRETv2stype_arr[m];
                        // With several segments the copied band list is rebuilt from only the
                        // bands this segment names, in the order it names them.
                        ngcr2s.Bands.Clear();

                        // A segment is split on both ';' and ','; each piece must parse as an
                        // integer and match exactly one band, because Single throws when none or
                        // several match.
                        var bandArr = retmap_arr[m].Split(';', ',');

                        for (int x = 0; x < bandArr.Count(); x++)
                        {
                            var bandNum = Convert.ToInt32(bandArr[x]);
                            var theObj = Bands.Where(o => o.BandNumber == bandNum).Single();

                            var newObj = theObj.Clone() as Ngcr2s_Band;
                            // Copies are renumbered from 1: segment "3;5" keeps copies of bands 3
                            // and 5 as bands 1 and 2, and its RetMap becomes "1;2".
                            newObj.BandNumber = x + 1;
                            ngcr2s.Bands.Add(newObj);
                        }
                    }
                    // Recomputed for every sub-model; with one segment it equals the full band
                    // count.
                    ngcr2s.Header.NumberOfBands = ngcr2s.Bands.Count();

                    /**
                     * decide if Hide-ReturningArray applies to this sub-ngcr2s
                     */
                    var hideReturningArr = new List<string>();
                    // The list is read from this model's header, not the copy's, trimmed and
                    // compared with each kept band's ArrayId without regard to case; a name listed
                    // twice, or two bands sharing an ArrayId, produces repeated entries.
                    if (!string.IsNullOrEmpty(Header.HideRetArr))
                    {
                        var hideRetArr = Header.HideRetArr.Split(';', ',');
                        foreach (var hr in hideRetArr)
                        {
                            foreach (var b in ngcr2s.Bands)
                            {
                                if (b.ArrayId.Equals(hr.Trim(), StringComparison.OrdinalIgnoreCase)) hideReturningArr.Add(b.ArrayId);
                            }
                        }
                    }

                    if (hideReturningArr.Count() > 0)
                    {
                        // Matches are stored comma-joined using the band's own ArrayId spelling;
                        // if none of the listed arrays are in this sub-model the value becomes
                        // empty.
                        ngcr2s.Header.HideRetArr = string.Join(",", hideReturningArr);
                    }
                    else
                    {
                        ngcr2s.Header.HideRetArr = string.Empty;
                    }

                    result.Add(ngcr2s);
                }

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Keeps the ',' and ';' separators of a RetMap segment and numbers the slots between them
        /// from 1, so "3,7;9" becomes "1,2;3". The result depends only on how many separators there
        /// are, not on the numbers. A null or empty segment is returned unchanged, and a segment
        /// containing 'x' throws.
        /// </summary>
        private string BuildSubRetMapString(string retmap)
        {
            try
            {
                if (string.IsNullOrEmpty(retmap)) return retmap;

                if (retmap.Contains("x")) throw new Exception("Reserved char x were not allowed");
                var chArr = new List<char>();
                foreach (var ch in retmap)
                {
                    if (ch.Equals(',') || ch.Equals(';'))
                    {
                        chArr.Add(ch);
                    }
                }

                var x = 1;
                var result = x.ToString();
                foreach (var ch in chArr)
                {
                    // The pre-increment gives 2 after the first separator, 3 after the second, and
                    // so on, following the leading "1".
                    result += ch.ToString() + (++x).ToString();
                }

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Makes a deep copy by calling Clone on the header, the OEM block and each band; RetIndex
        /// is copied, but IniFile stays as the empty string set by the default constructor.
        /// </summary>
        public object Clone()
        {
            var result = new Ngcr2sModel();
            result.RetIndex = this.RetIndex;
            result.Header = this.Header.Clone() as Ngcr2s_Header;
            result.OEM = this.OEM.Clone() as Ngcr2s_OEM;
            result.Bands = new List<Ngcr2s_Band>();
            foreach (var band in this.Bands)
            {
                result.Bands.Add(band.Clone() as Ngcr2s_Band);
            }

            return result;
        }
    }
}
