using System;
using System.IO;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The files of an iPod or iOS device by device path ('/' separated), read and written
    /// through the device's file system.
    /// </summary>
    internal class IOSFileManager : IFileManager
    {
        private readonly IFileSystem fileSystem;
        private readonly IDevicePath path = new DevicePath();

        public IOSFileManager(IFileSystem fileSystem)
        {
            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem");
            this.fileSystem = fileSystem;
        }

        public IDevicePath Path
        {
            get { return path; }
        }

        /// <summary>
        /// Read access opens the file as it is, write access creates it anew, append appends,
        /// and read-write opens it for both. A file the device can't open gives an IOException.
        /// </summary>
        public Stream Open(string deviceFile, FileStreamAccess access, FileOptions options)
        {
            OpenMode mode;
            switch (access)
            {
                case FileStreamAccess.Read:
                    mode = OpenMode.ReadOnly;
                    break;
                case FileStreamAccess.Append:
                    mode = OpenMode.Additional;
                    break;
                case FileStreamAccess.ReadWrite:
                case FileStreamAccess.OpenOrCreate:
                    mode = fileSystem.FileExists(deviceFile) ? OpenMode.ReadWrite : OpenMode.WriteNew;
                    break;
                default:
                    mode = OpenMode.WriteNew;
                    break;
            }
            Stream stream = fileSystem.Open(deviceFile, mode);
            if (stream == null || stream == Stream.Null)
            {
                throw new IOException("Can't open device file " + deviceFile);
            }
            return stream;
        }

        public IAsyncTask GetFile(string deviceFile, IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return GetFile(fileSystem, deviceFile, storage, completed, userState);
        }

        public IAsyncTask PutFile(string deviceFile, IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            CopyAsyncTask task = new CopyAsyncTask(fileSystem, deviceFile, source, null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Copies a device file into storage on a task of its own, reporting progress; the task
        /// fails when the device has no such file.
        /// </summary>
        public static IAsyncTask GetFile(IFileSystem fileSystem, string deviceFile, IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem");
            if (storage == null)
                throw new ArgumentNullException("storage");
            CopyAsyncTask task = new CopyAsyncTask(fileSystem, deviceFile, null, storage, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Copies one file to or from the device: with a source the device file is written,
        /// with a storage it is read.
        /// </summary>
        private class CopyAsyncTask : AsyncExecuteTask
        {
            private readonly IFileSystem fileSystem;
            private readonly string deviceFile;
            private readonly IFileProvider source;
            private readonly IFileConsumer storage;

            public CopyAsyncTask(IFileSystem fileSystem, string deviceFile, IFileProvider source, IFileConsumer storage, SyncCompletedHandler completed, object userState)
                : base(fileSystem, userState, completed)
            {
                this.fileSystem = fileSystem;
                this.deviceFile = deviceFile;
                this.source = source;
                this.storage = storage;
            }

            protected override void OnExecute()
            {
                if (source == null && !fileSystem.FileExists(deviceFile))
                {
                    SyncResult = SyncResult.Failed;
                    ErrorText = "File does not exist: " + deviceFile;
                    return;
                }
                Stream from = null;
                Stream to = null;
                try
                {
                    if (source != null)
                    {
                        from = source.OpenRead(FileOptions.SequentialScan);
                        to = fileSystem.Open(deviceFile, OpenMode.WriteNew);
                    }
                    else
                    {
                        from = fileSystem.Open(deviceFile, OpenMode.ReadOnly);
                        to = storage.Create(FileOptions.SequentialScan);
                    }
                    if (from == Stream.Null || to == Stream.Null)
                    {
                        SyncResult = SyncResult.Failed;
                        ErrorText = "Can't open " + deviceFile;
                        return;
                    }
                    StreamProcessCopyer copyer = new StreamProcessCopyer(from, to, this, null, StreamProcessCopyer.DefaultBufferSize, false);
                    copyer.Excute();
                }
                finally
                {
                    if (to != null)
                        to.Dispose();
                    if (from != null)
                        from.Dispose();
                }
            }
        }

        /// <summary>
        /// Device paths are separated by '/'.
        /// </summary>
        private class DevicePath : IDevicePath
        {
            public char DirectorySeparatorChar
            {
                get { return '/'; }
            }

            public string Combine(string path1, string path2)
            {
                if (string.IsNullOrEmpty(path1))
                    return path2;
                if (string.IsNullOrEmpty(path2))
                    return path1;
                if (path2.StartsWith("/"))
                    return path2;
                return path1.TrimEnd('/') + "/" + path2;
            }
        }
    }
}
