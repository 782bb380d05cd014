using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using DeviceStandIn;
using GARBENEX.Configure.Config;
using GARBENEX.Configure.Model;
using WXJ.SerialPort;
using Xunit;

namespace GARBENEX.Configure.Tests
{
    /// <summary>
    /// Records the protocol's reports, one line a call
    /// </summary>
    public class Recorder : IConfigListener
    {
        private readonly BlockingCollection<String> _Calls = new BlockingCollection<String>();

        public Int32 Count { get { return _Calls.Count; } }

        public void OnReadConfig(String commandID, Command command)
        {
            _Calls.Add("read " + commandID + " " + command.CommandContent);
        }

        public void OnWriteConfig(String commandID, Boolean status, String data)
        {
            _Calls.Add("write " + commandID + " " + status + " " + data);
        }

        /// <summary>
        /// The next report, waiting for it up to five seconds
        /// </summary>
        public String Next()
        {
            Assert.True(_Calls.TryTake(out String call, 5000), "no report came");
            return call;
        }
    }

    /// <summary>
    /// The device stand-in on one end of a pair, and on the other the program's serial port and
    /// protocol, joined as MainWindow.Run joins them, with the device's password
    /// </summary>
    public class Session : IDisposable
    {
        private readonly SerialPair _Pair = new SerialPair();
        private readonly Device _Device;

        public SerialPortServer SerialPort { get; }
        public Config.Protocol.GARBENEX Config { get; }
        public Recorder Listener { get; } = new Recorder();
        /// <summary>
        /// Every received string, as MainWindow's Buffer
        /// </summary>
        public StringBuilder Buffer { get; } = new StringBuilder();

        public Session()
        {
            _Device = new Device(_Pair.Far, "000000");
            _Device.Open();
            SerialPort = new SerialPortServer(_Pair.Near, 115200);
            SerialPort.OnRevData += data =>
            {
                lock (Buffer) { Buffer.Append(data); }
                Config.Analysis(data);
            };
            SerialPort.Run();
            Config = new Config.Protocol.GARBENEX(SerialPort, Listener);
            Config.Password = "000000";
        }

        /// <summary>
        /// Sends the command with this ID from the protocol's list, with the given content
        /// </summary>
        public void Write(String commandID, String content)
        {
            Command command = Config.CommandList.Find(a => a.CommandID == commandID);
            command.ModifyCommandContent(content);
            Config.WriteConfig(command);
        }

        /// <summary>
        /// Waits up to five seconds for the buffer to hold the text
        /// </summary>
        public Boolean WaitForBuffer(String text)
        {
            for (Int32 i = 0; i < 100; i++)
            {
                lock (Buffer) { if (Buffer.ToString().Contains(text)) { return true; } }
                Thread.Sleep(50);
            }
            return false;
        }

        public void Dispose()
        {
            SerialPort.Dispose("");
            _Device.Close();
            _Pair.Dispose();
        }
    }
}
