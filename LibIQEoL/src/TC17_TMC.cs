/*
 * Runs TMC detection on the device and checks the torque before and after. Start stops the drive
 * and sets RAWDATA to 2. WaitForTMC then polls every 200 ms until the device reports status "0".
 * On success the 512 TMC parameters are plotted, and CollectDataAfterTMC spins the motor at 1 rpm
 * and records torque again. Both phases share ListRotData, TMC_Log and the plot through
 * GetAndLogRotData, which logs each sample and can end a phase on excessive torque or a stall.
 */
using LibENET;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Lib_IQ_EoL
{
    public class TC17_TMC : TC_Base
    {
        TestConfig cfg;
        UcGraph plot;
        string TMC_Log;
        /// <summary>
        /// Cleared at the start of each phase, so the "before" and "after" maxima each cover one
        /// phase only.
        /// </summary>
        List<BR_Data> ListRotData = new List<BR_Data>();

        int QueryWaitTime = 200;

        public TC17_TMC(TestConfig config, RichTextBox log, LibENET.ENET enet, string logFile, UcGraph ucPlotTMC)
        {
            eNET = enet;
            rtbLog = log;
            LogFile = logFile;
            testName = "TMC Detection";
            testNo = "TC17";
            plot = ucPlotTMC;
            cfg = config;
        }

        //TMC Moment Controll
        public async Task<int> Start(bool isSkip)
        {
            if (isSkip) { LogSkipMsg(); return 0; }
            int retVal = 0;
            StartTestLog();

            TMC_Log = Path.Combine(Directory.GetParent(LogFile).FullName, "TMC_Data.txt");
            // Overwrites any earlier TMC_Data.txt in the log file's directory.
            File.WriteAllText(TMC_Log, "TMC Test Data:" + Environment.NewLine);
            File.AppendAllText(TMC_Log, "Originally a part of Log File : " + LogFile + Environment.NewLine);


            eNET.StopJob(); await Task.Delay(100);
            eNET.StopMotor(); await Task.Delay(1000);

            //default wert
            eNET.SetDeviceParameter(eDevPar.RAWDATA, 2);
            await Task.Delay(100);

            int TimeoutSec = 250;
            InternalLogMsg("Next step is TMC detection and it will take up to " + TimeoutSec.ToString() + " seconds");

            InternalLogMsg("Starting TMC Detection...");
            InternalLogMsg(eNET.StartTMC_Detection());
            await Task.Delay(500);
            // A timeout, or a sample flagged by GetAndLogRotData, gives 1 and skips the parameter
            // plot and the second phase.
            retVal = await WaitForTMC(TimeoutSec);

            //default wert
            eNET.SetDeviceParameter(eDevPar.RAWDATA, 2);
            await Task.Delay(100);

            if (retVal == 0)
            {
                if (ListRotData.Count > 0)
                    InternalLogMsg("Max Torque Before TMC Corr.: " + ListRotData.Max(s => Math.Abs(s.fMoment) * 1E6).ToString("F1") + " µNm");

                plot.AddSeries("TMC Pars", eAxis.Left);

                // Element 0 is skipped and the next 512 values are scaled to µNm, so the device
                // list must hold at least 513 entries or GetRange throws.
                var pars = eNET.GetTMC_Params().GetRange(1, 512).Select(s => s * 1E6).ToList();
                // Angles k·2π/512 for k = 0 to 511, so the x values run from 0 to just under 2π.
                var xAxis = Enumerable.Range(0, 512).Select(s => s * 2 * Math.PI / 512).ToList();
                plot.AddDataList(xAxis, pars);
                string parsMax = pars.Max(s => Math.Abs(s)).ToString("F1");
                InternalLogMsg("Max TMC Parameter: " + parsMax + " µNm");
                plot.UpdateChart();
                retVal = await CollectDataAfterTMC(65);
                if (ListRotData.Count > 0)
                    InternalLogMsg("Max Torque After  TMC Corr.: " + ListRotData.Max(s => Math.Abs(s.fMoment) * 1E6).ToString("F1") + " µNm");
            }

            plot.UpdateChart();
            // The image is saved whether or not the test passed.
            plot.SaveAsImage(TMC_Log.Replace(".txt", ".png"), 600, 400, 96);
            EndTestLog(retVal);
            return retVal;
        }

        async Task<int> WaitForTMC(double Timeoutsec)
        {
            int retVal = 1;
            ListRotData.Clear();
            await Task.Delay(1000);

            // Integer division: 250 s gives 250000 / 200 = 1250 polls.
            int MaxTimeCnt = ((int)(Timeoutsec * 1000) / QueryWaitTime);

            plot.AddLineSeries("Torque during TMC Detection", eAxis.Left, true, LineStyle.Solid, MarkerType.None, 5);
            for (int i = 0; i < MaxTimeCnt; i++)
            {
                await Task.Delay(QueryWaitTime);
                // In this phase status "0" means detection finished, and it is the only way to
                // return 0.
                if (eNET.GetRotStatus() == "0") { retVal = 0; break; }
                if (GetAndLogRotData(i) != 0) { break; }
            }
            plot.UpdateChart();

            return retVal;
        }

        async Task<int> CollectDataAfterTMC(double Timeoutsec)
        {
            int retVal = 0;
            ListRotData.Clear();
            await Task.Delay(1000);
            eNET.StopJob(); await Task.Delay(100);
            eNET.StopMotor(); await Task.Delay(100);
            eNET.OpenMonitor(); await Task.Delay(20);
            eNET.RotationInit(); await Task.Delay(20);


            InternalLogMsg("Set Speed to 1 RPM ");
            // 1 rpm is π/30 rad/s, about 0.10472.
            eNET.SetCrMode(0.10472); //1 rpm
            await Task.Delay(500);

            int MaxTimeCnt = ((int)(Timeoutsec * 1000) / QueryWaitTime);
            plot.AddLineSeries("Torque After TMC", eAxis.Left, true, LineStyle.Solid, MarkerType.None, 5);

            for (int i = 0; i < MaxTimeCnt; i++)
            {
                await Task.Delay(QueryWaitTime);
                // Here status "0" counts as a failure because the motor should still be turning.
                // Running through every poll (65 s gives 325) with good samples returns 0.
                if (eNET.GetRotStatus() == "0") { retVal = 1; break; }
                retVal = GetAndLogRotData(i);


                if (retVal != 0) { break; }
            }
            // The monitor opened above is closed however the loop ends.
            eNET.CloseMonitor();
            return retVal;
        }

        private int GetAndLogRotData(int i)
        {
            int retVal = 0;

            var rotData = eNET.GetBrData(cfg.DevType);
            ListRotData.Add(rotData);
            double torqueScaled = rotData.fMoment * 1E6;
            // Converts rad/s to rpm by multiplying by 30/π.
            double omegaRpm = rotData.fOmega * 30 / Math.PI;
            double phaseAbs = rotData.fPhiAbs;

            string columns = "";
            columns += "Rot Data No:" + i.ToString().PadLeft(3) + ";";
            columns += "Zeit(s)    :" + rotData.fZeit.ToString("F3").PadLeft(7) + ";";
            columns += "Torque(µNm):" + torqueScaled.ToString("F1").PadLeft(7) + ";";
            columns += "Speed (rpm):" + omegaRpm.ToString("F2").PadLeft(6) + ";";
            columns += "PhiAbs(rad):" + phaseAbs.ToString("F2").PadLeft(6) + ";";
            WriteToLogFile(columns, TMC_Log);

            // Samples of 5000 µNm or more in magnitude are not plotted. The job is stopped and the
            // phase ends with 1.
            if (Math.Abs(torqueScaled) < 5000)
            {
                plot.AddData(phaseAbs, torqueScaled);
                plot.UpdateChart();
            }
            else
            {
                retVal = 1;
                eNET.StopJob();
            }

            // The stall check covers only samples 6 to 99, so early samples taken before the motor
            // turns are tolerated. Exactly zero torque with almost no speed fails.
            if ((torqueScaled == 0) && (omegaRpm < 0.0001) && (i > 5 && i < 100))
            {
                retVal = 1;
                InternalLogMsg("Motor does not rotate !", eLogMsgColor.Error);
            }
            return retVal;
        }
    }
}
