// Stand-in for the AISG devices of the bench tool: not a real device.
// HDLC framing used by the stand-in: the FCS-16 (CRC-16/X.25), octet stuffing, frame assembly,
// a receiver that splits the byte stream into frames, and the XID parameter list.
using System;
using System.Collections.Generic;
using System.Text;

namespace AisgDevices
{
    internal static class Hdlc
    {
        public const byte Flag = 0x7E;
        public const byte Escape = 0x7D;
        public const byte Broadcast = 0xFF;

        // Control bytes with the P/F bit set, as the devices send them.
        public const byte Ua = 0x73;
        public const byte Dm = 0x1F;
        public const byte Xid = 0xBF;

        // U-frame types with the P/F bit removed (control & 0xEF).
        public const byte USnrm = 0x83;
        public const byte UDisc = 0x43;
        public const byte UXid = 0xAF;

        private static readonly ushort[] Table = BuildTable();

        private static ushort[] BuildTable()
        {
            var table = new ushort[256];
            for (int i = 0; i < 256; i++)
            {
                int v = i;
                for (int k = 0; k < 8; k++)
                    v = (v & 1) != 0 ? (v >> 1) ^ 0x8408 : v >> 1;
                table[i] = (ushort)v;
            }
            return table;
        }

        /// <summary>Running FCS over the first count bytes, starting from 0xFFFF.</summary>
        public static ushort Fcs(byte[] data, int count)
        {
            ushort fcs = 0xFFFF;
            for (int i = 0; i < count; i++)
                fcs = (ushort)((fcs >> 8) ^ Table[(fcs ^ data[i]) & 0xFF]);
            return fcs;
        }

        /// <summary>A good frame, checked over address..FCS, leaves the residue 0xF0B8.</summary>
        public static bool FcsOk(byte[] content)
        {
            return content.Length >= 4 && Fcs(content, content.Length) == 0xF0B8;
        }

        /// <summary>Unstuffed frame without flags: address, control, info, FCS low, FCS high.</summary>
        public static byte[] Build(byte address, byte control, byte[] info)
        {
            int n = 2 + (info == null ? 0 : info.Length);
            var frame = new byte[n + 2];
            frame[0] = address;
            frame[1] = control;
            if (info != null)
                Array.Copy(info, 0, frame, 2, info.Length);
            ushort fcs = (ushort)~Fcs(frame, n);
            frame[n] = (byte)(fcs & 0xFF);
            frame[n + 1] = (byte)(fcs >> 8);
            return frame;
        }

        /// <summary>Adds the flags and escapes 0x7E and 0x7D inside the frame.</summary>
        public static byte[] Stuff(byte[] content)
        {
            var output = new List<byte>(content.Length + 8) { Flag };
            foreach (byte b in content)
            {
                if (b == Flag || b == Escape)
                {
                    output.Add(Escape);
                    output.Add((byte)(b ^ 0x20));
                }
                else
                {
                    output.Add(b);
                }
            }
            output.Add(Flag);
            return output.ToArray();
        }

        /// <summary>
        /// What a receiver sees when several devices answer at once: the bytes of all replies
        /// ORed together, padded with zeros to the longest. If the result happened to carry a
        /// valid FCS, one bit of the FCS is flipped, so it never reads as a clean frame.
        /// </summary>
        public static byte[] Collide(IList<byte[]> replies)
        {
            int length = 0;
            foreach (byte[] r in replies)
                length = Math.Max(length, r.Length);
            var mixed = new byte[length];
            foreach (byte[] r in replies)
                for (int i = 0; i < r.Length; i++)
                    mixed[i] |= r[i];
            if (FcsOk(mixed))
                mixed[length - 1] ^= 0x01;
            return mixed;
        }

        public static string Hex(byte[] data)
        {
            return data == null ? "" : BitConverter.ToString(data).Replace('-', ' ');
        }

        /// <summary>Short text for a control byte, for the verbose log.</summary>
        public static string Describe(byte control)
        {
            string pf = (control & 0x10) != 0 ? " P/F" : "";
            if ((control & 0x01) == 0)
                return "I ns=" + ((control >> 1) & 7) + " nr=" + (control >> 5) + pf;
            if ((control & 0x03) == 0x01)
                return ((control & 0x0C) == 0 ? "RR" : "S" + ((control >> 2) & 3)) + " nr=" + (control >> 5) + pf;
            switch (control & 0xEF)
            {
                case USnrm: return "SNRM" + pf;
                case UDisc: return "DISC" + pf;
                case UXid: return "XID" + pf;
                case 0x63: return "UA" + pf;
                case 0x0F: return "DM" + pf;
                default: return "U 0x" + control.ToString("X2");
            }
        }
    }

    /// <summary>Splits the received byte stream at the flags and removes the stuffing.</summary>
    internal sealed class FrameReader
    {
        private readonly List<byte> buffer = new List<byte>();
        private bool inFrame;
        private bool escaped;

        /// <summary>Returns the unstuffed bytes between two flags when a frame ends, else null.</summary>
        public byte[] Feed(byte b)
        {
            if (b == Hdlc.Flag)
            {
                byte[] done = inFrame && buffer.Count > 0 && !escaped ? buffer.ToArray() : null;
                buffer.Clear();
                inFrame = true;
                escaped = false;
                return done;
            }
            if (!inFrame)
                return null;
            if (escaped)
            {
                buffer.Add((byte)(b ^ 0x20));
                escaped = false;
            }
            else if (b == Hdlc.Escape)
            {
                escaped = true;
            }
            else
            {
                buffer.Add(b);
            }
            if (buffer.Count > 4096)
            {
                buffer.Clear();
                inFrame = false;
            }
            return null;
        }
    }

    /// <summary>
    /// The XID information field: 0x81 (format identifier), then groups of GI, GL and
    /// parameters {PI PL PV}. Only group 0xF0 is read; replies are written as one 0xF0 group.
    /// </summary>
    internal sealed class XidParams
    {
        public const byte UniqueId = 1;
        public const byte Address = 2;
        public const byte BitMask = 3;
        public const byte DeviceType = 4;
        public const byte Release = 5;
        public const byte Reset = 7;

        private readonly List<KeyValuePair<byte, byte[]>> items = new List<KeyValuePair<byte, byte[]>>();

        public static XidParams Parse(byte[] info)
        {
            if (info == null || info.Length < 1 || info[0] != 0x81)
                return null;
            var result = new XidParams();
            int i = 1;
            while (i + 2 <= info.Length)
            {
                byte gi = info[i];
                int end = Math.Min(info.Length, i + 2 + info[i + 1]);
                int j = i + 2;
                while (gi == 0xF0 && j + 2 <= end)
                {
                    byte pi = info[j];
                    int pl = Math.Min(info[j + 1], end - j - 2);
                    var pv = new byte[pl];
                    Array.Copy(info, j + 2, pv, 0, pl);
                    result.items.Add(new KeyValuePair<byte, byte[]>(pi, pv));
                    j += 2 + pl;
                }
                i = end;
            }
            return result;
        }

        public byte[] Get(byte pi)
        {
            foreach (var item in items)
                if (item.Key == pi)
                    return item.Value;
            return null;
        }

        public bool Has(byte pi)
        {
            return Get(pi) != null;
        }

        public XidParams Add(byte pi, byte[] value)
        {
            items.Add(new KeyValuePair<byte, byte[]>(pi, value));
            return this;
        }

        public byte[] ToInfo()
        {
            var list = new List<byte>();
            foreach (var item in items)
            {
                list.Add(item.Key);
                list.Add((byte)item.Value.Length);
                list.AddRange(item.Value);
            }
            var info = new List<byte> { 0x81, 0xF0, (byte)list.Count };
            info.AddRange(list);
            return info.ToArray();
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            foreach (var item in items)
                text.Append(" PI" + item.Key + "=[" + Hdlc.Hex(item.Value) + "]");
            return text.ToString();
        }
    }
}
