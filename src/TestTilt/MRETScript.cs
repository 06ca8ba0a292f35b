/*
 * Runs AISG conformance and tilt-movement test steps against devices on a shared bus. Each step is
 * a static method that takes a List<object> whose first element is a ShareScriptArgs and returns a
 * Global.TestResult that starts as Pass and is narrowed through UpdateResult or AddResult. Every
 * step that talks to a device fills the static AISGComm.msg_out, calls SendMsgWithTimeOut, then
 * reads aisg_no_reply, messageGarbled and msg_in, so the steps share one message buffer and must
 * run one at a time. Most steps first call testPrerequisites to resolve the Device for the
 * DeviceID, and many hand a procedure code to SendAISGCommand. antennaSetTilt is called again for
 * each movement and moves a DUT through ReadyForTesting, Moving and Stop, recording each finished
 * movement and bumping the count that selects the next target.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Swap_Configuration.AISG;
using static Swap_Configuration.CSLog;
using Swap_Configuration;

namespace Swap_Configuration.TestTilt
{
    //Write test method here as static
    // The first argument must always be a list of objects
    public class MRETScript : SharedScript
    {
        /// <summary>
        /// One listener instance held for the class, created when the class is first used and
        /// shared by all of its static steps.
        /// </summary>
        private static TextboxTraceListener textboxTraceListener = new TextboxTraceListener();

        /// <summary>
        /// Groups the inputs for a device-data set case: the DUT, the subunit number, the field to
        /// write, the adversarial condition to provoke and a description for the log. The
        /// constructor copies each argument into the property of the same name.
        /// </summary>
        public class AntennaSetDeviceDataArgs
        {
            public DUT dut { get; set; }
            public string SubunitNr { get; set; }
            public Swap_Configuration.AISG.Fields.enumFieldNo fieldNo { get; set; }
            public enumAdversarial adversarial { get; set; }
            public string testDescription { get; set; }
            public AntennaSetDeviceDataArgs(DUT dut, string SubunitNr, Swap_Configuration.AISG.Fields.enumFieldNo fieldNo, enumAdversarial adversarial, string testDescription)
            {
                this.dut = dut;
                this.SubunitNr = SubunitNr;
                this.fieldNo = fieldNo;
                this.adversarial = adversarial;
                this.testDescription = testDescription;
            }
        }
        /// <summary>
        /// Adversarial conditions a set-device-data case can ask for. The values are explicit and
        /// not sequential, with None as 0, so any cast to or from a number must use these exact
        /// values.
        /// </summary>
        public enum enumAdversarial
        {
            None = 0,
            FormatError = 36,
            MotorJam = 2,
            ActuatorJam = 3,
            Busy = 5,
            CheckSumError = 6,
            HardwareError = 17,
            OutOfRange = 19,
            NotCalibrated = 14,
            NotConfigured = 15,
            UnknownProcedure = 25,
            UnsupportedValue = 28,
            UnsupportedProcedure = 37,
            WorkingSWMissing = 33,
            InvalidFileContent = 34,
            ReadOnly = 29,
            UnknownParameter = 30
        }

        /// <summary>
        /// Finds device type substance
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult deviceTypeSubstance(List<object> args)
        {
            // The result starts as Pass. Each check below feeds a failure into it, and the early
            // returns hand it back with the failure already recorded.
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Device device = null;

            // args must be non-empty and its first element must be a ShareScriptArgs; otherwise
            // the index or the cast throws before anything is sent.
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            // testPrerequisites fills device through the ref argument. device stays null unless
            // the prerequisites pass, which is why all device use sits inside the Pass check.
            result.UpdateResult(testPrerequisites(ref device, sharedargs.DeviceID));

            if (result.status == Global.TestResult.enumTestStatus.Pass)
            {

                //AISG 2.0 only
                if (device.AISGVersion != enumAISGVersion.enumAISG20)
                {
                    // Devices that are not AISG 2.0 fail here and return before any frame is sent.
                    result.UpdateResult(Output.LogTest.Error("Serial number readout command not supported for "));
                    return result;
                }

                Output.LogTest.Step("Send AISG command to device to get device type substance");
                // msg_out is shared by every step, so each field is set afresh and parameters and
                // user are replaced with new objects. This drops any values a previous step left
                // in them.
                AISGComm.msg_out.address = device.Address;
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.UI_FRAME;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();
                AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();

                // The request carries the 2-byte field {0x11, 0x00}; the reply must match it exactly.
                AISGComm.msg_out.parameters.user.device_type_substance = new byte[] { 0x11, 0x00 };
                // Waits up to 500 ms. The outcome is read from AISGComm.aisg_no_reply,
                // messageGarbled and msg_in rather than from a return value.
                AISGComm.SendMsgWithTimeOut(500);

                if (result.status == Global.TestResult.enumTestStatus.Pass)
                {
                    // Order matters: no reply is checked before garbled, and only a clean reply is
                    // inspected. Both UI and UA frames count as a valid reply.
                    if (AISGComm.aisg_no_reply)
                        result.UpdateResult(Output.LogTest.Error("AISG no response!"));
                    else if (AISGComm.messageGarbled)
                        result.UpdateResult(Output.LogTest.Error("Message garbled!"));
                    else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.UI_FRAME
                                  || AISGComm.msg_in.frameType == AISGComm.enumFrameType.U_UA_R0)
                    {
                        // check data in message parameter length
                        if (AISGComm.msg_in.parameters.user.device_type_substance.Length != 2)
                        {
                            // The length check guards the two index reads below, so a reply of 0
                            // or 1 bytes fails here instead of throwing.
                            result.UpdateResult(Output.LogTest.Error("String has not expected length!"));
                            return result;
                        }

                        // Both bytes must equal the requested 0x11, 0x00; for example, a reply of
                        // 0x11, 0x01 fails.
                        if ((AISGComm.msg_in.parameters.user.device_type_substance[0] != 0x11) ||
                            (AISGComm.msg_in.parameters.user.device_type_substance[1] != 0x00))
                        {
                            result.UpdateResult(Output.LogTest.Error("Device type subtance not match"));
                        }

                    }
                    else if (AISGComm.msg_in.frameType != AISGComm.enumFrameType.U_UA_R0
                              && AISGComm.msg_in.frameType != AISGComm.enumFrameType.UI_FRAME)
                    {
                        result.UpdateResult(Output.LogTest.Error("AISG Error. Unexpected frame type"));
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Assigns device address with device type in Ericsson Mode
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult addressAssignWithDeviceTypeEricssonMode(List<object> args)
        {
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Device device = null;

            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];
            int counter = 0;

            // Counts devices in DeviceTable whose runtime type is exactly MRETDevice. Because
            // GetType() equality is used, instances of derived types are not counted.
            foreach (Device de in DeviceTable.Devices)
            {
                if (de.GetType() == typeof(MRETDevice))
                {
                    counter++;
                }
            }
            // With two or more such devices the step fails before prerequisites are checked or
            // anything is sent. Zero or one device lets it continue.
            if (counter > 1)
            {
                result.UpdateResult(Output.LogTest.Error("More than one MRET device can not be connected together in Ericsson Mode"));
                return result;
            }

            result.UpdateResult(testPrerequisites(ref device, sharedargs.DeviceID));

            if (result.status == Global.TestResult.enumTestStatus.Pass)
            {

                //AISG 2.0 only
                if (device.AISGVersion != enumAISGVersion.enumAISG20)
                {
                    result.UpdateResult(Output.LogTest.Error("Serial number readout command not supported for "));
                    return result;
                }

                //Reset device
                Output.LogTest.Step("Send AISG command to Reset the device.");
                // First a reset is sent to the device's current address with the reset_device
                // flag. The reply to this frame is not inspected.
                AISGComm.msg_out.address = device.Address;
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.UI_FRAME;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();
                AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();                

                AISGComm.msg_out.parameters.user.reset_device = true;
                AISGComm.SendMsgWithTimeOut(300);

                // Gives the device 3 s to come back from the reset before it is addressed.
                Utils.sleep(3000);

                //Send address command
                Output.LogTest.Step("Send AISG command to device to get device type substance");
                // The address assignment goes to the broadcast address and carries the device's
                // own Address as hdlc_address plus device type 0x11, so the device is given the
                // address the table already holds for it.
                AISGComm.msg_out.address = AISGComm.BROADCAST_ADDRESS;
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.UI_FRAME;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();
                AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();

                AISGComm.msg_out.parameters.user.hdlc_address = device.Address;                
                AISGComm.msg_out.parameters.user.device_type = 0x11; //RCU
                Utils.sleep(100);
                AISGComm.SendMsgWithTimeOut(300);

                if (result.status == Global.TestResult.enumTestStatus.Fail)
                {
                    result.UpdateResult(Output.LogTest.Error("Address Assign failed!"));
                }
               
                if (AISGComm.aisg_no_reply)
                    result.UpdateResult(Output.LogTest.Error("AISG no response!"));
                else if (AISGComm.messageGarbled)
                    result.UpdateResult(Output.LogTest.Error("Message garbled!"));
                else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.UI_FRAME
                              || AISGComm.msg_in.frameType == AISGComm.enumFrameType.U_UA_R0)
                {                    
                    // The reply's unique_id is turned into a string and compared as text with
                    // sharedargs.DeviceID, so it must come back in exactly the same form.
                    // device_type must also echo 0x11.
                    var uid = Utils.bytesToString(AISGComm.msg_in.parameters.user.unique_id);

                    if (uid != sharedargs.DeviceID || AISGComm.msg_in.parameters.user.device_type != 0x11)
                    {
                        result.UpdateResult(Output.LogTest.Error("Device type subtance not match"));
                    }

                }
                else if (AISGComm.msg_in.frameType != AISGComm.enumFrameType.U_UA_R0
                            && AISGComm.msg_in.frameType != AISGComm.enumFrameType.UI_FRAME)
                {
                    result.UpdateResult(Output.LogTest.Error("AISG Error. Unexpected frame type"));
                }
            }

            // SNRM runs only when every earlier step passed. It moves the newly addressed device
            // into normal response mode so later I-frame steps can talk to it.
            if(result.status == Global.TestResult.enumTestStatus.Pass)
            {
                //Send SNRM
                Output.LogTest.Step("Send SNRM command to new device to get NRM state");
                device.SNRM();
            }
            
            return result;
        }

        /// <summary>
        /// Scans for the device by its device ID in Ericsson Mode
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult scanWithDeviceIDEricssonMode(List<object> args)
        {
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Device device = null;

            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];
            // First two characters of the device ID; Substring throws if DeviceID is shorter than
            // 2 characters.
            string DeviceID_Left = sharedargs.DeviceID.Substring(0, 2);            

            result.UpdateResult(testPrerequisites(ref device, sharedargs.DeviceID));

            if (result.status == Global.TestResult.enumTestStatus.Pass)
            {
                //Set NDM.
                Output.LogTest.Step("Disconnect bus from tester and reconnect it with AISG Device");
                // The bus is disconnected from the tester before the broadcast find and is
                // reconnected only on a matching reply.
                device.disconnectFromBus();

                //Send device Find with device ID
                AISGComm.msg_out.address = AISGComm.BROADCAST_ADDRESS;
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.UI_FRAME;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();
                AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();

                // Seven-byte mask and ID: positions 0-1 take the first two characters and
                // positions 2-6 the last five. Each copied position gets an all-0xff mask, so
                // every copied byte must match.
                AISGComm.msg_out.parameters.user.bit_mask = new byte[7];
                AISGComm.msg_out.parameters.user.unique_id = new byte[7];

                Array.Copy(new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff }, 0, AISGComm.msg_out.parameters.user.bit_mask, 2, 5);
                // Array.Copy takes exactly 5 bytes here and 2 below, so stringToBytes must yield
                // at least that many or Array.Copy throws. A 7-character ID is covered exactly;
                // for a 9-character ID the characters at positions 2 and 3 fall between the two
                // slices and are not sent.
                Array.Copy(Utils.stringToBytes(sharedargs.DeviceID.Substring(sharedargs.DeviceID.Length-5, 5)), 0, AISGComm.msg_out.parameters.user.unique_id, 2, 5);

                Array.Copy(new byte[] { 0xff, 0xff }, 0, AISGComm.msg_out.parameters.user.bit_mask, 0, 2);
                Array.Copy(Utils.stringToBytes(DeviceID_Left), 0, AISGComm.msg_out.parameters.user.unique_id, 0, 2);

                AISGComm.SendMsgWithTimeOut(300);
                // The logged ID shows only the last five characters, although the search also used
                // the first two.
                Output.LogTest.Step("Send Device find with Device ID : " + sharedargs.DeviceID.Substring(sharedargs.DeviceID.Length - 5, 5));

                if (AISGComm.aisg_no_reply)
                    result.UpdateResult(Output.LogTest.Error("AISG no response!"));
                else if (AISGComm.messageGarbled)
                    result.UpdateResult(Output.LogTest.Error("Message garbled!"));
                else
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.UI_FRAME
                              || AISGComm.msg_in.frameType == AISGComm.enumFrameType.U_UA_R0)
                {
                    // Success needs the full decoded unique_id to equal DeviceID and the device
                    // type to be 0x11.
                    var uid = Utils.bytesToString(AISGComm.msg_in.parameters.user.unique_id);
                    if (uid != sharedargs.DeviceID || AISGComm.msg_in.parameters.user.device_type != 0x11)
                    {
                        result.UpdateResult(Output.LogTest.Error("Unique ID not match"));
                    }
                    else
                    {
                        Output.LogTest.Step("Send SNRM command to device to get NRM state");
                        Output.LogTest.Step("Send SNRM command to new device to get NRM state");
                        // On a match the serial number is stored as the step's result text and the
                        // bus is reconnected. Every other outcome after the disconnect leaves the
                        // bus disconnected.
                        result.results = "Device found with Serial No. : " + uid;
                        device.connectToBus();
                    }
                }
            }

            return result;
        }



        /// <summary>
        /// Device address assign
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult addressAssign(List<object> args)
        {
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Device device = null;

            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            result.UpdateResult(testPrerequisites(ref device, sharedargs.DeviceID));

            if (result.status == Global.TestResult.enumTestStatus.Pass)
            {

                //Send address command
                Output.LogTest.Step("Assigning device address");
                // Assigns HDLC address 1 by broadcast, selecting the device by its full unique ID.
                AISGComm.msg_out.address = AISGComm.BROADCAST_ADDRESS;
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.UI_FRAME;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();
                AISGComm.msg_out.parameters.user = new AISGComm.Identifier.USER_GROUP();

                // The whole DeviceID string is converted to bytes here, unlike the scan step,
                // which sends only seven bytes taken from the two ends of the ID.
                AISGComm.msg_out.parameters.user.unique_id = Utils.stringToBytes(sharedargs.DeviceID);
                AISGComm.msg_out.parameters.user.hdlc_address = 1;
                Utils.sleep(100);
                AISGComm.SendMsgWithTimeOut(300);

                if (AISGComm.aisg_no_reply)
                    result.UpdateResult(Output.LogTest.Error("AISG no response!"));
                else if (AISGComm.messageGarbled)
                    result.UpdateResult(Output.LogTest.Error("Message garbled!"));
                else
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.UI_FRAME
                              || AISGComm.msg_in.frameType == AISGComm.enumFrameType.U_UA_R0)
                {
                    var uid = Utils.bytesToString(AISGComm.msg_in.parameters.user.unique_id);
                    // Same echo check as the other address steps: the unique ID text and device
                    // type 0x11 must both match.
                    if (uid != sharedargs.DeviceID || AISGComm.msg_in.parameters.user.device_type != 0x11)
                    {
                        result.UpdateResult(Output.LogTest.Error("Device type subtance not match"));
                    }
                }
                else if (AISGComm.msg_in.frameType != AISGComm.enumFrameType.U_UA_R0
                            && AISGComm.msg_in.frameType != AISGComm.enumFrameType.UI_FRAME)
                {
                    result.UpdateResult(Output.LogTest.Error("AISG Error. Unexpected frame type"));
                }
                
            }
            return result;
        }

        


        /// <summary>
        /// Test routine to Set Normal Mode
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult SNRM(List<object> args)
        {
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Device device = null;

            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            result.UpdateResult(testPrerequisites(ref device, sharedargs.DeviceID));

            if (result.status == Global.TestResult.enumTestStatus.Pass)
            {

                Output.LogTest.Step("Set Normal Mode");
                // SNRM is a U frame sent to the device's own address with an empty parameter set.
                AISGComm.msg_out.address = device.Address;
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.U_SNRM;
                AISGComm.msg_out.seqNo = 0;
                AISGComm.msg_out.ackNo = 0;
                AISGComm.msg_out.pf = 1;
                AISGComm.msg_out.parameters = new AISGComm.Identifier();

                // The local link counters are reset alongside the SNRM. AckNo becomes 0 and SeqNo
                // becomes 7, so the next I-frame built by antennaSetTiltStartScript uses (7 + 1) &
                // 7 = 0. Busy and Disconnected are cleared so polling starts fresh.
                device.AckNo = 0;
                device.SeqNo = 7;
                device.Busy = false;
                device.Disconnected = false;

                Utils.sleep(100);
                AISGComm.SendMsgWithTimeOut(300);

                // A missing reply or a garbled reply fails the step and returns at once.
                if (AISGComm.aisg_no_reply)
                {
                    result.UpdateResult(Output.LogTest.Error("AISG no response!"));
                    return result;
                }
                else if (AISGComm.messageGarbled)
                {
                    result.UpdateResult(Output.LogTest.Error("Message garbled!"));
                    return result;
                }

                // Only a UA frame (U_UA_R0) is accepted here; a UI frame, which the other steps
                // allow, fails this one.
                if (AISGComm.msg_in.frameType != AISGComm.enumFrameType.U_UA_R0)
                {
                    result.UpdateResult(Output.LogTest.Error("AISG Error. Unexpected frame type"));
                }                

            }
            return result;
        }


        /// <summary>
        /// Test routine to reset the device by software
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult resetSoftware(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            // Delegates to SendAISGCommand with the ResetDevice procedure code. The shared helper
            // does the sending and checking, and its result is returned unchanged.
            return SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.ResetDevice);
        }



        /// <summary>
        /// Test script to perform AISG 1.1 Revert to Bootloader 
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult aisg11Revert(List<object> args)
        {
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);


            Output.WriteLine("Waiting for background aisg processing to finich");
            // aisg11Revert_task performs the revert while this step only logs around it. The step
            // returns Pass whatever happens, since result is never updated.
            AISGComm.aisg11Revert_task();
            //Wait until all AISG background has finished
            Output.WriteLine("AISG ready!");
            return result;
        }

        /// <summary>
        /// Test script to perform AISG 1.1 Revert to Bootloader 
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult aisg11Revert_Broadcast(List<object> args)
        {
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);

            // Broadcast variant: calls AISGComm.aisg11Revert and, like the task variant, returns
            // Pass without checking anything.
            AISGComm.aisg11Revert();

            return result;
        }

        /// <summary>
        /// Test script to perform AISG 2.0 Reset 
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult aisg20Reset(List<object> args)
        {

            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);

            Output.WriteLine("Waiting for background aisg processing to finich");
            // Same shape as aisg11Revert: the result is not updated, so the step reports Pass
            // regardless of the reset outcome.
            AISGComm.aisg20Reset_task();
            //Wait until all AISG background has finished
            Output.WriteLine("AISG ready!");

            return result;
        }

        /// <summary>
        /// Broadcast AISG 2.0 reset with a log line before and after. It also returns an untouched
        /// Pass result.
        /// </summary>
        public static Global.TestResult aisg20Reset_Broadcast(List<object> args)
        {

            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Output.WriteLine("aisg20Reset_Broadcast beginning");
            AISGComm.aisg20Reset_Broadcast();
            Output.WriteLine("AISG ready!");
            return result;
        }

        /// <summary>
        /// Test script to perform get Info Procedure
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult getInfo(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            return SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.GetInfo);
        }

        /// <summary>
        /// Test script to perform alarm subscribe Procedure
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult alarmSubscribe(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            return SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.AlarmSubscribe);
        }

        /// <summary>
        /// Test script to perform get selftest Procedure
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult selfTest(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            return SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.SelfTest);
        }

        /// <summary>
        /// Test script to perform get Antenna Procedure-number of antennas
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult antennaGetNumberAntennas(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            return SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.AntennaNbrAntennas);
        }

        /// <summary>
        /// Test script to perform get Antenna Procedure-get alarm status
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult antennaGetAlarmStatus(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            return SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.AntennaGetAlarmStatus);
        }

        /// <summary>
        /// Test script to perform get Antenna Procedure-clear active alarms
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult antennaClearActiveAlarms(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            return SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.AntennaClearAlarms);
        }

        /// <summary>
        /// Test script to perform get Antenna Procedure-get device data
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult antennaGetDeviceData(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            return SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.AntennaGetDeviceData);
        }

        /// <summary>
        /// Test script to perform get Antenna Procedure-set device data
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult antennaSetDeviceData(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            return SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.AntennaSetDeviceData);
        }

        /// <summary>
        /// Test script to perform get Antenna Procedure-calibrate
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult antennaCalibrate(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            return SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.AntennaCalibrate);
        }

        /// <summary>
        /// Test script to perform get Antenna Procedure-get tilt
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult antennaGetTilt(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];

            return SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.AntennaGetTilt);
        }

        /// <summary>
        /// Test script to perform get Antenna Procedure-set tilt
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult antennaSetTilt(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            PollStopwatchTimer temptimer = new PollStopwatchTimer();
            uint max_value;
            uint min_value;
            uint randomPosition;
            // Allowed difference between the target and the read-back tilt, in the same units as
            // the tilt values; for example, a target of 100 accepts readings from 98 to 102.
            int Deviation = 2;            
            Device device = null;            

            DUT dutundertest = null;
            Subunit subunitundertest = null;
            // Picks the first DUT whose DeviceID matches; the loop breaks on the first hit.
            foreach (DUT curDUT in sharedargs.system.DUTs)
            {
                if (curDUT.Information.DeviceID == sharedargs.DeviceID)
                {
                    dutundertest = curDUT;
                    break;
                }
            }

            // Picks the subunit by SubunitNr and clears its FailedAISGTrace, so the trace kept for
            // a failure holds only what this call appends.
            foreach (Subunit cursubunit in dutundertest.Subunits)
            {
                if (cursubunit.Information.SubunitNr == sharedargs.SubunitNr)
                {
                    subunitundertest = cursubunit;
                    subunitundertest.FailedAISGTrace = string.Empty;
                    break;
                }
            }

            try
            {
                // A missing subunit fails the step and returns. The finally block still runs,
                // skips its subunit-dependent parts and passes the failure to sharedargs.Result.
                if (subunitundertest == null)
                {
                    result.AddResult(Output.LogTest.Error("Unable to find matching subunit instance, check none of the tabs under incomplete devices does have a name change in one of the tabs. The Subunit test run for subunit nr: " + sharedargs.SubunitNr + "Failed"));
                    return result;
                }

                string aisgTrace = string.Empty;

                // ProcessingStatus drives the step across calls. ReadyForTesting chooses a target
                // and starts the move, Moving polls it, and Stop, which can be reached in the same
                // call, reads the tilt back and checks it.
                if (dutundertest.ProcessingStatus == enumProcessingStatus.ReadyForTesting)
                {
                    result.UpdateResult(testPrerequisites(ref device, sharedargs.DeviceID));
                    Utils.sleep(100);
                    if (result.status == Global.TestResult.enumTestStatus.Pass)
                    {
                        // Target and end-of-run flags are cleared before a new target is chosen.
                        // The cases below set MovedToEndPosition again when this movement is the
                        // last one.
                        subunitundertest.TargetPosition = 0;
                        subunitundertest.MovedToEndPosition = false;
                        dutundertest.MovedToEndPosition = false;

                        Random rand = new Random();
                        // Random.Next excludes its upper bound, so the value lies in [MinTilt,
                        // MaxTilt - 1]. It is drawn on every call but used only by RANDOM POINTS,
                        // and Next throws if MinTilt exceeds MaxTilt.
                        randomPosition = (uint)rand.Next((int)subunitundertest.Information.MinTilt, (int)subunitundertest.Information.MaxTilt);

                        if (subunitundertest.TestParam.MovingRange.ToUpper() == "FULL RANGE")
                        {
                            // In FULL RANGE the custom limits apply only when they sit inside the
                            // device range: CustomMax must satisfy MinTilt < CustomMax <= MaxTilt,
                            // and CustomMin must satisfy MinTilt <= CustomMin < MaxTilt. For
                            // example, with a range of 0-120, CustomMax 150 falls back to 120
                            // while CustomMin 20 is kept.
                            max_value = (subunitundertest.TestParam.CustomMax > subunitundertest.Information.MaxTilt ||
                                        subunitundertest.TestParam.CustomMax <= subunitundertest.Information.MinTilt)
                                                ? subunitundertest.Information.MaxTilt : subunitundertest.TestParam.CustomMax;

                            min_value = (subunitundertest.TestParam.CustomMin >= subunitundertest.Information.MaxTilt ||
                                        subunitundertest.TestParam.CustomMin < subunitundertest.Information.MinTilt)
                                                 ? subunitundertest.Information.MinTilt : subunitundertest.TestParam.CustomMin;
                        }
                        else
                        {
                            // Other ranges always use the device limits.
                            max_value = subunitundertest.Information.MaxTilt;
                            min_value = subunitundertest.Information.MinTilt;
                        }

                        switch (subunitundertest.TestParam.MovingRange.ToUpper())
                        {
                            case "RANDOM POINTS":
                                // Even movement counts go to the random point. Odd counts go to
                                // the configured end position and mark the run as finished; for
                                // example, TestedMovements 3 with CUSTOM MAX targets max_value. An
                                // unrecognised EndOfPosition keeps the random target but still
                                // ends the run.
                                subunitundertest.TargetPosition = randomPosition;
                                if (subunitundertest.TestedMovements % 2 == 1)
                                {
                                    switch (subunitundertest.TestParam.EndOfPosition.ToUpper())
                                    {
                                        case "CUSTOM MIN":
                                            subunitundertest.TargetPosition = min_value;
                                            break;
                                        case "CUSTOM MAX":
                                            subunitundertest.TargetPosition = max_value;
                                            break;
                                        case "CUSTOM VALUE":
                                            subunitundertest.TargetPosition = subunitundertest.TestParam.EndValue;
                                            break;
                                        default:
                                            break;
                                    }
                                    subunitundertest.MovedToEndPosition = true;
                                    dutundertest.MovedToEndPosition = true;
                                }
                                break;
                            case "SINGLE STEP":
                                uint tempPosition = 0;
                                // SINGLE STEP moves two units at a time in the MoveToMax direction
                                // and flips direction on reaching a limit. For example, with max
                                // 120, a current tilt of 117 targets 119, while 118 clamps to 120
                                // and turns back.
                                if (subunitundertest.MoveToMax)
                                {
                                    if (subunitundertest.Information.CurrentTilt + 2 < max_value)
                                    {
                                        tempPosition = subunitundertest.Information.CurrentTilt + 2;
                                    }
                                    else
                                    {
                                        tempPosition = max_value;
                                        subunitundertest.MoveToMax = false;
                                        // Reaching max ends the run unless the end position is
                                        // CUSTOM MIN, in which case the sweep continues downward.
                                        if (!subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("CUSTOM MIN"))
                                        {
                                            subunitundertest.MovedToEndPosition = true;
                                            dutundertest.MovedToEndPosition = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // The cast to int makes CurrentTilt - 2 signed, so a tilt of 1
                                    // gives -1 and clamps to min instead of wrapping round as an
                                    // unsigned subtraction would.
                                    if ((int)subunitundertest.Information.CurrentTilt - 2 > (int)min_value)
                                    {
                                        tempPosition = subunitundertest.Information.CurrentTilt - 2;
                                    }
                                    else
                                    {
                                        tempPosition = min_value;
                                        subunitundertest.MoveToMax = true;
                                        // Reaching min ends the run unless the end position is
                                        // CUSTOM MAX.
                                        if (!subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("CUSTOM MAX"))
                                        {
                                            subunitundertest.MovedToEndPosition = true;
                                            dutundertest.MovedToEndPosition = true;
                                        }
                                    }
                                }

                                subunitundertest.TargetPosition = tempPosition;
                                break;
                            case "FULL RANGE":
                            default:
                                // FULL RANGE alternates by parity: TestedMovements 0, 2 and so on
                                // go to min, and 1, 3 and so on go to max. The run ends on the
                                // side named by EndOfPosition, or on either side when it contains
                                // FORGET.
                                if (subunitundertest.TestedMovements % 2 == 1)
                                {
                                    subunitundertest.TargetPosition = max_value;
                                    if (subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("CUSTOM MAX") ||
                                        subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("FORGET"))
                                    {
                                        subunitundertest.MovedToEndPosition = true;
                                        dutundertest.MovedToEndPosition = true;
                                    }
                                    else if (subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("CUSTOM VALUE"))
                                    {
                                        // CUSTOM VALUE replaces the max target with EndValue and
                                        // ends the run.
                                        subunitundertest.TargetPosition = subunitundertest.TestParam.EndValue;
                                        subunitundertest.MovedToEndPosition = true;
                                        dutundertest.MovedToEndPosition = true;
                                    }
                                }
                                else
                                {
                                    subunitundertest.TargetPosition = min_value;
                                    if (subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("CUSTOM MIN") ||
                                        subunitundertest.TestParam.EndOfPosition.ToUpper().Contains("FORGET"))
                                    {
                                        subunitundertest.MovedToEndPosition = true;
                                        dutundertest.MovedToEndPosition = true;
                                    }
                                }
                                break;
                        }

                        // Vendor preparation runs only for product types containing MRET but not
                        // MRET_FAM, compared in upper case. The result of the bootloader-mode
                        // command is ignored.
                        if (dutundertest.Information.ProductType.ToUpper().Contains("MRET") && !dutundertest.Information.ProductType.ToUpper().Contains("MRET_FAM"))
                        {
                            if (device != null && dutundertest != null && subunitundertest != null)
                            {                                
                                SendVendorCommand(sharedargs, (byte)AISGComm.enumProcedures.SetStartBootloaderMode);
                                Utils.sleep(100);

                                if (dutundertest.Information.ProductType.ToUpper().Contains("EMRET") || dutundertest.Information.ProductType.ToUpper().Contains("EOPTILT"))
                                {                                    
                                    if (result.status == Global.TestResult.enumTestStatus.Pass)
                                    {
                                        // EMRET and EOPTILT products also switch the frame counter
                                        // to UDP. If that fails, the device is polled through the
                                        // shared poller, and the motor-jam retry count is captured
                                        // before the move.
                                        Global.TestResult restudp = SendVendorCommand(sharedargs, (byte)AISGComm.enumProcedures.SetAisgRxFrameCounterEnableUdp);
                                        if (restudp.status != Global.TestResult.enumTestStatus.Pass)
                                        {
                                            AISGPoller.getSharedInstance().pollDevice(device);
                                        }
                                        Utils.sleep(100);
                                    }
                                    subunitundertest.Information.MotorJamRetriesBefore = subunitundertest.MotorJamRetries;
                                }
                            }
                        }

                        if (result.status == Global.TestResult.enumTestStatus.Pass)
                        {
                            dutundertest.MoveStartTime = DateTime.Now;
                            // DeliveryParam holds the target in little-endian order; for example,
                            // a target of 300 (0x012C) gives { 0x2C, 0x01 }. MoveStartTime starts
                            // the timeout that is measured in the Moving state.
                            dutundertest.DeliveryParam = new byte[] { (byte)(subunitundertest.TargetPosition & 0xff), (byte)((subunitundertest.TargetPosition >> 8) & 0xff) };

                            // SendAISGCommandScript appends to aisgTrace through ref and can leave
                            // device.Busy set, which decides the next state below.
                            result.UpdateResult(SendAISGCommandScript(device, dutundertest, subunitundertest, (byte)AISGComm.enumProcedures.AntennaSetTilt, ref aisgTrace, true));
                        }

                        Utils.sleep(100);

                        // A failure, or a device no longer busy because the move already
                        // completed, goes straight to Stop so the final check runs in this call.
                        // Otherwise the DUT waits in Moving for the next call.
                        if (result.status == Global.TestResult.enumTestStatus.Fail || device.Busy == false)
                        {
                            if (aisgTrace != null && aisgTrace != string.Empty)
                                subunitundertest.FailedAISGTrace += aisgTrace;

                            dutundertest.ProcessingStatus = enumProcessingStatus.Stop;
                        }
                        else
                        {
                            dutundertest.ProcessingStatus = enumProcessingStatus.Moving;
                        }
                    }
                }
                else if (dutundertest.ProcessingStatus == enumProcessingStatus.Moving)
                {
                    
                        //Check does device initiate polling
                        result.AddResult(testPrerequisitesNoPolling(ref device, sharedargs.DeviceID));
                        // Polls up to three times. A failure whose text contains CRC is retried on
                        // the first two attempts, and the result of the third attempt is kept
                        // whatever it is.
                        if (result.status == Global.TestResult.enumTestStatus.Pass)
                        {
                            Global.TestResult pollingResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                            for (int c = 0; c < 3; c++)
                            {
                                pollingResult = SendAISGCommandScript(device, dutundertest, subunitundertest, (byte)AISGComm.enumProcedures.AntennaSetTilt, ref aisgTrace, true);
                                Utils.sleep(100);
                                if (pollingResult.status == Global.TestResult.enumTestStatus.Fail && pollingResult.results.Contains("CRC") && c < 2)
                                {
                                    pollingResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            result.UpdateResult(pollingResult);
                            // Independently of polling, a move running longer than TimeoutSec
                            // since MoveStartTime adds a failure.
                            if ((DateTime.Now - dutundertest.MoveStartTime).TotalSeconds > dutundertest.TimeoutSec)
                            {
                                Global.TestResult motorJamFault = new Global.TestResult(Global.TestResult.enumTestStatus.Fail,
                                    "Unable to observe final position due to heartbeat communication timeout, possible late in detecting motor jam");
                                result.UpdateResult(motorJamFault);
                            }
                        }
                        // Same state transition as after the first send: stop on failure or
                        // completion, otherwise stay in Moving.
                        if (result.status == Global.TestResult.enumTestStatus.Fail || device.Busy == false)
                        {
                            if (aisgTrace != null && aisgTrace != string.Empty)
                                subunitundertest.FailedAISGTrace += aisgTrace;

                            dutundertest.ProcessingStatus = enumProcessingStatus.Stop;
                        }
                        else
                        {
                            dutundertest.ProcessingStatus = enumProcessingStatus.Moving;
                        }                    
                }

                if (dutundertest.ProcessingStatus == enumProcessingStatus.Stop)
                {

                    // After the move, EMRET and EOPTILT products (not MRET_FAM) get the UDP
                    // frame-counter command again, with a poll on failure. The motor-jam retry
                    // count after the move is stored for comparison with the one saved before it.
                    if ((dutundertest.Information.ProductType.ToUpper().Contains("EMRET") ||dutundertest.Information.ProductType.ToUpper().Contains("EOPTILT")) && !dutundertest.Information.ProductType.ToUpper().Contains("MRET_FAM"))
                    {
                        if (result.status == Global.TestResult.enumTestStatus.Pass)
                        {
                            Global.TestResult resetResult = SendVendorCommand(sharedargs, (byte)AISGComm.enumProcedures.SetAisgRxFrameCounterEnableUdp);
                            Utils.sleep(100);
                            if (resetResult.status != Global.TestResult.enumTestStatus.Pass)
                            {
                                AISGPoller.getSharedInstance().pollDevice(device);                                
                            }                            
                        }
                        subunitundertest.Information.MotorJamRetriesAfter = subunitundertest.MotorJamRetries;
                    }
                    Global.TestResult GetCurrentTiltResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                    // Reads the tilt back. A failed read fails the step and returns, leaving the
                    // finally block to record it.
                    GetCurrentTiltResult = SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.AntennaGetTilt);

                    Utils.sleep(100);

                    if (GetCurrentTiltResult.status == Global.TestResult.enumTestStatus.Fail)
                    {
                        result.UpdateResult(GetCurrentTiltResult);
                        return result;
                    }

                    // Within tolerance means TargetPosition - 2 <= CurrentTilt <= TargetPosition +
                    // 2; for example, a target of 100 with a reading of 97 fails because 97 < 98.
                    if (((subunitundertest.Information.CurrentTilt) < (subunitundertest.TargetPosition - Deviation)) ||
                     (subunitundertest.Information.CurrentTilt) > (subunitundertest.TargetPosition + Deviation))
                    {
                        Global.TestResult testResult = new Global.TestResult(Global.TestResult.enumTestStatus.Fail, "TargetTilt:" + subunitundertest.TargetPosition.ToString() + ", current tilt :" + subunitundertest.Information.CurrentTilt.ToString() + ", Deviation is out of range");
                        result.UpdateResult(testResult);
                    }


                }

            }
            catch (Exception ex)
            {
                // Any exception becomes a failure carrying its message, and the finally block then
                // records it like any other failure.
                result.UpdateResult(Output.LogTest.Error(ex.Message));
            }
            finally
            {
                // On failure with a known subunit, a SINGLE STEP sweep is marked finished and the
                // temporary counters are cleared. EMRET and EOPTILT devices that still respond are
                // switched back to the TCP/IP frame counter and the AISG trace is saved. Finally
                // the DUT is forced to Stop.
                if (result.status == Global.TestResult.enumTestStatus.Fail && subunitundertest != null)
                {                    
                    if (subunitundertest.TestParam.MovingRange.ToUpper() == "SINGLE STEP")
                    {
                        subunitundertest.MovedToEndPosition = true;
                        dutundertest.MovedToEndPosition = true;
                    }

                    subunitundertest.TemporaryMovementCouters = string.Empty;
                    if ((dutundertest.Information.ProductType.ToUpper().Contains("EMRET") || dutundertest.Information.ProductType.ToUpper().Contains("EOPTILT")) && !dutundertest.Information.ProductType.ToUpper().Contains("MRET_FAM"))
                    {
                        if (device != null && !(device.NotResponding || device.Disconnected) && dutundertest != null && subunitundertest != null)
                        {
                            SendVendorCommand(sharedargs, (byte)AISGComm.enumProcedures.SetAisgRxFrameCounterEnableTcpip);
                            Utils.sleep(100);
                        }
                        SaveAISGTrace();
                    }
                    // With FailureLogOnly the record is written here, and only for failures.
                    if (Global.globalSettings.FailureLogOnly)
                        AddedTestRecord(sharedargs.system, dutundertest, subunitundertest, result);
                    dutundertest.ProcessingStatus = enumProcessingStatus.Stop;
                }

                // Each stopped movement is recorded once: here when FailureLogOnly is off, or
                // above for failures when it is on. Incrementing TestedMovements flips the parity
                // that picks the next target.
                if (dutundertest.ProcessingStatus == enumProcessingStatus.Stop && subunitundertest != null)
                {
                    if (!Global.globalSettings.FailureLogOnly)
                        AddedTestRecord(sharedargs.system, dutundertest, subunitundertest, result);

                    dutundertest.MoveEndTime = DateTime.Now;
                    subunitundertest.TestedMovements++;
                }
                // Every call, including the intermediate Moving polls, passes its outcome to the
                // shared sharedargs.Result.
                sharedargs.Result.UpdateResult(result);
            }
            return result;
        }

        /// <summary>
        /// Starts or queries a set-tilt procedure on a subunit. When the device is not busy, it
        /// advances SeqNo modulo 8, builds a fresh I_NR0 frame with the procedure, the subunit
        /// number and the 16-bit target, and saves the frame in Msg_Out. When the device is busy,
        /// it resends the saved frame as I_NR1. Busy then reflects the reply and tells the caller
        /// whether to query again.
        /// </summary>
        private static Global.TestResult antennaSetTiltStartScript(Device device, ref Subunit subunitundertest)
        {
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);

            if (device.Disconnected)
            {
                result.UpdateResult(Output.LogTest.Error("Failed device.Disconnected "));
                return result;
            }


            if (!device.Busy)
            {
                // The sequence number wraps modulo 8; for example, after SNRM set it to 7, (7 + 1)
                // & 7 = 0.
                device.SeqNo = (byte)(((device.SeqNo + 1) & 7));

                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_NR0;
                AISGComm.aisgMsgOutAddEp((byte)AISGComm.enumProcedures.AntennaSetTilt, device.AISGVersion);
                // The subunit octet is SubunitNr with the ANTENNA plus underscore prefix removed
                // and parsed as a number; Convert.ToInt16 throws on a non-numeric remainder. The
                // target follows as the low byte, then the high byte.
                AISGComm.aisgMsgOutAddOctet((byte)(Convert.ToInt16(subunitundertest.Information.SubunitNr.Replace(SharedScript.ANTENNA + "_", ""))), 0);
                AISGComm.aisgMsgOutAddOctet((byte)(subunitundertest.TargetPosition & 0xff), 0);
                AISGComm.aisgMsgOutAddOctet((byte)((subunitundertest.TargetPosition >> 8) & 0xff), 0);
                subunitundertest.Msg_Out = AISGComm.msg_out;
            }
            else
            {                
                // The busy path reuses the frame saved when the move started and changes only its
                // frame type to I_NR1, so the device receives a query rather than a new procedure.
                AISGComm.msg_out = subunitundertest.Msg_Out;
                AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_NR1;
            }

            // Addressing and counters are applied after either branch, so a resent frame carries
            // the current SeqNo and AckNo.
            AISGComm.msg_out.address = device.Address;
            AISGComm.msg_out.seqNo = device.SeqNo;
            AISGComm.msg_out.ackNo = device.AckNo;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();

            //Wait for AISG reply. 
            AISGComm.SendMsgWithTimeOut(500);

            if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
            {
                // No AISG error?
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_NR0)
                {
                    //Compare message content with message received
                    int ret = AISGComm.decodeMsgIn(device);
                    //Valid resp?
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, AISGComm.MSGIN_REASON.MSGERROR))
                    {
                        // This branch is treated as the completed response: AckNo advances modulo
                        // 8, Busy clears and PollStopWatch restarts before the payload is checked.
                        device.AckNo = (byte)(((device.AckNo + 1) & 7));
                        device.Busy = false;
                        device.PollStopWatch.Restart();
                        //Check valid length of the payload
                        if (AISGComm.msg_in.payload.Length > 1)
                        {
                            // Payload byte 0 must echo the subunit number and byte 1 is the
                            // status. SUCCESS allows no further bytes, while RET_CODE is followed
                            // by return codes starting at index 2.
                            if (AISGComm.msg_in.payload[0] == (byte)Convert.ToInt16(subunitundertest.Information.SubunitNr.Replace(SharedScript.ANTENNA + "_", "")))
                            {
                                if (AISGComm.msg_in.payload[1] == (byte)AISGComm.enumProcedureValue.AntennaNbrAntennas.SUCCESS)
                                {
                                    if (AISGComm.msg_in.payload.Length != 2)
                                    {
                                        result.UpdateResult(Output.LogTest.Error("Payload has wrong length"));
                                    }

                                }
                                else if (AISGComm.msg_in.payload[1] == (byte)AISGComm.enumProcedureValue.AntennaNbrAntennas.RET_CODE)
                                {

                                    // Each return code is logged as a failure. The first code that
                                    // is not valid for AntennaSetTilt adds its own failure and
                                    // stops the loop.
                                    for (int i = 2; i < AISGComm.msg_in.payload.Length; i++)
                                    {
                                        //Not a fail return value
                                        if (!AISGComm.RETCODE.FAIL_Retcode.validFailRetCodeWithProcedure(AISGComm.msg_in.payload[i], (int)AISGComm.enumProcedures.AntennaSetTilt))
                                        {
                                            result.UpdateResult(Output.LogTest.Error("Invalid fail value retun for get subunit info procedure"));
                                            break;

                                        }
                                        // retcode reported
                                        result.UpdateResult(Output.LogTest.Error(AISGComm.RETCODE.ConvertToString(AISGComm.msg_in.payload[i], device.ProdNr)));

                                    }
                                }
                                else
                                    result.UpdateResult(Output.LogTest.Error("Wrong parameter return value"));
                            }
                            else
                                result.UpdateResult(Output.LogTest.Error("Wrong subunitnrvalue"));

                        }
                        else //Wrong payload lenght
                            result.UpdateResult(Output.LogTest.Error("Payload has wrong length"));
                        return result;
                    }
                    //Invalid respons?
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, AISGComm.MSGIN_REASON.ACKNOWLEDGEDERROR))
                    {
                        // This outcome still advances AckNo and sets Busy, then returns without a
                        // failure so the caller keeps querying.
                        CSLog.Output.LogTest.Warning("Device reports busy false response !");
                        device.AckNo = (byte)(((device.AckNo + 1) & 7));
                        device.Busy = true;
                        return result;
                    }

                    // The CRC, resend and parameter reasons are checked separately, so one reply
                    // can add more than one failure.
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, AISGComm.MSGIN_REASON.CRCERROR))
                    {
                        result.UpdateResult(Output.LogTest.Error("Device reports CRC error"));
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, AISGComm.MSGIN_REASON.MASTERRESEND))
                    {
                        //if action protocol 1, just query till to get the result, no procedure resend
                        //If P/F bit set, device request resend
                        CSLog.Output.WriteLine("Device reports resend of message");
                        result.UpdateResult(Output.LogTest.Error("Device reports resend of message"));
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, AISGComm.MSGIN_REASON.PARAMERROR))
                    {
                        result.UpdateResult(Output.LogTest.Error("Device reports errors in parameters"));
                    }

                }
                else
                {
                    //Query only if ready for query
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_NR1 && ((device.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        // An I_NR1 reply whose ackNo equals SeqNo + 1 modulo 8 means the device
                        // holds the frame but is not done; for example, SeqNo 7 expects ackNo 0.
                        // Busy is set and no failure is recorded.
                        device.Busy = true;
                        return result;
                    }
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.RD_FRAME)
                    {
                        /* NRDM request received (T4) */
                        device.Disconnected = true;
                        // An RD frame marks the device Disconnected, so the next call to either
                        // set-tilt helper fails at its first check.
                        result.UpdateResult(Output.LogTest.Error("Device disconnected due to T4 timeout"));
                        return result;
                    }
                }
            }
            else
            {
                // No reply and garbled are checked independently, and either one adds a failure.
                if (AISGComm.aisg_no_reply)
                    result.UpdateResult(Output.LogTest.Error("AISG no response!"));
                if (AISGComm.messageGarbled)
                    result.UpdateResult(Output.LogTest.Error("AISG garbled response"));
            }
            return result;
        }
        /// <summary>
        /// Queries completion of a set-tilt that was already started by resending the saved frame
        /// as I_NR1 with the current counters. Busy is set before sending and is cleared only when
        /// the reply is decoded as a completed response.
        /// </summary>
        private static Global.TestResult antennaSetTiltCompleteScript(Device device, ref Subunit subunitundertest)
        {
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);

            if (device.Disconnected)
            {
                result.UpdateResult(Output.LogTest.Error("Failed device.Disconnected "));
                return result;
            }

            device.Busy = true;

            // Reuses the frame stored in Msg_Out, which antennaSetTiltStartScript fills when it
            // starts a move.
            AISGComm.msg_out = subunitundertest.Msg_Out;
            AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_NR1;

            AISGComm.msg_out.address = device.Address;
            AISGComm.msg_out.seqNo = device.SeqNo;
            AISGComm.msg_out.ackNo = device.AckNo;
            AISGComm.msg_out.pf = 1;
            AISGComm.msg_out.parameters = new AISGComm.Identifier();
                        
            AISGComm.SendMsgWithTimeOut(500);
                 
            if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
            {
                // No AISG error?
                if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_NR0)
                {
                    //Compare message content with message received
                    int ret = AISGComm.decodeMsgIn(device);
                    //Valid resp?
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, AISGComm.MSGIN_REASON.MSGERROR))
                    {
                        device.AckNo = (byte)(((device.AckNo + 1) & 7));
                        device.Busy = false;
                        device.PollStopWatch.Restart();
                        //Check valid length of the payload
                        if (AISGComm.msg_in.payload.Length > 1)
                        {
                            if (AISGComm.msg_in.payload[0] == (byte)Convert.ToInt16(subunitundertest.Information.SubunitNr.Replace(SharedScript.ANTENNA + "_", "")))
                            {
                                if (AISGComm.msg_in.payload[1] == (byte)AISGComm.enumProcedureValue.AntennaNbrAntennas.SUCCESS)
                                {
                                    if (AISGComm.msg_in.payload.Length != 2)
                                    {
                                        result.UpdateResult(Output.LogTest.Error("Payload has wrong length"));
                                    }

                                }
                                else if (AISGComm.msg_in.payload[1] == (byte)AISGComm.enumProcedureValue.AntennaNbrAntennas.RET_CODE)
                                {

                                    for (int i = 2; i < AISGComm.msg_in.payload.Length; i++)
                                    {
                                        //Not a fail return value
                                        if (!AISGComm.RETCODE.FAIL_Retcode.validFailRetCodeWithProcedure(AISGComm.msg_in.payload[i], (int)AISGComm.enumProcedures.AntennaSetTilt))
                                        {
                                            // Unlike the start helper, an unknown return code is
                                            // logged with its byte value in hex.
                                            result.UpdateResult(Output.LogTest.Error("AISG Return Error-Unknown return message.Resp payload value = :" + Utils.GetHexString(AISGComm.msg_in.payload[i])));
                                            break;

                                        }

                                        // retcode reported
                                        result.UpdateResult(Output.LogTest.Error(AISGComm.RETCODE.ConvertToString(AISGComm.msg_in.payload[i], device.ProdNr)));

                                    }
                                }
                                else
                                    result.UpdateResult(Output.LogTest.Error("Wrong parameter return value"));
                            }
                            else
                                result.UpdateResult(Output.LogTest.Error("Wrong subunitnrvalue"));

                        }
                        else //Wrong payload lenght
                            result.UpdateResult(Output.LogTest.Error("Payload has wrong length"));
                        return result;
                    }
                    //Invalid respons?
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, AISGComm.MSGIN_REASON.ACKNOWLEDGEDERROR))
                    {
                        CSLog.Output.LogTest.Warning("Device reports busy false response !");                      
                        device.AckNo = (byte)(((device.AckNo + 1) & 7));
                        device.Busy = true;
                        return result;
                    }

                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, AISGComm.MSGIN_REASON.CRCERROR))
                    {
                        result.UpdateResult(Output.LogTest.Error("Device reports CRC error"));
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, AISGComm.MSGIN_REASON.MASTERRESEND))
                    {
                        //if action protocol 1, just query till to get the result, no procedure resend
                        //If P/F bit set, device request resend
                        CSLog.Output.WriteLine("Device reports resend of message");
                        result.UpdateResult(Output.LogTest.Error("Device reports resend of message"));
                    }
                    if (AISGComm.CheckErrorInDecodeMsgInResult(ret, AISGComm.MSGIN_REASON.PARAMERROR))
                    {
                        result.UpdateResult(Output.LogTest.Error("Device reports errors in parameters"));
                    }

                }
                else
                {
                    //Query only if ready for query
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_NR1 && ((device.SeqNo + 1) & 7) == AISGComm.msg_in.ackNo)
                    {
                        device.Busy = true;
                        return result;
                    }
                    if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.RD_FRAME)
                    {
                        /* NRDM request received (T4) */
                        device.Disconnected = true;
                        result.UpdateResult(Output.LogTest.Error("Device disconnected due to T4 timeout"));
                        return result;
                    }
                }
            }
            else
            {
                if (AISGComm.aisg_no_reply)
                    result.UpdateResult(Output.LogTest.Error("Compleat response failed - AISG no response!"));
                if (AISGComm.messageGarbled)
                    result.UpdateResult(Output.LogTest.Error("AISG garbled response"));
            }
            return result;
        }

        /// <summary>
        /// Test script to perform Antenna Procedure-set tilt followed by get tilt
        /// </summary>
        /// <param name="args">List of  ObjectSharedArgument</param>
        /// <returns>
        ///  true if the test passed otherwise false.
        /// </returns>
        public static Global.TestResult antennaSetTiltNormal(List<object> args)
        {
            ShareScriptArgs sharedargs = (ShareScriptArgs)args[0];
            // Sets the tilt and then reads it through SendAISGCommand. The read runs even if the
            // set failed, and both outcomes are merged into one result.
            Global.TestResult result = SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.AntennaSetTilt);
            result.UpdateResult(SendAISGCommand(sharedargs, (byte)AISGComm.enumProcedures.AntennaGetTilt));

            return result;
        }
    }
}
