/*
 * Appends timestamped lines to EvriVio.Setup.log. WriteError always writes to the temp folder,
 * with a header of level, module, title, code and detail above the content. i writes a plain
 * message to the log in a given folder.
 */
using System;
using System.IO;

namespace EvriVio.Setup.Utils
{
    /// <summary>
    /// 日志帮助类，按行追加带时间的日志。未给路径时写到临时目录。
    /// </summary>
    public static class LoggerHelper
    {
        private const string LogFileName = "EvriVio.Setup.log";

        public static void WriteError(string content, string title, string module, ErrorLevel level, string code = "", string detail = "")
        {
            Write(null, level + " [" + module + "] " + title + " " + code + " " + detail + "\r\n" + content);
        }

        public static void i(string path, string message)
        {
            Write(path, message);
        }

        private static void Write(string path, string text)
        {
            // 日志失败不能影响安装
            try
            {
                // A null path falls back to the temp folder. Each call opens the file and appends
                // to it, so entries from many calls build up in one file.
                File.AppendAllText(Path.Combine(path ?? Path.GetTempPath(), LogFileName), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + "\r\n");
            }
            catch { }
        }
    }
}
