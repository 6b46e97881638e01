/*
 * Holds axis ranges for a chart with one X axis and two Y axes, and widens them by a fraction of
 * their span. Field initializers run before either constructor body, so the Y defaults read there
 * are 0 for the minimums and 4095 for the maximums.
 */
using System;
using System.Linq;

namespace Lib_IQ_EoL
{
    public class ChartLimits
    {
        public struct Ax
        {
            public double Min;
            public double Max;

        }

        public Ax X;
        public Ax Y1;
        public Ax Y2;

        public double y1MinDefault;
        public double y2MinDefault;

        public double y1MaxDefault=4095;
        public double y2MaxDefault = 4095;

        public ChartLimits()
        {
            // X starts as NaN, so a later addPadding leaves it NaN, and its equal-range check
            // never matches because NaN never equals NaN.
            X.Min = Double.NaN;
            X.Max = Double.NaN;
            Y1.Min = y1MinDefault;
            Y1.Max = y1MaxDefault;
            Y2.Min = y2MinDefault;
            Y2.Max = y2MaxDefault;
        }
        public ChartLimits(double xmin, double xmax, double ymin, double ymax)
        {
            X.Min = xmin;
            X.Max = xmax;
            Y1.Min = ymin;
            Y1.Max = ymax;
            Y2.Min = y2MinDefault;
            Y2.Max = y2MaxDefault;
        }

        /// <summary>
        /// Each axis grows on both sides by its span times the pad fraction. For example, Y1 from 0
        /// to 100 with yPad 0.1 gives 10 per side, so Y1 becomes −10 to 110.
        /// </summary>
        public void addPadding(double xPad, double yPad)
        {
            double y1d;
            y1d = ((Y1.Max - Y1.Min) * yPad);
            var y2d = ((Y2.Max - Y2.Min) * yPad);
            var xpd = ((X.Max - X.Min) * xPad);

            X.Min -= xpd;
            Y1.Min -= y1d;
            Y2.Min -= y2d;
            X.Max += xpd;
            Y1.Max += y1d;
            Y2.Max += y2d;

            // A zero span gets no padding from the step above, so a fixed margin is added instead:
            // 0.1 on X and 0.0005 on each Y axis.
            if (X.Min == X.Max)
            {
                X.Min -= 0.1;
                X.Max += 0.1;
            }
            if (Y1.Min == Y1.Max)
            {
                Y1.Min -= 0.0005;
                Y1.Max += 0.0005;
            }
            if (Y2.Min == Y2.Max)
            {
                Y2.Min -= 0.0005;
                Y2.Max += 0.0005;
            }


        }

    }
}
