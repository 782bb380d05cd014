/*
 * Drives a device over a serial port from a WPF window. The operator opens a port and verifies a
 * six-digit password, then reads all settings into the form, writes them back in a batch, or reads
 * and writes one command at a time. Received text goes to an optional monitor window, into a
 * shared log buffer and to the protocol object, which is given this window as its listener and
 * takes replies through OnReadConfig and OnWriteConfig. Each operation sends from a background
 * task, then polls the public flags (IsExecute, IsExecuteSucceed, IsAllow and the reading and
 * writing markers) about once a second until a callback sets them or a timeout passes. Form fields
 * map to comma-separated command contents: ShowAllConfig and GetCommandContent fill the form, and
 * CheckCommand and UpdateAllConfig build the contents from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WXJ.SerialPort;
using GARBENEX.Configure.Config;
using GARBENEX.Configure.Config.Protocol;
using GARBENEX.Configure.Model;
using Microsoft.Win32;


namespace GARBENEX.Configure
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, IConfigListener
    {
        /// <summary>
        /// 串口助手
        /// </summary>
        private SerialPortServer _SerialPort = null;
        /// <summary>
        /// 串口是否运行
        /// </summary>
        public Boolean IsRunning = false;
        /// <summary>
        /// 是否正在批量读
        /// </summary>
        public Boolean IsAllReading = false;
        /// <summary>
        /// 是否正在批量写
        /// </summary>
        public Boolean IsAllWriting = false;
        /// <summary>
        /// 是否正在读单个指令
        /// </summary>
        public Boolean IsReadingCommand = false;
        /// <summary>
        /// 是否正在写单个指令
        /// </summary>
        public Boolean IsWritingCommand = false;
        /// <summary>
        /// 是否正在执行任务
        /// </summary>
        public Boolean IsExecute = false;
        /// <summary>
        /// 任务是否执行成功
        /// </summary>
        public Boolean IsExecuteSucceed = false;
        /// <summary>
        /// 是否允许修改
        /// 0.未知
        /// 1.拒绝
        /// 2.允许
        /// </summary>
        public Int32 IsAllow = 0;
        
        /// <summary>
        /// 通讯指令
        /// </summary>
        private IConfigBase _Config;
        /// <summary>
        /// 命令集合
        /// </summary>
        public List<Command> CommandList { get; set; }
        /// <summary>
        /// 串口日志
        /// </summary>
        public StringBuilder Buffer = new StringBuilder();
        /// <summary>
        /// 串口数据监听窗体
        /// </summary>
        private SerialInputData _SerialInputData;

        #region 批量发送指令的变量
        /// <summary>
        /// Position in CommandList of the next command the batch write sends. MultipleWrite resets
        /// it to 0, and the polling loop advances it after each dispatch.
        /// </summary>
        private int MultipleWrite_Index = 0;
        /// <summary>
        /// Set when the previous batch command's task has finished waiting, or at the start of a
        /// batch. This lets the loop send the next command. It is cleared while a command is in
        /// flight.
        /// </summary>
        private Boolean MultipleWrite_IsNext = false;
        /// <summary>
        /// Set by MultipleWrite_Command when a command ends without the success status 2. The batch
        /// loop then stops and reports failure.
        /// </summary>
        private Boolean MultipleWrite_IsExit = false;
        #endregion


        #region Loaded and Binding
        /// <summary>
        /// Builds the window and runs Init. Any exception from Init is reported in a dialog and
        /// does not end construction.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // ToString(3) shows the assembly version as major.minor.build.
            this.Title = String.Format("BELROVEL TT18 CONFIG TOOL v:{0}", 
                Assembly.GetExecutingAssembly().GetName().Version.ToString(3));

            try
            {
                this.Init(); //初始化
            }
            catch (Exception)
            {
                MessageBox.Show("initialization failed!", "Message", MessageBoxButton.OK, MessageBoxImage.Error); 
            }

        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Ports are listed now and again each time the drop-down opens, so devices plugged in
            // later show up.
            LoadCOM();
            cbbCom.DropDownOpened += cbbCom_DropDownOpened;
            // Reading, batch writing and the per-command panel stay disabled until a port is open
            // and the password is verified. Run enables btnRead, and VerifyPassword enables the
            // other two.
            btnRead.IsEnabled = false;
            btnMulWrite.IsEnabled = false;
            CanvasCommands.IsEnabled = false;
            // Run fills this list from the protocol object. Until then it is empty, so
            // GetCommandContent returns empty strings.
            CommandList = new List<Command>();
        }

        /// <summary>
        /// 加载串口号
        /// </summary>
        public void LoadCOM()
        {
            String[] portNames = null;
            try
            {
                portNames = SerialPort.GetPortNames();
                // SerialPort.GetPortNames gives no guaranteed order. The array is reversed, so the
                // last reported port comes first and is preselected at index 0.
                Array.Reverse(portNames);  //数组反转
                cbbCom.ItemsSource = portNames;
                cbbCom.SelectedIndex = 0;
            }
            catch (Exception ex) { LogHelper.WriteLog(LogFile.FatalError, MethodInfo.GetCurrentMethod().DeclaringType, "Can't get a serial port information,error:" + ex.Message.ToString()); }
        }
        #endregion
        
        #region 串口助手
        /// <summary>
        /// 运行
        /// </summary>
        public void Run()
        {
            try
            {
                // SelectedValue is null when no port is listed. The resulting exception lands in
                // the catch below and shows the connection error before any UI state changes.
                var portName = cbbCom.SelectedValue.ToString();
                // The baud rate is fixed. Nothing in the window lets the user choose another one.
                var baudRate = 115200;
                // The password typed before connecting becomes the protocol object's Password.
                // OnWriteConfig replaces it after a successful 001 write.
                var password = txtPassword.Text.ToString();

                //修改显示内容
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The UI switches to its connected look before the port is created. Stop
                    // reverses each of these changes.
                    cbbCom.IsEnabled = false;
                    txtPassword.IsEnabled = false;
                    imgPowerON.Source = new BitmapImage(new Uri("/Resources/Images/Power_ShutDown.png", UriKind.Relative));
                    btnOpen.ToolTip = "Close";
                    btnRead.IsEnabled = true;
                }));

                /**
                 * 创建SerialPort
                 **/
                _SerialPort = new SerialPortServer(portName, baudRate);
                // Handlers are attached before Run, so running and data events raised by the new
                // port reach this window.
                _SerialPort.OnRunning += _SerialPort_OnRunning; //运行
                _SerialPort.OnRevData += _SerialPort_OnRevData; //接收数据
                _SerialPort.OnClosed += _SerialPort_OnClosed;   //关闭
                _SerialPort.Run();

                // The protocol object gets the port and this window as its listener. Its
                // CommandList is the set of commands the form reads and writes.
                _Config = new Config.Protocol.GARBENEX(_SerialPort, this);
                _Config.Password = password;

                /** 
                 * 处理命令
                 */
                if (_Config.CommandList != null)
                {
                    // Entries go into the window's own list, which is cleared first so reopening a
                    // port does not append a second set.
                    CommandList.Clear();
                    foreach (Command command in _Config.CommandList)
                    {
                        CommandList.Add(command);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.FatalError, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString());
                MessageBox.Show("Connection device error!", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 运行
        /// </summary>
        private void _SerialPort_OnRunning()
        {
            // IsRunning gates OnRevData, VerifyPassword, ReadAllConfig and the batch write. In
            // this file it is cleared only in _SerialPort_OnClosed, not by Stop.
            IsRunning = true;
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="data"></param>
        private void _SerialPort_OnRevData(string data)
        {
            try
            {
                // Data that arrives before OnRunning or after OnClosed is dropped.
                if (IsRunning)
                {
                    // The monitor text box is a UI element, so InputLog runs through the
                    // dispatcher. Invoke blocks this thread until the text has been appended.
                    this.Dispatcher.Invoke(new AppendTextDelegate(InputLog), data);

                    // Buffer is locked because btnInit_Click reads and clears it from another
                    // task.
                    lock (Buffer) { Buffer.Append(data); }
                    // The protocol object parses each chunk as it arrives. Any exception it throws
                    // is logged below and does not stop later chunks.
                    _Config.Analysis(data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.FatalError, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString());
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="reason"></param>
        private void _SerialPort_OnClosed(string reason)
        {
            IsRunning = false;
            // Clearing _SerialPort before calling Stop means Stop does not call Dispose on a port
            // that has already closed. An empty reason shows no dialog.
            _SerialPort = null;
            if (!String.IsNullOrEmpty(reason)) { MessageBox.Show(reason, "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
            this.Stop();
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            // Clears the four operation markers, so any waiting task treats its operation as over,
            // and restores the disconnected UI. IsExecute and IsRunning keep their values.
            if (_SerialPort != null) { _SerialPort.Dispose(""); }
            this.IsAllReading = false;
            this.IsAllWriting = false;
            this.IsReadingCommand = false;
            this.IsWritingCommand = false;

            //修改显示内容
            this.Dispatcher.Invoke(new Action(() =>
            {
                cbbCom.IsEnabled = true;
                txtPassword.IsEnabled = true;
                imgPowerON.Source = new BitmapImage(new Uri("/Resources/Images/Power_ON.png", UriKind.Relative));
                btnOpen.ToolTip = "Connect";
                btnRead.IsEnabled = false;
                btnMulWrite.IsEnabled = false;
                CanvasCommands.IsEnabled = false;
            }));
        }

        #region 接收数据后处理
        /// <summary>
        /// 读取命令后的反馈信息 
        /// </summary>
        /// <param name="commandID"></param>
        /// <param name="command"></param>
        public void OnReadConfig(String commandID, Command command)
        {
            // Replies that arrive while no operation is waiting are ignored.
            if (!this.IsExecute) { return; }

            // During a batch read, the 021 reply is taken as the end of the batch. The form is
            // refreshed from CommandList, and ReadAllConfig's retry loop sees IsExecuteSucceed and
            // stops. Replies with other IDs fall through and update their own commands.
            if (this.IsAllReading && commandID == "021") //批量读
            {
                IsExecuteSucceed = true;
                this.ShowAllConfig();
                MessageBox.Show("Read Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            //Read Command
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // The first command with a matching ID receives the new content. An ID that is
                    // not in the list changes nothing.
                    foreach (Command _command in this.CommandList)
                    {
                        if (_command.CommandID == commandID)
                        {
                            _command.ModifyCommandContent(command.CommandContent); //修改指令数据
                            break;
                        }
                    }
                }
                catch (Exception ex) { LogHelper.WriteLog(LogFile.FatalError, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); }
            }));

            // A single-command read finishes here. btnReadCommand's waiting task sees
            // IsExecuteSucceed and stops polling, and the panel is re-enabled with the new values
            // shown.
            if (this.IsReadingCommand)
            {
                IsExecuteSucceed = true;
                this.IsReadingCommand = false;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    CanvasCommands.IsEnabled = true;
                }));
                ShowAllConfig();
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Ready";
                }));
                MessageBox.Show("Read Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// 写入命令后的反馈信息 
        /// </summary>
        /// <param name="commandID"></param>
        /// <param name="status"></param>
        /// <param name="data"></param>
        public void OnWriteConfig(String commandID, Boolean status, String data)
        {
            // As in OnReadConfig, a reply with no operation waiting is ignored.
            if (!this.IsExecute) { return; }

            // Status 2 marks an accepted write and 3 a refused one. MultipleWrite_Command polls
            // this status for as long as it is still 1.
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    foreach (Command command in CommandList)
                    {
                        if (command.CommandID == commandID)
                        {
                            if (status) { command.ModifyStatus(2); }
                            else { command.ModifyStatus(3); }
                            break;
                        }
                    }
                }
                catch (Exception ex) { LogHelper.WriteLog(LogFile.FatalError, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); }
            }));

            // After a successful 001 write, the device password is the new one in
            // txt_001_Password. It is copied to the protocol object and to the connection box so
            // later commands use it.
            if (this.IsWritingCommand || this.IsAllWriting) //写单个指令或者批量写方式写001
            {
                if (commandID == "001" && status)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        String password = txt_001_Password.Text;
                        _Config.Password = password;
                        txtPassword.Text = password;
                    }));
                }
            }

            // A single write finishes here. btnWriteCommand's waiting task sees either
            // IsExecuteSucceed or the cleared IsWritingCommand and stops.
            if (this.IsWritingCommand) //写单个指令
            {
                IsExecuteSucceed = status;
                this.IsWritingCommand = false;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    CanvasCommands.IsEnabled = true;
                }));
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Ready";
                }));

                //Save Log(999)
                if(commandID == "999" && !String.IsNullOrEmpty(data)){ SaveData(data); return; }

                // Reached unless a 999 reply with data was handed to SaveData. The dialog follows
                // the accept or refuse status the device returned.
                if (status) { MessageBox.Show("Write Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Information); return; }
                else { MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            }

            // A 001 reply outside a single write comes from VerifyPassword's check or from the
            // batch write's first command; it sets IsExecuteSucceed and IsAllow. IsAllow 1 tells
            // VerifyPassword the refusal was already reported, so it skips its own "Read failure"
            // dialog.
            if (commandID == "001") //校验密码
            {
                IsExecuteSucceed = status;
                if (!status)
                {
                    this.IsAllow = 1;
                    MessageBox.Show("Password is error", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    this.IsAllow = 2; 
                }
            }
        }
        #endregion

        #region 加工命令 1.批量写   2.批量读
        /// <summary>
        /// 批量写数据
        /// </summary>
        public void MultipleWrite()
        {
            // Resets the batch state. Setting IsNext to true lets the first pass send command 0 at
            // once.
            MultipleWrite_Index = 0;
            MultipleWrite_IsNext = true;
            MultipleWrite_IsExit = false;
            IsExecute = true;
            IsExecuteSucceed = false;
            // len is the last index sent, so every command except the final four is written.
            // Example: 16 commands give len 11, so indexes 0 to 11 go out and 12 to 15 are
            // skipped.
            int len = this.CommandList.Count - 1 - 4;

            // The loop runs on a pool thread and paces itself with one-second sleeps. At most one
            // command is in flight, because IsNext is cleared before sending and set again only by
            // that command's own task.
            new Task(() =>
                {
                    labState.Dispatcher.Invoke(new Action(() =>
                    {
                        labState.Content = "Write the configuration, please wait!";
                    }));

                    // Stop clears IsAllWriting, which ends the loop between commands without
                    // sending more.
                    while (IsAllWriting)
                    {
                        // Checked before the index test, so a failed command ends the batch with
                        // IsExecuteSucceed false (an accepted 001 may have set it) and the user
                        // sees "Write Failed".
                        if (MultipleWrite_IsExit) { IsExecuteSucceed = false; break; }
                        // Done only once the last command's own wait has finished.
                        if (MultipleWrite_Index > len && MultipleWrite_IsNext) 
                        { 
                            IsExecuteSucceed = true;
                            break;
                        }
                        if (MultipleWrite_IsNext)
                        {
                            MultipleWrite_IsNext = false;
                            this.MultipleWrite_Command(MultipleWrite_Index);
                            MultipleWrite_Index++;
                        }
                        // Each pass sleeps a full second, so every command takes at least one
                        // second plus its own reply wait.
                        Thread.Sleep(1000);
                    }

                    // Clearing both flags lets the other buttons and the callbacks see that the
                    // batch has ended. btnMulWrite is re-enabled on the UI thread together with
                    // the result dialog.
                    IsAllWriting = false;
                    IsExecute = false;
                    btnMulWrite.Dispatcher.Invoke(new Action(() =>
                    {
                        btnMulWrite.IsEnabled = true;
                        if (IsExecuteSucceed) { MessageBox.Show("Write Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Information); }
                        else { MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); }
                    }));
                    labState.Dispatcher.Invoke(new Action(() =>
                    {
                        labState.Content = "Ready";
                    }));

                }).Start();
        }

        /// <summary>
        /// Sends one command on its own task and waits up to about five seconds for OnWriteConfig
        /// to move its status from 1 (pending) to 2 or 3. It then lets the batch loop continue.
        /// </summary>
        public void MultipleWrite_Command(int i)
        {
            new Task(() =>
                {
                    try
                    {
                        Command command = this.CommandList[i];

                        // Empty content is marked failed (3) before sending. The wait below is
                        // then skipped, and the batch stops after this command.
                        if (String.IsNullOrEmpty(command.CommandContent)) { command.ModifyStatus(3); }
                        else { command.ModifyStatus(1); }

                        this._Config.WriteConfig(command);
                        //等待反馈   
                        for (int j = 0; command.Status == 1 && j < 5; j++) { Thread.Sleep(1000); }

                        // A status other than 2 means no reply arrived in time or the device
                        // refused. The command is marked failed and the batch loop stops at its
                        // next pass instead of sending the following command.
                        if (command.Status != 2) //返回失败
                        {
                            command.ModifyStatus(3);
                            this.MultipleWrite_IsExit = true;
                        }

                        // Set in both outcomes. On failure the loop checks IsExit first, so no
                        // further command is sent.
                        this.MultipleWrite_IsNext = true;
                    }
                    catch (Exception) { }
                }).Start();
        }

        /// <summary>
        /// 显示参数
        /// </summary>
        public void ShowAllConfig()
        {
            try
            {

            // Fills every form control from CommandList on the UI thread. A missing command or
            // field gives an empty box rather than an error, because GetCommandContent returns ""
            // on any failure.
            this.Dispatcher.Invoke(new Action(() =>
            {
                //#$003,25,-5,90,10,10,60#
                //解析协议内容 用,号分隔符处理

                //General Parameters
                txt_001_Password.Text = GetCommandContent("001",0);

                //Temperature & Humidity alarm
                txt_003_HT.Text = GetCommandContent("003",0);
                txt_003_LT.Text = GetCommandContent("003", 1);
                txt_003_HH.Text = GetCommandContent("003", 2);
                txt_003_LH.Text = GetCommandContent("003", 3);
                txt_003_Interval.Text = GetCommandContent("003", 4);

                //Voltage Alarm
                txt_004_LowVoltage.Text = GetCommandContent("004", 0);
                txt_004_Interval.Text = GetCommandContent("004", 1);

                //Autonomous reporting
                rb_005_mode_1.IsChecked = true;
                // Radio groups are reset to their first option, then switched on a known value.
                // For 005, field "1" selects mode 2 and "3" selects mode 3; anything else leaves
                // mode 1, which UpdateAllConfig writes back as "0".
                if (GetCommandContent("005", 0) == "1") { rb_005_mode_2.IsChecked = true; }
                else if (GetCommandContent("005", 0) == "3") { rb_005_mode_3.IsChecked = true; }

                //RTC Configuration
                txt_006_RTC.Text = GetCommandContent("006", 0);

                //SMS configuration
                ccb_008_Status.IsChecked = false;
                // 008 keeps its flags as digits in one field. Character 0 is the status option and
                // character 1 the acknowledgement option, and each is on when it is "1".
                if (GetCommandContent("008", 0) == "1") { ccb_008_Status.IsChecked = true; }
                ccb_008_ACK.IsChecked = false;
                if (GetCommandContent("008", 1) == "1") { ccb_008_ACK.IsChecked = true; }

                //APN configuration
                txt_011_APN.Text = GetCommandContent("011", 0);
                txt_011_UserName.Text = GetCommandContent("011", 1);
                txt_011_Password.Text = GetCommandContent("011", 2);

                //IP sending  configuration
                rb_015_Model_1.IsChecked = true;
                // For 015, field 0 equal to "1" selects the second model. Fields 1 and 2 are the
                // address and the port.
                if (GetCommandContent("015", 0) == "1") {  rb_015_Model_2.IsChecked = true; }
                txt_015_IP.Text = GetCommandContent("015",1);
                txt_015_Port.Text = GetCommandContent("015", 2);

                //Send GPS configuration
                txt_018_Interval.Text = GetCommandContent("018", 0);

                //Remote control restart configuration
                rb_019_Mode_1.IsChecked = true;
                if (GetCommandContent("019", 0) == "1") { rb_019_Mode_2.IsChecked = true; }

                //Call Configuration
                rb_020_Mode_1.IsChecked = true;
                if (GetCommandContent("020", 0) == "1") { rb_020_Mode_2.IsChecked = true; }
                txt_020_CallNumber.Text = GetCommandContent("020", 1);

                //配置温湿度阈值
                txt_021_HT.Text = GetCommandContent("021", 0);
                txt_021_LT.Text = GetCommandContent("021", 1);
                txt_021_HH.Text = GetCommandContent("021", 2);
                txt_021_LH.Text = GetCommandContent("021", 3);
                txt_021_LV.Text = GetCommandContent("021", 4);
                
            }));

            }
            catch (Exception ex) { LogHelper.WriteLog(LogFile.FatalError, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); }
        }

        /// <summary>
        /// 获取参数协议中的数据字段
        /// </summary>
        /// <param name="commandID"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public String GetCommandContent(String commandID, Int32 index)
        {
            try
            {
                // First throws when the ID is not in CommandList. That case and any bad index end
                // in the catch and return an empty string.
                String commandContent = CommandList.First(a => a.CommandID == commandID).CommandContent;
                // 006 ignores the stored content and returns the current UTC time. "20" in front
                // of the two-digit year makes a four-digit year, giving the yyyy-MM-dd HH:mm:ss
                // form that CheckCommand accepts.
                if (commandID == "006")
                {
                    return "20" + DateTime.UtcNow.ToString("yy-MM-dd HH:mm:ss");
                }
                else if (commandID == "008") //Support Replace && Response Message 独立、为兼容 /$003,1,1,0#
                {
                    // 008's flags sit in the third comma field as single digits. Example:
                    // "*$$$$$$,008,1100000#" gives field 2 "1100000#"; the '#' is trimmed, and
                    // index 1 returns "1".
                    return commandContent.Split(',')[2].ToString().TrimEnd('#').Substring(index, 1);
                }
                else
                { 
                    // The fields before index+2 are the prefix and the command ID. Example:
                    // "*$$$$$$,003,25,-5,90,10,10#" with index 1 takes field 3, "-5". Index 4
                    // takes "10#" and trims it to "10".
                    return commandContent.Split(',')[index+2].ToString().TrimEnd('#');
                }
            }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// 校验参数
        /// </summary>
        /// <returns></returns>
        public Boolean CheckCommand()
        {
            try
            {
                // Every form field is checked before any write, even when only one command is
                // sent. The first bad field shows a message and returns false. The 001 password
                // must be exactly six digits.
                if (!Regex.IsMatch(txt_001_Password.Text.ToString(), "^[0-9]{6}$")) { MessageBox.Show("001 : Password is error", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                // Convert.ToInt32 throws on empty or non-numeric text, and the outer catch reports
                // that as a general parameter error. The range checks are inclusive, so -40 and
                // 125 both pass.
                if (Convert.ToInt32(txt_003_HT.Text) < -40 || Convert.ToInt32(txt_003_HT.Text) > 125) { MessageBox.Show("003 :", "high-temperature threshold is error. [-40,125]", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_003_LT.Text) < -40 || Convert.ToInt32(txt_003_LT.Text) > 125) { MessageBox.Show("003 :", "low-temperature threshold is error. [-40,125]", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                // Equal low and high values pass. Only a low value above the high one is refused.
                if (Convert.ToInt32(txt_003_LT.Text) > Convert.ToInt32(txt_003_HT.Text)) { MessageBox.Show("003 :", "Low temperature can not be greater than high temperature", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_003_HH.Text) < 0 || Convert.ToInt32(txt_003_HH.Text) > 100) { MessageBox.Show("003 :", "high-humidity threshold is error. [0,100]", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_003_LH.Text) < 0 || Convert.ToInt32(txt_003_LH.Text) > 100) { MessageBox.Show("003 :", "low-humidity threshold is error. [0,100]", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_003_LH.Text) > Convert.ToInt32(txt_003_HH.Text)) { MessageBox.Show("003 :", "Low humidity can not be greater than high humidity", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_003_Interval.Text) < 1 || Convert.ToInt32(txt_003_Interval.Text) > 60) { MessageBox.Show("003 :", "Interval is error.[1,60]", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }

                // The low-voltage lower bound differs between commands: 360 here and 350 for 021.
                // Both share the upper bound 430.
                if (Convert.ToInt32(txt_004_LowVoltage.Text) < 360 || Convert.ToInt32(txt_004_LowVoltage.Text) > 430) { MessageBox.Show("004 : low power alarm voltage is error.[360,430]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_004_Interval.Text) < 1 || Convert.ToInt32(txt_004_Interval.Text) > 60) { MessageBox.Show("004 : Interval is error.[1,60]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }

                // Only whether the text parses is tested. UpdateAllConfig parses the same text
                // with Convert.ToDateTime again.
                try { Convert.ToDateTime(txt_006_RTC.Text); }
                catch (Exception) { MessageBox.Show("006 : rtc is error." + "format:yyyy-MM-dd HH:mm:ss", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }

                // An address of up to 25 characters passes. Its format is not checked.
                if (txt_015_IP.Text.ToString().Length >= 26) { MessageBox.Show("015 : IP is error (must < 26 chars)", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                // The port must lie within 1 to 65535 inclusive.
                if (Convert.ToInt32(txt_015_Port.Text.ToString()) < 1 || Convert.ToInt32(txt_015_Port.Text.ToString()) > 65535) { MessageBox.Show("015 : Port is error [1,65535]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }

                if (Convert.ToInt32(txt_018_Interval.Text) < 1 || Convert.ToInt32(txt_018_Interval.Text) > 60) { MessageBox.Show("018 : Interval is error.[1,60]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }

                // The 021 checks mirror those for 003, plus the low-voltage range. The APN (011)
                // and call number (020) fields have no checks.
                if (Convert.ToInt32(txt_021_HT.Text) < -40 || Convert.ToInt32(txt_021_HT.Text) > 125) { MessageBox.Show("021 :", "high-temperature threshold is error. [-40,125]", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_021_LT.Text) < -40 || Convert.ToInt32(txt_021_LT.Text) > 125) { MessageBox.Show("021 :", "low-temperature threshold is error. [-40,125]", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_021_LT.Text) > Convert.ToInt32(txt_021_HT.Text)) { MessageBox.Show("021 :", "Low temperature can not be greater than high temperature", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_021_HH.Text) < 0 || Convert.ToInt32(txt_021_HH.Text) > 100) { MessageBox.Show("021 :", "high-humidity threshold is error. [0,100]", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_021_LH.Text) < 0 || Convert.ToInt32(txt_021_LH.Text) > 100) { MessageBox.Show("021 :", "low-humidity threshold is error. [0,100]", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_021_LH.Text) > Convert.ToInt32(txt_021_HH.Text)) { MessageBox.Show("021 :", "Low humidity can not be greater than high humidity", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
                if (Convert.ToInt32(txt_021_LV.Text) < 350 || Convert.ToInt32(txt_021_LV.Text) > 430) { MessageBox.Show("021 :", "low power threshold is error.[350,430]", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }
            }
            catch (Exception ex) { LogHelper.WriteLog(LogFile.FatalError, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); MessageBox.Show("The parameters are wrong, please check.", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly); return false; }

            // Reached only when every check above has passed.
            return true;
        }
        /// <summary>
        /// 更新参数
        /// </summary>
        public void UpdateAllConfig()
        {
            try
            {
                // Rebuilds the content of each known command from the form. Commands with any
                // other ID keep their current content.
                foreach (Command command in CommandList)
                {
                    if (command.CommandID == "001") //general         : 001
                    {
                        // Each content is "*$$$$$$", the ID, the comma-separated fields and a
                        // closing "#". This is the layout GetCommandContent reads back by field
                        // index.
                        command.ModifyCommandContent(String.Format("*$$$$$$,001,{0}#", txt_001_Password.Text.ToString()));
                    }
                    else if (command.CommandID == "003") //Temperature : 003
                    {
                        command.ModifyCommandContent(String.Format("*$$$$$$,003,{0},{1},{2},{3},{4}#",
                            txt_003_HT.Text.ToString(),
                            txt_003_LT.Text.ToString(),
                            txt_003_HH.Text.ToString(),
                            txt_003_LH.Text.ToString(),
                            txt_003_Interval.Text.ToString()));
                    }
                    else if (command.CommandID == "004") //Voltage     : 004
                    {
                        command.ModifyCommandContent(String.Format("*$$$$$$,004,{0},{1}#", 
                            txt_004_LowVoltage.Text.ToString(), 
                            txt_004_Interval.Text.ToString()));
                    }
                    else if (command.CommandID == "005") //Autonomous  : 005
                    {
                        // Mode 1 is written as "0", mode 2 as "1" and mode 3 as "3", the reverse
                        // of the mapping in ShowAllConfig.
                        String mode = "0";
                        if (rb_005_mode_2.IsChecked == true) { mode = "1"; }
                        else if (rb_005_mode_3.IsChecked == true) { mode = "3"; }
                        command.ModifyCommandContent(String.Format("*$$$$$$,005,{0}#", mode));
                    }
                    else if (command.CommandID == "006") //rtc         : 006
                    {
                        // The RTC text is parsed again and sent as six two-digit fields, from year
                        // to second. CheckCommand has already made sure it parses.
                        command.ModifyCommandContent(String.Format("*$$$$$$,006,{0}#", 
                            Convert.ToDateTime(txt_006_RTC.Text).ToString("yy,MM,dd,HH,mm,ss")));
                    }
                    else if (command.CommandID == "008") //service Type: 008
                    {
                        // Seven digits go in one field: the status flag, the acknowledgement flag
                        // and five zeros. Example: both boxes checked gives
                        // "*$$$$$$,008,1100000#".
                        command.ModifyCommandContent(String.Format("*$$$$$$,008,{0}{1}{2}{3}{4}{5}{6}#",
                            (ccb_008_Status.IsChecked == true ? 1 : 0),
                            (ccb_008_ACK.IsChecked == true ? 1 : 0),
                            0,0,0,0,0));

                    }
                    else if (command.CommandID == "011")
                    { //APN         : 011
                        command.ModifyCommandContent(String.Format("*$$$$$$,011,{0},{1},{2}#",
                            txt_011_APN.Text.ToString(),
                            txt_011_UserName.Text.ToString(),
                            txt_011_Password.Text.ToString()));
                    }
                    else if (command.CommandID == "015")
                    { //IP Sending  : 015
                        // The first field is 1 when the second model is selected and 0 otherwise.
                        command.ModifyCommandContent(String.Format("*$$$$$$,015,{0},{1},{2}#",
                            (rb_015_Model_2.IsChecked == true ? 1 : 0),
                            txt_015_IP.Text.ToString(),
                            txt_015_Port.Text.ToString()));
                    }
                    else if (command.CommandID == "018")
                    { //GPS (Interval) : 018
                        command.ModifyCommandContent(String.Format("*$$$$$$,018,{0}#",
                            txt_018_Interval.Text.ToString()));
                    }
                    else if (command.CommandID == "019")
                    { //Remote control : 019
                        command.ModifyCommandContent(String.Format("*$$$$$$,019,{0}#",
                            (rb_019_Mode_2.IsChecked == true ? 1 : 0)));
                    }
                    else if (command.CommandID == "020")
                    { //Call Number    : 020
                        command.ModifyCommandContent(String.Format("*$$$$$$,020,{0},{1}#",
                            (rb_020_Mode_2.IsChecked == true ? 1 : 0),
                            txt_020_CallNumber.Text.ToString()));
                    }
                    else if (command.CommandID == "021")
                    { //Current Temperature & Humidity : 021
                        command.ModifyCommandContent(String.Format("*$$$$$$,021,{0},{1},{2},{3},{4}#",
                            txt_021_HT.Text.ToString(),
                            txt_021_LT.Text.ToString(),
                            txt_021_HH.Text.ToString(),
                            txt_021_LH.Text.ToString(),
                            txt_021_LV.Text.ToString()));
                    }
                }
            }
            catch (Exception ex) { LogHelper.WriteLog(LogFile.FatalError, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message.ToString()); }
        }
        #endregion

        /// <summary>
        /// 下拉列表更新触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbbCom_DropDownOpened(object sender, EventArgs e){ this.LoadCOM(); }

        /// <summary>
        /// 串口开始/停止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled for three seconds, so repeated clicks cannot start and stop
            // the port in quick succession. A pool task turns it back on.
            btnOpen.IsEnabled = false;
            new Task(() =>
            {
                Thread.Sleep(3000);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    btnOpen.IsEnabled = true;
                }));
            }).Start();

            // IsRunning decides between Run and Stop. It is set by the port's OnRunning event, not
            // by Run itself.
            if (!IsRunning) { Run(); }
            else { this.Stop(); }
        }

        /// <summary>
        /// 校验密码
        /// </summary>
        public void VerifyPassword()
        {
            // Without a running port the click does nothing.
            if (IsRunning)
            {
                String password = txtPassword.Text.ToString();
                // IsAllow 0 means no verdict yet. OnWriteConfig sets 1 or 2 when the 001 reply
                // arrives.
                IsAllow = 0;
                IsExecute = true;
                IsExecuteSucceed = false;

                new Task(() =>
                {
                    try
                    {
                        Command command = null;
                        foreach (Command _command in CommandList)
                        {
                            if (_command.CommandID == "001") 
                            {
                                command = _command;
                                // The 001 command carries the typed password both in the prefix
                                // and in the field. Example: "123456" gives "*123456,001,123456#".
                                command.ModifyCommandContent(String.Format("*{0},001,{0}#", password));
                                break;
                            }
                        }

                        this._Config.WriteConfig(command);

                        #region 方式一(注意权限修改标识保存):
                        // Polls once a second for up to five seconds. OnWriteConfig sets
                        // IsExecuteSucceed when the device accepts the password.
                        for (int i = 0; i < 5; i++)
                        {
                            Thread.Sleep(1000);
                            if (IsExecuteSucceed) { break; }
                        }
                        IsExecute = false;
                        if (IsExecuteSucceed)
                        {
                            // On success the command panel and the batch write button are enabled,
                            // and the full read starts.
                            IsExecuteSucceed = false;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                CanvasCommands.IsEnabled = true;
                                btnMulWrite.IsEnabled = true;
                            }));
                            ReadAllConfig();
                        }
                        else
                        {
                            // A timeout with no verdict shows "Read failure", while a refusal was
                            // already reported by OnWriteConfig. Both end in Stop, which
                            // disconnects.
                            if (IsAllow == 0) { MessageBox.Show("Read failure", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); }
                            this.Stop();
                        }
                        #endregion


                    }
                    catch (Exception) { }
                }).Start();
            }
        }

        /// <summary>
        /// 批量读数据
        /// </summary>
        public void ReadAllConfig()
        {
            try
            {
                if (IsRunning)
                {
                    //初始化
                    IsAllReading = true;
                    btnRead.Dispatcher.Invoke(new Action(() =>
                    {
                        btnRead.IsEnabled = false;
                    }));
                    IsExecute = true;
                    this.IsExecuteSucceed = false;

                    new Task(() =>
                    {
                        try
                        {
                            // Sends the full read request up to twice, ten seconds apart.
                            // OnReadConfig's 021 branch sets IsExecuteSucceed, which stops the
                            // retry. Example: a reply after 3 seconds still leaves the loop asleep
                            // for the remaining 7 before it checks, so the read takes 10 seconds.
                            for (int j = 0; j < 2; j++) 
                            {
                                if (IsExecuteSucceed) { break; }
                                
                                labState.Dispatcher.Invoke(new Action(() =>
                                {
                                    labState.Content = "Reading the configuration, please wait!";
                                }));

                                _Config.ReadConfig(); 
                                Thread.Sleep(10000); 
                            }
                            this.IsExecute = false;
                            if (!IsExecuteSucceed) { MessageBox.Show("Read Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); }
                            // IsAllReading is cleared on the UI thread together with re-enabling
                            // btnRead.
                            btnRead.Dispatcher.Invoke(new Action(() =>
                            {
                                IsAllReading = false;
                                btnRead.IsEnabled = true;
                            }));
                            labState.Dispatcher.Invoke(new Action(() =>
                            {
                                labState.Content = "Ready";
                            }));
                        }
                        catch (Exception) { }
                    }).Start();
                }
            }
            catch (Exception) { MessageBox.Show("Read failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// 【读参数  001-021】
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // Reading is refused during a batch write. Otherwise VerifyPassword checks the
            // password again before every full read.
            if (IsAllWriting) { MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            this.VerifyPassword();
        }

        /// <summary>
        /// 【批量写 001-021】
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMulWrite_Click(object sender, RoutedEventArgs e)
        {
            try 
	        {
                if (IsAllReading) { MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

                if (IsRunning)
                {
                    // A batch starts only when the form passes CheckCommand. UpdateAllConfig then
                    // turns the form into command contents, and MultipleWrite sends them in list
                    // order.
                    if (!this.CheckCommand()) { return; }
                    this.UpdateAllConfig();
                    // IsAllWriting must be set before MultipleWrite is called, because its loop
                    // runs only while this flag is true.
                    IsAllWriting = true;
                    btnMulWrite.IsEnabled = false;
                    this.MultipleWrite();
                }
            }
	        catch (Exception){ MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void btnInit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsExecute) { MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                // Without a connected port the task could not write, and IsExecute would stay set.
                if (!IsRunning) { MessageBox.Show("Initialize failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); return; }

                // IsExecute blocks the custom-command button and a second initialise while this
                // runs. It also makes OnReadConfig and OnWriteConfig accept replies.
                IsExecute = true;
                // Clearing the log buffer first means only text received after these writes can
                // match the success marker.
                lock (Buffer) { Buffer.Clear(); }
                new Task(() =>
                {
                    // The two raw strings go straight to the port, a second apart, without passing
                    // through the protocol object.
                    _SerialPort.Write("FFF");
                    Thread.Sleep(1000);
                    _SerialPort.Write("#DO");
                    int i = 0;
                    while (true)
                    {
                        try
                        {
                            // The serial thread appends to Buffer under the same lock.
                            String received;
                            lock (Buffer) { received = Buffer.ToString(); }
                            // The buffer is polled once a second, and success is the marker
                            // appearing anywhere in it. Checks run at i = 0 to 11, so failure is
                            // declared about eleven seconds after "#DO".
                            if (received.Contains("CMD OK03"))
                            {
                                IsExecute = false;
                                MessageBox.Show("Initialization successful!", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
                                break;
                            }
                            else if (i > 10) { IsExecute = false; MessageBox.Show("initialization failed!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); break; }
                        }
                        catch (Exception) { }

                        i++;
                        Thread.Sleep(1000);
                    }
                }).Start();
            }
            catch (Exception) { MessageBox.Show("Initialize failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// 数据输入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPutLog_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the monitor window. InputLog writes to it only while this field holds a
            // window.
            if (_SerialInputData == null)
            {
                _SerialInputData = new SerialInputData();
                _SerialInputData.Show();
            }
            else
            {
                _SerialInputData.Close();
                _SerialInputData = null;
            }
        }

        /// <summary>
        /// 读单个指令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReadCommand(object sender, RoutedEventArgs e) 
        {
            try
            {
                if (this.IsAllWriting || this.IsAllReading) { MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

                // The button's Tag carries the command ID, so one handler serves every read
                // button.
                String commandID = (sender as Button).Tag.ToString();
                IsReadingCommand = true;
                CanvasCommands.IsEnabled = false;
                // IsExecute makes OnReadConfig accept the reply and blocks custom commands
                // meanwhile.
                IsExecute = true;
                this.IsExecuteSucceed = false;
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Reading the configuration, please wait!";
                }));
                // The request goes out before the waiting task starts, so a fast reply still finds
                // IsReadingCommand and IsExecute set.
                this._Config.ReadConfig(commandID);
                new Task(() =>
                {
                    // Waits up to five seconds. On success OnReadConfig has already re-enabled the
                    // panel and shown the result, so only failure is handled below.
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(1000);
                        if (IsExecuteSucceed) { break; }
                    }
                    IsExecute = false;
                    if (!IsExecuteSucceed)
                    {
                        MessageBox.Show("Read Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            CanvasCommands.IsEnabled = true;
                        }));
                        labState.Dispatcher.Invoke(new Action(() =>
                        {
                            labState.Content = "Ready";
                        }));
                    }
                    // Cleared in both outcomes. On success OnReadConfig has already cleared it.
                    this.IsReadingCommand = false;
                }).Start();
            }
            catch (Exception) { MessageBox.Show("Read failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// 写单个指令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWriteCommand(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsAllWriting || this.IsAllReading) { MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

                // All fields are validated and all contents rebuilt, even though only the command
                // named by the button's Tag is sent.
                if (!this.CheckCommand()) { return; }

                Button button = sender as Button;
                String commandID = button.Tag.ToString();
                this.UpdateAllConfig();
                this.IsWritingCommand = true;
                CanvasCommands.IsEnabled = false;
                IsExecute = true;
                this.IsExecuteSucceed = false;
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Write the configuration, please wait!";
                }));
                Command commandInfo = null;
                foreach (Command command in this.CommandList)
                {
                    if (command.CommandID == commandID)
                    {
                        commandInfo = command;
                        break;
                    }
                }
                // WriteConfig receives the command whose ID matches the Tag. Its content was just
                // rebuilt by UpdateAllConfig.
                this._Config.WriteConfig(commandInfo);
                new Task(() =>
                {
                    int time = 10;
                    // IDs 990, 991 and 500 wait up to 20 seconds and 999 up to 600; every other ID
                    // waits 10. A 999 reply with data goes to SaveData in OnWriteConfig.
                    if (commandID == "990" || commandID == "991" ||  //Restart
                        commandID == "500") {
                        time = 20; //特殊处理
                    }
                    else if (commandID=="999") {
                        time = 600;
                    }
                    // A refusal ends the wait too: OnWriteConfig has then cleared IsWritingCommand
                    // and shown "Write Failed" itself. Stop clears it as well, but also IsRunning.
                    for (int i = 0; i < time; i++)
                    {
                        Thread.Sleep(1000);
                        if (IsExecuteSucceed || (!IsWritingCommand && IsRunning)) { break; } 
                    }
                    IsExecute = false;
                    // The failure dialog appears on timeout, when IsWritingCommand is still set,
                    // or when the port has closed. A device refusal has already shown its own
                    // dialog in OnWriteConfig.
                    if (!IsExecuteSucceed && (IsWritingCommand || !IsRunning))
                    {
                        MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            CanvasCommands.IsEnabled = true;
                        }));
                        labState.Dispatcher.Invoke(new Action(() =>
                        {
                            labState.Content = "Ready";
                        }));
                    }
                    // Cleared in every outcome, so the next single write starts from a known
                    // state.
                    this.IsWritingCommand = false;
                }).Start();
            }
            catch (Exception) { MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// 自定义命令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A custom command is refused while IsExecute is set.
                if (IsExecute) { MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

                Command command = new Command();
                command.CommandID = "";
                command.ModifyCommandContent(txtCommand.Text.ToString());
                command.IsResponse = false;
                // The typed text is sent as entered, with an empty ID and IsResponse false.
                // IsExecute stays false, so OnReadConfig and OnWriteConfig ignore any reply.
                this._Config.WriteConfig(command);
            }
            catch (Exception) { MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        #endregion


        #region 工具区域
        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Yes stops the port and ends the whole process through Environment.Exit, which also
            // ends the monitor window and any running task. No cancels the close.
            MessageBoxResult result = MessageBox.Show("Do you want to exit?", "Message", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                Stop();
                e.Cancel = false;
                Environment.Exit(0);
            }
            if (result == MessageBoxResult.No)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Matches InputLog's signature, so OnRevData can pass received text through
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void AppendTextDelegate(string str);
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="str"></param>
        private void InputLog(string str)
        { 
            #region 日志
            if (_SerialInputData != null)
            {
                // Once the monitor holds more than 1000 blocks it is emptied and a marker line is
                // written. This keeps the text box from growing without limit.
                if (_SerialInputData.rtxtCOM.Document.Blocks.Count > 1000)
                {
                    _SerialInputData.rtxtCOM.Document.Blocks.Clear();
                    _SerialInputData.rtxtCOM.AppendText("\n ********************* \n Clear Input Data \n ********************* \n ");
                }
                _SerialInputData.rtxtCOM.AppendText(str);
                // Auto-scroll stops while the monitor is paused, but text is still appended.
                if (!_SerialInputData.IsPause) { _SerialInputData.rtxtCOM.ScrollToEnd(); } //移动焦点到结尾（滚动效果）
            }
            #endregion
        }

        /// <summary>
        /// 保存Data
        /// </summary>
        /// <param name="data"></param>
        public void SaveData(String data)
        {
            try
            {
                // The default file name is "Log_" followed by the local time as yyyyMMdd_HHmmss.
                SaveFileDialog dialog = new SaveFileDialog
                {
                    Title = "Save File",
                    Filter = "File（.txt）|*.txt|All File|*.*",
                    FileName = "Log_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt"
                };

                if (dialog.ShowDialog() == true)
                {
                    // StreamWriter replaces any existing file with the chosen name.
                    StreamWriter sw = new StreamWriter(dialog.FileName);

                    lock (this)
                    {
                        // Line feeds become Environment.NewLine, which is CR LF on Windows.
                        sw.Write(data.Replace("\n", Environment.NewLine));
                    }

                    sw.Close();
                }
            }
            catch (Exception ex) { LogHelper.WriteLog(LogFile.FatalError, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message); }
        }
        #endregion
    }
}
