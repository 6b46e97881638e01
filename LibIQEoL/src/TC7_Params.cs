/*
 * Holds friction factor limits and measured factors for three coefficients named A, B and C, in
 * separate limit sets for BALL, analog, MARSIQ AIR and VTIQ AIR, plus a check flag and two
 * timeouts.
 */
namespace Lib_IQ_EoL
{
    public class TC7_Params
    {
        /// <summary>
        /// These generic AIR limits have no initializer, so each starts at 0 and forms a zero-width
        /// range until assigned.
        /// </summary>
        public double FricAIR_PWMAfactMax;
        public double FricAIR_PWMAfactMin;
        public double FricAIR_PWMBfactMax;
        public double FricAIR_PWMBfactMin;
        public double FricAIR_PWMCfactMax;
        public double FricAIR_PWMCfactMin;

        /// <summary>
        /// Slots for measured PWM and analog factors; all start at 0.
        /// </summary>
        public double MeasFricPWMAfac;
        public double MeasFricPWMBfac;
        public double MeasFricPWMCfac;
        public double MeasFricAnalogAfact;
        public double MeasFricAnalogBfact;
        public double MeasFricAnalogCfact;

        /// <summary>
        /// Each limit pair here and below has Min below Max, and the A pairs are symmetric around
        /// zero.
        /// </summary>
        public double FricBALL_PWMAfactMax = 0.00000005;
        public double FricBALL_PWMAfactMin = -0.00000005;
        public double FricBALL_PWMBfactMax = 0.00008;
        public double FricBALL_PWMBfactMin = 0.00001;
        public double FricBALL_PWMCfactMax = 0.0004;
        public double FricBALL_PWMCfactMin = 0.00005;

        public double FricAnalogAfactMax = 0.0000002;
        public double FricAnalogAfactMin = -0.0000002;
        public double FricAnalogBfactMax = 0.000068;
        public double FricAnalogBfactMin = 0.000015;
        public double FricAnalogCfactMax = 0.000002;
        public double FricAnalogCfactMin = -0.000002;
       
        public double FricMARSIQ_AIR_PWMAfactMax = 0.00000005;
        public double FricMARSIQ_AIR_PWMAfactMin = -0.00000005;
        public double FricMARSIQ_AIR_PWMBfactMax = 0.000068;
        public double FricMARSIQ_AIR_PWMBfactMin = 0.000015;
        public double FricMARSIQ_AIR_PWMCfactMax = 0.000002;
        public double FricMARSIQ_AIR_PWMCfactMin = -0.000002;

        /// <summary>
        /// VTIQ AIR differs from MARSIQ AIR only in its wider C range, ±3.5e-6 against ±2e-6.
        /// </summary>
        public double FricVTIQ_AIR_PWMAfactMax = 0.00000005;
        public double FricVTIQ_AIR_PWMAfactMin = -0.00000005;
        public double FricVTIQ_AIR_PWMBfactMax = 0.000068;
        public double FricVTIQ_AIR_PWMBfactMin = 0.000015;
        public double FricVTIQ_AIR_PWMCfactMax = 0.0000035;
        public double FricVTIQ_AIR_PWMCfactMin = -0.0000035;

        public bool CheckFriction = true;
        public double BALL_Friction_Timeout = 124;
        public double AIR_Friction_Timeout = 328;
    }
}
