/*
 * Drives antenna tilt test scripts against AISG devices: argument holders, a stepwise range test,
 * short vendor-command wrappers, scan/reset/revert wrappers and an encoder status check.
 * FindRange1 does one step per call. It picks the step from the DUT's ProcessingStatus and stores
 * the next status back on the DUT, so a later call with the same arguments carries on.
 * ReadyForTesting starts a move, Moving polls it, and Stop gathers final statistics. Test state
 * lives on the shared DUT and Subunit objects, and the outcome is merged into the caller's result.
 */
using static Swap_Configuration.CSLog;
using Swap_Configuration.AISG;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using static Swap_Configuration.CSLog.Output;
using static Swap_Configuration.TestTilt.SharedScript;

namespace Swap_Configuration.TestTilt
{
    public partial class SharedScript
    {
        /// <summary>
        /// Bundles the system, device ID and subunit number a script works on, plus the result that
        /// FindRange1 merges its outcome into in its finally block.
        /// </summary>
        public class ShareScriptArgs
        {
            public RETSystem system { get; set; }
            public string DeviceID { get; set; }
            public string SubunitNr { get; set; }
            public Global.TestResult Result { get; set; }

            public ShareScriptArgs(RETSystem system, string DeviceID, string SubunitNr, Global.TestResult Result)
            {
                this.system = system;
                this.DeviceID = DeviceID;
                this.SubunitNr = SubunitNr;
                this.Result = Result;
            }
        }
        /// <summary>
        /// Holds the target device ID and firmware bytes for a download, with a slot for the
        /// download's result.
        /// </summary>
        public class AISG20DownloadArgs
        {
            public string DeviceID { get; set; }
            public Global.TestResult ReturnResult { get; set; }
            public byte[] fwBytes { get; set; }

            public AISG20DownloadArgs(string DeviceID, byte[] fwBytes, ref Global.TestResult ReturnResult)
            {
                this.DeviceID = DeviceID;
                this.ReturnResult = ReturnResult;
                this.fwBytes = fwBytes;
            }
        }


        public static class VENDOR_SPECIFIC_AN
        {
            public const byte UNLOCK_MANUFACTURING_MODE = 0x40;
            public const byte SET_BAUD_RATE = 0x90;
        }

        /// <summary>
        /// Prefix of antenna sub-unit numbers written as "ANTENNA_n".
        /// </summary>
        public const string ANTENNA = "ANTENNA";



        private enum baudRate : int
        {
            _9000 = 0,
            _38400 = 1,
            _115200 = 2,
        }

        /// <summary>
        /// Runs one step of a range test, chosen by dut.ProcessingStatus. ReadyForTesting resets
        /// stored values, reads idle telemetry and encoder data, and starts the move. Moving takes
        /// one active-telemetry reading after 15 seconds, re-sends the move command and checks the
        /// timeout. A step that ends in Stop reads motor and encoder statistics. Returns retVal,
        /// which is also merged into a.Result.
        /// </summary>
        public static Global.TestResult FindRange1(List<object> args)
        {
            // args[0] must be a ShareScriptArgs, and other elements are ignored; an empty list or
            // a wrong type throws here, outside the try block.
            ShareScriptArgs a = (ShareScriptArgs)args[0];
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);

            Swap_Configuration.AISG.Device device = null;
            Swap_Configuration.DUT dut = null;
            Swap_Configuration.Subunit su = null;

            // The first DUT whose DeviceID matches wins, so with duplicate IDs later DUTs are
            // never tested.
            foreach (DUT d in a.system.DUTs)
            {
                if (d.Information.DeviceID == a.DeviceID)
                {
                    dut = d;
                    break;
                }
            }
            if (dut != null)
            {
                foreach (Subunit s in dut.Subunits)
                {
                    if (s.Information.SubunitNr == a.SubunitNr)
                    {
                        su = s;
                        // Cleared on every call, including Moving steps, so FailedAISGTrace holds
                        // only what later steps of this call append.
                        su.FailedAISGTrace = string.Empty;
                        break;
                    }
                }
            }
            // Returning here skips the try/finally, so no record is written and a.Result is not
            // updated when the subunit is missing.
            if (su == null)
            {
                retVal.AddResult(LogTest.Error("Cannot find the SubUnit " + a.SubunitNr + " on the Antenna, maybe you need to Scan"));
                return retVal;
            }
            try
            {
                string trace = string.Empty;
                // Start step, taken only on the first call of a test.
                if (dut.ProcessingStatus == enumProcessingStatus.ReadyForTesting)
                {
                    LogTest.Info("Test starting for range test: " + su.Information.SubunitID);
                    // Zeroing the range and telemetry stores keeps values from an earlier run out
                    // of this test's records.
                    su.Information.MaxExtendedSensorPosition = 0;
                    su.Information.MaxRetractedSensorPosition = 0;
                    su.TargetPosition = 0;
                    su.Information.CurrentSensorPosition = 0;
                    dut.ActiveTelemetry.Clear();
                    dut.IdleTelemetry.Clear();
                    dut.EncoderBefore.Clear();
                    dut.EncoderAfter.Clear();

                    // testPrerequisites fills device through the ref parameter; the rest of the
                    // start step runs only if it passes.
                    retVal.UpdateResult(testPrerequisites(ref device, a.DeviceID));

                    if (retVal.status == Global.TestResult.enumTestStatus.Pass)
                    {
                        // The type match is case-insensitive through ToUpper; only LINX or X2K
                        // types get the extra commands and the jam-retry snapshot.
                        if (dut.Information.ProductType.ToUpper().Contains("LINX") || dut.Information.ProductType.ToUpper().Contains("X2K"))
                        {
                            if (device != null && dut != null && su != null)
                            {
                                SendVendorCommand(a, 225);
                                if (retVal.status == Global.TestResult.enumTestStatus.Pass)
                                {
                                    Global.TestResult res = SendVendorCommand(a, 96);
                                    if (res.status != Global.TestResult.enumTestStatus.Pass)
                                    {
                                        // When command 96 does not pass, the device is polled
                                        // through the shared poller instead of failing the test.
                                        AISG.AISGPoller.getSharedInstance().pollDevice(device);
                                    }
                                }
                                // Before-value of the jam retries; the Stop step stores the
                                // after-value for the same subunit.
                                su.Information.MotorJamRetriesBefore = su.MotorJamRetries;
                            }
                        }
                        // Idle telemetry is copied only when this command passes; otherwise
                        // IdleTelemetry stays as cleared above.
                        Global.TestResult result = SendVendorCommand(a, 224);
                        if (result.status == Global.TestResult.enumTestStatus.Pass)
                        {
                            dut.IdleTelemetry.AISG1Volt = dut.Information.Telemetry.AISG1Volt;
                            dut.IdleTelemetry.Current = dut.Information.Telemetry.Current;
                            dut.IdleTelemetry.OrdVolt = dut.Information.Telemetry.OrdVolt;
                            dut.IdleTelemetry.ProtocolMode = dut.Information.Telemetry.ProtocolMode;
                            dut.IdleTelemetry.Temp = dut.Information.Telemetry.Temp;
                        }
                        // Arms a single active-telemetry reading, which a later Moving step takes
                        // and then disarms.
                        dut.MeasActiveTelemetry = true;
                        // Unlike the check above, this one uses device.ProdNr rather than the
                        // DUT's product type, and also requires SupportedEncoder.
                        if ((device.ProdNr.ToUpper().Contains("LINX") || device.ProdNr.ToUpper().Contains("X2K")) && device.SupportedEncoder())
                        {
                            Global.TestResult encoderResult = SendVendorCommand(a, 228);
                            if (encoderResult.status == Global.TestResult.enumTestStatus.Fail)
                            {
                                retVal.AddResult(encoderResult);
                            }
                            else
                            {
                                dut.EncoderBefore.AbsolutePosition = dut.Information.Encoder.AbsolutePosition;
                                dut.EncoderBefore.DirectionSetting = dut.Information.Encoder.DirectionSetting;
                                dut.EncoderBefore.RelativePosition = dut.Information.Encoder.RelativePosition;
                                dut.EncoderBefore.Status = dut.Information.Encoder.Status;
                                dut.EncoderBefore.ZeroPositionReading = dut.Information.Encoder.ZeroPositionReading;
                                // Checks the live Encoder values, which at this point equal the
                                // ones just copied into EncoderBefore.
                                Global.TestResult check = CheckEncoderStatisticsStatus(dut.Information.Encoder);
                                if (check.status == Global.TestResult.enumTestStatus.Fail)
                                {
                                    retVal.UpdateResult(check);
                                }
                            }
                        }
                        if (retVal.status == Global.TestResult.enumTestStatus.Pass)
                        {
                            // MoveStartTime is the reference for both the 15 second
                            // active-telemetry delay and the TimeoutSec check.
                            dut.MoveStartTime = DateTime.Now;

                            retVal.UpdateResult(SendVendorCommandScript(device, dut, su, 213, ref trace, true));
                        }


                        // A failure, or a device no longer Busy, ends the test in this call;
                        // otherwise status Moving sends the next call into the polling branch.
                        if (retVal.status == Global.TestResult.enumTestStatus.Fail || device.Busy == false)
                        {
                            if (trace != null && trace != string.Empty)
                                su.FailedAISGTrace += trace;
                            dut.ProcessingStatus = enumProcessingStatus.Stop;
                        }
                        else
                        {
                            dut.ProcessingStatus = enumProcessingStatus.Moving;
                        }
                    }
                }
                else if (dut.ProcessingStatus == enumProcessingStatus.Moving)
                {
                    // Checks prerequisites without polling while the motor is moving.
                    retVal.AddResult(testPrerequisitesNoPolling(ref device, a.DeviceID));
                    // Example: with MoveStartTime 10:00:00, a call at 10:00:16 takes the reading
                    // and clears the flag, so later calls skip this block.
                    if (retVal.status == Global.TestResult.enumTestStatus.Pass
                        && (DateTime.Now - dut.MoveStartTime).TotalSeconds >= 15 && dut.MeasActiveTelemetry == true)
                    {
                        // Busy is cleared for the inserted telemetry command and set back to true
                        // afterwards, whatever that command returns.
                        device.Busy = false;
                        Global.TestResult telRes = InsertVendorCommandInProcessing(device, dut, su, 224);
                        if (telRes.status == Global.TestResult.enumTestStatus.Pass)
                        {
                            dut.ActiveTelemetry.AISG1Volt = dut.Information.Telemetry.AISG1Volt;
                            dut.ActiveTelemetry.Current = dut.Information.Telemetry.Current;
                            dut.ActiveTelemetry.OrdVolt = dut.Information.Telemetry.OrdVolt;
                            dut.ActiveTelemetry.ProtocolMode = dut.Information.Telemetry.ProtocolMode;
                            dut.ActiveTelemetry.Temp = dut.Information.Telemetry.Temp;
                        }
                        device.Busy = true;
                        dut.MeasActiveTelemetry = false;
                    }
                    if (retVal.status == Global.TestResult.enumTestStatus.Pass)
                    {
                        Global.TestResult res = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                        // Up to three sends: a "did not converge" failure on the first or second
                        // try is reset to Pass and retried, on the third it stays a Fail, and any
                        // other result ends the loop at once.
                        for (int i = 0; i < 3; ++i)
                        {
                            res = SendVendorCommandScript(device, dut, su, 213, ref trace, true);
                            if (res.status == Global.TestResult.enumTestStatus.Fail && res.results.Contains("Script Command Error: Learning Algorithm Did not Converge") && i < 2)
                            {
                                res = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                            }
                            else
                            {
                                break;
                            }
                        }

                        retVal.UpdateResult(res);
                        // Timeout Process; There is no status report from the bird.
                        // Always error - Timeout Error
                        if ((DateTime.Now - dut.MoveStartTime).TotalSeconds > dut.TimeoutSec)
                        {
                            // Example: with TimeoutSec 120, a call 121 seconds after MoveStartTime
                            // fails even when the script command passed.
                            Global.TestResult newRes = new Global.TestResult(Global.TestResult.enumTestStatus.Fail, "Time Out Error:\n      Reason: unknown.");
                            retVal.UpdateResult(newRes);
                        }
                    }
                    // Same end-or-continue decision as in the start step, applied after each
                    // polling step.
                    if (retVal.status == Global.TestResult.enumTestStatus.Fail || device.Busy == false)
                    {
                        if (trace != null && trace != string.Empty)
                            su.FailedAISGTrace += trace;
                        dut.ProcessingStatus = enumProcessingStatus.Stop;
                    }
                    else
                    {
                        dut.ProcessingStatus = enumProcessingStatus.Moving;
                    }
                }
                // Reached in the same call that set Stop. A start step that failed its
                // prerequisites leaves status ReadyForTesting and skips this, though finally still
                // forces Stop.
                if (dut.ProcessingStatus == enumProcessingStatus.Stop)
                {
                    if (dut.Information.ProductType.ToUpper().Contains("LINX") || dut.Information.ProductType.ToUpper().Contains("X2K"))
                    {
                        if (retVal.status == Global.TestResult.enumTestStatus.Pass)
                        {
                            Global.TestResult res = SendVendorCommand(a, 96);
                            if (res.status != Global.TestResult.enumTestStatus.Pass)
                            {
                                AISG.AISGPoller.getSharedInstance().pollDevice(device);
                            }
                        }
                        // After-value of the jam retries, paired with MotorJamRetriesBefore from
                        // the start step.
                        su.Information.MotorJamRetriesAfter = su.MotorJamRetries;
                    }
                    
 
                    // Motor statistics are read on every Stop whatever the product type, and only
                    // a Fail is merged into retVal.
                    Global.TestResult motorStatisticsResult = SendVendorCommand(a, 227);
                    if (motorStatisticsResult.status == Global.TestResult.enumTestStatus.Fail)
                    {
                        retVal.UpdateResult(motorStatisticsResult);
                    }
                    if ((device.ProdNr.ToUpper().Contains("LINX") || device.ProdNr.ToUpper().Contains("X2K")) && device.SupportedEncoder())
                    {
                        Global.TestResult encoderResult = SendVendorCommand(a, 228);
                        if (encoderResult.status == Global.TestResult.enumTestStatus.Fail)
                        {
                            retVal.UpdateResult(encoderResult);
                        }
                        else
                        {
                            dut.EncoderAfter.AbsolutePosition = dut.Information.Encoder.AbsolutePosition;
                            dut.EncoderAfter.DirectionSetting = dut.Information.Encoder.DirectionSetting;
                            dut.EncoderAfter.RelativePosition = dut.Information.Encoder.RelativePosition;
                            dut.EncoderAfter.Status = dut.Information.Encoder.Status;
                            dut.EncoderAfter.ZeroPositionReading = dut.Information.Encoder.ZeroPositionReading;
                            // Unlike the start step, the check here runs on the copied
                            // EncoderAfter values.
                            Global.TestResult check = CheckEncoderStatisticsStatus(dut.EncoderAfter);
                            if (check.status == Global.TestResult.enumTestStatus.Fail)
                            {
                                retVal.UpdateResult(check);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message becomes a failure, and finally still runs, so records and
                // a.Result are updated.
                retVal.UpdateResult(LogTest.Error(ex.Message));
            }
            finally
            {
                // On failure: clear movement counters, restart reachable LINX units that are not
                // X3K, save the trace, and force Stop so the block below runs too.
                if (retVal.status == Global.TestResult.enumTestStatus.Fail)
                {
                    su.TemporaryMovementCouters = string.Empty;

                    // X2K is not tested here, so an X2K type takes this path only if its product
                    // type also contains LINX.
                    if (dut.Information.ProductType.ToUpper().Contains("LINX") && !dut.Information.ProductType.ToUpper().Contains("X3K"))
                    {
                        if (device != null && !device.NotResponding && !device.Disconnected
                            && dut != null && su != null)
                        {
                            SendVendorCommand(a, 97);  //Restart the device
                        }
                        SaveAISGTrace();
                    }
                    // With FailureLogOnly, records are written here only for failed tests. Without
                    // it, the Stop block below writes them for every finished test, so a record is
                    // never written twice.
                    if (Global.globalSettings.FailureLogOnly)
                    {
                        AddedTestRecord(a.system, dut, su, retVal);
                        AddTelemRecord(a.system, dut, su, retVal);
                    }
                    dut.ProcessingStatus = enumProcessingStatus.Stop;
                }
                if (dut.ProcessingStatus == enumProcessingStatus.Stop)
                {
                    // An EXTENDED end position leaves status Stop and records MoveEndTime. Any
                    // other end position returns status to ReadyForTesting, so the next call
                    // starts a new test.
                    if (su.TestParam.EndOfPosition.ToUpper().Contains("EXTENDED"))
                    {
                        su.MovedToEndPosition = true;
                        dut.MovedToEndPosition = true;
                        dut.MoveEndTime = DateTime.Now;
                    }
                    else
                    {
                        su.MovedToEndPosition = false;
                        dut.MovedToEndPosition = false;
                        dut.ProcessingStatus = enumProcessingStatus.ReadyForTesting;
                    }
                    if (!Global.globalSettings.FailureLogOnly)
                    {
                        AddedTestRecord(a.system, dut, su, retVal);
                        AddTelemRecord(a.system, dut, su, retVal);
                    }
                    // Incremented once per finished test, not once per call.
                    su.TestedMovements++;
                }
                // Merged on every path through try, including Moving steps that return before the
                // test finishes.
                a.Result.UpdateResult(retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Sends command 213 and then 227 in one call and merges both results; 227 is sent even if
        /// 213 fails, and no DUT status is used.
        /// </summary>
        public static Global.TestResult FindRangeNormal(List<object> args)
        {
            ShareScriptArgs a = (ShareScriptArgs)args[0];
            Global.TestResult retVal = SendVendorCommand(a, 213);

            retVal.UpdateResult(SendVendorCommand(a, 227));

            return retVal;
        }
        /// <summary>
        /// Same shape as FindRangeNormal, with command 208 in place of 213.
        /// </summary>
        public static Global.TestResult DoFactoryCalibration(List<object> args)
        {
            ShareScriptArgs a = (ShareScriptArgs)args[0];
            Global.TestResult retVal = SendVendorCommand(a, 208);

            retVal.UpdateResult(SendVendorCommand(a, 227));

            return retVal;
        }


        /// <summary>
        /// Empties the device list, then runs the vendor scan and the device scan in that order.
        /// Always returns Pass, whatever the scans find.
        /// </summary>
        public static Global.TestResult vendorScan(List<object> args)
        {
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Output.WriteLine("Vendor Scanning -Started");
            AISG.AISGComm.devicesRemoveAll();
            AISG.AISGComm.vendorScan_task();
            AISG.AISGComm.deviceScan_task();
            Output.WriteLine("Vendor Scanning -Finished");
            return retVal;
        }

        /// <summary>
        /// Runs the reset task and always returns Pass; args is not read.
        /// </summary>
        public static Global.TestResult aisg20Reset(List<object> args)
        {
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            AISG.AISGComm.aisg20Reset_task();
            return retVal;
        }

        /// <summary>
        /// Wraps the AISG 1.1 revert with start and finish log lines and always returns Pass.
        /// </summary>
        public static Global.TestResult aisg11Revert(List<object> args)
        {
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Output.WriteLine("AISG11 Revert -Started");
            AISG.AISGComm.ATM3aisg11Revert();
            Output.WriteLine("AISG11 Revert -Finished");
            return retVal;
        }

        /// <summary>
        /// Wraps the AISG 2.0 revert with start and finish log lines and always returns Pass.
        /// </summary>
        public static Global.TestResult aisg20Revert(List<object> args)
        {
            Global.TestResult retVal = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            Output.WriteLine("AISG20 Revert -Started");
            AISG.AISGComm.aisg20Revert();
            Output.WriteLine("AISG20 Revert -Finished");
            return retVal;
        }

        /// <summary>
        /// Maps the encoder Status to a result: 0 passes, five listed codes give named errors
        /// through LogTest.Error, and any other value gives a generic unsupported-status error.
        /// </summary>
        private static Global.TestResult CheckEncoderStatisticsStatus(EncoderStatisticsItems encStati)
        {
            switch (encStati.Status)
            {
                case 0x1388:
                    return LogTest.Error("No Encoder Present");
                case 0x1389:
                    return LogTest.Error("Encoder Present, message invalid");
                case 0x138a:
                    return LogTest.Error("Encoder Failure");
                case 0x1392:
                    return LogTest.Error("Blockage");
                case 0x1393:
                    return LogTest.Error("Broken Sensor");
                case 0:
                    return new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                default:
                    return LogTest.Error("The Encoder returns an unsupported Status value(see AISG for definition)");
            }

        }
    }
}
