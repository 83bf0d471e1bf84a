using System;
using System.Globalization;
using System.Windows.Media;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 颜色与 RGBA 十六进制字符串（#RRGGBBAA，也接受 #RRGGBB）互转
    /// </summary>
    public static class ColorUtil
    {
        public static string ColorToRGBAHex(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.R, color.G, color.B, color.A);
        }

        public static Color RGBAHexToColor(string hex)
        {
            hex = (hex ?? "").TrimStart('#');
            if (hex.Length != 6 && hex.Length != 8)
            {
                throw new FormatException("颜色格式错误：" + hex);
            }
            byte Part(int index) => byte.Parse(hex.Substring(index * 2, 2), NumberStyles.HexNumber);
            return Color.FromArgb(hex.Length == 8 ? Part(3) : (byte)255, Part(0), Part(1), Part(2));
        }
    }
}
