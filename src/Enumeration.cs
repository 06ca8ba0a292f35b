/*
 * Defines shared enumerations for protocol mode, processing status, 3GPP release, AISG version and
 * device type, each with an explicit numeric code.
 */
namespace Swap_Configuration

{
   //Declaration of global Enumration
    public enum enumProtocolMode
    {
        enumDefault = 0x00,
        enumSingleRET = 0x01,
        /// <summary>
        /// The multi-RET code 0x11 equals enumMRETDevice and the single-RET code 0x01 equals
        /// enumSRETDevice, so casting between these enums keeps those pairs matched.
        /// </summary>
        enumMultiRET = 0x11,
        enumMulti_Single = 0x1e,
    }
    public enum enumProcessingStatus
    {
        Stop=0x00,
        ReadyForTesting=0x01,
        Moving=0x02,
        ColdDown=0x03,
    }
}

namespace Swap_Configuration.AISG
{
    public enum enum3GPPRelease
    {
        Release_6 = 6,
        Release_7 = 7,
        Release_8 = 8,
        Release_9 = 9,
        Release_10 = 10,
        Release_12 = 12
    };

    public enum enumAISGVersion
    {
        enumAISG11=0x01,
        enumAISG20=0x02,
    }

    public enum enumDeviceType
    {
        enumUnknowndevice = 0x00,
        enumSRETDevice = 0x01,
        enumTMADevice = 0x02,
        enumMRETDevice = 0x11,
    }

}
