namespace Swap_Configuration.AISG
{
    public static class Logger
    {
        /// <summary>
        /// Vendor sub-commands of procedure 0x90 used by the fast tilt and range scripts.
        /// </summary>
        public enum enumProprietary : byte
        {
            QueryAntennaType = 0x60,
            Reset = 0x61,
            Set = 0xBC,
            MoveSingleDirection = 0xD4,
            ReadAISG2InternalTelemetry = 0xE0,
            Ping = 0xE1,
            MoveSingleDirectionDisableAutoReset = 0xE3,
            READ_ENCODER_STATISTICS = 0xE4,
        }
    }
}
