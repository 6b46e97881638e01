/*
 * Runs a torque calibration of the instrument and then verifies it. Start launches an external job
 * executable with a calibration job file and moves the Excel export it produces next to the log.
 * It reads forward/reverse measurement pairs from that export over OleDb and compares the measured
 * torque with the torque given by acceleration times known inertia. From that comparison it writes
 * corrected Km constants to the device through eNET, then runs friction detection and a
 * verification job whose per-point errors are checked against tolerance limits and plotted, and
 * finally writes a PDF certificate. StartTestOfCalibOnly runs only the verification and PDF part.
 * Steps hand results on through int return codes, where 0 means success, and through the shared
 * pars object, whose ListErrors, filled during verification, feeds the certificate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Lib_IQ_EoL
{
    /// <summary>
    /// Holds per-run state for the TC15 step: the config sections it reads limits and locations
    /// from, where output files go, and three charts that are drawn on while data is read.
    /// </summary>
    public class TC15_DryCalib : TC_Base
    {
        /// <summary>
        /// The tc15 section of the config; besides job and file locations and inertias, this class
        /// writes ListErrors, AnalogKm and PwmKm into it, so callers can read the results after a
        /// run.
        /// </summary>
        private TC15_Params pars;
        /// <summary>
        /// Directory of the log file; the renamed Excel and raw data exports and the PDF
        /// certificate are all placed here.
        /// </summary>
        private string LogFolder;
        /// <summary>
        /// Log file name with the IQ_EoL_ prefix removed and .txt turned into .xls, e.g.
        /// IQ_EoL_123.txt becomes 123.xls; CALIB_ or TEST_ is put in front of it to name each job's
        /// export.
        /// </summary>
        private string ExcelSuffix;
        /// <summary>
        /// Torque over speed chart that receives a raw and a filtered curve for every pair read
        /// from an export.
        /// </summary>
        private UcGraph plot;
        /// <summary>
        /// Chart of percent error over reference torque, redrawn by CheckCalib and handed to the
        /// PDF writer.
        /// </summary>
        private UcGraph errCurve;
        private TestConfig cfg;
        /// <summary>
        /// Chart fed live with speed and torque samples while friction detection runs.
        /// </summary>
        private UcGraph ucFricPlot;

        /// <summary>
        /// Numeric format handed to CompareVal when friction parameters are checked and logged.
        /// </summary>
        string prec = "0.00E+0";

        /// <summary>
        /// Only stores references and labels the torque chart axes; nothing is sent to the device
        /// here.
        /// </summary>
        public TC15_DryCalib(TestConfig config, System.Windows.Controls.RichTextBox log, LibENET.ENET enet, string logFile, UcGraph ucPlot, UcGraph ucPlotErr, UcGraph ucFric)
        {
            eNET = enet;
            rtbLog = log;
            pars = config.tc15;
            LogFile = logFile;
            cfg = config;

            FileInfo fi = new FileInfo(logFile);
            LogFolder = fi.DirectoryName;
            ExcelSuffix = (fi.Name.Replace("IQ_EoL_", "").Replace(".txt", ".xls"));

            testName = "Dry Calibration";
            testNo = "TC15";
            plot = ucPlot;
            errCurve = ucPlotErr;
            ucFricPlot = ucFric;
            plot.ChangeAxisName(eAxis.Left, "Torque (µNm)");
            plot.ChangeAxisName(eAxis.Bottom, "Omega (rpm)");
            plot.RemoveSecondAxis();
        }

        /// <summary>
        /// Full sequence: calibration job and Km write, friction detection, verification job, PDF.
        /// Returns 0 on success and nonzero otherwise; with isSkip set it only logs and returns 0
        /// without touching the device.
        /// </summary>
        public async Task<int> Start(bool isSkip, bool isAirDevice)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            int retVal = 0;

            StartTestLog();

            // One start info is shared by both jobs; RunJob only sets Arguments on it, so output
            // redirection and the hidden window apply to each run.
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;
            startInfo.FileName = pars.JobExeLoc;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.RedirectStandardOutput = true;

            // Stays empty in this method, so Calibration and Test always run their jobs instead of
            // reading an existing export, and the friction branch below is always entered.
            string ExcelFileName = "";

            // Only the job executable is checked here; missing job files are detected inside
            // Calibration and Test.
            if (File.Exists(startInfo.FileName))
            {
                retVal = 0;

                await Task.Delay(1000);

                if (retVal == 0)
                {
                    retVal = await Calibration(startInfo, isAirDevice, cfg.DevType, ExcelFileName);
                    await Task.Delay(100);
                }

                // A failed calibration skips friction, verification and the PDF and goes straight
                // to restoring the raw data mode.
                if (retVal == 0)
                {
                    if (ExcelFileName == "")
                    {
                        // A friction timeout or a stalled motor makes retVal nonzero, which skips
                        // the factor check below but not the verification job.
                        retVal = await WaitForFrictionDetection(isAirDevice);
                        await Task.Delay(1000);

                        if (retVal == 0)
                        {
                            if (cfg.tc7.CheckFriction)
                            {
                                if (isAirDevice)
                                {
                                    retVal = CheckFriction_AIR();
                                }
                                else
                                {
                                    retVal = CheckFriction_BALL();
                                }
                                // Friction limits are advisory in this step: an out-of-range
                                // result is logged with a warning and then replaced by the result
                                // of Test.
                                if (retVal != 0)
                                {
                                    InternalLogMsg("Test does NOT fail, friction is expected to be a bit higher, because calibration tool is inside and it can cause more friction than usual!", eLogMsgColor.Warning);
                                }
                            }
                            else
                            {
                                InternalLogMsg("Skipped friction check.");
                            }
                        }
                    }
                    await Task.Delay(100);

                    // Motor temperature is logged before and after the verification job so heating
                    // during the run shows in the log.
                    var b = eNET.GetBrData(cfg.DevType);

                    InternalLogMsg("Motor Temperature Before Calibration:" + b.fMotorTemp.ToString("F2"));


                    // Raw data mode 1 is set for the verification job; the value is changed back
                    // below on every path, including failures and a missing executable.
                    eNET.SetDeviceParameter(LibENET.eDevPar.RAWDATA, 1);


                    // The result of Test becomes the result of Start, whatever the friction steps
                    // returned.
                    retVal = await Test(startInfo, isAirDevice, ExcelFileName);

                    b = eNET.GetBrData(cfg.DevType);

                    InternalLogMsg("Motor Temperature After Calibration:" + b.fMotorTemp.ToString("F2"));


                    if (retVal == 0)
                    {
                        InternalLogMsg("Starting PDF Calib Certificate Creation:");

                        // The certificate is built from pars.ListErrors, which CheckCalib filled
                        // during Test, so this must follow a successful Test.
                        var model = CreateSheetData(isAirDevice, pars.ListErrors, cfg, eNET);

                        // Slashes and colons in the calibration date are replaced with dashes
                        // because Windows does not allow them in file names.
                        string pdffile = model.S_No + "-" + model.CalibDate.Replace('/', '-').Replace(":", "-") + ".pdf";
                        string fullPath = Path.Combine(LogFolder, pdffile);

                        SaveDryCalibToPDFSharp.CreatePDFFile(cfg, model, errCurve, fullPath);
                        InternalLogMsg("PDF file is saved in:" + fullPath);
                    }
                    else
                    {
                        InternalLogMsg("No PDF is created because calibration failed !");
                    }
                }
            }
            else
            {
                InternalLogMsg("Rheowin could not be found in location:" + startInfo.FileName, eLogMsgColor.Error);
            }

            // Restores the raw data mode for the device type: 2 for MARS, 4 for every other type.
            if (cfg.DevType == LibENET.eDevType.MARS)
            {
                eNET.SetDeviceParameter(LibENET.eDevPar.RAWDATA, 2);
            }
            else
            {
                eNET.SetDeviceParameter(LibENET.eDevPar.RAWDATA, 4);
            }
            EndTestLog(retVal);

            return retVal;
        }

        /// <summary>
        /// Verification-only variant of Start: no calibration job, no Km write and no friction
        /// detection, so the device keeps its current Km values; logging, raw data mode handling
        /// and the PDF match Start.
        /// </summary>
        public async Task<int> StartTestOfCalibOnly(bool isSkip, bool isAirDevice)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            int retVal = 0;

            StartTestLog();

            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;
            startInfo.FileName = pars.JobExeLoc;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.RedirectStandardOutput = true;

            string ExcelFileName = "";

            // retVal is 0 at this point in every case, so the inner block runs whenever the
            // executable exists.
            if (File.Exists(startInfo.FileName))
            {
                if (retVal == 0)
                {
                    await Task.Delay(100);

                    var b = eNET.GetBrData(cfg.DevType);

                    InternalLogMsg("Motor Temperature Before Test:" + b.fMotorTemp.ToString("F2") + " Celcius");

                    eNET.SetDeviceParameter(LibENET.eDevPar.RAWDATA, 1);

                    retVal = await Test(startInfo, isAirDevice, ExcelFileName);

                    b = eNET.GetBrData(cfg.DevType);

                    InternalLogMsg("Motor Temperature After Test:" + b.fMotorTemp.ToString("F2") + " Celcius");

                    if (retVal == 0)
                    {
                        InternalLogMsg("Starting PDF Calib Certificate Creation:");

                        var model = CreateSheetData(isAirDevice, pars.ListErrors, cfg, eNET);

                        string pdffile = model.S_No + "-" + model.CalibDate.Replace('/', '-').Replace(":", "-") + ".pdf";
                        string fullPath = Path.Combine(LogFolder, pdffile);

                        SaveDryCalibToPDFSharp.CreatePDFFile(cfg, model, errCurve, fullPath);
                        InternalLogMsg("PDF file is saved in:" + fullPath);
                    }
                    else
                    {
                        InternalLogMsg("No PDF is created because calibration failed !");
                    }
                }
            }
            else
            {
                InternalLogMsg("Rheowin could not be found in location:" + startInfo.FileName, eLogMsgColor.Error);
            }

            if (cfg.DevType == LibENET.eDevType.MARS)
            {
                eNET.SetDeviceParameter(LibENET.eDevPar.RAWDATA, 2);
            }
            else
            {
                eNET.SetDeviceParameter(LibENET.eDevPar.RAWDATA, 4);
            }
            EndTestLog(retVal);

            return retVal;
        }

        /// <summary>
        /// Starts friction detection on the device and polls its rotation status every 500 ms; a
        /// status of "0" returns 0, while a timeout or a motor seen standing still returns 1. Each
        /// sample is logged to the file and plotted.
        /// </summary>
        private async Task<int> WaitForFrictionDetection(bool isAirDevice)
        {
            int retVal = 1;

            // The timeout comes from the tc7 section and depends on the bearing type: the air
            // value for air devices, the ball value otherwise.
            double timeOutSec = cfg.tc7.BALL_Friction_Timeout;
            if (isAirDevice)
            {
                timeOutSec = cfg.tc7.AIR_Friction_Timeout;
            }

            InternalLogMsg("Next step is friction detection and it will take approximately " + timeOutSec.ToString() + " seconds");
            InternalLogMsg("Starting Friction Detection...");

            eNET.StartFrictionDetection();

            // Now there is a delay of 5 secs required at the start, otherwise motor will restart friction detection
            await Task.Delay(5000);

            // The series is created after the initial wait, so nothing from the first five seconds
            // is plotted.
            ucFricPlot.AddSeries("Friction After Calibration", eAxis.Left, true, OxyPlot.LineStyle.None);

            int QueryWaitTime = 500;

            // Number of polls, e.g. a 60 s timeout at 500 ms per poll gives 120 polls; the initial
            // 5 s wait comes on top of that.
            int MaxTimeCnt = (int)((timeOutSec * 1000) / QueryWaitTime);

            for (int i = 0; i < MaxTimeCnt; i++)
            {
                await Task.Delay(QueryWaitTime);

                string status = eNET.GetRotStatus();

                // Status "0" ends the wait as success before any sample of this poll is read.
                if (status == "0")
                {
                    retVal = 0;
                    break;
                }

                var brdata = eNET.GetBrData(cfg.DevType);

                // Converts device units: moment from N·m to µNm by 1e6, angular speed from rad/s
                // to rpm by 30/π, e.g. 10.47 rad/s gives about 100 rpm.
                var M_uNm = brdata.fMoment * 1000000;
                var omega = brdata.fOmega * 30 / Math.PI;

                string str2 = "Fric. Data No:" + i.ToString().PadLeft(3) + ";";
                str2 += "Zeit(s):" + brdata.fZeit.ToString().PadLeft(7) + ";";
                str2 += "Torque(µNm):" + M_uNm.ToString("F1").PadLeft(7) + ";";
                str2 += "Speed(rpm):" + omega.ToString("F2").PadLeft(6) + ";";

                WriteToLogFile(str2);

                ucFricPlot.AddData(omega, M_uNm);
                ucFricPlot.UpdateChart();

                // Stall check: zero torque with speed below 0.0001 rpm counts only on polls 11 to
                // 49, so start-up samples and later samples never trigger it; the loop ends with
                // retVal still 1.
                if (M_uNm == 0 && omega < 0.0001 && i > 10 && i < 50)
                {
                    InternalLogMsg("Motor does not rotate !", eLogMsgColor.Error);
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Collects certificate content: percent errors and ideal torques from ListErrors, firmware
        /// versions, the reference standard serial from sensor data, the device serial and the last
        /// calibration date of the reference stand. The device name is set only for VTIQ and MARS;
        /// for other types it keeps whatever the CalibPDFSheetData constructor set, and " Air" is
        /// still appended for air devices.
        /// </summary>
        public static CalibPDFSheetData CreateSheetData(bool isAirDevice, List<ErrPoint> ListErrors, TestConfig cfg, LibENET.ENET eNET)
        {
            CalibPDFSheetData model = new CalibPDFSheetData(cfg);

            // Both lists keep the order of ListErrors, one entry per verification pair.
            model.listPercErrors = ListErrors.Select(s => s.PercentErr).ToList();
            model.listTorques = ListErrors.Select(s => s.IdealTorque).ToList();

            model.FirmwareVer1 = eNET.GetFWVersion(1);
            model.FirmwareVer2 = eNET.GetFWVersion(2);

            eNET.GetSensData(cfg.DevType);
            model.RefStd = eNET.GetSensData(cfg.DevType).szSerNum;
            model.S_No = cfg.SerialNo;
            model.LastCalibRefStand = cfg.tc10.LastCalibDate;


            switch (cfg.DevType)
            {
                case LibENET.eDevType.VTIQ:
                    model.Device = "QUADELIN Viscotester iQ";
                    break;

                case LibENET.eDevType.MARS:
                    model.Device = "QUADELIN MARS iQ";
                    // A third firmware version is read only for MARS devices.
                    model.FirmwareVer3 = eNET.GetFWVersion(3);

                    break;

                default:
                    break;
            }
            if (isAirDevice)
            {
                model.Device += " Air";
            }

            return model;
        }

        /// <summary>
        /// Runs the calibration job, or with FileToLoad set reads that export instead, turns the
        /// export into forward/reverse pairs and computes new Km values. Km values are written to
        /// the device only when the job was actually run; with a loaded file only pars is updated.
        /// Returns 0 on success.
        /// </summary>
        private async Task<int> Calibration(ProcessStartInfo startInfo, bool isAirDevice, LibENET.eDevType devType, String FileToLoad = "")
        {
            int retVal = 1;

            await Task.Delay(1);

            // An unknown device type yields an empty path, which fails the File.Exists check
            // below.
            string jobFileName = GetJobFile(cfg.DevType, isAirDevice, true);
            bool isFileLoad = false;
            if (FileToLoad != "")
            {
                isFileLoad = true;
            }
            InternalLogMsg(" * Starting CALIBRATION *");

            if (File.Exists(jobFileName))
            {
                InternalLogMsg(" Running Job: " + jobFileName);

                // Default target of the export, e.g. CALIB_123.xls in LogFolder.
                string ExcelFileOutputLocation = Path.Combine(LogFolder, "CALIB_" + ExcelSuffix);

                if (isFileLoad)
                {
                    retVal = 0;
                    ExcelFileOutputLocation = FileToLoad;
                }
                else
                {
                    // RunJob appends x to this path when the job produced an .xlsx file, so it is
                    // passed by ref and the updated path is the one read below.
                    retVal = RunJob(startInfo, jobFileName, ref ExcelFileOutputLocation);
                }

                if (retVal == 0)
                {
                    List<DryCalibPair> listCalibData = new List<DryCalibPair>();

                    retVal = GetCalibDataFromExcel(ExcelFileOutputLocation, isAirDevice, ref listCalibData);

                    if (retVal == 0)
                    {
                        // The split analog/PWM method is used only for air MARS devices; air VTIQ
                        // devices and all ball devices use the PWM-only method.
                        if (isAirDevice && LibENET.eDevType.MARS == devType)
                        {
                            retVal = CalculateNewKmAIR(listCalibData, !isFileLoad);
                        }
                        else
                        {
                            retVal = CalculateNewKmBALL(listCalibData, !isFileLoad);
                        }
                    }
                }
            }
            else
            {
                InternalLogMsg("File could not be found:" + jobFileName);
            }
            return retVal;
        }

        /// <summary>
        /// Builds the full path of a job file under Resources\DryCalibJobs in the application base
        /// directory; TrueIfCalib picks the calibration job, false picks the verification job.
        /// Device types other than MARS and VTIQ give an empty string.
        /// </summary>
        private string GetJobFile(LibENET.eDevType devType, bool isAirDevice, bool TrueIfCalib)
        {
            string retVal = AppDomain.CurrentDomain.BaseDirectory + "Resources\\DryCalibJobs\\";

            switch (devType)
            {
                case LibENET.eDevType.MARS:
                    if (isAirDevice)
                    {
                        if (TrueIfCalib)
                        {
                            retVal += TC15_Params.CalibJobAir_MIQ;
                        }
                        else
                        {
                            retVal += TC15_Params.TestJobAir_MIQ;
                        }
                    }
                    else
                    {
                        if (TrueIfCalib)
                        {
                            retVal += TC15_Params.CalibJobBall_MIQ;
                        }
                        else
                        {
                            retVal += TC15_Params.TestJobBall_MIQ;
                        }
                    }
                    break;
                case LibENET.eDevType.VTIQ:
                    if (isAirDevice)
                    {
                        if (TrueIfCalib)
                        {
                            retVal += TC15_Params.CalibJobAir_VTIQ;
                        }
                        else
                        {
                            retVal += TC15_Params.TestJobAir_VTIQ;
                        }
                    }
                    else
                    {
                        if (TrueIfCalib)
                        {
                            retVal += TC15_Params.CalibJobBall_VTIQ;
                        }
                        else
                        {
                            retVal += TC15_Params.TestJobBall_VTIQ;
                        }
                    }
                    break;
                default:
                    retVal = "";
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Runs the verification job, or reads the export named by FileToLoad with CALIB_ swapped
        /// for TEST_, checks every pair against the tolerance limits and, for air MARS devices,
        /// also checks the analog/PWM switch point. Returns 0 when all checks pass.
        /// </summary>
        private async Task<int> Test(ProcessStartInfo startInfo, bool isAirDevice, String FileToLoad = "")
        {
            int retVal = 1;

            bool isFileLoad = false;
            if (FileToLoad != "")
            {
                isFileLoad = true;
            }

            await Task.Delay(1);
            InternalLogMsg(" * Starting TEST of calibration *");

            string jobFileName = GetJobFile(cfg.DevType, isAirDevice, false);

            InternalLogMsg(" Running Job: " + jobFileName);

            if (File.Exists(jobFileName))
            {
                // Default target of the export, e.g. TEST_123.xls in LogFolder; RunJob may append
                // x to it.
                string ExcelFileOutputLocation = Path.Combine(LogFolder, "TEST_" + ExcelSuffix);

                if (isFileLoad)
                {
                    retVal = 0;
                    ExcelFileOutputLocation = FileToLoad.Replace("CALIB_", "TEST_");
                }
                else
                {
                    retVal = RunJob(startInfo, jobFileName, ref ExcelFileOutputLocation);
                }

                if (retVal == 0)
                {
                    List<DryCalibPair> listCalibData = new List<DryCalibPair>();

                    // isCalibData false makes the chart series carry the TEST prefix.
                    retVal = GetCalibDataFromExcel(ExcelFileOutputLocation, isAirDevice, ref listCalibData, false);

                    if (retVal == 0)
                    {
                        retVal = CheckCalib(listCalibData, isAirDevice);

                        // The switch point check runs only after CheckCalib passed and only for
                        // air MARS devices.
                        if (retVal == 0 & isAirDevice && cfg.DevType == LibENET.eDevType.MARS)
                        {
                            retVal = CheckAnalogPWMSwitchPoint(listCalibData);
                        }
                    }
                }
            }
            else
            {
                InternalLogMsg("File could not be found:" + jobFileName, eLogMsgColor.Error);
            }
            return retVal;
        }
        /// <summary>
        /// Checking Analog PWM switch point !
        /// Example: At Omega:750 RPM, there were so high torque readings, and it was a sign of PWM causing so high misreadings.
        /// This check is a result of limitation of 750 RPM measuring with PWM. At 500 RPM, torque is switched to PWM but at 
        /// speed lower than 500, torque PWM readings are usually so high and its not correct
        /// This test limit is specified as 1000 µNm
        /// </summary>
        private int CheckAnalogPWMSwitchPoint(List<DryCalibPair> pairs)
        {
            // Looks at the second pair only (index 1). With more than two pairs the result is 0
            // whether or not a maximum exceeds 1000 µNm; an excess is only logged as an error.
            // With two or fewer pairs the result stays 1.
            int retVal = 1;
            double TorqueLimit = 1000;

            if (pairs.Count > 2)
            {
                DryCalibPair pair = pairs[1];

                // Maximum of absolute torque, so negative readings count by size. Forward is
                // tested first, so when both exceed the limit only the forward value is logged.
                double maxFwd = pair.Forward.Max(s => Math.Abs(s.Torque));
                double maxRev = pair.Reverse.Max(s => Math.Abs(s.Torque));

                if (maxFwd > TorqueLimit)
                {
                    InternalLogMsg("Umschaltung - Measured FWD Torque Max: " + maxFwd.ToString() + " is NOT OK !", eLogMsgColor.Error);
                    InternalLogMsg("Currently this error is OK, continueing with End of Line.", eLogMsgColor.Error);
                    retVal = 0;
                }
                else if (maxRev > TorqueLimit)
                {
                    InternalLogMsg("Umschaltung - Measured REV Torque Max: " + maxRev.ToString() + " is NOT OK !", eLogMsgColor.Error);
                    InternalLogMsg("Currently this error is OK, continueing with End of Line.", eLogMsgColor.Error);
                    retVal = 0;
                }
                else
                {
                    InternalLogMsg("Umschaltung - Measured FWD Torque Max: " + maxFwd.ToString() + " is OK");
                    InternalLogMsg("Umschaltung - Measured REV Torque Max: " + maxRev.ToString() + " is OK");
                    retVal = 0;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Computes one ErrPoint per pair, logs their mean, stores the list for the certificate,
        /// redraws the error chart and returns 1 if any point exceeds its limit. The loop checks
        /// every point, so each excess gets its own log line.
        /// </summary>
        private int CheckCalib(List<DryCalibPair> listCalibData, bool isAir)
        {
            int retVal = 1;

            List<ErrPoint> listErrors = new List<ErrPoint>();

            for (int i = 0; i < listCalibData.Count; i++)
            {
                var s = listCalibData[i];
                var err = CalculateErrorPoint(s);
                listErrors.Add(err);
            }

            // Average throws InvalidOperationException on an empty sequence, so at least one pair
            // is required here.
            double meanErr = listErrors.Average(s => s.PercentErr);

            string msg = "";

            msg += "Mean Error   : " + meanErr.ToString("F3").PadLeft(9) + " (%)" + Environment.NewLine;
            InternalLogMsg(msg);

            // Stored before the limit check, so the certificate data always reflects the latest
            // verification, passed or failed.
            pars.ListErrors = listErrors;

            // AddErrorTrumpets clears the chart first, so it has to run before the measured curve
            // is added.
            AddErrorTrumpets(errCurve, isAir);

            AddToErrorCurve(listErrors, errCurve, "Measured Errors");

            retVal = 0;

            for (int i = 0; i < listErrors.Count; i++)
            {
                // Limit per point: air devices use ErrToleranceAIR for every point; ball devices
                // use a fixed 5 % for the first point and ErrToleranceBALL for the rest. E.g. with
                // ErrToleranceBALL 3, a ball device with errors 4.2 and 3.5 fails only on the
                // second point.
                double maxErr = pars.ErrToleranceBALL;
                if (i == 0)
                {
                    maxErr = 5;
                }
                if (isAir)
                {
                    maxErr = pars.ErrToleranceAIR;
                }
                var s = listErrors[i];

                if (Math.Abs(s.PercentErr) > maxErr)
                {
                    retVal = 1;

                    string emsg = "Calibration Error is too HIGH ! ";
                    emsg += "Error in Test Point no " + (i + 1).ToString();
                    emsg += ": Measured Err:" + s.PercentErr.ToString("F3");
                    emsg += " -- Limit:" + maxErr.ToString();

                    InternalLogMsg(emsg, eLogMsgColor.Error);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes the PWM Km, then for air devices also the analog Km; returns 0 only when every
        /// required write succeeded. A PWM value of exactly 0 passes its check, while the analog
        /// value must be strictly positive.
        /// </summary>
        private int WriteCalibParams(bool isAirDevice, double newKmPWM, double newKmAnalog)
        {
            int retVal = 1;

            if (newKmPWM >= 0)
            {
                // If the analog write fails, the PWM constant has already been written.
                if (eNET.SetDeviceParameter(LibENET.eDevPar.PWM_Km, newKmPWM))
                {
                    if (isAirDevice)
                    {
                        if (newKmAnalog > 0)
                        {
                            if (eNET.SetDeviceParameter(LibENET.eDevPar.Analog_Km, newKmAnalog))
                            {
                                retVal = 0;
                            }
                            else
                            {
                                InternalLogMsg("Problem during writing new Km for Analog");
                            }
                        }
                        else
                        {
                            InternalLogMsg("Problem during calculation of new Km for Analog, value must be >0");
                        }
                    }
                    else
                    {
                        retVal = 0;
                    }
                }
                else
                {
                    InternalLogMsg("Problem during writing new Km for PWM");
                }
            }
            else
            {
                InternalLogMsg("Error during calculation of new Km for PWM, value must be >0");
            }

            return retVal;
        }

        /// <summary>
        /// Splits the pairs into an analog group (the first AnalogPairCountInCalibJob pairs) and a
        /// PWM group (the rest), averages the percent error of each group and scales each current
        /// Km by (1 - mean/100). Each group needs at least one pair or Average throws. The new
        /// values are stored in pars whether or not they are written to the device.
        /// </summary>
        private int CalculateNewKmAIR(List<DryCalibPair> listCalibData, bool isWriteParams)
        {
            int retVal = 1;
            int AnalogPairCnt = (int)pars.AnalogPairCountInCalibJob;

            List<ErrPoint> listErrorsAnalog = new List<ErrPoint>();
            List<ErrPoint> listErrorsPWM = new List<ErrPoint>();

            for (int i = 0; i < AnalogPairCnt; i++)
            {
                var s = listCalibData[i];
                var err = CalculateErrorPoint(s);
                listErrorsAnalog.Add(err);
            }

            for (int i = AnalogPairCnt; i < listCalibData.Count; i++)
            {
                var s = listCalibData[i];
                var err = CalculateErrorPoint(s);
                listErrorsPWM.Add(err);
            }

            double meanErrAnalog = listErrorsAnalog.Average(s => s.PercentErr);
            double meanErrPWM = listErrorsPWM.Average(s => s.PercentErr);

            string msg = "";

            msg += "Mean Analog Error: " + meanErrAnalog.ToString("F3").PadLeft(9) + " (%)" + Environment.NewLine;
            msg += "Mean PWM Error   : " + meanErrPWM.ToString("F3").PadLeft(9) + " (%)" + Environment.NewLine;

            var olKmPWM = eNET.GetPWM_Km();
            var olKmAnlog = eNET.GetAnalog_Km();

            // Worked example: old Km 2.0 and a mean error of 1.5 % give 2.0 × 0.985 = 1.97; a
            // negative mean error raises Km instead.
            var newKmPWM = olKmPWM * (1 - meanErrPWM / 100);
            var newKmAnalog = olKmAnlog * (1 - meanErrAnalog / 100);

            msg += Environment.NewLine;

            msg += "Prev. Analog Km:" + GetPaddedParVal(olKmAnlog);
            msg += "New   Analog Km:" + GetPaddedParVal(newKmAnalog);

            msg += Environment.NewLine;

            msg += "Prev.    PWM Km:" + GetPaddedParVal(olKmPWM);
            msg += "New      PWM Km:" + GetPaddedParVal(newKmPWM);

            InternalLogMsg(msg);

            pars.AnalogKm = newKmAnalog;

            pars.PwmKm = newKmPWM;

            if (isWriteParams)
            {
                retVal = WriteCalibParams(true, newKmPWM, newKmAnalog);
            }
            else
            {
                retVal = 0;
            }
            return retVal;
        }

        /// <summary>
        /// PWM-only variant of the Km update: all pairs form one group, the same (1 - mean/100)
        /// scaling applies, and AnalogKm in pars is set to 0.
        /// </summary>
        public int CalculateNewKmBALL(List<DryCalibPair> listCalibData, bool isWriteParams)
        {
            int retVal = 1;

            List<ErrPoint> listErrorsPWM = new List<ErrPoint>();

            for (int i = 0; i < listCalibData.Count; i++)
            {
                var s = listCalibData[i];
                var err = CalculateErrorPoint(s);
                listErrorsPWM.Add(err);
            }

            double meanErrPWM = listErrorsPWM.Average(s => s.PercentErr);

            string msg = "";
            msg += "Mean PWM Error   : " + meanErrPWM.ToString("F3").PadLeft(9) + " (%)" + Environment.NewLine;

            var olKmPWM = eNET.GetPWM_Km();
            var pr = "F6";
            msg += "Prev.    PWM Km:" + olKmPWM.ToString(pr).PadLeft(9) + " " + Environment.NewLine;

            var newKmPWM = olKmPWM * (1 - meanErrPWM / 100);

            msg += "New      PWM Km:" + newKmPWM.ToString(pr).PadLeft(9) + " " + Environment.NewLine;
            InternalLogMsg(msg);

            // AnalogKm is zeroed so a later reader of pars does not see an analog value left over
            // from an earlier air run.
            pars.AnalogKm = 0;
            pars.PwmKm = newKmPWM;

            if (isWriteParams)
            {
                retVal = WriteCalibParams(false, newKmPWM, 0);
            }
            else
            {
                retVal = 0;
            }

            return retVal;
        }

        /// <summary>
        /// Error of one pair: forward and reverse means are combined as half their difference for
        /// torque and for acceleration, so the two directions add while an offset common to both
        /// cancels. The reference torque is acceleration times the summed tool and motor inertia,
        /// scaled by 1e6 to µNm. E.g. torque means 1.5 and -0.5 give 1.0, accelerations 10 and -10
        /// give 10, inertia 1e-5 gives 100 µNm, so the result is 1 %.
        /// </summary>
        private ErrPoint CalculateErrorPoint(DryCalibPair calibPair)
        {
            // Averages
            double torque_Fwd_Mean = calibPair.Forward.Select(s => s.Torque).Average();
            double torque_Rev_Mean = calibPair.Reverse.Select(s => s.Torque).Average();
            double acceleration_Fwd_Mean = calibPair.Forward.Select(s => s.Acceleration).Average();
            double acceleration_Rev_Mean = calibPair.Reverse.Select(s => s.Acceleration).Average();

            double torque_Mean = (torque_Fwd_Mean - torque_Rev_Mean) / 2;
            double acceleration_Mean = (acceleration_Fwd_Mean - acceleration_Rev_Mean) / 2;

            double I_tot = pars.InertiaCalibTool + pars.InertiaReferenceMotor;

            double T_uNm_calibration = acceleration_Mean * I_tot * 1000000;

            // A zero mean acceleration makes the reference torque zero and the percent error
            // infinite or NaN.
            double percentErr = (torque_Mean / T_uNm_calibration) * 100;

            return new ErrPoint() { PercentErr = percentErr, IdealTorque = T_uNm_calibration };
        }

        /// <summary>
        /// Logs per-pair means and the derived error for inspection; nothing is returned. Unlike
        /// CalculateErrorPoint it takes the tool inertia from the device's sensor data when eNET is
        /// set, so the logged reference torque and error can differ from the values used for Km and
        /// pass/fail.
        /// </summary>
        private void PrintPairData(DryCalibPair calibPair)
        {
            string res = "";

            // Averages
            double torque_Fwd_Mean = calibPair.Forward.Select(s => s.Torque).Average();
            double torque_Rev_Mean = calibPair.Reverse.Select(s => s.Torque).Average();
            res += ("Forward Mean Torque: " + torque_Fwd_Mean.ToString("F3").PadLeft(9) + " µNm" + Environment.NewLine);
            res += ("Reverse Mean Torque: " + torque_Rev_Mean.ToString("F3").PadLeft(9) + " µNm" + Environment.NewLine);

            double omega_Fwd_Mean = calibPair.Forward.Select(s => s.Omega).Average();
            double omega_Rev_Mean = calibPair.Reverse.Select(s => s.Omega).Average();
            res += ("Forward Mean  Speed: " + omega_Fwd_Mean.ToString("F3").PadLeft(9) + " rpm" + Environment.NewLine);
            res += ("Reverse Mean  Speed: " + omega_Rev_Mean.ToString("F3").PadLeft(9) + " rpm" + Environment.NewLine);

            double acceleration_Fwd_Mean = calibPair.Forward.Select(s => s.Acceleration).Average();
            double acceleration_Rev_Mean = calibPair.Reverse.Select(s => s.Acceleration).Average();
            res += ("Forward Mean Accel.: " + acceleration_Fwd_Mean.ToString("F3").PadLeft(9) + " rad/s2" + Environment.NewLine);
            res += ("Reverse Mean Accel.: " + acceleration_Rev_Mean.ToString("F3").PadLeft(9) + " rad/s2" + Environment.NewLine);

            double torque_Mean = (torque_Fwd_Mean - torque_Rev_Mean) / 2;
            double acceleration_Mean = (acceleration_Fwd_Mean - acceleration_Rev_Mean) / 2;

            res += ("Pair Torque Mean: " + torque_Mean.ToString("F3").PadLeft(9) + " µNm" + Environment.NewLine);
            res += ("Pair Accel. Mean: " + acceleration_Mean.ToString("F3").PadLeft(9) + " rad/s2" + Environment.NewLine);

            double I_tot;
            double I_ref_toolOnly = pars.InertiaCalibTool;
            if (eNET != null)
            {
                I_ref_toolOnly = eNET.GetSensData(cfg.DevType).fI;
            }
            // Example: with InertiaCalibTool 2e-5 the threshold is 1e-5; a measured 1.8e-5 is used
            // as is, while a measured 0.4e-5 falls back to the configured 2e-5.
            double avgLimitToolInertia = pars.InertiaCalibTool / 2;

            // If measured tool inertia is larger than avgLimitToolInertia(that is half of it), 
            // then it is inserted normally. If it is smaller, then it is assumed that broken 
            // calibration tool is inserted. 
            // In that case, total inertia will be referenceMotor inertia + broken toll inertia.
            if (I_ref_toolOnly > avgLimitToolInertia)
            {
                I_tot = I_ref_toolOnly + pars.InertiaReferenceMotor;
            }
            else
            {
                I_tot = pars.InertiaCalibTool + pars.InertiaReferenceMotor;
            }

            double T_uNm_calibration = acceleration_Mean * I_tot * 1000000;

            res += ("Reference Torque: " + T_uNm_calibration.ToString("F3").PadLeft(9) + " µNm" + Environment.NewLine);

            var percentErr = torque_Mean / T_uNm_calibration * 100;

            res += ("Percent Error:    " + percentErr.ToString("F3").PadLeft(9) + " (%)" + Environment.NewLine);

            InternalLogMsg(res);
        }

        /// <summary>
        /// Adds the errors as an orange line over ideal torque and fixes the axes. Max and Min on
        /// the torque list throw when errList is empty, so at least one point is required.
        /// </summary>
        static public void AddToErrorCurve(List<ErrPoint> errList, UcGraph graph, String name)
        {
            var listPercentErr = errList.Select(s => s.PercentErr).ToList();
            var listIdealTorque = errList.Select(s => s.IdealTorque).ToList();

            graph.AddLineSeries(name, eAxis.Left, OxyPlot.OxyColors.DarkOrange, true, OxyPlot.LineStyle.Solid, OxyPlot.MarkerType.Circle, 5);
            graph.AddDataList(listIdealTorque, listPercentErr);
            graph.UpdateChart();
            var limits = graph.Limits;
            // X spans whole decades around the data, e.g. torques 350 and 12000 give log10 values
            // 2.54 and 4.08, hence a range of 100 to 100000; Y is fixed at ±10 %.
            limits.X.Max = Math.Pow(10, Math.Ceiling(Math.Log10(listIdealTorque.Max())));
            limits.X.Min = Math.Pow(10, Math.Floor(Math.Log10(listIdealTorque.Min())));
            limits.Y1.Max = 10;
            limits.Y1.Min = -10;
            graph.SetChartLimits(limits);
            graph.UpdateChart();
        }

        /// <summary>
        /// Both flags are fixed to true, so every pair adds two series. In each series the forward
        /// points come first and the reverse points are appended after them.
        /// </summary>
        private void AddDataToChart(List<DryCalibPair> listData, String prefix)
        {
            bool isUnfilt = true;
            bool isFilt = true;
            for (int i = 0; i < listData.Count; i++)
            {
                if (isUnfilt)
                {
                    plot.AddSeries(prefix + "Pair No:" + (i + 1).ToString() + " Unfiltered", eAxis.Left, true, OxyPlot.LineStyle.Solid);

                    List<Double> unfilt_Omega = listData[i].ForwardUnfilt.Select(s => s.Omega).ToList();
                    List<Double> unfilt_Torque = listData[i].ForwardUnfilt.Select(s => s.Torque).ToList();
                    unfilt_Omega.AddRange(listData[i].ReverseUnfilt.Select(s => s.Omega).ToList());
                    unfilt_Torque.AddRange(listData[i].ReverseUnfilt.Select(s => s.Torque).ToList());
                    plot.AddDataList(unfilt_Omega, unfilt_Torque);
                }

                if (isFilt)
                {
                    plot.AddSeries(prefix + "Pair No:" + (i + 1).ToString() + "Filtered", eAxis.Left, true, OxyPlot.LineStyle.Solid);

                    List<Double> filt_Omega = listData[i].Forward.Select(s => s.Omega).ToList();
                    List<Double> filt_Torque = listData[i].Forward.Select(s => s.Torque).ToList();
                    filt_Omega.AddRange(listData[i].Reverse.Select(s => s.Omega).ToList());
                    filt_Torque.AddRange(listData[i].Reverse.Select(s => s.Torque).ToList());
                    plot.AddDataList(filt_Omega, filt_Torque);
                }
            }
            plot.UpdateChart();
        }

        /// <summary>
        /// Clears the chart and draws symmetric limit lines: air devices get a flat ±3 % from 10 to
        /// 100000; ball devices get ±5 % at 300 narrowing to ±3 % from 700 up to 15000.
        /// </summary>
        public static void AddErrorTrumpets(UcGraph ucPlot, bool isAir)
        {
            ucPlot.ClearGraph();
            ucPlot.UpdateChart();

            List<double> yVal;
            List<double> xVal;

            // CREATE DATA
            if (isAir)
            {
                xVal = new List<double> { 10, 1e5 };
                yVal = new List<double> { 3, 3 };
            }
            else
            {
                xVal = new List<double> { 300, 500, 700, 1000, 15000, };
                yVal = new List<double> { 5, 4, 3, 3, 3, };
            }

            ucPlot.AddLineSeries("Error Trumphet - Positive Limit", eAxis.Left, OxyPlot.OxyColors.MediumSeaGreen, true, OxyPlot.LineStyle.Solid, OxyPlot.MarkerType.None, 5);
            ucPlot.AddDataList(xVal, yVal);

            ucPlot.AddLineSeries("Error Trumphet - Negative Limit", eAxis.Left, OxyPlot.OxyColors.MediumSeaGreen, true, OxyPlot.LineStyle.Solid, OxyPlot.MarkerType.None, 5);
            ucPlot.AddDataList(xVal, yVal.Select(s => s * -1).ToList());

            ucPlot.UpdateChart();
        }

        /// <summary>
        /// Formats a Km value with six decimals by default, left-padded to nine characters and
        /// ending with a line break, so consecutive values line up in the log.
        /// </summary>
        private static String GetPaddedParVal(double par, String precision = "F6")
        {
            return par.ToString(precision).PadLeft(9) + " " + Environment.NewLine;
        }

        /// <summary>
        /// Runs the job executable with the job file as its quoted argument, so a path with spaces
        /// stays one argument, then moves the job's Excel export and raw data file from their fixed
        /// locations to names in LogFolder. Because the files are moved, not copied, the fixed
        /// locations are empty again for the next job.
        /// </summary>
        private int RunJob(ProcessStartInfo startInfo, string jobFile, ref string ExcelFileOutputLocation)
        {
            int retVal = 1;
            startInfo.Arguments = "\"" + jobFile + "\"";
            retVal = RunProcess(startInfo);
            // Only a positive exit code is treated as a failed job.
            if (retVal > 0)
            {
                InternalLogMsg("DryCalibration Job failed to run properly to the end.", eLogMsgColor.Error);
            }
            else
            {
                bool isFileLoc = false;
                string copyFrom = "";
                // The export may be .xls or .xlsx; when only the .xlsx exists, x is appended to
                // both source and target so the extension is kept.
                if (File.Exists(pars.ExcelFileLoc))
                {
                    isFileLoc = true;
                    copyFrom = pars.ExcelFileLoc;
                }
                else if (File.Exists(pars.ExcelFileLoc + "x"))
                {
                    InternalLogMsg("Excel is xlsx format!");
                    isFileLoc = true;
                    copyFrom = pars.ExcelFileLoc + "x";
                    ExcelFileOutputLocation += "x";
                }

                if (isFileLoc)
                {
                    try
                    {
                        // File.Move throws when the target already exists or the source cannot be
                        // moved; the exception is caught and logged below.
                        System.IO.File.Move(copyFrom, ExcelFileOutputLocation);
                        InternalLogMsg("Test result excel file is moved and renamed as: " + ExcelFileOutputLocation);
                        retVal = 0;
                    }
                    catch (Exception exx)
                    {
                        InternalLogMsg("Problem during moving the excel file! " + exx.Message, eLogMsgColor.Error);
                    }
                }
                else
                {
                    InternalLogMsg("Excel file could not be found in " + pars.ExcelFileLoc + ". Calibration FAILED.", eLogMsgColor.Error);
                }

                if (System.IO.File.Exists(pars.RheoDataFileLoc))
                {
                    // .xlsx is replaced before .xls so CALIB_123.xlsx becomes CALIB_123.rwd rather
                    // than CALIB_123.rwdx.
                    var rwdMovePath = (ExcelFileOutputLocation.Replace(".xlsx", ".rwd").Replace(".xls", ".rwd"));

                    try
                    {
                        // A missing or unmovable raw data file is only logged and never changes
                        // the returned value.
                        System.IO.File.Move(pars.RheoDataFileLoc, rwdMovePath);
                        InternalLogMsg("Test result RWD file is moved and renamed as: " + rwdMovePath);
                    }
                    catch (Exception exx)
                    {
                        InternalLogMsg("Problem during moving the RWD file! " + exx.Message, eLogMsgColor.Error);
                    }
                }
                else
                {
                    InternalLogMsg("RWD file could not be found in " + pars.RheoDataFileLoc + " . This means probably the job didnt run at all or the job was terminated.", eLogMsgColor.Warning);
                }
            }
            return retVal;
        }

        /// <returns>1 of error occures</returns>
        private int RunProcess(ProcessStartInfo startInfo)
        {
            // Returns the process exit code, or 1 when starting the process or reading its output
            // throws.
            int retVal = 1;
            try
            {
                using (Process exeProcess = Process.Start(startInfo))
                {
                    string line;
                    // Output is logged line by line to its end, including what is still buffered
                    // when the process exits.
                    while ((line = exeProcess.StandardOutput.ReadLine()) != null)
                    {
                        Console.WriteLine(line);
                        InternalLogMsg(line);
                    }
                    // Waiting only after stdout has been read to its end keeps the child from
                    // blocking on a full output pipe.
                    exeProcess.WaitForExit();
                    retVal = exeProcess.ExitCode;
                }
            }
            catch (Exception ex)
            {
                // The elevation case is recognised by matching the exception message text; any
                // other failure is logged with its message.
                if (ex.Message.Contains("The requested operation requires elevation"))
                {
                    InternalLogMsg("The requested operation requires elevated user rights. Please run the software as Administrator to be able to run the calibration job.", eLogMsgColor.Error);
                }
                else
                {
                    InternalLogMsg("Exception :" + ex.Message, eLogMsgColor.Error);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the export and groups its rows into pairs: with N distinct element numbers it
        /// builds N/2 pairs, pair i starting at element 2i-1. E.g. six elements give pairs starting
        /// at elements 1, 3 and 5; with an odd count the last element is unused. Pairs are appended
        /// to the list passed in, then logged and plotted.
        /// </summary>
        public int GetCalibDataFromExcel(string excelFileName, bool isAirDevice, ref List<DryCalibPair> listPairs, bool isCalibData = true)
        {
            int retVal = 1;
            List<DryCalibData> listData = new List<DryCalibData>();
            retVal = ReadExcelCalibData(excelFileName, ref listData);

            if (retVal == 0)
            {
                Int32 TotalEleCount = listData.Select(s => s.EleNo).Distinct().ToList().Count;
                for (int i = 1; i < ((TotalEleCount / 2) + 1); i++)
                {
                    // Each pair gets the whole row list plus its starting element number, the
                    // config and the bearing type.
                    var pair = new DryCalibPair(listData, (2 * i) - 1, pars, isAirDevice);

                    listPairs.Add(pair);

                    string res = "";
                    if (isAirDevice)
                    {
                        // For air devices the Analog and PWM headings go before pairs 1 and 3;
                        // they only label the log, while the split used for Km comes from
                        // AnalogPairCountInCalibJob.
                        if (i == 1)
                        {
                            res += "Analog Calibration Data" + Environment.NewLine;
                        }
                        else if (i == 3)
                        {
                            res += "PWM Calibration Data" + Environment.NewLine;
                        }
                    }
                    res += "Pair No: " + i.ToString() + ":" + Environment.NewLine;
                    InternalLogMsg(res);
                    PrintPairData(pair);
                }
                if (isCalibData)
                {
                    AddDataToChart(listPairs, "CALIB");
                }
                else
                {
                    AddDataToChart(listPairs, "TEST");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the first sheet of an .xls or .xlsx file through OleDb and returns 0 when at least
        /// one data row with a nonzero element number was found, 1 otherwise. listData is replaced
        /// by a new list, so earlier contents are dropped.
        /// </summary>
        public int ReadExcelCalibData(string fileName, ref List<DryCalibData> listData)
        {
            int retVal = 1;

            if (!File.Exists(fileName))
            {
                InternalLogMsg("Excel file does not exist:" + fileName);
                return retVal;
            }

            listData = new List<DryCalibData>();

            try
            {
                var sb = new OleDbConnectionStringBuilder();
                string strExtProp = string.Empty;
                sb.DataSource = fileName;
                // The extension match is case sensitive; any other extension leaves the provider
                // unset, the connection cannot open, and GetExcelSheetNames returns null. HDR=Yes
                // takes the first row as column names and IMEX=1 reads mixed columns as text.
                if (Path.GetExtension(fileName).Equals(".xls")) //for 97-03 Excel file
                {
                    sb.Provider = "Microsoft.Jet.OLEDB.4.0"; //Magic 97-03
                    strExtProp = "Excel 8.0;HDR=Yes;IMEX=1";
                }
                else if (Path.GetExtension(fileName).Equals(".xlsx")) //for 2007 Excel file
                {
                    sb.Provider = "Microsoft.ACE.OLEDB.12.0"; //Magic 2007
                    strExtProp = "Excel 12.0;HDR=Yes;IMEX=1";
                }
                sb.Add("Extended Properties", strExtProp);
                string[] sheetNames = GetExcelSheetNames(fileName, sb.ToString());
                if (sheetNames == null)
                {
                    InternalLogMsg("Sheet names null !", eLogMsgColor.Error);
                    return retVal;
                }
                // Only the first sheet name returned by the schema query is read.
                string strSql = @"select * from [" + sheetNames[0] + "]";

                DataTable tableData = GetDataTable(strSql, sb.ToString());

                if (tableData == null)
                {
                    InternalLogMsg("Data table is null !", eLogMsgColor.Error);
                }

                // Data rows are collected from the row whose first cell is "1-1" onward, while the
                // unit check below runs on every non-empty row, including those before it.
                bool isReadingData = false;

                for (int i = 0; i < tableData.Rows.Count; i++)
                {
                    var item = tableData.Rows[i];

                    if (item != null)
                    {
                        if (!item.ItemArray.All(s => s is DBNull))
                        {
                            if ((String)item[0] == "1-1")
                            {
                                isReadingData = true;
                            }
                            if (item[2] != DBNull.Value && item[3] != DBNull.Value)
                            {
                                // Header text in N·m or rad/s means the export is not in µNm and
                                // rpm, the units the log messages demand; reading stops and 1 is
                                // returned.
                                if ((String)item[2] == "M in N·m" || (String)item[3] == "Omega in rad/s")
                                {
                                    InternalLogMsg("Rheowin units are not OK.", eLogMsgColor.Error);
                                    InternalLogMsg("Torque unit in Rheowin must be set to µNm.", eLogMsgColor.Error);
                                    InternalLogMsg("Angular Velocity unit in Rheowin must be set to RPM.", eLogMsgColor.Error);
                                    InternalLogMsg("You can change the units of Rheowin as follows:", eLogMsgColor.Error);
                                    InternalLogMsg("1 - Open Job Manager", eLogMsgColor.Error);
                                    InternalLogMsg("2 - Menu at top --> Configuration --> Quantities Units", eLogMsgColor.Error);
                                    InternalLogMsg("3 - Find the Torque and Angular Velocity units and set them to µNm and RPM.", eLogMsgColor.Error);
                                    return retVal;
                                }
                            }

                            if (isReadingData)
                            {
                                DryCalibData dat = new DryCalibData(item);
                                // Rows whose parsed element number is 0 are dropped.
                                if (dat.EleNo != 0)
                                    listData.Add(dat);
                            }
                        }
                    }
                }
                if (listData.Count > 0)
                {
                    retVal = 0;
                }
                else
                {
                    InternalLogMsg("Excel file (" + fileName + ")read but no data points found !", eLogMsgColor.Error);
                }
            }
            catch (Exception ex)
            {
                string msg = "Problem during reading excel file " + fileName + Environment.NewLine;
                msg += "Details: " + ex.Message;
                InternalLogMsg(msg, eLogMsgColor.Error);
            }
            return retVal;
        }

        /// <summary>
        /// Runs the query and loads the whole result into a DataTable; the reader and connection
        /// are disposed when the method returns.
        /// </summary>
        private DataTable GetDataTable(String sql, String connectionString)
        {
            DataTable dtbl = new DataTable();

            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    using (OleDbDataReader dr = command.ExecuteReader())
                    {
                        dtbl.Load(dr);
                        return dtbl;
                    }
                }
            }
        }

        /// <summary>
        /// Returns every table name from the OleDb schema, which for an Excel file are the sheet
        /// names, or null when the schema is missing or anything throws; the connection is closed
        /// in every case.
        /// </summary>
        private static string[] GetExcelSheetNames(string excelFile, string connStr)
        {
            OleDbConnection objConn = null;
            DataTable dt = null;

            try
            {
                // Create connection object by using the preceding connection string.
                objConn = new OleDbConnection(connStr);
                // Open connection with the database.
                objConn.Open();
                // Get the data table containg the schema.
                dt = objConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

                if (dt == null)
                {
                    return null;
                }

                String[] excelSheets = new String[dt.Rows.Count];
                int i = 0;
                foreach (DataRow row in dt.Rows)
                {
                    excelSheets[i] = row["TABLE_NAME"].ToString();
                    i++;
                }
                return excelSheets;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
            finally
            {
                // Clean up.
                if (objConn != null)
                {
                    objConn.Close();
                    objConn.Dispose();
                }
                if (dt != null)
                {
                    dt.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks PWM friction factors A, B and C (device parameters 1 to 3) against the ball
        /// limits in tc7. Each check runs regardless of earlier results, so every out-of-range
        /// factor is logged; any false from CompareVal gives 1.
        /// </summary>
        private int CheckFriction_BALL()
        {
            int retVal = 0;
            if (!CompareVal(eNET.GetFrictionPar(1, cfg.DevType), cfg.tc7.FricBALL_PWMAfactMax, cfg.tc7.FricBALL_PWMAfactMin, "Friction A factor", prec, true))
            {
                retVal = 1;
            }

            if (!CompareVal(eNET.GetFrictionPar(2, cfg.DevType), cfg.tc7.FricBALL_PWMBfactMax, cfg.tc7.FricBALL_PWMBfactMin, "Friction B factor", prec, true))
            {
                retVal = 1;
            }

            if (!CompareVal(eNET.GetFrictionPar(3, cfg.DevType), cfg.tc7.FricBALL_PWMCfactMax, cfg.tc7.FricBALL_PWMCfactMin, "Friction C factor", prec, true))
            {
                retVal = 1;
            }

            return retVal;
        }

        /// <summary>
        /// Air variant of the friction check: the same three PWM factors against the air limits,
        /// plus analog factors A to C (parameters 4 to 6) only for MARS devices; any false from
        /// CompareVal gives 1.
        /// </summary>
        private int CheckFriction_AIR()
        {
            int retVal = 0;

            if (!CompareVal(eNET.GetFrictionPar(1, cfg.DevType), cfg.tc7.FricAIR_PWMAfactMax, cfg.tc7.FricAIR_PWMAfactMin, "Friction A factor PWM", prec, true))
            {
                retVal = 1;
            }

            if (!CompareVal(eNET.GetFrictionPar(2, cfg.DevType), cfg.tc7.FricAIR_PWMBfactMax, cfg.tc7.FricAIR_PWMBfactMin, "Friction B factor PWM", prec, true))
            {
                retVal = 1;
            }

            if (!CompareVal(eNET.GetFrictionPar(3, cfg.DevType), cfg.tc7.FricAIR_PWMCfactMax, cfg.tc7.FricAIR_PWMCfactMin, "Friction C factor PWM", prec, true))
            {
                retVal = 1;
            }

            if (cfg.DevType == LibENET.eDevType.MARS)
            {
                if (!CompareVal(eNET.GetFrictionPar(4, cfg.DevType), cfg.tc7.FricAnalogAfactMax, cfg.tc7.FricAnalogAfactMin, "Friction A factor Analog", prec, true))
                {
                    retVal = 1;
                }

                if (!CompareVal(eNET.GetFrictionPar(5, cfg.DevType), cfg.tc7.FricAnalogBfactMax, cfg.tc7.FricAnalogBfactMin, "Friction B factor Analog", prec, true))
                {
                    retVal = 1;
                }

                if (!CompareVal(eNET.GetFrictionPar(6, cfg.DevType), cfg.tc7.FricAnalogCfactMax, cfg.tc7.FricAnalogCfactMin, "Friction C factor Analog", prec, true))
                {
                    retVal = 1;
                }
            }

            return retVal;
        }
    }
}
