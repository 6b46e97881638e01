/*
 * Talks to a measuring device over a USB serial adapter, finding the port through Windows WMI or
 * using one chosen by the caller, opening it with retries and reading a temperature value on
 * request. Connect must run before any read or write: the read and write methods check the port
 * and only log when it is closed. SearchForCOMPort, SetCOMPort and Connect share the one
 * SerialPort instance, whose PortName and the ComPortIndex they set. Every Connect call raises
 * ConnChanged, whether or not the port opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.IO.Ports;
using System.Globalization;

namespace Lib_IQ_EoL
{
    public class DevAlmemo
    {
        /// <summary>
        /// Status text for the caller, set by Connect to a "not connected" message first and
        /// replaced only when a port name was obtained.
        /// </summary>
        public string OpMsg = "";
        public string DevID = "";
        /// <summary>
        /// Compared as text against the four characters after "PID_" in each device's hardware ID,
        /// so it must be upper-case hex in the same form.
        /// </summary>
        public string PID = "EA60";
        private readonly string comPortName = "USB Serial Port";
        
        public string DeviceName = "USB UART converter";
        public string DeviceFunc = " as Almemo";

        public SerialPort ser_Port = new SerialPort();
        /// <summary>
        /// Wait before the stale input buffer is discarded after opening.
        /// </summary>
        private readonly int ResponseTime = 500;      // ms

        public DevAlmemo()
        {
            // Only baud rate, parity, stop bits and buffer size are set here; PortName stays at
            // the SerialPort default until SearchForCOMPort or SetCOMPort sets it.
            ser_Port.BaudRate = 9600;
            ser_Port.Parity = Parity.None;
            ser_Port.StopBits = StopBits.One;
            ser_Port.ReadBufferSize = 4096;
        }

        public bool IsConnected { get { return ser_Port.IsOpen; } }
        /// <summary>
        /// Position of the current PortName in SerialPort.GetPortNames(), or -1 when the name is
        /// not listed.
        /// </summary>
        public int ComPortIndex { get; set; }
        /// <summary>
        /// With bFindSelfCorrectPort false, the PortName set earlier through SetCOMPort is used as
        /// it is and only its index is looked up. Returns the real open state of the port, not the
        /// search result, so a found port that fails to open gives false.
        /// </summary>
        public bool Connect(bool bFindSelfCorrectPort) //bool used only if it should try to find serial COM port or not
        {
            bool bAllOk;

            OpMsg = DeviceName + " is NOT connected" + DeviceFunc + ".";

            if (bFindSelfCorrectPort)
            {
                // On failure nothing below runs, so OpMsg keeps the "NOT connected" text and the
                // port is left untouched.
                bAllOk = SearchForCOMPort(comPortName, 0);
            }
            else
            {
                bAllOk = true;
                string[] sArrPorts = SerialPort.GetPortNames();
                ComPortIndex = sArrPorts.ToList().IndexOf(ser_Port.PortName);
            }
                

            if (bAllOk)
            {
                OpMsg = DeviceName + " is connected at " + ser_Port.PortName + DeviceFunc;

                // put some delay between port connections, maybe it can prevent problems,
                const int ATTEMPTCOUNT = 3;
                // Up to three open attempts; if the port is already open the loop does nothing and
                // the existing connection is kept.
                for (int iCount = 0; iCount < ATTEMPTCOUNT; iCount++)
                {
                    if (!ser_Port.IsOpen)
                        
                    {
                        try
                        {
                            // Closes and disposes the port before each open attempt, with short
                            // pauses around the open.
                            CloseCommunication();
                            Thread.Sleep(50);
                            ser_Port.Open();
                            bAllOk = true;
                            Thread.Sleep(50);
                            break; // jump out of the count loop
                        }
                        catch (Exception ex)
                        {
                            // could not open port in this try, but will try again in the next pass
                            bAllOk = false;
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }

                // if the com port opened ok, maybe it has some buffer from last time or else. Clear it
                if (ser_Port.IsOpen)
                {
                    // Gives the device time to send anything pending, then ReadExisting drops it
                    // so later reads start from fresh replies.
                    Thread.Sleep(ResponseTime);
                    ser_Port.ReadExisting();
                }
                else
                {
                    OpMsg += ". But there was problem when opening the port." + Environment.NewLine;
                }
            }

            // Raised on every path, including failed searches, so subscribers must check
            // IsConnected themselves.
            OnConnChanged(EventArgs.Empty);
            return IsConnected;
        }

        /// <summary>
        /// Searches for usb com port with VID and PID of the device
        /// If successfully finds the port, it sets the serialPurt.Name variable
        /// </summary>
        private bool SearchForCOMPort(string comPortFriendlyName, int DevCount)
        {
            bool bRet = false;

            // SQL LIKE pattern matching any PnP device whose caption contains "(COM", as in "USB
            // Serial Port (COM3)".
            const string sDevSearchMatchString = @"%(COM%";
            using (var searcher = new ManagementObjectSearcher($"SELECT * FROM Win32_PnPEntity WHERE Caption like '{sDevSearchMatchString}'"))
            {

                string[] allPortNames = SerialPort.GetPortNames();

                // Captions and hardware IDs come from two separate Get() calls and are paired by
                // index, which relies on both calls listing the devices in the same order.
                var portsVar = searcher.Get().Cast<ManagementBaseObject>().ToList().Select(p => p["Caption"].ToString()).ToList();
                var hardwareIDvar = searcher.Get().Cast<ManagementBaseObject>().ToList().Select(p => p["hardwareid"]).ToList();

                List<string> hardwareIDs = new List<string>();
                for (int i = 0; i < hardwareIDvar.Count; i++)
                {
                    string[] hardwareIDArr = (string[])hardwareIDvar[i];
                    // Each hardwareid value is a string array; only its last entry is searched for
                    // the PID.
                    hardwareIDs.Add(hardwareIDArr.Last());
                }

                // No break on a match, so when several devices carry the same PID the last one in
                // the list sets PortName.
                for (int i = 0; i < hardwareIDs.Count; i++)
                {
                    var PID_str = Get_PID(hardwareIDs[i]);
                    if (PID_str == PID)
                    {
                        var COM_Name = Get_COM_Name(portsVar[i]);

                        if (COM_Name != "")
                        {
                            ser_Port.PortName = COM_Name;
                            ComPortIndex = allPortNames.ToList().IndexOf(ser_Port.PortName);
                            bRet = true;
                        }
                    }
                }
            }

            return bRet;
        }


        private string Get_PID(string deviceId)
        {
            string PID = "";
            // Example: "USB\VID_1234&PID_EA60" gives PIDIndex 13 and Substring(17, 4) returns
            // "EA60". Both markers must be present, otherwise "" is returned.
            int VIDIndex = deviceId.IndexOf("VID_");
            int PIDIndex = deviceId.IndexOf("PID_");

            // check for illegal string
            if (VIDIndex != -1 && PIDIndex != -1)
            {
                PID = deviceId.Substring(PIDIndex + 4, 4);
            }

            return PID;
        }

        private string Get_COM_Name(string friendlyName)
        {
            string COMName = "";
            // Takes the text between the first "(" and the first ")": "USB Serial Port (COM3)"
            // gives "COM3"; with either bracket missing the result is "".
            int COMStart = friendlyName.IndexOf("(");
            int COMEnd = friendlyName.IndexOf(")");

            // check for illegal string
            if (COMStart != -1 && COMEnd != -1)
            {
                COMName = friendlyName.Substring(COMStart + 1, COMEnd - COMStart - 1);
            }

            return COMName;
        }

        /// <summary>
        /// Builds entries like "COM3 - USB Serial Port (COM3)" for every port Windows lists; a port
        /// with no matching WMI caption gets an empty text after the dash.
        /// </summary>
        public static List<string> GetAllSerialPortNames()
        {
            const string sDevSearchMatchString = @"%(COM%";
            using (var searcher = new ManagementObjectSearcher($"SELECT * FROM Win32_PnPEntity WHERE Caption like '{sDevSearchMatchString}'"))
            {

                // Get serial port names like COM1
                string[] ports = SerialPort.GetPortNames();

                var portsVar = searcher.Get().Cast<ManagementBaseObject>().ToList().Select(p => p["Caption"].ToString()).ToList();
                IEnumerable<string> listOfPortsFriendlyNames = portsVar;

                // Matching on the name plus ")" keeps "COM1" from matching a caption ending in
                // "(COM10)".
                return ports.Select(n => $"{n} - {listOfPortsFriendlyNames.FirstOrDefault(s => s.Contains(n + ")"))}").ToList();
            }
        }

        public void CloseCommunication()
        {
            ser_Port.Close();
            ser_Port.Dispose();
        }

        /// <summary>
        /// Accepts either a bare name or an entry from GetAllSerialPortNames, since only the text
        /// before the first space is used. Returns the port's index in GetPortNames, or -1 when it
        /// is not listed; the name is set either way.
        /// </summary>
        public int SetCOMPort(string newPortName)
        {
            string[] sArr = newPortName.Split(' ');
            string[] sArrPorts = SerialPort.GetPortNames();

            ser_Port.PortName = sArr[0];
            int index = sArrPorts.ToList().IndexOf(ser_Port.PortName);

            return index;
        }

        public void SetBaudRate(int newBaudRate)
        {
            ser_Port.BaudRate = newBaudRate;
        }

        public event EventHandler ConnChanged;
        protected virtual void OnConnChanged(EventArgs e)
        {
            EventHandler handler = ConnChanged;
            handler?.Invoke(this, e);
        }


        /// <summary>
        /// Sends the text through the port's encoding; with the port closed it only logs and sends
        /// nothing.
        /// </summary>
        public void WriteToSerialPort(string str)
        {
            if (ser_Port.IsOpen)
            {
                ser_Port.Write(str);
            }
            else
            {
                Console.WriteLine("Serial port is not open !");
            }
        }
        /// <summary>
        /// Returns true only when the whole array was handed to the port; write exceptions are
        /// logged and give false.
        /// </summary>
        public bool WriteToSerialPort(byte[] ba)
        {
            if (ser_Port.IsOpen)
            {
                try
                {
                    ser_Port.Write(ba, 0, ba.Length);
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                Console.WriteLine("Almemo Serial Port is not open !");
            }
            return false;
        }

        public byte[] ReadMessage()
        {
            // Returns only what is already buffered and does not wait, nothing when the port is
            // closed. Characters outside ASCII come back as '?'.
            string sRead = ser_Port.IsOpen ? ser_Port.ReadExisting() : "";
            return System.Text.Encoding.ASCII.GetBytes(sRead);
        }

        /// <summary>
        /// With the port closed the result is a one-byte zero array rather than an empty one.
        /// </summary>
        public byte[] ReadRawBytes()
        {
            byte[] data = new byte[1];

            if (ser_Port.IsOpen)
            {
                int numBytes = ser_Port.BytesToRead;
                // The buffer is sized to what is pending at this moment; bytes arriving later are
                // left for the next read.
                data = new byte[numBytes];

                try
                {
                    ser_Port.Read(data, 0, numBytes);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            return data;
        }

        /// <summary>
        /// Sends the query, waits 100 ms and parses whatever has arrived. The reply must split on
        /// spaces into exactly four parts, and the third is read as an invariant-culture number: "a
        /// b 23.5 c" gives 23.5. Any other shape or a parse error returns 0.
        /// </summary>
        public double ReadTemperature()
        {
            double dTemp = 0;
            WriteToSerialPort("P01");
            Thread.Sleep(100);

            byte[] byteRead = ReadMessage();
            var str_read = System.Text.Encoding.ASCII.GetString(byteRead);
            string[] str_arr = str_read.Split(' ');
            
            if (str_arr.Length == 4)
            {
                try
                {
                    dTemp = double.Parse(str_arr[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                catch
                {
                    Console.WriteLine("error parsing:" + str_read);
                }
            }
            return dTemp;
        }

    }
}
