using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ELLEDEX.Infrastructure;

namespace ELLEDEX.Tests.Server
{
    /// <summary>
    /// Starts stubs/server/cloud_server.py on a free localhost port with a temp data folder and points the settings at it.
    /// </summary>
    internal sealed class StandInServer : IDisposable
    {
        private readonly Process process;
        public string Url { get; }

        public StandInServer(string account)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "server", "cloud_server.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            string data = Path.Combine(Path.GetTempPath(), "elledex-cloud-" + Guid.NewGuid());
            process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir, "stubs", "server", "cloud_server.py")}\" {port} \"{data}\" --account {account}")
            { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine(); // printed once it listens
            Url = "http://127.0.0.1:" + port;
            ConfigHelper.SetSetting("ServerUrl", Url + "/mindMaker");
            ConfigHelper.SetSetting("KnowledgeUrl", Url + "/mindMaker");
            ConfigHelper.SetSetting("PayUrl", Url);
            ConfigHelper.SetSetting("LyPayUrl", Url + "/appPay/api/lenovo/order/trade");
            ConfigHelper.SetSetting("FeedbackUrl", Url + "/Statistics_branch/transit/addData");
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            process.Dispose();
        }
    }
}
