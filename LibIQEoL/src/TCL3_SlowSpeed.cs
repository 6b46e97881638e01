/*
 * Runs the slow-speed lift test: after a start prompt, it moves to a start gap and drives the lift
 * down and then up at each speed in listSpeeds. Finally the operator judges by ear whether the
 * lift sounded right. The test token is checked before each direction change, and the result comes
 * only from the operator's Yes/No answer.
 */
using LibENET;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Lib_IQ_EoL
{
    public class TCL3_SlowSpeed : TC_Base
    {
        TestConfig cfg;
        /// <summary>
        /// Speeds are tried in this order, halving each time from 2.5 to 0.15 mm/s as logged.
        /// </summary>
        public List<double> listSpeeds = new List<double>() { 2.5, 1.25, 0.6, 0.3, 0.15 };

        /// <summary>
        /// Time in milliseconds spent moving in each direction at each speed.
        /// </summary>
        public int ProSpedSec = 10000;

        public TCL3_SlowSpeed(TestConfig config, RichTextBox log, ENET enet, string logFile)
        {
            this.cfg = config;
            this.eNET = enet;
            this.rtbLog = log;
            this.LogFile = logFile;
            this.testName = "Slow Speed";
            this.testNo = "TCL_3";
        }

        public async Task<int> Start(bool isSkip)
        {
            int retVal = 0;

            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            StartTestLog();

            MessageBox.Show("Lift langsam Fahren Test wird start wenn Sie OK drucken." + Environment.NewLine + "Bitte hören Sie den Lift ob es komische Geräusche gibt.", "Lift Langsam Test", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);

            this.InternalLogMsg("First going to the 100mm Gap...");
            // The move to the start gap must stop cleanly; otherwise the speed runs and the
            // operator question are skipped.
            eNET.GoToGap(0.100);
            retVal = await LiftMoves.WaitUntilLiftStop(LogFile, 0, 80);

            if (retVal == 0)
            {
                // Preset to 1 so that a cancellation inside the loop returns failure.
                retVal = 1;

                for (int i = 0; i < listSpeeds.Count; ++i)
                {
                    double curSpd = listSpeeds[i];

                    if (cfg.token.IsCancellationRequested) return retVal;

                    InternalLogMsg("Lift going DOWN with speed:" + curSpd.ToString() + " mm/s");
                    // A positive speed moves down and the negated speed moves up, as the log texts
                    // state; setting 0.0 and pausing 500 ms stops the lift between moves. With
                    // five speeds this takes about 5 × 2 × 10.5 s = 105 s.
                    eNET.SetLiftSpeed(curSpd);
                    await Task.Delay(ProSpedSec);
                    eNET.SetLiftSpeed(0.0);
                    await Task.Delay(500);

                    if (cfg.token.IsCancellationRequested) return retVal;

                    InternalLogMsg("Lift going UP with speed:" + curSpd.ToString() + " mm/s");
                    eNET.SetLiftSpeed(-curSpd);
                    await Task.Delay(ProSpedSec);
                    eNET.SetLiftSpeed(0.0);
                    await Task.Delay(500);
                }

                // The result comes only from the operator's answer: Yes gives 0 and No gives 1.
                if (MessageBox.Show("War Lift in Ordnung ?", "LIFT", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                {
                    InternalLogMsg("Benutzer hat OK gesagt für Lift Test.");
                    retVal = 0;
                }
                else
                {
                    InternalLogMsg("Benutzer hat NEIN gesagt für Lift Test.", eLogMsgColor.Error);
                    retVal = 1;
                }
            }

            EndTestLog(retVal);
            return retVal;
        }
    }
}
