/*
 * Uploads firmware to a networked device over one TCP connection, picking the procedure from
 * markers in the file name. UpdateFW chooses a type and calls Start, which finds a local address
 * on the device's subnet, connects and sends an opening command. Start then sends one of three
 * things: a boot image through a native DLL after an ARP lookup of the device's MAC, a binary file
 * in 1000-byte blocks followed by status polling, or every file of an unzipped archive in turn
 * with retries. The chosen type, both IPv4 addresses, the log box and the log file are kept in
 * static fields, so only one update can run at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.IO;
using System.IO.Compression;
using Lib_IQ_EoL;
using System.Diagnostics;

namespace IQ_FW_Update
{
    public static class FWUpdate
    {
        /// <summary>
        /// Target of the TCP connection opened in Start; callers may change it before UpdateFW.
        /// </summary>
        public static string DeviceIP = "192.168.2.15";
        public static int DevicePort = 2010;
        /// <summary>
        /// Both addresses are in network byte order, as GetIPAddressFromEndPoint produces them, and
        /// are set by Start before the DLL or start-message code reads them.
        /// </summary>
        static UInt32 ourIpAddress;
        static UInt32 remoteIpAddress;
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        static extern int SendARP(UInt32 DestIP, UInt32 SrcIP, byte[] pMacAddr, ref int PhyAddrLen);

        /// <summary>
        /// Set by Start and read by SendBinaryFile, SendFWUploadStartMsg and WaitForCompletion to
        /// pick their command strings.
        /// </summary>
        static FW_Type fwType = FW_Type.None;

        static string FWLogFile;
        static RichTextBox RtbLog;

        //0 is success, anything else fail
        public static int UpdateFW(string fileName, RichTextBox rtbLog, string fwLogFile)
        {
            // Markers are checked in order, so a name holding "-V1-" is treated as V1 even if it
            // also contains "HMI" and ".zip". Returns 0 on success, 1 on a missing file, an
            // unknown name or a failed upload.
            int retVal = 1;

            FWLogFile = fwLogFile;
            RtbLog = rtbLog;

            if (File.Exists(fileName))
            {
                if(fileName.Contains("-V1-"))
                {
                    if (Start(fileName, FW_Type.MICRO1_TIVA))
                        retVal = 0;
                }
                else if (fileName.Contains("-V2-"))
                {
                    if (Start(fileName, FW_Type.MICRO2_DSP))
                        retVal = 0;
                }
                else if (fileName.Contains("-V3-"))
                {
                    if (Start(fileName, FW_Type.MICRO3_HMI))
                        retVal = 0;
                }
                else if (fileName.Contains("HMI") && fileName.Contains(".zip"))
                {
                    if (Start(fileName, FW_Type.HMI_ZIP))
                        retVal = 0;
                }
                else
                    Console.WriteLine("File given must have a V1, V2 or V3 string in it");
            }
            else
                Console.WriteLine("File does not exist ! " + fileName);

            return retVal;
        }

        static bool Start(string fileName, FW_Type fw_Type)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            bool retVal = false;
            fwType = fw_Type;

            try
            {
                // Looks for a local address whose first three bytes equal the fixed target
                // address, that is an interface on the device's subnet; without one the update
                // stops before any socket is made.
                IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
                var targetIP = new IPAddress(new byte[] { 192, 168, 2, 10 });
                IPAddress localIP = targetIP;

                var localAddresses = hostEntry.AddressList.Where(s => s.GetAddressBytes()[0] == targetIP.GetAddressBytes()[0]
                && s.GetAddressBytes()[1] == targetIP.GetAddressBytes()[1]
                && s.GetAddressBytes()[2] == targetIP.GetAddressBytes()[2]
                ).ToList();

                if (localAddresses.Count > 0)
                    localIP = localAddresses[0];
                else
                {
                    Console.WriteLine("No ethernet connection found where our ip is 192.168.2.100");
                    return false;
                }

                IPEndPoint localEP = new IPEndPoint(localIP, 2000);

                Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);

                try
                {
                    sender.Connect(DeviceIP, DevicePort);
                    ourIpAddress = GetIPAddressFromEndPoint(sender.LocalEndPoint);

                    Console.WriteLine("Socket connected to {0}", sender.RemoteEndPoint.ToString());

                    // Opening command sent for every type; its reply is only logged.
                    SendString(sender, "R TP\r", true);

                    if (fwType == FW_Type.MICRO1_TIVA)
                    {
                        remoteIpAddress = GetIPAddressFromEndPoint(sender.RemoteEndPoint);
                        string macAddress = GetMacAddress(remoteIpAddress);

                        SendFWUploadStartMsg(sender);

                        retVal = SendWithDLL(sender, fileName, macAddress);
                    }
                    else if (fwType == FW_Type.MICRO2_DSP || fwType == FW_Type.MICRO3_HMI)
                    {
                        SendBinaryFile(sender, fileName);

                        // Blocks on the task's Result, so this thread waits for the whole polling
                        // loop.
                        if (WaitForCompletion(sender).Result == 0)
                            retVal = true;
                        else
                            retVal = false;
                    }
                    else
                    {
                        if (fwType == FW_Type.HMI_ZIP)
                        {
                            try
                            {
                                var fi = new FileInfo(fileName);

                                // Extracts to "<name>_unzipped" in the temp folder; leftover
                                // contents are cleared first so extraction does not hit existing
                                // files.
                                var folderName = Path.Combine(Path.GetTempPath(), fi.Name.Replace(".zip", "_unzipped"));
                                if (Directory.Exists(folderName))
                                {
                                    ClearFolder(folderName);
                                    Console.WriteLine("Deleted already existing extract path:" + folderName);
                                }
                                    
                                ZipFile.ExtractToDirectory(fileName, folderName);
                                Console.WriteLine("Unzipped HMI to folder: " + folderName);

                                if (HMI_Update(sender, folderName).Result == 0)
                                    retVal = true;
                                else
                                    retVal = false;

                                Console.WriteLine("Removing unzipped file");
                                // Runs only when no exception was thrown; an exception leaves the
                                // extracted files in place and the result false.
                                ClearFolder(folderName);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                        else
                            Console.WriteLine("MEGA ERROR -- Unknown FW Type");
                    }
                }
                catch (ArgumentNullException ane)
                {
                    Console.WriteLine("ArgumentNullException : {0}", ane.ToString());
                }
                catch (SocketException se)
                {
                    Console.WriteLine("SocketException : {0}", se.ToString());
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unexpected exception : {0}", e.ToString());
                }
                finally
                {
                    // The socket is closed and the elapsed time logged on every path once the
                    // socket exists, including exceptions.
                    sender.Close();
                    stopWatch.Stop();

                    string elapsedTime = (stopWatch.ElapsedMilliseconds/1000.0).ToString("F1");
                    string resMsg = $"Operation finished in {elapsedTime} seconds with ";
                    if (retVal)
                        resMsg += $" SUCCESS";
                    else
                        resMsg += $" FAILURE";

                    Console.WriteLine(resMsg);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Deletes all files and subfolders beneath the folder but leaves the folder itself.
        /// </summary>
        private static void ClearFolder(string FolderName)
        {
            DirectoryInfo dir = new DirectoryInfo(FolderName);

            foreach (FileInfo fi in dir.GetFiles())
            {
                fi.Delete();
            }

            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                ClearFolder(di.FullName);
                di.Delete();
            }
        }

        /// <summary>
        /// With waiting on, blocks in a single Receive and returns whatever that one call delivers,
        /// at most 1024 bytes, decoded as ASCII; otherwise returns "".
        /// </summary>
        private static string SendString(Socket socket, string strToSend, bool isWaitAndPrintResponse = false)
        {
            string strRecv = "";
            byte[] strToSendB = Encoding.ASCII.GetBytes(strToSend);
            Console.WriteLine("Sent Msg: " + strToSend);


            socket.Send(strToSendB);

            //Wait for response
            if (isWaitAndPrintResponse)
            {
                byte[] bytes = new byte[1024];
                int bytesRec = socket.Receive(bytes);
                strRecv = Encoding.ASCII.GetString(bytes, 0, bytesRec);
                Console.WriteLine("Received Msg :" + strRecv);
            }

            return strRecv;
        }

        /// <summary>
        /// Sends a header of the form "F WF &lt;name&gt; &lt;code&gt; 0 &lt;length&gt;\r", then the
        /// file in blocks, reading one reply after each block before sending the next. Example: a
        /// 2500-byte file goes as blocks of 1000, 1000 and 500, since MAXBUF shrinks to the
        /// remaining count on the last pass.
        /// </summary>
        private static void SendBinaryFile(Socket socket, string fileName)
        {
            byte[] bytes = new byte[1024];
            byte[] binaryFileContent = File.ReadAllBytes(fileName);

            string strToSend = "F WF";

            if (fwType == FW_Type.MICRO2_DSP)
            {
                strToSend += " Firmware.i00";
                strToSend += " 50";
            }
            else if (fwType == FW_Type.MICRO3_HMI)
            {
                strToSend += " Firmware.bin";
                strToSend += " 51";
            }
            else if (fwType == FW_Type.HMI_ZIP)
            {
                var fi = new FileInfo(fileName);
                strToSend += $" {fi.Name}";
                strToSend += " 4";
            }
            else
                Console.WriteLine("Should not come here");


            strToSend += " 0";
            strToSend += $" {binaryFileContent.Length.ToString()}";
            strToSend += "\r";

            SendString(socket, strToSend, true);

            int MAXBUF = 1000;

            for (int i = 0; i < binaryFileContent.Length;)
            {
                if (MAXBUF > binaryFileContent.Length - i)
                    MAXBUF = binaryFileContent.Length - i;

                byte[] blockbin = binaryFileContent.Skip(i).Take(MAXBUF).ToArray();

                socket.Send(blockbin);

                int bytesRec = socket.Receive(bytes);
                Console.WriteLine("Received Msg :" + Encoding.ASCII.GetString(bytes, 0, bytesRec));

                i += MAXBUF;
            }

            strToSend = "";

            // Follow-up command per type; for the archive case the caller polls for completion
            // instead, so nothing more is sent here.
            if (FW_Type.MICRO2_DSP == fwType)
                strToSend = "W BS\r";
            else if (FW_Type.MICRO3_HMI == fwType)
                strToSend = "W HB\r";
            else if (FW_Type.HMI_ZIP == fwType)
                //Dont send anything here. It is HMI-ZIP file and it was uploaded, waiting for response
                return;
            else
                Console.WriteLine("MEGA ERROR, should not come here");

            SendString(socket, strToSend, true);
        }

        private static void SendFWUploadStartMsg(Socket socket)
        {
            string strToSend = "";
            // Only the first type is sent this message by Start. The two typed variants append our
            // address as the decimal value of the network-order integer; any other type still
            // sends an empty string and waits for a reply.
            switch (fwType)
            {
                case FW_Type.MICRO1_TIVA:
                    strToSend = "W BL\r";
                    break;
                case FW_Type.MICRO2_DSP:
                    strToSend = "W BD " + ourIpAddress.ToString() + "\r";
                    break;
                case FW_Type.MICRO3_HMI:
                    strToSend = "W BH " + ourIpAddress.ToString() + "\r";
                    break;
                case FW_Type.None:
                    break;
                default:
                    break;
            }

            SendString(socket, strToSend, true);
        }

        /// <summary>
        /// Polls sleepMax / sleepTime = 100 times, each a query plus a 200 ms delay, so with no
        /// decisive reply it gives up after at least 20 s and returns 1. Replies are compared
        /// whole, trailing carriage return included: the accept string gives 0, "F001\r" gives 1
        /// and "TS 3\r" gives 2.
        /// </summary>
        private static async Task<int> WaitForCompletion(Socket socket)
        {
            int retVal = 1;

            int sleepTime = 200;
            int sleepMax = 20000;

            string QueryString = "";
            string AcceptString = "";

            if (fwType == FW_Type.MICRO2_DSP)
            {
                QueryString = "R_UM\r";
                AcceptString = "UM2\r";
            }
            else if (fwType == FW_Type.MICRO3_HMI)
            {
                QueryString = "R HU\r";
                AcceptString = "HU0\r";
            }
            else if (fwType == FW_Type.HMI_ZIP)
            {
                QueryString = "R TS\r";
                AcceptString = "TS 2\r";
            }
            else
                Console.WriteLine("Should never come here!");

            for (int i = 0; i < (sleepMax/ sleepTime); i++)
            {
                var retStr = SendString(socket, QueryString, true);
                await Task.Delay(sleepTime);

                if (retStr == AcceptString)
                {
                    retVal = 0;
                    Console.WriteLine("Finished with success");
                    break;
                }
                else if (retStr == "F001\r")
                {
                    Thread.Sleep(1000);
                    retVal = 1;
                    Console.WriteLine("Finished with FAIL !");
                    break;
                }
                else if (retStr == "TS 3\r")
                {
                    Thread.Sleep(1000);
                    retVal = 2;
                    Console.WriteLine("Finished with Store State FAIL !");
                    TC_Base.InternalLogMsg(RtbLog, "Failed Upload - store state.", FWLogFile);
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Signature of the DLL's SendFirmware export; strings are passed as ANSI pointers and the
        /// IPv4 values in network byte order.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FuncSendFirmware([MarshalAs(UnmanagedType.LPStr)]string pcFilename,
                                              UInt32 ulStellarisIpAddr,
                                              UInt32 ulPCIpAddr,
                                              [MarshalAs(UnmanagedType.LPStr)] string pucStellarisMACAddr,
                                              char ucControllerTyp);

        /// <summary>
        /// The IPv4 address in network byte order, as SendARP and the bootloader DLL take it.
        /// </summary>
        private static UInt32 GetIPAddressFromEndPoint(EndPoint endPoint)
        {
            // Throws if the endpoint is not an IPEndPoint; the address bytes are read in their
            // network order.
            return BitConverter.ToUInt32(((IPEndPoint)endPoint).Address.GetAddressBytes(), 0);
        }

        /// <summary>
        /// Loads the DLL by a path relative to the current working directory, unlike
        /// LoadFWUpdateDLL, which uses the application base folder. Returns true once the export
        /// has been found and called.
        /// </summary>
        private static bool SendWithDLL(Socket socket, string fileName, string macAddress)
        {
            // wait for device to be  ready for sending TIVA binary files
            Thread.Sleep(3000);

            IntPtr hModule = NativeMethods.LoadLibrary("Resources\\PCEth_boot_TMS.dll"); 
            if (hModule == IntPtr.Zero)
            {
                Console.WriteLine("DLL file not found !");
                return false;
            }

            IntPtr pSendFirmware = NativeMethods.GetProcAddress(hModule, "SendFirmware");
            if (pSendFirmware == IntPtr.Zero)
            {
                Console.WriteLine("SendFirmware function inside the DLL not found !");
                return false;
            }

            FuncSendFirmware SendFirmware = (FuncSendFirmware)Marshal.GetDelegateForFunctionPointer(pSendFirmware, typeof(FuncSendFirmware)); 
            SendFirmware(fileName, remoteIpAddress, ourIpAddress, macAddress, (char)1);
            Thread.Sleep(50);

            NativeMethods.FreeLibrary(hModule);
            NativeMethods.FreeLibrary(hModule);

            return true;
        }

        /// <summary>
        /// Asks Windows SendARP for the device's six-byte MAC; on failure the code is logged and
        /// the buffer is converted anyway.
        /// </summary>
        private static string GetMacAddress(UInt32 uintAddress)
        {
            //Get Mac Address of Remote IP by ARP table
            Int32 len = 6;
            byte[] mac = new byte[len];
            int result = SendARP(uintAddress, 0, mac, ref len);

            if (result != 0)
                Console.WriteLine("SendARP Failed (" + result.ToString() +")!");

            // Each raw byte becomes one char, so the result is the MAC in binary form, not
            // readable hex text.
            string macStr = Convert(mac);

            Console.WriteLine("Mac Address:" + BitConverter.ToString(mac));
            return macStr;
        }


        //0 is success, anything else fail
        private async static Task<int> HMI_Update(Socket socket, string folderName)
        {
            // Uploads the folder's top-level files one by one, waiting for completion after each.
            int retVal = 1;
            int TryCount = 0;

            DirectoryInfo d = new DirectoryInfo(folderName);
            List<string> listFiles = d.GetFiles().ToList().Select(s => s.FullName).ToList();

            for (int i=0; i< listFiles.Count; i++)
            {
                var fName = listFiles[i];
                TC_Base.InternalLogMsg(RtbLog, $"Uploading HMI-ZIP Content - {(i+1).ToString().PadLeft(3)}/{listFiles.Count} : {new FileInfo(fName).Name}", FWLogFile);
                SendBinaryFile(socket, fName);

                Thread.Sleep(200);

                retVal = await WaitForCompletion(socket);

                if (retVal == 0)
                {
                    Thread.Sleep(100);
                    TryCount = 0;
                }
                else if (retVal != 0)
                {
                    // A failed file is retried by stepping i back; the counter resets after each
                    // success, so a file may be tried three times in a row before the loop quits.
                    // The returned code is that of the last file attempted.
                    if (++TryCount > 2)
                    {
                        TC_Base.InternalLogMsg(RtbLog, "Early Quit on file:" + fName, FWLogFile);
                        TC_Base.InternalLogMsg(RtbLog, "Failure during HMI Update!", FWLogFile, eLogMsgColor.Error);
                        Console.WriteLine("Early Quit !");
                        break;
                    }
                        
                    --i;
                    TC_Base.InternalLogMsg(RtbLog, "Trying again.. : " + fName, FWLogFile);
                } 
            }

            return retVal;
        }

        static string Convert(byte[] data) => new string(data.Select(b => (char)b).ToArray());

        /// <summary>
        /// Returns the module handle, or IntPtr.Zero after logging a reason that depends on whether
        /// the DLL file exists at the base-folder path.
        /// </summary>
        public static IntPtr LoadFWUpdateDLL()
        {
            var hModule = IntPtr.Zero;
            var dllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources\\PCEth_boot_TMS.dll");

            try
            {
                hModule = NativeMethods.LoadLibrary(dllPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            

            if (hModule == IntPtr.Zero)
            {
                var reason = "DLL File could NOT be loaded.!" + Environment.NewLine;

                if (File.Exists(dllPath))
                {
                    reason += "Most likely reason is somebody else is also logged in to the computer with another account and opened IQUpdate tool" + Environment.NewLine;
                    reason += "Restart the computer and try again. If problem persists, contact R&D";
                }
                else
                {
                    reason += "DLL file could not be found, possible deleted." + Environment.NewLine;
                    reason += $"DLL file PCEth_boot_TMS.dll must be present in {dllPath}";
                }


                    Console.WriteLine(reason);
            }

            return hModule;
        }

    }
}
