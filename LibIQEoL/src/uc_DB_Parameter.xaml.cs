/*
 * Shows one database parameter as a field-name label and an editable value box, and writes edits
 * back to the record for the stored serial number through InterfaceDB. Typing marks the box
 * yellow, and a successful write by Enter or WriteParam marks it honeydew. Only the three-argument
 * constructor sets the config and serial number that writes need.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lib_IQ_EoL
{
    /// <summary>
    /// Interaktionslogik für uc_DB_Parameter.xaml
    /// </summary>
    public partial class Uc_DB_Par : UserControl
    {
        private TestConfig cfg;
        private string serNo;

        public Uc_DB_Par()
        {
            InitializeComponent();
        }

        public Uc_DB_Par(DB_Par par, TestConfig cf, string serN)
        {
            InitializeComponent();
            cfg = cf;
            serNo = serN;
            lblName.Content = par.FieldName;
            lblVal.Text = par.Value;
            // Handlers are attached after the initial value is set, so loading the value does not
            // mark the box yellow.
            lblVal.TextChanged += LblVal_TextChanged;
            lblVal.KeyUp += TextBox_KeyUp;
        }

        private void LblVal_TextChanged(object sender, TextChangedEventArgs e)
        {
            lblVal.Background = System.Windows.Media.Brushes.Yellow;
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // The key is handled only for Enter; on a failed write the box keeps its yellow
                // edited colour.
                e.Handled = true;
                if (InterfaceDB.WriteFieldBySerNo(cfg, serNo, lblName.Content.ToString(), lblVal.Text) == true)
                {
                    ((TextBox)sender).Background = System.Windows.Media.Brushes.Honeydew;
                }
            }
        }

        public bool WriteParam(string text)
        {
            TC_Base.ChangeTextboxText(lblVal, text);
            // The value written is read back from lblVal after the update. On failure, false is
            // returned and the background is left unchanged.
            bool paramWrittenToDB = InterfaceDB.WriteFieldBySerNo(cfg, serNo, lblName.Content.ToString(), lblVal.Text);
            if (paramWrittenToDB == true)
            {
                lblVal.Background = System.Windows.Media.Brushes.Honeydew;
            }
            return paramWrittenToDB;
        }
    }
}
