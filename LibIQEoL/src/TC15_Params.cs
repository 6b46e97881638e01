/*
 * Settings for the calibration-job step: paths for exported data and the job runner, job file
 * names per device and bearing type, and the point counts, inertias and tolerances used to judge
 * the results.
 */
using System.Collections.Generic;

namespace Lib_IQ_EoL
{
    public class TC15_Params
    {
        public string ExcelFileLoc = @"C:\ProgramData\Brimerel\RheoWin\TEMP\Kalib_Data.xls";
        public string RheoDataFileLoc = @"C:\ProgramData\Brimerel\RheoWin\TEMP\Kalib_Data.rwd";
        public string JobExeLoc = @"C:\Program Files (x86)\Brimerel\RheoWin\jobrun.exe";

        /// <summary>
        /// These are static, so every instance shares them. There is one calibration job and one
        /// test job for each device and bearing combination.
        /// </summary>
        public static string CalibJobBall_MIQ = "JOB CALIB CORRECTION MARS IQ.rwj";
        public static string TestJobBall_MIQ = "JOB TEST CALIB MARS IQ.rwj";
        public static string CalibJobAir_MIQ = "JOB CALIB CORRECTION MARS IQ AIR.rwj";
        public static string TestJobAir_MIQ = "JOB TEST CALIB MARS IQ AIR.rwj";

        public static string CalibJobBall_VTIQ = "JOB CALIB CORRECTION VTIQ.rwj";
        public static string TestJobBall_VTIQ = "JOB TEST CALIB VTIQ.rwj";
        public static string CalibJobAir_VTIQ = "JOB CALIB CORRECTION VTIQ AIR.rwj";
        public static string TestJobAir_VTIQ = "JOB TEST CALIB VTIQ AIR.rwj";

        public int NoOfPointsInStartToThrow = 30;
        public int NoOfPointsInStartToThrow_BALL = 60;
        public int NoOfPointsInEndToThrow = 20;
        public int NoOfPointsInEndToThrow_AIR = 40;
        /// <summary>
        /// InertiaCalibTool is also read by TC16_InertiaCalibWithTool, which subtracts it as the
        /// tool inertia and uses half of it (1e-4) as a threshold.
        /// </summary>
        public double InertiaReferenceMotor = 31.6e-6;
        public double InertiaCalibTool = .2e-3; 
        public double ErrToleranceBALL = 3;//in percentage
        public double ErrToleranceAIR = 3;//in percentage
        public double AnalogPairCountInCalibJob = 2;
        public double AnalogPairCountInTestJob = 2;
        /// <summary>
        /// These have no initializer, so they start at 0.
        /// </summary>
        public double AnalogKm;
        public double PwmKm;
        public List<ErrPoint> ListErrors = new List<ErrPoint>();
    }
}
