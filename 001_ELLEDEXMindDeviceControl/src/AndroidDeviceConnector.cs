using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELLEDEX.Infrastructure;

namespace ELLEDEX.Mind.DeviceControl
{
    public class AndroidDeviceConnector
    {
        private static string DestinationPath = Path.Combine(Path.GetTempPath(), "RensaTroTemp");
        private static string SourceImgPath = @"/sdcard/MindNetCamera/IMG_MINDNET.jpg";
        public string currentDeviceNum = null;
        private FileSystemWatcher fileSystemWatcher = null;
        private Dictionary<string, string> deviceInfo = new Dictionary<string, string>();
        private bool IsAdbServiceStarted = false;
        public OnConnectingAdbService ConnectingAdbServiceDelegate = null;
        public OnConnectAdbServiceComplete ConnectAdbServieCompleteDelegate = null;
        public OnSearchingDevice SearchingDeviceDelegate = null;
        public OnSearchDeviceComplete SearchDeviceCompleteDelegate = null;
        public OnConnectingDevice ConnectingDeviceDelegate = null;
        public OnCameraNotInstalled CameraNotInstalledDelegate = null;
        public OnInstallingCameraInDevice InstallingCameraInDeviceDelegate = null;
        public OnConnectorPrepared ConnectorPreparedDelegate = null;
        public OnImageCaptured ImageCapturedDelegate = null;
        public delegate void OnConnectingAdbService();
        public delegate void OnConnectAdbServiceComplete(bool success);
        public delegate void OnSearchingDevice();
        public delegate void OnSearchDeviceComplete(string[] devices);
        public delegate void OnConnectingDevice();
        public delegate void OnCameraNotInstalled();
        public delegate void OnInstallingCameraInDevice();
        public delegate void OnConnectorPrepared();
        public delegate void OnImageCaptured(Image image);
        private static AndroidDeviceConnector _instance = null;

        public AndroidDeviceConnector()
        {
            //setthe destinationPath's observer first
            ObserveDestinationPath(GetDestinationPath());
        }

        public static AndroidDeviceConnector GetInstance()
        {
            if (_instance == null)
            {
                _instance = new AndroidDeviceConnector();
            }
            return _instance;
        }

        public void Prepare()
        {
            //set loop task for ObtainImageFromDevice
            LoopTaskManager.GetInstance.AutoLoopTask(ObtainImageFromDevice, 0, 1000, "ObtainImageFromCellPhone");

            Task.Run(() =>
            {
                if (!IsAdbServiceStarted)
                {
                    //start adb.exe
                    if (!StartAdbServer())
                    {
                        return;
                    }
                }

                if (!deviceInfo.Any())
                {
                    //clear list
                    deviceInfo.Clear();

                    //trigger event
                    SearchingDeviceDelegate?.Invoke();

                    //search connecting devices
                    SearchAllConnectedDevices();

                    //trigger event
                    var devices = new List<string>(deviceInfo.Keys).ToArray();
                    SearchDeviceCompleteDelegate?.Invoke(devices);

                    //no devices connected
                    if (!deviceInfo.Any())
                    {
                        return;
                    }
                }
                else
                {
                    //trigger event
                    var devices = new List<string>(deviceInfo.Keys).ToArray();
                    SearchDeviceCompleteDelegate?.Invoke(devices);
                }

                //clear the images in Device, if have some photo exists
                AdbHelper.DeleteImageInDevice(currentDeviceNum);
            });
        }

        public void ConfigureDevice(string deviceName)
        {
            Task.Run(() =>
            {
                if (string.IsNullOrEmpty(deviceName))
                {
                    return;
                }

                var findDevice = deviceInfo.Keys.Contains(deviceName);
                if (!findDevice)
                {
                    return;
                }

                deviceInfo.TryGetValue(deviceName, out currentDeviceNum);

                //trigger event
                ConnectingDeviceDelegate?.Invoke();

                //check if the camera is installed on device
                var isCameraAppInstalled = AdbHelper.IsMindNetCameraInstalled(currentDeviceNum);
                if (!isCameraAppInstalled)
                {
                    //trigger event
                    CameraNotInstalledDelegate?.Invoke();

                    return;
                }

                //clear the images in Device, if have some photo exists
                AdbHelper.DeleteImageInDevice(currentDeviceNum);

                //trigger event
                ConnectorPreparedDelegate?.Invoke();

                //open phone and installed local Camera to take a photo
                OpenMindNetCamera(deviceName);
            });
        }

        public void InstallCameraOnDevice(string deviceName)
        {
            Task.Run(() =>
            {
                if (string.IsNullOrEmpty(deviceName))
                {
                    return;
                }

                var findDevice = deviceInfo.Keys.Contains(deviceName);
                if (!findDevice)
                {
                    return;
                }

                deviceInfo.TryGetValue(deviceName, out currentDeviceNum);

                //trigger event
                InstallingCameraInDeviceDelegate?.Invoke();

                //push apk file to device
                AdbHelper.PushFile2Device(currentDeviceNum);

                //install apk
                AdbHelper.InstallMindNetCameraToDevice(currentDeviceNum);

                //check if the camera is installed on device
                var isCameraAppInstalled = AdbHelper.IsMindNetCameraInstalled(currentDeviceNum);
                if (!isCameraAppInstalled)
                {
                    //trigger event
                    CameraNotInstalledDelegate?.Invoke();

                    return;
                }

                //clear the images in Device, if have some photo exists
                AdbHelper.DeleteImageInDevice(currentDeviceNum);

                //trigger event
                ConnectorPreparedDelegate?.Invoke();
            });
        }

        public void UpdateUSBConnectState()
        {
            currentDeviceNum = null;
            deviceInfo.Clear();
            Prepare();
        }

        public void OpenMindNetCamera(string deviceName)
        {
            deviceInfo.TryGetValue(deviceName, out currentDeviceNum);
            AdbHelper.OpenMindNetCamera(currentDeviceNum);
        }

        #region private methods: obtain the image from device
        private void ObtainImageFromDevice()
        {
            try
            {
                if (!IsAdbServiceStarted)
                {
                    return;
                }
                if (string.IsNullOrEmpty(currentDeviceNum) || !deviceInfo.Values.Contains(currentDeviceNum))
                {
                    return;
                }
                if (!AdbHelper.ImagesFoundInDevice(currentDeviceNum))
                {
                    return;
                }
                if (AdbHelper.CopyFromDevice(currentDeviceNum, SourceImgPath, GetDestinationPath()))
                {
                    //delete the image in phone
                    AdbHelper.DeleteImageInDevice(currentDeviceNum);
                }
            }
            catch (Exception ex)
            {
            }
        }

        #region image sniffer
        private void ObserveDestinationPath(string path)
        {
            if (fileSystemWatcher == null)
            {
                fileSystemWatcher = new FileSystemWatcher();
                fileSystemWatcher.Path = path;
                fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
                fileSystemWatcher.Filter = "*.jpg";
                // Add event handlers.
                fileSystemWatcher.Changed += new FileSystemEventHandler(OnChanged);
                //Monitor changes on the file
                fileSystemWatcher.EnableRaisingEvents = true;
            }
        }

        private string GetDestinationPath()
        {
            if (!Directory.Exists(DestinationPath))
            {
                Directory.CreateDirectory(DestinationPath);
            }
            return DestinationPath;
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            var filePath = e.FullPath;
            if (filePath.Contains("IMG_MINDNET.jpg"))
            {
                var capturedImage = LoadImageFromPath(filePath);
                if (capturedImage != null)
                {
                    ImageCapturedDelegate?.Invoke(capturedImage);
                }
            }
        }

        public Image LoadImageFromPath(string filePath)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    return null;
                }
                Image image = null;
                using (StreamReader sr = new StreamReader(filePath))
                {
                    Stream stream = sr.BaseStream;
                    Image fromStreamImage = Image.FromStream(stream);
                    image = (Image)fromStreamImage.Clone();
                    stream.Close();
                    sr.Close();
                    fromStreamImage.Dispose();
                }
                return image;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        #endregion

        #endregion

        #region private methods: ADB handler
        /// <summary>
        /// start android debug bridge server 
        /// </summary>
        /// <returns>returns if an adb server is started or no</returns>
        private bool StartAdbServer()
        {
            try
            {
                //trigger event
                ConnectingAdbServiceDelegate?.Invoke();

                //initilize adb server
                if (!AdbHelper.StartServer())
                {
                    IsAdbServiceStarted = false;
                    ConnectAdbServieCompleteDelegate?.Invoke(false);
                }
                else
                {
                    IsAdbServiceStarted = true;
                    ConnectAdbServieCompleteDelegate?.Invoke(true);
                }

                return IsAdbServiceStarted;
            }
            catch (Exception ex)
            {
                IsAdbServiceStarted = false;
                //trigger event
                ConnectAdbServieCompleteDelegate?.Invoke(false);

                return IsAdbServiceStarted;
            }
        }

        /// <summary>
        /// search all connected and usb debug-open devices
        /// </summary>
        private void SearchAllConnectedDevices()
        {
            try
            {
                //search adb connected devices
                var devices = AdbHelper.GetDevices();
                if (devices.Length == 0)
                {
                    return;
                }

                //obtain device name using adb device serial number
                int i = 0;
                foreach (var device in devices)
                {
                    var deviceName = AdbHelper.GetDeviceName(device);
                    if (deviceName == null || deviceName.Length == 0)
                    {
                        deviceName = "未知设备";
                        if (i > 0)
                        {
                            deviceName = $"未知设备{i}";
                        }
                        i++;
                    }

                    //filter the unused special char
                    deviceName = deviceName.Replace("\n", "").Replace("\t", "").Replace("\r", "");
                    var deviceNumber = device.Replace("\n", "").Replace("\t", "").Replace("\r", "");

                    deviceInfo.Add(deviceName, deviceNumber);
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
    }
}
