using System;
using System.Collections.Generic;
using GARBENEX.Configure.Model;

namespace GARBENEX.Configure.Config
{
    /// <summary>
    /// 通讯协议
    /// </summary>
    public interface IConfigBase
    {
        /// <summary>
        /// 设备密码
        /// </summary>
        String Password { get; set; }

        /// <summary>
        /// 命令集合
        /// </summary>
        List<Command> CommandList { get; }

        /// <summary>
        /// 解析接收的数据
        /// </summary>
        void Analysis(String data);

        /// <summary>
        /// 批量读
        /// </summary>
        void ReadConfig();

        /// <summary>
        /// 读单个指令
        /// </summary>
        void ReadConfig(String commandID);

        /// <summary>
        /// 写单个指令
        /// </summary>
        void WriteConfig(Command command);
    }
}
