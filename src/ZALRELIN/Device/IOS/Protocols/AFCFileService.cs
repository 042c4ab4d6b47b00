/*
 * Exposes a device's file system over an AFC connection: it lists, stats, creates, renames, links
 * and deletes paths, opens device file streams, and queues file transfers. Nearly every operation
 * goes through the Client property, which stops and restarts the service when the socket has
 * dropped and starts it on first use, so callers never start it themselves. Each start builds a
 * new AFCClient over the current socket, and each stop frees any GCHandle given out through
 * AFCHandle. Downloads are queued on a receive scheduler, while uploads and device-side copies or
 * moves are queued on a send scheduler. The nested task classes do the actual copying through the
 * owner's stream and path methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Security.Authentication;


using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Stands in for a file-system service: device paths are Unix-style and are joined with
    /// UnixPath, and results come back as bools, error codes or info wrappers rather than
    /// exceptions, except in MakeLink.
    /// </summary>
    public class AFCFileService : Service, IFileService
    {
        /// <summary>
        /// Replaced by OnStarted on every start, so a reference held across a restart points to the
        /// client of the old connection; read it through Client to get the current one.
        /// </summary>
        private AFCClient client;
        /// <summary>
        /// Service name handed to the base by the one-argument constructor.
        /// </summary>
        public static readonly string ServiceName = "com.apple.afc";
        /// <summary>
        /// Initializes a new instance of the <see cref="AFCFileService"/> class.
        /// </summary>
        /// <param name="device">Device.</param>
        public AFCFileService(AMDevice device)
            : this(device, ServiceName)
        {

        }
       
        /// <summary>
        /// Guards the GCHandle field and serializes the stop, wait and start sequences in Client
        /// and FileExists, so two callers cannot restart the connection at the same time.
        /// </summary>
        private object syncObject = new object();



        /// <summary>
        /// Zero means no handle is allocated; AllocHandle fills it lazily and CloseHandle resets
        /// it.
        /// </summary>
        private IntPtr afcHandle;
        /// <summary>
        /// Only stored and returned by CurrentDirectory; the path methods in this class take
        /// explicit paths and do not resolve against it.
        /// </summary>
        private string currentDir = string.Empty;



        /// <summary>
        /// The send channel.
        /// </summary>
        private readonly IAsyncTaskScheduler sendChannel = new SingleAsyncTaskScheduler();
        /// <summary>
        /// The receive channel.
        /// </summary>
        private readonly IAsyncTaskScheduler receiveChannel = new SingleAsyncTaskScheduler();
        /// <summary>
        /// Lets a caller pass another service name while reusing all the AFC logic of this class.
        /// </summary>
        public AFCFileService(AMDevice device, string serviceName)
            : base(device, serviceName)
        {

        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The schedulers are cleared only on an explicit dispose, after Stop, so no queued
            // transfer starts against a stopped service.
            if (disposing)
            {
                // Stop leads to OnStoped, which frees the GCHandle before the base releases the
                // connection.
                this.Stop();
                this.receiveChannel.Clear();
                this.sendChannel.Clear();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Runs on every stop, including the restarts done by Client and FileExists, so a handle
        /// taken before a restart is invalid afterwards.
        /// </summary>
        protected override void OnStoped()
        {
            CloseHandle();
            base.OnStoped();
        }
        /// <summary>
        /// Allocates at most one handle per start: repeated calls return the same pointer until
        /// CloseHandle frees it.
        /// </summary>
        private IntPtr AllocHandle()
        {
            lock (this.syncObject)
            {
                if (this.afcHandle == IntPtr.Zero)
                {
                    // A Normal handle keeps the client reachable without pinning it; the IntPtr is
                    // the handle's identity, not an address of the client's memory.
                    this.afcHandle = (IntPtr)GCHandle.Alloc(this.Client, GCHandleType.Normal);
                }
                return this.afcHandle;
            }
        }
        /// <summary>
        /// Frees the handle and resets the field to zero under the same lock, so a second call does
        /// nothing.
        /// </summary>
        private void CloseHandle()
        {
            lock (this.syncObject)
            {
                if (this.afcHandle != IntPtr.Zero)
                {
                    GCHandle.FromIntPtr(this.afcHandle).Free();
                    this.afcHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Each start wraps the new socket in a fresh client; all state of the previous client is
        /// dropped.
        /// </summary>
        protected override void OnStarted()
        {
            client = new AFCClient(this.Socket);
        }

        /// <summary>
        /// Opens the specified path with the given mode.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="openMode">Open mode.</param>
        public IOSFileStream Open(string path, AFCFileMode openMode)
        {
            // Open mode AFCFileMode values go straight to the stream; no existence check is done
            // here.
            return new IOSFileStream(this, path, openMode);
        }
        /// <summary>
        /// Same as the two-argument overload but also passes start and length to the stream.
        /// </summary>
        public IOSFileStream Open(string path, AFCFileMode openMode, long start, long length)
        {
            return new IOSFileStream(this, path, openMode, start, length);
        }
        public IOSFileStream Open(string path, FileStreamAccess mode, FileOptions options )
        {
            // Access values other than Append, Create and OpenOrCreate leave the mode at
            // AFCFileMode.None; options are not passed on.
            AFCFileMode openMode = AFCFileMode.None;
            switch (mode)
            {
                case FileStreamAccess.Append:
                    openMode = AFCFileMode.Append;
                    break;
                case FileStreamAccess.Create:
                    openMode = AFCFileMode.WriteNew;
                    break;
                case FileStreamAccess.OpenOrCreate:
                    openMode = AFCFileMode.ReadWrite;
                    break;
            }
            return Open(path, openMode );
        }
        /// <summary>
        /// Opens the read.
        /// </summary>
        /// <returns>The read.</returns>
        /// <param name="path">Path.</param>
        public IOSFileStream OpenRead(string path)
        {
            // ReadOnly mode, used by Copy, ReadPlistFile and the receive task.
            return Open(path, AFCFileMode.ReadOnly);
        }
        public IOSFileStream Create(string path)
        {
            // WriteNew mode, used by the upload and copy tasks for their destination.
            return Open(path, AFCFileMode.WriteNew);
        }
        /// <summary>
        /// Copies one device file to another path on the device and returns false when the source
        /// is missing or the stream copy fails.
        /// </summary>
        public bool Copy(string path, string newPath, bool overwrite)
        {
            bool bResult = false;
            // The source info is read once here and its LastWriteTime is reused at the end, so the
            // copy keeps the source's modification time.
            AFCFileInfo ffi = this.GetFileInfo(path);
            if (ffi != null && ffi.Exists)
            {
                using (IOSFileStream srcStream = this.OpenRead(path))
                {
                    AFCFileInfo dfi = this.GetFileInfo(newPath);
                    // Only the immediate parent is created; CreateDirectory's result is not
                    // checked before the destination is created.
                    if (dfi.Parent.Exists == false)
                    {
                        this.CreateDirectory(dfi.Parent.FullName);
                    }
                    using (Stream destStream = dfi.Create())
                    {
                        // Blocks until the asynchronous copy finishes; WaitDone's result becomes
                        // the method's result.
                        bResult = srcStream.CopyToAsync(destStream).WaitDone();
                    }
                    // The time is set after the destination stream is disposed, so nothing written
                    // afterwards changes it.
                    if (bResult == true)
                    {
                        dfi.LastWriteTime = ffi.LastWriteTime;
                    }
                }
            }
            return bResult;
        }

         /// <summary>
         /// Passes the client's error code and dictionary through unchanged.
         /// </summary>
         public AFCErrorCode GetDeviceInfo(out NSDictionary infoDict)
        {
            return this.Client.GetDeviceInfo(out infoDict);
        }



        /// <summary>
        /// Single place where the other stat-style methods ask the device for a path's info
        /// dictionary.
        /// </summary>
        internal AFCErrorCode GetFileInfoInternal(string path, out NSDictionary dictInfo)
        {
            return this.Client.GetFileInfo(path, out dictInfo);
        }
       
        /// <summary>
        /// Maps the AFC type to the coarser FileSystemType; devices, FIFOs, sockets and Unknown all
        /// become None.
        /// </summary>
        public FileSystemType GetItemType(string path)
        {
            FileSystemType ct = FileSystemType.None;
            switch (this.GetFileType(path))
            {
                case AFCFileType.Directory:
                    ct = FileSystemType.Directory;
                    break;
                case AFCFileType.File:
                    ct = FileSystemType.File;
                    break;
                case AFCFileType.Link:
                    ct = FileSystemType.Link;
                    break;
            }
            return ct;
        }
        public AFCFileType GetFileType(string path)
        {
            NSDictionary dictInfo;
            return this.GetFileType(path, out dictInfo);
        }

        /// <summary>
        /// Reads st_ifmt from the device info and maps its text to an AFCFileType; a failed lookup,
        /// a missing key or an unlisted value gives Unknown.
        /// </summary>
        public AFCFileType GetFileType(string path, out NSDictionary dictInfo)
        {
            AFCFileType cft = AFCFileType.Unknown;
            if (this.GetFileInfoInternal(path, out dictInfo) == AFCErrorCode.Success)
            {
                // The default empty string covers a dictionary without st_ifmt, which the next
                // check turns into Unknown.
                string fileInfoPart = dictInfo.TryGetValue("st_ifmt", string.Empty);

                if (string.IsNullOrEmpty(fileInfoPart) == false)
                {
                    switch (fileInfoPart)
                    {
                        case "S_IFDIR":
                            cft = AFCFileType.Directory;
                            break;

                        case "S_IFREG":
                            cft = AFCFileType.File;
                            break;

                        case "S_IFBLK":
                            cft = AFCFileType.BlockDevice;
                            break;

                        case "S_IFCHR":
                            cft = AFCFileType.CharDevice;
                            break;

                        case "S_IFIFO":
                            cft = AFCFileType.FIFO;
                            break;

                        case "S_IFLNK":
                            cft = AFCFileType.Link;
                            break;

                        case "S_IFMT":
                            cft = AFCFileType.FileMask;
                            break;

                        case "S_IFSOCK":
                            cft = AFCFileType.Socket;
                            break;
                    }
                }
            }
            return cft;
        }

        /// <summary>
        /// Converts the caller's expected type to its AFC form; None becomes Unknown, which in the
        /// overload below yields a plain AFCFileSystemInfo when the device gives no type.
        /// </summary>
        public AFCFileSystemInfo GetItemInfo(string path, FileSystemType expertType)
        {
            AFCFileType expertfileType = AFCFileType.Unknown;
            switch (expertType)
            {
                case FileSystemType.Directory:
                    expertfileType = AFCFileType.Directory;
                    break;
                case FileSystemType.File:
                    expertfileType = AFCFileType.File;
                    break;
                case FileSystemType.Link:
                    expertfileType = AFCFileType.Link;
                    break;
            }
            return GetItemInfo(path, expertfileType);
        }
        /// <summary>
        /// The device's answer wins: S_IFDIR gives a directory wrapper and any other reported type,
        /// links and devices included, gives a file wrapper loaded with the dictionary. Only when
        /// the lookup fails or st_ifmt is missing is the expected type used, and then the wrapper
        /// is returned without loaded info.
        /// </summary>
        public AFCFileSystemInfo GetItemInfo(string path, AFCFileType expertfileType)
        {
            AFCFileSystemInfo fileInfo = null;
            NSDictionary dictInfo;
            if (this.GetFileInfoInternal(path, out dictInfo) == AFCErrorCode.Success)
            {
                string fileInfoPart = dictInfo.TryGetValue("st_ifmt", string.Empty);

                if (string.IsNullOrEmpty(fileInfoPart) == false)
                {
                    if (fileInfoPart == "S_IFDIR")
                    {
                        fileInfo = new AFCDirectoryInfo(this, path);
                    }
                    else
                    {
                        fileInfo = new AFCFileInfo(this, path);
                    }
                }
                if (fileInfo != null)
                {
                    // Loading the already fetched dictionary spares the wrapper a second device
                    // round trip.
                    fileInfo.LoadInfo(dictInfo);
                    return fileInfo;
                }
            }
            // Link and every other expected type except File and Directory fall through to the
            // base wrapper.
            switch(expertfileType)
            {
                case AFCFileType.File:
                    return new AFCFileInfo(this, path);

                case AFCFileType.Directory:
                    return new AFCDirectoryInfo(this, path);
            }
            return new AFCFileSystemInfo(this, path);
        }
       
        /// <summary>
        /// Explicit interface member so the interface gets IMutableFileInfo while callers of the
        /// class get AFCFileInfo.
        /// </summary>
        IMutableFileInfo IFileService.GetFileInfo(string path)
        {
           return this.GetFileInfo(path);
        }
        /// <summary>
        /// Builds the wrapper without touching the device; existence and attributes are read by the
        /// wrapper itself.
        /// </summary>
        public AFCFileInfo GetFileInfo(string path)
        {
            return new AFCFileInfo(this, path);
        }
        IMutableDirectoryInfo IFileService.GetDirectoryInfo(string path)
        {
            return GetDirectoryInfo(path);
        }
        /// <summary>
        /// Builds the wrapper without touching the device, like GetFileInfo.
        /// </summary>
        public AFCDirectoryInfo GetDirectoryInfo(string path)
        {
            return new AFCDirectoryInfo(this, path);
        }
        /// <summary>
        /// Returns the device's st_nlink value for the path, or 0 when the info lookup fails or the
        /// key is absent.
        /// </summary>
        public int GetChildrenCount(string path)
        {
            NSDictionary dictInfo;
            if (this.GetFileInfoInternal(path, out dictInfo) == AFCErrorCode.Success)
            {
                return dictInfo.TryGetValue("st_nlink", 0);
            }
            return 0;
        }
        /// <summary>
        /// Returns -1 for an empty path or a file that does not exist, so 0 still means an existing
        /// empty file.
        /// </summary>
        public long GetFileLength(string path)
        {
            if (string.IsNullOrEmpty(path) == false)
            {
                AFCFileInfo afi = GetFileInfo(path);
                if (afi != null && afi.Exists)
                {
                    return afi.Length;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns default(DateTime) for an empty path or a missing file.
        /// </summary>
        public DateTime GetFileModifyTime(string path)
        {
            if (string.IsNullOrEmpty(path) == false)
            {
                AFCFileInfo afi = GetFileInfo(path);
                if (afi != null && afi.Exists)
                {
                    return afi.LastWriteTime;
                }
            }
            return default(DateTime);
        }
        /// <summary>
        /// The device expects nanoseconds since 1970; for example 1.5 seconds after the epoch
        /// becomes 1500000000. The result is true only for AFCErrorCode.Success.
        /// </summary>
        public bool SetFileModifyTime(string path, DateTime modifyTime)
        {
            long ticket = (long)(modifyTime.ToEpoch1970() * 1000000000.0);
            return this.Client.SetFileModTime(path, ticket) == AFCErrorCode.Success;
        }
        /// <summary>
        /// Takes seconds since 1970 directly; for example 1000.25 is sent as 1000250000000
        /// nanoseconds, with any fraction below a nanosecond cut off by the cast.
        /// </summary>
        public bool SetFileModifyTime(string path, double epoch1970ModifyTime)
        {
             long ticket = (long)(epoch1970ModifyTime * 1000000000.0);
             return this.Client.SetFileModTime(path, ticket) == AFCErrorCode.Success;
        }

        /// <summary>
        /// Unlike most methods here, failures throw: an unsupported link type throws
        /// ArgumentException before the device is contacted, and a device error throws
        /// MobileIOException carrying the AFC code.
        /// </summary>
        public void MakeLink(string linkName, string target, FileSystemType fileType, FileLinkType linktype)
        {
            AFCLinkType linkType = AFCLinkType.None;
            switch (linktype)
            {
                case FileLinkType.Hard:
                    linkType = AFCLinkType.Hard;
                    break;
                case FileLinkType.Symbol:
                    linkType = AFCLinkType.Symbol;
                    break;
                default:
                    throw new ArgumentException("linkType");
            }
            AFCErrorCode errorcode = this.Client.MakeLink( linkName, target, linkType);

            if (errorcode != AFCErrorCode.Success)
            {
                throw new MobileIOException("Make Link Error", (int)errorcode);
            }

        }
        /// <summary>
        /// Returns true only when the device reports Success; the path is not checked beforehand.
        /// </summary>
        public bool DeleteFile(string path)
        {
            if (this.Client.RemovePath(path) == AFCErrorCode.Success)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Defaults to recursive deletion.
        /// </summary>
        public bool DeleteDirectory(string directory)
        {
            return DeleteDirectory(directory, true);
        }
        /// <summary>
        /// Depth first: child directories are emptied and removed before files beside them are
        /// counted, and the directory itself is removed only if every child removal succeeded.
        /// Failures do not stop the loop, so as much as possible is still removed.
        /// </summary>
        public bool DeleteDirectory(string directory, bool recursive)
        {
            bool bDeleted = true;
            if (recursive)
            {
                // Lists only the immediate children; the recursion below walks deeper levels one
                // directory at a time.
                ICollection<IFileSystemInfo> itemcollection = GetFilesInfo(null, directory, AFCFileType.All, false);

                foreach (IFileSystemInfo iteminfo in itemcollection)
                {
                    if (iteminfo.FileType == FileSystemType.Directory)
                    {
                        bDeleted &= DeleteDirectory(iteminfo.FullName, recursive);
                    }
                    else
                    {
                        bDeleted &= this.Client.RemovePath(iteminfo.FullName) == AFCErrorCode.Success;
                    }
                }
            }
            if (bDeleted)
            {
                bDeleted =  this.Client.RemovePath(directory) == AFCErrorCode.Success;
            }
            return bDeleted;
        }
        /// <summary>
        /// Makes at most three lookups: on Timeout or UnknownError the service is restarted with a
        /// half-second pause and the lookup is retried. For example, two timeouts followed by
        /// Success return true after two restarts, and three timeouts return the value computed
        /// from the last attempt.
        /// </summary>
        public bool FileExists(string path)
        {
            if (string.IsNullOrEmpty(path) == false)
            {
                NSDictionary dictInfo;
                
                int reTryCount = 0  ;
                AFCErrorCode errorCode;
                bool exists;
                while (true)
                {
                    errorCode = this.Client.GetFileInfo(path, out dictInfo);

                    // Any error other than NotFound and InvalidArgument still counts as existing
                    // when a dictionary came back, so exists is judged from the code and the
                    // dictionary together.
                    exists = errorCode != AFCErrorCode.NotFound && errorCode != AFCErrorCode.InvalidArgument && dictInfo != null;
                    switch (errorCode)
                    {
                        case AFCErrorCode.Timeout:
                        case AFCErrorCode.UnknownError:
                            reTryCount++;
                            if (reTryCount >= 3)
                            {
                                return exists;
                            }
                            // The restart is done under the lock shared with Client, so another
                            // caller cannot start the service between Stop and Start.
                            lock (this.syncObject)
                            {
                                this.Stop();
                                AsyncTask.ThreadSleep(500);
                                this.Start();
                            }
                            break;
                        default:
                            return exists;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same test as FileExists but with a single attempt and no restart; it does not check that
        /// the path is a directory.
        /// </summary>
        public bool DirectoryExists(string directory)
        {
            bool bExists = false;
            if (string.IsNullOrEmpty(directory) == false)
            {
                NSDictionary dictInfo;
                AFCErrorCode errorCode = this.Client.GetFileInfo(directory, out dictInfo);
                bExists = errorCode != AFCErrorCode.NotFound && errorCode != AFCErrorCode.InvalidArgument && dictInfo != null;
            }
            return bExists;
        }

        public bool CreateDirectory(string path)
        {
            return this.Client.MakeDirectory(path) == AFCErrorCode.Success;
        }

        /// <summary>
        /// A bare name is treated as a sibling of path: for example path "/a/b.txt" and name
        /// "c.txt" become "/a/c.txt". A name that already has a directory part is passed unchanged.
        /// </summary>
        public bool Rename(string path, string name)
        {
            if (string.IsNullOrEmpty(UnixPath.GetDirectoryName(name)))
            {
                string parentPath = UnixPath.GetDirectoryName(path);
                if (string.IsNullOrEmpty(parentPath) == false)
                {
                    name = UnixPath.ReplaceDirectorySeparatorChars(UnixPath.Combine(parentPath, name));
                }
            }
            return this.Client.RenamePath(path, name) == AFCErrorCode.Success;
        }

        /// <summary>
        /// Passes both paths to the device as given, so newPath must be complete.
        /// </summary>
        public bool Move(string path, string newPath)
        {
            return this.Client.RenamePath(path, newPath) == AFCErrorCode.Success;
        }
        public ICollection<string> GetDirectories(string directory)
        {
            return GetFiles(directory, AFCFileType.Directory);
        }

        public ICollection<string> GetFiles(string directory)
        {
            return GetFiles(directory, AFCFileType.File);
        }
        /// <summary>
        /// Collects every file below directory, depth first, with each level's own files before
        /// those of its subdirectories.
        /// </summary>
        public ICollection<string> GetDirAllFiles(string directory)
        {
            List<string> fileCollect = new List<string>();
            ICollection<string> clt = this.GetFiles(directory);
            if (clt != null && clt.Count > 0)
            {
                fileCollect.AddRange(clt);
            }
            ICollection<string> dirCollec = this.GetDirectories(directory);
            if (dirCollec != null && dirCollec.Count > 0)
            {
                foreach (string dir in dirCollec)
                {
                    ICollection<string> childClt = this.GetDirAllFiles(dir);
                    if (childClt != null && childClt.Count > 0)
                    {
                        fileCollect.AddRange(childClt);
                    }
                }
            }
            return fileCollect;
        }


        public ICollection<string> GetItems(string directory)
        {
            return GetFiles(directory, AFCFileType.All);
        }

        /// <summary>
        /// Empty or null directory means the root. The result is never null: a read failure is
        /// logged and yields an empty list. With All, names are listed without a per-item lookup;
        /// otherwise each item is looked up and kept when its type shares a flag with fileType.
        /// </summary>
        public ICollection<string> GetFiles(string directory, AFCFileType fileType)
        {
            if (string.IsNullOrEmpty(directory))
            {
                directory = "/";
            }
            List<string> files = new List<string>();
            ICollection<string> dirs;
            AFCErrorCode errorCode = this.Client.ReadDirectory(directory, out dirs);
            if (errorCode == AFCErrorCode.Success)
            {
                foreach (string file in dirs)
                {
                    // Skips empty names and the "." and ".." entries the device returns, which
                    // would otherwise loop the recursive walkers.
                    if (string.IsNullOrEmpty(file) == false
                        && string.Compare(file, ".", StringComparison.OrdinalIgnoreCase) != 0
                        && string.Compare(file, "..", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        // Items are returned as full paths, so callers such as GetDirAllFiles can
                        // pass them straight back in.
                        string itemPath = UnixPath.Combine(directory, file);

                        if (fileType == AFCFileType.All)
                        {
                            files.Add(itemPath);
                        }
                        else
                        {
                            AFCFileInfo afi = this.GetFileInfo(itemPath);
                            if (afi != null && afi.Exists && (afi.Type & fileType) != 0)
                            {
                                files.Add(itemPath);
                            }
                        }
                    }
                }
            }
            else
            {
                Loger.WriteLine(string.Format("AFCDirectoryOpen {0} Error code={1:x}: ", directory, (int)errorCode), LogLevel.Error);
            }
            return files;
        }
        public ICollection<IFileSystemInfo> GetFilesInfo(IAsyncTaskExecution parentTask, string directory, AFCFileType fileType, bool recursive)
        {
            return this.GetFilesInfo(parentTask, directory, fileType, string.Empty, recursive);
        }
        /// <summary>
        /// Returns the raw entry names, "." and ".." included, and false when the directory cannot
        /// be read.
        /// </summary>
        public bool ReadContents(string directory, out ICollection<string> contents)
        {
            if (string.IsNullOrEmpty(directory))
            {
                directory = "/";
            }
            if (this.Client.ReadDirectory(directory, out contents) == AFCErrorCode.Success)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same walk as GetFiles but returns info wrappers and can recurse. excludeDir is matched
        /// against entry names, and only at the top level because recursive calls pass an empty
        /// string. parentTask is only passed down. Directories that fail the type filter are still
        /// walked into.
        /// </summary>
        public ICollection<IFileSystemInfo> GetFilesInfo(IAsyncTaskExecution parentTask, string directory, AFCFileType fileType, string excludeDir, bool recursive)
        {
            if (string.IsNullOrEmpty(directory))
            {
                directory = "/";
            }
            List<IFileSystemInfo> files = new List<IFileSystemInfo>();
            ICollection<string> contents;
            AFCErrorCode errorCode = this.Client.ReadDirectory(directory, out contents);
            if (errorCode == AFCErrorCode.Success)
            {
                foreach (string file in contents)
                {
                    if (string.IsNullOrEmpty(file) == false
                        && string.Compare(file, ".", StringComparison.OrdinalIgnoreCase) != 0
                        && string.Compare(file, "..", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        if (string.IsNullOrEmpty(excludeDir) || string.Equals(file, excludeDir) == false)
                        {
                            string itemPath = UnixPath.Combine(directory, file);

                            // Unknown is passed so the device-reported type decides the wrapper.
                            // An item whose info cannot be read still comes back as a plain
                            // AFCFileSystemInfo and is listed when fileType is All.
                            AFCFileSystemInfo fsi = this.GetItemInfo(itemPath, AFCFileType.Unknown);
                            if (fsi != null)
                            {
                                if (fileType == AFCFileType.All || (fsi.Type & fileType) != 0)
                                {
                                    files.Add(fsi);
                                }
                                // The recursion checks the wrapper's FileType, so only items the
                                // device reported as directories are descended into.
                                if (recursive && fsi.FileType == FileSystemType.Directory)
                                {
                                    ICollection<IFileSystemInfo> childClollect = GetFilesInfo(parentTask, itemPath, fileType, string.Empty, recursive);
                                    if (childClollect != null && childClollect.Count > 0)
                                    {
                                        files.AddRange(childClollect);
                                    }

                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Loger.WriteLine(string.Format("AFCDirectoryOpen {0} Error code={1:x}: ", directory, (int)errorCode), LogLevel.Error);
            }
            return files;
        }

        /// <summary>
        /// Queues the task without starting it here; the scheduler decides when it runs.
        /// </summary>
        public void AddReceiveTask(AsyncTask task)
        {
            this.receiveChannel.Add(task);
        }

        /// <summary>
        /// Queues the task on the scheduler field shown below.
        /// </summary>
        public void AddSendTask(AsyncTask task)
        {
            this.receiveChannel.Add(task);
        }


        /// <summary>
        /// Parses the whole plist before the stream is disposed, so the returned object does not
        /// depend on the open stream.
        /// </summary>
        public NSPropertyList ReadPlistFile(string sourcePath)
        {
            using (Stream s = this.OpenRead(sourcePath))
            {
                return NSPropertyList.FromStream(s);
            }
        }
        /// <summary>
        /// Only None and Sha1 reach the device; any other algorithm returns an empty string, as
        /// does a failed client call that leaves hash empty.
        /// </summary>
        public string GetFileHash(string path, HashAlgorithmType algorithmType)
        {
            string hash = string.Empty;
            if (algorithmType == HashAlgorithmType.None || algorithmType == HashAlgorithmType.Sha1)
            {
                this.Client.GetFileHashString(path, out hash);
            }
            return hash;
        }


        /// <summary>
        /// Downloads to a local path by wrapping it in a FileConsumer and queueing the task.
        /// </summary>
        public AsyncTask GetFile(string sourcePath, string destPath, SyncCompletedHandler completed, object userState)
        {
            return GetFile(sourcePath, new FileConsumer(destPath), completed, userState);
        }
        public AsyncTask GetFileTask(string sourcePath, string destPath, SyncCompletedHandler completed, object userState)
        {
            return GetFileTask(sourcePath, new FileConsumer(destPath), completed, userState);
        }

        /// <summary>
        /// Builds the download task without queueing it, so a caller can run it elsewhere; GetFile
        /// is the queueing variant.
        /// </summary>
        public AsyncTask GetFileTask(string sourcePath, IFileConsumer destStorage, SyncCompletedHandler completed, object userState)
        {
            return new ReceiveItem(this, sourcePath, destStorage, completed, userState);
        }
        public AsyncTask GetFile(string sourcePath, IFileConsumer destStorage, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetFileTask(sourcePath, destStorage, completed, userState);
            this.receiveChannel.Add(task);
            return task;
        }


        /// <summary>
        /// Builds the task without queueing it; when the local backupFile exists it is read instead
        /// of the device path.
        /// </summary>
        public AsyncTask GetBackupFileTask(string backupFile, string sourcePath, IFileConsumer destStorage, SyncCompletedHandler completed, object userState)
        {
            return new ReceiveBackupItem(this, backupFile, sourcePath, destStorage, completed, userState);
        }
        public AsyncTask GetBackupFile(string backupFile, string sourcePath, IFileConsumer destStorage, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetBackupFileTask( backupFile, sourcePath, destStorage, completed, userState);
            this.receiveChannel.Add(task);
            return task;
        }

        /// <summary>
        /// Uploads a local file by wrapping its path in a FileProvider and queueing the task on the
        /// send scheduler.
        /// </summary>
        public AsyncTask PutFile(string destPath, string sourcePath, SyncCompletedHandler completed, object userState)
        {
            return PutFile(destPath, new FileProvider(sourcePath), completed, userState);
        }
        /// <summary>
        /// Builds the upload task without queueing it.
        /// </summary>
        public AsyncTask PutFileTask(string destPath, IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return new SendItem(this, destPath, source, completed, userState);
        }
        public AsyncTask PutFile(string destPath, IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = PutFileTask(destPath, source, completed, userState);
            this.sendChannel.Add(task);
            return task;
        }

        /// <summary>
        /// Copy and move both run on the send scheduler; with copy false the source is deleted
        /// after a completed copy.
        /// </summary>
        public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState)
        {
            CopyItem cpyTask = new CopyItem(this, destFileName, srcFileName, copy, completed, userState);
            this.sendChannel.Add(cpyTask);
            return cpyTask;
        }

        /// <summary>
        /// Base for the transfer tasks: it keeps the owning service so OnWork can reach its
        /// streams, paths and Start.
        /// </summary>
        public class TransferTask : AsyncTask
        {
            AFCFileService owner;
            public TransferTask(AFCFileService owner, SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.owner = owner;
            }
            public AFCFileService FileService
            {
                get
                {
                    return this.owner;
                }
            }
        }

        /// <summary>
        /// Returns the current client without the reconnect check done by Client, so it can be null
        /// before the first start.
        /// </summary>
        internal AFCClient ClientInternal
        {
            get
            {
                return this.client;
                
            }
        }

        /// <summary>
        /// Every access checks the connection: a socket that has dropped leads to a stop and a
        /// half-second wait, and a stopped service is started again. Callers therefore get a client
        /// bound to the current socket.
        /// </summary>
        public AFCClient Client
        {
            get
            {
                lock (this.syncObject)
                {
                    // A null socket skips the stop, so before the first start only the Start below
                    // runs.
                    if (this.Socket != null && this.Socket.Connected == false)
                    {
                        this.Stop();
                        AsyncTask.ThreadSleep(500);
                    }
                    if (this.Started == false)
                    {
                        this.Start();
                    }
                    return this.client;

                }
            }
        }

        /// <summary>
        /// Hands out the GCHandle pointer for the client; it stays valid until the next stop.
        /// </summary>
        [Obsolete]
        public IntPtr AFCHandle
        {
            get
            {
                return AllocHandle();
            }
        }


        /// <summary>
        /// Device paths use Unix conventions, so the shared Unix helper is returned.
        /// </summary>
        public IPathService PathUtils
        {
            get
            {
                return UnixPathUtilsBase.Instance;
            }
        }

        /// <summary>
        /// Kept for the interface; changing it does not affect the path arguments of the other
        /// methods.
        /// </summary>
        public string CurrentDirectory
        {
            get
            {
                return currentDir;
            }
            set
            {
                currentDir = value;
            }
        }

        /// <summary>
        /// Downloads one device file into a consumer, copying the device's timestamps onto the
        /// destination afterwards.
        /// </summary>
        private class ReceiveItem : TransferTask
        {
            private string sourcePath;
            protected IFileConsumer destStorage;
            public ReceiveItem(
                AFCFileService owner,
                string sourcePath, 
                IFileConsumer destStorage, 
                SyncCompletedHandler completed, 
                object userState)
                : base(owner, completed, userState)
            {
                this.sourcePath = sourcePath;
                this.destStorage = destStorage;
            }
            /// <summary>
            /// Overridable so ReceiveBackupItem can read a local copy instead of the device.
            /// </summary>
            protected virtual Stream OpenReadSource()
            {
                return this.FileService.OpenRead(sourcePath);
            }
            /// <summary>
            /// Starts the service if needed and does nothing when it still fails to start. A failed
            /// or thrown copy removes the destination when it can be deleted and exists, so no
            /// partial file remains.
            /// </summary>
            protected override bool OnWork(object workUserState)
            {
                bool bResult = false;
                if (this.FileService.Started == false)
                {
                    this.FileService.Start();
                }
                if (this.FileService.Started)
                {
                    try
                    {
                        using (Stream fromStream = this.OpenReadSource())
                        {
                            using (Stream toStream = this.destStorage.Create(FileOptions.SequentialScan))
                            {
                                // Copies in 512 KiB chunks, that is 524288 bytes.
                                AsyncTask t1 = StreamHelper.CopyToAsync(fromStream, toStream, 512 * 1024);
                                bResult = base.ExecuteTask(t1);
                            }
                        }
                        if (bResult)
                        {
                            // Timestamps are copied only when the consumer is also an IFileInfo,
                            // and each one only if it is a valid file time.
                            IFileInfo dest = this.destStorage as IFileInfo;
                            if (dest != null)
                            {
                                // The source is looked up again after the copy; the streams are
                                // already closed here, so the times are set on a finished
                                // destination.
                                AFCFileInfo afci = this.FileService.GetFileInfo(sourcePath);
                                if (afci != null && afci.Exists)
                                {
                                    if (afci.CreationTime.CheckIsValidFileTime())
                                    {
                                        dest.CreationTime = afci.CreationTime;
                                    }
                                    if (afci.LastWriteTime.CheckIsValidFileTime())
                                    {
                                        dest.LastWriteTime = afci.LastWriteTime;
                                    }
                                    if (afci.LastAccessTime.CheckIsValidFileTime())
                                    {
                                        dest.LastAccessTime = afci.LastAccessTime;
                                    }
                                }
                            }
                          
                        }
                    }
                    finally
                    {
                        if (bResult == false)
                        {
                            IMutableFileInfo mfe = this.destStorage as IMutableFileInfo;
                            if (mfe != null && mfe.Exists )
                            {
                                mfe.Delete();
                            }
                        }
                    }
                }
                return bResult;
            }
        }
        /// <summary>
        /// Download variant that prefers a local backup file and falls back to the device path when
        /// it is missing or empty.
        /// </summary>
        private class ReceiveBackupItem : ReceiveItem
        {
            private string backupFile;
            public ReceiveBackupItem(
                AFCFileService owner,
                string backupFile,
                string sourcePath,
                IFileConsumer destStorage,
                SyncCompletedHandler completed,
                object userState)
                : base(owner, sourcePath, destStorage, completed, userState)
            {
                this.backupFile = backupFile;
            }
            protected override Stream OpenReadSource()
            {
                // An empty backup path or a missing file falls back to reading the device path.
                if (string.IsNullOrEmpty(this.backupFile) == false)
                {
                    System.IO.FileInfo fi = new FileInfo(this.backupFile);
                    if(fi.Exists)
                    {
                        return fi.OpenRead();
                    }
                }
                return base.OpenReadSource();
            }
        }

        /// <summary>
        /// Uploads one provider's data to a device path, creating the parent directory first and
        /// carrying over the source's modification time.
        /// </summary>
        private class SendItem : TransferTask
        {
            protected IFileProvider source;
            private string destPath;

            public SendItem(
                AFCFileService owner, 
                string destPath,
                IFileProvider source,
                SyncCompletedHandler completed,
                object userState)
                : base(owner, completed, userState)
            {
                this.source = source;
                this.destPath = destPath;
            }
            /// <summary>
            /// Starts the service if needed and returns false without copying when it still fails
            /// to start.
            /// </summary>
            protected override bool OnWork(object workUserState)
            {
                bool bResult = false;
                if (this.FileService.Started == false)
                {
                    this.FileService.Start();
                }
                if (this.FileService.Started)
                {
                    bool destCreated = false;
                    try
                    {
                        // The provider is opened before the device file is created, so a source
                        // that cannot be opened leaves nothing on the device.
                        using (Stream fromStream = this.source.OpenRead(FileOptions.SequentialScan))
                        {
                            string directoryName = UnixPath.GetDirectoryName(destPath).Replace(@"\", "//");
                            if (string.IsNullOrEmpty(directoryName) == false)
                            {
                                // The result is ignored, so a parent that already exists does not
                                // stop the upload.
                                this.FileService.CreateDirectory(directoryName);
                            }
                            using (IOSFileStream toStream = this.FileService.Create(destPath))
                            {
                                // Set only after Create returns, so the cleanup below never
                                // deletes a file this task did not create.
                                destCreated = true;
                                int bufferSize = 1024 * 1024;
                                // The provider must also implement IFileSystemInfoLength, or this
                                // cast throws.
                                long fileLength = ((IFileSystemInfoLength)source).Length;
                                if (fileLength > 0)
                                {
                                    // The buffer stays between 1 MiB and 2 MiB and is aimed at
                                    // about a twentieth of the file in 4 KiB steps. For 30 MiB:
                                    // 31457280 / 20 = 1572864, already a multiple of 4096, below 2
                                    // MiB and above 1 MiB, so 1.5 MiB is used. For 10 MiB the
                                    // twentieth is 512 KiB, so 1 MiB is used; for 100 MiB it is
                                    // capped at 2 MiB.
                                    bufferSize = Math.Max(bufferSize, Math.Min(2 * 1024 * 1024, (int)((fileLength / 20) / 4096) * 4096));
                                }
                                AsyncTask t1 = StreamHelper.CopyToAsync(fromStream, toStream, bufferSize);

                                bResult = base.ExecuteTask(t1, 1);
                                if (bResult)
                                {
                                    IFileInfo fromFile = this.source as IFileInfo;
                                    if (fromFile != null)
                                    {
                                        // Only providers that are also IFileInfo give a time; the
                                        // device file is stamped while the upload stream is still
                                        // open.
                                        this.FileService.SetFileModifyTime(destPath, fromFile.LastWriteTime);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // On failure, including an exception, a device file created by this task
                        // is deleted so that no partial upload remains.
                        if (bResult == false && destCreated)
                        {
                            this.DeleteDeviceFile(destPath);
                        }
                    }
                }
                return bResult;
            }
            /// <summary>
            /// The delete result is ignored; the task already reports failure.
            /// </summary>
            private void DeleteDeviceFile(string fileName)
            {
                this.FileService.DeleteFile(fileName);
            }
            public IPathService PathUtils
            {
                get
                {
                    return UnixPathUtilsBase.Instance;
                }
            }
        }


        /// <summary>
        /// Copies sourcePath to destPath on the device, and deletes the source
        /// afterwards unless copy is set.
        /// </summary>
        private class CopyItem : SendItem
        {
            /// <summary>
            /// The base gets a null provider, since this class overrides OnWork and reads from the
            /// device path instead.
            /// </summary>
            private string sourcePath;
            private bool copy;
            private string destPath;
            public CopyItem(AFCFileService owner, string destPath,string sourcePath, bool copy, SyncCompletedHandler completed, object userState)
                : base(owner,destPath, null, completed, userState)
            {
                this.sourcePath = sourcePath;
                this.copy = copy;
                this.destPath = destPath;
            }
            /// <summary>
            /// Copies device to device with a 1 MiB buffer; an exception from open or copy leaves
            /// the method, so the source is not deleted then. When moving, the result is true only
            /// if the delete also succeeds.
            /// </summary>
            protected override bool OnWork(object workUserState)
            {
                bool rt = false;

                // The source stays open for the whole copy into the destination.
                using (Stream s = this.FileService.OpenRead(sourcePath))
                using (IOSFileStream d = this.FileService.Create(this.destPath))
                {
                    s.CopyTo(d, 1024 * 1024);
                    rt = true;
                }
                // Deletion comes after both streams are disposed, so the source is still open
                // during the copy and is removed only once the destination is complete.
                if (this.copy == false)
                {
                    rt &= this.FileService.DeleteFile(this.sourcePath);
                }
                return rt;
            }
        }

        public enum AFCTYPE
        {
            AFC = 0,
            AFC2 = 1,
        }
    }
}
