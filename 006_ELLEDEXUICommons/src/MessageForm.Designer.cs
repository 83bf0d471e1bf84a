namespace ELLEDEX.UI.Commons
{
    partial class MessageForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageForm));
            this.label_Content = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // label_Content
            // 
            this.label_Content.AutoSize = true;
            this.label_Content.Location = new System.Drawing.Point(7, 38);
            this.label_Content.MaximumSize = new System.Drawing.Size(250, 0);
            this.label_Content.Name = "label_Content";
            this.label_Content.Size = new System.Drawing.Size(43, 17);
            this.label_Content.TabIndex = 0;
            this.label_Content.Text = "label1";
            this.label_Content.SizeChanged += new System.EventHandler(this.label_Content_SizeChanged);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // MessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.CanResize = false;
            this.CaptionBackColorBottom = System.Drawing.SystemColors.Control;
            this.CaptionBackColorTop = System.Drawing.SystemColors.HighlightText;
            this.ClientSize = new System.Drawing.Size(272, 82);
            this.ControlBox = false;
            this.Controls.Add(this.label_Content);
            this.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MdiBorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Name = "MessageForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "思创脑图";
            this.TitleOffset = new System.Drawing.Point(0, 3);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label_Content;
        private System.Windows.Forms.Timer timer1;
    }
}
