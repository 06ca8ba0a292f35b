using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using Swap_Configuration.AntennaFactorySoftware;

namespace Swap_Configuration.AISG
{
    /// <summary>
    /// AISG 2.0 link layer on the RS-485 serial port: HDLC framing with octet stuffing and FCS-16,
    /// the shared frame buffers msg_out/msg_in, reply decoding, and the bus tasks that find the
    /// devices (XID scan), reset the bus and switch between the AISG 1.1 and 2.0 device tables.
    /// Every caller runs on the single AISGThreadPool worker, except DUT.Poll from the UI thread,
    /// so a send and its reply are taken under one lock.
    /// </summary>
    public static class AISGComm
    {
        #region Constants

        public const byte BROADCAST_ADDRESS = 0xFF;

        public const byte EP_GET_INFO = 0x05;
        public const int EP_GET_INFO_FN_COUNT = 4;
        public const byte EP_ALARM_SUBSCRIBE = 0x12;
        /// <summary>
        /// Enable device, sent to AISG 1.1 devices only.
        /// </summary>
        public const byte EP_ENABLE_DEV = 0x13;
        public const byte EP_UNLOCKFM = 0x90;
        public const byte EP_REJECT_INFO_TAG = 0x0B;

        public const byte MESSAGE_ACCEPTED = 0x00;
        public const byte MESSAGE_UNSUPPORTED_OR_INVALID = 0x0B;

        public const string UNLOCK_FACTORY_CC = "CC";
        public const string UNLOCK_FACTORY_CC_ENCODER = "CE";

        /// <summary>
        /// Bits of the decodeMsgIn result: 32 the answer to the command just sent, 16 another
        /// in-sequence frame (busy, repeat or alarm), 1 a wrong N(S), 2 a wrong N(R) or frame type,
        /// 4 a bad FCS, 64 a frame from another address.
        /// </summary>
        public const int decodeMsgInSuccess = 32;
        public const int decodeMsgInBusy = 16;
        public const int decodeMsgInFCS = 4;
        public const int decodeMsgInFrameReject = 2;
        public const int decodeMsgInRetransmit = 1;

        private const byte FLAG = 0x7E;
        private const byte ESCAPE = 0x7D;
        private const byte XID_FORMAT_ID = 0x81;
        private const byte XID_GROUP_ID = 0xF0;
        private const byte PI_UNIQUE_ID = 1, PI_HDLC_ADDRESS = 2, PI_BIT_MASK = 3, PI_DEVICE_TYPE = 4, PI_RELEASE_ID = 5, PI_RESET = 7;
        /// <summary>
        /// A scan key is the vendor code (2 octets) and the last 5 octets of the unique ID.
        /// </summary>
        private const int SCAN_ID_LENGTH = 7;
        private const int RESET_SETTLE_MS = 3000;
        private const int TRACE_LIST_MAX = 1000;

        #endregion

        #region Nested types

        /// <summary>
        /// Frame types written without a cast by MRETScript, so they are byte constants.
        /// </summary>
        public static class enumFrameType
        {
            public const byte I_Frame = 0x00;
            public const byte I_NR0 = 0x00;
            public const byte S_Frame = 0x01;
            public const byte I_NR1 = 0x01;
            public const byte DISC_S_Frame = 0x0F;
            public const byte RD_FRAME = 0x43;
            public const byte U_UA_R0 = 0x63;
            public const byte U_SNRM = 0x83;
            public const byte UI_FRAME = 0xAF;
        }

        /// <summary>
        /// Frame types, and the elementary procedures that SRETScript sends under the same name.
        /// </summary>
        public enum frameTypes : byte
        {
            frameTypeCommand = 0x00,
            frameTypeResponse = 0x00,
            frameTypePoll = 0x01,
            frameTypeStatus = 0x01,
            frameTypeDisconnect = 0x0F,
            frameTypeUnnumberedAcknowledge = 0x63,
            frameTypeSNRM = 0x83,
            frameTypeXID = 0xAF,
            frameTypeReset = 0x03,
            frameTypeAlarmStatus = 0x04,
            frameTypeClearActiveAlarms = 0x06,
            frameTypeTestControl = 0x0A,
            frameTypeSetData = 0x0E,
            frameTypeGetData = 0x0F,
            frameTypeAlarmSubscribe = 0x12,
            frameTypeGetTilt = 0x34,
        }

        public enum enumPollBit
        {
            POLL = 1,
        }

        public enum procedureCodes : byte
        {
            success = 0x00,
            fail = 0x0B,
            calibrate = 0x31,
            bpcSetTilt = 0x33,
        }

        /// <summary>
        /// Elementary procedures of multi-antenna devices; the last three are vendor sub-commands.
        /// </summary>
        public enum enumProcedures : byte
        {
            ResetDevice = 0x03,
            GetInfo = 0x05,
            SelfTest = 0x0A,
            AlarmSubscribe = 0x12,
            AntennaCalibrate = 0x80,
            AntennaSetTilt = 0x81,
            AntennaGetTilt = 0x82,
            AntennaSetDeviceData = 0x83,
            AntennaGetDeviceData = 0x84,
            AntennaClearAlarms = 0x86,
            AntennaGetAlarmStatus = 0x87,
            AntennaNbrAntennas = 0x88,
            SetAisgRxFrameCounterEnableUdp = 0x60,
            SetAisgRxFrameCounterEnableTcpip = 0x61,
            SetStartBootloaderMode = 0xE1,
        }

        public class enumProcedureValue
        {
            public enum AntennaNbrAntennas : byte
            {
                SUCCESS = 0x00,
                RET_CODE = 0x0B,
            }
        }

        public static class DECODE_MSG_IN_RESULT
        {
            public const int NOERROR = decodeMsgInSuccess;
            public const int ALREADY_IN_PROGRESS = decodeMsgInBusy;
        }

        public enum enumdecodeMsgIn
        {
            decode_ok = decodeMsgInSuccess,
            decode_busy = decodeMsgInBusy,
        }

        public enum enumDecodeMsgInRslt
        {
            ERROR_NONE = 0,
            ERROR_MBIT1 = decodeMsgInSuccess,
            ERROR_MBIT2 = decodeMsgInBusy,
        }

        public static class MSGIN_REASON
        {
            public const int MSGERROR = decodeMsgInSuccess;
            public const int ACKNOWLEDGEDERROR = decodeMsgInBusy;
            public const int CRCERROR = decodeMsgInFCS;
            public const int MASTERRESEND = decodeMsgInRetransmit;
            public const int PARAMERROR = 8;
        }

        public enum DecodeMsgInResult
        {
            TRUE = decodeMsgInSuccess,
            FALSE = 64,
            CHECKSUM_ERROR = decodeMsgInFCS,
            LRC_ERROR = 128,
            DLE_ERROR = 256,
        }

        /// <summary>
        /// XID parameters of a frame. Empty arrays and zero values are left out of a sent frame.
        /// </summary>
        [Serializable]
        public class Identifier
        {
            public USER_GROUP user = new USER_GROUP();

            [Serializable]
            public class USER_GROUP
            {
                public byte[] unique_id = new byte[0];
                public byte hdlc_address;
                public byte[] bit_mask = new byte[0];
                public byte device_type;
                public byte[] device_type_substance = new byte[0];
                public byte release_id;
                public bool reset_device;
            }
        }

        /// <summary>
        /// One frame: address, frame type without sequence numbers and P/F bit, N(S), N(R), P/F,
        /// and for an I-frame the elementary procedure and its parameter octets.
        /// </summary>
        [Serializable]
        public struct aisg_msg_struct
        {
            public byte address;
            public byte frameType;
            public byte seqNo;
            public byte ackNo;
            public byte pf;
            public byte ep;
            public byte[] payload;
            public Identifier parameters;
        }

        /// <summary>
        /// Texts for the return and failure codes that devices send after a FAIL (0x0B).
        /// </summary>
        public class RETCODE
        {
            private static readonly Dictionary<byte, string> names = new Dictionary<byte, string>
            {
                { 0x00, "OK" }, { 0x02, StringTable.SCMotorJamDetected }, { 0x03, "Actuator jam detected" },
                { 0x05, "Busy" }, { 0x06, "Checksum error" }, { 0x0B, "Fail" }, { 0x0E, "Not calibrated" },
                { 0x0F, "Not configured" }, { 0x11, "Hardware error" }, { 0x13, "Out of range" },
                { 0x19, "Unknown procedure" }, { 0x1C, "Unsupported value" }, { 0x1D, "Read only" },
                { 0x1E, "Unknown parameter" }, { 0x21, "Working software missing" },
                { 0x22, "Invalid file content" }, { 0x24, "Format error" }, { 0x25, "Unsupported procedure" },
            };

            public static string ConvertToString(byte retCode, string prodNr)
            {
                string name;
                if (!names.TryGetValue(retCode, out name))
                    name = "Unknown return code";
                return name + " (0x" + retCode.ToString("X2") + ")";
            }

            public class FAIL_Retcode
            {
                /// <summary>
                /// A failure reason is any known return code other than OK and FAIL itself.
                /// </summary>
                public static bool validFailRetCodeWithProcedure(byte retCode, int procedure)
                {
                    return retCode != 0x00 && retCode != 0x0B && names.ContainsKey(retCode);
                }
            }
        }

        public static class EP
        {
            public static string ConvertFacotryEpToString(byte ep)
            {
                return "vendor command 0x" + ep.ToString("X2");
            }
        }

        #endregion

        #region Shared state

        public static aisg_msg_struct msg_out = newMessage();
        public static aisg_msg_struct msg_in = newMessage();
        public static bool aisg_no_reply;
        public static bool messageGarbled;
        public static bool badChecksum;
        public static SerialPort serial_port;
        public static List<string> AISGTraceList = new List<string>();

        private static readonly object portLock = new object();
        /// <summary>
        /// Last procedure sent to each address, so that a reply can be told from an unsolicited
        /// frame even when other devices were addressed in between.
        /// </summary>
        private static readonly Dictionary<byte, byte> lastEp = new Dictionary<byte, byte>();

        #endregion

        #region Port and frames

        /// <summary>
        /// Opens the named port at Global.AsyncSerialBaudRate, 8N1, without handshake, closing a
        /// port opened before.
        /// </summary>
        public static void OpenPort(string portName)
        {
            lock (portLock)
            {
                if (serial_port != null && serial_port.IsOpen)
                    serial_port.Close();
                serial_port = new SerialPort(portName, Global.AsyncSerialBaudRate, Parity.None, 8, StopBits.One);
                serial_port.Handshake = Handshake.None;
                serial_port.Open();
            }
        }

        private static aisg_msg_struct newMessage()
        {
            aisg_msg_struct msg = new aisg_msg_struct();
            msg.payload = new byte[0];
            msg.parameters = new Identifier();
            return msg;
        }

        /// <summary>
        /// Starts the information field of a new I-frame. Both AISG versions use the same layout.
        /// </summary>
        public static void aisgMsgOutAddEp(byte ep, enumAISGVersion aisgVersion)
        {
            msg_out.ep = ep;
            msg_out.payload = new byte[0];
        }

        /// <summary>
        /// Appends one parameter octet. A new array is made each time, so a copy of msg_out kept
        /// by a sub-unit is not changed.
        /// </summary>
        public static void aisgMsgOutAddOctet(byte octet, int reserved = 0)
        {
            Utils.addOctetToArray(ref msg_out.payload, octet);
        }

        private static byte controlByte(aisg_msg_struct msg)
        {
            int pf = (msg.pf & 1) << 4;
            if (msg.frameType == enumFrameType.I_Frame)
                return (byte)(((msg.ackNo & 7) << 5) | pf | ((msg.seqNo & 7) << 1));
            if ((msg.frameType & 0x03) == 0x01)
                return (byte)(((msg.ackNo & 7) << 5) | pf | (msg.frameType & 0x0F));
            return (byte)(msg.frameType | pf);
        }

        private static void addXidParameter(List<byte> info, byte pi, byte[] value)
        {
            info.Add(pi);
            info.Add((byte)value.Length);
            info.AddRange(value);
        }

        /// <summary>
        /// Builds the frame with its flags and FCS, before octet stuffing.
        /// </summary>
        internal static byte[] encodeFrame(aisg_msg_struct msg)
        {
            List<byte> frame = new List<byte> { msg.address, controlByte(msg) };
            if (msg.frameType == enumFrameType.I_Frame)
            {
                byte[] payload = msg.payload ?? new byte[0];
                frame.Add(msg.ep);
                frame.Add((byte)(payload.Length & 0xFF));
                frame.Add((byte)(payload.Length >> 8));
                frame.AddRange(payload);
            }
            else if (msg.frameType == (byte)frameTypes.frameTypeXID && msg.parameters != null && msg.parameters.user != null)
            {
                Identifier.USER_GROUP user = msg.parameters.user;
                List<byte> info = new List<byte>();
                if (user.unique_id != null && user.unique_id.Length > 0) addXidParameter(info, PI_UNIQUE_ID, user.unique_id);
                if (user.hdlc_address != 0) addXidParameter(info, PI_HDLC_ADDRESS, new byte[] { user.hdlc_address });
                if (user.bit_mask != null && user.bit_mask.Length > 0) addXidParameter(info, PI_BIT_MASK, user.bit_mask);
                if (user.device_type_substance != null && user.device_type_substance.Length > 0) addXidParameter(info, PI_DEVICE_TYPE, user.device_type_substance);
                else if (user.device_type != 0) addXidParameter(info, PI_DEVICE_TYPE, new byte[] { user.device_type });
                if (user.release_id != 0) addXidParameter(info, PI_RELEASE_ID, new byte[] { user.release_id });
                if (user.reset_device) addXidParameter(info, PI_RESET, new byte[0]);
                frame.Add(XID_FORMAT_ID);
                frame.Add(XID_GROUP_ID);
                frame.Add((byte)info.Count);
                frame.AddRange(info);
            }
            int fcs = 0xFFFF;
            foreach (byte b in frame)
                fcs = (fcs >> 8) ^ Checksum.fcs_table((fcs ^ b) & 0xFF);
            fcs = ~fcs;
            frame.Add((byte)(fcs & 0xFF));
            frame.Add((byte)((fcs >> 8) & 0xFF));
            frame.Insert(0, FLAG);
            frame.Add(FLAG);
            return frame.ToArray();
        }

        /// <summary>
        /// Escapes 0x7E and 0x7D between the two flags.
        /// </summary>
        internal static byte[] stuff(byte[] frame)
        {
            List<byte> wire = new List<byte> { FLAG };
            for (int i = 1; i < frame.Length - 1; i++)
            {
                if (frame[i] == FLAG || frame[i] == ESCAPE)
                {
                    wire.Add(ESCAPE);
                    wire.Add((byte)(frame[i] ^ 0x20));
                }
                else
                    wire.Add(frame[i]);
            }
            wire.Add(FLAG);
            return wire.ToArray();
        }

        /// <summary>
        /// Decodes one complete de-stuffed frame, flags included, into msg_in. A bad flag or FCS
        /// sets messageGarbled and badChecksum; an I-frame whose length field disagrees with its
        /// size sets messageGarbled alone.
        /// </summary>
        public static void decodeMsgWithRxBuff(byte[] ba)
        {
            msg_in = newMessage();
            messageGarbled = true;
            badChecksum = true;
            if (ba.Length < 6 || ba[0] != FLAG || ba[ba.Length - 1] != FLAG)
                return;
            byte[] body = new byte[ba.Length - 2];
            Array.Copy(ba, 1, body, 0, body.Length);
            if (!Checksum.fcsCheck(body))
                return;
            badChecksum = false;

            int infoLength = body.Length - 4;
            byte control = body[1];
            msg_in.address = body[0];
            msg_in.pf = (byte)((control >> 4) & 1);
            msg_in.ackNo = (byte)(control >> 5);
            if ((control & 0x01) == 0)
            {
                msg_in.frameType = enumFrameType.I_Frame;
                msg_in.seqNo = (byte)((control >> 1) & 7);
                if (infoLength < 3 || body[3] + (body[4] << 8) != infoLength - 3)
                    return;
                msg_in.ep = body[2];
                msg_in.payload = new byte[infoLength - 3];
                Array.Copy(body, 5, msg_in.payload, 0, msg_in.payload.Length);
            }
            else if ((control & 0x03) == 0x01)
            {
                msg_in.frameType = (byte)(control & 0x0F);
            }
            else
            {
                msg_in.frameType = (byte)(control & 0xEF);
                msg_in.ackNo = 0;
                if (msg_in.frameType == (byte)frameTypes.frameTypeXID && !decodeXid(body, 2, infoLength))
                    return;
            }
            messageGarbled = false;
        }

        private static bool decodeXid(byte[] body, int start, int length)
        {
            if (length == 0)
                return true;
            if (length < 3 || body[start] != XID_FORMAT_ID || body[start + 2] != length - 3)
                return false;
            Identifier.USER_GROUP user = msg_in.parameters.user;
            for (int i = start + 3; i < start + length; )
            {
                byte pi = body[i];
                int pl = i + 1 < start + length ? body[i + 1] : -1;
                if (pl < 0 || i + 2 + pl > start + length)
                    return false;
                byte[] pv = new byte[pl];
                Array.Copy(body, i + 2, pv, 0, pl);
                switch (pi)
                {
                    case PI_UNIQUE_ID: user.unique_id = pv; break;
                    case PI_HDLC_ADDRESS: if (pl > 0) user.hdlc_address = pv[0]; break;
                    case PI_BIT_MASK: user.bit_mask = pv; break;
                    case PI_DEVICE_TYPE:
                        if (pl > 0) user.device_type = pv[0];
                        if (pl > 1) user.device_type_substance = pv;
                        break;
                    case PI_RELEASE_ID: if (pl > 0) user.release_id = pv[0]; break;
                    case PI_RESET: user.reset_device = true; break;
                }
                i += 2 + pl;
            }
            return true;
        }

        /// <summary>
        /// Sends msg_out and waits up to timeout_ms, plus the time the frame takes on the line, for
        /// one reply frame, which is decoded into msg_in. Mono never raises DataReceived, so the
        /// port is polled. To a broadcast, a second frame or a cut-off frame is a collision. The
        /// frames of the exchange go to the AISG log as one message.
        /// </summary>
        public static void SendMsgWithTimeOut(int timeout_ms = 500)
        {
            StringBuilder log = new StringBuilder();
            lock (portLock)
            {
                try
                {
                    exchange(timeout_ms, log);
                }
                finally
                {
                    if (log.Length > 0)
                        CSLog.AISG.WriteLine(log.ToString().TrimEnd('\n'));
                }
            }
        }

        private static void exchange(int timeout_ms, StringBuilder log)
        {
            byte[] frame = encodeFrame(msg_out);
            if (msg_out.frameType == enumFrameType.I_Frame)
                lastEp[msg_out.address] = msg_out.ep;
            msg_in = newMessage();
            aisg_no_reply = true;
            messageGarbled = false;
            badChecksum = false;
            if (serial_port == null || !serial_port.IsOpen)
            {
                CSLog.Output.WriteLine("AISG port is not open");
                return;
            }
            byte[] wire = stuff(frame);
            try
            {
                serial_port.DiscardInBuffer();
                serial_port.Write(wire, 0, wire.Length);
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                CSLog.Output.WriteLine("AISG port error: " + ex.Message);
                return;
            }
            trace(frame, AISGParse.Direction.Command, log);

            bool broadcast = msg_out.address == BROADCAST_ADDRESS;
            DateTime deadline = DateTime.Now.AddMilliseconds(timeout_ms + wire.Length * 10000 / serial_port.BaudRate);
            List<byte> rx = null;
            byte[] reply = null;
            bool escaped = false, extra = false;
            while (true)
            {
                int remaining = (int)(deadline - DateTime.Now).TotalMilliseconds;
                if (remaining <= 0)
                    break;
                int b;
                try
                {
                    serial_port.ReadTimeout = remaining;
                    b = serial_port.ReadByte();
                }
                catch (Exception ex) when (ex is TimeoutException || ex is IOException || ex is InvalidOperationException)
                {
                    break;
                }
                if (reply != null)
                {
                    extra = true;
                    break;
                }
                if (b == FLAG)
                {
                    if (rx != null && rx.Count > 1)
                    {
                        rx.Add(FLAG);
                        reply = rx.ToArray();
                        if (!broadcast)
                            break;
                    }
                    rx = new List<byte> { FLAG };
                    escaped = false;
                }
                else if (rx != null)
                {
                    if (b == ESCAPE)
                        escaped = true;
                    else
                    {
                        rx.Add((byte)(escaped ? b ^ 0x20 : b));
                        escaped = false;
                    }
                }
            }
            if (reply == null && rx == null)
                return;
            aisg_no_reply = false;
            if (reply == null)
            {
                messageGarbled = true;
                trace(rx.ToArray(), AISGParse.Direction.Response, log);
                return;
            }
            trace(reply, AISGParse.Direction.Response, log);
            decodeMsgWithRxBuff(reply);
            if (extra)
                messageGarbled = true;
        }

        /// <summary>
        /// Adds a frame to the trace list and, with its interpretation, to the log text.
        /// InterpretFrame decodes the frame into the shared buffers itself, so they are kept and
        /// put back.
        /// </summary>
        private static void trace(byte[] frame, AISGParse.Direction direction, StringBuilder log)
        {
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            string line = time + (direction == AISGParse.Direction.Command ? " TX " : " RX ") + BitConverter.ToString(frame).Replace('-', ' ');
            lock (AISGTraceList)
            {
                AISGTraceList.Add(line);
                if (AISGTraceList.Count > TRACE_LIST_MAX)
                    AISGTraceList.RemoveAt(0);
            }
            aisg_msg_struct saved = msg_in;
            bool savedGarbled = messageGarbled, savedChecksum = badChecksum;
            string text;
            try
            {
                text = AISGParse.InterpretFrame(frame, direction, time);
            }
            catch (Exception ex)
            {
                text = ex.Message;
            }
            msg_in = saved;
            messageGarbled = savedGarbled;
            badChecksum = savedChecksum;
            log.Append(line).Append('\n');
            if (text != null)
                log.Append(text).Append('\n');
        }

        #endregion

        #region Decoding

        /// <summary>
        /// Checks the frame in msg_in against the device's link state. AckNo and SeqNo are left to
        /// the caller.
        /// </summary>
        public static int decodeMsgIn(Device device)
        {
            if (msg_in.address != device.Address)
                return (int)DecodeMsgInResult.FALSE;
            // An RR that acknowledges the frame just sent means the procedure is still running.
            if (msg_in.frameType == enumFrameType.S_Frame)
                return msg_in.ackNo == ((device.SeqNo + 1) & 7) ? decodeMsgInBusy : decodeMsgInFrameReject;
            if (msg_in.frameType != enumFrameType.I_Frame)
                return decodeMsgInFrameReject;
            int result = 0;
            if (msg_in.seqNo != device.AckNo)
                result |= decodeMsgInRetransmit;
            if (msg_in.ackNo != ((device.SeqNo + 1) & 7))
                result |= decodeMsgInFrameReject;
            if (result != 0)
                return result;
            byte ep;
            return (lastEp.TryGetValue(device.Address, out ep) && ep == msg_in.ep) ? decodeMsgInSuccess : decodeMsgInBusy;
        }

        public static bool CheckErrorInDecodeMsgInResult(int result, int flag)
        {
            return flag == 0 ? result == 0 : (result & flag) == flag;
        }

        #endregion

        #region Bus tasks

        private static void sendXid(byte address, Identifier parameters, int timeout_ms)
        {
            msg_out.address = address;
            msg_out.frameType = (byte)frameTypes.frameTypeXID;
            msg_out.seqNo = 0;
            msg_out.ackNo = 0;
            msg_out.pf = 1;
            msg_out.parameters = parameters;
            SendMsgWithTimeOut(timeout_ms);
        }

        /// <summary>
        /// Broadcast XID reset: every device loses its address and leaves normal response mode.
        /// </summary>
        public static void aisg20Reset_Broadcast()
        {
            Identifier parameters = new Identifier();
            parameters.user.reset_device = true;
            sendXid(BROADCAST_ADDRESS, parameters, 150);
        }

        /// <summary>
        /// Resets the bus and empties the device table, so that every device answers the next
        /// scan.
        /// </summary>
        public static void devicesRemoveAll()
        {
            aisg20Reset_Broadcast();
            Utils.sleep(RESET_SETTLE_MS);
            lock (DeviceTable.Mutex)
            {
                DeviceTable.Devices.Clear();
            }
        }

        /// <summary>
        /// Finds every device that has no address yet and brings it onto the bus.
        /// </summary>
        public static void deviceScan_task()
        {
            Seeds work = new Seeds();
            work.AddItem(2 * SCAN_ID_LENGTH);
            scan(work);
        }

        /// <summary>
        /// Scans first under the vendor codes of the devices kept in the bus-mode tables.
        /// </summary>
        public static void vendorScan_task()
        {
            Seeds work = new Seeds();
            List<string> vendors = new List<string>();
            foreach (IList<Device> table in DeviceTable.BusModeDeviceTables.Values)
                foreach (Device device in table)
                    if (device.UniqueID.Length >= 2 && !vendors.Contains(device.UniqueID.Substring(0, 2)))
                        vendors.Add(device.UniqueID.Substring(0, 2));
            foreach (string vendor in vendors)
            {
                Seed seed = work.AddItem(2 * SCAN_ID_LENGTH);
                byte[] code = Utils.stringToBytes(vendor);
                seed.seed[0] = (char)code[0];
                seed.seed[1] = (char)code[1];
                seed.seed[SCAN_ID_LENGTH] = (char)0xFF;
                seed.seed[SCAN_ID_LENGTH + 1] = (char)0xFF;
            }
            scan(work);
        }

        /// <summary>
        /// Unique-ID search. Each seed holds a pattern and a mask of SCAN_ID_LENGTH octets. A
        /// single answer is a device, and the same seed is tried again for the next one; a
        /// collision splits the seed on the next unmasked bit, counted from the end of the ID.
        /// </summary>
        private static void scan(Seeds work)
        {
            for (int steps = 0; work.seeds.Count > 0 && steps < 4096; steps++)
            {
                Seed seed = work.seeds[work.seeds.Count - 1];
                work.seeds.RemoveAt(work.seeds.Count - 1);
                Identifier parameters = new Identifier();
                parameters.user.unique_id = new byte[SCAN_ID_LENGTH];
                parameters.user.bit_mask = new byte[SCAN_ID_LENGTH];
                for (int i = 0; i < SCAN_ID_LENGTH; i++)
                {
                    parameters.user.unique_id[i] = (byte)seed.seed[i];
                    parameters.user.bit_mask[i] = (byte)seed.seed[SCAN_ID_LENGTH + i];
                }
                sendXid(BROADCAST_ADDRESS, parameters, 150);
                if (aisg_no_reply)
                    continue;
                if (!messageGarbled)
                {
                    if (msg_in.parameters.user.unique_id.Length > 0 && addDevice(Utils.bytesToString(msg_in.parameters.user.unique_id), msg_in.parameters.user.device_type))
                        work.seeds.Add(seed);
                    continue;
                }
                for (int bit = 0; bit < 8 * SCAN_ID_LENGTH; bit++)
                {
                    int index = SCAN_ID_LENGTH - 1 - bit / 8;
                    char mask = (char)(1 << (bit % 8));
                    if ((seed.seed[SCAN_ID_LENGTH + index] & mask) != 0)
                        continue;
                    for (int value = 0; value < 2; value++)
                    {
                        Seed child = work.AddItem(2 * SCAN_ID_LENGTH);
                        Array.Copy(seed.seed, child.seed, 2 * SCAN_ID_LENGTH);
                        child.seed[SCAN_ID_LENGTH + index] |= mask;
                        if (value == 1)
                            child.seed[index] |= mask;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Creates the device object for the type it reported, gives it the next free address and
        /// connects it. Returns false when the device is already known or of an unknown type.
        /// </summary>
        private static bool addDevice(string uniqueId, byte deviceType)
        {
            byte address = DeviceTable.getNextAvailableAddress(uniqueId);
            if (address == 0)
                return false;
            Device device;
            switch ((enumDeviceType)deviceType)
            {
                case enumDeviceType.enumSRETDevice: device = new SRETDevice(uniqueId, address); break;
                case enumDeviceType.enumMRETDevice: device = new MRETDevice(uniqueId, address); break;
                case enumDeviceType.enumTMADevice: device = new TMADevice(uniqueId, address); break;
                default: return false;
            }
            device.AISGVersion = enumAISGVersion.enumAISG20;
            lock (DeviceTable.Mutex)
            {
                DeviceTable.Devices.Add(device);
            }
            device.connectToBus();
            CSLog.Output.WriteLine("Found " + device.ConvertDeviceTypeToString() + ": " + uniqueId + " at address " + address);
            return true;
        }

        /// <summary>
        /// Bus scan: reset, empty the table, scan, and keep the result as the AISG 2.0 table.
        /// </summary>
        public static void aisg20Reset_task()
        {
            devicesRemoveAll();
            deviceScan_task();
            DeviceTable.DevicesBusMode = enumAISGVersion.enumAISG20;
            DeviceTable.BusModeDeviceTablesAdd(enumAISGVersion.enumAISG20, DeviceTable.Devices);
        }

        /// <summary>
        /// Keeps the current devices under the bus mode being left, resets the bus and takes up the
        /// table kept for the new mode.
        /// </summary>
        private static void switchBusMode(enumAISGVersion busMode)
        {
            DeviceTable.BusModeDeviceTablesAdd(DeviceTable.DevicesBusMode, DeviceTable.Devices);
            aisg20Reset_Broadcast();
            Utils.sleep(RESET_SETTLE_MS);
            lock (DeviceTable.Mutex)
            {
                DeviceTable.getDevicesFromBusModeDeviceTables(busMode);
                DeviceTable.DevicesBusMode = busMode;
            }
        }

        private static void reconnectAll()
        {
            foreach (Device device in DeviceTable.Devices)
                device.connectToBus();
        }

        public static void aisg11Revert()
        {
            switchBusMode(enumAISGVersion.enumAISG11);
        }

        public static void aisg11Revert_task()
        {
            aisg11Revert();
            reconnectAll();
        }

        public static void ATM3aisg11Revert()
        {
            aisg11Revert_task();
        }

        public static void aisg20Revert()
        {
            switchBusMode(enumAISGVersion.enumAISG20);
            reconnectAll();
        }

        #endregion
    }
}
