/*
 * Static UI helpers: dragging caption-less forms through user32, owning WPF windows, tooltips,
 * menu items and font lists. It also builds paths under roaming AppData for user.ini and cached
 * node images, logs in, reads VIP flags from stored JSON, copies user data, compares floats with
 * tolerance, compresses JPEG, makes QR images, opens the survey page and loads cursors. Login runs
 * through UserLog, which reads the stored user via GetUserInfo. It then revalidates the token in
 * CheckLogState or falls back to LoginUserByInfo, and both save the outcome through
 * ConfigHelper.UpdateUserLog.
 */
using MM.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Business.Service.Session;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Configuration;
using MM.Constant.Enums;

namespace ELLEDEX.UI.Commons
{
    //UI usage helper class
    public class UIUtil
    {
        #region 拖动窗体

        //移动无标题栏的窗体，要引用如下2个方法：ReleaseCapture、SendMessage

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        private static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        //移动窗体使用以下3个常数  
        //WM_SYSCOMMAND=274  SC_MOVE=61456  HTCAPTION=2  
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_MOVE = 0xF010;
        const int HTCAPTION = 0x0002;


        // 拖拽窗体
        public static void DragForm(IntPtr handler)
        {
            // Releasing capture lets the system take over the mouse; SC_MOVE + HTCAPTION starts a
            // move loop as if the caption were grabbed, so this is meant for a mouse-down handler
            // while the button is held.
            ReleaseCapture();
            SendMessage(handler, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
        }
        #endregion end

        // kept as object: Mono loads the type of a static field with the class, and WPF is not there
        private static object mainWindow;
        /// <summary>
        /// The value is stored untyped and cast on read. A null field yields null.
        /// </summary>
        public static Window MainWindow { get => (Window)mainWindow; set => mainWindow = value; }
        public static void SetOwnerToMainWindow(Window window)
        {
            try
            {
                // Any exception from the assignment is logged and the window stays without that
                // owner. For example, WPF rejects an owner that was never shown.
                window.Owner = MainWindow;
            }
            catch (Exception ex) {
                Logger.LogException("设置窗口Owner失败！", ex);
            }
        }

        //设置ToolTip悬浮自动补全信息
        public static void AddToolTip(System.Windows.Forms.Control target, string text)
        {
            // Each call creates its own ToolTip component for the target.
            var tool = new System.Windows.Forms.ToolTip();
            tool.InitialDelay = 100;//设置弹出工具提示前的时间量(以毫秒为单位)
            tool.SetToolTip(target, text);
        }
        //创建菜单项
        public static MenuItem CreateMenuItem(string name, EventHandler e)
        {
            var txtMenuItem = new MenuItem(name);
            txtMenuItem.Click += e;
            return txtMenuItem;
        }

        /// <summary>
        /// 获取系统字体
        /// </summary>
        public static List<string> GetSystemFontNames()
        {
            List<string> fontNames = new List<string>();
            // Names follow the order in which the installed collection reports families, and blank
            // names are skipped.
            var installedFont = new InstalledFontCollection();

            // Get the array of FontFamily objects.
            foreach (System.Drawing.FontFamily font in installedFont.Families)
            {
                if (!string.IsNullOrEmpty(font.Name))
                {
                    fontNames.Add(font.Name);
                }
            }
            return fontNames;
        }


        /// <summary>
        /// 检查user.ini所在用户的根目录
        /// </summary>
        private static string CheckUserFile()
        {
            string target = "";
            var loginmail = User.Instance.Email;
            if (string.IsNullOrEmpty(loginmail) || loginmail == "guest")
            {
                target = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + ConfigurationManager.AppSettings["UserIni"];
            }
            else
            {
                target = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + ConfigurationManager.AppSettings["RootPath"] + loginmail + "\\user.ini";
            }
            string dir = Directory.GetParent(target).FullName;

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // The empty file is created and its handle disposed at once, so later code can open
            // the path.
            if (!File.Exists(target))
            {
                File.Create(target).Dispose();
            }
            return target;
        }

        private static readonly string RefImageNodeResFolderName = "Images";
        /// <summary>
        /// 获取引用图片节点的路径
        /// </summary>
        public static string GetImageNodeResFile(string id)
        {
            // Returns an empty string, not null, when the folder or the file is missing. Names are
            // compared case-sensitively without their extension, so any extension matches and the
            // first hit in GetFiles order wins.
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MindMaker\\1.0.0.0\\" + RefImageNodeResFolderName;
            if (!Directory.Exists(folderPath))
            {
                return "";
            }
            var files = Directory.GetFiles(folderPath);
            foreach (var file in files)
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (name.Equals(id))
                {
                    return file;
                }
            }
            return "";
        }
        /// <summary>
        /// 创建图片节点缓存路径
        /// </summary>
        public static string CreateImageResPath(string id)
        {
            // Only builds the path id.png, creating the folder if needed; the file itself is not
            // created.
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MindMaker\\1.0.0.0\\" + RefImageNodeResFolderName;
            var resName = id + ".png";

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return folderPath + "\\" + resName;
        }

        #region 用户信息

        //加载用户信息
        public static void UserLog()
        {
            // Nothing happens when no user record is stored. A stored token is tried first, and an
            // empty token goes to the full login. Both helpers catch and log their own exceptions.
            var user = GetUserInfo();
            try
            {
                if (user != null)
                {
                    if (!string.IsNullOrEmpty(user.token))
                    {
                        CheckLogState();
                    }
                    else
                    {
                        LoginUserByInfo();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("UserLog出错", e);
                throw e;
            }

        }
        //检查登录态
        private static void CheckLogState()
        {
            try
            {
                string retCode = "";
                //往服务器发出 用户token快速登录 的请求
                ServerSessionUtil.UserTokenLogin(ref retCode);
                // Only the string 200 counts as success. Any other code, including an untouched
                // empty one, clears the token and marks the user offline, and UpdateUserLog runs
                // in both cases.
                if (retCode == "200")
                {
                    User.Instance.isOnline = true;
                }
                else
                {
                    User.Instance.token = "";
                    User.Instance.isOnline = false;
                }
                //修改用户登录信息
                ConfigHelper.UpdateUserLog();
            }
            catch (Exception e)
            {
                Logger.LogException("检查登录状态时出错！", e);
            }
        }

        public static void LoginUserByInfo()
        {
            try
            {
                string retCode = "";
                // Same outcome handling as CheckLogState, but through the full login request.
                ServerSessionUtil.UserLogIn(ref retCode, false);
                if (retCode == "200")
                {
                    User.Instance.isOnline = true;
                }
                else
                {
                    User.Instance.token = "";
                    User.Instance.isOnline = false;
                }
                ConfigHelper.UpdateUserLog();
            }
            catch (Exception e)
            {
                Logger.LogException("用户账户密码登录时出错！", e);
            }
        }
        public static User GetUserInfo()
        {
            var json = ConfigHelper.GetUserLog();
            // With no stored record, the method returns null and leaves UserAccount.Account as it
            // was.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            var settings = new JsonSerializerSettings
            {

            };
            // If deserialization throws, user stays null and the account becomes guest. If only
            // GetUserFromFile throws, the deserialized user is still returned. A user without an
            // email also counts as guest.
            User user = null;
            try
            {
                user = JsonConvert.DeserializeObject<User>(json, settings);
                User.Instance.GetUserFromFile(user);
            }
            catch (Exception e)
            {
                Logger.LogException("读取用户信息失败！", e);
            }
            if (user != null && !string.IsNullOrEmpty(user.Email))
            {
                UserAccount.Account = user.Email;
            }
            else
            {
                UserAccount.Account = "guest";
            }
            return user;
        }

        public static void InitUserMark() {
        }

        #endregion end

        #region VIP相关操作

        public static bool IsVipForUser(User user)
        {
            // True only when the stored VIP JSON exists, parses and has isVIP set. Malformed JSON
            // or a JSON null, whose info is null, is logged and returns false.
            var json = ConfigHelper.GetVIPInfo();
            try
            {
                if (!string.IsNullOrEmpty(json))
                {
                    var info = JsonConvert.DeserializeObject<VIPInfo>(json);
                    if (info.isVIP)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("解析会员信息失败!", e);
            }
            return false;
        }

        public static void LoadVIPInfoForUser(User user)
        {
            // Empty stored data changes nothing. A parse failure, or a null user with data
            // present, is logged and leaves the user unchanged.
            var json = ConfigHelper.GetVIPInfo();
            try
            {
                if (!string.IsNullOrEmpty(json))
                {
                    var info = JsonConvert.DeserializeObject<VIPInfo>(json);
                    user.UpdateVIPInfo(info);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("解析会员信息失败!", e);
            }
        }

        #endregion end

        #region 数据文件操作

        protected static string DBName = "userdata.sqlite";
        //游客拷贝文件到本地
        public static bool GuestFileCopyTo(string destination)
        {
            // Folder and file names are joined by concatenation, so both folders must end with a
            // separator. A missing source returns true without creating the destination. Absent
            // files are skipped, present ones overwrite their targets, and any exception returns
            // false while keeping the files copied so far.
            string sourceFolder = ELLEDEX.Infrastructure.Utils.GetRootFolder();
            string[] fileNames = new string[] {
                "formuladata.sqlite", "formulaKeyboardData_3.sqlite","recycleData.sqlite","tempData.sqlite",DBName,"user.ini"
            };
            string destFolder = destination; //目标文件夹

            // 检查曾数据数据
            if (!System.IO.Directory.Exists(sourceFolder))
            {
                //没有数据，直接返回OK
                return true;
            }

            //目标文件夹不存在则创建新文件夹
            if (!System.IO.Directory.Exists(destFolder))
            {
                System.IO.Directory.CreateDirectory(destFolder);
            }
            try
            {
                foreach (string s in fileNames)
                {
                    string sourceFilePath = sourceFolder + s;
                    string targetFilePath = destFolder + s;
                    if (System.IO.File.Exists(sourceFilePath))
                    {
                        System.IO.FileInfo file = new System.IO.FileInfo(sourceFilePath);
                        file.CopyTo(targetFilePath, true);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 文件拷贝操作
        /// </summary>
        /// <param name="source">原始文件夹路径</param>
        /// <param name="destination">备份文件夹路径</param>
        public static bool CopyDirectory(string source, string destination, bool overwrite)
        {
            bool retVal = false;

            try
            {
                // Appends a backslash if needed so names can be attached directly; for example,
                // C:\data becomes C:\data\.
                source = (source.EndsWith(@"\")) ? source : source + @"\";
                destination = (destination.EndsWith(@"\")) ? destination : destination + @"\";

                // A missing source still yields true without creating the destination. With
                // overwrite false, an existing target file throws and the result becomes false. A
                // failing subfolder stops the copy at once, keeping what was already copied.
                if (System.IO.Directory.Exists(source))
                {
                    if (System.IO.Directory.Exists(destination) == false)
                        System.IO.Directory.CreateDirectory(destination);


                    foreach (string fls in System.IO.Directory.GetFiles(source))
                    {
                        System.IO.FileInfo flinfo = new System.IO.FileInfo(fls);
                        flinfo.CopyTo(destination + flinfo.Name, overwrite);
                    }
                    foreach (string drs in System.IO.Directory.GetDirectories(source))
                    {
                        System.IO.DirectoryInfo drinfo = new System.IO.DirectoryInfo(drs);
                        if (CopyDirectory(drs, destination + drinfo.Name, overwrite) == false)
                        {
                            return false;
                        }
                    }
                }
                retVal = true;
            }
            catch (Exception ex)
            {
                retVal = false;
            }

            return retVal;
        }
        #endregion end

        #region 数学逻辑

        //比较浮点数是否相等
        public static bool FloatEqual(float v1, float v2)
        {
            // The tolerance is absolute: 1.0005 equals 1.0, but 1.002 does not. From 16384 upward,
            // adjacent floats are about 0.002 apart, so only identical values compare equal there.
            var eps = 0.001f;
            if (Math.Abs((v1 - v2)) <= eps)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region 导出相关操作

        #region 压缩导出图片

        /// <summary>
        /// 获得指定MIME类型的ImageCodecInfo
        /// </summary>
        /// <param name="mimeType">MIME类型</param>
        /// <returns>指定MIME类型的ImageCodecInfo</returns>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            // Uses an exact, case-sensitive MIME comparison over the installed GDI+ encoders and
            // returns null when none matches.
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        /// <summary>
        /// 图片压缩
        /// </summary>
        /// <param name="oriBitmap">原始图片</param>
        /// <param name="destStream">目标位置的stream</param>
        /// <param name="level">图片压缩比</param>
        private static void Compress(Bitmap oriBitmap, Stream destStream, long level)
        {
            // Encodes a copy of the bitmap as JPEG at quality level, which GDI+ takes as 0 to 100,
            // with lower values giving smaller and lossier output. The caller keeps both oriBitmap
            // and destStream.
            System.Drawing.Bitmap newbitmap = new System.Drawing.Bitmap(oriBitmap);
            ImageCodecInfo myImageCodecInfo;
            System.Drawing.Imaging.Encoder myEncoder;
            EncoderParameter myEncoderParameter;
            EncoderParameters myEncoderParameters;

            myImageCodecInfo = GetEncoderInfo("image/jpeg");
            myEncoder = System.Drawing.Imaging.Encoder.Quality;
            myEncoderParameters = new EncoderParameters(1);
            myEncoderParameter = new EncoderParameter(myEncoder, level);
            myEncoderParameters.Param[0] = myEncoderParameter;
            newbitmap.Save(destStream, myImageCodecInfo, myEncoderParameters);
        }

        /// <summary>
        /// 使用文件作为目标位置进行压缩
        /// </summary>
        /// <param name="srcBitMap">原始图片</param>
        /// <param name="destFile">目标文件</param>
        /// <param name="level">压缩比</param>
        public static void Compress(Bitmap srcBitMap, string destFile, long level)
        {
            // FileMode.Create truncates an existing file. The stream closes even when encoding
            // throws, and the exception then reaches the caller, possibly leaving an empty or
            // partial file.
            Stream s = new FileStream(destFile, FileMode.Create);
            try
            {
                Compress(srcBitMap, s, level);
            }
            finally
            {
                s.Close();
            }
        }
        #endregion end
        #region 二维码操作

        public static BitmapImage GeneratorQRCode(string txt)
        {
            try
            {
                // Any failure in encoding or conversion is logged and becomes null.
                return BitmapToBitmapImage(GeneratorQRCodeBitmap(txt));
            }
            catch (Exception ex)
            {
                Logger.LogException("二维码生成失败！", ex);
            }
            return null;
        }

        // The QR code as a GDI+ bitmap, which GeneratorQRCode turns into the WPF image.
        public static Bitmap GeneratorQRCodeBitmap(string txt)
        {
            ZXing.BarcodeWriter qrCodeWriter = new ZXing.BarcodeWriter();
            qrCodeWriter.Format = ZXing.BarcodeFormat.QR_CODE;
            qrCodeWriter.Options.Hints.Add(ZXing.EncodeHintType.CHARACTER_SET, "UTF-8");
            // Level H survives the most damage of the four QR levels at the cost of capacity, and
            // UTF-8 keeps non-ASCII text decodable.
            qrCodeWriter.Options.Hints.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);

            int width = 260;
            qrCodeWriter.Options.Height = width;
            qrCodeWriter.Options.Width = width;
            // Renders the code at 260 by 260 pixels with no quiet zone; encoding exceptions
            // propagate to the caller.
            qrCodeWriter.Options.Margin = 0;

            ZXing.Common.BitMatrix matrix = qrCodeWriter.Encode(txt);
            return qrCodeWriter.Write(matrix);
        }

        public static BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                // Rewinds after the PNG write, because BitmapImage would otherwise start reading
                // at the end of the stream.
                ms.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                //把图片的完整数据加载到内存，然后断开图片和流的连接，之后可以关掉流之类的。文件也没有被占用了。
                //根据微软的说法，要想及时关掉文件，要设置上面两个属性。BitmapCacheOption.OnLoad， bi.Freeze();
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
                // Freezing makes the image read-only and usable from threads other than its
                // creator.
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }

        #endregion end

        #endregion

        #region 调查问卷
        public static void GotoQuestionare()
        {
            try
            {
                var id = "";
                // GetSpecialWebUrl reports a status through id. An empty URL shows the network
                // message only when that status is 500, and every other empty result ends
                // silently.
                var url = ServerSessionUtil.GetSpecialWebUrl(ref id);
                if (!string.IsNullOrEmpty(url))
                {
                    System.Diagnostics.Process.Start(url);
                    ConfigHelper.IsWriteQuestionVersion(url);
                }
                else if (id.Equals("500")) {
                    MMMessageBox.Show("网络异常，请检查网络");
                }
            }
            catch (Exception e)
            {

                Logger.LogException("请求调查问卷时出错！", e);
            }
        }

        #endregion

        #region 加载游标资源

        public static Stream LoadCursorResource(string dllPath,string resourceName)
        {
            // The default prefix points into the application's Resource/Img/Cursors folder. A
            // non-empty dllPath replaces the whole prefix and resourceName is appended directly,
            // so a custom prefix must be an absolute URI ending in a slash; UriKind.Absolute
            // throws on relative strings.
            string url = "pack://application:,,,/MindMaker;component/Resource/Img/Cursors/";
            if (!string.IsNullOrEmpty(dllPath))
            {
                url = dllPath;
            }
            url = url+ resourceName;

            var info = System.Windows.Application.GetResourceStream(new Uri(url, UriKind.Absolute));
            return info.Stream;
        }

        #endregion
    }
}
