/*
 * Hosts an OxyPlot chart inside a WPF control, with a bottom X axis, a left Y axis and an optional
 * right Y axis, held in the model at fixed indices 0, 1 and 2. Callers first create a series with
 * an AddSeries or AddLineSeries overload, which also adds a matching Signal entry to SeriesList,
 * and then append points with AddData or AddDataList. Points go either to a given index or to the
 * newest series. UpdateChart then redraws, either autoscaling from every visible series or using
 * the manual limits kept in ConstLimits. The list entries and the series share one order, and the
 * delete, zoom, visibility and save handlers depend on that order to map a clicked row to its
 * series.
 */
using MathNet.Numerics.Statistics;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lib_IQ_EoL
{
    /// <summary>
    /// Interaction logic for UcGraph.xaml
    /// </summary>
    public partial class UcGraph : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first because initializeChart uses the XAML-defined plot
        /// element.
        /// </summary>
        public UcGraph()
        {
            InitializeComponent();
            initializeChart();
        }

        public SignalList SeriesList { get; set; }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so this can be called from a worker thread and returns
        /// once the panel's visibility has changed.
        /// </summary>
        public void HideShowZoomPanel(Visibility vis)
        {
            this.Dispatcher.Invoke(() => spBot.Visibility = vis, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Swaps the chosen axis for a logarithmic copy at the same index. Only Key, position,
        /// title, major grid style and title weight carry over. The range is fixed from yMin to
        /// 10000. Right needs the second axis to still exist, because it indexes Axes[2].
        /// </summary>
        public void MakeAxisLogScale(eAxis ax, double yMin = 1)
        {
            if (ax == eAxis.Bottom)
            {
                plotMod.Axes[0] = MakeLinAxisLog(plotMod.Axes[0], yMin);
            }
            if (ax == eAxis.Left)
            {
                plotMod.Axes[1] = MakeLinAxisLog(plotMod.Axes[1], yMin);
            }
            if (ax == eAxis.Right)
            {
                plotMod.Axes[2] = MakeLinAxisLog(plotMod.Axes[2], yMin);
            }
            UpdateChart();
        }
        /// <summary>
        /// Builds a new LogarithmicAxis instead of changing the old one. Minor gridlines are always
        /// off on the copy, whatever the source axis had.
        /// </summary>
        private OxyPlot.Axes.LogarithmicAxis MakeLinAxisLog(OxyPlot.Axes.Axis linAx, double yMin = 1)
        {
            return new OxyPlot.Axes.LogarithmicAxis() { Key = linAx.Key, Position = linAx.Position, Title = linAx.Title, MajorGridlineStyle = linAx.MajorGridlineStyle, MinorGridlineStyle = OxyPlot.LineStyle.None, TitleFontWeight = linAx.TitleFontWeight, Minimum = yMin, Maximum = 10000 };
        }
        /// <summary>
        /// Manual limits that UpdateChart applies when autoscale is off. They are set by
        /// SetChartLimits or by the Apply button, and are used only when their X minimum is a
        /// number.
        /// </summary>
        private ChartLimits ConstLimits = new ChartLimits();

        /// <summary>
        /// Padding amounts handed to Limits.addPadding after each autoscale pass.
        /// </summary>
        public double zoomXPad = 0;
        public double zoomYPad = 0.1;
        public bool isAutoScaleOn = true;
        public bool isConstantYaxis;
        /// <summary>
        /// Once RemoveSecondAxis clears this, limit setting and Y2 range gathering skip the right
        /// axis, and Axes[2] no longer exists.
        /// </summary>
        private bool hasSecondAxis = true;
        public PlotModel plotMod;
        /// <summary>
        /// Reused by every autoscale pass. UpdateChart resets only X to NaN, so Y ranges rebuild
        /// through the first-data flags.
        /// </summary>
        public ChartLimits Limits = new ChartLimits();
        public List<OxyPlot.MarkerType> DefaultMarkers { get; set; }
        /// <summary>
        /// Axes are added in the order bottom, left, right, and the rest of the control reaches
        /// them by those indices. The left and right axes are keyed by their eAxis names, and this
        /// matches how series set YAxisKey from axKey.ToString().
        /// </summary>
        private void initializeChart()
        {
            var plotModel = new PlotModel { PlotType = PlotType.XY, Background = OxyColors.White };

            plot.Model = plotModel;
            plotMod = plot.Model;

            plot.Model.LegendPlacement = LegendPlacement.Inside;
            plot.Model.LegendPosition = LegendPosition.RightTop;

            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, MajorGridlineStyle = LineStyle.Solid, MinorGridlineStyle = LineStyle.None, TitleFontWeight = OxyPlot.FontWeights.Bold, Title = "Time (ticks)" });

            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Key = eAxis.Left.ToString(), MajorGridlineStyle = LineStyle.Solid, MinorGridlineStyle = LineStyle.None, TitleFontWeight = OxyPlot.FontWeights.Bold, Title = "Omega - Speed Raw( encoder increment / sample time )" });
            if (hasSecondAxis)
            {
                plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Right, Key = eAxis.Right.ToString(), MajorGridlineStyle = LineStyle.Solid, MinorGridlineStyle = LineStyle.Solid, TitleFontWeight = OxyPlot.FontWeights.Bold, Title = "Torque (Nm)" });
            }

            plot.Model = plotModel;
            plot.Model.DefaultColors = new List<OxyColor> { OxyColors.Red, OxyColors.Blue, OxyColors.Green, OxyColors.Magenta, OxyColors.Indigo, OxyColors.Cyan, OxyColors.DarkRed, OxyColors.SteelBlue, OxyColors.Olive };

            // Three markers, chosen by colorIndex modulo 3 in getNextMarker.
            DefaultMarkers = new List<OxyPlot.MarkerType>() { MarkerType.Plus, MarkerType.Cross, MarkerType.Star };

            plot.Model.IsLegendVisible = false;
            SeriesList = new SignalList();
            // XAML bindings such as the signal list resolve against this control.
            this.DataContext = this;

            plot.InvalidatePlot(true);
        }

        /// <summary>
        /// Sets the flag on the UI thread at Send priority but asks for no redraw, so the change
        /// shows on the next invalidation.
        /// </summary>
        public void ShowLegend(bool isShowLegend)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Windows.Threading.DispatcherOperationCallback(delegate
               {
                   plot.Model.IsLegendVisible = isShowLegend;
                   return null;
               }), null);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Gives each Signal a unique tag. ClearGraph never resets it, so tags stay unique after a
        /// clear.
        /// </summary>
        private int TagCounter = 0;

        /// <summary>
        /// Cycles through the nine default colours and advances colorIndex on each call. For
        /// example, index 10 gives 10 % 9 = 1, which is Blue.
        /// </summary>
        public OxyPlot.OxyColor GetNextColor()
        {
            return plotMod.DefaultColors[colorIndex++ % plotMod.DefaultColors.Count];
        }
        int colorIndex;
        /// <summary>
        /// Reads colorIndex without advancing it, so the marker follows how many colours have been
        /// handed out. With colorIndex 4 it returns index 4 % 3 = 1, which is Cross.
        /// </summary>
        private OxyPlot.MarkerType getNextMarker()
        {
            return DefaultMarkers[colorIndex % DefaultMarkers.Count];
        }
        public int SeriesCount()
        {
            return plotMod.Series.Count;
        }
        /// <summary>
        /// Turns the series colour into a WPF brush and freezes it so that a brush built on a
        /// worker thread can be used by the UI. The series and its Signal are added together on the
        /// UI thread so both lists stay in the same order.
        /// </summary>
        private void AddSignal(string signalName, OxyPlot.Series.StairStepSeries newSeries)
        {
            Signal newSignal;
            OxyColor oxyC = newSeries.Color;
            System.Windows.Media.Brush mcBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(oxyC.A, oxyC.R, oxyC.G, oxyC.B));
            try
            {
                // The brush comes from the series Color. For the marker-only overloads that colour
                // is Transparent, not the marker stroke.
                newSignal = new Signal { Text = signalName, IsChecked = true, TagVal = TagCounter++, Color = mcBrush };
                newSignal.Color.Freeze();
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Windows.Threading.DispatcherOperationCallback(delegate
                {
                    SeriesList.Add(newSignal);
                    plot.Model.Series.Add(newSeries);
                    return null;
                }
                ), null);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Same pairing as the stair-step overload, for LineSeries created by AddLineSeries.
        /// </summary>
        private void AddSignal(string signalName, OxyPlot.Series.LineSeries newSeries)
        {
            Signal newSignal;
            OxyColor oxyC = newSeries.Color;
            System.Windows.Media.Brush mcBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(oxyC.A, oxyC.R, oxyC.G, oxyC.B));
            try
            {
                newSignal = new Signal { Text = signalName, IsChecked = true, TagVal = TagCounter++, Color = mcBrush };
                newSignal.Color.Freeze();
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Windows.Threading.DispatcherOperationCallback(delegate
                {
                    SeriesList.Add(newSignal);
                    plot.Model.Series.Add(newSeries);
                    return null;
                }
                ), null);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// A solid stair-step line in the next palette colour, with no markers. A call with only a
        /// name and an axis resolves here rather than to the overload with all-optional extras.
        /// </summary>
        public void AddSeries(string signalName, eAxis axKey)
        {
            bool isVisible = true;

            StairStepSeries newSeries = new StairStepSeries();
            newSeries.LineStyle = LineStyle.Solid;
            newSeries.Color = GetNextColor();
            newSeries.MarkerType = MarkerType.None;
            newSeries.Title = signalName;

            newSeries.YAxisKey = axKey.ToString();
            newSeries.CanTrackerInterpolatePoints = false;
            newSeries.IsVisible = isVisible;
            AddSignal(signalName, newSeries);
        }
        /// <summary>
        /// Draws crosses of size 3 in the given colour, with no connecting line.
        /// </summary>
        public void AddSeries(string signalName, eAxis axKey, OxyColor color)
        {
            bool isVisible = true;

            StairStepSeries newSeries = new StairStepSeries();
            newSeries.LineStyle = LineStyle.None;
            newSeries.Color = color;
            newSeries.MarkerType = MarkerType.Cross;
            newSeries.MarkerSize = 3;
            newSeries.MarkerStroke = color;
            newSeries.Title = signalName;
            newSeries.YAxisKey = axKey.ToString();
            newSeries.CanTrackerInterpolatePoints = false;
            newSeries.IsVisible = isVisible;
            AddSignal(signalName, newSeries);
        }
        /// <summary>
        /// With LineStyle.None the line is made transparent and only markers in the next colour
        /// show. Otherwise line and markers share that colour. Each call takes one colour.
        /// </summary>
        public void AddSeries(string signalName, eAxis axKey, bool isVisible, LineStyle linStyle = LineStyle.Solid, MarkerType mt = MarkerType.Cross)
        {
            StairStepSeries newSeries = new StairStepSeries();
            newSeries.LineStyle = linStyle;
            if (linStyle == LineStyle.None)
            {
                newSeries.MarkerType = mt;
                newSeries.MarkerSize = 5;
                newSeries.MarkerStroke = GetNextColor();
                newSeries.Color = OxyColors.Transparent;
            }
            else
            {
                newSeries.Color = GetNextColor();
                newSeries.MarkerType = mt;
                newSeries.MarkerSize = 5;
                newSeries.MarkerStroke = newSeries.Color;
            }
            newSeries.Title = signalName;
            newSeries.YAxisKey = axKey.ToString();
            newSeries.CanTrackerInterpolatePoints = false;
            newSeries.IsVisible = isVisible;
            AddSignal(signalName, newSeries);
        }
        /// <summary>
        /// With LineStyle.None the marker is picked before GetNextColor advances colorIndex. For
        /// example, at colorIndex 4 it draws Indigo Crosses and leaves colorIndex at 5. Otherwise
        /// it draws a plain line with no markers.
        /// </summary>
        public void AddSeries(string signalName, eAxis axKey = eAxis.Left, bool isVisible = true, LineStyle linStyle = LineStyle.None)
        {
            StairStepSeries newSeries = new StairStepSeries();
            newSeries.LineStyle = linStyle;
            if (linStyle == LineStyle.None)
            {
                newSeries.MarkerType = getNextMarker();
                newSeries.MarkerSize = 4;
                newSeries.MarkerStroke = GetNextColor();
                newSeries.StrokeThickness = 10;
                newSeries.Color = OxyColors.Transparent;
            }
            else
            {
                newSeries.Color = GetNextColor();
                newSeries.MarkerType = MarkerType.None;
                newSeries.MarkerSize = 5;
                newSeries.MarkerStroke = newSeries.Color;
            }
            newSeries.Title = signalName;
            newSeries.YAxisKey = axKey.ToString();
            newSeries.CanTrackerInterpolatePoints = false;
            newSeries.IsVisible = isVisible;
            AddSignal(signalName, newSeries);
        }

        /// <summary>
        /// Like the overload above but with a caller-given colour. colorIndex does not advance, so
        /// repeated marker-only calls keep getting the same marker type.
        /// </summary>
        public void AddSeries(string signalName, OxyColor col, eAxis axKey = eAxis.Left, bool isVisible = true, LineStyle linStyle = LineStyle.None)
        {
            StairStepSeries newSeries = new StairStepSeries();
            newSeries.LineStyle = linStyle;
            if (linStyle == LineStyle.None)
            {
                newSeries.MarkerType = getNextMarker();
                newSeries.MarkerSize = 4;
                newSeries.MarkerStroke = col;
                newSeries.StrokeThickness = 10;
                newSeries.Color = OxyColors.Transparent;
            }
            else
            {
                newSeries.Color = col;
                newSeries.MarkerType = MarkerType.None;
                newSeries.MarkerSize = 5;
                newSeries.MarkerStroke = newSeries.Color;
            }
            newSeries.Title = signalName;
            newSeries.YAxisKey = axKey.ToString();
            newSeries.CanTrackerInterpolatePoints = false;
            newSeries.IsVisible = isVisible;
            AddSignal(signalName, newSeries);
        }

        /// <summary>
        /// Takes the next palette colour and hands off to the colour overload.
        /// </summary>
        public void AddLineSeries(string signalName, eAxis axKey, bool isVisible = true, LineStyle linStyle = LineStyle.Solid, MarkerType mt = MarkerType.None, double thickness = 5)
        {
            AddLineSeries(signalName, axKey, GetNextColor(), isVisible, linStyle, mt, thickness);
        }
        /// <summary>
        /// One thickness value drives the stroke, the marker size and a marker outline of three
        /// fifths of it. For example, 5 gives an outline of 3.
        /// </summary>
        public void AddLineSeries(string signalName, eAxis axKey, OxyColor col, bool isVisible = true, LineStyle linStyle = LineStyle.Solid, MarkerType mt = MarkerType.None, double thickness = 5)
        {
            LineSeries newSeries = new LineSeries { Title = signalName, Color = col, YAxisKey = axKey.ToString(), CanTrackerInterpolatePoints = false, IsVisible = isVisible, LineStyle = linStyle, StrokeThickness = thickness, MarkerType = mt, MarkerSize = thickness, MarkerFill = col, MarkerStrokeThickness = thickness * 3 / 5 };
            newSeries.MarkerStroke = newSeries.Color;
            AddSignal(signalName, newSeries);
        }
        /// <summary>
        /// Renders the model to a PNG on the control's dispatcher with a white background, at the
        /// given pixel size and DPI.
        /// </summary>
        public static void SaveAsImage(UcGraph ucGraph, string fName, int wid = 600, int hei = 400, int resolution = 96)
        {
            ucGraph.Dispatcher.Invoke(new System.Action(() =>
            {
                OxyPlot.Wpf.PngExporter.Export(ucGraph.plotMod, fName, wid, hei, OxyPlot.OxyColors.White, resolution);
            }
            ), System.Windows.Threading.DispatcherPriority.Background);
        }
        public void SaveAsImage(string fName, int wid = 600, int hei = 400, int resolution = 96)
        {
            UcGraph.SaveAsImage(this, fName, wid, hei, resolution);
        }
        /// <summary>
        /// Places the text centred horizontally with its bottom edge on the point, so it sits above
        /// it. Nothing is redrawn until the next invalidation.
        /// </summary>
        public void AddAnnotation(DataPoint p, string text)
        {
            plotMod.Annotations.Add(new TextAnnotation
            {
                TextPosition = p,
                Text = text,
                TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Center,
                TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom,
                Font = "Lucida Console"
            });
        }
        public void ClearAnnotations()
        {
            plotMod.Annotations.Clear();
        }
        /// <summary>
        /// Titles are set by fixed axis index, and nothing is redrawn here. Right needs the second
        /// axis to exist.
        /// </summary>
        public void ChangeAxisName(eAxis eAx, string newTitle)
        {
            if (eAx == eAxis.Bottom)
            {
                plotMod.Axes[0].Title = newTitle;
            }

            if (eAx == eAxis.Left)
            {
                plotMod.Axes[1].Title = newTitle;
            }
            if (eAx == eAxis.Right)
            {
                plotMod.Axes[2].Title = newTitle;
            }
        }

        /// <summary>
        /// In OxyPlot, StairStepSeries derives from LineSeries, so the first branch takes both
        /// kinds. A series of any other type fails the cast in the else branch.
        /// </summary>
        public void AddData(int seriesNo, double time, double data)
        {
            if (plotMod.Series[seriesNo] is LineSeries)
            {
                ((LineSeries)plotMod.Series[seriesNo]).Points.Add(new DataPoint(time, data));
            }
            else
            {
                ((StairStepSeries)plotMod.Series[seriesNo]).Points.Add(new DataPoint(time, data));
            }
        }
        /// <summary>
        /// Appends to the newest series. With no series the index is -1 and the lookup throws.
        /// </summary>
        public void AddData(double x, double y)
        {
            int serNo = plotMod.Series.Count - 1;
            AddData(serNo, x, y);
        }
        /// <summary>
        /// Needs at least two series. The second-to-last gets LiftPos and the last gets Fn, both at
        /// the same time, and then the chart redraws. The other AddData overloads do not redraw.
        /// </summary>
        public void AddData(LiftProp data)
        {
            int serNo = plotMod.Series.Count - 2;
            if (serNo >= 0)
            {
                AddData(serNo, data.Time, data.LiftPos);
                AddData(serNo + 1, data.Time, data.Fn);

                UpdateChart();
            }
        }
        public void AddDataList(List<double> time, List<double> data)
        {
            int serNo = plotMod.Series.Count - 1;
            AddDataList(serNo, time, data);
        }
        /// <summary>
        /// Pairs time[i] with data[i]. data must have at least as many entries as time. Stair-step
        /// is tested before LineSeries because it is also a LineSeries.
        /// </summary>
        public void AddDataList(int seriesNo, List<double> time, List<double> data)
        {
            List<DataPoint> pList = new List<DataPoint>(time.Count);
            for (int i = 0; i < time.Count; i++)
            {
                pList.Add(new DataPoint(time[i], data[i]));
            }

            OxyPlot.Series.Series ser = plotMod.Series[seriesNo];
            if (ser is StairStepSeries)
            {
                ((StairStepSeries)plotMod.Series[seriesNo]).Points.AddRange(pList);
            }
            else if (ser is LineSeries)
            {
                ((LineSeries)plotMod.Series[seriesNo]).Points.AddRange(pList);
            }
            else
            {
                Console.WriteLine("Wrong Add Data function !");
            }
        }
        /// <summary>
        /// A call without the flag resolves to the two-list overload above, so this filtering runs
        /// only when the flag is passed. With the flag, any point whose y is 0 is dropped. Without
        /// it, only exact (0, 0) points are dropped. For example, (5, 0) is kept in the second case
        /// but not the first.
        /// </summary>
        public void AddDataList(List<double> time, List<double> data, bool isRemoveZeros = false)
        {
            if (time.Count > 0)
            {
                int serNo = plotMod.Series.Count - 1;
                List<DataPoint> pList = new List<DataPoint>(time.Count);
                for (int i = 0; i < time.Count; i++)
                {
                    if (isRemoveZeros)
                    {
                        if (data[i] != 0)
                        {
                            pList.Add(new DataPoint(time[i], data[i]));
                        }
                    }
                    else
                    {
                        if (data[i] != 0 || time[i] != 0)
                        {
                            pList.Add(new DataPoint(time[i], data[i]));
                        }
                    }
                }
                if (plotMod.Series[serNo] is LineSeries)
                {
                    ((LineSeries)plotMod.Series[serNo]).Points.AddRange(pList);
                }
                else
                {
                    ((StairStepSeries)plotMod.Series[serNo]).Points.AddRange(pList);
                }
            }
        }

        /// <summary>
        /// Appends ready-made points to the newest series. An empty list is a no-op.
        /// </summary>
        public void AddDataList(List<DataPoint> listPoints)
        {
            if (listPoints.Count > 0)
            {
                int serNo = plotMod.Series.Count - 1;
                if (plotMod.Series[serNo] is LineSeries)
                {
                    ((LineSeries)plotMod.Series[serNo]).Points.AddRange(listPoints);
                }
                else
                {
                    ((StairStepSeries)plotMod.Series[serNo]).Points.AddRange(listPoints);
                }
            }
        }

        /// <summary>
        /// Resets colorIndex so colours restart at Red, but not TagCounter. No redraw happens here.
        /// The Clear button calls UpdateChart afterwards.
        /// </summary>
        public void ClearGraph()
        {
            try
            {
                SeriesList.Clear();
                plot.Model.Series.Clear();
                ClearAnnotations();
                colorIndex = 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Changes only the key and does not redraw. A series that is not a StairStepSeries fails
        /// the cast.
        /// </summary>
        public void changeYAxis(int seriesNo, eAxis ax)
        {
            ((StairStepSeries)plotMod.Series[seriesNo]).YAxisKey = ax.ToString();
        }
        /// <summary>
        /// With autoscale on, limits are rebuilt from every visible series that has data. Otherwise
        /// stored manual limits are applied if set. The final invalidation with true also makes
        /// OxyPlot reread the series data.
        /// </summary>
        public void UpdateChart()
        {
            if (isAutoScaleOn == true)
            {
                // The Y ranges restart on every pass through these first-data flags, and X through
                // NaN. Absolute bounds left by a zoom to one series are cleared, so all data shows.
                bool isY1axisFirstData = true;
                bool isY2axisFirstData = true;
                Limits.X.Min = double.NaN;
                Limits.X.Max = double.NaN;
                foreach (var ax in plotMod.Axes)
                {
                    ax.AbsoluteMinimum = double.MinValue;
                    ax.AbsoluteMaximum = double.MaxValue;
                }
                for (int cc = 0; cc < plotMod.Series.Count; cc++)
                {
                    if (plotMod.Series[cc] is StairStepSeries)
                    {
                        StairStepSeries ls = (StairStepSeries)plotMod.Series[cc];
                        GetLimitsForStairStep(ls, ref Limits, ref isY1axisFirstData, ref isY2axisFirstData);
                    }
                    else if (plotMod.Series[cc] is LineSeries)
                    {
                        LineSeries ls = (LineSeries)plotMod.Series[cc];
                        GetLimitsForLineSeries(ls, ref Limits, ref isY1axisFirstData, ref isY2axisFirstData);
                    }
                }
                // If no visible series feeds an axis, that axis's range is not recomputed and
                // comes from whatever Limits already held.
                Limits.addPadding(zoomXPad, zoomYPad);
                setChartLimits(Limits);
            }
            else if (!double.IsNaN(ConstLimits.X.Min))
            {
                setChartLimits(ConstLimits);
            }
            plot.InvalidatePlot(true);
        }
        /// <summary>
        /// Gathers the series' X and Y extents into Limits. Y goes to Y1 for the Left key. Any
        /// other key goes to Y2, and only while the second axis exists.
        /// </summary>
        private void GetLimitsForStairStep(StairStepSeries ls, ref ChartLimits Limits, ref bool isY1axisFirstData, ref bool isY2axisFirstData)
        {
            if (ls.Points.Count != 0 && ls.IsVisible == true)
            {
                // The extents are taken before the leading (0, 0) point below is removed, so this
                // pass's range still includes it.
                var minimumX = ls.Points.Min(p => p.X);
                var maximumX = ls.Points.Max(p => p.X);
                var minimumY = ls.Points.Min(p => p.Y);
                var maximumY = ls.Points.Max(p => p.Y);

                if (double.IsNaN(Limits.X.Min))
                {
                    Limits.X.Min = minimumX;
                }
                else if (!double.IsNaN(ls.MinX))
                {
                    Limits.X.Min = Math.Min(Limits.X.Min, minimumX);
                }

                if (double.IsNaN(Limits.X.Max))
                {
                    Limits.X.Max = maximumX;
                }
                else if (!double.IsNaN(ls.MaxX))
                {
                    Limits.X.Max = Math.Max(Limits.X.Max, maximumX);
                }

                // remove 0+0i from chart!
                if (ls.Points.Count > 0)
                {
                    // Only the first point is checked, so each pass strips at most one leading (0,
                    // 0).
                    if (ls.Points[0].X == 0)
                    {
                        if ((ls.Points[0].Y) == 0)
                        {
                            ls.Points.RemoveAt(0);
                        }
                    }
                }
                if (ls.YAxisKey == eAxis.Left.ToString())
                {
                    if (isY1axisFirstData)
                    {
                        Limits.Y1.Min = minimumY;
                        Limits.Y1.Max = maximumY;
                        isY1axisFirstData = false;
                    }
                    else
                    {
                        Limits.Y1.Min = Math.Min(Limits.Y1.Min, minimumY);
                        Limits.Y1.Max = Math.Max(Limits.Y1.Max, maximumY);
                    }
                }
                else if (hasSecondAxis)
                {
                    if (isY2axisFirstData)
                    {
                        Limits.Y2.Min = minimumY;
                        Limits.Y2.Max = maximumY;
                        isY2axisFirstData = false;
                    }
                    else
                    {
                        Limits.Y2.Min = Math.Min(Limits.Y2.Min, minimumY);
                        Limits.Y2.Max = Math.Max(Limits.Y2.Max, maximumY);
                    }
                }
            }
        }

        /// <summary>
        /// The same range gathering as for stair-step series, applied to plain LineSeries.
        /// </summary>
        private void GetLimitsForLineSeries(LineSeries ls, ref ChartLimits Limits, ref bool isY1axisFirstData, ref bool isY2axisFirstData)
        {
            if (ls.Points.Count != 0 && ls.IsVisible == true)
            {
                var minimumX = ls.Points.Min(p => p.X);
                var maximumX = ls.Points.Max(p => p.X);
                var minimumY = ls.Points.Min(p => p.Y);
                var maximumY = ls.Points.Max(p => p.Y);

                if (double.IsNaN(Limits.X.Min))
                {
                    Limits.X.Min = minimumX;
                }
                else if (!double.IsNaN(ls.MinX))
                {
                    Limits.X.Min = Math.Min(Limits.X.Min, minimumX);
                }

                if (double.IsNaN(Limits.X.Max))
                {
                    Limits.X.Max = maximumX;
                }
                else if (!double.IsNaN(ls.MaxX))
                {
                    Limits.X.Max = Math.Max(Limits.X.Max, maximumX);
                }

                // remove 0+0i from chart!
                if (ls.Points.Count > 0)
                {
                    if (ls.Points[0].X == 0)
                    {
                        if ((ls.Points[0].Y) == 0)
                        {
                            ls.Points.RemoveAt(0);
                        }
                    }
                }
                if (ls.YAxisKey == eAxis.Left.ToString())
                {
                    if (isY1axisFirstData)
                    {
                        Limits.Y1.Min = minimumY;
                        Limits.Y1.Max = maximumY;
                        isY1axisFirstData = false;
                    }
                    else
                    {
                        Limits.Y1.Min = Math.Min(Limits.Y1.Min, minimumY);
                        Limits.Y1.Max = Math.Max(Limits.Y1.Max, maximumY);
                    }
                }
                else if (hasSecondAxis)
                {
                    if (isY2axisFirstData)
                    {
                        Limits.Y2.Min = minimumY;
                        Limits.Y2.Max = maximumY;
                        isY2axisFirstData = false;
                    }
                    else
                    {
                        Limits.Y2.Min = Math.Min(Limits.Y2.Min, minimumY);
                        Limits.Y2.Max = Math.Max(Limits.Y2.Max, maximumY);
                    }
                }
            }
        }


        /// <summary>
        /// Sets the major tick spacing of the bottom axis only.
        /// </summary>
        public void SetMajorGrid(double val)
        {
            plotMod.Axes[0].MajorStep = val;
        }
        /// <summary>
        /// Also turns autoscale off, but leaves the autoscale check box as it is.
        /// </summary>
        public void SetChartLimits(ChartLimits lims)
        {
            this.ConstLimits = lims;
            setChartLimits(ConstLimits);
            isAutoScaleOn = false;
        }
        /// <summary>
        /// Limits are written to the boxes rounded to two decimals. Applying unchanged boxes
        /// therefore rounds them, so 0.1234 becomes 0.12.
        /// </summary>
        private void setChartLimits(ChartLimits lims)
        {
            plotMod.Axes[0].Zoom(lims.X.Min, lims.X.Max);
            plotMod.Axes[1].Zoom(lims.Y1.Min, lims.Y1.Max);

            ChangeTextBox(tbXMinLim, lims.X.Min.ToString("F2"));
            ChangeTextBox(tbXMaxLim, lims.X.Max.ToString("F2"));

            ChangeTextBox(tbY1MinLim, lims.Y1.Min.ToString("F2"));
            ChangeTextBox(tbY1MaxLim, lims.Y1.Max.ToString("F2"));
            if (hasSecondAxis == true)
            {
                plotMod.Axes[2].Zoom(lims.Y2.Min, lims.Y2.Max);

                ChangeTextBox(tbY2MinLim, lims.Y2.Min.ToString("F2"));
                ChangeTextBox(tbY2MaxLim, lims.Y2.Max.ToString("F2"));
            }
        }

        /// <summary>
        /// The axis can't be restored afterwards. Series keyed Right are then left out of the Y
        /// ranges.
        /// </summary>
        public void RemoveSecondAxis()
        {
            if (hasSecondAxis == true)
            {
                hasSecondAxis = false;
                plotMod.Axes.RemoveAt(2);
                UpdateChart();
            }
        }
        /// <summary>
        /// Only hides the axis. It stays at index 2 and keeps taking limits.
        /// </summary>
        public void HideShowSecondAxis(bool isVisible)
        {
            if (hasSecondAxis == true)
            {
                plotMod.Axes[2].IsAxisVisible = isVisible;
                UpdateChart();
            }
        }

        /// <summary>
        /// Wired up in UserControl_Loaded. When autoscale is on, the manual fields and the Apply
        /// button are disabled. Switching autoscale off keeps the current view until Apply is
        /// pressed.
        /// </summary>
        void cbAutoscale_CheckedChanged(object sender, RoutedEventArgs e)
        {
            bool isManualControl = !(bool)cbAutoscale.IsChecked;
            stkpnlXlim.IsEnabled = isManualControl;
            stkpnlY1lim.IsEnabled = isManualControl;
            stkpnlY2lim.IsEnabled = isManualControl;
            btApplyZoom.IsEnabled = isManualControl;
            this.isAutoScaleOn = !isManualControl;
            if (isAutoScaleOn == true)
            {
                UpdateChart();
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            cbAutoscale.Checked += new RoutedEventHandler(cbAutoscale_CheckedChanged);
            cbAutoscale.Unchecked += new RoutedEventHandler(cbAutoscale_CheckedChanged);
        }

        /// <summary>
        /// Invokes synchronously at Normal priority so setChartLimits can run from worker threads.
        /// </summary>
        void ChangeTextBox(TextBox tbToChange, string newStr)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(delegate
               {
                   tbToChange.Text = newStr;
                   return null;
               }
               ), null);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Changes visibility without a redraw, so the autoscale range is not updated yet.
        /// </summary>
        public void changeVisibility(int seriesNo, bool isVisible)
        {
            plotMod.Series[seriesNo].IsVisible = isVisible;
        }

        /// <summary>
        /// The check box Tag is matched to a Signal, and its list position is used as the series
        /// index. The redraw drops hidden series from the autoscale range.
        /// </summary>
        private void cbSerie_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cbChanged = (CheckBox)sender;
            int chartIndex = GetSelectedIndexOfCheckbox(cbChanged);
            plotMod.Series[chartIndex].IsVisible = (bool)cbChanged.IsChecked;
            UpdateChart();
        }

        /// <summary>
        /// Removes at the same index from both lists so they stay aligned for later tag lookups.
        /// </summary>
        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            int serIndex = GetSelectedIndexOfButton((Button)sender);

            if (serIndex >= 0)
            {
                SeriesList.RemoveAt(serIndex);
                plot.Model.Series.RemoveAt(serIndex);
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
        /// Parses the tag and finds the list box row whose Signal has that TagVal. It returns -1
        /// when none matches. The row number works as a series index only because SeriesList and
        /// the model's series share one order.
        /// </summary>
        private int GetSelectedIndexFromTag(string tagStr)
        {
            int SelectedIndex = -1;
            int tag = int.Parse(tagStr);
            for (int i = 0; i < SeriesList.Count; i++)
            {
                if (((Signal)this.listBoxSeries.Items[i]).TagVal == tag)
                {
                    SelectedIndex = i;
                    break;
                }
            }
            return SelectedIndex;
        }
        /// <summary>
        /// The cast also accepts stair-step series, which derive from LineSeries. Y limits add 5%
        /// of the range on each side. For example, Y from 2 to 12 gives a range of 10 and limits of
        /// 1.5 and 12.5. ResetAllAxes then drops the current view so the new Minimum and Maximum
        /// take effect.
        /// </summary>
        private void btZoomToSerie_Click(object sender, RoutedEventArgs e)
        {
            int serIndex = GetSelectedIndexOfButton((Button)sender);
            if (serIndex >= 0)
            {
                LineSeries s = (LineSeries)this.plot.Model.Series[serIndex];
                if (s.Points.Count > 0)
                {
                    double _Max = s.Points.Max(t => t.Y);
                    double _Min = s.Points.Min(t => t.Y);

                    double d = _Max - _Min;

                    double maxLimit = _Max + d * 0.05;
                    double minLimit = _Min - d * 0.05;
                    try
                    {
                        // The absolute limits also bound later panning and zooming on the
                        // series' Y axis until the next autoscale pass clears them.
                        s.YAxis.AbsoluteMaximum = maxLimit;
                        s.YAxis.AbsoluteMinimum = minLimit;

                        s.YAxis.Maximum = maxLimit;
                        s.YAxis.Minimum = minLimit;

                        double tMax = s.Points.Max(t => t.X);
                        double tMin = s.Points.Min(t => t.X);
                        plot.Model.Axes[0].Maximum = tMax;
                        plot.Model.Axes[0].Minimum = tMin;
                    }
                    catch (Exception zoomEx)
                    {
                        MessageBox.Show("Something went wrong when trying to zoom in" + "\r\n" + zoomEx.ToString());
                    }
                    plot.Model.ResetAllAxes();
                    plot.InvalidatePlot(true);
                }
            }
        }

        /// <summary>
        /// Only signals present now are changed. Signals added later keep their own default.
        /// </summary>
        public void EnableDeleteButton(bool isEnabled)
        {
            foreach (Signal s in SeriesList)
            {
                s.IsDeleteEnabled = isEnabled;
            }
        }
        /// <summary>
        /// Forces one autoscale pass without changing the mode. In manual mode the stored
        /// ConstLimits stay as they were and come back on the next UpdateChart, but the boxes now
        /// show the autoscaled values.
        /// </summary>
        private void btZoomOut_Click(object sender, RoutedEventArgs e)
        {
            bool prevState = isAutoScaleOn;
            isAutoScaleOn = true;
            UpdateChart();
            isAutoScaleOn = prevState;

        }
        /// <summary>
        /// Maximum comes first. This sets only the absolute bounds of the left axis; the next
        /// autoscale pass clears them.
        /// </summary>
        public void SetYZoom(double yMax, double yMin)
        {
            plotMod.Axes[1].AbsoluteMaximum = yMax;
            plotMod.Axes[1].AbsoluteMinimum = yMin;
        }

        /// <summary>
        /// Stored limits take effect only when autoscale is off. The Y2 boxes must parse even if
        /// the second axis has been removed.
        /// </summary>
        private void btApplyZoom_Click(object sender, RoutedEventArgs e)
        {
            // The limits change only when all boxes parse. If one fails, the old limits stay, the
            // redraw puts them back in the boxes and the error itself is swallowed.
            try
            {
                ChartLimits newLimits = new ChartLimits();
                newLimits.X.Min = double.Parse(tbXMinLim.Text, NumberStyles.Any, CultureInfo.InvariantCulture);
                newLimits.X.Max = double.Parse(tbXMaxLim.Text, NumberStyles.Any, CultureInfo.InvariantCulture);
                newLimits.Y1.Min = double.Parse(tbY1MinLim.Text, NumberStyles.Any, CultureInfo.InvariantCulture);
                newLimits.Y1.Max = double.Parse(tbY1MaxLim.Text, NumberStyles.Any, CultureInfo.InvariantCulture);
                newLimits.Y2.Min = double.Parse(tbY2MinLim.Text, NumberStyles.Any, CultureInfo.InvariantCulture);
                newLimits.Y2.Max = double.Parse(tbY2MaxLim.Text, NumberStyles.Any, CultureInfo.InvariantCulture);
                ConstLimits = newLimits;
            }
            catch { }
            UpdateChart();
        }
        /// <summary>
        /// Redraws after clearing so the emptied chart shows at once.
        /// </summary>
        private void BtClearGraph_Click(object sender, RoutedEventArgs e)
        {
            ClearGraph();
            UpdateChart();
        }
        /// <summary>
        /// Collapses the top panel and blanks the bottom axis title.
        /// </summary>
        public void HidePanels()
        {
            spTop.Visibility = Visibility.Collapsed;
            ChangeAxisName(eAxis.Bottom, "");
        }
        /// <summary>
        /// Sets the padding around the plot area.
        /// </summary>
        public void SetMargins(double left, double top, double right, double bottom)
        {
            plotMod.Padding = new OxyThickness(left, top, right, bottom);
        }


        /// <summary>
        /// Replace removes the prefix wherever it appears, and the rest of the line becomes the
        /// name, spaces included.
        /// </summary>
        private void BtLoadData_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openF = new OpenFileDialog();
            if (openF.ShowDialog() == true)
            {
                // The file format is "Signal Name:" followed by "Axis Key:", which creates the
                // series. Then come "x ; y" lines appended to the most recently created series.
                // Lines that are not two numbers, or come before any series, are ignored.
                string[] lines = File.ReadAllLines(openF.FileName);
                string sigName = "";
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    if (line.Contains("Signal Name:"))
                    {
                        sigName = line.Replace("Signal Name:", "");
                    }
                    else if (line.Contains("Axis Key:"))
                    {
                        // The key must equal "Right" exactly. Anything else, including " Right"
                        // with a leading space, gives the left axis.
                        string axisKey = line.Replace("Axis Key:", "");
                        eAxis ax = eAxis.Left;
                        if (axisKey == eAxis.Right.ToString()) { ax = eAxis.Right; }

                        // This resolves to the two-argument overload, so every loaded series is a
                        // solid stair-step line in the next colour.
                        this.AddSeries(sigName, ax);
                    }
                    else
                    {
                        // Commas become dots before the invariant parse, so "1,5 ; 2" loads as
                        // (1.5, 2).
                        string[] vals = line.Split(new char[] { ';' });
                        if (vals.Length == 2 && plotMod.Series.Count > 0
                            && double.TryParse(vals[0].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double x)
                            && double.TryParse(vals[1].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double y))
                        {
                            this.AddData(x, y);
                        }
                    }
                }
                UpdateChart();
            }
        }

        /// <summary>
        /// Writes the layout the loader reads: the name comes from SeriesList at the same index,
        /// followed by the axis key and the points. Numbers use the current culture. A comma
        /// decimal still reloads because the loader turns commas into dots. If the save dialog is
        /// cancelled, the built lines are discarded.
        /// </summary>
        private void BtSaveData_Click(object sender, RoutedEventArgs e)
        {
            List<string> lines = new List<string>();
            for (int i = 0; i < this.SeriesCount(); i++)
            {
                lines.Add("Signal Name:" + SeriesList[i].Text);

                // Stair-step series pass this cast as well, since they derive from LineSeries.
                LineSeries s = (LineSeries)plotMod.Series[i];
                lines.Add("Axis Key:" + s.YAxisKey);
                for (int j = 0; j < s.Points.Count; j++)
                {
                    lines.Add(s.Points[j].X.ToString() + " ; " + s.Points[j].Y.ToString());
                }
            }

            SaveFileDialog saveF = new SaveFileDialog();
            if (saveF.ShowDialog() == true)
            {
                File.WriteAllLines(saveF.FileName, lines.ToArray());
            }
            return;
        }


    }
}
