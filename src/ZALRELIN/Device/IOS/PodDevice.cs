using System;
using System.IO;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// An iPod that is mounted as a disk: its connection, its information, its files and its
    /// media library. Library reads run one at a time on MediaReadConn and library writes on
    /// MediaWriteConn, which can hold them back in a transaction.
    /// </summary>
    internal class PodDevice : IDisposable
    {
        private readonly IUSBDeviceConnection connection;
        private readonly iPod.iPodDevice baseDevice;
        private readonly PodDeviceInfo deviceInfo;
        private readonly IAsyncTaskScheduler mediaReadConn = new SingleAsyncTaskScheduler();
        private readonly Transaction mediaWriteConn = new Transaction(new SingleAsyncTaskScheduler());
        private readonly object mediaReadSyncRoot = new object();
        private readonly IOSFileManager fileManager;
        private IOSMediaManager mediaManager;
        private IOSMovieManager videoManager;
        private StorageSpaceInfos storageInfos;
        private bool disposed;

        /// <summary>
        /// The iPod's files are those of the first drive mounted from its USB node.
        /// </summary>
        public PodDevice(IUSBDeviceConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            this.connection = connection;

            IUSBDeviceBaseInfo baseInfo = connection.DeviceInfo;
            DriveInfo[] drives = baseInfo.DeviceNode.MountDrives;
            if (drives == null || drives.Length == 0)
                throw new IOException("The iPod has no mounted drive.");

            baseDevice = new iPod.iPodDevice(drives[0].RootDirectory.FullName, baseInfo.Model, baseInfo.PSN);
            baseDevice.Connect();
            fileManager = new IOSFileManager(baseDevice.FileSystem);
            deviceInfo = new PodDeviceInfo(this, baseInfo);
            deviceInfo.BaseDevice = baseDevice;
        }

        /// <summary>
        /// The media library and storage of an iOS device: its media folder, reached over AFC, is
        /// the player's drive (rooted at a working folder of the device in the iOS cache), its
        /// library kept in iTunes_Control; its values (disk usage) come from the device.
        /// </summary>
        public PodDevice(IOSDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            this.connection = (IUSBDeviceConnection)device.Connection;

            IUSBDeviceBaseInfo baseInfo = connection.DeviceInfo;
            string root = PathUtils.Combine(iPodConfig.LocalTempPath, baseInfo.PSN, "Device");
            Directory.CreateDirectory(root);
            baseDevice = new iPod.iPodDevice(root, device.BaseDevice.Info.ProductType, baseInfo.PSN, new IOSMediaFileSystem(device.BaseDevice, root, "iTunes_Control"), "iTunes_Control", device.BaseDevice);
            baseDevice.Connect();
            fileManager = new IOSFileManager(baseDevice.FileSystem);
            deviceInfo = new PodDeviceInfo(this, baseInfo);
            deviceInfo.BaseDevice = baseDevice;
        }

        public IUSBDeviceConnection Connection
        {
            get { return connection; }
        }

        public PodDeviceInfo DeviceInfo
        {
            get { return deviceInfo; }
        }

        public IDevice BaseDevice
        {
            get { return baseDevice; }
        }

        public IFileManager FileManager
        {
            get { return fileManager; }
        }

        public IAsyncTaskScheduler MediaReadConn
        {
            get { return mediaReadConn; }
        }

        public Transaction MediaWriteConn
        {
            get { return mediaWriteConn; }
        }

        /// <summary>
        /// Held while the media lists are read or rebuilt.
        /// </summary>
        public object MediaReadSyncRoot
        {
            get { return mediaReadSyncRoot; }
        }

        public IMediaLibManager MediaManager
        {
            get
            {
                if (mediaManager == null)
                    mediaManager = new IOSMediaManager(this);
                return mediaManager;
            }
        }

        public IVideoManager VideoManager
        {
            get
            {
                if (videoManager == null)
                    videoManager = new IOSMovieManager(this);
                return videoManager;
            }
        }

        public IStorageSpaceInfos StorageInfos
        {
            get
            {
                if (storageInfos == null)
                    storageInfos = new StorageSpaceInfos(this);
                return storageInfos;
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            if (mediaManager != null)
                mediaManager.Dispose();
            if (videoManager != null)
                videoManager.Dispose();
            mediaReadConn.Clear();
            baseDevice.Dispose();
        }
    }
}
