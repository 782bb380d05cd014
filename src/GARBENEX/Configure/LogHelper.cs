using System;
using System.IO;

namespace GARBENEX.Configure
{
    /// <summary>
    /// 日志: one file for each LogFile value, in a Log folder beside the program
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// 写入锁
        /// </summary>
        private static readonly Object _Lock = new Object();

        /// <summary>
        /// 写入日志: the time, the type's full name and the message, on one line
        /// </summary>
        public static void WriteLog(LogFile logFile, Type type, String message)
        {
            String folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            String line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, type.FullName, message, Environment.NewLine);
            lock (_Lock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, logFile + ".log"), line);
            }
        }
    }
}
