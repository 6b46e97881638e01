/*
 * Checks rules of Lib_IQ_EoL on data built in code, with no device or window. The tests cover
 * reading a job-result CSV file, padding of chart limits, index search in a list, and how
 * DryCalibPair splits a dry-calibration run into trimmed ramps with accelerations. Each test
 * writes or builds its own input, and the file tests delete their temporary file in a finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lib_IQ_EoL;
using Lib_IQ_EoL.Test_Cases;

namespace Tests
{
    /// <summary>
    /// The WPF-free rules of LibIQEoL that the test cases rest on.
    /// </summary>
    public class LibIQEoLRulesTests
    {
        [Fact]
        public void CSV_Data_ReadsAJobResultFile_SkippingLinesThatDoNotFitTheHeader()
        {
            string file = Path.GetTempFileName();
            // The file has a title, a blank line, the date, another blank line, a header, and then
            // rows. Row "1|1;0,5;1.25;" gives segment 1, point 1, time 0.5 and torque 1.25, so
            // both comma and point work as decimal marks. Row "2|1;7;" has fewer values than the
            // header and is dropped.
            File.WriteAllLines(file, new[] { "Job", "", "13.12.2026", "", ";Time;Torque;", "1|1;0,5;1.25;", "1|2;1.0;2,5;", "2|1;7;" });
            try
            {
                var csv = new CSV_Data(file);

                Assert.Equal("13.12.2026", csv.DataDate);
                // The first column of each row is split at "|" into two columns, which come ahead
                // of the header's own names.
                Assert.Equal(new[] { "Segment No", "Point No", "Time", "Torque" }, csv.data.Select(d => d.DataName));
                Assert.Equal(new double[] { 1, 1 }, csv.data[0].Data);
                Assert.Equal(new double[] { 1, 2 }, csv.data[1].Data);
                Assert.Equal(new[] { 0.5, 1.0 }, csv.data[2].Data);
                Assert.Equal(new[] { 1.25, 2.5 }, csv.data[3].Data);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void CSV_Data_ThrowsOnAShortFile_OrANonNumericSegment()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(file, new[] { "Job", "" });
                // Two lines are too few to hold the date and the header.
                Assert.ThrowsAny<System.Exception>(() => new CSV_Data(file));
                File.WriteAllLines(file, new[] { "Job", "", "13.12.2026", "", ";Time;", "1|1;0,5;", "x|2;1.0;" });
                // A segment of "x" before the "|" cannot be read as a number.
                Assert.ThrowsAny<System.Exception>(() => new CSV_Data(file));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void ChartLimits_PadsBySpan_AndWidensAZeroSpan()
        {
            var limits = new ChartLimits(0, 10, 2, 2);

            limits.addPadding(0.1, 0.05);

            // X spans 0..10, so padding of 0.1 times the span adds 1 on each side.
            Assert.Equal(-1, limits.X.Min, 9);
            Assert.Equal(11, limits.X.Max, 9);
            // Y1 starts with min and max both 2; the zero span still becomes a range, here 2 ±
            // 0.0005.
            Assert.Equal(1.9995, limits.Y1.Min, 9);
            Assert.Equal(2.0005, limits.Y1.Max, 9);
            Assert.Equal(-204.75, limits.Y2.Min, 9);
            Assert.Equal(4299.75, limits.Y2.Max, 9);
        }

        [Fact]
        public void FindIndices_GivesTheIndexOfEachMatch()
        {
            var angles = new List<double> { 10, 95, 120, 300, 170 };

            // Only 95, 120 and 170 lie strictly between 90 and 180; the indices keep the list
            // order.
            Assert.Equal(new[] { 1, 2, 4 }, angles.FindIndices(a => a > 90 && a < 180));
        }

        [Fact]
        public void DryCalibPair_TrimsEachRampByBearing_AndTakesAccelerationFromTheWholeRamp()
        {
            // Two elements of 100 points each, 0.1 s apart, with Omega rising by 10 per point.
            var samples = new List<DryCalibData>();
            for (int ele = 1; ele <= 2; ele++)
            {
                for (int i = 0; i < 100; i++)
                {
                    samples.Add(new DryCalibData { EleNo = ele, PointNo = i, Time = i * 0.1, Omega = 10 * i });
                }
            }

            var ball = new DryCalibPair(samples, 1, new TC15_Params(), false);
            var air = new DryCalibPair(samples, 1, new TC15_Params(), true);
            // Only 70 points per element: too short for the air trimming, so Forward stays null.
            var tooShort = new DryCalibPair(samples.Where(s => s.PointNo < 70).ToList(), 1, new TC15_Params(), true);

            // The ball trimming keeps 20 points of the forward ramp, starting at point 60.
            Assert.Equal(20, ball.Forward.Count);
            Assert.Equal(60, ball.Forward[0].PointNo);
            // The air trimming keeps the 30 points 30..59 of the reverse ramp.
            Assert.Equal(30, air.Reverse.Count);
            Assert.Equal(30, air.Reverse[0].PointNo);
            Assert.Equal(59, air.Reverse.Last().PointNo);
            Assert.Null(tooShort.Forward);
            Assert.Equal(0, air.ForwardUnfilt[1].Acceleration);
            // 2π/60 turns a per-minute rate into radians per second. 40 over 0.4 s is four samples
            // of the ramp, 4 × 10 over 4 × 0.1 s, which gives about 10.47.
            Assert.Equal(2 * System.Math.PI / 60 * 40 / 0.4, air.Forward[0].Acceleration, 6);
        }
    }
}
