using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Repository;
using MM.Constant;
using MM.Constant.Enums;
using Xunit;

namespace ELLEDEX.Tests.Server
{
    public class DownloadModelTests
    {
        [Fact]
        public void CloudMapsLandInTheLocalStoreWithTheirTreeRebuilt()
        {
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", Path.Combine(Path.GetTempPath(), "elledex-download-" + Guid.NewGuid()) + Path.DirectorySeparatorChar);
            var user = User.Instance;
            user.Email = "bob@example.org";
            user.Password = "pw";
            user.isOnline = true;
            using (new StandInServer("bob@example.org:pw"))
            {
                var help = new ServerHelp();
                string state = null;
                user.token = help.UserLogIn(ref state);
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
                help.UploadFileData(user, upload, out _);

                DownloadModel got = null;
                HttpWebRequest request = null;
                help.DownloadCloudFile(new List<FileList> { new FileList("Plan", "m1") }, ref request, (p, model, r) => got = model ?? got);
                List<MapModel> tops = got.SaveData(ClientType.Manual).Result;

                MapModel plan = tops.Single();
                Assert.Equal("Plan", plan.Name);
                Assert.Equal("Sub", plan.ChildFileModels.Single().Name);
                Assert.Equal(new[] { "A", "B" }, plan.RootNodeModel.Children.Select(n => n.Text));
                NodeModel a = plan.RootNodeModel.Children[0];
                Assert.Equal("C", a.Children.Single().Text);
                Assert.Same(a, a.Children[0].Parent);
                Assert.Equal("Inside", a.ContentMapModels.Single().Name);
            }

            Assert.Equal(new[] { "Inside", "Plan", "Sub" }, new MapRepository(DatabaseType.SQLite)
                .GetListByIdList(new List<string> { "m1", "m2", "m3" }).Select(m => m.Name).OrderBy(n => n));
            var nodes = new NodeRepository(DatabaseType.SQLite).GetListByIdList(new List<string> { "r", "a", "b", "c" });
            Assert.Equal(new[] { "root", "A", "B", "C" }, nodes.Select(n => n.Text));
            Assert.Equal(new[] { "c" }, nodes[1].ChildIds);
            Assert.Equal(new[] { "m3" }, nodes[1].ContentMapIds);
        }
    }
}
