/*
 * Checks that the device's USB ports see the expected devices. It makes up to three status queries
 * and passes as soon as ports 1 and 2 report codes 3 and 4, in either order. Between failed tries,
 * a blocking message box asks the operator to plug in the devices and confirm. The result is 0 on
 * a match and 1 otherwise, and it is logged with EndTestLog.
 */
using LibENET;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TCx_USB : TC_Base
    {
        int TryMax = 3; //maximum try count in case of a fail

        public TCx_USB(TestConfig config, RichTextBox log, ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            LogFile = logFile;
            testName = "USB Ports";
            testNo = "TCx";
        }

        public async Task<int> Start(bool isSkip)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }
            int retVal = 1;

            StartTestLog();
            InternalLogMsg("Testing the USB Ports. Make sure you Rheoapp stick in USB1 and Fill Assist in USB2.");

            for (int i = 0; i < TryMax; i++)
            {

                await Task.Delay(100);
                string usbStr = eNET.GetUSBStatus();
                InternalLogMsg($"USB Status:{usbStr}");

                // The status is split on spaces. Each field loses its U1:, U2: or U3: prefix and
                // is parsed; a failed parse leaves 0, which cannot match.
                string[] partsOfLine = usbStr.Split(' ');
                if (partsOfLine.Length >= 3)
                {
                    int i1, i2;
                    int i3 = 0;
                    int.TryParse(partsOfLine[0].Replace("U1:", ""), out i1);
                    int.TryParse(partsOfLine[1].Replace("U2:", ""), out i2);
                    int.TryParse(partsOfLine[2].Replace("U3:", ""), out i3);

                    // Codes 3 and 4 are accepted in either order, so swapped devices still pass.
                    if ((i1 == 3 && i2 == 4) || (i1 == 4 && i2 == 3))
                    {
                        retVal = 0;
                        InternalLogMsg("USB Status is as expected, all USB ports are working.", eLogMsgColor.TestPass);
                        break;
                    }
                    else
                    {
                        // A wrong code on the last try gives no prompt; the loop just ends with 1.
                        if(i < TryMax -1)
                        {
                            retVal = 1;
                            InternalLogMsg("Unexpected USB Status. It should be 3 (Rheoapp Stick) for USB1 and 4 (Fill Assist) for USB2.", eLogMsgColor.Warning);
                            string showSttr = "Bitte schließen Sie Rheoapp Stick in USB1 und ein Fill Assist zum USB2 und drücken Sie OK.";
                            InternalLogMsg(showSttr, eLogMsgColor.Warning);
                            // MessageBox.Show blocks until OK is pressed, so the next query waits
                            // for the operator.
                            MessageBox.Show(showSttr, "USB FEHLER", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        }
                    }
                    
                }
                else
                {
                    // A reply with fewer than three fields prompts on every try, including the
                    // last.
                    retVal = 1;
                    InternalLogMsg("Unexpected USB Status. It should be 3 (Rheoapp Stick) for USB1 and 4 (Fill Assist) for USB2.", eLogMsgColor.Warning);
                    string showSttr = "Bitte schließen Sie Rheoapp Stick in USB1 und ein Fill Assist zum USB2 und drücken Sie OK.";
                    InternalLogMsg(showSttr, eLogMsgColor.Warning);
                    MessageBox.Show(showSttr, "USB FEHLER", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
            }

            if(retVal == 1)
            {
                InternalLogMsg("Wrong USB Status after 3 tries. Test FAILED !", eLogMsgColor.Error);
            }



            EndTestLog(retVal);

            return retVal;
        }
    }
}
