using System;
using System.Collections.Generic;
using System.Linq;
using Swap_Configuration.TestTilt;

namespace Swap_Configuration.ScriptLibrary
{
    /// <summary>
    /// The script names that the test plan queues on the AISG worker, each handed on to the
    /// script that does the work.
    /// </summary>
    public static class ShareScript
    {
        public static Global.TestResult ScanDUTs(List<object> args)
        {
            return SharedScript.aisg20Reset(args);
        }

        public static Global.TestResult UnlockFactoryMode(List<object> args)
        {
            return SharedScript.UnlockFactoryMode(args);
        }

        public static Global.TestResult LockFactoryMode(List<object> args)
        {
            return SharedScript.LockFactoryMode(args);
        }

        public static Global.TestResult ReadRetBasicInformation(List<object> args)
        {
            return SharedScript.getInfo(args);
        }

        public static Global.TestResult ReadRetTargetFieldData(List<object> args)
        {
            return SRETScript.getDeviceData(args);
        }

        public static Global.TestResult ReadMretTargetFieldData(List<object> args)
        {
            return MRETScript.antennaGetDeviceData(args);
        }

        public static Global.TestResult MultiMultiTiltLoopTest(List<object> args)
        {
            return MRETScript.antennaSetTilt(args);
        }

        public static Global.TestResult SingleMultiTiltLoopTest(List<object> args)
        {
            return SRETScript.setTilt(args);
        }

        private static Subunit subunitOf(SharedScript.ShareScriptArgs args, out DUT dut)
        {
            dut = args.system.GetDUTbyDeviceID(args.DeviceID);
            return dut.Subunits.First(s => s.Information.SubunitNr == args.SubunitNr);
        }

        /// <summary>
        /// TILTTEST: one step of the movement test that the sub-unit supports, tried in the order
        /// fast set tilt, set position, find range.
        /// </summary>
        public static Global.TestResult TiltTest(List<object> args)
        {
            DUT dut;
            Subunit subunit = subunitOf((SharedScript.ShareScriptArgs)args[0], out dut);
            if (subunit.TestParam.FastSetTiltSupport)
                return SharedScript.FastSetTilt(args);
            if (subunit.TestParam.SetPositionSupport)
                return SharedScript.SetPosition(args);
            if (subunit.TestParam.FindRangeSupport)
                return SharedScript.FindRange(args);
            CSLog.Output.LogTest.Warning(subunit.Information.SubunitID + " supports no tilt test and is waived");
            return Waive(args);
        }

        /// <summary>
        /// WAIVE: nothing moves; the sub-unit is counted as done and at its end position, so that
        /// the run can end.
        /// </summary>
        public static Global.TestResult Waive(List<object> args)
        {
            DUT dut;
            Subunit subunit = subunitOf((SharedScript.ShareScriptArgs)args[0], out dut);
            subunit.TestedMovements = subunit.TestParam.TotalMovements;
            subunit.MovedToEndPosition = true;
            dut.MovedToEndPosition = true;
            dut.ProcessingStatus = enumProcessingStatus.Stop;
            dut.MoveEndTime = DateTime.Now;
            return new Global.TestResult(Global.TestResult.enumTestStatus.Pass, subunit.Information.SubunitID + " waived");
        }
    }
}
