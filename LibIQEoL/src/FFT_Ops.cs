/*
 * Runs a DSPLib DFT on sampled values, scales the magnitudes by an FTHP window's signal factor,
 * and rebuilds curves by summing a cosine per chosen bin for display on UcGraph controls. The two
 * overloads that return point lists write the static lmSpectrum and phaseInfo arrays and the
 * MaxMag values. GetAmpOfHarm and GetPhaseOfHarm read those arrays, so they reflect the most
 * recent such call. The FFTData overload instead returns its spectrum, which the public
 * AddHarmonic evaluates at arbitrary x values through GetYValWithTime.
 */
using DSPLib;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Lib_IQ_EoL
{
    public static class FFT_Ops
    {
        /// <summary>
        /// Set at the end of the colour-taking CreateFFT to the largest scaled magnitude and the
        /// phase in degrees of that bin. They stay 0 until that call runs.
        /// </summary>
        public static double MaxMagAmp = 0.0;
        public static double MaxMagPhase = 0.0;

        /// <summary>
        /// Filled only by the two list-returning CreateFFT overloads. Until one of them runs these
        /// are null, and GetAmpOfHarm or GetPhaseOfHarm throw NullReferenceException.
        /// </summary>
        static double[] lmSpectrum;
        static double[] phaseInfo;

        /// <summary>
        /// Chooses the series colour from ucPlotTMC, else ucPlotTMC_FFT, else black, and passes
        /// everything else on unchanged.
        /// </summary>
        public static List<DataPoint> CreateFFT(List<double> xVals,
                                                List<double> yVals,
                                                UcGraph ucPlotTMC,
                                                UcGraph ucPlotTMC_FFT,
                                                List<int> listBins,
                                                int PointCount = 256,
                                                UcGraph ucPhase = null,
                                                string sigName = "")
        {

            OxyColor col = OxyColors.Black;
            if (ucPlotTMC != null)
                col = ucPlotTMC.GetNextColor();
            else if (ucPlotTMC_FFT != null)
                col = ucPlotTMC_FFT.GetNextColor();

            return CreateFFT(xVals,  yVals,  ucPlotTMC,  ucPlotTMC_FFT,  listBins, col, PointCount, ucPhase ,sigName   );
        }


        public static List<DataPoint> CreateFFT(List<double> xVals,
                                                List<double> yVals,
                                                UcGraph ucPlotTMC,
                                                UcGraph ucPlotTMC_FFT,
                                                List<int> listBins,
                                                OxyColor col,
                                                int PointCount = 256,
                                                UcGraph ucPhase = null,
                                        string sigName = "")
        {

            uint length = (uint)yVals.Count;
            // The sampling rate is taken as the number of x values. When xVals and yVals have the
            // same count N, bin k's frequency is k·N/N = k, that is, k cycles over the record.
            double samplingRate = xVals.Count;
            double[] amplitudeValsDouble = yVals.ToArray();

            DSPLib.DFT dft = new DSPLib.DFT();

            dft.Initialize(length, 0, false);

            System.Numerics.Complex[] cSpectrum = dft.Execute(amplitudeValsDouble);
            lmSpectrum = DSPLib.DSP.ConvertComplex.ToMagnitude(cSpectrum);
            double[] freqSpan = dft.FrequencySpan(samplingRate);

            phaseInfo = DSPLib.DSP.ConvertComplex.ToPhaseDegrees(cSpectrum);

            if (ucPlotTMC_FFT != null)
            {
                ucPlotTMC_FFT.AddSeries("TMC DFT", eAxis.Left, true, LineStyle.Solid);
                ucPlotTMC_FFT.AddDataList(freqSpan.ToList(), lmSpectrum.ToList());
            }

            if (ucPhase != null)
            {
                ucPhase.AddSeries("DFT Phase Info", eAxis.Left, true, LineStyle.Solid);
                var pinfo = phaseInfo.ToList();

                // Only this plotted copy is shifted. A phase of −120° becomes 240°, so the plot
                // spans −90° to 270°, while phaseInfo keeps the original values for later reads.
                for (var i = 0; i < pinfo.Count; i++)
                {
                    if (pinfo[i] < -90.0) pinfo[i] += 360.0;
                }
                ucPhase.AddDataList(freqSpan.ToList(), pinfo);
            }


            // The window's signal scale factor multiplies every bin, including bin 0, which the
            // next steps overwrite.
            var coeffs = DSPLib.DSP.Window.Coefficients(DSPLib.DSP.Window.Type.FTHP, length);
            double scaleFactor = DSPLib.DSP.Window.ScaleFactor.Signal(coeffs);
            lmSpectrum = DSPLib.DSP.Math.Multiply(lmSpectrum, scaleFactor);


            lmSpectrum = DSPLib.DSP.Math.Multiply(lmSpectrum, Math.Sqrt(2));
            // Bin 0 is replaced by the plain mean of yVals, so it carries neither the window
            // factor nor √2.
            lmSpectrum[0] = yVals.Average();

            List<DataPoint> pts = new List<DataPoint>();
            if (listBins.Count >= 0)
            {
                // Uses the static, rescaled spectrum, so the rebuilt curve includes the √2 factor
                // and the mean in bin 0.
                pts = AddHarmonic(samplingRate, lmSpectrum, length, listBins, phaseInfo, ucPlotTMC,sigName, col , PointCount );
            }

            double maxMag = lmSpectrum.Max();
            // IndexOf returns the first bin holding the maximum, and that can be bin 0 because it
            // now holds the mean.
            int ind = lmSpectrum.ToList().IndexOf(maxMag);
            Console.WriteLine("Max Mag:" + lmSpectrum[ind].ToString() + " and its Phase:" + phaseInfo[ind].ToString());
            MaxMagAmp = lmSpectrum[ind];
            MaxMagPhase = phaseInfo[ind];

            if (ucPlotTMC != null)
            {
                ucPlotTMC.UpdateChart();
            }

            if (ucPlotTMC_FFT != null)
            {
                ucPlotTMC_FFT.UpdateChart();
            }

            return pts;
        }

        /// <summary>
        /// HarmonicNo indexes the last stored spectrum directly. Bin 0 is the mean, and an index
        /// past the last bin throws.
        /// </summary>
        public static double GetAmpOfHarm(int HarmonicNo)
        {
            return lmSpectrum[HarmonicNo];
        }

        public static double GetPhaseOfHarm(int HarmonicNo)
        {
            return phaseInfo[HarmonicNo];
        }

        /// <summary>
        /// The spectrum lives in locals that hide the static fields, so GetAmpOfHarm and MaxMag
        /// stay unchanged. Magnitudes are stored without √2 and bin 0 is not replaced;
        /// GetYValWithTime applies √2 to every other bin when rebuilding.
        /// </summary>
        public static FFTData CreateFFT(List<double> xVals, List<double> yVals, 
                                            double samplingRate, 
                                            List<int> listBins,
                                            UcGraph ucPlot,
                                            OxyColor col,
                                            string sigName = "TMC DFT")
        {
            uint length = (uint)yVals.Count;

            double[] amplitudeValsDouble = yVals.ToArray();
            DSPLib.DFT dft = new DSPLib.DFT();
            dft.Initialize(length, 0, false);

            System.Numerics.Complex[] cSpectrum = dft.Execute(amplitudeValsDouble);
            double[] lmSpectrum = DSPLib.DSP.ConvertComplex.ToMagnitude(cSpectrum);

            // Here the caller supplies the sampling rate, so bin frequencies are
            // binNo·samplingRate/length in the caller's units.
            double[] freqSpan = dft.FrequencySpan(samplingRate);
            double[] phaseInfo = DSPLib.DSP.ConvertComplex.ToPhaseDegrees(cSpectrum);

            var coeffs = DSPLib.DSP.Window.Coefficients(DSPLib.DSP.Window.Type.FTHP, length);
            double scaleFactor = DSPLib.DSP.Window.ScaleFactor.Signal(coeffs);
            lmSpectrum = DSPLib.DSP.Math.Multiply(lmSpectrum, scaleFactor);

            FFTData fD = new FFTData();
            fD.samplingRate = samplingRate;
            fD.lmSpectrum = lmSpectrum;
            fD.length = length;
            // Lists every bin of the spectrum, 0 to length/2, so the public AddHarmonic sums all of them.
            fD.binList = Enumerable.Range(0, lmSpectrum.Length).ToList();
            fD.phaseInfo = phaseInfo;
            fD.freqSpan = freqSpan;

            // Plotting happens only when both a bin list and a graph are given. The returned
            // FFTData is the same either way.
            if (listBins != null && ucPlot != null)
            {
                AddHarmonic(samplingRate, lmSpectrum, length, listBins, phaseInfo, ucPlot, sigName, col);
                
            }
            return fD;
        }

        /// <summary>
        /// Samples one period as PointCount angles in degrees, each offset by half a step. With
        /// PointCount 256 the step is 1.40625°, so angles run from 0.703125° to 359.296875°. At
        /// each angle it sums GetYVal over binList. The points are returned even when binList is
        /// empty, but a series is added only when the list has bins.
        /// </summary>
        static List<DataPoint> AddHarmonic(double samplingRate, 
                                            double[] lmSpectrum, uint length, List<int> binList, double[] phaseInfo,
                                            UcGraph ucPlotTMC, string sigName,
                                            OxyColor col, int PointCount = 256)
        {
            List<DataPoint> pts = new List<DataPoint>();
            List<double> lB = new List<double>();
            List<double> lT = new List<double>();

            double inc = 0.5* (1/ ((double)PointCount)*360);
            for (int t = 0; t < PointCount; t++)
            {
                double baseAng = ((double)t * 360.0 / (double)PointCount) + inc;

                double y = 0.00;
                for (int b = 0; b < binList.Count; b++)
                {
                    int binNo = binList[b];
                    y += GetYVal(baseAng, samplingRate, lmSpectrum, length, binNo, phaseInfo);
                }

                lB.Add(baseAng);
                lT.Add(y);
                pts.Add(new DataPoint(baseAng, y));
            }

            if (binList.Count > 0)
            {
                // The series label names the highest bin number in binList, not the number of
                // bins.
                string h = sigName + " Up to " + binList.Max().ToString() + ". Harm.";
                ucPlotTMC.AddSeries(h, col);
                ucPlotTMC.AddDataList(lB, lT);
            }

            return pts;
        }

        /// <summary>
        /// For each x in listXs, sums every bin of fD.binList at that x through GetYValWithTime and
        /// plots the sums against listXs. x is treated as time in units of 1/fD.samplingRate.
        /// binList must not be empty, because Max throws on an empty list.
        /// </summary>
        public static void AddHarmonic(FFTData fD,
                                         UcGraph ucPlotTMC, List<double> listXs)
        {


            int PointCount = listXs.Count;
            List<double> lT= new List<double>();

            for (int t = 0; t < PointCount; t++)
            {
                double y = 0.00;
                for (int b = 0; b < fD.binList.Count; b++)
                {
                    y += GetYValWithTime(listXs[t], fD, fD.binList[b]);
                }
                lT.Add(y);
            }
            string h = "DFT Up to " + fD.binList.Max().ToString() + ". Harm.";
            ucPlotTMC.AddSeries(h);

            ucPlotTMC.AddDataList(listXs, lT);
        }


        static double GetYVal(double baseAng, double samplingRate,
                                double[] lmSpectrum, uint length, int binNo, double[] phaseInfo)
        {
            // w is the bin's number of cycles per 360° of baseAng. For example, bin 3 with
            // samplingRate equal to length gives w = 3, so at baseAng 30° the angle is 90° plus
            // the bin's phase.
            var w = (binNo * samplingRate) / length;
            var freqAng = w * baseAng;
            var olfaAng = freqAng + phaseInfo[binNo];
            return lmSpectrum[binNo] * Math.Cos(olfaAng * Math.PI / 180);
            
        }

        /// <summary>
        /// c is 360° times the bin frequency, so t times c plus the bin's phase is the angle in
        /// degrees, as in GetYVal. Bin 0 is the mean and takes no √2.
        /// </summary>
        static double GetYValWithTime(double t,  FFTData fD, int binNo)
        {
            var c = 360.0 * fD.freqSpan[binNo];
            var omt = (t * c) + fD.phaseInfo[binNo];
            var k = fD.lmSpectrum[binNo] * (binNo == 0 ? 1.0 : Math.Sqrt(2.0));
            return k*  Math.Cos(omt * Math.PI / 180);
            
        }



    }
}
