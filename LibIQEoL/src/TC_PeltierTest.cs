/*
 * Runs the end-of-line test for a Peltier temperature module and can later export a finished run
 * to the database. Start identifies the module from the device type string and the configured type
 * number, loads and logs the test parameters, then hands control to ReadTemperatures.
 * ReadTemperatures polls the device about every 100 ms, plots and logs each sample, and walks a
 * timed sequence of start, high and low temperature checks. The labels and column order written by
 * Start, AddHeaderLine and GetLogLine are the same text that ExtractDataFromFile searches and
 * indexes, so they must change together. AddPeltTestToDB reads such a log file and writes the
 * derived values under the device serial number.
 */
using LibENET;
using Lib_IQ_EoL.PDF_Ops;
using Lib_IQ_EoL.Test_Cases;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lib_IQ_EoL
{
    /// <summary>
    /// Test-Case for Peltier-Temperature Controller Functions
    /// </summary>
    public class TC_PeltierTest : TC_Base
    {
        /// <summary>
        /// Shared test configuration; Start resets and sets IsUpperModule on it, and both the run
        /// and the export read tcPelt, TypeNoPeltier and the cancellation source from it.
        /// </summary>
        TestConfig cfg;
        /// <summary>
        /// Graph control; ReadTemperatures addresses its five series by offset from SeriesCount, so
        /// the series added in Start must stay the last five and keep their order.
        /// </summary>
        UcGraph plot;
        /// <summary>
        /// When true, Start sends the lift to its null point before heating and sends it up again
        /// after temperature control stops.
        /// </summary>
        bool IsUsingLift;

        #region ConstructorAndMethods

        /// <summary>
        /// Only stores the collaborators; no device or plot calls happen until Start runs.
        /// </summary>
        public TC_PeltierTest(TestConfig config, RichTextBox log, ENET enet, string logFile, UcGraph ucPlotPelt)
        {
            eNET = enet;
            rtbLog = log;
            LogFile = logFile;
            testName = "Peltier";
            testNo = "TCx";
            plot = ucPlotPelt;
            cfg = config;
        }

        /// <summary>
        /// Returns 0 when skipped or passed, and 1 when the module is unidentified, the start
        /// setpoint or control cannot be set, or the timed checks do not pass.
        /// </summary>
        public async Task<int> Start(bool isSkip)
        {
            // if skip, do nothing
            if (isSkip) 
            {
                LogSkipMsg();
                return 0;
            }

            // Stays 0 until ReadTemperatures assigns it; every earlier failure returns 1 directly.
            int retVal = 0;
            StartTestLog();
            Console.Write(LogFile);


            #region PreparePlot

            // prepare plot
            plot.ClearGraph();
            // The left axis carries both temperatures and power in watts, while the right axis
            // carries the effort in percent.
            plot.ChangeAxisName(eAxis.Left, "Temperature (°C) (and Watt for Power)");
            plot.ChangeAxisName(eAxis.Bottom, "Time (sec)");
            plot.ChangeAxisName(eAxis.Right, "Heating /Cooling Effort (%)");
            plot.ShowLegend(true);

            // prepare device
            eNET.StopJob();
            // Short pauses give the device time to process each stop command before the next one
            // is sent.
            await Task.Delay(100);
            eNET.StopMotor(); // just in case
            await Task.Delay(1000);

            // Order matters: ReadTemperatures writes to SeriesCount()-5 through -1, so these five
            // map to T-Set, T, T HeatEx, Peltier Effort and Power in that order.
            plot.AddLineSeries("T-Set", eAxis.Left, OxyColors.Green);
            plot.AddLineSeries("T", eAxis.Left, OxyColors.Red);
            plot.AddLineSeries("T HeatEx", eAxis.Left, OxyColors.Blue);
            plot.AddLineSeries("Peltier Effort", eAxis.Right, OxyColors.Magenta);
            plot.AddLineSeries("Power (Watt)", eAxis.Left, OxyColors.Goldenrod);

            #endregion PreparePlot


            #region IdentifyDevice

            // Identify the device
            InternalLogMsg("Log File Location: " + LogFile);
            // This device type string is the only source for the module family digit parsed below.
            string rawType = eNET.GetTempDevType(); // This gives e.g. "TM-PE-P-V2", "TM-PE-C-V1.1", "TM-PE-C-V1.2" or "TM-PE-C-V1.3" or "TM-PE-C-RFP60"
            InternalLogMsg("Temperature Device Type : " + rawType);
            InternalLogMsg("TEST_MARSIQSN :" + eNET.GetDeviceSerNo());
            InternalLogMsg("TEST_MARSIQSN_FW :" + eNET.GetFWVersion(1));

            // Stays 0 if the tenth character of the type string is not a digit, which leaves
            // moduleType empty unless a type-number rule below sets it.
            int modType = 0;
            int.TryParse(
                rawType.Substring(9, 1), // this will give e.g. 1, 2, 5 or 6 based on type above.
                out modType);

            string moduleType = "";
            // Only 1, 2, 5 and 6 map to a family name here; any other digit leaves moduleType
            // empty at this point.
            switch (modType)
            {
                case 1:
                    moduleType = "TM-PE-P"; break;
                case 2:
                    moduleType = "TM-PE-C";
                    // This override applies only inside case 2; the same type number with another
                    // digit keeps that digit's name.
                    if (cfg.TypeNoPeltier == "006-1268")
                        moduleType = "TM-EL-C"; // this is also TM-PE-C with old firmware
                    break;
                case 5:
                    moduleType = "TM-PE-P-AIR"; break;
                case 6:
                    moduleType = "TM-PE-C-AIR"; break;
            }
            // Reset on every run so a previous upper-module run does not leak into this one; only
            // the TM-EL-H type numbers set it back to true.
            cfg.IsUpperModule = false;

            // These type-number checks run after the switch and replace its result, so a matching
            // type number wins over the device digit.
            if (cfg.TypeNoPeltier == "006-3048") // in cfg xml file
                moduleType = "TM-PE-C-UV";

            if (cfg.TypeNoPeltier == "006-4505")
                moduleType = "TM-PE-C48";

            if (cfg.TypeNoPeltier == "006-1189")
                moduleType = "TM-EL-P";

            if (cfg.TypeNoPeltier == "006-3427" || cfg.TypeNoPeltier == "006-2425")
            {
                // Upper modules make ReadTemperatures and GetLogLine use the ZH2/WT2 channels
                // instead of ZH1/WT1.
                moduleType = "TM-EL-H";
                cfg.IsUpperModule = true;
            }

            // Reached when neither the device digit nor a type number matched; nothing has been
            // heated yet, so returning here leaves the device idle.
            if (moduleType == "")
            {
                InternalLogMsg("Unidentified temperature module. Test cancelled.");
                return 1;
            }
            // These exact labels ("Module Type :" and "Module Type Number :") are searched by
            // ExtractDataFromFile, so their wording must not change.
            InternalLogMsg("Module Type :" + moduleType);
            InternalLogMsg("Module Type Number :" + cfg.TypeNoPeltier);
            InternalLogMsg("===========================");

            #endregion IdentifyDevice


            #region AssignParameters

            // assign parameters
            cfg.tcPelt.AssignParams(cfg.TypeNoPeltier);

            //update log
            InternalLogMsg("Test Configuration:");
            // Each label with its padded spacing, such as "T0   :", is a key for FindAndAssign
            // during export; "t0" and "T0" stay distinct because the search is case-sensitive.
            InternalLogMsg("T0   : " + cfg.tcPelt.PeltStartTemp.ToString("F1").PadLeft(4));
            InternalLogMsg("t0   : " + cfg.tcPelt.StartTempStabilizeTime.ToString("F1").PadLeft(4));
            InternalLogMsg("T1   : " + cfg.tcPelt.TargetHighTemp.ToString("F1").PadLeft(4));
            InternalLogMsg("T1CO : " + cfg.tcPelt.TargetHighCrossoverTemp.ToString("F1").PadLeft(4));
            InternalLogMsg("t1   : " + cfg.tcPelt.TargetHighCrossoverTime.ToString("F1").PadLeft(4));
            InternalLogMsg("T2   : " + cfg.tcPelt.TargetLowTemp.ToString("F1").PadLeft(4));
            InternalLogMsg("T2CO : " + cfg.tcPelt.TargetLowCrossoverTemp.ToString("F1").PadLeft(4));
            InternalLogMsg("t2   : " + cfg.tcPelt.TargetLowCrossoverTime.ToString("F1").PadLeft(4));
            // Three decimals are logged for these two limits, against one for the temperatures and
            // times.
            InternalLogMsg("PEL_MAX_STD : " + cfg.tcPelt.PEL_MAX_STD.ToString("F3").PadLeft(4));
            InternalLogMsg("PEL_MIN_STD : " + cfg.tcPelt.PEL_MIN_STD.ToString("F3").PadLeft(4));
            // The two logged limits are written to device parameters 26 and 25 before control
            // starts.
            eNET.SetDeviceParameter(26, cfg.tcPelt.PEL_MAX_STD);
            eNET.SetDeviceParameter(25, cfg.tcPelt.PEL_MIN_STD);
            if (IsUsingLift) // if a lift is in use, get the object to centre
            {
                InternalLogMsg("===========================");
                InternalLogMsg("First sending lift to null point");
                eNET.NullSearch();
            }

            // Brief pause after the parameter writes and the optional lift command before the
            // first setpoint is sent.
            await Task.Delay(100);
            
            #endregion AssignParameters


            #region StartTest

            // Start the test
            InternalLogMsg("===========================");
            InternalLogMsg("Starting Peltier Test...");
            // The header is logged just before the first data line, so the columns that
            // ExtractDataFromFile indexes follow this header order.
            AddHeaderLine(LogFile);
            // The start setpoint must be accepted before control is enabled; a refused command
            // ends the test with 1 before any sampling.
            if (!eNET.SetTemperature((float)cfg.tcPelt.PeltStartTemp))
            {
                InternalLogMsg("Error setting the initial temperature !");
                return 1;
            }
            if (!eNET.StartTemperatureControl())
            {
                InternalLogMsg("Error setting the initial temperature control !");
                return 1;
            }

            // Cancelling this token ends the sampling loop at its next check, which comes after at
            // most one wait interval.
            CancellationToken ct = cfg.tokenSource.Token;
            // The value 100 is the wait between samples in milliseconds, so one sample takes 100
            // ms plus the read and plot time.
            retVal = await ReadTemperatures(ct, 100); // read temperatures

            
            InternalLogMsg("Stopping temperature control !");
            // Runs for every outcome of ReadTemperatures, including cancellation and failed
            // checks.
            eNET.StopTemperatureControl();

            if (IsUsingLift)
            {
                InternalLogMsg("Sending lift up");
                eNET.SendLiftInit();
                await Task.Delay(100);
            }

            InternalLogMsg("End of Test File.");

            #endregion StartTest


            #region EndProcedure

            // prepare the plot
            plot.UpdateChart();
            // The image path is the log path with ".txt" replaced by ".png", so it lands next to
            // the log file.
            plot.SaveAsImage(LogFile.Replace(".txt", ".png"), 1000, 800, 128);

            // The passed window appears only when ReadTemperatures reached and passed the
            // low-temperature check.
            if (retVal == 0)
            {
                InternalLogMsg("Creating Test cerificate...");
                await Task.Delay(100);
                PassedWindow passWnd = new PassedWindow();
                await passWnd.ShowPassedWindow(); // show the passed/failed window
            }

            return retVal;

            #endregion EndProcedure
        }

        /// <summary>
        /// The function which reads the temp and plots at the same time. 
        /// Returns 0 if completed successfully, 1 if test failed.
        /// </summary>
        private async Task<int> ReadTemperatures(CancellationToken ct, int waitTime)
        {
            // Elapsed time is measured from loop entry, so every threshold in tcPelt is counted
            // from the first sample and not from Start.
            Stopwatch sw = new Stopwatch();
            sw.Start(); // this is the start of the test

            // Starts as failed; only a passing low-temperature check sets it to 0, so cancellation
            // or any break before that returns 1.
            int retVal = 1;
            // One flag per step ensures each check fires at most once per run.
            bool is_t0_reached = false;
            bool is_t1_reached = false;
            bool is_t2_reached = false;

            int nCntr = 0; // counter for points, starts with 0

            while (!ct.IsCancellationRequested) // while not aborted by user
            {
                // read the device
                TempDetailBinData dp = eNET.ReadTemperatureDetail();
                // Point numbers start at 0 and grow by one per read, even when plotting or checks
                // later throw for that sample.
                dp.PointNo = nCntr++; // assign the counter
                // Integer milliseconds divided by 1000.0 give fractional seconds, for example 1234
                // ms becomes 1.234 s.
                double seconds = sw.ElapsedMilliseconds / 1000.0; // get the elapsed time in seconds
                dp.DeltaTime = seconds;
                
                
                #region addToPlot
                // Any exception from plotting, logging or the checks below is logged and the loop
                // continues with the next sample after the usual delay.
                try
                {
                    if (cfg.IsUpperModule)
                    {
                        // Upper modules skip the HeatEx series at offset -3, and their setpoint is
                        // plotted 10 degrees lower than the value read.
                        plot.AddData(plot.SeriesCount() - 5, seconds, dp.ZH2.fTsoll - 10f);
                        plot.AddData(plot.SeriesCount() - 4, seconds, dp.ZH2.fTemp);
                        // u0 is multiplied by 100 to match the right axis, which is labelled in
                        // percent.
                        plot.AddData(plot.SeriesCount() - 2, seconds, dp.ZH2.u0 * 100.0);
                        plot.AddData(plot.SeriesCount() - 1, seconds, dp.ZH2.fPower);
                    }
                    else
                    {
                        plot.AddData(plot.SeriesCount() - 5, seconds, dp.ZH1.fTsoll);
                        plot.AddData(plot.SeriesCount() - 4, seconds, dp.ZH1.fTemp);
                        plot.AddData(plot.SeriesCount() - 3, seconds, dp.WT1.fTemp); // HeatEx data
                        plot.AddData(plot.SeriesCount() - 2, seconds, dp.ZH1.u0 * 100.0);
                        plot.AddData(plot.SeriesCount() - 1, seconds, dp.ZH1.fPower);
                    }
                    
                    // write the log line
                    InternalLogMsg(GetLogLine(dp, cfg));
                    plot.UpdateChart();
                    #endregion addToPlot


                    #region CheckTemperatures
                    // step 1 : Check if it is the time of first temperature check.
                    if (seconds > cfg.tcPelt.StartTempStabilizeTime && !is_t0_reached)
                    {
                        // The flag is set before the check, so a failed stabilization is not
                        // evaluated a second time.
                        is_t0_reached = true; // 1st temperature reached.
                        InternalLogMsg("Temperature stabilization time reached.");
                        // The window is exclusive at ±2 degrees and always reads ZH1: with T0 =
                        // 20, a reading of 18.5 passes and 22.0 fails.
                        if (dp.ZH1.fTemp < (cfg.tcPelt.PeltStartTemp + 2) && dp.ZH1.fTemp > (cfg.tcPelt.PeltStartTemp - 2))
                            InternalLogMsg("Current Temperature is " + dp.ZH1.fTemp.ToString("F2") + " is OK. Continuing.");
                        else if (cfg.TypeNoPeltier == "006-1189" || cfg.IsUpperModule) // in TM-EL-H this is a problem, but IQ-EOL should still continue and finish test
                            InternalLogMsg("Temperature stabilization was not OK, but thats normal with TM-EL-H.");
                        else
                        {
                            InternalLogMsg("ERROR : Temperature stabilization failed !", eLogMsgColor.Error);
                            // Leaves the loop with retVal still 1; Start then stops temperature
                            // control.
                            break;
                        }

                        // Then move on to second target
                        if (!eNET.SetTemperature((float)cfg.tcPelt.TargetHighTemp))
                        {
                            InternalLogMsg("Error setting the T1 temperature !");
                        }
                    }

                    // step 2 : Check if it is the time of first high target.
                    else if (seconds > cfg.tcPelt.TargetHighCrossoverTime && !is_t1_reached)
                    {
                        // Set before the check, so even a failing sample cannot make this step run
                        // again.
                        is_t1_reached = true; // first target reached
                        InternalLogMsg("High Temperature target time is reached.");

                        // step 2.1 : check for high point target ("crossover temp")
                        if (cfg.IsUpperModule)
                        {
                            // Passing needs a strict exceedance, so a reading equal to
                            // TargetHighCrossoverTemp fails.
                            if (dp.ZH2.fTemp > cfg.tcPelt.TargetHighCrossoverTemp)
                                InternalLogMsg("Current Temperature is " + dp.ZH2.fTemp.ToString("F2") + " is OK. Continuing.");
                            else
                            {
                                InternalLogMsg("ERROR : Heating Test failed ! Target Crossover Temp is : " + cfg.tcPelt.TargetHighCrossoverTemp.ToString(), eLogMsgColor.Error);
                                // Heating failures stop control here as well, before Start stops
                                // it again after the loop.
                                eNET.StopTemperatureControl();
                                break;
                            }
                        }
                        else
                        {
                            if (dp.ZH1.fTemp > cfg.tcPelt.TargetHighCrossoverTemp)
                                InternalLogMsg("Current Temperature is " + dp.ZH1.fTemp.ToString("F2") + " is OK. Continuing.");
                            else
                            {
                                InternalLogMsg("ERROR : Heating Test failed !", eLogMsgColor.Error);
                                eNET.StopTemperatureControl();
                                break;
                            }
                        }
                        

                        // step 2.2 : then move on to the next target
                        if (!eNET.SetTemperature((float)cfg.tcPelt.TargetLowTemp))
                        {
                            InternalLogMsg("Error setting the T2 temperature !");
                        }
                    }

                    // step 3 : Check if it is the time for second low target.
                    else if (seconds > cfg.tcPelt.TargetLowCrossoverTime && !is_t2_reached)
                    {
                        // Last timed check; its outcome decides the return value of the whole run.
                        is_t2_reached = true; // set last target reached
                        InternalLogMsg("Low Temperature target time is reached.");

                        if (cfg.IsUpperModule)
                        {
                            // Passing needs a reading strictly below TargetLowCrossoverTemp; an
                            // equal reading fails.
                            if (dp.ZH2.fTemp < cfg.tcPelt.TargetLowCrossoverTemp)
                            {
                                InternalLogMsg("Current Temperature is " + dp.ZH2.fTemp.ToString("F2") + " is OK. Continuing.");
                                // Sampling continues after a pass until the time limit below ends
                                // the loop.
                                retVal = 0; // set this for OK/NOK window to show
                            }
                            else
                            {
                                InternalLogMsg("ERROR : Cooling Test failed !", eLogMsgColor.Error);
                                break;
                            }
                        }
                        else
                        {
                            if (dp.ZH1.fTemp < cfg.tcPelt.TargetLowCrossoverTemp)
                            {
                                InternalLogMsg("Current Temperature is " + dp.ZH1.fTemp.ToString("F2") + " is OK. Continuing.");
                                retVal = 0; // set this for OK/NOK window to show
                            }
                            else
                            {
                                InternalLogMsg("ERROR : Cooling Test failed !", eLogMsgColor.Error);
                                break;
                            }
                        }
                    }

                    else if (is_t2_reached && seconds > 650.0) // test will automatically finish itself after this time limit
                    {
                        InternalLogMsg("Test finished.");
                        // The return value of this setpoint command is not checked before leaving
                        // the loop.
                        eNET.SetTemperature(20.0f); // assign heating media to room temperature just in case
                        break; // while is cancelled by this
                    }
                    #endregion CheckTemperatures
                }
                catch (Exception ex)
                {
                    InternalLogMsg("Exception during adding to the chart: " + ex.ToString(), eLogMsgColor.Error);
                }

                // Runs on every iteration, including after a caught exception.
                await Task.Delay(waitTime);
            }
            return retVal;
        }

        #endregion ConstructorAndMethods


        #region LoggingMethods

        /// <summary>
        /// Shared column width for the header and for the first data column, so both line up in the
        /// log file.
        /// </summary>
        static int PadCnt = 14; // padding count

        /// <summary>
        /// Writes the column names through the same logging path as the data lines, which puts the
        /// header into the log file ahead of the samples.
        /// </summary>
        private void AddHeaderLine(string fName) // this string is written to the exported Peltier Test Measurement .txt file
        {
            string header = "";
            header += ("Point No;").PadLeft(PadCnt);
            header += ("Time (s);").PadLeft(PadCnt);
            // The width of this column comes from the length of a sample timestamp text plus two,
            // not from PadCnt.
            header += ("Time-Abs;").PadLeft("2022-12-07_14:39:50_89".Length + 2);
            header += ("T-Target;").PadLeft(PadCnt);
            header += ("T;").PadLeft(PadCnt);
            header += ("T-HeatEx;").PadLeft(PadCnt);
            header += ("Current(A);").PadLeft(PadCnt);
            header += ("Res(Ohm);").PadLeft(PadCnt);
            header += ("Power Watt;").PadLeft(PadCnt);
            header += ("Heating Eff;").PadLeft(PadCnt);
            header += ("Cooling Eff;").PadLeft(PadCnt);
            header += ("T Grad.;").PadLeft(PadCnt);
            header += ("HEX Grad.;").PadLeft(PadCnt);
            header += ("ADC Ref V;").PadLeft(PadCnt);
            header += ("Cool. Media;").PadLeft(PadCnt);
            InternalLogMsg(header);
        }

        /// <summary>
        /// Gets the line of a datapoint. No endl character included.
        /// </summary>
        private static string GetLogLine(TempDetailBinData dp, TestConfig cfg)
        {
            StringBuilder sb = new StringBuilder();
            // The point number column is padded to PadCnt so it lines up under the header.
            sb.Append((dp.PointNo.ToString() + ";").PadLeft(PadCnt));
            sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.DeltaTime, "F1").PadLeft(PadCnt));
            // Two-digit fractional seconds in the timestamp; the pad width is taken from the
            // length of the format string itself.
            string absTime = dp.timestamp.ToString("yyyy-MM-dd_HH:mm:ss_ff") + ";";
            sb.Append(absTime.PadLeft("yyyy-MM-dd_HH:mm:ss_ff;".Length + 1));
            // Selects the channel set the same way ReadTemperatures does, so the logged values
            // match what was plotted.
            if (cfg.IsUpperModule)
            {
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH2.fTsoll, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH2.fTemp, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.WT2.fTemp, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH2.fI, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH2.fMeasRes, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH2.fPower, "F2"));
                // Effort values are multiplied by 100, the same scaling as the plotted effort
                // series.
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH2.u0 * 100, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH2.f0 * 100, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH2.fTempGradient, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.WT2.fTempGrad, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH2.fADC_Ref, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH2.nKuehlmed, "F2"));
            }
            else
            {
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH1.fTsoll, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH1.fTemp, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.WT1.fTemp, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH1.fI, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH1.fMeasRes, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH1.fPower, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH1.u0 * 100, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH1.f0 * 100, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH1.fTempGradient, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.WT1.fTempGrad, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH1.fADC_Ref, "F2"));
                sb.Append(TCx_HubmagnetWithGeo.DoubleToStr(dp.ZH1.nKuehlmed, "F2"));
            }
            return sb.ToString();
        }

        #endregion LoggingMethods


        #region Export2DB

        /// <summary>
        /// Converts the saved .txt output file for one TCx 
        /// </summary>
        private PeltierTestExcData ExtractDataFromFile(string fName)
        {
            // The whole file is read at once; the data lines and the labelled parameter lines are
            // picked out of the same array.
            string[] lines = File.ReadAllLines(fName);
            var retVal = new PeltierTestExcData();
            for (int i = 0; i < lines.Length; i++)
            {
                var items = lines[i].Split(';');
                // Only lines with more than six fields can be data rows, because the resistance is
                // read from field 7.
                if (items.Length > 6)
                {
                    try
                    {
                        // Field indices follow the header order: 1 time, 3 target temperature, 4
                        // temperature and 7 resistance.
                        double time = CSV_Data.ParseDouble(items[1]);
                        // Points at time 0 or earlier are dropped; a header line fails to parse
                        // and is skipped through the catch below.
                        if (time > 0.0)
                        {
                            PeltTestDataPoint point = new PeltTestDataPoint();
                            point.time = time;
                            point.T = CSV_Data.ParseDouble(items[4]);
                            point.Tset = CSV_Data.ParseDouble(items[3]);
                            point.R = CSV_Data.ParseDouble(items[7]);
                            retVal.listDataSet.Add(point);
                        }
                    }
                    catch (Exception ex) { Console.WriteLine(ex.Message); }
                }
            }

            // get Begin time
            string timeStr = FindLine(lines, "Test Started At:");
            if (timeStr != null)
            {
                string dateFormat = "yyyyMMdd_HHmmss";
                DateTime time = DateTime.ParseExact(timeStr, dateFormat, CultureInfo.InvariantCulture);
                // Stored as text in day-month-year order for the database date field.
                retVal.DateTime = time.ToString("dd.MM.yyyy - HH:mm:ss");
            }
            
            // tester name
            string tester = FindLine(lines, "Tester Name :");
            if (tester != null)
            {
                retVal.TesterName = tester;
            }

            // get module name
            string modName = FindLine(lines, "Module Type :");
            if (modName != null)
            {
                retVal.ModuleType = modName;
            }

            // get module no
            string modNo = FindLine(lines, "Module Type Number :");
            if (modNo != null)
            {
                retVal.ModuleTypeNo = modNo;
            }

            // get serial no
            string serNo = FindLine(lines, "Device Serial No:"); 
            if (serNo != null)
            {
                retVal.SN = serNo;
            }

            // get version no
            string testVersion = FindLine(lines, "Test Software Info:IQ End Of Line Test -- Version ");
            if (testVersion != null)
            {
                // Keeps only the first eight characters after the version prefix.
                retVal.TestVersion = testVersion.Substring(0, 8); // get only the TCx version number
            }

            // Fields whose label is not found keep their default value, because FindAndAssign
            // changes nothing when FindLine returns null.
            FindAndAssign(lines, "T0   :", ref retVal.T0);
            FindAndAssign(lines, "t0   :", ref retVal.t0);
            FindAndAssign(lines, "T1   :", ref retVal.T1);
            FindAndAssign(lines, "T1CO :", ref retVal.T1CO);
            FindAndAssign(lines, "t1   :", ref retVal.t1);
            FindAndAssign(lines, "T2   :", ref retVal.T2);
            FindAndAssign(lines, "T2CO :", ref retVal.T2CO);
            FindAndAssign(lines, "t2   :", ref retVal.t2);


            FindAndAssign(lines, "PEL_MAX_STD :", ref retVal.PEL_MAX_STD);
            FindAndAssign(lines, "PEL_MIN_STD :", ref retVal.PEL_MIN_STD);
            // These two labels are the ones Start logs with the device serial number and firmware
            // version.
            FindAndAssign(lines, "TEST_MARSIQSN :", ref retVal.MARSIQSN);
            FindAndAssign(lines, "TEST_MARSIQSN_FW :", ref retVal.MARSIQSN_FW_VERS);

            return retVal;
        }

        /// <summary>
        /// Find the line and assign a double to desired location.
        /// </summary>
        private void FindAndAssign(string[] lines, string keywword, ref double valToAssign)
        {
            // Only the first matching line counts, so a label that appears twice in the file
            // yields its first value.
            var foundText = FindLine(lines, keywword);
            if (foundText != null)
            {
                // Conversion is done by TC_Base.ParseString on the text left after removing the
                // label.
                valToAssign = TC_Base.ParseString(foundText);
            }
        }

        /// <summary>
        /// Find the line and assign a string to desired location.
        /// </summary>
        private void FindAndAssign(string[] lines, string keywword, ref string valToAssign)
        {
            // Same lookup as the numeric overload, but the found text is stored unchanged.
            var foundText = FindLine(lines, keywword);
            if (foundText != null)
            {
                valToAssign = foundText;
            }
        }

        /// <summary>
        /// Exports a given text file to database
        /// </summary>
        public bool AddPeltTestToDB(string fName) // called from UcPeltierTest
        {
            // A missing file stops the export before any database access.
            if (!File.Exists(fName))
            {
                InternalLogMsg("File does not exist:" + fName);
                return false;
            }

            // All values written below come from the parsed file, not from the current
            // configuration's test parameters.
            var excData = ExtractDataFromFile(fName); // get the info from 

            InternalLogMsg("Writing the test results to the database...");
            // The device type is set on the shared config before the lookup, so the database calls
            // below act on the Peltier records.
            cfg.DevType = LibENET.eDevType.PELTIER;
            // A serial number not yet in the database gets a new row first, so the field writes
            // below have a row to update.
            if (!InterfaceDB.GetDataWithSerialNo(cfg, excData.SN)) // if the SN is not in the database yet
            {
                if (!InterfaceDB.AddRow(cfg, excData.SN))
                {
                    // The message box blocks until it is dismissed, and the export then ends
                    // without writing any fields.
                    MessageBox.Show("Could not add the new SN to the Database.", "ERROR");
                    InternalLogMsg("Could not add the new SN to the Database", eLogMsgColor.Error);
                    return false;
                }
            }
            
            // following will find the corresponding field name that matches the property and writes this value to database
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "Prüfer", excData.TesterName);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "Bezeichnung", excData.ModuleType);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "Teilenummer", excData.ModuleTypeNo);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "Test Version", excData.TestVersion);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "Testdatum", excData.DateTime);

            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "t_0", excData.t0);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "t_1", excData.t1);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "t_2", excData.t2);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "T0", excData.T0);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "T1", excData.T1);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "T2", excData.T2);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "T1CO", excData.T1CO);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "T2CO", excData.T2CO);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "PEL_MAX_STD", excData.PEL_MAX_STD);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "PEL_MIN_STD", excData.PEL_MIN_STD);

            // find and write t1CO and t2CO
            var t1COlst = excData.listDataSet.Where(s => s.T > excData.T1CO);
            if (t1COlst.Any())
                excData.t1CO_Res = t1COlst.First().time;
            // Likewise the earliest time at which the temperature dropped below T2CO; without such
            // a point the result keeps its default value.
            var t2COlst = excData.listDataSet.Where(s => s.T < excData.T2CO);
            if (t2COlst.Any())
                excData.t2CO_Res = t2COlst.First().time;

            // find the average of last 5 seconds (before t0 ends)
            var tail = excData.listDataSet.Where(s => s.time < excData.t0 && s.time > excData.t0 - 5).ToList();
            if (tail.Any())
                excData.R_20deg = Math.Round(tail.Average(s => s.R), 3); // take 3 digits

            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "t1CO_Res", excData.t1CO_Res);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "t2CO_Res", excData.t2CO_Res);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "R_20deg", excData.R_20deg);

            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "Test MARSIQ SN", excData.MARSIQSN);
            InterfaceDB.WriteFieldBySerNo(cfg, excData.SN, "Test Firmware V1", excData.MARSIQSN_FW_VERS);

            InternalLogMsg("Writing to database is completed successfully.");
            // The return values of the field writes are not inspected, so true means the row
            // existed or was created and every write was issued.
            return true; // all OK
        }

        /// <summary>
        /// Find a line containing specific string and get the rest of the line.
        /// </summary>
        private string FindLine(string[] lines, string searchStr)
        {
            // Returns the first line that contains the label anywhere in it, not only at the
            // start.
            string retVal = lines.Where(s => s.Contains(searchStr)).FirstOrDefault();
            if (retVal != null)
            {
                // Replace removes every copy of the label from the line and Trim strips the
                // surrounding spaces, leaving only the value text.
                retVal = retVal.Replace(searchStr, "").Trim();
            }
            return retVal;
        }

        #endregion Export2DB

    }
}
