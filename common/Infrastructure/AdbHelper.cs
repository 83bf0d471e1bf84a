using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ELLEDEX.Infrastructure.Log;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 通过 adb 程序操作安卓设备：adb 路径来自设置 AdbPath（缺省为 PATH 中的 adb）
    /// </summary>
    public static class AdbHelper
    {
        private const string CameraPackage = "com.mindnet.camera";
        private const string CameraApkName = "MindNetCamera.apk";
        private const string DeviceApkPath = "/data/local/tmp/" + CameraApkName;
        private const string DeviceImagePath = "/sdcard/MindNetCamera/IMG_MINDNET.jpg";
        private const int TimeoutMilliseconds = 30000;

        public static bool StartServer() => Run("start-server", out _);

        /// <summary>
        /// 已连接且打开调试的设备序列号
        /// </summary>
        public static string[] GetDevices()
        {
            if (!Run("devices", out var output))
            {
                return new string[0];
            }
            return output.Split('\n').Select(line => line.Trim().Split('\t')).Where(parts => parts.Length == 2 && parts[1] == "device").Select(parts => parts[0]).ToArray();
        }

        public static string GetDeviceName(string device) => Run(Target(device) + "shell getprop ro.product.model", out var output) ? output.Trim() : null;

        public static bool IsMindNetCameraInstalled(string device) => Run(Target(device) + "shell pm list packages " + CameraPackage, out var output) && output.Contains("package:" + CameraPackage);

        /// <summary>
        /// 把程序目录下的相机安装包推送到设备
        /// </summary>
        public static bool PushFile2Device(string device) => Run($"{Target(device)}push \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CameraApkName)}\" {DeviceApkPath}", out _);

        public static bool InstallMindNetCameraToDevice(string device) => Run(Target(device) + "shell pm install -r " + DeviceApkPath, out var output) && output.Contains("Success");

        public static bool OpenMindNetCamera(string device) => Run(Target(device) + "shell am start -n " + CameraPackage + "/.MainActivity", out _);

        public static bool ImagesFoundInDevice(string device) => Run(Target(device) + "shell ls " + DeviceImagePath, out var output) && !output.Contains("No such file");

        public static bool CopyFromDevice(string device, string source, string destination) => Run($"{Target(device)}pull {source} \"{destination}\"", out _);

        public static bool DeleteImageInDevice(string device) => Run(Target(device) + "shell rm -f " + DeviceImagePath, out _);

        private static string Target(string device) => string.IsNullOrEmpty(device) ? "" : $"-s {device} ";

        /// <summary>
        /// 运行 adb，成功（退出码 0）时返回 true，output 为标准输出
        /// </summary>
        private static bool Run(string arguments, out string output)
        {
            output = "";
            try
            {
                var info = new ProcessStartInfo(ConfigHelper.GetSetting("AdbPath", "adb"), arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                using (var process = Process.Start(info))
                {
                    var standardOutput = process.StandardOutput.ReadToEndAsync();
                    var standardError = process.StandardError.ReadToEndAsync();
                    if (!process.WaitForExit(TimeoutMilliseconds))
                    {
                        process.Kill();
                        return false;
                    }
                    output = standardOutput.Result;
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("adb " + arguments + " 运行失败！", ex);
                return false;
            }
        }
    }
}
