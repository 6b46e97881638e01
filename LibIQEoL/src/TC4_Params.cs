/*
 * Holds raw-reading limits, a read count and a measured value slot.
 */
namespace Lib_IQ_EoL
{
    public class TC4_Params
    {
        public double FnRawMin = -73;
        public double FnRawMax = 20;
        public int ReadCount = 2;
        public double MeasuredFnRaw;
    }
}
