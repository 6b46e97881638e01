// A plain stand-in for the rheometer, not the device: it listens on 127.0.0.1, takes the
// commands of LibENET.ENET (the table at the top of ENET.cs) and answers each from a small
// state that the commands themselves set. Motor, lift and detections are only bookkeeping.
// Start: dotnet run --project stubs/DeviceStandIn -- <port> [MARS|VTIQ|MARS60] [air|ball]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LibENET;

namespace DeviceStandIn
{
    public class Device
    {
        const string SensWrite = "S_WS ";
        const int SensBlockSize = 152;
        const double LiftTop = 0, LiftBottom = 230, DetectionSeconds = 1;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public readonly eDevType DevType;
        public readonly bool IsAir;
        /// <summary>
        /// Touches on the HMI, as T_TS reports them: X, Y, EvType, NoTouchP, Hour, Min, Sec.
        /// </summary>
        public readonly List<ushort[]> Touches = new List<ushort[]>();

        readonly object sync = new object();
        readonly DateTime started = DateTime.Now;
        readonly double[] pars = new double[60];
        readonly Dictionary<int, bool> corrections = new Dictionary<int, bool>();
        readonly float[] amc = new float[514], pwmTmc = new float[514];
        float[] tmc = new float[513];
        byte[] sensBlock = new byte[SensBlockSize];
        TimeSpan clockOffset;
        DateTime nextWartung, nextKalib;
        int hmiResets;
        bool clockSet, pwmOnly, heating, monitor, tempControl, liftReferenced;
        int motorMode, magnetPos, detection;
        double omega, torque, phiAbs, tempSet = 20, fnGain = 24.4e-3f, fnOffset, liftPos, liftSpeed, nullPos = LiftBottom, newInertia;
        double[] friction = new double[7];
        DateTime motorSince = DateTime.Now, liftSince = DateTime.Now, detectionUntil = DateTime.MinValue, readyAt = DateTime.Now;
        TcpListener listener;

        public Device(eDevType devType, bool isAir)
        {
            DevType = devType;
            IsAir = isAir;
            // The firmware's own raw data mode: 2 on MARS, 4 on the others.
            pars[(int)eDevPar.RAWDATA] = devType == eDevType.MARS ? 2 : 4;
            tmc[0] = 512;
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0], Inv);
            eDevType devType = args.Length > 1 ? Enum.Parse<eDevType>(args[1], true) : eDevType.MARS;
            bool isAir = args.Length > 2 && args[2].Equals("air", StringComparison.OrdinalIgnoreCase);
            var device = new Device(devType, isAir);
            device.Start(port);
            Console.WriteLine("Device stand-in " + devType + (isAir ? " air" : " ball") + " on 127.0.0.1:" + port);
            Task.Delay(-1).Wait();
        }

        /// <summary>
        /// Listens on 127.0.0.1 and returns the port, which port 0 lets the system choose.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(AcceptLoop);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop() { listener.Stop(); }

        async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                // A thread of its own, as a client may keep its link open for the whole run.
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var cmd = new List<byte>();
                int b;
                try
                {
                    while ((b = stream.ReadByte()) >= 0)
                    {
                        cmd.Add((byte)b);
                        // S_WS carries the binary sensor block and ends with Int32 13, so it is
                        // taken by its length, every other command by its "\r".
                        bool isSensWrite = cmd.Count >= SensWrite.Length && Encoding.ASCII.GetString(cmd.ToArray(), 0, SensWrite.Length) == SensWrite;
                        if (isSensWrite ? cmd.Count < SensWrite.Length + SensBlockSize + 4 : b != '\r')
                        {
                            continue;
                        }
                        byte[] reply;
                        bool reset = false;
                        lock (sync)
                        {
                            reply = isSensWrite ? WriteSensBlock(cmd.ToArray()) : Answer(Encoding.ASCII.GetString(cmd.ToArray()).TrimEnd('\r'), out reset);
                        }
                        stream.Write(reply, 0, reply.Length);
                        cmd.Clear();
                        if (reset)
                        {
                            return;
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        byte[] WriteSensBlock(byte[] cmd)
        {
            sensBlock = cmd.Skip(SensWrite.Length).Take(SensBlockSize).ToArray();
            return Text("S_WS");
        }

        /// <summary>
        /// Answers one command line. reset tells the caller to drop the link, as a reset does.
        /// </summary>
        byte[] Answer(string line, out bool reset)
        {
            reset = false;
            string[] a = line.Split(' ');
            string code = a[0];
            Advance();
            switch (code)
            {
                case "W_RS":
                    reset = true;
                    StopMotion();
                    tempControl = false;
                    readyAt = DateTime.Now.AddSeconds(DetectionSeconds);
                    return Ack(code);
                case "R_IS": return Text(DateTime.Now >= readyAt ? "0" : "1");
                case "R_DT": return Text((int)DevType + " " + (IsAir ? 1 : 0));
                case "R_FV": return Text("0" + a[1] + ".0" + (int)DevType + ".00" + a[1]);
                case "R_HL": return Text("0");
                case "R_SN": return Text("SN" + ((int)DevType).ToString("00") + ((int)pars[(int)eDevPar.TIVA_EBOX_SN]).ToString("0000", Inv));
                case "R_MA": return Text("00-50-C2-" + ((int)DevType).ToString("X2") + "-00-01");
                case "R_DS": return Text("DS " + (clockSet ? 0 : 8).ToString("X"));
                case "R_EC": return Text("EC " + hmiResets + " 0 " + (DevType == eDevType.VTIQ ? 1 : 0) + " 0");
                case "R_PC": return Text("PC " + hmiResets + " " + corrections.Count(c => c.Value));
                case "R_FC": return Text(DevType == eDevType.MARS ? "1" : "0");
                case "R_US": return Text(DevType == eDevType.VTIQ ? "U1:3 U2:4 U3:0" : "U1:0 U2:0 U3:0");
                case "R_TI": return Text((DateTime.Now + clockOffset).ToString("dd.MM.yyyy  HH : mm : ss", Inv));
                case "W_TI":
                    clockOffset = DateTime.ParseExact(a[1] + " " + a[2], "dd.MM.yyyy HH:mm:ss", Inv) - DateTime.Now;
                    clockSet = true;
                    return Ack(code);
                case "R_NW": return Text(nextWartung.ToString("dd.MM.yyyy", Inv));
                case "R_NK": return Text(nextKalib.ToString("dd.MM.yyyy", Inv));
                case "W_LW":
                case "W_IM": return Ack(code);
                case "W_NW": nextWartung = nextKalib = Date(a[1]); return Ack(code);
                case "W_DP":
                    if (Int(a[1]) < 0 || Int(a[1]) >= pars.Length) return Text("ERR");
                    pars[Int(a[1])] = (float)Num(a[2]);
                    return Ack(code);
                case "R_DP": return Int(a[1]) >= 0 && Int(a[1]) < pars.Length ? Number(pars[Int(a[1])]) : Text("ERR");
                case "R_TA": return Number(tmc.Skip(1).Select(v => Math.Abs(v)).Max());
                case "R_EA": return Number(pars[Int(a[1]) == 1 ? (int)eDevPar.Elec_Angle_Diff : (int)eDevPar.PWM_Elec_Angle]);
                case "R_FP": return Number(friction[Int(a[1])]);
                case "R_TM": return Frame(Floats(tmc));
                case "W_AM": return SetTable(amc, a, code);
                case "W_PT": return SetTable(pwmTmc, a, code);
                case "W_AD":
                case "W_PD":
                case "W_FL": return Ack(code);
                case "W_MP":
                    pars[(int)eDevPar.Elec_Angle_Diff] = 0;
                    pars[(int)eDevPar.PWM_Elec_Angle] = 0;
                    return Ack(code);
                case "M_ST": StopMotion(); return Ack(code);
                case "M_SJ": StopMotion(); detection = 0; return Ack(code);
                case "M_RI": StopMotion(); motorMode = 1; return Ack(code);
                case "M_CR": motorMode = 2; omega = Num(a[1]); torque = 0; return Ack(code);
                case "M_CS": motorMode = 3; torque = Num(a[1]); omega = 0; return Ack(code);
                case "M_HM": heating = Int(a[1]) != 0; return Ack(code);
                case "M_OM": monitor = true; return Ack(code);
                case "M_CM": monitor = false; return Ack(code);
                case "M_SM":
                case "M_HB":
                case "M_H6": magnetPos = Int(a[1]); return Ack(code);
                case "M_RB":
                case "M_EB": return Ack(code);
                case "S_SN": sensBlock = new byte[SensBlockSize]; return Ack(code);
                case "M_CC": corrections[Int(a[1])] = Int(a[2]) != 0; return Ack(code);
                case "M_PO": pwmOnly = Int(a[1]) != 0; return Ack(code);
                case "M_FD": StartDetection(1); return Ack(code);
                case "R_RO": return Text(detection != 0 ? "1" : omega != 0 ? "2" : "0");
                case "M_TD": StartDetection(2); return Text("TMC detection started");
                case "M_ID":
                case "M_IT": StartDetection(3); newInertia = 0; return Ack(code);
                case "R_IN":
                    return Text(newInertia.ToString("R", Inv) + " " + pars[(int)eDevPar.J_MOTOR].ToString("R", Inv) + " " + (newInertia != 0 ? 4 : 0));
                case "R_BR": return Frame(BrRecord());
                case "S_RS":
                    // The reply repeats the code before the block; MARS60 adds 13 bytes of its IC.
                    return Frame(Encoding.ASCII.GetBytes(code).Concat(new byte[DevType == eDevType.MARS60 ? 13 : 0]).Concat(sensBlock).ToArray());
                case "R_AT":
                    return Frame(Floats(new[] { (float)Temperature(), (float)Temperature(), (float)Temperature(), (float)Temperature(), (float)tempSet, tempControl ? 1f : 0f, (float)Temperature() }));
                case "R_TD": return Frame(TempDetail());
                case "R_TE": return Number(Temperature());
                case "R_TT": return Text(TempModule());
                case "W_TP": tempSet = Num(a[1]); return Ack(code);
                case "W_TC": tempControl = Int(a[1]) != 0; return Ack(code);
                case "R_AP": return Number(IsAir ? 2.0 : 0.0);
                case "R_FR": return Number(-fnOffset);
                case "R_FM": return Number((-fnOffset) * fnGain);
                case "R_FG": return Number(fnGain);
                case "W_FG": fnGain = (float)Num(a[1]); return Ack(code);
                case "W_FN": fnOffset = 0; return Ack(code);
                case "R_FL": return Text("FN gain " + fnGain.ToString("R", Inv) + " raw -73 20");
                case "L_IN": liftSpeed = 0; liftPos = LiftTop; liftReferenced = true; return Ack(code);
                case "L_UP": liftSpeed = 0; liftPos = LiftTop; return Ack(code);
                case "L_DN": liftSpeed = 0; liftPos = LiftBottom; return Ack(code);
                case "L_ST": liftSpeed = 0; return Ack(code);
                case "L_NS": liftSpeed = 0; nullPos = LiftBottom; liftPos = nullPos; return Ack(code);
                case "L_GG": liftSpeed = 0; liftPos = Math.Max(LiftTop, nullPos - Num(a[1]) * 1000); return Ack(code);
                case "L_SP": liftSpeed = Num(a[1]); return Ack(code);
                case "R_LP": return Number(liftPos);
                case "R_LG": return Number(nullPos - liftPos);
                case "R_LS": return Text(((liftReferenced ? 1 : 0) | (liftSpeed != 0 ? 256 : 0)).ToString(Inv));
                case "R_LL": return Text("UP:" + (liftPos <= LiftTop ? 1 : 0) + " DOWN:" + (liftPos >= LiftBottom ? 1 : 0));
                case "T_TS":
                    var touch = new List<ushort> { (ushort)Touches.Count, (ushort)Touches.Count };
                    Touches.ForEach(t => touch.AddRange(t));
                    return Frame(touch.SelectMany(BitConverter.GetBytes).ToArray());
                default: return Text("ERR");
            }
        }

        /// <summary>
        /// Moves the motor angle and the lift on by the time since the last command, and ends a
        /// detection whose time is up with its result.
        /// </summary>
        void Advance()
        {
            DateTime now = DateTime.Now;
            phiAbs = (phiAbs + omega * (now - motorSince).TotalSeconds) % (2 * Math.PI);
            motorSince = now;
            liftPos = Math.Min(LiftBottom, Math.Max(LiftTop, liftPos + liftSpeed * (now - liftSince).TotalSeconds));
            if ((liftPos == LiftTop && liftSpeed < 0) || (liftPos == LiftBottom && liftSpeed > 0)) liftSpeed = 0;
            liftSince = now;
            if (detection == 0 || now < detectionUntil) return;
            if (detection == 1)
            {
                // τ = A·ω² + B·ω + C: PWM A, B, C at 1..3, analog at 4..6.
                friction = new[] { 0, 0, 3e-5, IsAir ? 1e-6 : 1.5e-4, 0, 3e-5, 0 };
            }
            else if (detection == 2)
            {
                for (int i = 1; i < tmc.Length; i++) tmc[i] = (float)(2e-6 * Math.Sin(4 * 2 * Math.PI * (i - 1) / 512));
            }
            else
            {
                newInertia = pars[(int)eDevPar.J_MOTOR] != 0 ? pars[(int)eDevPar.J_MOTOR] : (IsAir ? 4.5e-5 : 3.25e-5);
            }
            detection = 0;
        }

        void StartDetection(int kind)
        {
            detection = kind;
            detectionUntil = DateTime.Now.AddSeconds(DetectionSeconds);
        }

        void StopMotion()
        {
            motorMode = 0;
            omega = 0;
            torque = 0;
        }


        string TempModule()
        {
            if (DevType == eDevType.PELTIER) return "TM-PE-P-V1.0";
            return DevType == eDevType.MARS ? "TP:K2TP-P15-12|TP:----" : "TP:K2TP-P15-12";
        }

        double Temperature() { return tempControl ? tempSet : 20.0; }

        byte[] BrRecord()
        {
            bool mars = DevType == eDevType.MARS;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((short)motorMode);
            w.Write((short)(detection != 0 ? 1 : 0));
            w.Write((int)(DateTime.Now - started).TotalSeconds);
            w.Write((float)(DateTime.Now - started).TotalSeconds);
            w.Write((float)Temperature());
            if (mars) w.Write((float)Temperature());
            w.Write((float)torque);
            w.Write((float)0);
            w.Write((float)phiAbs);
            w.Write((float)omega);
            w.Write((float)((nullPos - liftPos) / 1000));
            w.Write((float)(heating ? 30.0 : 25.0));
            w.Write((short)0);
            w.Write((short)magnetPos);
            if (mars)
            {
                w.Write((float)((-fnOffset) * fnGain));
                w.Write((float)Temperature());
                w.Write((float)25.0);
                w.Write((float)25.0);
                w.Write((float)torque);
            }
            w.Write((float)(pwmOnly ? 1 : 0));
            w.Write((float)(monitor ? 1 : 0));
            w.Write((float)Temperature());
            w.Write((float)tempSet);
            return ms.ToArray();
        }

        byte[] TempDetail()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            for (int zone = 0; zone < 2; zone++)
            {
                // TempCntrlData: 9 floats, 2 Int32, 7 floats, 6 Int32 counters.
                foreach (double f in new[] { Temperature(), Temperature(), Temperature(), 0, Temperature(), tempSet, tempSet, tempControl ? 0.5 : 0, 0 }) w.Write((float)f);
                w.Write(tempControl ? 1 : 0);
                w.Write(0);
                foreach (double f in new[] { tempControl ? 1 : 0, Temperature(), tempControl ? 1.0 : 0, 0, 100, 2.5, 2.5 }) w.Write((float)f);
                for (int i = 0; i < 6; i++) w.Write(0);
                // WT_Data: 5 floats.
                foreach (double f in new[] { Temperature(), tempSet, 0, Temperature(), 0 }) w.Write((float)f);
            }
            return ms.ToArray();
        }

        byte[] SetTable(float[] table, string[] a, string code)
        {
            int idx = Int(a[1]);
            if (idx < 0 || idx >= table.Length) return Text("ERR");
            table[idx] = (float)Num(a[2]);
            return Ack(code);
        }

        static int Int(string s) { return int.Parse(s, Inv); }
        static double Num(string s) { return double.Parse(s, NumberStyles.Float, Inv); }
        static DateTime Date(string s) { return DateTime.ParseExact(s, "dd.MM.yyyy", Inv); }
        static byte[] Floats(float[] values) { return values.SelectMany(BitConverter.GetBytes).ToArray(); }
        static byte[] Ack(string code) { return Text(code); }
        static byte[] Text(string s) { return Encoding.ASCII.GetBytes(s + "\r"); }
        static byte[] Number(double v) { return Text(v.ToString("R", Inv)); }

        static byte[] Frame(byte[] payload)
        {
            return new[] { (byte)eElement.START }.Concat(BitConverter.GetBytes(payload.Length)).Concat(payload).Concat(new[] { (byte)eElement.END }).ToArray();
        }
    }
}
