/*
 * Presents a backup archive as a device file system. Property list helpers parse and write XML
 * plists through NSDictionary and PListSerializer. PutFile and GetFile wrap WriteStream and
 * ReadStream in async tasks on one scheduler, and both copy through CopyStream with progress
 * reports. Most archive access happens inside a lock on ArchiveInfo.SyncRoot, and the archive is
 * fetched from the device on every call. Paths use '/' as separator, directory listings cover only
 * the top level, and several operations throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Authentication;
using System.Drawing;

using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Serialization;

using DORLAVIO.Zip;

namespace ZALRELIN.Device.Backup
{
    internal class FileManager : IFileManager, IMobileResManager
    {
        #region Fields

        /// <summary>
        /// Chunk sizes for CopyStream: 256 KiB when writing into the archive, 128 KiB when reading
        /// out of it.
        /// </summary>
        private const int defaultWriteBufferSize = 256 * 1024;
        private const int defaultReadBufferSize = 128 * 1024;
        private BackupDevice device;
        /// <summary>
        /// Every PutFile and GetFile task is started through this one scheduler; Dispose clears it
        /// and touches nothing else.
        /// </summary>
        private readonly IAsyncTaskScheduler scheduler = new SingleAsyncTaskScheduler();

        #endregion

        public FileManager(BackupDevice device)
        {
            this.device = device;
        }

        #region IDisposable Members

        public void Dispose()
        {
            scheduler.Clear();
        }

        #endregion

        /// <summary>
        /// Fetched from the device on each access, so a replaced archive object is used by the next
        /// call.
        /// </summary>
        private ArchiveInfo ArchiveInfo { get { return device.Archive; } }

        private IAsyncTaskScheduler Scheduler
        {
            get { return scheduler; }
        }

        #region loads & saves

        /// <exception cref="InvalidDataException">Load bad data.</exception>
        public T LoadPList<T>(string fileName)
        {
            // A missing file gives default(T): null for reference types, zero for value types.
            object obj = LoadPList(fileName, typeof(T));
            if (obj != null)
                return (T)obj;
            return default(T);
        }

        /// <exception cref="InvalidDataException">Load bad data.</exception>
        public bool LoadPList<T>(string fileName, out T content)
        {
            // False when the file is missing or its contents deserialize to null.
            object obj = LoadPList(fileName, typeof(T));
            if (obj != null)
            {
                content = (T)obj;
                return true;
            }
            content = default(T);
            return false;
        }

        /// <exception cref="InvalidDataException">Load bad data.</exception>
        public object LoadPList(string fileName, Type typeInfo)
        {
            // Only the archive read is locked; deserialization runs after the lock is released, on
            // the already-parsed dictionary.
            NSDictionary rootDictionary = null;
            lock (ArchiveInfo.SyncRoot)
            {
                var fileInfo = ArchiveInfo.GetFileInfo(fileName);
                if (fileInfo.Exists)
                {
                    using (Stream stream = fileInfo.OpenRead())
                    {
                        rootDictionary = NSDictionary.FromStream(stream, NSPropertyListFormat.Xml);
                    }
                }
            }
            if (rootDictionary != null)
            {
                return new PListSerializer().Deserialize(rootDictionary, typeInfo);
            }
            return null;
        }

        /// <summary>
        /// Fills an existing content object instead of creating one; a missing file leaves it
        /// untouched.
        /// </summary>
        public void LoadPList(string fileName, Type typeInfo, object content)
        {
            NSDictionary rootDictionary = null;
            lock (ArchiveInfo.SyncRoot)
            {
                var fileInfo = ArchiveInfo.GetFileInfo(fileName);
                if (fileInfo.Exists)
                {
                    using (Stream stream = fileInfo.OpenRead())
                    {
                        rootDictionary = NSDictionary.FromStream(stream, NSPropertyListFormat.Xml);
                    }
                }
            }
            if (rootDictionary != null)
            {
                new PListSerializer().Deserialize(rootDictionary, content, typeInfo);
            }
        }

        public bool SavePList(string fileName, object content)
        {
            // The runtime type of content picks the type to serialize, so a null content throws
            // NullReferenceException here.
            return SavePList(fileName, content.GetType(), content);
        }

        public bool SavePList(string fileName, Type contentType, object content)
        {
            // Serialization happens before the lock is taken, so the lock covers only creating and
            // writing the entry.
            var serializer = new PListSerializer();
            NSDictionary rootDictionary = new NSDictionary();
            serializer.Serialize(rootDictionary, contentType, content);
            lock (ArchiveInfo.SyncRoot)
            {
                using (Stream stream = ArchiveInfo.GetFileInfo(fileName).Create())
                {
                    rootDictionary.Save(stream, NSPropertyListFormat.Xml);
                }
            }
            // The result is always true; a failure surfaces as an exception.
            return true;
        }

        #endregion

        #region IFileManager Members

        public IAsyncTask PutFile(string deviceFile, IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            // The returned task runs WriteStream with deviceFile and source once the scheduler
            // starts it.
            AsyncTask task = AsyncTask.NewTask<string, IFileProvider>("PutFile", WriteStream, deviceFile, source, completed, userState);
            Scheduler.Start(task);
            return task;
        }

        private bool WriteStream(AsyncTask task, string deviceFile, IFileProvider source)
        {
            bool result = false;
            // The whole copy runs under the archive lock, so other locked archive calls wait until
            // it ends.
            lock (ArchiveInfo.SyncRoot)
            {
                // The if is the body of the using; a null input stream leaves the result false and
                // creates no entry.
                using (Stream inputStream = source.OpenRead(FileOptions.SequentialScan))
                    if (inputStream != null)
                {
                    // The entry time starts at now, then takes the source creation time if set,
                    // then the last-write time if later. A creation time T1 with a later write
                    // time T2 gives T2, and an earlier write time is ignored.
                    DateTime date = DateTime.Now;
                    var syncInfo = source as IFileInfo;
                    if (syncInfo != null)
                    {
                        DateTime creationTime = syncInfo.CreationTime;
                        if (creationTime != default(DateTime))
                            date = creationTime;
                        creationTime = syncInfo.LastWriteTime;
                        if ((creationTime != default(DateTime)) && (creationTime > date))
                            date = creationTime;
                    }
                    // ArchiveInfo.Create receives the chosen time for the new entry.
                    using (Stream outputStream = ArchiveInfo.Create(deviceFile, date))
                    {
                        result = CopyStream(task, inputStream, outputStream, defaultWriteBufferSize);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies until Read returns 0 or the task is cancelled, reporting progress only when the
        /// whole percent rises. For example, 1,000,000 bytes in 262,144-byte chunks reports 26, 52,
        /// 78 and 100.
        /// </summary>
        private bool CopyStream(AsyncTask task, Stream sourceStream, Stream destStream, int bufferSize)
        {
            long totalSize = sourceStream.Length;
            byte[] date = new byte[bufferSize];
            int copySize;
            long fileSize = 0;
            int percent = 0;
            // An empty source ends the loop on the first Read, so the percent division never runs
            // with a zero length.
            while (!task.IsCancelled && (copySize = sourceStream.Read(date, 0, date.Length))>0)
            {
                destStream.Write(date, 0, copySize);
                fileSize += copySize;
                int newPercent = (int)((fileSize * 100) / totalSize);
                if (newPercent > percent)
                {
                    percent = newPercent;
                    task.OnProgress(percent);
                }
            }
            destStream.Flush();
            return true;
        }

        public IAsyncTask GetFile(string deviceFile, IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask<string, IFileConsumer>("GetFile", ReadStream, deviceFile, storage, completed, userState);
            Scheduler.Start(task);
            return task;
        }

        private bool ReadStream(AsyncTask task, string deviceFile, IFileConsumer storage)
        {
            bool result = false;
            // Copies the entry to storage, then stamps the consumer with the entry's zip time;
            // both steps run under the archive lock.
            lock (ArchiveInfo.SyncRoot)
            {
                using (Stream inputStream = ArchiveInfo.OpenRead(deviceFile))
                using (Stream outputStream = storage.Create(FileOptions.SequentialScan))
                {
                    result = CopyStream(task, inputStream, outputStream, defaultReadBufferSize);
                }

                // Times are set after both streams are disposed, and only when the consumer is an
                // IFileSystemInfo and the zip entry is found.
                if (result)
                {
                    try
                    {
                        ZipEntry entry = ArchiveInfo.GetEntry(deviceFile);
                        var fileInfo = storage as IFileSystemInfo;
                        if ((entry != null) && (fileInfo != null))
                        {
                            // A default DateTime means the entry carries no time, and the
                            // consumer's times are then left as they were.
                            if (entry.DateTime != default(DateTime))
                            {
                                fileInfo.CreationTime = entry.DateTime;
                                fileInfo.LastWriteTime = entry.DateTime;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while reading or applying the time is logged and does not
                        // change the successful result.
                        Loger.Write("Read file time error ", ex);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps destPath in a FileConsumer and reuses the consumer-based overload.
        /// </summary>
        public IAsyncTask GetFile(string deviceFile, string destPath, SyncCompletedHandler completed, object userState)
        {
            return GetFile(deviceFile, new FileConsumer(destPath), completed, userState);
        }

        /// <summary>
        /// Write creates the entry; any other mode opens it for reading through
        /// FullBufferedStream.Buffered with the given options. The stream is handed back after the
        /// lock is released.
        /// </summary>
        public Stream Open(string deviceFile, FileStreamAccess mode, FileOptions options)
        {
            lock (ArchiveInfo.SyncRoot)
            {
                var fileInfo = ArchiveInfo.GetFileInfo(deviceFile);
                
                if (mode == FileStreamAccess.Write)
                    return fileInfo.Create();
                
                return ZALRELIN.Common.FullBufferedStream.Buffered(fileInfo.OpenRead(), options);
            }
        }

        public bool Delete(string path)
        {
            lock (ArchiveInfo.SyncRoot)
            {
                var fileInfo = ArchiveInfo.GetFileInfo(path);
                // Returns whether the file existed beforehand; Delete is called either way.
                bool existed = fileInfo.Exists;
                fileInfo.Delete();
                return existed;
            }
        }

        public bool Rename(string ExistingFileName, string newFileName)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public long FileSize(string path)
        {
            return ArchiveInfo.GetFileInfo(path).Length;
        }

        /// <summary>
        /// True when the directory already existed or was created; an exception is traced and turns
        /// into false.
        /// </summary>
        public bool CreateDirectory(string path)
        {
            try
            {
                lock (ArchiveInfo.SyncRoot)
                {
                    var dirInfo = ArchiveInfo.GetDirectoryInfo(path);
                    if (!dirInfo.Exists)
                    {
                        dirInfo.Create();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Create Directory Error: " + ex.Message);
            }
            return false;
        }

        public bool DeleteDirectory(string path, bool recursive)
        {
            return true;
        }

        public bool Exists(string path)
        {
            return ArchiveInfo.GetFileInfo(path).Exists;
        }

        #region path part

        /// <summary>
        /// One shared, stateless path helper serves every FileManager through the Path property.
        /// </summary>
        private static DevicePath devicePath = new DevicePath();

        private class DevicePath : IDevicePath
        {
            #region IDevicePath Members

            /// <summary>
            /// Archive paths combine with UnixPath and '/', whatever the host system's separator.
            /// </summary>
            public string Combine(string path1, string path2)
            {
                return UnixPath.Combine(path1, path2);
            }

            public char DirectorySeparatorChar
            {
                get
                {
                    return '/';
                }
            }
            #endregion
        }
        /// <summary>
        /// Wraps the archive file info without checking that the file exists.
        /// </summary>
        public IDeviceFileInfo GetFileInfo(string path)
        {
            return new DeviceFileInfo(ArchiveInfo.GetFileInfo(path));
        }

        public string GetFileHash(string path, HashAlgorithmType algoithmType)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Adapts an archive file to IDeviceFileInfo. Attributes always read Hidden, and there is
        /// no shortcut path and no child folder.
        /// </summary>
        internal class DeviceFileInfo : IDeviceFileInfo
        {
            private IArchiveFileInfo archInfo;
            public DeviceFileInfo(IArchiveFileInfo archInfo)
            {
                this.archInfo = archInfo;
            }
            #region IDeviceFileInfo Members

            public string Path
            {
                get { return this.archInfo.FullName; }
            }

            public FileAttribute FileAttributes
            {
                get { return FileAttribute.Hidden; }
            }

            public bool IsFolder
            {
                get { return this.archInfo.FileType == FileSystemType.Directory; }
            }

            public DateTime LastWriteTime
            {
                get { return this.archInfo.LastWriteTime; }
            }

            public string ShortCutPath
            {
                get { return string.Empty; }
            }

            public bool HasChildFolder
            {
                get { return false; }
            }

            public string Name
            {
                get { return this.archInfo.Name; }
            }

            public long Length
            {
                get { return this.archInfo.Length; }
            }

            public DateTime CreationTime
            {
                get { return this.archInfo.CreationTime; }
            }

            public FileSystemType FileType
            {
                get { return this.archInfo.FileType; }
            }
            #endregion
        }

        /// <summary>
        /// Same adapter for archive directories, except that ShortCutPath returns the full name and
        /// Length is always 0.
        /// </summary>
        internal class DeviceDirInfo : IDeviceFileInfo
        {
            private IArchiveDirectoryInfo archInfo;
            public DeviceDirInfo(IArchiveDirectoryInfo archInfo)
            {
                this.archInfo = archInfo;
            }
            #region IDeviceFileInfo Members

            public string Path
            {
                get { return this.archInfo.FullName; }
            }

            public FileAttribute FileAttributes
            {
                get { return FileAttribute.Hidden; }
            }

            public bool IsFolder
            {
                get { return this.archInfo.FileType == FileSystemType.Directory; }
            }

            public DateTime LastWriteTime
            {
                get { return this.archInfo.LastWriteTime; }
            }

            public string ShortCutPath
            {
                get { return this.archInfo.FullName; }
            }

            public bool HasChildFolder
            {
                get { return false; }
            }

            public string Name
            {
                get { return this.archInfo.Name; }
            }

            public DateTime CreationTime
            {
                get { return this.archInfo.CreationTime; }
            }

            public long Length
            {
                get { return 0; }
            }

            public FileSystemType FileType
            {
                get { return this.archInfo.FileType; }
            }
            #endregion
        }

        /// <summary>
        /// Only the entries directly under path are listed.
        /// </summary>
        public IDeviceFileInfo[] GetFiles(string path)
        {
            List<DeviceFileInfo> infoList = new List<DeviceFileInfo>();
            foreach (var file in ArchiveInfo.GetFiles(path, SearchOption.TopDirectoryOnly))
            {
                infoList.Add(new DeviceFileInfo(file));
            }
            return infoList.ToArray();
        }

        public IDeviceFileInfo[] GetDirectories(string path)
        {
            List<DeviceDirInfo> infoList = new List<DeviceDirInfo>();
            foreach (var dir in ArchiveInfo.GetDirectories(path, SearchOption.TopDirectoryOnly))
            {
                infoList.Add(new DeviceDirInfo(dir));
            }
            return infoList.ToArray();
        }

        /// <summary>
        /// Directories come first in the array, then files, each in the order the archive lists
        /// them.
        /// </summary>
        public IDeviceFileInfo[] GetFileAndDirectories(string path)
        {
            List<IDeviceFileInfo> infoList = new List<IDeviceFileInfo>();
            foreach (var dir in ArchiveInfo.GetDirectories(path, SearchOption.TopDirectoryOnly))
            {
                infoList.Add(new DeviceDirInfo(dir));
            }
            foreach (var file in ArchiveInfo.GetFiles(path, SearchOption.TopDirectoryOnly))
            {
                infoList.Add(new DeviceFileInfo(file));
            }
            return infoList.ToArray();
        }

        public bool IsDirectory(string path)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask GetThumbnail(IFileConsumer Storage, string path, Size resolution, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion

        public IDevicePath Path
        {
            get { return devicePath; }
        }
    }
}
