using System;
using System.IO;

namespace ELLEDEX.Infrastructure.Log
{
    /// <summary>
    /// 日志：写入 ELLEDEX_LOG 指定的文件（缺省为临时目录下 elledex.log）
    /// </summary>
    public static class Logger
    {
        private static readonly object locker = new object();

        public static string LogFile = Environment.GetEnvironmentVariable("ELLEDEX_LOG") ?? Path.Combine(Path.GetTempPath(), "elledex.log");

        public static void LogError(string message, Exception ex = null) => Write("ERROR", ex == null ? message : message + " " + ex);

        public static void LogWarn(string message) => Write("WARN", message);

        public static void LogException(string message, Exception ex) => Write("EXCEPTION", message + " " + ex);

        private static void Write(string level, string message)
        {
            lock (locker)
            {
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
