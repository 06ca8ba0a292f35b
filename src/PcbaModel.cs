/*
 * Turns a dash-separated PCBA serial into a return part number, or into an empty string when the
 * serial fails any check. The serial is split into three segments, and its first segment, a
 * hardware digit, decides which segment holds the build code and where the version comes from. The
 * build code is looked up in a fixed table that gives a base number, and the version is appended
 * to that base as two digits. The class is static and keeps no state between calls.
 */
using System;

namespace Swap_Configuration
{
    #pragma warning disable

    public static class PcbaModel
    {
		/// <summary>
		/// For any string, including null, this either returns a complete "base-version" number or
		/// returns "". The shown code never returns null and never throws for bad input, so callers
		/// should test the result for emptiness.
		/// </summary>
		public static string ConvertPcbaPn2RetPn(string pcbaSn)
        {
            // The result stays empty unless a table match assigns it near the end.
            string retpn = "";

            if (string.IsNullOrEmpty(pcbaSn))
            {
                return retpn;
            }
            var strparts = pcbaSn.Split('-');
            // A serial needs exactly three segments, so "5-JF2-0012-X" is rejected because it has
            // four.
            if (strparts.Length != 3)
            {
                return retpn;
            }
            // These lengths are checked before any trimming, so spaces count toward the required
            // 1, 5 and 4 characters.
            if (!(strparts[0].Length == 1 && strparts[1].Length == 5 && strparts[2].Length == 4))
            {
                return retpn;
            }

            string pcbaHw = strparts[0].Trim();
            string pcbaVERSION = "";
            string BuildCode = "";
            // For hardware digits "5" and "4", the middle segment is the build code and the last
            // segment is the numeric revision.
            if (pcbaHw.Equals("5", StringComparison.OrdinalIgnoreCase) || pcbaHw.Equals("4", StringComparison.OrdinalIgnoreCase))
            {
                // Trimming can shorten the five-character middle segment. For example, "5-JF2
                // -0012" has a middle segment "JF2  " that trims to "JF2", which matches the table
                // and gives "78713744-07", and the revision 12 then yields "78713744-07-12".
                BuildCode = strparts[1].Trim().ToUpper();
                // Parsing as an integer drops leading zeros, so "0003" becomes "3". A revision
                // that is not numeric gives an empty result, as other malformed serials do.
                int revision;
                if (!int.TryParse(strparts[2].Trim(), out revision))
                {
                    return retpn;
                }
                pcbaVERSION = revision.ToString();
            }
            else if (pcbaHw.Equals("6", StringComparison.OrdinalIgnoreCase) || pcbaHw.Equals("4", StringComparison.OrdinalIgnoreCase))
            {
                BuildCode = strparts[2].Trim().ToUpper();
                // The length check above guarantees the middle segment has five characters, so
                // index 4 (its last character) is always present.
                pcbaVERSION = strparts[1].Substring(4, 1);
            }
            string fixedRetpn;

            // Matching is ordinal and case-sensitive against the uppercased code. For example,
            // "6-ABCD3-JB00" gives BuildCode "JB00", which maps to "78713744-05", with version
            // "3".
            switch (BuildCode)
            {
            
                case "A":
                    fixedRetpn = "78713744-01";
                    break;
                case "J00":
                    fixedRetpn = "78713744-05";
                    break;
                case "J01":
                    fixedRetpn = "78713744-05";
                    break;
                case "J02":
                    fixedRetpn = "78713744-06";
                    break;
                case "JB00":
                    fixedRetpn = "78713744-05";
                    break;
                case "JBR0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JC0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JC1":
                    fixedRetpn = "78713744-05";
                    break;
                case "JC2":
                    fixedRetpn = "78713744-06";
                    break;
                case "JD0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JD1":
                    fixedRetpn = "78713744-05";
                    break;
                case "JD2":
                    fixedRetpn = "78713744-06";
                    break;
                case "JD3":
                    fixedRetpn = "78713744-06";
                    break;
                case "JE0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JE1":
                    fixedRetpn = "78713744-06";
                    break;
                case "JE2":
                    fixedRetpn = "78713744-06";
                    break;
                case "JE3":
                    fixedRetpn = "78713744-06";
                    break;
                case "JEB0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JF0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JF1":
                    fixedRetpn = "78713744-05";
                    break;
                case "JF2":
                    fixedRetpn = "78713744-07";
                    break;
                case "JF3":
                    fixedRetpn = "78713744-07";
                    break;
                case "JG0":
                    fixedRetpn = "78713744-07";
                    break;
                case "JH0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JJ0":
                    fixedRetpn = "78713744-07";
                    break;
                case "JK0":
                    fixedRetpn = "78713744-07";
                    break;
                case "JL0":
                    fixedRetpn = "78713744-08";
                    break;
                case "JM0":
                    fixedRetpn = "78713744-08";
                    break;
                case "JN0":
                    fixedRetpn = "78713744-09";
                    break;
                case "JNT0":
                    fixedRetpn = "78713744-09";
                    break;
                case "JNT1":
                    fixedRetpn = "78713744-09";
                    break;
                case "JP0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JP1":
                    fixedRetpn = "78713744-05";
                    break;
                case "JQ0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JR0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JR1":
                    fixedRetpn = "78713744-05";
                    break;
                case "JR2":
                    fixedRetpn = "78713744-06";
                    break;
                case "JR3":
                    fixedRetpn = "78713744-06";
                    break;
                case "JRT0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JRT1":
                    fixedRetpn = "78713744-05";
                    break;
                case "JS0":
                    fixedRetpn = "78713744-10";
                    break;
                case "JT0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JU0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JV0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JX0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JY0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JZ0":
                    fixedRetpn = "78713744-05";
                    break;
                case "JZ1":
                    fixedRetpn = "78713744-05";
                    break;
                // An unknown or empty build code leaves fixedRetpn empty, so the method returns
                // "".
                default:
                    fixedRetpn = "";
                    break;
            }

            if (!string.IsNullOrEmpty(fixedRetpn))
            {
                if (fixedRetpn.StartsWith("78713744"))
                {
                    // PadLeft only adds zeros up to two characters. The version "3" becomes "03",
                    // so "6-ABCD3-JB00" yields "78713744-05-03", while "12" stays "12" and longer
                    // revisions such as "123" are kept whole.
                    retpn = fixedRetpn + "-" + pcbaVERSION.PadLeft(2, '0');
                }
                else
                {
                    retpn = fixedRetpn + "-" + pcbaVERSION;
                }

            }
			// Every rejected path above returns this same empty string.
			return retpn;
		}    
    }
}
