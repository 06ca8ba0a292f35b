// Stand-in for the AISG devices of the bench tool: not a real device.
// What every stand-in device shares: its HDLC secondary station (address, XID, normal response
// mode, sequence numbers, busy polling and retransmission), the common elementary procedures,
// alarm state and the alarm indications sent on polls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AisgDevices
{
    internal sealed class Options
    {
        public int MoveMs = 1500;
        public bool Verbose;

        public void Log(string text)
        {
            if (Verbose)
                Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
        }
    }

    /// <summary>Outcome of one elementary procedure.</summary>
    internal sealed class EpResult
    {
        /// <summary>The reply of a fast procedure, or of a long one that could not start.</summary>
        public byte[] Payload;
        /// <summary>Long procedure: applied and answered when the move time has passed.</summary>
        public Func<byte[]> Complete;
        /// <summary>Long procedure: the reply while another long procedure is still running.</summary>
        public byte[] BusyPayload;
        /// <summary>Runs after the reply frame is built (a device reset, for example).</summary>
        public Action After;

        public static EpResult Fast(params byte[] payload)
        {
            return new EpResult { Payload = payload };
        }

        public static EpResult Long(Func<byte[]> complete, byte[] busyPayload)
        {
            return new EpResult { Complete = complete, BusyPayload = busyPayload };
        }
    }

    internal abstract class DeviceBase
    {
        public const byte Ok = 0x00;
        public const byte Fail = 0x0B;
        public const byte ReasonBusy = 0x05;
        public const byte ReasonNotCalibrated = 0x0E;
        public const byte ReasonOutOfRange = 0x13;
        public const byte ReasonUnknownProcedure = 0x19;
        public const byte ReasonUnsupportedValue = 0x1C;
        public const byte ReasonReadOnly = 0x1D;
        public const byte ReasonUnknownParameter = 0x1E;
        public const byte ReasonUnsupportedProcedure = 0x25;

        private const byte EpAlarmIndication = 0x07;

        private sealed class Pending
        {
            public byte Ep;
            public DateTime Due;
            public Func<byte[]> Complete;
        }

        public readonly string UniqueId;
        public readonly string ProdNr;
        protected readonly Options options;

        /// <summary>HDLC address; 0 while none is assigned.</summary>
        public byte Address;
        protected string serial;
        protected bool factoryUnlocked;
        protected byte release = 6;

        private bool nrm;
        private int vs;
        private int vr;
        private byte[] lastReply;
        private byte[] lastIFrame;
        private Pending pending;
        private bool subscribed;
        private int downloadBytes;

        /// <summary>Active alarm codes per subunit (index 0 = subunit 1) and what the host was told.</summary>
        private readonly List<SortedSet<byte>> activeAlarms = new List<SortedSet<byte>>();
        private readonly List<SortedSet<byte>> reportedAlarms = new List<SortedSet<byte>>();

        protected DeviceBase(string uniqueId, string prodNr, int subunits, Options options)
        {
            UniqueId = uniqueId;
            ProdNr = prodNr;
            this.options = options;
            serial = uniqueId.Substring(2);
            for (int i = 0; i < subunits; i++)
            {
                activeAlarms.Add(new SortedSet<byte>());
                reportedAlarms.Add(new SortedSet<byte>());
            }
        }

        /// <summary>1-octet AISG device type: 0x01 SRET, 0x02 TMA, 0x11 MRET.</summary>
        public abstract byte DeviceType { get; }

        /// <summary>True when procedures and alarm indications carry a subunit number.</summary>
        protected abstract bool HasSubunitNumbers { get; }

        /// <summary>Device-specific procedures; null means the EP is unknown.</summary>
        protected abstract EpResult Execute(byte ep, byte[] p);

        public int SubunitCount { get { return activeAlarms.Count; } }

        /// <summary>True while a long procedure is still running.</summary>
        protected bool Moving { get { return pending != null && DateTime.UtcNow < pending.Due; } }

        #region Alarms

        public void RaiseAlarm(int subunit, byte code)
        {
            activeAlarms[subunit - 1].Add(code);
        }

        protected IEnumerable<byte> ActiveAlarms(int subunit)
        {
            return activeAlarms[subunit - 1];
        }

        protected void ClearAlarms(int subunit)
        {
            activeAlarms[subunit - 1].Clear();
        }

        /// <summary>
        /// The next alarm indication: the changes of the first subunit whose active alarms differ
        /// from what was last reported, as (code, state) pairs, 1 = raised, 0 = cleared.
        /// </summary>
        private byte[] NextAlarmReport()
        {
            for (int s = 0; s < activeAlarms.Count; s++)
            {
                var raised = activeAlarms[s].Except(reportedAlarms[s]).ToList();
                var cleared = reportedAlarms[s].Except(activeAlarms[s]).ToList();
                if (raised.Count == 0 && cleared.Count == 0)
                    continue;
                var payload = new List<byte>();
                if (HasSubunitNumbers)
                    payload.Add((byte)(s + 1));
                foreach (byte code in raised)
                    payload.AddRange(new byte[] { code, 1 });
                foreach (byte code in cleared)
                    payload.AddRange(new byte[] { code, 0 });
                reportedAlarms[s] = new SortedSet<byte>(activeAlarms[s]);
                return payload.ToArray();
            }
            return null;
        }

        #endregion

        #region Resets

        /// <summary>The link is reset: out of normal response mode, work and sequence state dropped.</summary>
        private void ResetLink()
        {
            nrm = false;
            vs = 0;
            vr = 0;
            lastReply = null;
            lastIFrame = null;
            pending = null;
        }

        /// <summary>Device reset (ResetSoftware keeps the address; XID reset and download end drop it).</summary>
        protected void ResetDevice(bool keepAddress)
        {
            options.Log(UniqueId + ": reset" + (keepAddress ? " (address kept)" : ", address released"));
            ResetLink();
            if (!keepAddress)
                Address = 0;
            subscribed = false;
            factoryUnlocked = false;
            foreach (var reported in reportedAlarms)
                reported.Clear();
        }

        #endregion

        #region Frames

        /// <summary>Handles one received frame; returns the unstuffed reply frame, or null for silence.</summary>
        public byte[] Receive(byte address, byte control, byte[] info)
        {
            if ((control & 0x03) == 0x03 && (control & 0xEF) == Hdlc.UXid)
                return OnXid(address, info);
            if (Address == 0 || address != Address)
                return null;
            bool poll = (control & 0x10) != 0;
            if ((control & 0x01) == 0)
                return nrm ? OnIFrame(control, info, poll) : Hdlc.Build(Address, Hdlc.Dm, null);
            if ((control & 0x03) == 0x01)
                return nrm ? OnSFrame(control, poll) : Hdlc.Build(Address, Hdlc.Dm, null);
            switch (control & 0xEF)
            {
                case Hdlc.USnrm:
                    ResetLink();
                    nrm = true;
                    return Hdlc.Build(Address, Hdlc.Ua, null);
                case Hdlc.UDisc:
                    ResetLink();
                    return Hdlc.Build(Address, Hdlc.Ua, null);
                default:
                    return null;
            }
        }

        private byte[] OnXid(byte address, byte[] info)
        {
            XidParams x = XidParams.Parse(info);
            if (x == null)
                return null;
            byte[] uid = x.Get(XidParams.UniqueId);
            byte[] newAddress = x.Get(XidParams.Address);
            byte[] type = x.Get(XidParams.DeviceType);
            byte[] rel = x.Get(XidParams.Release);
            bool reset = x.Has(XidParams.Reset);

            if (address != Hdlc.Broadcast)
            {
                if (Address == 0 || address != Address)
                    return null;
                if (reset)
                {
                    ResetDevice(false);
                    return null;
                }
                return XidReply(Address, type, rel);
            }

            if (reset)
            {
                if (uid == null || IsMyId(uid))
                    ResetDevice(false);
                return null;
            }
            if (newAddress != null && newAddress.Length == 1 && newAddress[0] != 0 && newAddress[0] != Hdlc.Broadcast)
            {
                bool mine = uid != null ? IsMyId(uid) : type != null && type.Length >= 1 && type[0] == DeviceType;
                if (!mine)
                    return null;
                if (Address != newAddress[0])
                    ResetLink();
                Address = newAddress[0];
                options.Log(UniqueId + ": address " + Address);
                return XidReply(Address, type, rel);
            }
            if (uid != null && newAddress == null && Address == 0 && ScanMatches(uid, x.Get(XidParams.BitMask)))
                return XidReply(Hdlc.Broadcast, type, rel);
            return null;
        }

        private bool IsMyId(byte[] uid)
        {
            return Encoding.ASCII.GetString(uid) == UniqueId;
        }

        /// <summary>
        /// Scan key: the first 2 bytes of the unique ID followed by its last 5. Pattern and mask
        /// are compared right-aligned with the key (with the whole ID when the pattern is longer).
        /// </summary>
        private bool ScanMatches(byte[] pattern, byte[] mask)
        {
            byte[] id = Encoding.ASCII.GetBytes(UniqueId);
            byte[] key = pattern.Length <= 7 ? id.Take(2).Concat(id.Skip(id.Length - 5)).ToArray() : id;
            if (pattern.Length > key.Length)
                return false;
            for (int i = 0; i < pattern.Length; i++)
            {
                byte m = mask != null && i < mask.Length ? mask[i] : (byte)0xFF;
                if ((key[key.Length - pattern.Length + i] & m) != (pattern[i] & m))
                    return false;
            }
            return true;
        }

        private byte[] XidReply(byte from, byte[] requestedType, byte[] requestedRelease)
        {
            var x = new XidParams().Add(XidParams.UniqueId, Encoding.ASCII.GetBytes(UniqueId));
            if (Address != 0)
                x.Add(XidParams.Address, new[] { Address });
            bool substance = requestedType != null && requestedType.Length == 2;
            x.Add(XidParams.DeviceType, substance ? new byte[] { DeviceType, 0x00 } : new[] { DeviceType });
            if (requestedRelease != null && requestedRelease.Length == 1)
            {
                release = (byte)Math.Max(6, Math.Min(12, (int)requestedRelease[0]));
                x.Add(XidParams.Release, new[] { release });
            }
            return Hdlc.Build(from, Hdlc.Xid, x.ToInfo());
        }

        private byte[] OnIFrame(byte control, byte[] info, bool poll)
        {
            int ns = (control >> 1) & 7;
            if (ns != vr)
            {
                if (ns == ((vr + 7) & 7) && lastReply != null)
                {
                    options.Log(UniqueId + ": repeated I-frame, last reply sent again");
                    return lastReply;
                }
                options.Log(UniqueId + ": I-frame out of sequence (N(S)=" + ns + ", V(R)=" + vr + "), not processed");
                return Rr(poll);
            }
            vr = (vr + 1) & 7;
            if (info == null || info.Length == 0)
                return Rr(poll);

            byte ep = info[0];
            int declared = info.Length >= 3 ? info[1] | (info[2] << 8) : 0;
            int count = Math.Max(0, Math.Min(declared, info.Length - 3));
            var p = new byte[count];
            if (count > 0)
                Array.Copy(info, 3, p, 0, count);

            EpResult r = ExecuteCommon(ep, p) ?? Execute(ep, p) ?? EpResult.Fast(Fail, ReasonUnknownProcedure);
            byte[] reply;
            if (r.Complete == null)
            {
                reply = IFrame(ep, r.Payload, poll);
            }
            else if (pending != null)
            {
                reply = IFrame(ep, r.BusyPayload, poll);
            }
            else
            {
                // Every long procedure here takes the same MoveMs, whatever it does, while on a
                // real device the time depends on the procedure; a tilt move, for example, depends
                // on its distance.
                pending = new Pending { Ep = ep, Due = DateTime.UtcNow.AddMilliseconds(options.MoveMs), Complete = r.Complete };
                options.Log(UniqueId + ": EP 0x" + ep.ToString("X2") + " started, busy for " + options.MoveMs + " ms");
                reply = Rr(poll);
            }
            r.After?.Invoke();
            return reply;
        }

        private byte[] OnSFrame(byte control, bool poll)
        {
            int nr = control >> 5;
            if (lastIFrame != null && nr == ((vs + 7) & 7))
            {
                options.Log(UniqueId + ": poll does not acknowledge the last I-frame, sent again");
                return lastReply = lastIFrame;
            }
            if (pending != null)
            {
                if (DateTime.UtcNow < pending.Due)
                    return Rr(poll);
                Pending done = pending;
                pending = null;
                return IFrame(done.Ep, done.Complete(), poll);
            }
            byte[] alarms = subscribed ? NextAlarmReport() : null;
            return alarms != null ? IFrame(EpAlarmIndication, alarms, poll) : Rr(poll);
        }

        private byte[] Rr(bool poll)
        {
            return lastReply = Hdlc.Build(Address, (byte)((vr << 5) | (poll ? 0x10 : 0) | 0x01), null);
        }

        private byte[] IFrame(byte ep, byte[] payload, bool poll)
        {
            var info = new byte[3 + payload.Length];
            info[0] = ep;
            info[1] = (byte)(payload.Length & 0xFF);
            info[2] = (byte)(payload.Length >> 8);
            Array.Copy(payload, 0, info, 3, payload.Length);
            byte control = (byte)((vr << 5) | (poll ? 0x10 : 0) | (vs << 1));
            vs = (vs + 1) & 7;
            return lastReply = lastIFrame = Hdlc.Build(Address, control, info);
        }

        #endregion

        #region Common procedures

        private EpResult ExecuteCommon(byte ep, byte[] p)
        {
            switch (ep)
            {
                case 0x03: // ResetSoftware: answered, then the link resets; the address is kept
                    return new EpResult { Payload = new[] { Ok }, After = () => ResetDevice(true) };
                case 0x05: // GetInformation
                    // GetInformation answers with the fixed hardware and software version texts
                    // "HW1.0" and "1.00" for every device type, while a real device reports its
                    // own versions.
                    return EpResult.Fast(Concat(new[] { Ok }, Text(ProdNr), Text(serial), Text("HW1.0"), Text("1.00")));
                case 0x0A: // SelfTest
                    // SelfTest runs no test in this stub: once the move time has passed it always
                    // answers Ok, whereas a real device can report a failed test.
                    return EpResult.Long(() => new[] { Ok }, new[] { Fail, ReasonBusy });
                case 0x12: // AlarmSubscribe
                    subscribed = true;
                    return EpResult.Fast(Ok);
                case 0x40: // DownloadStart
                    downloadBytes = 0;
                    return EpResult.Fast(Ok);
                case 0x41: // DownloadApplication (one segment)
                    // DownloadApplication only adds the segment length to a counter. The data is
                    // neither stored nor checked, unlike a real device, which keeps the received
                    // software to install it.
                    downloadBytes += p.Length;
                    return EpResult.Fast(Ok);
                case 0x42: // DownloadEnd: answered, then the device resets and must be reconnected
                    options.Log(UniqueId + ": download end, " + downloadBytes + " bytes received");
                    // DownloadEnd answers Ok and resets without checking or installing anything. A
                    // real device validates the downloaded software before it accepts it.
                    return new EpResult { Payload = new[] { Ok }, After = () => ResetDevice(false) };
                default:
                    return null;
            }
        }

        #endregion

        #region Helpers

        /// <summary>Length-prefixed ASCII text.</summary>
        protected static byte[] Text(string s)
        {
            byte[] b = Encoding.ASCII.GetBytes(s);
            return Concat(new[] { (byte)b.Length }, b);
        }

        /// <summary>ASCII text padded with spaces (or cut) to a fixed length.</summary>
        protected static byte[] Padded(string s, int length)
        {
            return Encoding.ASCII.GetBytes(s.Length >= length ? s.Substring(0, length) : s.PadRight(length));
        }

        protected static byte[] U16(int v)
        {
            return new[] { (byte)(v & 0xFF), (byte)((v >> 8) & 0xFF) };
        }

        protected static int S16(byte[] b, int offset)
        {
            return (short)(b[offset] | (b[offset + 1] << 8));
        }

        protected static byte[] Concat(params byte[][] parts)
        {
            var list = new List<byte>();
            foreach (byte[] part in parts)
                list.AddRange(part);
            return list.ToArray();
        }

        #endregion
    }
}
