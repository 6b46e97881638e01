/*
 * Runs a lift drift test in two phases and logs a result table. After initialising the lift and
 * checking the starting gap, three speed tests drive the lift for three seconds, stop it, and
 * record how far the gap moves over a further three-second pause, against LimitFast. If all pass,
 * the lift is re-initialised and sent to each gap in listPositions, recording the drift after each
 * stop against LimitSlow. Both phases append to listData, so its first three entries are speed
 * results and later ones position results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lib_IQ_EoL.Test_Cases_Lift
{
    public class TCL4_LiftWithWeight : TC_Base
    {
        /// <summary>
        /// Its cancellation token is checked between moves, and a cancel makes Start return 1 at
        /// the next check.
        /// </summary>
        TestConfig cfg;
        /// <summary>
        /// Target gaps in mm, converted to meters for GoToGap; the first entry is also the minimum
        /// starting gap Start accepts.
        /// </summary>
        public List<double> listPositions = new List<double>() { 180,160,140,120,110,100,90,80,70,60, 40, 20, 30, 50, 70, 90,110,130,150,170 };
        public int ProSpedSec = 10000;
        double LimitFast = 1; //1000um
        double LimitSlow = 0.05;        // 50um
        /// <summary>
        /// Entries from both phases accumulate here; Start does not clear it.
        /// </summary>
        List<LiftWeightTestData> listData = new List<LiftWeightTestData>();
        public TCL4_LiftWithWeight(TestConfig config, RichTextBox log, LibENET.ENET enet, string logFile)
        {
            this.cfg = config;
            this.eNET = enet;
            this.rtbLog = log;
            this.LogFile = logFile;
            this.testName = "Lift With Weight Test";
            this.testNo = "TCL_4";
            this.eNET.SetLogFile(logFile);
        }
        /// <summary>
        /// Returns 0 on pass and 1 on failure, cancellation or too small a starting gap; with
        /// isSkip it only logs a skip and returns 0.
        /// </summary>
        public async Task<int> Start(bool isSkip)
        {
            int retValue = 0;
            if (isSkip)
            {
                this.LogSkipMsg();
                return 0;
            }
            this.StartTestLog();

            eNET.SendLiftInit();
            // This wait result gates the speed tests, but the starting-gap check below runs
            // regardless of it.
            retValue = await LiftMoves.WaitUntilLiftStop(this.LogFile, 90, 80);

            double startGap = GetNonZeroGap();
            InternalLogMsg("Starting Gap : " + startGap.ToString("F3") + " mm");
            // Example: a starting gap of 150 mm is below listPositions[0] = 180, so the test ends
            // with an error before any move.
            if(startGap < listPositions[0])
            {
                string errMsg = "Starting gap must be higher than 200mm. Do a null point search first!";
                InternalLogMsg(errMsg, eLogMsgColor.Error);
                System.Windows.MessageBox.Show(errMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return 1;
            }            
            
            if (retValue == 0)
            {
                InternalLogMsg(Environment.NewLine);
                InternalLogMsg("First doing the speed tests");
                double LiftSpd = 8;
                for (int i = 0; i < 3; i++)
                {
                    InternalLogMsg("------- LIFT SPEED TEST " + (i+1) + " -------");

                    this.InternalLogMsg($"Setting lift speed : " + LiftSpd.ToString() + " mm/s and waiting 3 seconds");
                    eNET.SetLiftSpeed(LiftSpd);
                    
                    retValue = await PauseSecondsAndContinueReading(3/*secs*/);
                    InternalLogMsg("Sent stop command.");
                    // Speed 0 stops the lift; the gap read right after is the reference the pause
                    // drift is measured from.
                    eNET.SetLiftSpeed(0);                    
                    var theData = new LiftWeightTestData();
                    theData.PosBeforePause = GetNonZeroGap();
                    this.InternalLogMsg("Gap at stop command: " + (theData.PosBeforePause).ToString());
                    eNET.SetLiftSpeed(0);
                    retValue = await PauseSecondsAndContinueReading(3/*secs*/);
                    theData.PosAfterPause = GetNonZeroGap();
                    this.InternalLogMsg("Gap at after Pause: " + (theData.PosAfterPause).ToString());
                    // Positive means the gap grew during the pause, e.g. 120.400 before and
                    // 120.350 after gives -0.050 mm.
                    theData.Difference = theData.PosAfterPause- theData.PosBeforePause; 
                    InternalLogMsg("Lift Pos Difference: " + theData.Difference.ToString("F3") + " mm");
                    listData.Add(theData);
                    if (cfg.token.IsCancellationRequested)
                    {
                        return 1;
                    }
                }
            }
            this.InternalLogMsg("-------------------");
            // The speed phase passes only if retValue is still 0 and no drift exceeds LimitFast (1
            // mm) in absolute value.
            if (retValue == 0 && listData.Where(s => System.Math.Abs(s.Difference) > LimitFast).ToList().Count == 0)
                {
                this.InternalLogMsg("All differences with speed are OK and less than " + LimitFast.ToString() + " mm. Continue to position test.");
                retValue = 0;
            }
            else
            {
                this.InternalLogMsg("Problems detected during test !");
                retValue = 1;
            }
            this.InternalLogMsg("-------------------");
            for (int i = 0; i < listData.Count; i++)
            {
                if (System.Math.Abs(listData[i].Difference) < LimitFast)
                    listData[i].Result = "OK";
                else
                    listData[i].Result = "NOT OK, mehr als " + (LimitFast*1000).ToString() + "µm";
            }
            if (retValue == 0)
            {
                InternalLogMsg("---Starting the slow speed, go to position tests, first lift init pos---");                
                eNET.SendLiftInit();
                retValue = await LiftMoves.WaitUntilLiftStop(this.LogFile, 90, 80);
                InternalLogMsg("----------------");
                // Set to 1 before the loop so the phase cannot pass with an empty position list;
                // each iteration overwrites it.
                retValue = 1;
                for (int i = 0; i < listPositions.Count; i++)
                {
                    double nextPos = listPositions[i];
                    if (cfg.token.IsCancellationRequested)
                    {
                        return 1;
                    }
                    this.InternalLogMsg("Lift going to gap : " + nextPos );
                    eNET.GoToGap(nextPos * 0.001/*as meters */);
                    // A nonzero wait result breaks the loop after the stop gap is logged but
                    // before the entry is added, leaving retValue nonzero so the phase fails.
                    retValue = await LiftMoves.WaitUntilLiftStop(this.LogFile, nextPos, 25);
                    var theData = new LiftWeightTestData();
                    theData.PosBeforePause = GetNonZeroGap();
                    this.InternalLogMsg("Gap at stop: " + (theData.PosBeforePause).ToString());
                    this.eNET.SetLiftSpeed(0.0);
                    if (retValue != 0) break;
                    retValue = await PauseSecondsAndContinueReading(3/*secs*/);
                    theData.PosAfterPause= GetNonZeroGap();
                    this.InternalLogMsg("Gap after Pause: " + (theData.PosAfterPause).ToString());
                    theData.Difference = theData.PosAfterPause - theData.PosBeforePause;
                    InternalLogMsg("Lift Pos Difference: " + theData.Difference.ToString("F3") + " mm");
                    InternalLogMsg("----------------");
                    listData.Add(theData);
                    if (cfg.token.IsCancellationRequested)
                    {
                        return 1;
                    }
                }
                // Skipping three entries leaves out the speed tests, so only position drifts are
                // judged against LimitSlow (0.05 mm).
                const int startCheckAt = 3;
                var listFails = listData.Skip(startCheckAt).Where(s => System.Math.Abs(s.Difference) > LimitSlow).ToList();
                for (int i = startCheckAt; i < listData.Count; i++)
                {
                    if (System.Math.Abs(listData[i].Difference) < LimitSlow)
                        listData[i].Result = "OK";
                    else
                        listData[i].Result = "NOT OK, mehr als " + (LimitSlow * 1000).ToString() + "µm";
                }
                // Passes only if the loop finished without a wait failure and no drift exceeds 50
                // µm.
                if (retValue == 0 && listFails.Count == 0)
                {
                    this.InternalLogMsg("Alle sind OK and weniger als 50µm");
                    retValue = 0;
                }
                else
                {
                    this.InternalLogMsg("Problems detected during test !");
                    retValue = 1;
                }
            }

            // The table is logged whenever Start reaches here, including after a failed speed
            // phase, when it holds only the three speed entries.
            this.InternalLogMsg("Data as Table:");
            string theDataTablePt1 = "";
            theDataTablePt1 += "GAP 1".PadLeft(8);
            theDataTablePt1 += ";" + "GAP 2".PadLeft(8);
            theDataTablePt1 += ";" + "Difference".PadLeft(8);
            theDataTablePt1 += ";" + "Ergebnis".PadLeft(8);
            this.InternalLogMsg(theDataTablePt1);
            for (int i = 0; i < listData.Count; i++)
            {
                string theDataTable = "";
                theDataTable += listData[i].PosBeforePause.ToString("F3").PadLeft(8) +  ";";
                theDataTable += listData[i].PosAfterPause.ToString("F3").PadLeft(8) + ";";
                theDataTable += listData[i].Difference.ToString("F3").PadLeft("Difference".Length) + "; ";
                theDataTable += listData[i].Result.PadLeft(5);
                this.InternalLogMsg(theDataTable);
            }
            EndTestLog(retValue);
            return retValue;            
        }
        /// <summary>
        /// Only waits; no readings are taken during the pause, and it returns 0.
        /// </summary>
        private async Task<int> PauseSecondsAndContinueReading(int sec)
        {
            this.InternalLogMsg("Pausing " + sec.ToString() +" seconds...");
            await (Task.Delay(sec * 1000));
            return 0;
        }
        /// <summary>
        /// Polls up to 25 times with 100 ms blocking sleeps and returns the first reading above
        /// 0.001; if none qualifies, the last reading, possibly 0, is returned after about 2.5 s.
        /// </summary>
        private double GetNonZeroGap()
        {
            double posGap = 0;
            for(int i=0;i< 25; i++)
            {
                posGap = eNET.GetLiftGap();
                System.Threading.Thread.Sleep(100);
                if (posGap > 0.001) break;
            }
            return posGap;
        }        
        /// <summary>
        /// One table row: the gap before and after the pause, their difference in mm, and the
        /// result text.
        /// </summary>
        public class LiftWeightTestData
        {
            public double PosBeforePause;
            public double PosAfterPause;
            public double Difference;
            public string Result;
            public LiftWeightTestData()
            {
            }
        }
    }
}
