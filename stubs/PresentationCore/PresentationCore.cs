// Stand-in for WPF's PresentationCore (Mono has no WPF): only the text measuring LinkNodeManager uses
// (brush, typeface, FormattedText.Width) and the colour channels ColorUtil reads and builds.
// Widths follow a SimSun-like font: half an em for Latin, a full em for CJK.
using System.Globalization;

namespace System.Windows
{
    public enum FlowDirection { LeftToRight, RightToLeft }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color Black => new Color();
    }

    public abstract class Brush { }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { }
    }

    public class Typeface
    {
        public Typeface(string typefaceName) { }
    }

    public class FormattedText
    {
        public FormattedText(string textToFormat, CultureInfo culture, FlowDirection flowDirection, Typeface typeface, double emSize, Brush foreground)
        {
            foreach (char c in textToFormat)
            {
                Width += c < 0x2E80 ? emSize / 2 : emSize;
            }
        }

        public double Width { get; }
    }
}
