/*
 * Holds the results of one Peltier test as public fields: identifying strings, a set of scalar
 * readings, and a list of sampled points, each carrying four double values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DrawingColor = System.Drawing.Color;

namespace Lib_IQ_EoL.PDF_Ops
{
    public class PeltierTestExcData
    {
        public string SN = "";
        public string ModuleType = "";
        public string ModuleTypeNo = "";
        public string DateTime = "";
        public string TesterName = "";
        public string TestVersion = "";
        public string MARSIQSN = "";
        public string MARSIQSN_FW_VERS = "";
        public double T0, t0, T1, T1CO, t1, T2, T2CO, t2, PEL_MAX_STD, PEL_MIN_STD;
        public double t1CO_Res, t2CO_Res;
        public double R_20deg;
        /// <summary>
        /// Starts as an empty list, so callers can add or enumerate without a null check.
        /// </summary>
        public List<PeltTestDataPoint> listDataSet = new List<PeltTestDataPoint>();
    }
    public class PeltTestDataPoint
    {
        public Double T {get;set;}
        public Double Tset { get; set; }
        public Double time { get; set; }
        public Double R { get; set; }
    }
}
