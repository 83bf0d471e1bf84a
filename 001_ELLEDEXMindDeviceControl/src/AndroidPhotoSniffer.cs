using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ELLEDEX.Mind.DeviceControl
{
    public class AndroidPhotoSniffer
    {
        public delegate void SnifferCallbackHandler(System.Drawing.Image image);
        private bool DelegateLoaded = false;
        private SnifferCallbackHandler callbackEventHandler;
        private DataTransportForm dataTransportForm;
        private AndroidDeviceConnector androidDeviceConnector;
        private static AndroidPhotoSniffer staticInstance = null;
        public static AndroidPhotoSniffer GetInstance()
        {
            if (staticInstance == null)
            {
                staticInstance = new AndroidPhotoSniffer();
            }
            return staticInstance;
        }

        private AndroidPhotoSniffer()
        {
            androidDeviceConnector = new AndroidDeviceConnector();
        }

        private void DataTransportForm_Shown(object sender, EventArgs e)
        {
            if (androidDeviceConnector != null)
            {
                androidDeviceConnector.Prepare();
            }
        }

        private void DataTransportForm_Load(object sender, EventArgs e)
        {
            if (!DelegateLoaded)
            {
                if (androidDeviceConnector != null)
                {
                    DelegateLoaded = true;
                    androidDeviceConnector.ConnectingAdbServiceDelegate += OnConnectingAdbServiceInvoked;
                    androidDeviceConnector.ConnectAdbServieCompleteDelegate += OnConnectAdbServiceCompleteInvoked;
                    androidDeviceConnector.SearchingDeviceDelegate += OnSearchingDeviceInvoked;
                    androidDeviceConnector.SearchDeviceCompleteDelegate += OnSearchDeviceCompleteInvoked;
                    androidDeviceConnector.ConnectingDeviceDelegate += OnConnectingDeviceInvoked;
                    androidDeviceConnector.CameraNotInstalledDelegate += OnCameraNotInstalledInvoked;
                    androidDeviceConnector.InstallingCameraInDeviceDelegate += OnInstallingCameraInDeviceInvoked;
                    androidDeviceConnector.ConnectorPreparedDelegate += OnConnectorPreparedInvoked;
                    androidDeviceConnector.ImageCapturedDelegate += OnImageCapturedInvoked;
                }
            }
        }

        public void StartSniffer(SnifferCallbackHandler handler)
        {
            callbackEventHandler = handler;

            dataTransportForm = new DataTransportForm(androidDeviceConnector);
            dataTransportForm.Load += DataTransportForm_Load;
            dataTransportForm.Shown += DataTransportForm_Shown;
            dataTransportForm.FormClosed += DataTransportForm_FormClosed;
            dataTransportForm.ShowDialog();
        }

        private void DataTransportForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            KillProcess("adb");
        }

        private static void KillProcess(string processName)
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (Process item in processes)
            {
                // a process may exit while the list is walked: its name then throws too
                try
                {
                    if (item.ProcessName.Equals(processName))
                    {
                        item.Kill();
                        item.WaitForExit();
                    }
                }
                catch (Exception ex)
                { }
            }
        }


        private void OnConnectingAdbServiceInvoked()
        {
            if (dataTransportForm != null && dataTransportForm.Created)
            {
                if (dataTransportForm.IsDisposed) return;
                Action reAction = new Action(() =>
                {
                    this.dataTransportForm.UpdateConnectState(DataTransportForm.TransportState.StartingService);
                });
                if (this.dataTransportForm.InvokeRequired)
                {
                    this.dataTransportForm.Invoke(reAction);
                }
                else
                {
                    reAction();
                }
            }
        }

        private void OnConnectAdbServiceCompleteInvoked(bool success)
        {
            if (!success && dataTransportForm != null && dataTransportForm.Created)
            {
                if (dataTransportForm.IsDisposed) return;
                Action reAction = new Action(() =>
                {
                    this.dataTransportForm.UpdateConnectState(DataTransportForm.TransportState.ServiceFailed);
                });
                if (this.dataTransportForm.InvokeRequired)
                {
                    this.dataTransportForm.Invoke(reAction);
                }
                else
                {
                    reAction();
                }
            }
        }

        private void OnSearchingDeviceInvoked()
        {
            if (dataTransportForm != null && dataTransportForm.Created)
            {
                if (dataTransportForm.IsDisposed) return;
                Action reAction = new Action(() =>
                {
                    this.dataTransportForm.UpdateConnectState(DataTransportForm.TransportState.SearchingDevice);
                });
                if (this.dataTransportForm.InvokeRequired)
                {
                    this.dataTransportForm.Invoke(reAction);
                }
                else
                {
                    reAction();
                }
            }
        }

        private void OnSearchDeviceCompleteInvoked(string[] devices)
        {
            if (dataTransportForm != null && dataTransportForm.Created)
            {
                if (dataTransportForm.IsDisposed) return;
                Action reAction = new Action(() =>
                {
                    this.dataTransportForm.UpdateConnectedDevices(devices);
                });
                if (this.dataTransportForm.InvokeRequired)
                {
                    this.dataTransportForm.Invoke(reAction);
                }
                else
                {
                    reAction();
                }
            }
            else
            {
                if (devices.Any())
                {
                    androidDeviceConnector.ConfigureDevice(devices.FirstOrDefault());
                }
            }
        }

        private void OnConnectingDeviceInvoked()
        {
            if (dataTransportForm != null && dataTransportForm.Created)
            {
                if (dataTransportForm.IsDisposed) return;
                Action reAction = new Action(() =>
                {
                    this.dataTransportForm.UpdateConnectState(DataTransportForm.TransportState.ConnectingDevice);
                });
                if (this.dataTransportForm.InvokeRequired)
                {
                    this.dataTransportForm.Invoke(reAction);
                }
                else
                {
                    reAction();
                }
            }
        }

        private void OnCameraNotInstalledInvoked()
        {
            if (dataTransportForm != null && dataTransportForm.Created)
            {
                if (dataTransportForm.IsDisposed) return;
                Action reAction = new Action(() =>
                {
                    this.dataTransportForm.UpdateConnectState(DataTransportForm.TransportState.NoCameraInstalled);
                });
                if (this.dataTransportForm.InvokeRequired)
                {
                    this.dataTransportForm.Invoke(reAction);
                }
                else
                {
                    reAction();
                }
            }
        }

        private void OnInstallingCameraInDeviceInvoked()
        {
            if (dataTransportForm != null && dataTransportForm.Created)
            {
                if (dataTransportForm.IsDisposed) return;
                Action reAction = new Action(() =>
                {
                    this.dataTransportForm.UpdateConnectState(DataTransportForm.TransportState.InstallingCamera);
                });
                if (this.dataTransportForm.InvokeRequired)
                {
                    this.dataTransportForm.Invoke(reAction);
                }
                else
                {
                    reAction();
                }
            }
        }

        private void OnConnectorPreparedInvoked()
        {
            if (dataTransportForm != null && dataTransportForm.Created)
            {
                if (dataTransportForm.IsDisposed) return;
                Action reAction = new Action(() =>
                {
                    this.dataTransportForm.UpdateConnectState(DataTransportForm.TransportState.Prepared);
                });
                if (this.dataTransportForm.InvokeRequired)
                {
                    this.dataTransportForm.Invoke(reAction);
                }
                else
                {
                    reAction();
                }
            }
        }

        private void OnImageCapturedInvoked(Image image)
        {
            if (image != null)
            {
                if (callbackEventHandler != null)
                {
                    callbackEventHandler(ResizeImageWithDesiredSize(GetResizedImgSize(image), image));
                }

                //close form
                if (!dataTransportForm.IsDisposed)
                {
                    Action reAction = new Action(() =>
                    {
                        this.dataTransportForm.Close();
                    });
                    if (this.dataTransportForm.InvokeRequired)
                    {
                        this.dataTransportForm.Invoke(reAction);
                    }
                    else
                    {
                        reAction();
                    }
                }
            }
        }

        private Image ResizeImageWithDesiredSize(Size size, Image image)
        {
            return new Bitmap(image, size);
        }

        private Size GetResizedImgSize(System.Drawing.Image image)
        {
            int height = image.Height;
            int width = image.Width;
            if (image != null)
            {
                int w = image.Width;
                int h = image.Height;
                if (h >= w)
                {
                    height = h * 500 / w;
                    if (height >= 500)
                    {
                        height = 500;
                        width = w * height / h;
                    }
                }
                else
                {
                    width = w * 500 / h;
                    if (width >= 500)
                    {
                        width = 500;
                        height = h * width / w;
                    }
                }
            }
            return new Size(width, height);
        }
    }
}
