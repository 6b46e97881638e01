/*
 * Compares measured values with limits, writes messages to a log file and to a WPF RichTextBox,
 * and reads or sets WPF controls through each control's dispatcher so worker threads can use them.
 * Every message path ends in one private static InternalLogMsg that appends to the file first,
 * then adds a coloured, weighted line to the box and scrolls to the end. The instance methods take
 * the box, file path, test number and name from fields a subclass sets beforehand. Static helpers
 * also parse numbers with either decimal separator and move result files into a result folder.
 */
using LibENET;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Lib_IQ_EoL
{
    public class TC_Base
    {
        public ENET eNET;
        /// <summary>
        /// Box used by the instance logging methods; if it is null, the file line is still written
        /// and the failure on the box is caught and printed to the console.
        /// </summary>
        protected RichTextBox rtbLog;
        /// <summary>
        /// testName and testNo only feed the start, end and skip messages; left unset they print as
        /// empty text.
        /// </summary>
        protected string testName = "";
        protected string testNo = "";
        /// <summary>
        /// Each logged line is appended here; null turns file logging off.
        /// </summary>
        public string LogFile;

        public TC_Base()
        {
        }

        /// <summary>
        /// Passes only when lowerLim &lt;= valToComp &lt;= upperLim, both ends inclusive, and upper
        /// comes before lower in the arguments. The upper test runs first, and a NaN value fails
        /// both tests and lands in the OK branch. Example with limits 5.0 and 1.0 and precision F3:
        /// 5.2 gives false and "X is higher than limit.Measured X : 5.200 -- Upper Limit:5.000".
        /// </summary>
        public bool CompareVal(double valToComp, double upperLim, double lowerLim, string valName, string precision = "F3",bool isReporting =true)
        {
            bool retVal = false;
            string resultMsg = "";
            if (valToComp > upperLim)
            {

                resultMsg += valName +" is higher than limit.";
                resultMsg += "Measured " + valName + " : " + valToComp.ToString(precision);
                resultMsg += " -- Upper Limit:" + upperLim.ToString(precision);
                
            }
            else if (valToComp < lowerLim)
            {
                resultMsg += valName + " is lower than limit.";                
                resultMsg += "Measured " + valName + " : " + valToComp.ToString(precision);
                resultMsg += " -- Lower Limit:" + lowerLim.ToString(precision);
            }
            else
            {
                resultMsg += "Measured " + valName + " : " + valToComp.ToString(precision) + " is OK";
                retVal = true;
            }
            // With isReporting false nothing is logged, but the result is still returned.
            if(isReporting)
                InternalLogMsg(resultMsg);
            return retVal;
        }

        /// <summary>
        /// Static form of CompareVal for callers holding a box and path instead of an instance:
        /// same inclusive check and messages, always logged in black at normal weight.
        /// </summary>
        public static bool CompVal(RichTextBox rtb, double valToComp, double upperLim, double lowerLim, string valName, string LogFile,string precision = "F3")
        {
            bool retVal = false;
            string resultMsg = "";
            if (valToComp > upperLim)
            {

                resultMsg += valName + " is higher than limit.";
                resultMsg += "Measured " + valName + " : " + valToComp.ToString(precision);
                resultMsg += " -- Upper Limit:" + upperLim.ToString(precision);
                InternalLogMsg(rtb, resultMsg, LogFile);

            }
            else if (valToComp < lowerLim)
            {
                resultMsg += valName + " is lower than limit.";
                resultMsg += "Measured " + valName + " : " + valToComp.ToString(precision);
                resultMsg += " -- Lower Limit:" + lowerLim.ToString(precision);
                InternalLogMsg(rtb, resultMsg, LogFile);
            }
            else
            {
                resultMsg += "Measured " + valName + " : " + valToComp.ToString(precision) + " is OK";
                InternalLogMsg(rtb, resultMsg, LogFile);
                retVal = true;
            }
            return retVal;
        }

        protected void StartTestLog()
        {
            this.InternalLogMsg("--- Starting " + testNo + " : " + testName + " Test ---", System.Windows.FontWeights.Bold);
        }

        /// <summary>
        /// Only 0 counts as success; every other code is logged as failure in the Error colour.
        /// </summary>
        protected void EndTestLog(int retVal)
        {
            if (retVal == 0)
                this.InternalLogMsg(testNo + " End with SUCCESS", eLogMsgColor.TestPass);
            else
                this.InternalLogMsg(testNo + " End with FAILURE", eLogMsgColor.Error);
        }

        /// <summary>
        /// This and the following control helpers run their read or write through Dispatcher.Invoke
        /// at Background priority, which waits until the UI thread has run the lambda, so they can
        /// be called from worker threads; each lambda returns the assigned value only to select the
        /// Func overload.
        /// </summary>
        public static void ChangeButtonText(Button buttonToChange, string newText)
        {
            buttonToChange.Dispatcher.Invoke(() => { return buttonToChange.Content = newText; }, DispatcherPriority.Background);
        }

        public static void ChangeLabelText(System.Windows.Controls.Label labelToChange, string newText)
        {
            labelToChange.Dispatcher.Invoke(() => { return labelToChange.Content = newText; }, DispatcherPriority.Background);
        }

        public static void ChangeLabelBackground(System.Windows.Controls.Label labelToChange, Brush brs)
        {
            labelToChange.Dispatcher.Invoke(() => { return labelToChange.Background = brs; }, DispatcherPriority.Background);
        }

        public static string GetButtonText(Button buttonToChange, string newText)
        {
            string retVal = "";
            // retVal is captured by the lambda and set on the UI thread before Invoke returns; a
            // null Content throws from ToString and the exception reaches the caller.
            buttonToChange.Dispatcher.Invoke(() => { return retVal = buttonToChange.Content.ToString(); }, DispatcherPriority.Background);
            return retVal;
        }

        public static void SetButtonState(Button buttonToChange, bool isEnabled)
        {
            // A null button is ignored.
            if (buttonToChange != null)
            {
                buttonToChange.Dispatcher.Invoke(() => { return buttonToChange.IsEnabled = isEnabled; }, DispatcherPriority.Background);
            }
        }

        public static bool GetCheckboxState(CheckBox cb)
        {
            bool retVal = false;
            // IsChecked.Value throws InvalidOperationException when the box is in its
            // indeterminate (null) state.
            cb.Dispatcher.Invoke(() => { return retVal = cb.IsChecked.Value; }, DispatcherPriority.Background);
            return retVal;
        }

        public static void SetCheckboxState(CheckBox cb, bool newState)
        {
            cb.Dispatcher.Invoke(() => { return cb.IsChecked = newState; }, DispatcherPriority.Background);
        }

        public static void ChangeComboIndex(ComboBox comboBoxToSet, int newIndex)
        {
            comboBoxToSet.Dispatcher.Invoke(() => { return comboBoxToSet.SelectedIndex = newIndex; }, DispatcherPriority.Background);
        }

        public static void ChangeTabIndex(TabControl tabIndToSet, int newIndex)
        {
            tabIndToSet.Dispatcher.Invoke(() => { return tabIndToSet.SelectedIndex = newIndex; }, DispatcherPriority.Background);
        }

        public static void ChangeTextboxText(TextBox tbToChange, String newText)
        {
            tbToChange.Dispatcher.Invoke(() => { return tbToChange.Text = newText; }, DispatcherPriority.Background);
        }

        public static string GetTextboxText(TextBox tbToChange)
        {
            string retVal = "";
            tbToChange.Dispatcher.Invoke(() => { return retVal = tbToChange.Text; }, DispatcherPriority.Background);
            return retVal;
        }

        public static string ChangeVisibility(TabItem ti, Visibility vis)
        {
            string retVal = "";
            ti.Dispatcher.Invoke(() => { return ti.Visibility = vis; }, DispatcherPriority.Background);
            return retVal;
        }

        public static void ChangeTextboxBackColor(System.Windows.Controls.TextBox tbToChange, SolidColorBrush col)
        {
            // Unlike the other setters, failures here, such as a null box, are caught and only
            // printed to the console.
            try
            {
                tbToChange.Dispatcher.Invoke(() => { return tbToChange.Background = col; }, DispatcherPriority.Background);
            }
            catch (Exception e)
            {

                Console.WriteLine(e.Message);
            }
        }

        public static void UpdateProgressBar(ProgressBar pb, int ValToSet)
        {
            // Invoke without a priority runs at Send, ahead of queued Background work from the
            // other helpers.
            pb.Dispatcher.Invoke(() => { return pb.Value = ValToSet; });
        }

        /// <summary>
        /// Two lowercase hex digits per byte with no separators, e.g. {0x0A, 0xFF} gives "0aff";
        /// the builder capacity is exactly twice the byte count, and a null array throws at
        /// ba.Length.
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
            this.InternalLogMsg(testNo + " - " + testName + " skipped.");
        }


        /// <summary>
        /// Builds the same pack URI as doGetImageUriFromResource, for a resource compiled into the
        /// named assembly, and decodes it into a bitmap frame.
        /// </summary>
        public static ImageSource doGetImageSourceFromResource(string psAssemblyName, string psResourceName)
        {
            string asmPath = @"pack://application:,,,/" + psAssemblyName + ";component/" + psResourceName;
            Uri uri = new Uri(asmPath, UriKind.RelativeOrAbsolute);

            return BitmapFrame.Create(uri);
        }

        public static Uri doGetImageUriFromResource(string psAssemblyName, string psResourceName)
        {
            string asmPath = @"pack://application:,,,/" + psAssemblyName + ";component/" + psResourceName;
            Uri uri = new Uri(asmPath, UriKind.RelativeOrAbsolute);

            return uri;
        }

        /// <summary>
        /// Accepts both comma and dot decimals: "3,7" becomes "3.7" and gives 3.7; "1.234,5" has
        /// both, so the dots are dropped as thousands separators, giving "1234,5", then "1234.5"
        /// and 1234.5. Unparsable text returns 0, the value TryParse leaves in retVal, and is only
        /// reported on the console, so a failure looks like a parsed zero. A null string throws at
        /// Contains.
        /// </summary>
        public static double ParseString(string strVal)
        {
            double retVal = 0;
            if (strVal.Contains(",") && strVal.Contains("."))
            {
                strVal = strVal.Replace(".", "");
            }
            strVal = strVal.Replace(",", ".");
            if (!Double.TryParse(strVal, NumberStyles.Any, CultureInfo.InvariantCulture, out retVal))
                Console.WriteLine("Error during parsing string :" + strVal);

            return retVal;
        }

        /// <summary>
        /// Writes to the file only, without touching the box.
        /// </summary>
        protected void WriteToLogFile(string textToAppend)
        {
            LogIfLogFileExists(LogFile, textToAppend);

        }

        protected void WriteToLogFile(string textToAppend,string fName)
        {
            LogIfLogFileExists(fName, textToAppend);

        }

        /// <summary>
        /// Only checks the path for null; File.AppendAllText creates a missing file, and errors
        /// such as a missing folder or a locked file are caught and printed, so a failed write does
        /// not reach the caller.
        /// </summary>
        private static void LogIfLogFileExists(string LogFile, string textToAppend)
        {
            if (LogFile != null)
            {
                try
                {
                    File.AppendAllText(LogFile, textToAppend + Environment.NewLine);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Can not write to LogFile:" + LogFile);
                    Console.WriteLine("Exception:" + e.Message);
                }
            }
        }

        protected void InternalLogMsg(string textToAppend)
        {
            InternalLogMsg(textToAppend, eLogMsgColor.Black);
        }

        protected void InternalLogMsg(string textToAppend, FontWeight fw)
        {
            InternalLogMsg(rtbLog, textToAppend, System.Windows.Media.Brushes.Black, fw,LogFile);
        }

        public static void InternalLogMsg(RichTextBox rtbToChange, string textToAppend,string LogFile)
        {
            InternalLogMsg(rtbToChange, textToAppend, System.Windows.Media.Brushes.Black, System.Windows.FontWeights.Normal,LogFile);
        }
        /// <summary>
        /// File first, then box, so the file line is written even when the box is null or its
        /// dispatcher fails. The text goes into a new empty range at the document end, so colour
        /// and weight apply only to the new text, and "\r" ends its line. Both Invoke calls are
        /// synchronous, so scrolling happens after the append is done.
        /// </summary>
        static void InternalLogMsg(RichTextBox rtbToChange, string textToAppend, System.Windows.Media.SolidColorBrush brush, FontWeight fw,string LogFile)
        {
            try
            {
                LogIfLogFileExists(LogFile, textToAppend);
                rtbToChange.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                {
                    TextRange tr = new TextRange(rtbToChange.Document.ContentEnd, rtbToChange.Document.ContentEnd);
                    tr.Text = textToAppend + "\r";
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty, brush);
                    tr.ApplyPropertyValue(TextElement.FontWeightProperty, fw);

                    return null;
                }), null);

                rtbToChange.Dispatcher.Invoke(() =>
                {
                    rtbToChange.ScrollToEnd();
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Could not write to Internal Messages Text Box!" + Environment.NewLine + e.Message);
            }
        }

        /// <summary>
        /// Maps each colour value to a brush at normal weight; any value not listed, including an
        /// undefined cast number, is shown in light pink.
        /// </summary>
        public static void InternalLogMsg(RichTextBox rtbToChange, string textToAppend,string LogFile, eLogMsgColor col)
        {
            switch (col)
            {
                case eLogMsgColor.Black:
                    InternalLogMsg(rtbToChange, textToAppend, System.Windows.Media.Brushes.Black, System.Windows.FontWeights.Normal,LogFile);
                    break;
                case eLogMsgColor.White:
                    InternalLogMsg(rtbToChange, textToAppend, System.Windows.Media.Brushes.White, System.Windows.FontWeights.Normal, LogFile);
                    break;
                case eLogMsgColor.TestPass:
                    InternalLogMsg(rtbToChange, textToAppend, System.Windows.Media.Brushes.DarkGreen, System.Windows.FontWeights.Normal, LogFile);
                    break;
                case eLogMsgColor.Event:
                    InternalLogMsg(rtbToChange, textToAppend, System.Windows.Media.Brushes.LightCyan, System.Windows.FontWeights.Normal, LogFile);
                    break;
                case eLogMsgColor.Indigo:
                    InternalLogMsg(rtbToChange, textToAppend, System.Windows.Media.Brushes.Indigo, System.Windows.FontWeights.Normal, LogFile);
                    break;
                case eLogMsgColor.Warning:
                    InternalLogMsg(rtbToChange, textToAppend, System.Windows.Media.Brushes.DarkOrange, System.Windows.FontWeights.Normal, LogFile);
                    break;
                case eLogMsgColor.Error:
                    InternalLogMsg(rtbToChange, textToAppend, System.Windows.Media.Brushes.Red, System.Windows.FontWeights.Normal, LogFile);
                    break;
                default:
                    InternalLogMsg(rtbToChange, textToAppend, System.Windows.Media.Brushes.LightPink, System.Windows.FontWeights.Normal, LogFile);
                    break;
            }
        }

        /// <summary>
        /// Instance shortcut using the subclass's box and log file.
        /// </summary>
        protected void InternalLogMsg(string textToAppend, eLogMsgColor col)
        {
            InternalLogMsg(rtbLog, textToAppend, LogFile, col);
        }

        /// <summary>
        /// Returns 0 on success and 1 when the copy or delete fails; only after a successful move
        /// does it call Test_Cases.Rheowin_Ops.MoveJobResultRWD with the same job file and folder,
        /// whose code becomes the result. destination receives the target path in every case, even
        /// after a failure.
        /// </summary>
        public static int MoveJobResult(string jobFile, string ResultFolder,RichTextBox rtbLog,string LogFile,out string destination)
        {
            int retVal = 0;
            FileInfo fi = new FileInfo(jobFile);
            // For job "a.rwj" the source is "a.txt" in the fixed data folder and the copy is
            // "a_Rheowin.txt" in ResultFolder. Without a ResultFolder (no log file) the move fails.
            string rheoWinResultName = fi.Name.Replace(".rwj", ".txt");
            string RheoWinPath = @"C:\Users\Public\Documents\Thermo\RheoWin\DATA";
            string sourcePath = Path.Combine(RheoWinPath, rheoWinResultName);
            string tDestination = ResultFolder == null ? null : Path.Combine(ResultFolder, fi.Name.Replace(".rwj", "_Rheowin.txt"));
            try
            {
                // Copy with overwrite, then delete, so an existing target is replaced; if the
                // delete fails the copy stays in place and the method still returns 1.
                File.Copy(sourcePath, tDestination, true);
                File.Delete(sourcePath);
                
            }
            catch (Exception ex)
            {
                InternalLogMsg(rtbLog, "Can not move file: " + sourcePath + " to " + tDestination + ". Exception:" + ex.Message,LogFile);
                retVal = 1;
            }
            if (retVal == 0)
            {
                retVal = Test_Cases.Rheowin_Ops.MoveJobResultRWD(jobFile, ResultFolder);
            }
            destination = tDestination;
            return retVal;
        }
    }

}
