/*
 * Runs the oil-setup test step, which checks that the temperature module, the measuring geometry
 * and (on MARS) the lift gap match each other and then brings the probe to a target temperature.
 * Start assigns the device type and stops the motor. It then runs the module check for VTIQ or
 * MARS, CheckMeasGeo and CheckGap in a chain, where each returns true on failure and a later check
 * runs only after the earlier ones pass. The module checks set Bauform, which CheckMeasGeo and
 * CheckGap branch on, and CheckMeasGeo sets istTemp, which Start uses as its temperature setpoint.
 * QuerySensorStatus, ShowInsertToolBox and their window helpers share the wnd and LblInsertToolBox
 * fields: the dialog is closed either by its cancel button or by the poller once a geometry is
 * recognized.
 */
using LibENET;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lib_IQ_EoL
{
    public class TC20_RecognizeOilSetup : TC_Base
    {
        /// <summary>
        /// Dialog built by ShowInsertToolBox; QuerySensorStatus and the cancel button close it, and
        /// it stays null until the dialog is first built.
        /// </summary>
        Window wnd;
        TestConfig cfg;
        /// <summary>
        /// Temperature setpoint for Start, set to istTempPlatte (12) or istTempCylinder (20) by
        /// CheckMeasGeo or QuerySensorStatus; it keeps its default of 0 until one of them matches a
        /// geometry.
        /// </summary>
        float istTemp;
        /// <summary>
        /// Half-width of the accepted gap window in CheckGap, applied to both GapPlatte and
        /// GapCylinder.
        /// </summary>
        float GapTolerance = 0.25f;
        float istTempPlatte = 12f;
        float GapPlatte = 0.5f;
        /// <summary>
        /// Only appears in prompt texts; matching against the sensor name uses ToolPlatte and the
        /// literal "CC25".
        /// </summary>
        string ToolName2 = "P35 Measuring Geometry";
        string ToolPlatte = "P35";
        float istTempCylinder = 20f;
        float GapCylinder = 5.5f;
        string ToolCylinder = "CC25 Measuring Geometry";

        public enum eBauForm { None, Platte, Cylinder }
        /// <summary>
        /// Set only by the temperature-module checks. When parsing fails it keeps its previous
        /// value (None at first), and CheckMeasGeo and CheckGap branch on it.
        /// </summary>
        public eBauForm Bauform;

        /// <summary>
        /// Prompt label created in ShowInsertToolBox and rewritten by QuerySensorStatus when the
        /// detected geometry name changes.
        /// </summary>
        Label LblInsertToolBox;
        public TC20_RecognizeOilSetup(TestConfig config, RichTextBox log, ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            LogFile = logFile;
            cfg = config;
            testName = "Recognize Oil Setup";
            testNo = "TC20";
        }

        /// <summary>
        /// Returns 0 on pass or skip and 1 on any failure; the geometry/gap checks must pass before
        /// any temperature control starts.
        /// </summary>
        public async Task<int> Start(bool isSkip)
        {
            int retVal = 0;

            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            StartTestLog();

            // Assign DevType here
            cfg.DevType = eNET.AssignDevType(ref cfg.IsAirDevice);
            // An Unknown type also leaves check at true below, so this path ends in the
            // configuration message box and returns 1.
            if (cfg.DevType == eDevType.Unknown)
            {
                retVal = 1;
            }

            // Stop Motor
            eNET.StopMotor();
            await Task.Delay(250);

            // check means "problem found": it starts true so that an unsupported device type
            // fails. Each Check* method returns true on failure, so CheckMeasGeo runs only after a
            // good module check, and the gap is checked only on MARS after both pass.
            bool check = true;
            if (cfg.DevType == eDevType.VTIQ)
                check = CheckTemperatureModuleVTIQ();

            else if (cfg.DevType == eDevType.MARS)
                check = CheckTemperatureModuleMARS();

            else InternalLogMsg("Device type must be either VTIQ or MARSIQ, other devices are not supported !");


            // Besides validating the geometry, CheckMeasGeo picks istTemp, so the temperature
            // steps below depend on it having returned false.
            if (!check) check = CheckMeasGeo();
            if (!check && cfg.DevType == eDevType.MARS)
                check = CheckGap();

            if (check)
            {
                MessageBox.Show("Before starting oil calibration, please be sure that you have already done the following:" + Environment.NewLine +
                    "1 - You have attached a Platte or Cylindrical Temperature Module." + Environment.NewLine +
                    "2 - You have attached the correct measurement geometry. (PP35 or CC25)" + Environment.NewLine +
                    "3 - You have done null point detection." + Environment.NewLine +
                    "4 - You have filled the AW2000 to gap." + Environment.NewLine +
                    "5 - You have moved to the gap. (For PP35 0.5mm, For CC25 5.7mm)" + Environment.NewLine
                    , "Test Configuration Error",
                    MessageBoxButton.OK, MessageBoxImage.Stop);
                return 1;
            }

            this.InternalLogMsg("Test configuration is OK, starting the test...");

            // Set temperature
            float tol = 0.3f;
            // istTemp is 12 for a Platte module with P35, or 20 for a Cylinder module with CC25.
            eNET.SetTemperature(istTemp);
            eNET.StartTemperatureControl();
            InternalLogMsg("Before the test start, temperature must be around " + istTemp + "° Celsius.", eLogMsgColor.Indigo);
            // The window is exclusive at both ends; for istTemp 12 it accepts readings strictly
            // between 11.7 and 12.3.
            double istTempRangeLow = istTemp - tol;
            double istTempRangeHigh = istTemp + tol;

            double Temp = eNET.GetTemperature();
            InternalLogMsg("Measured temperature: " + Temp + "° Celsius");

            // If the first reading is already inside the window, both the heating wait and the
            // stabilization wait are skipped.
            if (Temp > istTempRangeLow && Temp < istTempRangeHigh)
            {
                InternalLogMsg("Probe is already at the desired temperature. Continuing...");
                retVal = 0;
            }
            else
            {
                InternalLogMsg("Setting the temperature to " + istTemp + " ° Celsius and waiting for it to stabilize...", eLogMsgColor.Indigo);
                InternalLogMsg("Please do nothing and simply wait this time...");

                int SampTime = 10;

                int TempCheckLimit = 50;

                // The loop runs for i = 0..50 inclusive, so it takes up to 51 readings 10 s apart
                // (about 510 s) and aborts with 1 after the last reading misses the window.
                for (int i = 0; i <= TempCheckLimit; i++)
                {
                    await Task.Delay(SampTime * 1000);
                    Temp = eNET.GetTemperature();
                    InternalLogMsg("Measured temperature after " + ((i + 1) * SampTime).ToString().PadLeft(4) + " seconds is " + Temp + " ° Celsius");
                    if (Temp > istTempRangeLow && Temp < istTempRangeHigh)
                    {
                        InternalLogMsg("Reached target temperature, now waiting for it to stabilize.");
                        break;
                    }
                    if (i == TempCheckLimit)
                    {
                        InternalLogMsg("Target temperature can not be reached in the given time. Aborting test !", eLogMsgColor.Error);
                        return 1;
                    }
                }
                // Waits WaitTimeOilCalib − 1 whole minutes; for example, a value of 5 logs 4, 3,
                // 2, 1 remaining minutes with a 60 s delay after each, and a value of 1 or less
                // waits not at all.
                for (int i = 1; i < cfg.WaitTimeOilCalib; i++)
                {
                    InternalLogMsg("Waiting for " + (cfg.WaitTimeOilCalib - i) + " more minutes for temperature to stabilize..");
                    await Task.Delay(60000);
                }

                InternalLogMsg("Temperature stabilized, going on with the test...");
            }

            EndTestLog(retVal);
            return retVal;
        }

        /// <summary>
        /// Parses the VTIQ temperature-module string to classify the module as Platte or Cylinder.
        /// It sets Bauform and returns false on success, or returns true and leaves Bauform
        /// unchanged.
        /// </summary>
        bool CheckTemperatureModuleVTIQ()
        {
            bool retVal = false;
            char plattenform;

            string SensType = eNET.GetTempDevType();
            //TPSensor: TP:K2TP-P35-12

            InternalLogMsg("Temperature Module Type : " + SensType);
            // After "TP:" is removed, the text is split on '-', and the form code is taken from
            // the second segment.
            string[] arrString = SensType.Replace("TP:", "").Split(new char[] { '-' });
            // Splits: K2TP - P35 - 12 in 0|1|2
            if (arrString.Length >= 2)
            {

                string sDATA = arrString[1];
                if (sDATA.Length >= 2)
                {
                    // The second character of the second segment is the form code; for example, a
                    // segment "P15" gives '1' and a segment "P25" gives '2'.
                    plattenform = sDATA[1];

                    InternalLogMsg(sDATA);

                    // '1' or '5' means Platte and '2' or '6' means Cylinder; any other character,
                    // or too few segments or characters, returns true.
                    if (plattenform == '1' || plattenform == '5')
                    {
                        InternalLogMsg("Temperature Module with Platte form detected.", eLogMsgColor.TestPass);
                        Bauform = eBauForm.Platte;
                    }
                    else if (plattenform == '2' || plattenform == '6')
                    {
                        InternalLogMsg("Temperature Module with Cylinder form detected.", eLogMsgColor.TestPass);
                        Bauform = eBauForm.Cylinder;
                    }
                    else
                    {
                        InternalLogMsg("Form of your Temperature Module is not correct for this test, it needs to be either Platte or Cylinder !", eLogMsgColor.Error);
                        retVal = true;
                    }
                }
                else
                {
                    InternalLogMsg("Temperature Module is not correct for this test !", eLogMsgColor.Error);
                    retVal = true;
                }
            }
            else
            {
                InternalLogMsg("Temperature Module is not correct for this test !", eLogMsgColor.Error);
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Same classification as CheckTemperatureModuleVTIQ, but for the MARS format, where the
        /// module string carries '|'-separated parts and only the part before the first '|' is
        /// parsed.
        /// </summary>
        bool CheckTemperatureModuleMARS()
        {
            bool retVal = false;
            char plattenform;

            string SensType = eNET.GetTempDevType();

            InternalLogMsg("Temperature Module Type : " + SensType);
            //TPSensor: [A0] TP:K2TP-P35-12

            string[] arrStrPipe = SensType.Split('|');
            // A string without any '|' is rejected outright, even if its first part would parse.
            if (arrStrPipe.Length > 1)
            {
                string[] arrString = arrStrPipe[0].Replace("TP:", "").Split(new char[] { '-' });
                // Splits: K2TP - P35 - 12 in 0|1|2
                if (arrString.Length >= 2)
                {

                    string sDATA = arrString[1];
                    if (sDATA.Length >= 2)
                    {
                        plattenform = sDATA[1];

                        if (plattenform == '1' || plattenform == '5')
                        {
                            InternalLogMsg("Temperature Module with Platte form detected.", eLogMsgColor.TestPass);
                            Bauform = eBauForm.Platte;
                        }
                        else if (plattenform == '2' || plattenform == '6')
                        {
                            InternalLogMsg("Temperature Module with Cylinder form detected.", eLogMsgColor.TestPass);
                            Bauform = eBauForm.Cylinder;
                        }
                        else
                        {
                            InternalLogMsg("Form of your Temperature Module is not correct for this test, it needs to be either Platte or Cylinder !", eLogMsgColor.Error);
                            retVal = true;
                        }
                    }
                    else
                    {
                        InternalLogMsg("Temperature Module is not correct for this test !", eLogMsgColor.Error);
                        retVal = true;
                    }
                }
                else
                {
                    InternalLogMsg("Temperature Module is not correct for this test !", eLogMsgColor.Error);
                    retVal = true;
                }
            }
            else
            {
                InternalLogMsg("Temperature Module is not correct for this test !", eLogMsgColor.Error);
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Checks that the inserted measuring geometry fits Bauform and, on a match, sets istTemp.
        /// It returns false on a match and true otherwise, including when Bauform is None.
        /// </summary>
        bool CheckMeasGeo()
        {
            bool retVal = true;

            // Sensor data is always requested as MARS, whatever cfg.DevType is.
            SensData data = eNET.GetSensData(eDevType.MARS);

            InternalLogMsg("Inserted Measuring Geometry Type:" + data.szName);
            InternalLogMsg("Inserted Measuring Geometry Serial No:" + data.szSerNum);

            if (Bauform == eBauForm.Platte)
            {
                // Plain substring match on the reported name, so any name containing "P35" is
                // accepted for a Platte module.
                if (data.szName.Contains(ToolPlatte))
                {
                    istTemp = istTempPlatte;
                    retVal = false;
                    InternalLogMsg("Meas. Geo. matches the Temp. Module.", eLogMsgColor.TestPass);
                }
                else
                {
                    // This text is only written to the log; the dialog label is not touched here.
                    string LblInsertToolBoxContent = "Please insert the correct measuring geometry.";
                    LblInsertToolBoxContent += Environment.NewLine + "Expected Geometry : " + ToolPlatte;
                    InternalLogMsg(LblInsertToolBoxContent);
                }
            }
            else if (Bauform == eBauForm.Cylinder)
            {
                if (data.szName.Contains("CC25"))
                {
                    istTemp = istTempCylinder;
                    retVal = false;
                    InternalLogMsg("Meas. Geo. matches the Temp. Module.", eLogMsgColor.TestPass);
                }
                else
                {
                    string LblInsertToolBoxContent = "Please insert the correct measuring geometry.";
                    LblInsertToolBoxContent += Environment.NewLine + "Expected Geometry : " + ToolCylinder;

                    InternalLogMsg(LblInsertToolBoxContent);
                }
            }
            else
            {
                // With no known Bauform the hint names the cylinder geometry, and the method still
                // returns true.
                string LblInsertToolBoxContent = "Please insert the correct measuring geometry.";
                LblInsertToolBoxContent += Environment.NewLine + "Expected Geometry : " + ToolCylinder;

                InternalLogMsg(LblInsertToolBoxContent);
            }

            return retVal;

        }

        /// <summary>
        /// Checks the current lift gap against the nominal gap for Bauform and returns false only
        /// when the gap is inside the tolerance window.
        /// </summary>
        bool CheckGap()
        {
            bool retVal = true;

            double Currentgap = eNET.GetLiftGap();

            InternalLogMsg("Measured Gap : " + Currentgap.ToString("F3") + " mm");

            if (Bauform == eBauForm.Platte)
            {
                // Exclusive window: for Platte 0.5 ± 0.25, so values strictly between 0.25 and
                // 0.75 pass, and for Cylinder values strictly between 5.25 and 5.75 pass.
                if ((Currentgap > (GapPlatte - GapTolerance)) && (Currentgap < (GapPlatte + GapTolerance)))
                {
                    retVal = false;
                }
                else
                {
                    InternalLogMsg("Gap is not suitable. It should be " + GapPlatte + " mm. ", eLogMsgColor.Error);
                }
            }
            else if (Bauform == eBauForm.Cylinder)
            {
                if ((Currentgap > (GapCylinder - GapTolerance)) && (Currentgap < (GapCylinder + GapTolerance)))
                {
                    retVal = false;
                }
                else
                {
                    InternalLogMsg("Gap is not suitable. It should be " + GapCylinder + " mm. ", eLogMsgColor.Error);
                }
            }

            // When Bauform is None, neither branch runs and the method returns true without
            // logging a reason.
            return retVal;
        }

        /// <summary>
        /// Polls the geometry sensor until a P35 or CC25 geometry appears or the token is
        /// cancelled. On a match it sets istTemp, closes wnd and returns 0; on cancellation it
        /// returns 1.
        /// </summary>
        private async Task<int> QuerySensorStatus(CancellationToken tkn)
        {
            int retVal = 1;

            int QueryWaitTime = 200;
            // Evaluates to 10,000,000,000 / 200 = 50,000,000 polls, so in practice the loop ends
            // on detection or cancellation.
            int WaitCnt = (int)((10000.0 * 1000000) / QueryWaitTime);

            string preGeoName = "";

            await Task.Delay(500);

            // A beep plays on every 20th poll, that is, roughly every 4 s plus the time the sensor
            // queries take.
            for (int i = 0; i < WaitCnt; ++i)
            {
                // Make a bip noise
                if (i % 20 == 0) System.Media.SystemSounds.Beep.Play();

                if (tkn.IsCancellationRequested) break;

                SensData s = eNET.GetSensData(eDevType.MARS);

                // The P35 check runs first, so a name containing both substrings is treated as
                // Platte (12 °C).
                if (s.szName.Contains(ToolPlatte) || s.szName.Contains("CC25"))
                {
                    if (s.szName.Contains(ToolPlatte))
                    {
                        istTemp = istTempPlatte;
                    }
                    else
                    {
                        istTemp = istTempCylinder;
                    }
                    InternalLogMsg("Meas. Geo. detected with serial no:" + s.szSerNum);

                    await Task.Delay(20);

                    // Closing the dialog ends the blocking ShowDialog in ShowInsertToolBox.
                    if (wnd != null)
                        wnd.Close();

                    retVal = 0;
                    break;
                }
                else
                {
                    // The log and label are updated only when the reported name changes, so a
                    // geometry that stays wrong is not logged every 200 ms.
                    if (s.szName != preGeoName)
                    {
                        InternalLogMsg("Inserted Measuring Geometry Type:" + s.szName);
                        InternalLogMsg("Inserted Measuring Geometry Serial No:" + s.szSerNum);
                        string LblInsertToolBoxContent = "Please insert the correct measuring geometry.";
                        LblInsertToolBoxContent += Environment.NewLine + "Expected Geometry : " + ToolCylinder + " or " + ToolName2;
                        LblInsertToolBoxContent += Environment.NewLine + "Detected Geometry : " + s.szName;

                        // Relies on LblInsertToolBox having been created by ShowInsertToolBox
                        // first.
                        ChangeLabelText(LblInsertToolBox, LblInsertToolBoxContent);
                        preGeoName = s.szName;
                    }
                }

                await Task.Delay(QueryWaitTime);
            }

            return retVal;
        }

        /// <summary>
        /// Builds and shows the modal insert-geometry dialog with a prompt label and a cancel
        /// button, and returns once the dialog is closed.
        /// </summary>
        private async Task<int> ShowInsertToolBox()
        {
            // The await hands control back to the caller before the window is built; the rest
            // continues on the captured synchronization context.
            await Task.Delay(1);

            int retVal = 1;

            wnd = new Window();
            wnd.Loaded += Wnd_Loaded;
            wnd.Height = 160;
            wnd.Width = 800;

            StackPanel sPanel = new StackPanel();
            sPanel.Orientation = Orientation.Vertical;
            sPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            sPanel.VerticalAlignment = VerticalAlignment.Stretch;

            LblInsertToolBox = new Label()
            {
                Content = "Please insert " + ToolCylinder + " or " + ToolName2,
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                MinHeight = 90,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
            };

            sPanel.Children.Add(LblInsertToolBox);
            sPanel.Children.Add(ConstructCancelButton());

            wnd.Title = "Insert Calibration Tool";
            wnd.Content = sPanel;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            wnd.Activate();
            // ShowDialog blocks until wnd.Close is called, either by BtnCancel_Click or by
            // QuerySensorStatus.
            wnd.ShowDialog();

            // Returns 1 whichever way the dialog was closed, so the outcome has to come from the
            // poller.
            return retVal;
        }

        /// <summary>
        /// Activates the window once it is loaded so the dialog comes to the front.
        /// </summary>
        private void Wnd_Loaded(object sender, RoutedEventArgs e)
        {
            wnd.Activate();
        }

        /// <summary>
        /// Builds the full-width cancel button; its click handler closes wnd.
        /// </summary>
        Button ConstructCancelButton()
        {
            Button btnCancel = new Button()
            {
                Content = "CANCEL",
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(10, 0, 10, 0)
            };
            btnCancel.Click += BtnCancel_Click;
            btnCancel.VerticalAlignment = VerticalAlignment.Bottom;
            btnCancel.VerticalContentAlignment = VerticalAlignment.Center;
            btnCancel.HorizontalAlignment = HorizontalAlignment.Stretch;

            return btnCancel;
        }

        /// <summary>
        /// Builds a stretching image and loads the calibration-tool picture from the assembly
        /// resources. Any load error is written to the console, and the image is returned without a
        /// source.
        /// </summary>
        Image ConstructImage()
        {
            Image img = new Image();
            img.HorizontalAlignment = HorizontalAlignment.Stretch;
            img.VerticalAlignment = VerticalAlignment.Stretch;


            try
            {
                // The resource assembly name is the manifest module name up to its first dot; for
                // example, "LibIQEoL.dll" gives "LibIQEoL".
                img.Source = doGetImageSourceFromResource(GetType().Assembly.ManifestModule.Name.Split('.')[0], "Resources/OilCalibTool.jpg");
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }

            return img;
        }

        /// <summary>
        /// Closing wnd here ends ShowDialog, while a QuerySensorStatus poller keeps running until
        /// its token is cancelled.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            wnd.Close();
        }

    }
}
