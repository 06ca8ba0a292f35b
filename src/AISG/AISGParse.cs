/*
 * Turns one captured HDLC-style frame (0x7E at both ends) into readable text lines for a live log.
 * It also changes the serial port's baud rate when a vendor baud-rate request gets an OK reply.
 * InterpretFrame is the entry point: it checks the frame, sorts it by control byte into
 * information, supervisory or unnumbered frames, and passes information frames by procedure byte
 * to helpers. Those helpers show payload bytes as text, hex, decimal or little-endian integers.
 * Two static fields carry state from requests to later responses, so frames must be passed in
 * capture order. Two lookup tables map field numbers and return codes to layouts and labels.
 */
namespace Swap_Configuration.AISG
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// All members are static, so every caller shares one parser state and one pending baud rate.
    /// </summary>
    internal class AISGParse
    {
        /// <summary>
        /// When false, InterpretFrame returns null at once, before any decoding, state change or
        /// baud-rate switch.
        /// </summary>
        public static bool IntpretLiveData = true;
        /// <summary>
        /// Layout of each additional-data field: number, byte length, display format and
        /// description. DisplayAdditionalData uses the length to cap text and to count values: 2
        /// bytes of uInt16 is one value, 8 bytes is four. Field numbers are unique, so Array.Find
        /// returns the single matching row.
        /// </summary>
        private static AdditionalDataField[] additionalDataFields =
        {
            new AdditionalDataField(1, 15, DisplayFormat.Text, ""),
            new AdditionalDataField(2, 17, DisplayFormat.Text, ""),
            new AdditionalDataField(3, 2, DisplayFormat.uInt16, ""),
            new AdditionalDataField(4, 8, DisplayFormat.uInt16, ""),
            new AdditionalDataField(5, 4, DisplayFormat.u8, ""),
            new AdditionalDataField(6, 2, DisplayFormat.int16, ""),
            new AdditionalDataField(7, 2, DisplayFormat.int16, ""),
            new AdditionalDataField(8, 2, DisplayFormat.uInt16, ""),
            new AdditionalDataField(9, 2, DisplayFormat.uInt16, ""),
            new AdditionalDataField(33, 6, DisplayFormat.Text, ""),
            new AdditionalDataField(34, 5, DisplayFormat.Text, ""),
            new AdditionalDataField(35, 32, DisplayFormat.Text, ""),
            new AdditionalDataField(36, 32, DisplayFormat.Text, ""),
            new AdditionalDataField(37, 2, DisplayFormat.uInt16, ""),
            new AdditionalDataField(38, 2, DisplayFormat.int16, ""),
        };
        /// <summary>
        /// Field number from the latest request that carries one (procedures 0x0F, 0x83 and 0x84),
        /// read when the later response is decoded. It starts at 0, which has no table row, so a
        /// response seen before any request is reported as an illegal field.
        /// </summary>
        private static byte _lastAdditionalDataRequest;
        /// <summary>
        /// Baud rate, as decimal text, from the last 0x90 vendor request with a valid rate code;
        /// null when none is pending. InterpretFrame applies it and clears it on the matching OK
        /// response.
        /// </summary>
        private static string _requestedBaudRate;
        /// <summary>
        /// Secondary-device return codes with a display name, a comment and two flags each. Codes
        /// are unique and unsorted; lookup is a linear Array.Find, so row order doesn't change
        /// results.
        /// </summary>
        private static ReturnCodeForSecondaryDevices[] returnCodesForSecondaryDevices =
        {
            new ReturnCodeForSecondaryDevices(0, "", "", false, true),
            new ReturnCodeForSecondaryDevices(2, "", "", true, false),
            new ReturnCodeForSecondaryDevices(3, "", "", true, false),
            new ReturnCodeForSecondaryDevices(5, "", "", false, false),
            new ReturnCodeForSecondaryDevices(6, "", "", false, false),
            new ReturnCodeForSecondaryDevices(11, "", "", false, true),
            new ReturnCodeForSecondaryDevices(14, "", "", true, false),
            new ReturnCodeForSecondaryDevices(15, "", "", true, false),
            new ReturnCodeForSecondaryDevices(17, "", "", true, true),
            new ReturnCodeForSecondaryDevices(19, "", "", false, false),
            new ReturnCodeForSecondaryDevices(25, "", "", false, true),
            new ReturnCodeForSecondaryDevices(29, "", "", false, true),
            new ReturnCodeForSecondaryDevices(30, "", "", false, true),
            new ReturnCodeForSecondaryDevices(33, "", "", false, true),
            new ReturnCodeForSecondaryDevices(34, "", "", false, true),
            new ReturnCodeForSecondaryDevices(36, "", "", false, true),
            new ReturnCodeForSecondaryDevices(37, "", "", false, false),
            new ReturnCodeForSecondaryDevices(38, "", "", false, false),
            new ReturnCodeForSecondaryDevices(39, "", "", true, false),
            new ReturnCodeForSecondaryDevices(26, "", "", true, false),
            new ReturnCodeForSecondaryDevices(27, "", "", true, false),
            new ReturnCodeForSecondaryDevices(28, "", "", false, false),
            new ReturnCodeForSecondaryDevices(31, "", "", true, false),
        };

        /// <summary>
        /// Shows one length-prefixed field: byteArray[lengthByteIndex] holds the byte count and the
        /// data follows it. The count is clipped to the buffer, e.g. a length byte of 5 at index 7
        /// in a 10-byte buffer shows only bytes 8 and 9. An index outside the buffer, or nothing
        /// left to read, returns the bare description with no colon.
        /// </summary>
        private static string DisplayHDLC_Bytes(byte[] byteArray, int lengthByteIndex, DisplayFormat displayFormat, string description)
        {
            if (lengthByteIndex < 0 || lengthByteIndex >= byteArray.Length) {
                return description;
            }

            int length = AvailableCount(byteArray, lengthByteIndex + 1, byteArray[lengthByteIndex]);
            if (length == 0) {
                return description;
            }

            return description + ": " + ByteArrayToAsciiString(byteArray, lengthByteIndex + 1, length, displayFormat);
        }

        // convert 'count' bytes to text, hex or decimal. For text, if any bytes are outside the range of 32-126,
        // append the total number of such bytes and the hex value of the first one
        private static string ByteArrayToAsciiString(byte[] ba, int offset, int count, DisplayFormat displayFormat)
        {
            string byteString = "";
            int index;
            // Clips count to the buffer first, so each format below reads only bytes that exist.
            count = AvailableCount(ba, offset, count);
            switch (displayFormat)
            {
                case DisplayFormat.Text:
                    int nonAsciiCount = 0;
                    byte firstNonAscii = 0x88;             // just a marker value
                    // Counts bytes outside printable ASCII 32–126 and remembers the first one; the
                    // marker start value never shows, because the suffix is added only when the
                    // count is positive.
                    for (int k = 0; k < count; k++)
                    {
                        index = k + offset;
                        if (ba[index] < 32 || ba[index] > 126)
                        {
                            if (nonAsciiCount == 0)
                                firstNonAscii = ba[index];
                            nonAsciiCount++;
                        }
                    }

                    // All bytes are still decoded as UTF-8 before the suffix is added, so 41 00 42
                    // gives 'A', a NUL, 'B' and then '?(1 total, first at 0x00)'. The count > 0
                    // guard skips GetString when AvailableCount found the offset outside the
                    // buffer, where GetString would throw.
                    byteString = count > 0 ? Encoding.UTF8.GetString(ba, offset, count) : "";
                    if (nonAsciiCount > 0)
                    {
                        byteString += string.Format("?({0} total, first at {1})", nonAsciiCount, ByteTo_0x_HexString(firstNonAscii));
                    }
                    break;
                case DisplayFormat.Hex:
                case DisplayFormat.Decimal:
                    // Decimal uses "D", giving unpadded values such as 7 or 200; hex uses "X2",
                    // giving two upper-case digits such as 07 or C8. Values are joined by single
                    // spaces and the trailing one is trimmed.
                    string format = (displayFormat == DisplayFormat.Decimal) ? "D" : "X2";
                    StringBuilder sb = new StringBuilder();
                    for (int j = 0; j < count; j++)
                    {
                        byteString = ba[j + offset].ToString(format) + ' ';
                        sb.Append(byteString);
                    }

                    byteString = sb.ToString().TrimEnd();
                    break;
                case DisplayFormat.uInt16:
                    break;
                case DisplayFormat.int16:
                    break;
                case DisplayFormat.u8:
                    break;
                default:
                    break;
            }

            return byteString;
        }

        // convert a byte array to a string with line wrap every 16 bytes plus a terminating line wrap
        private static string[] ByteArrayToStrings(byte[] ba)
        {
            // One line per 16 bytes, rounded up: 17 bytes give two lines, an empty array gives
            // none.
            int lineCount = (int)Math.Ceiling(ba.Length / 16.0);
            string[] lineArray = new string[lineCount];
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ba.Length; i++)
            {
                string byteString = ba[i].ToString("X2") + ' ';
                sb.Append(byteString);
                // An extra space after every fourth byte groups each line into four-byte blocks,
                // so a full line is 16 × 3 + 4 = 52 characters, ending in two spaces.
                if ((i + 1) % 4 == 0)
                    sb.Append(" ");

                if ((i + 1) % 16 == 0 || i == ba.Length - 1)
                {
                    string line = sb.ToString();
                    int k = (int)Math.Floor((double)i / 16d);
                    lineArray[k] = line;
                    sb.Clear();
                }
            }

            if (lineArray.Length > 0)
            {
                // Stops an attached debugger on an unusually large buffer, such as more than 32
                // lines (over 512 bytes); with no debugger attached it does nothing.
                if (lineArray[0].Length > 100 || lineArray.Length > 32)
                {
                    if(System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                }
            }

            return lineArray;
        }

        /// <summary>
        /// singleLine gives one run of 'XX ' values with a trailing space; otherwise each 16-byte
        /// line from ByteArrayToStrings ends with a newline.
        /// </summary>
        private static string ByteArrayToString(byte[] ba, bool singleLine)
        {
            StringBuilder hexString = new StringBuilder();
            if (singleLine)
            {
                for (int i = 0; i < ba.Length; i++)
                {
                    string byteString = ba[i].ToString("X2") + ' ';
                    hexString.Append(byteString);
                }
            }
            else
            {
                string[] lines = ByteArrayToStrings(ba);
                foreach (string line in lines)
                {
                    hexString.AppendLine(line);
                }
            }
            return hexString.ToString();
        }

        // convert 'count' bytes of a byte array to a hex string
        private static string ByteArrayToString(byte[] ba, int offset, int count)
        {
            // Unlike the overload above, a space follows each byte and an extra one every four
            // bytes, and trailing spaces are kept. ExecuteConfiguration uses it, with count taken
            // from the frame's length field and clipped by AvailableCount.
            StringBuilder hex = new StringBuilder();
            count = AvailableCount(ba, offset, count);
            for (int k = 0; k < count; k++)
            {
                string byteString = ba[offset++].ToString("X2") + ' ';
                hex.Append(byteString);
                if ((k + 1) % 4 == 0)
                    hex.Append(" ");
            }

            return hex.ToString();
        }

        // number of bytes, at most 'count', that can be read from 'offset' within the buffer
        private static int AvailableCount(byte[] ba, int offset, int count)
        {
            // Returns 0 for a negative or past-the-end offset or a count of zero or less, so
            // callers can pass lengths taken from frame headers without their own range checks;
            // e.g. offset 8, count 5 on a 10-byte buffer gives 2.
            if (offset < 0 || offset >= ba.Length || count <= 0)
                return 0;
            return Math.Min(count, ba.Length - offset);
        }

        private static string ByteTo_0x_HexString(byte byteValue)
        {
            // One byte as 0x plus two upper-case hex digits, e.g. 126 gives 0x7E.
            return "0x" + byteValue.ToString("X2");
        }

        // reads two tilt bytes from the specified location in a buffer and returns a scaled value
        // the read is little-endian and signed: bytes F1 FF give -1.5
        private static double GetTilt(byte[] ba, int twoBytesIdx)
        {
            // The cast to short turns raw values of 0x8000 and above negative before the 0.1
            // scaling, so the result can be negative.
            return (short)GetUInt16(ba, twoBytesIdx) * 0.1;
        }

        private static int GetUInt16(byte[] ba, int firstByteIndex)
        {
            // Little-endian read into a non-negative int from 0 to 65535: the first byte is the
            // low byte, e.g. 05 00 gives 5. Both bytes must exist; there is no bounds check.
            return (ba[firstByteIndex]) | ba[firstByteIndex + 1]<<8;
        }

        private static uint Get_uInt16(byte[] ba, int firstByteIndex)
        {
            // Same little-endian read as GetUInt16, typed as uint.
            return ((uint)(ba[firstByteIndex]) | (uint)ba[firstByteIndex + 1]<<8);
        }

        // returns true when received message was a response to the command
        // returnCodeOffset identifies the location of the AISG return code 
        //      (or < 0 when there is no return code in the response)
        private static bool ElementaryProcedureCommand(byte[] ba, List<string> strings, string elementaryProcedureName, 
            string directionString, int returnCodeOffset)
        {
            byte octet3 = ba[2];
            // ba[2] is the control byte. Its low nibble is subtracted from its high nibble, the
            // difference goes to Utils.PositiveModuloDifference with modulus 16, and a result of 3
            // marks a response. The caller's direction is only a label and doesn't affect this
            // test.
            int rspCmd = ((octet3 & 0xF0) >> 4) - (octet3 & 0x0F);
            bool isResponse = Utils.PositiveModuloDifference(rspCmd, 16) == 3;
            string line = elementaryProcedureName + ' ' + directionString;

            if (isResponse && returnCodeOffset >= 0)
            {
                // Data starts at ba[6], after the flag, address, control byte, procedure byte and
                // two length bytes; returnCodeOffset counts from there. Procedures with an antenna
                // number at ba[6] pass 1, so their return code is read from ba[7].
                byte returnCode = ba[6 + returnCodeOffset];
                string returnCodeString = InterpretReturnCodeForSecondaryDevices(returnCode);
                line += returnCodeString;
            }

            strings.Add(line);
            return isResponse;
        }

        /// <summary>
        /// Builds the text for one frame: either a check error or the decoded lines, then a
        /// timestamp line, each line prefixed by '| ' and joined with newlines. Frames must come in
        /// capture order: requests leave state in _lastAdditionalDataRequest and _requestedBaudRate
        /// that later responses read, and a vendor OK response can change the serial port's baud
        /// rate.
        /// </summary>
        public static string InterpretFrame(byte[] ba, Direction direction, string timestamp)
        {
            if (!IntpretLiveData)
                return null;

            List<string> strings = new List<string>();
            bool responseFrame;
            string baudRate = null;

            string directionString;
            switch (direction)
            {
                case Direction.Command: directionString = "Command"; break;
                case Direction.Response: directionString = "Response"; break;
                case Direction.Unknown: directionString = "Unknown"; break;
                // Any value outside the three enum members throws ApplicationException before
                // anything is decoded.
                default: throw new ApplicationException("unhandled case: " + direction.ToString());
            }

            // put goober bytes into global buffer and test
            AISGComm.decodeMsgWithRxBuff(ba);
            // The garbled and bad-checksum flags are static AISGComm fields, read right after
            // decodeMsgWithRxBuff runs on this frame. Decoding goes on only if they report nothing
            // and the frame has at least 4 bytes with 0x7E at both ends.
            if (AISGComm.messageGarbled)
            {
                strings.Add("Invalid message: " + (AISGComm.badChecksum ? "bad checksum" : "wrong length"));
            }
            else if (ba.Length < 4)
            {
                strings.Add(string.Format("Error: decoded byte array length was {0} (should be at least {1})", ba.Length, 4));
            }
            else if (ba[0] != 0x7E)
            {
                strings.Add(string.Format("Error: first octet was {0} (should be {1})", ByteTo_0x_HexString(ba[0]), ByteTo_0x_HexString(0x7E)));
            }
            else if (ba[ba.Length - 1] != 0x7E)
            {
                strings.Add(string.Format("Error: last octet was {0} (should be {1})", ByteTo_0x_HexString(ba[ba.Length - 1]), ByteTo_0x_HexString(0x7E)));
            }
            else
            {
                // Every valid frame first adds its address line; the end of the method moves it to
                // second place.
                byte octet1 = ba[1];
                strings.Add(string.Format("Target address: {0}", octet1.ToString()));

                byte octet2 = ba[2];
                // The control byte's low bits follow HDLC: bit 0 clear is an information frame
                // carrying a procedure, low bits 01 a supervisory frame, and 11 an unnumbered
                // frame.
                if ((octet2 & 0x01) == 0)
                {
                    byte octet4 = ba[3];
                    // ba[4..5] is the little-endian data length, e.g. 05 00 means five data bytes
                    // from ba[6]; ba[3] picks the procedure below.
                    int numOctets = GetUInt16(ba, 4);
                    switch (octet4)
                    {
                        case 0x03:
                            // GetHardwareInformation
                            responseFrame = ElementaryProcedureCommand(ba, strings, "GetHardwareInformation", directionString, 0);
                            // no more info in remainder of frame if it's a response
                            break;

                        case 0x05:
                            // GetOwners
                            responseFrame = ElementaryProcedureCommand(ba, strings, "GetOwners", directionString, 0);
                            // add owner information for response
                            if (responseFrame)
                            {
                                string[] ownerDescriptions = { "Hardware version", "Serial number", "Equipment Manufacturer", "specification_name" };
                                // The owner response has its return code at ba[6], then
                                // length-prefixed strings from ba[7]; vsEnd is one past the data,
                                // 6 + numOctets. E.g. numOctets 5 with a length byte of 3 at ba[7]
                                // shows ba[8..10] as the hardware version; index 11 then reaches
                                // vsEnd and the loop stops.
                                int vsBegin = 7;
                                int vsEnd = vsBegin + numOctets - 1;
                                for (int octetIndex = vsBegin, ownerIndex = 0; octetIndex < vsEnd && octetIndex < ba.Length && ownerIndex < ownerDescriptions.Length; ownerIndex++)
                                {
                                    strings.Add(DisplayHDLC_Bytes(ba, octetIndex, DisplayFormat.Text, ownerDescriptions[ownerIndex]));
                                    // Jumps past the length byte and its data to the next length
                                    // byte; the loop also stops after the four known labels or at
                                    // the buffer end.
                                    octetIndex += ba[octetIndex] + 1;
                                }
                            }

                            break;

                        case 0x0F:
                            // GetAdditionalData
                            responseFrame = ElementaryProcedureCommand(ba, strings, "GetAdditionalData", directionString, 0);
                            // A response's field data starts at ba[7], after its return code at
                            // ba[6]. It is laid out by the field number saved from the earlier
                            // request, since the response doesn't carry it.
                            if (responseFrame)
                            {
                                // tell the parser what field is being returned - it doesn't come back in the data
                                strings.Add(DisplayAdditionalData(_lastAdditionalDataRequest, ba, 7));
                            }
                            else
                            {
                                // this is the request - remember what the response's field type will be
                                _lastAdditionalDataRequest = ba[6];
                                strings.Add(InterpretAdditionalData(_lastAdditionalDataRequest));
                            }

                            break;

                        case 0x12:
                            // GetSharingPermission
                            responseFrame = ElementaryProcedureCommand(ba, strings, "GetSharingPermission", directionString, 0);
                            break;

                        case 0x33:
                            // GetTxDiversityPermission
                            responseFrame = ElementaryProcedureCommand(ba, strings, "GetTxDiversityPermission", directionString, 0);
                            if (!responseFrame)
                            {
                                strings.Add(string.Format("Number of configurable antennas: {0}", GetTilt(ba, 6)));
                            }

                            break;

                        case 0x34:
                            // GetRetConfiguredAntennas
                            responseFrame = ElementaryProcedureCommand(ba, strings, "GetRetConfiguredAntennas", directionString, 0);
                            if (responseFrame)
                            {
                                strings.Add(string.Format("Max number of configurable antennas: {0}", GetTilt(ba, 7)));
                            }

                            break;

                        case 0x40:
                            // StartConfiguration
                            responseFrame = ElementaryProcedureCommand(ba, strings, "StartConfiguration", directionString, 0);
                            break;

                        case 0x41:
                            // ExecuteConfiguration
                            responseFrame = ElementaryProcedureCommand(ba, strings, "ExecuteConfiguration", directionString, 0);
                            if (!responseFrame)
                            {
                                // Shows the declared length, then the configuration bytes from
                                // ba[6] as grouped hex, at most numOctets and clipped to the
                                // buffer.
                                strings.Add(string.Format("Configuration octets inside: {0}", numOctets));
                                strings.Add(ByteArrayToString(ba, 6, numOctets));
                            }

                            break;

                        case 0x42:
                            // FinalizeConfiguration
                            responseFrame = ElementaryProcedureCommand(ba, strings, "FinalizeConfiguration", directionString, 0);
                            break;

                        case 0x80:
                            // SetRetTilt
                            responseFrame = ElementaryProcedureCommand(ba, strings, "SetRetTilt", directionString, 1);
                            // In antenna procedures ba[6] holds the antenna number, shown in
                            // decimal for both requests and responses; the return code follows at
                            // ba[7].
                            strings.Add("Antenna serial number: " + ba[6].ToString());
                            break;

                        case 0x82:
                            // GetRetTilt
                            responseFrame = ElementaryProcedureCommand(ba, strings, "GetRetTilt", directionString, 1);
                            strings.Add("Antenna serial number: " + ba[6].ToString());
                            if (responseFrame)
                            {
                                // Tilt is the signed 16-bit value at ba[8..9], after the antenna
                                // number and return code, in tenths: bytes 2C 01 read as 300,
                                // about 30.
                                strings.Add(string.Format("Tilt: {0}", GetTilt(ba, 8)));
                            }

                            break;

                        case 0x83:
                            // ResetRetTilt
                            responseFrame = ElementaryProcedureCommand(ba, strings, "ResetRetTilt", directionString, 1);
                            strings.Add("Antenna serial number: " + ba[6].ToString());
                            if (responseFrame)
                            {
                                strings.Add(InterpretAdditionalData(_lastAdditionalDataRequest));
                            }
                            else
                            {
                                _lastAdditionalDataRequest = ba[7];
                                strings.Add(DisplayAdditionalData(_lastAdditionalDataRequest, ba, 8));
                            }

                            break;

                        case 0x84:
                            // SetRetDeviceScanMode
                            responseFrame = ElementaryProcedureCommand(ba, strings, "SetRetDeviceScanMode", directionString, 1);
                            strings.Add("Antenna serial number: " + ba[6].ToString());
                            if (!responseFrame)
                            {
                                _lastAdditionalDataRequest = ba[7];
                                strings.Add(InterpretAdditionalData(_lastAdditionalDataRequest));
                            }
                            else
                            {
                                strings.Add(DisplayAdditionalData(_lastAdditionalDataRequest, ba, 8));
                            }

                            break;

                        case 0x86:
                            // StartRetDeviceScan
                            responseFrame = ElementaryProcedureCommand(ba, strings, "StartRetDeviceScan", directionString, 1);
                            strings.Add("Antenna serial number: " + ba[6].ToString());
                            break;

                        case 0x87:
                            // GetRetDeviceScanResults
                            responseFrame = ElementaryProcedureCommand(ba, strings, "GetRetDeviceScanResults", directionString, 1);
                            strings.Add("Antenna serial number: " + ba[6].ToString());
                            if (responseFrame)
                            {
                                // if it's a response frame, print the results of the probe
                                for (int codeIndex = 0; codeIndex < numOctets - 1 && 7 + codeIndex < ba.Length; codeIndex++)
                                {
                                    // Each byte from ba[7] is shown as one antenna's return code.
                                    // numOctets - 1 leaves out the antenna number at ba[6], so
                                    // numOctets 4 shows antennas 1 to 3 from ba[7..9], stopping
                                    // early if the buffer is shorter.
                                    strings.Add(string.Format("Antenna {0}: {1}", codeIndex + 1, InterpretReturnCodeForSecondaryDevices(ba[7 + codeIndex])));
                                }
                            }

                            break;

                        case 0x88:
                            // GetAntennaModelInformation
                            responseFrame = ElementaryProcedureCommand(ba, strings, "GetAntennaModelInformation", directionString, 0);
                            if (responseFrame)
                            {
                                // The byte after the return code at ba[6] is shown in decimal.
                                strings.Add(string.Format("Antenna serial number: {0}", ba[7]));
                            }

                            break;

                        case 0x90:
                            // VendorSpecificProcedure
                            responseFrame = ElementaryProcedureCommand(ba, strings, "VendorSpecificProcedure", directionString, -1);
                            // baudRate receives the baud rate from a request.
                            baudRate = HandleVendorSpecificProcedure(responseFrame, ba, strings, numOctets);
                            // The rate of a baud-rate request is kept until the device accepts it;
                            // the device has already switched when its OK reply comes back.
                            if (baudRate != null)
                                _requestedBaudRate = baudRate;
                            else if (responseFrame && ba[8] == 0x90 && ba[9] == (byte)VendorReturnCode.VENDOR_OK && _requestedBaudRate != null)
                            {
                                // Convert.ToInt32 parses the decimal text saved from the request,
                                // and clearing it means a later OK reply applies no rate. A
                                // request with a bad rate code returns null and leaves any earlier
                                // pending rate in place.
                                SetBaudRate(Convert.ToInt32(_requestedBaudRate));
                                _requestedBaudRate = null;
                            }
                            break;

                        default:
                            // Unknown procedure bytes are reported by value with no direction
                            // line, so only this line and the address appear.
                            string octet4String = ByteTo_0x_HexString(ba[3]);
                            strings.Add(string.Format("Elementary procedure: {0} is not implemented", octet4String));
                            break;
                    }
                }
                else if ((octet2 & 0x02) == 0)
                {
                    // Supervisory frames
                    byte nsc = ba[2];
                    // Bits 2–3 pick the supervisory type, bit 4 is P/F and bits 5–7 the 3-bit
                    // counter; e.g. 0x31 gives type 0 'Receive Ready', P/F 1 and counter 1.
                    int frameTypeIndex = nsc & 0x0C;
                    frameTypeIndex = frameTypeIndex >> 2;
                    string[] frameTypeString = { "Receive Ready", "Receive Not Ready", "Reject", "Selective Reject" };
                    int PF = (nsc & 0x10) >> 4;     // P/F bit
                    int NS = (nsc & 0xE0) >> 5;     // 3 bits for N(S)
                    strings.Add(string.Format("{0} {1}, N(S)={2}", frameTypeString[frameTypeIndex], PF, NS));
                }
                else
                {
                    // Unnumbered frames are matched on the whole control byte, so any other value
                    // falls to the default and prints only its hex value, without the direction.
                    switch (octet2)
                    {
                        case (byte)0xBF:    //  XID - Exchange Identification
                            strings.Add(string.Format("{0} {1}", directionString, ByteTo_0x_HexString(octet2)));
                            HandleXID_Data(ba, strings);
                            break;

                        case (byte)0x93:    // RNR - Receive Not Ready - P/F (Poll/Final) bit is 1 
                            strings.Add(string.Format("{0} {1}", directionString, ByteTo_0x_HexString(octet2)));
                            break;

                        case (byte)0x1F:    // SNRM - Set Normal Response Mode - P/F (command) bit is 1 
                            strings.Add(string.Format("{0} {1}", directionString, ByteTo_0x_HexString(octet2)));
                            break;

                        case (byte)0x73:    // UP - Unnumbered Poll - P/F bit is 1 
                            strings.Add(string.Format("{0} {1}", directionString, ByteTo_0x_HexString(octet2)));
                            break;

                        default:
                            strings.Add(string.Format("{0}", ByteTo_0x_HexString(octet2)));
                            break;
                    }
                }
            }

            // Moves the decoded line above the address line, e.g. [Target address: 3, GetOwners
            // Response] becomes [GetOwners Response, Target address: 3]; a lone error line stays
            // as it is. The timestamp is added after the swap, so it is always last.
            if (strings.Count > 1)
                SwapListItems(strings, 0, 1);
            strings.Add("Time: " + timestamp);

            return "| " + string.Join("\n| ", strings.ToArray());
        }

        private static void SwapListItems(List<string> strings, int index0, int index1)
        {
            string t = strings[index0];
            strings[index0] = strings[index1];
            strings[index1] = t;
        }

        private static void HandleXID_Data(byte[] ba, List<string> strings)
        {
            // typical buffer: 7E 02BF81FF 21 0500 07 D00A20008A037E
            //                              ^^
            byte byte0x81 = ba[3];
            // Reads an XID information field: ba[3] should be 0x81, ba[4] is the group byte that
            // picks the parameter table, and ba[5] is the group length. Parameters follow from
            // ba[6] as ID, length, value. Mismatches only add a warning line.
            if (byte0x81 != 0x81)
                strings.Add(string.Format("Byte 0x81 (event-control) was [{0}] (should have been [{1}])", ByteTo_0x_HexString(byte0x81), ByteTo_0x_HexString(0x81)));

            byte eventControl = ba[4];
            byte numInfFieldBytes = ba[5];
            // Nine is the six bytes before the parameters (flag, address, control, 0x81, group,
            // length) plus three after them; a mismatch is reported and parsing goes on.
            if (numInfFieldBytes + 9 != ba.Length)
                strings.Add(string.Format("Byte 0x05 (num_inf_field_bytes [{0}]) plus {1} doesn't equal the message length ([{2}])",
                    numInfFieldBytes, 9, ba.Length));

            int infIdx = 6;
            int infIdxEnd = infIdx + numInfFieldBytes;

            // Stops at the declared end, or when the length byte would lie past the buffer.
            // DisplayHDLC_Bytes clips the values, so a short frame gives partial fields instead of
            // an exception.
            for (int parameterIndex = 1; infIdx < infIdxEnd && infIdx + 1 < ba.Length;parameterIndex++)
            {
                int parameterIdIdx = infIdx;
                int parameterLengthIdx = infIdx + 1;
                int parameterLength = ba[parameterLengthIdx];
                // The group byte is checked inside the loop, so an unknown group adds one
                // 'Unhandled event-control' line per parameter.
                switch (eventControl)
                {
                    case (byte)0xF0:
                        switch (ba[parameterIdIdx])
                        {
                            case 0x01:
                                strings.Add(DisplayHDLC_Bytes(ba, parameterLengthIdx, DisplayFormat.Text, "manufacturer_id"));
                                break;

                            case 0x02:
                                strings.Add(DisplayHDLC_Bytes(ba, parameterLengthIdx, DisplayFormat.Decimal, "Serial number"));
                                break;

                            case 0x03:
                                strings.Add(DisplayHDLC_Bytes(ba, parameterLengthIdx, DisplayFormat.Hex, "Manufacture date"));
                                break;

                            case 0x04:
                                strings.Add(DisplayHDLC_Bytes(ba, parameterLengthIdx, DisplayFormat.Hex, "Commissioning date"));
                                break;

                            case 0x05:
                                strings.Add(DisplayHDLC_Bytes(ba, parameterLengthIdx, DisplayFormat.Hex, "Repair date"));
                                break;

                            case 0x06:
                                strings.Add(DisplayHDLC_Bytes(ba, parameterLengthIdx, DisplayFormat.Text, "Vendor-specific serial number"));
                                break;

                            case 0x07:
                                strings.Add(DisplayHDLC_Bytes(ba, parameterLengthIdx, DisplayFormat.Hex, "Vendor-specific date"));
                                break;

                            default:
                                strings.Add(string.Format("Unhandled parameter ID ([{0}]) for event-control ([{1}])",
                                    ByteTo_0x_HexString(ba[parameterIdIdx]), ByteTo_0x_HexString(eventControl)));
                                break;
                        }

                        break;

                    case (byte)0x80:
                        switch (ba[parameterIdIdx])
                        {
                            case 0x05:
                                strings.Add(DisplayHDLC_Bytes(ba, parameterLengthIdx, DisplayFormat.Hex, "CAN_Address"));
                                break;

                            case 0x06:
                                strings.Add(DisplayHDLC_Bytes(ba, parameterLengthIdx, DisplayFormat.Hex, "Software-version"));
                                break;

                            case 0x07:
                                strings.Add(DisplayHDLC_Bytes(ba, parameterLengthIdx, DisplayFormat.Hex, "Antenna_Type"));
                                break;

                            case 0x08:
                                strings.Add(DisplayHDLC_Bytes(ba, parameterLengthIdx, DisplayFormat.Hex, "Antenna_Subtype"));
                                break;

                            default:
                                strings.Add(string.Format("Unhandled parameter ID ([{0}]) for event-control ([{1}])",
                                    ByteTo_0x_HexString(ba[parameterIdIdx]), ByteTo_0x_HexString(eventControl)));
                                break;
                        }

                        break;

                    default:
                        strings.Add(string.Format("Unhandled event-control byte: [{0}]", ByteTo_0x_HexString(eventControl)));
                        break;
                }

                // Skips the ID byte, the length byte and the value, e.g. ID 01 with length 03
                // moves the index on by 5.
                infIdx += parameterLength + 2;
            }
        }

        // returns baud rate to set to. 
        // If null, don't switch baud rate until return code is received
        private static string HandleVendorSpecificProcedure(bool isResponse, byte[] ba, List<string> strings, int numOctets)
        {
            // Only a 0x90 request with a rate code of 0, 1 or 2 sets vendorData; every other path,
            // including 0x40 and unknown command bytes, returns null.
            string vendorData = null;
            // ba[6..7] are shown as text for every vendor frame before the vendor command byte at
            // ba[8] is examined.
            strings.Add("ASCII: " + ByteArrayToAsciiString(ba, 6, 2, DisplayFormat.Text));
            byte vendorAisgCommandByte = ba[8];
            switch (vendorAisgCommandByte)
            {
                case 0x40:
                    strings.Add("VENDOR_AISG_COMMAND_SET_UART");
                    if (isResponse)
                    {
                        var returnCode = (VendorReturnCode)ba[9];
                        // Any nonzero byte at ba[9] counts as an error here, defined
                        // VendorReturnCode member or not.
                        if (returnCode != 0)
                        {
                            strings.Add(string.Format("Error response code (should have been [{0}])", VendorReturnCode.VENDOR_OK));
                        }
                        else
                        {
                            // the device has already changed its baud rate by the time the command succeeds
                            strings.Add("UART setting accepted");
                        }
                    }

                    break;

                case 0x90:
                    strings.Add("VENDOR_AISG_COMMAND_LIVE_DATA");

                    if (isResponse)
                    {
                        int octetIndex = 1;
                        // The return code sits at ba[9], right after the vendor command byte at
                        // ba[8].
                        octetIndex += 8;
                        var returnCode = (VendorReturnCode)ba[octetIndex];
                        strings.Add(string.Format("Return code: {0}", returnCode));
                        // Enum.IsDefined catches bytes with no VendorReturnCode member, such as
                        // 0x01, which would otherwise print as a bare number.
                        if (!Enum.IsDefined(typeof(VendorReturnCode), returnCode))
                        {
                            strings.Add(string.Format("Unexpected VendorReturnCode: [{0}]", ByteTo_0x_HexString(ba[octetIndex])));
                        }
                        else if (returnCode != VendorReturnCode.VENDOR_OK && returnCode != VendorReturnCode.VENDOR_FAIL)
                        {
                            strings.Add(string.Format("Wrong return code (should have been [{0}] or [{1}])",
                                VendorReturnCode.VENDOR_OK, VendorReturnCode.VENDOR_FAIL));
                        }
                        else if (returnCode == VendorReturnCode.VENDOR_FAIL)
                        {
                            string vendorReturnString = string.Format("vendor return [{0}]", VendorReturnCode.VENDOR_FAIL);
                            // On VENDOR_FAIL the next byte, ba[10], is the cause; it is cast
                            // without a check, so an undefined cause prints as a number.
                            var errorReturnCode = (VendorReturnCode)ba[octetIndex + 1];
                            strings.Add(string.Format("{0}, cause [{1}] ", vendorReturnString, errorReturnCode));

                            VendorReturnCode[] checksTransportLayerCodes = { VendorReturnCode.VENDOR_UNKNOWN_PROCEDURE, 
                                VendorReturnCode.VENDOR_OUT_OF_RANGE};
                            strings.Add(string.Format("Tests transport layer (See CheckTransportLayer[{0}]) Else NOK [{1}]",
                                checksTransportLayerCodes.Length, VendorReturnCode.VENDOR_FAIL));
                        }
                    }
                    else
                    {
                        // for BaudRateTest, there are two variants for the request:
                        // 1. Give me current baud rate before setting new baud rate
                        //      55 00 01 10 01 (b)nn(a)mm CRC ED 00 00 00 00 00 00
                        // 2. Set new rate and give me previous rate
                        //      55 00 04 10 01 02 08 nn(a)mm CRC

                        int[] baudRateValues = { 9600, 38400, 115200 };
                        // ba[9] indexes the three-entry rate table, e.g. 1 gives 38400; 3 or more
                        // is reported and leaves vendorData null.
                        byte baudRateIndex = ba[9];
                        if (baudRateIndex >= baudRateValues.Length)
                        {
                            strings.Add(string.Format("Error: baud-rate-code ([{0}]) exceeds the length of the BaudRate array: [{1}]",
                                baudRateIndex, baudRateValues.Length));
                        }
                        else
                        {
                            vendorData = baudRateValues[baudRateIndex].ToString();
                            strings.Add(string.Format("Baud-rate-code: [{0}], baud rate: [{1}]",
                                baudRateIndex, baudRateValues[baudRateIndex]));
                        }
                    }

                    break;
            }

            return vendorData;
        }

        private static void SetBaudRate(int baudRate)
        {
            // Saves the new rate in Global.AsyncSerialBaudRate and applies it to
            // AISGComm.serial_port. It then discards what is waiting in the port's input buffer,
            // so bytes received at the old rate are not read as new data.
            Global.AsyncSerialBaudRate = baudRate;
            AISGComm.serial_port.BaudRate = baudRate;
            AISGComm.serial_port.DiscardInBuffer();
        }

        private static AdditionalDataField FindAdditionalDataField(byte fieldNumber)
        {
            // Returns the first row with this field number, or null when none matches.
            return Array.Find(additionalDataFields, a => a._fieldNumber == fieldNumber);
        }

        /// <summary>
        /// Describes a field number from the table, for frames that only name the field; an unknown
        /// number such as 0x0A gives a 'not a legal value' line.
        /// </summary>
        private static string InterpretAdditionalData(byte fieldNumber)
        {
            var additionalDataField = FindAdditionalDataField(fieldNumber);

            string rval = string.Format("Field number: {0}", ByteTo_0x_HexString(fieldNumber));
            if (additionalDataField == null)
            {
                return string.Format("{0} is not a legal value for AdditionalDataField", rval);
            }
            else
                return string.Format("{0}: '{1}'", rval, additionalDataField._description);
        }

        /// <summary>
        /// Decodes a field's value from buffer at offset, using the layout found for fieldNumber;
        /// an unknown number returns only an error line and reads nothing.
        /// </summary>
        private static string DisplayAdditionalData(byte fieldNumber, byte[] buffer, int offset)
        {
            var additionalDataField = FindAdditionalDataField(fieldNumber);
            StringBuilder sb = new StringBuilder();

            if (additionalDataField == null)
            {
                return string.Format("({0}) is not a legal value for AdditionalDataField", ByteTo_0x_HexString(fieldNumber));
            }

            string rval = string.Format("Field number: {0}", ByteTo_0x_HexString(fieldNumber));
            switch (additionalDataField._format)
            {
                case DisplayFormat.Text:
                    // Text length comes from the frame's data-length bytes at buffer[4..5], capped
                    // at the table length. Field 1 (15 bytes) in a frame of length 20 reads 15
                    // bytes, and ByteArrayToAsciiString then clips them to the buffer.
                    int length = GetUInt16(buffer, 4);
                    length = Math.Min(length, additionalDataField._length);
                    return rval + ByteArrayToAsciiString(buffer, offset, length, DisplayFormat.Text);

                case DisplayFormat.uInt16:
                case DisplayFormat.int16:
                    // Shows _length / 2 two-byte little-endian values, stopping when a pair would
                    // run past the buffer; field 4 (8 bytes) gives up to four values.
                    for (int i = 0; i < additionalDataField._length / 2 && offset + i * 2 + 1 < buffer.Length; i++)
                    {
                        int index = offset + i * 2;
                        if (additionalDataField._format == DisplayFormat.int16)
                        {
                            // Signed fields read the 16 bits as short, so FF FF shows as -1, where
                            // uInt16 shows 65535.
                            sb.Append(((short)Get_uInt16(buffer, index)).ToString());
                        }
                        else
                        {
                            sb.Append(GetUInt16(buffer, index).ToString());
                        }

                        sb.Append(" ");
                    }

                    return rval + sb.ToString().TrimEnd();

                case DisplayFormat.u8:
                    // One decimal value per byte for _length bytes, e.g. field 5 shows up to four
                    // numbers separated by spaces.
                    for (int i = 0; i < additionalDataField._length && offset + i < buffer.Length; i++)
                    {
                        sb.Append(buffer[offset + i].ToString() + ' ');
                    }

                    return rval + sb.ToString().TrimEnd();

                default:
                    // Reached for formats this method doesn't lay out, such as Hex and Decimal.
                    return string.Format("Unhandled DisplayFormat: {0}", additionalDataField._format.ToString());
            }
        }

        private static ReturnCodeForSecondaryDevices FindReturnCodeForSecondaryDevices(byte returnCode)
        {
            // Returns the first row with this code, or null when the byte isn't in the table.
            return Array.Find(returnCodesForSecondaryDevices, a => a._code == returnCode);
        }

        private static string InterpretReturnCodeForSecondaryDevices(byte returnCode)
        {
            // Builds 'Return Code: 0x..' followed by the row's name and comment, or a 'not a legal
            // Return Code value' line for a code missing from the table, such as 0x01.
            var returnCodeForSecondaryDevices = FindReturnCodeForSecondaryDevices(returnCode);
            string rval = string.Format("Return Code: {0}", ByteTo_0x_HexString(returnCode));
            if (returnCodeForSecondaryDevices == null)
            {
                return string.Format("{0} is not a legal Return Code value", rval);
            }
            else
                return string.Format("{0} '{1}': {2}", rval, returnCodeForSecondaryDevices._name,
                    returnCodeForSecondaryDevices._comment);
        }

        /// <summary>
        /// One row of the additional-data table: field number, byte length, display format and
        /// description.
        /// </summary>
        private class AdditionalDataField
        {
            public byte _fieldNumber;
            public int _length;
            public DisplayFormat _format;
            public string _description;

            public AdditionalDataField(byte fieldNumber, int length, DisplayFormat format,
                                              string description) {
                _fieldNumber = fieldNumber;
                _length = length;
                _format = format;
                _description = description;
            }
        }

        /// <summary>
        /// One row of the return-code table; InterpretReturnCodeForSecondaryDevices shows its code,
        /// name and comment.
        /// </summary>
        private class ReturnCodeForSecondaryDevices
        {
            public byte _code;
            public string _name;
            public string _comment;
            public bool _alarm;
            public bool _downloadModeState;

            public ReturnCodeForSecondaryDevices(byte code, string name, string comment,
                bool alarm, bool downloadModeState) {
                _code = code;
                _name = name;
                _comment = comment;
                _alarm = alarm;
                _downloadModeState = downloadModeState;
            }
        }

        /// <summary>
        /// Only supplies the label InterpretFrame puts in procedure and unnumbered-frame lines;
        /// whether a frame is a response comes from its control byte instead.
        /// </summary>
        public enum Direction
        {
            Command,
            Response,
            Unknown,
        }

        /// <summary>
        /// Picks how bytes are shown: ByteArrayToAsciiString renders Text, Hex and Decimal, and
        /// DisplayAdditionalData lays out Text, uInt16, int16 and u8.
        /// </summary>
        private enum DisplayFormat
        {
            Text,
            Hex,
            Decimal,
            uInt16,
            int16,
            u8,
        }

        /// <summary>
        /// Values are compared with single frame bytes, e.g. ba[9] == (byte)VENDOR_OK, and frame
        /// bytes are cast to this type for display; VENDOR_UNSUPPORTED_VALUE is listed out of
        /// numeric order.
        /// </summary>
        private enum VendorReturnCode
        {
            VENDOR_OK = 0x00,
            VENDOR_BUSY = 0x05,
            VENDOR_CHECKSUM_ERROR = 0x06,
            VENDOR_FAIL = 0x0B,
            VENDOR_NOT_CONFIGURED = 0x0F,
            VENDOR_HARDWARE_ERROR = 0x11,
            VENDOR_OUT_OF_RANGE = 0x13,
            VENDOR_UNKNOWN_PROCEDURE = 0x19,
            VENDOR_INVALID_FILE_CONTENT = 0x22,
            VENDOR_FORMAT_ERROR = 0x24,
            VENDOR_UNSUPPORTED_PROCEDURE = 0x25,
            VENDOR_UNSUPPORTED_VALUE = 0x1C
        }
    }
}
