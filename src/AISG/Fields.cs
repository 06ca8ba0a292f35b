/*
 * Models one AISG data field as a field number plus its raw bytes, and holds the rules the program
 * applies to such fields. Static helpers work from a field number alone: its byte length under
 * AISG 1.1 or 2.0, whether it counts as a TMA field, whether a 3GPP release supports it, and its
 * name as text in both directions. Instance methods read the stored bytes into text, integers or
 * beam-width lists, and decide whether the field is read-only, in general or for one product.
 * getNewRawValue builds a value to write that, for most field numbers, differs from the current
 * bytes. The byte-reading methods other than ConvertRawValueTostring do not check RawValue for
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Swap_Configuration.AISG
{
    /// <summary>
    /// Marked serializable so .NET serialization can copy an instance with its field number and
    /// byte array; the copy constructor gives a deep copy of the bytes without serialization.
    /// </summary>
    [Serializable]
    public class Fields
    {
        /// <summary>
        /// Values are the field numbers themselves, not a sequence: band fields 8 and 9 follow
        /// MinSupportedTilt's 7, and the install and site fields start at 33. A new member needs
        /// cases in getFieldLength, both name converters and getNewRawValue, or it falls to their
        /// defaults (length 0, empty name, enumAntennaModel, empty array).
        /// </summary>
        public enum enumFieldNo
        {
            enumAntennaModel = 1,
            enumAntennaSerial = 2,
            enumAntennaFreqBands3 = 3,
            enumAntennaFreqBands8 = 8,
            enumAntennaFreqBands9 = 9,
            enumAntennaBeamWidth = 4,
            enumAntennaGain = 5,
            enumMaxSupportedTilt = 6,
            enumMinSupportedTilt = 7,
            enumInstallDate = 33,
            enumInstallerID = 34,
            enumBaseStationID = 35,
            enumSectorID = 36,
            enumAntennaBearing = 37,
            enumMechTilt = 38,

            enumTMASubunitType = 19,
            enumTMASubunitRXBand = 20,
            enumTMASubunitTXBand = 21,
            enumTMASubunitMaxGain = 22,
            enumTMASubunitMinGain = 23,
            enumTMASubunitGainRes = 24
        }

        #region Private members
        private enumFieldNo _fieldNo;
        /// <summary>
        /// Holds the field's bytes; it stays null until set through RawValue or CopyRawValue.
        /// </summary>
        private byte[] _rawValue;
        #endregion Private members

        #region Construction
        public Fields() { }
        /// <summary>
        /// Copies the bytes into a new array, so the copy and the source can be edited separately.
        /// src_field and its RawValue must not be null.
        /// </summary>
        public Fields(Fields src_field)
        {
            FieldNo = src_field.FieldNo;
            RawValue = new byte[src_field.RawValue.Length];
            Array.Copy(src_field.RawValue, RawValue, src_field.RawValue.Length);
        }
        #endregion Construction

        #region Public methods
        /// <summary>
        /// Byte length of a field's value. Only enumAISG11 changes the answer, and only for beam
        /// width, gain, base station ID, sector ID and mechanical tilt. Every other version gets
        /// the AISG 2.0 lengths, so beam width is 3 bytes under 1.1 and 8 otherwise. Unknown field
        /// numbers give 0.
        /// </summary>
        public static int getFieldLength(enumFieldNo fieldNo, enumAISGVersion aisgVer = enumAISGVersion.enumAISG20)
        {
            switch(fieldNo)
            {
                case enumFieldNo.enumAntennaModel: return 15;
                case enumFieldNo.enumAntennaSerial: return 17;                 
                case enumFieldNo.enumAntennaFreqBands3: return 2;
                case enumFieldNo.enumAntennaFreqBands8: return 2;
                case enumFieldNo.enumAntennaFreqBands9: return 2;
                case enumFieldNo.enumAntennaBeamWidth: 
                    if (aisgVer == enumAISGVersion.enumAISG11) return 3;
                    else return 8;
                case enumFieldNo.enumAntennaGain:
                    if (aisgVer == enumAISGVersion.enumAISG11) return 3;
                    else return 4;
                case enumFieldNo.enumMaxSupportedTilt: return 2;
                case enumFieldNo.enumMinSupportedTilt: return 2;
                case enumFieldNo.enumInstallDate: return 6;
                case enumFieldNo.enumInstallerID: return 5;
                case enumFieldNo.enumBaseStationID:
                    if (aisgVer == enumAISGVersion.enumAISG11) return 12;
                    else return 32;
                case enumFieldNo.enumSectorID:
                    if (aisgVer == enumAISGVersion.enumAISG11) return 4; 
                    else return 32;
                case enumFieldNo.enumAntennaBearing: return 2;
                case enumFieldNo.enumMechTilt:
                    if (aisgVer == enumAISGVersion.enumAISG11) return 1;
                    else return 2;

                case enumFieldNo.enumTMASubunitType: return 1;
                case enumFieldNo.enumTMASubunitRXBand: return 4;
                case enumFieldNo.enumTMASubunitTXBand: return 4;
                case enumFieldNo.enumTMASubunitMaxGain: return 1;
                case enumFieldNo.enumTMASubunitMinGain: return 1;
                case enumFieldNo.enumTMASubunitGainRes: return 1;
                default: return 0;
            }
        }

        /// <summary>
        /// True when both lists have the same count and each field in src1 has some field in src2
        /// with the same number and byte-for-byte equal RawValue. A null list on either side gives
        /// false, even when both are null. Order never matters, and matching is not one-to-one:
        /// src1 {A, A} against src2 {A, B} passes, because both A entries find the same A.
        /// </summary>
        public static bool CompareFields(IList<Fields> src1, IList<Fields> src2)
        {
            if (src1 != null && src2 != null)
            {
                if (src1.Count != src2.Count) return false;
                foreach (Fields src1_field in src1)
                {
                    Fields src2_field = null;
                    // The inner loop scans all of src2 without stopping at a match; only whether a
                    // match exists is used.
                    foreach (Fields field in src2)
                    {
                        if (field.FieldNo == src1_field.FieldNo &&
                            field.RawValue.SequenceEqual(src1_field.RawValue))
                        {
                            src2_field = field;
                        }
                    }
                    if (src2_field == null) return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Besides the six TMA subunit fields, antenna gain and the band fields numbered 8 and 9
        /// count as TMA fields here. Band field 3 does not.
        /// </summary>
        public static bool IsTMAField(enumFieldNo fieldNo)
        {
            switch(fieldNo)
            {
                case enumFieldNo.enumAntennaGain:
                case enumFieldNo.enumAntennaFreqBands8:
                case enumFieldNo.enumAntennaFreqBands9:
                case enumFieldNo.enumTMASubunitType:
                case enumFieldNo.enumTMASubunitRXBand:
                case enumFieldNo.enumTMASubunitTXBand:
                case enumFieldNo.enumTMASubunitMaxGain:
                case enumFieldNo.enumTMASubunitMinGain:
                case enumFieldNo.enumTMASubunitGainRes:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only Release_6 excludes anything, namely band fields 8 and 9. Every other release, and
        /// every other field under Release_6, is supported.
        /// </summary>
        public static bool FieldIsSupportedUnder3GPPRelease(enumFieldNo fieldNo, enum3GPPRelease releaseNum)
        {
            if(releaseNum == enum3GPPRelease.Release_6)
            {
                switch(fieldNo)
                {
                    case enumFieldNo.enumAntennaFreqBands8: return false;
                    case enumFieldNo.enumAntennaFreqBands9: return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the member's own name as text, which is the form ConvertStringToFieldNo reads
        /// back. A value outside the enum gives an empty string.
        /// </summary>
        public static string ConvertFieldNoToString(enumFieldNo fieldNo)
        {
            switch (fieldNo)
            {
                case enumFieldNo.enumAntennaModel:
                    return "enumAntennaModel";
                case enumFieldNo.enumAntennaSerial:
                    return "enumAntennaSerial";
                case enumFieldNo.enumAntennaFreqBands3:
                    return "enumAntennaFreqBands3";
                case enumFieldNo.enumAntennaFreqBands8:
                    return "enumAntennaFreqBands8";
                case enumFieldNo.enumAntennaFreqBands9:
                    return "enumAntennaFreqBands9";
                case enumFieldNo.enumAntennaBearing:
                    return "enumAntennaBearing";
                case enumFieldNo.enumMechTilt:
                    return "enumMechTilt";
                case enumFieldNo.enumMaxSupportedTilt:
                    return "enumMaxSupportedTilt";
                case enumFieldNo.enumMinSupportedTilt:
                    return "enumMinSupportedTilt";
                case enumFieldNo.enumAntennaBeamWidth:
                    return "enumAntennaBeamWidth";
                case enumFieldNo.enumInstallDate:
                    return "enumInstallDate";
                case enumFieldNo.enumInstallerID:
                    return "enumInstallerID";
                case enumFieldNo.enumBaseStationID:
                    return "enumBaseStationID";
                case enumFieldNo.enumSectorID:
                    return "enumSectorID";

                case enumFieldNo.enumTMASubunitType:
                    return "enumTMASubunitType";
                case enumFieldNo.enumTMASubunitMaxGain:
                    return "enumTMASubunitMaxGain";
                case enumFieldNo.enumTMASubunitMinGain:
                    return "enumTMASubunitMinGain";
                case enumFieldNo.enumTMASubunitGainRes:
                    return "enumTMASubunitGainRes";
                case enumFieldNo.enumAntennaGain:
                    return "enumAntennaGain";
                case enumFieldNo.enumTMASubunitRXBand:
                    return "enumTMASubunitRXBand";
                case enumFieldNo.enumTMASubunitTXBand:
                    return "enumTMASubunitTXBand";
                default: 
                    return "";
            }
        }

        /// <summary>
        /// Exact, case-sensitive inverse of ConvertFieldNoToString. Any other text, null included,
        /// gives enumAntennaModel, so an unknown name cannot be told apart from a real antenna
        /// model entry.
        /// </summary>
        public static enumFieldNo ConvertStringToFieldNo(string fieldNo)
        {
            switch (fieldNo)
            {
                case "enumAntennaModel":
                    return enumFieldNo.enumAntennaModel;
                case "enumAntennaSerial":
                    return enumFieldNo.enumAntennaSerial;
                case "enumAntennaFreqBands3":
                    return enumFieldNo.enumAntennaFreqBands3;
                case "enumAntennaFreqBands8":
                    return enumFieldNo.enumAntennaFreqBands8;
                case "enumAntennaFreqBands9":
                    return enumFieldNo.enumAntennaFreqBands9;
                case "enumAntennaBearing":
                    return enumFieldNo.enumAntennaBearing;
                case "enumMechTilt":
                    return enumFieldNo.enumMechTilt;
                case "enumMaxSupportedTilt":
                    return enumFieldNo.enumMaxSupportedTilt;
                case "enumMinSupportedTilt":
                    return enumFieldNo.enumMinSupportedTilt;
                case "enumAntennaBeamWidth":
                    return enumFieldNo.enumAntennaBeamWidth;
                case "enumInstallDate":
                    return enumFieldNo.enumInstallDate;
                case "enumInstallerID":
                    return enumFieldNo.enumInstallerID;
                case "enumBaseStationID":
                    return enumFieldNo.enumBaseStationID;
                case "enumSectorID":
                    return enumFieldNo.enumSectorID;
                case "enumTMASubunitType":
                    return enumFieldNo.enumTMASubunitType;
                case "enumTMASubunitMaxGain":
                    return enumFieldNo.enumTMASubunitMaxGain;
                case "enumTMASubunitMinGain":
                    return enumFieldNo.enumTMASubunitMinGain;
                case "enumTMASubunitGainRes":
                    return enumFieldNo.enumTMASubunitGainRes;
                case "enumAntennaGain":
                    return enumFieldNo.enumAntennaGain;
                case "enumTMASubunitRXBand":
                    return enumFieldNo.enumTMASubunitRXBand;
                case "enumTMASubunitTXBand":
                    return enumFieldNo.enumTMASubunitTXBand;
                default: 
                    return enumFieldNo.enumAntennaModel;
            }
        }
        #endregion Public methods
       
        #region Public properties
        public enumFieldNo FieldNo
        {
            get { return _fieldNo; }
            set { _fieldNo = value; }
        }		
        public byte[] RawValue
        {
            get { return _rawValue; }
            set { _rawValue = value; }
        }
        #endregion Public properties

        #region Public methods
        /// <summary>
        /// Replaces RawValue with a new array of length bytes taken from payload starting at
        /// start_idx; start_idx 3 with length 2 takes payload[3] and payload[4]. The range must lie
        /// inside payload. If it does not, Array.Copy throws after the new zero-filled array is
        /// already stored.
        /// </summary>
        public void CopyRawValue(byte[] payload, int start_idx, int length)
        {
            _rawValue = new byte[length];
            Array.Copy(payload, start_idx, _rawValue, 0, length);
        }

        /// <summary>
        /// Check if the field should be Read Only.
        /// </summary>
        /// <returns>True for the supported tilt range and the TMA subunit fields</returns>
        public bool IsReadOnly()
        {
            // This list is also the fallback for IsReadOnly(string) whenever the product is not
            // S360.
            switch (FieldNo)
            {
                case enumFieldNo.enumMaxSupportedTilt:
                case enumFieldNo.enumMinSupportedTilt:
                case enumFieldNo.enumTMASubunitType:
                case enumFieldNo.enumTMASubunitRXBand:
                case enumFieldNo.enumTMASubunitTXBand:
                case enumFieldNo.enumTMASubunitMaxGain:
                case enumFieldNo.enumTMASubunitMinGain:
                case enumFieldNo.enumTMASubunitGainRes:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Six fields are held as text. ConvertRawValueTostring decodes only these and returns an
        /// empty string for the rest.
        /// </summary>
        public bool IsASCIIField()
        {
            switch (FieldNo)
            {
                case enumFieldNo.enumAntennaModel:
                case enumFieldNo.enumAntennaSerial:
                case enumFieldNo.enumInstallDate:
                case enumFieldNo.enumInstallerID:
                case enumFieldNo.enumBaseStationID:
                case enumFieldNo.enumSectorID:
                    return true;
            }
            return false;
        }
        public bool IsSupportedUnder3GPPRelease(enum3GPPRelease releaseNum)
        {
            // Instance form of the static check, using this field's own number.
            return FieldIsSupportedUnder3GPPRelease(FieldNo, releaseNum);
        }        

        // Check if field is read-only when updating production number
        public bool IsReadOnly(string prodNr)
        {
            // prodNr is compared after ToUpper, so "s360" also matches, and prodNr must not be
            // null. For S360 the read-only set is different, not larger. The model, serial, band,
            // beam width, gain and tilt-limit fields become read-only, while the TMA subunit
            // fields become writable. For example, enumTMASubunitType gives false here but true
            // from IsReadOnly().
            if (prodNr.ToUpper() == "S360")
            {
                switch(FieldNo)
                {
                    case enumFieldNo.enumAntennaModel:
                    case enumFieldNo.enumAntennaSerial:
                    case enumFieldNo.enumAntennaFreqBands3:
                    case enumFieldNo.enumAntennaBeamWidth:
                    case enumFieldNo.enumMaxSupportedTilt:
                    case enumFieldNo.enumMinSupportedTilt:
                    case enumFieldNo.enumAntennaGain:
                    case enumFieldNo.enumAntennaFreqBands8:
                    case enumFieldNo.enumAntennaFreqBands9:
                        return true;
                }
                return false;
            }
            return (IsReadOnly() == true);
        }

        /// <summary>
        /// Checks if the Field is null.
        /// </summary>
        public bool IsFieldValueNull()
        {
            // An empty array also counts as null, because the loop finds no non-zero byte. A null
            // RawValue throws.
            for (int i = 0; i < _rawValue.Length; i++)
            {
                if (_rawValue[i] !=0 )
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Produces readable text only for the model, serial and TMA subunit fields. Every other
        /// field, including the installation data, yields an empty string.
        /// </summary>
        public string Parse()
        {
            string s = string.Empty;           
            switch (_fieldNo)
            {
                case enumFieldNo.enumAntennaModel:
                case enumFieldNo.enumAntennaSerial:
                    return Utils.bytesToString(this._rawValue);
                case enumFieldNo.enumTMASubunitType:
                    // Bit 0 alone gives "Pre-LNA", and "Post-LNA" needs bits 0 and 1 both set. So
                    // 0x01 gives "Pre-LNA", 0x07 gives "Pre-LNA, Post-LNA", and 0x02 gives an
                    // empty string.
                    if ((this._rawValue[0] & 1) == 1) s += "Pre-LNA";
                    if ((this._rawValue[0] & 3) == 3)
                    {
                        if (s.Length > 0) s += ", ";
                        s += "Post-LNA";
                    }
                    return s;
                case enumFieldNo.enumTMASubunitRXBand:
                case enumFieldNo.enumTMASubunitTXBand:
                    // The band value is read as two parts starting at byte offsets 0 and 2. Each
                    // part is formatted by Utils.getFreqString, and the two are joined with ", ".
                    s = Utils.getFreqString(this._rawValue, 0) + ", ";
                    s += Utils.getFreqString(this._rawValue, 2);
                    return s;
                case enumFieldNo.enumTMASubunitMaxGain:
                case enumFieldNo.enumTMASubunitMinGain:
                case enumFieldNo.enumTMASubunitGainRes:
                    // Only the first byte is shown, as an unsigned decimal; 0x38 gives "56".
                    return this._rawValue[0].ToString();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reads the bytes little-endian, weighting byte i by 256^i, so {0x34, 0x12} gives 0x1234 =
        /// 4660. With four bytes and a last byte of 0x80 or more, the sum turns negative. Beyond
        /// four bytes the result is no longer a plain little-endian value, because C# uses only the
        /// low five bits of an int shift count, so byte 4 is added unshifted.
        /// </summary>
        public int ConvertRawValueToInt()
        {
            int ret = 0;
            for (int i = 0; i < _rawValue.Length; ++i)
            {
                ret += _rawValue[i] << 8 * i;
            }
            return ret;
        }

        public uint ConvertRawValueToUInt()
        {
            // Same little-endian sum as ConvertRawValueToInt, built in a uint, so a 4-byte value
            // whose top byte is 0x80 or more stays positive.
            uint ret = 0;
            for (int i=0; i<_rawValue.Length; ++i)
            {
                ret += (uint)_rawValue[i] << 8*i;
            }
            return Convert.ToUInt32(ret);
        }

        /// <summary>
        /// Reads the beam width bytes as little-endian 16-bit values, one per pair, and joins them
        /// with ", ". The 8-byte value {2,3,4,5,6,7,8,9} gives "770, 1284, 1798, 2312". A trailing
        /// odd byte is ignored, so a 3-byte AISG 1.1 value yields one number. Any other field gives
        /// an empty string.
        /// </summary>
        public string ConverBeamWidthToString()
        {
            string retStr = string.Empty;
            if (FieldNo == enumFieldNo.enumAntennaBeamWidth)
            {
                for (int i=0; i<_rawValue.Length-1; i+=2)
                {
                    int val = _rawValue[i] + (_rawValue[i + 1] << 8);
                    retStr += val.ToString();
                    // A separator is added only when another full pair starts at i + 2, which
                    // needs index i + 3 to be inside the array.
                    if (i + 3 < _rawValue.Length)
                        retStr += ", ";
                }
            }
            return retStr;

        }

        /// <summary>
        /// Builds text one character per byte, dropping every 0 and 255 byte wherever it appears,
        /// so padding at either end and gaps in the middle vanish. A null array or a non-ASCII
        /// field gives an empty string.
        /// </summary>
        public string ConvertRawValueTostring()
        {
            string retStr = string.Empty;
            if (_rawValue != null)
            {
                if (IsASCIIField())
                {
                    for (int i = 0; i < _rawValue.Length; ++i)
                    {
                        if (_rawValue[i] != Convert.ToByte(0) && _rawValue[i] != Convert.ToByte(255))
                        {
                            retStr += Convert.ToChar(_rawValue[i]);
                        }
                    }
                }
            }
            return retStr;
        }
        #endregion Public methods

        #region Public methods
        /// <summary>
        /// Picks a value to write for the current field. Most fields have a primary value, and if
        /// RawValue already equals it exactly, an alternate is returned instead, so the result
        /// differs from the current bytes. Text lengths always come from AISG 2.0, even for a 1.1
        /// unit. The TMA type, gain-limit and tilt-limit fields get fixed values with no toggle,
        /// and an unknown field gets an empty array. For toggled fields, a null RawValue throws at
        /// SequenceEqual.
        /// </summary>
        public byte[] getNewRawValue()
        {
            byte[] newRawValue = new byte[0];
            switch (FieldNo)
            {
                case enumFieldNo.enumAntennaModel:
                    // The second argument is 15 - 3 = 12, the room left after the text within the
                    // AISG 2.0 model length.
                    newRawValue = Utils.stringToBytes("YYY", getFieldLength(FieldNo,enumAISGVersion.enumAISG20)- "YYY".Length, ' ');// YYY padded to length 15
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return Utils.stringToBytes("ZZZ", getFieldLength(FieldNo, enumAISGVersion.enumAISG20) - "ZZZ".Length, ' '); // ZZZ padded to length 15
                    }
                    return newRawValue;
                case enumFieldNo.enumAntennaSerial:
                    newRawValue = Utils.stringToBytes("XXX", getFieldLength(FieldNo, enumAISGVersion.enumAISG20) - "XXX".Length, ' '); // XXX padded to length 17
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return Utils.stringToBytes("ZZZ", getFieldLength(FieldNo, enumAISGVersion.enumAISG20) - "ZZZ".Length, ' '); // ZZZ padded to length 17
                    }
                    return newRawValue;
                case enumFieldNo.enumAntennaFreqBands3:
                case enumFieldNo.enumAntennaFreqBands8:
                case enumFieldNo.enumAntennaFreqBands9:
                    // Only the exact two bytes {2, 3} trigger the swapped pair. Any other current
                    // value, of whatever length, gets {2, 3}.
                    newRawValue = new byte[] { 2, 3 };// {693 MHz, 803 Mhz}
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return new byte[] { 3, 2 };//803, 693                   
                    }
                    return newRawValue;
                case enumFieldNo.enumAntennaBearing:
                    newRawValue = new byte[] { 252, 13 };// 13 FC (-2.0-300deg;  antenna installed facing north)
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return new byte[] { 10, 0 }; // 10 00
                    }
                    return newRawValue;
                // Both values are two bytes, the AISG 2.0 length, even though AISG 1.1 gives
                // mechanical tilt one byte.
                case enumFieldNo.enumMechTilt:
                    newRawValue = new byte[] { 8, 7 };// 08 07 (8.0 deg; 7 deg)
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return new byte[] { 248, 248 }; // F8 F8 (-8.0 deg; -8.0 deg)
                    }
                    return newRawValue;
                // Eight bytes match the AISG 2.0 beam width length. ConverBeamWidthToString reads
                // the reversed alternate as 2057, 1543, 1029, 515.
                case enumFieldNo.enumAntennaBeamWidth:
                    newRawValue = new byte[] { 2, 3, 4, 5, 6, 7, 8, 9 };// 02 03 04 05 06 07 08 09
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return new byte[] { 9, 8, 7, 6, 5, 4, 3, 2 }; // 09 08 07 06 05 04 03 02
                    }
                    return newRawValue;
                case enumFieldNo.enumInstallDate:
                    // Install date and installer ID are written at exactly their field lengths of
                    // 6 and 5 characters, so no pad count is passed.
                    newRawValue = Utils.stringToBytes("140101");// "140101" - 1 Jan 2014
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return Utils.stringToBytes("130101"); // "130101" - 1 Jan 2013
                    }
                    return newRawValue;
                case enumFieldNo.enumInstallerID:
                    newRawValue = Utils.stringToBytes("PQRXY");// PQR = company ID, XY – tower installer ID
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return Utils.stringToBytes("ABCXY"); // ABC = company ID, XY – tower installer ID
                    }
                    return newRawValue;
                case enumFieldNo.enumBaseStationID:
                    // The pad count is 32 - 4 = 28 for the primary text and 32 - 5 = 27 for the
                    // alternate, using the AISG 2.0 base station length.
                    newRawValue = Utils.stringToBytes("GVS-", getFieldLength(FieldNo, enumAISGVersion.enumAISG20) - "GVS-".Length, ' '); // GVS-           
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return Utils.stringToBytes("TJzzz", getFieldLength(FieldNo, enumAISGVersion.enumAISG20) - "TJzzz".Length, ' '); // TJzzz
                    }
                    return newRawValue;
                case enumFieldNo.enumSectorID:
                    // Sector ID uses the same 32-byte AISG 2.0 length, giving pad counts of 28 and
                    // 27.
                    newRawValue = Utils.stringToBytes("S360", getFieldLength(FieldNo, enumAISGVersion.enumAISG20) - "S360".Length, ' '); // S360
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return Utils.stringToBytes("TJ360", getFieldLength(FieldNo, enumAISGVersion.enumAISG20) - "TJ360".Length, ' '); // TJ360
                    }
                    return newRawValue;
                case enumFieldNo.enumTMASubunitType:
                   // Always 0x07, which Parse shows as "Pre-LNA, Post-LNA". It is not toggled, so
                   // writing it again over the same value leaves no visible change.
                   return new byte[] { 0x07 };
                case enumFieldNo.enumTMASubunitMaxGain:
                    return new byte[] {0x00};// 0 dBm
                case enumFieldNo.enumTMASubunitMinGain:
                    return new byte[] { 0x38 };// 56 dBm

                case enumFieldNo.enumTMASubunitGainRes:
                    return new byte[] { 0x38 }; // 56 0.4 dBm

                // Four bytes, the AISG 2.0 gain length. The RX and TX band fields below use the
                // same pair of arrays.
                case enumFieldNo.enumAntennaGain:
                    newRawValue = new byte[] { 2, 3, 4, 5 };// 02 03 04 05 
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return new byte[] { 9, 8, 7, 6 }; // 09 08 07 06
                    }
                    return newRawValue;
                case enumFieldNo.enumTMASubunitRXBand:
                case enumFieldNo.enumTMASubunitTXBand:
                    newRawValue = new byte[] { 2, 3, 4, 5 };// 02 03 04 05 
                    if (_rawValue.SequenceEqual(newRawValue))
                    {
                        return new byte[] { 9, 8, 7, 6 }; // 09 08 07 06
                    }
                    return newRawValue;
                // The tilt limits get fixed values with no toggle. IsReadOnly() marks both as
                // read-only.
                case enumFieldNo.enumMaxSupportedTilt:
                    newRawValue = new byte[] { 0, 0 }; // 00 00
                    return newRawValue;
                case enumFieldNo.enumMinSupportedTilt:
                    newRawValue = new byte[] { 16, 16 }; // {10,10}
                    return newRawValue;
                // An unknown field number gets the empty array created at the start.
                default:
                    return newRawValue;
            }
        }
        #endregion Public methods
    }
}
