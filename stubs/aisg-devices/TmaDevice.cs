// Stand-in for the AISG devices of the bench tool: not a real device.
// The tower-mounted amplifier: subunits with a mode (0 normal, 1 bypass), a gain on a
// [min, max] grid of the given resolution, TMA device-data fields 19..24 and alarms.
using System.Collections.Generic;
using System.Linq;

namespace AisgDevices
{
    internal sealed class TmaDevice : DeviceBase
    {
        private sealed class Subunit
        {
            public byte Mode;
            public byte Gain = 12;
            public byte MinGain = 0;
            public byte MaxGain = 24;
            public byte GainResolution = 1;
            public byte Type = 0x01;
            public byte[] RxBand;
            public byte[] TxBand;
        }

        private readonly List<Subunit> subunits = new List<Subunit>();

        public TmaDevice(string uniqueId, string prodNr, int count, Options options)
            : base(uniqueId, prodNr, count, options)
        {
            for (int n = 1; n <= count; n++)
            {
                // Band edges in units of 100 kHz: 1920-1980 / 2110-2170 MHz, then 1710-1785 / 1805-1880 MHz.
                bool odd = n % 2 == 1;
                subunits.Add(new Subunit
                {
                    RxBand = odd ? Concat(U16(19200), U16(19800)) : Concat(U16(17100), U16(17850)),
                    TxBand = odd ? Concat(U16(21100), U16(21700)) : Concat(U16(18050), U16(18800)),
                });
            }
        }

        public override byte DeviceType { get { return 0x02; } }

        protected override bool HasSubunitNumbers { get { return true; } }

        protected override EpResult Execute(byte ep, byte[] p)
        {
            if (ep == 0x79) // GetNumberOfSubunits
                return EpResult.Fast(Ok, (byte)subunits.Count);
            if (ep < 0x70 || ep > 0x7A || ep == 0x74 || ep == 0x76)
                return null;
            if (p.Length < 1)
                return EpResult.Fast(Fail, ReasonUnsupportedValue);
            byte sub = p[0];
            if (sub < 1 || sub > subunits.Count)
                return EpResult.Fast(sub, Fail, ReasonOutOfRange);
            Subunit s = subunits[sub - 1];
            bool oneArg = p.Length == 2;
            switch (ep)
            {
                case 0x70: // SetMode [sub][mode]
                    if (!oneArg)
                        return EpResult.Fast(sub, Fail, ReasonUnsupportedValue);
                    if (p[1] > 1)
                        return EpResult.Fast(sub, Fail, ReasonOutOfRange);
                    s.Mode = p[1];
                    return EpResult.Fast(sub, Ok);
                case 0x71: // GetMode [sub]
                    return EpResult.Fast(sub, Ok, s.Mode);
                case 0x72: // SetGain [sub][gain]
                    if (!oneArg)
                        return EpResult.Fast(sub, Fail, ReasonUnsupportedValue);
                    if (p[1] < s.MinGain || p[1] > s.MaxGain || (p[1] - s.MinGain) % s.GainResolution != 0)
                        return EpResult.Fast(sub, Fail, ReasonOutOfRange);
                    s.Gain = p[1];
                    options.Log(UniqueId + ": subunit " + sub + " gain " + s.Gain);
                    return EpResult.Fast(sub, Ok);
                case 0x73: // GetGain [sub]
                    return EpResult.Fast(sub, Ok, s.Gain);
                case 0x75: // GetDeviceData [sub][field]
                    if (!oneArg)
                        return EpResult.Fast(sub, Fail, ReasonUnsupportedValue);
                    byte[] value = Field(s, p[1]);
                    if (value == null)
                        return EpResult.Fast(sub, Fail, ReasonUnknownParameter);
                    return EpResult.Fast(Concat(new[] { sub, Ok }, value));
                case 0x77: // ClearActiveAlarms [sub]
                    ClearAlarms(sub);
                    return EpResult.Fast(sub, Ok);
                case 0x78: // GetActiveAlarms [sub]
                    return EpResult.Fast(Concat(new[] { sub, Ok }, ActiveAlarms(sub).ToArray()));
                case 0x7A: // GetSupportedFunctions [sub]: functions, min gain, max gain, resolution
                    return EpResult.Fast(sub, Ok, 0x01, s.MinGain, s.MaxGain, s.GainResolution);
                default:
                    return null;
            }
        }

        private static byte[] Field(Subunit s, byte field)
        {
            switch (field)
            {
                case 19: return new[] { s.Type };
                case 20: return s.RxBand;
                case 21: return s.TxBand;
                case 22: return new[] { s.MaxGain };
                case 23: return new[] { s.MinGain };
                case 24: return new[] { s.GainResolution };
                default: return null;
            }
        }
    }
}
