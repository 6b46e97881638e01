/*
 * Defaults for calibration-tool weight, standard gain, acceptance tolerance and vibration limit.
 */
namespace Lib_IQ_EoL
{
    public class TC12_Params
    {
        public double CalibToolWeight = 233.4;
        public double FnStandardGain = 24.4e-3;
        public double AcceptanceTol = 0.8e-2;
        public double MaxVibrationInData = 0.025;
    }
}
