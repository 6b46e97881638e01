/*
 * Holds a skip flag, two pairs of temperature limits, a read count and two measured temperature
 * slots.
 */
namespace Lib_IQ_EoL
{
    public class TC5_Params
    {
        public bool SkipTC5 = false;
        public double TempMin = -2.0;
        public double TempMax = 2.0;
        public double TempMinUpper = -2.0;
        public double TempMaxUpper = 2.0;
        public int ReadCount = 10;
        public double MeasuredTemp;
        public double MeasuredTempUpper;
    }
}
