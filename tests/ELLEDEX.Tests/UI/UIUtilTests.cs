using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ELLEDEX.Infrastructure;
using ELLEDEX.UI.Commons;
using MM.Constant;
using Newtonsoft.Json;
using Xunit;

namespace ELLEDEX.Tests.UI
{
    public class UIUtilTests
    {
        private static string NewHome(string name)
        {
            var home = Path.Combine(Path.GetTempPath(), "elledex-" + name + "-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", home);
            Directory.CreateDirectory(home);
            return home;
        }

        [Fact]
        public void GuestFilesAreCopiedToTheUserFolder()
        {
            var home = NewHome("guest");
            File.WriteAllText(Path.Combine(home, "userdata.sqlite"), "maps");
            File.WriteAllText(Path.Combine(home, "user.ini"), "ini");
            File.WriteAllText(Path.Combine(home, "config.json"), "{}");
            var user = Path.Combine(home, "users", "a@b.c") + Path.DirectorySeparatorChar;

            Assert.True(UIUtil.GuestFileCopyTo(user));
            Assert.Equal("maps", File.ReadAllText(user + "userdata.sqlite"));
            Assert.Equal(new[] { "user.ini", "userdata.sqlite" }, Directory.GetFiles(user).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void DirectoryIsCopiedWithSubfoldersAndANestedFailureIsReported()
        {
            var home = NewHome("copy");
            var source = Path.Combine(home, "src");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
            var dest = Path.Combine(home, "dest");

            Assert.True(UIUtil.CopyDirectory(source, dest, false));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dest, "sub", "b.txt")));
            Assert.True(UIUtil.CopyDirectory(source, dest, true));
            File.Delete(Path.Combine(dest, "a.txt"));
            // b.txt in the subfolder exists and may not be overwritten
            Assert.False(UIUtil.CopyDirectory(source, dest, false));
        }

        [Fact]
        public void VipIsOnlyWhatTheSavedServerAnswerSays()
        {
            NewHome("vip");
            var user = new User { UserID = "u1" };
            Assert.False(UIUtil.IsVipForUser(user));

            // what ServerHelp saves after the server said: not VIP
            ConfigHelper.UpdateVIPInfo(JsonConvert.SerializeObject(new VIPInfo { isVIP = false, vipUserID = "u1", vipExpireTime = "2020-01-01" }));
            Assert.False(UIUtil.IsVipForUser(user));
            UIUtil.LoadVIPInfoForUser(user);
            Assert.False(user.IsVIP);
            Assert.Equal("2020-01-01", user.VIPExpireTime);

            ConfigHelper.UpdateVIPInfo("{not json");
            Assert.False(UIUtil.IsVipForUser(user));
        }

        [Fact]
        public void FontsImagePathsAndCompression()
        {
            var fonts = UIUtil.GetSystemFontNames();
            Assert.NotEmpty(fonts);
            Assert.DoesNotContain(fonts, string.IsNullOrEmpty);

            var home = NewHome("img");
            var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            try
            {
                Assert.Equal("", UIUtil.GetImageNodeResFile("n1"));
                var path = UIUtil.CreateImageResPath("n1");
                Assert.Equal("", UIUtil.GetImageNodeResFile("n1"));
                var random = new Random(1);
                using (var image = new Bitmap(120, 120))
                {
                    for (int x = 0; x < 120; x++)
                        for (int y = 0; y < 120; y++)
                            image.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                    UIUtil.Compress(image, path, 90L);
                    var small = Path.Combine(home, "small.jpg");
                    UIUtil.Compress(image, small, 10L);
                    Assert.True(new FileInfo(small).Length < new FileInfo(path).Length);
                }
                var found = UIUtil.GetImageNodeResFile("n1");
                Assert.EndsWith("n1.png", found);
                using (var saved = Image.FromStream(new MemoryStream(File.ReadAllBytes(found))))
                {
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, saved.RawFormat);
                    Assert.Equal(new Size(120, 120), saved.Size);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            }
        }

        private static string FreeUrl()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            return url;
        }

        [Fact]
        public void SavedUserSignsInThroughTheServerAndVipStaysAsItSays()
        {
            NewHome("signin");
            var me = User.Instance;
            var before = (me.Email, me.Password, me.UserID, me.token, me.isOnline, me.IsVIP, UserAccount.Account);
            try
            {
                using (new Server.StandInServer("ann@example.org:secret"))
                {
                    ConfigHelper.SetState("UserLog", JsonConvert.SerializeObject(new User { Email = "ann@example.org", Password = "secret" }));
                    (me.token, me.isOnline, me.IsVIP) = (null, false, false);
                    UIUtil.UserLog(); // no token saved: account and password
                    Assert.True(me.isOnline);
                    Assert.False(string.IsNullOrEmpty(JsonConvert.DeserializeObject<User>(ConfigHelper.GetUserLog()).token));
                    Assert.False(UIUtil.IsVipForUser(me));
                    UIUtil.LoadVIPInfoForUser(me);
                    Assert.False(me.IsVIP);

                    me.isOnline = false;
                    UIUtil.UserLog(); // token saved: token log-in
                    Assert.True(me.isOnline);
                }
            }
            finally
            {
                (me.Email, me.Password, me.UserID, me.token, me.isOnline, me.IsVIP, UserAccount.Account) = before;
            }
        }

        [Fact]
        public void SavedUserIsLoadedAndStaysOfflineWhenTheServerCannotBeReached()
        {
            NewHome("user");
            var me = User.Instance;
            var before = (me.Email, me.Password, me.UserID, me.token, me.MicrosoftEmail, me.isOnline, UserAccount.Account);
            var saved = ConfigHelper.GetSetting("ServerUrl");
            try
            {
                Assert.Null(UIUtil.GetUserInfo());
                Assert.Equal("guest", UserAccount.Account);

                ConfigHelper.SetState("UserLog", JsonConvert.SerializeObject(new User { Email = "a@b.c", Password = "pw", UserID = "u1" }));
                ConfigHelper.SetSetting("ServerUrl", FreeUrl() + "mindMaker");
                me.isOnline = true;
                UIUtil.UserLog();
                Assert.Equal("a@b.c", me.Email);
                Assert.Equal("a@b.c", UserAccount.Account);
                Assert.False(me.isOnline);
                Assert.False(JsonConvert.DeserializeObject<User>(ConfigHelper.GetUserLog()).isOnline);
            }
            finally
            {
                ConfigHelper.SetSetting("ServerUrl", saved);
                (me.Email, me.Password, me.UserID, me.token, me.MicrosoftEmail, me.isOnline, UserAccount.Account) = before;
            }
        }

        [Fact]
        public void QuestionnaireTellsOfANetworkFault()
        {
            var url = FreeUrl();
            var saved = ConfigHelper.GetSetting("ServerUrl");
            using (var server = new HttpListener())
            {
                // a server that fails every request
                server.Prefixes.Add(url);
                server.Start();
                server.BeginGetContext(r => { var c = server.EndGetContext(r); c.Response.StatusCode = 500; c.Response.Close(); }, null);
                ConfigHelper.SetSetting("ServerUrl", url + "mindMaker");
                try
                {
                    var shown = MessageBoxTests.ShowAndWait(UIUtil.GotoQuestionare, 1500);
                    Assert.Equal("网络异常，请检查网络", shown.text);
                }
                finally
                {
                    ConfigHelper.SetSetting("ServerUrl", saved);
                }
            }
        }

        [Fact]
        public void PaymentQrCodeHoldsTheText()
        {
            var text = "http://127.0.0.1/pay?order=42&amount=9.90";
            using (var qr = UIUtil.GeneratorQRCodeBitmap(text))
            {
                Assert.Equal(new Size(260, 260), qr.Size);
                Assert.Equal(text, new ZXing.BarcodeReader().Decode(qr).Text);
            }
        }
    }
}
