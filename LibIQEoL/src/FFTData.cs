/*
 * Carries one spectrum from the FFTData-returning CreateFFT to the public AddHarmonic, which
 * rebuilds a signal from it.
 */
using System.Collections.Generic;

namespace Lib_IQ_EoL
{
    public class FFTData
    {
        public double samplingRate;
        public double[] lmSpectrum;
        public uint length;
        public List<int> binList;
        public double[] phaseInfo;
        public double[] freqSpan;

        public FFTData() { }
    }
}
