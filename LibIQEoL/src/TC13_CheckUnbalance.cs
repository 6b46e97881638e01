/*
 * Runs an unbalance check that spins the motor up to 500, 1000 and 1500 rpm in turn and records
 * angle, torque and speed at each speed. Start drives the sequence: it ramps and settles each
 * speed, then calls CollectData and ChartAndGetFFT, which share listRotData, so CollectData must
 * fill the list before ChartAndGetFFT reads it. The samples go to a timestamped text file beside
 * the main log, and each speed is plotted as torque against angle. Each speed is checked against
 * the unbalance and mean-torque limits. Whether the run passes, fails or throws, the motor is then
 * ramped down, monitoring is closed and the plot is saved as a PNG.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

using LibENET;

using MathNet.Numerics;

using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;

using Color = System.Drawing.Color;

namespace Lib_IQ_EoL
{
    public class TC13_CheckUnbalance : TC_Base
    {
        TestConfig cfg;
        TC13_Params pars;
        UcGraph plot;

        /// <summary>
        /// Filled in the constructor with i * 500 for i = 1..3, giving 500, 1000 and 1500 rpm;
        /// Start runs them in list order.
        /// </summary>
        public List<double> listTestSpeedsRPM = new List<double>();
        /// <summary>
        /// Cleared and refilled by CollectData for each speed, then re-sorted by angle in
        /// ChartAndGetFFT.
        /// </summary>
        public List<BR_Data> listRotData = new List<BR_Data>();

        /// <summary>
        /// Set in Start before any CollectData call, which appends to this path; its name with
        /// ".png" replacing ".txt" also names the saved plot.
        /// </summary>
        string UnbalanceLog = "";
        public TC13_CheckUnbalance(TestConfig config, RichTextBox log, ENET enet, string logFile, UcGraph PlotUnbal)
        {
            eNET = enet;
            rtbLog = log;
            cfg = config;
            pars = config.tc13;
            LogFile = logFile;
            testName = "Check Unbalance";
            testNo = "TC13";

            for(int i = 1; i < 4; i++)
            {
                listTestSpeedsRPM.Add(i * 500);
            }
            
            cfg = config;
            plot = PlotUnbal;
        }
        public async Task<int> Start(bool isSkip)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            int retVal = 0;
            
            StartTestLog();

            eNET.SetDeviceParameter(32, 1.0);

            plot.ClearGraph();

            InternalLogMsg("WARNING: Motor will turn with high speed. Do not touch the motor before the test ends!", eLogMsgColor.Indigo);
            // Raw data is set to 1 for the test and set back after the slow-down to 2 for MARS
            // devices and to 4 for other devices.
            eNET.SetDeviceParameter(eDevPar.RAWDATA, 1);
            await Task.Delay(20);
            eNET.ChangeCorrection(eCorrections.Friction, true);
            await Task.Delay(20);

            string Annotation = null;
            string DateStr = DateTime.Now.ToString("yyyy_MM_dd-HH_mm_ss");

            int WaitTime = 3000;

            try
            {
                // The data file sits in the same directory as LogFile and carries the run
                // timestamp, so each run writes a new file.
                UnbalanceLog = Path.Combine(Directory.GetParent(LogFile).FullName, "Unbalance_Data_" + DateStr + ".txt");
                File.WriteAllText(UnbalanceLog, "Unbalance Test Data:" + Environment.NewLine);
                File.AppendAllText(UnbalanceLog, "Originally a part of Log File : " + LogFile + Environment.NewLine);

                InternalLogMsg("Opening monitor mode...");
                eNET.OpenMonitor();

                InternalLogMsg("Waiting " + (WaitTime / 1000.0).ToString() + " seconds");
                await Task.Delay(WaitTime);

                int DivisionCount = 10;

                for (int i = 0; i < listTestSpeedsRPM.Count; i++)
                {
                    eNET.RotationInit();
                    InternalLogMsg("Accelerating the motor stepwise...");
                    double TrgSpd = listTestSpeedsRPM[i];
                    double fPreSpeed = 0;
                    if (i != 0)
                    {
                        fPreSpeed = listTestSpeedsRPM[i - 1];
                    }

                    // Ten equal steps from the previous speed, one second apart; for the second
                    // speed, (1000 - 500) / 10 = 50 gives targets 550, 600 ... 1000.
                    double SpdInc = (TrgSpd - fPreSpeed) / DivisionCount;

                    for (int Steps = 1; Steps <= DivisionCount; Steps++)
                    {
                        double Target = fPreSpeed + Steps * SpdInc;
                        eNET.SetCrModeRPM(Target);
                        await Task.Delay(1000);
                    }

                    InternalLogMsg("Setting the motor to turn with " + listTestSpeedsRPM[i].ToString() + " rpm");
                    eNET.SetCrModeRPM(listTestSpeedsRPM[i]);

                    int SettleTimeSec = 3;
                    InternalLogMsg("Waiting " + SettleTimeSec.ToString() + " seconds after setting new speed..");
                    await Task.Delay(SettleTimeSec * 1000);

                    // 400 samples with a 10 ms pause after each; the log message computes 400 * 2
                    // * 10 / 1000 = 8 seconds.
                    await CollectData(400);
                    List<double> fftMags = ChartAndGetFFT("Torque with " + listTestSpeedsRPM[i].ToString() + " rpm", i);
                    // Spread between the largest and smallest magnitude returned for this speed;
                    // an empty list makes Max throw, which the catch turns into a failed test.
                    double fBiggestLine = fftMags.Max() - fftMags.Min();

                    Annotation = Annotation + "Speed: " + listTestSpeedsRPM[i].ToString().PadLeft(4) + " RPM --- ";
                    Annotation = Annotation + "Unbalance Ampl. : " + fBiggestLine.ToString("F0").PadLeft(3) + " µNm --- ";

                    // Torque is scaled by 1e6 to µNm. The sort done by ChartAndGetFFT does not
                    // change the mean, max or min.
                    double avgTorque = listRotData.Select(s => s.fMoment*1e6).ToList().Average();
                    Annotation = Annotation + "Mean Trq : " + avgTorque.ToString("F0").PadLeft(4) + " µNm --- ";

                    double maxTorque = listRotData.Select(s => s.fMoment * 1e6).ToList().Max();
                    double minTorque = listRotData.Select(s => s.fMoment * 1e6).ToList().Min();
                    Annotation = Annotation + "Peak to Peak Trq : " + (maxTorque - minTorque).ToString("F0").PadLeft(4) + " µNm";
                    Annotation = Annotation + Environment.NewLine;


                    // Either failed check sets the result to 1 and leaves the loop, so higher
                    // speeds are skipped, but the annotation, slow-down and image save still run.
                    // The mean-torque bounds are +pars.MeanTorque and -pars.MeanTorque.
                    if (!CompareVal(fBiggestLine, pars.MaxUnbalTorque, 1, "Unbalance Amplitude (µNm)", "F3", true)) { retVal = 1; break; }
                    if (!CompareVal(avgTorque, pars.MeanTorque, -pars.MeanTorque, "Mean Torque (µNm)", "F3", true)) { retVal = 1; break; }
                }

                Annotation = Annotation + "Graph generated at: " + DateStr;
                Annotation = Annotation + " SN: " + eNET.GetDeviceSerNo();

                plot.UpdateChart();

                // Read after UpdateChart so the axis range reflects the plotted data; the text is
                // placed at 180 degrees, 0.2 above the bottom of the axis.
                double annY = plot.plotMod.Axes[1].ActualMinimum + 0.2;
                double annX = 180;              

                plot.AddAnnotation(new DataPoint(annX, annY), Annotation);
                plot.UpdateChart();
            }
            catch (Exception ex)
            {
                // An exception fails the test, and the slow-down below still runs.
                this.InternalLogMsg("Exception during unbalance test:" + ex.Message);
                retVal = 1;
            }

            this.InternalLogMsg("Slowing down ...");
            // Converts the measured angular speed from rad/s to rpm by * 30 / π, so 157.08 rad/s
            // becomes 1500 rpm.
            float CrntSpd = (float)(eNET.GetBrData(cfg.DevType).fOmega * 30 / Math.PI);

            double StepSize = CrntSpd / 10;
            int DividingCount = 0;

            // Targets are CrntSpd - StepSize * k for k = 0..9, so from 1500 rpm the targets are
            // 1500, 1350 ... 150, each held 500 ms before the modes are switched off.
            while (DividingCount < 10)
            {
                double newToBeSet = CrntSpd - StepSize * DividingCount;
                eNET.SetCrModeRPM((float)newToBeSet);
                await Task.Delay(500);
                DividingCount++;
            }

            eNET.SetCrMode(0);
            await Task.Delay(500);
            eNET.SetCsMode(0);

            eNET.CloseMonitor();

            this.InternalLogMsg("Waiting " + (WaitTime / 1000.0).ToString() + " seconds");

            if (cfg.DevType == eDevType.MARS)
            {
                eNET.SetDeviceParameter(eDevPar.RAWDATA, 2.0);
            }
            else
            {
                eNET.SetDeviceParameter(eDevPar.RAWDATA, 4.0);
            }

            UcGraph.SaveAsImage(plot, UnbalanceLog.Replace(".txt", ".png"), 1200, 800, 96);

            EndTestLog(retVal);

            return retVal;
        }

        /// <summary>
        /// Replaces listRotData with SampCount fresh readings and writes them to UnbalanceLog as
        /// one block in a single call; the returned value stays 0.
        /// </summary>
        async Task<int> CollectData(ushort SampCount)
        {
            int retVal = 0;

            listRotData.Clear();

            int MaxWaitTime = 10;
            InternalLogMsg("Collecting data for " + (SampCount * 2 * MaxWaitTime / 1000.0).ToString() + " seconds");

            string txtToWrite = null;
            string allLines = null;
            for (int i = 0; i < SampCount; i++)
            {
                var brData = eNET.GetBrData(cfg.DevType);
                listRotData.Add(brData);
                await Task.Delay(MaxWaitTime);

                txtToWrite = "Unb. Test DP" + i.ToString().PadLeft(4) + ":";
                txtToWrite = txtToWrite + " PhiAbs:" + brData.fPhiAbs.ToString("F6") + ";";
                txtToWrite = txtToWrite + " Torque:" + (brData.fMoment * 1e6).ToString("F3").PadLeft(8) + ";";
                txtToWrite = txtToWrite + " Omega:" + brData.fOmega.ToString("F3").PadLeft(5) + ";";

                // The first line has no leading newline, so the block does not start with an empty
                // line.
                allLines = allLines == null ? txtToWrite : allLines + Environment.NewLine + txtToWrite;
            }

            WriteToLogFile(allLines, UnbalanceLog);

            return retVal;
        }

        /// <summary>
        /// Reassigns listRotData in angle order, so Start's later statistics read the sorted list.
        /// Angles are converted from radians to degrees for the x axis. Index i picks the palette
        /// colour, so each speed and its FFT get their own colour.
        /// </summary>
        public List<double> ChartAndGetFFT(string sigName, int i)
        {
            plot.ChangeAxisName(eAxis.Bottom, "Phi Abs (deg)");
            plot.ChangeAxisName(eAxis.Left, "Torque (µNm)");

            listRotData = listRotData.OrderBy(s => s.fPhiAbs).ToList();

            List<double> listPhiAbs = listRotData.Select(s => (s.fPhiAbs * 180.0 / Math.PI)).ToList();
            List<double> listTorque = listRotData.Select(s => s.fMoment * 1e6).ToList();

            OxyColor clrSig = plot.plotMod.DefaultColors[i];

            plot.AddSeries(sigName, eAxis.Left, clrSig);
            plot.AddDataList(listPhiAbs, listTorque);
            plot.UpdateChart();

            // Requests harmonics 0 and 1.
            List<int> harmList = Enumerable.Range(0, 2).ToList();
            List<double> mags = FFT_Ops.CreateFFT(listPhiAbs, listTorque, plot, null, harmList, clrSig, 256, null, sigName).Select(s => s.Y).ToList();

            return mags;
        }
    }
}
