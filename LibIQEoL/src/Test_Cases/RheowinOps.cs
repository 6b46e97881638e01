/*
 * Wraps the RheoWin command-line runner and the files it leaves behind. ReadRheowinVersion reads
 * the installed version from the registry. RunJob checks that the job file and jobrun.exe exist,
 * then starts jobrun.exe with the job file as its only argument. RunProcess streams the process
 * output into the log and returns the exit code. After a job, MoveJobResult moves the text result,
 * then MoveJobResultRWD moves the data file, from the fixed RheoWin data folder into a result
 * folder, both named after the job file. MeasRheoData is a separate plain holder for one set of
 * rheometer readings.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Controls;

namespace Lib_IQ_EoL.Test_Cases
{
    public static class Rheowin_Ops
    {
        /// <summary>
        /// Static but not const, so the runner path can be reassigned at run time. RunJob checks it
        /// with File.Exists before every start.
        /// </summary>
        public static string RheowinExeLoc = @"C:\Program Files (x86)\Thermo\RheoWin\jobrun.exe";
        /// <summary>
        /// Folder where finished jobs are expected to leave their .txt and .rwd files. Both move
        /// methods build their source paths from it.
        /// </summary>
        public const string RheowinSaveLoc = @"C:\Users\Public\Documents\Thermo\RheoWin\DATA";




        /// <summary>
        /// Joins CurrentVersion and Build Number from the RheoWin key under HKEY_USERS\.DEFAULT
        /// with no separator, so values A and B give AB. A missing key or missing values leave the
        /// empty string, and a value that is not a string contributes nothing. Any registry
        /// exception is printed to the console and the partial result is returned.
        /// </summary>
        public static string ReadRheowinVersion()
        {
            string version = "";

            try {
                using (RegistryKey key = Registry.Users.OpenSubKey(@".DEFAULT\Software\Thermo\RheoWin"))
                {
                    if (key != null)
                    {
                        Object o = key.GetValue("CurrentVersion");
                        if (o != null)
                        {
                            version = o as string;
                        }
                        o = key.GetValue("Build Number");
                        if (o != null)
                        {
                            version += o as string; 
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
                return version;
        }

        /// <summary>
        /// Returns 1 without starting anything if the job file or jobrun.exe is missing, otherwise
        /// the exit code of jobrun.exe (0 when the job ran fine).
        /// </summary>
        public static int RunJob(string jobFile, string FileOutputLocation, System.Windows.Controls.RichTextBox rtb, string LogFile)
        {           

            if(!File.Exists (jobFile))
            {
                TC_Base.InternalLogMsg(rtb, "Job file (" + jobFile + ") could not be found !", LogFile, eLogMsgColor.Error);
                return 1;
            }
            if (!File.Exists(RheowinExeLoc))
            {
                TC_Base.InternalLogMsg(rtb, "Rheowin jobrun.exe in (" + RheowinExeLoc + ") could not be found !", LogFile, eLogMsgColor.Error);
                return 1;
            }



            TC_Base.InternalLogMsg(rtb, "Running Rheowin Job: " + jobFile, LogFile);
            
            // Output is redirected so RunProcess can copy each line of jobrun.exe's console output
            // into the log. UseShellExecute must be false for redirection to be allowed.
            ProcessStartInfo shellCommand = new ProcessStartInfo
            {
                CreateNoWindow = false,
                UseShellExecute = false,
                FileName = RheowinExeLoc,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true
            };

            string strResultPath = "";
            int retVal = 1;

            // The quotes keep a job file path that contains spaces as one argument.
            shellCommand.Arguments = "\"" + jobFile + "\"";
            retVal = RunProcess(shellCommand, rtb, LogFile);
            // A non-zero code is only logged here and is still returned to the caller. A code of 1
            // also covers a failed start.
            if (retVal != 0)
            {
                TC_Base.InternalLogMsg(rtb, "Rheowin Job (" + jobFile + ") ended with code " + retVal + " !", LogFile, eLogMsgColor.Error);
            }
            if (strResultPath != "")
            {
                if (File.Exists(strResultPath))
                {
                    try
                    {
                        File.Move(strResultPath, FileOutputLocation);
                        TC_Base.InternalLogMsg(rtb, "Test result excel file is moved and renamed as: " + FileOutputLocation, LogFile);
                        retVal = 0;
                    }
                    catch (Exception e)
                    {
                        TC_Base.InternalLogMsg(rtb, "Problem during moving the job output files! " + e.Message, LogFile, eLogMsgColor.Error);
                    }
                }
                else
                {
                    TC_Base.InternalLogMsg(rtb, "Job output files could not be found in" + strResultPath + ". Test FAILED.", LogFile, eLogMsgColor.Error);
                }
            }

            return retVal;
        }
        /// <summary>
        /// Moves the .rwd file from RheowinSaveLoc into resultFolder, taking the name from the job
        /// file with every .rwj replaced, e.g. Test1.rwj gives Test1.rwd. Copying with overwrite
        /// and then deleting lets an older file of the same name be replaced. Any exception in
        /// either step is printed to the console and returns 1, which can leave the copy made while
        /// the source still exists.
        /// </summary>
        internal static int MoveJobResultRWD (string jobFile, string resultFolder)
        {
            int retVal = 0;
            FileInfo originalFileInfo = new FileInfo(jobFile);
            string originalFile = Path.Combine(RheowinSaveLoc, originalFileInfo.Name.Replace(".rwj", ".rwd"));
            string destinationFile = Path.Combine(resultFolder, originalFileInfo.Name.Replace(".rwj", ".rwd"));
            try
            {
                File.Copy(originalFile, destinationFile, true);
                File.Delete(originalFile);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Can not move file: " + originalFile + " to " + destinationFile + ". Exception:" + e.Message);
                retVal = 1;
            }
            return retVal;
        }

        /// <summary>
        /// Reads standard output line by line until the stream ends, logging each line, and only
        /// then waits for exit, so the process cannot stall on a full output pipe. Any exception,
        /// for example from starting the process, is logged with a hint about administrator rights
        /// and returns 1.
        /// </summary>
        static int RunProcess(ProcessStartInfo startInfo, System.Windows.Controls.RichTextBox rtb, string LogFile)
        {
            int retVal = 1;
            try
            {
                using (Process shell = Process.Start(startInfo))
                {
                    string strOut;
                    while ((strOut = shell.StandardOutput.ReadLine()) != null)
                    {
                        System.Console.WriteLine(strOut);
                        TC_Base.InternalLogMsg(rtb, strOut, LogFile);

                    }
                    shell.WaitForExit();
                    retVal = shell.ExitCode;
                }
            }catch(Exception exc)
            {
                TC_Base.InternalLogMsg(rtb, "Exception :" + exc.Message, LogFile, eLogMsgColor.Error);
                TC_Base.InternalLogMsg(rtb, "Please try to run the program in Administrator mode.", LogFile, eLogMsgColor.Error);
                return retVal ;
            }
            return retVal;
        }

        /// <summary>
        /// Moves the text result first: Test1.rwj gives source Test1.txt in RheowinSaveLoc and
        /// destination Test1_Rheowin.txt in ResultFolder. The .rwd file is moved only if that
        /// succeeded, so 0 means both moves worked. destination is set to the text file path even
        /// on failure, so callers must check the return value before using it.
        /// </summary>
        public static int MoveJobResult(string jobFile, string ResultFolder, System.Windows.Controls.RichTextBox rtbLog, string LogFile, out string destination)
        {
            int retVal = 0;
            FileInfo originalFileInfo = new FileInfo(jobFile);
            string originalFile = Path.Combine(RheowinSaveLoc, originalFileInfo.Name.Replace(".rwj", ".txt"));
            string destinationFile = Path.Combine(ResultFolder, originalFileInfo.Name.Replace(".rwj", "_Rheowin.txt"));
            try
            {
                File.Copy(originalFile, destinationFile , true);
                File.Delete(originalFile);
            }
            catch (Exception e)
            {
                TC_Base.InternalLogMsg(rtbLog, "Can not move file: " + originalFile + " to " + destinationFile + ". Exception:" + e.Message, LogFile);
                retVal = 1;
            }
            if(retVal == 0)
            {
                retVal = MoveJobResultRWD(jobFile, ResultFolder);
            }
            destination = destinationFile;
            return retVal;
        }
    }

    /// <summary>
    /// Plain container for one set of rheometer readings.
    /// </summary>
    public class MeasRheoData
    {
        public double Torque;
        public double PhiAbs;
        public double Omega;
        public double HeatEff;
        public double Temp;

        /// <summary>
        /// Takes PhiAbs, Torque and Omega in that order, which differs from the field declarations.
        /// HeatEff and Temp stay 0.
        /// </summary>
        public MeasRheoData(double phiAbs, double torq, double omega)
        {
            this.PhiAbs = phiAbs;
            this.Torque = torq;
            this.Omega = omega;
        }
        public MeasRheoData()
        {
        }
    }
}
