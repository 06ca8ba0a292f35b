/*
 * Runs AISG request and response procedures against a device with numbered subunits over the
 * shared AISGComm link, and keeps the state they return. Each private procedure builds a frame in
 * the static AISGComm.msg_out and sends it. It then reads AISGComm.msg_in, advances this device's
 * sequence counters, sets or clears Busy and Disconnected, and stores any returned data on the
 * matching TMASubunit. Public properties wrap each procedure in a cached InvokeProcedureDelegate,
 * and callers hand that delegate to invokeProcedure with a List<object> whose first item is the
 * matching args class. connectToBus must run first, because it fills Subunits and every
 * subunit-numbered procedure indexes that list. clearAllActiveAlarms and getAllActiveAlarms repeat
 * one procedure across all subunits.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Swap_Configuration.AISG
{
  /// <summary>
  /// The class and its nested TMASubunit are marked serializable; the nested args classes are not.
  /// </summary>
  [System.Serializable]
  public class TMADevice : Device
  {
    /// <summary>
    /// Position i holds subunit number i + 1. The procedures index this list as subunitNr - 1, so a
    /// subunit number must lie within 1 to Subunits.Count.
    /// </summary>
    private IList<TMADevice.TMASubunit> _subunits;
    /// <summary>
    /// Each delegate field stays null until its Invoke property is first read. From then on that
    /// one instance is returned on every read.
    /// </summary>
    private Device.InvokeProcedureDelegate _invokeTMAGetNumberSubunits;
    private Device.InvokeProcedureDelegate _invokeTMAGetActiveAlarms;
    private Device.InvokeProcedureDelegate _invokeTMAClearActiveAlarms;
    private Device.InvokeProcedureDelegate _invokeTMAGetSupportedFunctions;
    private Device.InvokeProcedureDelegate _invokeTMAGetMode;
    private Device.InvokeProcedureDelegate _invokeTMASetMode;
    private Device.InvokeProcedureDelegate _invokeTMAGetGain;
    private Device.InvokeProcedureDelegate _invokeTMASetGain;
    private Device.InvokeProcedureDelegate _invokeTMAGetDeviceData;

    public IList<TMADevice.TMASubunit> Subunits
    {
      get
      {
        return this._subunits;
      }
      set
      {
        this._subunits = value;
      }
    }

    /// <summary>
    /// Sets the device type and an empty subunit list. Subunits are only filled later, by
    /// connectToBus, and the delegate fields start null so their properties create them on demand.
    /// </summary>
    public TMADevice(string deviceID, byte address)
      : base(deviceID, address)
    {
      this._invokeTMAGetNumberSubunits = null;
      this._invokeTMAGetActiveAlarms = null;
      this._invokeTMAClearActiveAlarms = null;
      this._invokeTMAGetSupportedFunctions = null;
      this._invokeTMAGetMode = null;
      this._invokeTMASetMode = null;
      this._invokeTMAGetGain = null;
      this._invokeTMASetGain = null;
      this._invokeTMAGetDeviceData = null;
      this.UniqueID = deviceID;
      this.Address = address;
      this.DeviceType = enumDeviceType.enumTMADevice;
      this.Subunits = new List<TMADevice.TMASubunit>();
      this.Subunits.Clear();
    }

    /// <summary>
    /// Asks the device for its subunit count and rebuilds Subunits from the reply. It never reads
    /// args, so connectToBus passes null. It returns no_error, fail_retcode or busy as decoded, or
    /// disconnected only when the device was already marked so. Anything else gives
    /// invalid_response, including no reply, a garbled reply and a DISC frame, since this procedure
    /// has no DISC test.
    /// </summary>
    private InvokeProcedure.enumRetVal tmaGetNumberSubunits(List<object> args)
    {
      if (this.Disconnected)
        return InvokeProcedure.enumRetVal.disconnected;
      if (!this.Busy)
      {
        // The send number wraps modulo 8: with SeqNo 7, 7 + 1 = 8 and 8 & 7 = 0.
        this.SeqNo = (byte) (this.SeqNo + 1 & 7);
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
        // Adds this procedure's code to the frame body, encoded for the device's AISGVersion.
        AISGComm.aisgMsgOutAddEp(121, this.AISGVersion);
      }
      else
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
      // msg_out is static state shared by every procedure and device. Each call therefore rewrites
      // every header field, and two procedures running at once would overwrite each other's frame.
      AISGComm.msg_out.address = this.Address;
      AISGComm.msg_out.seqNo = this.SeqNo;
      AISGComm.msg_out.ackNo = this.AckNo;
      // Sets the poll/final bit so the device must answer. It also resets parameters to an empty
      // Identifier so nothing from an earlier frame is carried over.
      AISGComm.msg_out.pf = 1;
      AISGComm.msg_out.parameters = new AISGComm.Identifier();
      // The outcome is read afterwards from aisg_no_reply, messageGarbled and msg_in, not from a
      // return value.
      AISGComm.SendMsgWithTimeOut(500);
      if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
      {
        if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
        {
          // decodeMsgIn parses msg_in for this device. Its result is tested first against the
          // success code and then against the busy code.
          int result = AISGComm.decodeMsgIn(this);
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInSuccess))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = false;
            this.PollStopWatch.Restart();
            if (AISGComm.msg_in.payload.Length != 0)
            {
              // Payload byte 0 is the return code (0 is success, 11 is failure) and byte 1 is the
              // subunit count. A count of 3 gives subunits named "1", "2" and "3", replacing those
              // of an earlier connect.
              if (AISGComm.msg_in.payload[0] == 0 && AISGComm.msg_in.payload.Length > 1)
              {
                this.Subunits.Clear();
                // The loop bound is read from byte 1. A count of 0 leaves Subunits empty and still
                // returns no_error.
                for (byte index = 0; index < AISGComm.msg_in.payload[1]; ++index)
                  this.Subunits.Add(new TMADevice.TMASubunit((index + 1).ToString()));
                return InvokeProcedure.enumRetVal.no_error;
              }
              if (AISGComm.msg_in.payload[0] == 11)
                return InvokeProcedure.enumRetVal.fail_retcode;
            }
          }
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInBusy))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = true;
            return InvokeProcedure.enumRetVal.busy;
          }
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && (this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
        {
          // An S frame whose ackNo equals the next send number shows the device accepted the
          // request but has no answer yet. For example, with SeqNo 7 it must carry ackNo 0. Any
          // other S frame gives invalid_response.
          this.Busy = true;
          return InvokeProcedure.enumRetVal.busy;
        }
      }
      // Every remaining outcome ends here: no reply, garbled data, an unexpected frame type, or a
      // payload that fits none of the cases above.
      return InvokeProcedure.enumRetVal.invalid_response;
    }

    /// <summary>
    /// Creates the delegate on first read and returns the same instance afterwards. The other
    /// Invoke properties below work the same way.
    /// </summary>
    public Device.InvokeProcedureDelegate InvokeTMAGetNumberSubunits
    {
      get
      {
        if (this._invokeTMAGetNumberSubunits == null)
          this._invokeTMAGetNumberSubunits = new Device.InvokeProcedureDelegate(this.tmaGetNumberSubunits);
        return this._invokeTMAGetNumberSubunits;
      }
    }

    /// <summary>
    /// Reads one subunit's active alarm codes and replaces that subunit's alarms list with them.
    /// The frame exchange matches tmaGetNumberSubunits, but the reply wait is 300 and a DISC frame
    /// is handled explicitly.
    /// </summary>
    private InvokeProcedure.enumRetVal tmaGetActiveAlarms(List<object> args)
    {
      // The cast runs before the Disconnected test, so args[0] must hold this type even for a
      // disconnected device. A wrong type throws InvalidCastException.
      TMADevice.tmaGetActiveAlarmsArgs tmaGetActiveAlarmsArgs = (TMADevice.tmaGetActiveAlarmsArgs) args[0];
      if (this.Disconnected)
        return InvokeProcedure.enumRetVal.disconnected;
      if (!this.Busy)
      {
        this.SeqNo = (byte) (this.SeqNo + 1 & 7);
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
        AISGComm.aisgMsgOutAddEp(120, this.AISGVersion);
        // The subunit number goes out as one octet, and the byte cast keeps only its low 8 bits:
        // 257 would be sent as 1.
        AISGComm.aisgMsgOutAddOctet((byte) tmaGetActiveAlarmsArgs.subunitNr, (byte) 0);
      }
      else
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
      AISGComm.msg_out.address = this.Address;
      AISGComm.msg_out.seqNo = this.SeqNo;
      AISGComm.msg_out.ackNo = this.AckNo;
      AISGComm.msg_out.pf = 1;
      AISGComm.msg_out.parameters = new AISGComm.Identifier();
      AISGComm.SendMsgWithTimeOut(300);
      if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
      {
        if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
        {
          int result = AISGComm.decodeMsgIn(this);
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInSuccess))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = false;
            this.PollStopWatch.Restart();
            // Reply layout: byte 0 echoes the subunit number, byte 1 is the return code, and the
            // bytes from 2 onward are alarm codes. A reply naming another subunit falls through to
            // invalid_response.
            if (AISGComm.msg_in.payload.Length > 1)
            {
              if (AISGComm.msg_in.payload[0] == tmaGetActiveAlarmsArgs.subunitNr)
              {
                if (AISGComm.msg_in.payload[1] == 0)
                {
                  // The list is cleared before the codes are checked. If a reply holds 26 and then
                  // an unlisted code, alarms keeps only 26 and the call returns invalid_response.
                  this.Subunits[tmaGetActiveAlarmsArgs.subunitNr - 1].alarms.Clear();
                  for (int index = 2; index < AISGComm.msg_in.payload.Length; ++index)
                  {
                    int payload = AISGComm.msg_in.payload[index];
                    // Only these three codes are accepted. Any other code ends the loop at once.
                    if (payload != 31 && payload != 27 && payload != 26)
                      return InvokeProcedure.enumRetVal.invalid_response;
                    this.Subunits[tmaGetActiveAlarmsArgs.subunitNr - 1].alarms.Add(AISGComm.msg_in.payload[index]);
                  }
                  // A reply with nothing after byte 1 leaves alarms empty and still returns
                  // no_error.
                  return InvokeProcedure.enumRetVal.no_error;
                }
                if (AISGComm.msg_in.payload[1] == 11)
                  return InvokeProcedure.enumRetVal.fail_retcode;
              }
            }
          }
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInBusy))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = true;
            return InvokeProcedure.enumRetVal.busy;
          }
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && (this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
        {
          this.Busy = true;
          return InvokeProcedure.enumRetVal.busy;
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
        {
          // A DISC frame marks the device Disconnected. Every later procedure then returns
          // disconnected straight away, without building or sending a frame.
          this.Disconnected = true;
          return InvokeProcedure.enumRetVal.disconnected;
        }
      }
      return InvokeProcedure.enumRetVal.invalid_response;
    }

    /// <summary>
    /// Cached delegate for tmaGetActiveAlarms, created on first read.
    /// </summary>
    public Device.InvokeProcedureDelegate InvokeTMAGetActiveAlarms
    {
      get
      {
        if (this._invokeTMAGetActiveAlarms == null)
          this._invokeTMAGetActiveAlarms = new Device.InvokeProcedureDelegate(this.tmaGetActiveAlarms);
        return this._invokeTMAGetActiveAlarms;
      }
    }

    /// <summary>
    /// Asks the device to clear one subunit's active alarms. On return code 0 it also empties the
    /// local alarms list. Its reply wait of 200 is the shortest in this class; reply handling
    /// otherwise matches tmaGetActiveAlarms.
    /// </summary>
    private InvokeProcedure.enumRetVal tmaClearActiveAlarms(List<object> args)
    {
      TMADevice.tmaClearActiveAlarmsArgs tmaClearActiveAlarmsArgs = (TMADevice.tmaClearActiveAlarmsArgs) args[0];
      if (this.Disconnected)
        return InvokeProcedure.enumRetVal.disconnected;
      if (!this.Busy)
      {
        this.SeqNo = (byte) (this.SeqNo + 1 & 7);
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
        AISGComm.aisgMsgOutAddEp(119, this.AISGVersion);
        AISGComm.aisgMsgOutAddOctet((byte) tmaClearActiveAlarmsArgs.subunitNr, (byte) 0);
      }
      else
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
      AISGComm.msg_out.address = this.Address;
      AISGComm.msg_out.seqNo = this.SeqNo;
      AISGComm.msg_out.ackNo = this.AckNo;
      AISGComm.msg_out.pf = 1;
      AISGComm.msg_out.parameters = new AISGComm.Identifier();
      AISGComm.SendMsgWithTimeOut(200);
      if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
      {
        if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
        {
          int result = AISGComm.decodeMsgIn(this);
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInSuccess))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = false;
            this.PollStopWatch.Restart();
            if (AISGComm.msg_in.payload.Length > 1)
            {
              if (AISGComm.msg_in.payload[0] == tmaClearActiveAlarmsArgs.subunitNr)
              {
                if (AISGComm.msg_in.payload[1] == 0)
                {
                  // The local list is cleared only after the device confirms. After a failed
                  // return code it keeps its previous codes.
                  this.Subunits[tmaClearActiveAlarmsArgs.subunitNr - 1].alarms.Clear();
                  return InvokeProcedure.enumRetVal.no_error;
                }
                if (AISGComm.msg_in.payload[1] == 11)
                  return InvokeProcedure.enumRetVal.fail_retcode;
              }
            }
          }
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInBusy))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = true;
            return InvokeProcedure.enumRetVal.busy;
          }
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && (this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
        {
          this.Busy = true;
          return InvokeProcedure.enumRetVal.busy;
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
        {
          this.Disconnected = true;
          return InvokeProcedure.enumRetVal.disconnected;
        }
      }
      return InvokeProcedure.enumRetVal.invalid_response;
    }

    public Device.InvokeProcedureDelegate InvokeTMAClearActiveAlarms
    {
      get
      {
        if (this._invokeTMAClearActiveAlarms == null)
          this._invokeTMAClearActiveAlarms = new Device.InvokeProcedureDelegate(this.tmaClearActiveAlarms);
        return this._invokeTMAClearActiveAlarms;
      }
    }

    /// <summary>
    /// Reads one subunit's gain limits into MinGain, MaxGain and GainRes.
    /// </summary>
    private InvokeProcedure.enumRetVal tmaGetSupportedFunctions(List<object> args)
    {
      TMADevice.tmaGetSupportedFunctionsArgs functionsArgs = (TMADevice.tmaGetSupportedFunctionsArgs) args[0];
      if (this.Disconnected)
        return InvokeProcedure.enumRetVal.disconnected;
      if (!this.Busy)
      {
        this.SeqNo = (byte) (this.SeqNo + 1 & 7);
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
        AISGComm.aisgMsgOutAddEp(122, this.AISGVersion);
        AISGComm.aisgMsgOutAddOctet((byte) functionsArgs.subunitNr, (byte) 0);
      }
      else
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
      AISGComm.msg_out.address = this.Address;
      AISGComm.msg_out.seqNo = this.SeqNo;
      AISGComm.msg_out.ackNo = this.AckNo;
      AISGComm.msg_out.pf = 1;
      AISGComm.msg_out.parameters = new AISGComm.Identifier();
      AISGComm.SendMsgWithTimeOut(300);
      if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
      {
        if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
        {
          int result = AISGComm.decodeMsgIn(this);
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInSuccess))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = false;
            this.PollStopWatch.Restart();
            if (AISGComm.msg_in.payload.Length > 1)
            {
              if (AISGComm.msg_in.payload[0] == functionsArgs.subunitNr)
              {
                if (AISGComm.msg_in.payload[1] == 0)
                {
                  // Success needs exactly 6 bytes: subunit, return code, byte 2 unused here, then
                  // minimum, maximum and resolution. For example, bytes 1, 0, 0, 10, 20, 1 give
                  // MinGain 10, MaxGain 20 and GainRes 1. Any other length falls through to
                  // invalid_response and leaves the old values.
                  if (AISGComm.msg_in.payload.Length == 6)
                  {
                    this.Subunits[functionsArgs.subunitNr - 1].MinGain = AISGComm.msg_in.payload[3];
                    this.Subunits[functionsArgs.subunitNr - 1].MaxGain = AISGComm.msg_in.payload[4];
                    this.Subunits[functionsArgs.subunitNr - 1].GainRes = AISGComm.msg_in.payload[5];
                    return InvokeProcedure.enumRetVal.no_error;
                  }
                }
                else if (AISGComm.msg_in.payload[1] == 11)
                {
                  // -1 marks the limits unknown after a failed return code. A stored payload byte
                  // is always 0 to 255, so -1 cannot be mistaken for device data.
                  this.Subunits[functionsArgs.subunitNr - 1].MinGain = -1;
                  this.Subunits[functionsArgs.subunitNr - 1].MaxGain = -1;
                  this.Subunits[functionsArgs.subunitNr - 1].GainRes = -1;
                  return InvokeProcedure.enumRetVal.fail_retcode;
                }
              }
            }
          }
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInBusy))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = true;
            return InvokeProcedure.enumRetVal.busy;
          }
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && (this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
        {
          this.Busy = true;
          return InvokeProcedure.enumRetVal.busy;
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
        {
          this.Disconnected = true;
          return InvokeProcedure.enumRetVal.disconnected;
        }
      }
      return InvokeProcedure.enumRetVal.invalid_response;
    }

    public Device.InvokeProcedureDelegate InvokeTMAGetSupportedFunctions
    {
      get
      {
        if (this._invokeTMAGetSupportedFunctions == null)
          this._invokeTMAGetSupportedFunctions = new Device.InvokeProcedureDelegate(this.tmaGetSupportedFunctions);
        return this._invokeTMAGetSupportedFunctions;
      }
    }

    /// <summary>
    /// Reads one subunit's mode into Mode. Success needs exactly 3 bytes, with the mode in byte 2.
    /// </summary>
    private InvokeProcedure.enumRetVal tmaGetMode(List<object> args)
    {
      TMADevice.tmaGetModeArgs tmaGetModeArgs = (TMADevice.tmaGetModeArgs) args[0];
      if (this.Disconnected)
        return InvokeProcedure.enumRetVal.disconnected;
      if (!this.Busy)
      {
        this.SeqNo = (byte) (this.SeqNo + 1 & 7);
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
        AISGComm.aisgMsgOutAddEp(113, this.AISGVersion);
        AISGComm.aisgMsgOutAddOctet((byte) tmaGetModeArgs.subunitNr, (byte) 0);
      }
      else
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
      AISGComm.msg_out.address = this.Address;
      AISGComm.msg_out.seqNo = this.SeqNo;
      AISGComm.msg_out.ackNo = this.AckNo;
      AISGComm.msg_out.pf = 1;
      AISGComm.msg_out.parameters = new AISGComm.Identifier();
      AISGComm.SendMsgWithTimeOut(300);
      if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
      {
        if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
        {
          int result = AISGComm.decodeMsgIn(this);
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInSuccess))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = false;
            this.PollStopWatch.Restart();
            if (AISGComm.msg_in.payload.Length > 1)
            {
              if (AISGComm.msg_in.payload[0] == tmaGetModeArgs.subunitNr)
              {
                if (AISGComm.msg_in.payload[1] == 0)
                {
                  if (AISGComm.msg_in.payload.Length == 3)
                  {
                    // The byte is cast straight to enumMode: 0 gives enumAmplifier and 1 gives
                    // enumBypass. Any other value is stored as an unnamed enum value, never as
                    // enumUnknown.
                    this.Subunits[tmaGetModeArgs.subunitNr - 1].Mode = (TMADevice.TMASubunit.enumMode) AISGComm.msg_in.payload[2];
                    return InvokeProcedure.enumRetVal.no_error;
                  }
                }
                else if (AISGComm.msg_in.payload[1] == 11)
                {
                  // enumUnknown (-1) marks a failed read. A cast from a byte cannot produce it.
                  this.Subunits[tmaGetModeArgs.subunitNr - 1].Mode = TMADevice.TMASubunit.enumMode.enumUnknown;
                  return InvokeProcedure.enumRetVal.fail_retcode;
                }
              }
            }
          }
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInBusy))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = true;
            return InvokeProcedure.enumRetVal.busy;
          }
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && (this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
        {
          this.Busy = true;
          return InvokeProcedure.enumRetVal.busy;
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
        {
          this.Disconnected = true;
          return InvokeProcedure.enumRetVal.disconnected;
        }
      }
      return InvokeProcedure.enumRetVal.invalid_response;
    }

    public Device.InvokeProcedureDelegate InvokeTMAGetMode
    {
      get
      {
        if (this._invokeTMAGetMode == null)
          this._invokeTMAGetMode = new Device.InvokeProcedureDelegate(this.tmaGetMode);
        return this._invokeTMAGetMode;
      }
    }

    /// <summary>
    /// Sends a new mode for one subunit and checks only the device's return code. The subunit's
    /// Mode property is left unchanged, so tmaGetMode is what brings the local value up to date.
    /// </summary>
    private InvokeProcedure.enumRetVal tmaSetMode(List<object> args)
    {
      TMADevice.tmaSetModeArgs tmaSetModeArgs = (TMADevice.tmaSetModeArgs) args[0];
      if (this.Disconnected)
        return InvokeProcedure.enumRetVal.disconnected;
      // enumUnknown is refused with invalid_argument before any frame is built, so SeqNo is not
      // advanced. Cast to a byte, its -1 would become 255.
      if (tmaSetModeArgs.mode == TMADevice.TMASubunit.enumMode.enumUnknown)
        return InvokeProcedure.enumRetVal.invalid_argument;
      if (!this.Busy)
      {
        this.SeqNo = (byte) (this.SeqNo + 1 & 7);
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
        AISGComm.aisgMsgOutAddEp(112, this.AISGVersion);
        AISGComm.aisgMsgOutAddOctet((byte) tmaSetModeArgs.subunitNr, (byte) 0);
        // The mode goes out as one octet: 0 for enumAmplifier, 1 for enumBypass.
        AISGComm.aisgMsgOutAddOctet((byte) tmaSetModeArgs.mode, (byte) 0);
      }
      else
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
      AISGComm.msg_out.address = this.Address;
      AISGComm.msg_out.seqNo = this.SeqNo;
      AISGComm.msg_out.ackNo = this.AckNo;
      AISGComm.msg_out.pf = 1;
      AISGComm.msg_out.parameters = new AISGComm.Identifier();
      AISGComm.SendMsgWithTimeOut(300);
      if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
      {
        if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
        {
          int result = AISGComm.decodeMsgIn(this);
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInSuccess))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = false;
            this.PollStopWatch.Restart();
            if (AISGComm.msg_in.payload.Length > 1)
            {
              if (AISGComm.msg_in.payload[0] == tmaSetModeArgs.subunitNr)
              {
                if (AISGComm.msg_in.payload[1] == 0)
                  return InvokeProcedure.enumRetVal.no_error;
                if (AISGComm.msg_in.payload[1] == 11)
                  return InvokeProcedure.enumRetVal.fail_retcode;
              }
            }
          }
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInBusy))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = true;
            return InvokeProcedure.enumRetVal.busy;
          }
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && (this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
        {
          this.Busy = true;
          return InvokeProcedure.enumRetVal.busy;
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
        {
          this.Disconnected = true;
          return InvokeProcedure.enumRetVal.disconnected;
        }
      }
      return InvokeProcedure.enumRetVal.invalid_response;
    }

    public Device.InvokeProcedureDelegate InvokeTMASetMode
    {
      get
      {
        if (this._invokeTMASetMode == null)
          this._invokeTMASetMode = new Device.InvokeProcedureDelegate(this.tmaSetMode);
        return this._invokeTMASetMode;
      }
    }

    /// <summary>
    /// Reads one subunit's gain into GainFigure. Success needs exactly 3 bytes, with the gain in
    /// byte 2 read as 0 to 255.
    /// </summary>
    private InvokeProcedure.enumRetVal tmaGetGain(List<object> args)
    {
      TMADevice.tmaGetGainArgs tmaGetGainArgs = (TMADevice.tmaGetGainArgs) args[0];
      if (this.Disconnected)
        return InvokeProcedure.enumRetVal.disconnected;
      if (!this.Busy)
      {
        this.SeqNo = (byte) (this.SeqNo + 1 & 7);
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
        AISGComm.aisgMsgOutAddEp(115, this.AISGVersion);
        AISGComm.aisgMsgOutAddOctet((byte) tmaGetGainArgs.subunitNr, (byte) 0);
      }
      else
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
      AISGComm.msg_out.address = this.Address;
      AISGComm.msg_out.seqNo = this.SeqNo;
      AISGComm.msg_out.ackNo = this.AckNo;
      AISGComm.msg_out.pf = 1;
      AISGComm.msg_out.parameters = new AISGComm.Identifier();
      AISGComm.SendMsgWithTimeOut(300);
      if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
      {
        if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
        {
          int result = AISGComm.decodeMsgIn(this);
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInSuccess))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = false;
            this.PollStopWatch.Restart();
            if (AISGComm.msg_in.payload.Length > 1)
            {
              if (AISGComm.msg_in.payload[0] == tmaGetGainArgs.subunitNr)
              {
                if (AISGComm.msg_in.payload[1] == 0)
                {
                  if (AISGComm.msg_in.payload.Length == 3)
                  {
                    this.Subunits[tmaGetGainArgs.subunitNr - 1].GainFigure = AISGComm.msg_in.payload[2];
                    return InvokeProcedure.enumRetVal.no_error;
                  }
                }
                else if (AISGComm.msg_in.payload[1] == 11)
                {
                  // -1 marks the gain unknown after a failed return code.
                  this.Subunits[tmaGetGainArgs.subunitNr - 1].GainFigure = -1;
                  return InvokeProcedure.enumRetVal.fail_retcode;
                }
              }
            }
          }
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInBusy))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = true;
            return InvokeProcedure.enumRetVal.busy;
          }
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && (this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
        {
          this.Busy = true;
          return InvokeProcedure.enumRetVal.busy;
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
        {
          this.Disconnected = true;
          return InvokeProcedure.enumRetVal.disconnected;
        }
      }
      return InvokeProcedure.enumRetVal.invalid_response;
    }

    public Device.InvokeProcedureDelegate InvokeTMAGetGain
    {
      get
      {
        if (this._invokeTMAGetGain == null)
          this._invokeTMAGetGain = new Device.InvokeProcedureDelegate(this.tmaGetGain);
        return this._invokeTMAGetGain;
      }
    }

    /// <summary>
    /// Sends tmaSetGainArgs.gainFigure for one subunit as a raw octet. Only the return code is
    /// checked, and GainFigure stays as it was until tmaGetGain reads it back.
    /// </summary>
    private InvokeProcedure.enumRetVal tmaSetGain(List<object> args)
    {
      TMADevice.tmaSetGainArgs tmaSetGainArgs = (TMADevice.tmaSetGainArgs) args[0];
      if (this.Disconnected)
        return InvokeProcedure.enumRetVal.disconnected;
      if (!this.Busy)
      {
        this.SeqNo = (byte) (this.SeqNo + 1 & 7);
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
        AISGComm.aisgMsgOutAddEp(114, this.AISGVersion);
        AISGComm.aisgMsgOutAddOctet((byte) tmaSetGainArgs.subunitNr, (byte) 0);
        AISGComm.aisgMsgOutAddOctet(tmaSetGainArgs.gainFigure, (byte) 0);
      }
      else
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
      AISGComm.msg_out.address = this.Address;
      AISGComm.msg_out.seqNo = this.SeqNo;
      AISGComm.msg_out.ackNo = this.AckNo;
      AISGComm.msg_out.pf = 1;
      AISGComm.msg_out.parameters = new AISGComm.Identifier();
      AISGComm.SendMsgWithTimeOut(300);
      if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
      {
        if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
        {
          int result = AISGComm.decodeMsgIn(this);
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInSuccess))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = false;
            this.PollStopWatch.Restart();
            if (AISGComm.msg_in.payload.Length > 1)
            {
              if (AISGComm.msg_in.payload[0] == tmaSetGainArgs.subunitNr)
              {
                if (AISGComm.msg_in.payload[1] == 0)
                  return InvokeProcedure.enumRetVal.no_error;
                if (AISGComm.msg_in.payload[1] == 11)
                  return InvokeProcedure.enumRetVal.fail_retcode;
              }
            }
          }
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInBusy))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = true;
            return InvokeProcedure.enumRetVal.busy;
          }
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && (this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
        {
          this.Busy = true;
          return InvokeProcedure.enumRetVal.busy;
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
        {
          this.Disconnected = true;
          return InvokeProcedure.enumRetVal.disconnected;
        }
      }
      return InvokeProcedure.enumRetVal.invalid_response;
    }

    /// <summary>
    /// Cached delegate for tmaSetGain, created on first read.
    /// </summary>
    public Device.InvokeProcedureDelegate InvokeTMASetGain
    {
      get
      {
        if (this._invokeTMASetGain == null)
          this._invokeTMASetGain = new Device.InvokeProcedureDelegate(this.tmaSetGain);
        return this._invokeTMASetGain;
      }
    }

    /// <summary>
    /// Reads one numbered data field of a subunit and stores its raw bytes in that subunit's fields
    /// collection. Like tmaGetNumberSubunits, it waits 500 for the reply.
    /// </summary>
    private InvokeProcedure.enumRetVal tmaGetDeviceData(List<object> args)
    {
      TMADevice.tmaGetDeviceDataArgs deviceDataArgs = (TMADevice.tmaGetDeviceDataArgs) args[0];
      if (this.Disconnected)
        return InvokeProcedure.enumRetVal.disconnected;
      if (!this.Busy)
      {
        this.SeqNo = (byte) (this.SeqNo + 1 & 7);
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.I_Frame;
        AISGComm.aisgMsgOutAddEp(117, this.AISGVersion);
        AISGComm.aisgMsgOutAddOctet((byte) deviceDataArgs.subunitNr, (byte) 0);
        // The field number follows the subunit number as a second octet.
        AISGComm.aisgMsgOutAddOctet((byte) deviceDataArgs.fieldNo, (byte) 0);
      }
      else
        AISGComm.msg_out.frameType = AISGComm.enumFrameType.S_Frame;
      AISGComm.msg_out.address = this.Address;
      AISGComm.msg_out.seqNo = this.SeqNo;
      AISGComm.msg_out.ackNo = this.AckNo;
      AISGComm.msg_out.pf = 1;
      AISGComm.msg_out.parameters = new AISGComm.Identifier();
      AISGComm.SendMsgWithTimeOut(500);
      if (!AISGComm.aisg_no_reply && !AISGComm.messageGarbled)
      {
        if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.I_Frame)
        {
          int result = AISGComm.decodeMsgIn(this);
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInSuccess))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = false;
            this.PollStopWatch.Restart();
            if (AISGComm.msg_in.payload.Length > 1)
            {
              if (AISGComm.msg_in.payload[0] == deviceDataArgs.subunitNr)
              {
                if (AISGComm.msg_in.payload[1] == 0)
                {
                  // The reply must be exactly the field's AISG 2.0 length plus the two header
                  // bytes. For example, a field of length 4 needs a 6-byte payload. The AISG 2.0
                  // length is used whatever this device's AISGVersion is.
                  if (AISGComm.msg_in.payload.Length == Fields.getFieldLength(deviceDataArgs.fieldNo, enumAISGVersion.enumAISG20) + 2)
                  {
                    // Reuses the subunit's existing entry for this field number, or appends a new
                    // one if none exists. Repeated reads of one field therefore keep a single
                    // entry.
                    Fields _fieldNoToFieldClass = this.Subunits[deviceDataArgs.subunitNr - 1].getField(deviceDataArgs.fieldNo);
                    if (_fieldNoToFieldClass == null)
                    {
                      _fieldNoToFieldClass = new Fields();
                      _fieldNoToFieldClass.FieldNo = deviceDataArgs.fieldNo;
                      this.Subunits[deviceDataArgs.subunitNr - 1].fields.Add(_fieldNoToFieldClass);
                    }
                    // Copies the field bytes that start right after the two header bytes.
                    _fieldNoToFieldClass.CopyRawValue(AISGComm.msg_in.payload, 2, Fields.getFieldLength(deviceDataArgs.fieldNo, enumAISGVersion.enumAISG20));
                    return InvokeProcedure.enumRetVal.no_error;
                  }
                }
                else if (AISGComm.msg_in.payload[1] == 11)
                  return InvokeProcedure.enumRetVal.fail_retcode;
              }
            }
          }
          if (AISGComm.CheckErrorInDecodeMsgInResult(result, AISGComm.decodeMsgInBusy))
          {
            this.AckNo = (byte) (this.AckNo + 1 & 7);
            this.Busy = true;
            return InvokeProcedure.enumRetVal.busy;
          }
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.S_Frame && (this.SeqNo + 1 & 7) == AISGComm.msg_in.ackNo)
        {
          this.Busy = true;
          return InvokeProcedure.enumRetVal.busy;
        }
        else if (AISGComm.msg_in.frameType == AISGComm.enumFrameType.DISC_S_Frame)
        {
          this.Disconnected = true;
          return InvokeProcedure.enumRetVal.disconnected;
        }
      }
      return InvokeProcedure.enumRetVal.invalid_response;
    }

    public Device.InvokeProcedureDelegate InvokeTMAGetDeviceData
    {
      get
      {
        if (this._invokeTMAGetDeviceData == null)
          this._invokeTMAGetDeviceData = new Device.InvokeProcedureDelegate(this.tmaGetDeviceData);
        return this._invokeTMAGetDeviceData;
      }
    }

    /// <summary>
    /// Brings the device onto the bus and fills Subunits. Steps run in order: address assignment,
    /// 3GPP release negotiation, SNRM, GetInfo, then a branch on AISGVersion. It returns 0 on
    /// success. At the first failing checked step it returns 1 and leaves NotResponding true.
    /// </summary>
    public override int connectToBus()
    {
      // The assignment inside the if stores the comparison's result. NotResponding is true exactly
      // when assignAddress returned nonzero, and that same value decides the return.
      if (this.NotResponding = this.assignAddress() != 0)
        return 1;
      this.Negotiate3GPPRelease(enum3GPPRelease.Release_6);
      this.SNRM();
      // AISGVersion is tested right after GetInfo, so the branch follows whatever version is known
      // at this point.
      if (this.NotResponding = this.invokeProcedure(this.InvokeGetInfo, TIMEOUT_MSEC, null) != InvokeProcedure.enumRetVal.no_error)
        return 1;
      if (this.AISGVersion == enumAISGVersion.enumAISG11)
      {
        if (this.NotResponding = this.invokeProcedure(this.InvokeEnableDevice, TIMEOUT_MSEC, null) != InvokeProcedure.enumRetVal.no_error)
          return 1;
        // A new list replaces the old one rather than clearing it. Any reference taken to the
        // earlier list still sees its old subunits.
        this.Subunits = new List<TMADevice.TMASubunit>();
        // The single subunit is named after the last character of UniqueID, so an ID ending in 2
        // gives subunit "2". An empty UniqueID would make Substring throw
        // ArgumentOutOfRangeException.
        this.Subunits.Add(new TMADevice.TMASubunit(this.UniqueID.Substring(this.UniqueID.Length - 1, 1)));
      }
      else
      {
        // AISG 2.0 devices subscribe to alarms first, then ask the device how many subunits it
        // has. That query replaces the subunits.
        if (this.NotResponding = this.invokeProcedure(this.InvokeAlarmSubscribe, TIMEOUT_MSEC, null) != InvokeProcedure.enumRetVal.no_error)
          return 1;
        // args is null here because tmaGetNumberSubunits reads none. A success replaces Subunits
        // with one entry per reported subunit.
        if (this.NotResponding = this.invokeProcedure(this.InvokeTMAGetNumberSubunits, TIMEOUT_MSEC, null) != InvokeProcedure.enumRetVal.no_error)
          return 1;
      }
      return 0;
    }

    /// <summary>
    /// Clears alarms on subunits 1 to Count in order. The first failure returns 1 with
    /// NotResponding true: subunits before it stay cleared and the rest are never asked. An empty
    /// Subunits list returns 0 with no traffic.
    /// </summary>
    public int clearAllActiveAlarms()
    {
      int index = 0;
      while (index < this.Subunits.Count)
      {
        List<object> objectList = new List<object>();
        // Each subunit gets a fresh one-item argument list, and list index 0 becomes subunit 1.
        objectList.Add(new TMADevice.tmaClearActiveAlarmsArgs(index + 1));
        if (this.NotResponding = this.invokeProcedure(this.InvokeTMAClearActiveAlarms, TIMEOUT_MSEC, objectList) != InvokeProcedure.enumRetVal.no_error)
          return 1;
        ++index;
      }
      return 0;
    }

    /// <summary>
    /// Refreshes each subunit's alarms list in the same order. It stops at the first failure, so
    /// later subunits keep their old codes.
    /// </summary>
    public int getAllActiveAlarms()
    {
      int index = 0;
      while (index < this.Subunits.Count)
      {
        List<object> objectList = new List<object>();
        objectList.Add(new TMADevice.tmaGetActiveAlarmsArgs(index + 1));
        if (this.NotResponding = this.invokeProcedure(this.InvokeTMAGetActiveAlarms, TIMEOUT_MSEC, objectList) != InvokeProcedure.enumRetVal.no_error)
          return 1;
        ++index;
      }
      return 0;
    }

    /// <summary>
    /// Holds one subunit's state as the procedures above fill it. Mode, GainFigure, MinGain,
    /// MaxGain and GainRes start at the field default 0, which for Mode is enumAmplifier, until a
    /// read succeeds. -1 or enumUnknown appears only after a failed return code.
    /// </summary>
    [System.Serializable]
    public class TMASubunit : Subunit
    {
      /// <summary>
      /// Backing fields are hidden from debugger variable views, so only the properties show there.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private TMADevice.TMASubunit.enumMode _mode;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _gainFigure;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _minGain;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _maxGain;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _gainRes;

      public TMASubunit(string subunitNr)
        : base(subunitNr)
      {
      }

      /// <summary>
      /// Copies a plain Subunit through the base constructor. The mode and gain fields are not
      /// taken from src and start at their defaults.
      /// </summary>
      public TMASubunit(Subunit src)
        : base(src)
      {
      }

      public TMADevice.TMASubunit.enumMode Mode
      {
        get
        {
          return this._mode;
        }
        set
        {
          this._mode = value;
        }
      }

      public int GainFigure
      {
        get
        {
          return this._gainFigure;
        }
        set
        {
          this._gainFigure = value;
        }
      }

      public int MinGain
      {
        get
        {
          return this._minGain;
        }
        set
        {
          this._minGain = value;
        }
      }

      public int MaxGain
      {
        get
        {
          return this._maxGain;
        }
        set
        {
          this._maxGain = value;
        }
      }

      public int GainRes
      {
        get
        {
          return this._gainRes;
        }
        set
        {
          this._gainRes = value;
        }
      }

      /// <summary>
      /// enumUnknown is only a local marker: tmaSetMode refuses it and tmaGetMode stores it after a
      /// failed return code. The other two values are the octets exchanged with the device.
      /// </summary>
      public enum enumMode
      {
        enumUnknown = -1,
        enumAmplifier = 0,
        enumBypass = 1,
      }
    }

    /// <summary>
    /// Argument for tmaGetActiveAlarms, passed as args[0]; subunitNr is 1-based.
    /// </summary>
    public class tmaGetActiveAlarmsArgs
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _subunitNr;

      public int subunitNr
      {
        get
        {
          return this._subunitNr;
        }
        set
        {
          this._subunitNr = value;
        }
      }

      public tmaGetActiveAlarmsArgs(int subunitNr)
      {
        this.subunitNr = subunitNr;
      }
    }

    /// <summary>
    /// Argument for tmaClearActiveAlarms, passed as args[0]; subunitNr is 1-based.
    /// </summary>
    public class tmaClearActiveAlarmsArgs
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _subunitNr;

      public int subunitNr
      {
        get
        {
          return this._subunitNr;
        }
        set
        {
          this._subunitNr = value;
        }
      }

      public tmaClearActiveAlarmsArgs(int subunitNr)
      {
        this.subunitNr = subunitNr;
      }
    }

    /// <summary>
    /// Argument for tmaGetSupportedFunctions, passed as args[0]; subunitNr is 1-based.
    /// </summary>
    public class tmaGetSupportedFunctionsArgs
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _subunitNr;

      public int subunitNr
      {
        get
        {
          return this._subunitNr;
        }
        set
        {
          this._subunitNr = value;
        }
      }

      public tmaGetSupportedFunctionsArgs(int subunitNr)
      {
        this.subunitNr = subunitNr;
      }
    }

    /// <summary>
    /// Argument for tmaGetMode, passed as args[0]; subunitNr is 1-based.
    /// </summary>
    public class tmaGetModeArgs
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _subunitNr;

      public int subunitNr
      {
        get
        {
          return this._subunitNr;
        }
        set
        {
          this._subunitNr = value;
        }
      }

      public tmaGetModeArgs(int subunitNr)
      {
        this.subunitNr = subunitNr;
      }
    }

    /// <summary>
    /// Argument for tmaSetMode, passed as args[0]. A mode of enumUnknown makes that procedure
    /// return invalid_argument.
    /// </summary>
    public class tmaSetModeArgs
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _subunitNr;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private TMADevice.TMASubunit.enumMode _mode;

      public int subunitNr
      {
        get
        {
          return this._subunitNr;
        }
        set
        {
          this._subunitNr = value;
        }
      }

      public TMADevice.TMASubunit.enumMode mode
      {
        get
        {
          return this._mode;
        }
        set
        {
          this._mode = value;
        }
      }

      public tmaSetModeArgs(int subunitNr, TMADevice.TMASubunit.enumMode mode)
      {
        this.subunitNr = subunitNr;
        this.mode = mode;
      }
    }

    /// <summary>
    /// Argument for tmaGetGain, passed as args[0]; subunitNr is 1-based.
    /// </summary>
    public class tmaGetGainArgs
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _subunitNr;

      public int subunitNr
      {
        get
        {
          return this._subunitNr;
        }
        set
        {
          this._subunitNr = value;
        }
      }

      public tmaGetGainArgs(int subunitNr)
      {
        this.subunitNr = subunitNr;
      }
    }

    /// <summary>
    /// Argument for tmaSetGain. gainFigure is a byte sent unchanged, so its full range is 0 to 255.
    /// </summary>
    public class tmaSetGainArgs
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _subunitNr;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private byte _gainFigure;

      public int subunitNr
      {
        get
        {
          return this._subunitNr;
        }
        set
        {
          this._subunitNr = value;
        }
      }

      public byte gainFigure
      {
        get
        {
          return this._gainFigure;
        }
        set
        {
          this._gainFigure = value;
        }
      }

      public tmaSetGainArgs(int subunitNr, byte gainFigure)
      {
        this.subunitNr = subunitNr;
        this.gainFigure = gainFigure;
      }
    }

    /// <summary>
    /// Argument for tmaGetDeviceData. fieldNo sets both the field requested and the reply length
    /// that counts as valid.
    /// </summary>
    public class tmaGetDeviceDataArgs
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int _subunitNr;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private Fields.enumFieldNo _fieldNo;

      public int subunitNr
      {
        get
        {
          return this._subunitNr;
        }
        set
        {
          this._subunitNr = value;
        }
      }

      public Fields.enumFieldNo fieldNo
      {
        get
        {
          return this._fieldNo;
        }
        set
        {
          this._fieldNo = value;
        }
      }

      public tmaGetDeviceDataArgs(int subunitNr, Fields.enumFieldNo fieldNo)
      {
        this.subunitNr = subunitNr;
        this.fieldNo = fieldNo;
      }
    }
  }
}
