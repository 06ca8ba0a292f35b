/*
 * Sends one vendor command over the AISG link and turns the device's reply into stored data on the
 * device, DUT and subunit objects, collecting any errors in a TestResult. A call either builds a
 * new I-frame from the vendor code, command, optional subunit number and the DUT's pending
 * parameter bytes, or re-sends the stored frame as an S-frame when the device is marked Busy.
 * Every call reads and writes the shared static AISGComm buffers msg_out and msg_in, as well as
 * the device's SeqNo, AckNo and Busy state. Busy is set by an acknowledgement or by a reply from
 * another endpoint, and cleared by a valid reply. For a decoded reply, the return code leads to
 * one of three paths: per-command field parsing, a list of failure codes, or a single error.
 */
using System;
using System.Linq;

using static Swap_Configuration.CSLog.Output;
using Swap_Configuration.AISG;
namespace Swap_Configuration.TestTilt
{
    public partial class SharedScript
    {
        /// <summary>
        /// Command is the vendor command byte and also chooses the reply parser. subunitundertest
        /// supplies the motor number sent with commands that need one and receives most parsed
        /// per-subunit data. dut supplies DeliveryParam as the parameter bytes and receives
        /// device-wide data. rx has the reply bytes appended as hex, so a caller reusing one string
        /// sees replies run together. Multi keeps the built frame on the subunit, so a resend
        /// repeats that subunit's frame and not whatever msg_out last held.
        /// </summary>
        public static Global.TestResult SendVendorCommandScript(AISG.Device device, DUT dut, Subunit subunitundertest, byte Command, ref string rx, bool Multi = false)
        {
            // Starts as a pass, and every problem below is folded in through UpdateResult. The
            // pass is what the caller gets back when nothing is added, for example after an
            // S-frame acknowledgement.
            Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);

            // A device already marked disconnected, for example after a DISC_S_Frame reply handled
            // further down, is sent nothing, and the call returns one error at once.
            if (device.Disconnected)
            {
                result.UpdateResult(LogTest.Error("Device disconnected."));

                return result;
            }

            // Taken before the send because DeliveryParam is cleared once the frame goes out,
            // and the 0xBB reply handler still needs to know which state was requested; a resend
            // takes it from the stored frame.
            bool Jam_Enable = false;

            // ACUVenderCode prefixes every frame this method builds. A reply is accepted with
            // either this pair or RETVenderCode in its first two bytes.
            byte[] ACUVenderCode = new byte[] { 0x2A, 0xE4 };
            byte[] RETVenderCode = new byte[] { 0x2B, 0x0D };
            // Position of the return code in a reply. Bytes 0 and 1 hold the vendor code and byte
            // 2 the command, so the code sits at 3, or at 4 when a subunit-number byte comes
            // before it. Every field parser below starts with ++index, so its first field is the
            // byte right after the return code.
            int index = 3;
            #region build tx message
            // Busy false means the last exchange finished, so a new frame is built. Busy true
            // sends the stored frame again and does not read DeliveryParam or the motor number.
            if (device.Busy == false)
            {
                // A new frame takes the next sequence number modulo 8: 5 becomes 6, and 7 wraps to
                // 0. The resend branch leaves SeqNo alone, so the repeated frame carries the same
                // number.
                device.SeqNo = (byte)((device.SeqNo + 1) & 0x07);
                
                // The new frame goes out as an I-frame carrying data; a resend later switches the
                // same frame to S_Frame.
                AISG.AISGComm.msg_out.frameType = AISG.AISGComm.enumFrameType.I_Frame; //I-frame format
                // Endpoint 0x90 goes in first. A reply carrying any other endpoint is handled on
                // its own below and is never parsed.
                AISG.AISGComm.aisgMsgOutAddEp(0x90, device.AISGVersion);
   

                // Payload order is fixed: two vendor-code bytes, the command byte, the optional
                // subunit number, then the parameter bytes. The reply check compares the first
                // three bytes of the answer against the vendor pairs and this command.
                for (int i = 0; i < ACUVenderCode.Length; i++)
                {
                    AISG.AISGComm.aisgMsgOutAddOctet(ACUVenderCode[i]);
                }

                AISG.AISGComm.aisgMsgOutAddOctet(Command);

                // For 0xBB the first parameter byte is read here, so DeliveryParam must hold at
                // least one byte for this command. A null or empty array throws at this point,
                // outside any handler in this method. Only the value 0x01 counts as enable.
                if(Command == 0xbb)
                { Jam_Enable = (dut.DeliveryParam[0] == 0x01); }

                // When the command carries a subunit number the reply does too, which moves the
                // return code from payload[3] to payload[4].
                if (CommandNeedSubunitNr(Command))
                {
                    index++;
                    // 0xA3 and 0xA5 still shift index to 4 but send no motor number. The reply
                    // check also skips its motor-number comparison for these two.
                    if (Command != 0xa3 && Command != 0xa5)
                    {
                        // The motor number is cast to a byte, so only its low 8 bits are sent.
                        AISG.AISGComm.aisgMsgOutAddOctet((byte)subunitundertest.Information.MotoNum);
                    }
                }

                // A null or empty DeliveryParam adds no bytes. A caller therefore sets
                // DeliveryParam again before each call that needs parameters.
                if (dut.DeliveryParam != null && dut.DeliveryParam.Length > 0)
                {
                    for (int i = 0; i < dut.DeliveryParam.Length; i++)
                    {
                        AISG.AISGComm.aisgMsgOutAddOctet(dut.DeliveryParam[i]);
                    }
                }

                // With Multi the built frame is kept on the subunit, so a later resend for this
                // subunit can put it back into the shared msg_out.
                if (Multi)
                    subunitundertest.Msg_Out = AISG.AISGComm.msg_out;
            }
            else //超时重发
            {
                // index is computed the same way as for a new frame, because the reply layout does
                // not depend on whether the frame was new or repeated.
                if (CommandNeedSubunitNr(Command))
                {
                    index++;
                }

                // Without Multi the resend reuses whatever msg_out still holds from the previous
                // send.
                if (Multi)
                    AISG.AISGComm.msg_out = subunitundertest.Msg_Out;

                // DeliveryParam is gone by now, so the requested state is read back from the
                // stored frame: vendor code, command, then the parameter byte.
                if (Command == 0xbb)
                { Jam_Enable = (AISG.AISGComm.msg_out.payload[3] == 0x01); }

                // Only the frame type changes on a resend. The payload, with its vendor code,
                // command and parameters, is the one built earlier.
                AISG.AISGComm.msg_out.frameType = AISG.AISGComm.enumFrameType.S_Frame;//S-frame format
            }

            // These header fields are written on both paths. A resend therefore carries the
            // current AckNo, which may have advanced since the frame was first built, for example
            // after a reply from another endpoint, together with the unchanged SeqNo.
            AISG.AISGComm.msg_out.address = device.Address;
            AISG.AISGComm.msg_out.seqNo = device.SeqNo;
            AISG.AISGComm.msg_out.ackNo = device.AckNo;
            // The poll/final bit is set on both paths, asking the device to answer this frame.
            AISG.AISGComm.msg_out.pf = 1;
            // A new Identifier object replaces whatever parameters object msg_out held before.
            AISG.AISGComm.msg_out.parameters = new AISG.AISGComm.Identifier();
            #endregion
            // The reply timeout is chosen per command. After the call returns, aisg_no_reply,
            // messageGarbled and msg_in describe the outcome.
            AISG.AISGComm.SendMsgWithTimeOut(GetCommandResponseTimeOut(Command));

            dut.DeliveryParam = null;
            // Only a reply that arrived and was readable is decoded. Otherwise the final else
            // branch logs whichever of the two flags is set.
            if (AISG.AISGComm.aisg_no_reply == false && AISG.AISGComm.messageGarbled == false)
            {
                // Each reply byte is appended to rx as upper-case hex followed by a space, before
                // any decoding. rx therefore records the raw payload even when the reply is
                // rejected later.
                for (int i = 0; i < AISG.AISGComm.msg_in.payload.Length; i++)
                {
                    string tempstr = Utils.GetHexString(AISG.AISGComm.msg_in.payload[i]);
                    rx += tempstr.ToUpper() + " ";
                   
                }

                // An I-frame is a real answer and is decoded here. S-frame acknowledgements and
                // disconnect frames have branches of their own below, and any other frame type
                // reaches the final return with the result unchanged.
                if (AISG.AISGComm.msg_in.frameType == AISG.AISGComm.enumFrameType.I_Frame)//接收响应
                {
                    // decodeMsgIn is given the device. Its result is tested below against several
                    // outcomes one at a time, each adding its own message.
                    int decodeMsgInResult = AISG.AISGComm.decodeMsgIn(device);

                    // A reply from another endpoint still advances AckNo and sets Busy, so the
                    // next call repeats the frame as an S-frame instead of building a new one. Its
                    // payload is not parsed, and no error goes into the result.
                    if (AISG.AISGComm.msg_in.ep != 0x90)
                    {
                        // When decoding also reported FALSE, the mismatch is only written to the
                        // output, not to the result.
                        if (AISG.AISGComm.CheckErrorInDecodeMsgInResult(decodeMsgInResult, (int)AISG.AISGComm.DecodeMsgInResult.FALSE))
                        {
                            WriteLine("Address parameter does not match, the " + "request message will be ignored.");
                        }
                        // AckNo wraps modulo 8 in the same way as SeqNo: 7 becomes 0.
                        device.AckNo = (byte)((device.AckNo + 1) & 0x07);
                        device.Busy = true;
                        return result;
                    }

                    // Parsing happens only on this outcome. The checksum, LRC and line checks
                    // after this block run whether or not it was taken, unless a return inside it
                    // ends the call first.
                    if (AISG.AISGComm.CheckErrorInDecodeMsgInResult(decodeMsgInResult, (int)AISG.AISGComm.DecodeMsgInResult.TRUE)) //响应有效（排除奇偶，链路，内容，及非回复回报情况）
                    {
                        // A valid reply closes the exchange: the acknowledgement counter advances,
                        // Busy is cleared so the next call builds a new frame, and the poll
                        // stopwatch restarts from zero.
                        device.AckNo = (byte)((device.AckNo + 1) & 0x07);
                        device.Busy = false;
                        device.PollStopWatch.Restart();

                        #region checkvendorcode  && vendor command
                        // Four bytes is the smallest size that holds a vendor code, a command and
                        // a return code. A shorter reply returns with an error before any field is
                        // read.
                        if (AISG.AISGComm.msg_in.payload.Length < 4)
                        {
                            result.UpdateResult(LogTest.Error("The length of the responseis wrong"));
                            return result;
                        }

                        // The request always used ACUVenderCode, but the reply may carry either
                        // pair. A reply with neither pair, or with a different command byte at
                        // payload[2], skips all parsing and goes straight to the decode checks.
                        if (((AISG.AISGComm.msg_in.payload[0] == ACUVenderCode[0] && AISG.AISGComm.msg_in.payload[1] == ACUVenderCode[1]) ||
                             (AISG.AISGComm.msg_in.payload[0] == RETVenderCode[0] && AISG.AISGComm.msg_in.payload[1] == RETVenderCode[1])))
                        {
                            if (AISG.AISGComm.msg_in.payload[2] == Command)
                            {
                                // The subunit number in the reply sits just before the return
                                // code, at payload[index - 1], which is payload[3] when index is
                                // 4. 0xA3 and 0xA5 skip this comparison, as they also skip sending
                                // the number.
                                if (CommandNeedSubunitNr(Command) && Command != 0xA3 && Command !=0xA5)
                                {
                                    if (AISG.AISGComm.msg_in.payload[index - 1] != (byte)subunitundertest.Information.MotoNum)
                                    {
                                        result.UpdateResult(LogTest.Error("The unit number in response is wrong."));
                                        return result;
                                    }
                                }

                                // tempString builds a readable listing of the decoded fields. Most
                                // cases also store the values on dut, device or the subunit, and
                                // the 0x61 case copies the listing itself onto the subunit.
                                string tempString = "";
                                // Return code 0x00 means success and leads to field parsing. 0x0B
                                // leads to a list of failure codes. Any other value is recorded as
                                // a failure itself.
                                if (AISG.AISGComm.msg_in.payload[index] == 0x00)
                                {
                                    // temp is the scratch array handed to the byte converters and
                                    // to the string helper; cases replace or refill it as they go.
                                    byte[] temp = null;
                                    // Any exception while parsing lands in the outer handler and
                                    // turns the result into a Fail. One example is an index
                                    // running past the end of a payload shorter than the case
                                    // expects. Fields stored before the exception keep their new
                                    // values.
                                    try
                                    {
                                        // Each case reads its fields in reply order, advancing
                                        // with ++index so that index always points at the last
                                        // byte consumed. A two-byte value written as
                                        // payload[++index] | payload[++index] << 8 is
                                        // little-endian. C# evaluates operands left to right, so
                                        // the first byte is the low one, and << binds tighter than
                                        // |. Example: bytes 0x10, 0x27 give 0x10 | 0x2700 = 10000.
                                        switch (Command)
                                        {

                                            case 0x60:
                                                // One four-byte value comes first, then five
                                                // two-byte values, all through ConvertBytesToUInt.
                                                // With the return code at payload[3], Data 1 is
                                                // bytes 4 to 7 and Data 6 ends at byte 17.
                                                temp = new byte[4] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                tempString += "Data 1 = " + ConvertBytesToUInt(temp).ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                tempString += "Data 2 = " + ConvertBytesToUInt(temp).ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                tempString += "Data 3 = " + ConvertBytesToUInt(temp).ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                tempString += "Data 4 = " + ConvertBytesToUInt(temp).ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                tempString += "Data 5 = " + ConvertBytesToUInt(temp).ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                tempString += "Data 6 = " + ConvertBytesToUInt(temp).ToString() + "\r\n";
                                                // A two-byte retry count follows only if two more
                                                // bytes remain. With index at 17 the payload must be
                                                // longer than 19, so that bytes 18 and 19 exist.
                                                // Without them, MotorJamRetries is reset to 0 and
                                                // does not keep an older value.
                                                if (AISG.AISGComm.msg_in.payload.Length > index + 2)
                                                {
                                                    temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                    int motorJamRetries = ConvertBytesToInt(temp);
                                                    subunitundertest.MotorJamRetries = motorJamRetries;
                                                    tempString += "Motor Jam Retries = " + motorJamRetries.ToString() + "\r\n";
                                                }
                                                else
                                                {
                                                    subunitundertest.MotorJamRetries = 0;
                                                }
                                                break;
                                            // This case has its own handler. A short reply here
                                            // adds an error but does not reach the outer Fail, and
                                            // values stored before the exception keep their new
                                            // content.
                                            case 0xE8:
                                                try
                                                {
                                                    // One byte after the return code is skipped before
                                                    // the first field is read.
                                                    index++;
                                                    temp = new byte[2];
                                                    temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                    temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                    // Tilt, roll and azimuth are carried in tenths, so a
                                                    // raw 125 becomes 12.5. The three sense values that
                                                    // follow are stored unscaled.
                                                    dut.Information.Position_Sensing.Tilt = (float)ConvertBytesToInt(temp) / 10;
                                                    tempString += "Tilt = " + dut.Information.Position_Sensing.Tilt.ToString() + "\r\n";

                                                    temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                    temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                    dut.Information.Position_Sensing.Roll = (float)ConvertBytesToInt(temp) / 10;
                                                    tempString += "Roll = " + dut.Information.Position_Sensing.Roll.ToString() + "\r\n";

                                                    temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                    temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                    dut.Information.Position_Sensing.Azimuth = (float)ConvertBytesToInt(temp) / 10;
                                                    tempString += "Azimuth = " + dut.Information.Position_Sensing.Azimuth.ToString() + "\r\n";

                                                    temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                    temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                    dut.Information.Position_Sensing.XSense = ConvertBytesToInt(temp);
                                                    tempString += "X-Sense = " + dut.Information.Position_Sensing.XSense.ToString() + "\r\n";

                                                    temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                    temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                    dut.Information.Position_Sensing.YSense = ConvertBytesToInt(temp);
                                                    tempString += "Y-Sense = " + dut.Information.Position_Sensing.YSense.ToString() + "\r\n";

                                                    temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                    temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                    dut.Information.Position_Sensing.ZSense = ConvertBytesToInt(temp);
                                                    tempString += "Z-Sense = " + dut.Information.Position_Sensing.ZSense.ToString() + "\r\n";
                                                }
                                                catch (Exception ex)
                                                {
                                                    tempString += ex.Message + "\r\n";
                                                    result.UpdateResult(LogTest.Error(ex.Message));
                                                }

                                                break;
                                            case 0xA0:
                                                // The motor count and connector number are single
                                                // bytes. The drive power level is little-endian,
                                                // built by addition: 0x2C then 0x01 gives 44 + 1 *
                                                // 256 = 300.
                                                dut.Information.Device_Header.MotoNum = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "Moto Num = " + dut.Information.Device_Header.MotoNum.ToString() + "\r\n";
                                                dut.Information.Device_Header.AISG_Connector_Num = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "AISG Port Num = " + dut.Information.Device_Header.AISG_Connector_Num.ToString() + "\r\n";
                                                dut.Information.Device_Header.Drive_Moto_Power_Level = AISG.AISGComm.msg_in.payload[++index] + AISG.AISGComm.msg_in.payload[++index] * 256;
                                                tempString += "Drive Moto Power Level = " + dut.Information.Device_Header.Drive_Moto_Power_Level.ToString() + "\r\n";
                                                // The model name is 15 bytes starting right after
                                                // the power level, with all spaces removed. ++index
                                                // leaves index on the first name byte, not past the
                                                // name, which is why the extended-header path adds
                                                // 14 before reading on.
                                                dut.Information.Device_Header.Antenna_Model = Utils.bytesToString(AISG.AISGComm.msg_in.payload, ++index, 15).Replace(" ", "");
                                                tempString += "Antenna Model = " + dut.Information.Device_Header.Antenna_Model + "\r\n";

                                                // The product number decides how much of the reply
                                                // is read. The first pattern marks boost as
                                                // unsupported and stops after the model name. A
                                                // product matching neither pattern reads nothing
                                                // more and leaves SupportedBoost as it was.
                                                if (device.ProdNr.ToUpper().Contains("AS150"))
                                                {
                                                    dut.Information.SupportedBoost = false;
                                                    break;
                                                }
                                                // The second pattern reads an extended header that
                                                // follows the model name.
                                                if (device.ProdNr.ToUpper().Contains("AS151") || device.ProdNr.ToUpper().Contains("W151AS250"))
                                                {
                                                    // Adding 14 moves index from the first of the 15
                                                    // name bytes to the last one, so the next ++index
                                                    // lands on the index motor power level.
                                                    index += 14;
                                                    dut.Information.Device_Header.Index_Moto_Power_Level = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8;
                                                    tempString += "Device_Header.Index_Moto_Power_Level = " + dut.Information.Device_Header.Index_Moto_Power_Level.ToString() + "\r\n";
                                                    // Boost fields are read only when some byte follows
                                                    // the index power level, and finding them is what
                                                    // sets SupportedBoost to true.
                                                    if (index + 1 < AISG.AISGComm.msg_in.payload.Length)
                                                    {
                                                        temp = new byte[2];
                                                        temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                        temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                        // Boost temperature is in tenths of a degree, so a
                                                        // raw 253 gives 25.3.
                                                        dut.Information.Device_Header.Boost_Temperature = (float)ConvertBytesToInt(temp) / 10;
                                                        tempString += "Device_Header.Boost_Temperature  = " + dut.Information.Device_Header.Boost_Temperature.ToString() + " ℃" + "\r\n";
                                                        // These two levels combine with * 256 instead of <<
                                                        // 8, which gives the same little-endian value.
                                                        dut.Information.Device_Header.Drive_Moto_Boost_Power_Level = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] * 256;
                                                        tempString += "Device_Header.Drive_Moto_Boost_Power_Level = " + dut.Information.Device_Header.Drive_Moto_Boost_Power_Level.ToString() + "\r\n";
                                                        dut.Information.Device_Header.Index_Moto_Boost_Power_Level = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] * 256;
                                                        tempString += "Device_Header.Index_Moto_Boost_Power_Level = " + dut.Information.Device_Header.Index_Moto_Boost_Power_Level.ToString() + "\r\n";
                                                        // PositionSensing is one more optional byte. Length
                                                        // - index > 1 means payload[index + 1] exists.
                                                        if (AISG.AISGComm.msg_in.payload.Length - index > 1)
                                                        {
                                                            dut.Information.Device_Header.PositionSensing = AISG.AISGComm.msg_in.payload[++index];
                                                            tempString += "Device_Header.PositionSensing = " + dut.Information.Device_Header.PositionSensing.ToString() + "\r\n";
                                                        }

                                                        dut.Information.SupportedBoost = true;
                                                    }
                                                    else
                                                    {
                                                        dut.Information.SupportedBoost = false;
                                                    }


                                                }
                                                break;
                                            case 0xA4:
                                                // Table entries are four bytes each and start at the
                                                // fixed offset 5, not at index. The bytes from
                                                // offset 5 must divide into whole entries. Otherwise
                                                // an error is added and the previous table is left
                                                // untouched, because the clear comes only after this
                                                // check.
                                                if ((AISG.AISGComm.msg_in.payload.Length - 5) % 4 != 0)
                                                {
                                                    result.UpdateResult(LogTest.Error("Antenna_Table.Payload.Length is wrong!"));
                                                }
                                                else
                                                {
                                                    subunitundertest.Information.AntennaTable.Clear();

                                                    tempString += "Antenna_TableMember" + "\r\n";
                                                    // Example: a 13-byte payload leaves 8 bytes, giving
                                                    // two entries at bytes 5 to 8 and 9 to 12. Each
                                                    // entry is a little-endian tilt followed by a
                                                    // little-endian sensor position. The tilt is stored
                                                    // raw and only shown divided by 10.
                                                    for (int i = 0; i < (AISG.AISGComm.msg_in.payload.Length - 5) / 4; i++)
                                                    {
                                                        // Each member holds a single tilt/position pair and
                                                        // is tagged with the subunit's motor number.
                                                        SubunitAntennaTableMember AntennaTableMember = new SubunitAntennaTableMember();
                                                        AntennaTableMember.MotoNum = subunitundertest.Information.MotoNum;
                                                        int temptilt = AISG.AISGComm.msg_in.payload[5 + i * 4] | AISG.AISGComm.msg_in.payload[5 + i * 4 + 1] << 8;
                                                        AntennaTableMember.Tilt.Add(temptilt);
                                                        int tempPosition = AISG.AISGComm.msg_in.payload[5 + i * 4 + 2] | AISG.AISGComm.msg_in.payload[5 + i * 4 + 3] << 8;
                                                        AntennaTableMember.Sensor_Position.Add(tempPosition);
                                                        tempString += (Convert.ToSingle(temptilt) / 10).ToString() + ", " + tempPosition.ToString() + "\r\n";
                                                        subunitundertest.Information.AntennaTable.Add(AntennaTableMember);
                                                    }
                                                }
                                                break;
                                            case 0xE1:  //Temperature RET Unit Temperature
                                                temp = new byte[2];
                                                temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                // Temperature arrives in hundredths of a degree, so
                                                // a raw 2350 gives 23.5.
                                                subunitundertest.Information.Temperature = (float)ConvertBytesToInt(temp) / 100;
                                                tempString += "Temperature = " + subunitundertest.Information.Temperature.ToString() + " ℃\r\n";
                                                break;
                                            case 0x61:  //Performance Monitoring Counters
                                                // Counters are read in a fixed order as
                                                // little-endian 16-bit values. Several are shown
                                                // scaled: tenths for the overshoot, counter 6 and
                                                // the operating time, hundredths of hours for
                                                // power-on time, and thousandths of kWh for power
                                                // usage. The rest are plain counts. Nothing but the
                                                // text is kept.
                                                tempString += "Motor Operating Cycles = " + (AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8).ToString() + "\r\n";
                                                tempString += "Motor Stall Events = " + (AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8).ToString() + "\r\n";
                                                tempString += "Overcurrent Events = " + (AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8).ToString() + "\r\n";
                                                tempString += "Tilt Overshoot Correction= " + (Convert.ToSingle(AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8) / 10).ToString() + " °\r\n";
                                                tempString += "Failed Position Moves = " + (AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8).ToString() + "\r\n";
                                                tempString += "Counter 6 = " + (Convert.ToSingle(AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8) / 10).ToString() + "\r\n";
                                                tempString += "Counter 7 = " + (AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8).ToString() + "\r\n";
                                                tempString += "Clockwise Motor Operating = " + (AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8).ToString() + "\r\n";
                                                tempString += "Motor Operating Time if Problem = " + (Convert.ToSingle(AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8) / 10).ToString() + " seconds\r\n";

                                                temp = new byte[2];
                                                temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "Power on Time = " + (Convert.ToSingle(ConvertBytesToInt(temp)) / 100).ToString() + " hours\r\n";
                                                tempString += "Operating Power Usage = " + (Convert.ToSingle(AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8) / 1000).ToString() + " kWh\r\n";
                                                tempString += "Stalled Power Usage = " + (Convert.ToSingle(AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8) / 1000).ToString() + " kWh\r\n";
                                                // The last power figure is optional and is read only
                                                // when two more bytes exist past index.
                                                if (AISG.AISGComm.msg_in.payload.Length > index + 2)
                                                {
                                                    tempString += "Operating Power used while Moving CW = " + (Convert.ToSingle(AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8) / 1000).ToString() + " kWh\r\n";
                                                }

                                                // The whole listing, with line breaks removed, is
                                                // kept on the subunit. tempString is empty when this
                                                // case starts, so it holds only the counters.
                                                subunitundertest.TemporaryMovementCouters = tempString.Replace("\r\n", "");
                                                break;
                                            case 0xA9:
                                                // The drive configuration list is rebuilt: it is
                                                // cleared first, then filled from a count byte
                                                // followed by that many records.
                                                dut.Information.AntDriveConfigs.Clear();
                                                int num = AISG.AISGComm.msg_in.payload[++index];
                                                // Each record is four bytes: the band number, one
                                                // byte made into the drive rod ID string, and two
                                                // bytes made into the array ID string. A count of 2
                                                // therefore uses 1 + 2 * 4 = 9 bytes after the
                                                // return code. A record cut short leaves the list
                                                // holding the records read so far, and the outer
                                                // handler fails the result.
                                                for (int i = 0; i < num; i++)
                                                {
                                                    AntDriveConfig antDriveConfig = new AntDriveConfig();
                                                    antDriveConfig.Band_Num = AISG.AISGComm.msg_in.payload[++index];
                                                    tempString += "Band_Num = " + antDriveConfig.Band_Num.ToString() + "\r\n";
                                                    temp = new byte[1] { AISG.AISGComm.msg_in.payload[++index] };
                                                    antDriveConfig.DriveRodID = Utils.bytesToString(temp);
                                                    tempString += "Drive RodID = " + antDriveConfig.DriveRodID + "\r\n";
                                                    temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                    antDriveConfig.Array_ID = Utils.bytesToString(temp);
                                                    tempString += "Array ID = " + antDriveConfig.Array_ID + "\r\n";
                                                    dut.Information.AntDriveConfigs.Add(antDriveConfig);
                                                    tempString += "\r\n";
                                                }
                                                break;
                                            case 0xA2:
                                                // AntennaData is overwritten field by field in reply
                                                // order. Five single bytes come first, then nine
                                                // little-endian 16-bit values (minimum and maximum
                                                // tilt, three bands, four beamwidths), then four
                                                // single-byte gains. Tilts and gains are stored raw
                                                // and shown divided by 10, so a Min_Tilt of 25 is
                                                // shown as 2.5.
                                                subunitundertest.Information.AntennaData.MotoNum = subunitundertest.Information.MotoNum;
                                                subunitundertest.Information.AntennaData.Connector_Num = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "RCU Connector Num  = " + subunitundertest.Information.AntennaData.Connector_Num.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Sensor_Length = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "Sensor Length  = " + subunitundertest.Information.AntennaData.Sensor_Length.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Data_Pairs_Num = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "Data Pairs Num  = " + subunitundertest.Information.AntennaData.Data_Pairs_Num.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Overshoot_Direction = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "Overshoot Direction  = " + subunitundertest.Information.AntennaData.Overshoot_Direction.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Overshoot_Amount = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "Overshoot_Amount  = " + subunitundertest.Information.AntennaData.Overshoot_Amount.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Min_Tilt = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8;
                                                tempString += "Min_Tilt  = " + (subunitundertest.Information.AntennaData.Min_Tilt / 10.0).ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Max_Tilt = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8;
                                                tempString += "Max_Tilt  = " + (subunitundertest.Information.AntennaData.Max_Tilt / 10.0).ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Operation_Band1 = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8;
                                                tempString += "Operation_Band1  = " + subunitundertest.Information.AntennaData.Operation_Band1.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Operation_Band2 = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8;
                                                tempString += "Operation_Band2  = " + subunitundertest.Information.AntennaData.Operation_Band2.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Operation_Band3 = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8;
                                                tempString += "Operation_Band3 = " + subunitundertest.Information.AntennaData.Operation_Band3.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Beamwidth_Value1 = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8;
                                                tempString += "Beamwidth_Value1 = " + subunitundertest.Information.AntennaData.Beamwidth_Value1.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Beamwidth_Value2 = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8;
                                                tempString += "Beamwidth_Value2 = " + subunitundertest.Information.AntennaData.Beamwidth_Value2.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Beamwidth_Value3 = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8;
                                                tempString += "Beamwidth_Value3 = " + subunitundertest.Information.AntennaData.Beamwidth_Value3.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Beamwidth_Value4 = AISG.AISGComm.msg_in.payload[++index] | AISG.AISGComm.msg_in.payload[++index] << 8;
                                                tempString += "Beamwidth_Value4 = " + subunitundertest.Information.AntennaData.Beamwidth_Value4.ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Gain_Value1 = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "Gain_Value1 = " + (subunitundertest.Information.AntennaData.Gain_Value1 / 10.0).ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Gain_Value2 = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "Gain_Value2 = " + (subunitundertest.Information.AntennaData.Gain_Value2 / 10.0).ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Gain_Value3 = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "Gain_Value3 = " + (subunitundertest.Information.AntennaData.Gain_Value3 / 10.0).ToString() + "\r\n";
                                                subunitundertest.Information.AntennaData.Gain_Value4 = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "Gain_Value4 = " + (subunitundertest.Information.AntennaData.Gain_Value4 / 10.0).ToString() + "\r\n";


                                                // The product number again decides the layout. The
                                                // first pattern ends after the gains. The second
                                                // adds a two-byte array ID and a one-byte drive rod
                                                // ID, both made into strings. Any other product also
                                                // stops after the gains.
                                                if (device.ProdNr.ToUpper().Contains("AS150"))
                                                    break;
                                                if (device.ProdNr.ToUpper().Contains("AS151") || device.ProdNr.ToUpper().Contains("W151AS250"))
                                                {
                                                    temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                    subunitundertest.Information.AntennaData.Array_ID = Utils.bytesToString(temp);
                                                    tempString += "Array ID  = " + subunitundertest.Information.AntennaData.Array_ID + "\r\n";
                                                    temp = new byte[1] { AISG.AISGComm.msg_in.payload[++index] };
                                                    subunitundertest.Information.AntennaData.Drive_Rod_ID = Utils.bytesToString(temp);
                                                    tempString += "Drive_Rod_ID  = " + subunitundertest.Information.AntennaData.Drive_Rod_ID + "\r\n";
                                                }
                                                break;
                                            case 0xE0://Telemetry info
                                                temp = new byte[2];
                                                temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                // Four two-byte telemetry values are stored raw and
                                                // only shown scaled. Temperature is in hundredths,
                                                // both voltages in thousandths (a raw 12000 shows 12
                                                // V), and current in ten-thousandths of an amp.
                                                dut.Information.Telemetry.Temp = ConvertBytesToInt(temp);
                                                tempString += "Temp = " + (Convert.ToSingle(dut.Information.Telemetry.Temp) / 100).ToString() + " ℃  (维修时不检查)\r\n";
                                                temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                dut.Information.Telemetry.OrdVolt = ConvertBytesToInt(temp);
                                                tempString += "OrdVolt = " + (Convert.ToSingle(dut.Information.Telemetry.OrdVolt) / 1000).ToString() + " V\r\n";
                                                temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                dut.Information.Telemetry.AISG1Volt = ConvertBytesToInt(temp);
                                                tempString += "AISG1Volt = " + (Convert.ToSingle(dut.Information.Telemetry.AISG1Volt) / 1000).ToString() + " V\r\n";
                                                temp[0] = AISG.AISGComm.msg_in.payload[++index];
                                                temp[1] = AISG.AISGComm.msg_in.payload[++index];
                                                dut.Information.Telemetry.Current = ConvertBytesToInt(temp);
                                                tempString += "Current = " + (Convert.ToSingle(dut.Information.Telemetry.Current) / 10000).ToString() + " A\r\n";
                                                // The protocol mode text takes every byte left in
                                                // the payload. Arguments are evaluated left to
                                                // right, so ++index runs before Length - index is
                                                // computed. With a 20-byte payload and index at 11
                                                // after the four values, the string covers bytes 12
                                                // to 19.
                                                dut.Information.Telemetry.ProtocolMode = Utils.bytesToString(AISG.AISGComm.msg_in.payload, ++index, AISG.AISGComm.msg_in.payload.Length - index);
                                                tempString += "Protocol Mode = " + dut.Information.Telemetry.ProtocolMode.ToString() + "\r\n";
                                                break;
                                            case 0xD1:  //Calibrated Table
                                                // Same length rule and fixed offset as the antenna
                                                // table, but each entry holds the sensor position
                                                // first and the tilt second. The listing still
                                                // prints tilt before position.
                                                if ((AISG.AISGComm.msg_in.payload.Length - 5) % 4 != 0)
                                                {
                                                    result.UpdateResult(LogTest.Error("Antenna_Table.Payload.Length is wrong!"));
                                                }
                                                else
                                                {
                                                    subunitundertest.Information.CalibrationTable.Clear();

                                                    tempString += "Calibrated_Table" + "\r\n";
                                                    for (int i = 0; i < (AISG.AISGComm.msg_in.payload.Length - 5) / 4; i++)
                                                    {
                                                        SubunitCalibrationTableMember calibrationTableMember = new SubunitCalibrationTableMember();
                                                        calibrationTableMember.MotoNum = subunitundertest.Information.MotoNum;
                                                        int tempPosition = AISG.AISGComm.msg_in.payload[5 + i * 4] | AISG.AISGComm.msg_in.payload[5 + i * 4 + 1] << 8;
                                                        calibrationTableMember.Sensor_Position.Add(tempPosition);
                                                        int temptilt = AISG.AISGComm.msg_in.payload[5 + i * 4 + 2] | AISG.AISGComm.msg_in.payload[5 + i * 4 + 3] << 8;
                                                        calibrationTableMember.Tilt.Add(temptilt);
                                                        tempString += (Convert.ToSingle(temptilt) / 10).ToString() + ", " + tempPosition.ToString() + "\r\n";
                                                        subunitundertest.Information.CalibrationTable.Add(calibrationTableMember);
                                                    }
                                                }
                                                break;
                                            case 0xD3: //Calibration Done
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                // The sensor position reported after calibration is
                                                // a single two-byte value.
                                                subunitundertest.Information.CurrentSensorPosition = ConvertBytesToUInt(temp);
                                                tempString += "Current Sensor Position = " + subunitundertest.Information.CurrentSensorPosition.ToString() + "\r\n";
                                                break;
                                            case 0xE4:
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                // Five two-byte encoder values are read in order and
                                                // stored unscaled.
                                                dut.Information.Encoder.AbsolutePosition = ConvertBytesToUInt(temp);
                                                tempString += "Absolute Position = " + dut.Information.Encoder.AbsolutePosition.ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                dut.Information.Encoder.RelativePosition = ConvertBytesToUInt(temp);
                                                tempString += "Relative Position = " + dut.Information.Encoder.RelativePosition.ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                dut.Information.Encoder.ZeroPositionReading = ConvertBytesToUInt(temp);
                                                tempString += "Zero Position Reading = " + dut.Information.Encoder.ZeroPositionReading.ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                dut.Information.Encoder.DirectionSetting = ConvertBytesToUInt(temp);
                                                tempString += "Direction Setting = " + dut.Information.Encoder.DirectionSetting.ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                dut.Information.Encoder.Status = ConvertBytesToUInt(temp);
                                                tempString += "Status = " + dut.Information.Encoder.Status.ToString() + "\r\n";
                                                break;
                                            case 0xE3:
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                // The actual tilt is also copied into CurrentTilt,
                                                // and the actual counts into CurrentSensorPosition,
                                                // so this reply updates the same fields that other
                                                // replies fill.
                                                subunitundertest.Information.ActualTilt = ConvertBytesToUInt(temp);
                                                subunitundertest.Information.CurrentTilt = subunitundertest.Information.ActualTilt;
                                                tempString += "Actual Tilt= " + subunitundertest.Information.ActualTilt.ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                subunitundertest.Information.StoredTilt = ConvertBytesToUInt(temp);
                                                tempString += "Stored Tilt= " + subunitundertest.Information.StoredTilt.ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                subunitundertest.Information.ActualCounts = ConvertBytesToUInt(temp);
                                                subunitundertest.Information.CurrentSensorPosition = subunitundertest.Information.ActualCounts;
                                                tempString += "Actual Counts= " + subunitundertest.Information.ActualCounts.ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                subunitundertest.Information.MaxRetractedSensorPosition = ConvertBytesToUInt(temp);
                                                tempString += "Maximum Retracted Sensor Position= " + subunitundertest.Information.MaxRetractedSensorPosition.ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                subunitundertest.Information.MaxExtendedSensorPosition = ConvertBytesToUInt(temp);
                                                tempString += "Maximum Extended Sensor Position= " + subunitundertest.Information.MaxExtendedSensorPosition.ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                subunitundertest.Information.OverallSensorRange = ConvertBytesToUInt(temp);
                                                tempString += "Overall Sensor Range= " + subunitundertest.Information.OverallSensorRange.ToString() + "\r\n";
                                                temp = new byte[1] { AISG.AISGComm.msg_in.payload[++index] };
                                                // The release ID is the only one-byte field in this
                                                // reply.
                                                subunitundertest.Information.ThreeGPPReleaseID = ConvertBytesToUInt(temp);
                                                tempString += "3GPP Release= " + subunitundertest.Information.ThreeGPPReleaseID.ToString() + "\r\n";
                                                break;
                                            case 0xB7:
                                                // Two length-prefixed strings follow: the version,
                                                // then the build date. SWBuildDate is cleared first,
                                                // so a zero length leaves it empty instead of
                                                // holding an older value.
                                                int EXELength = AISG.AISGComm.msg_in.payload[++index];
                                                dut.Information.SWBuildDate = string.Empty;
                                                if (EXELength > 0)
                                                {
                                                    tempString += "EXEVersion= " + Utils.bytesToString(AISG.AISGComm.msg_in.payload, index + 1, EXELength) + "\r\n";
                                                }
                                                // index moves from the first length byte, past the
                                                // version string, onto the second length byte.
                                                // Example: the length byte at 4 holds 5 and the
                                                // version is in bytes 5 to 9, so index becomes 4 + 5
                                                // + 1 = 10, the second length byte. With a length of
                                                // 0 it simply moves on by one.
                                                index += EXELength + 1;
                                                EXELength = AISG.AISGComm.msg_in.payload[index];
                                                if (EXELength > 0)
                                                {
                                                    dut.Information.SWBuildDate = Utils.bytesToString(AISG.AISGComm.msg_in.payload, ++index, EXELength);
                                                    tempString += "SWBuildDate= " + dut.Information.SWBuildDate + "\r\n";
                                                }
                                                break;
                                            case 0xB4:
                                                // The serial number is length-prefixed and is
                                                // written to both dut and device. A length of 0
                                                // changes neither.
                                                int PCBLength = AISG.AISGComm.msg_in.payload[++index];
                                                if (PCBLength > 0)
                                                {
                                                    string PCBSN = Utils.bytesToString(AISG.AISGComm.msg_in.payload, ++index, PCBLength);
                                                    dut.Information.PCBSN = PCBSN;
                                                    device.PcbSn = PCBSN;
                                                    tempString = "PCBSN= " + PCBSN + "\r\n";
                                                }
                                                break;
                                            case 0xD5:
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                subunitundertest.Information.MaxRetractedSensorPosition = ConvertBytesToUInt(temp);
                                                tempString += "Maximum Retracted Sensor Position= " + subunitundertest.Information.MaxRetractedSensorPosition.ToString() + "\r\n";
                                                temp = new byte[2] { AISG.AISGComm.msg_in.payload[++index], AISG.AISGComm.msg_in.payload[++index] };
                                                subunitundertest.Information.MaxExtendedSensorPosition = ConvertBytesToUInt(temp);
                                                tempString += "Maximum Extended Sensor Position= " + subunitundertest.Information.MaxExtendedSensorPosition.ToString() + "\r\n";

                                                break;

                                            case 0xAA:
                                                // The model and bus map are reset, then rebuilt from
                                                // a run of records, each starting with a type byte.
                                                // Type 0x01 is a model name with its length, and
                                                // type 0x02 is one bus map entry. Any other type
                                                // ends the loop and keeps what was read so far.
                                                dut.Information.AntennaConfigData.AntModel = string.Empty;
                                                dut.Information.AntennaConfigData.AISGBusMap.Clear();

                                                // The loop runs at least once and goes on while at
                                                // least one byte follows index, that is while index
                                                // < Length - 1.
                                                do
                                                {
                                                    int recordType = AISG.AISGComm.msg_in.payload[++index];
                                                    if (recordType == 0x01)
                                                    {
                                                        int modelLength = AISG.AISGComm.msg_in.payload[++index];
                                                        dut.Information.AntennaConfigData.AntModel = Utils.bytesToString(AISG.AISGComm.msg_in.payload, ++index, modelLength);
                                                        tempString += "AntModel= " + dut.Information.AntennaConfigData.AntModel + "\r\n";
                                                        // ++index leaves index on the first name byte, and
                                                        // adding length - 1 leaves it on the last one, so
                                                        // the next ++index reads the next record type.
                                                        // Example: length 4 at byte 6 and the name in bytes
                                                        // 7 to 10, so index goes to 7 and then to 10.
                                                        index += modelLength - 1;
                                                    }
                                                    else if (recordType == 0x02)
                                                    {
                                                        BusMap busMap = new BusMap();
                                                        // The bus map length counts the port and protocol
                                                        // bytes, so the drive rod ID has length - 2
                                                        // characters. A length of 5 means three characters;
                                                        // a length of 2 or less means none.
                                                        int busMapLength = AISG.AISGComm.msg_in.payload[++index];
                                                        busMap.AISGPortNum = AISG.AISGComm.msg_in.payload[++index];
                                                        tempString += "Bus Port Num= " + busMap.AISGPortNum.ToString() + "\r\n";
                                                        // C# allows any byte to be cast to the enum, so a
                                                        // value with no named member is stored as it stands.
                                                        busMap.ProtocolMode = (enumProtocolMode)AISG.AISGComm.msg_in.payload[++index];
                                                        tempString += "Bus Port Num= " + busMap.AISGPortNum.ToString() + "\r\n" + "Device Model = " + dut.ConvertProtocolMode2String(busMap.ProtocolMode) + "\r\n";
                                                        if (busMapLength > 2)
                                                        {
                                                            tempString += "Drive Rod ID= ";
                                                            for (int i = 0; i < busMapLength - 2; i++)
                                                            {
                                                                // Each rod byte becomes one char through
                                                                // Convert.ToChar and is kept as a list of
                                                                // characters.
                                                                char tempchar = Convert.ToChar(AISG.AISGComm.msg_in.payload[++index]);
                                                                busMap.DriveRodID.Add(tempchar);
                                                                tempString += tempchar.ToString() + " ";
                                                            }
                                                            tempString += "\r\n";
                                                        }

                                                        // Each type 0x02 record adds its own entry, so a
                                                        // port that appears twice is listed twice.
                                                        dut.Information.AntennaConfigData.AISGBusMap.Add(busMap);
                                                    }
                                                    else
                                                    {
                                                        // This break leaves the do-while loop, not the
                                                        // switch; the break after the loop then ends the
                                                        // case.
                                                        break;
                                                    }
                                                } while (index < AISG.AISGComm.msg_in.payload.Length - 1);

                                                break;
                                            case 0xD8:
                                                // The single byte after the return code is shown and
                                                // not stored.
                                                tempString += "AISG1ControlledUnitNum = " + AISG.AISGComm.msg_in.payload[++index].ToString() + "\r\n";
                                                break;
                                            case 0xA7: //clear performance monitoring counters Not Retail Command
                                                break;
                                            case 0xBA:
                                                // A port number comes first, then two protocol
                                                // bytes; each protocol byte is cast to
                                                // enumProtocolMode and stored on dut.
                                                dut.Information.AISGPort = AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "AISGPort = " + dut.Information.AISGPort.ToString() + "\r\n";
                                                dut.Information.AISGPort1Protocol = (enumProtocolMode)AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "AISG1ProtocolMode = " + dut.ConvertProtocolMode2String(dut.Information.AISGPort1Protocol) + "\r\n";
                                                dut.Information.AISGPort2Protocol = (enumProtocolMode)AISG.AISGComm.msg_in.payload[++index];
                                                tempString += "AISG2ProtocolMode = " + dut.ConvertProtocolMode2String(dut.Information.AISGPort2Protocol) + "\r\n";
                                                break;
                                            case 0xDA:  //Set Tilt to Target
                                                break;
                                            case 0xD6:  //Calibrate

                                                break;
                                            case 0xD4: //Relative Move
                                                // These replies have nothing to parse. The text
                                                // shows the target position the subunit already
                                                // holds.
                                                tempString += "set to position  " + subunitundertest.TargetPosition.ToString() + "\r\n";
                                                break;
                                            case 0xBC: //Set Tilt to Target
                                                tempString += "set RCU tilt to" + subunitundertest.TargetPosition.ToString() + "\r\n";
                                                break;
                                            case 0xD0: //Start Calibration
                                                // A successful 0xD0 marks the subunit calibrated,
                                                // and 0xA6 clears the mark. Neither reads anything
                                                // from the payload.
                                                tempString += "Subunit calibrated" + "\r\n";
                                                subunitundertest.Information.Calibrated = true;
                                                break;
                                            case 0xA6: //Reset Calibration
                                                tempString += "Subunit not calibrated" + "\r\n";
                                                subunitundertest.Information.Calibrated = false;
                                                break;
                                            case 0xBB: //Jam Retries Enable/Disable
                                                {
                                                    // Success shows that the device supports jam
                                                    // retries. The state requested before the send
                                                    // becomes the recorded state on both the device and
                                                    // dut.
                                                    device.SupportJamRetries = true;
                                                    dut.Information.SupportedJamRetries = true;
                                                    device.JamRetriesEnabled = Jam_Enable;
                                                    dut.Information.JamRetriesEnable = Jam_Enable;
                                                    if (Jam_Enable == true)
                                                        tempString += "Jam Retries Enabled" + "\r\n";
                                                    else
                                                        tempString += "Jam Retries Disabled" + "\r\n";
                                                    break;
                                                }
                                            // The listed commands, and every command without a
                                            // case of its own, only note that nothing is decoded.
                                            case 0x40:
                                            case 0xA1:
                                            case 0xA3:
                                            case 0xA5:
                                            case 0xA8:
                                            case 0xAB:
                                            case 0xAC:
                                            case 0xAD:
                                            case 0xAE:
                                            case 0xAF:
                                            case 0xB0:
                                            case 0xB1:
                                            case 0xB2:
                                            case 0xB3:
                                            case 0xB5:
                                            case 0xB6:
                                            case 0xB8:
                                            case 0xB9:
                                            case 0xD2:
                                            case 0xD7:
                                            case 0xD9:
                                            case 0xDB:
                                            case 0xDC:
                                            case 0xDD:
                                            case 0xDE:
                                            case 0xDF:
                                            case 0xE2:
                                            case 0xE5:
                                            case 0xE6:
                                            case 0xE7:
                                            default:
                                                tempString += "No sendback data !!" + "\r\n";
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // The exception text is appended to the listing, written
                                        // to the output and added as a Fail, so a success reply
                                        // too short for its case fails the test.
                                        tempString += "  Unhandled Exception :" + ex.Message;
                                        WriteLine("  Unhandled Exception :" + ex.Message);
                                        result.UpdateResult(new Global.TestResult(Global.TestResult.enumTestStatus.Fail, "  Unhandled Exception :" + ex.Message));
                                    }
                                }
                                else if (AISG.AISGComm.msg_in.payload[index] == 0x0B)
                                {
                                    // Every byte after the 0x0B is read as a failure code. A code
                                    // valid for this command is logged through ConvertToString
                                    // with the product number. The first code that is not valid
                                    // logs its hex value and stops the scan.
                                    for (int i = index + 1; i < AISG.AISGComm.msg_in.payload.Length; i++)
                                    {
                                        if (AISG.AISGComm.RETCODE.FAIL_Retcode.validFailRetCodeWithProcedure(AISG.AISGComm.msg_in.payload[i], Command))
                                        {
                                            result.UpdateResult(LogTest.Error(AISG.AISGComm.RETCODE.ConvertToString(AISG.AISGComm.msg_in.payload[i], device.ProdNr)));
                                        }
                                        else
                                        {
                                            result.UpdateResult(LogTest.Error("Invalid failure Return Code. Error Code " + Utils.GetHexString(AISG.AISGComm.msg_in.payload[i])));
                                            break;
                                        }
                                    }

                                    // A rejected 0xBB marks jam retries as both unsupported and
                                    // disabled on the device and on dut.
                                    if (Command == 0xBB)
                                    {
                                        device.SupportJamRetries = false;
                                        dut.Information.SupportedJamRetries = false;
                                        device.JamRetriesEnabled = false;
                                        dut.Information.JamRetriesEnable = false;
                                    }
                                    // Returning here skips the checksum, LRC and line checks
                                    // below.
                                    return result;
                                }
                                else
                                {
                                    // A single return code that is neither success nor 0x0B is
                                    // logged on its own, and the decode checks below still run.
                                    result.UpdateResult(LogTest.Error(AISG.AISGComm.RETCODE.ConvertToString(AISG.AISGComm.msg_in.payload[index], device.ProdNr)));
                                }
                            }
                        }
                        #endregion
                    }

                    // Each outcome flagged by decoding adds its own error. A reply that failed the
                    // TRUE test is reported here and not parsed.
                    if (AISG.AISGComm.CheckErrorInDecodeMsgInResult(decodeMsgInResult, (int)AISG.AISGComm.DecodeMsgInResult.CHECKSUM_ERROR)) //响应校验错误
                    {
                        result.UpdateResult(LogTest.Error("The calculated checksum doesn't match the received one"));
                    }

                    if (AISG.AISGComm.CheckErrorInDecodeMsgInResult(decodeMsgInResult, (int)AISG.AISGComm.DecodeMsgInResult.LRC_ERROR)) //响应数据尾错误
                    {
                        result.UpdateResult(LogTest.Error("The calculated LRC doesn't match the received LRC"));
                    }

                    if (AISG.AISGComm.CheckErrorInDecodeMsgInResult(decodeMsgInResult, (int)AISG.AISGComm.DecodeMsgInResult.DLE_ERROR)) //响应奇偶错
                    {
                        result.UpdateResult(LogTest.Error("More than 1 device is answering, check for stubs on line"));
                    }

                    // Every I-frame from endpoint 0x90 that gets this far returns here, whatever
                    // the parsing outcome.
                    return result;
                }
                else if (AISG.AISGComm.msg_in.frameType == AISG.AISGComm.enumFrameType.S_Frame && ((((device.SeqNo + 1) & 0x07) == AISG.AISGComm.msg_in.ackNo)))//链路确认
                {
                    device.Busy = true;
                    return result;
                }
                else if (AISG.AISGComm.msg_in.frameType == AISG.AISGComm.enumFrameType.DISC_S_Frame)//链路唤醒
                {
                    // Disconnected stays set on the device, so every later call stops at the check
                    // at the top of this method.
                    device.Disconnected = true;
                    result.UpdateResult(LogTest.Error("Device has been replaced !!!"));
                    return result;
                }
            }
            else
            {
                // No reply and a garbled reply are tested separately, so both errors are added
                // when both flags are set.
                if (AISG.AISGComm.aisg_no_reply == true)
                {
                    result.UpdateResult(LogTest.Error("Device has been disconnected or send no response !!!"));
                }

                if (AISG.AISGComm.messageGarbled == true)
                {
                    result.UpdateResult(LogTest.Error("The data fromat of response is incorrect"));
                }
            }

            // Reached when there was no reply or a garbled one, or when the frame was of a type
            // not handled above, such as an S-frame whose ackNo did not match.
            return result;
        }
    }
}
