/*
 * Runs the AMC calibration for air-bearing devices and checks the result. Start picks a CC25 or
 * P35 pair of Rheowin job files from the MARS sensor name, and RunTest runs them in order. RunTest
 * first measures torque with AMC correction off, then Evaluate turns that torque-versus-angle
 * curve into normalized AMC parameters. Those parameters go from TIVA to the DSP, and a second job
 * runs with AMC on. EvaluateAfterCalib checks that job's leftover torque ripple against Tol, and
 * only a pass leads to saving the parameters to DSP flash. The shared Annotation text is built in
 * Evaluate and completed in EvaluateAfterCalib, so the two must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using OxyPlot;
using OxyPlot.Series;
using System.IO;
using LibENET;
using OxyPlot.Annotations;
using System.Windows.Media.Media3D;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using static Lib_IQ_EoL.TC_Base;
using System.Security.Cryptography;
using System.Drawing;

using WPFCheckBox = System.Windows.Controls.CheckBox;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TC21_AMC_Calib : TC_Base
    {
        UcGraph ucPlot;
        UcGraph ucPlotAMC_FFT;
        TestConfig cfg;
        /// <summary>
        /// Limit in µNm on the largest remaining deviation from the mean torque. The check is
        /// strict, so 4.9 passes and 5.0 fails.
        /// </summary>
        double Tol = 5.0; // If maximum torque after correct is above this value test fails..
        string ResultFolder;
        string destination = "";
        string Annotation = "";
        /// <summary>
        /// Number of equidistant points the measured curve is resampled to. It is also written as
        /// AMC parameter 0.
        /// </summary>
        int FFT_Cnt = 512; 
        public TC21_AMC_Calib(TestConfig config, System.Windows.Controls.RichTextBox log, ENET enet, string logFile, UcGraph plot, UcGraph plotAMC_FFT)
        {
            eNET = enet;
            rtbLog = log;
            LogFile = logFile;
            testName = "AMC_Calib";
            testNo = "TC21";
            ucPlot = plot;
            ResultFolder = new FileInfo(logFile).DirectoryName;
            ucPlotAMC_FFT = plotAMC_FFT;
            cfg = config;
        }

        /// <summary>
        /// Returns 0 on success, on skip or for ball devices, and 1 or the evaluation's code on
        /// failure. Ball devices are only logged and pass without any measurement.
        /// </summary>
        public async Task<int> Start(bool isSkip, bool isAirDevice)
        {
            int retVal = 0;
            await Task.Delay(1);
            if (isSkip) { LogSkipMsg(); return 0; }
            StartTestLog();
            string JobFileFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources\\RheowinJobs_Service");
            if (isAirDevice)
            {
                string job_file = Path.Combine(JobFileFolder, "AMC_Calib_CC25.rwj");
                string test_file = Path.Combine(JobFileFolder, "AMC_Test_CC25.rwj");
                // The P35 job pair replaces the CC25 default only when the MARS sensor name
                // contains "P35".
                if (eNET.GetSensData(eDevType.MARS).szName.Contains("P35"))
                {
                    job_file = Path.Combine(JobFileFolder, "AMC_Calib_P35.rwj");
                    test_file = Path.Combine(JobFileFolder, "AMC_Test_P35.rwj");
                }
                retVal = await RunTest(job_file, test_file);
            }
            else
            {
                InternalLogMsg("Test skipped for BALL device !");
                retVal = 0;
            }
            await Task.Delay(100);
            return retVal;
        }

        /// <summary>
        /// Each failure after AMC is switched off switches it back on before returning, so the
        /// motor is not left uncorrected. Once AMC is on again for the second job, later failures
        /// return without changing corrections.
        /// </summary>
        private async Task<int> RunTest(string jobFile = "", string testFile = "")
        {
            int retVal = 1;
            await Task.Delay(1);
            if (!File.Exists(jobFile))
            {
                InternalLogMsg("Job File does not exist : " + jobFile, eLogMsgColor.Error);
                return 1;
            }
            if (!File.Exists(testFile))
            {
                InternalLogMsg("Test File does not exist : " + testFile, eLogMsgColor.Error);
                return 1;
            }
            InternalLogMsg(" * Starting AMC Correction *");
            InternalLogMsg("Switching to Mixed mode...");
            // The calibration measurement needs raw torque without AMC, while friction and TMC
            // correction stay on. The AMC parameters are therefore derived from the ripple that
            // remains after the other two corrections.
            eNET.SendIsPWMOnly(false);
            eNET.SetDeviceParameter(eDevPar.RAWDATA, 1);
            InternalLogMsg("Switch OFF existing AMC correction...");
            eNET.ChangeCorrection(eCorrections.AMC, false);
            eNET.ChangeCorrection(eCorrections.Friction, true);
            eNET.ChangeCorrection(eCorrections.TMC, true);

            CancellationTokenSource cancel_token_source = new CancellationTokenSource();
            CancellationToken token = cancel_token_source.Token;
            int rheowinRetVal = 0;
            string fileOutputLoc = "";
            // The blocking Rheowin job runs on the thread pool so the awaiting UI thread stays
            // responsive. Its exit code comes back through the captured rheowinRetVal.
            var tJob = Task.Run(() => rheowinRetVal = Rheowin_Ops.RunJob(jobFile, fileOutputLoc, rtbLog, LogFile), token);
            await tJob;
            cancel_token_source.Cancel();

            if (tJob.IsCanceled) { InternalLogMsg("Job canceled ended with cancellation !"); return 1; }
            else if (rheowinRetVal != 0) { eNET.ChangeCorrection(eCorrections.AMC, true); return 1; }
            else
            {
                retVal = 0;
                InternalLogMsg("Job in file " + jobFile + " executed successfully. Results not evaluated yet !");
            }

            // MoveJobResult sets the destination field to the moved result file, which is then
            // parsed as CSV.
            if (TC_Base.MoveJobResult(jobFile, ResultFolder, rtbLog, LogFile, out destination) != 0) { eNET.ChangeCorrection(eCorrections.AMC, true); return 1; }
            CSV_Data data;

            try
            {
                data = new CSV_Data(destination);
            }
            catch (Exception e)
            {
                InternalLogMsg("Error parsing Rheowin Data:" + e.Message);
                eNET.ChangeCorrection(eCorrections.AMC, true);
                return 1;
            }

            InternalLogMsg("Calib result file read from " + destination + " .");
            retVal = Evaluate(data, ucPlot);
            if (retVal != 0)
            {
                InternalLogMsg("Error during evaluation of calibration data !", eLogMsgColor.Error);
                eNET.ChangeCorrection(eCorrections.AMC, true);
                return retVal;
            }
            await Task.Delay(50);
            InternalLogMsg("Sending AMC Params from TIVA to DSP...");
            // The new parameters must reach the DSP before AMC is switched on for the verification
            // job. The 500 ms delay gives the transfer time before the following commands.
            eNET.SendTIVA_AMC_Params_ToDSP();
            await Task.Delay(500);
            InternalLogMsg("Starting the test after calibration");
            // The verification job uses a different raw-data setting for MARS (2) than for other
            // device types (4).
            if(cfg.DevType == eDevType.MARS) { eNET.SetDeviceParameter(eDevPar.RAWDATA, 2); }
            else { eNET.SetDeviceParameter(eDevPar.RAWDATA, 4); }
            InternalLogMsg("Switch ON AMC correction...");
            eNET.ChangeCorrection(eCorrections.AMC, true);
            InternalLogMsg("Switch ON friction correction...");
            eNET.ChangeCorrection(eCorrections.Friction, true);
            InternalLogMsg("Switch ON TMC correction...");
            eNET.ChangeCorrection(eCorrections.TMC, true);

            InternalLogMsg("Running the job file:" + testFile);
            tJob = Task.Run(() => rheowinRetVal = Rheowin_Ops.RunJob(testFile, fileOutputLoc, rtbLog, LogFile), token);
            await (tJob);

            // The short-circuit means MoveJobResult runs only when the job returned 0. Its call
            // overwrites destination with the verification result file.
            if (rheowinRetVal != 0 || TC_Base.MoveJobResult(testFile, ResultFolder, rtbLog, LogFile, out destination) != 0) { return 1; }
            CSV_Data data_new;
            try
            {
                data_new = new CSV_Data(destination);
            }
            catch (Exception e)
            {
                InternalLogMsg("Error parsing Rheowin Data:" + e.Message);
                return 1;
            }
            InternalLogMsg("Test result file read from " + destination + " .");
            retVal = EvaluateAfterCalib(data_new, ucPlot);
            if (retVal != 0)
            {
                InternalLogMsg("Error during evaluating AMC test results (after calibration test) !", eLogMsgColor.Error);
                return retVal;
            }

            InternalLogMsg("Saving AMC params to DSP Flash...", eLogMsgColor.Event);
            // Flash is written only after the verification passes, so failed parameters stay only
            // in volatile DSP memory.
            eNET.SaveDSP_ParamsToFlash();

            await Task.Delay(1000);

            #region reset motor to normal state
            eNET.SendIsPWMOnly(false);
            eNET.ChangeCorrection(eCorrections.AMC, true);
            #endregion

            return retVal;
        }

        /// <summary>
        /// Returns 0 after all AMC parameters are written, or 1 if the data is out of range,
        /// resampling fails or the device rejects a parameter.
        /// </summary>
        private int Evaluate(CSV_Data data, UcGraph plot)
        {
            int retVal = 1;
            List<MeasRheoData> rheoData = TCx_PWM_BitOffset.BuildMeasDataFromCSV(data);

            double aveTorque = rheoData.Average(s => s.Torque);
            // maxTorque is the largest absolute deviation from the mean, not the raw maximum. For
            // example, torques 250, 300 and 350 give a mean of 300 and a maxTorque of 50.
            double maxTorque = rheoData.Max(s => Math.Abs(s.Torque - aveTorque));
            string maxTorqueStr = maxTorque.ToString("F1") + "µNm";
            InternalLogMsg("Average Torque in measurement:" + aveTorque.ToString("F1") + "µNm");

            // The mean must be at least 100 µNm and the peak deviation at most 420 µNm, or
            // calibration is refused with advice to adjust the temperature.
            if (aveTorque < 100.0)
            {
                InternalLogMsg("Too little torque for calibration, probe is not viscous enough. Decrease the temperature a bit and try again.", eLogMsgColor.Error);
                return retVal;
            }
            if (maxTorque > 420.0)
            {
                InternalLogMsg("Too high torque for calibration, probe is too viscous. Increase the temperature a bit and try again.", eLogMsgColor.Error);
                return retVal;
            }

            // The mean is subtracted in place, so the later plot and resampling both see only the
            // ripple around zero.
            foreach (var s in rheoData) { s.Torque = s.Torque - aveTorque; }
            string plotTitle = "Torque(µNm) vs Phi Abs(degree) - Max Torque:" + maxTorqueStr;

            plot.ChangeAxisName(eAxis.Left, "Torque in µNm");
            plot.ChangeAxisName(eAxis.Bottom, "Phi Abs (degree)");
            plot.RemoveSecondAxis();
            plot.AddLineSeries(plotTitle, eAxis.Left, true, OxyPlot.LineStyle.None, MarkerType.Circle, 3);
            plot.AddDataList(rheoData.Select(s => s.PhiAbs).ToList(), rheoData.Select(s => s.Torque).ToList());

            Annotation = "Date:" + cfg.TestStartTime.ToString("dd.MM.yyyy - HH.mm.ss") + " -- SN:" + cfg.SerialNo + System.Environment.NewLine;
            Annotation += "Average Motor Torque During Calib Job: " + aveTorque.ToString("F1") + "µNm" + System.Environment.NewLine;
            Annotation += "Max Torque Variation Before Correction: " + maxTorqueStr;
            InternalLogMsg("Max AMC Torque Variation Before Correction: " + maxTorqueStr);

            List<OxyPlot.DataPoint> dataPoints = new List<OxyPlot.DataPoint>();                
            // Resamples the ripple to FFT_Cnt evenly spaced points and fills dataPoints. A return
            // of 1 means the spacing failed.
            retVal = TCx_PWM_BitOffset.GetEquidistantDataPoints(rheoData, ref dataPoints , plot, FFT_Cnt, rtbLog, LogFile);
            if(retVal == 1) 
            { InternalLogMsg("Point distribution is faulty in AMC_Calib, aborting...", eLogMsgColor.Error); return retVal; }
            var corrPhiAbs = dataPoints.Select(s => s.X).ToList();
            var corrTorque = dataPoints.Select(s => s.Y).ToList();
            plot.AddLineSeries("AMC Correction Curve", eAxis.Left, true, OxyPlot.LineStyle.Solid, MarkerType.None, 5);
            plot.AddDataList(corrPhiAbs.ToList(), corrTorque.ToList());

            InternalLogMsg("Writing NORMALIZED Correction...");
            InternalLogMsg("AMC PAR 0:" + FFT_Cnt.ToString());
            InternalLogMsg("AMC PAR 1:" + (0.001).ToString());
            for (int i = 0; i < corrTorque.Count; i++)
            {
                double tempVal = 0;
                // Each correction value is made relative to the mean torque and scaled by 1000.
                // For example, a deviation of 15 µNm with a mean of 300 µNm gives 50.
                tempVal = corrTorque[i] / aveTorque * 1000;
                // Curve values are stored from index 2 onward, because indices 0 and 1 hold the
                // point count and 0.001.
                if (!eNET.SetAMC_Param(i + 2, tempVal))
                { InternalLogMsg("Error during setting AMC Parameter No:" + i.ToString(), eLogMsgColor.Error); return 1; }
                InternalLogMsg("AMC PAR " + (i+2).ToString() + ":" + (tempVal).ToString());
            }
            // The non-short-circuit & writes both header parameters even if the first write fails.
            // Either failure still aborts.
            if (!(eNET.SetAMC_Param(0, FFT_Cnt) & eNET.SetAMC_Param(1, 0.001)))
            { InternalLogMsg("Error during setting AMC Parameter 0 or 1", eLogMsgColor.Error); return 1; }
            plot.ShowLegend(true);
            plot.UpdateChart();
            retVal = 0;
            return retVal;
        }

        /// <summary>
        /// Returns 0 only if the remaining ripple stays below Tol. It also saves the plot as a PNG
        /// next to the result file.
        /// </summary>
        private int EvaluateAfterCalib(CSV_Data data, UcGraph plot)
        {
            int retVal = 1;
            // Columns are found by name substring. If either column is missing, FirstOrDefault
            // gives null and the following member access throws.
            CSVD yAxisData = data.data.FirstOrDefault(s => s.DataName.Contains("M in"));
            // The angle column is in radians and is converted to degrees, so π/2 becomes 90.
            List<double> xAxisData = data.data.FirstOrDefault(s => s.DataName.Contains("Phi-abs")).Data.Select(s => s * 180 / Math.PI).ToList();

            plot.ChangeAxisName(eAxis.Left, yAxisData.DataName);
            plot.ChangeAxisName(eAxis.Bottom, "Phi Abs (degree)");

            double aveTorque = yAxisData.Data.Average();
            yAxisData.Data = yAxisData.Data.Select(s => s - aveTorque).ToList();

            List<LibENET.BR_Data> torquePhiAbsData = new List<LibENET.BR_Data>();
            // The loop walks the angle column and indexes the torque column at the same positions,
            // so both columns are expected to be the same length or the torque column longer.
            for (int i = 0; i < xAxisData.Count; i++)
            {
                float yVal = (float)yAxisData.Data[i];
                float xVal = (float)xAxisData[i];
                torquePhiAbsData.Add(new LibENET.BR_Data() { fPhiAbs = xVal, fMoment = yVal });
            }
            // Because the mean was removed above, this is again the peak deviation from the mean.
            double maxTorque = torquePhiAbsData.Max(s => Math.Abs(s.fMoment));
            
            string plotTitle = "After AMC Correct. - Torque vs Phi Abs -- Max Torq:" + maxTorque.ToString("F1") + "µNm";

            plot.AddLineSeries(plotTitle, eAxis.Left, true, OxyPlot.LineStyle.Solid, MarkerType.None, 5);
            plot.AddDataList(xAxisData, yAxisData.Data);

            Annotation += System.Environment.NewLine + "Max Torque Variation After Correction: " + maxTorque.ToString("F2") + "µNm";
            // The annotation is placed at 180° on the x axis, 0.25 above the current minimum of
            // the plot model's second axis.
            var tempAxis = plot.plotMod.Axes[1].ActualMinimum + 0.25;
            plot.AddAnnotation(new DataPoint(180, tempAxis), Annotation);
            InternalLogMsg("Max AMC Torque Variation After Correction: " + maxTorque.ToString("F2") + "µNm");
            plot.UpdateChart();

            string pngFilePath = data.Filename.Replace(".txt", ".png");
            UcGraph.SaveAsImage(plot, pngFilePath, 1200, 800, 96);

            string plotStr = "Max. Torque detected after calib is " + maxTorque.ToString("F1") + " µNm and tolerance is " + Tol.ToString() + " µNm.";
            if (maxTorque < Tol)
            {
                retVal = 0;
                plotStr = "Test PASSED -- " + plotStr;
                InternalLogMsg(plotStr, eLogMsgColor.TestPass);
            }
            else 
            {
                plotStr = "Test FAILED -- " + plotStr;
                InternalLogMsg(plotStr, eLogMsgColor.Error);
                // The modal message box blocks this method until the operator confirms it.
                MessageBox.Show(plotStr, "TEST FAILED", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return retVal;
        }

        
    }
}
