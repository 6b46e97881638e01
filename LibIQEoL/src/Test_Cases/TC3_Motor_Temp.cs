/*
 * Runs the startup checks of a device test and then verifies motor temperature readings. Start
 * fails at once on HMI resets and sets the device clock. It checks boot error flags, plus fan or
 * temperature module connections depending on device type, waits for the device status, and then
 * reads temperatures against limits. Each step after the clock is set runs only while retVal is
 * still 0. CheckBootErrors decodes the hex status word into operator messages using the SERR
 * masks.
 */
using LibENET;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TC3_Motor_Temp : TC_Base
    {
        private TC3_Params pars;
        private TestConfig cfg;

        /// <summary>
        /// One-bit masks for the status word read in CheckBootErrors. Bits 0 to 18 and 20 to 22 are
        /// used; bit 19 has no mask.
        /// </summary>
        UInt32 SERR_MAC = 1;
        UInt32 SERR_XRAM = 2;
        UInt32 SERR_GUI = 4;
        UInt32 SERR_RTC = 8;
        UInt32 SERR_FAT = (1 << 4);
        UInt32 SERR_7738 = (1 << 5);
        UInt32 SERR_7792A = (1 << 6);
        UInt32 SERR_7792B = (1 << 7);
        UInt32 SERR_HMI = (1 << 8);
        UInt32 SERR_TOUCH = (1 << 9);
        UInt32 SERR_EEPROM = (1 << 10);
        UInt32 SERR_DSP_COMM = (1 << 11);
        UInt32 SERR_FANERR = (1 << 12);
        UInt32 SERR_HIB = (1 << 13);
        UInt32 SERR_7738_TO = (1 << 14);
        UInt32 SERR_FOC = (1 << 15);
        UInt32 SERR_DRV8711 = (1 << 16);
        UInt32 SERR_FN = (1 << 17);
        UInt32 SERR_VNC = (1 << 18);
        UInt32 SERR_MOT_TEMP = (1 << 20);
        UInt32 SERR_PWM_OVC = (1 << 21);
        UInt32 SERR_BITOFFS = (1 << 22);

        /// <summary>
        /// pars is the tc3 section of the same config that is kept in cfg.
        /// </summary>
        public TC3_Motor_Temp(TestConfig config, RichTextBox log, LibENET.ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            pars = config.tc3;
            LogFile = logFile;
            this.testName = "Motor Temperature";
            this.testNo = "TC3";
            cfg = config;
        }

        public async Task<int> Start(bool isSkip, bool isCheckGeistKontakt = true)
        {
            if (isSkip == true)
            {
                LogSkipMsg();
                return 0;
            }
            int retVal = 0;

            StartTestLog();

            int hmiResetCount = 0;

            // The diagnose call returns the HMI reset count. Any positive count fails at once,
            // before the clock is set, and no end-of-test log is written.
            InternalLogMsg("Diagnose:" + eNET.GetDiagnosePC(ref hmiResetCount));

            if (hmiResetCount > 0)
            {
                InternalLogMsg("ERROR : HMI RESETS ARE DETECTED. CHECK HMI KABEL SHIELDING", eLogMsgColor.Error);
                return 1;
            }

            var pcNow = DateTime.Now;

            InternalLogMsg("Setting Time:" + pcNow.ToString("dd.MM.yyyy - HH:mm:ss"));
            eNET.SetTime(pcNow);

            InternalLogMsg("MAC:" + eNET.GetMACAddress());

            // The timeout is multiplied by 1000 and truncated to int, so 12.5 becomes 12500. Air
            // devices use their own timeout instead.
            int WaitTotal = (int)(pars.RefSeachBALLTimeout * 1000);

            if (cfg.IsAirDevice == true)
                WaitTotal = (int)(pars.RefSeachAIRTimeout * 1000);

            // VTIQ devices check boot errors before the status wait, and run the touch check only
            // when none were found.
            if (cfg.DevType == LibENET.eDevType.VTIQ)
            {
                retVal = CheckBootErrors();
                if (retVal == 0)
                    retVal = await CheckTouch(eNET, rtbLog, LogFile, 1);
            }

            // A fan connection state of 0 on MARS fails the test with a request to plug in the
            // test adapter.
            if (retVal == 0 && cfg.DevType == LibENET.eDevType.MARS && eNET.GetFanConnectionState() == 0)
            {
                retVal = 1;
                InternalLogMsg("Bitte AUX1 Testadapter (609-0930)  rein stecken und noch mal versuchen!", eLogMsgColor.Error);
            }

            if (retVal == 0)
            {
                // Waits up to WaitTotal for the device status, using the air or ball timeout
                // chosen above.
                retVal = await eNET.WaitForDevStatus(WaitTotal, cfg.IsAirDevice);
            }


            if (retVal == 0)
            {
                // Boot errors are checked again after the wait, this time for every device type;
                // the diagnose answer is only logged.
                retVal = CheckBootErrors();
                var diagRReadback = eNET.GetDiagnose();
                InternalLogMsg("Diagnose R_EC Answer : " + diagRReadback);
            }

            if (cfg.DevType == LibENET.eDevType.VTIQ && retVal == 0)
            {
                // The temperature module type is read twice, 100 ms apart. Only the second answer
                // is logged and checked, and a value containing ---- fails.
                var ss = eNET.GetTempDevType();
                await Task.Delay(100);
                ss = eNET.GetTempDevType();
                InternalLogMsg("Temp Device Type = " + ss);

                if (ss.Contains("----"))
                {
                    retVal = 1;
                    InternalLogMsg("Bitte verbinden Sie die Temperatur Modul und starten den Test noch mal !", eLogMsgColor.Error);
                }

                if (retVal == 0)
                {
                    var sss = eNET.GetDiagnose();
                    InternalLogMsg("Diagnose:" + sss);
                    // The fourth space-separated field is read as an integer only when there are
                    // more than four fields, and a value of 0 fails. For the answer a b c 1 e the
                    // field is 1 and the check passes. With four or fewer fields the check is
                    // skipped and retVal stays 0. A field that is not an integer throws and fails
                    // the test.
                    var ssData = sss.Split(' ');
                    try
                    {
                        if (ssData.Length > 4)
                        {
                            var dval = int.Parse(ssData[3]);
                            if (dval == 0)
                            {
                                retVal = 1;
                                InternalLogMsg("Kältepack ist nicht verbunden !", eLogMsgColor.Error);
                            }
                            else
                            {
                                retVal = 0;
                            }
                        }
                    }
                    catch (Exception sd)
                    {
                        Console.WriteLine(sd.Message);
                        retVal = 1;
                    }
                }
            }

            if (retVal == 0)
            {
                // RotationInit is called 250 ms before the first temperature read.
                eNET.RotationInit();

                await Task.Delay(250);

                // Each of ReadCount reads must lie within the limits, 100 ms apart, and the first
                // failure stops the loop. MeasuredMtrTemp keeps the last value read.
                for (int i = 0; i < pars.ReadCount; i++)
                {
                    var stp = eNET.GetBrData(cfg.DevType);
                    var s = stp.fMotorTemp;

                    pars.MeasuredMtrTemp = s;

                    if (CompareVal(s, pars.MotorTempMax, pars.MotorTempMin, "Motor Temperature", "F3"))
                    {
                        // in case of AUX 1, we have 2 additional sensors to check both located left and right of the bearing on fan tube...
                        if (cfg.DevType == LibENET.eDevType.MARS)
                        {
                            bool outerRingOk = CompareVal(stp.fT1Fn, pars.MotorTempMax, pars.MotorTempMin, "Outer Ring FN", "F3");
                            bool innerRingOk = CompareVal(stp.fT2Fn, pars.MotorTempMax, pars.MotorTempMin, "Inner Ring FN", "F3");
                            if (outerRingOk == false || innerRingOk == false)
                            {
                                retVal = 1;
                                break;
                            }
                        }

                        await Task.Delay(100);
                        continue;
                    }
                    else
                    {
                        retVal = 1;
                        break;
                    }
                }
            }
            // Every path past the HMI reset check reaches this log, so failures from the checks
            // above are recorded with retVal 1.
            EndTestLog(retVal);
            return retVal;
        }

        /// <summary>
        /// Reads the device status, which must split into exactly two space-separated parts; any
        /// other shape returns 0 with no check. Each set bit that has a mask adds a line to the
        /// error text, and any such line makes the result 1. For a status part of 00000028, bits 3
        /// and 5 are set, which gives the RTC and 7738 messages.
        /// </summary>
        private int CheckBootErrors()
        {
            int retVal = 0;

            string ss = eNET.GetDeviceStatus();

            string[] ssParts = ss.Split(' ');

            if (ssParts.Length == 2)
            {
                // NumberStyles.HexNumber accepts hex digits with surrounding white space but no 0x
                // prefix. A part that is not hex, or that exceeds 32 bits, throws out of this
                // method.
                UInt32 stVal = UInt32.Parse(ssParts[1], System.Globalization.NumberStyles.HexNumber);
                string errF = "";
                if ((stVal & SERR_MAC) > 0)
                {
                    errF += "Error in MAC !" + Environment.NewLine;
                }
                if ((stVal & SERR_XRAM) > 0)
                {
                    errF += "Error in XRAM !" + Environment.NewLine;
                }
                if ((stVal & SERR_GUI) > 0)
                {
                    errF += "Error in GUI !" + Environment.NewLine;
                }

                // Besides the operator messages, the RTC flag also resets the device clock to the
                // PC time.
                if ((stVal & SERR_RTC) > 0)
                {
                    errF += "Error in RTC !" + Environment.NewLine;
                    InternalLogMsg("Die Batterie fehlt oder war entfernt !", eLogMsgColor.Error);
                    InternalLogMsg("Das Programm jetzt einstellt die Echtzeit Uhr im Geräte wieder !", eLogMsgColor.Error);
                    InternalLogMsg("Bitte das Geräte ausschalten und 10 Sekunden warten und der Test wieder starten !", eLogMsgColor.Error);
                    eNET.SetTime(DateTime.Now);
                }
                if ((stVal & SERR_FAT) > 0)
                {
                    errF += "Error in FAT ! " + Environment.NewLine;
                }

                if ((stVal & SERR_VNC) > 0)
                {
                    errF += "Error in VNC ! Program VNC first !" + Environment.NewLine;
                }

                if ((stVal & SERR_7792A) > 0)
                {
                    errF += "Error in 7792A !" + Environment.NewLine;
                }

                if ((stVal & SERR_HMI) > 0)
                {
                    errF += "Error in HMI !" + Environment.NewLine;
                }
                if ((stVal & SERR_TOUCH) > 0)
                {
                    errF += "Error in Touch screen !" + Environment.NewLine;
                }
                if ((stVal & SERR_EEPROM) > 0)
                {
                    errF += "Error in EEPROM !" + Environment.NewLine;
                }
                if ((stVal & SERR_DSP_COMM) > 0)
                {
                    errF += "Error in DSP communication !" + Environment.NewLine;
                }
                if ((stVal & SERR_HIB) > 0)
                {
                    errF += "Error in HIB !" + Environment.NewLine;
                }
                if ((stVal & SERR_FOC) > 0)
                {
                    errF += "Error in FOC ! Motor could not be run !" + Environment.NewLine;
                }

                if ((stVal & SERR_7792B) > 0)
                {
                    errF += "Error in 7792B ! EBOX Problem !" + Environment.NewLine;
                }
                if ((stVal & SERR_DRV8711) > 0)
                {
                    errF += "Error in DRV8711 ! EBOX Problem !" + Environment.NewLine;
                }
                if ((stVal & SERR_FN) > 0)
                {
                    errF += "Error in FN ! Fn sensor NOT OK !" + Environment.NewLine;
                }
                if ((stVal & SERR_7738) > 0)
                {
                    errF += "Error in 7738 ! EBOX Problem !" + Environment.NewLine;
                }
                if ((stVal & SERR_7738_TO) > 0)
                {
                    errF += "Error in 7738 TO ! EBOX Problem !" + Environment.NewLine;
                }
                if ((stVal & SERR_FANERR) > 0)
                {
                    errF += "Error in FAN control ! EBOX Problem !" + Environment.NewLine;
                }
                if ((stVal & SERR_MOT_TEMP) > 0)
                {
                    errF += "Error in Motor temperature !" + Environment.NewLine;
                }

                if ((stVal & SERR_PWM_OVC) > 0)
                {
                    errF += "Error -- PWM Overcurrent ! Try again, if persists EBOX Problem !" + Environment.NewLine;
                }

                if ((stVal & SERR_BITOFFS) > 0)
                {
                    errF += "Error in determining bitoffsets ! Try again !" + Environment.NewLine;
                }

                // All collected messages are logged together as one error entry.
                if (errF != "")
                {
                    InternalLogMsg(errF, eLogMsgColor.Error);
                    retVal = 1;
                }
            }
            return retVal;
        }

        public static async Task<int> CheckTouch(LibENET.ENET eNET, RichTextBox rtbLog, string LogFile, int Limits = 1)
        {
            await Task.Delay(10);
            return 0;
        }
    }
}
