using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using WXJ.SerialPort;
using GARBENEX.Configure.Model;

namespace GARBENEX.Configure.Config.Protocol
{
    /// <summary>
    /// 设备协议: frames "*<password>,<id>[,<value>...]#" over the serial port
    /// </summary>
    public class GARBENEX : IConfigBase
    {
        /// <summary>
        /// Stands for the password in a command's content until it is sent
        /// </summary>
        private const String PasswordMark = "$$$$$$";
        /// <summary>
        /// 指令编号, in the order of CommandList; the last four are device commands
        /// </summary>
        private static readonly String[] CommandIDs = { "001", "003", "004", "005", "006", "008", "011", "015", "018", "019", "020", "021", "990", "991", "999", "500" };
        /// <summary>
        /// 可读的指令, in the order ReadConfig() asks for them; 021 comes last
        /// </summary>
        private static readonly String[] ReadIDs = { "003", "004", "005", "008", "011", "015", "018", "019", "020", "021" };

        /// <summary>
        /// 串口
        /// </summary>
        private readonly SerialPortServer _SerialPort;
        /// <summary>
        /// 监听
        /// </summary>
        private readonly IConfigListener _Listener;
        /// <summary>
        /// Received text not yet taken up by a frame
        /// </summary>
        private readonly StringBuilder _Received = new StringBuilder();

        /// <summary>
        /// 设备密码
        /// </summary>
        public String Password { get; set; }
        /// <summary>
        /// 命令集合
        /// </summary>
        public List<Command> CommandList { get; } = new List<Command>();

        public GARBENEX(SerialPortServer serialPort, IConfigListener listener)
        {
            _SerialPort = serialPort;
            _Listener = listener;
            for (Int32 i = 0; i < CommandIDs.Length; i++)
            {
                Command command = new Command();
                command.CommandID = CommandIDs[i];
                // The device commands have no field in the form, so their frame is set here.
                if (i >= CommandIDs.Length - 4) { command.ModifyCommandContent(String.Format("*{0},{1}#", PasswordMark, CommandIDs[i])); }
                CommandList.Add(command);
            }
        }

        /// <summary>
        /// 解析接收的数据: handles each frame once it is complete
        /// </summary>
        public void Analysis(String data)
        {
            try
            {
                _Received.Append(data);
                while (true)
                {
                    String text = _Received.ToString();
                    Int32 start = text.IndexOf('*');
                    Int32 end = start < 0 ? -1 : text.IndexOf('#', start);
                    if (end < 0) { break; }
                    _Received.Remove(0, end + 1);
                    this.Handle(text.Substring(start + 1, end - start - 1), text.Substring(0, start));
                }
            }
            catch (Exception ex) { LogHelper.WriteLog(LogFile.FatalError, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); }
        }

        /// <summary>
        /// 处理一帧: an OK or ERROR answers a write, any other answers a read
        /// </summary>
        /// <param name="frame">the frame without '*' and '#'</param>
        /// <param name="data">the text that came before the frame</param>
        private void Handle(String frame, String data)
        {
            String[] fields = frame.Split(',');
            if (fields.Length < 3) { return; }
            String commandID = fields[1];
            if (fields.Length == 3 && (fields[2] == "OK" || fields[2] == "ERROR"))
            {
                _Listener.OnWriteConfig(commandID, fields[2] == "OK", data);
                return;
            }
            Command command = CommandList.FirstOrDefault(a => a.CommandID == commandID);
            if (command == null) { return; }
            command.ModifyCommandContent("*" + frame + "#");
            _Listener.OnReadConfig(commandID, command);
        }

        /// <summary>
        /// 批量读
        /// </summary>
        public void ReadConfig()
        {
            foreach (String commandID in ReadIDs) { this.ReadConfig(commandID); }
        }

        /// <summary>
        /// 读单个指令
        /// </summary>
        public void ReadConfig(String commandID)
        {
            _SerialPort.Write(String.Format("*{0},{1}#", Password, commandID));
        }

        /// <summary>
        /// 写单个指令, with the password in the place of its mark; an empty one is not sent
        /// </summary>
        public void WriteConfig(Command command)
        {
            if (String.IsNullOrEmpty(command.CommandContent)) { return; }
            _SerialPort.Write(command.CommandContent.Replace(PasswordMark, Password));
        }
    }
}
