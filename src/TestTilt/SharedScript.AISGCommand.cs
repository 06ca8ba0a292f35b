/*
 * Runs one AISG elementary procedure (EP) against a device under test and folds the outcome into a
 * test result. SendAISGCommand finds the DUT and an optional subunit from the script arguments,
 * then calls SendAISGCommandScript repeatedly. Each call either builds a new information frame,
 * when the device is not busy, or sends a supervisory poll, when it is; it then parses the reply
 * into device, DUT and subunit fields. The Device's Busy flag, sequence and ack numbers, together
 * with the shared msg_out and msg_in buffers and the reply flags, carry state from one call to the
 * next, so each poll depends on the one before it. Small helpers choose timeouts and decide
 * whether an EP carries a subunit number or a field number; getInfo is a script entry point for
 * the get-info EP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Swap_Configuration.AISG;
using static Swap_Configuration.AISG.AISGComm;

namespace Swap_Configuration.TestTilt
{
    public partial class SharedScript
    {
        /// <summary>
        /// This is the shared method call in execution of AISG EP.
        /// Logic:
        /// 1. Send command to device
        /// 2. Poll device's status while it is busy, until the EP's action complete timeout elapses.
        ///    When timed out, a control unit busy error is reported.
        /// 3. Return the result otherwise
        ///
        /// Special case: if command failed, polling stops immediately.
        /// </summary>
        public static Global.TestResult SendAISGCommand(ShareScriptArgs scriptArgs, byte ep)
        {
            // The result starts as Pass, and every later failure is merged into this one object.
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Device testDevice = null;
            DUT dut = null;
            Subunit subunitundertest = null;
            long time;
            // This is the whole polling budget in milliseconds, not the wait for a single reply:
            // 2000 for most EPs, 4000 for EP 96, and 600000 for the long-running EPs listed in
            // ActionCompleteTimeOut.
            long timeout = ActionCompleteTimeOut(ep);

            // testPrerequisites fills testDevice through the ref parameter. Its result is merged
            // first, so a failed prerequisite turns the status away from Pass and the send loop
            // below is skipped.
            result.AddResult(testPrerequisites(ref testDevice, scriptArgs.DeviceID));

            // Linear search by DeviceID where the first match wins; dut stays null when no DUT
            // matches.
            foreach (DUT d in scriptArgs.system.DUTs)
            {
                if (d.Information.DeviceID == scriptArgs.DeviceID)
                {
                    dut = d;
                    break;
                }
            }
            // The subunit is looked up only when one is named and the DUT was found.
            if (dut != null && !string.IsNullOrEmpty(scriptArgs.SubunitNr))
            {
                // The first subunit whose SubunitNr string matches exactly is used, and
                // subunitundertest stays null otherwise.
                foreach (Subunit s in dut.Subunits)
                {
                    if (s.Information.SubunitNr == scriptArgs.SubunitNr)
                    {
                        subunitundertest = s;
                        break;
                    }
                }
            }

            // When a prerequisite failed, nothing is sent and the failed result is only copied
            // into scriptArgs.Result.
            if (result.status == Global.TestResult.enumTestStatus.Pass)
            {
                //call SendAISGCommandScript method until poll stop watch isn't exceed timeout
                stopwatch = new PollStopwatchTimer();
                // stopwatch is not declared in this method, so it is state shared beyond this
                // call, and a new timer replaces it on each command.
                stopwatch.Start();
                time = 0;
                try
                {
                    Global.TestResult ret;
                    string rx = string.Empty;//unused
                    do
                    {
                        // The first pass sends the EP as a new I-frame. If the device answers with
                        // an acknowledgement, the script sets Busy, and later passes send S-frame
                        // polls with the same sequence number. Rx only collects hex text here.
                        ret = SendAISGCommandScript(testDevice, dut, subunitundertest, ep, ref rx, false);
                        // Busy is cleared only when a successful I-frame reply is decoded. It is
                        // set when an acknowledgement or a busy/wrong frame arrives, so the loop
                        // ends on completion, on a Fail, or when the time runs out.
                        if (ret.status == Global.TestResult.enumTestStatus.Fail || !testDevice.Busy)
                            break;
                        // This is a 50 ms pause between polls, and the elapsed time is read after
                        // it. With the default 2000 ms budget that allows at most about 40 polls,
                        // and fewer because each send also waits for its own reply.
                        Utils.sleep(50);
                        time = stopwatch.ElapsedMilliseconds;
                    } while (time < timeout);

                    // Once the budget is spent, the last poll's result is discarded and replaced
                    // by the busy error.
                    if (time > timeout)
                        ret = CSLog.Output.LogTest.Error("Control unit busy: Device timed out.");

                    // A passing ret is merged only when it carries text in results, as the
                    // Configure EPs do. A bare Pass leaves result untouched.
                    if (ret.status == Global.TestResult.enumTestStatus.Fail || !string.IsNullOrEmpty(ret.results))
                        result.UpdateResult(ret);
                }
                catch (Exception ex)
                {
                    // Exceptions thrown while sending, or while reading testDevice, dut or the
                    // subunit, are turned into a logged error instead of propagating.
                    result.UpdateResult(CSLog.Output.LogTest.Error(ex.Message));
                }
            }
            // The outcome is both merged into the script's shared result and returned to the
            // caller.
            scriptArgs.Result.UpdateResult(result);
            return result;
        }

        /// <summary>
        /// Performs one send-and-receive round for an EP and returns Pass unless a reply check
        /// fails. Rx is appended to, not reset, so it accumulates across calls. When Multi is true,
        /// the built frame is saved on the subunit and restored on later polls for that subunit.
        /// </summary>
        public static Global.TestResult SendAISGCommandScript(Device device, DUT dut, Subunit subunitundertest, byte Command, ref string rx, bool Multi = false)
        {
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            // Disconnected is set when a disconnect frame is received further down. From then on
            // every call fails here without sending anything.
            if (device.Disconnected)
            {
                result.UpdateResult(CSLog.Output.LogTest.Error("Communication to device is lost. Please check the tester connection. Exit testing"));
                return result;
            }
            // countFrom is the payload index of the EP return code. It is 0 normally and 1 when an
            // MRET command's reply starts with the subunit number; for example, an MRET Apply Tilt
            // reply is read as [subunit, return code, two tilt bytes].
            int countFrom = 0;

            // test if we need to send new message
            if (!device.Busy)
            {
                //making new EP call
                device.SeqNo = (byte)((device.SeqNo + 1) & 0x7);
                // The sequence number was just advanced modulo 8, so 7 wraps to 0, because a new
                // information frame needs a fresh 3-bit number.
                msg_out.frameType = AISGComm.enumFrameType.I_Frame; //information

                // Append the EP
                aisgMsgOutAddEp(Command, device.AISGVersion);

                //In MRET, need subunit nr for these commands
                if (CommandNeedSubunitNr(Command))
                {
                    // The subunit octet is written only for MRET devices. A SubunitNr such as "U2"
                    // has its "U" removed and becomes byte 2; Convert.ToInt16 throws if what
                    // remains is not numeric.
                    if (device.DeviceType == enumDeviceType.enumMRETDevice)
                    {
                        countFrom++;
                        aisgMsgOutAddOctet((byte)Convert.ToInt16(subunitundertest.Information.SubunitNr.Replace("U", "")), 0);
                    }
                }

                //append field number if its ep 0x0e, 0x0f, 0x83, 0x84
                if (IsSetAndGetDeviceDataCommand(Command))
                {
                    // The four set/get data field EPs carry the target field number right after
                    // the subunit octet, or right after the EP when there is no subunit octet.
                    aisgMsgOutAddOctet((byte)subunitundertest.TargetFieldNo, 0);
                }
                
                // bytes to write
                if (dut.DeliveryParam != null)
                {
                    // DeliveryParam supplies the data bytes that follow. It is cleared after the
                    // send, so it is used for one frame only.
                    for (int i = 0; i < dut.DeliveryParam.Length; i++)
                        aisgMsgOutAddOctet(dut.DeliveryParam[i], 0);
                }

                //Backup the container if multi-commands is existed
                if (Multi)
                    subunitundertest.Msg_Out = msg_out;
            }
            else //since handling new message in EP tuning or reading, no need to dump it again.
            {
                // A poll builds no new payload, but countFrom must move exactly as in the
                // new-frame branch so the reply is parsed at the same offsets.
                if (device.DeviceType == enumDeviceType.enumMRETDevice && CommandNeedSubunitNr(Command))
                {
                    countFrom++;
                }
                //restore the container if multi-commands
                if (Multi)
                    msg_out = subunitundertest.Msg_Out;
                // The frame becomes a supervisory poll that reuses whatever msg_out still holds,
                // restored from the subunit when Multi is set.
                msg_out.frameType = AISGComm.enumFrameType.S_Frame; //Supervisory
            }
            // Address, sequence and ack numbers are refreshed on both branches, and the poll/final
            // bit is set on every frame sent here.
            msg_out.address = device.Address;
            msg_out.seqNo = device.SeqNo;
            msg_out.ackNo = device.AckNo;
            msg_out.pf = 1;
            // The parameters are replaced with a fresh Identifier before every send.
            msg_out.parameters = new Identifier();

            // The wait for a reply is 1200 ms for EP 0x60 and 500 ms otherwise. The reply is then
            // read from the shared msg_in and the aisg_no_reply and messageGarbled flags.
            SendMsgWithTimeOut(GetCommandResponseTimeOut(Command));

            // The data bytes are cleared whatever the reply was, so a retry or poll never sends
            // them again, and the next command must set them anew.
            dut.DeliveryParam = null;
            if (!aisg_no_reply && !messageGarbled)
            {
                // Each payload byte is added to rx as uppercase hex on its own line.
                for (int i = 0; i < msg_in.payload.Length; i++)
                {
                    string res = Utils.GetHexString(msg_in.payload[i]);
                    rx += res.ToUpper() + "\r\n";
                }

                // An I-frame carries the device's EP response, while S-frames and disconnect
                // frames are handled after this block.
                if (msg_in.frameType == AISGComm.enumFrameType.I_Frame) //if we have new message from device
                {
                    int decodeResult = decodeMsgIn(device); //process the new msg to device object. decodeResult is to check for any sequence error.
                    // For a busy or wrong frame, the frame is acknowledged by advancing AckNo
                    // modulo 8 and Busy is set. The method returns Pass, so SendAISGCommand keeps
                    // polling.
                    if (CheckErrorInDecodeMsgInResult(decodeResult, decodeMsgInBusy))//no need to update ack since its already update during error checking
                    {
                        CSLog.Output.LogTest.Warning("Wrong frame Received, request frame again.");
                        device.AckNo = (byte)((device.AckNo + 1) & 0x7);
                        device.Busy = true;
                        return result;
                    }
                    if (CheckErrorInDecodeMsgInResult(decodeResult, decodeMsgInSuccess))
                    {
                        // On a successful decode, the frame is acknowledged and Busy is cleared,
                        // which ends the caller's loop. The device's own poll stopwatch is also
                        // restarted.
                        device.AckNo = (byte)((device.AckNo + 1) & 0x7);
                        device.Busy = false;
                        device.PollStopWatch.Restart();

                        // An empty payload has no return code to read, so the round fails before
                        // any indexing.
                        if (msg_in.payload.Length < 1)
                        {
                            result.UpdateResult(CSLog.Output.LogTest.Error("No error code from device, exit loop"));
                            return result;
                        }

                        // The check runs for every device type whenever the EP is in the subunit
                        // list, while countFrom is advanced only for MRET devices. The reply's
                        // first byte must equal the numeric part of SubunitNr.
                        if (CommandNeedSubunitNr(Command))
                        {
                            if (msg_in.payload[0] != (byte)Convert.ToInt16(subunitundertest.Information.SubunitNr.Replace("U", ""))) //Added subunitnr check
                            {
                                result.UpdateResult(CSLog.Output.LogTest.Error("Subunit Number is wrong"));
                                return result;
                            }
                        }

                        //we parse the EP response.

                        string reportSuccess = string.Empty;
                        // A return code of 0 at countFrom means success and leads to EP-specific
                        // parsing; any other code goes to the failure handling below.
                        if (msg_in.payload[countFrom] == 0) //EP meet success
                        {
                            byte[] value = null;
                            int i = 0;
                            try
                            {
                                switch (Command)
                                {
                                    case 0x05: //RCU EUI
                                        // This reply is the return code followed by four
                                        // length-prefixed strings: product number, serial number,
                                        // HW version and SW version. Index i points at a length
                                        // byte, the text starts at i+1, and i += length+1 moves to
                                        // the next prefix. For example, [0, 3, 'A','B','C', 2,
                                        // ...] gives "ABC" from indices 2 to 4, and the next
                                        // length is at index 5.
                                        i = 1;

                                        string prodnr = Utils.bytesToString(msg_in.payload, i + 1, msg_in.payload[i]);
                                        device.ProdNr = prodnr;
                                        dut.Information.ProductType = prodnr;
                                        reportSuccess += "Product Number: " + dut.Information.ProductType + "\r\n";

                                        i += msg_in.payload[i] + 1;
                                        string serNr = Utils.bytesToString(msg_in.payload, i + 1, msg_in.payload[i]);
                                        device.SerialNr = serNr;
                                        dut.Information.SerialNumber = serNr;
                                        reportSuccess += "Serial Number: " + dut.Information.SerialNumber + "\r\n";

                                        i += msg_in.payload[i] + 1;
                                        string hwver = Utils.bytesToString(msg_in.payload, i + 1, msg_in.payload[i]);
                                        device.HwVer = hwver;
                                        dut.Information.HW = hwver;
                                        reportSuccess += "HW Version: " + dut.Information.HW + "\r\n";

                                        i += msg_in.payload[i] + 1;
                                        string swver = Utils.bytesToString(msg_in.payload, i + 1, msg_in.payload[i]);
                                        dut.Information.SW = swver;
                                        device.SwVer = swver;
                                        reportSuccess += "SW Version: " + dut.Information.SW + "\r\n";
                                        break;
                                    case 0x34: //SRET Apply Tilt
                                    case 0x82: //MRET Apply Tilt
                                        // The pre-increments read the two bytes after the return
                                        // code: indices 1 and 2 for an SRET, and 2 and 3 for an
                                        // MRET where countFrom starts at 1. A successful tilt
                                        // reply also marks the subunit as calibrated.
                                        value = new byte[] { msg_in.payload[++countFrom], msg_in.payload[++countFrom] };
                                        subunitundertest.Information.CurrentTilt = ConvertBytesToUInt(value);
                                        subunitundertest.Information.Calibrated = true;
                                        reportSuccess += "Current Tilt: " + subunitundertest.Information.CurrentTilt.ToString() + "\r\n";
                                        break;
                                    case 0x0F: //SRET Get Data Fields
                                    case 0x84: //MRET Get Data Fields
                                        Fields field;
                                        if (Command == 0x84)
                                        {
                                            // MRET subunits are indexed by their number minus one,
                                            // so "U1" reads Subunits[0]. An SRET always uses its
                                            // first subunit. A field not yet known is created with
                                            // the target number.
                                            field = ((MRETDevice)device).Subunits[Convert.ToInt16(subunitundertest.Information.SubunitNr.Replace("U", "")) - 1].getField(subunitundertest.TargetFieldNo);
                                        }
                                        else
                                        {
                                            field = ((SRETDevice)device).Subunits[0].getField(subunitundertest.TargetFieldNo);
                                        }
                                        if (field == null)
                                        {
                                            field = new Fields();
                                            field.FieldNo = subunitundertest.TargetFieldNo;
                                        }

                                        // AISG 1.1 replies echo the field number after the return
                                        // code. When it matches, it is skipped; when it does not,
                                        // a note is added and parsing goes on at the same offset.
                                        if (device.AISGVersion == enumAISGVersion.enumAISG11) //Only for AISG V1.1
                                        {
                                            if (msg_in.payload[countFrom + 1] == (byte)field.FieldNo)
                                            {
                                                countFrom++;
                                            }
                                            else
                                                reportSuccess += "Field No doesnt match";
                                        }

                                        value = msg_in.payload;
                                        // Raw data starts one byte past the return code, or past
                                        // the echoed field number, and runs to the end of the
                                        // payload. For example, with no echo, countFrom becomes 1
                                        // and Length-1 bytes are copied from index 1.
                                        countFrom = countFrom + 1;
                                        field.CopyRawValue(value, countFrom, msg_in.payload.Length - countFrom);

                                        Global.TestResult res = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                                        // The expected payload length is the field's defined
                                        // length plus the data offset. For example, a 2-byte field
                                        // at offset 1 needs a 3-byte payload.
                                        int fieldLen = Fields.getFieldLength(subunitundertest.TargetFieldNo, device.AISGVersion) + countFrom;
                                        if (msg_in.payload.Length != fieldLen)
                                        {
                                            // Both branches mark res as Fail and differ only in
                                            // the note added. res is local and only gates the
                                            // decoding below.
                                            if (field.IsFieldValueNull() && field.IsASCIIField())
                                            {
                                                reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + " length = returned length is \r\n";
                                                res = new Global.TestResult(Global.TestResult.enumTestStatus.Fail);
                                            }
                                            else
                                            {
                                                reportSuccess += "Expected " + Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + " length = returned length is \r\n";
                                                res = new Global.TestResult(Global.TestResult.enumTestStatus.Fail);
                                            }
                                        }
                                        if (res.status == Global.TestResult.enumTestStatus.Pass)
                                        {
                                            // Each recognised field is decoded into the subunit's
                                            // information. Antenna model and serial are also
                                            // copied to the device, while gain and installer ID
                                            // are recognised but not stored.
                                            switch (field.FieldNo)
                                            {
                                                case Fields.enumFieldNo.enumAntennaBeamWidth:
                                                    subunitundertest.Information.AntennaBeamWidth = field.ConverBeamWidthToString().ToString();
                                                    reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + ": " + subunitundertest.Information.AntennaBeamWidth + "\r\n";
                                                    break;
                                                case Fields.enumFieldNo.enumAntennaBearing:
                                                    subunitundertest.Information.AntennaBearing = field.ConvertRawValueToInt();
                                                    reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + ": " + subunitundertest.Information.AntennaBearing.ToString() + "\r\n";
                                                    break;
                                                case Fields.enumFieldNo.enumAntennaFreqBands3:
                                                    subunitundertest.Information.AntennaFreqBands3 = field.ConvertRawValueToInt().ToString();
                                                    reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + ": " + subunitundertest.Information.AntennaFreqBands3 + "\r\n";
                                                    break;
                                                case Fields.enumFieldNo.enumAntennaModel:
                                                    subunitundertest.Information.AntennaModel = field.ConvertRawValueTostring();
                                                    device.AntModel = subunitundertest.Information.AntennaModel;
                                                    reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + ": " + subunitundertest.Information.AntennaModel + "\r\n";
                                                    break;
                                                case Fields.enumFieldNo.enumAntennaSerial:
                                                    subunitundertest.Information.AntennaSerial = field.ConvertRawValueTostring();
                                                    device.AntSerial = subunitundertest.Information.AntennaSerial;
                                                    reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + ": " + subunitundertest.Information.AntennaSerial + "\r\n";
                                                    break;
                                                case Fields.enumFieldNo.enumBaseStationID:
                                                    subunitundertest.Information.BaseStationID = field.ConvertRawValueTostring();
                                                    reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + ": " + subunitundertest.Information.BaseStationID + "\r\n";
                                                    break;
                                                case Fields.enumFieldNo.enumInstallDate:
                                                    subunitundertest.Information.InstallDate = field.ConvertRawValueTostring();
                                                    reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + ": " + subunitundertest.Information.InstallDate + "\r\n";
                                                    break;
                                                case Fields.enumFieldNo.enumMaxSupportedTilt:
                                                    subunitundertest.Information.MaxTilt = field.ConvertRawValueToUInt();
                                                    reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + ": " + subunitundertest.Information.MaxTilt.ToString() + "\r\n";
                                                    break;
                                                case Fields.enumFieldNo.enumMechTilt:
                                                    subunitundertest.Information.MechTilt = field.ConvertRawValueToInt();
                                                    reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + ": " + subunitundertest.Information.MechTilt.ToString() + "\r\n";
                                                    break;
                                                case Fields.enumFieldNo.enumMinSupportedTilt:
                                                    subunitundertest.Information.MinTilt = field.ConvertRawValueToUInt();
                                                    reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + ": " + subunitundertest.Information.MinTilt.ToString() + "\r\n";
                                                    break;
                                                case Fields.enumFieldNo.enumSectorID:
                                                    subunitundertest.Information.SectorID = field.ConvertRawValueTostring();
                                                    reportSuccess += Fields.ConvertFieldNoToString(subunitundertest.TargetFieldNo) + ": " + subunitundertest.Information.SectorID + "\r\n";
                                                    break;
                                                case Fields.enumFieldNo.enumAntennaGain:
                                                    break;
                                                case Fields.enumFieldNo.enumInstallerID:
                                                    break;
                                            }
                                        }
                                        break;
                                    case 0x04: //Configure RCU
                                    case 0x87: // Configure MRET
                                        // Bytes after the return code are extra return codes, each
                                        // turned into text with the device's product number. Codes
                                        // 14 and 15 clear the subunit's Calibrated flag.
                                        if (msg_in.payload.Length > countFrom + 1)
                                        {
                                            string error_str = string.Empty;
                                            for (int j = countFrom + 1; j < msg_in.payload.Length; j++)
                                            {
                                                error_str += RETCODE.ConvertToString(msg_in.payload[j], device.ProdNr);
                                                if (msg_in.payload[j] == 14 || msg_in.payload[j] == 15)
                                                {
                                                    subunitundertest.Information.Calibrated = false;
                                                }
                                            }
                                            reportSuccess += error_str + "\r\n";
                                        }
                                        else
                                            reportSuccess += "No error code\r\n";
                                        // This text in results is what lets SendAISGCommand merge
                                        // an otherwise passing reply.
                                        result.results += reportSuccess;
                                        break;
                                    case 0x06: //RCU Coarse Tilt
                                    case 0x86: //MRET Coarse Tilt
                                        // These EPs only note the outcome and change no stored
                                        // state.
                                        reportSuccess += "Coarse Tilt Cleared";
                                        break;
                                    case 0x31: //SRET SetPara
                                    case 0x80: //MRET SetPara
                                        reportSuccess += "Factory data set";
                                        // A successful SetPara marks the subunit as calibrated,
                                        // like a successful tilt.
                                        subunitundertest.Information.Calibrated = true;
                                        break;
                                    default:
                                        reportSuccess += "Factory data set";
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Parse errors, such as reading past the end of a short payload,
                                // become a Fail carrying the message instead of escaping the
                                // method.
                                reportSuccess += "Error Parsing EP reply: " + ex.Message;
                                CSLog.Output.WriteLine("Error Parsing EP reply: " + ex.Message);
                                result.UpdateResult(new Global.TestResult(Global.TestResult.enumTestStatus.Fail, "Error Parsing EP reply: " + ex.Message));
                            }
                        }
                        else
                        {
                            // Return code 11 is followed by further codes. Each one must be valid
                            // for this EP: the first invalid one logs an error and stops the scan,
                            // and valid ones are logged and 14 or 15 clear Calibrated.
                            if (msg_in.payload[countFrom] == 11)
                            {
                                for (int j = countFrom+1; j < msg_in.payload.Length; j++)
                                {
                                    if (!RETCODE.FAIL_Retcode.validFailRetCodeWithProcedure(msg_in.payload[j], Command))
                                    {
                                        result.UpdateResult(CSLog.Output.LogTest.Error("Unexpected section in retcode: " + Utils.GetHexString(msg_in.payload[j])));
                                        break;
                                    }
                                    else
                                    {
                                        result.UpdateResult(CSLog.Output.LogTest.Error(RETCODE.ConvertToString(msg_in.payload[j], device.ProdNr)));
                                        if (msg_in.payload[j] == 14 || msg_in.payload[j] == 15)
                                            subunitundertest.Information.Calibrated = false;
                                    }
                                }
                                return result;
                            }
                            else if (countFrom > 0)
                            {
                                // With a subunit prefix, the byte just before the return-code
                                // position is checked for 11 as well, and the codes are scanned
                                // from countFrom itself.
                                if (msg_in.payload[countFrom - 1] == 11)
                                {
                                    for (int j = countFrom; j < msg_in.payload.Length; j++)
                                    {
                                        if (!RETCODE.FAIL_Retcode.validFailRetCodeWithProcedure(msg_in.payload[j], Command))
                                        {
                                            result.UpdateResult(CSLog.Output.LogTest.Error("Unexpected section in retcode: " + Utils.GetHexString(msg_in.payload[j])));
                                            break;
                                        }
                                        else
                                        {
                                            result.UpdateResult(CSLog.Output.LogTest.Error(RETCODE.ConvertToString(msg_in.payload[j], device.ProdNr)));
                                            if (msg_in.payload[j] == 14 || msg_in.payload[j] == 15)
                                                subunitundertest.Information.Calibrated = false;
                                        }
                                    }
                                    return result;
                                }  
                            }
                            // Any other return code is a failure in itself.
                            result.UpdateResult(CSLog.Output.LogTest.Error(RETCODE.ConvertToString(msg_in.payload[countFrom], device.ProdNr)));
                        }
                    }
                    // These decode flags are checked separately, so one reply can add several
                    // errors.
                    if (CheckErrorInDecodeMsgInResult(decodeResult, decodeMsgInRetransmit))
                    {
                        result.UpdateResult(CSLog.Output.LogTest.Error("Malformed Message"));
                    }
                    if (CheckErrorInDecodeMsgInResult(decodeResult, decodeMsgInFrameReject))
                    {
                        result.UpdateResult(CSLog.Output.LogTest.Error("Incorrect FrameType"));
                    }
                    if (CheckErrorInDecodeMsgInResult(decodeResult, 8))
                    {
                        result.UpdateResult(CSLog.Output.LogTest.Error("Incorrect EP Received"));
                    }
                    // Every I-frame returns here, so the checks below only ever see other frame
                    // types.
                    return result;
                }
                // The S-frame counts as an acknowledgement of the frame just sent only when its
                // ackNo equals SeqNo+1 modulo 8; for example, SeqNo 7 expects ackNo 0. Busy then
                // makes the caller poll, and an S-frame with any other ackNo falls through as a
                // Pass with Busy unchanged.
                if (msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((device.SeqNo + 1) & 0x7) == msg_in.ackNo) //if we have new ACK frame
                {
                    device.Busy = true;
                    return result;
                }
                if (msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame) //according to standard if we have U-frame we need to regard this as a disconnection
                {
                    // Setting Disconnected makes every later call fail at the top of this method
                    // without sending.
                    device.Disconnected = true;
                    result.UpdateResult(CSLog.Output.LogTest.Error("U-response received. Communication lost."));
                    return result;
                }
            }
            else
            {
                // No reply and a garbled reply are reported independently, so both errors can be
                // added.
                if (aisg_no_reply)
                    result.UpdateResult(CSLog.Output.LogTest.Error("Device FAIL => NO RESPONSE"));
                if (messageGarbled)
                    result.UpdateResult(CSLog.Output.LogTest.Error("Device FAIL => GARBLED"));
            }
            return result;
        }

        /// <summary>
        /// Gives the total polling budget in milliseconds used by SendAISGCommand. The cases are
        /// written in decimal, so 96 is the same EP as 0x60 in GetCommandResponseTimeOut, which
        /// gets 4000 ms here.
        /// </summary>
        private static long ActionCompleteTimeOut(byte ep)
        {
            switch (ep)
            {
                case 10:
                case 49:
                case 51:
                case 128:
                case 129:
                case 188:
                case 208:
                case 212:
                case 213:
                case 214:
                case 217:
                case 221:
                    return 600000;//10 mins
                case 96:
                    return 4000;
                default:
                    return 2000;//2 sec.
            }

        }

        /// <summary>
        /// Gives the wait for a single reply to one frame, as opposed to the total polling budget.
        /// </summary>
        private static int GetCommandResponseTimeOut(byte ep)
        {
            switch (ep)
            {
                case 0x60:
                    return 1200;
                default:
                    return 500;
            }
        }

        /// <summary>
        /// These EPs get the subunit's target field number appended. Of them, 0x0f and 0x84 have
        /// their replies decoded as data fields.
        /// </summary>
        private static bool IsSetAndGetDeviceDataCommand(byte ep)
        {
            switch (ep)
            {
                case 0x0e:
                case 0x0f:
                case 0x83:
                case 0x84:
                    return true;
                default:
                    return false;
            }
        }


        //command that require a subunit number(MRET)
        private static bool CommandNeedSubunitNr(byte ep)
        {
            // Listed EPs get a subunit octet in MRET requests, and their replies must echo the
            // subunit number; any EP not listed returns false.
            bool bNeed = false;
            switch (ep)
            {
                case 0x60:
                case 0x61:

                case 0x80:  //MRET_SetPara
                case 0x81:  //MRET_SetParaUnit
                case 0x82:  //MRET_ApplyTilt
                case 0x83:  //MRET_SetDataFields
                case 0x84:  //MRET_GetDataFields
                case 0x86:  //MRET_CoarseTilt
                case 0x87:  //MRET_Configure
                case 0xa2:  //MRET_RequestTestNr
                case 0xa3:  //MRET_RequestActuatorTst
                case 0xa4:  //MRET_CalibrateUnit
                case 0xa5:  //MRET_RequestCalibrationStatus
                case 0xbc:  //MRET_ControlUnitBusy
                case 0xd0:  //MRET_SetSwitchPosition
                case 0xd1:  //MRET_CheckSwitchRequest
                case 0xd2:  //MRET_CheckSwitchProgress
                case 0xd3:  //MRET_AbortSwitchPositionCheck
                case 0xd4:  //MRET_ApplyMechanicalChanges
                case 0xd5:  //MRET_ApplyMechanicalChangesUnit
                case 0xe3:  //MRET_Reset
                    bNeed = true;
                    break;

            }
            return bNeed;
        }

        /// <summary>
        /// args[0] must be a ShareScriptArgs, or the cast throws. The call runs the EP_GET_INFO
        /// procedure through the full send-and-poll path.
        /// </summary>
        public static Global.TestResult getInfo(List<Object> args)
        {
            ShareScriptArgs para = (ShareScriptArgs)args[0];
            return SendAISGCommand(para, EP_GET_INFO);
        }
    }
}
