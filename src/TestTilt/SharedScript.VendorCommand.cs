/*
 * Wraps fixed one-byte vendor command codes for a device under test and sends each through a
 * shared polling helper. Each public script entry point takes a ShareScriptArgs from the first
 * list element and passes it with its own code to SendVendorCommand. SendVendorCommand looks up
 * the device, the DUT and an optional subunit, then reissues the command until the device stops
 * reporting busy, a reply fails or a time limit passes. It merges the outcome into the args'
 * result. InsertVendorCommandInProcessing runs the same polling loop for callers that already hold
 * the device objects, and small helpers turn little-endian byte arrays into integers and a string.
 */
using System;
using System.Collections.Generic;
using Swap_Configuration.AISG;
using static Swap_Configuration.CSLog;
using static Swap_Configuration.Global;

namespace Swap_Configuration.TestTilt
{
    public partial class SharedScript
    {
        /// <summary>
        /// Gets the CRET antenna configuration data.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult GetCRETAntennaConfigData(List<object> args)
        {
            // Only the first list element is read, and it must be a ShareScriptArgs or the cast
            // throws before any command is sent.
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            // The returned TestResult has also already been merged into scriptArgs.Result by
            // SendVendorCommand.
            return SendVendorCommand(scriptArgs, 0xAA);
        }

        /// <summary>
        /// Sets the CRET antenna configuration data.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult SetCRETAntennaConfigData(List<object> args)
        {

            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xAB);
        }

        /// <summary>
        /// Gets the CRET motor boost.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult GetCRETMotorBoost(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xA7);
        }

        /// <summary>
        /// Sets the CRET motor boost.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult SetCRETMotorBoost(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xA8);
        }

        /// <summary>
        /// Gets the CRET protocol mode.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult GetCRETProtocolMode(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xBA);
        }

        /// <summary>
        /// Sets the CRET protocol mode.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult SetCRETProtocolMode(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xB8);
        }

        /// <summary>
        /// Cals the CRET encoder.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult CalCRETEncoder(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xD7);
        }

        /// <summary>
        /// Runs the CRET motor.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult CRETRunMotor(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xD6);
        }
        /// <summary>
        /// Gets the CRET drive index.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult GetCRETDriveIndex(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xD8);
        }
        /// <summary>
        /// Sets the CRET drive index.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult SetCRETDriveIndex(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xD9);
        }

        /// <summary>
        /// Sets the CRET Jam Retries.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult SetCRETJamRetires(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xBB);
        }
        /// <summary>
        /// Accelerometers the calibrate mount.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult AccelerometerCalibrateMount(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xDD);
        }
        /// <summary>
        /// Accelerometer message sent from the Feedscript to RET device
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult CRETPingAcceleromter(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xDA);
        }



        /// <summary>
        /// Converts the bytes to int.
        /// </summary>
        /// <param name="byteArr">The byte arr.</param>
        /// <returns></returns>
        public static int ConvertBytesToInt(byte[] byteArr)
        {
            int signedInt = 0;

            // A null array throws on Length, but the exception is only logged, so the method then
            // returns 0.
            try
            {
                for (int ndx = 0; ndx < byteArr.Length; ndx++)
                {
                    // Little-endian sum in which the byte at index n is shifted left by 8*n, so
                    // {0x34, 0x12} gives 0x1234 = 4660.
                    signedInt +=  byteArr[ndx] << (8 * ndx);
                }
            }
            catch (Exception ex)
            {
                Output.WriteLine(ex.Message);
            }

            // Treats the sum as a 16-bit two's complement value: {0xFE, 0xFF} sums to 65534, which
            // is above 0x7FFF, and becomes 65534 - 65536 = -2.
            if (signedInt > 0x7FFF)
            {
                signedInt = signedInt - 0x10000;
            }

            return signedInt;
        }

        /// <summary>
        /// Converts the bytes to u int.
        /// </summary>
        /// <param name="byteArr">The byte arr.</param>
        /// <returns></returns>
        public static uint ConvertBytesToUInt(byte[] byteArr)
        {
            uint unsignedInt = 0;

            try
            {
                for (int ndx = 0; ndx < byteArr.Length; ndx++)
                {
                    // Same little-endian sum as ConvertBytesToInt, but unsigned and with no sign
                    // adjustment, so {0xFE, 0xFF} stays 65534.
                    unsignedInt += Convert.ToUInt32(byteArr[ndx]) << (8 * ndx);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the value summed so far is returned.
                Output.WriteLine(ex.Message);
            }

            return unsignedInt;
        }

        public static string ConvertBytesToString(byte[] byteArr)
        {
            string retVal = string.Empty;

            try
            {
                for (int ndx = 0; ndx < byteArr.Length; ndx++)
                {
                    // Each byte maps to the char with the same code from 0 to 255, with no text
                    // encoding applied, so 0x41 becomes 'A'.
                    char c = Convert.ToChar(byteArr[ndx]);
                    retVal += c.ToString();
                }
            }
            catch (Exception ex)
            {
                Output.WriteLine(ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Sets the position normal.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult SetPositionNormal(List<object> args)
        {
            TestResult result;
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            result = SendVendorCommand(scriptArgs, 0xD4);
            // The second command is always sent after the first, even if the first failed, and
            // UpdateResult folds its outcome into the same result.
            result.UpdateResult(SendVendorCommand((ShareScriptArgs)args[0], 0xE3));
            return result;

        }

        public static TestResult FastSetTiltNormal(List<object> args)
        {
            TestResult result;
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            result = SendVendorCommand(scriptArgs, 0xBC);
            // As in SetPositionNormal, the follow-up code is sent regardless of the first
            // command's outcome.
            result.UpdateResult(SendVendorCommand((ShareScriptArgs)args[0], 0xE3));
            return result;

        }
        /// <summary>
        /// Gets the CRET physical position.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult GetCRETPhysicalPosition(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            return SendVendorCommand(scriptArgs, 0xD3);
        }

        /// <summary>
        /// Gets the device life counters.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static TestResult GetCRETLifeCounters(List<object> args)
        {
            ShareScriptArgs scriptArgs = (ShareScriptArgs)args[0];
            // This code is written in decimal, unlike the hex codes of the other wrappers, and is
            // passed unchanged.
            return SendVendorCommand(scriptArgs, 96);
        }


        /// <summary>
        /// Inserts the vendor command in processing.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="dut">The dut.</param>
        /// <param name="subunitundertest">The subunitundertest.</param>
        /// <param name="ep">The ep.</param>
        /// <returns></returns>
        public static TestResult InsertVendorCommandInProcessing(AISG.Device device, DUT dut, Subunit subunitundertest, byte ep)
        {
            TestResult result = new TestResult(TestResult.enumTestStatus.Pass);
            // Default poll limit in milliseconds; the codes listed below raise it to 240000 ms,
            // which is four minutes.
            Int64 milliTimeOutValue = 1500;
            long interval = 0;
            string deviceIdentifier = string.Empty;


            switch (ep)
            {
                case 0xD4:       //212
                case 0xD5:       //213
                case 0xBC:       //188
                case 0xD0:       //208
                    milliTimeOutValue = 240000;
                    break;
            }

            if (result.status == TestResult.enumTestStatus.Pass)
            {
                if (subunitundertest == null)
                {
                    // Without a subunit, the identifier uses the DUT's device ID, so dut must be
                    // non-null in that case or this line throws.
                    deviceIdentifier = dut.Information.DeviceID + ":";
                }
                else
                {
                    deviceIdentifier = subunitundertest.Information.SubunitID + ":";
                }


                deviceIdentifier += AISGComm.EP.ConvertFacotryEpToString(ep);

                try
                {
                    string msgOut = string.Empty;
                    TestResult processing = new TestResult();
                    //The device may need time to complete the action.
                    stopwatch = new PollStopwatchTimer();
                    stopwatch.Start();
                    interval = 0;

                    do
                    {
                        // Each pass resends the command, and the loop ends on a failed reply, once
                        // device.Busy is false, or when elapsed time reaches the limit. Checks
                        // come about every 50 ms plus the time each send takes.
                        processing = SendVendorCommandScript(device, dut, subunitundertest, ep, ref msgOut, false);
                        if (processing.status == TestResult.enumTestStatus.Fail || device.Busy == false)
                        {
                            break;
                        }
                        Utils.sleep(50);
                        
                        interval = stopwatch.ElapsedMilliseconds;
                    }
                    while (interval < milliTimeOutValue);

                    // Only elapsed time strictly above the limit is reported as a timeout, and
                    // that error replaces the last reply.
                    if (interval > milliTimeOutValue)
                    {
                        processing = CSLog.Output.LogTest.Error("Processing Timed out");
                    }
                    // Only failures are merged, so a last reply that did not fail leaves result at
                    // Pass.
                    if (processing.status == TestResult.enumTestStatus.Fail)
                    {
                        result.UpdateResult(processing);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from sending is logged and turned into a failure instead of
                    // propagating to the caller.
                    result.UpdateResult(CSLog.Output.LogTest.Error(ex.Message));
                }
            }

            return result;
        }

        public static TestResult SendVendorCommand(ShareScriptArgs scriptArgs, byte ep)
        {
            TestResult result = new TestResult(TestResult.enumTestStatus.Pass);
            Swap_Configuration.AISG.Device device = null;
            DUT dut = null;
            Subunit subunitundertest = null;
            long interval = 0;
            // The poll limit comes from ActionCompleteTimeOut for this code, not from the fixed
            // values used by InsertVendorCommandInProcessing.
            long milliTimeOutValue = ActionCompleteTimeOut(ep);
            string deviceIdentifier = string.Empty;

            // testPrerequisites fills device by ref from the device ID, and its outcome is added
            // to result, so a non-Pass status skips the sending below.
            result.AddResult(testPrerequisites(ref device, scriptArgs.DeviceID));

            // The first DUT whose device ID matches is used; if none matches, dut stays null and
            // is still passed to the send call.
            foreach (DUT tmpDUT in scriptArgs.system.DUTs)
            {
                if (tmpDUT.Information.DeviceID == scriptArgs.DeviceID)
                {
                    dut = tmpDUT;
                    break;
                }
            }

            // A subunit is looked up only when a subunit number is given, and an unmatched number
            // leaves it null for the send call.
            if (dut != null && !string.IsNullOrEmpty(scriptArgs.SubunitNr))
            {
                foreach (Subunit tmpSubunit in dut.Subunits)
                {
                    if (tmpSubunit.Information.SubunitNr == scriptArgs.SubunitNr)
                    {
                        subunitundertest = tmpSubunit;
                        break;
                    }
                }
            }

            if (result.status == TestResult.enumTestStatus.Pass)
            {
                // Codes 0xA3 and 0xA5 always use the device ID in the identifier, even when a
                // subunit was found.
                if (subunitundertest != null && ep != 0xA3 && ep != 0xA5)
                {
                    deviceIdentifier = subunitundertest.Information.SubunitID + ":";
                }
                else
                {
                    deviceIdentifier = scriptArgs.DeviceID + ":";
                }


                deviceIdentifier += AISGComm.EP.ConvertFacotryEpToString(ep) + " SHARED";

                try
                {
                    string msgOut = string.Empty;
                    TestResult processing = new TestResult();

                    stopwatch = new PollStopwatchTimer();
                    stopwatch.Start();
                    interval = 0;

                    do
                    {
                        // This is the same polling loop as in InsertVendorCommandInProcessing: it
                        // resends until a reply fails, the device is not busy, or the limit is
                        // reached.
                        processing = SendVendorCommandScript(device, dut, subunitundertest, ep, ref msgOut, false);
                        if (processing.status == TestResult.enumTestStatus.Fail || device.Busy == false)
                        {
                            break;
                        }
                        Utils.sleep(50);
                        
                        interval = stopwatch.ElapsedMilliseconds;
                    }
                    while (interval < milliTimeOutValue);

                    if (interval > milliTimeOutValue)
                    {
                        processing = CSLog.Output.LogTest.Error("Processing Timed out");
                    }
                    if (processing.status == TestResult.enumTestStatus.Fail)
                    {
                        result.UpdateResult(processing);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, including any from a null dut or device reached inside the loop,
                    // end the polling and are recorded as a failure.
                    result.UpdateResult(CSLog.Output.LogTest.Error(ex.Message));
                }
            }

            // The outcome is merged into the caller's shared result as well as returned, so the
            // wrappers need not do that themselves.
            scriptArgs.Result.UpdateResult(result);
            
            return result;
        }
    }
}
