/*
 * Runs the temperature effort test. Three device jobs run in turn (heating, cooling and no
 * effort); each result file is read, classified by its average heating effort, resampled and
 * passed through an FFT to get the 4th harmonic. A job passes when the largest absolute torque and
 * the 4th harmonic amplitude are both below limits. StartTempTest sets those limits in static
 * fields for air or ball devices, so the fields are shared by all instances and must be set before
 * EvaluteTempEffort runs. Each job starts only if the previous one passed. The combined plot is
 * annotated and saved, and VTIQ devices also get an ADC error count check.
 */
using LibENET;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TCx_TempEffort : TC_Base
    {
        UcGraph ucPlot;
        UcGraph ucPlotAMC_FFT;
        string ResultFolder;
        TestConfig cfg;
        /// <summary>
        /// Number of equidistant points fed to the FFT after resampling.
        /// </summary>
        static int FFT_Cnt = 512;

        /// <summary>
        /// Static limits, overwritten by each StartTempTest call and read by the evaluation and by
        /// the result text.
        /// </summary>
        static double Max4HarmTempEffort = 0.0;
        static double MaxAbsTorqueWithHeating = 0.0; //µNm

        public TCx_TempEffort(TestConfig config, RichTextBox log, ENET enet, string logFile, UcGraph plot)
        {
            eNET = enet;
            rtbLog = log;
            LogFile = logFile;
            testName = "Temp. Effort";
            testNo = "TCx";
            ucPlot = plot;
            ucPlotAMC_FFT = null;
            cfg = config;
            if (logFile != null)
            {
                ResultFolder = new FileInfo(logFile).DirectoryName;
            }
        }

        public async Task<int> StartTempTest(bool isSkip)
        {
            await Task.Delay(1);
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            StartTestLog();

            ucPlot.ClearGraph();
            ucPlot.ShowLegend(true);

            // Job folder under the application base directory. MARS has its own folder; VTIQ and
            // every other type share the VTIQ folder.
            string JobLoc = @"Resources\";
            switch (cfg.DevType)
            {
                case eDevType.MARS:
                    JobLoc += @"RheowinJobs\";
                    break;
                case eDevType.VTIQ:
                    JobLoc += @"RheowinJobs_VTIQ\";
                    break;
                default:
                case eDevType.Unknown:
                    JobLoc += @"RheowinJobs_VTIQ\";
                    break;
            }

            string JobPref = "TempEffortTest_";
            string JobSuffix;
            // Air devices get tighter limits, 20 µNm torque and 10 µNm 4th harmonic, against 80
            // and 45 for ball devices.
            if (cfg.IsAirDevice)
            {
                JobSuffix = "_AIR.rwj";
                MaxAbsTorqueWithHeating = 20.0;
                Max4HarmTempEffort = 10.0;
            }
            else
            {
                JobSuffix = "_BALL.rwj";
                MaxAbsTorqueWithHeating = 80.0;
                Max4HarmTempEffort = 45.0;
            }


            // Job files are named prefix + Pos/Neg + suffix, e.g. TempEffortTest_Pos_AIR.rwj for
            // heating on an air device.
            string testFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, JobLoc + JobPref + "Pos" + JobSuffix);
            int retVal = await RunTempEffortTest(testFile, "Heating");

            await Task.Delay(100);
            if (retVal == 0)
            {
                testFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, JobLoc + JobPref + "Neg" + JobSuffix);
                retVal = await RunTempEffortTest(testFile, "Cooling");
            }

            if(retVal == 0)
            {
                // The extraWord argument only labels the log line. The effort type is decided from
                // the data in EvaluteTempEffort.
                testFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, JobLoc + "PWM4thHarmTest" + JobSuffix);
                retVal = await RunTempEffortTest(testFile, "Nothing");
            }

            string text = "";
            if (retVal == 0)
            {
                InternalLogMsg("Heating/cooling effort test passed.");
                text += "Test Passed.";
            }
            else
            {
                InternalLogMsg("Heating/cooling effort test FAILED !", eLogMsgColor.Error);
                text += "Test FAILED.";
            }

            text += " Graph generated at: " + DateTime.Now.ToString("dd.MM.yyyy - HH:mm:ss");

            ucPlot.ClearAnnotations();
            ucPlot.UpdateChart();

            // The annotation goes at x = 180, just above the lower end of axis index 1, which is
            // read after the chart update above.
            double posY1 = ucPlot.plotMod.Axes[1].ActualMinimum + 0.2;

            ucPlot.AddAnnotation(new DataPoint(180, posY1), text);
            ucPlot.UpdateChart();


            if (LogFile != null)
            {
                string pngName = LogFile.Replace(".txt", ".png").Replace("VTIQ_EoL", "Temp_Effort_Test");
                var di_temp = Directory.GetParent(LogFile);
                var f_info = new FileInfo(LogFile).Name.Replace("VTIQ_EoL" ,"Temp_Effort_Test").Replace(".txt", ".png");
                // The PNG goes in the log's folder, named after the log file with VTIQ_EoL
                // replaced by Temp_Effort_Test and .txt by .png.
                pngName = Path.Combine(di_temp.FullName, f_info);
                UcGraph.SaveAsImage(ucPlot, pngName, 1200, 800);
            }

            if(retVal == 0 && cfg.DevType == eDevType.VTIQ)
            {
                string diagRet = eNET.GetDiagnose();
                InternalLogMsg("Diagnose R_EC Answer : " + diagRet);
                // The reply is split on spaces. With more than four fields, the third one (index
                // 2) is parsed as the ADC error count. A count up to ADC_Error_Limit only warns
                // and keeps the pass; a higher count, or a non-numeric field, fails the test. With
                // fewer fields the result is left unchanged.
                string[] ar = diagRet.Split(' ');
                try
                {
                    if (ar.Length > 4)
                    {
                        int ADC_Errs = int.Parse(ar[2]);
                        if(ADC_Errs == 0)
                        {
                            InternalLogMsg("No ADC error detected !", eLogMsgColor.TestPass);
                        }
                        else if(ADC_Errs <= cfg.ADC_Error_Limit)
                        {
                            InternalLogMsg("Warning: " + ADC_Errs.ToString() + " x ADC error detected !", eLogMsgColor.Warning);
                            
                        }
                        else if(ADC_Errs > cfg.ADC_Error_Limit)
                        {
                            InternalLogMsg("ERROR: " + ADC_Errs.ToString() + " x ADC error detected !", eLogMsgColor.Error);
                            retVal = 1; //Fail
                        }
                        else
                        {
                            InternalLogMsg("ERROR: Undefined ADC Error !", eLogMsgColor.Error);
                            retVal = 1; //Fail
                        }

                    }
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    retVal = 1; //Fail
                }
            }
            
            return retVal;
        }

        /// <summary>
        /// Runs one job: it checks the job file, runs the job, moves its result into ResultFolder
        /// and evaluates the CSV. Each failing step returns 1.
        /// </summary>
        private async Task<int> RunTempEffortTest(string testFile = "", string extraWord = "")
        {
            int rheowinRetVal = 1;
            await Task.Delay(1);
            if (!File.Exists(testFile))
            {
                InternalLogMsg($"Test File does not exist : " + testFile, eLogMsgColor.Error);
                return rheowinRetVal = 1;
            }
            InternalLogMsg($" * Starting Temp Effort {extraWord} Test *");

            rheowinRetVal = 0;
            string fileOutputLoc = "";
            // A failed job returns 1; otherwise the outcome depends on finding and moving the
            // result file.
            await Task.Run(() => rheowinRetVal = Rheowin_Ops.RunJob(testFile, fileOutputLoc, rtbLog, LogFile));
            if (rheowinRetVal != 0)
            {
                return 1;
            }

            string dataFileFullName = "";
            // MoveJobResult returns the moved data file's full path, which is parsed only when it
            // returns 0.
            rheowinRetVal = MoveJobResult(testFile, ResultFolder, rtbLog, LogFile, out dataFileFullName);
            if (rheowinRetVal == 0)
            {
                CSV_Data data;
                try
                {
                    // Parse errors are caught and logged, and this job ends with 1.
                    data = new CSV_Data(dataFileFullName);
                }
                catch (Exception ex)
                {
                    InternalLogMsg("Error parsing Rheowin Data:" + ex.Message);
                    return 1;
                }
                InternalLogMsg($"Test result file read from {dataFileFullName} .");

                rheowinRetVal = EvaluteTempEffort(data, ucPlot);
            }
            return rheowinRetVal;
        }
        /// <summary>
        /// Classifies the run by its average HeatEff, resamples it to FFT_Cnt points and takes the
        /// 4th harmonic amplitude. It then checks that amplitude and the maximum absolute torque
        /// against the static limits.
        /// </summary>
        private int EvaluteTempEffort(CSV_Data data, UcGraph plot)
        {
            int retVal = 1;
            string TempEffortType = "";

            List<MeasRheoData> lstMDatas = TCx_PWM_BitOffset.BuildMeasDataFromCSV(data);

            OxyColor plotColor = OxyColors.Green;
            double avgHeatEff = lstMDatas.Average(s => s.HeatEff);

            // An average above 65 is heating, below -65 is cooling, and within ±0.1 is no effort;
            // anything else fails. Example: an average of 30 logs too little effort and returns 1.
            if(avgHeatEff > 65)
            {
                TempEffortType = "Max. Heating";
                plotColor = OxyColors.Red;
            }
            else if(avgHeatEff < -65)
            {
                TempEffortType = "Max. Cooling";
                plotColor = OxyColors.Blue;
            }
            else if(avgHeatEff < 0.1 && avgHeatEff > -0.1)
            {
                TempEffortType = "Nothing";
            }
            else
            {
                InternalLogMsg("Too little heating / cooling effort detected: %" + avgHeatEff.ToString("F1"));
                return 1;
            }


            List<DataPoint> EquiDistDataPoints = new List<DataPoint>();
            // A return of 1 from resampling aborts before the FFT.
            retVal = TCx_PWM_BitOffset.GetEquidistantDataPoints(lstMDatas, ref EquiDistDataPoints, plot, FFT_Cnt, rtbLog, LogFile);

            if(retVal == 1)
            {
                InternalLogMsg("Point distribution is faulty in TCx_TempEffort, aborting...", eLogMsgColor.Error);
                return retVal;
            }

            List<double> xVals = EquiDistDataPoints.Select(s => s.X).ToList();
            List<double> yVals = EquiDistDataPoints.Select(s => s.Y).ToList();

            // Harmonics 0 and 4 are requested; only the 4th harmonic's amplitude feeds the
            // verdict.
            var HarmsToCalc = new List<int> { 0, 4 };
            FFT_Ops.CreateFFT(xVals, yVals, plot, ucPlotAMC_FFT, HarmsToCalc, 256, null, TempEffortType);

            double Amp4Har = FFT_Ops.GetAmpOfHarm(4);
            FFT_Ops.GetPhaseOfHarm(4);

            
            // Uses the largest magnitude, so negative torque during cooling counts the same as
            // positive torque.
            double maxTorque = lstMDatas.Max(s => Math.Abs(s.Torque));

            string plotName = TempEffortType + " -- Max Torq:" + maxTorque.ToString("F1") + " -- 4th Harm: " + Amp4Har.ToString("F1");

            plot.AddLineSeries(plotName, eAxis.Left, plotColor, true, OxyPlot.LineStyle.None, OxyPlot.MarkerType.Diamond, 1);
            // Plots torque against PhiAbs for every sample, adding one series per job to the
            // shared graph.
            plot.AddDataList(lstMDatas.Select(s => s.PhiAbs).ToList(), lstMDatas.Select(s => s.Torque).ToList());
            plot.UpdateChart();

            string resUltStr = BuildTempEffortResultStr(TempEffortType, maxTorque, Amp4Har);
            InternalLogMsg(resUltStr);

            // Both values must be strictly below their limits. Example for a ball device: a torque
            // of 60 µNm passes against 80, but a 4th harmonic of 50 fails against 45.
            if(maxTorque < MaxAbsTorqueWithHeating && Amp4Har < Max4HarmTempEffort)
            {
                resUltStr = "Test passed in the " + TempEffortType + " direction -- " + resUltStr;
                retVal = 0;
            }
            else
            {
                resUltStr = "Temperature Effort Test FAILED -- " + resUltStr;
            }

            InternalLogMsg(resUltStr);

            return retVal;
        }

        /// <summary>
        /// Reads the static limit fields, so it reports whichever limits StartTempTest set last.
        /// </summary>
        static string BuildTempEffortResultStr(string Type, double maxTorque, double Amp4Har)
        {
            string resultStr = "Max. Torque with " + Type + " is " + maxTorque.ToString() + " µNm";
            resultStr += " and tolerance is " + MaxAbsTorqueWithHeating.ToString() + " µNm." + Environment.NewLine;

            resultStr += Type + " 4th Harm. Torque : " + Amp4Har.ToString("F2");
            resultStr += " µNm and tolerance is " + Max4HarmTempEffort.ToString("F2") + " µNm.";
            return resultStr;
        }
    }
}
