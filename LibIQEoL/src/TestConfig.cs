/*
 * Holds the settings for one end-of-line test run: result and database paths, skip flags, one
 * parameter object per test case and a cancellation source that test code shares. Setting DevType
 * is the central step. It stores the type, copies that type's friction limits from tc7's
 * type-specific fields into its generic FricAIR_* fields, and loads the matching database field
 * list into DB_Result. DatabasePath, GetOilCalibPWMTol and PrintDatabaseConfig then read that
 * state, so DevType, and IsAirDevice (set by ReadConfigFile), should be assigned before they are
 * used. GetNewToken must run before token is handed out, because until then token is the default
 * value that can never be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
 
 
using LibENET;
using System.Threading;
using System.IO;
using Lib_IQ_EoL.Test_Cases;
using System.Security.AccessControl;

using System.Security.Principal;
 

namespace Lib_IQ_EoL
{
    public class TestConfig
    {
        /// <summary>
        /// Passed to TC_Base.InternalLogMsg with every database line printed; the constructor
        /// leaves it null when no box is given.
        /// </summary>
        public RichTextBox rtb;
        /// <summary>
        /// GetNewToken replaces this source, and the token field reflects a source only after that
        /// call; a token copied earlier keeps following its old source.
        /// </summary>
        public CancellationTokenSource tokenSource = new CancellationTokenSource();
        public CancellationToken token;

        /// <summary>
        /// Backing list for DB_Result; it stays null until DevType is set to MARS, VTIQ or PELTIER,
        /// or until DB_Result is assigned directly.
        /// </summary>
        List<DB_Par> db_Result;

        public bool IsAirDevice;
        public bool IsUpperModule;


        public string DatabaseVTIQPath;
        public string DatabaseMARSIQPath;
        public string DatabaseTempModulesPath;
        public string CalibToolsPath;


        public bool IsPrintEthernet;
        public DateTime TestStartTime;

    


        public bool IsSkipErdungTest;
        public bool IsSkipLiftTest;
        public bool IsSkipCalibToolTests;
        public bool IsSkipTempEffortTest;
        public bool IsSkipHubmagnetTest;
        /// <summary>
        /// Written only by SetDevType through the DevType setter; DatabasePath reads it directly.
        /// </summary>
        eDevType devType;
        public string SerialNo { get; set; } = "";
        /// <summary>
        /// Defaults to 1.0 and can only be changed from inside this assembly.
        /// </summary>
        public double MaxFnDiffAtErdungTest { get; internal set; } = 1.0;

        /// <summary>
        /// One parameter object per test case, created together with the config; SetDevType
        /// overwrites some of tc7's limits.
        /// </summary>
        public Lib_IQ_EoL.Test_Cases.TC1_Params tc1 = new Lib_IQ_EoL.Test_Cases.TC1_Params();
        public Test_Cases.TC2_Params tc2 = new Test_Cases.TC2_Params();
        public TC3_Params tc3 = new TC3_Params();
        public TC4_Params tc4 = new TC4_Params();
        public TC5_Params tc5 = new TC5_Params();
        public TC6_Params tc6 = new TC6_Params();
        public TC7_Params tc7 = new TC7_Params();
        public TC8_Params tc8 = new TC8_Params();
        public TC9_Params tc9 = new TC9_Params();
        public TC10_Params tc10 = new TC10_Params();
        public TC11_Params tc11 = new TC11_Params();
        public TC12_Params tc12 = new TC12_Params();
        public TC13_Params tc13 = new TC13_Params();
        public TC14_Params tc14 = new TC14_Params();
        public TC15_Params tc15 = new TC15_Params();
        public TC16_Params tc16 = new TC16_Params();
        public TC_Pelt_Params tcPelt = new TC_Pelt_Params();

        public string TestResultPath = "";
        public string TestResultPathVTIQ = "";

        public string TestResultP_PELTIER = "";



        public string MIQ_BALL_Teilenummer = "379-0800";
        public string MIQ_AIR_Teilenummer = "379-0700";
        public string VTIQ_BALL_Teilenummer = "262-0001";
        public string VTIQ_AIR_Teilenummer = "262-0100";
        public string VTIQ_LabStativ_AIR_Teilenummer = "262-0053";
        public string VTIQ_Druckmess_BALL_Teilenummer = "262-0052";
        public string VTIQ_Messkopf_LabStativ_Teilenummer = "262-0051";
        public string VTIQ_LabStativ_BALL_Teilenummer = "262-0050";
        public string VTIQ_LabStativ_With_GeteilteStange_Teilenummer = "603-1063";


        /// <summary>
        /// Defaults to true, so the oil tests are skipped unless code sets this to false.
        /// </summary>
        public bool IsSkipOilTests = true;


        /// <summary>
        /// Returned by GetOilCalibPWMTol: 50 for a VTIQ ball device, and 15 for VTIQ air and for
        /// MARS.
        /// </summary>
        float OilCalib_MaxPWMTrq_VTIQ_BALL = 50.0f;
        float OilCalib_MaxPWMTrq_VTIQ_AIR = 15.0f;
        float OilCalib_MaxPWMTrq_MIQ_AIR = 15.0f;

        public double WaitTimeOilCalib = 5;

        public int ADC_Error_Limit = 3;


        public TestConfig(RichTextBox r = null)
        {
            rtb = r;
        }


        /// <summary>
        /// Sets IsAirDevice from isAirConfig, assigns CalibToolsPath a fixed value and points
        /// TestResultPath at a RESULTS folder under the application directory, then returns 0 in
        /// every case. TestResultPathVTIQ and TestResultP_PELTIER keep their current values, which
        /// are empty by default.
        /// </summary>
        public int ReadConfigFile(bool isAirConfig = false)
        {


            IsAirDevice = isAirConfig;

          
             

            CalibToolsPath = @"P:\Quality\Datenbanken\PM Datenbank\pruefmitteldb.accdb";
          

            
            // For example, an application running from a folder App gives App\RESULTS;
            // TestFile.CreateTestFile creates that folder later if it is missing.
            TestResultPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RESULTS");
            return 0;

        }

       


        /// <summary>
        /// Parses a line of the form Name = value; and writes the value to ActualPar only when the
        /// line contains paramText and its first '=' is past position 0 and before its first ';'.
        /// Quotes become spaces and are trimmed away, so Name = "abc"; yields abc. Matching is by
        /// substring, so a paramText that is part of another name also matches that other line. A
        /// line that fails these checks leaves ActualPar as it was.
        /// </summary>
        private static void GetParamFromConfig(string line, string paramText, ref string ActualPar)
        {
            if (line.Contains(paramText))
            {
                int m = line.IndexOf('=');
                int n = line.IndexOf(';');

                if (m > 0 && n > 0 && n > m)
                {
                    String wsValue = line.Substring(m + 1, n - m - 1).Replace('"', ' ').Trim();

                    
                    ActualPar = wsValue;                    

                }
            }
        }

        /// <summary>
        /// Uses the same extraction as the string overload, then turns commas into dots and parses
        /// with the invariant culture, so Limit = 1,5; and Limit = 1.5; both give 1.5. An
        /// unparsable value leaves ActualPar unchanged and prints nothing.
        /// </summary>
        private static void GetParamFromConfig(string line, string paramText, ref double ActualPar)
        {
            if (line.Contains(paramText))
            {
                int m = line.IndexOf('=');
                int n = line.IndexOf(';');

                if (m > 0 && n > 0 && n > m)
                {
                    String wsValue = line.Substring(m + 1, n - m - 1).Replace('"', ' ').Trim();

                    double dVal = 0.0;
                    if (double.TryParse(wsValue.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dVal) == true)
                    {
                        ActualPar = dVal;

                        Console.WriteLine("Config Param Read: " + paramText + " : " + ActualPar.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same extraction; the value must be True or False, in any letter case.
        /// </summary>
        private static void GetParamFromConfig(string line, string paramText, ref bool ActualPar)
        {
            if (line.Contains(paramText))
            {
                int m = line.IndexOf('=');
                int n = line.IndexOf(';');

                if (m > 0 && n > 0 && n > m)
                {
                    String wsValue = line.Substring(m + 1, n - m - 1).Replace('"', ' ').Trim();


                    // TryParse writes ActualPar directly, so an unparsable value also sets it to
                    // false, besides printing the error.
                    if (bool.TryParse(wsValue, out ActualPar) == false)
                    {
                        Console.WriteLine("Error during parsing bool parameter:" + paramText + "  Line:" + line);
                    }
                }
            }
        }


        /// <summary>
        /// Uses the same extraction; int.TryParse uses the current culture and accepts no decimals,
        /// so 5; gives 5, while 5.0; leaves ActualPar unchanged.
        /// </summary>
        private static void GetParamFromConfig(string line, string paramText, ref int ActualPar)
        {
            if (line.Contains(paramText))
            {
                int m = line.IndexOf('=');
                int n = line.IndexOf(';');

                if (m > 0 && n > 0 && n > m)
                {
                    String wsValue = line.Substring(m + 1, n - m - 1).Replace('"', ' ').Trim();

                    int dVal = 0;
                    if (int.TryParse(wsValue, out dVal) == true)
                    {
                        ActualPar = dVal;
                    }
                }
            }
        }



        /// <summary>
        /// Returns true when savePath exists. Otherwise it shows an error box telling the user to
        /// edit Config.txt and ends the process with exit code 1, so a caller never actually
        /// receives false.
        /// </summary>
        private bool TestSavePath(string savePath)
        {
            string logMessage = "";
            bool retVal = false;
            logMessage = "TestResultPath read from config file:" + savePath;

                Console.WriteLine("TestResultPath read from config file:" + savePath);

            if (Directory.Exists(savePath) == true)
            {
                retVal = true;
            }
            else
            {
                logMessage = logMessage + Environment.NewLine + "Test folder from config file does not exist!";
                Console.WriteLine("Test folder from config file does not exist!");
            }

            if (retVal == false)
            {
                logMessage = logMessage + Environment.NewLine + "You have to change the path in the Config.txt file!";

                
                logMessage = logMessage + Environment.NewLine + "If you want to save the test files where the application is running, in the Config.txt make the following:";
                logMessage = logMessage + Environment.NewLine + "TestResultPath = \"\"";
 

                MessageBox.Show(logMessage, "Test Path Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(1);
            }

            return retVal;

        }


        /// <summary>
        /// Only UnauthorizedAccessException is turned into false; any other exception from
        /// DirectoryInfo or GetAccessControl reaches the caller.
        /// </summary>
        private static bool HasWriteAccessToFolder(string folderPath)
        {
            try
            {
                // Attempt to get a list of security permissions from the folder. 
                // This will raise an exception if the path is read only or do not have access to view the permissions. 
                new DirectoryInfo(folderPath).GetAccessControl();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }


        /// <summary>
        /// Call this before starting a cancellable run. A cancelled source cannot be reset, so a
        /// fresh source and token replace the old ones.
        /// </summary>
        internal void GetNewToken()
        {
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
        }
        internal void CancelToken()
        {
            // Cancels the current source only; a token taken before the last GetNewToken belongs
            // to the old source and is not affected.
            tokenSource.Cancel();
        }



        /// <summary>
        /// Prints the first entry of cfg.DB_Result, in list order, whose FieldName contains
        /// fieldName, as the padded name, " : " and the value. Names are padded to 26 characters,
        /// the length of "Seriennummer Elektronikbox", so the values line up; a 10-character name
        /// gets 16 spaces, and longer names are not cut. When nothing matches, nothing is printed.
        /// </summary>
        static void PrintDBValToLog(TestConfig cfg, string LogFile, string fieldName)
        {
            var DB_vals = cfg.DB_Result.Where(s => s.FieldName.Contains(fieldName)).ToList();
            int extraSpace = ("Seriennummer Elektronikbox").Length;

            string fieldNameFormat = "";
            fieldNameFormat = fieldName.PadRight(extraSpace, ' ');

            if (DB_vals.Count > 0)
            {
                TC_Base.InternalLogMsg(cfg.rtb, fieldNameFormat + " : " + DB_vals[0].Value, LogFile);
            }

        }
        /// <summary>
        /// Prints one line per DB_Result entry, so DB_Result must be non-null, which means DevType
        /// must be set first. Lookup is by substring, so if an earlier entry's name contains a
        /// later entry's name, the later line shows the earlier entry's value.
        /// </summary>
        public void PrintDatabaseConfig(string LogFile)
        {
            foreach (DB_Par par in DB_Result)
            {
                PrintDBValToLog(this, LogFile, par.FieldName);
            }
        }

        /// <summary>
        /// Picks the database path for the current devType; any other type yields an empty string.
        /// </summary>
        public string DatabasePath
        {
            get
            {
                if (devType == eDevType.VTIQ) return this.DatabaseVTIQPath;
                else if (devType == eDevType.PELTIER) return DatabaseTempModulesPath;
                else if (devType == eDevType.MARS) return this.DatabaseMARSIQPath;

                else return "";
            }
        }

        


        /// <summary>
        /// Gives plain access to db_Result; SetDevType replaces this list whenever DevType is
        /// assigned one of the three types that load a list.
        /// </summary>
        public List<DB_Par> DB_Result
        {
            get
            {
                return db_Result;
            }
            set
            {
                db_Result = value;
            }
        }

        public bool IsOnlyDryCalibTest;

        public string TypeNoPeltier { get; set; }



        public string PruferName { get; set; }


        public bool FN_Option { get; set; }



        /// <summary>
        /// Copies the chosen type's friction limits into tc7's generic FricAIR_* fields, so test
        /// code reading FricAIR_* gets the limits for this device. The copy is made once, here;
        /// later edits to the FricMARSIQ_* or FricVTIQ_* fields are not seen until DevType is set
        /// again. PELTIER changes only db_Result and keeps the previous tc7 limits, and any other
        /// type leaves both tc7 and db_Result as they were.
        /// </summary>
        void SetDevType(eDevType dType)
        {
            devType = dType;

            //Get Fric calib parameter limits depends on the device type

            if (dType == eDevType.MARS)
            {
                tc7.FricAIR_PWMAfactMax = tc7.FricMARSIQ_AIR_PWMAfactMax;
                tc7.FricAIR_PWMAfactMin = tc7.FricMARSIQ_AIR_PWMAfactMin;
                tc7.FricAIR_PWMBfactMax = tc7.FricMARSIQ_AIR_PWMBfactMax;
                tc7.FricAIR_PWMBfactMin = tc7.FricMARSIQ_AIR_PWMBfactMin;
                tc7.FricAIR_PWMCfactMax = tc7.FricMARSIQ_AIR_PWMCfactMax;
                tc7.FricAIR_PWMCfactMin = tc7.FricMARSIQ_AIR_PWMCfactMin;
          
                // Each assignment loads a new list and replaces the earlier one, including a list
                // set through DB_Result.
                db_Result = EoL_DB_Pars.Get_EoL_Pars_MARSIQ();
            }
            else if (dType == eDevType.VTIQ)
            {
                //load VTIQ Settings.

                tc7.FricAIR_PWMAfactMax = tc7.FricVTIQ_AIR_PWMAfactMax;
                tc7.FricAIR_PWMAfactMin = tc7.FricVTIQ_AIR_PWMAfactMin;
                tc7.FricAIR_PWMBfactMax = tc7.FricVTIQ_AIR_PWMBfactMax;
                tc7.FricAIR_PWMBfactMin = tc7.FricVTIQ_AIR_PWMBfactMin;
                tc7.FricAIR_PWMCfactMax = tc7.FricVTIQ_AIR_PWMCfactMax;
                tc7.FricAIR_PWMCfactMin = tc7.FricVTIQ_AIR_PWMCfactMin;


                db_Result = EoL_DB_Pars.Get_EoL_Pars_VTIQ();
            }
            else if (dType == eDevType.PELTIER)
            {
                db_Result = EoL_DB_Pars.Get_EoL_Pars_TempModule();
            }
        }

        /// <summary>
        /// MARS is checked first, so a MARS device gets the MIQ air value whether or not
        /// IsAirDevice is set. Every other type, PELTIER included, falls through to the air or ball
        /// choice. For example, VTIQ returns 50.0 when IsAirDevice is false and 15.0 when it is
        /// true.
        /// </summary>
        public float GetOilCalibPWMTol()
        {
            float retVal = 0.0f;

            if (DevType == eDevType.MARS)
                retVal = OilCalib_MaxPWMTrq_MIQ_AIR;
            else if (IsAirDevice == true)
                retVal = OilCalib_MaxPWMTrq_VTIQ_AIR;
            else
                retVal = OilCalib_MaxPWMTrq_VTIQ_BALL;

            return retVal;
        }


        public eDevType DevType
        {
            get
            {
                return devType;
            }

            // Assigning runs SetDevType, so setting the same type again still reloads DB_Result
            // and copies the tc7 limits again.
            set
            {
                SetDevType(value);
            }
        }
    }
}
