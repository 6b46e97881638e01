/*
 * Runs the lift null-point test step: it initialises the lift, drives it up and then repeats a
 * null search followed by a return upward five times. Every move is followed by
 * LiftMoves.WaitUntilLiftStop, and the shared LiftMoves.liftProp.LiftPos is read for position
 * checks and logging. The test token is checked before each null search and before each upward
 * move.
 */
using LibENET;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Lib_IQ_EoL
{
    public class TCL2_LiftNullPunkt : TC_Base
    {
        UcGraph plot;
        TC6_Params pars;
        CancellationToken tkn;

        public TCL2_LiftNullPunkt(TestConfig config, RichTextBox log, ENET enet, string logFile, UcGraph ucPlot, TC6_Params tc6Pars)
        {
            this.eNET = enet;
            this.rtbLog = log;
            this.LogFile = logFile;
            this.pars = tc6Pars;
            this.testName = "Lift Null Punkt";
            this.testNo = "TCL_2";
            this.plot = ucPlot;
            this.tkn = config.token;
        }

        public async Task<int> Start(bool isSkip)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            StartTestLog();

            // The 1500 ms pause between the init and the up command gives the init time to run
            // before the next command is sent.
            eNET.SendLiftInit(); await Task.Delay(1500); eNET.SendLiftUp();

            int retVal = await LiftMoves.WaitUntilLiftStop(LogFile, 0, 80);

            // Sometimes we cannot find Null Point because we are too close
            if (LiftMoves.liftProp.LiftPos > pars.UpperPosMax || LiftMoves.liftProp.LiftPos < pars.UpperPosMin) 
            {
                // If the end position lies outside UpperPosMin..UpperPosMax, one more up move is
                // tried before the null searches; its stop result replaces the first.
                await Task.Delay(1500);
                eNET.SendLiftUp();
                retVal = await LiftMoves.WaitUntilLiftStop(LogFile, 0, 80);
            }

            if (retVal == 0)
            {
                // Five null-search rounds; each one searches, logs the found position, then moves
                // back up, and the first failed stop ends the loop with that result.
                int RepeatCnt = 5;
                for (int i = 0; i < RepeatCnt; ++i)
                {
                    // Reset at the start of each round so that a cancellation here returns 1.
                    retVal = 1;

                    if (tkn.IsCancellationRequested) return retVal;

                    eNET.NullSearch(); await Task.Delay(1000);
                    retVal = await LiftMoves.WaitUntilLiftStop(LogFile, 0, 80);

                    if (retVal != 0) break;
                    InternalLogMsg("Null Position Found at:" + LiftMoves.liftProp.LiftPos.ToString(), eLogMsgColor.Indigo);


                    await Task.Delay(100);

                    if (tkn.IsCancellationRequested) return 1;

                    eNET.SendLiftUp(); await Task.Delay(100);
                    retVal = await LiftMoves.WaitUntilLiftStop(LogFile, 0, 80);
                    if (retVal != 0) break;
                }
                
                if (retVal == 0)
                    InternalLogMsg("Alle Null Punkte Suchen sind erfolgreich abgeschlossen.");
                else
                    InternalLogMsg("Fehler bei Null Punkt Suche.", eLogMsgColor.Error);
            }

            EndTestLog(retVal);
            return retVal;
        }
    }
}
