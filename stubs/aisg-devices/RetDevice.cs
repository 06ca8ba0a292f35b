// Stand-in for the AISG devices of the bench tool: not a real device.
// The antenna tilt units: a single-antenna RET (SRET, one motor) and a multi-antenna RET
// (MRET, one motor per antenna). This file holds the antenna state and the standard AISG 2.0
// RET procedures; RetVendor.cs holds the vendor procedure 0x90.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AisgDevices
{
    /// <summary>State of one antenna (one motor).</summary>
    internal sealed class Antenna
    {
        public const int FieldMaxTilt = 6;
        public const int FieldMinTilt = 7;

        public readonly int Number;
        /// <summary>Tilts in tenths of a degree.</summary>
        public int Tilt;
        public int StoredTilt;
        public int MinTilt;
        public int MaxTilt;
        public bool Calibrated = true;

        /// <summary>Sensor position and limits in counts.</summary>
        public int Position;
        public int Retracted = 200;
        public int Extended = 3200;
        public int EncoderZero = 200;

        /// <summary>AISG 2.0 device-data fields (6 and 7 are computed from the tilt limits).</summary>
        public readonly Dictionary<int, byte[]> Fields = new Dictionary<int, byte[]>();
        /// <summary>Vendor antenna data (0xA2 / 0xA3 layout, 30 bytes).</summary>
        public byte[] Data;
        /// <summary>Vendor antenna table written with 0xA5; null while it is computed.</summary>
        public byte[] Table;

        public uint LifeMoves;
        public int LifeCalibrations;
        public int PerfMoves;
        public int PerfClockwise;
        public DateTime PerfSince = DateTime.UtcNow;

        public Antenna(int number, int minTilt, int maxTilt)
        {
            Number = number;
            MinTilt = minTilt;
            MaxTilt = maxTilt;
            Tilt = StoredTilt = Math.Max(minTilt, Math.Min(maxTilt, 0));
            Position = PositionOf(Tilt);
        }

        public int PositionOf(int tilt)
        {
            if (MaxTilt == MinTilt)
                return Retracted;
            return Retracted + (int)Math.Round((double)(tilt - MinTilt) * (Extended - Retracted) / (MaxTilt - MinTilt));
        }

        public int TiltOf(int position)
        {
            if (Extended == Retracted)
                return MinTilt;
            return MinTilt + (int)Math.Round((double)(position - Retracted) * (MaxTilt - MinTilt) / (Extended - Retracted));
        }

        /// <summary>Ends a move at the given position: tilt follows, counters count it.</summary>
        public void MoveToPosition(int position, int tilt)
        {
            LifeMoves++;
            PerfMoves++;
            if (position > Position)
                PerfClockwise++;
            Position = position;
            Tilt = StoredTilt = tilt;
        }
    }

    internal sealed partial class RetDevice : DeviceBase
    {
        private readonly bool multi;
        private readonly List<Antenna> antennas = new List<Antenna>();

        public RetDevice(string uniqueId, string prodNr, int antennaCount, bool multi, Options options)
            : base(uniqueId, prodNr, multi ? antennaCount : 1, options)
        {
            this.multi = multi;
            int count = multi ? antennaCount : 1;
            for (int n = 1; n <= count; n++)
                antennas.Add(NewAntenna(n, multi ? 100 : 150));
            InitVendorState();
        }

        public override byte DeviceType { get { return multi ? (byte)0x11 : (byte)0x01; } }

        protected override bool HasSubunitNumbers { get { return multi; } }

        private Antenna NewAntenna(int n, int maxTilt)
        {
            var a = new Antenna(n, 0, maxTilt);
            a.Fields[1] = Padded("ANT-MODEL-" + n, 15);
            a.Fields[2] = Padded(UniqueId + "-" + n, 17);
            a.Fields[3] = new byte[] { 0x03, 0x00 };
            a.Fields[4] = Concat(U16(65), U16(65), U16(0), U16(0));
            a.Fields[5] = new byte[] { 170, 175, 0, 0 };
            a.Fields[8] = new byte[] { 0x00, 0x00 };
            a.Fields[9] = new byte[] { 0x00, 0x00 };
            a.Fields[33] = Padded("240101", 6);
            a.Fields[34] = Padded("INST1", 5);
            a.Fields[35] = Padded("BS-0001", 32);
            a.Fields[36] = Padded("SECTOR-" + n, 32);
            a.Fields[37] = U16(0);
            a.Fields[38] = U16(0);
            a.Data = Concat(new byte[] { (byte)n, 100, 11, 0, 5 }, U16(a.MinTilt), U16(a.MaxTilt),
                U16(n), U16(0), U16(0), U16(65), U16(65), U16(0), U16(0),
                new byte[] { 170, 175, 0, 0, (byte)'R', (byte)('0' + n % 10), (byte)('A' + (n - 1) % 26) });
            return a;
        }

        protected override EpResult Execute(byte ep, byte[] p)
        {
            if (ep == 0x90)
                return Vendor(p);
            return multi ? ExecuteMret(ep, p) : ExecuteSret(ep, p);
        }

        private EpResult ExecuteSret(byte ep, byte[] p)
        {
            Antenna a = antennas[0];
            switch (ep)
            {
                case 0x04: // GetAlarmStatus
                    return EpResult.Fast(Concat(new[] { Ok }, ActiveAlarms(1).ToArray()));
                case 0x06: // ClearActiveAlarms
                    ClearAlarms(1);
                    return EpResult.Fast(Ok);
                case 0x0E: // SetDeviceData [field][value]
                    return EpResult.Fast(SetField(a, p, null));
                case 0x0F: // GetDeviceData [field]
                    return EpResult.Fast(GetField(a, p, null));
                case 0x31: // Calibrate
                    return Calibrate(a, null);
                case 0x33: // SetTilt [tilt lo][tilt hi]
                    return SetTilt(a, p, null);
                case 0x34: // GetTilt
                    return EpResult.Fast(GetTilt(a, null));
                default:
                    return null;
            }
        }

        private EpResult ExecuteMret(byte ep, byte[] p)
        {
            if (ep == 0x88) // GetNumberOfAntennas
                return EpResult.Fast(Ok, (byte)antennas.Count);
            if (ep < 0x80 || ep > 0x87 || ep == 0x85)
                return null;
            if (p.Length < 1)
                return EpResult.Fast(Fail, ReasonUnsupportedValue);
            byte[] head = { p[0] };
            if (p[0] < 1 || p[0] > antennas.Count)
                return EpResult.Fast(With(head, Fail, ReasonOutOfRange));
            Antenna a = antennas[p[0] - 1];
            byte[] rest = p.Skip(1).ToArray();
            switch (ep)
            {
                case 0x80: // AntennaCalibrate [sub]
                    return Calibrate(a, head);
                case 0x81: // AntennaSetTilt [sub][tilt lo][tilt hi]
                    return SetTilt(a, rest, head);
                case 0x82: // AntennaGetTilt [sub]
                    return EpResult.Fast(GetTilt(a, head));
                case 0x83: // AntennaSetDeviceData [sub][field][value]
                    return EpResult.Fast(SetField(a, rest, head));
                case 0x84: // AntennaGetDeviceData [sub][field]
                    return EpResult.Fast(GetField(a, rest, head));
                case 0x86: // AntennaClearActiveAlarms [sub]
                    ClearAlarms(a.Number);
                    return EpResult.Fast(With(head, Ok));
                case 0x87: // AntennaGetAlarmStatus [sub]
                    return EpResult.Fast(With(head, Concat(new[] { Ok }, ActiveAlarms(a.Number).ToArray())));
                default:
                    return null;
            }
        }

        /// <summary>Puts the echoed subunit number (MRET) in front of a reply.</summary>
        private static byte[] With(byte[] head, params byte[] rest)
        {
            return head == null ? rest : Concat(head, rest);
        }

        private static byte[] GetTilt(Antenna a, byte[] head)
        {
            if (!a.Calibrated)
                return With(head, Fail, ReasonNotCalibrated);
            return With(head, Concat(new[] { Ok }, U16(a.Tilt)));
        }

        private EpResult SetTilt(Antenna a, byte[] p, byte[] head)
        {
            if (p.Length != 2)
                return EpResult.Fast(With(head, Fail, ReasonUnsupportedValue));
            int target = S16(p, 0);
            if (!a.Calibrated)
                return EpResult.Fast(With(head, Fail, ReasonNotCalibrated));
            if (target < a.MinTilt || target > a.MaxTilt)
                return EpResult.Fast(With(head, Fail, ReasonOutOfRange));
            return EpResult.Long(() =>
            {
                a.MoveToPosition(a.PositionOf(target), target);
                options.Log(UniqueId + ": antenna " + a.Number + " tilt " + target);
                return With(head, Ok);
            }, With(head, Fail, ReasonBusy));
        }

        private EpResult Calibrate(Antenna a, byte[] head)
        {
            return EpResult.Long(() =>
            {
                CalibrateNow(a);
                return With(head, Ok);
            }, With(head, Fail, ReasonBusy));
        }

        /// <summary>Calibration runs to both ends and comes back to tilt 0 (or the nearest limit).</summary>
        private static void CalibrateNow(Antenna a)
        {
            // Unlike a real RET, which drives its motor to both end stops during calibration, this
            // stub only marks the antenna calibrated, counts the calibration and sets position and
            // tilt straight to tilt 0 (or the nearest limit), with no travel through the range.
            a.Calibrated = true;
            a.LifeCalibrations++;
            int tilt = Math.Max(a.MinTilt, Math.Min(a.MaxTilt, 0));
            a.MoveToPosition(a.PositionOf(tilt), tilt);
        }

        private static byte[] FieldValue(Antenna a, int field)
        {
            if (field == Antenna.FieldMaxTilt)
                return U16(a.MaxTilt);
            if (field == Antenna.FieldMinTilt)
                return U16(a.MinTilt);
            byte[] value;
            return a.Fields.TryGetValue(field, out value) ? value : null;
        }

        private static byte[] GetField(Antenna a, byte[] p, byte[] head)
        {
            if (p.Length != 1)
                return With(head, Fail, ReasonUnsupportedValue);
            byte[] value = FieldValue(a, p[0]);
            if (value == null)
                return With(head, Fail, ReasonUnknownParameter);
            return With(head, Concat(new[] { Ok }, value));
        }

        private static byte[] SetField(Antenna a, byte[] p, byte[] head)
        {
            if (p.Length < 1)
                return With(head, Fail, ReasonUnsupportedValue);
            byte[] current = FieldValue(a, p[0]);
            if (current == null)
                return With(head, Fail, ReasonUnknownParameter);
            if (p[0] == Antenna.FieldMaxTilt || p[0] == Antenna.FieldMinTilt)
                return With(head, Fail, ReasonReadOnly);
            if (p.Length - 1 != current.Length)
                return With(head, Fail, ReasonUnsupportedValue);
            a.Fields[p[0]] = p.Skip(1).ToArray();
            return With(head, Ok);
        }
    }
}
