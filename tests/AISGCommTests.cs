/*
 * Tests the AISG layer through the static fields of AISGComm. Each test builds an outgoing frame
 * in msg_out, encodes it and byte-stuffs it, then feeds a buffer to decodeMsgWithRxBuff, which
 * fills msg_in and the messageGarbled and badChecksum flags. decodeMsgIn then sorts the received
 * frame by comparing it with a device's SeqNo and AckNo. Because msg_out and msg_in are shared
 * statics, the tests cannot run side by side. The assembly attribute in FormTests.cs turns
 * parallel test runs off. BusScanTests runs a full reset and scan, then checks what lands in
 * DeviceTable.Devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Swap_Configuration.AISG;
using Xunit;

namespace Swap_Configuration.Tests
{
    public class AISGCommTests
    {
        /// <summary>
        /// Sets every header field of an aisg_msg_struct, so a test can encode or decode a frame
        /// with known values. pf is always 1, and parameters gets a new empty Identifier.
        /// </summary>
        private static AISGComm.aisg_msg_struct Frame(byte address, byte frameType, byte seqNo, byte ackNo, byte ep, params byte[] payload)
        {
            AISGComm.aisg_msg_struct msg = new AISGComm.aisg_msg_struct();
            msg.address = address;
            msg.frameType = frameType;
            msg.seqNo = seqNo;
            msg.ackNo = ackNo;
            msg.pf = 1;
            msg.ep = ep;
            msg.payload = payload;
            msg.parameters = new AISGComm.Identifier();
            return msg;
        }

        [Fact]
        public void FrameIsStuffedAndDecodesBack()
        {
            // The payload holds 0x7E and 0x7D, the HDLC flag and escape octets, so stuffing has to
            // escape both of them inside the frame.
            AISGComm.msg_out = Frame(3, 0, 5, 2, 0x90);
            AISGComm.aisgMsgOutAddEp(0x90, enumAISGVersion.enumAISG20);
            foreach (byte b in new byte[] { 0x7E, 0x11, 0x7D, 0x13 })
                AISGComm.aisgMsgOutAddOctet(b, 0);

            // After stuffing, only the first and last octets may be 0x7E. Each inner 0x7E or 0x7D
            // becomes 0x7D followed by the octet XOR 0x20. So 7E becomes 7D-5E and 7D becomes
            // 7D-5D, while 0x11 and 0x13 pass through unchanged.
            byte[] wire = AISGComm.stuff(AISGComm.encodeFrame(AISGComm.msg_out));
            Assert.Equal(0x7E, wire[0]);
            Assert.Equal(0x7E, wire[wire.Length - 1]);
            Assert.DoesNotContain((byte)0x7E, wire.Skip(1).Take(wire.Length - 2));
            string hex = BitConverter.ToString(wire);
            Assert.Contains("7D-5E-11-7D-5D-13", hex);

            // Undoes the stuffing. On 0x7D, wire[++i] skips the escape and XORs the next octet
            // with 0x20. The opening and closing flags stay in the list.
            List<byte> frame = new List<byte>();
            for (int i = 0; i < wire.Length; i++)
                frame.Add(wire[i] == 0x7D ? (byte)(wire[++i] ^ 0x20) : wire[i]);
            // The FCS is checked over everything between the two flags, so the frame's checksum
            // octets are included.
            Assert.True(Checksum.fcsCheck(frame.Skip(1).Take(frame.Count - 2).ToArray()));

            AISGComm.decodeMsgWithRxBuff(frame.ToArray());
            Assert.False(AISGComm.messageGarbled);
            Assert.Equal(3, AISGComm.msg_in.address);
            Assert.Equal(0x90, AISGComm.msg_in.ep);
            Assert.Equal(5, AISGComm.msg_in.seqNo);
            Assert.Equal(2, AISGComm.msg_in.ackNo);
            Assert.Equal(new byte[] { 0x7E, 0x11, 0x7D, 0x13 }, AISGComm.msg_in.payload);

            // Flips the low bit of one octet inside the frame, after the flag, so the FCS no
            // longer matches. The decoder must then report the frame as garbled with a bad
            // checksum.
            frame[4] ^= 0x01;
            AISGComm.decodeMsgWithRxBuff(frame.ToArray());
            Assert.True(AISGComm.messageGarbled);
            Assert.True(AISGComm.badChecksum);
        }

        [Fact]
        public void DecodeMsgInTellsAnswerBusyAndSequenceError()
        {
            // An address with no device on it: the command is sent and nothing answers.
            SRETDevice device = new SRETDevice("ZZ0000099", 0x42);
            // The device's counters decide how each reply below is sorted.
            device.SeqNo = 4;
            device.AckNo = 6;
            AISGComm.msg_out = Frame(0x42, 0, 4, 6, 0);
            AISGComm.aisgMsgOutAddEp(0x34, enumAISGVersion.enumAISG20);
            AISGComm.SendMsgWithTimeOut(10);

            // The reply has seqNo 6, equal to the device's AckNo, and ackNo 5, one past its SeqNo
            // of 4. The test expects this to decode with no error.
            AISGComm.decodeMsgWithRxBuff(AISGComm.encodeFrame(Frame(0x42, 0, 6, 5, 0x34, 0, 0x37, 0)));
            Assert.True(AISGComm.CheckErrorInDecodeMsgInResult(AISGComm.decodeMsgIn(device), AISGComm.DECODE_MSG_IN_RESULT.NOERROR));

            // An S-frame with no payload must be reported as busy, not as an answer.
            AISGComm.decodeMsgWithRxBuff(AISGComm.encodeFrame(Frame(0x42, AISGComm.enumFrameType.S_Frame, 0, 5, 0)));
            Assert.Equal(AISGComm.decodeMsgInBusy, AISGComm.decodeMsgIn(device));

            // An I-frame with endpoint 0x07 is also expected to come back as busy.
            AISGComm.decodeMsgWithRxBuff(AISGComm.encodeFrame(Frame(0x42, 0, 6, 5, 0x07, 2, 1)));
            Assert.Equal(AISGComm.decodeMsgInBusy, AISGComm.decodeMsgIn(device));

            // seqNo 3 instead of the expected 6 has to count as a retransmit and must not count as
            // success. The second decodeMsgIn call reads the same msg_in again.
            AISGComm.decodeMsgWithRxBuff(AISGComm.encodeFrame(Frame(0x42, 0, 3, 5, 0x34, 0, 0x37, 0)));
            Assert.True(AISGComm.CheckErrorInDecodeMsgInResult(AISGComm.decodeMsgIn(device), AISGComm.decodeMsgInRetransmit));
            Assert.False(AISGComm.CheckErrorInDecodeMsgInResult(AISGComm.decodeMsgIn(device), AISGComm.decodeMsgInSuccess));
        }

        [Fact]
        public void ParameterTextIsSentWithItsUtf8Length()
        {
            Assert.Equal(new byte[] { 3, 0xC3, 0x84, 0x31, 0 }, Utils.FormatParameterArry("\u00C41"));
        }

        [Fact]
        public void FourByteFieldWithHighTopByteReadsUnsigned()
        {
            // RawValue is little-endian: 01 00 00 80 reads as 0x80000001. With the top octet at
            // 0x80, a signed read would turn negative.
            Assert.Equal(0x80000001u, new Fields { RawValue = new byte[] { 0x01, 0x00, 0x00, 0x80 } }.ConvertRawValueToUInt());
        }
    }

    /// <summary>
    /// Grouped with ConfigTests in the "Bus" collection, so these tests never run at the same time
    /// as that class.
    /// </summary>
    [Collection("Bus")]
    public class BusScanTests
    {
        [Fact]
        public void ScanFindsEveryStandInDeviceOnce()
        {
            // The reset task must scan the bus and fill DeviceTable.Devices. The test expects
            // exactly these four unique IDs, four distinct addresses and no device marked
            // NotResponding.
            AISGComm.aisg20Reset_task();
            Assert.Equal(new[] { "AB00001234X1", "AB00001234X2", "AB00005678M1", "CD00009012T1" }, DeviceTable.Devices.Select(d => d.UniqueID).OrderBy(id => id));
            Assert.Equal(4, DeviceTable.Devices.Select(d => d.Address).Distinct().Count());
            Assert.All(DeviceTable.Devices, d => Assert.False(d.NotResponding));
            Assert.Equal(3, ((MRETDevice)DeviceTable.getDevice("AB00005678M1")).Subunits.Count);
            Assert.Equal(2, ((TMADevice)DeviceTable.getDevice("CD00009012T1")).Subunits.Count);
            Assert.IsType<SRETDevice>(DeviceTable.getDevice("AB00001234X2"));
        }
    }
}
