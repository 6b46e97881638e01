/*
 * Polls the lift controller in a loop and lets other code wait on the polled values.
 * QueryLiftPosFn reads position, status, gap and Fn through eNET about every 100 ms. It publishes
 * each reading as a new LiftProp in the shared liftProp field, plots it and appends a
 * semicolon-separated row to a data log. WaitUntilLiftStop reads only liftProp, so it sees fresh
 * values only while QueryLiftPosFn is running. The static rtb and eNET have to be set before any
 * of these methods runs.
 */
using LibENET;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lib_IQ_EoL
{
    static public class LiftMoves
    {
        /// <summary>
        /// Polling interval in ms for WaitUntilLiftStop; its timeout is turned into a step count by
        /// dividing by this value.
        /// </summary>
        static public int WaitTime = 100;
        static public System.Drawing.Brush brs = System.Drawing.Brushes.White;

        static public RichTextBox rtb;
        static public ENET eNET;

        /// <summary>
        /// Returns 0 once the lift counts as stopped and 1 on timeout. With the default 80 s and
        /// WaitTime 100, it polls at most 800 times after a fixed settle delay.
        /// </summary>
        static public async Task<int> WaitUntilLiftStop(string LogFile, double TargetPos = 0.0, int Timeout = 80)
        {
            int retVal = 1;

            // Timeout in seconds, converted to a number of polling steps
            int TimeoutCnt = (Timeout * 1000) / WaitTime;

            // Gives the move 20 × WaitTime (2 s at 100 ms) before the first status check; this
            // delay is not counted against Timeout.
            for (int clkC = 0; clkC < 20; clkC++)
            {
                await Task.Delay(WaitTime);
            }

            for (int clkC = 0; clkC < TimeoutCnt; clkC++)
            {
                await Task.Delay(WaitTime);

                // Stopped means bit 0 of the status is set and bit 8 (value 256) is clear: a
                // status of 1 passes, 257 does not.
                if ((liftProp.LiftSta & 1) > 0 && (liftProp.LiftSta & 256) == 0)
                {
                    retVal = 0;
                    TC_Base.InternalLogMsg(rtb, "Lift stopped at pos:" + liftProp.LiftPos.ToString("F2") + " mm", LogFile);
                    break;
                }

                // Fallback when a TargetPos is given: after half the steps (400 of 800 by
                // default), a gap within 2e-6 of TargetPos also counts as stopped. A TargetPos of
                // 0.0 turns this branch off.
                double posDiff = Math.Abs(TargetPos - liftProp.LiftGap);
                Console.WriteLine("Waiting Lift Stop --> Pos Diff: " + posDiff.ToString());
                if (posDiff < 2e-06 && TargetPos != 0.0 && clkC > TimeoutCnt / 2)
                {
                    retVal = 0;
                    TC_Base.InternalLogMsg(rtb, "Lift stopped at pos:" + liftProp.LiftPos.ToString("F2") + " mm", LogFile);
                    break;
                }
            }

            if (retVal != 0)
            {
                TC_Base.InternalLogMsg(rtb, "Lift did not stop in the given time, either it goes too slowly and didnt reach target or encoder is faulty !", LogFile, eLogMsgColor.Error);
            }

            return retVal;
        }

        static private int CheckLiftPos(double maxLim, double minLim, string LogFile)
        {
            int retVal = 1;

            // Reads the controller directly rather than liftProp, so this check works without the
            // polling loop.
            double liftPos = eNET.GetLiftPos();

            if (TC_Base.CompVal(rtb, liftPos, maxLim, minLim, "Lift Position", LogFile, "F8"))
            {
                retVal = 0;
            }
            else
            {
                // A negative out-of-range position is also logged as an encoder error; the result
                // is 1 either way.
                if (liftPos < 0.0)
                {
                    TC_Base.InternalLogMsg(rtb, "Linear Encoder Error !", LogFile, eLogMsgColor.Error);
                }

                retVal = 1;
            }

            return retVal;
        }

        static public async Task<int> QueryLiftPosFn(CancellationToken tkn, UcGraph plot, string LogFile)
        {
            int retVal = 1;
            // Local value that shadows the static WaitTime. The 70 ms delay plus three 10 ms gaps
            // give each cycle about 100 ms plus call time.
            int WaitTime = 100;

            DateTime StTime = DateTime.Now;

            string DataLog = LogFile.Replace(".txt", "_LIFT_DATA.txt");
            File.WriteAllText(DataLog, "Data Log for Mars IQ Series Lift Test" + Environment.NewLine);
            File.AppendAllText(DataLog, "Complementary for " + LogFile + Environment.NewLine);
            
            // Header cells are padded to PadVal - 1 and then get ';', which matches FormatStr's
            // PadVal width: with PadVal 10, "Time;" is 10 characters with five leading spaces.
            int PadVal = LiftProp.PadVal - 1;
            string st = "Time".PadLeft(PadVal) + ";";
            st += "LiftPos".PadLeft(PadVal) + ";";
            st += "Fn".PadLeft(PadVal) + ";";
            st += "LiftSta".PadLeft(PadVal) + ";";
            st += Environment.NewLine;
            File.AppendAllText(DataLog, st);

            // The delays take no token, so cancellation is noticed only at the top of the next
            // cycle, and the method then returns normally.
            while (!tkn.IsCancellationRequested)
            {
                await Task.Delay(WaitTime - 30);

                // A new object each cycle is assigned to liftProp in one step, so readers never
                // see fields from two cycles mixed.
                LiftProp newData = new LiftProp();

                newData.Time = (DateTime.Now - StTime).TotalMilliseconds / 1000.0;

                newData.LiftPos = eNET.GetLiftPos();
                await Task.Delay(10);

                newData.LiftSta = eNET.GetLiftStatus();
                await Task.Delay(10); 

                newData.LiftGap = eNET.GetLiftGap();
                await Task.Delay(10);

                newData.Fn = eNET.GetFnMovAve();
                liftProp = newData;

                // Non-positive positions are written to the file but not plotted.
                if (newData.LiftPos > 0.0)
                {
                    plot.AddData(liftProp);
                }

                File.AppendAllText(DataLog, liftProp.GetString());
            }

            return retVal;
        }

        /// <summary>
        /// Latest snapshot, replaced as a whole each cycle by QueryLiftPosFn and read by
        /// WaitUntilLiftStop.
        /// </summary>
        static public LiftProp liftProp = new LiftProp();

    }


    /// <summary>
    /// Snapshot of one polling cycle. GetString writes Time, LiftPos, Fn and LiftSta in the
    /// header's order and leaves LiftGap out.
    /// </summary>
    public class LiftProp
    {
        public double LiftPos;
        public double LiftGap;
        public double Fn;
        public int LiftSta;
        public double Time;

        public static int PadVal = 10;

        public string GetString()
        {
            string outVal = "";

            outVal += FormatStr(Time);
            outVal += FormatStr(LiftPos);
            outVal += FormatStr(Fn);
            outVal += FormatStr(LiftSta);
            outVal += Environment.NewLine;

            return outVal;
        }

        /// <summary>
        /// The value and its ';' are padded together to PadVal: 3.14159 becomes "3.14;" with five
        /// leading spaces.
        /// </summary>
        static string FormatStr(double val)
        {
            string outVal = "";
            outVal += (val.ToString("F2") + ";").PadLeft(PadVal);
            return outVal;
        }

        static string FormatStr(int val)
        {
            string outVal = "";
            outVal += (val.ToString() + ";").PadLeft(PadVal);
            return outVal;
        }

    }
}
