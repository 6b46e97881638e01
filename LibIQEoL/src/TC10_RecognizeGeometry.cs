/*
 * Waits for the calibration tool to be inserted before a force calibration, then loads the tool's
 * mass and last calibration date. Start runs two tasks on the UI dispatcher. QuerySensorStatus
 * polls the device's sensor data about every 200 ms, and ShowInsertToolBox shows a modal dialog
 * with a picture, a status label and a cancel button. The static wnd and lbl fields link the two:
 * the poll updates the label and closes the window once the tool is found, and Start takes
 * whichever task finishes first as the outcome. On a name match, GetToolPropertiesFromDatabase
 * looks up the serial number in the calibration-tool log strings and stores the mass in grams in
 * cfg.tc12.CalibToolWeight. Start returns 0 when the tool is recognized and 1 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LibENET;

namespace Lib_IQ_EoL
{

    public class TC10_RecognizeGeometry : TC_Base
    {
        private TC10_Params pars;
        /// <summary>
        /// Static so that the static dialog helpers and the instance poll share one window; it
        /// holds the most recently created dialog.
        /// </summary>
        public static Window wnd;
        private TestConfig cfg;
        private bool DEBUG_FAKE_CALIB_TOOL;
        /// <summary>
        /// Created in ShowInsertToolBox; QuerySensorStatus writes to it only after its initial 500
        /// ms delay, by which time the dialog normally exists.
        /// </summary>
        private static Label lbl;
        /// <summary>
        /// Compared with the sensor's reported name with spaces removed and case ignored.
        /// </summary>
        protected static string CalibToolName = "Calib Tool";

        public TC10_RecognizeGeometry(TestConfig config, RichTextBox log, ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            pars = config.tc10;
            LogFile = logFile;
            cfg = config;
            testName = "Recognize Geometry";
            testNo = "TC10";
        }

        public async Task<int> Start(bool isSkip)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }
            // Stays 1 (fail) unless the sensor poll finishes first and returns 0.
            int retVal = 1;
            StartTestLog();
            eNET.StopMotor();
            await Task.Delay(250);
            eNET.MoveHubMagnet(HubMagnetPos.Down);
            await Task.Delay(250);

            // Cancelled as soon as either task ends, so the poll stops when the user closes the
            // dialog.
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;
            // Invoke runs the async lambda on the UI thread and returns its Task, which is
            // awaited, so Start resumes only after the whole dialog exchange has finished.
            await Application.Current.Dispatcher.Invoke<Task>(async () =>
            {
                Task<int> sensorTask = QuerySensorStatus(token);
                // Shown modally after a 1 ms yield; ShowDialog's nested message loop keeps running
                // the poll's continuations on the same thread.
                Task dialogTask = ShowInsertToolBox("Insert Calibration Tool", "Please insert the Calibration Tool", "Resources/CalibToolPic.jpg", 700);
                await Task.WhenAny(dialogTask, sensorTask);
                cts.Cancel();
                // A completed sensor task means the poll ended first. Otherwise the dialog was
                // closed first, through CANCEL or the window's close button, and retVal stays 1.
                if (sensorTask.IsCompleted)
                {
                    retVal = sensorTask.Result;
                    if (wnd != null)
                    {
                        wnd.Close();
                    }
                }
                else
                {
                    InternalLogMsg("Job cancelled via user action, Calib Tool was not inside the device.", eLogMsgColor.Error);
                }
            });

            EndTestLog(retVal);
            return retVal;
        }

        private async Task<int> QuerySensorStatus(CancellationToken tkn)
        {
            int retVal = 1;
            int QueryWaitTime = 200;
            // 1e10 / 200 gives 50,000,000 polls, so in practice the loop ends only on detection or
            // cancellation.
            int WaitCnt = (int)(1e10 / QueryWaitTime);
            string preGeoName = "";
            await Task.Delay(500);
            for (int i = 0; i < WaitCnt; i++)
            {
                // Beeps on polls 0, 20, 40 and so on, about every 4 s given the 200 ms wait plus
                // read time.
                if (i % 20 == 0)
                {
                    System.Media.SystemSounds.Beep.Play();
                }
                // Checked once per poll, so cancellation takes effect within one poll interval.
                if (tkn.IsCancellationRequested)
                {
                    break;
                }
                SensData sensData = eNET.GetSensData(cfg.DevType);
                // Names are compared without spaces or case, so "calibtool" matches "Calib Tool".
                // The database lookup runs only for a matching name. A failed lookup shows a
                // blocking message box and polling continues, so the lookup repeats on each poll
                // while that tool stays in.
                if (sensData.szName.Replace(" ", "").ToLower() == CalibToolName.Replace(" ", "").ToLower() && GetToolPropertiesFromDatabase(sensData.szSerNum))
                {
                    InternalLogMsg("Calib tool detected with serial no:" + sensData.szSerNum);
                    ChangeLabelText(lbl, "Geometry is IN...");
                    ChangeLabelBackground(lbl, Brushes.Honeydew);
                    // Leaves the "Geometry is IN..." label visible for half a second before
                    // closing the dialog.
                    await Task.Delay(500);
                    if (wnd != null)
                    {
                        wnd.Close();
                    }
                    retVal = 0;
                    break;
                }
                // Logs the geometry only when its name differs from the previous poll's, so a
                // steady reading does not add a log line every 200 ms.
                if (sensData.szName != preGeoName)
                {
                    InternalLogMsg("Inserted Measuring Geometry Type:" + sensData.szName);
                    InternalLogMsg("Inserted Measuring Geometry Serial No:" + sensData.szSerNum);
                    preGeoName = sensData.szName;
                }
                else if (DEBUG_FAKE_CALIB_TOOL)
                {
                    // Reached only when DEBUG_FAKE_CALIB_TOOL is set and the name is unchanged
                    // since the previous poll. After 10 s the default tool values are applied and
                    // the poll succeeds without a database match.
                    await Task.Delay(10000);
                    if (UseDefaultToolValues())
                    {
                        if (wnd != null)
                        {
                            wnd.Close();
                        }
                        retVal = 0;
                        break;
                    }
                }
                await Task.Delay(QueryWaitTime);
            }
            return retVal;
        }

        /// <summary>
        /// Uses today's date in dd.MM.yyyy form and a fixed 233.4 g reference mass in place of
        /// database values; always reports success.
        /// </summary>
        private bool UseDefaultToolValues()
        {
            pars.LastCalibDate = DateTime.Now.ToString("dd.MM.yyyy");
            cfg.tc12.CalibToolWeight = 233.4;
            return true;
        }

        /// <summary>
        /// Returns true only when GetMassValue finds a mass above zero and the matching entry's
        /// last line parses as a date. On success the date goes to pars.LastCalibDate and the mass
        /// in grams to cfg.tc12.CalibToolWeight.
        /// </summary>
        private bool GetToolPropertiesFromDatabase(string sensSerNo)
        {
            bool result = false;
            double massVal = 0d;
            int entryIdx = 0;
            // Each string is one tool entry; GetMassValue reports which entry index supplied the
            // mass.
            List<string> logStrings = InterfaceDB.GetCalibToolLogStrings(cfg);
            if (GetMassValue(sensSerNo, logStrings, ref massVal, ref entryIdx))
            {
                // The date comes from the last '\n'-separated line of the entry the mass came from.
                // DateTime.Parse throws if that line is not a date.
                string calibDate = DateTime.Parse(logStrings[entryIdx].Split('\n').Last()).ToString("dd.MM.yyyy");
                if (calibDate != "")
                {
                    result = true;
                    pars.LastCalibDate = calibDate;
                    cfg.tc12.CalibToolWeight = massVal;
                    InternalLogMsg("Pruefmittel Database Read for " + sensSerNo);
                    InternalLogMsg("Mass: " + massVal.ToString() + " g");
                    InternalLogMsg("Last Calib. Date: " + pars.LastCalibDate);
                    // Finds entries that contain the mass in kilograms as formatted by the current
                    // culture, so 233.4 g is searched as 0.2334, and logs the first one found.
                    List<string> matches = logStrings.Where(s => s.Contains((massVal / 1000d).ToString())).ToList();
                    if (matches.Count > 0)
                    {
                        InternalLogMsg("From Prüfmittel Datenbank:", eLogMsgColor.Indigo);
                        InternalLogMsg(matches[0]);
                    }
                }
            }
            else
            {
                string msg = "Can not get the values from the pruefmitteldatabase" + Environment.NewLine;
                msg = msg + "Database Location: " + cfg.CalibToolsPath + Environment.NewLine;
                msg = msg + "Current calib tool serial number: " + sensSerNo + Environment.NewLine;
                msg += "Get the Calib. Tool out and put a VALID Calib. Tool !";
                InternalLogMsg(msg);
                // Runs on the UI thread inside the poll, so polling waits until the operator
                // acknowledges the box.
                MessageBox.Show(msg, "ERROR IN CALIB TOOL", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return result;
        }

        /// <summary>
        /// The first '\r'-separated line of an entry holds the serial number, compared with the "SN
        /// " and "Serien-Nr:" prefixes removed. Every entry is scanned, so a later matching entry
        /// overwrites massVal. entryIdx is the entry whose mass was parsed.
        /// </summary>
        private bool GetMassValue(string serNo, List<string> listStr, ref double massVal, ref int entryIdx)
        {
            bool result = false;
            string massWord = "Masse ges.";
            for (int idx = 0; idx < listStr.Count; idx++)
            {
                if (listStr[idx].Split('\r')[0].Replace("SN ", "").Replace("Serien-Nr:", "").Contains(serNo.Replace("SN ", "")))
                {
                    // Only the first '\r'-separated line of the entry that contains "Masse ges."
                    // is used.
                    string massLine = listStr[idx].Split('\r').Where(s => s.Contains(massWord)).FirstOrDefault();
                    if (massLine != null)
                    {
                        // Takes the text after the last colon, removes "kg" and turns a decimal
                        // comma into a point, so "Masse ges.: 0,2334 kg" becomes " 0.2334 ".
                        string massText = massLine.Substring(massLine.LastIndexOf(":") + 1).Replace("kg", "").Replace(",", ".");
                        massVal = ParseString(massText);
                        // A parsed value not above zero is rejected. A positive kilogram value
                        // becomes grams, so 0.2334 kg gives 233.4 g.
                        if (massVal > 0d)
                        {
                            massVal = massVal * 1000d;
                            entryIdx = idx;
                            result = true;
                        }
                        else
                        {
                            Console.WriteLine("Could not parse the mass value from the line:" + massLine);
                        }
                    }
                    else
                    {
                        Console.WriteLine("No line found with the word:" + massWord);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the modal insert dialog with the image above the label above the CANCEL button,
        /// stores it in the static wnd and lbl, and returns 1 once it has closed, however it was
        /// closed.
        /// </summary>
        public static async Task<int> ShowInsertToolBox(string title, string content, string imageLoc, int height = 700)
        {
            // Yields before ShowDialog blocks, so the caller gets the incomplete Task back and can
            // await WhenAny; the rest of the method runs as a continuation on the dispatcher.
            await Task.Delay(1);
            int result = 1;
            // Replaces the static window on each call, so later Close calls act on this one.
            wnd = new Window();
            wnd.Loaded += Wnd_Loaded;
            wnd.Width = 800d;
            wnd.Height = height;
            wnd.Title = title;
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Vertical;
            panel.HorizontalAlignment = HorizontalAlignment.Stretch;
            panel.VerticalAlignment = VerticalAlignment.Stretch;
            lbl = new Label
            {
                Content = content,
                FontSize = 16d,
                FontWeight = FontWeights.Bold,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            panel.Children.Add(ConstructImage(imageLoc));
            panel.Children.Add(lbl);
            panel.Children.Add(ConstructCancelButton());
            wnd.Content = panel;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            wnd.Activate();
            wnd.ShowDialog();
            return result;
        }

        /// <summary>
        /// Brings the dialog to the front once it has loaded, in addition to the Activate call
        /// before ShowDialog.
        /// </summary>
        private static void Wnd_Loaded(object sender, RoutedEventArgs e)
        {
            wnd.Activate();
        }

        private static Button ConstructCancelButton()
        {
            Button btn = new Button
            {
                Content = "CANCEL",
                FontSize = 16d,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(10d, 0d, 10d, 0d)
            };
            btn.Click += BtnCancel_Click;
            btn.VerticalAlignment = VerticalAlignment.Bottom;
            btn.VerticalContentAlignment = VerticalAlignment.Center;
            btn.HorizontalAlignment = HorizontalAlignment.Stretch;
            return btn;
        }

        private static Image ConstructImage(string imageLoc)
        {
            Image img = new Image();
            img.HorizontalAlignment = HorizontalAlignment.Stretch;
            img.VerticalAlignment = VerticalAlignment.Stretch;
            // A missing or unreadable image is reported on the console, and the dialog still opens
            // with an empty image.
            try
            {
                img.Source = doGetImageSourceFromResource("Lib_IQ_EoL", imageLoc);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return img;
        }

        private static void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing ends ShowDialog and completes the dialog task, which Start counts as a
            // cancel unless the poll has already finished.
            wnd.Close();
        }
    }

}
