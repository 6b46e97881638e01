/*
 * Runs a rheometer test that measures the 4th harmonic of torque over one revolution after
 * switching the PWM_TMC and PWM_BitOffset corrections. Start picks a job file and tolerances from
 * the device settings. RunTest then puts the drive into PWM-only mode, runs the job through
 * Rheowin_Ops, moves its result and hands the parsed CSV to EvaluteAfterCalib. The evaluation
 * sorts samples by absolute angle, averages torque into 256 equal angle bins and runs an FFT on
 * the bins. It passes only if half the peak-to-peak torque and the 4th harmonic amplitude both
 * stay below the tolerances. The tolerances are static, so the latest Start call sets them for
 * every instance.
 */
using LibENET;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TCx_PWM_BitOffset : TC_Base
    {
        private UcGraph ucPlot;
        private string ResultFolder;
        /// <summary>
        /// Number of equal angle bins and FFT points; 360/256 gives bins 1.40625 deg wide.
        /// </summary>
        private const int FFT_Cnt = 256;
        /// <summary>
        /// When true, GetEquidistantDataPoints also draws the binned torque on the plot; being
        /// static, it applies to all callers.
        /// </summary>
        private static bool isDrawReducedMeanTorque = false;
        private UcGraph ucPlotAMC_FFT;
        private TestConfig cfg;
        /// <summary>
        /// Text is appended on each evaluation and never cleared, so a second evaluation on the
        /// same instance adds its lines below the first.
        /// </summary>
        private string Annotation = "";
        /// <summary>
        /// Tolerances in µNm used by EvaluteAfterCalib; Start overwrites them with 13 and 5 for air
        /// devices or 100 and 80 for ball devices.
        /// </summary>
        private static double MaxAbsTorqueAftCor = 13;
        private static double Max4HarmAftCor = 5;

        public TCx_PWM_BitOffset(TestConfig config, RichTextBox log, ENET enet, string logFile, UcGraph plot)
        {
            eNET = enet;
            rtbLog = log;
            LogFile = logFile;
            testName = "PWM 4th Harmonic";
            testNo = "TCx";
            ucPlot = plot;
            ucPlotAMC_FFT = null;   // We do not have FFT plot for AMC voltage in this test
            cfg = config;
            // Result files are moved next to the log file; with no log file ResultFolder stays
            // null.
            if (logFile is not null)
            {
                ResultFolder = new FileInfo(logFile).DirectoryName;
            }
        }

        /// <summary>
        /// Returns 0 on pass or skip and 1 otherwise; a skipped run only logs and touches neither
        /// the drive nor the tolerances.
        /// </summary>
        public async Task<int> Start(bool isSkip)
        {
            int retVal = 1;
            await Task.Delay(1);

            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            StartTestLog();

            string filePath = @"Resources\";

            // Device types other than MARS and VTIQ leave the job file directly under Resources.
            switch (cfg.DevType)
            {
                case eDevType.MARS:
                    filePath += @"RheowinJobs\";
                    break;
                case eDevType.VTIQ:
                    filePath += @"RheowinJobs_VTIQ\";
                    break;
            }
            if (cfg.IsAirDevice)
            {
                filePath += "PWM4thHarmTest_AIR.rwj";

                MaxAbsTorqueAftCor = 13;
                Max4HarmAftCor = 5;
            }
            else
            {
                filePath += "PWM4thHarmTest_BALL.rwj";

                MaxAbsTorqueAftCor = 100;
                Max4HarmAftCor = 80;
            }

            // The relative path is resolved against the application base directory, so the job
            // files must lie beside the executable.
            string fileAbsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath);

            retVal = await RunTest(fileAbsPath);

            await Task.Delay(100);

            // After a failure the drive's diagnose counter is read, and a positive count is
            // reported as HMI resets.
            if (retVal != 0)
            {
                int diagVal = 0;
                InternalLogMsg("Diagnose:" + eNET.GetDiagnosePC(ref diagVal));
                if (diagVal > 0)
                {
                    InternalLogMsg("ERROR : HMI RESETS ARE DETECTED. CHECK HMI KABEL SHIELDING", eLogMsgColor.Error);
                }
            }
            return retVal;
        }

        private async Task<int> RunTest(string testFile = "")
        {
            int retVal = 1;
            await Task.Delay(1);

            // This return happens before any drive setting is changed; every later return restores
            // PWM-only mode and friction correction.
            if (!File.Exists(testFile))
            {
                InternalLogMsg($"Test File does not exist : {testFile}", eLogMsgColor.Error);
                return 1;
            }
            InternalLogMsg("Switching to PWM only mode and nullifying previous correction");
            eNET.SendIsPWMOnly(true);
            await Task.Delay(5);

            eNET.ChangeCorrection(eCorrections.PWM_TMC, true);
            await Task.Delay(5);

            eNET.ChangeCorrection(eCorrections.PWM_BitOffset, true);
            await Task.Delay(5);

            // Friction correction is switched off for the measurement and switched back on at each
            // exit after this point.
            eNET.ChangeCorrection(eCorrections.Friction, false);
            await Task.Delay(5);

            InternalLogMsg(" * Starting PWM 4th Harmonic Test *");

            CancellationTokenSource cancel = new();

            int rheowinRetVal = 0;
            string fileOutputLoc = "";

            // The blocking job runs on a thread pool thread, and the lambda writes its exit code
            // into rheowinRetVal.
            await Task.Run(() => rheowinRetVal = Rheowin_Ops.RunJob(testFile, fileOutputLoc, rtbLog, LogFile));

            string csvLoc = "";

            // Because || short-circuits, MoveJobResult runs only when the job returned 0; either
            // failure restores the drive settings and fails the test.
            if (rheowinRetVal != 0 || MoveJobResult(testFile, ResultFolder, rtbLog, LogFile, out csvLoc) != 0)
            {
                eNET.SendIsPWMOnly(false);
                await Task.Delay(5);

                eNET.ChangeCorrection(eCorrections.Friction, true);
                return 1;
            }

            // Exceptions while reading or evaluating the CSV are logged and count as a failure.
            try
            {
                CSV_Data result = new(csvLoc);

                InternalLogMsg("Test result file read from " + csvLoc + " .");

                retVal = EvaluteAfterCalib(result, ucPlot);
            }
            catch (Exception ex)
            {
                InternalLogMsg("Error parsing Rheowin Data:" + ex.Message);
                retVal = 1;
            }

            // PWM-only mode is left and SW correction re-enabled whatever the evaluation result
            // was, also when the result could not be read or evaluated.
            eNET.SendIsPWMOnly(false);
            await Task.Delay(5);

            eNET.ChangeCorrection(eCorrections.Friction, true);

            return retVal;
        }

        /// <summary>
        /// Reads the values left by the latest FFT_Ops.CreateFFT call, so it reports the 4th
        /// harmonic of whichever FFT ran last.
        /// </summary>
        private string Get4thHarmAnnot()
        {
            double amp = FFT_Ops.GetAmpOfHarm(4);
            double phase = FFT_Ops.GetPhaseOfHarm(4);

            return " Amplitude : " + amp.ToString("F2") + " µNm" + "   Phase: " + phase.ToString("F2") + " deg";
        }

        /// <summary>
        /// Returns 0 only when both tolerances hold; along the way it plots the raw samples, adds
        /// the FFT annotation and saves a PNG of the chart.
        /// </summary>
        private int EvaluteAfterCalib(CSV_Data data, UcGraph plot)
        {
            int retVal = 1;

            var measDatas = BuildMeasDataFromCSV(data);

            double maxAbsTorq = measDatas.Max(s => Math.Abs(s.Torque));

            string title = "After Correct. - Torque vs Phi Abs -- Max Torq:" + maxAbsTorq.ToString("F1");

            plot.AddLineSeries(title, eAxis.Left, true, LineStyle.None, MarkerType.Diamond, 2);

            plot.AddDataList(measDatas.Select(s => s.PhiAbs).ToList(), measDatas.Select(s => s.Torque).ToList());

            List<DataPoint> datForFFT = new();
            // If any bin is empty the evaluation stops with 1 before the FFT, annotation, image
            // and tolerance check.
            retVal = GetEquidistantDataPoints(measDatas, ref datForFFT, plot, FFT_Cnt, rtbLog, LogFile);
            if (retVal == 1)
            {
                return retVal;
            }

            // xVals takes the bin centre angles (X) and yVals the mean torques (Y), and they are
            // passed to CreateFFT in that order.
            List<double> xVals = datForFFT.Select(s => s.X).ToList();
            List<double> yVals = datForFFT.Select(s => s.Y).ToList();

            var harmonicsToChart = new List<int>();
            harmonicsToChart.Add(0); //DC
            harmonicsToChart.Add(4);

            FFT_Ops.CreateFFT(xVals, yVals, plot, ucPlotAMC_FFT, harmonicsToChart, FFT_Cnt);

            double amplitude = FFT_Ops.GetAmpOfHarm(4);
            double phase = FFT_Ops.GetPhaseOfHarm(4);

            Annotation += Environment.NewLine + "Max Torque After Correction: " + maxAbsTorq.ToString("F2") + "µNm";
            Annotation += Environment.NewLine + "After Correction - 4th Harmonic " + Get4thHarmAnnot();
            Annotation += Environment.NewLine + "Graph generated at: " + DateTime.Now.ToString("dd.MM.yyyy - HH:mm:ss");

            // The chart is updated before ActualMinimum is read so the axis range includes the new
            // series; the annotation sits at 180 deg, 0.2 above the bottom of axis index 1.
            plot.ClearAnnotations();
            plot.UpdateChart();
            double yAnnot = plot.plotMod.Axes[1].ActualMinimum + 0.2;

            plot.AddAnnotation(new DataPoint(180, yAnnot), Annotation);
            plot.UpdateChart();

            // Save Image
            string graphPath = data.Filename.Replace(".txt", ".png");
            UcGraph.SaveAsImage(plot, graphPath, 1200, 800);

            // Example: torque between -6 and 10 µNm gives (10 - (-6)) / 2 = 8, below the air
            // tolerance of 13.
            double halfMaxMinTorq = (measDatas.Max(s => s.Torque) - measDatas.Min(s => s.Torque)) / 2;

            string msg = "Peak to Peak Torque/2 detected after calib is " + halfMaxMinTorq.ToString() + " µNm" + " and tolerance is " + MaxAbsTorqueAftCor.ToString() + " µNm.";
            msg += Environment.NewLine + "Max. 4th Harmonic Torque detected after calib is " + amplitude.ToString("F2");
            msg += " µNm" + " and tolerance is " + Max4HarmAftCor.ToString("F2") + " µNm.";


            InternalLogMsg(msg);


            // Both limits are strict, so an amplitude of exactly 5 µNm fails an air device.
            if (halfMaxMinTorq < MaxAbsTorqueAftCor && amplitude < Max4HarmAftCor)
            {
                msg = "Test PASSED -- " + msg;

                retVal = 0;
            }
            else
            {
                retVal = 1;

                msg = "PWM Bit Offset Test FAILED -- " + msg;
            }

            InternalLogMsg(msg);

            return retVal;
        }

        /// <summary>
        /// Pairs samples by index across the named channels and returns them sorted by absolute
        /// angle in degrees.
        /// </summary>
        public static List<MeasRheoData> BuildMeasDataFromCSV(CSV_Data data)
        {
            var torqData = data.data.FirstOrDefault(s => s.DataName.Contains("M in"));
            // Phi-abs is converted from radians to degrees, for example π becomes 180.
            var phiAbsData = data.data.FirstOrDefault(s => s.DataName.Contains("Phi-abs")).Data.Select(s => s * 180 / Math.PI).ToList();
            var omegaData = data.data.FirstOrDefault(s => s.DataName.Contains("Omega in"));
            var omegaAve = omegaData.Data.Average();
            // Only the deviation of omega from its mean is kept, for example 1.0, 1.2, 0.8 become
            // 0, 0.2, -0.2.
            var omegaACData = omegaData.Data.Select(s => s - omegaAve).ToList();
            // The AMC and temperature channels are optional and are copied only when found; the
            // other three are used without a null check.
            var amcData = data.data.FirstOrDefault(s => s.DataName.Contains("ValueDev01"));
            var tempData = data.data.FirstOrDefault(s => s.DataName.Contains("T in"));

            Console.WriteLine("Reducing " + torqData.Data.Count.ToString() + " data points to " + FFT_Cnt.ToString() + " data points for FFT");

            List<MeasRheoData> measDatas = new List<MeasRheoData>();
            // The torque channel's length drives the loop, so the other channels need at least as
            // many samples.
            for (int i = 0; i < torqData.Data.Count; i++)
            {
                MeasRheoData newData = new MeasRheoData(phiAbsData[i], torqData.Data[i], omegaACData[i]);
                if (amcData is not null)
                {
                    newData.HeatEff = amcData.Data[i];
                }
                if (tempData is not null)
                {
                    newData.Temp = tempData.Data[i];
                }

                measDatas.Add(newData);
            }
            measDatas = measDatas.OrderBy(s => s.PhiAbs).ToList();

            return measDatas;
        }

        /// <summary>
        /// Averages torque per bin into datForFFT, which is replaced first; returns 0 when all
        /// FFT_Point_Cnt bins hold samples and 1 at the first empty one, leaving datForFFT partly
        /// filled.
        /// </summary>
        public static int GetEquidistantDataPoints(List<MeasRheoData> measDatas, ref List<DataPoint> datForFFT, UcGraph plot, int FFT_Point_Cnt, RichTextBox rtb, string logFile)
        {
            int retVal = 1;
            datForFFT = new List<DataPoint>();

            Console.WriteLine("Data Point Count :" + measDatas.Count.ToString());

            Console.WriteLine("Max Angle:" + measDatas.Max(s => s.PhiAbs));

            Console.WriteLine("Min Angle:" + measDatas.Min(s => s.PhiAbs));

            InternalLogMsg(rtb, "Angle (deg);Torque (µNm);Indice Cnt;", logFile);

            for (int i = 0; i < FFT_Point_Cnt; i++)
            {
                // Example with 256 bins: bin 0 spans 0 to 1.40625 deg and is centred at 0.703125.
                double MinAngle = i * 360.0 / FFT_Point_Cnt;
                double MaxAngle = (i + 1) * 360.0 / FFT_Point_Cnt;

                // Bounds are exclusive, so a sample lying exactly on a bin edge, at 0 or at 360,
                // falls in no bin, and angles outside 0 to 360 are ignored.
                var indiceList = measDatas.FindIndices(s => s.PhiAbs > MinAngle && s.PhiAbs < MaxAngle).ToList();

                double meanAngle = (1.0 / 2.0 * (MinAngle + MaxAngle));

                double meanTorque = 0.0;
                for (int ii = 0; ii < indiceList.Count(); ii++)
                {
                    meanTorque += measDatas[indiceList[ii]].Torque;
                }
                // An empty bin also opens a message box, which blocks until the user closes it.
                if (indiceList.Count() == 0)
                {
                    string msg = "One of torque values dont exist ! " + "At point where Phi Abs:" + MinAngle.ToString();
                    InternalLogMsg(rtb, msg, logFile);
                    MessageBox.Show(msg + Environment.NewLine + "Please try again !");
                    return retVal;
                }
                meanTorque = meanTorque / indiceList.Count();

                datForFFT.Add(new DataPoint(meanAngle, meanTorque));

                // One log row per bin gives centre angle, mean torque and sample count, semicolon
                // separated in fixed-width columns.
                string curMsg = datForFFT[i].X.ToString("F4").PadLeft(11) + ";";
                curMsg += datForFFT[i].Y.ToString("F2").PadLeft(12) + ";";
                curMsg += indiceList.Count().ToString().PadLeft(10);
                InternalLogMsg(rtb, curMsg, logFile);
                Console.WriteLine(curMsg);
            }
            retVal = 0;

            var xs = datForFFT.Select(s => s.X).ToList();
            var ys = datForFFT.Select(s => s.Y).ToList();

            if (isDrawReducedMeanTorque)
            {
                plot.AddLineSeries("Reduced Mean Torque Data For FFT", eAxis.Left, true, LineStyle.Solid, MarkerType.None, 5);
                plot.AddDataList(xs, ys);
            }

            return retVal;
        }

        /// <summary>
        /// Bins the AC part of omega the same way as the torque, plots the bin means, runs an FFT
        /// on them and logs the 4th harmonic phase.
        /// </summary>
        private void GetOmegaFFT(List<MeasRheoData> measDatas, UcGraph plot)
        {
            int FFT_Point_Cnt = 256;

            List<DataPoint> datForFFT = new();

            for (int i = 0; i < FFT_Point_Cnt; i++)
            {
                double MinAngle = i * 360.0 / FFT_Point_Cnt;
                double MaxAngle = (i + 1) * 360.0 / FFT_Point_Cnt;

                var indiceList = measDatas.FindIndices(s => s.PhiAbs > MinAngle && s.PhiAbs < MaxAngle).ToList();

                double meanAngle = 1.0 / 2.0 * (MinAngle + MaxAngle);

                double meanOmega = 0.0;
                for (int ii = 0; ii < indiceList.Count(); ii++)
                {
                    meanOmega += measDatas[indiceList[ii]].Omega;
                }

                meanOmega = meanOmega / indiceList.Count();

                datForFFT.Add(new DataPoint(meanAngle, meanOmega));

                Console.WriteLine("For Angle:" + datForFFT[i].X.ToString() + "   Omega:" + datForFFT[i].Y.ToString() + $" with Indice Count:{indiceList.Count}");
            }


            plot.AddLineSeries("Reduced Mean Omega Data For FFT", eAxis.Left, true, LineStyle.Solid, MarkerType.None, 5);

            var xs = datForFFT.Select(s => s.X).ToList();
            var ys = datForFFT.Select(s => s.Y).ToList();

            plot.AddDataList(xs, ys);

            var harmonicsToChart = new List<int>();
            harmonicsToChart.Add(0); //DC
            harmonicsToChart.Add(4);

            // ucPlotAMC_FFT is passed as set by the constructor, which is null.
            FFT_Ops.CreateFFT(xs, ys, plot, ucPlotAMC_FFT, harmonicsToChart, FFT_Point_Cnt);

            double amplitude = FFT_Ops.GetAmpOfHarm(4);
            double phase = FFT_Ops.GetPhaseOfHarm(4);

            InternalLogMsg("Omega FFT 4th Harmonic Phase:" + phase.ToString());
        }
    }
}
