/*
 * Runs the hubmagnet end-of-line check as repeated cycles against the device reached through eNET.
 * In each cycle of Start or StartM60Test, MoveMagnetAndWait raises the magnet and
 * CollectTorqueData samples torque into the shared listTorques. That average is checked against
 * the selected limits and plotted; the magnet is then lowered and sampled again, the motor
 * stopped, and the geometry name read to confirm recognition. StartSlideTest instead turns the
 * geometry and checks recognition after each move. Each cycle becomes a HubTestData row logged
 * through GetLogLine or GetLogLineSlide; raw samples go to Hubmagnet_Data.txt beside LogFile, and
 * any failing cycle makes the result 1.
 */
using LibENET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Documents;
using System.Windows.Media;
using System.IO;

namespace Lib_IQ_EoL
{
    public class TCx_HubmagnetWithGeo : TC_Base
    {
        /// <summary>
        /// One row per cycle: DeltaTime in ms since the loop started, Position in degrees, TrqAveUp
        /// in µNm; an empty ErrMsg marks a passing cycle.
        /// </summary>
        public class HubTestData
        {
            public int RndNo;
            public DateTime AbsTime;
            public double DeltaTime;

            public double AirPres;
            public double Position;
            public double TrqAveUp;
            public double TrqAveDown;
            public bool IsNewGeoDetec;
            public bool IsNewRemoved;
            public string DetectedSensorName = "";
            public string ErrMsg { get; internal set; } = "";

            public double PositionAfterMove;
            public bool IsNewGeoDetecAftMove;
            public double Temperature;
        }

        TC8_Params pars;
        UcGraph plot;
        TestConfig cfg;
        /// <summary>
        /// Raw-sample file path. It stays empty until Start or StartM60Test builds it beside
        /// LogFile, and CollectTorqueData appends to it.
        /// </summary>
        string HubmagnetLog = "";

        /// <summary>
        /// eNET, rtbLog and LogFile come from TC_Base. The constructor relabels the shared plot for
        /// sample-indexed torque and removes its second axis.
        /// </summary>
        public TCx_HubmagnetWithGeo(TestConfig config, RichTextBox log, ENET enet, string logFile, UcGraph UcHubPlot)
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

        /// <summary>
        /// Cleared and refilled by every CollectTorqueData call, so a caller must read them, as
        /// Start does with Average, before the next collection.
        /// </summary>
        List<double> listFn = new List<double>();
        List<double> listTorques = new List<double>();

        /// <summary>
        /// Column width shared by the header builders, GetLogLine and DoubleToStr; it is static
        /// because the log-line builders are static.
        /// </summary>
        static int PadCnt = 14;
        DevAlmemo almemo = new DevAlmemo();

        public async Task<int> Start(bool isSkip, int CycleCount)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            // Starts at 0 and becomes 1 at the first failed check; later passing cycles don't
            // reset it.
            int retVal = 0;
            eNET.SetDeviceParameter(32, 1.0);

            // Test Başlayacak diye Log actık
            StartTestLog();

            // Copies the air or ball limits into the working fields before they are logged and
            // used by CompareVal in every cycle.
            if (cfg.IsAirDevice)
            {
                pars.TorqueWhenMagnetUpMax = pars.TorqueWhenMagnetUpMax_AIR;
                pars.TorqueWhenMagnetUpMin = pars.TorqueWhenMagnetUpMin_AIR;
            }
            else
            {
                pars.TorqueWhenMagnetUpMax = pars.TorqueWhenMagnetUpMax_BALL;
                pars.TorqueWhenMagnetUpMin = pars.TorqueWhenMagnetUpMin_BALL;
            }

            plot.AddSeries("Hubmagnet Check Data - UP", eAxis.Left, true, OxyPlot.LineStyle.None);

            HubmagnetLog = Path.Combine(Directory.GetParent(LogFile).FullName, "Hubmagnet_Data.txt");
            File.WriteAllText(HubmagnetLog, "Hubmagnet with Measurement Geometry Test Result File" + Environment.NewLine);

            InternalLogMsg("Max Allowed Torque when Hubmagnet is UP :  " + pars.TorqueWhenMagnetUpMax.ToString("F1") + "µNm");
            InternalLogMsg("Min Allowed Torque when Hubmagnet is UP : " + pars.TorqueWhenMagnetUpMin.ToString("F1") + "µNm");

            AddHeaderLine(LogFile, PadCnt);

            File.AppendAllText(HubmagnetLog, "Originally a part of Log File : " + LogFile + Environment.NewLine);

            // Five samples 50 ms apart per magnet position, after a 1000 ms wait on the up move.
            ushort PointCntPerData = 5;
            int WaitTime = 1000;
            int CollDataTime = 50;

            List<HubTestData> listTestData = new List<HubTestData>();

            DateTime stTime = DateTime.Now;

            // DeltaTime is measured from stTime, so the first round is near 0 ms and later rounds
            // include all earlier moves.
            for (int Rnd = 0; Rnd < CycleCount; Rnd++)
            {
                HubTestData TestData = new HubTestData();
                TestData.RndNo = Rnd + 1;
                TestData.AbsTime = DateTime.Now;
                TestData.DeltaTime = (TestData.AbsTime - stTime).TotalMilliseconds;

                // Move Magnet Up, wait,  ave 5 torque values, check
                await MoveMagnetAndWait(HubMagnetPos.Up, WaitTime);
                // Called after raising the magnet and before sampling; StartM60Test skips this
                // call.
                eNET.SetSensorNone();
                await CollectTorqueData(PointCntPerData, HubMagnetPos.Up, CollDataTime, TestData);
                // Averaged before the down collection clears listTorques. LINQ Average throws on
                // an empty list, which PointCntPerData of 5 rules out.
                double TorqAveMagnetUp = listTorques.Average();
                TestData.TrqAveUp = TorqAveMagnetUp;

                plot.AddData(Rnd, TorqAveMagnetUp);
                plot.UpdateChart();
                // An empty name with the magnet up flags the geometry as removed; this alone does
                // not fail the cycle.
                SensData newDataPre = eNET.GetSensData(cfg.DevType);
                if (newDataPre.szName == "")
                {
                    TestData.IsNewRemoved = true;
                }

                // Move Magnet Down, wait,  ave 5 torque values
                await MoveMagnetAndWait(HubMagnetPos.Down, WaitTime * 3);
                // Down samples only reach the raw-sample file; listTorques is overwritten and no
                // down average is stored.
                await CollectTorqueData(PointCntPerData, HubMagnetPos.Down, CollDataTime, TestData);

                eNET.StopMotor();
                // Waits 800 ms after stopping before the geometry is read.
                await Task.Delay(800);

                // Read geo data, check for geo recog
                SensData newDataPost = eNET.GetSensData(cfg.DevType);
                // The name read after the down move decides recognition; an empty name fails the
                // cycle below.
                TestData.DetectedSensorName = newDataPost.szName;
                if (newDataPost.szName != "")
                {
                    TestData.IsNewGeoDetec = true;
                }

                // Fails when the up average is outside the limits chosen by device kind. The
                // message stays unless the geometry check below replaces it.
                if (!CompareVal(TorqAveMagnetUp, pars.TorqueWhenMagnetUpMax, pars.TorqueWhenMagnetUpMin, "Torque when Magnet Up   ", "F5"))
                {
                    retVal = 1;
                    TestData.ErrMsg = "Motor Torque when magnet up is too high !. Der Test ist NICHT erfolgreich !";
                }

                // When both checks fail, ErrMsg ends up holding only the geometry message.
                if (!TestData.IsNewGeoDetec)
                {
                    TestData.ErrMsg = "Geometry detection failed ! Geometrie nicht richtig erkannt !. Der Test ist NICHT erfolgreich !";
                    retVal = 1;
                }
                else
                {
                    // The extra stop and 500 ms pause happen only after a recognised geometry.
                    eNET.StopMotor();
                    await Task.Delay(500);
                }

                listTestData.Add(TestData);

                // The whole line is shown in the error colour whenever ErrMsg is set.
                string fText = GetLogLine(TestData);
                if (TestData.ErrMsg == "")
                {
                    InternalLogMsg(fText);
                }
                else
                {
                    InternalLogMsg(fText, eLogMsgColor.Error);
                }
            }

            eNET.StopMotor();
            await Task.Delay(1000);

            // Saves the chart of per-cycle up averages as a 600×400 image at 96 dpi, named after
            // Hubmagnet_Data.txt with .png.
            plot.SaveAsImage(HubmagnetLog.Replace(".txt", ".png"), 600, 400, 96);
            // After the last cycle the magnet is left down and the motor stopped.
            eNET.SwitchMonitorMode(HubMagnetPos.Down);
            await Task.Delay(250);
            eNET.StopMotor();
            await Task.Delay(500);
            // Test Bitti, logu kapattik
            EndTestLog(retVal);

            return retVal;
        }

        /// <summary>
        /// Skipped for VTIQ. Returns 1 before any cycle if no geometry is recognised after
        /// RotationInit and a 2 s wait.
        /// </summary>
        public async Task<int> StartSlideTest(bool isSkip, int CycleCount)
        {
            if (isSkip || cfg.DevType == eDevType.VTIQ)
            {
                LogSkipMsg();
                return 0;
            }

            int retVal = 0;

            InternalLogMsg("--- Starting Slide with Hubmagnet Test ---", FontWeights.Bold);
            AddHeaderLineSlide(LogFile, PadCnt);

            List<HubTestData> listTestData = new List<HubTestData>();
            DateTime stTime = DateTime.Now;

            eNET.SetDeviceParameter(32, 1.0);
            eNET.RotationInit();
            await Task.Delay(2000);
            SensData newData = eNET.GetSensData(cfg.DevType);
            // Without a geometry at the start no cycle runs and the result is 1.
            if (newData.szName == "")
            {
                InternalLogMsg("At the beginning Geo could not be detected! Test aborted.", eLogMsgColor.Error);
                return 1; // Hata veriyoruz
            }

            for (int Rnd = 0; Rnd < CycleCount; Rnd++)
            {
                // Each round runs SetCrMode(0.15) for 1 s, then SetCsMode(0.0) and a 500 ms wait,
                // before the angle and geometry are read.
                eNET.SetCrMode(0.15);
                await Task.Delay(1000);
                eNET.SetCsMode(0.0);
                await Task.Delay(500);

                HubTestData TestData = new HubTestData();
                TestData.RndNo = Rnd + 1;
                TestData.AbsTime = DateTime.Now;
                TestData.DeltaTime = (TestData.AbsTime - stTime).TotalMilliseconds;
                // fPhiAbs is converted from radians to degrees: π/2 gives 90.0.
                TestData.Position = eNET.GetBrData(cfg.DevType).fPhiAbs * 180.0 / Math.PI;
                await Task.Delay(200);
                newData = eNET.GetSensData(cfg.DevType);
                TestData.DetectedSensorName = newData.szName;
                if (newData.szName != "")
                {
                    TestData.IsNewGeoDetec = true;
                }

                if (!TestData.IsNewGeoDetec)
                {
                    TestData.ErrMsg = "Geometry detection failed after move ! Geometrie nicht richtig erkannt !. Der Test ist NICHT erfolgreich !";
                    retVal = 1;
                }

                listTestData.Add(TestData);

                string fText = GetLogLineSlide(TestData);
                if (TestData.ErrMsg == "")
                {
                    InternalLogMsg(fText);
                }
                else
                {
                    InternalLogMsg(fText, eLogMsgColor.Error);
                }
            }
            eNET.StopMotor();
            await Task.Delay(1000);
            EndTestLog(retVal);

            return retVal;
        }

        /// <summary>
        /// Same flow as Start, except it always uses the air limits, samples 100 ms apart and waits
        /// 500 ms after stopping before reading the geometry. On MARS60 it lowers the magnet with
        /// the M60 command.
        /// </summary>
        public async Task<int> StartM60Test(bool isSkip, int CycleCount)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            int retVal = 0;

            // Test Başlayacak diye Log actık
            StartTestLog();

            pars.TorqueWhenMagnetUpMax = pars.TorqueWhenMagnetUpMax_AIR;
            pars.TorqueWhenMagnetUpMin = pars.TorqueWhenMagnetUpMin_AIR;

            plot.AddSeries("Hubmagnet Check Data - UP", eAxis.Left, true, OxyPlot.LineStyle.None);

            HubmagnetLog = Path.Combine(Directory.GetParent(LogFile).FullName, "Hubmagnet_Data.txt");
            File.WriteAllText(HubmagnetLog, "Hubmagnet with Measurement Geometry Test Result File" + Environment.NewLine);

            InternalLogMsg("Max Allowed Torque when Hubmagnet is UP :  " + pars.TorqueWhenMagnetUpMax.ToString("F1") + "µNm");
            InternalLogMsg("Min Allowed Torque when Hubmagnet is UP : " + pars.TorqueWhenMagnetUpMin.ToString("F1") + "µNm");

            AddHeaderLine(LogFile, PadCnt);

            File.AppendAllText(HubmagnetLog, "Originally a part of Log File : " + LogFile + Environment.NewLine);

            ushort PointCntPerData = 5;
            int WaitTime = 1000;
            // Five samples at 100 ms take at least 500 ms per magnet position.
            int CollDataTime = 100;

            List<HubTestData> listTestData = new List<HubTestData>();

            DateTime stTime = DateTime.Now;

            for (int Rnd = 0; Rnd < CycleCount; Rnd++)
            {
                HubTestData TestData = new HubTestData();
                TestData.RndNo = Rnd + 1;
                TestData.AbsTime = DateTime.Now;
                TestData.DeltaTime = (TestData.AbsTime - stTime).TotalMilliseconds;

                // Move Magnet Up, wait,  ave 5 torque values, check
                await MoveMagnetAndWait(HubMagnetPos.Up, WaitTime);
                await CollectTorqueData(PointCntPerData, HubMagnetPos.Up, CollDataTime, TestData);
                double TorqAveMagnetUp = listTorques.Average();
                TestData.TrqAveUp = TorqAveMagnetUp;

                plot.AddData(Rnd, TorqAveMagnetUp);
                plot.UpdateChart();
                SensData newDataPre = eNET.GetSensData(cfg.DevType);
                if (newDataPre.szName == "")
                {
                    TestData.IsNewRemoved = true;
                }

                // Move Magnet Down, wait,  ave 5 torque values
                await MoveMagnetAndWait(HubMagnetPos.Down, WaitTime * 3);
                await CollectTorqueData(PointCntPerData, HubMagnetPos.Down, CollDataTime, TestData);

                eNET.StopMotor();
                await Task.Delay(500);

                // Read geo data, check for geo recog
                SensData newData = eNET.GetSensData(cfg.DevType);
                TestData.DetectedSensorName = newData.szName;
                if (newData.szName != "")
                {
                    TestData.IsNewGeoDetec = true;
                }

                if (!CompareVal(TorqAveMagnetUp, pars.TorqueWhenMagnetUpMax, pars.TorqueWhenMagnetUpMin, "Torque when Magnet Up   ", "F5"))
                {
                    retVal = 1;
                    TestData.ErrMsg = "Motor Torque when magnet up is too high !. Der Test ist NICHT erfolgreich !";
                }

                if (!TestData.IsNewGeoDetec)
                {
                    TestData.ErrMsg = "Geometry detection failed ! Geometrie nicht richtig erkannt !. Der Test ist NICHT erfolgreich !";
                    retVal = 1;
                }
                else
                {
                    eNET.StopMotor();
                    await Task.Delay(500);
                }

                listTestData.Add(TestData);

                string fText = GetLogLine(TestData);
                if (TestData.ErrMsg == "")
                {
                    InternalLogMsg(fText);
                }
                else
                {
                    InternalLogMsg(fText, eLogMsgColor.Error);
                }
            }

            eNET.StopMotor();
            await Task.Delay(1000);

            plot.SaveAsImage(HubmagnetLog.Replace(".txt", ".png"), 600, 400, 96);
            if (cfg.DevType == eDevType.MARS60)
            {
                eNET.MoveHubMagnetMARS60(HubMagnetPos.Down);
            }
            else
            {
                eNET.SwitchMonitorMode(HubMagnetPos.Down);
            }
            await Task.Delay(250);
            eNET.StopMotor();
            await Task.Delay(500);
            // Test Bitti, logu kapattik
            EndTestLog(retVal);

            return retVal;
        }

        #region Local Functions

        /// <summary>
        /// Widths match GetLogLine. "Rnd No;" is 7 wide, like the 6-wide round number plus ';'. The
        /// time column is PadCnt + 3 = 17 and the rest are PadCnt = 14.
        /// </summary>
        private void AddHeaderLine(string fName, int PadCnt)
        {
            string line = "";

            line += "Rnd No;".PadLeft(7);
            line += "Time (s);".PadLeft(PadCnt + 3);
            line += "Date;".PadLeft(PadCnt);
            line += "Uhrzeit;".PadLeft(PadCnt);
            line += "Position;".PadLeft(PadCnt);
            line += "Trq When Up;".PadLeft(PadCnt);
            line += "GEO Recog.?;".PadLeft(PadCnt);
            line += "GEO Remov.?;".PadLeft(PadCnt);
            line += "Detected Geo;".PadLeft(PadCnt);

            InternalLogMsg(line);
        }

        /// <summary>
        /// Five columns in the order GetLogLineSlide writes them.
        /// </summary>
        private void AddHeaderLineSlide(string fName, int PadCnt)
        {
            string line = "";

            line += "Rnd No;".PadLeft(7);
            line += "Time (s);".PadLeft(PadCnt + 3);
            line += "Position;".PadLeft(PadCnt);
            line += "GEO Recog.?;".PadLeft(PadCnt);
            line += "Detected Geo;".PadLeft(PadCnt);

            InternalLogMsg(line);
        }

        /// <summary>
        /// Numbers go through DoubleToStr in invariant culture, and ErrMsg is appended with no
        /// padding or header column. For example, a DeltaTime of 65432 ms gives "65.4;"
        /// right-aligned in 17 characters.
        /// </summary>
        private static string GetLogLine(HubTestData dp)
        {
            string line = "";

            line += dp.RndNo.ToString().PadLeft(6) + ";";                                           //1
            line += DoubleToStr(dp.DeltaTime / 1000.0, "F1").PadLeft(PadCnt + 3);                   //2
            line += (dp.AbsTime.ToString("dd.MM.yyyy") + ";").PadLeft(PadCnt);                      //3
            line += (dp.AbsTime.ToString("HH:mm:ss") + ";").PadLeft(PadCnt);                        //4

            line += DoubleToStr(dp.Position, "F2");                                                 //1
            line += DoubleToStr(dp.TrqAveUp, "F2");                                                 //2
            // bool.ToString writes True or False.
            line += (dp.IsNewGeoDetec.ToString() + ";").PadLeft(PadCnt);                            //4
            line += (dp.IsNewRemoved.ToString() + ";").PadLeft(PadCnt);                             //5
            // The leading space goes in before padding, so an empty name logs as " ;"
            // right-aligned in 14 characters.
            line += (" " + dp.DetectedSensorName + ";").PadLeft(PadCnt);                            //6
            line += dp.ErrMsg;                                                                      // 7

            return line;
        }

        private static string GetLogLineSlide(HubTestData dp)
        {
            string line = "";

            line += dp.RndNo.ToString().PadLeft(6) + ";";                                           //1
            line += DoubleToStr(dp.DeltaTime / 1000.0, "F1").PadLeft(PadCnt + 3);                   //2
            line += DoubleToStr(dp.Position, "F2");                                                 //2
            line += (dp.IsNewGeoDetec.ToString() + ";").PadLeft(PadCnt);                            //4
            line += (" " + dp.DetectedSensorName + ";").PadLeft(PadCnt);                            //6
            line += dp.ErrMsg;                                                                      // 7

            return line;
        }

        /// <summary>
        /// On MARS60 the rotation buffer is reset and enabled before the move. Always returns 0.
        /// </summary>
        private async Task<int> MoveMagnetAndWait(HubMagnetPos magPos, int WaitTime)
        {
            // Pause length for the wait loop on the up path.
            int Delays = 50;
            if (cfg.DevType == eDevType.MARS60)
            {
                eNET.MARS60_ResetRotBuffer();
                await Task.Delay(100);
                eNET.MARS60_EnableRotBuffer();
                await Task.Delay(100);
                eNET.MoveHubMagnetMARS60(magPos);
                await Task.Delay(100);
            }
            else
            {
                eNET.SwitchMonitorMode(magPos);
            }
            await Task.Delay(500);

            if (magPos == HubMagnetPos.Up)
            {
                // Up path: SetCrMode(1.0) for 500 ms, back to 0.0, stop, reinitialise rotation,
                // then SetCrMode(0.01). That last setting stays in force while the caller samples
                // torque.
                eNET.RotationInit();
                await Task.Delay(100);
                eNET.SetCrMode(1.0);
                await Task.Delay(500);
                eNET.SetCrMode(0.0);
                await Task.Delay(100);
                eNET.StopMotor();
                await Task.Delay(100);
                eNET.RotationInit();
                await Task.Delay(100);
                eNET.SetCrMode(0.01);
                await Task.Delay(250);
                // WaitTime / 50 steps of 50 ms, with the remainder dropped: 1000 gives 20 steps,
                // i.e. 1000 ms. The whole up path takes about 2.65 s, plus 300 ms on MARS60.
                for (int Dly = 0; Dly < WaitTime / Delays; Dly++)
                {
                    await Task.Delay(Delays);
                }
            }
            else
            {
                // This path ignores WaitTime. The down move takes about 5.5 s in total (500 + 5000
                // ms), plus 300 ms on MARS60.
                eNET.SetCrMode(0.0);
                await Task.Delay(5000);
            }

            return 0;
        }

        /// <summary>
        /// Sets SetCrMode(0.15), then waits 250 ms plus WaitTime / 50 steps of 50 ms; 1000 gives
        /// 1250 ms in all. Always returns 0.
        /// </summary>
        private async Task<int> MoveWithoutMagnetWait(int WaitTime)
        {
            int Delays = 50;

            eNET.SetCrMode(0.15);
            await Task.Delay(250);
            for (int Dly = 0; Dly < WaitTime / Delays; Dly++)
            {
                await Task.Delay(Delays);
            }

            return 0;
        }

        /// <summary>
        /// Fills listFn and listTorques with SampCount new readings and writes each torque to
        /// HubmagnetLog. The delay follows every sample including the last, so 5 samples at 50 ms
        /// take at least 250 ms. Always returns 0.
        /// </summary>
        private async Task<int> CollectTorqueData(ushort SampCount, HubMagnetPos magPos, int WaitTime, HubTestData testData)
        {
            int retVal = 0;

            listFn.Clear();
            listTorques.Clear();

            // Only the up collection records the angle, once, in degrees, before sampling.
            if (magPos == HubMagnetPos.Up)
            {
                BR_Data inData = eNET.GetBrData(cfg.DevType);
                testData.Position = inData.fPhiAbs * 180.0 / Math.PI;
            }

            for (int sC = 0; sC < SampCount; sC++)
            {
                BR_Data inData = eNET.GetBrData(cfg.DevType);

                listFn.Add(inData.fFn);

                // Scaled by 1e6 into µNm: 2.5e-6 becomes 2.5.
                double Torq_uNm = inData.fMoment * 1000000.0;
                listTorques.Add(Torq_uNm);

                string msg = "Hubmagnet " + magPos.ToString() + " DP" + sC.ToString().PadLeft(4) + ":";
                msg += " Torque:" + Torq_uNm.ToString("F3").PadLeft(8) + ";";
                WriteToLogFile(msg, HubmagnetLog);
                await Task.Delay(WaitTime);
            }

            return retVal;
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the machine's culture. The
        /// ';' is added before padding, so 1.5 with F2 gives "1.50;" right-aligned in 14
        /// characters.
        /// </summary>
        public static string DoubleToStr(double dVal, string format)
        {
            string s = dVal.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + ";";
            return s.PadLeft(PadCnt);
        }

        /// <summary>
        /// X values are the sample indices 0 to Count - 1 of the current listTorques. Up passes
        /// SeriesCount() - 2 to AddDataList; Down uses the overload without it.
        /// </summary>
        public void AddToChart(HubMagnetPos magPos)
        {
            var doubleDatas = Enumerable.Range(0, listTorques.Count).Select(s => (double)s).ToList();
            if (magPos == HubMagnetPos.Up)
            {
                plot.AddDataList(plot.SeriesCount() - 2, doubleDatas, listTorques);
            }
            else
            {
                plot.AddDataList(doubleDatas, listTorques);
            }
            plot.UpdateChart();
        }
        #endregion
    }
}
