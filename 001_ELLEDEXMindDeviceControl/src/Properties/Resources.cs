using System.Drawing;

namespace ELLEDEX.Mind.DeviceControl.Properties
{
    /// <summary>
    /// 传输窗口用到的图片资源（空白占位图）
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap photo_img_loading => Blank(460, 300);
        internal static Bitmap photo_img_unconnected_1 => Blank(460, 300);
        internal static Bitmap photo_img_unconnected_2 => Blank(460, 300);
        internal static Bitmap photo_img_search => Blank(460, 300);
        internal static Bitmap photo_img_connect => Blank(460, 300);
        internal static Bitmap photo_img_install => Blank(460, 300);
        internal static Bitmap photo_img_not_install => Blank(460, 300);
        internal static Bitmap photo_img_camera => Blank(460, 300);
        internal static Bitmap software_quit => Blank(46, 26);
        internal static Bitmap software_quit_slip => Blank(46, 26);

        private static Bitmap Blank(int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
            }
            return bitmap;
        }
    }
}
