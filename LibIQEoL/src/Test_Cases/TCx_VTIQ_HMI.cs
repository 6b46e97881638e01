/*
 * Watches the VTIQ touch screen for ghost touches while nobody touches it, polling the device
 * every 10 seconds for WaitTime minutes. Each poll reads the binary "T_TS" block and decodes it
 * into touch points. The first touch found logs the coordinates and fails the test at once. A full
 * period with no touches passes, and any exception fails.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using LibENET;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TCx_VTIQ_HMI : TC_Base
    {
        TestConfig cfg;
        public TCx_VTIQ_HMI(TestConfig config , RichTextBox log, ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            LogFile = logFile;
            testName = "VTIQ HMI";
            testNo = "TCx";

            cfg = config;
        }

        public async Task<int> Start(bool isSkip, int WaitTime)
        {
            if (isSkip) { LogSkipMsg(); return 0; }
            int retVal = 0;
            StartTestLog();
            int LoopTime = 10000;
            List<TouchData> tData = new List<TouchData>();
            InternalLogMsg("Starting the VTIQ HMI Ghost Touch Test");
            InternalLogMsg("Es wird bis " + WaitTime.ToString() + " Minuten dauern !");
            // This first read is discarded. Only reads inside the loop are evaluated, starting
            // after one poll interval.
            eNET.GetBinaryFromENET("T_TS");
            await Task.Delay(LoopTime);
            try
            {
                // Number of polls is WaitTime × 60000 / 10000, so 5 minutes gives 30 polls. With
                // the first delay, the test takes about one interval longer than WaitTime.
                int LoopCnt = (int)(WaitTime * (60.0 * 1000) / LoopTime);
                for (int i = 0; i < LoopCnt; i++)
                {
                    tData = TouchData.BytesToTouchData(eNET.GetBinaryFromENET("T_TS"));
                    if (tData.Count > 0)
                    {
                        InternalLogMsg(tData.Count.ToString() + " Ghost Touch Events Detected !", eLogMsgColor.Error);
                        InternalLogMsg("  X -   Y -", eLogMsgColor.Error);
                        for (int j = 0; j < tData.Count; j++)
                        {
                            string data = "";
                            // X and Y are padded to three characters to line up under the header
                            // above.
                            data += tData[j].X.ToString().PadLeft(3);
                            data += " - ";
                            data += tData[j].Y.ToString().PadLeft(3);
                            InternalLogMsg(data);
                        }
                        InternalLogMsg("ERROR. TEST STOPPED !", eLogMsgColor.Error);
                        InternalLogMsg("Der Test hat Fehlerpunkte gefunden, bitte korregieren Sie die HMI Montage !", eLogMsgColor.Error);
                        return 1;
                    }
                    // Elapsed time counts completed polls, so the first message reports 10
                    // seconds.
                    string seconds = (((i + 1) * LoopTime) /1000).ToString();
                    InternalLogMsg(seconds.PadLeft(4) + " seconds have passed, no touch event so far.");
                    await Task.Delay(LoopTime);
                }
                InternalLogMsg("No Ghost touch events detected in " + WaitTime.ToString() + " minutes. Der Test ist bestanden.");
            }
            catch (Exception e)
            {
                InternalLogMsg("Exception during unbalance test:" + e.Message);
                retVal = 1;
                return retVal;
            }



            return 0;
        }
    }
}
