/*
 * Checks that the device clock is within six hours of the PC clock, and then that repeated air
 * pressure reads stay within configured limits. The device time string is parsed with a fixed
 * format, so any other layout throws out of Start. A clock mismatch resets the device time, shows
 * an operator message and fails the test without writing an end-of-test log.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TC2_Air_Pressure : TC_Base
    {
        private TC2_Params tc2Pars;

        public TC2_Air_Pressure(TestConfig config, RichTextBox log, LibENET.ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            tc2Pars = config.tc2;
            LogFile = logFile;
            this.testName = "Air Pressure";
            this.testNo = "TC2";
        }

        public async Task<int> Start(bool isSkip)
        {
            if (isSkip == true)
            {
                LogSkipMsg();
                return 0;
            }

            int retVal = 0;

            StartTestLog();

            var ds = eNET.GetTime();
            ds = ds.Replace("\r", "");
            InternalLogMsg("The date from TIVA read as:" + ds);

            // The format has two spaces between date and time and spaces around each colon;
            // carriage returns are removed first.
            var DevDate = DateTime.ParseExact(ds, "dd.MM.yyyy  HH : mm : ss", System.Globalization.CultureInfo.InvariantCulture);

            var TestPCDate = DateTime.Now;

            InternalLogMsg("The date in the test PC is : " + TestPCDate.ToString("dd.MM.yyyy  HH : mm : ss"));

            var timediff = DevDate - TestPCDate;
            double totalSecsOff = timediff.TotalSeconds;

            InternalLogMsg("Time diff between set and readback value: " + totalSecsOff.ToString() + " secs");

            // The limit is 21600 seconds: a device showing 10:00 against a PC showing 17:30 is
            // 27000 seconds behind and fails.
            if (Math.Abs(totalSecsOff) > 3600 * 6)
            {
                InternalLogMsg("The time programmed in the device is not matching the PC time !", eLogMsgColor.Error);
                InternalLogMsg("Reprogramming the time in the device !", eLogMsgColor.Error);
                eNET.SetTime(DateTime.Now);
                await Task.Delay(500);

                InternalLogMsg("Test ended due to Battery Problem.", eLogMsgColor.Error);
                System.Windows.MessageBox.Show("Sie müssen die Geräte komplett ausschalten und 5 Sekunde warten."
                    + " Dann bitte noch mal einschalten.Falls Sie bekommen dieses Fehler noch mal, kontaktieren Sie bitte R&D.",
                     "Batterie Fehler", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

                retVal = 1;
                return retVal;
            }

            InternalLogMsg("Time difference between PC and device is acceptable, continuing...");

            // Each read must lie within the limits, with 100 ms between reads, and the first
            // failure stops the loop. A ReadCount of 0 passes without any read.
            for (int i = 0; i < tc2Pars.ReadCount; i++)
            {
                var s = eNET.GetAirPressure();

                if (CompareVal(s, tc2Pars.AirPressureMax, tc2Pars.AirPressureMin, "Air Pressure", "F3"))
                {
                    await Task.Delay(100);
                    continue;
                }
                else
                {
                    retVal = 1;
                    break;
                }
            }

            EndTestLog(retVal);
            return retVal;
        }
    }
}
