/*
 * Checks the device's earth connection by comparing the raw normal-force reading with no motor
 * current against the reading while a constant stress of 0.1 is applied in heat mode. The
 * difference must stay below the configured limit. A device diagnose string is then checked, and
 * any positive numeric field in it fails the test. Heating and constant stress are switched off
 * again before the verdict, whatever the result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;


namespace Lib_IQ_EoL.Test_Cases
{
    public class TCx_EarthConn : TC_Base
    {
        TestConfig cfg;
        public TCx_EarthConn(TestConfig config, RichTextBox log, LibENET.ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            LogFile = logFile;
            testName = "Erdung";
            testNo = "TC-E";

            cfg = config;
        }

        public async Task<int> Start(bool isSkip)
        {
            if (isSkip) { LogSkipMsg(); return 0; }
            int retVal = 1;
            StartTestLog();
            // This is the baseline reading, taken before any current flows.
            double FnRawBefore = eNET.GetFnRaw();
            InternalLogMsg("FN Raw Value with no current flowing : " + FnRawBefore.ToString("F2"));
            InternalLogMsg("Switching to Heat Mode...");
            eNET.SetHeatingMode(1);
            await Task.Delay(50);
            eNET.RotationInit();
            await Task.Delay(50);
            // The log reports this stress as 100000 µNm. The torque read back is multiplied by
            // 1,000,000 to convert N·m to µNm and confirm that current really flows.
            eNET.SetCsMode(0.1);
            InternalLogMsg("Waiting 2 seconds before the measurement...");
            await Task.Delay(2000);
            InternalLogMsg("Torque feedback to make sure it really applies current : " + (eNET.GetBrData(cfg.DevType).fMoment*1000000).ToString("F0") + " µNm");
            double FnRawAfter = eNET.GetFnRaw();
            InternalLogMsg("FN Raw Value with current flowing (CS: 100000µNm) : " + FnRawAfter.ToString("F2"));
            eNET.SetCsMode(0);
            await Task.Delay(10);
            eNET.SetHeatingMode(0);
            double fnDiff = Math.Abs(FnRawBefore - FnRawAfter);
            InternalLogMsg("Detected difference in Fn Raw:"+ fnDiff.ToString("F3") + " N");
            InternalLogMsg("Max Allowed difference in Fn Raw : " + D2Str(cfg.MaxFnDiffAtErdungTest) + " N");
            // The check is strict: a difference equal to the limit fails.
            if (fnDiff < cfg.MaxFnDiffAtErdungTest)
            {
                string str_ok = "Erdung ist OK, test läuft weiter. ";

                InternalLogMsg(str_ok);
                retVal = 0;
            }
            else
            {
                string str_ko = "Es gibt Erdung Problem !";
                InternalLogMsg(str_ko, eLogMsgColor.Error);
            }
            // The diagnose check runs only after the Fn check passed. Fields that do not parse as
            // integers count as 0 and pass.
            if(retVal == 0) 
            {
                string diag = eNET.GetDiagnose();
                InternalLogMsg("Diagnose (R_EC) Status : " + diag.ToString());
                string[] splitted = diag.Split(new char[] { ' ' });
                for (int i = 0; i < splitted.Length; i++) 
                {
                    int temp;
                    int.TryParse(splitted[i], out temp);
                    if(temp > 0) 
                    { 
                        retVal = 1; 
                        // Field index 1 gets its own message as the HMI checksum error count. For
                        // example, "0 3 0" fails with that message.
                        if(i == 1) 
                        { 
                            InternalLogMsg("Checksum Error Count in HMI Communication is too high !", eLogMsgColor.Error);
                            InternalLogMsg("Kontakt R&D !", eLogMsgColor.Error);
                        }
                    }
                }
            }
            EndTestLog(retVal);
            return retVal;
        }

        /// <summary>
        /// Formats a value with three decimals, so 0.05 becomes "0.050".
        /// </summary>
        public static string D2Str(double val)
        {
            return val.ToString("F3");
        }

        
    }
}
