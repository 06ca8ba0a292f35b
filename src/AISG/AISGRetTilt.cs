using System.Collections.Generic;
using Swap_Configuration.TestTilt;

namespace Swap_Configuration.AISG
{
    /// <summary>
    /// Task target of DUT.MoveSubunitsToEndPosition: moves the sub-unit to the position held in
    /// DUT.DeliveryParam.
    /// </summary>
    public static class AISGRetTilt
    {
        public static Global.TestResult AISGStartTiltMotor(List<object> args)
        {
            return SharedScript.SetPositionNormal(args);
        }
    }
}
