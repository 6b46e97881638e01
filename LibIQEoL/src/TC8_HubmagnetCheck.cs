/*
 * Checks the hub magnet by comparing the measured torque with the magnet lowered and raised while
 * the rotor turns slowly. In each of CycleCount cycles the magnet moves down, the test waits, and
 * ten torque readings are averaged. The same is then done with the magnet up, followed by a short
 * rotation command, a motor stop and a limit check on both averages. The listTorques and listFn
 * fields hold only the latest collection. Every reading is appended to Hubmagnet_Data.txt beside
 * the log file and plotted on two series. Any cycle outside limits makes the test return 1; after
 * all cycles the chart is saved as a PNG and the magnet is lowered.
 */
using LibENET;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Lib_IQ_EoL
{

    public class TC8_HubmagnetCheck : TC_Base
    {
        private TC8_Params pars;
        private UcGraph plot;
        private TestConfig cfg;
        private string HubmagnetLog = "";
        private List<double> listFn = new List<double>();
        /// <summary>
        /// Overwritten by every CollectTorqueData call, so an average must be taken before the next
        /// collection.
        /// </summary>
        private List<double> listTorques = new List<double>();

        public TC8_HubmagnetCheck(TestConfig config, RichTextBox log, ENET enet, string logFile, UcGraph UcHubPlot)
        {
            eNET = enet;
            rtbLog = log;
            pars = config.tc8;
            LogFile = logFile;
            plot = UcHubPlot;
            cfg = config;
            testName = "Hubmagnet Check";
            testNo = "TC8";
            plot.ChangeAxisName(eAxis.Bottom, "Sample Count");
            plot.ChangeAxisName(eAxis.Left, "Torque (µNm)");
            plot.RemoveSecondAxis();
        }

        public async Task<int> Start(bool isSkip, int CycleCount)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }
            int retVal = 0;
            StartTestLog();
            // Added on each Start, UP first, so UP is the second-to-last series, which AddToChart
            // addresses with SeriesCount() - 2.
            plot.AddSeries("Hubmagnet Check Data - UP", eAxis.Left, true, LineStyle.None);
            plot.AddSeries("Hubmagnet Check Data - DOWN", eAxis.Left, true, LineStyle.None);
            HubmagnetLog = Path.Combine(Directory.GetParent(LogFile).FullName, "Hubmagnet_Data.txt");
            // WriteAllText replaces any file left from an earlier run.
            File.WriteAllText(HubmagnetLog, "Hubmagnet Test Data:" + Environment.NewLine);
            File.AppendAllText(HubmagnetLog, "Originally a part of Log File : " + LogFile + Environment.NewLine);
            ushort PointCntPerData = 10;
            int WaitTime = 1000;
            int CollDataTime = 50;
            for (int i = 0; i < CycleCount; i++)
            {
                // Converts the absolute angle from radians to degrees, so π/2 gives 90.0.
                double startAngle = eNET.GetBrData(cfg.DevType).fPhiAbs * 180d / Math.PI;
                InternalLogMsg("Starting Angle: " + startAngle.ToString("F1"));
                // The down phase waits 3 × 1000 = 3000 ms and the up phase 1000 ms, after
                // MoveMagnetAndWait's own 1000 ms of command pauses.
                await MoveMagnetAndWait(HubMagnetPos.Down, WaitTime * 3);
                InternalLogMsg("Waiting " + (WaitTime * 3 / 1000d).ToString() + " seconds");
                await CollectTorqueData(PointCntPerData, HubMagnetPos.Down, CollDataTime);
                double TorqAveMagnetDown = listTorques.Average();
                await MoveMagnetAndWait(HubMagnetPos.Up, WaitTime);
                InternalLogMsg("Waiting " + (WaitTime / 1000d).ToString() + " seconds");
                await CollectTorqueData(PointCntPerData, HubMagnetPos.Up, CollDataTime);
                double TorqAveMagnetUp = listTorques.Average();
                eNET.SetCrMode(1d);
                await Task.Delay(500);
                eNET.SetCrMode(0d);
                await Task.Delay(100);
                InternalLogMsg("Stopping motor and waiting 1 seconds");
                eNET.StopMotor();
                await Task.Delay(1000);
                // retVal is only ever set to 1 here and never reset, so one failing cycle fails
                // the whole test; with CycleCount 0 the test passes with no data.
                if (!CompareVal(TorqAveMagnetDown, pars.TorqueWhenMagnetDownMax, pars.TorqueWhenMagnetDownMin, "Torque when Magnet Down", "F5", true))
                {
                    retVal = 1;
                }
                if (!CompareVal(TorqAveMagnetUp, pars.TorqueWhenMagnetUpMax, pars.TorqueWhenMagnetUpMin, "Torque when Magnet Up   ", "F5", true))
                {
                    retVal = 1;
                }
            }
            // Saves the chart at 600 × 400 px and 96 dpi as Hubmagnet_Data.png.
            plot.SaveAsImage(HubmagnetLog.Replace(".txt", ".png"), 600, 400, 96);
            eNET.SwitchMonitorMode(HubMagnetPos.Down);
            await Task.Delay(250);
            eNET.StopMotor();
            await Task.Delay(500);
            EndTestLog(retVal);
            return retVal;
        }

        private async Task<int> MoveMagnetAndWait(HubMagnetPos magPos, int WaitTime)
        {
            InternalLogMsg("Magnet moved to: " + magPos.ToString());
            int Delays = 50;
            eNET.SwitchMonitorMode(magPos);
            await Task.Delay(500);
            InternalLogMsg("Set Speed to 0.1 RPM ");
            eNET.RotationInit();
            await Task.Delay(250);
            eNET.SetCrMode(0.01);
            await Task.Delay(250);
            // Spends WaitTime in 50 ms steps, so 3000 ms gives 60 steps; any remainder below 50 ms
            // is dropped.
            for (int j = 0; j < WaitTime / Delays; j++)
            {
                await Task.Delay(Delays);
            }
            return 0;
        }

        private async Task<int> CollectTorqueData(ushort SampCount, HubMagnetPos magPos, int WaitTime)
        {
            int retVal = 0;
            listFn.Clear();
            listTorques.Clear();
            for (int i = 0; i < SampCount; i++)
            {
                BR_Data brData = eNET.GetBrData(cfg.DevType);
                listFn.Add(brData.fFn);
                // Scales the moment by 1e6 into the µNm of the plot's axis, so 0.000012 gives
                // 12.000.
                double torque = brData.fMoment * 1e6;
                listTorques.Add(torque);
                // Produces lines such as "Hubmagnet Down DP   3: Torque:  12.000;".
                string line = "Hubmagnet " + magPos.ToString() + " DP" + i.ToString().PadLeft(4) + ":";
                line = line + " Torque:" + torque.ToString("F3").PadLeft(8) + ";";
                WriteToLogFile(line, HubmagnetLog);
                await Task.Delay(WaitTime);
            }
            AddToChart(magPos);
            return retVal;
        }

        public void AddToChart(HubMagnetPos magPos)
        {
            List<double> xValues = Enumerable.Range(0, listTorques.Count).Select(x => (double)x).ToList();
            // UP data goes to the first-added series of the pair, while DOWN data uses the
            // overload without a series index.
            if (magPos == HubMagnetPos.Up)
            {
                plot.AddDataList(plot.SeriesCount() - 2, xValues, listTorques);
            }
            else
            {
                plot.AddDataList(xValues, listTorques);
            }
            plot.UpdateChart();
        }
    }
}
