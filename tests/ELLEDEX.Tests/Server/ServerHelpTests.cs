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
using ELLEDEX.Infrastructure;
using MM.Constant;
using Newtonsoft.Json;
using Xunit;

namespace ELLEDEX.Tests.Server
{
    public class ServerHelpTests
    {
        private static User SignedOut(string password)
        {
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", Path.Combine(Path.GetTempPath(), "elledex-server-" + Guid.NewGuid()) + Path.DirectorySeparatorChar);
            var user = User.Instance;
            user.Email = "ann@example.org";
            user.Password = password;
            user.token = null;
            user.IsVIP = false;
            user.isOnline = true;
            return user;
        }

        [Fact]
        public void MapFileAndImageGoUpComeBackEqualAndOutOfTheRecycleBin()
        {
            var user = SignedOut("secret");
            using (new StandInServer("ann@example.org:secret"))
            {
                var help = new ServerHelp();
                string state = null;
                user.token = help.UserLogIn(ref state);
                Assert.Equal("200", state);
                Assert.NotNull(user.token);
                Assert.Equal("200", help.SendFeedBack2Server("works", "ann@example.org", "ELLEDEX", "pkg", "pc", "d1", "1.0", "cn", "zh"));

                var menu = new List<Dictionary<string, string>> { new Dictionary<string, string> { { "identifier", "k1" } } };
                Assert.Equal("k1", help.UploadKnowledgeLib(user, "Maths", null, menu, ref state).Single().identifier);
                Assert.Contains("Maths", help.RequestKnowledgeLibDirectory(user, ref state).Single());

                ServerMapModel map = new MapModel { Identifier = "m1", Name = "Plan", RootNodeId = "n1" }.ToEntity();
                ServerNodeModel node = new NodeModel { Identifier = "n1", MapId = "m1", Text = "x^2" }.ToEntity();
                var upload = new UploadDataInfo();
                upload.ServerMapModels.Add(map);
                upload.ServerNodeModels.Add(node);
                help.UploadFileData(user, upload, out DataUploadResult uploaded);
                Assert.True(uploaded.Success);

                string picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                byte[] bytes = Enumerable.Range(0, 700).Select(i => (byte)(i * 7)).ToArray();
                File.WriteAllBytes(picture, bytes);
                var sent = JsonConvert.DeserializeObject<ImageUploadResult>(help.UploadImageData(user,
                    new List<ImageRecord> { new ImageRecord("n1", picture, "10,10", 0, bytes.Length) }));
                Assert.Equal("200", sent.state);
                string imageName = Path.GetFileName(picture);
                Assert.Equal(imageName, sent.imageNameMap[imageName]);

                Assert.Equal("m1", help.RequestDataInfoList(user, out _).tfiles.Single().identifier);
                Assert.Equal("Plan", help.RequestProjectList(ref state).Single().name);

                DownloadModel got = null;
                HttpWebRequest request = null;
                help.DownloadCloudFile(new List<FileList> { new FileList("Plan", "m1") }, ref request, (p, model, r) => got = model ?? got);
                Assert.Equal(uploaded.UploadTime, got.tfiles.Single().uploadTime);
                got.tfiles[0].uploadTime = null;
                Assert.Equal(JsonConvert.SerializeObject(map), JsonConvert.SerializeObject(got.tfiles[0]));
                Assert.Equal(JsonConvert.SerializeObject(node), JsonConvert.SerializeObject(got.tnodes.Single()));

                ImageURLInfo urls = help.RequestImageURIs(new List<ImageRecord> { new ImageRecord { identifier = "n1", imagePath = imageName } }, ref request);
                string back = picture + ".back";
                Assert.Equal(bytes, help.DownloadImage(urls.imageMap[imageName].srcImageUrl, back));
                Assert.Equal(bytes, File.ReadAllBytes(back));

                Assert.True(help.RecycleCloudData(new List<string> { "m1" }));
                Assert.Empty(help.RequestDataInfoList(user, out _).tfiles);
                CloudRecycleItem recycled = help.RequestCloudRecycleList(ref state).Single();
                Assert.Equal("Plan", recycled.tfiles.Single().name);
                Assert.True(help.RestoreDataRecycle(new List<string> { recycled.identifier }));
                Assert.Equal("m1", help.RequestDataInfoList(user, out _).tfiles.Single().identifier);
                Assert.Empty(help.RequestCloudRecycleList(ref state));
            }
        }

        [Fact]
        public void WrongPasswordRefusedTokenAndServerDownGiveStatesAndVipStaysOff()
        {
            var user = SignedOut("wrong");
            var goods = new GoodsInfo { functionId = "vip_month", subject = "VIP", RealPrice = 10, VipType = 1, UserID = "u" };
            using (new StandInServer("ann@example.org:secret"))
            {
                var help = new ServerHelp();
                string state = null;
                Assert.Null(help.UserLogIn(ref state));
                Assert.Equal("401", state);

                user.token = "stale";
                Assert.Empty(help.RequestProjectList(ref state));
                Assert.Equal("401", state);
                Assert.False(help.RecycleCloudData(new List<string> { "m1" }));

                user.Password = "secret";
                user.token = help.UserLogIn(ref state);
                help.UserTokenLogin(ref state);
                Assert.Equal("200", state);
                Assert.False(user.IsVIP);
                Assert.False(help.PushVipByMicrosoft("2099-01-01", "ann@example.org"));
                Assert.False(user.IsVIP);
                Assert.False(JsonConvert.DeserializeObject<VIPInfo>(ConfigHelper.GetVIPInfo()).isVIP);
                Assert.Null(help.GetAliPayQrCode(goods));
                Assert.Null(help.GetWeChatPayQrCode(goods));
                Assert.True(string.IsNullOrEmpty(help.GetLYPayQrCode(goods)));
            }
            string down = null;
            Assert.Null(new ServerHelp().UserLogIn(ref down));
            Assert.Equal("500", down);
        }
    }
}
