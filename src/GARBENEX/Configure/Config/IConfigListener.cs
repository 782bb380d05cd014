using System;
using GARBENEX.Configure.Model;

namespace GARBENEX.Configure.Config
{
    /// <summary>
    /// 设备反馈监听
    /// </summary>
    public interface IConfigListener
    {
        /// <summary>
        /// 读取命令后的反馈信息
        /// </summary>
        void OnReadConfig(String commandID, Command command);

        /// <summary>
        /// 写入命令后的反馈信息: status is true when the device accepted it; data is the text
        /// that came before the answer
        /// </summary>
        void OnWriteConfig(String commandID, Boolean status, String data);
    }
}
