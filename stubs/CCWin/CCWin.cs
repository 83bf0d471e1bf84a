// Stand-in for the CCWin (CSkin) skin library: the skin form and controls DataTransportForm uses,
// as plain WinForms subclasses keeping only the members it sets (the skin drawing is not done).
using System.Drawing;
using System.Windows.Forms;
using CCWin.SkinClass;

namespace CCWin
{
    public class CCSkinMain : Form
    {
        public Size CloseBoxSize { get; set; }
        public Image CloseDownBack { get; set; }
        public Image CloseMouseBack { get; set; }
        public Image CloseNormlBack { get; set; }
        public bool ShowDrawIcon { get; set; }
        public bool CanResize { get; set; }
        public Color CaptionBackColorBottom { get; set; }
        public Color CaptionBackColorTop { get; set; }
        public int CaptionHeight { get; set; } = 24;
        public BorderStyle MdiBorderStyle { get; set; }
        public Point TitleOffset { get; set; }

        // A skin form draws its own caption inside the window (CaptionHeight), so the window has no native frame;
        // the border style a form sets is kept but not applied.
        public CCSkinMain() { base.FormBorderStyle = FormBorderStyle.None; }
        public new FormBorderStyle FormBorderStyle { get; set; }
    }
}

namespace CCWin.SkinClass
{
    public enum ControlState
    {
        Normal,
        Hover,
        Pressed,
        Focused,
    }
}

namespace CCWin.SkinControl
{
    public class SkinLabel : Label
    {
        public Color BorderColor { get; set; }
    }

    public class SkinButton : Button
    {
        public Color BaseColor { get; set; }
        public ControlState ControlState { get; set; }
        public Image DownBack { get; set; }
        public Image MouseBack { get; set; }
        public Image NormlBack { get; set; }
    }
}
