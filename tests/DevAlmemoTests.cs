using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AlmemoStandIn;
using Lib_IQ_EoL;

namespace Tests
{
    /// <summary>
    /// DevAlmemo on one end of a pty pair that socat makes, the Almemo stand-in on the other.
    /// </summary>
    public class DevAlmemoTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("almemo").FullName;
        readonly Process socat;
        readonly DevAlmemo almemo = new DevAlmemo();

        public DevAlmemoTests()
        {
            socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/A pty,raw,echo=0,link={dir}/B");
            // Waits up to 100 × 50 ms, about 5 s, for socat to create both links. If they never
            // appear, the loop simply ends and the failure shows up later in Connect.
            for (int i = 0; i < 100 && !(File.Exists($"{dir}/A") && File.Exists($"{dir}/B")); i++)
            {
                Thread.Sleep(50);
            }
            almemo.ser_Port.PortName = $"{dir}/B";
        }

        public void Dispose()
        {
            almemo.CloseCommunication();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ReadTemperature_ReturnsTheStandInsTemperature()
        {
            var standIn = new Almemo();
            standIn.Start($"{dir}/A", 23.45);
            try
            {
                Assert.True(almemo.Connect(false));
                Assert.Equal(23.45, almemo.ReadTemperature());
            }
            finally { standIn.Stop(); }
        }

        [Fact]
        public void ReadTemperature_WithThePortClosedOrNothingAnswering_IsZero()
        {
            // Reads first with the port never opened, then with it open but nothing on end A; both
            // must give 0.
            Assert.Equal(0, almemo.ReadTemperature());
            Assert.True(almemo.Connect(false));
            Assert.Equal(0, almemo.ReadTemperature());
        }
    }
}
