/*
 * Makes sure a connected USB device has a working driver, running as a background task. OnWork
 * first looks for the device's expected interface. If it is missing, it asks a web service for a
 * driver download URL and downloads the package. A zip is extracted and its first .inf is used,
 * while an .msi or .exe is used as is; the result is installed against the device id. For Android
 * devices whose interface is not started, an ADB driver is then installed, from a local .inf if
 * possible and otherwise from a downloaded package. The download and unzip steps set
 * driverFilePath and the install steps read it, so the download must always run before its
 * install.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Connection
{
    class ProcessCloudDriver : AsyncTask
    {
        private IUSBDeviceConnection connection;
        /// <summary>
        /// Window handle handed to DriverInstallerTask for the installer's UI.
        /// </summary>
        private IntPtr wndOwner;

        /// <summary>
        /// Shared result of DownloadCloudDriver and unZipFile: an .inf path, an .msi or .exe path,
        /// or an empty string when extraction found no .inf.
        /// </summary>
        private string driverFilePath;

        // ADB Driver
        private string adbDriverDir = "commAdb";

        /// <summary>
        /// Subfolder of the drivers path that holds both downloads and extracted packages.
        /// </summary>
        private static readonly string CloudRootFolder = "CloudDriverFolder";
        private static readonly string DriverDownloadHost = "http://drivers.example/api/find_driver";

        public ProcessCloudDriver(IUSBDeviceConnection connection, IntPtr wndOwner, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.connection = connection;
            this.wndOwner = wndOwner;
        }

        /// <summary>
        /// Each failed step returns false straight away. True means an interface exists and, for
        /// Android, it is either started or the ADB driver was installed.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            IDeviceNodeInfo iface = connection.DeviceInfo.FindExpectInterface();
            if (iface == null)
            {
                if (!DownloadCloudDriver())
                {
                    return false;
                }

                if (!InstallCloudDriver())
                {
                    return false;
                }

                iface = connection.DeviceInfo.FindExpectInterface();
                if (iface == null)
                {
                    return false;
                }
            }

            // Looked up again so the status check sees the interface as it is after any cloud
            // install.
            iface = connection.DeviceInfo.FindExpectInterface();
            // ADB installation is attempted only for Android, and only when the interface exists
            // but is not in the Started state.
            if (connection.DeviceInfo.OSPlatform == MobilePlatformID.Android && iface.Status != DeviceNodeStatus.Started)
            {
                if (!InstallAdbDriver())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tries the local .inf first. It falls back to a download when no local file exists or
        /// when installing it fails.
        /// </summary>
        private bool InstallAdbDriver()
        {
            bool isDone = false;
            IDeviceNodeInfo iface = connection.DeviceInfo.FindExpectInterface();
            if (iface == null)
            {
                return false;
            }

            string infPath = GetCommAdbDriver();
            if (infPath != null)
            {
                // Installs against the interface id, whereas InstallCloudDriver targets the whole
                // device id.
                isDone = InstallDriver(infPath, iface.Id);
            }

            if (!isDone)
            {
                if (!downloadAdbDriver())
                {
                    return false;
                }
                // driverFilePath here is whatever .inf unZipFile found in the downloaded ADB
                // package.
                isDone = InstallDriver(driverFilePath, iface.Id);

            }

            return isDone;
        }

        private string GetCommAdbDriver()
        {
            // Expected file is, for example, <DriversPath>/commAdb/androidwinusb.inf.
            string androidDriverDir = System.IO.Path.Combine(BaseConfig.Instance.Drivers.DriversPath, adbDriverDir);
            string file_adb_driver = System.IO.Path.Combine(androidDriverDir, "androidwinusb.inf");
            if (File.Exists(file_adb_driver))
            {
                return file_adb_driver;
            }

            string androidDriverFileName = BaseConfig.Instance.Drivers.GeneralAndroidUSBDriverFileName;
            string driver_zip_path = System.IO.Path.Combine(BaseConfig.Instance.Drivers.DriversPath, androidDriverFileName);
            // The bundled general Android driver archive is extracted into the commAdb folder
            // using the default key.
            AsyncTask unzipTask = ZipHelper.UnZipFileTask(driver_zip_path, androidDriverDir, BaseConfig.Instance.System.DefaultEncryptKey);
            if (!ExecuteTask(unzipTask, "cloudDecompressLocalAdb", TaskStep.Decompress, 1))
            {
                return null;
            }

            // Checked again because the archive might not contain the expected .inf.
            if (File.Exists(file_adb_driver))
            {
                return file_adb_driver;
            }

            return null;
        }

        private bool DownloadCloudDriver()
        {
            string downloadUrl = GetDriverDownloadAddress();

            if (downloadUrl == null)
                return false;

            // Failure is signalled by the response body text rather than the HTTP status, so any
            // reply containing "error" is rejected.
            if (downloadUrl.Contains("error"))
            {
                return false;
            }

            string driversPath = System.IO.Path.Combine(BaseConfig.Instance.Drivers.DriversPath, CloudRootFolder);
            // OverWrite replaces an earlier download with the same file name.
            Tasks.Download.DownloadFileTask downloadTask = new Tasks.Download.DownloadFileTask(driversPath, string.Empty, downloadUrl, string.Empty,
                       Tasks.Download.DownloadFileExistBehavior.OverWrite, null);

            bool isDownloadDone = base.ExecuteTask(downloadTask, "DownloadDriver", TaskStep.Download, 0.8);

            // Cancellation is checked first, so a cancelled task returns false even if the
            // download finished.
            if (base.IsCancelled)
            {
                return false;
            }
            if (!isDownloadDone)
            {
                return false;
            }

            // The extension of the file actually saved decides the handling. For example, "x.ZIP"
            // is lowercased to ".zip" and extracted.
            String downloadFilePath = Path.Combine(driversPath, downloadTask.DestFileName);
            String extension = Path.GetExtension(downloadFilePath).ToLower();

            // Any extension other than zip, msi or exe counts as failure.
            if (extension == ".zip")
            {
                return unZipFile(downloadFilePath);
            }
            else if (extension == ".msi" || extension == ".exe")
            {
                driverFilePath = downloadFilePath;
                return true;
            }

            return false;
        }

        private bool downloadAdbDriver()
        {
            string url = "http://drivers.example/drivers/adb.zip";
            string driversPath = System.IO.Path.Combine(BaseConfig.Instance.Drivers.DriversPath, CloudRootFolder);
            Tasks.Download.DownloadFileTask downloadTask = new Tasks.Download.DownloadFileTask(driversPath, string.Empty, url, string.Empty,
                       Tasks.Download.DownloadFileExistBehavior.OverWrite, null);

            if (!base.ExecuteTask(downloadTask, "DownloadAdbDriver", TaskStep.Download, 0.8))
            {
                return false;
            }

            String downloadFilePath = Path.Combine(driversPath, downloadTask.DestFileName);
            return unZipFile(downloadFilePath);
        }

        /// <summary>
        /// Extracts next to the archive into a folder named after it, e.g.
        /// CloudDriverFolder/adb.zip becomes CloudDriverFolder/adb. Any earlier folder is deleted
        /// first so old files are not picked up. It then searches every subfolder for an .inf.
        /// </summary>
        private bool unZipFile(String downloadFilePath)
        {
            string driverPackName = System.IO.Path.GetFileNameWithoutExtension(downloadFilePath);
            driverFilePath = System.IO.Path.Combine(Path.GetDirectoryName(downloadFilePath), driverPackName);

            bool isDone = false;
            if (Directory.Exists(driverFilePath))
            {
                Directory.Delete(driverFilePath, true);
            }
            AsyncTask unzipTask = ZipHelper.UnZipFileTask(downloadFilePath, driverFilePath, "");
            // The assignment keeps the unzip result in isDone, which is returned unchanged if
            // extraction fails.
            if (isDone = base.ExecuteTask(unzipTask, "Decompress", TaskStep.Decompress, 1))
            {
                if (base.IsCancelled)
                    return false;

                string infPath = string.Empty;
                string[] uMonitorPackages = Directory.GetFiles(driverFilePath, "*", SearchOption.AllDirectories);

                foreach (var monitorPackage in uMonitorPackages)
                {
                    // The extension comparison ignores case, so ".INF" also matches. The loop
                    // stops at the first match, and each non-inf file seen before it sets isDone
                    // to false.
                    if (string.Compare(Path.GetExtension(monitorPackage), ".inf", true) == 0)
                    {
                        infPath = monitorPackage;
                        isDone = true;
                        break;
                    }
                    else
                    {
                        isDone = false;
                    }
                }

                // driverFilePath becomes the found .inf, or an empty string if none was found.
                driverFilePath = infPath;
            }

            return isDone;
        }

        private bool InstallCloudDriver()
        {
            return InstallDriver(driverFilePath, connection.DeviceInfo.Id);
        }

        /// <summary>
        /// Wraps the file in a one-step USBDriverInfo built from the device VID/PID, then runs
        /// DriverInstallerTask with ids as the target.
        /// </summary>
        private bool InstallDriver(string driverPath, string ids)
        {
            string driverFileName = Path.GetFileName(driverPath);

            DriverSetupStep setupStep = new DriverSetupStep(0, 0, driverFileName, String.Empty, false);
            USBDriverInfo driver = new USBDriverInfo(0, connection.DeviceInfo.DeviceNode.VID, connection.DeviceInfo.DeviceNode.PID, driverFileName, driverPath,
                DriverLocation.Local, 0, 0, new DriverSetupStep[] { setupStep });

            // Device, volume, interrupt and driver-setup events are held back while the installer
            // runs. The finally block always ends this, even if the task throws.
            connection.BeginPreventEvents(PreventingEvents.Device | PreventingEvents.Volume | PreventingEvents.ABMInterrupt |
                PreventingEvents.ADBInterrupt | PreventingEvents.DriverSetup | PreventingEvents.CloudDriverSetup);
            try
            {
                return ExecuteTask(new DriverInstallerTask(driver, setupStep, wndOwner, ids, connection.DeviceInfo.OSPlatform), 0.1);
            }
            finally
            {
                connection.EndPreventEvents(true);
            }
        }

        private string GetDriverDownloadAddress()
        {
            try
            {
                string re = null;

                HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(DriverDownloadHost);
                httpWReq.Method = "POST";
                httpWReq.ContentType = "application/x-www-form-urlencoded";

                // Maps the OS bitness enum to 16, 32 or 64, and to 0 for any other value.
                int osBit = OSUtils.OSBits == OSBits.Bits16 ? 16 : OSUtils.OSBits == OSBits.Bits32 ? 32 : OSUtils.OSBits == OSBits.Bits64 ? 64 : 0;
                // VID and PID are sent as four-digit lowercase hex, e.g. 0x18D1 becomes "18d1",
                // giving "&vid=18d1&pid=...&osBit=64".
                string paraStr = string.Format("&vid={0}&pid={1}&osBit={2}",
                    connection.DeviceInfo.DeviceNode.VID.ToString("x4"),
                    connection.DeviceInfo.DeviceNode.PID.ToString("x4"),
                    osBit.ToString());

                using (StreamWriter w = new StreamWriter(httpWReq.GetRequestStream(), Encoding.UTF8))
                {
                    w.Write(paraStr);
                    w.Flush();
                }

                using (HttpWebResponse httpWRes = (HttpWebResponse)httpWReq.GetResponse())
                {
                    HttpStatusCode ret = httpWRes.StatusCode;
                    // A non-OK status leaves re as null. GetResponse throws on error statuses, and
                    // the catch below also returns null.
                    if (ret == HttpStatusCode.OK)
                    {
                        using (StreamReader r = new StreamReader(httpWRes.GetResponseStream(), Encoding.UTF8))
                        {
                            re = r.ReadToEnd();
                        }
                    }
                }

                // The raw response body is the download URL that DownloadCloudDriver checks and
                // uses.
                return re;
            }
            catch (Exception e)
            {
                Loger.WriteLine("GetDriverDownloadAddress Exception: ", e);
                return null;
            }

        }

    }
}
