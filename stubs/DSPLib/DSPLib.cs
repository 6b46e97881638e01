// A small replacement for DSPLib, which no registry serves: the members FFT_Ops calls, written
// from its calls. The transform is MathNet's Fourier transform.
using System.Linq;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace DSPLib
{
    public class DFT
    {
        uint points;

        /// <summary>
        /// The transform takes inputDataLength samples followed by zeroPaddingLength zeros.
        /// </summary>
        public void Initialize(uint inputDataLength, uint zeroPaddingLength = 0, bool forceNoCache = false)
        {
            points = inputDataLength + zeroPaddingLength;
        }

        /// <summary>
        /// One-sided spectrum, bins 0 to N/2, scaled to RMS: bin 0 is the mean, bin k the RMS of
        /// the cosine at k cycles per record, with its phase.
        /// </summary>
        public Complex[] Execute(double[] timeSeries)
        {
            Complex[] data = new Complex[points];
            for (int i = 0; i < timeSeries.Length && i < points; i++)
            {
                data[i] = timeSeries[i];
            }
            Fourier.Forward(data, FourierOptions.Matlab);
            Complex[] spectrum = data.Take((int)points / 2 + 1).Select(c => c / points * System.Math.Sqrt(2)).ToArray();
            spectrum[0] /= System.Math.Sqrt(2);
            return spectrum;
        }

        public double[] FrequencySpan(double samplingFrequencyHz)
        {
            return Enumerable.Range(0, (int)points / 2 + 1).Select(k => k * samplingFrequencyHz / points).ToArray();
        }
    }

    public static class DSP
    {
        public static class ConvertComplex
        {
            public static double[] ToMagnitude(Complex[] spectrum)
            {
                return spectrum.Select(c => c.Magnitude).ToArray();
            }

            public static double[] ToPhaseDegrees(Complex[] spectrum)
            {
                return spectrum.Select(c => c.Phase * 180.0 / System.Math.PI).ToArray();
            }
        }

        public static class Window
        {
            public enum Type
            {
                /// <summary>
                /// Flat top with the cosine weights 1, 1.912510941, 1.079173272, 0.1832630879.
                /// </summary>
                FTHP
            }

            public static double[] Coefficients(Type windowType, uint points)
            {
                double[] a = { 1.0, -1.912510941, 1.079173272, -0.1832630879 };
                return Enumerable.Range(0, (int)points)
                    .Select(n => a.Select((ak, k) => ak * System.Math.Cos(2 * System.Math.PI * k * n / points)).Sum())
                    .ToArray();
            }

            public static class ScaleFactor
            {
                /// <summary>
                /// The factor that restores a windowed signal's amplitude: points over the sum of
                /// the coefficients.
                /// </summary>
                public static double Signal(double[] windowCoefficients)
                {
                    return windowCoefficients.Length / windowCoefficients.Sum();
                }
            }
        }

        public static class Math
        {
            public static double[] Multiply(double[] values, double factor)
            {
                return values.Select(v => v * factor).ToArray();
            }
        }
    }
}
