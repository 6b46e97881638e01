/*
 * Holds torque limits for magnet up and down states, with separate up-state pairs suffixed _BALL
 * and _AIR, plus a read count and a slide-test count.
 */
namespace Lib_IQ_EoL
{
    public class TC8_Params
    {
        public double TorqueWhenMagnetUpMin = -100;
        public double TorqueWhenMagnetUpMax = 100;
        public double TorqueWhenMagnetDownMin = 250;
        public double TorqueWhenMagnetDownMax = 10000;
        public int ReadCount = 10;
        public int SlideTestCnt = 100;
        public double TorqueWhenMagnetUpMin_BALL = -150;
        public double TorqueWhenMagnetUpMax_BALL = 100;
        public double TorqueWhenMagnetUpMin_AIR = -10;
        public double TorqueWhenMagnetUpMax_AIR = 10;
    }
}
