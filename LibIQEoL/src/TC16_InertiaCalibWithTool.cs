/*
 * Calibrates motor inertia with the tool fitted. It stops the drive, records the current motor and
 * sensor inertia, zeroes J_MOTOR and starts the device's tool-based inertia detection. It then
 * polls the detection status every 2 s until a nonzero total arrives or the timeout runs out. The
 * motor share is the total minus either the sensor reading or the configured tool inertia, and it
 * is written to J_MOTOR only if it lies within the TC16 limits. In every case the value read back
 * afterwards is stored in cfg.tc16.MeasuredInertia.
 */
using LibENET;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Lib_IQ_EoL
{
    public class TC16_InertiaCalibWithTool : TC_Base
    {
        TestConfig cfg;
        TC16_Params pars;

        public TC16_InertiaCalibWithTool(TestConfig config, RichTextBox log, LibENET.ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            pars = config.tc16;
            LogFile = logFile;
            cfg = config;
            testName = "Inertia Calibration With Tool";
            testNo = "TC16";
        }

        public async Task<int> Start(bool isSkip, bool isAirDevice)
        {
            if (isSkip) { LogSkipMsg(); return 0; }
            int retVal = 0;
            StartTestLog();

            //Inertia Calib With Tool
            await Task.Delay(250);
            eNET.StopJob();
            await Task.Delay(250);
            eNET.StopMotor();
            double motorInertBeforeTest = eNET.ReadMotorInertia();
            InternalLogMsg("Motor Inertia Before the Test:" + motorInertBeforeTest.ToString());
            double SensIntertiaBeforeTest = eNET.GetSensData(cfg.DevType).fI;
            InternalLogMsg("Sensor Inertia Before the Test:" + SensIntertiaBeforeTest.ToString());
            eNET.SetDeviceParameter(eDevPar.J_MOTOR, 0d);
            await Task.Delay(250);

            eNET.StartInertiaDetectionWithTool();

            await Task.Delay(100);
            // Counts as a failure until a valid inertia is written, so a timeout, an out-of-range
            // value or a failed write all leave it at 1.
            retVal = 1;

            int WaitTime = 2000;  //ms
            // With the default 5 minutes this gives 5 × 60 × 1000 / 2000 = 150 polls.
            int timeoutCnt = (int)((pars.Timeout * 60 * 1000) / WaitTime);
            for (int i = 0; i < timeoutCnt; i++)
            {
                await Task.Delay(WaitTime);
                string inertiaStatus = eNET.ReadInertiaStatus();
                // Split() with no arguments splits on whitespace. At least three fields are
                // required, though only the first is parsed.
                var inertiaStatusGroups = inertiaStatus.Split();
                WriteToLogFile(inertiaStatus);
                if (inertiaStatusGroups.Length >= 3)
                {
                    try
                    {
                        double newInertiaVal = ParseString(inertiaStatusGroups[0]);
                        if (newInertiaVal != 0)
                        {
                            InternalLogMsg("Inertia Status:" + inertiaStatus);
                            InternalLogMsg("New Inertia Total: " + newInertiaVal.ToString());
                            double newMotInertia;
                            // If the sensor already reported more than half the tool inertia (1e-4
                            // with defaults), that reading is subtracted; otherwise the configured
                            // 0.2e-3 is. Example: a total of 0.25e-3 with a sensor reading of
                            // 0.21e-3 gives 0.04e-3.
                            if (SensIntertiaBeforeTest > (cfg.tc15.InertiaCalibTool / 2))
                            {
                                newMotInertia = newInertiaVal - SensIntertiaBeforeTest;
                            }
                            else
                            {
                                newMotInertia = newInertiaVal - cfg.tc15.InertiaCalibTool;
                            }
                            newMotInertia = Math.Abs(newMotInertia);

                            InternalLogMsg("New Motor Inertia: " + newMotInertia.ToString());
                            if (CompareVal(newMotInertia, pars.MaxInertia, pars.MinInertia, "Motor Inertia", "E3", true))
                            {
                                if (eNET.SetDeviceParameter(eDevPar.J_MOTOR, newMotInertia))
                                {
                                    InternalLogMsg("Motor Inertia set successfully.");
                                    retVal = 0;
                                    break;
                                }
                                else
                                {
                                    InternalLogMsg("Error during writing motor inertia");
                                }
                            }
                            // The first nonzero total ends polling whether or not it was accepted.
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // A parse failure is only printed to the console, and polling continues.
                        Console.WriteLine(e.Message);
                    }
                }

            }
            cfg.tc16.MeasuredInertia = eNET.ReadMotorInertia();

            EndTestLog(retVal);
            return retVal;
        }

    }
}
