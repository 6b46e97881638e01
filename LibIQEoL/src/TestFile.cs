/*
 * Creates the folder tree and header text file for one test run and remembers the file in the
 * static FileName. Each create method chooses a base path from the TestConfig, builds
 * base\<device>_<serNo>\<typeStr>_<stamp>, creating any missing level, and stamps
 * cfg.TestStartTime with the current time. It then writes a header with the test name, software
 * info, file name, start time, serial number and machine, plus the user name in the CreateTestFile
 * overloads. AddHighVoltageTestInfo appends to whichever file was created last, so one of the
 * create methods must run first. FileName is static and shared by all callers.
 */
using System;
using System.IO;
using System.Windows;
using LibENET;

namespace Lib_IQ_EoL
{
    public static class TestFile
    {

        public const string TEST_NAME = "End Of Line Test";
        public const string TEST_NAME_VTIQ = "VTIQ End Of Line Test";

        /// <summary>
        /// Holds the full path of the file most recently created by any of the three create
        /// methods; it is empty until one of them runs.
        /// </summary>
        public static string FileName = "";//Test info file which saved to result folder.



        /// <summary>
        /// Creates Test File for Text results
        /// </summary>
        /// <param name="serNo">Device Serial No typically ElekBox serial No.</param>
        /// <param name="isAir">For detecting if this is air or ball system</param>
        /// <param name="testSW_Version">Software info tobe written in file</param>
        /// <returns>returns filename with full path</returns>
        public static string CreateTestFile(TestConfig cfg, string serNo, bool isAir, string testSW_Version, string typeStr)
        {

            string strTestName = TEST_NAME;

            // This overload takes air or ball from isAir, not from cfg.IsAirDevice, and uses the
            // path as given. An empty path is not replaced by a default here, and
            // Directory.CreateDirectory rejects it.
            string savePath = cfg.TestResultPath;
            if (cfg.DevType == eDevType.VTIQ)
            {
                savePath = cfg.TestResultPathVTIQ;
                strTestName = TEST_NAME_VTIQ;
            }



            string devTypeStr = "BALL";
            if (isAir == true)
                devTypeStr = "AIR";

            Console.WriteLine("Res Path:" + cfg.TestResultPath);

            //if the directory does not exist create it.
            if (!(System.IO.Directory.Exists(savePath)))
            {
                System.IO.Directory.CreateDirectory(savePath);
            }

            //create new sub dir if not exist

            //Device level directory
            string FolderName1 = Path.Combine(savePath, devTypeStr + "_" + serNo);

            if (!(System.IO.Directory.Exists(FolderName1)))
            {
                System.IO.Directory.CreateDirectory(FolderName1);
            }



            //Type level directory
            cfg.TestStartTime = DateTime.Now;
            // The stamp has one-second resolution: two runs for the same serial and type within
            // one second share a folder, and the WriteAllText below overwrites the first file. For
            // example, a start at 14:05:09 ends the stamp with _140509.
            var wsTestStartTime = cfg.TestStartTime.ToString("yyyyMMdd_HHmmss");

            string FolderName = Path.Combine(FolderName1, typeStr + "_" + wsTestStartTime);

            if (!(System.IO.Directory.Exists(FolderName)))
            {
                System.IO.Directory.CreateDirectory(FolderName);
            }



            {

                string fileName = typeStr + "_" + wsTestStartTime + ".txt"; ;
                string savefile = Path.Combine(FolderName, fileName);

                // WriteAllText creates or truncates the file, so it must come first; every later
                // line is appended to it.
                File.WriteAllText(savefile, strTestName + " for IQ Series" + Environment.NewLine);


                File.AppendAllText(savefile, "Test Software Info:" + testSW_Version + Environment.NewLine);


                File.AppendAllText(savefile, "Filename:" + fileName + Environment.NewLine);
                File.AppendAllText(savefile, "Test Started At:" + wsTestStartTime + Environment.NewLine);
                File.AppendAllText(savefile, "Device Serial No:" + cfg.SerialNo + Environment.NewLine);
                File.AppendAllText(savefile, "Rheowin Version:" + CalibPDFSheetData.ReadRheowinVersion() + Environment.NewLine); 

                File.AppendAllText(savefile, "Prüferaname:" + System.Environment.UserName + Environment.NewLine);
                File.AppendAllText(savefile, "Prüferrechner:" + System.Environment.MachineName + Environment.NewLine);
 
                // FileName is set only after the header is written, so a failure above leaves it
                // pointing at the previous file.
                FileName = savefile;

                

                return savefile;
            }

        }



        /// <summary>
        /// Appends info without a line break. FileName must already be set by a create method,
        /// because File.AppendAllText rejects an empty path.
        /// </summary>
        public static void AddHighVoltageTestInfo(string info)
        {
            File.AppendAllText(FileName, "HV TEST:" + info);
        }


        /// <summary>
        /// Creates Test File for Text results
        /// </summary>
        /// <param name="serNo">Device Serial No typically ElekBox serial No.</param>
        /// <param name="testSW_Version">Software info tobe written in file</param>
        /// <returns>returns filename with full path</returns>
        public static string CreateTestFile(TestConfig cfg, string serNo, string typeStr, string testSW_Version)
        {

        
            // VTIQ and TEMP_MODULE pick their own path. When the chosen path is empty, a folder
            // named typeStr under the application folder is used.
            string savePath = cfg.TestResultPath;
            if (cfg.DevType == eDevType.VTIQ)
            {
                savePath = cfg.TestResultPathVTIQ;
            }

            if (cfg.DevType == eDevType.PELTIER)
            {
                savePath = cfg.TestResultP_PELTIER;
            }

            // For example, an empty chosen path with typeStr EOL gives an EOL folder in the
            // application directory.
            if (savePath == "")
                savePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, typeStr);


            //if the directory does not exist create it.
            if (!(System.IO.Directory.Exists(savePath)))
            {
                System.IO.Directory.CreateDirectory(savePath);
            }

            //create new sub dir if not exist


            string devTypeStr = "BALL";
            // Air or ball comes from cfg.IsAirDevice here, and PELTIER overrides it, so a PELTIER
            // device with serial 42 goes into PELTIER_42.
            if (cfg.IsAirDevice == true)
                devTypeStr = "AIR";


            if (cfg.DevType == eDevType.PELTIER)
                devTypeStr = "PELTIER";


            //Device level directory
            string FolderName1 = Path.Combine(savePath, devTypeStr + "_" + serNo);

            if (!(System.IO.Directory.Exists(FolderName1)))
            {
                System.IO.Directory.CreateDirectory(FolderName1);
            }



            //Type level directory
            cfg.TestStartTime = DateTime.Now;
            var wsTestStartTime = cfg.TestStartTime.ToString("yyyyMMdd_HHmmss");

            string FolderName = Path.Combine(FolderName1, typeStr + "_" + wsTestStartTime);

            if (!(System.IO.Directory.Exists(FolderName)))
            {
                System.IO.Directory.CreateDirectory(FolderName);
            }



            {

                string fileName = typeStr + "_" + wsTestStartTime + ".txt"; ;
                string savefile = Path.Combine(FolderName, fileName);

                // The header's first line is typeStr rather than a fixed test name, and the tester
                // line holds the name of the user running the process.
                File.WriteAllText(savefile, typeStr + " for IQ Series" + Environment.NewLine);


                File.AppendAllText(savefile, "Test Software Info:" + testSW_Version + Environment.NewLine);


                File.AppendAllText(savefile, "Filename:" + fileName + Environment.NewLine);
                File.AppendAllText(savefile, "Test Started At:" + wsTestStartTime + Environment.NewLine);
                File.AppendAllText(savefile, "Device Serial No:" + cfg.SerialNo + Environment.NewLine);

        

                File.AppendAllText(savefile, "Tester Name :" + System.Environment.UserName + Environment.NewLine);
                File.AppendAllText(savefile, "Prüferrechner:" + System.Environment.MachineName + Environment.NewLine);

                FileName = savefile;

                return savefile;
            }

        }

        /// <summary>
        /// Unlike the other methods, an empty TestResultP_PELTIER is reported in a message box, and
        /// the method returns an empty string without creating anything or changing FileName.
        /// </summary>
        public static string CreatePeltierTestFile(TestConfig cfg, string serNo, string typeStr, string testSW_Version)
        {


            string savePath = cfg.TestResultP_PELTIER;
            if (cfg.TestResultP_PELTIER == "")
            {
                MessageBox.Show("Test results path can not be empty." + cfg.TestResultP_PELTIER);
                return "";
            }


            //if the directory does not exist create it.
            if (!(System.IO.Directory.Exists(savePath)))
            {
                System.IO.Directory.CreateDirectory(savePath);
            }

            //create new sub dir if not exist


            string devTypeStr = "";


            //Device level directory
            string FolderName1 = Path.Combine(savePath, devTypeStr + "_" + serNo);

            if (!(System.IO.Directory.Exists(FolderName1)))
            {
                System.IO.Directory.CreateDirectory(FolderName1);
            }



            //Type level directory
            cfg.TestStartTime = DateTime.Now;
            var wsTestStartTime = cfg.TestStartTime.ToString("yyyyMMdd_HHmmss");

            string FolderName = Path.Combine(FolderName1, typeStr + "_" + wsTestStartTime);

            if (!(System.IO.Directory.Exists(FolderName)))
            {
                System.IO.Directory.CreateDirectory(FolderName);
            }



            {

                string fileName = typeStr + "_" + wsTestStartTime + ".txt"; ;
                string savefile = Path.Combine(FolderName, fileName);

                // This header has no user name line, only the machine name.
                File.WriteAllText(savefile, "Peltier Test for IQ Series" + Environment.NewLine);


                File.AppendAllText(savefile, "Test Software Info:" + testSW_Version + Environment.NewLine);


                File.AppendAllText(savefile, "Filename:" + fileName + Environment.NewLine);
                File.AppendAllText(savefile, "Test Started At:" + wsTestStartTime + Environment.NewLine);
                File.AppendAllText(savefile, "Device Serial No:" + cfg.SerialNo + Environment.NewLine);

               

                File.AppendAllText(savefile, "Prüferrechner:" + System.Environment.MachineName + Environment.NewLine);

                FileName = savefile;

                return savefile;
            }

        }
    }
}
