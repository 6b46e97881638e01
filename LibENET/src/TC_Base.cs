/*
 * Base class for tests. It checks measured values against limits, writes colored log entries to a
 * rich text box and optionally to a file, and reads or changes WPF controls from any thread by
 * running the work on the control's dispatcher. The instance logging methods read the protected
 * fields rtbLog, LogFile, testNo and testName, none of which is assigned here. Set them before
 * StartTestLog, EndTestLog, LogSkipMsg or CompareVal report anything. The static overloads take
 * the box and file as arguments instead. Most log paths end in one private writer, which appends
 * to the file first and then to the box.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LibENET
{
    public class TC_Base
    {
        #region Variables

        public ENET eNET;
        /// <summary>
        /// Logging tolerates a null rtbLog: the methods then print to the console or catch the
        /// failure.
        /// </summary>
        protected RichTextBox rtbLog;
        /// <summary>
        /// A null LogFile turns off file output. A non-null path is appended to, and
        /// File.AppendAllText creates the file if it is missing.
        /// </summary>
        protected string LogFile;
        protected string testName = "";
        protected string testNo = "";

        #endregion

        #region CalibCheck

        /// <summary>
        /// Limits are inclusive: with upperLim 5 and lowerLim 1, 5.0 passes and 5.001 fails. The
        /// upper limit is checked first. A NaN value fails both comparisons, so it is reported OK
        /// and returns true. With isReporting false, only the result is returned.
        /// </summary>
        public bool CompareVal(double valToComp, double upperLim, double lowerLim, string valName, string precision = "F3", bool isReporting = true)
        {
            bool retVal = false;
            string strMsg = "";

            if (valToComp > upperLim)
            {
                strMsg += valName + " is higher than limit.";
                // precision is a .NET numeric format string applied in the current culture. For
                // example, 1.23456 with "F3" gives "1.235".
                strMsg += "Measured " + valName + " : " + valToComp.ToString(precision);
                strMsg += " -- Upper Limit:" + upperLim.ToString(precision);
            }
            else if (valToComp < lowerLim)
            {
                strMsg += valName + " is lower than limit.";
                strMsg += "Measured " + valName + " : " + valToComp.ToString(precision);
                strMsg += " -- Lower Limit:" + lowerLim.ToString(precision);
            }
            else
            {
                strMsg += "Measured " + valName + " : " + valToComp.ToString(precision) + " is OK";
                retVal = true;
            }

            if (isReporting)
            {
                // Goes through the instance logger, so the line reaches rtbLog and LogFile in
                // black.
                InternalLogMsg(strMsg);
            }

            return retVal;
        }

        /// <summary>
        /// Static form of CompareVal for callers without an instance. It uses the same inclusive
        /// limits and messages and always logs, in black, to the given box and file.
        /// </summary>
        public static bool CompVal(RichTextBox rtb, double valToComp, double upperLim, double lowerLim, string valName, string LogFile, string precision = "F3")
        {
            bool retVal = false;
            string strMsg = "";

            if (valToComp > upperLim)
            {
                strMsg += valName + " is higher than limit.";
                strMsg += "Measured " + valName + " : " + valToComp.ToString(precision);
                strMsg += " -- Upper Limit:" + upperLim.ToString(precision);
                InternalLogMsg(rtb, strMsg, LogFile);
            }
            else if (valToComp < lowerLim)
            {
                strMsg += valName + " is lower than limit.";
                strMsg += "Measured " + valName + " : " + valToComp.ToString(precision);
                strMsg += " -- Lower Limit:" + lowerLim.ToString(precision);
                InternalLogMsg(rtb, strMsg, LogFile);
            }
            else
            {
                strMsg += "Measured " + valName + " : " + valToComp.ToString(precision) + " is OK";
                InternalLogMsg(rtb, strMsg, LogFile);
                retVal = true;
            }

            return retVal;
        }

        #endregion

        #region Log To Internal Messeges

        /// <summary>
        /// Writes a bold header line. Through the FontWeight overload, it goes to LogFile before
        /// rtbLog.
        /// </summary>
        protected void StartTestLog()
        {
            InternalLogMsg("--- Starting " + testNo + " : " + testName + " Test ---", FontWeights.Bold);
        }

        /// <summary>
        /// Zero means success and logs in dark green. Any other value, negative or positive, logs
        /// failure in red.
        /// </summary>
        protected void EndTestLog(int retVal)
        {
            if (retVal == 0)
            {
                InternalLogMsg(testNo + " End with SUCCESS", eLogMsgColor.TestPass);
            }
            else
            {
                InternalLogMsg(testNo + " End with FAILURE", eLogMsgColor.Error);
            }
        }

        #endregion

        #region UI Helper Methods

        /// <summary>
        /// The UI helpers below run their change on the control's dispatcher at Background
        /// priority. They block the calling thread until the change has run, which lets worker
        /// threads use them. Setters discard the delegate's return value.
        /// </summary>
        public static void ChangeButtonText(Button buttonToChange, string newText)
        {
            buttonToChange.Dispatcher.Invoke((Func<object>)delegate
            {
                return buttonToChange.Content = newText;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public static void ChangeButtonBackColor(Button buttonToChange, Brush col)
        {
            buttonToChange.Dispatcher.Invoke((Func<Brush>)delegate
            {
                return buttonToChange.Background = col;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public static void ChangeLabelText(Label labelToChange, string newText)
        {
            labelToChange.Dispatcher.Invoke((Func<object>)delegate
            {
                return labelToChange.Content = newText;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public static void ChangeLabelBackground(Label labelToChange, Brush brs)
        {
            labelToChange.Dispatcher.Invoke((Func<Brush>)delegate
            {
                return labelToChange.Background = brs;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Reads Content on the UI thread into a captured local, so the value is available once
        /// Invoke returns. A null Content throws in ToString.
        /// </summary>
        public static string GetButtonText(Button buttonToChange, string newText)
        {
            string retVal = "";
            buttonToChange.Dispatcher.Invoke((Func<string>)delegate
            {
                return retVal = buttonToChange.Content.ToString();
            }, System.Windows.Threading.DispatcherPriority.Background);
            return retVal;
        }

        /// <summary>
        /// The only helper here that checks for a null control; a null button is ignored.
        /// </summary>
        public static void SetButtonState(Button buttonToChange, bool isEnabled)
        {
            if (buttonToChange != null)
            {
                buttonToChange.Dispatcher.Invoke((Func<bool>)delegate
                {
                    return buttonToChange.IsEnabled = isEnabled;
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// The cast from bool? throws when IsChecked is null, as it is for an indeterminate
        /// three-state box.
        /// </summary>
        public static bool GetCheckboxState(CheckBox cb)
        {
            bool retVal = false;
            cb.Dispatcher.Invoke((Func<bool>)delegate
            {
                return retVal = (bool)cb.IsChecked;
            }, System.Windows.Threading.DispatcherPriority.Background);
            return retVal;
        }

        public static void SetCheckboxState(CheckBox cb, bool newState)
        {
            cb.Dispatcher.Invoke((Func<bool?>)delegate
            {
                return cb.IsChecked = newState;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public static void ChangeComboIndex(ComboBox comboBoxToSet, int newIndex)
        {
            comboBoxToSet.Dispatcher.Invoke((Func<int>)delegate
            {
                return comboBoxToSet.SelectedIndex = newIndex;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public static void ChangeTabIndex(TabControl tabIndToSet, int newIndex)
        {
            tabIndToSet.Dispatcher.Invoke((Func<int>)delegate
            {
                return tabIndToSet.SelectedIndex = newIndex;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public static void ChangeTextboxText(TextBox tbToChange, string newText)
        {
            tbToChange.Dispatcher.Invoke((Func<string>)delegate
            {
                return tbToChange.Text = newText;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public static string GetTextboxText(TextBox tbToChange)
        {
            string retVal = "";
            tbToChange.Dispatcher.Invoke((Func<string>)delegate
            {
                return retVal = tbToChange.Text;
            }, System.Windows.Threading.DispatcherPriority.Background);
            return retVal;
        }

        public static string ChangeVisibility(TabItem ti, Visibility vis)
        {
            string retVal = "";
            ti.Dispatcher.Invoke((Func<Visibility>)delegate
            {
                return ti.Visibility = vis;
            }, System.Windows.Threading.DispatcherPriority.Background);

            return retVal;
        }

        /// <summary>
        /// Any exception from the dispatcher call is printed to the console and not rethrown.
        /// </summary>
        public static void ChangeTextboxBackColor(TextBox tbToChange, SolidColorBrush col)
        {
            try
            {
                tbToChange.Dispatcher.Invoke((Func<Brush>)delegate
                {
                    return tbToChange.Background = col;
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// No priority is passed here, so the dispatcher's default applies instead of Background.
        /// The int is widened to double.
        /// </summary>
        public static void UpdateProgressBar(ProgressBar pb, int ValToSet)
        {
            pb.Dispatcher.Invoke((Func<double>)delegate
            {
                return pb.Value = ValToSet;
            });
        }

        #endregion

        #region Etc Methods

        /// <summary>
        /// Writes two lowercase hex digits per byte, so {0x0A, 0xFF} gives "0aff".
        /// </summary>
        public static string ByteArrayToHexString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        protected void LogSkipMsg()
        {
            InternalLogMsg(testNo + " - " + testName + " skipped.");
        }

        /// <summary>
        /// Builds a WPF pack URI that points at a resource compiled into the named assembly, then
        /// decodes the image with BitmapFrame.Create.
        /// </summary>
        public static ImageSource doGetImageSourceFromResource(string psAssemblyName, string psResourceName)
        {
            ImageSource loImage = BitmapFrame.Create(new Uri("pack://application:,,,/" + psAssemblyName + ";component/" + psResourceName, UriKind.RelativeOrAbsolute));
            return loImage;
        }

        /// <summary>
        /// Accepts either decimal separator: "1,5" and "1.5" both give 1.5. Parsing uses the
        /// invariant culture with NumberStyles.Any. On failure it prints a message and returns 0,
        /// the same result as a parsed zero. A null string throws.
        /// </summary>
        public static double ParseString(string strVal)
        {
            double retVal = 0;
            // When both separators appear, dots are taken as grouping and removed before the comma
            // becomes a dot, so "1.234,56" gives 1234.56.
            if (strVal.Contains(",") && strVal.Contains("."))
            {
                strVal = strVal.Replace(".", "");
            }

            strVal = strVal.Replace(",", ".");

            if (!double.TryParse(strVal, NumberStyles.Any, CultureInfo.InvariantCulture, out retVal))
            {
                Console.WriteLine("Error during parsing string :" + strVal);
            }

            return retVal;
        }

        /// <summary>
        /// Writes to the log file.
        /// </summary>
        protected void WriteToLogFile(string textToAppend)
        {
            LogIfLogFileExists(LogFile, textToAppend);
        }

        /// <summary>
        /// Appends to fName instead of the shared LogFile; nothing is shown in the box.
        /// </summary>
        protected void WriteToLogFile(string textToAppend, string fName)
        {
            LogIfLogFileExists(fName, textToAppend);
        }

        /// <summary>
        /// Only a null path is skipped; the file need not exist, because File.AppendAllText creates
        /// it. Each call opens the file, appends one line and closes it. I/O errors are printed to
        /// the console and swallowed.
        /// </summary>
        private static void LogIfLogFileExists(string LogFile, string textToAppend)
        {
            if (LogFile != null)
            {
                try
                {
                    File.AppendAllText(LogFile, textToAppend + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Can not write to LogFile:" + LogFile);
                    Console.WriteLine("Exception:" + ex.Message);
                }
            }
        }


        #endregion

        #region WriteToInternalLogs

        /// <summary>
        /// Binds to the eLogMsgColor overload, so plain messages are black, normal weight, and go
        /// to both LogFile and rtbLog.
        /// </summary>
        protected void InternalLogMsg(string textToAppend)
        {
            InternalLogMsg(textToAppend, eLogMsgColor.Black);
        }

        /// <summary>
        /// Unlike the other instance overloads, this one writes to the box first, through the
        /// static writer that has no file output, and then appends to LogFile itself. A null rtbLog
        /// therefore still leaves a file entry.
        /// </summary>
        protected void InternalLogMsg(string textToAppend, SolidColorBrush col)
        {
            if (rtbLog != null)
            {
                InternalLogMsg(rtbLog, textToAppend, col);
            }
            else
            {
                Console.WriteLine("rtbLog is null");
            }

            if (LogFile != null)
            {
                try
                {
                    File.AppendAllText(LogFile, textToAppend + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Can not write to LogFile:" + LogFile);
                    Console.WriteLine("Exception:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes black text with the given weight to LogFile and then rtbLog, through the private
        /// writer.
        /// </summary>
        protected void InternalLogMsg(string textToAppend, FontWeight fw)
        {
            InternalLogMsg(rtbLog, textToAppend, Brushes.Black, fw, LogFile);
        }

        /// <summary>
        /// Writes to the box only, in black, with no file output.
        /// </summary>
        public static void InternalLogMsg(RichTextBox rtbToChange, string textToAppend)
        {
            InternalLogMsg(rtbToChange, textToAppend, Brushes.Black);
        }

        /// <summary>
        /// WILL SAVE TO GIVEN LOG FILE
        /// </summary>
        public static void InternalLogMsg(RichTextBox rtbToChange, string textToAppend, string LogFile)
        {
            InternalLogMsg(rtbToChange, textToAppend, Brushes.Black, FontWeights.Normal, LogFile);
        }

        /// <summary>
        /// Box-only writer. It appends the text and a carriage return at the end of the document
        /// and colors only that new range. It then scrolls to the end in a second dispatcher call.
        /// Both calls block the caller. Any exception, including one from a null box, is printed
        /// and swallowed.
        /// </summary>
        public static void InternalLogMsg(RichTextBox rtbToChange, string textToAppend, SolidColorBrush brush)
        {
            try
            {
                rtbToChange.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(delegate
                {
                    // The range starts and ends at ContentEnd, so setting Text appends without
                    // touching earlier entries.
                    TextRange rangeOfText = new TextRange(rtbToChange.Document.ContentEnd, rtbToChange.Document.ContentEnd);
                    textToAppend += "\r";
                    rangeOfText.Text = textToAppend;
                    rangeOfText.ApplyPropertyValue(TextElement.ForegroundProperty, brush);
                    return null;

                }), null);

                rtbToChange.Dispatcher.Invoke(new Action(() => rtbToChange.ScrollToEnd()));
            }
            catch (Exception exc)
            {
                Console.WriteLine("Could not write to Internal Messages Text Box!" + Environment.NewLine + exc.Message);
            }
        }

        /// <summary>
        /// Main writer. The file is appended first, so if the box part fails, for example on a null
        /// box, the file entry is still written. Color and weight apply only to the appended range.
        /// </summary>
        private static void InternalLogMsg(RichTextBox rtbToChange, string textToAppend, SolidColorBrush brush, FontWeight fw, string LogFile)
        {
            try
            {
                LogIfLogFileExists(LogFile, textToAppend);

                rtbToChange.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(delegate
                {
                    TextRange rangeOfText = new TextRange(rtbToChange.Document.ContentEnd, rtbToChange.Document.ContentEnd)
                    {
                        Text = textToAppend + "\r"
                    };
                    rangeOfText.ApplyPropertyValue(TextElement.ForegroundProperty, brush);
                    rangeOfText.ApplyPropertyValue(TextElement.FontWeightProperty, fw);
                    return null;

                }), null);

                rtbToChange.Dispatcher.Invoke(new Action(() => rtbToChange.ScrollToEnd()));
            }
            catch (Exception exc)
            {
                Console.WriteLine("Could not write to Internal Messages Text Box!" + Environment.NewLine + exc.Message);
            }
        }

        /// <summary>
        /// Maps each eLogMsgColor to a brush, all in normal weight. Any value outside the listed
        /// cases is shown in light pink.
        /// </summary>
        public static void InternalLogMsg(RichTextBox rtbToChange, string textToAppend, string LogFile, eLogMsgColor col)
        {
            switch (col)
            {
                case eLogMsgColor.Black:
                    InternalLogMsg(rtbToChange, textToAppend, Brushes.Black, FontWeights.Normal, LogFile);
                    break;
                case eLogMsgColor.White:
                    InternalLogMsg(rtbToChange, textToAppend, Brushes.White, FontWeights.Normal, LogFile);
                    break;
                case eLogMsgColor.TestPass:
                    InternalLogMsg(rtbToChange, textToAppend, Brushes.DarkGreen, FontWeights.Normal, LogFile);
                    break;
                case eLogMsgColor.Event:
                    InternalLogMsg(rtbToChange, textToAppend, Brushes.LightCyan, FontWeights.Normal, LogFile);
                    break;
                case eLogMsgColor.Indigo:
                    InternalLogMsg(rtbToChange, textToAppend, Brushes.Indigo, FontWeights.Normal, LogFile);
                    break;
                case eLogMsgColor.Warning:
                    InternalLogMsg(rtbToChange, textToAppend, Brushes.DarkOrange, FontWeights.Normal, LogFile);
                    break;
                case eLogMsgColor.Error:
                    InternalLogMsg(rtbToChange, textToAppend, Brushes.Red, FontWeights.Normal, LogFile);
                    break;
                default:
                    InternalLogMsg(rtbToChange, textToAppend, Brushes.LightPink, FontWeights.Normal, LogFile);
                    break;
            }
        }

        /// <summary>
        /// Instance shortcut that passes rtbLog and LogFile, so colored messages reach both.
        /// </summary>
        protected void InternalLogMsg(string textToAppend, eLogMsgColor col)
        {
            InternalLogMsg(rtbLog, textToAppend, LogFile, col);
        }
        #endregion
    }
}
