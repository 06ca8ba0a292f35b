// Stand-in for the AISG devices of the bench tool: not a real device.
// Entry point: reads the command line, opens one end of a pseudo-terminal pair, prints READY,
// then answers every frame as the devices named on the command line would, until killed.
// When several devices answer one frame, their replies overlap on the wire as one garbled frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace AisgDevices
{
    internal static class Program
    {
        private const string Usage =
            "usage: mono AisgDevices.exe <pty-path> [--move-ms=N] [--alarms=<uniqueId>:<code>,<code>...] [--verbose]\n" +
            "                            [sret:<uniqueId>[:<prodNr>]] [mret:<uniqueId>:<antennas>[:<prodNr>]]\n" +
            "                            [tma:<uniqueId>:<subunits>[:<prodNr>]] ...\n" +
            "With no device specs: sret:AB00001234X1:SR-2000 sret:AB00001234X2:SR-2000\n" +
            "  mret:AB00005678M1:3:MR-3000 tma:CD00009012T1:2:TM-4000, alarms 26 and 31 on the TMA's subunit 1.";

        private static readonly string[] DefaultSet =
        {
            "sret:AB00001234X1:SR-2000", "sret:AB00001234X2:SR-2000", "mret:AB00005678M1:3:MR-3000", "tma:CD00009012T1:2:TM-4000",
        };

        private static int Main(string[] args)
        {
            var options = new Options();
            string path = null;
            var specs = new List<string>();
            var alarms = new List<string>();
            foreach (string arg in args)
            {
                if (arg == "--verbose")
                    options.Verbose = true;
                else if (arg.StartsWith("--move-ms="))
                {
                    if (!int.TryParse(arg.Substring(10), out options.MoveMs) || options.MoveMs < 0)
                        return Fail("bad --move-ms value: " + arg);
                }
                else if (arg.StartsWith("--alarms="))
                    alarms.Add(arg.Substring(9));
                else if (arg.StartsWith("-"))
                    return Fail("unknown option: " + arg);
                else if (path == null)
                    path = arg;
                else
                    specs.Add(arg);
            }
            if (path == null)
                return Fail("no pty path given");

            bool defaults = specs.Count == 0;
            var devices = new List<DeviceBase>();
            try
            {
                foreach (string spec in defaults ? DefaultSet : specs.ToArray())
                    devices.Add(ParseDevice(spec, options, devices));
                foreach (string alarm in alarms)
                    ParseAlarms(alarm, devices);
                if (defaults && !alarms.Any(x => x.StartsWith("CD00009012T1:")))
                    ParseAlarms("CD00009012T1:26,31", devices);
            }
            catch (ArgumentException e)
            {
                return Fail(e.Message);
            }

            WarmUp();
            FileStream port;
            try
            {
                port = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("cannot open " + path + ": " + e.Message);
                return 1;
            }
            foreach (DeviceBase d in devices)
                options.Log(d.GetType().Name + " " + d.UniqueId + " type 0x" + d.DeviceType.ToString("X2") + " " + d.ProdNr + ", " + d.SubunitCount + " subunit(s)");
            Console.Out.WriteLine("READY");
            Console.Out.Flush();
            return Serve(port, devices, options);
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine("AisgDevices: " + message);
            Console.Error.WriteLine(Usage);
            return 2;
        }

        private static DeviceBase ParseDevice(string spec, Options options, List<DeviceBase> existing)
        {
            string[] f = spec.Split(':');
            string kind = f[0].ToLowerInvariant();
            bool counted = kind == "mret" || kind == "tma";
            if ((kind != "sret" && !counted) || f.Length < (counted ? 3 : 2) || f.Length > (counted ? 4 : 3))
                throw new ArgumentException("bad device spec: " + spec);
            string id = f[1];
            if (id.Length < 7 || id.Any(c => c < 0x21 || c > 0x7E))
                throw new ArgumentException("unique ID must be at least 7 printable ASCII characters: " + spec);
            if (existing.Any(d => d.UniqueId == id))
                throw new ArgumentException("unique ID given twice: " + id);
            int count = 1;
            if (counted && (!int.TryParse(f[2], out count) || count < 1 || count > 32))
                throw new ArgumentException("antenna/subunit count must be 1..32: " + spec);
            string prodNr = f.Length > (counted ? 3 : 2) ? f[counted ? 3 : 2] : null;
            switch (kind)
            {
                case "sret": return new RetDevice(id, prodNr ?? "SR-2000", 1, false, options);
                case "mret": return new RetDevice(id, prodNr ?? "MR-3000", count, true, options);
                default: return new TmaDevice(id, prodNr ?? "TM-4000", count, options);
            }
        }

        private static void ParseAlarms(string text, List<DeviceBase> devices)
        {
            int colon = text.LastIndexOf(':');
            string id = colon > 0 ? text.Substring(0, colon) : "";
            DeviceBase device = devices.FirstOrDefault(d => d.UniqueId == id);
            if (device == null)
                throw new ArgumentException("--alarms names no device: " + text);
            foreach (string code in text.Substring(colon + 1).Split(','))
            {
                byte value;
                if (!byte.TryParse(code, out value) || value == 0)
                    throw new ArgumentException("bad alarm code in --alarms: " + text);
                device.RaiseAlarm(1, value);
            }
        }

        private static int Serve(FileStream port, List<DeviceBase> devices, Options options)
        {
            var reader = new FrameReader();
            var buffer = new byte[4096];
            while (true)
            {
                int n;
                try
                {
                    n = port.Read(buffer, 0, buffer.Length);
                }
                catch (IOException e)
                {
                    Console.Error.WriteLine("AisgDevices: port read failed: " + e.Message);
                    return 1;
                }
                if (n == 0)
                {
                    Thread.Sleep(20);
                    continue;
                }
                for (int i = 0; i < n; i++)
                {
                    byte[] frame = reader.Feed(buffer[i]);
                    if (frame == null)
                        continue;
                    byte[] reply = Handle(devices, frame, options);
                    if (reply == null)
                        continue;
                    byte[] wire = Hdlc.Stuff(reply);
                    port.Write(wire, 0, wire.Length);
                    port.Flush();
                }
            }
        }

        /// <summary>Offers one received frame to every device; returns what goes back on the bus.</summary>
        private static byte[] Handle(List<DeviceBase> devices, byte[] frame, Options options)
        {
            if (!Hdlc.FcsOk(frame))
            {
                options.Log("in  bad frame (FCS or length): " + Hdlc.Hex(frame));
                return null;
            }
            byte address = frame[0], control = frame[1];
            byte[] info = frame.Skip(2).Take(frame.Length - 4).ToArray();
            options.Log("in  " + Hdlc.Hex(frame) + "  [addr " + address + " " + Hdlc.Describe(control) + Detail(control, info) + "]");
            var replies = new List<byte[]>();
            foreach (DeviceBase d in devices)
            {
                byte[] r = d.Receive(address, control, info);
                if (r != null)
                {
                    replies.Add(r);
                    options.Log("    " + d.UniqueId + " answers " + Hdlc.Describe(r[1]) + Detail(r[1], r.Skip(2).Take(r.Length - 4).ToArray()));
                }
            }
            if (replies.Count == 0)
                return null;
            // Overlapping replies are modelled as one fixed OR of the bytes, so a given set of
            // replies always garbles the same way. On a real bus the result of a collision depends
            // on the line and the timing.
            byte[] reply = replies.Count == 1 ? replies[0] : Hdlc.Collide(replies);
            options.Log("out " + Hdlc.Hex(reply) + (replies.Count > 1 ? "  [collision of " + replies.Count + " replies]" : ""));
            return reply;
        }

        private static string Detail(byte control, byte[] info)
        {
            if ((control & 0x01) == 0 && info.Length >= 3)
                return " EP 0x" + info[0].ToString("X2") + " [" + Hdlc.Hex(info.Skip(3).ToArray()) + "]";
            if ((control & 0xEF) == Hdlc.UXid)
                return (XidParams.Parse(info) ?? new XidParams()).ToString();
            return "";
        }

        /// <summary>Runs the usual exchanges once on a throwaway device, so the first real replies are not slowed by the JIT.</summary>
        private static void WarmUp()
        {
            var quiet = new Options();
            var devices = new List<DeviceBase>
            {
                new RetDevice("ZZ0000000W1", "W", 1, false, quiet), new RetDevice("ZZ0000000W2", "W", 2, true, quiet),
                new TmaDevice("ZZ0000000W3", "W", 1, quiet),
            };
            var frames = new List<byte[]>
            {
                Hdlc.Build(0xFF, Hdlc.Xid, new XidParams().Add(1, new byte[] { 0x30 }).Add(3, new byte[] { 0 }).ToInfo()),
                Hdlc.Build(0xFF, Hdlc.Xid, new XidParams().Add(1, System.Text.Encoding.ASCII.GetBytes("ZZ0000000W1")).Add(2, new byte[] { 9 }).ToInfo()),
                Hdlc.Build(9, Hdlc.Xid, new XidParams().Add(5, new byte[] { 6 }).ToInfo()),
                Hdlc.Build(9, 0x93, null),
                Hdlc.Build(9, 0x10, new byte[] { 0x05, 0, 0 }),
                Hdlc.Build(9, 0x32, new byte[] { 0x90, 7, 0, 0x32, 0x41, 0x20, 0x45, 0x34, 0xE3, 1 }),
                Hdlc.Build(9, 0x51, null),
                Hdlc.Build(0xFF, Hdlc.Xid, new XidParams().Add(7, new byte[0]).ToInfo()),
            };
            var reader = new FrameReader();
            foreach (byte[] f in frames)
            {
                foreach (byte b in Hdlc.Stuff(f))
                {
                    byte[] received = reader.Feed(b);
                    byte[] reply = received == null ? null : Handle(devices, received, quiet);
                    if (reply != null)
                        Hdlc.Stuff(reply);
                }
            }
        }
    }
}
