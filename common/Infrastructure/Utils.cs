using System;
using System.IO;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 通用工具
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// 数据根目录（以分隔符结尾）：环境变量 ELLEDEX_HOME，缺省为用户应用数据目录下的 ELLEDEX
        /// </summary>
        public static string GetRootFolder()
        {
            string root = Environment.GetEnvironmentVariable("ELLEDEX_HOME");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ELLEDEX");
            }
            Directory.CreateDirectory(root);
            return root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 当前时间戳（毫秒）
        /// </summary>
        public static string GetCurrentTimeStamp()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
        }
    }
}
