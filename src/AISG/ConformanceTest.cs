namespace Swap_Configuration.ConformanceTest
{
    /// <summary>
    /// Frame types written to and read from AISGComm.msg_out/msg_in.frameType by SRETDevice: a new
    /// I-frame, its busy re-poll (RR), the I-frame reply, a busy RR reply and DM.
    /// </summary>
    public enum msg_frame_type
    {
        get_seq = 0x00,
        get_seq_repeat = 0x01,
        rep_seq = 0x00,
        busy = 0x01,
        disconnected = 0x0F,
    }

    /// <summary>
    /// Poll/final bit of an outgoing frame.
    /// </summary>
    public enum msg_pf_c
    {
        C_pf_valid = 1,
    }

    /// <summary>
    /// Return code of a vendor procedure reply.
    /// </summary>
    public enum enumCmdRetCode : byte
    {
        readSuccessfull = 0x00,
        readFailFunctionNotImplemented = 0x0B,
    }

    /// <summary>
    /// Vendor sub-commands sent after the two spec-version octets of procedure 0x90.
    /// </summary>
    public enum invokeProcedureCmd : byte
    {
        WRITE_FACTORY_MODE = 0x40,
        GET_CRET_CONFIGURATION = 0xA9,
        CHANGE_AISG_SERIAL_NUMBER = 0xB1,
        ENABLE_JAM_RETRIES = 0xBB,
        GET_PHYSICAL_POSITION = 0xD3,
        SET_PHYSICAL_POSITION_IN_MM = 0xD4,
        FIND_PHYSICAL_RANGE_TILT = 0xD5,
    }
}
