/*
 * Inertia limits, measured result and timeout in minutes; MinInertia defaults to 0.
 */
namespace Lib_IQ_EoL
{
    public class TC16_Params
    {
        public double MinInertia;
        public double MeasuredInertia;
        public double MaxInertia = .1E-3;
        public double Timeout = 5.0; //in mins
    }
}
