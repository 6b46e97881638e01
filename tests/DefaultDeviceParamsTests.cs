using System;
using System.Globalization;
using LibENET;
using Lib_IQ_EoL;
using DeviceStandIn;

namespace Tests
{
    /// <summary>
    /// DefaultDeviceParams through ENET against the device stand-in.
    /// </summary>
    public class DefaultDeviceParamsTests
    {
        /// <summary>
        /// Starts a new Device on port 0, so each call gets a free port and a parameter table of
        /// its own. The finally stops the listener even when an assertion inside fails.
        /// </summary>
        static double[] UpdateAndRead(eDevType devType, bool isAir, bool service)
        {
            var device = new Device(devType, isAir);
            int port = device.Start(0);
            try
            {
                var eNET = new ENET("127.0.0.1", port);
                Assert.Equal(0, eNET.Connect(false));
                // Result blocks until the update task ends and rethrows any fault wrapped in an
                // AggregateException; 0 is the success code asserted.
                var task = service ? DefaultDeviceParams.UpdateDefaultParametersSERVICE(eNET, isAir, devType) : DefaultDeviceParams.UpdateDefaultParameters(eNET, isAir, devType);
                Assert.Equal(0, task.Result);
                Assert.Equal(DateTime.Today.AddDays(365), DateTime.ParseExact(eNET.GetNextWartungDate(), "dd.MM.yyyy", CultureInfo.InvariantCulture));
                double[] pars = new double[60];
                for (int i = 0; i < pars.Length; i++)
                {
                    pars[i] = eNET.ReadDeviceParameter(i);
                }
                return pars;
            }
            finally { device.Stop(); }
        }

        [Fact]
        public void UpdateDefaultParameters_LeavesTheDefaultsOfTheDeviceType()
        {
            double[] mars = UpdateAndRead(eDevType.MARS, false, false);
            double[] vtiq = UpdateAndRead(eDevType.VTIQ, false, false);

            Assert.Equal(0.0301, mars[1], 6);
            Assert.Equal(3.25e-5, mars[5], 9);
            Assert.Equal(215, mars[6]);
            Assert.Equal(2, mars[11]);
            Assert.Equal(2, mars[48]);
            Assert.Equal(0.032, vtiq[1], 6);
            Assert.Equal(157.07, vtiq[6], 2);
            Assert.Equal(4, vtiq[11]);
            Assert.Equal(10.37, vtiq[51], 5);
            Assert.Equal(2, vtiq[59]);
        }

        [Fact]
        public void UpdateDefaultParametersSERVICE_WritesTheKmOfAnAirDevice()
        {
            double[] pars = UpdateAndRead(eDevType.MARS, true, true);

            Assert.Equal(0.04, pars[1], 6);
            Assert.Equal(0.00185, pars[2], 6);
            // Index 6 reads 0 here, whereas the plain update of a MARS ball device leaves 215
            // there.
            Assert.Equal(0, pars[6]);
        }
    }
}
