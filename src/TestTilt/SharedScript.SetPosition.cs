/*
 * Drives one subunit of a device under test through a positioning move, advancing a per-DUT state
 * machine kept in dut.ProcessingStatus on each call to SetPosition. From ReadyForTesting it
 * chooses a target from the subunit's MovingRange setting, takes idle telemetry and, where
 * supported, encoder readings, then sends vendor command 0xD4 with the target and switches to
 * Moving or straight to Stop. In Moving it samples active telemetry once after 15 seconds and
 * re-sends 0xD4 on each call, staying in Moving while the device reports busy and failing on
 * timeout. In Stop it reads motor statistics and encoder values after the move. The finally block
 * writes test and telemetry records, counts the movement and merges the outcome into the shared
 * result carried in the arguments.
 */
using static Swap_Configuration.CSLog.Output;
using static Swap_Configuration.Global;
using Swap_Configuration.AISG;
using System;
using System.Collections.Generic;
using static Swap_Configuration.AISG.AISGPoller;

namespace Swap_Configuration.TestTilt
{
    public partial class SharedScript
    {
        /// <summary>
        /// Only args[0] is read, and it must be a ShareScriptArgs. The returned result is also
        /// merged into mArgs.Result before returning, so the caller and the shared result both see
        /// it.
        /// </summary>
        public static TestResult SetPosition(List<object> args)
        {
            ShareScriptArgs mArgs = (ShareScriptArgs)args[0];
            // Starts as Pass; each later step is merged in with UpdateResult, and the status
            // checks below read the combined status to decide whether to go on.
            TestResult result = new TestResult(TestResult.enumTestStatus.Pass);

            // The range bounds stay zero until the target computation in the ready branch; the
            // Moving branch does not use them.
            uint maxPositionRange = 0x0;
            uint minPositionRange = 0x0;
            uint currentPositionRange = 0x0;

            Device dev = null;
            DUT dut = null;
            Subunit mSubunit = null;

            try
            {
                // The first DUT whose DeviceID matches is used. If none matches, dut stays null
                // and the next loop throws, which the catch turns into a logged error.
                foreach (DUT d in mArgs.system.DUTs)
                {
                    if (d.Information.DeviceID == mArgs.DeviceID)
                    {
                        dut = d;
                        break;
                    }
                }

                // The matching subunit's failed AISG trace is cleared on every call, so only
                // traces appended during this call remain in it.
                foreach (Subunit s in dut.Subunits)
                {
                    if (s.Information.SubunitNr == mArgs.SubunitNr)
                    {
                        mSubunit = s;
                        mSubunit.FailedAISGTrace = string.Empty;
                        break;
                    }
                }

                // A missing subunit is logged as an error but there is no early return; the state
                // branches below still run.
                if (mSubunit == null)
                {
                    result.AddResult(LogTest.Error("Can not find subunit with subunit number: " + mArgs.SubunitNr + " please fix your test plan"));
                }

                // Receives the AISG exchange trace from the 0xD4 calls; it is appended to
                // FailedAISGTrace only on the path that stops the DUT.
                string aisgTrace = string.Empty;

                // Ready branch: prepares the move and starts it.
                if (dut.ProcessingStatus == enumProcessingStatus.ReadyForTesting)
                {
                    //Check device state
                    result.UpdateResult(testPrerequisites(ref dev, mArgs.DeviceID));
                    if (result.status == TestResult.enumTestStatus.Pass)
                    {
                        TestResult r;
                        // The protocol and polling commands are sent only when device, DUT and
                        // subunit were all found.
                        if ((dev != null) && (dut != null) && (mSubunit != null))
                        {
                            //Set protocol mode to OPT2 to be sure
                            result.UpdateResult(SendVendorCommand(mArgs, 0xE1));
                            if (result.status == TestResult.enumTestStatus.Pass)
                            {
                                //Enable polling
                                r = SendVendorCommand(mArgs, 0x60);
                                // If enabling polling does not pass, the device is handed to the
                                // shared poller instead; this status is not merged into result, so
                                // it cannot fail the test.
                                if (r.status != TestResult.enumTestStatus.Pass)
                                {
                                    AISGPoller.getSharedInstance().pollDevice(dev);
                                }
                            }

                            //Copy of motor jam retrieas
                            mSubunit.Information.MotorJamRetriesBefore = mSubunit.MotorJamRetries;
                        }

                        // Per-move state is reset so that target, telemetry and encoder snapshots
                        // and end-position flags from an earlier movement do not carry into this
                        // one's records.
                        mSubunit.TargetPosition = 0x0;
                        dut.ActiveTelemetry.Clear();
                        dut.IdleTelemetry.Clear();
                        dut.EncoderBefore.Clear();
                        dut.EncoderAfter.Clear();
                        mSubunit.MovedToEndPosition = false;
                        dut.MovedToEndPosition = false;

                        Random random = new Random();
                        // A random position between the two sensor limits, whichever order they
                        // are in. Random.Next excludes its upper bound, so limits 200 and 1000
                        // give a value in 200..999. Only the RANDOM range uses it.
                        currentPositionRange = (uint)random.Next(Math.Min((int)mSubunit.Information.MaxExtendedSensorPosition, (int)mSubunit.Information.MaxRetractedSensorPosition), Math.Max((int)mSubunit.Information.MaxExtendedSensorPosition, (int)mSubunit.Information.MaxRetractedSensorPosition));

                        //Random starting target position
                        if (mSubunit.TestParam.MovingRange.ToUpper() == "CUSTOM")
                        {
                            // Max and Min are the sensor limits sorted. A custom bound is used
                            // only when it lies inside them, otherwise the matching limit is used.
                            // Example: limits 200 and 1000 with CustomMax 800 and CustomMin 100
                            // give 200..800, since 100 is below Min.
                            uint Max, Min;
                            Max = mSubunit.Information.MaxExtendedSensorPosition > mSubunit.Information.MaxRetractedSensorPosition ? mSubunit.Information.MaxExtendedSensorPosition : mSubunit.Information.MaxRetractedSensorPosition;
                            Min = mSubunit.Information.MaxExtendedSensorPosition > mSubunit.Information.MaxRetractedSensorPosition ? mSubunit.Information.MaxRetractedSensorPosition : mSubunit.Information.MaxExtendedSensorPosition;
                            maxPositionRange = (mSubunit.TestParam.CustomMax <= Max) && (mSubunit.TestParam.CustomMax > Min) ? mSubunit.TestParam.CustomMax : Max;
                            minPositionRange = (mSubunit.TestParam.CustomMin < Max) && (mSubunit.TestParam.CustomMin >= Min) ? mSubunit.TestParam.CustomMin : Min;
                        }
                        else
                        {
                            // Without CUSTOM the limits are taken as given, extended as max and
                            // retracted as min, with no sorting.
                            maxPositionRange = mSubunit.Information.MaxExtendedSensorPosition;
                            minPositionRange = mSubunit.Information.MaxRetractedSensorPosition;
                        }

                        switch (mSubunit.TestParam.MovingRange.ToUpper())
                        {
                            case "RANDOM":
                                mSubunit.TargetPosition = currentPositionRange;

                                // When TestedMovements is odd, the random target is replaced by
                                // the configured end position. The end flags are set for any
                                // EndOfPosition, and an unrecognised value keeps the random
                                // target.
                                if ((mSubunit.TestedMovements % 2) == 1)
                                {
                                    switch (mSubunit.TestParam.EndOfPosition.ToUpper())
                                    {
                                        case "MIN": //Move to min
                                            mSubunit.TargetPosition = minPositionRange;
                                            break;
                                        case "MAX": //Move to max
                                            mSubunit.TargetPosition = maxPositionRange;
                                            break;
                                        case "CUSTOM":
                                            mSubunit.TargetPosition = mSubunit.TestParam.EndValue;
                                            break;
                                        default:
                                            break;
                                    }
                                    mSubunit.MovedToEndPosition = true;
                                    dut.MovedToEndPosition = true;
                                }
                                break;
                            case "RANDOMOUT":
                                uint nextTargetPosition = 0x0;
                                // Step size: the position span times 10 divided by the tilt span,
                                // with integer truncation. Example: range 200..1000 with MinTilt 0
                                // and MaxTilt 100 gives 800 * 10 / 100 = 80. Equal tilt limits
                                // make this divide by zero and throw.
                                uint maxTilt = (maxPositionRange - minPositionRange) * 10 / (mSubunit.Information.MaxTilt - mSubunit.Information.MinTilt);
                                // MoveToMax carries the sweep direction between calls: each call
                                // steps from the current sensor position towards one bound and
                                // flips the direction once the step would reach it.
                                if (mSubunit.MoveToMax)
                                {
                                    // Example: current 950 plus step 80 is 1030, which is at least
                                    // 1000, so the target clamps to 1000 and the direction turns
                                    // towards min. The end flags are set here unless EndOfPosition
                                    // mentions MIN.
                                    if ((mSubunit.Information.CurrentSensorPosition + maxTilt) >= maxPositionRange)
                                    {
                                        nextTargetPosition = maxPositionRange;
                                        mSubunit.MoveToMax = false;
                                        if (!mSubunit.TestParam.EndOfPosition.ToUpper().Contains("MIN"))
                                        {
                                            mSubunit.MovedToEndPosition = true;
                                            dut.MovedToEndPosition = true;
                                        }
                                    }
                                    else
                                        nextTargetPosition = (uint)(mSubunit.Information.CurrentSensorPosition + maxTilt);
                                }
                                else
                                {
                                    // Signed, so that a current position below maxTilt clamps to
                                    // min instead of wrapping.
                                    if (((long)mSubunit.Information.CurrentSensorPosition - maxTilt) <= minPositionRange)
                                    {
                                        // Reaching min turns the direction back towards max; the
                                        // end flags are set here unless EndOfPosition mentions
                                        // MAX.
                                        nextTargetPosition = minPositionRange;
                                        mSubunit.MoveToMax = true;
                                        if (!mSubunit.TestParam.EndOfPosition.ToUpper().Contains("MAX"))
                                        {
                                            mSubunit.MovedToEndPosition = true;
                                            dut.MovedToEndPosition = true;
                                        }
                                    }
                                    else
                                        nextTargetPosition = (uint)(mSubunit.Information.CurrentSensorPosition - maxTilt);
                                }

                                mSubunit.TargetPosition = nextTargetPosition;
                                
                                break;
                            default :
                                // The default range alternates between the bounds: max when
                                // TestedMovements is odd, min when it is even. LAST flags
                                // whichever leg comes next as the end move, and CUSTOM replaces
                                // the max leg's target with EndValue.
                                if ((mSubunit.TestedMovements % 2) == 1)
                                {
                                    mSubunit.TargetPosition = maxPositionRange;

                                    if (mSubunit.TestParam.EndOfPosition.ToUpper().Contains("MAX") || mSubunit.TestParam.EndOfPosition.ToUpper().Contains("LAST"))
                                    {
                                        mSubunit.MovedToEndPosition = true;
                                        dut.MovedToEndPosition = true;
                                    }
                                    else if (mSubunit.TestParam.EndOfPosition.ToUpper().Contains("CUSTOM"))
                                    {
                                        mSubunit.TargetPosition = mSubunit.TestParam.EndValue;
                                        mSubunit.MovedToEndPosition = true;
                                        dut.MovedToEndPosition = true;
                                    }
                                }
                                else
                                {
                                    mSubunit.TargetPosition = minPositionRange;
                                    if (mSubunit.TestParam.EndOfPosition.ToUpper().Contains("MIN") || mSubunit.TestParam.EndOfPosition.ToUpper().Contains("LAST"))
                                    {
                                        mSubunit.MovedToEndPosition = true;
                                        dut.MovedToEndPosition = true;
                                    }
                                }
                                break;
                        }

                        // On Pass, the values then held in dut.Information.Telemetry are copied as
                        // the idle snapshot; a failing 0xE0 is not merged into result.
                        r = SendVendorCommand(mArgs, 0xE0);
                        if (r.status == TestResult.enumTestStatus.Pass)
                        {
                            dut.IdleTelemetry.AISG1Volt = dut.Information.Telemetry.AISG1Volt;
                            dut.IdleTelemetry.Current = dut.Information.Telemetry.Current;
                            dut.IdleTelemetry.OrdVolt = dut.Information.Telemetry.OrdVolt;
                            dut.IdleTelemetry.ProtocolMode = dut.Information.Telemetry.ProtocolMode;
                            dut.IdleTelemetry.Temp = dut.Information.Telemetry.Temp;
                        }
                        // Arms the single active-telemetry sample taken later in the Moving
                        // branch.
                        dut.MeasActiveTelemetry = true;

                        // Before-move encoder readings are taken only for DP-SERIAL or DP-EMBEDDED
                        // devices with encoder support, and never for DP-1 product numbers.
                        if (!dev.ProdNr.ToUpper().Contains("DP-1"))
                        {
                            if ((dev.ProdNr.ToUpper().Contains("DP-SERIAL") || dev.ProdNr.ToUpper().Contains("DP-EMBEDDED")) && dev.SupportedEncoder())
                            {
                                // A failing 0xE4 read or a failing encoder status check fails the
                                // result, which keeps the move command below from being sent.
                                TestResult encoderResult = SendVendorCommand(mArgs, 0xE4);
                                if (encoderResult.status == TestResult.enumTestStatus.Fail)
                                {
                                    result.UpdateResult(encoderResult);
                                }
                                else
                                {
                                    dut.EncoderBefore.AbsolutePosition = dut.Information.Encoder.AbsolutePosition;
                                    dut.EncoderBefore.DirectionSetting = dut.Information.Encoder.DirectionSetting;
                                    dut.EncoderBefore.RelativePosition = dut.Information.Encoder.RelativePosition;
                                    dut.EncoderBefore.Status = dut.Information.Encoder.Status;
                                    dut.EncoderBefore.ZeroPositionReading = dut.Information.Encoder.ZeroPositionReading;

                                    TestResult encoderCheck = CheckEncoderStatisticsStatus(dut.EncoderBefore);
                                    if (encoderCheck.status == TestResult.enumTestStatus.Fail)
                                    {
                                        result.UpdateResult(encoderCheck);
                                    }
                                }
                            }
                        }

                        if (result.status == TestResult.enumTestStatus.Pass)
                        {
                            dut.MoveStartTime = DateTime.Now;
                            // The target goes out as two bytes, low byte first, so only its low 16
                            // bits are sent: 0x1234 becomes {0x34, 0x12}.
                            dut.DeliveryParam = new byte[] { (byte)(mSubunit.TargetPosition & 0xFF),
                                        (byte)(mSubunit.TargetPosition >> 8 & 0xFF) };
                            result.UpdateResult(SendVendorCommandScript(dev, dut, mSubunit, 0xD4, ref aisgTrace, true));
                        }

                        // A failure, or a device no longer busy after the command, stops the DUT
                        // at once; a device still busy is left in Moving for the next call.
                        if (result.status == TestResult.enumTestStatus.Fail || !dev.Busy)
                        {
                            if ((aisgTrace != null) && (aisgTrace != string.Empty))
                                mSubunit.FailedAISGTrace += aisgTrace;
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
                    //Check device state
                    result.UpdateResult(testPrerequisitesNoPolling(ref dev, mArgs.DeviceID));

                    // Active telemetry is sampled once, on the first call at least 15 seconds
                    // after the move started; clearing MeasActiveTelemetry makes later calls skip
                    // it.
                    if ((result.status == TestResult.enumTestStatus.Pass) && (DateTime.Now - dut.MoveStartTime).TotalSeconds >= 15.0 && dut.MeasActiveTelemetry)
                    {
                        // Busy is cleared only around the inserted telemetry command and set back
                        // to true afterwards, so the device still counts as busy when the position
                        // query below runs.
                        dev.Busy = false;
                        //Update Telemetry
                        TestResult telemetryResult = InsertVendorCommandInProcessing(dev, dut, mSubunit, 0xE0);
                        if (telemetryResult.status == TestResult.enumTestStatus.Pass)
                        {
                            dut.ActiveTelemetry.AISG1Volt = dut.Information.Telemetry.AISG1Volt;
                            dut.ActiveTelemetry.Current = dut.Information.Telemetry.Current;
                            dut.ActiveTelemetry.OrdVolt = dut.Information.Telemetry.OrdVolt;
                            dut.ActiveTelemetry.ProtocolMode = dut.Information.Telemetry.ProtocolMode;
                            dut.ActiveTelemetry.Temp = dut.Information.Telemetry.Temp;
                        }
                        dev.Busy = true;
                        dut.MeasActiveTelemetry = false;
                    }
                    if (result.status == TestResult.enumTestStatus.Pass)
                    {
                        TestResult PositionResult = new TestResult(TestResult.enumTestStatus.Pass);
                        // The position query is sent up to three times: a failure whose results
                        // contain BUSY on the first two attempts is discarded and repeated; any
                        // other outcome, or the third attempt's, is kept.
                        for (int pos_count = 0; pos_count < 3; pos_count++)
                        {
                            PositionResult = SendVendorCommandScript(dev, dut, mSubunit, 0xD4, ref aisgTrace, true);

                            if (PositionResult.status == TestResult.enumTestStatus.Fail && PositionResult.results.Contains("BUSY") && pos_count < 2)
                            {
                                PositionResult = new TestResult(TestResult.enumTestStatus.Pass);
                            }
                            else
                                break;
                        }
                        result.UpdateResult(PositionResult);

                        // Once the time since MoveStartTime exceeds TimeoutSec, the move fails
                        // with Timeout even if the position query passed.
                        if ((DateTime.Now - dut.MoveStartTime).TotalSeconds > dut.TimeoutSec)
                        {
                            //Timed out
                            TestResult testResult = new TestResult(TestResult.enumTestStatus.Fail, "Timeout");
                            result.UpdateResult(testResult);
                        }
                    }

                    // Same stop rule as the ready branch: failure or a non-busy device stops, and
                    // a busy one stays in Moving.
                    if (result.status == TestResult.enumTestStatus.Fail || !dev.Busy)
                    {
                        if ((aisgTrace != null) && (aisgTrace != string.Empty))
                            mSubunit.FailedAISGTrace += aisgTrace;
                        dut.ProcessingStatus = enumProcessingStatus.Stop;
                    }
                    else
                    {
                        dut.ProcessingStatus = enumProcessingStatus.Moving;
                    }
                }

                // Stop is tested after both branches, so a move that ends on the call that started
                // it, or on a Moving call, gets its after-move readings on that same call.
                if (dut.ProcessingStatus == enumProcessingStatus.Stop)
                {
                    if (!dev.ProdNr.ToUpper().Contains("DP-1"))
                    {
                        // This test reads the DUT's reported product type, while the encoder
                        // checks read the device's product number.
                        if (dut.Information.ProductType.ToUpper().Contains("DP-SERIAL") || dut.Information.ProductType.ToUpper().Contains("DP-EMBEDDED"))
                        {
                            if (result.status == TestResult.enumTestStatus.Pass)
                            {
                                // Re-enables polling with the same fallback to the shared poller,
                                // and only when result is still Pass.
                                TestResult r = SendVendorCommand(mArgs, 0x60);
                                if (r.status != TestResult.enumTestStatus.Pass)
                                {
                                    AISGPoller.getSharedInstance().pollDevice(dev);
                                }
                            }

                            //Copy of motor jam retrieas
                            mSubunit.Information.MotorJamRetriesAfter = mSubunit.MotorJamRetries;
                        }

                        // Motor statistics are read after every stopped move on non-DP-1 devices,
                        // even a failed one; only a failing read changes result.
                        TestResult motorStatisticsResult = SendVendorCommand(mArgs, 0xE3);
                        if (motorStatisticsResult.status == TestResult.enumTestStatus.Fail)
                        {
                            result.UpdateResult(motorStatisticsResult);
                        }

                        // After-move encoder snapshot, taken under the same conditions as the
                        // before-move one and checked the same way.
                        if ((dev.ProdNr.ToUpper().Contains("DP-SERIAL") || dev.ProdNr.ToUpper().Contains("DP-EMBEDDED")) && dev.SupportedEncoder())
                        {
                            TestResult encoderResult = SendVendorCommand(mArgs, 0xE4);
                            if (encoderResult.status == TestResult.enumTestStatus.Fail)
                            {
                                result.UpdateResult(encoderResult);
                            }
                            else
                            {
                                dut.EncoderAfter.AbsolutePosition = dut.Information.Encoder.AbsolutePosition;
                                dut.EncoderAfter.DirectionSetting = dut.Information.Encoder.DirectionSetting;
                                dut.EncoderAfter.RelativePosition = dut.Information.Encoder.RelativePosition;
                                dut.EncoderAfter.Status = dut.Information.Encoder.Status;
                                dut.EncoderAfter.ZeroPositionReading = dut.Information.Encoder.ZeroPositionReading;

                                TestResult encoderCheck = CheckEncoderStatisticsStatus(dut.EncoderAfter);
                                if (encoderCheck.status == TestResult.enumTestStatus.Fail)
                                {
                                    result.UpdateResult(encoderCheck);
                                }
                            }
                        }


                    }
                }
            }
            catch (Exception x)
            {
                // Any exception, including the one from a missing DUT, becomes a logged error in
                // result; the finally block still runs.
                result.UpdateResult(LogTest.Error(x.Message));
            }
            finally
            {
                // This runs even after an exception. Without the subunit (or the DUT) nothing is
                // recorded, and the failed result is returned.
                if (result.status == TestResult.enumTestStatus.Fail && mSubunit != null)
                {
                    // A failed RANDOMOUT sweep is flagged as having reached its end position.
                    if (mSubunit.TestParam.MovingRange.ToUpper() == "RANDOMOUT")
                    {
                        mSubunit.MovedToEndPosition = true;
                        dut.MovedToEndPosition = true;
                    }
                    mSubunit.TemporaryMovementCouters = string.Empty;

                    // For DP-1 products other than DP-1PRO, 0x61 is sent only while the device
                    // still responds, and the AISG trace is saved either way.
                    if ((dut.Information.ProductType.ToUpper().Contains("DP-1") && (!dut.Information.ProductType.ToUpper().Contains("DP-1PRO"))))
                    {
                        if ((dev != null) && (!dev.NotResponding) && (!dev.Disconnected) && (dut != null) && (mSubunit != null))
                        {
                            SendVendorCommand(mArgs, 0x61);
                        }

                        SaveAISGTrace();
                    }
                    // With FailureLogOnly, records are written here for failures only; otherwise
                    // the block below writes them for every stopped move, so each stopped move is
                    // recorded at most once.
                    if (Global.globalSettings.FailureLogOnly)
                    {
                        AddedTestRecord(mArgs.system, dut, mSubunit, result);
                        //Add telemetry record
                        AddTelemRecord(mArgs.system, dut, mSubunit, result);
                    }
                    // Forcing Stop makes the block below give this failed movement its end time
                    // and count it.
                    dut.ProcessingStatus = enumProcessingStatus.Stop;
                }

                // Each stopped movement gets its end time and increments TestedMovements, which
                // flips the odd/even choice used by RANDOM and the default range on the next move.
                if (mSubunit != null && dut.ProcessingStatus == enumProcessingStatus.Stop)
                {
                    if (!Global.globalSettings.FailureLogOnly)
                    {
                        AddedTestRecord(mArgs.system, dut, mSubunit, result);
                        //Add telemetry record
                        AddTelemRecord(mArgs.system, dut, mSubunit, result);
                    }

                    dut.MoveEndTime = DateTime.Now;

                    mSubunit.TestedMovements++;
                }
                // Runs on every path, including exceptions, so the shared result always receives
                // this call's outcome.
                mArgs.Result.UpdateResult(result);
            }

            return result;
        }
    }
}
