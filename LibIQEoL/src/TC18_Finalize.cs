/*
 * Start writes the finishing device parameters with 500 ms gaps, some only for MARS or only for
 * VTIQ. It then runs SetWartungUndService, logs the device state and runs UpdateDatabank.
 * UpdateDatabank reads firmware versions, friction values, offsets, calibration coefficients,
 * inertia, TMC amplitude and magnet data from the device. It writes each one to a column keyed by
 * cfg.SerialNo, with counts and column names chosen by device type. Once Start runs it returns 0;
 * any problems it finds are only logged.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Lib_IQ_EoL
{
    /// <summary>
    /// Last end-of-line step. It writes the final device settings and service dates, then logs
    /// parameters 0 to 59 and the HMI diagnosis, and writes the results to the database.
    /// </summary>
    public class TC18_Finalize : TC_Base
    {
        TestConfig cfg;
        public TC18_Finalize(TestConfig config, RichTextBox log, LibENET.ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            LogFile = logFile;
            cfg = config;
            testName = "Finalize";
            testNo = "TC18";
        }

        public async Task<int> Start(bool isSkip, bool isAirDevice)
        {
            if (isSkip) { LogSkipMsg(); return 0; }
            int retVal = 0;
            StartTestLog();

            // Mars HMI Drehzahl und Temperatur Einheit setzen auf 0
            eNET.SetDeviceParameter(43, 0.0);

            // Temperatur Einheit ist Mars HMI unabhangig mit Mars und VT gemeinsam!!!
            await Task.Delay(500);

            // Parameter 48 is written only for MARS and 40 only for VTIQ; 32, 49 and 47 go to
            // every type.
            if (cfg.DevType == LibENET.eDevType.MARS)
            {
                //mars EXT 1
                eNET.SetDeviceParameter(48, 2); await Task.Delay(500);
            }
            // auto off
            eNET.SetDeviceParameter(32, 1); await Task.Delay(500);
            // HMI Helligkeit
            eNET.SetDeviceParameter(49, 1); await Task.Delay(500);
            // Mars Garantiemodus 0 
            eNET.SetDeviceParameter(47, 0); await Task.Delay(500);

            if (cfg.DevType == LibENET.eDevType.VTIQ)
            {
                //GK 40
                eNET.SetDeviceParameter(40, 1); await Task.Delay(500);
            }

            //default Wartungs und Servicedaten
            await SetWartungUndService();

            await Task.Delay(1);

            InternalLogMsg("TIVA Parameters after the test:");
            // Reads indexes 0 to 59 one at a time, with no delays.
            int max = 60;
            for (int i = 0; i < max; i++)
            {
                double regVal = eNET.ReadDeviceParameter(i);
                InternalLogMsg("TIVA GK " + i.ToString().PadLeft(2) + " : " + regVal.ToString());
            }

            InternalLogMsg("Next Wartung Date:" + eNET.GetNextWartungDate());
            InternalLogMsg("Next Calibration Date:" + eNET.GetNextKalibDate());
            int val = 0;
            // GetDiagnosePC fills val by reference. A positive count is logged as an error but
            // does not change retVal.
            InternalLogMsg("Diagnose:" + eNET.GetDiagnosePC(ref val));
            if (val > 0)
            {
                InternalLogMsg("ERROR : HMI RESETS ARE DETECTED. CHECK HMI KABEL SHIELDING", eLogMsgColor.Error);
            }

            UpdateDatabank();
            EndTestLog(retVal);
            return retVal;
        }
        /// <summary>
        /// Only writes to the database; nothing read here is checked, so it cannot change the test
        /// result.
        /// </summary>
        void UpdateDatabank()
        {
            InternalLogMsg("Writing the test results to the database...");
            //PRÜFER
            InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, "Prüfer", cfg.PruferName);

            string replyText;
            // These defaults apply to non-MARS devices: 2 firmware versions, friction columns F21
            // to F23 and one calibration coefficient. MARS gets 3 versions, F17 to F22, and K1 to
            // K2.
            int uPcount = 2;
            int frictionCount = 3;
            int frictionColOffset = 20;
            int kalibParCount = 1;
            if (cfg.DevType == LibENET.eDevType.MARS)
            {
                uPcount = 3;
                frictionCount = 6;
                frictionColOffset = 16;
                kalibParCount = 2;
            }



            // mpNo is both the firmware query index and part of the column name.
            for (int mpNo = 1; mpNo <= uPcount; mpNo++)
            {
                replyText = eNET.GetFWVersion(mpNo);
                InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, "Version Firmware " + mpNo.ToString() + " <µP" + mpNo.ToString() + ">", replyText);
            }


            for (int i = 1; i <= frictionCount; i++)
            {
                replyText = eNET.GetFrictionPar(i, cfg.DevType).ToString();
                // The column number is i plus the offset, for example F17 for MARS at i = 1 and
                // F21 otherwise.
                string ColText = "Reibungskoeffizient <F" + (i + frictionColOffset) + "> (µNm*sec/rad)";
                InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, ColText, replyText);
            }


            for (int i = 1; i <= 3; i++)
            {
                // Parameters 12, 13 and 14 go to columns K12 to K14.
                int parNo = i + 11;
                replyText = eNET.ReadDeviceParameter(parNo).ToString();
                string ColText = "Motor DC Offcet <K" + parNo.ToString() + "> (Bit)";
                InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, ColText, replyText);
            }


            for (int i = 1; i <= kalibParCount; i++)
            {
                int parNo = i;
                replyText = eNET.ReadDeviceParameter(parNo).ToString();
                string ColText = "Kalibrierkoeffizient <K" + parNo.ToString() + "> (Nm/A)";
                InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, ColText, replyText);
            }

            replyText = eNET.ReadMotorInertia().ToString();
            InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, "Massenträgheitsmoment <K5> (kg*m²)", replyText);

            replyText = eNET.ReadTMCAmp().ToString();
            // The two column names differ only in spacing.
            InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, cfg.DevType == LibENET.eDevType.MARS ? "Amplitude TMC <MA> (Nm)" : "Amplitude TMC<MA>(Nm)", replyText);

            if (cfg.DevType == LibENET.eDevType.MARS)
            {
                replyText = eNET.ReadDeviceParameter((int)LibENET.eDevPar.TIVA_LiftOffset).ToString();
                InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, "Liftposition Offset <K54> (m)", replyText);

                for (int i = 1; i <= 2; i++)
                {
                    // Parameters 3 and 4 are written as W1 and W2.
                    int parNo = i + 2;
                    replyText = eNET.ReadDeviceParameter(parNo).ToString();
                    string ColText = "Magnetposition <W" + i.ToString() + "> (rad)";
                    InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, ColText, replyText);
                }

                // Electrical angles 1 and 3 are then written under the same W1 and W2 column
                // names, after the parameter values.
                replyText = eNET.GetElectricalAngle(1);
                InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, "Magnetposition <W1> (rad)", replyText);

                replyText = eNET.GetElectricalAngle(3);
                InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, "Magnetposition <W2> (rad)", replyText);
            }
            else
            {
                replyText = eNET.GetElectricalAngle(1);
                InterfaceDB.WriteFieldBySerNo(cfg, cfg.SerialNo, "Magnetposition<M1>(rad)", replyText);
            }

        }

        /// <summary>
        /// Writes the last date as now, a 365-day interval and the next date as now plus 365 days,
        /// 100 ms apart. Always returns 0.
        /// </summary>
        async Task<int> SetWartungUndService()
        {
            eNET.SetLastWartungAndKalibDate(DateTime.Now);
            await Task.Delay(100);
            eNET.SetIntervalMainteance(365);
            await Task.Delay(100);
            eNET.SetNextWartungAndKalibDate(DateTime.Now.AddDays(365));
            await Task.Delay(100);
            return 0;
        }


    }
}
