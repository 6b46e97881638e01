/*
 * Default limits for an up/down difference, a read count and a last-calibration date string.
 */
namespace Lib_IQ_EoL
{
    public class TC10_Params
    {
        public double FnUpDownDiffMin = 5e-3;
        public double FnUpDownDiffMax = 25e-3;
        public int ReadCount = 5;
        public string LastCalibDate { get; internal set; }
    }
}
