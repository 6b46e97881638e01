/*
 * Holds one calibration result as a point that OxyPlot can draw: the calibration date becomes the
 * X value through DateTimeAxis, the device serial number is kept alongside, and GetDataPoint hands
 * X and Y to any series that reads IDataPointProvider items.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;

namespace Lib_IQ_EoL
{
    public class CalibPoint : IDataPointProvider
    {

        public CalibPoint(DateTime x, double y, string serNo)
        {
            SerialNo = serNo;
            CalibDate = x;
            // X is the date converted to the double scale that DateTimeAxis uses, while CalibDate
            // keeps the original DateTime.
            X = DateTimeAxis.ToDouble(x);
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public DateTime CalibDate { get; set; }
        public string SerialNo { get; set; }

        public DataPoint GetDataPoint()
        {
            return new DataPoint(this.X, this.Y);
        }
    }

}
