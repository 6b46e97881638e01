// A plain stand-in for the Almemo thermometer, not the instrument: it opens one end of a serial
// link (e.g. a pty made by socat) and answers each "P01" with the temperature it was given, as
// four space-separated fields of which Lib_IQ_EoL.DevAlmemo.ReadTemperature parses the third.
// Start: dotnet run --project stubs/AlmemoStandIn -- <pty path> <temperature>
using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

namespace AlmemoStandIn
{
    public class Almemo
    {
        const string Command = "P01";
        SerialPort port;
        string reply;

        public static void Main(string[] args)
        {
            double temperature = double.Parse(args[1], CultureInfo.InvariantCulture);
            new Almemo().Start(args[0], temperature);
            Console.WriteLine("Almemo stand-in on " + args[0] + " answering P01 with " + temperature.ToString(CultureInfo.InvariantCulture));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(string portName, double temperature)
        {
            reply = "01 T " + temperature.ToString(CultureInfo.InvariantCulture) + " C";
            port = new SerialPort(portName, 9600);
            port.Open();
            // Its own thread, not DataReceived on the thread pool: DevAlmemo waits only 100 ms.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() { port.Close(); }

        void Serve()
        {
            // DevAlmemo sends "P01" with no terminator, so commands are found in the stream.
            string pending = "";
            char[] buffer = new char[64];
            try
            {
                int n;
                while ((n = port.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending += new string(buffer, 0, n);
                    int at;
                    while ((at = pending.IndexOf(Command, StringComparison.Ordinal)) >= 0)
                    {
                        pending = pending.Substring(at + Command.Length);
                        port.Write(reply);
                    }
                }
            }
            catch (Exception)
            {
                // Stop closed the port.
            }
        }
    }
}
