/*
 * Holds temperature targets and standard-deviation limits for a module and picks them by type
 * number. Per-group defaults (Cyl, Platte, PlatteAIR) and two limit pairs sit in fields, and
 * AssignParams copies one group's values, or literal overrides, into eight active fields. The
 * active fields stay 0 until a call matches a type number, so AssignParams must run before they
 * are read; it leaves PeltStartTemp and StartTempStabilizeTime untouched.
 */
using System.Windows;

namespace Lib_IQ_EoL
{
    public class TC_Pelt_Params
    {
        /// <summary>
        /// Two symmetric limit pairs: VTIQ ±0.6 and the wider MARS ±0.95; each branch picks one.
        /// </summary>
        public double PEL_MAX_STD_VTIQ = 0.6;
        public double PEL_MIN_STD_VTIQ = -0.6;
        public double PEL_MAX_STD_MARS = 0.95;
        public double PEL_MIN_STD_MARS = -0.95;

        /// <summary>
        /// Active values written by AssignParams; nothing else here sets them.
        /// </summary>
        public double TargetHighTemp;
        public double TargetHighCrossoverTemp;
        public double TargetHighCrossoverTime;
        public double TargetLowTemp;
        public double TargetLowCrossoverTemp;
        public double TargetLowCrossoverTime;
        public double PEL_MAX_STD;
        public double PEL_MIN_STD;

        public double PeltStartTemp = 20;
        public double StartTempStabilizeTime = 15;


        /// <summary>
        /// Cyl group: high target 70 with crossover 65 within 150, low target 5 with crossover 10
        /// within 650.
        /// </summary>
        public double CylTargetHighTemp = 70;
        public double CylTargetHighCrossoverTemp = 65;
        public double CylTargetHighCrossoverTime = 150;
        public double CylTargetLowTemp = 5;
        public double CylTargetLowCrossoverTemp = 10;
        public double CylTargetLowCrossoverTime = 650;


        /// <summary>
        /// Platte group: 100, 95 and 120 for the high side; -10, -5 and 400 for the low side.
        /// </summary>
        public double PlatteTargetHighTemp = 100;
        public double PlatteTargetHighCrossoverTemp = 95;
        public double PlatteTargetHighCrossoverTime = 120;
        public double PlatteTargetLowTemp = -10;
        public double PlatteTargetLowCrossoverTemp = -5;
        public double PlatteTargetLowCrossoverTime = 400;

        /// <summary>
        /// PlatteAIR group: same low side as Platte except a crossover time of 650, and a lower
        /// high side of 70, 65 and 75.
        /// </summary>
        public double PlatteAIRTargetHighTemp = 70;
        public double PlatteAIRTargetHighCrossoverTemp = 65;
        public double PlatteAIRTargetHighCrossoverTime = 75;
        public double PlatteAIRTargetLowTemp = -10;
        public double PlatteAIRTargetLowCrossoverTemp = -5;
        public double PlatteAIRTargetLowCrossoverTime = 650;
        public double CylAIRTargetLowCrossoverTemp = -2;

        /// <summary>
        /// Exact, case-sensitive match of TypeNo against a fixed list; each matching branch sets
        /// all eight active fields, so a later call fully replaces an earlier one. In every branch
        /// the high crossover temperature lies below the high target and the low crossover above
        /// the low target. An unknown or null TypeNo only shows a blocking message box and leaves
        /// the active fields as they were.
        /// </summary>
        public void AssignParams(string TypeNo)
        {
            if (TypeNo == "006-1659")
            {
                // 006-1659: Cyl group unchanged with MARS limits, the same values as 006-3048
                // below.
                TargetHighTemp = CylTargetHighTemp;
                TargetHighCrossoverTemp = CylTargetHighCrossoverTemp;
                TargetHighCrossoverTime = CylTargetHighCrossoverTime;
                TargetLowTemp = CylTargetLowTemp;
                TargetLowCrossoverTemp = CylTargetLowCrossoverTemp;
                TargetLowCrossoverTime = CylTargetLowCrossoverTime;
                PEL_MAX_STD = PEL_MAX_STD_MARS;
                PEL_MIN_STD = PEL_MIN_STD_MARS;
            }
            else if (TypeNo == "006-1475")
            {
                // 006-1475 and 006-1195 share the Platte group with MARS limits, so their two
                // branches are identical.
                TargetHighTemp = PlatteTargetHighTemp;
                TargetHighCrossoverTemp = PlatteTargetHighCrossoverTemp;
                TargetHighCrossoverTime = PlatteTargetHighCrossoverTime;
                TargetLowTemp = PlatteTargetLowTemp;
                TargetLowCrossoverTemp = PlatteTargetLowCrossoverTemp;
                TargetLowCrossoverTime = PlatteTargetLowCrossoverTime;
                PEL_MAX_STD = PEL_MAX_STD_MARS;
                PEL_MIN_STD = PEL_MIN_STD_MARS;
            }            
            else if (TypeNo == "006-1195")
            {
                TargetHighTemp = PlatteTargetHighTemp;
                TargetHighCrossoverTemp = PlatteTargetHighCrossoverTemp;
                TargetHighCrossoverTime = PlatteTargetHighCrossoverTime;
                TargetLowTemp = PlatteTargetLowTemp;
                TargetLowCrossoverTemp = PlatteTargetLowCrossoverTemp;
                TargetLowCrossoverTime = PlatteTargetLowCrossoverTime;
                PEL_MAX_STD = PEL_MAX_STD_MARS;
                PEL_MIN_STD = PEL_MIN_STD_MARS;
            }
            else if (TypeNo == "006-1268")
            {
                TargetHighTemp = CylTargetHighTemp;
                TargetHighCrossoverTemp = CylTargetHighCrossoverTemp;
                // 006-1268 keeps the Cyl targets but uses 260 as the high crossover time and 55 as
                // the low crossover temperature, 50 above the low target of 5.
                TargetHighCrossoverTime = 260;
                TargetLowTemp = CylTargetLowTemp;
                TargetLowCrossoverTemp = 55;
                TargetLowCrossoverTime = CylTargetLowCrossoverTime;
                PEL_MAX_STD = PEL_MAX_STD_MARS;
                PEL_MIN_STD = PEL_MIN_STD_MARS;
            }
            else if (TypeNo == "006-4033")
            {
                TargetHighTemp = CylTargetHighTemp;
                TargetHighCrossoverTemp = CylTargetHighCrossoverTemp;
                TargetHighCrossoverTime = CylTargetHighCrossoverTime;
                TargetLowTemp = CylTargetLowTemp;
                TargetLowCrossoverTemp = CylTargetLowCrossoverTemp;
                TargetLowCrossoverTime = CylTargetLowCrossoverTime;
                // 006-4033: Cyl group with the narrower VTIQ limits.
                PEL_MAX_STD = PEL_MAX_STD_VTIQ;
                PEL_MIN_STD = PEL_MIN_STD_VTIQ;
            }
            else if (TypeNo == "006-3048")
            {
                TargetHighTemp = CylTargetHighTemp;
                TargetHighCrossoverTemp = CylTargetHighCrossoverTemp;
                TargetHighCrossoverTime = CylTargetHighCrossoverTime;
                TargetLowTemp = CylTargetLowTemp;
                TargetLowCrossoverTemp = CylTargetLowCrossoverTemp;
                TargetLowCrossoverTime = CylTargetLowCrossoverTime;
                PEL_MAX_STD = PEL_MAX_STD_MARS;
                PEL_MIN_STD = PEL_MIN_STD_MARS;
            }
            else if (TypeNo == "006-4035")
            {
                TargetHighTemp = PlatteTargetHighTemp;
                TargetHighCrossoverTemp = PlatteTargetHighCrossoverTemp;
                TargetHighCrossoverTime = PlatteTargetHighCrossoverTime;
                TargetLowTemp = PlatteTargetLowTemp;
                TargetLowCrossoverTemp = PlatteTargetLowCrossoverTemp;
                TargetLowCrossoverTime = PlatteTargetLowCrossoverTime;
                // 006-4035: Platte group with VTIQ limits.
                PEL_MAX_STD = PEL_MAX_STD_VTIQ;
                PEL_MIN_STD = PEL_MIN_STD_VTIQ;
            }
            else if (TypeNo == "006-3865")
            {
                // 006-3865 alone takes the whole PlatteAIR group; its high crossover time of 75 is
                // the shortest of all branches.
                TargetHighTemp = PlatteAIRTargetHighTemp;
                TargetHighCrossoverTemp = PlatteAIRTargetHighCrossoverTemp;
                TargetHighCrossoverTime = PlatteAIRTargetHighCrossoverTime;
                TargetLowTemp = PlatteAIRTargetLowTemp;
                TargetLowCrossoverTemp = PlatteAIRTargetLowCrossoverTemp;
                TargetLowCrossoverTime = PlatteAIRTargetLowCrossoverTime;
                PEL_MAX_STD = PEL_MAX_STD_MARS;
                PEL_MIN_STD = PEL_MIN_STD_MARS;
            }
            else if (TypeNo == "006-3883")
            {
                TargetHighTemp = CylTargetHighTemp;
                TargetHighCrossoverTemp = CylTargetHighCrossoverTemp;
                TargetHighCrossoverTime = CylTargetHighCrossoverTime;
                // 006-3883: Cyl group with the low target lowered to -5 and its crossover to 0.
                TargetLowTemp = -5;
                TargetLowCrossoverTemp = 0;
                TargetLowCrossoverTime = CylTargetLowCrossoverTime;
                PEL_MAX_STD = PEL_MAX_STD_MARS;
                PEL_MIN_STD = PEL_MIN_STD_MARS;
            }
            else if (TypeNo == "006-1189")
            {
                // 006-1189 sets high 100 with crossover 99.5 within 300, and low 30 with crossover
                // 31; its low crossover time is read from PlatteAIRTargetLowCrossoverTime (650),
                // so editing that field also changes this type.
                TargetHighTemp = 100;
                TargetHighCrossoverTemp = 99.5;
                TargetHighCrossoverTime = 300;
                TargetLowTemp = 30;
                TargetLowCrossoverTemp = 31;
                TargetLowCrossoverTime = PlatteAIRTargetLowCrossoverTime;
                PEL_MAX_STD = PEL_MAX_STD_MARS;
                PEL_MIN_STD = PEL_MIN_STD_MARS;
            }
            else if (TypeNo == "006-3427" || TypeNo == "006-2425")
            {
                // Two type numbers share this branch: high 110 with crossover 95 within 320, low
                // 10 with crossover 30, and the low crossover time taken from
                // PlatteTargetLowCrossoverTime (400).
                TargetHighTemp = 110;
                TargetHighCrossoverTemp = 95;
                TargetHighCrossoverTime = 320;
                TargetLowTemp = 10;
                TargetLowCrossoverTemp = 30;
                TargetLowCrossoverTime = PlatteTargetLowCrossoverTime;
                PEL_MAX_STD = PEL_MAX_STD_MARS;
                PEL_MIN_STD = PEL_MIN_STD_MARS;
            }
            else if (TypeNo == "006-4505")
            {
                // 006-4505 uses only literals: high 80 with crossover 79 within 320, low -5 with
                // crossover -3 within 800.
                TargetHighTemp = 80;
                TargetHighCrossoverTemp = 79;
                TargetHighCrossoverTime = 320;
                TargetLowTemp = -5;
                TargetLowCrossoverTemp = -3;
                TargetLowCrossoverTime = 800;
                PEL_MAX_STD = PEL_MAX_STD_MARS;
                PEL_MIN_STD = PEL_MIN_STD_MARS;
            }
            else
                MessageBox.Show("Unidentified Module Typenummer.!");
        }
    }
}
