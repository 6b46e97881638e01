/*
 * Calibrates a torque correction table over rotor angle on a device reached over ENET, using
 * Rheowin job files, and then checks the result. Start picks the calibration and test job files
 * for the device variant. RunTest runs the calibration job with corrections off, lets Evaluate
 * write a normalized table as device parameters, and pushes that table to the DSP. It then reruns
 * with corrections on and has EvaluteAfterCalib compare the remaining torque variation to a
 * tolerance; only a pass saves the parameters to DSP flash. Both evaluations draw on one plot and
 * share the Annotation text, which EvaluteAfterCalib completes and saves as a PNG.
 */
using MathNet.Numerics;
using OxyPlot;
using OxyPlot.Annotations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TC22_PWM_TMC_Calib : TC_Base
    {
        private UcGraph ucPlot;
        /// <summary>
        /// Directory of the log file, passed to MoveJobResult as the target for each job's results.
        /// </summary>
        private string ResultFolder;
        private UcGraph ucPlotAMC_FFT;
        private TestConfig cfg;
        /// <summary>
        /// Path of the latest moved result file. It is set through the out argument of
        /// MoveJobResult and read by CSV_Data right afterwards.
        /// </summary>
        private string destination = "";
        /// <summary>
        /// Chart caption built across both evaluations: Evaluate starts it and EvaluteAfterCalib
        /// appends the after-correction line and places it on the chart.
        /// </summary>
        private string Annotation = "";
        /// <summary>
        /// Point count requested from GetEquidistantDataPoints. It is also written as parameter 0,
        /// ahead of the table values that start at index 2.
        /// </summary>
        private int FFT_Cnt = 512;

        public TC22_PWM_TMC_Calib(TestConfig config, RichTextBox log, LibENET.ENET enet, string logFile, UcGraph plot, UcGraph plotAMC_FFT)
        {
            eNET = enet;
            rtbLog = log;
            LogFile = logFile;
            testName = "PWM_TMC_Calib";
            testNo = "TCx";
            ucPlot = plot;
            ResultFolder = new FileInfo(logFile).DirectoryName;
            ucPlotAMC_FFT = plotAMC_FFT;
            cfg = config;
        }

        /// <summary>
        /// Returns 0 on a pass or a skip, and 1 or the evaluation result on a failure. The awaited
        /// delay at the top makes the method yield before any work.
        /// </summary>
        public async Task<int> Start(bool isSkip, bool isAirDevice)
        {
            var retVal = 0;

            await Task.Delay(1);

            if (isSkip == true)
            {
                LogSkipMsg();
                return 0;
            }

            StartTestLog();

            var baseLoc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources\\RheowinJobs_Service");
            var jobFileCalib = Path.Combine(baseLoc, "PWM_TMC_Calib_CC25.rwj");
            var jobFileTest = Path.Combine(baseLoc, "PWM_TMC_Test_CC25.rwj");

            // The P35 file pair replaces the CC25 default when the name reported for the MARS
            // sensor contains P35. This check runs for every device type, VTIQ included.
            if (eNET.GetSensData(LibENET.eDevType.MARS).szName.Contains("P35") == true)
            {
                jobFileCalib = Path.Combine(baseLoc, "PWM_TMC_Calib_P35.rwj");
                jobFileTest = Path.Combine(baseLoc, "PWM_TMC_Test_P35.rwj");
            }

            if (cfg.DevType == LibENET.eDevType.VTIQ)
            {
                // Replace acts on the whole path, so the folder becomes RheowinJobs_VTIQ_Service,
                // e.g. ...\Resources\RheowinJobs_VTIQ_Service\PWM_TMC_Calib_CC25.rwj. With the
                // suffix added below, the file becomes PWM_TMC_Calib_CC25_AIR.rwj or
                // PWM_TMC_Calib_CC25_BALL.rwj.
                jobFileCalib = jobFileCalib.Replace("RheowinJobs", "RheowinJobs_VTIQ");
                jobFileTest = jobFileTest.Replace("RheowinJobs", "RheowinJobs_VTIQ");

                if (isAirDevice == true)
                {
                    jobFileCalib = jobFileCalib.Replace(".rwj", "_AIR.rwj");
                    jobFileTest = jobFileTest.Replace(".rwj", "_AIR.rwj");
                }
                else
                {
                    jobFileCalib = jobFileCalib.Replace(".rwj", "_BALL.rwj");
                    jobFileTest = jobFileTest.Replace(".rwj", "_BALL.rwj");
                }
            }

            retVal = await RunTest(jobFileCalib, jobFileTest);

            await Task.Delay(100);

            return retVal;
        }

        /// <summary>
        /// Returns 0 only when both jobs ran, both result files parsed and both evaluations passed.
        /// Missing job files are rejected before any device setting changes, so those exits need no
        /// restore; most later failure exits call SetNormalMode.
        /// </summary>
        private async Task<int> RunTest(string jobFile = "", string testFile = "")
        {
            int retVal = 1;
            await Task.Delay(1);

            if (!System.IO.File.Exists(jobFile))
            {
                InternalLogMsg("Job File does not exist : " + jobFile, eLogMsgColor.Error);
                return 1;
            }
            if (!System.IO.File.Exists(testFile))
            {
                InternalLogMsg("Test File does not exist : " + testFile, eLogMsgColor.Error);
                return 1;
            }

            InternalLogMsg(" * Starting PWM TMC Correction *");
            InternalLogMsg("Switching to PWM only mode...");
            // PWM-only mode, raw data mode 1 and both corrections off make the calibration job
            // record uncorrected motor torque, which is the input Evaluate turns into the table.
            eNET.SendIsPWMOnly(true);
            eNET.SetDeviceParameter(LibENET.eDevPar.RAWDATA, 1);
            InternalLogMsg("Switch OFF existing PWM TMC correction...");

            eNET.ChangeCorrection(LibENET.eCorrections.PWM_TMC, false);
            InternalLogMsg("Switch OFF existing friction correction, so we can get directly motor torque...");
            eNET.ChangeCorrection(LibENET.eCorrections.Friction, false);

            var cts = new CancellationTokenSource();

            int rheowinRetVal = 0;

            string fileOutputLoc = "";

            // RunJob runs on a thread-pool thread, so awaiting it leaves the calling thread free
            // while the job runs. Its return code lands in rheowinRetVal, and any nonzero value is
            // treated as a failed job.
            Task tJob = Task.Run(() => rheowinRetVal = Rheowin_Ops.RunJob(jobFile, fileOutputLoc, rtbLog, LogFile));
            await tJob;

            cts.Cancel();

            if (tJob.IsCanceled == true)
            {
                InternalLogMsg("Job canceled ended with cancellation !");
                return 1;
            }

            if (rheowinRetVal != 0)
            {
                SetNormalMode();
                return 1;
            }

            retVal = 0;

            InternalLogMsg("Job in file " + jobFile + " executed successfully. Results not evaluated yet !");

            // Move job runs to relevant tc subfolder
            if (MoveJobResult(jobFile, ResultFolder, rtbLog, LogFile, out destination) != 0)
            {
                SetNormalMode();
                return 1;
            }

            CSV_Data data;

            // CSV_Data parses the moved result file. Any parse exception ends the run as a failure
            // after normal mode is restored.
            try
            {
                data = new CSV_Data(destination);
            }
            catch (System.Exception ex)
            {
                InternalLogMsg("Error parsing Rheowin Data:" + ex.Message);
                SetNormalMode();
                return 1;
            }

            InternalLogMsg("Calib result file read from " + destination + " .");

            // Evaluate writes the table to the device. A nonzero result stops before anything is
            // sent to the DSP, and the motor is set back to normal mode.
            retVal = Evaluate(data, ucPlot);

            if (retVal != 0)
            {
                InternalLogMsg("Error during evaluation of calibration data !", eLogMsgColor.Error);
                SetNormalMode();
                return retVal;
            }

            await Task.Delay(50);

            InternalLogMsg("Sending PWM TMC Params from TIVA to DSP...");
            // This copies the table that Evaluate wrote into the DSP. The test job starts only
            // after a 500 ms pause.
            eNET.SendTIVA_PWM_TMC_Params_ToDSP();

            await Task.Delay(500);

            InternalLogMsg("Starting the test after calibration");
            // The test job runs with raw data mode 2 on MARS devices and mode 4 on all others.
            if (cfg.DevType == LibENET.eDevType.MARS)
            {
                eNET.SetDeviceParameter(LibENET.eDevPar.RAWDATA, 2);
            }
            else
            {
                eNET.SetDeviceParameter(LibENET.eDevPar.RAWDATA, 4);
            }

            InternalLogMsg("Switch ON existing PWM TMC correction...");
            // Both corrections are back on, so the test job measures torque with the new table
            // applied.
            eNET.ChangeCorrection(LibENET.eCorrections.PWM_TMC, true);
            InternalLogMsg("Switch ON existing friction correction...");
            eNET.ChangeCorrection(LibENET.eCorrections.Friction, true);

            InternalLogMsg("Running the job file:" + testFile);

            tJob = Task.Run(() => rheowinRetVal = Rheowin_Ops.RunJob(testFile, fileOutputLoc, rtbLog, LogFile));
            await tJob;

            // Move job runs to relevant tc subfolder
            if (rheowinRetVal != 0 || MoveJobResult(testFile, ResultFolder, rtbLog, LogFile, out destination) != 0)
            {
                SetNormalMode();
                return 1;
            }

            CSV_Data dataAfterCalib;
            try
            {
                dataAfterCalib = new CSV_Data(destination);
            }
            catch (System.Exception ex)
            {
                InternalLogMsg("Error parsing Rheowin Data:" + ex.Message);
                SetNormalMode();
                return 1;
            }

            InternalLogMsg("Test result file read from " + destination + " .");

            retVal = EvaluteAfterCalib(dataAfterCalib, ucPlot);

            if (retVal != 0)
            {
                InternalLogMsg("Error during evaluating TMC_PWM test results (after calibration test) !", eLogMsgColor.Error);
                SetNormalMode();
                return retVal;
            }

            InternalLogMsg("Saving PWM TMC params to DSP Flash...", eLogMsgColor.Event);
            // Flash is written only after the after-calibration check has passed; a failed check
            // returns above without saving.
            eNET.SaveDSP_ParamsToFlash();

            await Task.Delay(1000);

            // Leaves PWM-only mode. Friction correction has been on since before the test job.
            eNET.SendIsPWMOnly(false);

            eNET.ChangeCorrection(LibENET.eCorrections.PWM_TMC, true);

            return retVal;
        }

        /// <summary>
        /// Leaves PWM-only mode with PWM TMC and friction correction on, as a passed run ends.
        /// </summary>
        private void SetNormalMode()
        {
            eNET.SendIsPWMOnly(false);
            eNET.ChangeCorrection(LibENET.eCorrections.PWM_TMC, true);
            eNET.ChangeCorrection(LibENET.eCorrections.Friction, true);
        }

        /// <summary>
        /// Builds the correction table from calibration data, draws the raw and resampled curves,
        /// and writes the table to the device. Returns 0 on success, and 1 on low torque, a
        /// resampling result of 1, or a failed parameter write.
        /// </summary>
        private int Evaluate(CSV_Data data, UcGraph plot)
        {
            var retVal = 1;

            var measData = TCx_PWM_BitOffset.BuildMeasDataFromCSV(data);

            var aveTorque = measData.Average(s => s.Torque);
            // Largest deviation from the mean: torques of 90, 100 and 110 µNm give an average of
            // 100 and a maximum variation of 10.
            var maxTolerance = measData.Max(s => Math.Abs(s.Torque - aveTorque));
            var maxToleranceStr = maxTolerance.ToString("F1") + "µNm";

            InternalLogMsg("Average Torque in measurement:" + aveTorque.ToString("F1") + "µNm");

            // With an average torque below 75 µNm the calibration stops before any plotting or
            // writing.
            if (aveTorque < 75)
            {
                InternalLogMsg("Too little torque for calibration. Use a thicker probe or less gap.", eLogMsgColor.Error);
                return retVal;
            }

            // Centers the samples on zero, so 90, 100 and 110 become -10, 0 and 10. The plot and
            // the resampling both use these centered values.
            foreach (var item in measData)
            {
                item.Torque -= aveTorque;
            }

            plot.ChangeAxisName(eAxis.Left, "Torque in µNm");
            plot.ChangeAxisName(eAxis.Bottom, "Phi Abs (degree)");
            plot.RemoveSecondAxis();
            plot.AddLineSeries("Torque(µNm) vs Phi Abs(degree) - Max Torque:" + maxToleranceStr, eAxis.Left, true, OxyPlot.LineStyle.None, OxyPlot.MarkerType.Circle, 3);

            plot.AddDataList(measData.Select(s => s.PhiAbs).ToList(), measData.Select(s => s.Torque).ToList());

            // Assigning with = drops any earlier text; EvaluteAfterCalib appends to this caption
            // later.
            Annotation = "Date:" + cfg.TestStartTime.ToString("dd.MM.yyyy - HH.mm.ss") + " -- SN:" + cfg.SerialNo + Environment.NewLine;
            Annotation += "Average Motor Torque During Calib Job: " + aveTorque.ToString("F1") + "µNm" + Environment.NewLine;
            Annotation += "Max Torque Variation Before Correction: " + maxToleranceStr;
            InternalLogMsg("Max TMC Torque Variation Before Correction: " + maxToleranceStr);

            var pointList = new List<DataPoint>();
            // Resamples the centered points into pointList using FFT_Cnt. Only a return value of
            // exactly 1 aborts here.
            retVal = TCx_PWM_BitOffset.GetEquidistantDataPoints(measData, ref pointList, plot, FFT_Cnt, rtbLog, LogFile);
            if (retVal == 1)
            {
                InternalLogMsg("Point distribution is faulty in PWM_TMC_Calib, aborting...", eLogMsgColor.Error);
                return retVal;
            }

            var x = pointList.Select(s => s.X).ToList();
            var y = pointList.Select(s => s.Y).ToList();

            plot.AddLineSeries("PWM TMC Correction Curve", eAxis.Left, true, OxyPlot.LineStyle.Solid, OxyPlot.MarkerType.None, 5);
            plot.AddDataList(x, y);

            InternalLogMsg("Writing NORMALIZED Correction...");

            InternalLogMsg("TMC PAR 0:" + FFT_Cnt.ToString());
            InternalLogMsg("TMC PAR 1:" + 0.001.ToString());

            // Each resampled torque is divided by the average and scaled by 1000, so 5 µNm over an
            // average of 100 µNm gives 50. Values go to parameters 2 and up, because 0 and 1 hold
            // the count and the factor 0.001, the reciprocal of that 1000.
            for (int k = 0; k < y.Count; k++)
            {
                var val = (y[k] / aveTorque) * 1000;

                if (eNET.SetPWM_TMC_Param(k + 2, val) == false)
                {
                    InternalLogMsg("Error during setting TMC PWM Parameter No:" + k.ToString(), eLogMsgColor.Error);
                    return 1;
                }
                InternalLogMsg("TMC PAR " + (k + 2).ToString() + ":" + val.ToString());
            }

            // The non-short-circuit & sends both writes even if the first one fails. This pair is
            // written only after every table value was accepted.
            if ((eNET.SetPWM_TMC_Param(0, FFT_Cnt) & eNET.SetPWM_TMC_Param(1, 0.001)) == false)
            {
                InternalLogMsg("Error during setting TMC PWM Parameter 0 or 1", eLogMsgColor.Error);
                return 1;
            }

            plot.ShowLegend(true);
            plot.UpdateChart();

            retVal = 0;
            return retVal;
        }

        /// <summary>
        /// Checks the test job result. It centers the measured torque, takes the largest absolute
        /// value as the remaining variation, plots and saves the chart, and returns 0 only when
        /// that variation is below the configured tolerance.
        /// </summary>
        private int EvaluteAfterCalib(CSV_Data data, UcGraph plot)
        {
            var retVal = 1;

            // Torque and angle come from the first columns whose names contain these fragments;
            // the file must contain both.
            var m = data.data.FirstOrDefault(s => s.DataName.Contains("M in"));
            var phiData = data.data.FirstOrDefault(s => s.DataName.Contains("Phi-abs")).Data;
            // The conversion treats the angle as radians, so π becomes 180 degrees.
            var phiDeg = phiData.Select(s => s * 180 / Math.PI).ToList();

            plot.ChangeAxisName(eAxis.Left, m.DataName);
            plot.ChangeAxisName(eAxis.Bottom, "Phi Abs (degree)");

            var aveTorque = m.Data.Average();
            m.Data = m.Data.Select(s => s - aveTorque).ToList();

            var tempRes = new List<LibENET.BR_Data>();

            // The torque column is indexed by the angle count, so it must hold at least as many
            // values as the angle column.
            for (int i = 0; i < phiDeg.Count; i++)
            {
                float f = (float)m.Data[i];
                float p = (float)phiDeg[i];

                tempRes.Add(new LibENET.BR_Data() { fPhiAbs = p, fMoment = f });
            }

            // The remaining variation is the largest absolute centered torque, taken after the
            // values are converted to float in BR_Data.
            double maxDiff = tempRes.Max(s => Math.Abs(s.fMoment));

            var subName = "After PWM-TMC Correct. - Torque vs Phi Abs -- Max Torq:" + maxDiff.ToString("F1") + "µNm";

            plot.AddLineSeries(subName, eAxis.Left, true, OxyPlot.LineStyle.Solid, OxyPlot.MarkerType.None, 5);
            plot.AddDataList(phiDeg, m.Data);

            Annotation += Environment.NewLine + "Max Torque Variation After Correction: " + maxDiff.ToString("F2") + "µNm";

            // The caption is placed at x = 180 and 0.25 above the actual minimum of the plot's
            // Axes[1].
            var tempP = plot.plotMod.Axes[1].ActualMinimum + 0.25;

            var p1 = new DataPoint(180, tempP);

            plot.AddAnnotation(p1, Annotation);

            InternalLogMsg("Max TMC Torque Variation After Correction: " + maxDiff.ToString("F2") + "µNm");

            plot.UpdateChart();

            // The PNG is saved next to the result file under the same name, at 1200 by 800 pixels
            // and 96 dpi.
            var saveFileName = data.Filename.Replace(".txt", ".png");

            UcGraph.SaveAsImage(plot, saveFileName, 1200, 800, 96);

            var tol = cfg.GetOilCalibPWMTol();
            var resStr = "Max. Torque detected after calib is " + maxDiff.ToString("F1") + " µNm and tolerance is " + tol.ToString() + " µNm.";


            // Only a value strictly below the tolerance passes; a variation equal to it fails. A
            // failure also opens a modal message box that blocks until the operator closes it.
            if (maxDiff < tol)
            {
                retVal = 0;
                resStr = "Test PASSED -- " + resStr;
                InternalLogMsg(resStr, eLogMsgColor.TestPass);
            }
            else
            {
                resStr = "Test FAILED -- " + resStr;
                InternalLogMsg(resStr, eLogMsgColor.Error);
                System.Windows.MessageBox.Show(resStr, "TEST FAILED", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

            return retVal;
        }
    }
}
