/*
 * Default limits for the air pressure check: 1.5 to 2.5, read five times.
 */
namespace Lib_IQ_EoL.Test_Cases
{
    public class TC2_Params
    {
        public double MeasuredAirPressure = 0;
        public double AirPressureMin = 1.5;
        public double AirPressureMax = 2.5;
        public int ReadCount = 5;
    }
}
