/*
 * Default unbalance torque limit (1000 × 0.4 = 400) and mean torque.
 */
namespace Lib_IQ_EoL
{
    public class TC13_Params
    {
        public double MaxUnbalTorque = 1000.0 * 0.4;
        public double MeanTorque = 500;
    }
}
