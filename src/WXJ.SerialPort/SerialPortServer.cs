using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace WXJ.SerialPort
{
    /// <summary>
    /// 串口服务: opens a port, delivers what arrives as text and writes text to it
    /// </summary>
    public class SerialPortServer
    {
        /// <summary>
        /// 串口
        /// </summary>
        private readonly System.IO.Ports.SerialPort _Port;
        /// <summary>
        /// 是否已关闭
        /// </summary>
        private Boolean _IsClosed = false;

        /// <summary>
        /// Raised once the port is open
        /// </summary>
        public event Action OnRunning;
        /// <summary>
        /// Raised with each piece of text that arrives
        /// </summary>
        public event Action<String> OnRevData;
        /// <summary>
        /// Raised once when the port closes: an empty reason is a quiet close, any other is an error
        /// </summary>
        public event Action<String> OnClosed;

        public SerialPortServer(String portName, Int32 baudRate)
        {
            _Port = new System.IO.Ports.SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
            _Port.Encoding = Encoding.ASCII;
        }

        /// <summary>
        /// 运行: opens the port and starts reading; a failure closes with its message
        /// </summary>
        public void Run()
        {
            try
            {
                _Port.Open();
            }
            catch (Exception ex)
            {
                Dispose(ex.Message);
                return;
            }
            Thread reader = new Thread(Read);
            reader.IsBackground = true;
            reader.Start();
            OnRunning?.Invoke();
        }

        /// <summary>
        /// 接收数据, until the port closes or fails
        /// </summary>
        private void Read()
        {
            Byte[] buffer = new Byte[4096];
            try
            {
                while (true)
                {
                    Int32 count = _Port.Read(buffer, 0, buffer.Length);
                    if (count > 0) { OnRevData?.Invoke(Encoding.ASCII.GetString(buffer, 0, count)); }
                }
            }
            catch (Exception ex)
            {
                Dispose(ex.Message);
            }
        }

        /// <summary>
        /// 发送数据, as it is
        /// </summary>
        /// <param name="data"></param>
        public void Write(String data)
        {
            _Port.Write(data);
        }

        /// <summary>
        /// 关闭: closes the port and raises OnClosed once; later calls do nothing
        /// </summary>
        /// <param name="reason"></param>
        public void Dispose(String reason)
        {
            lock (_Port)
            {
                if (_IsClosed) { return; }
                _IsClosed = true;
            }
            try { _Port.Close(); }
            catch (Exception) { }
            OnClosed?.Invoke(reason);
        }
    }
}
