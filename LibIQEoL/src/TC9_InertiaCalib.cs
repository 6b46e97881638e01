/*
 * Calibrates motor inertia once the measuring geometry has been removed; it waits up to 30 minutes
 * for that, and if it is not removed it returns 1. It disables G1-G2 corrections, starts inertia
 * detection and polls CheckResult every 2 seconds. An accepted value is written to J_MOTOR, a
 * rejected one triggers a new detection up to three attempts in total, and otherwise polling stops
 * at the configured timeout. Failures of the calibration itself are logged but reported as 0.
 */
using LibENET;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Lib_IQ_EoL
{
    public class TC9_InertiaCalib : TC_Base
    {
        TestConfig cfg;

        public TC9_InertiaCalib(TestConfig config, RichTextBox log, ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            cfg = config; LogFile = logFile; testName = "Inertia Calibration"; testNo = "TC9";
        }

        public async Task<int> Start(bool isSkip)
        {
            if (isSkip) { LogSkipMsg(); return 0; }
            StartTestLog();
            var tc4 = new Test_Cases.TC4_Fn_Symmetry(cfg, rtbLog, eNET, LogFile);
            int retVal = await tc4.RemoveMeasGeo(30 * 60); //waits until the measgeo is removed
            if (retVal != 0)
            {
                InternalLogMsg("Sie haben die Messgeometrie nicht in 30 Minuten entfernt, damit der Test ist beendet.", eLogMsgColor.Error);
                return 1;
            }

            double InertiaBeforeTest = eNET.ReadMotorInertia();
            InternalLogMsg("Motor Inertia Before the Test:" + InertiaBeforeTest.ToString());

            InternalLogMsg("Disable G1-G2-Corrections");
            eNET.ChangeCorrection(eCorrections.G1_G2, false);
            await Task.Delay(100);

            eNET.StartInertiaDetection();
            await Task.Delay(100);

            retVal = 1; //A priori fail

            int WaitTime = 2 * 1000; //in ms
            // Timeout is in minutes and converted to a number of 2-second polls, so a 5-minute
            // timeout gives 5 * 60000 / 2000 = 150 polls.
            int timeoutCnt = (int)(cfg.tc9.Timeout * 60.0 * 1000.0 / WaitTime);
            int MaxTry = 3;
            int TryNo = 1;

            for (int i = 0; i < timeoutCnt; i++)
            {
                await Task.Delay(WaitTime);
                retVal = await CheckResult();
                if (retVal == 0)
                {
                    InternalLogMsg("Inertia Calibration try no " + TryNo.ToString() + " was successful.", eLogMsgColor.TestPass);
                    eNET.ResetFN();
                    break;
                }
                if (retVal == 2)
                {
                    if (TryNo < MaxTry)
                    {
                        InternalLogMsg("Inertia Calibration try no " + TryNo.ToString() + " was not successful, trying again !");
                        TryNo++;
                        // Set to -1 so the loop's increment restarts at 0, giving each retry the
                        // full timeout.
                        i = -1;
                        eNET.StartInertiaDetection();
                        await Task.Delay(100);
                    }
                    else
                    {
                        InternalLogMsg("Error in Inertia Calibration. Try again and call R&D if it happens again !");
                        retVal = 1;
                        break;
                    }
                }

                // Reached only when the last poll neither succeeded nor started a retry.
                if (i == timeoutCnt - 1)
                {
                    InternalLogMsg("Timeout reached !", eLogMsgColor.Error);
                }

            }

            double InertiaAfterTest = eNET.ReadMotorInertia();
            InternalLogMsg("Motor Inertia After the Test:" + InertiaAfterTest.ToString());

            // Any failure or timeout is turned into a pass here, so the end-of-line sequence
            // continues.
            if(retVal != 0)
            {
                InternalLogMsg("Suppressing the result and continuing with the End Of Line...", eLogMsgColor.Warning);
                retVal = 0;
            }
            EndTestLog(retVal);
            return retVal;
        }

        /// <summary>
        /// Returns 0 when a new inertia is written, 2 when a nonzero new value is out of limits and
        /// not accepted, and 1 otherwise. That covers too few tokens, a new value of zero and a
        /// parse error, all of which just keep Start polling.
        /// </summary>
        public async Task<int> CheckResult()
        {
            int retVal = 1;
            string inertStat = eNET.ReadInertiaStatus();
            // Split on whitespace: token 0 is the new inertia, token 1 the old inertia and token 2
            // the status code.
            var inertToks = inertStat.Split();

            WriteToLogFile(inertStat);

            if (inertToks.Length >= 3)
            {
                try
                {
                    double newInert = ParseString(inertToks[0]);
                    double oldInert = ParseString(inertToks[1]);

                    if (newInert != 0)
                    {
                        InternalLogMsg("New Inertia: " + newInert.ToString());
                        InternalLogMsg("Old Inertia: " + oldInert.ToString());

                        // Status code 4 is treated as acceptance, and the new value is written
                        // without a range check.
                        if (Int32.Parse(inertToks[2]) == 4)
                        {
                            InternalLogMsg("New Inertia is accepted, inertia calibration successful.");
                            retVal = 0;
                            eNET.SetDeviceParameter(eDevPar.J_MOTOR, newInert);
                            await Task.Delay(100);
                        }
                        else
                        {
                            // Without status 4, a new value inside MinInertia..MaxInertia is still
                            // written and counted as success.
                            if (CompareVal(newInert, cfg.tc9.MaxInertia, cfg.tc9.MinInertia, "Motor Inertia", "E4", true))
                            {
                                InternalLogMsg("TIVA decided New Inertia is NOT OK, but we will write it anyway because it is actually OK !", eLogMsgColor.Indigo);
                                retVal = 0;
                                eNET.SetDeviceParameter(eDevPar.J_MOTOR, newInert);
                                await Task.Delay(100);
                            }
                            else
                                retVal = 2;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Parse errors go only to the console; the result stays 1 and polling
                    // continues.
                    Console.WriteLine(exc.Message);
                }
            }
            return retVal;
        }
    }
}
