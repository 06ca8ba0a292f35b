/*
 * Drives one antenna-tilt device over the AISG link. Each procedure builds a single request frame
 * in the shared AISGComm.msg_out, sends it with a timeout, and reads the reply from
 * AISGComm.msg_in. Along the way it updates the link state that every procedure shares (SeqNo,
 * AckNo, Busy, Disconnected and PollStopWatch) and stores any results in Subunits, AntDriveConfigs
 * or the jam-retry flags. Procedures are exposed as lazily cached InvokeProcedureDelegate
 * properties, and connectToBus passes them to invokeProcedure in a fixed order to bring a device
 * online. Procedures sent on endpoint 144 carry two version octets and a command octet, and they
 * accept a reply that echoes the command behind either of two version prefixes. When Busy is left
 * set, the next call of a procedure sends a repeat frame with no new payload instead of a new
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Swap_Configuration.AISG;
using System.IO.Ports;
using Swap_Configuration.ConformanceTest;

namespace Swap_Configuration.AISG
{
    /// <summary>
    /// A device holding a list of RET subunits. It adds tilt, position, configuration and
    /// serial-number procedures to the base Device, and all of them share one request/reply state
    /// machine.
    /// </summary>
    [Serializable]
    //CR258 *********** Start ***********
    public class SRETDevice : Device
    {
        /// <summary>
        /// Backing list for Subunits. The constructor sets it to an empty list, and connectToBus
        /// replaces it with a fresh single-entry list on each connection.
        /// </summary>
        private IList<RETSubunit> _subunits;

        /// <summary>
        /// GetDeviceData and GetTilt write into entry 0. The physical range and position procedures
        /// index it by subunitNr - 1, so the subunit numbers they take start at 1; an empty list
        /// makes all of these accesses throw.
        /// </summary>
        public IList<RETSubunit> Subunits
        {
            get { return _subunits; }
            set { _subunits = value; }
        }


        /// <summary>
        /// Records the identifier and address, tags the device type as SRET and starts with no
        /// subunits. Subunit 0 only exists after connectToBus has run.
        /// </summary>
        public SRETDevice(string deviceID, byte address)
            : base(deviceID, address)
        {
            this.UniqueID = deviceID;
            this.Address = address;
            this.DeviceType = enumDeviceType.enumSRETDevice;
            this.Subunits = new List<RETSubunit>();
            this.Subunits.Clear();
        }

        #region -- Change AISG Serial Number --

        #region "Command Args"
        /// <summary>
        /// Argument holder for the serial-number change; it must be the first element of the args
        /// list passed to the procedure.
        /// </summary>
        public class CommandArgs
        {
            public string NewAisgSn { get; set; }

            public CommandArgs(string NewAisgSn)
            {
                this.NewAisgSn = NewAisgSn;
            }
        }
        #endregion

        //CR374 *********** Start ***********
        private InvokeProcedure.enumRetVal _changeAisgSn(List<object> args)
        {
            // The as-cast yields null for any other argument type, and the property access two
            // lines below then throws a NullReferenceException.
            CommandArgs commandArgs = args[0] as CommandArgs;

            // The new serial number becomes the parameter octets that follow the command octet. A
            // null or empty result sends the command with no parameters, as the check further down
            // allows.
            byte[] data_0 = Utils.FormatParameterArry(commandArgs.NewAisgSn);
            // data_1 is the version prefix written into the request. data_2 is only used when
            // checking the reply, so a device answering under either prefix is accepted.
            byte[] data_1 = Utils.stringToBytes(StringResources.aisgSPecVersionV60_Byte_0);
            byte[] data_2 = Utils.stringToBytes(StringResources.aisgSPecVersionV55_Byte_0);

            // A device already marked disconnected gets no frame at all, and the caller sees
            // fail_retcode.
            if (Disconnected)
            {
                return InvokeProcedure.enumRetVal.fail_retcode;
            }

            // A fresh request advances SeqNo modulo 8 before the payload is built. For example,
            // SeqNo 7 becomes (7 + 1) & 7 = 0.
            if (Busy == false)
            {
                SeqNo = (byte)((SeqNo + 1) & (byte)0x07);
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq;
                // Endpoint 144 is always encoded as AISG 2.0 here, whatever AISGVersion the device
                // reported.
                AISGComm.aisgMsgOutAddEp(144, enumAISGVersion.enumAISG20);
                for (int i = 0; i < data_1.Length; i++)
                {
                    AISGComm.aisgMsgOutAddOctet(data_1[i], 0);
                }
                AISGComm.aisgMsgOutAddOctet((byte)invokeProcedureCmd.CHANGE_AISG_SERIAL_NUMBER, 0);
                if (data_0 != null && data_0.Length != 0)
                {
                    for (int i = 0; i < data_0.Length; i++)
                    {
                        AISGComm.aisgMsgOutAddOctet(data_0[i], 0);
                    }
                }
            }
            else
            {
                // While Busy is set, the frame is only re-flagged as a repeat. SeqNo stays the
                // same and no endpoint or octets are added.
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq_repeat;
            }
            // The header fields are written on both the new and the repeat path, so a repeat
            // carries the current SeqNo and AckNo.
            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = SeqNo;
            AISGComm.msg_out.ackNo = AckNo;
            AISGComm.msg_out.pf = (int)msg_pf_c.C_pf_valid;
            // The parameter identifier is reset before each send, so nothing set by an earlier
            // procedure is carried into this frame.
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // This is the only procedure that waits 1500 ms; the others wait 500 ms.
            AISGComm.SendMsgWithTimeOut(1500);
            // Reply layout on endpoint 144: octets 0 and 1 echo the version prefix, octet 2 echoes
            // the command, and octet 3 holds the result code.
            int result_index = 3;
            // No reply or a garbled reply skips all decoding, and the method ends with
            // invalid_response.
            if ((AISGComm.aisg_no_reply == false) && (AISGComm.messageGarbled == false))
            {
                if (AISGComm.msg_in.frameType == (int)msg_frame_type.rep_seq)
                {
                    // decodeMsgIn parses the incoming frame into msg_in for this device. Its code
                    // is tested twice below: once for decode_ok and then, if nothing returned, for
                    // decode_busy.
                    int ret = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_ok))
                    {
                        // An accepted reply advances AckNo modulo 8, clears Busy so the next call
                        // builds a new request, and restarts the poll timer. All three happen
                        // before the payload is checked.
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = false;
                        PollStopWatch.Restart();
                        // Needs at least four octets so that the result code at index 3 exists,
                        // and needs the reply to come from endpoint 144. Anything shorter or from
                        // another endpoint is reported as invalid_response.
                        if ((AISGComm.msg_in.payload.Length > 3) && (AISGComm.msg_in.ep == 144))
                        {
                            // Accepts either version prefix, but the command echo must match
                            // exactly. A mismatch falls through to the busy check and then to
                            // invalid_response.
                            if ((((AISGComm.msg_in.payload[0] == data_1[0]) && (AISGComm.msg_in.payload[1] == data_1[1])) || ((AISGComm.msg_in.payload[0] == data_2[0]) && (AISGComm.msg_in.payload[1] == data_2[1])))
                                && (AISGComm.msg_in.payload[2] == (byte)invokeProcedureCmd.CHANGE_AISG_SERIAL_NUMBER))
                            {
                                // A success code and a not-implemented code both return no_error;
                                // only the logged message differs. Any other result code ends as
                                // invalid_response.
                                if (AISGComm.msg_in.payload[result_index] == (byte)enumCmdRetCode.readSuccessfull)
                                {
                                    CSLog.Output.WriteLine(StringResources.AIS_Serial_Number_Modified_Successfully);
                                    return InvokeProcedure.enumRetVal.no_error;
                                }
                                else if (AISGComm.msg_in.payload[result_index] == (byte)enumCmdRetCode.readFailFunctionNotImplemented)
                                {
                                    CSLog.Output.WriteLine(StringResources.AIS_Serial_Number_Unsupported);
                                    return InvokeProcedure.enumRetVal.no_error;
                                }

                            }
                        }
                        else
                        {
                            return InvokeProcedure.enumRetVal.invalid_response;
                        }
                    }
                    // Reached when decoding did not succeed or the payload matched none of the
                    // cases above. A busy decode still advances AckNo, but it sets Busy so that
                    // the next call resends as a repeat.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_busy))
                    {
                        CSLog.Output.LogTest.Warning(StringResources.Repeat_busy_or_seq_msg_from_RET + this.UniqueID);
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    // A busy frame only counts if its ackNo acknowledges the frame just sent,
                    // which is SeqNo + 1 modulo 8. For example, with SeqNo 7 the expected ackNo is
                    // 0; a busy frame with any other ackNo ends as invalid_response.
                    if ((AISGComm.msg_in.frameType == (int)msg_frame_type.busy) &&
                        ((SeqNo + 1) & (byte)0x07) == AISGComm.msg_in.ackNo)
                    {
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    // Once Disconnected is set, every later procedure in this class returns at its
                    // first check without touching the bus.
                    if (AISGComm.msg_in.frameType == (int)msg_frame_type.disconnected)
                    {
                        Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        /// <summary>
        /// Cache for the delegate, so each read of the property hands out the same delegate
        /// instance bound to this device.
        /// </summary>
        private InvokeProcedureDelegate _invokeChangeAisgSn;
        public InvokeProcedureDelegate InvokeChangeAisgSn
        {
            get
            {
                // The delegate is created on first access only.
                if (_invokeChangeAisgSn == null)
                {
                    _invokeChangeAisgSn = new InvokeProcedureDelegate(this._changeAisgSn);
                }
                return _invokeChangeAisgSn;
            }
        }

        #endregion -- Change Aisg SN --
        //END CR:258 ------------
        #region -- ENABLE JAM RETRIES -- //CR332 *********** Start ***********//CR338 *********** Start ***********

        #region "Command Args"
        public class EnableJamRetriesArgs
        {
            /// <summary>
            /// true asks the device to enable jam retries and false asks it to disable them; it is
            /// sent as a single 0x01 or 0x00 octet.
            /// </summary>
            public bool Enabled { get; set; }

            public EnableJamRetriesArgs(bool Enabled)
            {
                this.Enabled = Enabled;
            }
        }
        #endregion
        /// <summary>
        /// Uses the same frame shape and reply handling as the serial-number change. It carries one
        /// on/off parameter octet and, on a recognised reply, records in the device state whether
        /// jam retries are supported and enabled.
        /// </summary>
        private InvokeProcedure.enumRetVal _enableJamRetries(List<object> args)
        {
            // args must hold an EnableJamRetriesArgs at index 0; otherwise the cast gives null and
            // reading Enabled below throws.
            EnableJamRetriesArgs enableJamRetriesArgs = args[0] as EnableJamRetriesArgs;

            byte[] data_0 = Utils.stringToBytes(StringResources.aisgSPecVersionV60_Byte_0);
            byte[] data_2 = Utils.stringToBytes(StringResources.aisgSPecVersionV55_Byte_0);//CR606

            // A disconnected device sends nothing and returns fail_retcode.
            if (Disconnected)
            {
                return InvokeProcedure.enumRetVal.fail_retcode;
            }

            if (Busy == false)
            {
                // New request: SeqNo wraps within 0 to 7 as in the other procedures.
                SeqNo = (byte)((SeqNo + 1) & (byte)0x07);
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq;
                AISGComm.aisgMsgOutAddEp(144, enumAISGVersion.enumAISG20);
                for (int i = 0; i < data_0.Length; i++)
                {
                    AISGComm.aisgMsgOutAddOctet(data_0[i], 0);
                }
                AISGComm.aisgMsgOutAddOctet((byte)invokeProcedureCmd.ENABLE_JAM_RETRIES, 0);
                // The boolean is written as one octet, 0x01 for true and 0x00 for false, right
                // after the command octet.
                if (enableJamRetriesArgs.Enabled == true)
                {
                    AISGComm.aisgMsgOutAddOctet((byte)0x01, 0);
                }
                else
                {
                    AISGComm.aisgMsgOutAddOctet((byte)0x00, 0);
                }
            }
            else
            {
                // A repeat frame keeps the previous SeqNo and adds no octets.
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq_repeat;
            }
            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = SeqNo;
            AISGComm.msg_out.ackNo = AckNo;
            AISGComm.msg_out.pf = (int)msg_pf_c.C_pf_valid;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // Waits 500 ms for the reply.
            AISGComm.SendMsgWithTimeOut(500);

            // The result code sits at index 3, after two version octets and the command echo.
            int result_index = 3;
            if ((AISGComm.aisg_no_reply == false) && (AISGComm.messageGarbled == false))
            {
                if (AISGComm.msg_in.frameType == (int)msg_frame_type.rep_seq)
                {
                    int ret = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_ok))
                    {
                        // The acknowledgement counter moves on and Busy is cleared as soon as a
                        // reply decodes, whatever the payload turns out to hold.
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = false;
                        PollStopWatch.Restart();
                        // At least four octets from endpoint 144 are needed before the result code
                        // can be read.
                        if ((AISGComm.msg_in.payload.Length > 3) && (AISGComm.msg_in.ep == 144))
                        {
                            if ((((AISGComm.msg_in.payload[0] == data_0[0]) && (AISGComm.msg_in.payload[1] == data_0[1])) || ((AISGComm.msg_in.payload[0] == data_2[0]) && (AISGComm.msg_in.payload[1] == data_2[1])))
                                && (AISGComm.msg_in.payload[2] == (byte)invokeProcedureCmd.ENABLE_JAM_RETRIES))
                            {
                                // Success marks the feature as supported and copies the requested
                                // state into JamRetriesEnabled, so that flag reflects what was
                                // last accepted by the device.
                                if (AISGComm.msg_in.payload[result_index] == (byte)enumCmdRetCode.readSuccessfull)
                                {
                                    SupportJamRetries = true;
                                    JamRetriesEnabled = enableJamRetriesArgs.Enabled;
                                    if (JamRetriesEnabled == true)
                                    {
                                        CSLog.Output.WriteLine(StringResources.Jam_Retries_Enabled_For_RET_ID + this.UniqueID);
                                    }
                                    else
                                    {
                                        CSLog.Output.WriteLine(StringResources.Jam_Retries_Disabled_For_RET_ID + this.UniqueID);
                                    }
                                    return InvokeProcedure.enumRetVal.no_error;
                                }
                                else if (AISGComm.msg_in.payload[result_index] == (byte)enumCmdRetCode.readFailFunctionNotImplemented)
                                {
                                    // A not-implemented answer clears both flags but is still
                                    // reported as no_error, so callers must read SupportJamRetries
                                    // to tell the two outcomes apart.
                                    SupportJamRetries = false;
                                    JamRetriesEnabled = false;
                                    CSLog.Output.WriteLine(StringResources.Jam_Retries_Not_Supported_For_RET_ID + this.UniqueID);//CR618
                                    return InvokeProcedure.enumRetVal.no_error;
                                }
                            }
                        }
                        else
                        {
                            return InvokeProcedure.enumRetVal.invalid_response;
                        }
                    }
                    // Busy handling matches the other procedures: AckNo moves on, Busy is set and
                    // the next call repeats.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_busy))
                    {
                        CSLog.Output.LogTest.Warning(StringResources.Repeat_busy_or_seq_msg_from_RET + this.UniqueID);
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    // The busy frame must acknowledge SeqNo + 1 modulo 8 to be treated as busy.
                    if ((AISGComm.msg_in.frameType == (int)msg_frame_type.busy) &&
                        ((SeqNo + 1) & (byte)0x07) == AISGComm.msg_in.ackNo)
                    {
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    // A disconnected frame sets the flag that stops all later sends.
                    if (AISGComm.msg_in.frameType == (int)msg_frame_type.disconnected)
                    {
                        Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            // Covers no reply, a garbled reply, an unexpected frame type and any result code not
            // handled above.
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        private InvokeProcedureDelegate _invokeEnableJamRetries;
        public InvokeProcedureDelegate InvokeEnableJamRetries
        {
            get
            {
                // The delegate is created once and then reused.
                if (_invokeEnableJamRetries == null)
                {
                    _invokeEnableJamRetries = new InvokeProcedureDelegate(this._enableJamRetries);
                }
                return _invokeEnableJamRetries;
            }
        }

        #endregion -- ENABLE JAM RETRIES -- //CR332 *********** Start ***********//CR338 *********** End ***********

        #region -- GET cRET-DEVICE CONFIGURATION --

        /// <summary>
        /// Asks the device for its drive configuration. It takes no parameters, and the args list
        /// is never read. On success it rebuilds AntDriveConfigs from the entries listed in the
        /// reply.
        /// </summary>
        private InvokeProcedure.enumRetVal _getcRETDeviceConfig(List<object> args)
        {
            byte[] data_0 = Utils.stringToBytes(StringResources.aisgSPecVersionV60_Byte_0);
            byte[] data_2 = Utils.stringToBytes(StringResources.aisgSPecVersionV55_Byte_0); //CR606

            // No frame is sent to a disconnected device.
            if (Disconnected)
            {
                return InvokeProcedure.enumRetVal.fail_retcode;
            }

            if (Busy == false)
            {
                // SeqNo advances modulo 8 for each new request.
                SeqNo = (byte)((SeqNo + 1) & (byte)0x07);
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq;
                AISGComm.aisgMsgOutAddEp(144, enumAISGVersion.enumAISG20);
                for (int i = 0; i < data_0.Length; i++)
                {
                    AISGComm.aisgMsgOutAddOctet(data_0[i], 0);
                }
                // The command octet is the whole parameter part of this request.
                AISGComm.aisgMsgOutAddOctet((byte)invokeProcedureCmd.GET_CRET_CONFIGURATION, 0);
            }
            else
            {
                // Busy from an earlier call turns this call into a repeat with no payload.
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq_repeat;
            }
            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = SeqNo;
            AISGComm.msg_out.ackNo = AckNo;
            AISGComm.msg_out.pf = (int)msg_pf_c.C_pf_valid;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // Waits 500 ms for the reply.
            AISGComm.SendMsgWithTimeOut(500);

            // The result code is at index 3. On success, index 4 holds the entry count and the
            // entries follow it.
            int result_index = 3;
            if ((AISGComm.aisg_no_reply == false) && (AISGComm.messageGarbled == false))
            {
                if (AISGComm.msg_in.frameType == (int)msg_frame_type.rep_seq)
                {
                    int ret = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_ok))
                    {
                        // Acknowledgement and Busy are updated before the payload is checked, as
                        // in the other procedures.
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = false;
                        PollStopWatch.Restart();
                        // Requires more than four octets because the entry count at index 4 is
                        // read on success.
                        if ((AISGComm.msg_in.payload.Length > 4) && (AISGComm.msg_in.ep == 144))
                        {
                            // The version echo may be either prefix, and octet 2 must echo the
                            // configuration command.
                            if ((((AISGComm.msg_in.payload[0] == data_0[0]) && (AISGComm.msg_in.payload[1] == data_0[1])) || ((AISGComm.msg_in.payload[0] == data_2[0]) && (AISGComm.msg_in.payload[1] == data_2[1])))
                                && (AISGComm.msg_in.payload[2] == (byte)invokeProcedureCmd.GET_CRET_CONFIGURATION))
                            {

                                // On success, the entries are read by pre-incrementing
                                // result_index, starting at index 5.
                                if (AISGComm.msg_in.payload[result_index] == (byte)enumCmdRetCode.readSuccessfull)//CR606
                                {
                                    // Earlier entries are discarded, so the list only holds the
                                    // latest reply's entries; a count of 0 leaves it empty.
                                    AntDriveConfigs.Clear();
                                    // Each entry takes four octets: band number, one drive-rod
                                    // octet and two array-ID octets. For example, a count of 2
                                    // reads indexes 5 to 12, so the payload needs at least 13
                                    // octets.
                                    int nob = AISGComm.msg_in.payload[++result_index];
                                    for (int j = 0; j < nob; j++)
                                    {
                                        AntDriveConfig antDriveConfig = new AntDriveConfig();
                                        // The band number is stored as its raw octet value and
                                        // logged.
                                        antDriveConfig.Band_Num = AISGComm.msg_in.payload[++result_index];
                                        CSLog.Output.WriteLine(StringResources.Band_Num + antDriveConfig.Band_Num.ToString() + StringResources.singleSpace);

                                        // The single drive-rod octet is turned into a string
                                        // through Utils.bytesToString.
                                        byte[] idBytes = new byte[] { AISGComm.msg_in.payload[++result_index] };
                                        antDriveConfig.DriveRodID = Utils.bytesToString(idBytes);
                                        CSLog.Output.WriteLine(StringResources.DriveRodID + antDriveConfig.DriveRodID + StringResources.singleSpace);//CR618

                                        // The two array-ID octets are read in order, index n then
                                        // n + 1, and converted together.
                                        idBytes = new byte[] { AISGComm.msg_in.payload[++result_index], AISGComm.msg_in.payload[++result_index] };
                                        antDriveConfig.Array_ID = Utils.bytesToString(idBytes);
                                        CSLog.Output.WriteLine(StringResources.Array_ID + antDriveConfig.Array_ID + StringResources.singleSpace);
                                        CSLog.Output.WriteLine(StringResources.SeparateLine);//CR618
                                        // Entries are appended in the order the device lists them.
                                        AntDriveConfigs.Add(antDriveConfig);
                                    }
                                    return InvokeProcedure.enumRetVal.no_error;
                                }
                                else if (AISGComm.msg_in.payload[result_index] == (byte)enumCmdRetCode.readFailFunctionNotImplemented)
                                {
                                    // Unlike the serial-number and jam-retry procedures, a
                                    // not-implemented answer here is reported as fail_retcode.
                                    return InvokeProcedure.enumRetVal.fail_retcode;
                                }
                            }
                        }
                        else
                        {
                            // A payload that is too short, or one from another endpoint, counts as
                            // an invalid response.
                            return InvokeProcedure.enumRetVal.invalid_response;
                        }
                    }
                    // A busy decode sets Busy and advances AckNo, so the next call repeats the
                    // request.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_busy))
                    {
                        CSLog.Output.LogTest.Warning(StringResources.Repeat_busy_or_seq_msg_from_RET + this.UniqueID);
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    // A busy frame is only accepted if it acknowledges the frame just sent.
                    if ((AISGComm.msg_in.frameType == (int)msg_frame_type.busy) &&
                        ((SeqNo + 1) & (byte)0x07) == AISGComm.msg_in.ackNo)
                    {
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    // A disconnected reply marks the device so that later calls skip the bus.
                    if (AISGComm.msg_in.frameType == (int)msg_frame_type.disconnected)
                    {
                        Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            // Also reached when the echo does not match or the result code is neither success nor
            // not-implemented.
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        private InvokeProcedureDelegate _invokeGetcRETDeviceConfig;
        public InvokeProcedureDelegate InvokeGetcRETDeviceConfig
        {
            get
            {
                if (_invokeGetcRETDeviceConfig == null)
                {
                    // Built on first use and then cached.
                    _invokeGetcRETDeviceConfig = new InvokeProcedureDelegate(this._getcRETDeviceConfig);
                }
                return _invokeGetcRETDeviceConfig;
            }
        }

        #endregion -- GET cRET-DEVICE CONFIGURATION --

        #region -- Get Device Data --

        #region "Command Args"
        /// <summary>
        /// Names the single field to read; its numeric value is sent as the only parameter octet.
        /// </summary>
        public class GetDeviceDataArgs
        {
            public Fields.enumFieldNo fieldNo { get; set; }

            public GetDeviceDataArgs(Fields.enumFieldNo fieldNo)
            {
                this.fieldNo = fieldNo;
            }
        }
        #endregion

        /// <summary>
        /// Reads one data field through the standard get-data frame type, using the device's own
        /// AISGVersion. The value goes into the matching field of subunit 0, which is created if it
        /// is missing. The reply has no version echo: octet 0 is the result code and the rest is
        /// the field value.
        /// </summary>
        private InvokeProcedure.enumRetVal GetDeviceData(List<object> args)
        {
            // The cast gives null for any other argument type, and fieldNo is then read from a
            // null reference.
            GetDeviceDataArgs getDeviceDataArgs = args[0] as GetDeviceDataArgs;

            // Unlike the other procedures here, this one reports a disconnected device as
            // disconnected rather than fail_retcode.
            if (Disconnected)
            {
                return InvokeProcedure.enumRetVal.disconnected;
            }

            if (Busy == false)
            {
                // A new request advances SeqNo modulo 8.
                SeqNo = (byte)((SeqNo + 1) & (byte)0x07);
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq;
                // The endpoint comes from the frame-type enumeration, not from the vendor endpoint
                // 144, and it is encoded with the device's negotiated AISG version.
                AISGComm.aisgMsgOutAddEp((byte)AISGComm.frameTypes.frameTypeGetData, AISGVersion);
                AISGComm.aisgMsgOutAddOctet((byte)getDeviceDataArgs.fieldNo, 0);
            }
            else
            {
                // A repeat carries no field number; the outgoing header is still refreshed below.
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq_repeat;
            }
            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = SeqNo;
            AISGComm.msg_out.ackNo = AckNo;
            AISGComm.msg_out.pf = (int)msg_pf_c.C_pf_valid;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // Waits 500 ms for the reply.
            AISGComm.SendMsgWithTimeOut(500);

            if ((AISGComm.aisg_no_reply == false) && (AISGComm.messageGarbled == false))
            {
                if (AISGComm.msg_in.frameType == (int)msg_frame_type.rep_seq)
                {
                    int ret = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_ok))
                    {
                        // A decoded reply advances AckNo, clears Busy and restarts the poll timer
                        // before its content is judged.
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = false;
                        PollStopWatch.Restart();
                        // An empty payload skips straight to the busy check and then ends as
                        // invalid_response.
                        if (AISGComm.msg_in.payload.Length > 0)
                        {
                            if (AISGComm.msg_in.payload[0] == (byte)enumCmdRetCode.readSuccessfull)
                            {
                                // A success code with no value octets is not accepted and ends as
                                // invalid_response.
                                if (AISGComm.msg_in.payload.Length > 1)
                                {
                                    // Subunit 0 must exist here, so this procedure only works once
                                    // connectToBus has added it. A field seen for the first time
                                    // is added to that subunit.
                                    Fields f = this.Subunits[0].getField(getDeviceDataArgs.fieldNo);
                                    if (f == null)
                                    {
                                        f = new Fields();
                                        f.FieldNo = getDeviceDataArgs.fieldNo;
                                        this.Subunits[0].fields.Add(f);
                                    }
                                    // Everything after the result octet is copied into the field.
                                    // This happens before the length is checked, so a reply of the
                                    // wrong length still leaves its value stored.
                                    f.CopyRawValue(AISGComm.msg_in.payload, 1, AISGComm.msg_in.payload.Length - 1);

                                    //Workaround. The RET returns only 2 bytes to the string request... Pending AISG SW Clarification.
                                    if ((f.IsFieldValueNull()) && (f.IsASCIIField()) && ((int)ThreeGPPRelease >= (int)enum3GPPRelease.Release_6 && (int)ThreeGPPRelease <= (int)enum3GPPRelease.Release_10)
                                        && (AISGComm.msg_in.payload.Length == 2))
                                    {
                                        // This early success only applies when the whole reply is
                                        // one result octet plus one value octet.
                                        return InvokeProcedure.enumRetVal.no_error;
                                    }
                                    // Otherwise, success needs the AISG 2.0 length of the field
                                    // plus one result octet. For example, a field of length 4
                                    // needs a 5-octet payload; any other length returns
                                    // invalid_response.
                                    if (AISGComm.msg_in.payload.Length == Fields.getFieldLength(getDeviceDataArgs.fieldNo, enumAISGVersion.enumAISG20) + 1)
                                    {
                                        return InvokeProcedure.enumRetVal.no_error;
                                    }
                                }
                            }
                            else if (AISGComm.msg_in.payload[0] == (byte)enumCmdRetCode.readFailFunctionNotImplemented)
                            {
                                // A not-implemented code is passed to the caller as fail_retcode.
                                return InvokeProcedure.enumRetVal.fail_retcode; // eRCT response 
                            }
                        }
                    }
                    // The busy path here advances AckNo and sets Busy but, unlike the other
                    // procedures, logs no warning.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_busy))
                    {
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    // The busy frame must acknowledge SeqNo + 1 modulo 8.
                    if ((AISGComm.msg_in.frameType == (int)msg_frame_type.busy) &&
                        ((SeqNo + 1) & (byte)0x07) == AISGComm.msg_in.ackNo)
                    {
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    // A disconnected reply stops all later sends.
                    if (AISGComm.msg_in.frameType == (int)msg_frame_type.disconnected)
                    {
                        Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            // Covers no reply, a garbled reply, unmatched result codes and wrong payload lengths.
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        private InvokeProcedureDelegate _invokeGetDeviceData;
        public InvokeProcedureDelegate InvokeGetDeviceData
        {
            get
            {
                if (_invokeGetDeviceData == null)
                {
                    // The delegate is created once and then returned on every access.
                    _invokeGetDeviceData = new InvokeProcedureDelegate(this.GetDeviceData);
                }
                return _invokeGetDeviceData;
            }
        }
        #endregion -- Get Device Data --

        #region -- Get Tilt --

        /// <summary>
        /// Reads the current tilt through the standard get-tilt frame, takes no arguments and
        /// stores the signed result in subunit 0.
        /// </summary>
        private InvokeProcedure.enumRetVal GetTilt(List<object> args)
        {
            // A disconnected device returns fail_retcode without sending.
            if (Disconnected)
            {
                return InvokeProcedure.enumRetVal.fail_retcode;
            }

            if (Busy == false)
            {
                // SeqNo advances modulo 8 only for a new request.
                SeqNo = (byte)((SeqNo + 1) & (byte)0x07);
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq;
                // The get-tilt endpoint has no parameter octets.
                AISGComm.aisgMsgOutAddEp((byte)AISGComm.frameTypes.frameTypeGetTilt, AISGVersion);
            }
            else
            {
                // While Busy is set, the previous request is repeated.
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq_repeat;
            }
            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = SeqNo;
            AISGComm.msg_out.ackNo = AckNo;
            AISGComm.msg_out.pf = (int)msg_pf_c.C_pf_valid;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // Waits 500 ms for the reply.
            AISGComm.SendMsgWithTimeOut(500);
            if ((AISGComm.aisg_no_reply == false) && (AISGComm.messageGarbled == false))
            {
                if (AISGComm.msg_in.frameType == (int)msg_frame_type.rep_seq)
                {
                    int ret = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_ok))
                    {
                        // The reply is acknowledged and Busy cleared before the tilt is parsed.
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = false;
                        PollStopWatch.Restart();
                        // An empty payload ends as invalid_response.
                        if (AISGComm.msg_in.payload.Length > 0)
                        {
                            if (AISGComm.msg_in.payload[0] == (byte)enumCmdRetCode.readSuccessfull)
                            {
                                // The reply must be exactly three octets: the result code and then
                                // a signed 16-bit little-endian tilt. Example: 0x2C, 0x01 gives
                                // 0x012C = 300, and 0xEC, 0xFF gives -20.
                                if (AISGComm.msg_in.payload.Length == 3)
                                {
                                    // The value goes into subunit 0; the cast to short is what
                                    // makes values of 0x8000 and above come out negative.
                                    Subunits[0].TiltValue = (short)(AISGComm.msg_in.payload[1] | (AISGComm.msg_in.payload[2] << 8));
                                    return InvokeProcedure.enumRetVal.no_error;
                                }
                            }
                            else if (AISGComm.msg_in.payload[0] == (byte)enumCmdRetCode.readFailFunctionNotImplemented)
                            {
                                // The device reports the function as not implemented, and the
                                // caller sees fail_retcode.
                                return InvokeProcedure.enumRetVal.fail_retcode; // eRCT response 
                            }
                        }
                    }
                    // A busy decode logs a warning, sets Busy and advances AckNo.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_busy))
                    {
                        CSLog.Output.LogTest.Warning(StringResources.Repeat_busy_or_seq_msg_from_RET + this.UniqueID);
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    // A busy frame counts only if it acknowledges SeqNo + 1 modulo 8.
                    if ((AISGComm.msg_in.frameType == (int)msg_frame_type.busy) &&
                        ((SeqNo + 1) & (byte)0x07) == AISGComm.msg_in.ackNo)
                    {
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    // A disconnected frame sets the flag that blocks later sends.
                    if (AISGComm.msg_in.frameType == (int)msg_frame_type.disconnected)
                    {
                        Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            // Also returned for a success code whose payload is not exactly three octets.
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        private InvokeProcedureDelegate _invokeGetTilt;
        public InvokeProcedureDelegate InvokeGetTilt
        {
            get
            {
                if (_invokeGetTilt == null)
                {
                    // Created on first access and then cached.
                    _invokeGetTilt = new InvokeProcedureDelegate(this.GetTilt);
                }
                return _invokeGetTilt;
            }
        }
        #endregion -- Get Tilt --

        #region -- Find Physical Range --

        #region "Command Args"
        /// <summary>
        /// subunitNr starts at 1 and picks the subunit to update, MotoNum is sent as the motor
        /// octet, and Retry counts no-reply retries.
        /// </summary>
        public class FindPhysicalRangeArgs
        {
            public int subunitNr { get; set; }
            public int MotoNum { get; set; }
            public int Retry { get; set; }

            /// <summary>
            /// Retry is taken by ref, but its value is copied into the property, so increments made
            /// by FindPhysicalRange show up on this object and not in the caller's variable.
            /// </summary>
            public FindPhysicalRangeArgs(int subunitNr, int MotoNum, ref int Retry)
            {
                this.subunitNr = subunitNr;
                this.MotoNum = MotoNum;
                this.Retry = Retry;
            }
        }
        #endregion

        /// <summary>
        /// Combines octets little-endian, with the first octet as the least significant. For
        /// example, {0x10, 0x27} gives 0x10 + (0x27 &lt;&lt; 8) = 16 + 9984 = 10000.
        /// </summary>
        private long ConvertBytesToInt(byte[] byteArr)
        {
            long intValue = 0;
            try
            {
                for (int i = 0; i < byteArr.Length; i++)
                {
                    // Each byte is promoted to int before the shift, so the sum is built in int
                    // and then widened to long.
                    intValue += byteArr[i] << (8 * i);
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and the value accumulated so far is returned; a null
                // array gives 0.
                CSLog.Output.WriteLine(e.Message);
            }
            return intValue;
        }

        /// <summary>
        /// Asks the device for the physical travel range of one motor and stores both end positions
        /// in the subunit selected by subunitNr. If no reply comes, it asks invokeProcedure's
        /// caller to try again by returning busy, up to a bounded number of times.
        /// </summary>
        private InvokeProcedure.enumRetVal FindPhysicalRange(List<object> args)
        {
            // args must hold a FindPhysicalRangeArgs at index 0, and the same object must be
            // passed on every retry so that its Retry count carries over.
            FindPhysicalRangeArgs rangeArgs = args[0] as FindPhysicalRangeArgs;

            byte[] data_0 = Utils.stringToBytes(StringResources.aisgSPecVersionV60_Byte_0);
            byte[] data_2 = Utils.stringToBytes(StringResources.aisgSPecVersionV55_Byte_0);//CR606

            // A disconnected device returns fail_retcode without sending.
            if (Disconnected)
            {
                return InvokeProcedure.enumRetVal.fail_retcode;
            }

            if (Busy == false)
            {
                // A new request advances SeqNo modulo 8.
                SeqNo = (byte)((SeqNo + 1) & (byte)0x07);
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq;
                AISGComm.aisgMsgOutAddEp(144, enumAISGVersion.enumAISG20);
                for (int i = 0; i < data_0.Length; i++)
                {
                    AISGComm.aisgMsgOutAddOctet(data_0[i], 0);
                }
                AISGComm.aisgMsgOutAddOctet((byte)invokeProcedureCmd.FIND_PHYSICAL_RANGE_TILT, 0);
                // The motor number is truncated to one octet.
                AISGComm.aisgMsgOutAddOctet((byte)rangeArgs.MotoNum, 0);
            }
            else
            {
                // A repeat, including one caused by a no-reply retry below, sends no command or
                // motor octet.
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq_repeat;
            }
            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = SeqNo;
            AISGComm.msg_out.ackNo = AckNo;
            AISGComm.msg_out.pf = (int)msg_pf_c.C_pf_valid;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // Waits 500 ms for the reply.
            AISGComm.SendMsgWithTimeOut(500);

            // In this reply the result code is read at index 4, one past result_index, and the two
            // end positions follow as two-octet values at indexes 5 and 6 and at 7 and 8.
            int result_index = 3;
            if ((AISGComm.aisg_no_reply == false) && (AISGComm.messageGarbled == false))
            {
                if (AISGComm.msg_in.frameType == (int)msg_frame_type.rep_seq)
                {
                    int ret = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_ok))
                    {
                        // A decoded reply advances AckNo and clears Busy, which also ends any
                        // repeat sequence.
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = false;
                        PollStopWatch.Restart();
                        // The length check only ensures index 4 exists; on success, reading both
                        // positions uses indexes up to 8, so the payload needs nine octets.
                        if ((AISGComm.msg_in.payload.Length > 4) && (AISGComm.msg_in.ep == 144))
                        {
                            if ((((AISGComm.msg_in.payload[0] == data_0[0]) && (AISGComm.msg_in.payload[1] == data_0[1])) || ((AISGComm.msg_in.payload[0] == data_2[0]) && (AISGComm.msg_in.payload[1] == data_2[1])))
                                && (AISGComm.msg_in.payload[2] == (byte)invokeProcedureCmd.FIND_PHYSICAL_RANGE_TILT))
                            {
                                if (AISGComm.msg_in.payload[result_index + 1] == (byte)enumCmdRetCode.readSuccessfull)//Ignoring byte[5] field, ResultIndex has a value 3 hence added one byte
                                {

                                    byte[] data = new byte[] { AISGComm.msg_in.payload[result_index + 2], AISGComm.msg_in.payload[result_index + 3] };//Ignoring fields ResultIndex, byte[5], MotorNumber, so added 3  bytes 
                                    // The octets at indexes 5 and 6 are combined little-endian.
                                    // For example, 0xE8, 0x03 gives 1000. subunitNr 1 selects
                                    // Subunits[0].
                                    Subunits[rangeArgs.subunitNr - 1].MaxRetractedSensorPosition = Convert.ToInt32(ConvertBytesToInt(data));

                                    data = new byte[] { AISGComm.msg_in.payload[result_index + 4], AISGComm.msg_in.payload[result_index + 5] };//Ignoring fields ResultIndex, byte[5], MotorNumber, MaxExtendedSensorPos, so added 5  bytes
                                    // The octets at indexes 7 and 8 give the extended end in the
                                    // same way.
                                    Subunits[rangeArgs.subunitNr - 1].MaxExtendedSensorPosition = Convert.ToInt32(ConvertBytesToInt(data));

                                    return InvokeProcedure.enumRetVal.no_error;
                                }
                                else if (AISGComm.msg_in.payload[result_index + 1] == (byte)enumCmdRetCode.readFailFunctionNotImplemented)
                                {
                                    // A not-implemented code is reported as fail_retcode.
                                    return InvokeProcedure.enumRetVal.fail_retcode; // eRCT response 
                                }
                            }
                        }
                        else
                        {
                            // A short payload, or one from another endpoint, is an invalid
                            // response.
                            return InvokeProcedure.enumRetVal.invalid_response;
                        }
                    }
                    // A busy decode logs a warning, advances AckNo and sets Busy for a repeat.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_busy))
                    {
                        CSLog.Output.LogTest.Warning(StringResources.Repeat_busy_or_seq_msg_from_RET + this.UniqueID);
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    // A busy frame must acknowledge SeqNo + 1 modulo 8 to be accepted.
                    if ((AISGComm.msg_in.frameType == (int)msg_frame_type.busy) &&
                        ((SeqNo + 1) & (byte)0x07) == AISGComm.msg_in.ackNo)
                    {
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    // A disconnected reply marks the device and stops later sends.
                    if (AISGComm.msg_in.frameType == (int)msg_frame_type.disconnected)
                    {
                        Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            // Only a missing reply is retried; a garbled or unexpected reply goes straight to
            // invalid_response. Starting from Retry 0, three calls in a row without a reply each
            // return busy, raising Retry to 1, 2 and then 3, and the fourth returns
            // invalid_response.
            if (AISGComm.aisg_no_reply == true)
                if (rangeArgs.Retry < 3)
                {
                    rangeArgs.Retry++;
                    // Setting Busy makes the retried call send a repeat frame instead of a new
                    // request.
                    Busy = true;
                    return InvokeProcedure.enumRetVal.busy;
                }
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        private InvokeProcedureDelegate _invokeFindPhysicalRange;
        public InvokeProcedureDelegate InvokeFindPhysicalRange
        {
            get
            {
                if (_invokeFindPhysicalRange == null)
                {
                    // The delegate is created lazily and cached.
                    _invokeFindPhysicalRange = new InvokeProcedureDelegate(this.FindPhysicalRange);
                }
                return _invokeFindPhysicalRange;
            }
        }
        #endregion -- Find Physical Range --

        #region -- Unlock factory mode --
        /// <summary>
        /// Sends the factory-mode write command with no parameter octets and reports whether the
        /// device accepted it. connectToBus calls it for matching product numbers.
        /// </summary>
        private InvokeProcedure.enumRetVal UnlockFactoryMode(List<object> args)
        {
            byte[] data_0 = Utils.stringToBytes(StringResources.aisgSPecVersionV60_Byte_0);
            byte[] data_2 = Utils.stringToBytes(StringResources.aisgSPecVersionV55_Byte_0);//CR606

            // A disconnected device gets no frame.
            if (Disconnected)
            {
                return InvokeProcedure.enumRetVal.fail_retcode;
            }

            if (Busy == false)
            {
                // A new request advances SeqNo modulo 8.
                SeqNo = (byte)((SeqNo + 1) & (byte)0x07);
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq;
                AISGComm.aisgMsgOutAddEp(144, enumAISGVersion.enumAISG20);
                for (int i = 0; i < data_0.Length; i++)
                {
                    AISGComm.aisgMsgOutAddOctet(data_0[i], 0);
                }
                // The command octet is the whole parameter part after the version prefix.
                AISGComm.aisgMsgOutAddOctet((byte)invokeProcedureCmd.WRITE_FACTORY_MODE, 0);
            }
            else
            {
                // While Busy is set, the request is repeated without a payload.
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq_repeat;
            }
            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = SeqNo;
            AISGComm.msg_out.ackNo = AckNo;
            AISGComm.msg_out.pf = (int)msg_pf_c.C_pf_valid;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // Waits 500 ms for the reply.
            AISGComm.SendMsgWithTimeOut(500);

            if ((AISGComm.aisg_no_reply == false) && (AISGComm.messageGarbled == false))
            {
                if (AISGComm.msg_in.frameType == (int)msg_frame_type.rep_seq)
                {
                    int ret = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_ok))
                    {
                        // The reply is acknowledged and Busy cleared before its content is
                        // examined.
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = false;
                        PollStopWatch.Restart();
                        // The reply is judged directly on octets 0 to 3, and this procedure does
                        // not check the endpoint. A mismatched version or command echo returns
                        // invalid_response right away.
                        if ((((AISGComm.msg_in.payload[0] == data_0[0]) && (AISGComm.msg_in.payload[1] == data_0[1])) || ((AISGComm.msg_in.payload[0] == data_2[0]) && (AISGComm.msg_in.payload[1] == data_2[1])))
                            && (AISGComm.msg_in.payload[2] == (byte)invokeProcedureCmd.WRITE_FACTORY_MODE))
                        {
                            // Octet 3 holds the result code, and success returns no_error without
                            // changing any device state.
                            if (AISGComm.msg_in.payload[3] == (byte)enumCmdRetCode.readSuccessfull)
                            {

                                return InvokeProcedure.enumRetVal.no_error;
                            }
                            else if (AISGComm.msg_in.payload[3] == (byte)enumCmdRetCode.readFailFunctionNotImplemented)
                            {

                                // Not implemented is reported as fail_retcode.
                                return InvokeProcedure.enumRetVal.fail_retcode; // eRCT response 
                            }
                        }
                        else
                        {
                            return InvokeProcedure.enumRetVal.invalid_response;
                        }
                    }
                    // A busy decode sets Busy and advances AckNo so the command is repeated on the
                    // next call.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_busy))
                    {
                        CSLog.Output.LogTest.Warning(StringResources.Repeat_busy_or_seq_msg_from_RET + this.UniqueID);
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    // The busy frame must acknowledge SeqNo + 1 modulo 8.
                    if ((AISGComm.msg_in.frameType == (int)msg_frame_type.busy) &&
                        ((SeqNo + 1) & (byte)0x07) == AISGComm.msg_in.ackNo)
                    {
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    // A disconnected reply blocks all later sends.
                    if (AISGComm.msg_in.frameType == (int)msg_frame_type.disconnected)
                    {
                        Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            // Covers no reply, a garbled reply and result codes other than success or
            // not-implemented.
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        private InvokeProcedureDelegate _invokeUnlockFactoryMode;
        public InvokeProcedureDelegate InvokeUnlockFactoryMode
        {
            get
            {
                if (_invokeUnlockFactoryMode == null)
                {
                    // Created on first access and reused afterwards.
                    _invokeUnlockFactoryMode = new InvokeProcedureDelegate(this.UnlockFactoryMode);
                }
                return _invokeUnlockFactoryMode;
            }
        }
        #endregion -- Unlock factory mode --

        #region -- Get Physical Position --

        #region "Command Args"
        /// <summary>
        /// subunitNr starts at 1 and chooses the subunit whose CurrentSensorPosition is updated;
        /// MotoNum is sent as one octet.
        /// </summary>
        public class GetPhysicalPositionArgs
        {
            public int subunitNr { get; set; }
            public int MotoNum { get; set; }

            public GetPhysicalPositionArgs(int subunitNr, int MotoNum)
            {
                this.subunitNr = subunitNr;
                this.MotoNum = MotoNum;
            }
        }
        #endregion

        /// <summary>
        /// Reads the current sensor position of one motor and stores it in subunit subunitNr - 1.
        /// The reply uses the same layout as the range query: the result code at index 4, then a
        /// two-octet little-endian value.
        /// </summary>
        private InvokeProcedure.enumRetVal GetPhysicalPosition(List<object> args)
        {
            // The cast gives null for any other argument type, and reading MotoNum below then
            // throws.
            GetPhysicalPositionArgs positionArgs = args[0] as GetPhysicalPositionArgs;


            byte[] data_0 = Utils.stringToBytes(StringResources.aisgSPecVersionV60_Byte_0);
            byte[] data_2 = Utils.stringToBytes(StringResources.aisgSPecVersionV55_Byte_0); //CR606

            // A disconnected device returns fail_retcode without sending.
            if (Disconnected)
            {
                return InvokeProcedure.enumRetVal.fail_retcode;
            }

            if (Busy == false)
            {
                // A new request advances SeqNo modulo 8.
                SeqNo = (byte)((SeqNo + 1) & (byte)0x07);
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq;
                AISGComm.aisgMsgOutAddEp(144, enumAISGVersion.enumAISG20);
                for (int i = 0; i < data_0.Length; i++)
                {
                    AISGComm.aisgMsgOutAddOctet(data_0[i], 0);
                }
                AISGComm.aisgMsgOutAddOctet((byte)invokeProcedureCmd.GET_PHYSICAL_POSITION, 0);
                // The motor number is truncated to one octet.
                AISGComm.aisgMsgOutAddOctet((byte)positionArgs.MotoNum, 0);
            }
            else
            {
                // A repeat sends no command or motor octet.
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq_repeat;
            }
            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = SeqNo;
            AISGComm.msg_out.ackNo = AckNo;
            AISGComm.msg_out.pf = (int)msg_pf_c.C_pf_valid;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // Waits 500 ms for the reply.
            AISGComm.SendMsgWithTimeOut(500);


            // The result code is read one past this index, at 4, and the position follows at
            // indexes 5 and 6.
            int result_index = 3;
            if ((AISGComm.aisg_no_reply == false) && (AISGComm.messageGarbled == false))
            {
                if (AISGComm.msg_in.frameType == (int)msg_frame_type.rep_seq)
                {
                    int ret = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_ok))
                    {
                        // AckNo advances and Busy clears once the reply decodes.
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = false;
                        PollStopWatch.Restart();
                        // The length check guarantees index 4 only; storing the position also
                        // reads indexes 5 and 6, so a successful reply needs seven octets.
                        if ((AISGComm.msg_in.payload.Length > 4) && (AISGComm.msg_in.ep == 144))
                        {
                            if ((((AISGComm.msg_in.payload[0] == data_0[0]) && (AISGComm.msg_in.payload[1] == data_0[1])) || ((AISGComm.msg_in.payload[0] == data_2[0]) && (AISGComm.msg_in.payload[1] == data_2[1])))
                                && (AISGComm.msg_in.payload[2] == (byte)invokeProcedureCmd.GET_PHYSICAL_POSITION))
                            {
                                if (AISGComm.msg_in.payload[result_index + 1] == (byte)enumCmdRetCode.readSuccessfull)
                                {

                                    byte[] data = new byte[] { AISGComm.msg_in.payload[result_index + 2], AISGComm.msg_in.payload[result_index + 3] };
                                    // For example, octets 0xE8, 0x03 give 1000, and with subunitNr
                                    // 1 it is stored in Subunits[0].
                                    Subunits[positionArgs.subunitNr - 1].CurrentSensorPosition = Convert.ToInt32(ConvertBytesToInt(data));

                                    return InvokeProcedure.enumRetVal.no_error;
                                }
                                else if (AISGComm.msg_in.payload[result_index + 1] == (byte)enumCmdRetCode.readFailFunctionNotImplemented)
                                {

                                    // Not implemented becomes fail_retcode.
                                    return InvokeProcedure.enumRetVal.fail_retcode; // eRCT response 
                                }
                            }
                        }
                        else
                        {
                            // A short payload, or one from another endpoint, is rejected as
                            // invalid.
                            return InvokeProcedure.enumRetVal.invalid_response;
                        }
                    }
                    // A busy decode logs a warning, advances AckNo and sets Busy for a repeat.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_busy))
                    {
                        CSLog.Output.LogTest.Warning(StringResources.Repeat_busy_or_seq_msg_from_RET + this.UniqueID);
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    // The busy frame must acknowledge SeqNo + 1 modulo 8.
                    if ((AISGComm.msg_in.frameType == (int)msg_frame_type.busy) &&
                        ((SeqNo + 1) & (byte)0x07) == AISGComm.msg_in.ackNo)
                    {
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    // A disconnected reply stops all later sends.
                    if (AISGComm.msg_in.frameType == (int)msg_frame_type.disconnected)
                    {
                        Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            // Also returned when the echo does not match or the result code is unhandled.
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        private InvokeProcedureDelegate _invokeGetPhysicalPosition;
        public InvokeProcedureDelegate InvokeGetPhysicalPosition
        {
            get
            {
                if (_invokeGetPhysicalPosition == null)
                {
                    // Created lazily and cached.
                    _invokeGetPhysicalPosition = new InvokeProcedureDelegate(this.GetPhysicalPosition);
                }
                return _invokeGetPhysicalPosition;
            }
        }
        #endregion -- Get Physical Position --

        #region -- Set Physical Position --
        #region "Command Args"
        /// <summary>
        /// subunitNr starts at 1; MotoNum and NewPosition are sent as the motor octet and a
        /// two-octet position.
        /// </summary>
        public class SetPhysicalPositionArgs
        {
            public int subunitNr { get; set; }
            public int MotoNum { get; set; }
            public int NewPosition { get; set; }

            public SetPhysicalPositionArgs(int subunitNr, int MotoNum, int NewPosition)
            {
                this.subunitNr = subunitNr;
                this.NewPosition = NewPosition;
                this.MotoNum = MotoNum;
            }
        }
        #endregion

        /// <summary>
        /// Commands one motor to a new position in millimetres and reports the device's result
        /// code. On success it does not update the local subunit, so a later GetPhysicalPosition is
        /// needed to read the new value back.
        /// </summary>
        private InvokeProcedure.enumRetVal SetPhysicalPosition(List<object> args)
        {
            // The cast gives null for any other argument type, and the property reads below then
            // throw.
            SetPhysicalPositionArgs positionArgs = args[0] as SetPhysicalPositionArgs;

            byte[] data_0 = Utils.stringToBytes(StringResources.aisgSPecVersionV60_Byte_0);
            byte[] data_2 = Utils.stringToBytes(StringResources.aisgSPecVersionV55_Byte_0); //CR606

            // A disconnected device returns fail_retcode without sending.
            if (Disconnected)
            {
                return InvokeProcedure.enumRetVal.fail_retcode;
            }

            if (Busy == false)
            {
                // A new request advances SeqNo modulo 8.
                SeqNo = (byte)((SeqNo + 1) & (byte)0x07);
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq;
                AISGComm.aisgMsgOutAddEp(144, enumAISGVersion.enumAISG20);
                for (int i = 0; i < data_0.Length; i++)
                {
                    AISGComm.aisgMsgOutAddOctet(data_0[i], 0);
                }
                AISGComm.aisgMsgOutAddOctet((byte)invokeProcedureCmd.SET_PHYSICAL_POSITION_IN_MM, 0);
                // The motor number is truncated to one octet.
                AISGComm.aisgMsgOutAddOctet((byte)positionArgs.MotoNum, 0);
                // The position is sent low octet first, and only its low 16 bits reach the device.
                // For example, 1000 goes out as 0xE8, 0x03, and 70000 goes out as 0x70, 0x11,
                // which is 4464.
                AISGComm.aisgMsgOutAddOctet((byte)(positionArgs.NewPosition & 255), 0);
                AISGComm.aisgMsgOutAddOctet((byte)((positionArgs.NewPosition >> 8) & 255), 0);
            }
            else
            {
                // A repeat resends without new octets, so a changed position takes effect only
                // once Busy has cleared.
                AISGComm.msg_out.frameType = (int)msg_frame_type.get_seq_repeat;
            }
            AISGComm.msg_out.address = Address;
            AISGComm.msg_out.seqNo = SeqNo;
            AISGComm.msg_out.ackNo = AckNo;
            AISGComm.msg_out.pf = (int)msg_pf_c.C_pf_valid;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // Waits 500 ms for the reply.
            AISGComm.SendMsgWithTimeOut(500);

            // As in the other physical procedures, the result code is read at index 4.
            int result_index = 3;
            if ((AISGComm.aisg_no_reply == false) && (AISGComm.messageGarbled == false))
            {
                if (AISGComm.msg_in.frameType == (int)msg_frame_type.rep_seq)
                {
                    int ret = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_ok))
                    {
                        // Acknowledgement and Busy are updated before the payload is examined.
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = false;
                        PollStopWatch.Restart();
                        // Needs more than four octets from endpoint 144, so the result code at
                        // index 4 can be read.
                        if ((AISGComm.msg_in.payload.Length > 4) && (AISGComm.msg_in.ep == 144))
                        {
                            if ((((AISGComm.msg_in.payload[0] == data_0[0]) && (AISGComm.msg_in.payload[1] == data_0[1])) || ((AISGComm.msg_in.payload[0] == data_2[0]) && (AISGComm.msg_in.payload[1] == data_2[1])))
                                && (AISGComm.msg_in.payload[2] == (byte)invokeProcedureCmd.SET_PHYSICAL_POSITION_IN_MM))
                            {
                                // Success only reports no_error; nothing in Subunits changes.
                                if (AISGComm.msg_in.payload[result_index + 1] == (byte)enumCmdRetCode.readSuccessfull)
                                {

                                    return InvokeProcedure.enumRetVal.no_error;
                                }
                                else if (AISGComm.msg_in.payload[result_index + 1] == (byte)enumCmdRetCode.readFailFunctionNotImplemented)
                                {

                                    // Not implemented is returned as fail_retcode.
                                    return InvokeProcedure.enumRetVal.fail_retcode; // eRCT response 
                                }
                            }
                        }
                        else
                        {
                            return InvokeProcedure.enumRetVal.invalid_response;
                        }
                    }
                    // A busy decode logs a warning, advances AckNo and sets Busy so the next call
                    // repeats.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, (int)AISGComm.enumdecodeMsgIn.decode_busy))
                    {
                        CSLog.Output.LogTest.Warning(StringResources.Repeat_busy_or_seq_msg_from_RET + this.UniqueID);
                        AckNo = (byte)((AckNo + 1) & (byte)0x07);
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    // The busy frame must acknowledge SeqNo + 1 modulo 8.
                    if ((AISGComm.msg_in.frameType == (int)msg_frame_type.busy) &&
                        ((SeqNo + 1) & (byte)0x07) == AISGComm.msg_in.ackNo)
                    {
                        Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                    // A disconnected reply marks the device and stops later sends.
                    if (AISGComm.msg_in.frameType == (int)msg_frame_type.disconnected)
                    {
                        Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }
            // Covers no reply, a garbled reply and unmatched echoes or result codes.
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        private InvokeProcedureDelegate _invokeSetPhysicalPosition;
        public InvokeProcedureDelegate InvokeSetPhysicalPosition
        {
            get
            {
                if (_invokeSetPhysicalPosition == null)
                {
                    // The delegate is created once and then returned from the cache.
                    _invokeSetPhysicalPosition = new InvokeProcedureDelegate(this.SetPhysicalPosition);
                }
                return _invokeSetPhysicalPosition;
            }
        }
        #endregion -- Set Physical Position --



        /// <summary>
        /// Brings the device onto the bus step by step and stops at the first failure, setting
        /// NotResponding and returning 1. It returns 0 when every required step succeeds. The order
        /// matters: the address must be assigned before any frame is sent, and the info query must
        /// run before AISGVersion and ProdNr are read below.
        /// </summary>
        public override int connectToBus()
        {
            // A nonzero result from assignAddress means the device did not take its address, and
            // nothing else is attempted.
            NotResponding = assignAddress() != 0;
            if (NotResponding) return 1;

            //CR352
            Negotiate3GPPRelease(enum3GPPRelease.Release_6);
            // The release negotiation and SNRM results are not checked; only the info query that
            // follows decides whether the device responds.
            SNRM();

            // invokeProcedure runs the info procedure with the standard timeout, and any nonzero
            // result counts as not responding.
            NotResponding = ((int)invokeProcedure(InvokeGetInfo, TIMEOUT_MSEC, null)) != 0;
            if (NotResponding) return 1;

            //CR106 *** Optimization
            this.Subunits = new List<RETSubunit>();
            this.Subunits.Clear();
            // Each connection starts from exactly one subunit numbered "1", so values stored by
            // earlier calls are discarded. This is the subunit that GetDeviceData, GetTilt and
            // subunitNr 1 refer to.
            Subunits.Add(new RETSubunit("1"));
            // An AISG 1.1 device is enabled directly; any other version subscribes to alarms
            // instead. A failure in either step ends the connection attempt with 1.
            if (this.AISGVersion == enumAISGVersion.enumAISG11)
            {
                NotResponding = ((int)invokeProcedure(InvokeEnableDevice, TIMEOUT_MSEC, null)) != 0;
                if (NotResponding) return 1;
            }
            else
            {
                NotResponding = ((int)invokeProcedure(InvokeAlarmSubscribe, TIMEOUT_MSEC, null)) != 0;

                if (NotResponding) return 1;

                // The product-number match ignores case because of ToUpper. The factory-mode
                // result is not checked, so a refusal still lets connectToBus return 0.
                if (this.ProdNr.ToUpper().Contains("DLMA-FAC"))
                {
                    invokeProcedure(InvokeUnlockFactoryMode, TIMEOUT_MSEC, null);
                }
            }

            return 0;
        }
    }
}
//CR258 *********** End ***********
