/*
 * Shows a modal WPF window with an image, a "Test passed !" label and an OK button, and returns
 * after the user closes it. ShowPassedWindow builds the controls each call and keeps the window in
 * a field so the OK handler can close it.
 */
using OxyPlot;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
using System.Threading.Tasks;

namespace Lib_IQ_EoL
{
    public class PassedWindow
    {
        Window wnd;

        public async Task<int> ShowPassedWindow()
        {
            // Makes the method yield first, so everything after runs as a continuation on the
            // caller's captured context; WPF controls require that to be the UI thread.
            await Task.Delay(1);
            // Nothing changes this value, so the task result is always 1.
            int iRet = 1;

            wnd = new System.Windows.Window();
            wnd.Height = 580;
            wnd.Width = 800;
            wnd.Topmost = true;

            // create content for the Window
            StackPanel sp = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch
            };

            Label lblPassed = new Label
            {
                Content = "Test passed !",
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center
            };

            sp.Children.Add(ConstructImage());
            sp.Children.Add(lblPassed);
            sp.Children.Add(ConstructOkButton());

            wnd.Title = "ERFOLGREICH";

            // set content to the window
            wnd.Content = sp;

            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Blocks until the window closes, by OK or by the title bar.
            wnd.ShowDialog();

            return iRet;
        }

        private Button ConstructOkButton()
        {
            Button btnOK = new Button
            {
                Content  = "OK",
                FontSize = 25,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(30, 0, 30, 0),
            };
            btnOK.Click += BtnOK_Click;
            btnOK.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            btnOK.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            btnOK.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            btnOK.Padding = new System.Windows.Thickness(10, 10, 10, 10);
            btnOK.Background = System.Windows.Media.Brushes.Honeydew;

            return btnOK;
        }

        private System.Windows.Controls.Image ConstructImage()
        {
            var img = new System.Windows.Controls.Image();
            img.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            img.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            try
            {
                // A missing or unreadable resource is logged and the image stays empty, so the
                // window still opens.
                img.Source = TC_Base.doGetImageSourceFromResource("Lib_IQ_EoL", $"Resources/Erfolgreich.jpg");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return img;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            wnd.Close();
        }
    }
}
