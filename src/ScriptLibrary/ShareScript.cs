using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Swap_Configuration.TestTilt;

namespace Swap_Configuration.ScriptLibrary
{
    /// <summary>
    /// The script names that the test plan queues on the AISG worker, each handed on to the
    /// script that does the work.
    /// </summary>
    public static class ShareScript
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Global.TestResult ScanDUTs(List<object> args)
        {
            return SharedScript.aisg20Reset(args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Global.TestResult UnlockFactoryMode(List<object> args)
        {
            return SharedScript.UnlockFactoryMode(args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Global.TestResult LockFactoryMode(List<object> args)
        {
            return SharedScript.LockFactoryMode(args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Global.TestResult ReadRetBasicInformation(List<object> args)
        {
            return SharedScript.getInfo(args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Global.TestResult ReadRetTargetFieldData(List<object> args)
        {
            return SRETScript.getDeviceData(args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Global.TestResult ReadMretTargetFieldData(List<object> args)
        {
            return MRETScript.antennaGetDeviceData(args);
        }
    }
}
