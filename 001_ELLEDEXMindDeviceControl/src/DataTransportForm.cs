/*
 * Shows the progress of getting an attached Android device ready, drawing each TransportState as a
 * picture, status text and buttons, with the connected device names in a drop-down. User actions
 * (choosing a device, install, retry) are passed to the AndroidDeviceConnector given to the
 * constructor. Windows device-change messages for USB arrival or removal make the form ask that
 * connector to re-check the USB state. The connector reports back through UpdateConnectedDevices
 * and UpdateConnectState, which post their work to the form's UI thread with BeginInvoke. USB
 * notifications are registered with the window handle in the constructor and unregistered when the
 * form closes.
 */
using System;
using ELLEDEX.Mind.DeviceControl.Properties;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using CCWin;
using CCWin.SkinClass;
using CCWin.SkinControl;

namespace ELLEDEX.Mind.DeviceControl
{
    public class DataTransportForm : CCSkinMain
    {
        /// <summary>
        /// States the form can display. Each one has its own case in UpdateConnectState that fixes
        /// which panels, labels and buttons are visible.
        /// </summary>
        public enum TransportState
        {
            StartingService,
            ServiceFailed,
            SearchingDevice,
            NoDeviceConnected,
            ConnectingDevice,
            InstallingCamera,
            NoCameraInstalled,
            Prepared,
        }

        /// <summary>
        /// Stays null when the parameterless constructor is used. Every use checks for null, so
        /// such a form only displays states and forwards nothing.
        /// </summary>
        private AndroidDeviceConnector androidDeviceConnector;

        private IContainer components;
        private Label deviceNameLB;
        private ComboBox deviceNameCombox;
        private PictureBox imageView;
        private SkinLabel statusLabel;
        private SkinButton installBtn;
        private SkinButton retryBtn;
        private Panel devicePanel;
        private Panel bottomPanel;
        private SkinLabel topStatusLabel;

        /// <summary>
        /// Registers no USB notifications and wires no selection or closing handlers. Only the
        /// designer-wired button clicks are active.
        /// </summary>
        public DataTransportForm()
        {
            
            InitializeComponent();
        }

        public DataTransportForm(AndroidDeviceConnector androidDeviceConnector)
        {
            InitializeComponent();
            this.androidDeviceConnector = androidDeviceConnector;
            // Reading Handle creates the window handle here, so registration and later BeginInvoke
            // calls work before the form is first shown.
            UsbNotification.RegisterUsbDeviceNotification(this.Handle);
            this.FormClosing += DataTransportForm_FormClosing;
            // Subscribed after InitializeComponent, so the designer setup of the combo box cannot
            // trigger ConfigureDevice.
            deviceNameCombox.SelectedValueChanged += DeviceNameCombox_SelectedValueChanged;
        }


        private void DataTransportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            UsbNotification.UnregisterUsbDeviceNotification();
        }

        private void DeviceNameCombox_SelectedValueChanged(object sender, EventArgs e)
        {
            // Items are the strings added by UpdateConnectedDevices. With no selection the cast
            // gives null, and that null is passed on as is.
            string currentDeviceName = (string)deviceNameCombox.SelectedItem;
            if (this.androidDeviceConnector != null)
            {
                this.androidDeviceConnector.ConfigureDevice(currentDeviceName);
            }
        }


        protected override void WndProc(ref Message m)
        {
            // Any exception from the base handler is caught and dropped, so the device-change
            // check below still runs for every message.
            try
            {
                base.WndProc(ref m);
            }
            catch (Exception)
            {
            }

            if (m.Msg == UsbNotification.WmDevicechange)
            {
                // Only arrival and remove-complete are handled, and both make the same call. Other
                // device-change codes are ignored.
                switch ((int)m.WParam)
                {
                    case UsbNotification.DbtDeviceremovecomplete:
                        if (this.androidDeviceConnector != null)
                        {
                            this.androidDeviceConnector.UpdateUSBConnectState();
                        }
                        break;
                    case UsbNotification.DbtDevicearrival:
                        if (this.androidDeviceConnector != null)
                        {
                            this.androidDeviceConnector.UpdateUSBConnectState();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// devices must not be null, since Any is called on it. For ["A", "B"] the list becomes A,
        /// B, index 0 is selected and ConfigureDevice("A") runs once. An empty array clears the
        /// list and shows NoDeviceConnected.
        /// </summary>
        public void UpdateConnectedDevices(string[] devices)
        {
            MethodInvoker methodInvoker = new MethodInvoker(() =>
            {
                if (devices.Any())
                {
                    deviceNameCombox.Items.Clear();
                    deviceNameCombox.Items.AddRange(devices);
                    // the selection is set without its change handler, as the device is configured once below
                    deviceNameCombox.SelectedValueChanged -= DeviceNameCombox_SelectedValueChanged;
                    deviceNameCombox.SelectedIndex = 0;
                    deviceNameCombox.SelectedValueChanged += DeviceNameCombox_SelectedValueChanged;
                    // Read back from the combo box instead of devices[0], so the configured name
                    // is exactly the one shown as selected.
                    string currentDeviceName = (string)deviceNameCombox.SelectedItem;
                    if (this.androidDeviceConnector != null)
                    {
                        this.androidDeviceConnector.ConfigureDevice(currentDeviceName);
                    }
                }
                else
                {
                    deviceNameCombox.Items.Clear();
                    // UpdateConnectState posts its own delegate, so the new state is drawn after
                    // this delegate has finished.
                    this.UpdateConnectState(TransportState.NoDeviceConnected);
                }
            });

            // Returns without waiting. The list is updated later on the UI thread, so the caller
            // may run on any thread.
            this.BeginInvoke(methodInvoker);
        }

        public void UpdateConnectState(TransportState transportState)
        {
            MethodInvoker methodInvoker = new MethodInvoker(() =>
            {
                // Puts the status label above any sibling it overlaps before its text changes.
                this.statusLabel.BringToFront();
                // Every case sets all six visibility flags, so the result depends only on the new
                // state and not on the one before. StartingService alone shows the top label and
                // leaves statusLabel's text unchanged. Retry appears only for ServiceFailed,
                // install only for NoCameraInstalled, and the device panel in the last four
                // states.
                switch (transportState)
                {
                    case TransportState.StartingService:
                        devicePanel.Visible = false;
                        topStatusLabel.Visible = true;
                        imageView.Visible = true;
                        statusLabel.Visible = true;
                        retryBtn.Visible = false;
                        installBtn.Visible = false;
                        imageView.Image = Resources.photo_img_loading;
                        topStatusLabel.Text = "正在启动,请稍候";
                        topStatusLabel.ForeColor = Color.FromArgb(86, 183, 255);
                        break;
                    case TransportState.ServiceFailed:
                        devicePanel.Visible = false;
                        topStatusLabel.Visible = false;
                        imageView.Visible = true;
                        statusLabel.Visible = true;
                        retryBtn.Visible = true;
                        installBtn.Visible = false;
                        imageView.Image = Resources.photo_img_unconnected_1;
                        statusLabel.Text = "服务启动失败，请重试！";
                        statusLabel.ForeColor = Color.Red;
                        break;
                    case TransportState.SearchingDevice:
                        devicePanel.Visible = false;
                        topStatusLabel.Visible = false;
                        imageView.Visible = true;
                        statusLabel.Visible = true;
                        retryBtn.Visible = false;
                        installBtn.Visible = false;
                        imageView.Image = Resources.photo_img_search;
                        statusLabel.Text = "正在搜索已连接的移动设备...";
                        statusLabel.ForeColor = Color.Black;
                        break;
                    case TransportState.NoDeviceConnected:
                        devicePanel.Visible = false;
                        topStatusLabel.Visible = false;
                        imageView.Visible = true;
                        statusLabel.Visible = true;
                        retryBtn.Visible = false;
                        installBtn.Visible = false;
                        imageView.Image = Resources.photo_img_unconnected_2;
                        statusLabel.Text = "未检测到移动设备，请重新插拔USB数据线后重试!";
                        statusLabel.ForeColor = Color.Red;
                        break;
                    case TransportState.ConnectingDevice:
                        devicePanel.Visible = true;
                        topStatusLabel.Visible = false;
                        imageView.Visible = true;
                        statusLabel.Visible = true;
                        retryBtn.Visible = false;
                        installBtn.Visible = false;
                        imageView.Image = Resources.photo_img_connect;
                        // The text shows the current selection, so the device list should be
                        // filled before the device states are sent. With no selection the name
                        // part is empty.
                        statusLabel.Text = $"正在连接设备 {deviceNameCombox.SelectedItem}";
                        statusLabel.ForeColor = Color.Black;
                        break;
                    case TransportState.InstallingCamera:
                        devicePanel.Visible = true;
                        topStatusLabel.Visible = false;
                        imageView.Visible = true;
                        statusLabel.Visible = true;
                        retryBtn.Visible = false;
                        installBtn.Visible = false;
                        imageView.Image = Resources.photo_img_install;
                        statusLabel.Text = $"正在设备 \"{deviceNameCombox.SelectedItem}\" 上安装幂宝相机,请按照手机屏幕提示操作！";
                        statusLabel.ForeColor = Color.Black;
                        break;
                    case TransportState.NoCameraInstalled:
                        devicePanel.Visible = true;
                        topStatusLabel.Visible = false;
                        imageView.Visible = true;
                        statusLabel.Visible = true;
                        retryBtn.Visible = false;
                        installBtn.Visible = true;
                        imageView.Image = Resources.photo_img_not_install;
                        statusLabel.Text = $"\"{deviceNameCombox.SelectedItem}\" 设备上未安装幂宝相机！";
                        statusLabel.ForeColor = Color.Red;
                        break;
                    case TransportState.Prepared:
                        devicePanel.Visible = true;
                        topStatusLabel.Visible = false;
                        imageView.Visible = true;
                        statusLabel.Visible = true;
                        retryBtn.Visible = false;
                        installBtn.Visible = false;
                        imageView.Image = Resources.photo_img_camera;
                        statusLabel.Text = $"请在\"{deviceNameCombox.SelectedItem}\"设备上使用幂宝相机拍照！";
                        statusLabel.ForeColor = Color.Black;
                        break;
                }

                // Repaints at once, so the new picture and text appear without waiting for a later
                // paint.
                this.Refresh();
            });

            this.BeginInvoke(methodInvoker);
        }

        /// <summary>
        /// Installs on the device currently selected in the drop-down. The button is visible only
        /// in the NoCameraInstalled state.
        /// </summary>
        private void installBtn_Click(object sender, EventArgs e)
        {
            string currentDeviceName = (string) deviceNameCombox.SelectedItem;
            if (this.androidDeviceConnector != null)
            {
                this.androidDeviceConnector.InstallCameraOnDevice(currentDeviceName);
            }
        }


        /// <summary>
        /// Asks the connector to start its preparation again. The button is visible only after
        /// ServiceFailed.
        /// </summary>
        private void retryBtn_Click(object sender, EventArgs e)
        {
            if (this.androidDeviceConnector != null)
            {
                this.androidDeviceConnector.Prepare();
            }
        }

        /// <summary>
        /// Frees the designer's component container, then always lets the base form release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed 600x480 layout. The device panel and both buttons start hidden, and the
        /// picture starts as the loading image until the first state arrives. Layout is suspended
        /// while controls are added and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.deviceNameLB = new Label();
            this.deviceNameCombox = new ComboBox();
            this.statusLabel = new SkinLabel();
            this.installBtn = new SkinButton();
            this.imageView = new PictureBox();
            this.retryBtn = new SkinButton();
            this.devicePanel = new Panel();
            this.bottomPanel = new Panel();
            this.topStatusLabel = new SkinLabel();
            ((ISupportInitialize)(this.imageView)).BeginInit();
            this.devicePanel.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // deviceNameLB
            // 
            this.deviceNameLB.AutoSize = true;
            this.deviceNameLB.Location = new Point(3, 6);
            this.deviceNameLB.Name = "deviceNameLB";
            this.deviceNameLB.Size = new Size(65, 12);
            this.deviceNameLB.TabIndex = 0;
            this.deviceNameLB.Text = "设备名称：";
            // 
            // deviceNameCombox
            // 
            this.deviceNameCombox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.deviceNameCombox.FormattingEnabled = true;
            this.deviceNameCombox.Location = new Point(70, 3);
            this.deviceNameCombox.Name = "deviceNameCombox";
            this.deviceNameCombox.Size = new Size(430, 20);
            this.deviceNameCombox.TabIndex = 1;
            // 
            // statusLabel
            // 
            this.statusLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.statusLabel.BackColor = Color.Transparent;
            this.statusLabel.BorderColor = Color.White;
            this.statusLabel.Font = new Font("微软雅黑", 10F);
            this.statusLabel.ForeColor = Color.Black;
            this.statusLabel.Location = new Point(30, 390);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(540, 20);
            this.statusLabel.TabIndex = 4;
            this.statusLabel.Text = "将手机通过数据线和电脑连接在一起，部分安卓手机可能需要开启调试模式 ";
            this.statusLabel.TextAlign = ContentAlignment.TopCenter;
            // 
            // installBtn
            // 
            this.installBtn.BackColor = Color.Transparent;
            this.installBtn.BaseColor = Color.White;
            this.installBtn.ControlState = ControlState.Normal;
            this.installBtn.DownBack = null;
            this.installBtn.ForeColor = Color.FromArgb(9, 140, 188);
            this.installBtn.Location = new Point(200, 3);
            this.installBtn.MouseBack = null;
            this.installBtn.Name = "installBtn";
            this.installBtn.NormlBack = null;
            this.installBtn.Size = new Size(100, 30);
            this.installBtn.TabIndex = 9;
            this.installBtn.Text = "立即安装";
            this.installBtn.UseVisualStyleBackColor = false;
            this.installBtn.Visible = false;
            this.installBtn.Click += new EventHandler(this.installBtn_Click);
            // 
            // imageView
            // 
            this.imageView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.imageView.BackColor = Color.White;
            this.imageView.Image = Resources.photo_img_loading;
            this.imageView.InitialImage = null;
            this.imageView.Location = new Point(70, 70);
            this.imageView.Name = "imageView";
            this.imageView.Size = new Size(460, 300);
            this.imageView.SizeMode = PictureBoxSizeMode.Zoom;
            this.imageView.TabIndex = 5;
            this.imageView.TabStop = false;
            // 
            // retryBtn
            // 
            this.retryBtn.BackColor = Color.Transparent;
            this.retryBtn.BaseColor = Color.White;
            this.retryBtn.ControlState = ControlState.Normal;
            this.retryBtn.DownBack = null;
            this.retryBtn.ForeColor = Color.FromArgb(9, 140, 188);
            this.retryBtn.Location = new Point(200, 3);
            this.retryBtn.MouseBack = null;
            this.retryBtn.Name = "retryBtn";
            this.retryBtn.NormlBack = null;
            this.retryBtn.Size = new Size(100, 30);
            this.retryBtn.TabIndex = 12;
            this.retryBtn.Text = "立即重试";
            this.retryBtn.UseVisualStyleBackColor = false;
            this.retryBtn.Visible = false;
            this.retryBtn.Click += new EventHandler(this.retryBtn_Click);
            // 
            // devicePanel
            // 
            this.devicePanel.Controls.Add(this.deviceNameCombox);
            this.devicePanel.Controls.Add(this.deviceNameLB);
            this.devicePanel.Location = new Point(50, 30);
            this.devicePanel.Name = "devicePanel";
            this.devicePanel.Size = new Size(500, 25);
            this.devicePanel.TabIndex = 1;
            this.devicePanel.Visible = false;
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.retryBtn);
            this.bottomPanel.Controls.Add(this.installBtn);
            this.bottomPanel.Location = new Point(50, 424);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new Size(500, 35);
            this.bottomPanel.TabIndex = 15;
            // 
            // topStatusLabel
            // 
            this.topStatusLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.topStatusLabel.BackColor = Color.Transparent;
            this.topStatusLabel.BorderColor = Color.White;
            this.topStatusLabel.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.topStatusLabel.ForeColor = Color.FromArgb(9, 163, 220);
            this.topStatusLabel.Location = new Point(100, 30);
            this.topStatusLabel.Name = "topStatusLabel";
            this.topStatusLabel.Size = new Size(400, 20);
            this.topStatusLabel.TabIndex = 16;
            this.topStatusLabel.Text = "正在启动,请稍候...";
            this.topStatusLabel.TextAlign = ContentAlignment.TopCenter;
            // 
            // DataTransportForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(600, 480);
            this.CloseBoxSize = new Size(46, 26);
            this.CloseDownBack = Resources.software_quit_slip;
            this.CloseMouseBack = Resources.software_quit_slip;
            this.CloseNormlBack = Resources.software_quit;
            this.Controls.Add(this.topStatusLabel);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.devicePanel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.imageView);
            this.ForeColor = Color.FromArgb(51, 153, 204);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataTransportForm";
            this.ShowDrawIcon = false;
            this.ShowIcon = false;
            this.Text = "";
            ((ISupportInitialize)(this.imageView)).EndInit();
            this.devicePanel.ResumeLayout(false);
            this.devicePanel.PerformLayout();
            this.bottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
