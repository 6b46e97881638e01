/*
 * Fits straight lines and polynomials to paired x and y samples, and averages y over an x window.
 * All the methods are static and share no state. The instance fields slope and offset are not set
 * by any method here.
 */
using System.Collections.Generic;
using System.Windows;
using OxyPlot;
using MathNet;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using MathNet.Numerics.Distributions;
using System;
using System.Windows.Controls;
using OxyPlot.Axes;




namespace Lib_IQ_EoL
{
    public class LinearRegression
    {
        public double slope;
        public double offset;
        /// <summary>
        /// Least squares from running sums. Returns {slope, offset}.
        /// Example: points (0,1), (1,3), (2,5) give n=3, Σx=3, Σy=9, Σxy=13, Σxx=5, so slope =
        /// (39−27)/(15−9) = 2 and offset = (9−6)/3 = 1. If all x are equal the denominator is zero
        /// and the results become infinite or NaN. yList needs at least xList.Count entries.
        /// </summary>
        public static double[] calculateLinearRegression(List<double> xList, List<double> yList)
        {
            double[] retVal = new double[2];
            double sumX = 0.0;
            double sumY = 0.0;
            double sumXY = 0.0;
            double sumXX = 0.0;

            double slope = 0;
            double offset = 0.0;

            List<Point> pts = new List<Point>();
            for (int i = 0; i < xList.Count; i++)
            {
                pts.Add(new Point(xList[i], yList[i]));
            }
            int numPoints;
            numPoints = pts.Count;
            foreach (Point point in pts)
            {

                sumX = sumX + point.X;
                sumY = sumY + point.Y;
                sumXX = sumXX + (point.X * point.X);
                sumXY = sumXY + (point.X * point.Y);
            }

            slope = ((numPoints * sumXY) - (sumX * sumY)) / ((numPoints * sumXX) - (sumX * sumX));
            offset = ((sumY - (slope * sumX)) / numPoints);

            retVal[0] = slope;
            retVal[1] = offset;
            return retVal;
        }


        /// <summary>
        /// Throws when the lengths differ. The slope is the sum of co-deviates over the sum of
        /// squared x deviations, the offset is meanY − slope·meanX, and rSquared is Pearson r
        /// squared. For (0,1), (1,3), (2,5): ssX = 5 − 3 = 2 and co-deviates = 13 − 9 = 4, so the
        /// slope is 2 and the offset is 3 − 2 = 1. Also num2 = 6, num1 = 24 and r = 12/√144 = 1.
        /// Empty input, or constant x or y, gives NaN results.
        /// </summary>
        public static LinReg CalcLinearRegression(double[] xVals, double[] yVals)
        {
            LinReg lin = new LinReg();
            if (xVals.Length != yVals.Length)
            {
                throw new Exception("Input values should be with the same length.");
            }

            double sumOfX = 0;
            double sumOfY = 0;
            double sumOfXSq = 0;
            double sumOfYSq = 0;
            double ssX = 0;
            double sumCodeviates = 0;
            double sCo = 0;
            double count = 0;

            for (var ctr = 0; ctr < xVals.Length; ctr++)
            {
                var x = xVals[ctr];
                var y = yVals[ctr];
                sCo += x * y;
                sumOfX += x;
                sumOfY += y;
                sumOfXSq += x * x;
                sumOfYSq += y * y;
            }

            count = xVals.Length;
            ssX = sumOfXSq - ((sumOfX * sumOfX) / count);
            var totalCodeviates = (count * sCo) - (sumOfX * sumOfY);
            var num2 = (count * sumOfXSq) - (sumOfX * sumOfX);
            var num1 = (count * sumOfYSq) - (sumOfY * sumOfY);
            sumCodeviates = sCo - ((sumOfX * sumOfY) / count);
            var meanX = sumOfX / count;
            var meanY = sumOfY / count;
            var dblR = totalCodeviates / Math.Sqrt(num2 * num1);

            lin.rSquared = dblR * dblR;
            lin.offset = meanY - ((sumCodeviates / ssX) * meanX);
            lin.slope = sumCodeviates / ssX;

            return lin;
        }

        /// <summary>
        /// Averages the y values whose x lies within [xMean − window, xMean + window], with both
        /// ends included. For xs 1 to 5, xMean 3 and window 1, it averages the ys at x = 2, 3 and
        /// 4. If no x falls inside, the result is 0/0, which is NaN.
        /// </summary>
        public static double MeanInWindow(List<double> listXs, List<double> listYs, double xMean, double window)
        {
            var win1 = xMean - window;
            var win2 = xMean + window;
            int ctrAv = 0;
            double yMeanwin = 0.0;
            for (var i = 0; i < listXs.Count; i++)
            {

                if ((listXs[i] >= win1) && (listXs[i] <= win2))
                {
                    ctrAv++;
                    yMeanwin += listYs[i];
                }
            }

            return yMeanwin / ctrAv;
        }

        /// <summary>
        /// Math.NET returns the coefficients starting from the constant term, solved here by QR
        /// decomposition; degree 1 gives {offset, slope}.
        /// </summary>
        public static double[] Polyfit(double[] x, double[] y, int degree)
        {
            return MathNet.Numerics.Fit.Polynomial(x, y, degree, DirectRegressionMethod.QR);
        }
    }
}
