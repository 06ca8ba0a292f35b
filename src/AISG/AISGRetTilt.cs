using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Swap_Configuration.TestTilt;

namespace Swap_Configuration.AISG
{
    /// <summary>
    /// Task target of DUT.MoveSubunitsToEndPosition: moves the sub-unit to the position held in
    /// DUT.DeliveryParam.
    /// </summary>
    public static class AISGRetTilt
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Global.TestResult AISGStartTiltMotor(List<object> args)
        {
            return SharedScript.SetPositionNormal(args);
        }
    }
}
