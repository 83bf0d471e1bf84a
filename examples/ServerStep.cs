using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Repository;
using ELLEDEX.Infrastructure;
using MM.Constant;
using MM.Constant.Enums;
using Newtonsoft.Json;

namespace ELLEDEX.Example
{
    /// <summary>
    /// Starts the stand-in cloud server (stubs/server/cloud_server.py), talks to it through ServerHelp, stops it.
    /// </summary>
    internal static class ServerStep
    {
        public static string Run()
        {
            var o = new StringBuilder();
            using (StartServer())
            {
                ServerHelp help = SignIn(o);
                string state = null;
                ServerMapModel map = new MapModel { Identifier = "m1", Name = "Plan", RootNodeId = "n1" }.ToEntity();
                var upload = new UploadDataInfo();
                upload.ServerMapModels.Add(map);
                upload.ServerNodeModels.Add(new NodeModel { Identifier = "n1", MapId = "m1", Text = "x^2" }.ToEntity());
                help.UploadFileData(User.Instance, upload, out DataUploadResult uploaded);
                o.AppendLine($"upload map: success {uploaded.Success}, uploadTime {uploaded.UploadTime}");

                string picture = Path.Combine(Path.GetTempPath(), "elledex-example-" + Guid.NewGuid().ToString("N") + ".png");
                File.WriteAllBytes(picture, Enumerable.Range(0, 500).Select(i => (byte)i).ToArray());
                o.AppendLine("upload image: " + help.UploadImageData(User.Instance, new List<ImageRecord> { new ImageRecord("n1", picture, "10,10", 0, 500) }));

                o.AppendLine("data list: " + string.Join(", ", help.RequestDataInfoList(User.Instance, out _).tfiles.Select(f => f.identifier + " " + f.name)));
                o.AppendLine("project list: " + JsonConvert.SerializeObject(help.RequestProjectList(ref state)));

                DownloadModel got = null;
                HttpWebRequest request = null;
                help.DownloadCloudFile(new List<FileList> { new FileList("Plan", "m1") }, ref request, (p, m, r) => got = m ?? got);
                o.AppendLine($"download: {got.state}, map {got.tfiles[0].name}, node text {got.tnodes[0].text}");
                string name = Path.GetFileName(picture);
                ImageURLInfo urls = help.RequestImageURIs(new List<ImageRecord> { new ImageRecord { identifier = "n1", imagePath = name } }, ref request);
                byte[] image = help.DownloadImage(urls.imageMap[name].srcImageUrl, picture + ".back");
                o.AppendLine($"download image: {image.Length} bytes, equal {image.SequenceEqual(File.ReadAllBytes(picture))}");

                o.AppendLine("recycle m1: " + help.RecycleCloudData(new List<string> { "m1" }));
                o.AppendLine("cloud recycle bin: " + string.Join(", ", help.RequestCloudRecycleList(ref state).Select(r => r.identifier + " " + r.name)));
                o.AppendLine("restore m1: " + help.RestoreDataRecycle(new List<string> { "m1" }) + ", data list now " + help.RequestDataInfoList(User.Instance, out _).tfiles.Count);
                o.AppendLine("VIP after Microsoft push: " + help.PushVipByMicrosoft("2099-01-01", User.Instance.Email) + ", IsVIP " + User.Instance.IsVIP);
                o.Append("Ali pay QR code: " + (help.GetAliPayQrCode(new GoodsInfo { functionId = "vip_month", subject = "VIP", RealPrice = 10 }) ?? "none (unpaid)"));
            }
            return o.ToString();
        }

        /// <summary>
        /// A map with sub-map, content map and node tree goes up, comes down into the local database and is read back.
        /// </summary>
        public static string RunDownload()
        {
            var o = new StringBuilder();
            using (StartServer())
            {
                ServerHelp help = SignIn(o);
                var upload = new UploadDataInfo();
                upload.ServerMapModels.AddRange(new[] {
                    new MapModel { Identifier = "m1", Name = "Plan", RootNodeId = "r", ChildIds = { "m2" } },
                    new MapModel { Identifier = "m2", Name = "Sub", ParentId = "m1" },
                    new MapModel { Identifier = "m3", Name = "Inside", ParentId = "m1" } }.Select(m => m.ToEntity()));
                upload.ServerNodeModels.AddRange(new[] {
                    new NodeModel { Identifier = "r", MapId = "m1", Text = "root", ChildIds = { "a", "b" } },
                    new NodeModel { Identifier = "a", MapId = "m1", ParentId = "r", Text = "A", ChildIds = { "c" }, ContentMapIds = { "m3" } },
                    new NodeModel { Identifier = "b", MapId = "m1", ParentId = "r", Text = "B" },
                    new NodeModel { Identifier = "c", MapId = "m1", ParentId = "a", Text = "C" } }.Select(n => n.ToEntity()));
                help.UploadFileData(User.Instance, upload, out DataUploadResult uploaded);
                o.AppendLine("upload: " + uploaded.Success);

                DownloadModel got = null;
                HttpWebRequest request = null;
                help.DownloadCloudFile(new List<FileList> { new FileList("Plan", "m1") }, ref request, (p, m, r) => got = m ?? got);
                got.SaveToDatabase(ClientType.Manual).Wait();
                o.AppendLine("SaveToDatabase: maps in store " + new MapRepository(DatabaseType.SQLite).GetListByIdList(new List<string> { "m1", "m2", "m3" }).Count);
                foreach (MapModel top in got.SaveData(ClientType.Manual).Result)
                {
                    o.AppendLine($"SaveData top map {top.Name}: sub-maps [{string.Join(",", top.ChildFileModels.Select(m => m.Name))}]");
                    Print(top.RootNodeModel, "  ", o);
                }
                var nodes = new NodeRepository(DatabaseType.SQLite).GetListByIdList(new List<string> { "r", "a", "b", "c" });
                o.Append("read back nodes: " + string.Join(", ", nodes.Select(n => $"{n.Text}[{string.Join(",", n.ChildIds)}]")));
            }
            return o.ToString();
        }

        private static void Print(NodeModel node, string indent, StringBuilder o)
        {
            o.AppendLine(indent + node.Text + string.Concat(node.ContentMapModels.Select(m => " (content map " + m.Name + ")")));
            foreach (NodeModel child in node.Children)
            {
                Print(child, indent + "  ", o);
            }
        }

        private static ServerHelp SignIn(StringBuilder o)
        {
            var user = User.Instance;
            user.Email = "demo@example.org";
            user.isOnline = true;
            var help = new ServerHelp();
            string state = null;
            user.Password = "wrong";
            o.AppendLine($"log-in with wrong password: token {help.UserLogIn(ref state) ?? "none"}, state {state}");
            user.Password = "demo";
            user.token = help.UserLogIn(ref state);
            o.AppendLine($"log-in: state {state}, token {user.token}, IsVIP {user.IsVIP}");
            return help;
        }

        /// <summary>
        /// Starts the stand-in on a free port with a temp data folder and points the settings (and ELLEDEX_HOME) at it; Dispose stops it.
        /// </summary>
        private static IDisposable StartServer()
        {
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", Path.Combine(Path.GetTempPath(), "elledex-example-" + Guid.NewGuid()) + Path.DirectorySeparatorChar);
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
            var process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir, "stubs", "server", "cloud_server.py")}\" {port} \"{data}\" --account demo@example.org:demo")
            { UseShellExecute = false, RedirectStandardOutput = true });
            Console.WriteLine(process.StandardOutput.ReadLine());
            string url = "http://127.0.0.1:" + port;
            ConfigHelper.SetSetting("ServerUrl", url + "/mindMaker");
            ConfigHelper.SetSetting("KnowledgeUrl", url + "/mindMaker");
            ConfigHelper.SetSetting("PayUrl", url);
            ConfigHelper.SetSetting("LyPayUrl", url + "/appPay/api/lenovo/order/trade");
            ConfigHelper.SetSetting("FeedbackUrl", url + "/Statistics_branch/transit/addData");
            return new Stopper(process);
        }

        private sealed class Stopper : IDisposable
        {
            private readonly Process process;
            public Stopper(Process process) { this.process = process; }
            public void Dispose()
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
                process.Dispose();
                Console.WriteLine("stand-in cloud server stopped");
            }
        }
    }
}
