// Stand-in for the tracking device: not the device, only a plain peer on the far end of a serial
// line that keeps its settings in memory and answers the configuration tool's frames.
// Start: dotnet run --project stubs/Device -- <port> [password]
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// 设备替身
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Starting values of the settings that can be read; they pass the tool's checks
        /// </summary>
        private static readonly Dictionary<String, String> StartValues = new Dictionary<String, String>
        {
            { "003", "25,-5,90,10,60" }, { "004", "380,10" }, { "005", "1" }, { "008", "1100000" },
            { "011", "internet,guest,guest" }, { "015", "1,localhost,9000" }, { "018", "30" },
            { "019", "1" }, { "020", "0,5550100" }, { "021", "30,0,80,20,370" },
        };
        /// <summary>
        /// Commands that take no values: restarts, save log and execute
        /// </summary>
        private static readonly String[] DeviceCommands = { "990", "991", "999", "500" };

        private readonly SerialPort _Port;
        private readonly String _StartPassword;
        private String _Password;
        private Dictionary<String, String> _Values = new Dictionary<String, String>(StartValues);
        private readonly List<String> _Log = new List<String>();
        private readonly StringBuilder _Received = new StringBuilder();
        /// <summary>
        /// "FFF" came; "#DO" after it initializes
        /// </summary>
        private Boolean _IsArmed = false;

        public static void Main(String[] args)
        {
            Device device = new Device(args[0], args.Length > 1 ? args[1] : "000000");
            device.Open();
            Console.WriteLine("Device stand-in on {0}", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public Device(String portName, String password)
        {
            _Port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
            _StartPassword = password;
            _Password = password;
        }

        /// <summary>
        /// Opens the port and answers what arrives until it closes
        /// </summary>
        public void Open()
        {
            _Port.Open();
            new Thread(Read) { IsBackground = true }.Start();
        }

        public void Close()
        {
            _Port.Close();
        }

        private void Read()
        {
            Byte[] buffer = new Byte[4096];
            try
            {
                while (true)
                {
                    Int32 count = _Port.Read(buffer, 0, buffer.Length);
                    _Received.Append(Encoding.ASCII.GetString(buffer, 0, count));
                    this.Take();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Takes each complete frame or initialize step from what has arrived
        /// </summary>
        private void Take()
        {
            while (_Received.Length > 0)
            {
                String text = _Received.ToString();
                if (text.StartsWith("FFF")) { _IsArmed = true; _Received.Remove(0, 3); }
                else if (text.StartsWith("#DO"))
                {
                    if (_IsArmed)
                    {
                        _Values = new Dictionary<String, String>(StartValues);
                        _Password = _StartPassword;
                        _Port.Write("CMD OK03");
                    }
                    _IsArmed = false;
                    _Received.Remove(0, 3);
                }
                else if (text[0] == '*')
                {
                    Int32 end = text.IndexOf('#');
                    if (end < 0) { return; }
                    _Received.Remove(0, end + 1);
                    this.Answer(text.Substring(1, end - 1));
                }
                else if ("FFF".StartsWith(text) || "#DO".StartsWith(text)) { return; }
                else { _Received.Remove(0, 1); }
            }
        }

        /// <summary>
        /// Answers one frame "<password>,<id>[,<values>]"
        /// </summary>
        private void Answer(String frame)
        {
            String[] fields = frame.Split(new[] { ',' }, 3);
            String header = fields[0];
            String id = fields.Length > 1 ? fields[1] : "";
            String answer = "OK";
            String done = "written";
            if (header != _Password || (fields.Length < 3 && !_Values.ContainsKey(id) && !DeviceCommands.Contains(id)))
            {
                answer = "ERROR";
                done = "refused";
            }
            else if (fields.Length == 3 && id == "001") { _Password = fields[2]; }
            else if (fields.Length == 3) { _Values[id] = fields[2]; }
            else if (_Values.ContainsKey(id))
            {
                answer = _Values[id];
                done = "read";
            }
            else if (id == "999") { _Port.Write(String.Concat(_Log.Select(a => a + "\n"))); }
            _Log.Add(id + " " + done);
            _Port.Write(String.Format("*{0},{1},{2}#", header, id, answer));
        }
    }
}
