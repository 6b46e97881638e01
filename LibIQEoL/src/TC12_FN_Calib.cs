/*
 * Calibrates the device's normal-force gain against the calibration tool's known mass. Start
 * writes the standard gain and then makes up to ten tries. Each try collects 25 force samples with
 * CollectFnData and passes them to JudgeResult, and the loop stops at the first try that returns
 * 0. JudgeResult rejects noisy data and derives a new gain from how far the mean force lies from
 * the tool's weight. It checks the gain is within a tolerance of the standard gain, writes it, and
 * confirms it by reading it back. The result is the last try's code: 0 pass, 1 gain or readback
 * failure, 2 too much noise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using LibENET;

namespace Lib_IQ_EoL
{

    public class TC12_FN_Calib : TC_Base
    {
        private TC12_Params pars;
        private TestConfig cfg;

        public TC12_FN_Calib(TestConfig config, RichTextBox log, ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            pars = config.tc12;
            LogFile = logFile;
            cfg = config;
            testName = "Fn Calibration";
            testNo = "TC12";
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
            // The samples must be taken at the standard gain, because JudgeResult scales that
            // gain, so it is written first.
            InternalLogMsg("Writing standard Fn Gain Before Calibration: " + cfg.tc12.FnStandardGain.ToString("e5"));
            eNET.SetFnGain(cfg.tc12.FnStandardGain);
            InternalLogMsg("Waiting 1 sec...: ");
            await Task.Delay(1000);
            if (retVal == 0)
            {
                retVal = 1;
                List<double> listFn = new List<double>();
                ushort ReadCount = 25;
                for (int i = 0; i < 10; i++)
                {
                    // Checked at the start of the next try, so a try returning 0 ends the loop; a
                    // failing tenth try leaves its own code as the result.
                    if (retVal == 0)
                    {
                        break;
                    }
                    InternalLogMsg("----Fn Calibration Try No: " + i.ToString() + "----");
                    await Task.Delay(500);
                    // One list is reused across tries; CollectFnData clears it so each try is
                    // judged on its own 25 samples.
                    await CollectFnData(ReadCount, listFn);
                    retVal = await JudgeResult(listFn);
                }
            }
            EndTestLog(retVal);
            return retVal;
        }

        private async Task<int> JudgeResult(List<double> listFn)
        {
            int retVal = 1;
            // Peak-to-peak spread of the samples, so readings from -2.251 to -2.249 N give 0.002
            // N. Max, Min and Average need a non-empty list.
            double noise = listFn.Max() - listFn.Min();
            // Checked with MaxVibrationInData as the upper bound and 0 as the lower bound; failure
            // returns 2.
            if (CompareVal(noise, pars.MaxVibrationInData, 0d, " Max. Noise in Fn Data", "F5", true))
            {
                InternalLogMsg("Mean Fn : " + listFn.Average().ToString("F5") + " N");
                InternalLogMsg("Reference Mass For Calibration : " + pars.CalibToolWeight.ToString("F2") + " gram");
                // Converts the weight in grams to a downward force in newtons, so 233.4 g gives
                // -233.4 × 9.81 / 1000 = -2.2897 N.
                double expectedFn = -1d * pars.CalibToolWeight * 9.81 / 1000d;
                double meanFn = listFn.Average();
                // Relative to the measured mean. For example, a mean of -2.25 N gives (-2.2897 +
                // 2.25) / -2.25 = 0.0176, so the gain becomes 1.0176 times the standard gain.
                double relDeviation = (expectedFn - meanFn) / meanFn;
                float CalibFnGain = (float)(pars.FnStandardGain * (1d + relDeviation));
                // An absolute band around the standard gain, so a standard gain of 1.0 with a
                // tolerance of 0.05 accepts 0.95 to 1.05.
                double maxGain = pars.FnStandardGain + pars.AcceptanceTol;
                double minGain = pars.FnStandardGain - pars.AcceptanceTol;
                if (CompareVal(CalibFnGain, maxGain, minGain, "Calculated Fn Gain", "F5", true))
                {
                    InternalLogMsg("Writing the new Fn Gain to the device ...");
                    eNET.SetFnGain(CalibFnGain);
                    await Task.Delay(500);
                    double readBack = eNET.GetFnGain();
                    // Compared after rounding to five decimals because the written value is a
                    // float. One retry writes the gain again after 500 ms and leaves retVal at 1
                    // if the readback still differs.
                    if (Math.Round(readBack, 5) == Math.Round(CalibFnGain, 5))
                    {
                        InternalLogMsg("New Fn Gain " + readBack.ToString("F7") + " is written to the device.");
                        retVal = 0;
                    }
                    else
                    {
                        InternalLogMsg("Error during readback ! Readback value is :" + readBack.ToString("F7"));
                        await Task.Delay(500);
                        eNET.SetFnGain(CalibFnGain);
                        await Task.Delay(500);
                        readBack = eNET.GetFnGain();
                        if (Math.Round(readBack, 5) == Math.Round(CalibFnGain, 5))
                        {
                            InternalLogMsg("New Fn Gain " + readBack.ToString("F7") + " is written to the device.");
                            retVal = 0;
                        }
                        else
                        {
                            InternalLogMsg("Error during readback ! Readback value is :" + readBack.ToString("F7"));
                        }
                    }
                }
            }
            else
            {
                retVal = 2;
            }
            return retVal;
        }

        /// <summary>
        /// Clears the caller's list and fills it with SampCount force readings 50 ms apart, so 25
        /// samples take at least 1.25 s; always returns 0.
        /// </summary>
        private async Task<int> CollectFnData(ushort SampCount, List<double> listFn)
        {
            int retVal = 0;
            InternalLogMsg("Reading Fn " + SampCount.ToString() + " times....");
            listFn.Clear();
            int WaitTime = 50;
            for (int i = 0; i < SampCount; i++)
            {
                BR_Data brData = eNET.GetBrData(cfg.DevType);
                listFn.Add(brData.fFn);
                InternalLogMsg("Sample " + (i + 1).ToString() + " FN:" + brData.fFn.ToString("F4"));
                await Task.Delay(WaitTime);
            }
            return retVal;
        }
    }

}
