/*
 * Runs the measuring-head friction test: it starts friction detection on the device, logs and
 * plots torque against speed while detection runs, and then checks the fitted friction factors
 * against limits. Start waits for device status, picks the air or ball timeout, then calls
 * WaitForFrictionDetection followed by CheckFriction_AIR or CheckFriction_BALL.
 * WaitForFrictionDetection creates the FrictionLog text file. CheckFriction_AIR later saves the
 * plot beside it under the same name with .png, so detection must run first. GetLowSpeedCorrCurve
 * turns three coefficients into a torque curve for plotting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using LibENET;
using OxyPlot;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TC7_Messkopf : TC_Base
    {
        TestConfig cfg;
        TC7_Params pars;
        /// <summary>
        /// Numeric format passed to CompareVal; "E" prints the friction factors in exponential
        /// notation.
        /// </summary>
        string prec = "E";
        string FrictionLog = "";
        UcGraph ucPlot;
        public TC7_Messkopf(TestConfig config, RichTextBox log, ENET enet, string logFile, UcGraph ucPlotFrict)
        {
            eNET = enet;
            rtbLog = log;
            pars = config.tc7;
            LogFile = logFile;
            ucPlot = ucPlotFrict;
            testName = "Messkopf";
            testNo = "TC7";
            cfg = config;
        }

        public async Task<int> Start(bool isSkip, bool isAirDevice)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }
            int retVal = 0;

            StartTestLog();
            // A nonzero status result ends the test at once, and friction detection does not run.
            retVal = await eNET.WaitForDevStatus(1000, isAirDevice);
            if (retVal != 0) return retVal;

            double TimeoutSec = pars.BALL_Friction_Timeout;
            if (isAirDevice)
            {
                TimeoutSec = pars.AIR_Friction_Timeout;
            }

            await Task.Delay(600);
            // The detection result gates the factor check. A timeout or a stalled motor leaves 1,
            // and no factors are compared.
            retVal = await WaitForFrictionDetection(TimeoutSec);
            await Task.Delay(1000);
            if (retVal == 0)
            {
                // With CheckFriction off, a finished detection passes on its own.
                if (pars.CheckFriction)
                {
                    if (isAirDevice)
                    {
                        retVal = CheckFriction_AIR();
                    }
                    else
                    {
                        retVal = CheckFriction_BALL();
                    }
                }
                else
                {
                    InternalLogMsg($"Skipped friction check.");
                }
            }
            EndTestLog(retVal);
            return retVal;
        }
        async Task<int> WaitForFrictionDetection(double Timeoutsec)
        {
            int retVal = 1;

            InternalLogMsg($"Next step is friction detection and it will take approximately {Timeoutsec.ToString()} seconds");
            InternalLogMsg("Starting Friction Detection...");
            eNET.StartFrictionDetection();
            // Detection gets 5 s before the first status query; this time is not counted in
            // MaxTimeCnt.
            await Task.Delay(5000);
            int QueryWaitTime = 250;
            // Number of queries at 250 ms each, e.g. a 60 s timeout gives 60 * 1000 / 250 = 240
            // queries.
            int MaxTimeCnt = (int)(Timeoutsec * 1000 / QueryWaitTime);
            // The file sits beside the main log and is named with the current timestamp. Its path
            // is kept in FrictionLog for the PNG that CheckFriction_AIR saves.
            FrictionLog = Path.Combine(Directory.GetParent(LogFile).FullName, "FrictionTest_Data_" + DateTime.Now.ToString("yyyy_MM_dd_-_HH_mm_ss") + ".txt");
            File.WriteAllText(FrictionLog, "Friction Test Data:" + Environment.NewLine);
            ucPlot.AddSeries("Friction Before Calibration", eAxis.Left, true, OxyPlot.LineStyle.None);
            for (int i = 0; i < MaxTimeCnt; i++) //Friction detection
            {
                await Task.Delay(QueryWaitTime);

                //Check if friction detection is finished with FriStatus Query
                if (eNET.GetRotStatus() == "0")
                {
                    retVal = 0;
                    break;
                }

                //Log Friction Detection Data to file
                BR_Data b = eNET.GetBrData(cfg.DevType);
                // Converts torque from N·m to µN·m and angular speed from rad/s to rpm, e.g.
                // 10.472 rad/s * 30 / π ≈ 100 rpm.
                double Torquenmu = b.fMoment * 1E6;
                double rpm = b.fOmega * 30 / Math.PI;
                string s = $"Fric. Data No:{i.ToString().PadLeft(3)};";
                s += $"Zeit(s):{b.fZeit.ToString().PadLeft(7)};";
                s += $"Torque(µNm):{Torquenmu.ToString("F1").PadLeft(7)};";
                s += $"Speed(rpm):{rpm.ToString("F2").PadLeft(6)};";

                WriteToLogFile(s, FrictionLog);
                // Only samples with positive torque are plotted; every sample is still written to
                // the file.
                if(Torquenmu > 0)
                {
                    ucPlot.AddData(rpm, Torquenmu);
                }
                ucPlot.UpdateChart();
                // The stall check runs only for i from 11 to 49, roughly 3 s to 12.5 s into
                // polling. Zero torque with near-zero speed in that window ends detection with 1.
                if (Torquenmu == 0 && rpm < 0.0001 && i > 10 && i < 50)
                {
                    InternalLogMsg("Motor does not rotate !", eLogMsgColor.Error);
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Compares friction parameters 1 to 3 as factors A, B and C. All three are checked and
        /// logged even after one fails, and any miss returns 1.
        /// </summary>
        int CheckFriction_BALL()
        {
            int retVal = 0;
            if (!CompareVal(eNET.GetFrictionPar(1, cfg.DevType), pars.FricBALL_PWMAfactMax, pars.FricBALL_PWMAfactMin, "Friction A factor", prec))
            {
                retVal = 1;
            }
            if (!CompareVal(eNET.GetFrictionPar(2, cfg.DevType), pars.FricBALL_PWMBfactMax, pars.FricBALL_PWMBfactMin, "Friction B factor", prec))
            {
                retVal = 1;
            }
            if (!CompareVal(eNET.GetFrictionPar(3, cfg.DevType), pars.FricBALL_PWMCfactMax, pars.FricBALL_PWMCfactMin, "Friction C factor", prec))
            {
                retVal = 1;
            }
            return retVal;
        }
        int CheckFriction_AIR()
        {
            int retVal = 0;

            // PWM factors 1 to 3 are checked for every device type; MARS also checks the analog
            // factors 4 to 6.
            double aPWM = eNET.GetFrictionPar(1, cfg.DevType);
            double bPWM = eNET.GetFrictionPar(2, cfg.DevType);
            double cPWM = eNET.GetFrictionPar(3, cfg.DevType);
            if (!CompareVal(aPWM, pars.FricAIR_PWMAfactMax, pars.FricAIR_PWMAfactMin, "Friction A factor PWM", prec))
            {
                retVal = 1;
            }
            if (!CompareVal(bPWM, pars.FricAIR_PWMBfactMax, pars.FricAIR_PWMBfactMin, "Friction B factor PWM", prec))
            {
                retVal = 1;
            }
            if (!CompareVal(cPWM, pars.FricAIR_PWMCfactMax, pars.FricAIR_PWMCfactMin, "Friction C factor PWM", prec))
            {
                retVal = 1;
            }

            List<DataPoint> LowCorrCurvePWM;
            List<DataPoint> LowCorrCurveAnalog;

            // Fitted curves are plotted only for MARS and VTIQ. Any other type saves the plot
            // without them.
            if (cfg.DevType == eDevType.MARS)
            {
                double aAna = eNET.GetFrictionPar(4, cfg.DevType);
                double bAna = eNET.GetFrictionPar(5, cfg.DevType);
                double cAna = eNET.GetFrictionPar(6, cfg.DevType);
                if (!CompareVal(aAna, pars.FricAnalogAfactMax, pars.FricAnalogAfactMin, "Friction A factor Analog", prec))
                {
                    retVal = 1;
                }
                if (!CompareVal(bAna, pars.FricAnalogBfactMax, pars.FricAnalogBfactMin, "Friction B factor Analog", prec))
                {
                    retVal = 1;
                }
                if (!CompareVal(cAna, pars.FricAnalogCfactMax, pars.FricAnalogCfactMin, "Friction C factor Analog", prec))
                {
                    retVal = 1;
                }

                // The analog curve runs to 100 rpm and is cut at 450 µNm. The PWM curve starts at
                // the rpm where the analog one ends, so First/Last compare torque at the handover.
                // An empty analog curve has no handover: the PWM curve is then kept whole.
                double UmschaltungTorque = 450; //µNm
                // Before the torque cut, the analog curve covers 0 to 100 rpm in 0.1 rpm steps,
                // which is 1001 points.
                LowCorrCurveAnalog = GetLowSpeedCorrCurve(aAna, bAna, cAna, 100)
                    .Where(s => s.Y <= UmschaltungTorque)
                    .ToList();
                LowCorrCurvePWM = GetLowSpeedCorrCurve(aPWM, bPWM, cPWM, 450)
                    .Where(s => LowCorrCurveAnalog.Count == 0 || s.X >= LowCorrCurveAnalog.Last().X)
                    .ToList();

                if (LowCorrCurveAnalog.Count > 0)
                {
                    // A positive value means the PWM curve starts above the analog one at the
                    // handover rpm.
                    var difInTorque = LowCorrCurvePWM.First().Y - LowCorrCurveAnalog.Last().Y;

                    string difInStr = "Dif.with Analog-PWM @" + UmschaltungTorque.ToString() + "µNm: " + difInTorque.ToString("F4") + " µNm";
                    difInStr += " -- happens at " + LowCorrCurveAnalog.Last().X.ToString() + " rpm";
                    InternalLogMsg(difInStr);
                }


                ucPlot.AddLineSeries("Friction Analog", eAxis.Left, true, OxyPlot.LineStyle.Solid, OxyPlot.MarkerType.None, 5);
                ucPlot.AddDataList(LowCorrCurveAnalog);
                ucPlot.AddLineSeries("Friction PWM", eAxis.Left, true, OxyPlot.LineStyle.Solid, OxyPlot.MarkerType.None, 5);
                ucPlot.AddDataList(LowCorrCurvePWM);
            }
            else if (cfg.DevType == eDevType.VTIQ)
            {
                // VTIQ plots the whole PWM curve from 0 to 450 rpm, with no analog part.
                LowCorrCurvePWM = GetLowSpeedCorrCurve(aPWM, bPWM, cPWM, 450);
                ucPlot.AddLineSeries("Friction PWM", eAxis.Left, true, OxyPlot.LineStyle.Solid, OxyPlot.MarkerType.None, 5);
                ucPlot.AddDataList(LowCorrCurvePWM);
            }

            // The image path is the friction text file's path with .txt replaced by .png.
            ucPlot.SaveAsImage(FrictionLog.Replace(".txt", ".png"));
            return retVal;
        }
        /// <summary>
        /// Evaluates torque = A·ω² + B·ω + C, with ω in rad/s, in 0.1 rpm steps from 0 to
        /// endSpdRpm; that is endSpdRpm * 10 + 1 points. Example: step 600 is 60 rpm, ω = 2π ≈
        /// 6.283 rad/s, and torque = (39.48·A + 6.283·B + C) · 1E6 µNm.
        /// </summary>
        static List<DataPoint> GetLowSpeedCorrCurve(double A, double B, double C, double endSpdRpm = 450)
        {
            List<DataPoint> LowCorrCurve = new List<DataPoint>();
            double StepResFact = 10; //Results with 0.1 rpm steps
            for (int rpm = 0; rpm <= endSpdRpm * StepResFact; rpm++)
            {
                double omega = rpm / StepResFact / 60 * 2 * Math.PI;
                double torqueuNm = (omega * omega * A + omega * B + C) * 1E6;
                // X is divided by 10 directly, so it matches StepResFact only while that stays 10.
                LowCorrCurve.Add(new DataPoint(rpm / 10.0, torqueuNm));
            }
            return LowCorrCurve;
        }
    }
}
