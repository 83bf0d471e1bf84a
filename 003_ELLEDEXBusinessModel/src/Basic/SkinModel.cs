/*
 * Groups the WPF colors for a map theme: the background, lines, and the back, border and text
 * colors for root, main and normal nodes, all settable. The label node colors are read-only and
 * use identical back and border values.
 */
using System.Windows.Media;

namespace ELLEDEX.Business.Model.Basic
{
    public class SkinModel
    {
        public Color backColor { get; set; }

        public Color rootNodeBackColor { get; set; }

        public Color rootNodeBorderColor { get; set; }

        public Color rootNodeTextColor { get; set; }

        public Color mainNodeBackColor { get; set; }

        public Color mainNodeBorderColor { get; set; }

        public Color mainNodeTextColor { get; set; }

        public Color normalNodeBackColor { get; set; }

        public Color normalNodeBorderColor { get; set; }

        public Color normalNodeTextColor { get; set; }

        public Color lineColor { get; set; }

        /// <summary>
        /// The label colors are exposed only through getters, so callers can't change them on any
        /// skin.
        /// </summary>
        private Color _labelNodeBackColor = Color.FromArgb(255, 255, 247, 226);
        public Color labelNodeBackColor => _labelNodeBackColor;


        private Color _labelNodeBorderColor = Color.FromArgb(255, 255, 247, 226);
        public Color labelNodeBorderColor => _labelNodeBorderColor;


        private Color _labelNodeTextColor = Color.FromArgb(255, 51, 51, 51);
        public Color labelNodeTextColor => _labelNodeTextColor;
    }
}
