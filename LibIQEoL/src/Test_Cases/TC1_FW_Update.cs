/*
 * Brings a device's firmware up to the files found in configured folders, working over the eNET
 * link. Start picks a sequence by device type. For MARS it uploads FW2, FW3, FW1 and then the
 * HMI-ZIP, with a reset or restart and a reconnect after each upload. For VTIQ it uploads FW2, the
 * HMI-ZIP and then FW1, with one reconnect at the end. Each sequence first reads the running
 * versions into tc1Pars through LogFWVersions; IsSameVersionAlreadyIn compares these with each
 * file name's version suffix to set the skip flags, and every reconnect re-reads them. A step runs
 * only while retVal is still 0, and uploads go through CallFWUpdateExe, which logs to a separate
 * file.
 */
#undef DEBUG

using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TC1_FW_Update : TC_Base
    {
        TC1_Params tc1Pars;
        TestConfig cfg;

        /// <summary>
        /// These skip flags are set by version comparison. FW1's flag is overridden when another
        /// firmware was uploaded, and on MARS the HMI-ZIP flag is set from the device's load
        /// status.
        /// </summary>
        bool bSkipFW1;
        bool bSkipFW2;
        bool bSkipFW3;
        bool bSkipHMIZIP;
        string fwUpdateLogFile = "";

        public TC1_FW_Update(TestConfig config, System.Windows.Controls.RichTextBox log, LibENET.ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            tc1Pars = config.tc1;
            LogFile = logFile;
            testName = "FW Update";
            testNo = "TC1";
            cfg = config;

            // The update tool's log sits next to the main log with IQ_EoL in the name replaced,
            // e.g. IQ_EoL_1.txt gives FW_Update_IQ_1.txt. WriteAllText starts the file fresh for
            // each instance. A main log name without IQ_EoL yields the main log path itself.
            var lf = new System.IO.FileInfo(LogFile);
            fwUpdateLogFile = System.IO.Path.Combine(lf.DirectoryName, lf.Name.Replace("IQ_EoL", "FW_Update_IQ"));
            System.IO.File.WriteAllText(fwUpdateLogFile, "FW Update Log" + Environment.NewLine);
        }

        /// <summary>
        /// isSkip logs the skip and counts as a pass. A device type other than MARS or VTIQ returns
        /// 1 without touching the device.
        /// </summary>
        public async Task<int> Start(bool isSkip)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            int retVal = 1;

            if (cfg.DevType == LibENET.eDevType.MARS)
            {
                retVal = await StartMIQ();
            }
            else if (cfg.DevType == LibENET.eDevType.VTIQ)
            {
                retVal = await StartVTIQ();
            }
            else
            {
                InternalLogMsg("Device Type does not have any firmware update function ! Dev Type: " + cfg.DevType.ToString());
            }
            return retVal;
        }

        private async Task<int> StartMIQ()
        {
            int retVal = 1;
            StartTestLog();

            // log the version before update
            // The versions read here are stored in tc1Pars, and IsSameVersionAlreadyIn compares
            // against them. So this call must come before the skip flags are computed, and an
            // unreadable version aborts before any upload.
            if (LogFWVersions("Before", cfg.DevType) > 0)
            {
                EndTestLog(retVal);
                // On this early exit tc1Pars.Vers_FW1 has not been refreshed, because
                // LogFWVersions returns before storing versions it rejects.
                eNET.fwVersion = tc1Pars.Vers_FW1; // Set ENET Library FW version for library internal decision making
                return retVal;
            }

            // Each folder must hold exactly one file with the given extension. Otherwise
            // GetFileName returns the empty string, which the check below turns into a failure of
            // the whole test.
            string strV1_FW_FileName = GetFileName(tc1Pars.FW_V1_Location, "bin");
            string strV2_FW_FileName = GetFileName(tc1Pars.FW_V2_Location, "i00");
            string strV3_FW_FileName = GetFileName(tc1Pars.FW_V3_Location, "bin");
            string strHMI_ZIP_FileName = GetFileName(tc1Pars.HMI_ZIP_Location, "zip");
            InternalLogMsg("FW1 File to be Uploaded:" + strV1_FW_FileName);
            InternalLogMsg("FW2 File to be Uploaded:" + strV2_FW_FileName);
            InternalLogMsg("FW3 File to be Uploaded:" + strV3_FW_FileName);
            InternalLogMsg("HMI-ZIP File to be Uploaded:" + strHMI_ZIP_FileName);

            // If any file is missing, retVal stays 1 and every later stage is skipped. Only the
            // closing log and the fwVersion assignment still run.
            if ((strV1_FW_FileName != "") && (strV2_FW_FileName != "") && (strV3_FW_FileName != "") && (strHMI_ZIP_FileName != ""))
            {
                retVal = 0;

                bSkipFW1 = IsSameVersionAlreadyIn(strV1_FW_FileName);
                bSkipFW2 = IsSameVersionAlreadyIn(strV2_FW_FileName);
                bSkipFW3 = IsSameVersionAlreadyIn(strV3_FW_FileName);

                bSkipHMIZIP = false; // Temporarily always update HMI-ZIP
                                      
            }


            if (retVal == 0)
            {
                if (bSkipFW2)
                {
                    InternalLogMsg("Skipped FW2 Upload, versions are same.");
                }
                else
                {
                    // The 8 s wait follows the FW2 upload whether or not the upload succeeded.
                    retVal = await UploadFW(strV2_FW_FileName);
                    await Task.Delay(8000);

                    if (retVal == 0)
                    {
                        await Task.Delay(250);
                        InternalLogMsg("Resetting the device after FW2 Update...");
                        // ReconnectAfterReset waits 15 s, reconnects and re-reads all versions
                        // into tc1Pars. A failed reconnect therefore also stops the FW3 and FW1
                        // stages.
                        eNET.ResetDevice();

                        retVal = await ReconnectAfterReset(cfg.DevType);
                        if (retVal != 0)
                        {
                            string strEr = "Could not reconnect after a software reset. Shut down the device, wait 5 seconds and turn it on again. Then try running the test again.";
                            InternalLogMsg(strEr, eLogMsgColor.Error);
                            System.Windows.MessageBox.Show(strEr, "ERROR", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        }
                    }
                }
            }

            await Task.Delay(250);

            if (retVal == 0)
            {
                if (bSkipFW3)
                {
                    InternalLogMsg("Skipped FW3 Upload, versions are same.");
                }
                else
                {
                    retVal = await UploadFW(strV3_FW_FileName);

                    if (retVal == 0)
                    {
                        await Task.Delay(250);
                        InternalLogMsg("Resetting the device after FW3 Update...");
                        eNET.ResetDevice();

                        retVal = await ReconnectAfterReset(cfg.DevType);
                        if (retVal != 0)
                        {
                            string strEr = "Could not reconnect after a software reset. Shut down the device, wait 5 seconds and turn it on again. Then try running the test again.";
                            InternalLogMsg(strEr, eLogMsgColor.Error);
                            System.Windows.MessageBox.Show(strEr, "ERROR", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        }
                    }
                }
            }


            if (retVal == 0)
            {
                // FW1 is always uploaded when FW2 or FW3 was uploaded, even if its own version
                // matches. It is skipped only when both were skipped and its version matches.
                bool bUpdateWasDone = (!bSkipFW2 || !bSkipFW3);

                if (bUpdateWasDone)
                {
                    bSkipFW1 = false;
                    InternalLogMsg("FW1 Update must be done, because one of the other firmwares were updated.");
                }

                // With FW1 skipped, the device is reset explicitly. After an FW1 upload it
                // restarts by itself. In both cases the reconnect below waits for it.
                if (bSkipFW1)
                {
                    InternalLogMsg("Skipped FW1 Upload, all versions are same.");
                    InternalLogMsg("Resetting the device...");
                    eNET.ResetDevice();
                    await Task.Delay(100);
                }
                else
                {
                    if (bSkipFW1 && bUpdateWasDone)
                    {
                        InternalLogMsg("FW1 Update must be done although the FW version is same, because one of the other firmwares were updated.");
                    }
                    
                    try
                    {
                        await Task.Delay(500);
                        retVal = await UploadFW(strV1_FW_FileName);
                        InternalLogMsg("Wait for auto-restart after FW1 Upload..");
                    }
                    catch(Exception ex)
                    {
                        retVal = 1;
                        InternalLogMsg("Something went wrong during FW1 Update.", eLogMsgColor.Error);
                        InternalLogMsg("Exception:" + ex.Message);
                    }
                }
                
                if(retVal == 0)
                    retVal = await ReconnectAfterReset(cfg.DevType);
            }

            await Task.Delay(250);

            if (retVal == 0)
            {
                // On MARS the HMI decision comes from the device. A positive load status forces
                // the upload and zero skips it. A negative value leaves the flag false from
                // earlier, so the ZIP is uploaded.
                int hmiLoadStatus = eNET.GetHMI_LoadStatus();
                InternalLogMsg("HMI Load Status: " + hmiLoadStatus.ToString());

                if (hmiLoadStatus > 0)
                {
                    bSkipHMIZIP = false;
                }

                else if (hmiLoadStatus == 0)
                {
                    InternalLogMsg("Skipped HMI Loading since all expected files are already uploaded");
                    bSkipHMIZIP = true;
                }

                if (bSkipHMIZIP)
                {
                    InternalLogMsg("Skipped HMI ZIP Upload, versions are same.");
                }
                else
                {
                    retVal = await UploadFW(strHMI_ZIP_FileName);
                    if (retVal == 0)
                    {
                        // Set HMI-Upload date code
                        string strHMI_ZIP_Vers = new System.IO.FileInfo(strHMI_ZIP_FileName).Name.Replace("HMI-", "").Replace(".zip", "").Replace("_", "");
                        // The version written to the device is the ZIP name with HMI-, .zip and
                        // underscores removed, e.g. HMI-12_34_56.zip gives 123456. LogFWVersions
                        // later reads it back padded to six digits. A parse or write failure is
                        // only printed to the console and does not change retVal.
                        try
                        {
                            double val = TC_Base.ParseString(strHMI_ZIP_Vers);
                            eNET.SetDeviceParameter(LibENET.eDevPar.TIVA_HMIZIP_Vers, val);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }

                        await Task.Delay(250);

                        if (retVal == 0)
                        {
                            InternalLogMsg("Resetting the device...");
                            // The reset and reconnect after the HMI upload make the final versions
                            // get logged as After.
                            eNET.ResetDevice();
                            await Task.Delay(100);

                            if (retVal == 0)
                                retVal = await ReconnectAfterReset(cfg.DevType);
                        }
                    }
                    
                }
            }
            EndTestLog(retVal);

            // fwVersion is set on every exit path from whatever tc1Pars holds at that moment.
            eNET.fwVersion = tc1Pars.Vers_FW1; // Set ENET Library FW version for library internal decision making
            return retVal;
        }

        /// <summary>
        /// Follows the same pattern as StartMIQ without FW3, with three differences. FW2 and the
        /// HMI-ZIP are uploaded with no reset between them. The HMI-ZIP skip is decided by
        /// comparing its file name with the stored HMI version, not by load status. FW1 is forced
        /// only by an FW2 upload.
        /// </summary>
        private async Task<int> StartVTIQ()
        {
            int retVal = 1;
            StartTestLog();

            // log the version before update
            if (LogFWVersions("Before", cfg.DevType) > 0)
            {
                EndTestLog(retVal);
                eNET.fwVersion = tc1Pars.Vers_FW1; // Set ENET Library FW version for library internal decision making
                return retVal;
            }

            string strV1_FW_FileName = GetFileName(tc1Pars.FW_VTIQ_V1_Location, "bin");
            string strV2_FW_FileName = GetFileName(tc1Pars.FW_VTIQ_V2_Location, "i00");
            string strHMI_ZIP_FileName = GetFileName(tc1Pars.VTIQ_HMI_ZIP_Location, "zip");
            InternalLogMsg("FW1 File to be Uploaded:" + strV1_FW_FileName);
            InternalLogMsg("FW2 File to be Uploaded:" + strV2_FW_FileName);
            InternalLogMsg("HMI-ZIP File to be Uploaded:" + strHMI_ZIP_FileName);

            if ((strV1_FW_FileName != "") && (strV2_FW_FileName != "") && (strHMI_ZIP_FileName != ""))
            {
                retVal = 0;

                bSkipFW1 = IsSameVersionAlreadyIn(strV1_FW_FileName);
                bSkipFW2 = IsSameVersionAlreadyIn(strV2_FW_FileName);
                bSkipHMIZIP = IsSameVersionAlreadyIn(strHMI_ZIP_FileName);
            }


            if (retVal == 0)
            {
                if (bSkipFW2)
                {
                    InternalLogMsg("Skipped FW2 Upload, versions are same.");
                }
                else
                {
                    retVal = await UploadFW(strV2_FW_FileName);
                    // No reset follows the FW2 upload here. Only the fixed 8 s wait separates it
                    // from the HMI-ZIP upload.
                    await Task.Delay(8000);
                }
            }

            await Task.Delay(250);

            if (retVal == 0)
            {
                if (bSkipHMIZIP)
                {
                    InternalLogMsg("Skipped HMI ZIP Upload, versions are same.");
                }
                else
                {
                    retVal = await UploadFW(strHMI_ZIP_FileName);
                    if (retVal == 0)
                    {
                        // Set HMI-Upload date code
                        string strHMI_ZIP_Vers = new System.IO.FileInfo(strHMI_ZIP_FileName).Name.Replace("HMI-", "").Replace(".zip", "").Replace("_", "");
                        try
                        {
                            double val = TC_Base.ParseString(strHMI_ZIP_Vers);
                            eNET.SetDeviceParameter(LibENET.eDevPar.TIVA_HMIZIP_Vers, val);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                }
            }
            await Task.Delay(250);

            if (retVal == 0)
            {
                bool bUpdateWasDone = (!bSkipFW2);

                if (bUpdateWasDone)
                {
                    bSkipFW1 = false;
                    InternalLogMsg("FW1 Update must be done, because one of the other firmwares were updated.");
                }

                if (bSkipFW1)
                {
                    InternalLogMsg("Skipped FW1 Upload, all versions are same.");
                    InternalLogMsg("Resetting the device...");
                    eNET.ResetDevice();
                    await Task.Delay(100);
                }
                else
                {
                    if (bSkipFW1 && bUpdateWasDone)
                    {
                        InternalLogMsg("FW1 Update must be done although the FW version is same, because one of the other firmwares were updated.");
                    }

                    try
                    {
                        await Task.Delay(500);
                        retVal = await UploadFW(strV1_FW_FileName);
                        InternalLogMsg("Wait for auto-restart after FW1 Upload..");
                    }
                    catch (Exception ex)
                    {
                        retVal = 1;
                        InternalLogMsg("Something went wrong during FW1 Update.", eLogMsgColor.Error);
                        InternalLogMsg("Exception:" + ex.Message);
                    }
                }

                // The skipped and uploaded FW1 paths both end here, with device parameter 49 set
                // to 0 before the only reconnect of this sequence.
                if(retVal == 0)
                {
                    // Initial reset
                    eNET.SetDeviceParameter(49, 0);         // SAFEOP_to_PREOP Reset
                    await Task.Delay(100);


                    retVal = await ReconnectAfterReset(cfg.DevType);
                }
            }
            EndTestLog(retVal);

            eNET.fwVersion = tc1Pars.Vers_FW1; // Set ENET Library FW version for library internal decision making
            return retVal;
        }

        /// <summary>
        /// Re-Find Devices and Connect
        /// </summary>
        public async Task<int> ReconnectAfterReset(LibENET.eDevType devType)
        {
            int retVal = 0;
            // This fixed 15 s wait for the device to come back is logged as 15 through the f0
            // format.
            int waitTime = 15000;

            InternalLogMsg("Waiting " + (waitTime / 1000d).ToString("f0") + " seconds...");
            await Task.Delay(waitTime);

            try
            {
                bool success = (eNET.Connect(true) == 0);
                if (success)
                {
                    InternalLogMsg("Ethernet re-connected after reset");
                    // The After read refreshes the versions in tc1Pars and its result becomes the
                    // return value, so a malformed FW1 or FW2 version fails the reconnect.
                    retVal = LogFWVersions("After", devType);
                    // A stored FW2 version containing V2:-- counts as a failed FW2 update even
                    // when LogFWVersions accepted it.
                    if(tc1Pars.Vers_FW2.Contains("V2:--"))
                    {
                        InternalLogMsg("FW Update failed for FW2", eLogMsgColor.Error);
                        retVal = 1;
                    }
                }
                else
                {
                    retVal = 1;
                    InternalLogMsg("Problem re-connectiong to Ethernet after FW update.");
                    InternalLogMsg("Test FAILED", eLogMsgColor.Error);
                }
            }
            catch (Exception ex)
            {
                retVal = 1;
                InternalLogMsg("Auto restart did not happen after Tiva FW is uploaded.", eLogMsgColor.Error);
                InternalLogMsg("Exception:" + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Reads the FW1 and FW2 versions and requires each to be exactly nine characters, the
        /// length of 01.01.001. On failure it returns 1 before storing anything, so tc1Pars keeps
        /// its old values. FW3 is read only for MARS and is not length-checked. The HMI-ZIP version
        /// is the device parameter formatted with 000000, so 4567 becomes 004567.
        /// </summary>
        private int LogFWVersions (string strBefAft , LibENET.eDevType devType)
        {
            string strFW1_Version = eNET.GetFWVersion(1);
            string strFW2_Version = eNET.GetFWVersion(2);
            InternalLogMsg(strBefAft + " Update FW1 Version: " + strFW1_Version);
            InternalLogMsg(strBefAft + " Update FW2 Version: " + strFW2_Version);

            if (strFW1_Version.Length != "01.01.001".Length)
            {
                InternalLogMsg("Error in µc1 version! Update aborted !", eLogMsgColor.Error);
                return 1;
            }
            if (strFW2_Version.Length != "01.01.001".Length)
            {
                InternalLogMsg("Error in µc2 version! Update aborted !", eLogMsgColor.Error);
                return 1;
            }

            tc1Pars.Vers_FW1 = strFW1_Version;
            tc1Pars.Vers_FW2 = strFW2_Version;
            
            if(devType == LibENET.eDevType.MARS)
            {
                string strFW3_Version = eNET.GetFWVersion(3);
                InternalLogMsg(strBefAft + " Update FW3 Version: " + strFW3_Version);
                tc1Pars.Vers_FW3 = strFW3_Version;
            }

            string strHMI_Vers = eNET.ReadDeviceParameter((int)LibENET.eDevPar.TIVA_HMIZIP_Vers).ToString("000000");
            InternalLogMsg(strBefAft + " Update HMI-ZIP Version: " + strHMI_Vers);
            tc1Pars.Vers_HMI_ZIP= strHMI_Vers;

            return 0;
        }

        /// <summary>
        /// Get Firmware File
        /// </summary>
        private string GetFileName(string strFW_Folder, string ext)
        {
            // Returns the full path of the single matching file. Zero or several matches, or a
            // missing folder, log an error and return the empty string. With a three-character
            // ext, the *.ext pattern of Directory.GetFiles also matches longer extensions that
            // start with ext.
            string retFileName = "";

            if (System.IO.Directory.Exists(strFW_Folder))
            {
                var files = System.IO.Directory.GetFiles(strFW_Folder, "*." + ext).ToList();
                if (files.Count > 1)
                {
                    InternalLogMsg("More than 1 eligible file. There must be exactly 1 file with " + ext + " extension in : " + strFW_Folder, eLogMsgColor.Error);
                }
                else if (files.Count <= 0)
                {
                    InternalLogMsg("No file found in the folder : " + strFW_Folder, eLogMsgColor.Error);
                }
                else
                {
                    retFileName = files[0];
                }
            }
            else
            {
                InternalLogMsg("Directory does not exist : " + strFW_Folder, eLogMsgColor.Error);
            }

            return retFileName;
        }

        /// <summary>
        /// Upload the given Firmware File
        /// </summary>
        private async Task<int> UploadFW(string strFW)
        {
            // An exception leaves the result at 1. The one-second pause always follows the
            // attempt.
            int retVal = 1;
            InternalLogMsg("Uploading FW:" + strFW);
            try
            {
                retVal = CallFWUpdateExe(strFW);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            await Task.Delay(1000);
            InternalLogMsg("FW Upload Finish:" + strFW);
            return retVal;
        }

        /// <summary>
        /// Check If Current FW and New FW versions are same
        /// </summary>
        /// <returns>True if versions are same</returns>
        private bool IsSameVersionAlreadyIn(string strFW)
        {
            bool ret = false;

            var file = new System.IO.FileInfo(strFW);
            // The version is whatever follows the last '-' in the name without extension, with
            // dots turned into underscores. For example, X-V1-01.01.005.bin gives 01_01_005, which
            // matches a stored FW1 version of 01.01.005. A name without '-' uses the whole name.
            string strFWname = file.Name.Replace(file.Extension, "").Replace(".", "_");

            int startInd = strFWname.LastIndexOf('-') + 1;
            string Version = strFWname.Substring(startInd);

            // The component is chosen by the first of V1, V2, V3 and HMI- found anywhere in the
            // name, checked in that order. A name containing none of them returns false, so that
            // file is uploaded.
            if (strFWname.Contains("V1"))
            {
                if (Version == tc1Pars.Vers_FW1.Replace(".", "_"))
                {
                    ret = true;
                }
            }
            else if (strFWname.Contains("V2"))
            {
                if (Version == tc1Pars.Vers_FW2.Replace(".", "_"))
                {
                    ret = true;
                }
            }
            else if (strFWname.Contains("V3"))
            {
                if (Version == tc1Pars.Vers_FW3.Replace(".", "_"))
                {
                    ret = true;
                }
            }
            else if (strFWname.Contains("HMI-"))
            {
                // HMI versions are compared as digits without underscores or leading zeros, so
                // HMI-01_23_45 and a stored 012345 both become 12345 and match.
                Version = Version.Replace("_", "").TrimStart(new char[] { '0' });
                string HMI_ZIP_Vers = tc1Pars.Vers_HMI_ZIP.TrimStart(new char[] { '0' });

                InternalLogMsg("New HMI ZIP Version:" + Version.Replace("_", ""));
                InternalLogMsg("Old HMI ZIP Version:" + HMI_ZIP_Vers);

                if (Version == HMI_ZIP_Vers)
                {
                    ret = true;
                }
                else
                {
                    InternalLogMsg("HMI ZIP Version is different. HMI Update will be done.");
                }
            }


            return ret;
        }

        /// <summary>
        /// Call the external FW Update
        /// </summary>
        int CallFWUpdateExe(string fwName)
        {
            int retVal = 1;
            try
            {
                // Runs the external updater with the separate update log and passes its return
                // value through. Any exception becomes 1.
                retVal = IQ_FW_Update.FWUpdate.UpdateFW(fwName, rtbLog, fwUpdateLogFile);
            }
            catch(Exception ex)
            {
                InternalLogMsg("Exception during FW Update:" + ex.Message);
                Console.WriteLine(ex.Message);
            }
            
            return retVal;
        }
    }
}
