/*
 * Acceptance windows for an upper and a lower position, plus a test time in minutes.
 */
namespace Lib_IQ_EoL
{
    public class TC14_Params
    {
        public double UpperPosMax = 4.01;
        public double UpperPosMin = 3.99;
        public double LowerPosMax = 280;
        public double LowerPosMin = 220;
        public double TestTimeInMin = 1;
    }
}
