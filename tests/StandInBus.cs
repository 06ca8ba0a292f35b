/*
 * Starts socat to join two pseudo-terminals linked under a fresh temp folder, runs the device
 * program on one end and opens the link layer's port on the other. xUnit creates the fixture once
 * for the "Bus" collection and disposes it after that collection's last test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Swap_Configuration.AISG;
using Xunit;

namespace Swap_Configuration.Tests
{
    /// <summary>
    /// The stand-in devices of stubs/ on one end of a socat pseudo-terminal pair, with the link
    /// layer's port opened on the other end. Shared by the tests of the "Bus" collection.
    /// </summary>
    public sealed class StandInBus : IDisposable
    {
        private readonly Process socat;
        private readonly Process devices;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "aisg-bus-" + Guid.NewGuid().ToString("N"));

        public StandInBus()
        {
            Directory.CreateDirectory(Folder);
            string host = Path.Combine(Folder, "host"), device = Path.Combine(Folder, "device");
            socat = start("socat", "-d -d pty,raw,echo=0,link=" + host + " pty,raw,echo=0,link=" + device);
            Stopwatch sw = Stopwatch.StartNew();
            // socat creates the links asynchronously, so the constructor polls every 20 ms for
            // both. After 5000 ms it goes on whether or not they exist.
            while (!(File.Exists(host) && File.Exists(device)) && sw.ElapsedMilliseconds < 5000)
                Thread.Sleep(20);
            devices = start("mono", "AisgDevices.exe " + device + " --move-ms=300");
            // ReadLine blocks until the device program prints its first line, so the port is
            // opened only after it has answered READY.
            Assert.Equal("READY", devices.StandardOutput.ReadLine());
            AISGComm.OpenPort(host);
        }

        private static Process start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            return Process.Start(info);
        }

        public void Dispose()
        {
            // The port is closed first. Each process is then killed if still running and waited
            // on, so neither outlives the fixture.
            AISGComm.serial_port.Close();
            foreach (Process process in new Process[] { devices, socat })
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit();
            }
        }
    }

    [CollectionDefinition("Bus")]
    public class BusCollection : ICollectionFixture<StandInBus>
    {
    }
}
