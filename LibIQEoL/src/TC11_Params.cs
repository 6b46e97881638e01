/*
 * Default air pressure range and number of readings.
 */
namespace Lib_IQ_EoL
{
    public class TC11_Params
    {
        public double AirPressureMin = 1.5;
        public double AirPressureMax = 2.0;
        public int ReadCount = 5;
    }
}
