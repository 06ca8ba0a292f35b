/*
 * Holds constant texts and two octet strings in three namespaces. Because they are const, their
 * values are compiled into each referencing assembly, so a change takes effect only where callers
 * are rebuilt.
 */
namespace Swap_Configuration.ConformanceTest
{
    /// <summary>
    /// Texts and vendor octets used by SRETDevice.
    /// </summary>
    public static class StringResources
    {
        /// <summary>
        /// Each of these strings holds exactly two characters, each below 0x80, so a
        /// one-byte-per-character encoding gives exactly two octets.
        /// </summary>
        public const string aisgSPecVersionV60_Byte_0 = "\u0006\u0000";
        public const string aisgSPecVersionV55_Byte_0 = "\u0005\u0005";
        public const string AIS_Serial_Number_Modified_Successfully = "AISG serial number modified successfully";
        public const string AIS_Serial_Number_Unsupported = "AISG serial number change is not supported";
        /// <summary>
        /// The trailing space in this text and the next two separates them from the RET ID appended
        /// after them.
        /// </summary>
        public const string Jam_Retries_Enabled_For_RET_ID = "Jam retries enabled for RET ID ";
        public const string Jam_Retries_Disabled_For_RET_ID = "Jam retries disabled for RET ID ";
        public const string Jam_Retries_Not_Supported_For_RET_ID = "Jam retries not supported for RET ID ";
        public const string Repeat_busy_or_seq_msg_from_RET = "Repeat, busy or sequence message from RET ";
        /// <summary>
        /// These three labels end in ": " so that a value can follow directly.
        /// </summary>
        public const string Band_Num = "Band number: ";
        public const string DriveRodID = "Drive rod ID: ";
        public const string Array_ID = "Array ID: ";
        public const string singleSpace = " ";
        public const string SeparateLine = "--------------------";
    }
}

namespace Swap_Configuration.AISG
{
    /// <summary>
    /// Texts the background poller writes to the Output log.
    /// </summary>
    public static class TestMessages
    {
        public const string STR_MSG_POLL_DEVICE_DATE_TIME_INCONSISTENT = "Poll: device date and time are inconsistent";
        public const string STR_MSG_POLL_DEVICE_LINK_RESET = "Poll: device link reset";
        public const string STR_MSG_POLL_DEVICE_RECONNECTED = "Poll: device reconnected";
        /// <summary>
        /// Unlike the three poll texts above, this one ends in a space, so appended detail reads
        /// apart.
        /// </summary>
        public const string STR_MSG_POLL_DEVICE_DISCONNECTED = "Poll: device disconnected ";
    }
}

namespace Swap_Configuration.AntennaFactorySoftware
{
    /// <summary>
    /// Texts the movement scripts look for in, or put into, a test result.
    /// </summary>
    public static class StringTable
    {
        public const string SCMotorJamDetected = "Motor jam detected";
        public const string AFSMoveTimedOut = "Move timed out";
    }
}
