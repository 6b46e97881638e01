/*
 * Runs a lift initialisation check. It sends a lift init command, drives the lift up, then down,
 * then up again, and compares each end position with the configured upper and lower limits. Start
 * chains these moves in order and stops at the first nonzero result. WaitUntilLiftStop issues each
 * move and polls the encoder until the position settles; on the way down it learns an offset when
 * the lift reaches its mechanical end. CheckLiftPos turns the final position reading into 0 for
 * pass or 1 for fail. Once past the skip check, Start reaches StopLift and EndTestLog without any
 * early return.
 */
using LibENET;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TC6_LiftInit : TC_Base
    {
        TC6_Params pars;

        /// <summary>
        /// Polling interval in milliseconds. It also sets the number of polls, e.g. 80 s * 1000 /
        /// 100 = 800 position reads.
        /// </summary>
        int WaitTime = 100;

        public TC6_LiftInit(TestConfig config, RichTextBox log, ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            pars = config.tc6;
            LogFile = logFile;
            testName = "Lift Init";
            testNo = "TC6";
        }

        /// <summary>
        /// For LiftInit, WaitUntilLiftStop sends no drive command; only LiftDown and LiftUp start a
        /// move.
        /// </summary>
        enum LiftPosition
        {
            LiftDown,
            LiftUp,
            LiftInit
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

            if (eNET.GetSensData(eDevType.MARS).szName != "")
            {
                InternalLogMsg("REMOVE GEOMETRY");
            }

            // Position read before the init command. It is used below to decide whether a second
            // up move is needed.
            double liftPos = eNET.GetLiftPos();

            eNET.SendLiftInit();

            retVal = await WaitUntilLiftStop(LiftPosition.LiftUp);

            // If the lift was outside the upper window before init, the test waits for one more up
            // move.
            if(liftPos > pars.UpperPosMax || liftPos < pars.UpperPosMin)
            {
                retVal = await WaitUntilLiftStop(LiftPosition.LiftUp);
            }

            if (retVal == 0 && retVal == 0) retVal = await WaitUntilLiftStop(LiftPosition.LiftDown);
            if (retVal == 0)
            {
                // After the down move the position must lie in the lower window. A miss triggers
                // one more down drive, and the position check after that retry decides the result.
                retVal = CheckLiftPos(pars.LowerPosMax, pars.LowerPosMin);
                if(retVal != 0)
                {
                    InternalLogMsg("Trying one more time to send the lift down !");
                    retVal = await WaitUntilLiftStop(LiftPosition.LiftDown);
                    retVal = CheckLiftPos(pars.LowerPosMax, pars.LowerPosMin);
                }

                if (retVal == 0) retVal = await WaitUntilLiftStop(LiftPosition.LiftUp);
                if (retVal == 0) retVal = CheckLiftPos(pars.UpperPosMax, pars.UpperPosMin);
            }
            // Reached on both pass and fail, after the last move has been attempted.
            eNET.StopLift(true);
            EndTestLog(retVal);
            return retVal;
        }

        async Task<int> WaitUntilLiftStop(LiftPosition liftTarget)
        {
            // Stays 1 unless the lift is seen to stop, or to reach the mechanical end, before the
            // polls run out.
            int retVal = 1;
            if (liftTarget == LiftPosition.LiftDown)
                eNET.SendLiftDown();
            else if (liftTarget == LiftPosition.LiftUp)
                eNET.SendLiftUp();

            int timeoutMaxSec = 80;
            int TimeoutCnt = timeoutMaxSec * 1000 / WaitTime;

            double StopTolerance = 0.0001;

            // Waits 1.5 s (15 intervals of 100 ms) before polling starts, so a lift that has not
            // begun moving yet is not read as stopped.
            await Task.Delay(WaitTime * 15);

            // Starts at 0, so the first sample counts as a change unless the lift reads within
            // 0.0001 of zero.
            double oldLiftPos = 0;
            int InTolCnt = 0;
            

            for (int i = 0; i < TimeoutCnt; i++)
            {
                await Task.Delay(WaitTime);
                double newLiftPos = eNET.GetLiftPos();
                // Three readings in a row within 0.0001 of the previous one count as a stop. Any
                // other change resets the count, except above 150 where the count is kept.
                if (Math.Abs(oldLiftPos - newLiftPos) < StopTolerance)
                {
                    InTolCnt++;
                }
                else if(oldLiftPos > 150)
                {
                    // While driving down above 150, any drop in position is taken as the
                    // mechanical end: speed is zeroed and an offset is written. Example:
                    // newLiftPos 232 gives (232 - 230) / 1000 - 0.0005 = 0.0015, logged as 1.5 mm.
                    if (liftTarget == LiftPosition.LiftDown && newLiftPos < oldLiftPos)
                    {
                        retVal = 0;
                        var offset = (newLiftPos - 230) / 1000 - 0.0005;
                        eNET.SetLiftSpeed(0);
                        eNET.SetDeviceParameter(eDevPar.TIVA_LiftOffset, offset);
                        await Task.Delay(1000);
                        InternalLogMsg($"Lift reached mechanical end position in {oldLiftPos.ToString()} mm");
                        InternalLogMsg($"Offset learned {(offset*1000).ToString()} mm", eLogMsgColor.Indigo);
                        break;
                    }
                }
                else
                {
                    InTolCnt = 0;
                }

                if (InTolCnt >= 3)
                {
                    retVal = 0;
                    // Elapsed time counts only the polls after the initial delay; i = 25 logs 2.5
                    // seconds.
                    InternalLogMsg($"Lift stopped in {(i * WaitTime / 1000.0).ToString("F1")} seconds.");
                    break;
                }
                oldLiftPos = newLiftPos;
            }

            if (retVal != 0)
                InternalLogMsg($"Lift did not stop in the given time, either it goes too slowly and didnt reach target or encoder is faulty !", eLogMsgColor.Error);
            else
            {
                //Lift Down
                if (liftTarget == LiftPosition.LiftDown)
                {
                    // Only a successful down move checks the aperture. A value from 222 to 245
                    // passes; anything outside sets 1.
                    double liftMax = eNET.GetLiftPos();
                    InternalLogMsg($"Maximum Lift Aperture: {eNET.GetLiftPos().ToString()} mm");
                    if (liftMax > 245 || liftMax < 222)
                    {
                        retVal = 1;
                        InternalLogMsg($"Lift Aperture must be between 224 and 245 mm !", eLogMsgColor.Error);
                    }
                    InternalLogMsg($"Lift Limit Switch Status: {eNET.GetLiftLimitSwichtStatus()}");
                    InternalLogMsg($"Lift: Bitte überprüfen Sie die Montage Referenzmarkierungen", eLogMsgColor.Error);
                }
            }
            return retVal;
        }

        int CheckLiftPos(double maxLim, double minLim)
        {
            int retVal = 1;
            double liftPos = eNET.GetLiftPos();
            if (CompareVal(liftPos, maxLim, minLim, "Lift Position", "F3"))
            {
                retVal =  0;
            }
            else
            {
                if (liftPos < 0)
                {
                    InternalLogMsg($"Linear Encoder Error !", eLogMsgColor.Error);
                }
                retVal = 1;
            }
            return retVal;
        }
    }
}
