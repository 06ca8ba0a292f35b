/*
 * Reads and writes INI files through the Win32 GetPrivateProfileString and
 * WritePrivateProfileString calls, alongside a few string helpers. Read_INI_Field and
 * Write_INI_Field fall back to the shared INI_File path when no file name is given, so INI_File
 * must be set before such calls. The NGCR methods always take an explicit file and convert values
 * according to the type of the default or value passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Swap_Configuration
{
    public static class ReadIni
    {
        [DllImport("kernel32")]
        private static extern Int32 WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern Int32 GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, Int32 size, string filePath);

        /// <summary>
        /// Default file used by the plain read and write methods when their filename argument is
        /// null or empty.
        /// </summary>
        public static string INI_File;

        public static string Read_INI_Field(String AppName, String KeyName, String Default_Renamed, string filename = "")
        {
            string sOutputText = null;

            if (string.IsNullOrEmpty(filename))
                filename = INI_File;

            //initializing
            short iBytesRead;
            short iLength;

            //declaring a string builder object and setting its capacity
            StringBuilder sReturn = new StringBuilder(255);

            //Now we need to obtain the capacity of our buffer
            iLength = (short)sReturn.Capacity;


            //Use API to read required .INI Section and Key name contents
            iBytesRead = (short)ReadIni.GetPrivateProfileString(AppName, KeyName, Default_Renamed, sReturn, iLength, filename);

            // The API returns the number of characters copied, without the terminating null, so
            // this trims the buffer to the value itself; values longer than 254 characters come
            // back cut short.
            sOutputText = sReturn.ToString().Substring(0, iBytesRead);

            return sOutputText;
        }

        public static bool Write_INI_Field(String AppName, String KeyName, String value, string filename = "")
        {
            if (string.IsNullOrEmpty(filename))
                filename = INI_File;

            //Use API to write required .INI Section and Key name contents
            return WritePrivateProfileString(AppName, KeyName, value, filename) != 0;
        }

        #region 為了實現對NGCR專案中使用的配置文件的寫入功能
        /// <summary>
        /// The type of defaultVal sets the return type. A string default returns the raw text,
        /// while an int or float default parses it with the current culture and returns 0 on
        /// failure rather than the default; for example, defaultVal 5 with a stored "abc" gives 0.
        /// A null defaultVal throws at ToString, and values are cut to 127 characters.
        /// </summary>
        public static object LoadNGCRDataFromFile(string sectionStr, string keyStr, object defaultVal, String FileName)
        {
            object returnVal = null;
            StringBuilder temp = new StringBuilder(128);

            // Callers pass the section with its brackets, as it stands in the file.
            short length = (short)ReadIni.GetPrivateProfileString(sectionStr.Trim('[', ']'), keyStr, defaultVal.ToString(), temp, 128, FileName);

            if (defaultVal is string) { returnVal = temp.ToString().Substring(0, length); }
            else if (defaultVal is float) { float vtmpResult; returnVal = float.TryParse(temp.ToString().Substring(0, length), out vtmpResult) ? vtmpResult : (float)0; }
            else if (defaultVal is int) { int vtmpResult; returnVal = int.TryParse(temp.ToString().Substring(0, length), out vtmpResult) ? vtmpResult : 0; }
            else { returnVal = temp.ToString().Substring(0, length); }

            return returnVal;
        }

        /// <summary>
        /// Ints are written as plain digits and floats with three decimals (3.14159f becomes
        /// "3.142"). Strings go in unchanged, and any other type is written as an empty value. The
        /// section is passed as given, without the bracket trimming done on reading.
        /// </summary>
        public static bool WriteNGCRDataToFile(string sectionStr, string keyStr, object objValue, String FileName)
        {
            bool returnVal = true;
            string value = string.Empty;

            if (objValue is int || objValue is float)
            {
                if (objValue is int)
                {
                    value = Convert.ToInt32(objValue).ToString();
                }
                else if (objValue is float)
                {
                    value = Convert.ToSingle(objValue).ToString("####0.000");
                }
            }
            else if (objValue is string)
            {
                value = Convert.ToString(objValue);
            }

            if (WritePrivateProfileString(sectionStr, keyStr, value, FileName) == 0) returnVal = false;

            return returnVal;
        }

        // 從字符串中取出數字，負值不返回
        public static string GetDigiFromString(string Str)
        {
            StringBuilder digi = new StringBuilder();
            string tmp = Str;
            for (int i = 0; i < tmp.Length; i++)
            {
                char ascCode = tmp[i];
                // Keeps only the characters '0' to '9' (codes 48 to 57), so a minus sign or
                // decimal point is dropped: "-12.5a" gives "125".
                if ((Convert.ToInt32(ascCode) >= 48) && (!(Convert.ToInt32(ascCode) > 57)))
                {
                    digi.Append(ascCode);
                }
            }
            return digi.ToString();
        }

        // 移除字符串中的所有數字
        public static string RemoveDigiFromString(string Str)
        {
            StringBuilder result = new StringBuilder();
            string tmp = Str;
            for (int i = 0; i < tmp.Length; i++)
            {
                char ascCode = tmp[i];
                // The exact complement of the test in GetDigiFromString: "AB12c" gives "ABc".
                if (Convert.ToInt32(ascCode) < 48 || Convert.ToInt32(ascCode) > 57)
                {
                    result.Append(ascCode);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// 將 string[] 陣列中的東西轉成 int list
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static List<int> ToIntList(this string[] data)
        {
            List<int> vtemp = new List<int>();
            foreach (string vdata in data)
            {
                // Null and empty entries are skipped, so "1,,3".Split(',') yields [1, 3]. A
                // whitespace-only or non-numeric entry reaches Convert.ToInt32 and throws
                // FormatException.
                if (!string.IsNullOrEmpty(vdata)) vtemp.Add(Convert.ToInt32(vdata.Trim()));
            }
            return vtemp;
        }
        #endregion
    }
}
