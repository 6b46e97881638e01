/*
 * Holds motor temperature limits, a read count, a measured temperature slot and two
 * reference-search timeouts.
 */
namespace Lib_IQ_EoL
{
    public class TC3_Params
    {
        public double MotorTempMin = 17;
        public double MotorTempMax = 35;
        public int ReadCount = 5;
        public double MeasuredMtrTemp;

        public double RefSeachBALLTimeout = 90;
        public double RefSeachAIRTimeout = 120;
    }
}
