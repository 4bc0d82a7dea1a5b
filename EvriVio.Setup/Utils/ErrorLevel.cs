namespace EvriVio.Setup.Utils
{
    /// <summary>
    /// 日志错误级别
    /// </summary>
    public enum ErrorLevel
    {
        Error,
        Warn
    }
}
