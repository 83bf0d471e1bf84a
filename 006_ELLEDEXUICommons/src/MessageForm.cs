/*
 * A topmost toast window that shows a text, sizes itself to it and closes on its timer's first
 * tick. The designer enables the timer, so the countdown starts at construction with the interval
 * given here. The constructor sets the text, derives the width from the auto-sized label, and only
 * then centres the label against that width.
 */
using CCWin;
using System;
using System.Linq;
using System.Windows.Forms;

namespace ELLEDEX.UI.Commons
{
    public partial class MessageForm : CCSkinMain
    {
        public MessageForm(string content) : this(content, 1500)
        {

        }
        public MessageForm(string content, int time)
        {
            InitializeComponent();
            TopMost = true;
            this.timer1.Interval = time;
            this.label_Content.Text = content;
            this.Width = GetFormWidth();
            SetLabelPosition();
        }
        private void label_Content_SizeChanged(object sender, EventArgs e)
        {

        }

        private void SetLabelPosition()
        {
            label_Content.Left = (Width - label_Content.Width) / 2;
            label_Content.Top = (Height - CaptionHeight - label_Content.Height) / 2 + CaptionHeight;
        }

        //自动关闭
        private void timer1_Tick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The result is the label width plus 70, with a floor of 220. The label wraps at 250
        /// pixels, so the result ranges from 220 to 320. Example: a 100-pixel label gives 170,
        /// which is raised to 220, and empty text also gives 220.
        /// </summary>
        public int GetFormWidth()
        {

            var text = label_Content.Text;
            var width = 10;
            if (!string.IsNullOrEmpty(text))
            {
                width = label_Content.Width;
                width += 70;
            }

            width = Math.Max(220, width);

            return width;
        }
    }
}
