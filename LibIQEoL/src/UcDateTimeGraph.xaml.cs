/*
 * Shows dated values as step series on a chart with a date axis and two value axes, beside a list
 * of signals for per-series controls. AddSeries creates a step series and a matching signal and
 * binds the series to that signal's point list. AddData therefore only appends to the signal's
 * list, and UpdateChart redraws. Series and signals share an index, and delete, toggle and zoom
 * find that index from the control's tag and use it in both lists.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Linq;
using DataPoint = OxyPlot.DataPoint;
using LineStyle = OxyPlot.LineStyle;
using Axis = OxyPlot.Axes.Axis;
using DateTimeAxis = OxyPlot.Axes.DateTimeAxis;
using LinearAxis = OxyPlot.Axes.LinearAxis;
using StairStepSeries = OxyPlot.Series.StairStepSeries;
using Series = OxyPlot.Series.Series;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Lib_IQ_EoL
{
    /// <summary>
    /// Interaction logic for UcDateTimeGraph.xaml
    /// </summary>
    public partial class UcDateTimeGraph : UserControl
    {
        /// <summary>
        /// Model shown by plot. Methods index its Axes by position: [0] is the date axis, [1]
        /// the left and [2] the right value axis, in the order AddAxises adds them.
        /// </summary>
        PlotModel plotMod;

        /// <summary>
        /// Kept in the same order as plot.Model.Series, so index i here pairs with series i there.
        /// </summary>
        public SignalList SeriesList { get; set; } = new SignalList();

        public UcDateTimeGraph()
        {
            InitializeComponent();
            // InitializeChart uses plot, so it must follow InitializeComponent.
            InitializeChart();
        }

        private void InitializeChart()
        {
            plotMod = new PlotModel
            {
                PlotType = PlotType.XY,
                Background = OxyColors.White,

                LegendPlacement = LegendPlacement.Inside,
                LegendPosition = LegendPosition.LeftTop,
                IsLegendVisible = true
            };

            plotMod = AddAxises(plotMod);

            // GetNextColor cycles through these; AddSeries uses whatever color the caller passes.
            plotMod.DefaultColors = new List<OxyColor>() { OxyColors.Red, OxyColors.Green, OxyColors.Blue, OxyColors.Magenta, OxyColors.Black, OxyColors.Cyan, OxyColors.Orange, OxyColors.SteelBlue };

            plotMod.IsLegendVisible = true;

            // Set the data context of the control.
            this.DataContext = this;

            // Set the model of the plot.
            plot.Model = plotMod;
            // plotMod and plot.Model refer to the same model, so changes through either show on
            // the displayed chart.
            plotMod = plot.Model;

            plot.InvalidatePlot(true);
        }

        /// <summary>
        /// Keep this order, since other methods reach the axes as Axes[0], Axes[1] and Axes[2].
        /// The left axis Key matches the YAxisKey that AddSeries sets by default.
        /// </summary>
        private static PlotModel AddAxises(PlotModel pm)
        {
            // Date axis units are days, so MajorStep 10 places a major line every ten days; the
            // format puts day, month and year on separate lines.
            pm.Axes.Add(new DateTimeAxis
            {
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                MajorStep = 10,
                TitleFont = "16",
                TitleFontWeight = 700,
                StringFormat = "dd\nMMM\nyy",
                Title = "Calibration Date"
            });

            pm.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                Key = eAxis.Left.ToString(),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Solid,
                TitleFont = "16",
                TitleFontWeight = 700,
                Title = "Production"
            });

            pm.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Right,
                Key = eAxis.Right.ToString(),
                TitleFont = "16",
                TitleFontWeight = 700
            });

            return pm;
        }

        /// <summary>
        /// The tracker reads {CalibDate} and {SerialNo} as properties of the bound point objects;
        /// every series must be a StairStepSeries or the cast throws.
        /// </summary>
        public void ChangeTrackerFormatForErrorReportChart()
        {
            foreach(Series s in plotMod.Series)
            {
                ((StairStepSeries)s).TrackerFormatString =
                    "{0} " + Environment.NewLine +                      //Name of Series
                    "Date: {CalibDate:dd.MM.yy}" + Environment.NewLine +//Date of calib
                    "{3}: {4} " + Environment.NewLine +                 //y axis name and value
                    "Serial No and Calib Dates: " + Environment.NewLine +
                    "{SerialNo}";                      //SerialNo that are in thos calib
            }
            UpdateChart();
        }
        /// <summary>
        /// Each value is mapped to its axis by the index order set in AddAxises.
        /// </summary>
        public void ChangeAxisName(eAxis eAx, string newTitle)
        {
            if(eAx == eAxis.Bottom)
            {
                plotMod.Axes[0].Title = newTitle;
            }
            if(eAx == eAxis.Left)
            {
                plotMod.Axes[1].Title = newTitle;                
            }
            if(eAx == eAxis.Right)
            {
                plotMod.Axes[2].Title = newTitle;
            }
        }
        /// <summary>
        /// seriesNo indexes SeriesList, so AddSeries must have created it; the plot series is bound
        /// to this list, so the point appears after the next UpdateChart.
        /// </summary>
        public void AddData(int seriesNo, DateTime calibDate, Double Data, string serialNo)
        {
            CalibPoint cPt = new CalibPoint(calibDate, Data, serialNo);
            this.SeriesList[seriesNo].ListDataPoints.Add(cPt);
        }
        /// <summary>
        /// YAxisKey ties the series to the left or right axis through the keys set in AddAxises.
        /// </summary>
        public void AddSeries(string signalName, OxyColor color, eAxis axKey = eAxis.Left, OxyPlot.LineStyle linStyle = LineStyle.Solid, OxyPlot.MarkerType mrkType = MarkerType.Cross)
        {
            // Create a new plot series
            StairStepSeries newSeries = new StairStepSeries();
            newSeries.LineStyle = linStyle;
            newSeries.MarkerType = mrkType;
            newSeries.MarkerSize = 5.0;
            newSeries.MarkerStrokeThickness = 2;
            newSeries.MarkerStroke = color;
            newSeries.Color = color;
            var col = newSeries.MarkerStroke;
            // The OxyColor is converted into a WPF brush for the signal's list entry.
            SolidColorBrush myBrush = new SolidColorBrush(
            Color.FromArgb(col.A, col.R, col.G, col.B));
            newSeries.Title = signalName;
            newSeries.YAxisKey = axKey.ToString();
            newSeries.TrackerFormatString =
                    "{0} " + Environment.NewLine +                      //Name of Series
                    "{1}: {2} " + Environment.NewLine +                 //x axis , ie Calib Date
                    "{3}: {4} " + Environment.NewLine +                 //y axis name and value
                    "Serial No: {SerialNo}";
            newSeries.CanTrackerInterpolatePoints = false;
            newSeries.IsVisible = true;

            try
            {
                Signal newSignal = new Signal
                {
                    Text = signalName,
                    IsChecked = true,
                    TagVal =TagCounter++,
                    Color = myBrush
                };

                // A frozen brush can be used on the UI thread even when AddSeries runs on another
                // thread.
                newSignal.Color.Freeze();
                // Runs synchronously on the UI thread at Send priority, adding signal and series
                // together and binding the series to the points of the signal just added.
                this.Dispatcher.Invoke(DispatcherPriority.Send, new DispatcherOperationCallback(delegate {
                    SeriesList.Add(newSignal);
                    newSeries.ItemsSource = SeriesList.Last().ListDataPoints;
                    plot.Model.Series.Add(newSeries);
                    return null;
                }), null);                
            }
            catch (Exception xe)
            {
                Console.WriteLine(xe.Message);
            }
        }
        public void UpdateChart()
        {
            plot.InvalidatePlot(true);
        }
        public void ClearChart()
        {
            // Both lists are cleared together to keep their indexes paired; TagCounter is not
            // reset.
            plotMod.Series.Clear();
            SeriesList.Clear();
            UpdateChart();
        }
        /// <summary>
        /// Sets absolute limits on the left axis only, which pan and zoom cannot go past.
        /// </summary>
        public void SetYZoom(double yMax, double yMin)
        {
            plotMod.Axes[1].AbsoluteMaximum = yMax;
            plotMod.Axes[1].AbsoluteMinimum = yMin;
        }
        /// <summary>
        /// Example: Y values 10 and 30 span 20, so the axis is limited to 9 to 31, a 5% margin each
        /// side; a single point gives equal limits at its Y.
        /// </summary>
        private void btZoomToSerie_Click(object sender, RoutedEventArgs e)
        {
            int theIndex = GetSelectedIndexOfButton((Button)sender);

            if (theIndex >= 0)
            {
                List<CalibPoint> curPoints = SeriesList[theIndex].ListDataPoints;
                if (curPoints.Count > 0)
                {
                    double maxY = curPoints.Max(t => t.Y);
                    double minY = curPoints.Min(t => t.Y);
                    double difY = maxY - minY;
                    double maxZoom = maxY + difY * 0.05;
                    double minZoom = minY - difY * 0.05;

                    try
                    {
                        // Taking the axis from the series makes the zoom apply to whichever value
                        // axis that series uses.
                        Axis yAxis = ((StairStepSeries)plot.Model.Series[theIndex]).YAxis;
                        yAxis.AbsoluteMaximum = maxZoom;
                        yAxis.AbsoluteMinimum = minZoom;

                        yAxis.Maximum = maxZoom;
                        yAxis.Minimum = minZoom;

                        double maxX = curPoints.Max(t => t.X);
                        double minX = curPoints.Min(t => t.X);
                        plot.Model.Axes[0].Maximum = maxX;
                        plot.Model.Axes[0].Minimum = minX;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Something went wrong when trying to zoom in\r\n" + ex.ToString());
                    }
                    // Resetting clears any user pan or zoom so the new Minimum and Maximum take
                    // effect.
                    plot.Model.ResetAllAxes();
                    plot.InvalidatePlot(true);
                }
            }
        }
        public void changeVisibility(int seriesNo, bool isVisible)
        {
            this.plotMod.Series[seriesNo].IsVisible = isVisible;
        }
        private void cbSerie_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox theCheckbox = (CheckBox)sender;
            int theIndex = GetSelectedIndexOfCheckbox((CheckBox)sender);
            // IsChecked is nullable, and the cast expects a two-state check box.
            plotMod.Series[theIndex].IsVisible = (bool)theCheckbox.IsChecked;
            UpdateChart();
        }
        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            int theIndex = GetSelectedIndexOfButton((Button)sender);

            if (theIndex >= 0)
            {
                // Removing at the same index from both lists keeps them paired.
                this.SeriesList.RemoveAt(theIndex);
                this.plot.Model.Series.RemoveAt(theIndex);
            }
            UpdateChart();
        }
        private int GetSelectedIndexOfButton(Button sender)
        {
            return GetSelectedIndexFromTag(sender.Tag.ToString());
        }
        private int GetSelectedIndexOfCheckbox(CheckBox sender)
        {
            return GetSelectedIndexFromTag(sender.Tag.ToString());
        }
        /// <summary>
        /// Searches the list box items by TagVal and returns -1 if none matches; this assumes the
        /// items are the SeriesList signals in the same order, and int.Parse throws on a
        /// non-numeric tag.
        /// </summary>
        private int GetSelectedIndexFromTag(string tagStr)
        {
            int theAnswer = -1;   //Was not found
            int theTagValue = int.Parse(tagStr);

            for (int i = 0; i < SeriesList.Count; i++)
            {
                if (((Signal)listBoxSeries.Items[i]).TagVal == theTagValue)
                {
                    theAnswer = i;
                    break;
                }
            }
            return theAnswer;
        }
        int colorIndex;
        public OxyColor GetNextColor()
        {
            // Wraps by modulo: with 8 colors the ninth call returns Red again.
            return plotMod.DefaultColors[colorIndex++ % plotMod.DefaultColors.Count];
        }
        public int SeriesCount()
        {
            return this.plotMod.Series.Count;
        }
        #region "Output"
        int TagCounter;
        /// <summary>
        ///  Writes a log message
        /// </summary>
        /// <param name="textToAppend"></param>
        public void LogMsg(RichTextBox rtbToChange, string textToAppend)
        {
            try { 
                // Appends at the document end and then scrolls, both through the dispatcher, so
                // callers on other threads can use it.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback(delegate
                {
                    TextRange tr = new TextRange(rtbToChange.Document.ContentEnd, rtbToChange.Document.ContentEnd);
                    tr.Text = textToAppend + "\r";
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
                    return null;
                }), null);
                this.Dispatcher.Invoke(() => { rtbToChange.ScrollToEnd(); });
            }
            catch (Exception xe)
            {
                Console.WriteLine("Could not write to Parameter Messages Text Box!" + Environment.NewLine + xe.Message);
            }
        }
        #endregion
        public void SetSeriesTitle(int SerNo, string newTitle)
        {
            this.SeriesList[SerNo].Text = newTitle;
        }
        public string GetSeriesTitle(int SerNo)
        {
            return this.SeriesList[SerNo].Text;
        }
    }
}
