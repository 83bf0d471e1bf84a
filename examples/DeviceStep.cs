using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.DeviceControl;

namespace ELLEDEX.Example
{
    /// <summary>
    /// Photo from a phone, with the stand-in adb (stubs/adb) and a photo in its fake device folder.
    /// </summary>
    internal static class DeviceStep
    {
        public static string Run()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "adb", "adb")))
            {
                dir = dir.Parent;
            }
            ConfigHelper.SetSetting("AdbPath", Path.Combine(dir.FullName, "stubs", "adb", "adb"));
            string device = Path.Combine(Path.GetTempPath(), "elledex-example-phone");
            Directory.CreateDirectory(device);
            Environment.SetEnvironmentVariable("ADB_STUB_DIR", device);
            File.WriteAllText(Path.Combine(device, "camera_installed"), "");
            using (var photo = new Bitmap(1200, 900))
            {
                photo.Save(Path.Combine(device, "photo.jpg"), ImageFormat.Jpeg);
            }
            string result = null;
            var thread = new Thread(() =>
            {
                var timeout = new System.Windows.Forms.Timer { Interval = 30000 };
                timeout.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
                timeout.Start();
                AndroidPhotoSniffer.GetInstance().StartSniffer(image => result = $"phone photo 1200x900 received as {image.Width}x{image.Height}");
                timeout.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return result ?? throw new TimeoutException("no photo received in 30 s");
        }
    }
}
