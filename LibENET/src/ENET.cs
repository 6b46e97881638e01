using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LibENET
{
    /// <summary>
    /// Ethernet client of the device. A command is ASCII text ending in "\r": the code, then its
    /// arguments separated by spaces, numbers in the invariant culture. A text reply is one line
    /// ending in "\r". A binary reply is framed as eElement.START, an Int32 payload length
    /// (little-endian), the payload and eElement.END, so any byte may occur in the payload. A
    /// write is acknowledged with its own code, "ERR" refuses it.
    /// </summary>
    public class ENET
    {
        #region Command codes

        //  code                                       arguments       reply                   member
        const string CMD_RESET = "W_RS";            // -               ack                     ResetDevice
        const string CMD_INIT_STATUS = "R_IS";      // -               0 = ready               WaitForDevStatus
        const string CMD_DEV_TYPE = "R_DT";         // -               <eDevType> <air 0|1>    AssignDevType
        const string CMD_FW_VERSION = "R_FV";       // uP              01.01.001               GetFWVersion
        const string CMD_HMI_LOAD = "R_HL";         // -               int                     GetHMI_LoadStatus
        const string CMD_SER_NO = "R_SN";           // -               text                    GetDeviceSerNo
        const string CMD_MAC = "R_MA";              // -               text                    GetMACAddress
        const string CMD_DEV_STATUS = "R_DS";       // -               DS <hex error word>     GetDeviceStatus
        const string CMD_DIAGNOSE = "R_EC";         // -               EC <hmi> <adc> <cold>.. GetDiagnose
        const string CMD_DIAGNOSE_PC = "R_PC";      // -               PC <hmi resets> ..      GetDiagnosePC
        const string CMD_FAN = "R_FC";              // -               int                     GetFanConnectionState
        const string CMD_USB = "R_US";              // -               U1:n U2:n U3:n          GetUSBStatus
        const string CMD_GET_TIME = "R_TI";         // -               dd.MM.yyyy  HH : mm : ss GetTime
        const string CMD_SET_TIME = "W_TI";         // date time       ack                     SetTime
        const string CMD_NEXT_WARTUNG = "R_NW";     // -               dd.MM.yyyy              GetNextWartungDate
        const string CMD_NEXT_KALIB = "R_NK";       // -               dd.MM.yyyy              GetNextKalibDate
        const string CMD_LAST_SERVICE = "W_LW";     // date            ack                     SetLastWartungAndKalibDate
        const string CMD_INTERVAL = "W_IM";         // days            ack                     SetIntervalMainteance
        const string CMD_NEXT_SERVICE = "W_NW";     // date            ack                     SetNextWartungAndKalibDate
        const string CMD_SET_PAR = "W_DP";          // parNo value     ack                     SetDeviceParameter
        const string CMD_GET_PAR = "R_DP";          // parNo           number                  ReadDeviceParameter, GetPWM_Km, GetAnalog_Km, ReadMotorInertia
        const string CMD_TMC_AMP = "R_TA";          // -               number                  ReadTMCAmp
        const string CMD_ELEC_ANGLE = "R_EA";       // n               number                  GetElectricalAngle
        const string CMD_FRICTION = "R_FP";         // idx             number                  GetFrictionPar
        const string CMD_TMC_TABLE = "R_TM";        // -               binary floats           GetTMC_Params
        const string CMD_AMC = "W_AM";              // idx value       ack                     SetAMC_Param
        const string CMD_PWM_TMC = "W_PT";          // idx value       ack                     SetPWM_TMC_Param
        const string CMD_AMC_TO_DSP = "W_AD";       // -               ack                     SendTIVA_AMC_Params_ToDSP
        const string CMD_PWM_TMC_TO_DSP = "W_PD";   // -               ack                     SendTIVA_PWM_TMC_Params_ToDSP
        const string CMD_FLASH = "W_FL";            // -               ack                     SaveDSP_ParamsToFlash
        const string CMD_RESET_MAGNET = "W_MP";     // -               ack                     ResetMagnetPosition
        const string CMD_STOP_MOTOR = "M_ST";       // -               ack                     StopMotor
        const string CMD_STOP_JOB = "M_SJ";         // -               ack                     StopJob
        const string CMD_ROT_INIT = "M_RI";         // -               ack                     RotationInit
        const string CMD_CR = "M_CR";               // rad/s           ack                     SetCrMode, SetCrModeRPM
        const string CMD_CS = "M_CS";               // Nm              ack                     SetCsMode
        const string CMD_HEATING = "M_HM";          // 0|1             ack                     SetHeatingMode
        const string CMD_OPEN_MON = "M_OM";         // -               ack                     OpenMonitor
        const string CMD_CLOSE_MON = "M_CM";        // -               ack                     CloseMonitor
        const string CMD_MONITOR_MAGNET = "M_SM";   // HubMagnetPos    ack                     SwitchMonitorMode
        const string CMD_HUB_MAGNET = "M_HB";       // HubMagnetPos    ack                     MoveHubMagnet
        const string CMD_HUB_MAGNET_M60 = "M_H6";   // HubMagnetPos    ack                     MoveHubMagnetMARS60
        const string CMD_ROT_BUF_RESET = "M_RB";    // -               ack                     MARS60_ResetRotBuffer
        const string CMD_ROT_BUF_ENABLE = "M_EB";   // -               ack                     MARS60_EnableRotBuffer
        const string CMD_SENSOR_NONE = "S_SN";      // -               ack                     SetSensorNone
        const string CMD_CORRECTION = "M_CC";       // eCorrections 0|1 ack                    ChangeCorrection
        const string CMD_PWM_ONLY = "M_PO";         // 0|1             ack                     SendIsPWMOnly
        const string CMD_FRICTION_DET = "M_FD";     // -               ack                     StartFrictionDetection
        const string CMD_ROT_STATUS = "R_RO";       // -               0 = finished            GetRotStatus
        const string CMD_TMC_DET = "M_TD";          // -               text                    StartTMC_Detection
        const string CMD_INERTIA_DET = "M_ID";      // -               ack                     StartInertiaDetection
        const string CMD_INERTIA_TOOL = "M_IT";     // -               ack                     StartInertiaDetectionWithTool
        const string CMD_INERTIA_STATUS = "R_IN";   // -               <new> <old> <code>      ReadInertiaStatus
        const string CMD_BR_DATA = "R_BR";          // -               binary BR_Data          GetBrData
        const string CMD_SENS_DATA = "S_RS";        // -               binary SensData         GetSensData
        const string CMD_ALL_TEMP = "R_AT";         // -               binary ReadAllTempData  GetAllTempData
        const string CMD_TEMP_DETAIL = "R_TD";      // -               binary TempDetailBinData ReadTemperatureDetail
        const string CMD_TEMP = "R_TE";             // -               degC                    GetTemperature
        const string CMD_TEMP_TYPE = "R_TT";        // -               text                    GetTempDevType
        const string CMD_SET_TEMP = "W_TP";         // degC            ack                     SetTemperature
        const string CMD_TEMP_CONTROL = "W_TC";     // 0|1             ack                     StartTemperatureControl, StopTemperatureControl
        const string CMD_AIR = "R_AP";              // -               number                  GetAirPressure
        const string CMD_FN_RAW = "R_FR";           // -               number                  GetFnRaw
        const string CMD_FN_AVE = "R_FM";           // -               N                       GetFnMovAve
        const string CMD_GET_FN_GAIN = "R_FG";      // -               number                  GetFnGain
        const string CMD_SET_FN_GAIN = "W_FG";      // gain (float)    ack                     SetFnGain
        const string CMD_RESET_FN = "W_FN";         // -               ack                     ResetFN
        const string CMD_FN_LIMITS = "R_FL";        // -               text                    ReadFnSensorLimits
        const string CMD_LIFT_INIT = "L_IN";        // -               ack                     SendLiftInit
        const string CMD_LIFT_UP = "L_UP";          // -               ack                     SendLiftUp
        const string CMD_LIFT_DOWN = "L_DN";        // -               ack                     SendLiftDown
        const string CMD_LIFT_STOP = "L_ST";        // 0|1             ack                     StopLift
        const string CMD_NULL_SEARCH = "L_NS";      // -               ack                     NullSearch
        const string CMD_GAP = "L_GG";              // m               ack                     GoToGap
        const string CMD_LIFT_SPEED = "L_SP";       // mm/s            ack                     SetLiftSpeed
        const string CMD_LIFT_POS = "R_LP";         // -               mm                      GetLiftPos
        const string CMD_LIFT_GAP = "R_LG";         // -               mm                      GetLiftGap
        const string CMD_LIFT_STATUS = "R_LS";      // -               int                     GetLiftStatus
        const string CMD_LIFT_LIMITS = "R_LL";      // -               text                    GetLiftLimitSwichtStatus

        #endregion

        #region Variables

        private readonly string deviceAddress;
        private readonly int devicePort;
        private readonly object sync = new object();
        private TcpClient client;
        private NetworkStream stream;
        private string logFile;

        /// <summary>
        /// FW1 (TIVA) version of the device, set by the firmware update.
        /// </summary>
        public string fwVersion { get; set; }

        #endregion

        #region Ctor

        public ENET(string deviceAddress, int devicePort)
        {
            this.deviceAddress = deviceAddress;
            this.devicePort = devicePort;
        }

        #endregion

        #region Connection and identity

        /// <summary>
        /// Opens the link. With bReconnect an open link is dropped first, as after a reset.
        /// Returns 0 when connected, 1 when the device can't be reached.
        /// </summary>
        public int Connect(bool bReconnect)
        {
            lock (sync)
            {
                if (bReconnect || client == null || !client.Connected)
                {
                    client?.Close();
                    try
                    {
                        client = new TcpClient();
                        client.ReceiveTimeout = 5000;
                        client.SendTimeout = 5000;
                        client.Connect(deviceAddress, devicePort);
                        stream = client.GetStream();
                    }
                    catch (SocketException ex)
                    {
                        WriteToLogFile("Connect to " + deviceAddress + ":" + devicePort + " failed: " + ex.Message);
                        client.Close();
                        client = null;
                        return 1;
                    }
                }
                return 0;
            }
        }

        public void ResetDevice() { SendCommand(CMD_RESET); }

        public void SetLogFile(string path) { logFile = path; }

        /// <summary>
        /// Returns eDevType.Unknown when the reply names no type.
        /// </summary>
        public eDevType AssignDevType(ref bool isAirDevice)
        {
            string[] parts = SendCommand(CMD_DEV_TYPE).Split(' ');
            int devType;
            if (parts.Length < 2 || !int.TryParse(parts[0], out devType) || !Enum.IsDefined(typeof(eDevType), devType))
            {
                return eDevType.Unknown;
            }
            isAirDevice = parts[1] == "1";
            return (eDevType)devType;
        }

        public string GetFWVersion(int uP) { return SendCommand(CMD_FW_VERSION, uP); }

        public int GetHMI_LoadStatus() { return (int)ReadNumber(CMD_HMI_LOAD); }

        public string GetDeviceSerNo() { return SendCommand(CMD_SER_NO); }

        public string GetMACAddress() { return SendCommand(CMD_MAC); }

        public string GetDeviceStatus() { return SendCommand(CMD_DEV_STATUS); }

        public string GetDiagnose() { return SendCommand(CMD_DIAGNOSE); }

        /// <summary>
        /// Returns the reply and sets hmiResetCount to its second token, the HMI resets counted.
        /// </summary>
        public string GetDiagnosePC(ref int hmiResetCount)
        {
            string reply = SendCommand(CMD_DIAGNOSE_PC);
            string[] parts = reply.Split(' ');
            if (parts.Length > 1)
            {
                int.TryParse(parts[1], out hmiResetCount);
            }
            return reply;
        }

        public int GetFanConnectionState() { return (int)ReadNumber(CMD_FAN); }

        public string GetUSBStatus() { return SendCommand(CMD_USB); }

        /// <summary>
        /// The raw reply with its "\r", e.g. "13.12.2026  20 : 55 : 00\r".
        /// </summary>
        public string GetTime() { return Exchange(CMD_GET_TIME, false); }

        public void SetTime(DateTime t) { SendCommand(CMD_SET_TIME, t.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)); }

        public string GetNextWartungDate() { return SendCommand(CMD_NEXT_WARTUNG); }

        public string GetNextKalibDate() { return SendCommand(CMD_NEXT_KALIB); }

        public void SetLastWartungAndKalibDate(DateTime d) { SendCommand(CMD_LAST_SERVICE, d.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)); }

        public void SetIntervalMainteance(int days) { SendCommand(CMD_INTERVAL, days); }

        public void SetNextWartungAndKalibDate(DateTime d) { SendCommand(CMD_NEXT_SERVICE, d.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)); }

        /// <summary>
        /// Sends cmd as it is and returns the payload of the binary reply, or an empty array when
        /// the device answers with text.
        /// </summary>
        public byte[] GetBinaryFromENET(string cmd) { return ReadBinary(cmd); }

        /// <summary>
        /// Polls the init status every 250 ms. Returns 0 once the device reports ready (0), 1 when
        /// timeoutMs runs out first.
        /// </summary>
        public async Task<int> WaitForDevStatus(int timeoutMs, bool isAirDevice)
        {
            WriteToLogFile("Waiting for device status, air bearing: " + isAirDevice);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                if (SendCommand(CMD_INIT_STATUS) == "0")
                {
                    return 0;
                }
                await Task.Delay(250);
            } while (watch.ElapsedMilliseconds < timeoutMs);
            return 1;
        }

        #endregion

        #region Device parameters

        public bool SetDeviceParameter(int parNo, double value) { return IsAck(CMD_SET_PAR, SendCommand(CMD_SET_PAR, parNo, value)); }

        public bool SetDeviceParameter(eDevPar par, double value) { return SetDeviceParameter((int)par, value); }

        public double ReadDeviceParameter(int parNo) { return ReadNumber(CMD_GET_PAR, parNo); }

        public double GetPWM_Km() { return ReadDeviceParameter((int)eDevPar.PWM_Km); }

        public double GetAnalog_Km() { return ReadDeviceParameter((int)eDevPar.Analog_Km); }

        public double ReadMotorInertia() { return ReadDeviceParameter((int)eDevPar.J_MOTOR); }

        public double ReadTMCAmp() { return ReadNumber(CMD_TMC_AMP); }

        public string GetElectricalAngle(int n) { return SendCommand(CMD_ELEC_ANGLE, n); }

        /// <summary>
        /// idx 1 to 3 are the PWM A, B and C, 4 to 6 the analog ones, which only MARS has: other
        /// types get 0 for those without asking.
        /// </summary>
        public double GetFrictionPar(int idx, eDevType devType)
        {
            if (idx > 3 && devType != eDevType.MARS)
            {
                return 0;
            }
            return ReadNumber(CMD_FRICTION, idx);
        }

        /// <summary>
        /// Element 0 is the point count, elements 1 and on the table.
        /// </summary>
        public List<double> GetTMC_Params()
        {
            byte[] payload = ReadBinary(CMD_TMC_TABLE);
            List<double> retVal = new List<double>();
            for (int i = 0; i + 4 <= payload.Length; i += 4)
            {
                retVal.Add(BitConverter.ToSingle(payload, i));
            }
            return retVal;
        }

        public bool SetAMC_Param(int idx, double val) { return IsAck(CMD_AMC, SendCommand(CMD_AMC, idx, val)); }

        public bool SetPWM_TMC_Param(int idx, double val) { return IsAck(CMD_PWM_TMC, SendCommand(CMD_PWM_TMC, idx, val)); }

        public void SendTIVA_AMC_Params_ToDSP() { SendCommand(CMD_AMC_TO_DSP); }

        public void SendTIVA_PWM_TMC_Params_ToDSP() { SendCommand(CMD_PWM_TMC_TO_DSP); }

        public void SaveDSP_ParamsToFlash() { SendCommand(CMD_FLASH); }

        public void ResetMagnetPosition() { SendCommand(CMD_RESET_MAGNET); }

        #endregion

        #region Motor, modes and corrections

        public void StopMotor() { SendCommand(CMD_STOP_MOTOR); }

        public void StopJob() { SendCommand(CMD_STOP_JOB); }

        public void RotationInit() { SendCommand(CMD_ROT_INIT); }

        public void SetCrMode(double omega_radPerSec) { SendCommand(CMD_CR, omega_radPerSec); }

        public void SetCrModeRPM(double rpm) { SetCrMode(rpm * Math.PI / 30.0); }

        public void SetCsMode(double torque_Nm) { SendCommand(CMD_CS, torque_Nm); }

        public void SetHeatingMode(int on) { SendCommand(CMD_HEATING, on); }

        public void OpenMonitor() { SendCommand(CMD_OPEN_MON); }

        public void CloseMonitor() { SendCommand(CMD_CLOSE_MON); }

        public void SwitchMonitorMode(HubMagnetPos pos) { SendCommand(CMD_MONITOR_MAGNET, (int)pos); }

        public void MoveHubMagnet(HubMagnetPos pos) { SendCommand(CMD_HUB_MAGNET, (int)pos); }

        public void MoveHubMagnetMARS60(HubMagnetPos pos) { SendCommand(CMD_HUB_MAGNET_M60, (int)pos); }

        public void MARS60_ResetRotBuffer() { SendCommand(CMD_ROT_BUF_RESET); }

        public void MARS60_EnableRotBuffer() { SendCommand(CMD_ROT_BUF_ENABLE); }

        public void SetSensorNone() { SendCommand(CMD_SENSOR_NONE); }

        public void ChangeCorrection(eCorrections corr, bool on) { SendCommand(CMD_CORRECTION, (int)corr, on ? 1 : 0); }

        public void SendIsPWMOnly(bool pwmOnly) { SendCommand(CMD_PWM_ONLY, pwmOnly ? 1 : 0); }

        public void StartFrictionDetection() { SendCommand(CMD_FRICTION_DET); }

        public string GetRotStatus() { return SendCommand(CMD_ROT_STATUS); }

        public string StartTMC_Detection() { return SendCommand(CMD_TMC_DET); }

        public void StartInertiaDetection() { SendCommand(CMD_INERTIA_DET); }

        public void StartInertiaDetectionWithTool() { SendCommand(CMD_INERTIA_TOOL); }

        public string ReadInertiaStatus() { return SendCommand(CMD_INERTIA_STATUS); }

        #endregion

        #region Measurements

        public BR_Data GetBrData(eDevType devType) { return new BR_Data(ReadBinary(CMD_BR_DATA), devType); }

        public SensData GetSensData(eDevType devType) { return new SensData(ReadBinary(CMD_SENS_DATA), devType); }

        public ReadAllTempData GetAllTempData(eDevType devType) { return new ReadAllTempData(ReadBinary(CMD_ALL_TEMP)); }

        public TempDetailBinData ReadTemperatureDetail() { return new TempDetailBinData(ReadBinary(CMD_TEMP_DETAIL)); }

        public double GetTemperature() { return ReadNumber(CMD_TEMP); }

        public string GetTempDevType() { return SendCommand(CMD_TEMP_TYPE); }

        public bool SetTemperature(float celsius) { return IsAck(CMD_SET_TEMP, SendCommand(CMD_SET_TEMP, celsius)); }

        public bool StartTemperatureControl() { return IsAck(CMD_TEMP_CONTROL, SendCommand(CMD_TEMP_CONTROL, 1)); }

        public void StopTemperatureControl() { SendCommand(CMD_TEMP_CONTROL, 0); }

        public double GetAirPressure() { return ReadNumber(CMD_AIR); }

        public double GetFnRaw() { return ReadNumber(CMD_FN_RAW); }

        public double GetFnMovAve() { return ReadNumber(CMD_FN_AVE); }

        public double GetFnGain() { return ReadNumber(CMD_GET_FN_GAIN); }

        /// <summary>
        /// The device keeps the gain as a float.
        /// </summary>
        public void SetFnGain(double gain) { SendCommand(CMD_SET_FN_GAIN, (float)gain); }

        public void ResetFN() { SendCommand(CMD_RESET_FN); }

        public string ReadFnSensorLimits() { return SendCommand(CMD_FN_LIMITS); }

        #endregion

        #region Lift

        public void SendLiftInit() { SendCommand(CMD_LIFT_INIT); }

        public void SendLiftUp() { SendCommand(CMD_LIFT_UP); }

        public void SendLiftDown() { SendCommand(CMD_LIFT_DOWN); }

        public void StopLift(bool b) { SendCommand(CMD_LIFT_STOP, b ? 1 : 0); }

        public void NullSearch() { SendCommand(CMD_NULL_SEARCH); }

        public void GoToGap(double gap_m) { SendCommand(CMD_GAP, gap_m); }

        public void SetLiftSpeed(double mmPerSec) { SendCommand(CMD_LIFT_SPEED, mmPerSec); }

        public double GetLiftPos() { return ReadNumber(CMD_LIFT_POS); }

        public double GetLiftGap() { return ReadNumber(CMD_LIFT_GAP); }

        public int GetLiftStatus() { return (int)ReadNumber(CMD_LIFT_STATUS); }

        public string GetLiftLimitSwichtStatus() { return SendCommand(CMD_LIFT_LIMITS); }

        #endregion

        #region Wire

        /// <summary>
        /// Sends the command with its arguments and returns the text reply without its "\r".
        /// </summary>
        private string SendCommand(string code, params object[] args)
        {
            string cmd = code;
            foreach (object arg in args)
            {
                cmd += " " + Convert.ToString(arg, CultureInfo.InvariantCulture);
            }
            return Exchange(cmd, false).TrimEnd('\r');
        }

        /// <summary>
        /// 0 when the reply is no number, as the empty reply of a failed command.
        /// </summary>
        private double ReadNumber(string code, params object[] args)
        {
            double.TryParse(SendCommand(code, args), NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
            return value;
        }

        private static bool IsAck(string code, string reply)
        {
            return reply == code;
        }

        private byte[] ReadBinary(string cmd)
        {
            return Encoding.Latin1.GetBytes(Exchange(cmd, true));
        }

        /// <summary>
        /// One command and its reply under one lock, so that callers on several threads keep
        /// requests and replies paired. With isBinary a framed reply is unpacked to its payload;
        /// a text reply, always kept as it came, then gives an empty payload. Latin1 maps each
        /// byte to one char and back. Before Connect, or on a link the device has dropped, the
        /// command fails: it is logged and gets an empty reply until Connect opens the link again.
        /// </summary>
        private string Exchange(string cmd, bool isBinary)
        {
            lock (sync)
            {
                if (stream == null)
                {
                    WriteToLogFile(cmd + " failed: not connected to " + deviceAddress + ":" + devicePort);
                    return "";
                }
                try
                {
                    return ExchangeOnLink(cmd, isBinary);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    WriteToLogFile(cmd + " failed: " + ex.Message);
                    client.Close();
                    client = null;
                    stream = null;
                    return "";
                }
            }
        }

        private string ExchangeOnLink(string cmd, bool isBinary)
        {
            WriteToLogFile("-> " + cmd);
            byte[] bytes = Encoding.ASCII.GetBytes(cmd + "\r");
            stream.Write(bytes, 0, bytes.Length);

            int first = ReadByte();
            if (first == (int)eElement.START)
            {
                byte[] payload = ReadExactly(BitConverter.ToInt32(ReadExactly(4), 0));
                if (ReadByte() != (int)eElement.END)
                {
                    throw new IOException("Binary reply to " + cmd + " does not end with " + eElement.END);
                }
                WriteToLogFile("<- " + payload.Length + " bytes");
                return Encoding.Latin1.GetString(payload);
            }

            StringBuilder reply = new StringBuilder();
            reply.Append((char)first);
            while (first != '\r')
            {
                first = ReadByte();
                reply.Append((char)first);
            }
            WriteToLogFile("<- " + reply.ToString().TrimEnd('\r'));
            return isBinary ? "" : reply.ToString();
        }

        private int ReadByte()
        {
            int b = stream.ReadByte();
            if (b < 0)
            {
                throw new IOException("Connection to " + deviceAddress + ":" + devicePort + " closed");
            }
            return b;
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        private void WriteToLogFile(string text)
        {
            if (logFile != null)
            {
                File.AppendAllText(logFile, DateTime.Now.ToString("HH:mm:ss.fff") + " " + text + Environment.NewLine);
            }
        }

        #endregion
    }
}
