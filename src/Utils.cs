using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;


namespace Swap_Configuration
{
    public static class Utils
    {
        /// <summary>
        /// flag to put in alternate development mode
        /// </summary>
        public static bool development = false;
        public static bool sendSerialInTicks = true;
        /// <summary>
        /// flag to use for development with a small screen
        /// </summary>
        public static bool smallComputerMonitor = false || development;
        // flag to allow test work for developer's computer
        public static bool developmentComputer = false || development;

        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(uint reserved, out IRunningObjectTable pprot);

        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);


        #region Conversions

        public static string getFreqString(byte[] bytes, int start_idx)
        {
            // Reads a 16-bit value with the low byte first; bytes 0x34, 0x12 give 0x1234, which is
            // "4660". The result is always in 0..65535, and start_idx + 1 must be inside the
            // array.
            int freq = (bytes[start_idx + 1] << 8) + bytes[start_idx + 0];

            return freq.ToString();
        }


        /// <summary>
        /// Invalid UTF-8 sequences decode to U+FFFD rather than throwing.
        /// </summary>
        public static string bytesToString(byte[] bytes) => Encoding.UTF8.GetString(bytes, 0, bytes.Length);

        public static string bytesToString(byte[] src, int start_idx, int length) => Encoding.UTF8.GetString(src, start_idx, length);


        /// <summary>
        /// Passing the text through UTF-8 turns unpaired surrogates into U+FFFD.
        /// </summary>
        public static string charsToString(Char[] chars)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(chars, 0, chars.Length);

            return bytesToString(bytes);
        }


        public static byte[] stringToBytes(string str) => Encoding.UTF8.GetBytes(str);


        public static byte[] stringToBytes(string str, int pad_count, Char pad_char)
        {
            // The result is the UTF-8 bytes of str and pad_count bytes of padding at the end. For
            // example, "AB", 3, ' ' gives 41 42 20 20 20.
            byte[] text = Encoding.UTF8.GetBytes(str);
            byte[] bytes = new byte[text.Length + pad_count];

            Array.Copy(text, bytes, text.Length);

            while (pad_count > 0)
            {
                // pad_count counts down, so this fills the positions after the text up to the
                // end.
                bytes[bytes.Length - pad_count] = (byte)pad_char;

                pad_count--;
            }

            return bytes;
        }

        #endregion

        /// <summary>
        /// Sleep that allows GUI to operate
        /// </summary>
        /// <param name="miliseconds"></param>
        /// 
        public static void sleep(int miliseconds)
        {
            // Any exception that reaches this point is logged and ends the wait early.
            try
            {
                int start = System.Environment.TickCount;

                // Subtracting TickCount values still gives the right elapsed time after TickCount
                // wraps to negative. A zero or negative wait returns at once.
                while ((System.Environment.TickCount - start) < miliseconds)
                {
                    // Queued UI handlers run inside this call, so they can re-enter code that is
                    // already waiting here.
                    Application.DoEvents();    // this statement enables the UI to process mouse clicks
                }
            }
            catch (Exception e)
            {
                CSLog.Output.WriteLine("Utils.cs, sleep, Exception" + e.ToString());
            }
        }

        public static void Sleep(int miliseconds)
        {
            try
            {
                int start = System.Environment.TickCount;

                while ((System.Environment.TickCount - start) < miliseconds)
                {
                    Application.DoEvents();    // this statement enables the UI to process mouse clicks
                }
            }
            catch (Exception e)
            {
                CSLog.Output.WriteLine("Utils.cs, sleep, Exception" + e.ToString());
            }
        }
        /// <summary>
        /// Add an octet into the input bytes array.
        /// </summary>
        /// <param name="src_buff"></param>
        /// <param name="octet"></param>
        public static void addOctetToArray(ref byte[] src_buff, byte octet)
        {
            // Null or empty input becomes a one-byte array holding the octet. Otherwise a new
            // array one byte longer replaces the caller's reference, and other holders of the old
            // array still see it unchanged.
            if (src_buff == null || src_buff.Length == 0)
            {
                // Padding.
                src_buff = new byte[1];
            }
            else
            {
                // Save original src_buff
                byte[] orig_src_buff = new byte[src_buff.Length];
                Array.Copy(src_buff, orig_src_buff, src_buff.Length);

                // Re-create src_buff
                src_buff = new byte[src_buff.Length + 1];

                // Copy orig_src_buff to src_buff
                Array.Copy(orig_src_buff, src_buff, orig_src_buff.Length);
            }

            // Padding to the last octet
            src_buff[src_buff.Length - 1] = octet;
        }

        public static byte[] FormatParameterArry(string data)
        {
            byte[] dst_arry = new byte[0];
            if (data != null && data != string.Empty)
            {
                byte[] temp_arry = stringToBytes(data);
                // Layout is a length byte counting the UTF-8 bytes, then the data, then a trailing
                // zero. "ABC" gives 03 41 42 43 00. Null or empty input returns an empty array,
                // never null.
                dst_arry = new byte[temp_arry.Length + 2];
                Array.Copy(temp_arry, 0, dst_arry, 1, temp_arry.Length);
                dst_arry[0] = (byte)temp_arry.Length;
                dst_arry[dst_arry.Length - 1] = 0;
            }

            return dst_arry;
        }

        public static byte[] FormatAntConfigData(AntConfigData data)
        {
            byte[] f = new byte[0];

            IList<byte> lst = new List<byte>();
            lst.Clear();

            // Frame layout: "CASM" and 0xFA. Then tag 0x01, the model length, and the model bytes.
            // Then, for each bus map, tag 0x02, a length, the port, the protocol mode, and the rod
            // ID characters.
            lst.Add(Convert.ToByte('C'));
            lst.Add(Convert.ToByte('A'));
            lst.Add(Convert.ToByte('S'));
            lst.Add(Convert.ToByte('M'));
            lst.Add(0xFA);
            lst.Add(0x01);
            byte[] temp = stringToBytes(data.AntModel);
            // The length counts the model's UTF-8 bytes. Convert.ToByte throws OverflowException
            // if it is above 255.
            lst.Add(Convert.ToByte(temp.Length));
            // Add Ant Model.
            foreach (byte b in temp)
            {
                lst.Add(b);
            }

            foreach (BusMap map in data.AISGBusMap)
            {
                lst.Add(0x02);
                // The length counts the port and mode bytes as well as the rod ID. A rod ID "X"
                // gives 3.
                lst.Add(Convert.ToByte(2 + map.DriveRodID.Count));
                lst.Add(map.AISGPortNum);
                lst.Add((byte)map.ProtocolMode);
                foreach (Char c in map.DriveRodID)
                {
                    // Convert.ToByte throws OverflowException for a character above U+00FF.
                    lst.Add(Convert.ToByte(c));
                }
            }


            /// Convert IList to bytes array.
            f = new byte[lst.Count];
            for (int i = 0; i < lst.Count; i++) { f[i] = lst[i]; }

            return f;
        }

        public static void appendToArray(byte[] src_buff, ref byte[] dst_buff)
        {
            // An empty or null source leaves dst_buff exactly as it was, including null.
            if (src_buff == null || src_buff.Length == 0)
            {
                /// don't bother to append if it's empty.
            }
            else
            {
                byte[] temp2;
                // A null or empty destination becomes a copy of the source.
                if (dst_buff == null || dst_buff.Length == 0)
                {
                    dst_buff = new byte[0];
                    temp2 = new byte[src_buff.Length];
                }
                else
                {
                    temp2 = new byte[src_buff.Length + dst_buff.Length];
                    Array.Copy(dst_buff, 0, temp2, 0, dst_buff.Length);
                }
                // Add data_buff to the original dst_buff.
                Array.Copy(src_buff, 0, temp2, dst_buff.Length, src_buff.Length);
                // Regenerate the finial buffer.
                dst_buff = new byte[temp2.Length];
                Array.Copy(temp2, dst_buff, temp2.Length);
            }
        }

        public static string GetHexString(byte[] byte_array)
        {
            StringBuilder hex = new StringBuilder(byte_array.Length * 2);

            foreach (byte data_byte in byte_array)
            {
                // Lowercase, two digits per byte, with no separators: {0x0A, 0xFF} gives "0aff".
                hex.AppendFormat("{0:x2}", data_byte);
            }

            return hex.ToString();
        }

        public static string ByteArrayToString(byte[] ba, int offset, int count)
        {
            StringBuilder hex = new StringBuilder();

            for (int i = 0; i < count; i++)
            {
                // Every byte is followed by a space, the last one included: {0x0A, 0xFF} gives "0a
                // ff ". offset is a local copy, so the caller's value does not move.
                string convert_chars = ba[offset++].ToString("x2") + " ";
                hex.Append(convert_chars);
            }

            return hex.ToString();
        }

        public static string Get0xString(byte byte_data)
        {
            // 10 gives "0x0a".
            return "0x" + GetHexString(byte_data);
        }

        public static string GetHexString(byte byte_data)
        {
            StringBuilder hex = new StringBuilder(2);

            hex.AppendFormat("{0:x2}", byte_data);

            return hex.ToString();
        }
        /// <summary>
        /// Return the string value in the type, if no, return Null.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string CheckStringValueType(string value, Type type)
        {
            // Returns the input text unchanged, not the parsed form. Types not listed here always
            // give null. Parsing follows the current culture.
            if (type == typeof(System.String))
            {
                return value;
            }
            else if (type == typeof(System.Boolean))
            {
                if (Boolean.TryParse(value, out bool parse_value))
                {
                    return value;
                }
            }
            else if (type == typeof(System.Int32))
            {
                if (int.TryParse(value, out int parse_value))
                {
                    return value;
                }
            }
            else if (type == typeof(System.Int64))
            {
                if (Int64.TryParse(value, out Int64 parse_value))
                {
                    return value;
                }
            }
            else if (type == typeof(System.Single))
            {
                // "nan" in any letter case is accepted as well.
                if (Single.TryParse(value, out Single parse_value) || value.ToLower() == "nan")
                {
                    return value;
                }
            }

            return null;
        }

        public static IEnumerable<T> GetEnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        private static void OleCheck(string message, int result)
        {
            // Any nonzero HRESULT throws, including success codes such as 1.
            if (result != 0) throw new COMException(message, result);
        }

        private static IEnumerable<IMoniker> EnumRunningObjects()
        {
            // The iterator is lazy, so the table is only fetched when enumeration starts.
            OleCheck("", GetRunningObjectTable(0, out var rot));
            // A single slot is reused for every Next call. Each moniker is yielded before the slot
            // is overwritten. The slot takes pointers, because Mono does not fill an IMoniker[]
            // that the call writes into.
            var moniker = new IntPtr[1];
            rot.EnumRunning(out var enumerator);
            enumerator.Reset();
            while (((IEnumMonikerPointers)enumerator).Next(1, moniker, IntPtr.Zero) == 0)
            {
                yield return (IMoniker)Marshal.GetObjectForIUnknown(moniker[0]);
                Marshal.Release(moniker[0]);
            }
        }

        /// <summary>
        /// IEnumMoniker.Next, with the monikers returned as interface pointers.
        /// </summary>
        [ComImport, Guid("00000102-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IEnumMonikerPointers
        {
            [PreserveSig]
            int Next(int celt, [Out] IntPtr[] rgelt, IntPtr pceltFetched);
        }

        private static bool TryGetCLSIDFromDisplayName(string displayName, out string clsid)
        {
            var openBrace = displayName.IndexOf('{');
            var closeBrace = displayName.IndexOf('}');
            // A '{' at index 0 is rejected. Only the first '{' and the first '}' are used.
            // "x{abc}y" gives "{abc}", braces included.
            if (openBrace > 0 && closeBrace > 0 && closeBrace > openBrace)
            {
                clsid = displayName.Substring(openBrace, closeBrace - openBrace + 1);
                return true;
            }
            clsid = string.Empty;
            return false;
        }

        private static string ReadSubKeyValue(string keyName, RegistryKey key)
        {
            var subKey = key.OpenSubKey(keyName);

            if (subKey != null)
            {
                using (subKey)
                {
                    // An empty name reads the key's default value.
                    var keyValue = subKey.GetValue("");
                    return keyValue == null ? string.Empty : keyValue.ToString();
                }
            }

            return string.Empty;
        }

        private static string GetMonikerString(IMoniker moniker)
        {
            OleCheck("", CreateBindCtx(0, out var context));
            var sb = new StringBuilder();
            moniker.GetDisplayName(context, null, out var displayName);
            sb.Append(displayName);
            sb.Append('\t');
            // Without a CLSID or a registry key, the line ends after the display name and a tab.
            // Otherwise the class name, the InprocServer32 path and the LocalServer32 path follow,
            // separated by tabs.
            if (TryGetCLSIDFromDisplayName(displayName, out var clsid))
            {
                var monikerKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid);
                if (monikerKey != null)
                {
                    using (monikerKey)
                    {
                        sb.Append(monikerKey.GetValue(""));
                        sb.Append('\t');
                        sb.Append(ReadSubKeyValue(@"InprocServer32", monikerKey));
                        sb.Append('\t');
                        sb.Append(ReadSubKeyValue(@"LocalServer32", monikerKey));
                    }
                }
            }

            return sb.ToString();
        }

        public static void CheckRegisteredCOMObjects()
        {
            CSLog.Output.WriteLine("Connection checking");
            foreach (var name in EnumRunningObjects())
            {
                CSLog.Output.WriteLine(GetMonikerString(name));
            }
        }

        public enum MessageType
        {
            NOT_BUSY,
        }

        public static string getErrorMessage(MessageType type)
        {
            switch (type)
            {
                case MessageType.NOT_BUSY:
                    return "Device is not busy";
                default:
                    return type.ToString();
            }
        }

        /// <summary>
        /// Special modulo function that returns positive difference between two numbers
        /// </summary>
        /// <param name="arg">argument to take modulo/difference of</param>
        /// <param name="moduloValue">number to take the difference from</param>
        /// <returns>positive difference of numbers within 0 to moduloValue</returns>
        public static int PositiveModuloDifference(int arg, int moduloValue)
        {
            // The result is in 0..moduloValue-1 only when arg >= -moduloValue. -3 and 10 give 7,
            // and 12 and 10 give 2. A moduloValue of zero throws DivideByZeroException.
            return (arg + moduloValue) % moduloValue;
        }

    }
}
