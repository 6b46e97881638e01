/*
 * Holds one named signal's raw calibration points and its minimum, maximum and average for data
 * binding. Setting Text, MinVal, MaxVal, AveVal or IsDeleteEnabled raises PropertyChanged with
 * that property's name. TagVal, IsChecked, Color and the point list change without any
 * notification.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Lib_IQ_EoL
{
    public class Signal : INotifyPropertyChanged
    {
        public int TagVal { get; set; }
        public Boolean IsChecked { get; set; }
        public Brush Color { get; set; }

        private string text; // ชื่อ Signal
        public string Text
        {
            get { return text; }
            set { text = value; onPropertyChanged(this, "Text"); }
        }
        /// <summary>
        /// Points are added to this list in place and no event fires, so bound views are not told.
        /// MinVal, MaxVal and AveVal are not computed from it here; they change only when a caller
        /// sets them.
        /// </summary>
        public System.Collections.Generic.List<CalibPoint> ListDataPoints = new System.Collections.Generic.List<CalibPoint>(); // list raw data

        private double minVal; // Min value
        private double maxVal; // Max value
        private double aveVal; // Average value
        public double MinVal
        {
            get { return minVal; }
            set { minVal = value; onPropertyChanged(this, "MinVal"); }
        }
        public double MaxVal
        {
            get { return maxVal; }
            set { maxVal = value; onPropertyChanged(this, "MaxVal"); }
        }
        public double AveVal
        {
            get { return aveVal; }
            set { aveVal = value; onPropertyChanged(this, "AveVal"); }
        }

        /// <summary>
        /// A new signal starts with deletion enabled.
        /// </summary>
        private bool isDeleteEnabled = true;

        public bool IsDeleteEnabled
        {
            get { return isDeleteEnabled; }
            set { isDeleteEnabled = value; onPropertyChanged(this, "IsDeleteEnabled"); }
        }

        public event PropertyChangedEventHandler PropertyChanged; // PropertyChanged event 

        private void onPropertyChanged(object sender, string propertyName) // PropertyChanged method
        {
            // This skips raising the event when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
