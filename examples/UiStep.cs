using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ELLEDEX.UI.Commons;
using ELLEDEX.UI.Commons.Converter;

namespace ELLEDEX.Example
{
    /// <summary>
    /// 006 UI commons: the self-closing message box under Xvfb, the UIUtil helpers, language strings, enum descriptions.
    /// </summary>
    internal static class UiStep
    {
        public static string MessageBox()
        {
            string result = null;
            var thread = new Thread(() =>
            {
                Application.DoEvents(); // gives the thread its message queue, as a UI thread has
                var watch = Stopwatch.StartNew();
                MMMessageBox.Show("Map saved", 800);
                var form = Application.OpenForms.OfType<MessageForm>().Single();
                var text = form.Controls.OfType<Label>().Single().Text;
                long closedAfter = -1;
                form.FormClosed += (s, e) => closedAfter = watch.ElapsedMilliseconds;
                while (closedAfter < 0 && watch.ElapsedMilliseconds < 6000)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                result = $"shown \"{text}\" in a {form.Width}x{form.Height} box, " + (closedAfter < 0 ? "NOT closed" : $"closed by itself after {closedAfter} ms");
                form.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(20000) || result == null || result.Contains("NOT"))
            {
                throw new Exception(result ?? "message box thread did not end");
            }
            return result;
        }

        public static string Helpers()
        {
            var home = Path.Combine(Path.GetTempPath(), "elledex-example-ui-" + Guid.NewGuid());
            var before = Environment.GetEnvironmentVariable("ELLEDEX_HOME");
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", home);
            try
            {
                Directory.CreateDirectory(home);
                File.WriteAllText(Path.Combine(home, "userdata.sqlite"), "guest maps");
                File.WriteAllText(Path.Combine(home, "user.ini"), "[user]");
                var user = Path.Combine(home, "a@b.c") + Path.DirectorySeparatorChar;
                bool copied = UIUtil.GuestFileCopyTo(user);
                var backup = Path.Combine(home, "backup");
                bool dirCopied = UIUtil.CopyDirectory(user, backup, true);

                var payUrl = "http://127.0.0.1/pay?order=1";
                string qr;
                using (var code = UIUtil.GeneratorQRCodeBitmap(payUrl))
                {
                    qr = $"{code.Width}x{code.Height}, reads back \"{new ZXing.BarcodeReader().Decode(code)?.Text}\"";
                }
                var jpg = Path.Combine(home, "photo.jpg");
                using (var image = new Bitmap(64, 64))
                {
                    using (var g = Graphics.FromImage(image)) g.Clear(Color.SteelBlue);
                    UIUtil.Compress(image, jpg, 50L);
                }
                int clicks = 0;
                var item = UIUtil.CreateMenuItem("Export", (s, e) => clicks++);
                item.PerformClick();
                return $"guest copy {copied}: {string.Join(", ", Directory.GetFiles(user).Select(Path.GetFileName).OrderBy(n => n))}; " +
                       $"folder copy {dirCopied}: {Directory.GetFiles(backup).Length} files; QR code {qr}; " +
                       $"compressed jpeg {new FileInfo(jpg).Length} bytes; fonts {UIUtil.GetSystemFontNames().Count}; " +
                       $"VIP without a server answer: {UIUtil.IsVipForUser(MM.Constant.User.Instance)}; menu \"{item.Text}\" clicked {clicks}";
            }
            finally
            {
                Environment.SetEnvironmentVariable("ELLEDEX_HOME", before);
            }
        }

        public static string Language()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                return string.Join("; ", new[] { "zh-CN", "en-US", "fr-FR" }.Select(name =>
                {
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
                    var language = LanguageHelper.GetCurrentLanguageType();
                    return $"{name}: CenterNode=\"{LanguageHelper.GetValue("CenterNode")}\" (language {language})";
                })) + $"; missing key gives \"{LanguageHelper.GetValue("NoSuchKey")}\"";
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                LanguageHelper.GetCurrentLanguageType();
            }
        }

        private enum ExportKind
        {
            [Description("Picture (PNG)")] Png,
            [Description("Document (PDF)")] Pdf,
            Text,
        }

        public static string EnumDescription()
        {
            var converter = new EnumDescriptionTypeConverter(typeof(ExportKind));
            return string.Join(", ", Enum.GetValues(typeof(ExportKind)).Cast<object>().Select(v => $"{v} -> \"{converter.ConvertToString(v)}\""));
        }
    }
}
