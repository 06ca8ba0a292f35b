/*
 * Static SRET test procedures, run against one AISG device and each returning a Global.TestResult.
 * Each procedure fills the shared static AISGComm.msg_out buffer, sends it with
 * SendMsgWithTimeOut, then judges the reply in this order: the aisg_no_reply flag, then
 * messageGarbled, then the fields of msg_in. Because that buffer and those flags are shared, one
 * exchange has to finish before the next one starts. Most commands are thin wrappers over
 * SendAISGCommand. setTilt is the exception: it is a state machine called again and again, and
 * dutFound.ProcessingStatus moves it from ReadyForTesting (choose and send a target) to Moving
 * (poll until the device is no longer busy or a timeout passes) to Stop (read back the tilt, check
 * it, record the result).
 */
using System;
using System.Collections.Generic;
using Swap_Configuration.AISG;
using System.IO.Ports;

namespace Swap_Configuration.TestTilt
{
    public class SRETScript : SharedScript
    {
        /// <summary>
        /// Read only by PreSerialPortCondition and PostSerialPortCondition, which decide whether a
        /// call writes a frame, reads one, or does both.
        /// </summary>
        public enum ExecutionMode { SerialWriteTick, SerialReadTick, SerialWriteAndReadUntilDone }

        static DateTime lastCall = DateTime.MinValue;

        #region System test
        /// <summary>
        /// Sends an XID frame to the device's own address carrying the two-byte device type
        /// substance 0x01 0x00. The test passes only if the device echoes exactly those two bytes
        /// in an XID or UA reply.
        /// </summary>
        public static Global.TestResult deviceTypeSubstance(List<object> args)
        {
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Device device = null;
            // args[0] must be a ShareScriptArgs. An empty list throws ArgumentOutOfRangeException
            // and any other type throws InvalidCastException, as in every entry point below.
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];

            // testPrerequisites fills device through the ref parameter. The code below
            // dereferences device only after this step has kept the status at Pass.
            retVal.UpdateResult(testPrerequisites(ref device, shareArgs.DeviceID));
            if (retVal.status == Global.TestResult.enumTestStatus.Pass)
            {
                // Only AISG 2.0 devices take this XID parameter, so any other version fails at
                // once without sending anything.
                if (device.AISGVersion != enumAISGVersion.enumAISG20)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("AISG 1.0 SRET doesn't support command Type 175"));
                    return retVal;
                }

                CSLog.Output.LogTest.Step("Set SRET Device 255 with device type substance = 0x0100");
                // Every header field and a fresh Identifier are set here so that nothing left in
                // the shared msg_out by an earlier exchange goes out in this frame.
                AISGComm.msg_out.address = device.Address;
                AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypeXID;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();
                AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();
                AISGComm.msg_out.parameters.user.device_type_substance = new byte[] { 0x01, 0x00 };
                // Uses the default timeout. The outcome comes back only through aisg_no_reply,
                // messageGarbled and msg_in, which are checked next.
                AISGComm.SendMsgWithTimeOut();
                if (AISGComm.aisg_no_reply)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("No Response to message from module"));
                }
                else if (AISGComm.messageGarbled)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("Message from module garbled"));
                }
                else
                {

                    // Both XID and UA count as an answer. The payload is checked only for these
                    // two frame types.
                    if (AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeXID ||
                         AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeUnnumberedAcknowledge)
                    {
                        // The length is checked before indexing [0] and [1], so a shorter echoed
                        // array fails the test and cannot throw IndexOutOfRangeException.
                        if(AISGComm.msg_in.parameters.user.device_type_substance.Length != 2)
                        {
                            retVal.UpdateResult(CSLog.Output.LogTest.Error("Unexpected Response to device type substance command: Invalid Payload"));
                            return retVal;
                        }
                        if (AISGComm.msg_in.parameters.user.device_type_substance[0] != 0x01 ||
                              AISGComm.msg_in.parameters.user.device_type_substance[1] != 0x00)
                        {
                            retVal.UpdateResult(CSLog.Output.LogTest.Error("Unexpected Response to device type substance command" + " on SRET Device Address: "));
                            return retVal;
                        }                     
                    }
                    else if (AISGComm.msg_in.frameType != (byte)AISGComm.frameTypes.frameTypeUnnumberedAcknowledge &&
                              AISGComm.msg_in.frameType != (byte)AISGComm.frameTypes.frameTypeXID)
                    {
                        retVal.UpdateResult(CSLog.Output.LogTest.Error("Unexpected Response to device type substance command"));
                        return retVal;
                    }                
                }                
            }
            return retVal;
        }

        /// <summary>
        /// Resets the single SRET device, gives it back its own HDLC address with device type 1
        /// through a broadcast XID, and checks that the reply names the expected unique ID. If the
        /// result is still Pass, it finishes with SNRM to reconnect.
        /// </summary>
        public static Global.TestResult addressAssignWithDeviceTypeEricssonMode(List<object> args)
        {
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Device device = null;
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            int count = 0;
            // The reassignment below goes to the broadcast address and selects no unit by unique
            // ID, so the test refuses to run when more than one SRET is in the table.
            foreach(Device busDevice in DeviceTable.Devices)
            {
                // This is an exact runtime type comparison: instances of a class derived from
                // SRETDevice are not counted.
                if(busDevice.GetType() == typeof(SRETDevice))
                {
                    count += 1;
                }
            }
            if(count > 1)
            {
                retVal.UpdateResult(CSLog.Output.LogTest.Error("Test case supports only one SRET Device"));
                return retVal;
            }

            retVal.UpdateResult(testPrerequisites(ref device, shareArgs.DeviceID));
            if (retVal.status == Global.TestResult.enumTestStatus.Pass)
            {
                if (device.AISGVersion != enumAISGVersion.enumAISG20)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("AISG 1.0 SRET doesn't support command Type 175"));
                    return retVal;
                }

                CSLog.Output.LogTest.Step("Reset SRET Device 255");
                // The reset goes to the device's current address with a 150 timeout, and its reply
                // is not examined. The only step that follows it is the fixed wait below.
                AISGComm.msg_out.address = device.Address;
                AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypeXID;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();
                AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();
                AISGComm.msg_out.parameters.user.reset_device = true;
                AISGComm.SendMsgWithTimeOut(150);
                // Gives the device 3000 ms to restart before the broadcast address assignment.
                Utils.sleep(3000);

                CSLog.Output.LogTest.Step("Set SRET Device 255 with address and device type = 0x0100");
                // The broadcast frame carries hdlc_address equal to the device's previous address,
                // so the device comes back on the same address the rest of the program already
                // uses for it.
                AISGComm.msg_out.address = AISGComm.BROADCAST_ADDRESS;
                AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypeXID;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();
                AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();
                AISGComm.msg_out.parameters.user.hdlc_address = device.Address;
                AISGComm.msg_out.parameters.user.device_type = 1;
                AISGComm.SendMsgWithTimeOut();
                if (AISGComm.aisg_no_reply)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("No Response to message from module"));
                }
                else if (AISGComm.messageGarbled)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("Message from module garbled"));
                }
                else
                {

                    if (AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeXID ||
                         AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeUnnumberedAcknowledge)
                    {
                        // unique_id is turned into a string and compared with shareArgs.DeviceID.
                        // The device type must also read back as 1 for the test to pass.
                        string uniqueID = Utils.bytesToString(AISGComm.msg_in.parameters.user.unique_id);
                        if (uniqueID != shareArgs.DeviceID ||
                              AISGComm.msg_in.parameters.user.device_type != 1)
                        {
                            retVal.UpdateResult(CSLog.Output.LogTest.Error("Unexpected Response to address assign command" + " on SRET Device Address: "));
                            return retVal;
                        }
                    }
                    else if (AISGComm.msg_in.frameType != (byte)AISGComm.frameTypes.frameTypeUnnumberedAcknowledge &&
                              AISGComm.msg_in.frameType != (byte)AISGComm.frameTypes.frameTypeXID)
                    {
                        retVal.UpdateResult(CSLog.Output.LogTest.Error("Unexpected Response to address assign command"));
                        return retVal;
                    }
                }

                // SNRM is sent only when every earlier step passed. Otherwise the device is left
                // unconnected.
                if(retVal.status == Global.TestResult.enumTestStatus.Pass)
                {
                    CSLog.Output.LogTest.Step("Send SNRM to SRET Device");
                    device.SNRM();
                }
               
            }
            return retVal;
        }

        /// <summary>
        /// Takes the device off the bus, then sends a broadcast XID scan whose 7-byte mask and
        /// unique ID select the device by DeviceID. If the reply carries the full DeviceID and
        /// device type 1, the device is reconnected and the returned ID is reported.
        /// </summary>
        public static Global.TestResult scanWithDeviceIDEricssonMode(List<object> args)
        {
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Device device = null;
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            // Substring(0, 2) throws ArgumentOutOfRangeException when DeviceID has fewer than two
            // characters. The same holds for the five-character tail used below.
            string devicePrefix = shareArgs.DeviceID.Substring(0, 2);

            retVal.UpdateResult(testPrerequisites(ref device, shareArgs.DeviceID));
            if (retVal.status == Global.TestResult.enumTestStatus.Pass)
            {
                CSLog.Output.LogTest.Step("Send Disconnect command to Device before scan");
                // The disconnect comes first so that the device answers the broadcast scan.
                // Reconnection happens only after a matching reply.
                device.disconnectFromBus();
                AISGComm.msg_out.address = AISGComm.BROADCAST_ADDRESS;
                AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypeXID;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();
                AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();
                // Both arrays are 7 bytes. Each mask byte set to 0xff makes the matching unique_id
                // byte part of the comparison.
                AISGComm.msg_out.parameters.user.bit_mask = new byte[7];
                AISGComm.msg_out.parameters.user.unique_id = new byte[7];

                // Bytes 2..6 take the conversion of the last five characters of DeviceID.
                // Array.Copy takes exactly five bytes, so the conversion must yield at least five
                // or the copy throws.
                Array.Copy(new byte[5] { 0xff, 0xff, 0xff, 0xff, 0xff }, 0, AISGComm.msg_out.parameters.user.bit_mask, 2, 5);
                Array.Copy(Utils.stringToBytes(shareArgs.DeviceID.Substring(shareArgs.DeviceID.Length - 5, 5)), 0, AISGComm.msg_out.parameters.user.unique_id, 2, 5); 

                // Bytes 0..1 take the two-character prefix, so the mask covers all seven bytes.
                // For a DeviceID longer than seven characters, the characters between the prefix
                // and the last five are not part of the scan pattern.
                Array.Copy(new byte[2] { 0xff, 0xff }, 0, AISGComm.msg_out.parameters.user.bit_mask, 0, 2);
                Array.Copy(Utils.stringToBytes(devicePrefix), 0, AISGComm.msg_out.parameters.user.unique_id, 0, 2);


                // The scan is sent with a timeout of 200 instead of the default.
                AISGComm.SendMsgWithTimeOut(200);
                CSLog.Output.LogTest.Step("Unique ID is " + shareArgs.DeviceID.Substring(shareArgs.DeviceID.Length - 5, 5));
                if (AISGComm.aisg_no_reply)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("No Response to message from module"));
                }
                else if (AISGComm.messageGarbled)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("Message from module garbled"));
                }
                else
                {

                    if (AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeXID ||
                         AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeUnnumberedAcknowledge)
                    {                   
                        // The full reply ID is compared with the whole DeviceID, not only with the
                        // seven scanned characters.
                        string uniqueID = Utils.bytesToString(AISGComm.msg_in.parameters.user.unique_id);
                        if (uniqueID != shareArgs.DeviceID ||
                              AISGComm.msg_in.parameters.user.device_type != 1)
                        {
                            retVal.UpdateResult(CSLog.Output.LogTest.Error("Unexpected Response to unique Id scan command" + " on SRET Device Address: "));
                            return retVal;
                        }
                        else
                        {
                            CSLog.Output.LogTest.Step("SRET Unique ID returned");
                            CSLog.Output.LogTest.Step("Send SNRM to SRET Device");
                            // results is set only on success, so callers can show the ID that the
                            // device returned.
                            retVal.results = "Success! Returned unique ID is "+ uniqueID;
                            device.connectToBus();
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Broadcasts an XID that carries the device's full unique ID and hdlc_address 1, then
        /// checks that the reply carries the same ID and device type 1.
        /// </summary>
        public static Global.TestResult addressAssign(List<object> args)
        {
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Device device = null;
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            retVal.UpdateResult(testPrerequisites(ref device, shareArgs.DeviceID));
            if (retVal.status == Global.TestResult.enumTestStatus.Pass)
            {
                CSLog.Output.LogTest.Step("Use unique ID to set SRET as device 1");
                AISGComm.msg_out.address = AISGComm.BROADCAST_ADDRESS;
                AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypeXID;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();
                AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();
                // The whole DeviceID is converted and sent as unique_id, unlike the masked
                // seven-byte pattern used by the scan.
                AISGComm.msg_out.parameters.user.unique_id = Utils.stringToBytes(shareArgs.DeviceID);
                // Address 1 is fixed here and does not depend on device.Address.
                AISGComm.msg_out.parameters.user.hdlc_address = 1;
                AISGComm.SendMsgWithTimeOut();
                if (AISGComm.aisg_no_reply)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("No Response to message from module"));
                }
                else if (AISGComm.messageGarbled)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("Message from module garbled"));
                }
                else
                {

                    if (AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeXID ||
                         AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeUnnumberedAcknowledge)
                    {
                        string uniqueID = Utils.bytesToString(AISGComm.msg_in.parameters.user.unique_id);
                        if (uniqueID != shareArgs.DeviceID ||
                              AISGComm.msg_in.parameters.user.device_type != 1)
                        {
                            retVal.UpdateResult(CSLog.Output.LogTest.Error("Unexpected Response to address assign command" + " on SRET Device Address: "));
                            return retVal;
                        }
                    }
                    else if (AISGComm.msg_in.frameType != (byte)AISGComm.frameTypes.frameTypeUnnumberedAcknowledge &&
                              AISGComm.msg_in.frameType != (byte)AISGComm.frameTypes.frameTypeXID)
                    {
                        retVal.UpdateResult(CSLog.Output.LogTest.Error("Unexpected Response to address assign command"));
                        return retVal;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sends SNRM to the device's address and resets the local link counters. Only a UA reply
        /// counts as success.
        /// </summary>
        public static Global.TestResult SNRM(List<object> args)
        {
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Device device = null;
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];

            retVal.UpdateResult(testPrerequisites(ref device, shareArgs.DeviceID));
            if (retVal.status == Global.TestResult.enumTestStatus.Pass)
            {
                CSLog.Output.LogTest.Step("Connect to BUS, SNRM");
                AISGComm.msg_out.address = device.Address;
                AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypeSNRM;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();
                // The counters are reset before sending. SeqNo starts at 7 so that the first
                // command in setTiltStartScript computes (7 + 1) & 7 = 0.
                device.AckNo = 0;
                device.SeqNo = 7;
                // Busy and Disconnected are cleared in advance, so they read false even if the
                // SNRM gets no reply.
                device.Busy = false;
                device.Disconnected = false;
                AISGComm.SendMsgWithTimeOut();
                if (AISGComm.aisg_no_reply)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("No Response to message from module"));
                }
                else if (AISGComm.messageGarbled)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("Message from module garbled"));
                }
                else
                {

                    // Unlike the XID tests, an XID reply is not accepted here. Only UA passes.
                    if (AISGComm.msg_in.frameType != (byte)AISGComm.frameTypes.frameTypeUnnumberedAcknowledge)
                    {
                        retVal.UpdateResult(CSLog.Output.LogTest.Error("Unexpected Response to connect to module command"));
                        return retVal;
                    }
                }
            }
            return retVal;
        }
        #endregion

        #region Soft Reset

        /// <summary>
        /// This wrapper and the ones below pass a one-byte code to SendAISGCommand, which does the
        /// sending and checking. The code is a frame type for some wrappers and a procedure code
        /// for others.
        /// </summary>
        public static Global.TestResult resetSoftware(List<object> args)
        {
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            return SendAISGCommand(shareArgs, (byte)AISGComm.frameTypes.frameTypeReset);
        }

        #endregion

        #region Alarm

        public static Global.TestResult alarmSubscribe(List<object> args)
        {
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            return SendAISGCommand(shareArgs, (byte)AISGComm.frameTypes.frameTypeAlarmSubscribe);
        }

        public static Global.TestResult selfTest(List<object> args)
        {
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            return SendAISGCommand(shareArgs, (byte)AISGComm.frameTypes.frameTypeTestControl);
        }

        public static Global.TestResult getAlarmStatus(List<object> args)
        {
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            return SendAISGCommand(shareArgs, (byte)AISGComm.frameTypes.frameTypeAlarmStatus);
        }

        public static Global.TestResult clearActiveAlarms(List<object> args)
        {
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            return SendAISGCommand(shareArgs, (byte)AISGComm.frameTypes.frameTypeClearActiveAlarms);
        }

        #endregion

        #region Device configuration
        public static Global.TestResult getDeviceData(List<object> args)
        {
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            return SendAISGCommand(shareArgs, (byte)AISGComm.frameTypes.frameTypeGetData);
        }

        public static Global.TestResult setDeviceData(List<object> args)
        {
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            return SendAISGCommand(shareArgs, (byte)AISGComm.frameTypes.frameTypeSetData);
        }
        #endregion

        #region RET Actuator Tilt
        /// <summary>
        /// Passes a procedure code rather than a frame type through the same byte parameter of
        /// SendAISGCommand.
        /// </summary>
        public static Global.TestResult calibrate(List<object> args)
        {
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            return SendAISGCommand(shareArgs, (byte)AISGComm.procedureCodes.calibrate);
        }

        /// <summary>
        /// True when the mode includes a write: SerialWriteAndReadUntilDone or SerialWriteTick.
        /// SerialReadTick returns false.
        /// </summary>
        private static bool PreSerialPortCondition(ExecutionMode executionMode)
        {
            return executionMode == ExecutionMode.SerialWriteAndReadUntilDone ||
                   executionMode == ExecutionMode.SerialWriteTick;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||. SerialWriteAndReadUntilDone is true whatever done is,
        /// SerialReadTick is true only when done is true, and SerialWriteTick is always false.
        /// </summary>
        private static bool PostSerialPortCondition(ExecutionMode executionMode, bool done)
        {
            return executionMode == ExecutionMode.SerialWriteAndReadUntilDone ||
                   executionMode == ExecutionMode.SerialReadTick && done;
        }

        /// <summary>
        /// Checks the last exchange against expectingFrameType and logs any failure into
        /// testResult. It also builds a two-line grid message that starts with the device address.
        /// </summary>
        private static void PostTest(byte address, Global.TestResult testResult, byte expectingFrameType, out string uiResultsMsg)
        {
            string errorLogMessage = null;

            // The flags are checked in the same order as elsewhere: no reply, then garbled, then
            // frame type. Only the first problem found is reported.
            if (AISGComm.aisg_no_reply)
            {
                errorLogMessage = "No Response to message from module";
            }
            else if (AISGComm.messageGarbled)
            {
                 errorLogMessage = "Message from module garbled";
            }
            else
            {
                // Both frame types are printed in hex through Utils.Get0xString so the mismatch
                // can be read from the log.
                if (AISGComm.msg_in.frameType != expectingFrameType)
                {
                    errorLogMessage = string.Format("Unexpected Response from module: {0}. It is expected {1}", Utils.Get0xString(AISGComm.msg_in.frameType), Utils.Get0xString(expectingFrameType));
                }
            }

            if(errorLogMessage != null)
            {
                testResult.UpdateResult(CSLog.Output.LogTest.Error(errorLogMessage));
            }
            else
            {
                // With no error, the text becomes the success message. For address 3 the output is
                // "3:\n\t\t\t\t\tWell done!".
                errorLogMessage = "Well done!";
            }

            /**
             * As the format restriction of Grid View, the new line, "\n\t\t\t\t\t", needs to be added, otherwise, viewing the grid will be messed up.
             */
            uiResultsMsg = string.Format("{0}:\n\t\t\t\t\t{1}", address, errorLogMessage);
        }

        /* 2018-08-20, for RET Actuator Tilt*/
        public static Global.TestResult getTilt(List<object> args)
        {
            // Sends GetTilt through SendAISGCommand. setTilt also uses this call to read back the
            // position after a move.
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            return SendAISGCommand(shareArgs, (byte)AISGComm.frameTypes.frameTypeGetTilt);
        }

        /// <summary>
        /// Called once per tick for one subunit, it runs one step of a move that is driven by
        /// dutFound.ProcessingStatus. ReadyForTesting chooses a target and starts the move. Moving
        /// polls the busy device. Stop, which a tick can reach in the same call, reads the tilt
        /// back and checks it within tiltTolerance. The finally block records the outcome and
        /// advances TestedMovements, whose parity decides the next target.
        /// </summary>
        public static Global.TestResult setTilt(List<object> args)
        {
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            PollStopwatchTimer timeout = new PollStopwatchTimer();
            uint maxVal = 0, minVal = 0, newTarget = 0;
            // One tolerance of 2 serves two purposes: it is the step size in the ALWAYS MIN AND
            // MAX mode and the allowed error in the final position check.
            int tiltTolerance = 2;

            Device device = null;
            DUT dutFound = null;
            Subunit subunitundertest = null;

            // The DUT is chosen by matching DeviceID, and the first match wins.
            foreach (DUT d in shareArgs.system.DUTs)
            {
                if (d.Information.DeviceID == shareArgs.DeviceID)
                {
                    dutFound = d;
                    break;
                }
            }

            foreach (Subunit su in dutFound.Subunits)
            {
                if (su.Information.SubunitNr == shareArgs.SubunitNr)
                {
                    subunitundertest = su;
                    // The failure trace is cleared on every call. It therefore ends up holding
                    // only what is appended when a move stops.
                    subunitundertest.FailedAISGTrace = string.Empty;
                    break;
                }
            }

            try
            {
                // Returning here still runs the finally block. That block skips the record-keeping
                // because subunitundertest is null, but it still merges retVal into
                // shareArgs.Result.
                if (subunitundertest == null)
                {
                    retVal.AddResult(CSLog.Output.LogTest.Error("Subunit #" + shareArgs.SubunitNr + " not found"));

                    return retVal;
                }

                string aisgTrace = string.Empty;
                // Start phase: this branch runs only when the DUT is idle and ready for a new
                // movement.
                if (dutFound.ProcessingStatus == enumProcessingStatus.ReadyForTesting)
                {
                    retVal.UpdateResult(testPrerequisites(ref device, shareArgs.DeviceID));
                    Utils.sleep(100);
                    if (retVal.status == Global.TestResult.enumTestStatus.Pass)
                    {
                        // The end-position flags are cleared before each new movement. They are
                        // set again only if the target chosen below is the final one.
                        subunitundertest.TargetPosition = 0;
                        subunitundertest.MovedToEndPosition = false;
                        dutFound.MovedToEndPosition = false;

                        Random rnd = new Random();
                        // The upper bound of Random.Next is exclusive. With MinTilt 0 and MaxTilt
                        // 100, newTarget falls in 0..99. If MinTilt is greater than MaxTilt the
                        // call throws, and the catch block records that as an error.
                        newTarget = (uint)rnd.Next((int)subunitundertest.Information.MinTilt, (int)subunitundertest.Information.MaxTilt);
                        if (subunitundertest.TestParam.MovingRange.ToUpper() == "CUSTOM")
                        {
                            // CustomMax is used only if it is above MinTilt and at most MaxTilt.
                            // With limits 0..100, CustomMax 80 gives 80 and CustomMax 120 falls
                            // back to 100.
                            maxVal = subunitundertest.TestParam.CustomMax > subunitundertest.Information.MaxTilt ||
                                     subunitundertest.TestParam.CustomMax <= subunitundertest.Information.MinTilt ?
                                     subunitundertest.Information.MaxTilt :
                                     subunitundertest.TestParam.CustomMax;
                            // CustomMin is used only if it is at least MinTilt and below MaxTilt.
                            // With limits 0..100, CustomMin 20 gives 20 and CustomMin 100 falls
                            // back to 0.
                            minVal = subunitundertest.TestParam.CustomMin >= subunitundertest.Information.MaxTilt ||
                                     subunitundertest.TestParam.CustomMin < subunitundertest.Information.MinTilt ?
                                     subunitundertest.Information.MinTilt :
                                     subunitundertest.TestParam.CustomMin;
                        }
                        else
                        {
                            maxVal = subunitundertest.Information.MaxTilt;
                            minVal = subunitundertest.Information.MinTilt;
                        }

                        switch (subunitundertest.TestParam.MovingRange.ToUpper())
                        {
                            // RANDOM starts from newTarget, which is drawn from the full
                            // MinTilt..MaxTilt range and not from the custom limits.
                            case "RANDOM":
                                subunitundertest.TargetPosition = newTarget;
                                // On odd movement counts the target is replaced by the configured
                                // end position and the movement is marked final. An unrecognized
                                // EndOfPosition keeps the random target but is still marked final.
                                if (subunitundertest.TestedMovements % 2 == 1)
                                {
                                    switch (subunitundertest.TestParam.EndOfPosition.ToUpper())
                                    {
                                        case "MIN":
                                            subunitundertest.TargetPosition = minVal;
                                            break;
                                        case "MAX":
                                            subunitundertest.TargetPosition = maxVal;
                                            break;
                                        case "CUSTOM VALUE":
                                            subunitundertest.TargetPosition = subunitundertest.TestParam.EndValue;
                                            break;
                                        default:
                                            // keep random position
                                            break;
                                    }

                                    subunitundertest.MovedToEndPosition = true;
                                    dutFound.MovedToEndPosition = true;
                                }
                                break;
                            // This mode walks by tiltTolerance from the current tilt toward one
                            // end, then turns around. MoveToMax holds the direction between calls.
                            case "ALWAYS MIN AND MAX":
                                uint tmpVal = 0;
                                if (subunitundertest.MoveToMax)
                                {
                                    // Example: with maxVal 100 and CurrentTilt 97, 99 is below
                                    // 100, so the target is 99. On the next move CurrentTilt is
                                    // 99, 101 is at least 100, so the target snaps to 100 and the
                                    // direction flips.
                                    if (subunitundertest.Information.CurrentTilt + tiltTolerance >= maxVal)
                                    {
                                        tmpVal = maxVal;
                                        subunitundertest.MoveToMax = false;
                                        // in case the subunit does not move back to minimum
                                        if (!subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("MIN"))
                                        {
                                            subunitundertest.MovedToEndPosition = true;
                                            dutFound.MovedToEndPosition = true;
                                        }
                                    }
                                    else
                                    {
                                        tmpVal = (uint)(subunitundertest.Information.CurrentTilt + tiltTolerance);
                                    }
                                }
                                else
                                {
                                    // This mirrors the climb. With minVal 0 and CurrentTilt 3, the
                                    // target is 1. At CurrentTilt 1, -1 is at most 0, so the
                                    // target becomes 0 and the direction turns up.
                                    if (subunitundertest.Information.CurrentTilt - tiltTolerance <= minVal)
                                    {
                                        tmpVal = minVal;
                                        subunitundertest.MoveToMax = true;
                                        // At the minimum the sweep ends unless EndOfPosition names
                                        // MAX. In that case the walk continues upward.
                                        if (!subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("MAX"))
                                        {
                                            subunitundertest.MovedToEndPosition = true;
                                            dutFound.MovedToEndPosition = true;
                                        }
                                    }
                                    else
                                    {
                                        tmpVal = (uint)(subunitundertest.Information.CurrentTilt - tiltTolerance);
                                    }
                                }
                                subunitundertest.TargetPosition = tmpVal;

                                break;
                            // Without RANDOM or ALWAYS MIN AND MAX, the target alternates: odd
                            // counts go to maxVal and even counts go to minVal. An EndOfPosition
                            // matching the side being reached, or RANDOM, marks that movement as
                            // the final one.
                            default:
                                // set to max or min depending on end of position
                                if (subunitundertest.TestedMovements % 2 == 1)
                                {
                                    subunitundertest.TargetPosition = maxVal;
                                    if (subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("MAX") ||
                                        subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("RANDOM"))
                                    {
                                        subunitundertest.MovedToEndPosition = true;
                                        dutFound.MovedToEndPosition = true;
                                    }
                                    else if (subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("CUSTOM VALUE"))
                                    {
                                        // On an odd count, CUSTOM VALUE replaces maxVal with
                                        // EndValue and marks the movement final.
                                        subunitundertest.TargetPosition = subunitundertest.TestParam.EndValue;
                                        subunitundertest.MovedToEndPosition = true;
                                        dutFound.MovedToEndPosition = true;
                                    }
                                }
                                else
                                {
                                    subunitundertest.TargetPosition = minVal;
                                    if (subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("MIN") ||
                                        subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("RANDOM"))
                                    {
                                        subunitundertest.MovedToEndPosition = true;
                                        dutFound.MovedToEndPosition = true;
                                    }
                                }

                                break;

                        }

                        // Product types containing APC but not SAU get vendor command 0xE1 before
                        // the move. KB and DB variants also get vendor command 0x60.
                        if (dutFound.Information.ProductType.ToUpper().Contains("APC") &&
                            !dutFound.Information.ProductType.ToUpper().Contains("SAU"))
                        {

                            if (device != null && dutFound != null && subunitundertest != null)
                            {
                                SendVendorCommand(shareArgs, 0xE1);
                                Utils.sleep(100);
                                if (dutFound.Information.ProductType.ToUpper().Contains("KB") ||
                                    dutFound.Information.ProductType.ToUpper().Contains("DB"))
                                {
                                    if (retVal.status == Global.TestResult.enumTestStatus.Pass)
                                    {
                                        // If vendor command 0x60 does not pass, the device is
                                        // polled through the shared AISGPoller instead of the test
                                        // failing. The status of retVal is not changed.
                                        Global.TestResult result = SendVendorCommand(shareArgs, 0x60);
                                        if (result.status != Global.TestResult.enumTestStatus.Pass)
                                        {
                                            AISGPoller.getSharedInstance().pollDevice(device);
                                        }
                                        Utils.sleep(100);
                                    }
                                    // The motor jam retry count is saved before the move so that
                                    // it can later be compared with the value stored after the
                                    // move at Stop.
                                    subunitundertest.Information.MotorJamRetriesBefore = subunitundertest.MotorJamRetries;
                                }
                            }
                        }

                        if (retVal.status == Global.TestResult.enumTestStatus.Pass)
                        {
                            CSLog.Output.LogTest.Info("Move subunit " + subunitundertest.Information.SubunitID + " to " + subunitundertest.TargetPosition.ToString());
                            // MoveStartTime is the reference for the TimeoutSec check in the
                            // Moving phase.
                            dutFound.MoveStartTime = DateTime.Now;
                            // The target is stored little-endian in two bytes. For a target of 300
                            // the bytes are 0x2C, 0x01.
                            dutFound.DeliveryParam = new byte[] { (byte)(subunitundertest.TargetPosition & 0xFF), (byte)((subunitundertest.TargetPosition >> 8) & 0xFF) };
                            // SendAISGCommandScript sends the SetTilt procedure and appends the
                            // exchange to aisgTrace through the ref parameter.
                            retVal.UpdateResult(SendAISGCommandScript(device, dutFound, subunitundertest, (byte)AISGComm.procedureCodes.bpcSetTilt, ref aisgTrace));
                        }

                        // || short-circuits, so device.Busy is read only when the status is not
                        // Fail. A Fail, or a device that is already idle, stops the move now. A
                        // busy device moves the state to Moving for the next tick.
                        if (retVal.status == Global.TestResult.enumTestStatus.Fail || device.Busy == false)
                        {
                            if (aisgTrace != null && aisgTrace != string.Empty)
                                subunitundertest.FailedAISGTrace += aisgTrace;
                            dutFound.ProcessingStatus = enumProcessingStatus.Stop;
                        }
                        else
                        {
                            dutFound.ProcessingStatus = enumProcessingStatus.Moving;
                        }
                    }
                }
                else if (dutFound.ProcessingStatus == enumProcessingStatus.Moving)
                {
                    // The Moving phase uses the prerequisite check without polling, so the device
                    // is not polled while its move is in progress.
                    retVal.UpdateResult(testPrerequisitesNoPolling(ref device, shareArgs.DeviceID));
                    if (retVal.status == Global.TestResult.enumTestStatus.Pass)
                    {
                        /** 2019-04-01, improvement:
                         *  When failures with "Rx missing data" occurred, retry to detect it "several" times*
                         */
                        Global.TestResult busyRetVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                        // Up to three attempts are made. A Fail whose text contains "Rx missing
                        // data" is discarded on attempts 0 and 1 and the call is repeated. The
                        // third attempt's result is kept whatever it is. Any other outcome ends
                        // the loop at once.
                        for (int failureRetry = 0; failureRetry < 3; failureRetry++)
                        {
                            busyRetVal = SendAISGCommandScript(device, dutFound, subunitundertest, (byte)AISGComm.procedureCodes.bpcSetTilt, ref aisgTrace);

                            if (busyRetVal.status == Global.TestResult.enumTestStatus.Fail &&
                                busyRetVal.results.Contains ("Rx missing data") && failureRetry < 2)
                            {
                                busyRetVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                            }
                            else
                            {
                                break;
                            }                            
                        }
                        retVal.UpdateResult(busyRetVal);
                        Utils.sleep(100);
                        // The timeout is measured from MoveStartTime. With TimeoutSec 60, a tick
                        // 61 s after the start fails the move even if the device still reports
                        // busy.
                        if ((DateTime.Now - dutFound.MoveStartTime).TotalSeconds > dutFound.TimeoutSec)
                        {
                            Global.TestResult tim_retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Fail, "Timeout value of device reaching expect position exceeded!");
                            retVal.UpdateResult(tim_retVal);
                            Utils.sleep(50);
                        }
                    }

                    // This uses the same short-circuit as the start phase. Fail or idle leads to
                    // Stop, and busy stays Moving.
                    if (retVal.status == Global.TestResult.enumTestStatus.Fail || device.Busy == false)
                    {
                        if (aisgTrace != null && aisgTrace != string.Empty)
                            subunitundertest.FailedAISGTrace += aisgTrace;
                        dutFound.ProcessingStatus = enumProcessingStatus.Stop;
                    }
                    else
                    {
                        dutFound.ProcessingStatus = enumProcessingStatus.Moving;
                    }
                }
                // This check is not an else branch, so a move that finished in either phase above
                // is verified in the same call.
                if (dutFound.ProcessingStatus == enumProcessingStatus.Stop)
                {
                    Global.TestResult tempRetVal;
                    // Unlike the start phase, this check does not require APC in the product type.
                    // Every KB or DB product that is not SAU gets vendor command 0x60 and has its
                    // jam count stored.
                    if ((dutFound.Information.ProductType.ToUpper().Contains("KB") ||
                         dutFound.Information.ProductType.ToUpper().Contains("DB")) &&
                         !dutFound.Information.ProductType.ToUpper().Contains("SAU"))
                    {
                        if (retVal.status == Global.TestResult.enumTestStatus.Pass)
                        {
                            Global.TestResult result = SendVendorCommand(shareArgs, 0x60);
                            if (result.status != Global.TestResult.enumTestStatus.Pass)
                            {
                                AISGPoller.getSharedInstance().pollDevice(device);
                            }
                            Utils.sleep(100);
                        }
                        subunitundertest.Information.MotorJamRetriesAfter = subunitundertest.MotorJamRetries;
                    }
                    tempRetVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                    // GetTilt is sent before the comparison below, which reads
                    // subunitundertest.Information.CurrentTilt as the final position.
                    tempRetVal = SendAISGCommand(shareArgs, (byte)AISGComm.frameTypes.frameTypeGetTilt);
                    Utils.sleep(100);
                    if (tempRetVal.status == Global.TestResult.enumTestStatus.Fail)
                    {
                        retVal.UpdateResult(tempRetVal);
                    }
                    else
                    {
                        // The allowed window is the target plus or minus 2. For a target of 50,
                        // tilts from 48 to 52 pass, and 47 or 53 fails with both values in the
                        // message.
                        if (subunitundertest.Information.CurrentTilt < subunitundertest.TargetPosition - tiltTolerance
                            || subunitundertest.Information.CurrentTilt > subunitundertest.TargetPosition + tiltTolerance)
                        {
                            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Fail, "Expecting position: " + subunitundertest.TargetPosition.ToString() + ", but current position is: " + subunitundertest.Information.CurrentTilt.ToString() + ".");
                            retVal.UpdateResult(result);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception, including one from Random.Next or a null reference in this block,
                // becomes an error in retVal. The finally block then handles it like any other
                // failure.
                retVal.UpdateResult(CSLog.Output.LogTest.Error(exp.Message));
            }
            finally
            {
                // On failure the sweep state is marked finished and the temporary counters are
                // cleared. For APC products that are not SAU, vendor command 0x61 is sent and the
                // AISG trace is saved. The DUT is forced to Stop.
                if (retVal.status == Global.TestResult.enumTestStatus.Fail && subunitundertest != null)
                {
                    // A failed ALWAYS MIN AND MAX walk is marked as at its end position, so the
                    // sweep does not continue from a failed step.
                    if (subunitundertest.TestParam.MovingRange.ToUpper() == "ALWAYS MIN AND MAX")
                    {
                        subunitundertest.MovedToEndPosition = true;
                        dutFound.MovedToEndPosition = true;
                    }
                    subunitundertest.TemporaryMovementCouters = string.Empty;
                    if (dutFound.Information.ProductType.ToUpper().Contains("APC") &&
                         !dutFound.Information.ProductType.ToUpper().Contains("SAU"))
                    {
                        // Vendor command 0x61 is sent only to a device that is present, responding
                        // and connected.
                        if (device != null && !device.NotResponding && !device.Disconnected && dutFound != null && subunitundertest != null)
                        {
                            SendVendorCommand(shareArgs, 0x61);
                            Utils.sleep(100);

                        }
                        SaveAISGTrace();
                    }
                    // With FailureLogOnly set, only failures are recorded, and they are recorded
                    // here. Without it, every finished movement is recorded in the block below, so
                    // each stopped movement gets at most one record.
                    if (Global.globalSettings.FailureLogOnly)
                        AddedTestRecord(shareArgs.system, dutFound, subunitundertest, retVal);
                    dutFound.ProcessingStatus = enumProcessingStatus.Stop;
                }

                if (dutFound.ProcessingStatus == enumProcessingStatus.Stop && subunitundertest != null)
                {
                    if (!Global.globalSettings.FailureLogOnly)
                        AddedTestRecord(shareArgs.system, dutFound, subunitundertest, retVal);
                    dutFound.MoveEndTime = DateTime.Now;
                    // Incrementing TestedMovements flips the odd or even parity that chooses min,
                    // max or the end position for the next movement.
                    subunitundertest.TestedMovements++;
                }
                // Every call, finished or not, merges its result into the shared script result.
                shareArgs.Result.UpdateResult(retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Sends one SetTilt step at the link level. An idle device gets a new command frame with
        /// the target. A busy device gets the saved frame resent as a Poll. The reply then updates
        /// the link counters and the Busy and Disconnected flags that later calls depend on.
        /// </summary>
        private static Global.TestResult setTiltStartScript(Device device, ref Subunit subunitundertest)
        {
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            // Nothing is sent to a device already marked disconnected.
            if (device.Disconnected)
            {
                retVal.UpdateResult(CSLog.Output.LogTest.Error("Device disconnected"));
                return retVal;
            }
            // While the device is busy, the frame saved in Msg_Out is reused as a Poll, so no new
            // command or sequence number goes out.
            if (device.Busy)
            {
                AISGComm.msg_out = subunitundertest.Msg_Out;
                AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypePoll;
            }
            else
            {
                // The sequence number wraps modulo 8. After SNRM has set SeqNo to 7, the first
                // command goes out with 0.
                device.SeqNo = (byte)((device.SeqNo + 1) & 7);
                AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypeCommand;
                AISGComm.aisgMsgOutAddEp((byte)AISGComm.procedureCodes.bpcSetTilt, device.AISGVersion); //0x33
                // The target goes out as two octets, low byte first, in the same order as
                // DeliveryParam in setTilt.
                AISGComm.aisgMsgOutAddOctet((byte)(subunitundertest.TargetPosition & 0xFF));
                AISGComm.aisgMsgOutAddOctet((byte)((subunitundertest.TargetPosition >> 8) & 0xFF));
                // The built command is kept on the subunit so that later busy polls can resend it.
                subunitundertest.Msg_Out = AISGComm.msg_out;
            }
            // Address, counters, P/F bit and a fresh Identifier are filled in for both the command
            // frame and the poll frame.
            AISGComm.msg_out.address = device.Address;
            AISGComm.msg_out.seqNo = device.SeqNo;
            AISGComm.msg_out.ackNo = device.AckNo;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut();
            if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
            {
                if (AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeResponse)
                {
                    // decodeMsgIn returns a flag set. Each CheckErrorInDecodeMsgInResult call
                    // below tests one condition in that set.
                    int msgInDecodingResult = AISGComm.decodeMsgIn(device);

                    if (AISGComm.CheckErrorInDecodeMsgInResult(msgInDecodingResult, AISGComm.decodeMsgInSuccess))
                    {
                        // A decoded response advances AckNo modulo 8, clears Busy and restarts the
                        // poll stopwatch before the payload is inspected.
                        device.AckNo = (byte)((device.AckNo + 1) & 7);
                        device.Busy = false;
                        device.PollStopWatch.Restart();
                        // The first payload byte is the procedure answer. Success must be exactly
                        // one byte long, and Fail is followed by return codes.
                        if (AISGComm.msg_in.payload.Length != 0)
                        {
                            if (AISGComm.msg_in.payload[0] == (byte)AISGComm.procedureCodes.success)
                            {
                                if (AISGComm.msg_in.payload.Length != 1)
                                {
                                    retVal.UpdateResult(CSLog.Output.LogTest.Error("More than one byte in payload after Success"));
                                }
                                return retVal;
                            }
                            else if (AISGComm.msg_in.payload[0] == (byte)AISGComm.procedureCodes.fail)
                            {
                                // Each return code after Fail is checked against the codes valid
                                // for SetTilt. Valid codes are appended as text and set the status
                                // to Fail. The first invalid code logs an error and stops the
                                // loop.
                                for (int i = 1; i < AISGComm.msg_in.payload.Length; i++)
                                {
                                    if (!AISGComm.RETCODE.FAIL_Retcode.validFailRetCodeWithProcedure(AISGComm.msg_in.payload[i], (byte)AISGComm.procedureCodes.bpcSetTilt))
                                    {
                                        retVal.UpdateResult(CSLog.Output.LogTest.Error("Fail with unexpected return code"));
                                        break;
                                    }
                                    else
                                    {
                                        retVal.results += "\r\n" + AISGComm.RETCODE.ConvertToString(AISGComm.msg_in.payload[i], device.ProdNr);
                                        retVal.status = Global.TestResult.enumTestStatus.Fail;
                                    }
                                }
                                return retVal;
                            }
                            else
                            {
                                retVal.UpdateResult(CSLog.Output.LogTest.Error("Unexpected procedure answer after Set Tilt, expected Success, Fail, Busy or Postponed"));
                            }
                        }
                        else
                        {
                            retVal.UpdateResult(CSLog.Output.LogTest.Error("No procedure answer after Set Tilt"));
                        }
                        return retVal;
                    }
                    else if (AISGComm.CheckErrorInDecodeMsgInResult(msgInDecodingResult, AISGComm.decodeMsgInBusy))
                    {
                        // A busy answer still advances AckNo and sets Busy. It returns Pass so
                        // that the caller goes on polling.
                        CSLog.Output.LogTest.Warning("RB responded busy");
                        device.AckNo = (byte)((device.AckNo + 1) & 7);
                        device.Busy = true;
                        return retVal;
                    }
                    // FCS, frame reject and retransmit are tested independently, so one reply can
                    // add several errors.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(msgInDecodingResult, AISGComm.decodeMsgInFCS))
                    {
                        retVal.UpdateResult(CSLog.Output.LogTest.Error("FCS error in Set Tilt answer"));
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(msgInDecodingResult, AISGComm.decodeMsgInFrameReject))
                    {
                        retVal.UpdateResult(CSLog.Output.LogTest.Error("Frame reject in Set Tilt answer"));
                        // After a frame reject, SNRM is sent to reset the link.
                        device.SNRM();
                        CSLog.Output.WriteLine("Device was responding wrongly and did SNRM to recover");
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(msgInDecodingResult, AISGComm.decodeMsgInRetransmit))
                    {
                        retVal.UpdateResult(CSLog.Output.LogTest.Error("Retransmit in Set Tilt answer"));
                    }
                }
                else if (AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeStatus
                          && ((device.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                {
                    // A Status frame whose ackNo equals (SeqNo + 1) & 7 means the command was
                    // taken while the device is still busy. With SeqNo 3, an ackNo of 4 matches.
                    device.Busy = true;
                    return retVal;
                }
                else if (AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeDisconnect)
                {
                    // A Disconnect frame marks the device disconnected, so later calls return at
                    // the first check.
                    device.Disconnected = true;
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("Device disconnected"));
                    return retVal;
                }
            }
            else
            {
                // The two flags are tested separately, so both errors are logged when both are
                // set.
                if (AISGComm.aisg_no_reply)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("No Response to message from module"));
                }
                if (AISGComm.messageGarbled)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("Message from module garbled"));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sends one Poll frame, built from the saved Msg_Out, to collect the result of a SetTilt
        /// already in progress. The reply is handled as in setTiltStartScript, except that each
        /// Fail return code is logged as its own error.
        /// </summary>
        private static Global.TestResult setTiltCompleteScript(Device device, ref Subunit subunitundertest)
        {
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            if (device.Disconnected)
            {
                retVal.UpdateResult(CSLog.Output.LogTest.Error("Device disconnected"));
                return retVal;
            }
            // The device is marked busy before the poll is sent. A successful decoded response is
            // what clears the flag again.
            device.Busy = true;
            // No new sequence number is taken. The poll reuses the saved frame with the device's
            // current SeqNo and AckNo.
            AISGComm.msg_out = subunitundertest.Msg_Out;
            AISGComm.msg_out.frameType = (byte)AISGComm.frameTypes.frameTypePoll;
            AISGComm.msg_out.address = device.Address;
            AISGComm.msg_out.seqNo = device.SeqNo;
            AISGComm.msg_out.ackNo = device.AckNo;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
            AISGComm.SendMsgWithTimeOut();
            if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
            {
                if (AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeResponse)
                {
                    int msgInDecodingResult = AISGComm.decodeMsgIn(device);

                    if (AISGComm.CheckErrorInDecodeMsgInResult(msgInDecodingResult, AISGComm.decodeMsgInSuccess))
                    {
                        device.AckNo = (byte)((device.AckNo + 1) & 7);
                        device.Busy = false;
                        device.PollStopWatch.Restart();
                        if (AISGComm.msg_in.payload.Length != 0)
                        {
                            if (AISGComm.msg_in.payload[0] == (byte)AISGComm.procedureCodes.success)
                            {
                                if (AISGComm.msg_in.payload.Length != 1)
                                {
                                    retVal.UpdateResult(CSLog.Output.LogTest.Error("More than one byte in payload after Success"));
                                }
                                return retVal;
                            }
                            else if (AISGComm.msg_in.payload[0] == (byte)AISGComm.procedureCodes.fail)
                            {
                                for (int i = 1; i < AISGComm.msg_in.payload.Length; i++)
                                {
                                    // Here an invalid return code is logged with its hex value,
                                    // which makes the unexpected code visible in the log.
                                    if (!AISGComm.RETCODE.FAIL_Retcode.validFailRetCodeWithProcedure(AISGComm.msg_in.payload[i], (byte)AISGComm.procedureCodes.bpcSetTilt))
                                    {
                                        retVal.UpdateResult(CSLog.Output.LogTest.Error("Fail with unexpected return code: " + Utils.GetHexString(AISGComm.msg_in.payload[i])));
                                        break;
                                    }
                                    else
                                    {
                                        // Each valid return code is logged as a separate error
                                        // through UpdateResult, not appended to results as the
                                        // start script does.
                                        retVal.UpdateResult(CSLog.Output.LogTest.Error(AISGComm.RETCODE.ConvertToString(AISGComm.msg_in.payload[i], device.ProdNr)));
                                    }
                                }
                                return retVal;
                            }
                            else
                            {
                                retVal.UpdateResult(CSLog.Output.LogTest.Error("Unexpected procedure answer after Set Tilt, expected Success, Fail, Busy or Postponed"));
                            }
                        }
                        else
                        {
                            retVal.UpdateResult(CSLog.Output.LogTest.Error("No procedure answer after Set Tilt"));
                        }
                        return retVal;
                    }
                    else if (AISGComm.CheckErrorInDecodeMsgInResult(msgInDecodingResult, AISGComm.decodeMsgInBusy))
                    {
                        CSLog.Output.LogTest.Warning("RB responded busy");
                        device.AckNo = (byte)((device.AckNo + 1) & 7);
                        device.Busy = true;
                        return retVal;
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(msgInDecodingResult, AISGComm.decodeMsgInFCS))
                    {
                        retVal.UpdateResult(CSLog.Output.LogTest.Error("FCS error in Set Tilt answer"));
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(msgInDecodingResult, AISGComm.decodeMsgInFrameReject))
                    {
                        retVal.UpdateResult(CSLog.Output.LogTest.Error("Frame reject in Set Tilt answer"));
                        device.SNRM();
                        CSLog.Output.WriteLine("Device was responding wrongly and did SNRM to recover");
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(msgInDecodingResult, AISGComm.decodeMsgInRetransmit))
                    {
                        retVal.UpdateResult(CSLog.Output.LogTest.Error("Retransmit in Set Tilt answer"));
                    }
                }
                else if (AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeStatus
                          && ((device.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                {
                    // As in the start script, a Status frame that acknowledges the next sequence
                    // number keeps the device busy and returns Pass.
                    device.Busy = true;
                    return retVal;
                }
                else if (AISGComm.msg_in.frameType == (byte)AISGComm.frameTypes.frameTypeDisconnect)
                {
                    device.Disconnected = true;
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("Device disconnected"));
                    return retVal;
                }
            }
            else
            {
                if (AISGComm.aisg_no_reply)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("No Response to message from module"));
                }
                if (AISGComm.messageGarbled)
                {
                    retVal.UpdateResult(CSLog.Output.LogTest.Error("Message from module garbled"));
                }
            }
            return retVal;
        }

        /// <summary>
        /// A one-shot SetTilt followed by a GetTilt, both through SendAISGCommand, with none of the
        /// state machine used by setTilt.
        /// </summary>
        public static Global.TestResult setTiltNormal(List<object> args)
        {
            ShareScriptArgs shareArgs = (ShareScriptArgs)args[0];
            Global.TestResult retVal = SendAISGCommand(shareArgs, (byte)AISGComm.procedureCodes.bpcSetTilt);
            // GetTilt is sent even when SetTilt failed, and its result is merged into the same
            // TestResult, so a failure from either call shows in the returned status.
            retVal.UpdateResult(SendAISGCommand(shareArgs, (byte)AISGComm.frameTypes.frameTypeGetTilt));
            return retVal;
        }
        #endregion
    }
}
