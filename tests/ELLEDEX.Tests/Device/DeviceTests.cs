using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ELLEDEX.Mind.DeviceControl;
using Xunit;

namespace ELLEDEX.Tests.Device
{
    /// <summary>
    /// Photo from a phone through the stand-in adb (stubs/adb, found on PATH) and its fake device folder.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        private readonly string deviceDir = Path.Combine(Path.GetTempPath(), "adb-device-" + Guid.NewGuid().ToString("N"));

        public DeviceTests()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "adb")))
            {
                dir = dir.Parent;
            }
            string adbDir = Path.Combine(dir.FullName, "stubs", "adb");
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(adbDir))
            {
                Environment.SetEnvironmentVariable("PATH", adbDir + Path.PathSeparator + path);
            }
            Directory.CreateDirectory(deviceDir);
            Environment.SetEnvironmentVariable("ADB_STUB_DIR", deviceDir);
        }

        public void Dispose() => Directory.Delete(deviceDir, true);

        private void Flag(string name) => File.WriteAllText(Path.Combine(deviceDir, name), "");

        [Fact]
        public void PhotoTakenOnPhoneReachesHandlerResized()
        {
            Flag("camera_installed");
            using (var photo = new Bitmap(800, 600))
            {
                photo.Save(Path.Combine(deviceDir, "photo.jpg"), ImageFormat.Jpeg);
            }
            Size received = Size.Empty;
            var thread = new Thread(() =>
            {
                // closes the dialog if no photo came in time, so the test ends by itself
                var timeout = new System.Windows.Forms.Timer { Interval = 30000 };
                timeout.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
                timeout.Start();
                AndroidPhotoSniffer.GetInstance().StartSniffer(image => received = image.Size);
                timeout.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(60000));
            Assert.Equal(new Size(500, 375), received);
        }

        private static BlockingCollection<string> Watch(AndroidDeviceConnector connector)
        {
            var events = new BlockingCollection<string>();
            connector.ConnectAdbServieCompleteDelegate += success => events.Add("started " + success);
            connector.SearchDeviceCompleteDelegate += devices => events.Add("devices " + string.Join(",", devices));
            connector.CameraNotInstalledDelegate += () => events.Add("no camera");
            connector.ConnectorPreparedDelegate += () => events.Add("prepared");
            return events;
        }

        private static string Next(BlockingCollection<string> events) => events.TryTake(out var e, 20000) ? e : "timeout";

        [Fact]
        public void NoDeviceGivesEmptyList()
        {
            Flag("no_device");
            var connector = new AndroidDeviceConnector();
            var events = Watch(connector);
            connector.Prepare();
            Assert.Equal("started True", Next(events));
            Assert.Equal("devices ", Next(events));
        }

        [Fact]
        public void MissingCameraIsInstalledThenPrepared()
        {
            var connector = new AndroidDeviceConnector();
            var events = Watch(connector);
            connector.Prepare();
            Assert.Equal("started True", Next(events));
            Assert.Equal("devices StubPhone", Next(events));
            connector.ConfigureDevice("StubPhone");
            Assert.Equal("no camera", Next(events));
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MindNetCamera.apk"), "placeholder apk");
            connector.InstallCameraOnDevice("StubPhone");
            Assert.Equal("prepared", Next(events));
        }

        [Fact]
        public void AdbFailingToStartStopsThenRetryFindsDevice()
        {
            Flag("server_fails");
            var connector = new AndroidDeviceConnector();
            var events = Watch(connector);
            connector.Prepare();
            Assert.Equal("started False", Next(events));
            File.Delete(Path.Combine(deviceDir, "server_fails"));
            connector.Prepare();
            Assert.Equal("started True", Next(events));
            Assert.Equal("devices StubPhone", Next(events));
        }
    }
}
