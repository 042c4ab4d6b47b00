/*
 * Prepares a driver package for a connecting device: it looks up the driver that matches the
 * device and its prepare status, downloads the driver if it is remote, then unpacks it with a
 * DriverUnZipTask. A remote driver is saved under DriversPath/SVID, with an SPID subfolder when
 * PID is non-zero, and an existing file is overwritten. Progress adds up to 1.0 on both paths:
 * remote reports 0.1, then the download 0.8, then the unzip 0.1; local reports 0.5 and the unzip
 * 0.5. DeleteLocal removes what was unpacked and, when needCleanFolder is set, the SVID folder;
 * OnWork calls it itself when unzipping fails.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Interop;
using ZALRELIN.Tasks.Download;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// 设备连接时，下载驱动的任务。
    /// </summary>
    internal class DriverDownloadTask : AsyncTask
    {
        DeviceConnection connection;
        DeviceConnectPrepareStatus prepareStatus;
        PreferredDriverLocation location;
        USBDriverInfo driverInfo;
        string driverFilePath;
        /// <summary>
        /// Set for a local driver or a failed download, and tells DeleteLocal to delete the SVID
        /// folder under DriversPath.
        /// </summary>
        bool needCleanFolder = false;
        /// <summary>
        /// Stays null until a download succeeds or a local driver is found; DeleteLocal only asks
        /// it to clean up when it exists.
        /// </summary>
        DriverUnZipTask unZipTask;

        public DriverDownloadTask(DeviceConnection connection,
            DeviceConnectPrepareStatus prepareStatus, PreferredDriverLocation location,
            SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.connection = connection;
            this.prepareStatus = prepareStatus;
            this.location = location;
        }

        #region AsyncTask 成员

        protected override bool OnWork(object workUserState)
        {
            IUSBDeviceBaseInfo deviceInfo = connection.DeviceInfo as IUSBDeviceBaseInfo;

            OnStepChanging("SearchDriver", TaskStep.SearchDriver);
            driverInfo = USBDriverManager.GetGeneralDriverInfo(deviceInfo, prepareStatus, location);
            // A failed lookup ends the task before any download or unzip step is reported.
            if (driverInfo == null)
            {
                ErrorText = "Driver no found.";
                return false;
            }
            if (IsCancelled)
                return false;

            bool success;
            double progress;
            if (driverInfo.Location == DriverLocation.Remote)
            {
                OnStepChanged(0.1D);
                string driverDictionary = Path.Combine(BaseConfig.Instance.Drivers.DriversPath, driverInfo.SVID);
                // Example: with PID 0 the file lands in DriversPath/SVID/DriverFileName; any other
                // PID adds the SPID folder in between.
                if (driverInfo.PID != 0)
                    driverDictionary = Path.Combine(driverDictionary, driverInfo.SPID);
                driverFilePath = Path.Combine(driverDictionary, driverInfo.DriverFileName);
                IDownloadFileTask task = DownloadServices.Instance.Tasks.Add(driverDictionary, driverInfo.DriverFileName,
                    driverInfo.DriverUrl,
                    String.Empty,
                    DownloadFileExistBehavior.Overwrite, null);
                success = ExecuteTask(task, "DownloadDriver", TaskStep.DownloadDriver, driverInfo.Name, 0.8D);
                progress = 0.1D;
            }
            else
            {
                needCleanFolder = true;
                // For a local driver the URL already holds the file path, so nothing is
                // downloaded.
                driverFilePath = driverInfo.DriverUrl;
                OnStepChanged(0.5D);
                progress = 0.5D;
                success = true;
            }
			if (IsCancelled)
                return false;

			if (success)
			{
				unZipTask = new DriverUnZipTask(driverInfo, driverFilePath, null, null);
				bool zipSuccess = ExecuteTask(unZipTask, String.Empty,
					TaskStep.UnzipDriver, driverInfo.Name, progress);
				if(!zipSuccess)
				{
					DeleteLocal(this);
                    ErrorText = "unzipfail";
				}
				return zipSuccess;
			}
			
			needCleanFolder = true;
            ErrorText = "downloadfail";
			return false;
        }
        /// <summary>
        /// Returns the unzip task's cleanup result, or true when there is none; the folder deletion
        /// does not affect it. needCleanFolder is only set after driverInfo is found, so the path
        /// can always be built.
        /// </summary>
        public bool DeleteLocal(IAsyncTaskExecution task)
        {
            bool success = true;
            if (unZipTask != null)
                success = unZipTask.DeleteLocal(task);
            if (needCleanFolder)
            {
                DirectoryInfo di = new DirectoryInfo(Path.Combine(BaseConfig.Instance.Drivers.DriversPath, driverInfo.SVID));
                if (di.Exists)
                    FileUtils.SafeDeleteDirectory(di.FullName, false, 3);
            }
            return success;
        }

        public USBDriverInfo DriverInfo
        {
            get
            {
                return driverInfo;
            }
        }

        #endregion
    }
}
