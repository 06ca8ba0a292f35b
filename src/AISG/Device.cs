/*
 * Keeps the identity, version data and link state of one unit on an AISG bus, and runs the
 * HDLC-style exchanges with it through the static AISGComm.msg_out and msg_in buffers. The
 * link-level methods (assignAddress, Negotiate3GPPRelease, SNRM, disconnectFromBus) fill msg_out
 * with fixed fields and send with a 150 ms timeout. The four private procedures each send one
 * I-frame request, or an S-frame poll while Busy, then decode msg_in, advance the modulo-8
 * sequence counters and update Busy, Disconnected and PollStopWatch. invokeProcedure repeats one
 * procedure, reached through a lazily cached delegate, until it stops reporting busy or its time
 * runs out, then sets NotResponding.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Swap_Configuration.AISG
{
    /// <summary>
    /// One object per unit on the bus. It holds the link counters (SeqNo, AckNo), the Busy,
    /// NotResponding and Disconnected flags, and the identity strings that the get-info exchange
    /// fills in.
    /// </summary>
    [Serializable]
    public class Device
    {
        /// <summary>
        /// Starts empty. The setter replaces the list reference, so it can be set to null.
        /// </summary>
        private IList<AntDriveConfig> _driveConfig = new List<AntDriveConfig>();

        public IList<AntDriveConfig> AntDriveConfigs
        {
            get { return _driveConfig; }
            set { _driveConfig = value; }
        }
        public const Int64 TIMEOUT_MSEC = 1000;

        /// <summary>
        /// Send sequence number of the last I-frame. The procedures keep it in 0..7 with &amp; 7,
        /// and SNRM sets it to 7 so the first increment gives 0.
        /// </summary>
        private byte _seqNo;
        /// <summary>
        /// This is also the receive count sent as ackNo in every frame. It advances modulo 8 when a
        /// device I-frame decodes as accepted or as already in progress.
        /// </summary>
        private byte _ackNo; //last frame acked

        /// <summary>
        /// Set by the constructor. assignAddress and disconnectFromBus convert it to bytes for the
        /// XID unique_id field.
        /// </summary>
        private string _uniqueID = null;
        private string _pcbSn = null;
        /// <summary>
        /// Stays unknown until assigned, so ConvertDeviceTypeToString returns an empty string until
        /// then.
        /// </summary>
        private enumDeviceType _deviceType = enumDeviceType.enumUnknowndevice;

        private bool _supportJamRetries = false;
        private bool _jamRetriesEnabled = false;

        /// <summary>
        /// Passed to aisgMsgOutAddEp by the get-info, alarm and enable procedures, and mapped to a
        /// bus mode by ConvertAISGVersionToBusModeSupport.
        /// </summary>
        private enumAISGVersion _aisgVersion;
        /// <summary>
        /// Negotiate3GPPRelease changes this only when the device echoes the release it was asked
        /// for.
        /// </summary>
        private enum3GPPRelease _3gppRelease;

        /// <summary>
        /// This field and the serial, hardware and software strings stay null until _getInfo parses
        /// a reply with at least four fields. SupportedEncoder reads _prodNr and _swVer.
        /// </summary>
        private string _prodNr = null;
        private string _serialNr = null;
        private string _antSerial = null;
        private string _antModel = null;
        private string _hwVer = null;
        private string _swVer = null;
        /// <summary>
        /// Frame address for every non-broadcast frame. assignAddress announces it together with
        /// the unique id.
        /// </summary>
        private byte _address;

        /// <summary>
        /// Restarted whenever a procedure reply decodes without error, so it measures the time
        /// since the last good reply.
        /// </summary>
        public PollStopwatchTimer PollStopWatch = new PollStopwatchTimer();
        /// <summary>
        /// Set when the device reports a procedure still in progress. While it is set, the
        /// procedures send an S-frame poll instead of a new request and leave the sequence number
        /// alone.
        /// </summary>
        private bool _busy = false;
        private bool _notResponding = false;
        /// <summary>
        /// Set by disconnectFromBus or by a DISC reply. The procedures then return disconnected
        /// without sending anything, and only SNRM clears it.
        /// </summary>
        private bool _disconnected = false;

        /// <summary>
        /// Only the id and address are stored. SeqNo and AckNo start at 0 until SNRM sets them up
        /// for a new link.
        /// </summary>
        public Device(string deviceID, byte address)
        {
            _uniqueID = deviceID;
            _address = address;

        }

        public byte SeqNo
        {
            get { return _seqNo; }
            set { _seqNo = value; }
        }

        public byte AckNo
        {
            get { return _ackNo; }
            set { _ackNo = value; }
        }

        public string UniqueID
        {
            get { return _uniqueID; }
            set { _uniqueID = value; }
        }

        public string PcbSn
        {
            get { return _pcbSn; }
            set { _pcbSn = value; }
        }

        public enumDeviceType DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        public bool SupportJamRetries
        {
            get { return _supportJamRetries; }
            set { _supportJamRetries = value; }
        }

        public bool JamRetriesEnabled
        {
            get { return _jamRetriesEnabled; }
            set { _jamRetriesEnabled = value; }
        }

        /// <summary>
        /// Returns an empty string for the unknown type and for any type not listed.
        /// </summary>
        public string ConvertDeviceTypeToString()
        {
            switch (_deviceType)
            {
                case enumDeviceType.enumMRETDevice:
                    return "This is a MRET";
                case enumDeviceType.enumSRETDevice:
                    return "This is a SRET";
                case enumDeviceType.enumTMADevice:
                    return "This is a TMA";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Any value other than 1.1 and 2.0, including an unset field, is reported as ST-1725.
        /// </summary>
        public string ConvertAISG_VersionToString()
        {
            switch (_aisgVersion)
            {
                case enumAISGVersion.enumAISG11:
                    return "AISG1.1";
                case enumAISGVersion.enumAISG20:
                    return "AISG2.0";
                default:
                    return "ST-1725";
            }
        }

        /// <summary>
        /// Returns false for product numbers containing 4096. For those containing 18746 or 18744,
        /// it returns true when the major part of SwVer is above 0 or the minor part is above 44.
        /// Examples: "1.10" gives true, "0.45" gives true, "0.44" gives false. ProdNr must be
        /// non-null, because it is read outside the try.
        /// </summary>
        public bool SupportedEncoder()
        {
            if (_prodNr.ToUpper().Contains("4096"))
                return false;
            if (_prodNr.ToUpper().Contains("18746") || _prodNr.ToUpper().Contains("18744"))
                try
                {
                    // A version with no dot ("3"), a non-numeric part or a null SwVer throws
                    // inside the try, and the catch turns that into false.
                    string[] versionParts = _swVer.Split('.');
                    if (Convert.ToInt32(versionParts[0]) > 0) return true;
                    if (Convert.ToInt32(versionParts[1]) > 44) return true;


                }
                catch (Exception)
                {
                    return false;
                }
            return false;
        }



        /// <summary>
        /// Only releases 6 to 10 have names. Every other value gives "Unknown".
        /// </summary>
        public string Convert3GPP_ReleaseToString()
        {
            switch (_3gppRelease)
            {
                case enum3GPPRelease.Release_6:
                    return "Rel6";
                case enum3GPPRelease.Release_7:
                    return "Rel7";
                case enum3GPPRelease.Release_8:
                    return "Rel8";
                case enum3GPPRelease.Release_9:
                    return "Rel9";
                case enum3GPPRelease.Release_10:
                    return "Rel10";
                default:
                    return "Unknown";
            }
        }

        public enumAISGVersion AISGVersion
        {
            get { return _aisgVersion; }
            set { _aisgVersion = value; }
        }

        public enum3GPPRelease ThreeGPPRelease
        {
            get { return _3gppRelease; }
            set { _3gppRelease = value; }
        }

        /// <summary>
        /// Unknown versions map to the AISG 2.0 bus mode, although ConvertAISG_VersionToString
        /// names them ST-1725.
        /// </summary>
        public DeviceInfo.enumBusModeSupport ConvertAISGVersionToBusModeSupport()
        {
            switch (_aisgVersion)
            {
                case enumAISGVersion.enumAISG11:
                    return DeviceInfo.enumBusModeSupport.enumAISG11;
                case enumAISGVersion.enumAISG20:
                    return DeviceInfo.enumBusModeSupport.enumAISG20;
                default:
                    return DeviceInfo.enumBusModeSupport.enumAISG20;
            }
        }

        public string ProdNr
        {
            get { return _prodNr; }
            set { _prodNr = value; }
        }
        public string SerialNr
        {
            get { return _serialNr; }
            set { _serialNr = value; }
        }

        public string AntSerial
        {
            get { return _antSerial; }
            set { _antSerial = value; }
        }

        public string AntModel
        {
            get { return _antModel; }
            set { _antModel = value; }
        }

        public string HwVer
        {
            get { return _hwVer; }
            set { _hwVer = value; }
        }

        public string SwVer
        {
            get { return _swVer; }
            set { _swVer = value; }
        }


        public byte Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public bool Busy
        {
            get { return _busy; }
            set { _busy = value; }
        }
        public bool NotResponding
        {
            get { return _notResponding; }
            set { _notResponding = value; }
        }

        public bool Disconnected
        {
            get { return _disconnected; }
            set { _disconnected = value; }
        }

        /// <summary>
        /// Takes the ackNo reported by the device. If (SeqNo+1)&amp;7 already equals it, the link
        /// is in step and the method returns 0. Otherwise it sets SeqNo one below ackNo, so the
        /// next procedure increment sends exactly ackNo, and returns 1. Example: SeqNo 3 with ackNo
        /// 6 gives SeqNo 5, and the next frame carries 6. With ackNo 0, SeqNo stays 7 and
        /// (7+1)&amp;7 gives 0.
        /// </summary>
        public int syncSeqNo(byte ackNo)
        {
            if (((SeqNo + 1) & 0x7) != ackNo)
            {
                SeqNo = 7;
                if (ackNo > 0)
                {
                    SeqNo = (byte)(ackNo - 1);
                }
                return 1;
            }
            else
                return 0;
        }

        /// <summary>
        /// Returns -1 here. Subclasses can override it with a real connection sequence.
        /// </summary>
        public virtual int connectToBus()
        {
            return -1;
        }

        /// <summary>
        /// Sends two XID frames. The first repeats the broadcast address assignment for this unique
        /// id, and the second asks the device at this.Address to reset. Replies are not inspected.
        /// The method blocks through two 150 ms sends plus 200 ms and 3000 ms sleeps, then marks
        /// the device Disconnected and always returns 0.
        /// </summary>
        public int disconnectFromBus()
        {
            AISGComm.msg_out.address = AISGComm.BROADCAST_ADDRESS;
            AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypeXID;
            AISGComm.msg_out.seqNo = 0;
            AISGComm.msg_out.ackNo = 0;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();
            AISGComm.msg_out.parameters.user.unique_id = Utils.stringToBytes(this._uniqueID);
            AISGComm.msg_out.parameters.user.hdlc_address = this.Address;
            AISGComm.SendMsgWithTimeOut(150);
            Utils.sleep(200);

            AISGComm.msg_out.address = this.Address;
            AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypeXID;
            AISGComm.msg_out.seqNo = 0;
            AISGComm.msg_out.ackNo = 0;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();
            // Only reset_device is set in this frame. The fresh Identifier replaces the unique id
            // and address sent in the first frame.
            AISGComm.msg_out.parameters.user.reset_device = true;
            AISGComm.SendMsgWithTimeOut(150);
       
            Utils.sleep(3000);
            this.Disconnected = true;

            return 0;
        }

        /// <summary>
        /// Broadcasts an XID frame carrying the unique id and the HDLC address to bind to it.
        /// Returns 1 when no reply arrives within 150 ms and 0 otherwise. The content of the reply
        /// is not checked.
        /// </summary>
        public int assignAddress()
        {


            AISGComm.msg_out.address = AISGComm.BROADCAST_ADDRESS;
            AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypeXID;
            AISGComm.msg_out.seqNo = 0;
            AISGComm.msg_out.ackNo = 0;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();
            AISGComm.msg_out.parameters.user.unique_id = Utils.stringToBytes(this.UniqueID);
            AISGComm.msg_out.parameters.user.hdlc_address = this.Address;
            AISGComm.SendMsgWithTimeOut(150);
            if (AISGComm.aisg_no_reply)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Proposes a release, Release_6 by default, to the addressed device. It returns 1 only on
        /// no reply or a garbled one, and returns 0 even if the device answers with another
        /// release. Example: asking for Release_8 and getting the same id back stores it, while a
        /// reply naming a different release leaves ThreeGPPRelease unchanged.
        /// </summary>
        public int Negotiate3GPPRelease(enum3GPPRelease _3gppRelease = enum3GPPRelease.Release_6)
        {
            AISGComm.msg_out.address = this.Address;
            AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypeXID;
            AISGComm.msg_out.seqNo = 0;
            AISGComm.msg_out.ackNo = 0;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();
            AISGComm.msg_out.parameters.user.release_id = (byte)_3gppRelease;
            AISGComm.SendMsgWithTimeOut(150);
            if (AISGComm.aisg_no_reply || AISGComm.messageGarbled)
                return 1;
            if ((AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeXID) || (AISGComm.msg_in.frameType == AISGComm.enumFrameType.U_UA_R0))
                if (((int)_3gppRelease) == AISGComm.msg_in.parameters.user.release_id)
                    this._3gppRelease = (enum3GPPRelease)AISGComm.msg_in.parameters.user.release_id;
            return 0;
        }

        /// <summary>
        /// Sends SNRM and ignores the reply. It then resets AckNo to 0 and SeqNo to 7, so the first
        /// I-frame after the increment is numbered 0, and clears Busy and Disconnected. It always
        /// returns 0.
        /// </summary>
        public int SNRM()
        {
            AISGComm.msg_out.address = this.Address;
            AISGComm.msg_out.frameType = AISGComm.enumFrameType.U_SNRM;
            AISGComm.msg_out.seqNo = 0;
            AISGComm.msg_out.ackNo = 0;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(150);

            this.AckNo = 0;
            this.SeqNo = 7;
            this._busy = false;
            this._disconnected = false;

            return 0;
        }

        /// <summary>
        /// Signature shared by the four procedures and accepted by invokeProcedure.
        /// </summary>
        public delegate InvokeProcedure.enumRetVal InvokeProcedureDelegate(List<Object> args);

        /// <summary>
        /// Created on the first read of InvokeGetInfo and reused after that.
        /// </summary>
        private InvokeProcedureDelegate _invokeGetInfo = null;
        /// <summary>
        /// Runs one get-info exchange. On success it stores the product number, serial number,
        /// hardware version and software version from the reply. It returns busy when the device is
        /// still working, so invokeProcedure calls it again and the next call polls with an
        /// S-frame.
        /// </summary>
        private InvokeProcedure.enumRetVal _getInfo(List<Object> args)
        {
            if (_disconnected) return InvokeProcedure.enumRetVal.disconnected;

            // A new request advances SeqNo modulo 8 and appends the get-info elementary procedure.
            // The busy branch only polls for the pending answer with the same SeqNo and AckNo.
            if (!_busy)
            {
                this._seqNo = (byte)((_seqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                AISGComm.aisgMsgOutAddEp(AISGComm.EP_GET_INFO, this.AISGVersion);
            }
            else
            {
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
            }
            AISGComm.msg_out.address = this.Address;
            AISGComm.msg_out.seqNo = this._seqNo;
            AISGComm.msg_out.ackNo = this._ackNo;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            // Procedures wait 500 ms for a reply, whereas the link-level frames wait 150 ms.
            AISGComm.SendMsgWithTimeOut(500);
            // With no reply or a garbled one, nothing is changed and the method ends at
            // invalid_response.
            if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    int result = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.DECODE_MSG_IN_RESULT.NOERROR))
                    {
                        // Counts accepted device I-frames modulo 8. For example, 7 wraps to 0.
                        this.AckNo = (byte)((this.AckNo + 1) & 7);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        //accept
                        if (AISGComm.msg_in.payload.Length != 0)
                        {
                            // A first payload byte of 0 is treated as success, followed by fields
                            // that each carry a length byte.
                            if (AISGComm.msg_in.payload[0] == 0)
                            {
                                int i = 1, tlv_cnt = 0;
                                // Each field is a length byte followed by that many bytes, so i
                                // jumps by length+1. Example: payload 0,3,a,b,c,2,d,e gives i = 1,
                                // then 5, then 8, so tlv_cnt is 2. Counting stops at
                                // EP_GET_INFO_FN_COUNT or once i reaches the payload end.
                                for (tlv_cnt = 0; ((AISGComm.msg_in.payload.Length > i) && (tlv_cnt < AISGComm.EP_GET_INFO_FN_COUNT)); tlv_cnt++) //count the number of parameters returned
                                    i += AISGComm.msg_in.payload[i] + 1;
                                // With fewer than four fields, the frame has already been
                                // acknowledged (AckNo advanced, Busy cleared), but the method
                                // falls through to invalid_response.
                                if (tlv_cnt >= 4)
                                {
                                    // Walks the fields again from the first one, in the fixed
                                    // order product number, serial, hardware, software. Any
                                    // further fields are ignored.
                                    i = 1;
                                    //product_nr
                                    this.ProdNr = Utils.bytesToString(AISGComm.msg_in.payload, i + 1, AISGComm.msg_in.payload[i]);
                                    i += (AISGComm.msg_in.payload[i] + 1);
                                    //serial-nr
                                    this.SerialNr = Utils.bytesToString(AISGComm.msg_in.payload, i + 1, AISGComm.msg_in.payload[i]);
                                    i += (AISGComm.msg_in.payload[i] + 1);
                                    //hw-ver
                                    this.HwVer = Utils.bytesToString(AISGComm.msg_in.payload, i + 1, AISGComm.msg_in.payload[i]);
                                    i += (AISGComm.msg_in.payload[i] + 1);
                                    //sw-ver
                                    this.SwVer = Utils.bytesToString(AISGComm.msg_in.payload, i + 1, AISGComm.msg_in.payload[i]);
                                    return InvokeProcedure.enumRetVal.no_error;
                                }
                            }
                            else if (AISGComm.msg_in.payload[0] == AISGComm.EP_REJECT_INFO_TAG)
                            {
                                // The rejection tag gives fail_retcode. AckNo was still advanced,
                                // because the frame itself was received.
                                return InvokeProcedure.enumRetVal.fail_retcode;
                            }
                        }
                    }
                    // The device took the request but has not finished. The frame still counts for
                    // AckNo, and Busy makes the next call send an S-frame poll.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.DECODE_MSG_IN_RESULT.ALREADY_IN_PROGRESS))
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 7);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame)
                {
                    // An S-frame whose ackNo is SeqNo+1 confirms the last request without data
                    // yet. Example: SeqNo 2 with device ackNo 3 gives busy. Any other ackNo ends
                    // at invalid_response.
                    if ((this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
                    {
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
            }


            // Reached on no reply, on a garbled reply, or on any reply shape not handled above.
            return InvokeProcedure.enumRetVal.invalid_response;
        }

        /// <summary>
        /// Creates the delegate once and returns the same instance on every read.
        /// </summary>
        public InvokeProcedureDelegate InvokeGetInfo
        {
            get
            {
                if (_invokeGetInfo == null)
                {
                    _invokeGetInfo = new InvokeProcedureDelegate(_getInfo);
                }
                return _invokeGetInfo;
            }
        }

        private InvokeProcedureDelegate _invokeAlarmSubscribe = null;
        /// <summary>
        /// Same exchange pattern as _getInfo, but with the alarm-subscribe elementary procedure. It
        /// also marks the device Disconnected when the reply is a DISC frame.
        /// </summary>
        private InvokeProcedure.enumRetVal _alarmSubscribe(List<Object> args)
        {
            if (_disconnected) return InvokeProcedure.enumRetVal.disconnected;

            if (!_busy)
            {
                this._seqNo = (byte)((_seqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                AISGComm.aisgMsgOutAddEp(AISGComm.EP_ALARM_SUBSCRIBE, this.AISGVersion);
            }
            else
            {
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
            }
            AISGComm.msg_out.address = this.Address;
            AISGComm.msg_out.seqNo = this._seqNo;
            AISGComm.msg_out.ackNo = this._ackNo;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(500);
            if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    int result = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.DECODE_MSG_IN_RESULT.NOERROR))
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 7);
                        this.Busy = false;
                        this.PollStopWatch.Restart();
                        //accept
                        if (AISGComm.msg_in.payload.Length != 0)
                        {
                            // Only the first payload byte is checked, against the accepted and
                            // unsupported-or-invalid codes. Any other value ends at
                            // invalid_response after AckNo has advanced.
                            if (AISGComm.msg_in.payload[0] == AISGComm.MESSAGE_ACCEPTED)
                            {
                                return InvokeProcedure.enumRetVal.no_error;
                            }
                            else if (AISGComm.msg_in.payload[0] == AISGComm.MESSAGE_UNSUPPORTED_OR_INVALID)
                            {
                                return InvokeProcedure.enumRetVal.fail_retcode;
                            }
                        }
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.DECODE_MSG_IN_RESULT.ALREADY_IN_PROGRESS))
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 7);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame)
                    {
                        if ((this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
                        {
                            this.Busy = true;
                            return InvokeProcedure.enumRetVal.busy;
                        }
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
                    {
                        // Once this is set, every later procedure returns disconnected until SNRM
                        // clears the flag.
                        this.Disconnected = true;
                        return InvokeProcedure.enumRetVal.disconnected;
                    }
                }
            }


            return InvokeProcedure.enumRetVal.invalid_response;
        }

        public InvokeProcedureDelegate InvokeAlarmSubscribe
        {
            get
            {
                if (_invokeAlarmSubscribe == null)
                {
                    _invokeAlarmSubscribe = new InvokeProcedureDelegate(_alarmSubscribe);
                }
                return _invokeAlarmSubscribe;
            }
        }

        private InvokeProcedureDelegate _invokeUnlockFactoryMode = null;
        /// <summary>
        /// Sends the unlock elementary procedure, always tagged AISG 2.0 whatever AISGVersion
        /// holds. The request carries the bytes of UNLOCK_FACTORY_CC followed by a 0x40 octet. The
        /// reply must be exactly four bytes, and its first two bytes must match either code. Both
        /// constants must convert to at least two bytes, since [0] and [1] are read.
        /// </summary>
        private InvokeProcedure.enumRetVal _unlockFactoryMode(List<Object> args)
        {
            // Both codes are converted before the disconnected check, so they are built even when
            // nothing is sent.
            byte[] cc = Utils.stringToBytes(AISGComm.UNLOCK_FACTORY_CC);
            byte[] cc_encoder = Utils.stringToBytes(AISGComm.UNLOCK_FACTORY_CC_ENCODER);



            if (_disconnected) return InvokeProcedure.enumRetVal.disconnected;

            if (!_busy)
            {
                // Uses the property rather than the field, which has the same effect as the other
                // procedures.
                this.SeqNo = (byte)((SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                AISGComm.aisgMsgOutAddEp(AISGComm.EP_UNLOCKFM, enumAISGVersion.enumAISG20);
                for (int i = 0; i < cc.Length; i++)
                {
                    AISGComm.aisgMsgOutAddOctet(cc[i], 0);
                }
                AISGComm.aisgMsgOutAddOctet(0x40, 0);
            }
            else
            {
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
            }
            AISGComm.msg_out.address = this.Address;
            AISGComm.msg_out.seqNo = this._seqNo;
            AISGComm.msg_out.ackNo = this._ackNo;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(500);
            if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    int result = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.DECODE_MSG_IN_RESULT.NOERROR))
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 7);
                        this.Busy = false;

                        this.PollStopWatch.Restart();

                        //accept

                        if (AISGComm.msg_in.payload.Length != 4)
                        {
                            // Any other reply length is rejected, even though the frame has
                            // already been acknowledged.
                            return InvokeProcedure.enumRetVal.invalid_response;
                        }
                        if (((AISGComm.msg_in.payload[0] == cc[0]) && (AISGComm.msg_in.payload[1] == cc[1])) || ((AISGComm.msg_in.payload[0] == cc_encoder[0]) && (AISGComm.msg_in.payload[1] == cc_encoder[1])))
                        {
                            // The fourth byte carries the result: 0 means no_error and the
                            // unsupported code means fail_retcode. Any other value falls through
                            // to invalid_response.
                            if (AISGComm.msg_in.payload[3] == 0)
                            {
                                return InvokeProcedure.enumRetVal.no_error;
                            }
                            else if (AISGComm.msg_in.payload[3] == AISGComm.MESSAGE_UNSUPPORTED_OR_INVALID)
                            {
                                return InvokeProcedure.enumRetVal.fail_retcode;
                            }
                        }
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.DECODE_MSG_IN_RESULT.ALREADY_IN_PROGRESS))
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 7);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame)
                    {
                        if ((this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
                        {
                            this.Busy = true;
                            return InvokeProcedure.enumRetVal.busy;
                        }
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

        public InvokeProcedureDelegate InvokeUnlockFactoryMode
        {
            get
            {
                if (_invokeUnlockFactoryMode == null)
                {
                    _invokeUnlockFactoryMode = new InvokeProcedureDelegate(_unlockFactoryMode);
                }
                return _invokeUnlockFactoryMode;
            }
        }

        private InvokeProcedureDelegate _invokeEnableDevice = null;
        /// <summary>
        /// Same exchange pattern as _getInfo, but with the enable elementary procedure and a 200 ms
        /// reply timeout. It checks only the first payload byte, and it also handles DISC replies.
        /// </summary>
        private InvokeProcedure.enumRetVal _enableDevice(List<Object> args)
        {
            if (_disconnected) return InvokeProcedure.enumRetVal.disconnected;

            if (!_busy)
            {
                this._seqNo = (byte)((_seqNo + 1) & 7);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
                AISGComm.aisgMsgOutAddEp(AISGComm.EP_ENABLE_DEV, this.AISGVersion);
            }
            else
            {
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
            }
            AISGComm.msg_out.address = this.Address;
            AISGComm.msg_out.seqNo = this._seqNo;
            AISGComm.msg_out.ackNo = this._ackNo;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut(200);
            if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
                {
                    int result = AISGComm.decodeMsgIn(this);
                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.DECODE_MSG_IN_RESULT.NOERROR))
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 7);
                        this.Busy = false;

                        this.PollStopWatch.Restart();

                        //accept
                        if (AISGComm.msg_in.payload.Length != 0)
                        {
                            // A first byte of 0 is treated as success. The rejection tag gives
                            // fail_retcode.
                            if (AISGComm.msg_in.payload[0] == 0)
                            {
                                return InvokeProcedure.enumRetVal.no_error;
                            }
                            else if (AISGComm.msg_in.payload[0] == AISGComm.EP_REJECT_INFO_TAG)
                            {
                                return InvokeProcedure.enumRetVal.fail_retcode;
                            }
                        }
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.DECODE_MSG_IN_RESULT.ALREADY_IN_PROGRESS))
                    {
                        this.AckNo = (byte)((this.AckNo + 1) & 7);
                        this.Busy = true;
                        return InvokeProcedure.enumRetVal.busy;
                    }
                }
                else
                {
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame)
                    {
                        if ((this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
                        {
                            this.Busy = true;
                            return InvokeProcedure.enumRetVal.busy;
                        }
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

        public InvokeProcedureDelegate InvokeEnableDevice
        {
            get
            {
                if (_invokeEnableDevice == null)
                {
                    _invokeEnableDevice = new InvokeProcedureDelegate(_enableDevice);
                }
                return _invokeEnableDevice;
            }
        }

        /// <summary>
        /// Calls proc repeatedly with a 100 ms pause between calls. It loops only while the result
        /// is busy, or no_error with Busy still set. Any other result ends the loop at once.
        /// Example: with timeout_msec 1000 and a device that stays busy, the loop stops once at
        /// least 1000 ms have elapsed and returns response_timeout.
        /// </summary>
        public InvokeProcedure.enumRetVal invokeProcedure(InvokeProcedureDelegate proc, Int64 timeout_msec, List<Object> args)
        {
            InvokeProcedure.enumRetVal ret;

            PollStopwatchTimer sw = new PollStopwatchTimer();

            sw.Start();

            Int64 t_elasped = 0;
            do
            {
                ret = proc.Invoke(args);
                if ((ret != InvokeProcedure.enumRetVal.no_error) || (this.Busy == false))
                    if (ret != InvokeProcedure.enumRetVal.busy)
                        break;
				// Elapsed time is sampled only after a result that continues the loop. On a break,
				// t_elasped keeps the previous value, which was below the limit, so a final
				// non-busy result is never replaced.
				t_elasped = sw.ElapsedMilliseconds;
                Utils.sleep(100);
            } while (t_elasped < timeout_msec);

            // The test is strictly greater than. If the elapsed time equals timeout_msec exactly,
            // the last busy result is returned as it is.
            if (t_elasped > timeout_msec)
            {
                ret = InvokeProcedure.enumRetVal.response_timeout;
            }
            // Any result other than no_error, including fail_retcode and disconnected, marks the
            // device as not responding.
            this.NotResponding = (ret != InvokeProcedure.enumRetVal.no_error) ? true : false;
            return ret;
        }
    }
}
