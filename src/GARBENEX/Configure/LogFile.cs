namespace GARBENEX.Configure
{
    /// <summary>
    /// 日志文件
    /// </summary>
    public enum LogFile
    {
        FatalError
    }
}
