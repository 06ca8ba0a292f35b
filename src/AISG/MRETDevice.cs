/*
 * Talks to a multi-antenna RET unit over the AISG bus. Each procedure builds one outgoing frame in
 * the shared AISGComm.msg_out, sends it, then reads the reply from AISGComm.msg_in, updating this
 * device's SeqNo, AckNo, Busy and Disconnected state as it goes. Each procedure is a private
 * method exposed through a lazily created InvokeProcedureDelegate, which callers such as
 * connectToBus pass to invokeProcedure. A busy result sets Busy, so the next call of a procedure
 * sends only an S-frame poll instead of a new command. getNumberAntennas fills Subunits, which the
 * tilt, data-field and motor-position procedures index by subunitNr - 1, so it has to run before
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Swap_Configuration.AISG
{
    /// <summary>
    /// Adds to Device a list of MRET subunits and a set of standard and vendor antenna procedures.
    /// The sequence, acknowledge, busy and disconnected values that every procedure reads and
    /// changes are inherited members of this one device object.
    /// </summary>
    [Serializable]
    public class MRETDevice : Device
    {
        /// <summary>
        /// Product-number part of the factory MRET units that connectToBus unlocks.
        /// </summary>
        private const string MRET_DEVICE_STRING = "MRET-FAC";

        #region Inherited Properties

        /// <summary>
        /// Starts null and is replaced by an empty list in the constructor. getNumberAntennas
        /// refills it, and a subunit's position in the list is its subunit number minus one.
        /// </summary>
        private IList<MRETSubunit> _subunits = null;
        /// <summary>
        /// Plain pass-through to _subunits. Assigning a new list replaces what every procedure
        /// indexes, so entry k must stand for subunit k + 1.
        /// </summary>
        public IList<MRETSubunit> Subunits
        {
            get
            {
                return _subunits;
            }
            set
            {
                _subunits = value;
            }
        }
        #endregion

        /// <summary>
        /// Gives the ID and address to the base and then assigns them again here, marks the type as
        /// an MRET device and starts with an empty subunit list. A subunit-indexed procedure run
        /// before getNumberAntennas therefore finds no entries.
        /// </summary>
        public MRETDevice(string deviceID, byte address) : base(deviceID, address)
        {
            // Clearing each cached delegate means every Invoke property builds its delegate afresh
            // on first read for this object.
            this._invokeGetcRETDeviceConfig = null;
            this

                ._invokeEnableJamRetries = null;
            this._invokeGetNumberAntennas = null;
            this._invokeAntennaGetDeviceData = null;
            this._invokeAntennaGetTilt = null;
            this._invokeAntennaSetTilt = null;
            this._invokeAntennaFindPhysicalRange = null;
            this._invokeAntennaUnlockFactoryMode = null;
            this._invokeAntennaGetPhysicalPosition = null;
            this._invokeAntennaSetPhysicalPosition = null;
            this.UniqueID = deviceID;
            this.Address = address;
            this.DeviceType = enumDeviceType.enumMRETDevice;
            // An empty list rather than null lets getNumberAntennas call Clear and Add on it
            // directly.
            this.Subunits = new List<MRETSubunit>();
            this.Subunits.Clear();
        }

        /// <summary>
        /// Per-antenna record kept in Subunits. It holds the tilt and motor sensor values cached by
        /// the get procedures; the set-tilt and set-position procedures never write back into it.
        /// </summary>
        [Serializable]
        public class MRETSubunit : Subunit
        {
            /// <summary>
            /// Builds a subunit from its number string; getNumberAntennas passes "1", "2" and so on
            /// in list order.
            /// </summary>
            public MRETSubunit(
            string subunitNr
            ) : base(subunitNr)
            {
            }

            /// <summary>
            /// Builds a subunit from an existing Subunit through the base constructor. The four
            /// values below start at their default of zero.
            /// </summary>
            public MRETSubunit(
            Subunit src
            ) : base(src)
            {
            }

            /// <summary>
            /// Signed tilt from the last successful antennaGetTilt reply, built from two
            /// little-endian bytes and sign-extended through a short.
            /// </summary>
            public int TiltValue { get; set; }

            /// <summary>
            /// Both limits come from one antennaFindPhysicalRange reply. Each is an unsigned 16-bit
            /// value from 0 to 65535, even though the type is long.
            /// </summary>
            public long MaxRetractedSensorPosition { get; set; }

            public long MaxExtendedSensorPosition { get; set; }

            /// <summary>
            /// Set only by antennaGetPhysicalPosition from two little-endian bytes, so it also
            /// stays within 0 to 65535.
            /// </summary>
            public long CurrentSensorPosition { get; set; }
        }

        #region Invoke Procedure

        /// <summary>
        /// Reads the antenna drive configuration with a vendor command and rebuilds AntDriveConfigs
        /// from the reply. The frame always uses procedure byte 0x90 with AISG 2.0 framing,
        /// whatever AISGVersion holds. args is never read, so the method can be invoked with a null
        /// list.
        /// </summary>
        private InvokeProcedure.enumRetVal _getcRETDeviceConfig(List<object> args)
        {
            // The reply's first two bytes must equal the first two bytes of either this array or
            // the alternative below; only those two are compared.
            byte[] cmd_getcRETDeviceConfig = Utils.stringToBytes("000219");
            byte[] no_response_cmd_getcRETDeviceConfig = Utils.stringToBytes("001221");
            // A device marked disconnected by an earlier DISC frame gets nothing sent and
            // fail_retcode back.
            if (this.Disconnected == true)
                return InvokeProcedure.enumRetVal.fail_retcode;
            // When an earlier exchange left Busy set, no command is rebuilt and SeqNo is not
            // advanced. An S-frame with the current numbers polls for the reply that is still
            // pending.
            if (this.Busy == false)
            {
                // The sequence number wraps modulo 8; for example 7 becomes (7 + 1) & 7 = 0.
                this.SeqNo = (byte)((this.SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                // The command octets follow the 0x90 procedure byte, then identifier 0xa9 closes
                // the request; no other parameters are sent.
                AISGComm.aisgMsgOutAddEp(0x90, AISG.enumAISGVersion.enumAISG20);
                for (int i = 0; i < cmd_getcRETDeviceConfig.Length; i++)
                    AISGComm.aisgMsgOutAddOctet(cmd_getcRETDeviceConfig[i], 0);

                // Identifier
                AISGComm.aisgMsgOutAddOctet(0xa9, 0);
            }
            else
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;

            // These header fields are set on both the I-frame and S-frame paths. parameters gets a
            // fresh Identifier, so nothing from the previous exchange is carried into this frame.
            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = this.SeqNo;
            AISGComm.msg_out.ackNo = this.AckNo;
            AISGComm.msg_out.pf = (byte)AISGComm.enumPollBit.POLL;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // Sends with a timeout argument of 500 and returns no status. The outcome is read
            // afterwards from aisg_no_reply, messageGarbled and msg_in.
            AISGComm.SendMsgWithTimeOut(500);

            // Parameters are determined within decodeMsgIn
            int decode_msgin_rslt = (int)AISGComm.enumDecodeMsgInRslt.ERROR_NONE;
            // With no reply or a garbled one, all parsing is skipped and the result is
            // invalid_response. SeqNo has already advanced and Busy is left as it was.
            if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    // decodeMsgIn fills msg_in.payload and msg_in.ep for this device. The flags it
                    // returns decide whether the frame is a final answer or a busy marker.
                    decode_msgin_rslt = AISGComm.decodeMsgIn(this);
                    // A true check against ERROR_MBIT1 marks a final answer. The acknowledgement
                    // advances, Busy clears and the poll stopwatch restarts before the payload is
                    // validated, so even a rejected payload counts as acknowledged.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT1) == true)
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        // At least five bytes are needed: two echo bytes, the identifier at index
                        // 2, the return code at index 3 and the antenna count at index 4. The
                        // reply must also come back on procedure byte 0x90.
                        if (AISGComm.msg_in.payload.Length <= 4 || AISGComm.msg_in.ep != 0x90)
                            return InvokeProcedure.enumRetVal.invalid_response;
                        // The parenthesised pair accepts either echo prefix. Identifier 0xa9 at
                        // index 2 is required in both cases.
                        if ((AISGComm.msg_in.payload[0] == cmd_getcRETDeviceConfig[0] && AISGComm.msg_in.payload[1] == cmd_getcRETDeviceConfig[1]
                                || AISGComm.msg_in.payload[0] == no_response_cmd_getcRETDeviceConfig[0] && AISGComm.msg_in.payload[1] == no_response_cmd_getcRETDeviceConfig[1])
                                && (AISGComm.msg_in.payload[2] == 0xa9))
                        {
                            // pfo
                            int payload_offset = 3;
                            // The byte is compared with the numeric values of enumRetVal. A code
                            // that is neither no_error nor fail_retcode falls through to the MBIT2
                            // check and then to invalid_response.
                            if (AISGComm.msg_in.payload[payload_offset] == (int)InvokeProcedure.enumRetVal.no_error)
                            {
                                // Number of Antenna
                                int number_of_antennas = AISGComm.msg_in.payload[++payload_offset];
                                // Each antenna takes four bytes after the count. Example: a count
                                // of 2 at index 4 needs Length >= 4 + 1 + 8 = 13, so the reads at
                                // indices 5 through 12 stay in range.
                                if (AISGComm.msg_in.payload.Length < payload_offset + 1 + number_of_antennas * 4)
                                    return InvokeProcedure.enumRetVal.invalid_response;
                                // The old list is cleared only after the length check passes, so a
                                // short reply leaves the previous configuration in place.
                                this.AntDriveConfigs.Clear();
                                for (int i = 0; i < number_of_antennas; i++)
                                {
                                    AntDriveConfig config = new AntDriveConfig();
                                    // Record layout: band number (1 byte), drive rod ID (1 byte),
                                    // array ID (2 bytes). Each ++payload_offset advances before
                                    // its read.
                                    config.Band_Num = AISGComm.msg_in.payload[++payload_offset];
                                    CSLog.Output.WriteLine("Antenna Band Number : " + config.Band_Num + ".");

                                    byte[] testArray = new byte[1];
                                    testArray[0] = AISGComm.msg_in.payload[++payload_offset];
                                    // The single drive rod byte is stored as text from
                                    // Utils.bytesToString, not as a number.
                                    config.DriveRodID = Utils.bytesToString(testArray);
                                    CSLog.Output.WriteLine("Antenna DriveRod ID : " + config.DriveRodID + ".");

                                    testArray = new byte[2];
                                    testArray[0] = AISGComm.msg_in.payload[++payload_offset];
                                    testArray[1] = AISGComm.msg_in.payload[++payload_offset];
                                    // Two bytes, in the order received, make up the array ID
                                    // string.
                                    config.Array_ID = Utils.bytesToString(testArray);
                                    CSLog.Output.WriteLine("Antenna Array ID : " + config.Array_ID + ".");
                                    CSLog.Output.WriteLine("**************************");
                                    // Records are appended in reply order, so index i in
                                    // AntDriveConfigs is the i-th antenna reported.
                                    this.AntDriveConfigs.Add(config);
                                }

                                return InvokeProcedure.enumRetVal.no_error;
                            }
                            // A fail_retcode from the device is passed straight through; Busy was
                            // already cleared above.
                            if (AISGComm.msg_in.payload[payload_offset] == (int)InvokeProcedure.enumRetVal.fail_retcode)
                                return InvokeProcedure.enumRetVal.fail_retcode;
                        }
                    }
                    // Reached when the frame was not a usable final answer. A true check against
                    // ERROR_MBIT2 logs a warning, acknowledges the frame and sets Busy, so the
                    // next call polls with an S-frame.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT2) == true)
                    {
                        Swap_Configuration.CSLog.Output.LogTest.Warning(Utils.getErrorMessage(Utils.MessageType.NOT_BUSY));
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    // An S-frame whose ackNo equals SeqNo + 1 modulo 8 acknowledges the command
                    // but carries no answer yet; for SeqNo 7 the expected ackNo is 0. Busy makes
                    // the next call poll instead of resending.
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((this.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
                    {
                        // Once set, Disconnected stops every procedure in this class at its first
                        // check, before anything is sent.
                        this.Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            // Every other outcome ends here, including an unmatched echo, an unknown return code,
            // or an S-frame with a different ackNo.
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        /// <summary>
        /// Cached delegate, created on the first read of the property below and reused after that.
        /// </summary>
        private InvokeProcedureDelegate _invokeGetcRETDeviceConfig = null;
        /// <summary>
        /// Delegate handed to invokeProcedure to run _getcRETDeviceConfig; each read after the
        /// first returns the same instance.
        /// </summary>
        public InvokeProcedureDelegate InvokeGetcRETDeviceConfig
        {
            get
            {
                if (_invokeGetcRETDeviceConfig == null)
                    _invokeGetcRETDeviceConfig = new InvokeProcedureDelegate(_getcRETDeviceConfig);

                return _invokeGetcRETDeviceConfig;
            }
        }

        /// <summary>
        /// Turns the jam-retry feature on or off with the same vendor prefix and identifier 0xbb,
        /// and records from the reply whether the device supports it. args[0] must be an
        /// EnableJamRetriesArgs.
        /// </summary>
        private InvokeProcedure.enumRetVal _enableJamRetries(List<object> args)
        {
            // The cast runs before the Disconnected check. A null list, an empty list or a wrongly
            // typed first element throws here, before anything is sent.
            EnableJamRetriesArgs jamRetriesArgs = (EnableJamRetriesArgs)args[0];
            byte[] cmd_enableJamRetries = Utils.stringToBytes("000219");
            byte[] no_response_cmd_enableJamRetries = Utils.stringToBytes("001221");
            if (this.Disconnected == true)
                return InvokeProcedure.enumRetVal.fail_retcode;
            if (this.Busy == false)
            {
                // Advanced only for a new command. A poll after a busy result reuses the number
                // the pending command was sent with.
                this.SeqNo = (byte)((this.SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                AISGComm.aisgMsgOutAddEp(0x90, AISG.enumAISGVersion.enumAISG20);
                for (int i = 0; i < cmd_enableJamRetries.Length; i++)
                    AISGComm.aisgMsgOutAddOctet(cmd_enableJamRetries[i], 0);

                // Identifier
                AISGComm.aisgMsgOutAddOctet(0xbb, 0);
                // The flag goes out as one byte after the identifier: 0x01 to enable, 0x00 to
                // disable.
                if (jamRetriesArgs.Enabled == true)
                    AISGComm.aisgMsgOutAddOctet(0x01, 0);
                else
                    AISGComm.aisgMsgOutAddOctet(0x00, 0);
            }
            else
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;

            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = this.SeqNo;
            AISGComm.msg_out.ackNo = this.AckNo;
            AISGComm.msg_out.pf = (byte)AISGComm.enumPollBit.POLL;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // The reply is handled through the same no-reply, garbled and frame-type checks as the
            // other vendor procedures.
            AISGComm.SendMsgWithTimeOut(500);

            // Parameters are determined within decodeMsgIn
            int decode_msgin_rslt = (int)AISGComm.enumDecodeMsgInRslt.ERROR_NONE;
            if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    decode_msgin_rslt = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT1) == true)
                    {
                        // Acknowledge and clear Busy first, so a repeat call after this point
                        // sends a fresh command rather than a poll.
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        // Four bytes are enough here: the echo pair, the identifier and the return
                        // code at index 3; no data follows it.
                        if (AISGComm.msg_in.payload.Length <= 3 || AISGComm.msg_in.ep != 0x90)
                            return InvokeProcedure.enumRetVal.invalid_response;
                        // The identifier at index 2 must be 0xbb, matching the request, or the
                        // reply is not parsed.
                        if ((AISGComm.msg_in.payload[0] == cmd_enableJamRetries[0] && AISGComm.msg_in.payload[1] == cmd_enableJamRetries[1]
                                || AISGComm.msg_in.payload[0] == no_response_cmd_enableJamRetries[0] && AISGComm.msg_in.payload[1] == no_response_cmd_enableJamRetries[1])
                                && (AISGComm.msg_in.payload[2] == 0xbb))
                        {
                            // pfo
                            int payload_offset = 3;
                            if (AISGComm.msg_in.payload[payload_offset] == (int)InvokeProcedure.enumRetVal.no_error)
                            {
                                // Success marks the feature as supported and stores the requested
                                // state. JamRetriesEnabled therefore reflects what was asked for,
                                // not a value read back from the device.
                                this.SupportJamRetries = true;
                                this.JamRetriesEnabled = jamRetriesArgs.Enabled;

                                if (JamRetriesEnabled)
                                    CSLog.Output.WriteLine("Jam retries is enabled successfully at device: " + this.UniqueID);
                                else
                                    CSLog.Output.WriteLine("Jam retries is disabled successfully at device: " + this.UniqueID);

                                return InvokeProcedure.enumRetVal.no_error;
                            }
                            // A fail_retcode is taken to mean the feature is unsupported. Both
                            // flags are cleared and the method still returns no_error, so the
                            // outcome shows only in SupportJamRetries.
                            if (AISGComm.msg_in.payload[payload_offset] == (int)InvokeProcedure.enumRetVal.fail_retcode)
                            {
                                // Fail jam retries feature
                                this.SupportJamRetries = false;
                                this.JamRetriesEnabled = false;
                                CSLog.Output.WriteLine("This device doesn't support jam retries feature - " + this.UniqueID);
                                return InvokeProcedure.enumRetVal.no_error;
                            }
                        }
                    }
                    // As in the other vendor procedures, this busy path logs a warning before it
                    // acknowledges the frame.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT2) == true)
                    {
                        Swap_Configuration.CSLog.Output.LogTest.Warning(Utils.getErrorMessage(Utils.MessageType.NOT_BUSY));
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    // A matching ackNo here means the enable command is still being processed; the
                    // next call polls for its answer.
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((this.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
                    {
                        // A DISC frame ends the session for this device; later calls return
                        // fail_retcode at once.
                        this.Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        /// <summary>
        /// Null until InvokeEnableJamRetries is first read.
        /// </summary>
        private InvokeProcedureDelegate _invokeEnableJamRetries = null;
        /// <summary>
        /// Delegate for _enableJamRetries. Callers must pass a list whose first element is an
        /// EnableJamRetriesArgs.
        /// </summary>
        public InvokeProcedureDelegate InvokeEnableJamRetries
        {
            get
            {
                if (_invokeEnableJamRetries == null)
                    _invokeEnableJamRetries = new InvokeProcedureDelegate(_enableJamRetries);

                return _invokeEnableJamRetries;
            }
        }

        /// <summary>
        /// Argument placed at args[0] for InvokeEnableJamRetries. Enabled is both sent to the
        /// device and, on success, copied into JamRetriesEnabled.
        /// </summary>
        public class EnableJamRetriesArgs
        {
            public bool Enabled { get; set; }

            public EnableJamRetriesArgs(bool Enabled)
            {
                this.Enabled = Enabled;
            }
        }

        /// <summary>
        /// Standard procedure that asks for the antenna count and rebuilds Subunits, framed with
        /// the device's own AISGVersion. Unlike the vendor procedures it returns disconnected when
        /// already disconnected. Its non-I-frame branch handles only S-frames, so a DISC frame here
        /// ends in invalid_response without setting Disconnected. args is never read.
        /// </summary>
        private InvokeProcedure.enumRetVal getNumberAntennas(List<object> args)
        {
            if (this.Disconnected == true)
                return InvokeProcedure.enumRetVal.disconnected;
            if (this.Busy == false)
            {
                this.SeqNo = (byte)((this.SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                // Only the procedure code is sent; no parameter octets follow it.
                AISGComm.aisgMsgOutAddEp((byte)AISGComm.enumProcedures.AntennaNbrAntennas, this.AISGVersion);
            }
            else
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;

            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = this.SeqNo;
            AISGComm.msg_out.ackNo = this.AckNo;
            AISGComm.msg_out.pf = (byte)AISGComm.enumPollBit.POLL;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(500);

            // Parameters are determined within decodeMsgIn
            int decode_msgin_rslt = (int)AISGComm.enumDecodeMsgInRslt.ERROR_NONE;
            if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    // decodeMsgIn places the payload in msg_in. Here index 0 holds the return code
                    // and index 1 holds the antenna count.
                    decode_msgin_rslt = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT1) == true)
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        // An empty payload is rejected before index 0 is read.
                        if (AISGComm.msg_in.payload.Length == 0)
                            return InvokeProcedure.enumRetVal.invalid_response;
                        if (AISGComm.msg_in.payload[0] == (int)InvokeProcedure.enumRetVal.no_error)
                        {
                            // A success code without a count byte is rejected before Subunits is
                            // cleared, so the old list stays.
                            if (AISGComm.msg_in.payload.Length <= 1)
                                return InvokeProcedure.enumRetVal.invalid_response;
                            this.Subunits.Clear();
                            // A count of 0 still creates one subunit numbered "1", so later
                            // subunit-1 lookups find an entry.
                            if (AISGComm.msg_in.payload[1] == 0)
                            {
                                this.Subunits.Add(new MRETSubunit("1"));
                            }
                            else
                            {
                                // A count of n creates subunits "1" to "n". For example, 3 gives
                                // "1", "2", "3" at list positions 0, 1, 2, which matches the
                                // subunitNr - 1 indexing of the other procedures.
                                for (int i = 0; i < (AISGComm.msg_in.payload[1]); i++)
                                {
                                    this.Subunits.Add(new MRETSubunit("" + (i + 1)));
                                }
                            }
                            return InvokeProcedure.enumRetVal.no_error;
                        }
                        // A fail_retcode leaves Subunits untouched, because the clear happens only
                        // on the success path.
                        if (AISGComm.msg_in.payload[0] == (int)InvokeProcedure.enumRetVal.fail_retcode)
                            return InvokeProcedure.enumRetVal.fail_retcode;
                    }
                    // Unlike the vendor procedures, this busy path logs no warning before
                    // acknowledging.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT2) == true)
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame)
                {
                    // The frame type is already known to be S_Frame here; only the ackNo
                    // comparison decides between busy and invalid_response.
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((this.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
            }
            return InvokeProcedure.enumRetVal.invalid_response;
        }
        /// <summary>
        /// Cached delegate; connectToBus reads the property below during bring-up.
        /// </summary>
        private InvokeProcedureDelegate _invokeGetNumberAntennas = null;
        /// <summary>
        /// Delegate for getNumberAntennas, built once on first read.
        /// </summary>
        public InvokeProcedureDelegate InvokeGetNumberAntennas
        {
            get
            {
                if (_invokeGetNumberAntennas == null)
                    _invokeGetNumberAntennas = new InvokeProcedureDelegate(getNumberAntennas);
                return _invokeGetNumberAntennas;
            }
        }

        /// <summary>
        /// Reads one data field of one subunit and stores the raw bytes in that subunit's field
        /// list, creating the Fields entry on first read. args[0] must be an
        /// antennaGetDeviceDataArgs, and Subunits must already hold at least subunitNr entries.
        /// </summary>
        private InvokeProcedure.enumRetVal antennaGetDeviceData(List<object> args)
        {
            antennaGetDeviceDataArgs getDeviceDataArgs = (antennaGetDeviceDataArgs)args[0];
            if (this.Disconnected == true)
                return InvokeProcedure.enumRetVal.disconnected;
            if (this.Busy == false)
            {
                this.SeqNo = (byte)((this.SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                AISGComm.aisgMsgOutAddEp((byte)AISGComm.enumProcedures.AntennaGetDeviceData, AISGVersion);
                // Parameters are the subunit number, then the field number, each cut to one byte.
                AISGComm.aisgMsgOutAddOctet((byte)getDeviceDataArgs.subunitNr, 0);
                AISGComm.aisgMsgOutAddOctet((byte)getDeviceDataArgs.fieldNo, 0);
            }
            else
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;

            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = this.SeqNo;
            AISGComm.msg_out.ackNo = this.AckNo;
            AISGComm.msg_out.pf = (byte)AISGComm.enumPollBit.POLL;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(500);

            // Parameters are determined within decodeMsgIn
            int decode_msgin_rslt = (int)AISGComm.enumDecodeMsgInRslt.ERROR_NONE;
            if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    // The reply payload holds the subunit echo at index 0, the return code at
                    // index 1 and the field value from index 2 onward.
                    decode_msgin_rslt = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT1) == true)
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        // At least the echo and return code must be present before either is read.
                        if (AISGComm.msg_in.payload.Length <= 1)
                            return InvokeProcedure.enumRetVal.invalid_response;
                        // A reply for a different subunit is not parsed and does not update any
                        // field.
                        if (AISGComm.msg_in.payload[0] == getDeviceDataArgs.subunitNr)
                        {
                            if (AISGComm.msg_in.payload[1] == (int)InvokeProcedure.enumRetVal.no_error)
                            {
                                // A success code with no value bytes stores nothing and ends in
                                // invalid_response.
                                if (AISGComm.msg_in.payload.Length > 2)
                                {
                                    // getField returns null when this field number has not yet
                                    // been read for the subunit. A new Fields entry is then added,
                                    // so later reads update the same object.
                                    Fields field = Subunits[getDeviceDataArgs.subunitNr - 1].getField(getDeviceDataArgs.fieldNo);
                                    if (field == null)
                                    {
                                        field = new Fields();
                                        field.FieldNo = getDeviceDataArgs.fieldNo;
                                        Subunits[getDeviceDataArgs.subunitNr - 1].fields.Add(field);
                                    }

                                    // field value
                                    field.CopyRawValue(AISGComm.msg_in.payload, 2, AISGComm.msg_in.payload.Length - 2);

                                    // Temporarily hard-coded to allow 3GPP releases 6, 7, 8, 9 and 10 to interoperate regardless of 
                                    // schema used for version info handling for version info fields
                                    // This is because release 6 RETs still has ASCII field problems for GND, AIS, ANP, SNP.
                                    if (field.IsFieldValueNull() && field.IsASCIIField() && (ThreeGPPRelease >= enum3GPPRelease.Release_6
                                                                                         && ThreeGPPRelease <= enum3GPPRelease.Release_10)
                                                                                         && AISGComm.msg_in.payload.Length == 3)
                                    {
                                        return InvokeProcedure.enumRetVal.no_error;
                                    }

                                    // Otherwise the payload must be exactly the field's AISG 2.0
                                    // length plus the two header bytes; a field of length 4 needs
                                    // 6 bytes. On a mismatch the copied bytes stay in the field,
                                    // but the call returns invalid_response.
                                    if (AISGComm.msg_in.payload.Length == (Fields.getFieldLength(getDeviceDataArgs.fieldNo, enumAISGVersion.enumAISG20) + 2))
                                    {
                                        return InvokeProcedure.enumRetVal.no_error;
                                    }
                                }
                            }
                            else
                            {
                                // Only fail_retcode is passed through; any other non-success code
                                // ends in invalid_response.
                                if (AISGComm.msg_in.payload[1] == (int)InvokeProcedure.enumRetVal.fail_retcode)
                                {
                                    return InvokeProcedure.enumRetVal.fail_retcode;
                                }
                            }
                        }
                    }

                    // Busy marker: the field is left as it was, and the next call polls for the
                    // pending answer.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT2) == true)
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((this.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
                    {
                        this.Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            return InvokeProcedure.enumRetVal.invalid_response;
        }
        /// <summary>
        /// Argument for InvokeAntennaGetDeviceData. subunitNr is 1-based and is sent as a single
        /// octet, so only its low byte reaches the device.
        /// </summary>
        public class antennaGetDeviceDataArgs
        {
            public int subunitNr { get; set; }

            public Fields.enumFieldNo fieldNo { get; set; }

            public antennaGetDeviceDataArgs(int subunitNr, Fields.enumFieldNo fieldNo)
            {
                this.subunitNr = subunitNr;
                this.fieldNo = fieldNo;
            }
        }

        /// <summary>
        /// Null until InvokeAntennaGetDeviceData is first read.
        /// </summary>
        private InvokeProcedureDelegate _invokeAntennaGetDeviceData = null;
        /// <summary>
        /// Delegate for antennaGetDeviceData; its argument list must start with an
        /// antennaGetDeviceDataArgs.
        /// </summary>
        public InvokeProcedureDelegate InvokeAntennaGetDeviceData
        {
            get
            {
                if (_invokeAntennaGetDeviceData == null)
                    _invokeAntennaGetDeviceData = new InvokeProcedureDelegate(antennaGetDeviceData);

                return _invokeAntennaGetDeviceData;
            }
        }

        /// <summary>
        /// Reads the current tilt of one subunit with the standard get-tilt procedure and caches it
        /// in that subunit's TiltValue. args[0] must be an antennaGetTiltArgs.
        /// </summary>
        private InvokeProcedure.enumRetVal antennaGetTilt(List<object> args)
        {
            antennaGetTiltArgs getTiltArgs = (antennaGetTiltArgs)args[0];
            if (this.Disconnected == true)
                return InvokeProcedure.enumRetVal.fail_retcode;
            if (this.Busy == false)
            {
                this.SeqNo = (byte)((this.SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                AISGComm.aisgMsgOutAddEp((byte)AISGComm.enumProcedures.AntennaGetTilt, AISGVersion);
                // The subunit number is the only parameter sent.
                AISGComm.aisgMsgOutAddOctet((byte)getTiltArgs.subunitNr, 0);
            }
            else
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;

            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = this.SeqNo;
            AISGComm.msg_out.ackNo = this.AckNo;
            AISGComm.msg_out.pf = (byte)AISGComm.enumPollBit.POLL;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(500);

            // Parameters are determined within decodeMsgIn
            int decode_msgin_rslt = (int)AISGComm.enumDecodeMsgInRslt.ERROR_NONE;
            if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    decode_msgin_rslt = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT1) == true)
                    {
                        // Acknowledged even if the tilt bytes turn out to be malformed below.
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        // The payload holds the subunit echo at index 0, the return code at index
                        // 1, then two tilt bytes.
                        if (AISGComm.msg_in.payload.Length <= 1)
                            return InvokeProcedure.enumRetVal.invalid_response;
                        if (AISGComm.msg_in.payload[0] == getTiltArgs.subunitNr)
                        {
                            if (AISGComm.msg_in.payload[1] == (int)InvokeProcedure.enumRetVal.no_error)
                            {
                                // A success is accepted only with exactly four bytes; any other
                                // length leaves TiltValue unchanged and ends in invalid_response.
                                // The short cast makes the 16-bit value signed before it widens to
                                // int.
                                if (AISGComm.msg_in.payload.Length == 4)
                                {
                                    // The tilt is signed. For example, bytes 0x2C, 0x01 give 300
                                    // and bytes 0xEC, 0xFF give -20.
                                    Subunits[getTiltArgs.subunitNr - 1].TiltValue = (short)(AISGComm.msg_in.payload[2] | (AISGComm.msg_in.payload[3] << 8));
                                    return InvokeProcedure.enumRetVal.no_error;
                                }
                            }
                            else
                            {
                                // Only a fail_retcode from the device is passed through; other
                                // codes end in invalid_response.
                                if (AISGComm.msg_in.payload[1] == (int)InvokeProcedure.enumRetVal.fail_retcode)
                                    return InvokeProcedure.enumRetVal.fail_retcode;
                            }
                        }
                    }
                    // Busy marker: TiltValue keeps its previous value until a later poll delivers
                    // the answer.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT2) == true)
                    {
                        Swap_Configuration.CSLog.Output.LogTest.Warning(Utils.getErrorMessage(Utils.MessageType.NOT_BUSY));
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((this.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
                    {
                        this.Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            return InvokeProcedure.enumRetVal.invalid_response;
        }
        /// <summary>
        /// Argument for InvokeAntennaGetTilt; subunitNr is 1-based and picks both the octet sent
        /// and the list entry updated.
        /// </summary>
        public class antennaGetTiltArgs
        {
            public int subunitNr { get; set; }

            public antennaGetTiltArgs(int subunitNr)
            {
                this.subunitNr = subunitNr;
            }
        }

        /// <summary>
        /// Cached delegate for antennaGetTilt, created on the first read of InvokeAntennaGetTilt.
        /// </summary>
        private InvokeProcedureDelegate _invokeAntennaGetTilt = null;
        public InvokeProcedureDelegate InvokeAntennaGetTilt
        {
            get
            {
                if (_invokeAntennaGetTilt == null)
                    _invokeAntennaGetTilt = new InvokeProcedureDelegate(antennaGetTilt);

                return _invokeAntennaGetTilt;
            }
        }

        /// <summary>
        /// Sends a new tilt for one subunit and reports success from the return code alone.
        /// TiltValue is not updated, so reading the resulting tilt needs a separate antennaGetTilt.
        /// args[0] must be an antennaSetTiltArgs.
        /// </summary>
        private InvokeProcedure.enumRetVal antennaSetTilt(List<object> args)
        {
            antennaSetTiltArgs setTiltArgs = (antennaSetTiltArgs)args[0];
            if (this.Disconnected == true)
                return InvokeProcedure.enumRetVal.fail_retcode;
            if (this.Busy == false)
            {
                this.SeqNo = (byte)((this.SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                AISGComm.aisgMsgOutAddEp((byte)AISGComm.enumProcedures.AntennaSetTilt, AISGVersion);
                AISGComm.aisgMsgOutAddOctet((byte)setTiltArgs.subunitNr, 0);
                // The tilt is sent low byte first. Example: 450 (0x01C2) sends 0xC2 then 0x01. For
                // -35 the bytes are 0xDD then 0xFF, because >> on a negative int keeps the sign
                // bits and & 0xff keeps one byte.
                AISGComm.aisgMsgOutAddOctet((byte)(setTiltArgs.NewTilt & 0xff), 0);
                AISGComm.aisgMsgOutAddOctet((byte)((setTiltArgs.NewTilt >> 8) & 0xff), 0);
            }
            else
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;

            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = this.SeqNo;
            AISGComm.msg_out.ackNo = this.AckNo;
            AISGComm.msg_out.pf = (byte)AISGComm.enumPollBit.POLL;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(500);

            // Parameters are determined within decodeMsgIn
            int decode_msgin_rslt = (int)AISGComm.enumDecodeMsgInRslt.ERROR_NONE;
            if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    decode_msgin_rslt = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT1) == true)
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        // Only the subunit echo and return code are checked; any bytes after index
                        // 1 are ignored.
                        if (AISGComm.msg_in.payload.Length <= 1)
                            return InvokeProcedure.enumRetVal.invalid_response;
                        // A reply for another subunit, or a code other than no_error or
                        // fail_retcode, ends in invalid_response.
                        if (AISGComm.msg_in.payload[0] == setTiltArgs.subunitNr)
                        {
                            if (AISGComm.msg_in.payload[1] == (int)InvokeProcedure.enumRetVal.no_error)
                            {
                                return InvokeProcedure.enumRetVal.no_error;
                            }
                            if (AISGComm.msg_in.payload[1] == (int)InvokeProcedure.enumRetVal.fail_retcode)
                                return InvokeProcedure.enumRetVal.fail_retcode;
                        }
                    }
                    // Busy marker: the set command was taken but has not finished, and the next
                    // call polls for its result.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT2) == true)
                    {
                        Swap_Configuration.CSLog.Output.LogTest.Warning(Utils.getErrorMessage(Utils.MessageType.NOT_BUSY));
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((this.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
                    {
                        this.Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            return InvokeProcedure.enumRetVal.invalid_response;
        }
        /// <summary>
        /// Argument for InvokeAntennaSetTilt. Only the low 16 bits of NewTilt are sent, so values
        /// outside -32768 to 32767 lose their upper bits.
        /// </summary>
        public class antennaSetTiltArgs
        {
            public int subunitNr { get; set; }
            public int NewTilt { get; set; }

            public antennaSetTiltArgs(int subunitNr, int NewTilt)
            {
                this.subunitNr = subunitNr;
                this.NewTilt = NewTilt;
            }
        }

        /// <summary>
        /// Cached delegate for antennaSetTilt, built on first read.
        /// </summary>
        private InvokeProcedureDelegate _invokeAntennaSetTilt = null;
        public InvokeProcedureDelegate InvokeAntennaSetTilt
        {
            get
            {
                if (_invokeAntennaSetTilt == null)
                    _invokeAntennaSetTilt = new InvokeProcedureDelegate(antennaSetTilt);

                return _invokeAntennaSetTilt;
            }
        }

        /// <summary>
        /// Combines bytes little-endian, shifting byte i left by 8 * i. Example: {0x10, 0x27} gives
        /// 0x10 + 0x2700 = 10000. The shift is done in int arithmetic before adding to the Int64;
        /// the two-byte arrays passed here give 0 to 65535. A null array is caught, its message
        /// logged, and 0 returned.
        /// </summary>
        private Int64 ConvertBytesToInt(byte[] byteArr)
        {
            Int64 retVal = 0;
            try
            {
                for (int i = 0; i < byteArr.Length; i++)
                {
                    retVal += byteArr[i] << (8 * i);
                }
            }
            catch (Exception excep)
            {
                CSLog.Output.WriteLine(excep.Message);
            }

            return retVal;
        }
        /// <summary>
        /// Asks motor MotoNum for its retracted and extended sensor limits, using the vendor prefix
        /// with identifier 0xd5, and stores them on subunit subunitNr. Unlike the other procedures,
        /// a missing reply is retried by returning busy up to three times, counted in the argument
        /// object.
        /// </summary>
        private InvokeProcedure.enumRetVal antennaFindPhysicalRange(List<object> args)
        {
            // args[0] must be an antennaFindPhysicalRangeArgs. The same object has to be passed on
            // each repeat so that its Retry count builds up.
            antennaFindPhysicalRangeArgs findPhysicalPositionArgs = (antennaFindPhysicalRangeArgs)args[0];

            byte[] cmd_getphysicalrange = Utils.stringToBytes("000219");
            byte[] no_response_cmd_getphysicalrange = Utils.stringToBytes("001221");
            if (this.Disconnected == true)
                return InvokeProcedure.enumRetVal.fail_retcode;
            if (this.Busy == false)
            {
                this.SeqNo = (byte)((this.SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                // Framed as AISG 2.0 with procedure byte 0x90, like the other vendor requests,
                // regardless of AISGVersion.
                AISGComm.aisgMsgOutAddEp(0x90, AISG.enumAISGVersion.enumAISG20);
                for (int i = 0; i < cmd_getphysicalrange.Length; i++)
                    AISGComm.aisgMsgOutAddOctet(cmd_getphysicalrange[i], 0);

                // Identifier
                AISGComm.aisgMsgOutAddOctet(0xd5, 0);

                // The motor number is the only parameter and is cut to a byte. subunitNr is never
                // sent; it only chooses where the result is stored.
                AISGComm.aisgMsgOutAddOctet((byte)findPhysicalPositionArgs.MotoNum, 0);
            }
            else
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;

            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = this.SeqNo;
            AISGComm.msg_out.ackNo = this.AckNo;
            AISGComm.msg_out.pf = (byte)AISGComm.enumPollBit.POLL;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(500);

            // Parameters are determined within decodeMsgIn
            int decode_msgin_rslt = (int)AISGComm.enumDecodeMsgInRslt.ERROR_NONE;
            if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    decode_msgin_rslt = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT1) == true)
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        // The return code here sits at index 4, one past offset 3, and index 3
                        // itself is not checked.
                        if (AISGComm.msg_in.payload.Length <= 4 || AISGComm.msg_in.ep != 0x90)
                            return InvokeProcedure.enumRetVal.invalid_response;
                        if ((AISGComm.msg_in.payload[0] == cmd_getphysicalrange[0] && AISGComm.msg_in.payload[1] == cmd_getphysicalrange[1]
                                || AISGComm.msg_in.payload[0] == no_response_cmd_getphysicalrange[0] && AISGComm.msg_in.payload[1] == no_response_cmd_getphysicalrange[1])
                                && (AISGComm.msg_in.payload[2] == 0xd5))
                        {
                            // pfo
                            int payload_offset = 3;
                            // The comparison uses payload_offset + 1, so the return code is read
                            // at index 4 rather than at 3.
                            if (AISGComm.msg_in.payload[payload_offset + 1] == (int)InvokeProcedure.enumRetVal.no_error)
                            {
                                // Both limits need bytes 5 to 8, so Length must be at least 9. The
                                // check Length <= 8 rejects anything shorter.
                                if (AISGComm.msg_in.payload.Length <= payload_offset + 5)
                                    return InvokeProcedure.enumRetVal.invalid_response;
                                // Each limit is two little-endian bytes. Example: 0x10, 0x27 at
                                // indices 5 and 6 give a retracted limit of 10000, and 0xE8, 0x03
                                // at indices 7 and 8 give an extended limit of 1000.
                                byte[] conv = new byte[] { AISGComm.msg_in.payload[payload_offset + 2], AISGComm.msg_in.payload[payload_offset + 3] };
                                // Convert.ToInt32 narrows the Int64 result; any two-byte value up
                                // to 65535 fits.
                                Subunits[findPhysicalPositionArgs.subunitNr - 1].MaxRetractedSensorPosition = Convert.ToInt32(ConvertBytesToInt(conv));
                                conv = new byte[] { AISGComm.msg_in.payload[payload_offset + 4], AISGComm.msg_in.payload[payload_offset + 5] };
                                Subunits[findPhysicalPositionArgs.subunitNr - 1].MaxExtendedSensorPosition = Convert.ToInt32(ConvertBytesToInt(conv));

                                return InvokeProcedure.enumRetVal.no_error;
                            }
                            // A fail_retcode leaves both stored limits unchanged.
                            if (AISGComm.msg_in.payload[payload_offset + 1] == (int)InvokeProcedure.enumRetVal.fail_retcode)
                                return InvokeProcedure.enumRetVal.fail_retcode;
                        }
                    }
                    // A busy marker from the device takes this path, not the retry counter below,
                    // so it does not use up a retry.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT2) == true)
                    {
                        Swap_Configuration.CSLog.Output.LogTest.Warning(Utils.getErrorMessage(Utils.MessageType.NOT_BUSY));
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((this.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
                    {
                        this.Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            // Reached by every path above that did not return, but only the no-reply case is
            // retried; garbled replies fall through to invalid_response.
            if (AISGComm.aisg_no_reply == true)
            {
                // Retry values 0, 1 and 2 each increment and return busy, so a fresh argument with
                // Retry 0 gets three busy results and the fourth silent exchange returns
                // invalid_response. Setting Busy makes each repeat an S-frame poll, not a resend
                // of the command.
                if (findPhysicalPositionArgs.Retry < 3)
                {
                    findPhysicalPositionArgs.Retry += 1;
                    this.Busy = true;
                    return InvokeProcedure.enumRetVal.busy;
                }
            }
            return InvokeProcedure.enumRetVal.invalid_response;
        }
        /// <summary>
        /// Argument for InvokeAntennaFindPhysicalRange. The constructor copies the value of the ref
        /// parameter, so increments made by antennaFindPhysicalRange change only this property, not
        /// the caller's variable.
        /// </summary>
        public class antennaFindPhysicalRangeArgs
        {
            public int subunitNr { get; set; }
            public int MotoNum { get; set; }
            public int Retry { get; set; }

            public antennaFindPhysicalRangeArgs(int subunitNr, int MotoNum, ref int Retry)
            {
                this.subunitNr = subunitNr;
                this.MotoNum = MotoNum;
                this.Retry = Retry;
            }
        }

        /// <summary>
        /// Cached delegate for antennaFindPhysicalRange, created on first read.
        /// </summary>
        private InvokeProcedureDelegate _invokeAntennaFindPhysicalRange = null;
        public InvokeProcedureDelegate InvokeAntennaFindPhysicalRange
        {
            get
            {
                if (_invokeAntennaFindPhysicalRange == null)
                    _invokeAntennaFindPhysicalRange = new InvokeProcedureDelegate(antennaFindPhysicalRange);

                return _invokeAntennaFindPhysicalRange;
            }
        }

        /// <summary>
        /// Sends the vendor prefix with identifier 0x40 and no parameters, and returns the device's
        /// result code. args is never read, so the method can be invoked with a null list.
        /// </summary>
        private InvokeProcedure.enumRetVal antennaUnlockFactoryMode(List<object> args)
        {
            byte[] cmd_unlockFactoryMode = Utils.stringToBytes("000219");
            byte[] no_response_cmd_unlockFactoryMode = Utils.stringToBytes("001221");
            if (this.Disconnected == true)
                return InvokeProcedure.enumRetVal.fail_retcode;
            if (this.Busy == false)
            {
                // As in the other vendor procedures, the sequence number advances only when a
                // fresh command is built.
                this.SeqNo = (byte)((this.SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                AISGComm.aisgMsgOutAddEp(0x90, AISG.enumAISGVersion.enumAISG20);
                for (int i = 0; i < cmd_unlockFactoryMode.Length; i++)
                    AISGComm.aisgMsgOutAddOctet(cmd_unlockFactoryMode[i], 0);

                // Identifier
                AISGComm.aisgMsgOutAddOctet(0x40, 0);
            }
            else
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;

            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = this.SeqNo;
            AISGComm.msg_out.ackNo = this.AckNo;
            AISGComm.msg_out.pf = (byte)AISGComm.enumPollBit.POLL;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(500);

            // Parameters are determined within decodeMsgIn
            int decode_msgin_rslt = (int)AISGComm.enumDecodeMsgInRslt.ERROR_NONE;
            if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    decode_msgin_rslt = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT1) == true)
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        // The return code is at index 3, so four bytes are enough. The endpoint of
                        // the reply is not checked here, unlike in the other vendor procedures.
                        if (AISGComm.msg_in.payload.Length <= 3)
                            return InvokeProcedure.enumRetVal.invalid_response;
                        // Unlike in the other vendor procedures, a mismatched echo or identifier
                        // returns invalid_response at once, before the MBIT2 check.
                        if ((AISGComm.msg_in.payload[0] == cmd_unlockFactoryMode[0] && AISGComm.msg_in.payload[1] == cmd_unlockFactoryMode[1]
                                || AISGComm.msg_in.payload[0] == no_response_cmd_unlockFactoryMode[0] && AISGComm.msg_in.payload[1] == no_response_cmd_unlockFactoryMode[1])
                                && (AISGComm.msg_in.payload[2] == 0x40))
                        {
                            // pfo
                            int payload_offset = 3;
                            if (AISGComm.msg_in.payload[payload_offset] == (int)InvokeProcedure.enumRetVal.no_error)
                            {
                                return InvokeProcedure.enumRetVal.no_error;
                            }
                            // An unknown return code with a matching echo falls through to the
                            // MBIT2 check and then to invalid_response.
                            if (AISGComm.msg_in.payload[payload_offset] == (int)InvokeProcedure.enumRetVal.fail_retcode)
                                return InvokeProcedure.enumRetVal.fail_retcode;
                        }
                        else
                            return InvokeProcedure.enumRetVal.invalid_response;
                    }
                    // Busy marker: the unlock is still pending, and the next call polls for it.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT2) == true)
                    {
                        Swap_Configuration.CSLog.Output.LogTest.Warning(Utils.getErrorMessage(Utils.MessageType.NOT_BUSY));
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((this.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
                    {
                        this.Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        /// <summary>
        /// Cached delegate for antennaUnlockFactoryMode, built on the first read of the property
        /// below.
        /// </summary>
        private InvokeProcedureDelegate _invokeAntennaUnlockFactoryMode = null;
        public InvokeProcedureDelegate InvokeAntennaUnlockFactoryMode
        {
            get
            {
                if (_invokeAntennaUnlockFactoryMode == null)
                    _invokeAntennaUnlockFactoryMode = new InvokeProcedureDelegate(antennaUnlockFactoryMode);

                return _invokeAntennaUnlockFactoryMode;
            }
        }
        /// <summary>
        /// Reads the current sensor position of motor MotoNum through identifier 0xd3 and stores it
        /// in CurrentSensorPosition of subunit subunitNr. args[0] must be an
        /// antennaGetPhysicalPositionArgs. A missing reply is not retried here, unlike in the range
        /// query.
        /// </summary>
        private InvokeProcedure.enumRetVal antennaGetPhysicalPosition(List<object> args)
        {
            antennaGetPhysicalPositionArgs getphysicalPositionArgs = (antennaGetPhysicalPositionArgs)args[0];

            byte[] cmd_getphysicalposition = Utils.stringToBytes("000219");
            byte[] no_response_cmd_getphysicalposition = Utils.stringToBytes("001221");
            if (this.Disconnected == true)
                return InvokeProcedure.enumRetVal.fail_retcode;
            if (this.Busy == false)
            {
                this.SeqNo = (byte)((this.SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                AISGComm.aisgMsgOutAddEp(0x90, AISG.enumAISGVersion.enumAISG20);
                for (int i = 0; i < cmd_getphysicalposition.Length; i++)
                    AISGComm.aisgMsgOutAddOctet(cmd_getphysicalposition[i], 0);

                // Identifier
                AISGComm.aisgMsgOutAddOctet(0xd3, 0);

                // Only the motor number, cut to a byte, is sent; subunitNr only chooses the list
                // entry that is updated.
                AISGComm.aisgMsgOutAddOctet((byte)getphysicalPositionArgs.MotoNum, 0);
            }
            else
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;

            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = this.SeqNo;
            AISGComm.msg_out.ackNo = this.AckNo;
            AISGComm.msg_out.pf = (byte)AISGComm.enumPollBit.POLL;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(500);

            // Parameters are determined within decodeMsgIn
            int decode_msgin_rslt = (int)AISGComm.enumDecodeMsgInRslt.ERROR_NONE;
            if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    decode_msgin_rslt = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT1) == true)
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        // Five bytes are needed because the return code is read at index 4, and
                        // the reply must come back on procedure byte 0x90.
                        if (AISGComm.msg_in.payload.Length <= 4 || AISGComm.msg_in.ep != 0x90)
                            return InvokeProcedure.enumRetVal.invalid_response;
                        if ((AISGComm.msg_in.payload[0] == cmd_getphysicalposition[0] && AISGComm.msg_in.payload[1] == cmd_getphysicalposition[1]
                                || AISGComm.msg_in.payload[0] == no_response_cmd_getphysicalposition[0] && AISGComm.msg_in.payload[1] == no_response_cmd_getphysicalposition[1])
                                && (AISGComm.msg_in.payload[2] == 0xd3))
                        {
                            // pfo
                            int payload_offset = 3;
                            // As in the range query, the return code is at index 4 and the
                            // position follows at indices 5 and 6.
                            if (AISGComm.msg_in.payload[payload_offset + 1] == (int)InvokeProcedure.enumRetVal.no_error)
                            {
                                // Length must be at least 7. For example, a 7-byte payload ending
                                // in 0xE8, 0x03 sets CurrentSensorPosition to 1000.
                                if (AISGComm.msg_in.payload.Length <= payload_offset + 3)
                                    return InvokeProcedure.enumRetVal.invalid_response;
                                byte[] conv = new byte[] { AISGComm.msg_in.payload[payload_offset + 2], AISGComm.msg_in.payload[payload_offset + 3] };
                                Subunits[getphysicalPositionArgs.subunitNr - 1].CurrentSensorPosition = Convert.ToInt32(ConvertBytesToInt(conv));
                                return InvokeProcedure.enumRetVal.no_error;
                            }
                            // A fail_retcode leaves CurrentSensorPosition unchanged.
                            if (AISGComm.msg_in.payload[payload_offset + 1] == (int)InvokeProcedure.enumRetVal.fail_retcode)
                                return InvokeProcedure.enumRetVal.fail_retcode;
                        }
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT2) == true)
                    {
                        Swap_Configuration.CSLog.Output.LogTest.Warning(Utils.getErrorMessage(Utils.MessageType.NOT_BUSY));
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((this.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
                    {
                        this.Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            return InvokeProcedure.enumRetVal.invalid_response;
        }
        /// <summary>
        /// Argument for InvokeAntennaGetPhysicalPosition: subunitNr is 1-based and selects the list
        /// entry, MotoNum is the byte sent.
        /// </summary>
        public class antennaGetPhysicalPositionArgs
        {
            public int subunitNr { get; set; }
            public int MotoNum { get; set; }

            public antennaGetPhysicalPositionArgs(int subunitNr, int MotoNum)
            {
                this.subunitNr = subunitNr;
                this.MotoNum = MotoNum;
            }
        }

        /// <summary>
        /// Cached delegate for antennaGetPhysicalPosition.
        /// </summary>
        private InvokeProcedureDelegate _invokeAntennaGetPhysicalPosition = null;
        public InvokeProcedureDelegate InvokeAntennaGetPhysicalPosition
        {
            get
            {
                if (_invokeAntennaGetPhysicalPosition == null)
                    _invokeAntennaGetPhysicalPosition = new InvokeProcedureDelegate(antennaGetPhysicalPosition);

                return _invokeAntennaGetPhysicalPosition;
            }
        }

        //
        // Summary:
        //     Commit remote antenna's current position.
        //
        // Parameters:
        //   args:
        //     Parameter should be antennaSetPhysicalPositionArgs data structure that indicate the target
        //     motor and position value.
        //
        // Returns:
        //     Returns enumRetVal.no_error if the operation is performed successfully, otherwise
        //     the returned value indicates the failure.
        private InvokeProcedure.enumRetVal antennaSetPhysicalPosition(List<object> args)
        {
            // args[0] must be an antennaSetPhysicalPositionArgs. Its subunitNr is neither sent nor
            // used; only MotoNum and NewPosition reach the device.
            antennaSetPhysicalPositionArgs setPhysicalPositionArgs = (antennaSetPhysicalPositionArgs)args[0];
            byte[] cmd_setphysicalposition = Utils.stringToBytes("000219");
            byte[] no_response_cmd_setphysicalposition = Utils.stringToBytes("001221");
            if (this.Disconnected == true)
                return InvokeProcedure.enumRetVal.fail_retcode;
            if (this.Busy == false)
            {
                this.SeqNo = (byte)((this.SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                AISGComm.aisgMsgOutAddEp(0x90, AISG.enumAISGVersion.enumAISG20);
                for (int i = 0; i < cmd_setphysicalposition.Length; i++)
                    AISGComm.aisgMsgOutAddOctet(cmd_setphysicalposition[i], 0);

                // Identifier
                AISGComm.aisgMsgOutAddOctet(0xd4, 0);

                // Parameters are the motor byte, then NewPosition low byte first. Example: 1000
                // (0x03E8) sends 0xE8 then 0x03; only the low 16 bits are sent.
                AISGComm.aisgMsgOutAddOctet((byte)setPhysicalPositionArgs.MotoNum, 0);
                AISGComm.aisgMsgOutAddOctet((byte)(setPhysicalPositionArgs.NewPosition & 0xff), 0);
                AISGComm.aisgMsgOutAddOctet((byte)((setPhysicalPositionArgs.NewPosition >> 8) & 0xff), 0);
            }
            else
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;

            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = this.SeqNo;
            AISGComm.msg_out.ackNo = this.AckNo;
            AISGComm.msg_out.pf = (byte)AISGComm.enumPollBit.POLL;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(500);

            // Parameters are determined within decodeMsgIn
            int decode_msgin_rslt = (int)AISGComm.enumDecodeMsgInRslt.ERROR_NONE;
            if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    decode_msgin_rslt = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT1) == true)
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        // Five bytes are needed because the return code is read at index 4.
                        if (AISGComm.msg_in.payload.Length <= 4 || AISGComm.msg_in.ep != 0x90)
                            return InvokeProcedure.enumRetVal.invalid_response;
                        if ((AISGComm.msg_in.payload[0] == cmd_setphysicalposition[0] && AISGComm.msg_in.payload[1] == cmd_setphysicalposition[1]
                                || AISGComm.msg_in.payload[0] == no_response_cmd_setphysicalposition[0] && AISGComm.msg_in.payload[1] == no_response_cmd_setphysicalposition[1])
                                && (AISGComm.msg_in.payload[2] == 0xd4))
                        {
                            // pfo
                            int payload_offset = 3;

                            // Success needs only the return code. No stored position is updated,
                            // so CurrentSensorPosition keeps its old value until
                            // antennaGetPhysicalPosition runs again.
                            if (AISGComm.msg_in.payload[payload_offset + 1] == (int)InvokeProcedure.enumRetVal.no_error)
                            {
                                return InvokeProcedure.enumRetVal.no_error;
                            }
                            if (AISGComm.msg_in.payload[payload_offset + 1] == (int)InvokeProcedure.enumRetVal.fail_retcode)
                                return InvokeProcedure.enumRetVal.fail_retcode;
                        }
                    }
                    // Busy marker: the move request was taken, and the next call polls for its
                    // outcome.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(decode_msgin_rslt, (int)AISGComm.enumDecodeMsgInRslt.ERROR_MBIT2) == true)
                    {
                        Swap_Configuration.CSLog.Output.LogTest.Warning(Utils.getErrorMessage(Utils.MessageType.NOT_BUSY));
                        this.AckNo = (byte)((this.AckNo + 1) & 0x07);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((this.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
                    {
                        this.Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            return InvokeProcedure.enumRetVal.invalid_response;
        }
        /// <summary>
        /// Argument for InvokeAntennaSetPhysicalPosition. NewPosition is sent as 16 bits, so values
        /// above 65535 lose their upper bits.
        /// </summary>
        public class antennaSetPhysicalPositionArgs
        {
            public int subunitNr { get; set; }
            public int MotoNum { get; set; }

            public int NewPosition { get; set; }

            public antennaSetPhysicalPositionArgs(int subunitNr, int MotoNum, int NewPosition)
            {
                this.subunitNr = subunitNr;
                this.MotoNum = MotoNum;
                this.NewPosition = NewPosition;
            }
        }

        /// <summary>
        /// Cached delegate for antennaSetPhysicalPosition, created on first read.
        /// </summary>
        private InvokeProcedureDelegate _invokeAntennaSetPhysicalPosition = null;
        public InvokeProcedureDelegate InvokeAntennaSetPhysicalPosition
        {
            get
            {
                if (_invokeAntennaSetPhysicalPosition == null)
                    _invokeAntennaSetPhysicalPosition = new InvokeProcedureDelegate(antennaSetPhysicalPosition);

                return _invokeAntennaSetPhysicalPosition;
            }
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// Virtual. 
        /// Function for initializing communication between devices via the AISG bus
        /// responsible to assign the address to the device, negociate the release
        /// and get the Device info 
        /// </summary>
        public override int connectToBus()
        {
            // Addressing comes first. If it fails, nothing else is attempted, NotResponding is set
            // and 1 is returned.
            if (assignAddress() != (int)InvokeProcedure.enumRetVal.no_error)
            {
                NotResponding = true;
                return 1;
            }
            NotResponding = false;

            // The results of the release negotiation and of SNRM are not checked; bring-up
            // continues whatever they return.
            Negotiate3GPPRelease(enum3GPPRelease.Release_6);

            // The procedures that follow run in a fixed order with a null argument list, which
            // works because none of them reads args.
            SNRM();

            // get RET Information
            if ((int)invokeProcedure(this.InvokeGetInfo, TIMEOUT_MSEC, null) != (int)InvokeProcedure.enumRetVal.no_error)
            {
                NotResponding = true;
                return 1;
            }

            // The alarm subscription, antenna count and factory unlock run only for AISG 2.0
            // devices, so on other versions Subunits stays empty after connecting.
            if (this.AISGVersion == AISG.enumAISGVersion.enumAISG20)
            {
                // Subscribe to Alarms, Alarm Conditions and Change in Operating Conditions
                if ((int)invokeProcedure(this.InvokeAlarmSubscribe, TIMEOUT_MSEC, null) != (int)InvokeProcedure.enumRetVal.no_error)
                {
                    NotResponding = true;
                    return 1;
                }

                //  Get number of Antenna
                if ((int)invokeProcedure(this.InvokeGetNumberAntennas, TIMEOUT_MSEC, null) != (int)InvokeProcedure.enumRetVal.no_error)
                {
                    NotResponding = true;
                    return 1;
                }

                // ToUpper makes the product-number match case-insensitive, and ProdNr must not be
                // null here. The unlock result is ignored, so a failed unlock does not fail the
                // connection.
                if (this.ProdNr.ToUpper().Contains(MRET_DEVICE_STRING))
                {
                    invokeProcedure(this.InvokeUnlockFactoryMode, TIMEOUT_MSEC, null);
                }

            }

            // Success returns the numeric value of no_error; each failure path above returns 1
            // with NotResponding set.
            return (int)InvokeProcedure.enumRetVal.no_error;
        }
        #endregion
    }
}
