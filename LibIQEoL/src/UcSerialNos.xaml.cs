/*
 * Runs a modal dialog that reads the operator's name and a scanned or typed serial number, with a
 * type number as well for PELTIER devices. The constructor chooses the barcode picture and the
 * visible panels from the device type, shows any serial number reported by the device and moves
 * focus to the input box. Button_Click splits the two combined barcode layouts into serial and
 * type, then checks that the serial is 12 characters long. For PELTIER devices it also checks the
 * type number against TypeNoList, and it closes with DialogResult true only when every check
 * passes. The "use existing" button and the Enter key both run the same validation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Lib_IQ_EoL
{
    /// <summary>
    /// Interaction logic for UcSerialNos.xaml
    /// </summary>
    public partial class UcSerialNos : Window
    {
        /// <summary>
        /// Accepted type numbers; these are checked only when the device is a PELTIER, using exact
        /// string equality.
        /// </summary>
        public static List<string> TypeNoList { get; set; } = new List<string> { "006-1659", "006-1475", "006-1195", "006-4033"
                    , "006-4035", "006-3865","006-3883", "006-3048"
                    ,"006-1268","006-xxxx","006-xxxx", "006-1189", "006-3427", "006-2425", "006-4505"};

        public UcSerialNos(string serNoFromDevice, LibENET.eDevType devType)
        {
            InitializeComponent();
            DevType = devType;
            if (devType == LibENET.eDevType.VTIQ)
            {
                imDevice.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Lib_IQ_EoL;component/Resources/Barcode_VTIQ.png", System.UriKind.Relative));
            }
            else if (devType == LibENET.eDevType.PELTIER)
            {
                imDevice.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Lib_IQ_EoL;component/Resources/Barcode_PELTIER.png", System.UriKind.Relative));
                spTypeNo.Visibility = System.Windows.Visibility.Visible;
                // PELTIER devices show the type-number input and hide the option of reusing the
                // serial number already stored on the device.
                spAlreadyExistingSerno.Visibility = System.Windows.Visibility.Hidden;
            }
            if (serNoFromDevice != "")
            {
                lblDevSerNo.Text = serNoFromDevice;
            }

            tbPrueferName.Text = System.Environment.UserName;
            Topmost = true;
            // Sets focus through the helper below, which retries on the dispatcher if the
            // immediate Focus call fails.
            Focus(tbSerNo);
        }
        public string SerialNo { get; set; }
        public string PrueferName { get; set; }
        public LibENET.eDevType DevType { get; set; }
        public string TypeNo { get; set; }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            int serSize = 12;
            // All spaces are removed before any length test, so "1200 0011 5004" counts as 12
            // characters.
            SerialNo = tbSerNo.Text.Replace(" ", "");
            PrueferName = tbPrueferName.Text;
            System.Console.WriteLine("Click:" + SerialNo);
            // When a "ß" stands at index 15, only the first 12 characters are kept, so the
            // remaining checks see a plain serial.
            if (SerialNo.Contains("ß") && SerialNo.IndexOf("ß") == (serSize + 3))
            {
                SerialNo = SerialNo.Substring(0, serSize);
            }
            if (SerialNo.Length == "006-3427-120000115004".Length) //006-3427-120000115004
            {
                var barcode = SerialNo;
                System.Console.WriteLine("New Barcode Format");
                // The search starts at index 7, which skips the dash at index 3. In
                // "006-3427-120000115004" the next dash is at index 8, which gives TypeNo
                // "006-3427" and SerialNo "120000115004". A result of -1 means no second dash, and
                // the barcode is rejected.
                var iPos = SerialNo.IndexOf("-", 7);
                System.Console.WriteLine("Index Dash:" + iPos);
                if (iPos > 1)
                {
                    TypeNo = barcode.Substring(0, iPos);
                    System.Console.WriteLine("TypeNo:" + TypeNo);
                }
                else
                {
                    MessageBox.Show("Wrong new barcode: " + barcode);
                    return;
                }
                SerialNo = barcode.Substring(iPos + 1);
                // Writes the split parts back into the text boxes, and the PELTIER check below
                // then reads the type number from tbTypeNo.
                tbTypeNo.Dispatcher.Invoke(() => tbTypeNo.Text = TypeNo, System.Windows.Threading.DispatcherPriority.Render);
                Task.Delay(50);
                tbSerNo.Dispatcher.Invoke(() => tbSerNo.Text = SerialNo, System.Windows.Threading.DispatcherPriority.Render);
                Task.Delay(50);
                this.InvalidateVisual();
                Task.Delay(50);
            }
            // Layout with the serial first and no separator: "120000115004006-3427" splits at 12
            // into "120000115004" and "006-3427". After the dashed layout has been split, SerialNo
            // is 12 characters long, so this branch is skipped.
            if (SerialNo.Length == "120000115004006-3427".Length) //120000115004006-3427
            {
                var barcode = SerialNo;
                SerialNo = barcode.Substring(0, serSize);
                TypeNo = barcode.Substring(serSize);
                tbTypeNo.Dispatcher.Invoke(() => tbTypeNo.Text = TypeNo, System.Windows.Threading.DispatcherPriority.Render);
                Task.Delay(50);
                tbSerNo.Dispatcher.Invoke(() => tbSerNo.Text = SerialNo, System.Windows.Threading.DispatcherPriority.Render);
                Task.Delay(50);
                this.InvalidateVisual();
                Task.Delay(50);
            }
            if (SerialNo.Length == serSize )
            {
                if (DevType == LibENET.eDevType.PELTIER)
                {
                    // Taken from the text box, not from the field, so a plain 12-character entry
                    // uses whatever type number the operator typed.
                    TypeNo = tbTypeNo.Text;
                    var isTypeNo = TypeNoList.FirstOrDefault(s => s == TypeNo);
                    if (isTypeNo != null)
                    {
                        // Type "006-1659" still passes, but only after an information box has been
                        // acknowledged.
                        if (isTypeNo == "006-1659")
                        {
                            MessageBox.Show("Test wird gestartet. ABER, bitte jetzt der Test läuft Ohne Adapter-Teile."
                                + System.Environment.NewLine + "Bitte lassen Sie den Cylinder frei, nix in Cylinder !", "Info", MessageBoxButton.OK);
                        }
                        DialogResult = true;
                        Close();
                        return;
                    }
                    else
                    {
                        MessageBox.Show("Invalid type number: " + TypeNo + System.Environment.NewLine
                            + "Type number must be one of the following options:"
                            + string.Join(System.Environment.NewLine, TypeNoList.ToArray())
                            , "Invalid Information", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                else
                {
                    DialogResult = true;
                    Close();
                    return;
                }
            }
            // Reached by any input that is not 12 characters after the steps above, and also by a
            // dashed barcode whose serial part is not 12 characters.
            MessageBox.Show("Invalid serial number: " + SerialNo + System.Environment.NewLine + "Serial number length must be " + serSize.ToString() + " characters"
                , "Invalid Information", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void BtUseExisting_Click(object sender, RoutedEventArgs e)
        {
            tbSerNo.Text = lblDevSerNo.Text.Replace(" ", "");
            // Copies the device's serial, without spaces, into the input box and runs the same
            // validation as the OK button.
            Button_Click(null, null);
        }
        public static void Focus(UIElement element)
        {
            // Focus returns false when the element cannot take focus yet, so the call is queued
            // again at Input priority on the element's dispatcher.
            if (!element.Focus())
            {
                element.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                       new ThreadStart(delegate { element.Focus(); }));
            }
        }

        private void LblDevSerNo_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same validation as the OK button.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Button_Click(null, null);
            }
        }
    }
}
