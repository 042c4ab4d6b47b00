/*
 * Downloads the device's photo library database, plus its WAL and shared-memory files, into a
 * per-device cache folder, and hands out CameraDB readers over the local copy. OnWork skips the
 * download when a cached copy exists, unless forceReload is set. Otherwise it fetches the three
 * files in order under the device's camera resource lock, advancing one step per file. The
 * CameraDB property uses the localDBPath that OnWork sets.
 */
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using System;
using System.IO;


namespace ZALRELIN.Device.IOS.Protocols
{
    internal class CameraDBLoadTask : AsyncTask
    {
        const string DB_DIR = "/PhotoData/";
        const string DB_FILENAME = "Photos.sqlite";
        const string WAL_FILENAME = "Photos.sqlite-wal";
        const string SHM_FILENAME = "Photos.sqlite-shm";
        const string deviceDBPath = "/PhotoData/Photos.sqlite";
        const string deviceWalPath = "/PhotoData/Photos.sqlite-wal";
        const string deviceShmPath = "/PhotoData/Photos.sqlite-shm";
        AMDevice device;
        string localDBPath;
        bool forceReload;

        public CameraDBLoadTask(AMDevice device, bool forceReload, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.forceReload = forceReload;
        }

        protected override bool OnWork(object workUserState)
        {
            var dir = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.iOSCachePath, device.UDID, "Photo");
            localDBPath = PathUtils.Combine(dir, DB_FILENAME);
            var localWalPath = System.IO.Path.Combine(dir, WAL_FILENAME);
            var localShmPath = System.IO.Path.Combine(dir, SHM_FILENAME);
            var exist = File.Exists(localDBPath);
            if (this.forceReload || !exist)
            {
                Loger.WriteLine("Begin Download CameraDB", LogLevel.Info);
                StepCount = 3;
                var service = device.FileService;
                var lockObj = device.GetResLock(AMDeviceResKey.Camera);
                // Holding the camera resource lock keeps other code that locks the same object
                // away while the three files are copied.
                lock (lockObj)
                {
                    if (device.IsArrived && ExecuteTask(service.GetFileTask(deviceDBPath, localDBPath, null, null)))
                    {
                        IncStep();
                        // When a sidecar file is missing on the device, any local copy of it from
                        // an earlier download is deleted, so the new database is not paired with
                        // an old WAL or shared-memory file. DeleteLocalFile always returns true,
                        // so the chain continues.
                        if (!IsCancelled && (!service.FileExists(deviceWalPath) ? DeleteLocalFile(localWalPath) : ExecuteTask(service.GetFileTask(deviceWalPath, localWalPath, null, null))))
                        {
                            IncStep();
                            if (!IsCancelled && (!service.FileExists(deviceShmPath) ? DeleteLocalFile(localShmPath) : ExecuteTask(service.GetFileTask(deviceShmPath, localShmPath, null, null))))
                            {
                                IncStep();
                                Loger.WriteLine("End Download CameraDB", LogLevel.Info);
                                return true;
                            }
                        }
                    }
                }

                // On failure or cancel, the result is whether a database file exists locally, so
                // an earlier cached copy still counts as success. The error text is set only when
                // no file exists, the task was not cancelled and the file service is running.
                exist = File.Exists(localDBPath);
                if (!exist && !IsCancelled && service.Started)
                {
                    ErrorText = "Load CameraDB Error";
                }
            }
            return exist;
        }

        private static bool DeleteLocalFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return true;
        }
        public string DBPath
        {
            get
            {
                return localDBPath;
            }
        }
        public CameraDB CameraDB
        {
            get
            {
                // Each read builds a new CameraDB, which the caller owns and should dispose.
                // Versions below 5 throw NotSupportedException.
                var version = device.Info.ProductVersion;
                var major = version.Major;
                if (major >= 5)
                {
                    return new CameraDB(version, localDBPath);
                }
                else
                {
                    throw new NotSupportedException(string.Format("Not support Load IOS{0} Photo", major));
                }
            }
        }
    }
}
