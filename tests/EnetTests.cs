using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LibENET;
using DeviceStandIn;

namespace Tests
{
    /// <summary>
    /// ENET against the device stand-in, whose listener each test starts on a free port.
    /// </summary>
    public class EnetTests : IDisposable
    {
        readonly Device device;
        readonly int port;

        public EnetTests()
        {
            device = new Device(eDevType.MARS, false);
            port = device.Start(0);
        }

        public void Dispose() { device.Stop(); }

        /// <summary>
        /// Asserts the connect result here, so a later failure points at the command under test
        /// rather than at the link.
        /// </summary>
        ENET Connected(int p)
        {
            var eNET = new ENET("127.0.0.1", p);
            Assert.Equal(0, eNET.Connect(false));
            return eNET;
        }

        [Fact]
        public void Connect_WhereNothingListens_IsNonZero()
        {
            // Binds port 0 to learn a free port and releases it at once, so the connect below goes
            // where nothing listens.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int freePort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            Assert.NotEqual(0, new ENET("127.0.0.1", freePort).Connect(false));
        }

        [Fact]
        public void DeviceParameter_SetByNumberAndByName_IsReadBack()
        {
            var eNET = Connected(port);

            Assert.True(eNET.SetDeviceParameter(48, 2));
            Assert.True(eNET.SetDeviceParameter(eDevPar.J_MOTOR, 3.25e-5));

            Assert.Equal(2, eNET.ReadDeviceParameter(48));
            // The value set by name comes back at index 5, so this relies on J_MOTOR being
            // parameter 5.
            Assert.Equal(3.25e-5, eNET.ReadDeviceParameter(5), 9);
            Assert.Equal(3.25e-5, eNET.ReadMotorInertia(), 9);
            Assert.False(eNET.SetDeviceParameter(60, 1));
        }

        [Fact]
        public void Command_BeforeConnectOrAfterReset_FailsUntilConnect()
        {
            // An ENET that never connected must report failure.
            Assert.False(new ENET("127.0.0.1", port).SetDeviceParameter(48, 2));
            var eNET = Connected(port);

            eNET.ResetDevice();

            Assert.False(eNET.SetDeviceParameter(49, 0));
            Assert.Equal(0, eNET.Connect(true));
            Assert.True(eNET.SetDeviceParameter(48, 2));
            Assert.Equal(2, eNET.ReadDeviceParameter(48));
        }

        [Theory]
        [InlineData(eDevType.MARS)]
        [InlineData(eDevType.MARS60)]
        public void SensorBlock_WrittenWithS_WS_IsReadWithGetSensData(eDevType devType)
        {
            var d = new Device(devType, false);
            int p = d.Start(0);
            try
            {
                var sens = new SensData { nTyp = 4, fI = 2.5e-5f, szName = "CP50-1", szSerNum = "77001" };
                using (var raw = new TcpClient("127.0.0.1", p))
                {
                    byte[] cmd = sens.ToByteArray();
                    raw.GetStream().Write(cmd, 0, cmd.Length);
                    byte[] ack = new byte[5];
                    raw.GetStream().ReadExactly(ack, 0, 5);
                    Assert.Equal("S_WS\r", System.Text.Encoding.ASCII.GetString(ack));
                }

                var read = Connected(p).GetSensData(devType);

                Assert.Equal(4, read.nTyp);
                Assert.Equal(2.5e-5f, read.fI);
                Assert.Equal("CP50-1", read.szName);
                Assert.Equal("77001", read.szSerNum);
            }
            finally { d.Stop(); }
        }

        [Fact]
        public void BrData_HasTheLayoutOfItsDeviceType()
        {
            var vt = new Device(eDevType.VTIQ, true);
            int vtPort = vt.Start(0);
            try
            {
                var mars = Connected(port);
                var viscotester = Connected(vtPort);
                mars.SetTemperature(40f);
                mars.StartTemperatureControl();
                mars.SetCrMode(0.5);
                viscotester.SetCsMode(1e-3);

                BR_Data m = mars.GetBrData(eDevType.MARS);
                BR_Data v = viscotester.GetBrData(eDevType.VTIQ);

                Assert.Equal(0.5f, m.fOmega);
                Assert.Equal(40f, m.fUpperTemp);
                Assert.Equal(40f, m.fTempSet);
                Assert.Equal(1e-3f, v.fMoment);
                Assert.Equal(0f, v.fOmega);
                Assert.Equal(20f, v.fTempSet);
            }
            finally { vt.Stop(); }
        }

        [Fact]
        public void Time_SetThenRead_InTheCallersFormat()
        {
            var eNET = Connected(port);
            var set = new DateTime(2026, 1, 2, 3, 4, 5);

            eNET.SetTime(set);
            string reply = eNET.GetTime();

            Assert.EndsWith("\r", reply);
            var read = DateTime.ParseExact(reply.Replace("\r", ""), "dd.MM.yyyy  HH : mm : ss", CultureInfo.InvariantCulture);
            Assert.InRange((read - set).TotalSeconds, 0, 2);
        }

        [Fact]
        public void TemperatureSetPointAndLiftSpeed_AreSeenInTheQueries()
        {
            var eNET = Connected(port);

            Assert.True(eNET.SetTemperature(37.5f));
            Assert.True(eNET.StartTemperatureControl());
            Assert.Equal(37.5, eNET.GetTemperature());
            Assert.Equal(37.5f, eNET.GetAllTempData(eDevType.MARS).ZH1_fTsoll);
            Assert.Equal(37.5f, eNET.ReadTemperatureDetail().ZH1.fTsoll);

            eNET.SendLiftUp();
            eNET.SetLiftSpeed(20);
            Assert.Equal(256, eNET.GetLiftStatus() & 256);
            System.Threading.Thread.Sleep(300);
            eNET.SetLiftSpeed(0);
            double pos = eNET.GetLiftPos();

            Assert.InRange(pos, 5.9, 40);
            Assert.Equal(0, eNET.GetLiftStatus() & 256);
        }

        [Fact]
        public void TouchStatistics_AreReadByBytesToTouchData()
        {
            device.Touches.Add(new ushort[] { 100, 200, 1, 1, 9, 30, 0 });
            device.Touches.Add(new ushort[] { 300, 400, 2, 1, 9, 30, 12 });

            var touches = TouchData.BytesToTouchData(Connected(port).GetBinaryFromENET("T_TS"));

            Assert.Equal(2, touches.Count);
            Assert.Equal(300, touches[1].X);
            // T_in_Sec comes from the seventh value of each entry, 12 here.
            Assert.Equal(12, touches[1].T_in_Sec);
        }
    }
}
