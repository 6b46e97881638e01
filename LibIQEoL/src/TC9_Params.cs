/*
 * Holds inertia limits, a measured inertia slot and a timeout value.
 */
namespace Lib_IQ_EoL
{
    public class TC9_Params
    {
        public double MaxInertia = 0.000052;
        public double MinInertia = 0.0000275;
        public double MeasuredInertia;
        public double Timeout = 10;
    }
}
