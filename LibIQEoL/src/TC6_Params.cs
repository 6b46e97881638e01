/*
 * Holds min and max limits for an upper and a lower position, plus slots for both measured
 * positions.
 */
namespace Lib_IQ_EoL
{
    public class TC6_Params
    {
        public double UpperPosMax = 15.01;
        public double UpperPosMin = -11.00;
        public double LowerPosMax = 280.0;
        public double LowerPosMin = 195.0;
        public double MeasuredLowerPos;
        public double MeasuredUpperPos;
    }
}
