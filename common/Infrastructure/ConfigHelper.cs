using System;
using System.Collections.Generic;
using System.IO;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 配置：只读设置来自程序目录下的 elledex.settings.json（环境变量 ELLEDEX_SETTINGS 可指定另一个文件），
    /// 用户状态（登录信息、会员信息等）保存在数据目录下的 config.json
    /// </summary>
    public static partial class ConfigHelper
    {
        private static readonly object locker = new object();
        private static Dictionary<string, string> settings;

        private static string SettingsFile =>
            Environment.GetEnvironmentVariable("ELLEDEX_SETTINGS") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "elledex.settings.json");

        private static string StateFile => Path.Combine(Utils.GetRootFolder(), "config.json");

        /// <summary>
        /// 读取设置项，缺省时返回 defaultValue
        /// </summary>
        public static string GetSetting(string key, string defaultValue = null)
        {
            lock (locker)
            {
                if (settings == null)
                {
                    settings = Read(SettingsFile);
                }
                return settings.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value) ? value : defaultValue;
            }
        }

        /// <summary>
        /// 读取保存的用户状态
        /// </summary>
        public static string GetState(string key)
        {
            lock (locker)
            {
                return Read(StateFile).TryGetValue(key, out var value) ? value : null;
            }
        }

        /// <summary>
        /// 保存用户状态
        /// </summary>
        public static void SetState(string key, string value)
        {
            lock (locker)
            {
                var state = Read(StateFile);
                state[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
                File.WriteAllText(StateFile, JsonConvert.SerializeObject(state, Formatting.Indented));
            }
        }

        private static Dictionary<string, string> Read(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("读取配置文件失败！" + file, ex);
            }
            return new Dictionary<string, string>();
        }

        public static string GetServerMode() => GetSetting("ServerMode", "0");

        public static string GetImageMaxSize() => GetSetting("ImageMaxSize", "1");

        public static string GetVIPInfo() => GetState("VIPInfo");

        /// <summary>
        /// 文件列表的排序方式（用户设置，缺省按修改时间）
        /// </summary>
        public static MM.Constant.Enums.FileSortType GetFileSortType() =>
            Enum.TryParse(GetState("FileSortType"), out MM.Constant.Enums.FileSortType type) ? type : MM.Constant.Enums.FileSortType.ModifyTime;

        public static void UpdateVIPInfo(string json) => SetState("VIPInfo", json);

        /// <summary>
        /// 已保存的当前用户登录信息（JSON）
        /// </summary>
        public static string GetUserLog() => GetState("UserLog");

        /// <summary>
        /// 记下已打开过的调查问卷
        /// </summary>
        public static void IsWriteQuestionVersion(string version) => SetState("QuestionVersion", version);

        /// <summary>
        /// 保存当前用户的登录信息
        /// </summary>
        public static void UpdateUserLog() => SetState("UserLog", JsonConvert.SerializeObject(MM.Constant.User.Instance));

        /// <summary>
        /// 在本进程内改写一项设置（例如把服务器地址指向本机的替身服务器）
        /// </summary>
        public static void SetSetting(string key, string value)
        {
            lock (locker)
            {
                if (settings == null)
                {
                    settings = Read(SettingsFile);
                }
                settings[key] = value;
            }
        }
    }
}
