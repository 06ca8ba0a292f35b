/*
 * Supports AISG device test scripts. It dumps the collected AISG trace to a timestamped report
 * file, finds a device in the device table by ID and makes it usable, and runs an AISG 2.0
 * firmware download as a start command, 64-byte data segments and an end command. It also fills
 * telemetry and test records and forwards vendor command codes to SendVendorCommand. The download
 * helpers share state: the static AISGComm.msg_out and msg_in buffers, the device's SeqNo, AckNo,
 * Busy and Disconnected fields, and the static stopwatch. aisg20Download therefore stops the
 * poller and runs testPrerequisites before any download frame is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Swap_Configuration.AISG;
using System.IO;

namespace Swap_Configuration.TestTilt
{
    public partial class SharedScript
    {
        /// <summary>
        /// Shared by every call of aisg20GenericScriptWithRetries and restarted at the start of
        /// each call, so it measures only the current retry sequence.
        /// </summary>
        static PollStopwatchTimer stopwatch = new PollStopwatchTimer();

        /// <summary>
        /// Does nothing when the trace list is empty. Otherwise each entry is written followed by a
        /// newline, and a failed write is logged rather than thrown.
        /// </summary>
        public static void SaveAISGTrace()
        {
            if (AISGComm.AISGTraceList.Count > 0)
            {
                string str = string.Empty;
                foreach (string trace in AISGComm.AISGTraceList)
                {
                    str += trace + Environment.NewLine;
                }
                // The name carries the time down to the second. Two saves within the same second
                // target one path, and File.WriteAllText replaces the earlier file.
                string reportAISGTracePath = Path.Combine(Global.globalSettings.ReportSavePath,
                    @"AISGTrace_" + string.Format("{0:yyyy-MM-dd_HH-mm-ss}", DateTime.Now) + @".txt");
                try
                {
                    File.WriteAllText(reportAISGTracePath, str);
                }
                catch (Exception ex)
                {
                    CSLog.Output.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Scanning is delegated entirely to AISGComm.aisg20Reset_task.
        /// </summary>
        public static void ScanDevices() // scan devices
        {
            AISGComm.aisg20Reset_task();
        }

        /// <summary>
        /// Returns a Pass result unless the device table is empty, the ID isn't found, or a
        /// reconnect fails. Each failure adds a logged error to the result and returns at once. On
        /// success device holds the matched entry, which has been polled, reconnected if needed,
        /// and enabled if it uses AISG 1.1.
        /// </summary>
        public static Global.TestResult testPrerequisites(ref Device device, string DeviceID)
        {
            var testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            if (DeviceTable.Devices.Count == 0)
            {
                var msg = CSLog.Output.LogTest.Error("List of the connected devices is empty!");
                testResult.UpdateResult(msg);
                return testResult;
            }
            // The ref argument is cleared only after the empty-table check, so an empty table
            // returns with the caller's device value untouched.
            device = null;

            foreach (var item in DeviceTable.Devices)
            {
                if (item.UniqueID == DeviceID)
                {
                    // An entry with the matching ID but none of these three types leaves device
                    // null, and the lookup still stops, so it is reported as not found.
                    if (item.DeviceType == enumDeviceType.enumMRETDevice)
                        device = (MRETDevice)item;
                    else if (item.DeviceType == enumDeviceType.enumTMADevice)
                        device = (TMADevice)item;
                    else if (item.DeviceType == enumDeviceType.enumSRETDevice)
                        device = (SRETDevice)item;
                    // The first entry with a matching UniqueID wins, and later duplicates are
                    // never looked at.
                    break;
                }
            }
            if (device == null)
            {
                var msg = CSLog.Output.LogTest.Error(DeviceID + " wasn't found!");
                testResult.UpdateResult(msg);
                return testResult;
            }
            // One poll runs before the NotResponding, Busy and Disconnected flags are read below.
            AISGPoller.getSharedInstance().pollDevice(device);
            if (device.NotResponding || device.Busy)
            {
                Utils.sleep(100);
                // A non-zero return from connectToBus is treated as failure. The Disconnected
                // branch below sends SNRM without checking any result.
                if (device.connectToBus() != 0)
                {
                    var msg = CSLog.Output.LogTest.Error("AISG device is not responding!");
                    testResult.UpdateResult(msg);
                    return testResult;
                }
            }
            else if (device.Disconnected)
            {
                CSLog.Output.LogTest.Warning("Device is disconnected!");
                CSLog.Output.LogTest.Step("Reconnecting...");
                device.SNRM();
            }
            if (device.AISGVersion == enumAISGVersion.enumAISG11)
            {
                // Only AISG 1.1 devices get the enable procedure, invoked with the value 1000 and
                // no argument.
                device.invokeProcedure(device.InvokeEnableDevice, 1000, null);
            }
            return testResult;
        }

        /// <summary>
        /// Performs the same table lookup and error handling as testPrerequisites. It sends nothing
        /// to the device: no poll, reconnect or enable.
        /// </summary>
        public static Global.TestResult testPrerequisitesNoPolling(ref Device device, string DeviceID)
        {
            var testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            if (DeviceTable.Devices.Count == 0)
            {
                var msg = CSLog.Output.LogTest.Error("List of the connected devices is empty!");
                testResult.UpdateResult(msg);
                return testResult;
            }
            device = null;

            foreach (var item in DeviceTable.Devices)
            {
                if (item.UniqueID == DeviceID)
                {
                    if (item.DeviceType == enumDeviceType.enumMRETDevice)
                        device = (MRETDevice)item;
                    else if (item.DeviceType == enumDeviceType.enumTMADevice)
                        device = (TMADevice)item;
                    else if (item.DeviceType == enumDeviceType.enumSRETDevice)
                        device = (SRETDevice)item;
                    break;
                }
            }
            if (device == null)
            {
                var msg = CSLog.Output.LogTest.Error(DeviceID + " wasn't found!");
                testResult.UpdateResult(msg);
                return testResult;
            }
            return testResult;
        }

        static void aisg20DownloadStartScript(Global.TestResult testResult, Device device)
        {
            // 0x40 + 0x00 = 0x40. The start command carries no payload.
            byte aisg20command = 0x40 + 0x00;  // class 64 download start
            string scriptDescription = "AISGDownload, DownloadStartScript";
            aisg20GenericScriptWithRetries(testResult, device, null, aisg20command, scriptDescription);
        }

        static void aisg20DataBlockSegmentScript(Global.TestResult testResult, Device device, byte[] payload)
        {
            // 0x40 + 0x01 = 0x41. Each call carries one segment of at most 64 bytes from
            // aisg20Download.
            byte aisg20command = 0x40 + 0x01;  // class 64 data block segment
            string scriptDescription = "AISGDownload, DataBlockSegmentScript";
            aisg20GenericScriptWithRetries(testResult, device, payload, aisg20command, scriptDescription);
        }

        /// <summary>
        /// Generic aisg2.0 script with retries into 'testResult'
        /// 
        /// If device is busy retry for a second
        /// </summary>
        static void aisg20GenericScriptWithRetries(Global.TestResult testResult, Device device, byte[] payload, byte aisg20command, string scriptDescription)
        {
            // Any text already held in results is discarded, so the caller's result keeps only
            // messages from this retry sequence onward.
            testResult.results = ""; // necessary to use AddResult

            long totalTestTime = 0;
            stopwatch.Restart();
            long totalDelay = 0;
            // Each pass sends one frame through aisg20GenericScript: an I-frame with the command
            // while the device isn't busy, otherwise an RR poll. The loop ends on a failed pass,
            // when Busy turns false, or once the stopwatch reaches 1000 ms.
            while (true)
            {
                long delay = 0;
                testResult.AddResult(aisg20GenericScript(device, payload, aisg20command, scriptDescription));

                if (testResult.status == Global.TestResult.enumTestStatus.Fail)
                    break;

                // Busy is set true by aisg20GenericScript after a Not-ready reply or an RR frame.
                // False means the command was accepted, so no further RR poll is needed.
                if (device.Busy == false)
                    break;
                totalDelay += delay;
                // Example: with 1250 ms elapsed and totalDelay at 0, totalTestTime becomes 1250.
                // The loop ends, and the check below adds the timeout error.
                totalTestTime = Math.Max(0, stopwatch.ElapsedMilliseconds - totalDelay);
                if (totalTestTime >= 1000)
                    break;
            }
            // The fail and not-busy exits happen before totalTestTime is recomputed, when its
            // value is still below 1000. So only the timed-out exit can add this error.
            if (totalTestTime > 1000)
            {
                testResult.UpdateResult(CSLog.Output.LogTest.Error("AISGDownload: aisg20GenericScriptWithRetries pause more than 1000ms."));
            }
        }

        /// <summary>
        /// Generic aisg2.0 script
        /// </summary>
        static Global.TestResult aisg20GenericScript(Device device, byte[] payload, byte aisg20command, string scriptDescription)
        {
            // Sends one frame and decodes one reply, updating the device's SeqNo, AckNo, Busy and
            // Disconnected fields. The result stays Pass only for a success reply whose status
            // byte is 0 and stands alone, for a Not-ready reply, or for a matching RR frame. Every
            // other outcome adds at least one error.
            Global.TestResult testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);

            // A disconnected device fails at once without any frame sent. This is how a DM reply
            // received earlier stops later calls.
            if (device.Disconnected)
            {
                testResult.UpdateResult(CSLog.Output.LogTest.Error("AISGDownload: Device is disconnected."));
                return testResult;
            }

            // A new command goes out as an I-frame with SeqNo advanced first. Example: SeqNo 7
            // becomes (8 & 0x07) = 0, keeping it within 0 to 7. While the device is busy, only an
            // RR S-frame is sent, and SeqNo and the payload stay untouched.
            if (!device.Busy)
            {
                device.SeqNo = (byte)((device.SeqNo + 1) & 0x07);
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;        // I-Frame
                // The command octet comes first for the device's AISG version, then every payload
                // byte is appended one octet at a time in order.
                AISGComm.aisgMsgOutAddEp(aisg20command, device.AISGVersion);
                if (payload != null)
                {
                    for (int i = 0; i < payload.Length; i++)
                        AISGComm.aisgMsgOutAddOctet(payload[i], 0);
                }
            }
            else
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;        // RR-Frame

            // These header fields are set for both frame types, and pf = 0x01 sets the poll/final
            // bit. A new Identifier replaces whatever parameters the previous message held.
            AISGComm.msg_out.address = device.Address;
            AISGComm.msg_out.seqNo = device.SeqNo;
            AISGComm.msg_out.ackNo = device.AckNo;
            AISGComm.msg_out.pf = 0x01;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();

            // The checks below read the outcome from the aisg_no_reply and messageGarbled flags
            // and from msg_in.
            AISGComm.SendMsgWithTimeOut(300);

            // No reply or a garbled reply skips all decoding and ends in the generic
            // decode-unsuccessful error at the bottom.
            if (AISGComm.aisg_no_reply == false && AISGComm.messageGarbled == false)
            {
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame) // I-Frame
                {
                    // The decode result is tested flag by flag with CheckErrorInDecodeMsgInResult.
                    // The success and busy cases return before the remaining checks run.
                    int result = AISGComm.decodeMsgIn(device);

                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInSuccess))
                    {
                        // AckNo wraps modulo 8 the same way as SeqNo. Clearing Busy ends the retry
                        // loop, and the device's poll stopwatch starts over.
                        device.AckNo = (byte)((device.AckNo + 1) & 0x07); // +1 for next I-Frame
                        device.Busy = false;
                        device.PollStopWatch.Restart();
                        if (AISGComm.msg_in.payload.Length == 0)
                        {
                            testResult.UpdateResult(CSLog.Output.LogTest.Error("AISGDownload: empty payload received."));
                            return testResult;
                        }
                        // The first payload byte is the reply status. Example: {0} passes, {0, 5}
                        // adds an invalid-size error, {0x0b, 1} adds one error, {0x0b, 1, 2} adds
                        // two errors, and {3} adds the wrong-return-value error.
                        if (AISGComm.msg_in.payload[0] == 0)
                        {
                            if (AISGComm.msg_in.payload.Length > 1)
                            {
                                testResult.UpdateResult(CSLog.Output.LogTest.Error("AISGDownload: Invalid payload size"));
                            }
                        }
                        else if (AISGComm.msg_in.payload[0] == 0x0b)
                        {
                            testResult.UpdateResult(CSLog.Output.LogTest.Error("AISGDownload: Old protocol software error"));
                            if (AISGComm.msg_in.payload.Length > 2)
                            {
                                testResult.UpdateResult(CSLog.Output.LogTest.Error("AISGDownload: Invalid payload size"));
                            }
                        }
                        else
                        {
                            testResult.UpdateResult(CSLog.Output.LogTest.Error("AISGDownload: Wrong return value in GenericScriptWithRetries"));
                        }
                        return testResult;
                    }

                    // A not-ready reply still advances AckNo and leaves the result at Pass. Busy =
                    // true makes the retry loop send an RR poll next.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInBusy))
                    {
                        CSLog.Output.LogTest.Warning("AISGDownload: Not ready response"); // warning only
                        device.AckNo = (byte)((device.AckNo + 1) & 0x07);
                        device.Busy = true;
                        return testResult;                        
                    }

                    // The retransmit, frame-reject and value-8 flags each add their own error
                    // without returning. They then fall through to the generic decode error, so
                    // one reply can leave several messages.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInRetransmit))
                    {
                        testResult.UpdateResult(CSLog.Output.LogTest.Error("AISGDownload: Wrong sequence number received"));
                    }

                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInFrameReject))
                    {
                        testResult.UpdateResult(CSLog.Output.LogTest.Error("AISGDownload: Wrong acknowledge number received"));
                    }

                    if (AISGComm.CheckErrorInDecodeMsgInResult(result, 8))
                    {
                        testResult.UpdateResult(CSLog.Output.LogTest.Error("AISGDownload: Received 'Wait' msg"));
                    }
                }

                else
                {
                    // An RR frame is accepted only if its ackNo equals SeqNo + 1 modulo 8.
                    // Example: SeqNo 3 needs ackNo 4, and SeqNo 7 needs ackNo 0. Busy = true keeps
                    // the retry loop polling.
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && ((device.SeqNo + 1) & 0x07) == AISGComm.msg_in.ackNo) // RR-Frame with SeqNo+1 == AckNo  
                    {
                        CSLog.Output.LogTest.Info("AISGDownload: Received RR-Frame");
                        device.Busy = true;
                        return testResult;
                    }
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame) // DM-Frame 
                    {
                        // A DM reply marks the device disconnected, so any later call of this
                        // method fails at the disconnected check without sending.
                        device.Disconnected = true;
                        testResult.UpdateResult(CSLog.Output.LogTest.Error("Device is disconnected."));
                        return testResult;
                    }
                }
            }
            // Reached after no reply, a garbled reply, unrecognised decode flags, a non-matching
            // S-frame, or any other frame type.
            string errorMsg = string.Format("AISGDownload: Decode unsuccessful for {0}", scriptDescription);
            testResult.UpdateResult(CSLog.Output.LogTest.Error(errorMsg));
            return testResult;
        }

        static void aisg20DownloadEndScript(Global.TestResult testResult, Device device)
        {
            // 0x40 + 0x02 = 0x42, sent with no payload once every segment has passed.
            byte aisg20command = 0x40 + 0x02;  // class 64 download end
            string scriptDescription = "AISGDownload, DownloadEndScript";
            aisg20GenericScriptWithRetries(testResult, device, null, aisg20command, scriptDescription);
        }

        /// <summary>
        /// Factory mode commands: UnlockFactoryMode, LockFactoryMode & CRETSetBaudRate
        /// </summary>
        /// <param name="args">Holds a ShareScriptArgs.</param>
        public static Global.TestResult UnlockFactoryMode(List<object> args)
        {
            // args must hold a ShareScriptArgs at index 0. An empty list or another type throws
            // instead of returning a failed result.
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, VENDOR_SPECIFIC_AN.UNLOCK_MANUFACTURING_MODE); // 0x40 == 64 unlock factory mode
        }

        public static Global.TestResult LockFactoryMode(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            // Uses a numeric literal where the other two factory-mode wrappers use a named
            // VENDOR_SPECIFIC_AN constant.
            return SendVendorCommand(param, 0x41); // 0x41 == 65 lock factory mode
        }

        public static Global.TestResult CRETSetBaudRate(List<object> args) // changes the baud rate
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, VENDOR_SPECIFIC_AN.SET_BAUD_RATE); //0x90 == 144 change baudrate
        }

        /// <summary>
        /// Runs the whole AISG 2.0 download: prerequisites, start command, segments, end command, a
        /// 5000 ms pause, and a bus reconnect. Each stage runs only if every earlier stage left the
        /// result at Pass.
        /// </summary>
        public static Global.TestResult aisg20Download(List<object> args)
        {
            Device device = null;
            var testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);

            // variables   
            int fileIndex = 0;              
            
            //turn off polling when firmware update begins
            AISGPoller.getSharedInstance().stop(); 

            // args[0] must be an AISG20DownloadArgs. It supplies the device ID and the firmware
            // bytes and receives the final result in ReturnResult.
            var dlArg = (AISG20DownloadArgs)args[0];
            var deviceID = dlArg.DeviceID;
            // testPrerequisites polls the device itself, so one poll still reaches the bus even
            // though the background poller was stopped just above.
            testResult.UpdateResult(SharedScript.testPrerequisites(ref device, deviceID));

            if (testResult.status == Global.TestResult.enumTestStatus.Pass)
            {
                CSLog.Output.LogTest.Step("AISG 2.0 Firmware update, no polling activity done in background...");
                
                // Start download
                aisg20DownloadStartScript(testResult, device); // download start script
                if (testResult.status == Global.TestResult.enumTestStatus.Pass)
                {
                    byte[] fwData;   // send data  
                    fwData = dlArg.fwBytes;
                    CSLog.Output.LogTest.Step($"AISGDownload(): Firmware bytes length: {fwData.Length}");

                    int totalFilesize = 0; // total filesize in bytes for printing progress
                    int blockIdxMax = 0;        // number of data blocks for printing progress
                    CSLog.Output.LogTest.Step("AISGDownload(): Starting firmware download.");
                    // Firmware goes out in blocks of up to 512 bytes, each split into segments of
                    // up to 64. Example: 1100 bytes gives blocks of 512, 512 and 76, sent as 8 + 8
                    // + 2 = 18 segments. Empty firmware skips the loop and goes straight to the
                    // end command.
                    while (fwData.Length > totalFilesize) // is sending all bytes
                    {
                        CSLog.Output.WriteLine($"AISGDownload(): totalFilesize: {totalFilesize}, fwData.Length: {fwData.Length}, Percent: {((double)totalFilesize / (double)fwData.Length) * 100.0}");
                        
                        // Example: at totalFilesize 1024 of 1100, clientSize is Math.Min(76, 512)
                        // = 76.
                        int clientSize = Math.Min(fwData.Length - totalFilesize, 512);  // firmware remaining bytes that firmware then will be sent
                        int blockIdx = 0;                                                      // client iteration within sent data array
                        int newBlockSize = 0;                                                  // contains partial payload data
                        while (clientSize > newBlockSize)                                      // while is not filling array of bytes 512bytes
                        {
                            // Example: inside that last block of 76 bytes, the first segment is 64
                            // bytes and the second is 76 - 64 = 12.
                            int packetSize = Math.Min(clientSize - newBlockSize, 64); // while is not the end of file
                            byte[] payload = new byte[packetSize];                             // new packet

                            // copies packetSize bytes of the firmware, starting at fileIndex, into payload
                            Array.Copy(fwData, fileIndex, payload, 0, packetSize);  
                            
                            // A 30 ms pause comes before every segment, including the first.
                            Utils.sleep(30);

                            // Each segment gets its own busy-retry window of up to 1000 ms inside
                            // aisg20GenericScriptWithRetries.
                            aisg20DataBlockSegmentScript(testResult, device, payload); // download data blocks
                            if (testResult.status != Global.TestResult.enumTestStatus.Pass)
                            {
                                break;
                            }
                            // The counters advance only after a segment passes. After a failure,
                            // fileIndex and totalFilesize still point at the first byte of the
                            // failed segment.
                            fileIndex += packetSize;
                            newBlockSize += packetSize;
                            totalFilesize += packetSize;
                            blockIdx++;
                        }
                        blockIdxMax++;
                        // A failed segment leaves the inner loop. This check then leaves the outer
                        // loop, so nothing further is sent and the end command is skipped.
                        if (testResult.status != Global.TestResult.enumTestStatus.Pass)
                        {
                            break;
                        }
                    }

                    // finish download   
                    if (testResult.status == Global.TestResult.enumTestStatus.Pass)
                    {
                        CSLog.Output.LogTest.Step("AISGDownload(): Repairing the device...");
                        aisg20DownloadEndScript(testResult, device); // download end script
                    }
                    if (testResult.status == Global.TestResult.enumTestStatus.Pass)
                    {
                        // The device gets 5000 ms after the end command before it is reconnected
                        // to the bus.
                        Utils.sleep(5000);
                        device.connectToBus();
                    }
                }
            }
            // The status is logged and stored in dlArg.ReturnResult on every path, failed
            // prerequisites included.
            CSLog.Output.WriteLine(testResult.ConvertStatusToString());
            dlArg.ReturnResult = testResult;
            return testResult;
        }

        /// <summary>
        /// Copies tilt, telemetry and encoder readings into a new record. An exception partway
        /// through is logged, and the record is still added with only the fields assigned before
        /// the throw.
        /// </summary>
        public static void AddTelemRecord(RETSystem sys, DUT dut, Subunit subunit, Global.TestResult result)
        {
            TelemetryData aData = new TelemetryData();
            try
            {
                aData.Tilt_ID = subunit.Information.TiltID;
                aData.Num = sys.TestedMovements;
                aData.Retracted = subunit.Information.MaxRetractedSensorPosition;
                aData.Extended = subunit.Information.MaxExtendedSensorPosition;
                aData.Idle_AISG1Voltage = dut.IdleTelemetry.AISG1Volt;
                aData.Idle_Current = dut.IdleTelemetry.Current;
                aData.Idle_OrdVoltage = dut.IdleTelemetry.OrdVolt;
                aData.Idle_Temp = dut.IdleTelemetry.Temp;
                aData.Active_AISG1Voltage = dut.ActiveTelemetry.AISG1Volt;
                aData.Active_Current = dut.ActiveTelemetry.Current;
                aData.Active_OrdVoltage = dut.ActiveTelemetry.OrdVolt;
                aData.Active_Temp = dut.ActiveTelemetry.Temp;
                aData.Encoder_AbsolutePosition_Before = dut.EncoderBefore.AbsolutePosition;
                aData.Encoder_RelativePosition_Before = dut.EncoderBefore.RelativePosition;
                aData.Encoder_ZeroPositionReading_Before = dut.EncoderBefore.ZeroPositionReading;
                aData.Encoder_DirectionSetting_Before = dut.EncoderBefore.DirectionSetting;
                aData.Encoder_Status_Before = dut.EncoderBefore.Status;
                aData.Encoder_AbsolutePosition_After = dut.EncoderAfter.AbsolutePosition;
                aData.Encoder_RelativePosition_After = dut.EncoderAfter.RelativePosition;
                aData.Encoder_ZeroPositionReading_After = dut.EncoderAfter.ZeroPositionReading;
                aData.Encoder_DirectionSetting_After = dut.EncoderAfter.DirectionSetting;
                aData.Encoder_Status_After = dut.EncoderAfter.Status;
            }
            catch (Exception ex)
            {
                CSLog.Output.WriteLine("Generate TelemRecord, " + ex.Message);
            }
            sys.TempTelemetryRecords.Add(aData);
        }

        /// <summary>
        /// Builds one test record from the subunit state and the result. As in AddTelemRecord, an
        /// exception is logged, and the partly filled record is still appended to TempTestRecords.
        /// </summary>
        public static void AddedTestRecord(RETSystem sys, DUT dut, Subunit subunit, Global.TestResult result)
        {
            TestData aData = new TestData();
            try
            {
                aData.Tilt_ID = subunit.Information.TiltID;
                aData.Num = sys.TestedMovements;
                aData.RecordTime = DateTime.Now;
                aData.ChamberTemp = Global.ChamberTemp;
                aData.RETInternalTemp = subunit.Information.Temperature.ToString();
                aData.Method = subunit.TestParam.MethodName;
                aData.TargetPosition = subunit.TargetPosition;
                // The method name is matched case-insensitively. Example: a method named
                // "MoveTilt" records CurrentTilt, and any name without "TILT" records
                // CurrentSensorPosition.
                if (subunit.TestParam.MethodName.ToUpper().Contains("TILT"))
                    aData.ActualPosition = subunit.Information.CurrentTilt;
                else
                    aData.ActualPosition = subunit.Information.CurrentSensorPosition;
                aData.JamRetries_Before = subunit.Information.MotorJamRetriesBefore;
                aData.JamRetries_After = subunit.Information.MotorJamRetriesAfter;
                // On failure the subunit gets the failure text, and the trace and movement
                // counters are copied only if they are non-empty. On any other status both are set
                // to empty strings.
                if (result.status == Global.TestResult.enumTestStatus.Fail)
                {
                    subunit.UpdateFailure(result.results);
                    if (subunit.FailedAISGTrace != null && subunit.FailedAISGTrace != string.Empty)
                        aData.AISGTrace = subunit.FailedAISGTrace;
                    if (subunit.TemporaryMovementCouters != null && subunit.TemporaryMovementCouters != string.Empty)
                        aData.TemporaryMovementCounters = subunit.TemporaryMovementCouters;
                }
                else
                {
                    aData.AISGTrace = String.Empty;
                    aData.TemporaryMovementCounters = String.Empty;
                }
                // FailureCode and Result are filled for every status, not only for failures.
                aData.FailureCode = result.results;
                aData.Result = result.ConvertStatusToString();
            }
            catch (Exception ex)
            {
                CSLog.Output.WriteLine("Generate TestRecord, " + ex.Message);
            }
            sys.TempTestRecords.Add(aData);
        }

        
        /// <summary>
        /// This and each wrapper below read a ShareScriptArgs from args[0]. They pass it to
        /// SendVendorCommand with one fixed command code and return that result unchanged.
        /// </summary>
        public static Global.TestResult GetCRETTelemetry(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xE0); //0xE0 == 224; get telemetry info
        }

        public static Global.TestResult GetCRETTemperature(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xE1); //0xE1 == 225; get only tempertuare info
        }

        public static Global.TestResult GetCRETAntDriveConfig(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xA9);                                         // get full or lite configuration
        }

        public static Global.TestResult GetEncoderStatistics(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xE4); //0xE4 == 228; read encoder statistics
        }

        public static Global.TestResult GetCRETSubunitAntennaTable(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xA4);                    // Antenna Data with data version control
        }

        public static Global.TestResult GetCRETSubunitCalibrationTable(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xD1);                       // Get calibration table
        }

        public static Global.TestResult GetCRETProductionDate(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xB7);                        // Get Production Date
        }

        public static Global.TestResult SetCRETProductionDate(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xB6);                        // Set Production Date
        }

        public static Global.TestResult GetCRETPCBSN(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xB4);                          // Get PCB Serial Number
        }

        public static Global.TestResult GetCRETPositionSensing(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xE8);                       // Get Position Sensing
        }

        public static Global.TestResult GetCRETTempCounters(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0x61);                         // Temperature Counters
        }

        /// <summary>
        /// Sends code 0xA6 through the same path as the read-only wrappers, with no confirmation
        /// step of its own.
        /// </summary>
        public static Global.TestResult ResetCRETAllTablesAndData(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xA6);                             // reset all counters
        }

        public static Global.TestResult InitCRETOperationDate(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xB0);                             // Initialize Operational Date
        }

        public static Global.TestResult InitCRETLifeCounters(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0x63);                     // Service Timer Init
        }

        public static Global.TestResult RunCRETV2Motor(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            // A motor run uses the same single SendVendorCommand call as the read commands. Any
            // movement parameters come only from param.
            return SendVendorCommand(param, 0xD6);                           // Drive Seek
        }

        public static Global.TestResult InitCRETTempCounters(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0x64);                      // Temperature Counters init
        }

        public static Global.TestResult SetCRETAntennaHeader(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xA1);                         // Writing antenna table header parameters
        }

        public static Global.TestResult SetCRETAisgSN(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xB1);                             // Set the AISG serial number
        }

        /// <summary>
        /// Writing and storing antenna data use separate codes, 0xA3 here and 0xA5 in
        /// SetCREAntennaTable, each sent through its own call.
        /// </summary>
        public static Global.TestResult SetCREAntennaData(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xA3);                       // Writing antenna table parameters
        }

        public static Global.TestResult SetCREAntennaTable(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xA5);                     // Store Antenna Table
        }

        public static Global.TestResult SetCRETPCBSN(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xB5);                      // PCB Serial Number Set
        }

        public static Global.TestResult GetCRETMotorStatistics(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xE3); // 0xE3 == 227; read motor statistics
        }

        public static Global.TestResult GetCRETSubunitAntennaData(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xA2);                     // Get Antenna table parameters
        }

        public static Global.TestResult GetCRETAntennaHeader(List<object> args)
        {
            ShareScriptArgs param = (ShareScriptArgs)args[0];
            return SendVendorCommand(param, 0xA0);                     // Get antenna table header parameters
        }
    }
}
