using System;
using System.IO;
using System.Linq;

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
        /// 是否在程序的主线程上
        /// </summary>
        public static bool IsMainThread() => System.Threading.Thread.CurrentThread.ManagedThreadId == 1;

        /// <summary>
        /// 当前时间戳（毫秒）
        /// </summary>
        public static string GetCurrentTimeStamp()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
        }

        /// <summary>
        /// 字符串的 MD5（小写十六进制）
        /// </summary>
        public static string GetMD5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// 本机 IPv4 地址（找不到时为 127.0.0.1）
        /// </summary>
        public static string GetLocalIp()
        {
            try
            {
                var address = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName())
                    .FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                return address?.ToString() ?? "127.0.0.1";
            }
            catch (Exception)
            {
                return "127.0.0.1";
            }
        }

        public static string GetPackageName() => ConfigHelper.GetSetting("PackageName", "ELLEDEX");

        /// <summary>
        /// 支付相关的应用号和签名密钥只来自设置（不随程序提供），缺省为空
        /// </summary>
        public static string GetServicePayKey() => ConfigHelper.GetSetting("ServicePayKey", "");

        public static string GetAliPayAppID() => ConfigHelper.GetSetting("AliPayAppID", "");

        public static string GetWeChatPayAppID() => ConfigHelper.GetSetting("WeChatPayAppID", "");
    }
}
