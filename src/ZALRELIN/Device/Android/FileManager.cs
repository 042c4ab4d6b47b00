/*
 * Carries out file and folder operations for an Android device, branching on every call between a
 * local connection, where device paths are handled as local disk paths with System.IO, and a
 * remote one, where requests go over the device session through FileOperator or IQ packets.
 * Transfers are wrapped as transfer items and queued on the send scheduler, and the caller follows
 * them through the returned task. The synchronous members block on WaitDone and turn the outcome
 * into a bool, a null or -1. Folder listings collect reply nodes through OnLoadFiles into a list
 * shared via LoadFilesState. Remote folder create and delete retry through ADBFileHelper when the
 * session call fails and the connection supports ADB.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.BackupRestore;
using ZALRELIN.Device.Android.AppLinks;
using ZALRELIN.Device.Android.AppData;

using DORLAVIO.Zip;

namespace ZALRELIN.Device.Android
{
    class FileManager : IFileManager, IMobileResManager, IUpdateDirectoryUserID, IAndroidFileManager
    {
        

        /// <summary>
        /// Its Connection decides the local or remote branch; its Session and SessionMgr carry the
        /// remote requests.
        /// </summary>
        protected AndroidDevice device;

        /// <summary>
        /// Static, so every FileManager returns this same instance from Path.
        /// </summary>
        static DevicePath devicePath = new DevicePath();

        /// <summary>
        /// Built with a limit of 5; every queued transfer in this class, uploads and downloads
        /// alike, runs through this scheduler.
        /// </summary>
        readonly IAsyncTaskScheduler sendChannel; 
        readonly IAsyncTaskScheduler receiveChannel;

        internal FileManager(AndroidDevice device)
        {
            this.device = device;
            this.sendChannel = new AsyncTaskParallelScheduler(5);
            this.receiveChannel = new AsyncTaskParallelScheduler(5);
        }

        #region ZALRELIN.Device.IFileManager 成员
        /// <summary>
        /// Returns as soon as the item is queued; completion is reported through completed and the
        /// returned task.
        /// </summary>
        public IAsyncTask PutFile(string deviceFile, IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            SendTransferItem file = new SendTransferItem(this.device, source, deviceFile, completed, userState);
            sendChannel.Start(file);
            return file;
        }

        /// <summary>
        /// The receive item is queued on sendChannel too, so downloads share the same 5-slot
        /// scheduler as uploads.
        /// </summary>
        public IAsyncTask GetFile(string deviceFile, IFileConsumer destStorage, SyncCompletedHandler completed, object userState)
        {
            ReceiveTransferItem file = new ReceiveTransferItem(this.device, deviceFile, destStorage, completed, userState);
            sendChannel.Start(file);
            return file;
        }

        /// <summary>
        /// Passes null as the device file, so the transfer item works from the attachment alone.
        /// </summary>
        public AsyncTask SendRENVATECAttachment(IFileProvider source, Attachment attachment, SyncCompletedHandler completed, object userState)
        {
            SendRENVATECTransferItem item = new SendRENVATECTransferItem(device, source, null, attachment, completed, userState);
            sendChannel.Start(item);
            return item;
        }

        /// <summary>
        /// Builds the same item as SendRENVATECAttachment but does not queue it. The caller decides when
        /// and where it runs.
        /// </summary>
        public AsyncTask GetSendRENVATECAttachment(IFileProvider source, Attachment attachment, SyncCompletedHandler completed, object userState)
        {
            SendRENVATECTransferItem item = new SendRENVATECTransferItem(device, source, null, attachment, completed, userState);
            return item;
        }


        /// <summary>
        /// Same scanner task as MediaFileScanTask; only the ExpectTaskState differs (Synchronous
        /// here, Asynchronous there).
        /// </summary>
        public IAsyncTask MediaFileScan(string deviceFile, SyncCompletedHandler completed, object userState)
        {
            return MediaOperator.GetMediaScannerTask(ExpectTaskState.Synchronous, device, deviceFile, completed, userState);
        }

        public IAsyncTask MediaFileScanTask(string deviceFile, SyncCompletedHandler completed, object userState)
        {
            return MediaOperator.GetMediaScannerTask(ExpectTaskState.Asynchronous, device, deviceFile, completed, userState);
        }

        public IAsyncTask PutMediaFile(string deviceFile, IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            SendMediaTransferItem file = new SendMediaTransferItem(this.device, source, deviceFile, completed, userState);
            sendChannel.Start(file);
            return file;
        }

        public IAsyncTask PutAppFile(string deviceFile, IFileProvider source, AppInstallLocation instalLocation, SyncCompletedHandler completed, object userState)
        {
            SendAppTransferItem file = new SendAppTransferItem(this.device, source, deviceFile, instalLocation, completed, userState);
            sendChannel.Start(file);
            return file;
        }

        public IAsyncTask PutFileAddList(string deviceFile, IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            SendFileAddListTransferItem files = new SendFileAddListTransferItem(device, source, deviceFile, completed, userState);
            sendChannel.Start(files);
            return files;
        }

        public IAsyncTask PutAppDataFiles(string devicePath, IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            SendAppDataItem items = new SendAppDataItem(device, source, devicePath, completed, userState);
            sendChannel.Start(items);
            return items;
        }

        /// <summary>
        /// Local Write creates any missing parent folder and opens with FileMode.Create, which
        /// truncates an existing file, with no sharing. Read uses FileMode.Open and so throws if
        /// the file is missing. Any other mode opens or creates read/write while letting others
        /// read. Remote connections get an AndroidFileStream with the default timeout.
        /// </summary>
        public Stream Open(string deviceFile, FileStreamAccess mode, FileOptions options)
        {
            Stream stream;
            if (device.Connection.IsLocalConnection)
            {
                switch (mode)
                { 
                    case FileStreamAccess.Write:
                        FileInfo fileInfo = new FileInfo(deviceFile);
                        if (!fileInfo.Directory.Exists)
                            fileInfo.Directory.Create();
                        stream = new FileStream(deviceFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, options);
                        break;
                    case FileStreamAccess.Read:
                        stream = new FileStream(deviceFile, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, options);
                        break;
                    default:
                        fileInfo = new FileInfo(deviceFile);
                        if (!fileInfo.Directory.Exists)
                            fileInfo.Directory.Create();
                        stream = new FileStream(deviceFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, 4096, options);
                        break;
                }
            }
            else
            {
                stream = AndroidFileStream.Create(this.device.SessionMgr, deviceFile, mode, options, timeout: AndroidDevice.DefaultTimeout, completed: null, userState: null);
            }
            return stream;
        }
        /// <summary>
        /// Unlike the overload above, this one always goes through AndroidFileStream, even on a
        /// local connection, and forwards isUriMode.
        /// </summary>
        public Stream Open(string deviceFile, FileStreamAccess mode, FileOptions options, bool isUriMode=false)
        {
            Stream stream = AndroidFileStream.Create(this.device.SessionMgr, deviceFile, mode, options, isUriMode, 0L, AndroidDevice.DefaultTimeout, null, null);
            return stream;
        }


        public MediaType CheckMediaType(string fileName)
        {
            return MediaTypeHelper.MediaTypeByFileName(fileName);
        }

        public IAsyncTask GetThumbnail(int mediaId, System.Drawing.Size resolution, string path, IFileConsumer storage, MediaType mediaType, SyncCompletedHandler completed, object userState)
        {
            // Queued on the send scheduler; the thumbnail data is written to storage as the item
            // runs.
            ReceiveThumbnailItem stream = new ReceiveThumbnailItem(device, 0, path, storage, mediaType, resolution, completed, userState);
            sendChannel.Start(stream);
            return stream;
        }
        public IAsyncTask GetThumbnail(IFileConsumer storage, string path, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            // The media type is inferred from the path's file name before delegating.
            MediaType type = CheckMediaType(path);
            return GetThumbnail(mediaId: 0, resolution: resolution, path: path, storage: storage, mediaType: type, completed: completed, userState: userState);
        }

        /// <summary>
        /// Requests results in pages of 50; OnLoadSearchFiles is the per-reply handler that turns
        /// each reply into a list of paths.
        /// </summary>
        public IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState)
        {
            return FileOperator.RequestSearch(this.device.Session, 50, path, key, OnLoadSearchFiles, pageCompleted, callback, userState);
        }

        /// <summary>
        /// Locally File.Delete returns without error for a missing file, so the result is true
        /// whenever no exception is thrown. Remotely the result is whatever WaitDone reports within
        /// the default timeout.
        /// </summary>
        public bool Delete(string path)
        {
            bool result = false;
            if (device.Connection.IsLocalConnection)
            {
                File.Delete(path);
                result = true;
            }
            else
            {
                IAsyncTask task = FileOperator.DeleteFile(this.device, path, null);
                result = task.WaitDone(AndroidDevice.DefaultTimeout);
            }
            return result;
        }

        /// <summary>
        /// Local failures are caught and logged and give false. The remote wait is a third of the
        /// default timeout.
        /// </summary>
        public bool Rename(string existingFileName, string fileName)
        {
            bool result = false;

            if (device.Connection.IsLocalConnection)
            {
                try
                {
                    File.Move(existingFileName, fileName);
                    result = true;
                }
                catch (Exception ex)
                {
                    Loger.Error(ex.Message);
                }
            }
            else
            {
                IAsyncTask task = FileOperator.RenameFile(this.device, existingFileName, fileName, null);
                result = task.WaitDone(AndroidDevice.DefaultTimeout / 3);
            }
            return result;
        }


        /// <summary>
        /// Local moves run DoMoveFile synchronously inside an AsyncTask, so the task has finished
        /// when it is returned. Remote moves send one set packet whose action is copy or move
        /// depending on the flag.
        /// </summary>
        public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState)
        {
            if (device.Connection.IsLocalConnection)
            {
                var task = AsyncTask.NewTask(string.Empty,
                    new ZALRELIN.Device.AsyncTaskFunc<string, string, bool>(DoMoveFile),
                    srcFileName, destFileName, copy, completed, userState);
                task.Start(ExpectTaskState.Synchronous);
                return task;
            }
            else
            {
                CopyFileQuery query = new CopyFileQuery(copy ? FileAction.copy : FileAction.move, srcFileName, destFileName);
                IQPacket pkt = new IQPacket(IQPacketType.set, query);
                return device.Session.SendIQPacket(pkt, completed, userState);
            }
        }

        /// <summary>
        /// Copy overwrites an existing destination, while File.Move throws if the destination
        /// exists. It returns true whenever no exception is thrown.
        /// </summary>
        bool DoMoveFile(AsyncTask task, string srcFileName, string destFileName, bool copy)
        {
            if (copy)
            {
                File.Copy(srcFileName, destFileName, true);
            }
            else
            {
                File.Move(srcFileName, destFileName);
            }
            return true;
        }

        public bool Exists(string path)
        {
            // Costs one GetFileInfo lookup and is true for files and folders alike.
            IDeviceFileInfo info = GetFileInfo(path);
            return info != null;
        }

        /// <summary>
        /// Gives an empty string for an empty path, for a reply that is not a success, and when the
        /// wait ends before a reply arrives. The remote branch sets md5 from inside the response
        /// handler and reads it after WaitDone; a reply arriving after the method has returned no
        /// longer changes the result.
        /// </summary>
        public string GetFileHash(string path, System.Security.Authentication.HashAlgorithmType algorithmType)
        {
            string md5 = string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                if (device.Connection.IsLocalConnection)
                {
                    md5 = HashHelper.ComputeFileMD5(path, false);
                }
                else
                {
                    IQResponseEventHandler response =
                        delegate(object sender, IQResponseEventArgs e)
                        {
                            if (e.State == IQResponseType.response)
                            {
                                FileMd5Response r = e.GetResponse<FileMd5Response>();
                                md5 = r.MD5;
                            }
                        };
                    IAsyncTask task = FileOperator.GetFileMd5(this.device.Session, path, response);

                    task.WaitDone(AndroidDevice.DefaultTimeout);
                }
            }
            return md5;
        }

        /// <summary>
        /// Locally it tries a file first, then a folder with the same path. Remotely it waits
        /// without an explicit timeout and needs a reply item marked isexists. Every other case
        /// returns null.
        /// </summary>
        public IDeviceFileInfo GetFileInfo(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (device.Connection.IsLocalConnection)
                {
                    FileInfo fileInfo = new FileInfo(path);
                    if (fileInfo.Exists)
                    {
                        return new AndroidFileInfo(fileInfo);
                    }
                    else
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(path);
                        if (dirInfo.Exists)
                            return new AndroidFileInfo(dirInfo);
                    }
                }
                else
                {
                    var task = FileOperator.GetFileInfo(this.device.Session, path, null);
                    if (task.WaitDone())
                    {
                        FilePropResponse r = task.Response.GetResponse<FilePropResponse>();
                        if (r.item != null && r.item.isexists)
                        {
                            return new AndroidFileInfo(r.item);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// -1 means not found; a found folder returns its Length, which is 0 for local folders.
        /// </summary>
        public long FileSize(string path)
        {
            IDeviceFileInfo fileInfo = GetFileInfo(path);
            if (fileInfo != null)
                return fileInfo.Length;
            return -1L;
        }

        /// <summary>
        /// Locally Directory.CreateDirectory also creates missing parents and succeeds if the
        /// folder already exists. Remotely a failed session request is retried once through ADB
        /// using the device's PSN.
        /// </summary>
        public bool CreateDirectory(string path)
        {
            bool result;
            if (device.Connection.IsLocalConnection)
            {
                Directory.CreateDirectory(path);
                result = true;
            }
            else
            {
                IAsyncTask task = FileOperator.CreateDirectory(this.device.Session, path, null, null, null);
                result = task.WaitDone();
                if (!result && device.Connection.IsSupportADB)
                {
                    task = ADBFileHelper.CreateDirectory(device.Connection.DeviceInfo.PSN, path, completed: null, userState: null);
                    result = task.WaitDone();
                }
            }
            return result;
        }

        /// <summary>
        /// This asynchronous overload goes straight to the session: it has no local branch and no
        /// ADB retry.
        /// </summary>
        public IIQAsyncResult CreateDirectory(string path, IQResponseEventHandler response, SyncCompletedHandler completed, object userState)
        {
            return FileOperator.CreateDirectory(this.device.Session, path, response, completed, userState);
        }

        public bool UpdateDirectoryUserId(int uid, string path)
        {
            // Always sent over the session, even on a local connection.
            IIQAsyncResult ctask = FileOperator.UpdateDirectoryUserID(device.Session, uid, path, null);
            return ctask.WaitDone();
        }

        public bool DeleteDirectory(string path)
        {
            // Defaults to a recursive delete.
            return DeleteDirectory(path, true);
        }

        public bool DeleteDirectory(string path, bool recursive)
        {
            bool result;
            if (device.Connection.IsLocalConnection)
            {
                // Directory.Delete throws here if the folder is missing, or is not empty and
                // recursive is false.
                Directory.Delete(path, recursive);
                result = true;
            }
            else
            {
                // A non-recursive delete is refused on the device when the folder has files or
                // subfolders.
                if (!recursive)
                {
                    // If this listing fails with a code other than 6 it yields an empty array and
                    // the delete goes ahead; code 6 throws out of this method.
                    IDeviceFileInfo[] files = GetFileAndDirectories(path);
                    if (files != null && files.Length > 0)
                        return false;
                }
                IAsyncTask task = FileOperator.DeleteFile(this.device.Session, path, null);
                result = task.WaitDone();
                if (!result && device.Connection.IsSupportADB)
                {
                    task = ADBFileHelper.DeleteDirectory(device.Connection.DeviceInfo.PSN, path, completed: null, userState: null);
                    result = task.WaitDone();
                }
            }
            return result;
        }
        #endregion

        #region ZALRELIN.Device.IFileManager 成员


        /// <summary>
        /// Locally lists only the top-level files of the folder. Remotely fetches pages of 50
        /// entries; a failed wait with error code 6 becomes a MobileIOException, and any other
        /// failure returns the entries collected so far, possibly none.
        /// </summary>
        public IDeviceFileInfo[] GetFiles(string path)
        {
            List<AndroidFileInfo> fileNodeList = new List<AndroidFileInfo>();
            if (device.Connection.IsLocalConnection)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                if (dirInfo.Exists)
                {
                    FileInfo[] files = dirInfo.GetFiles();
                    foreach (var info in files)
                    {
                        fileNodeList.Add(new AndroidFileInfo(info));
                    }
                }
            }
            else
            {
                LoadFilesState loadState = new LoadFilesState(path, fileNodeList);
                IIQAsyncResult ctask = FileOperator.GetFiles(this.device.Session, 50, path, FileSearchOption.file, false, OnLoadFiles, null, null, loadState);
                if (!ctask.WaitDone())
                {
                    if (loadState.e != null && loadState.e.ErrorCode == 6)
                        throw new MobileIOException(loadState.e.ErrorText, loadState.e.ErrorCode);
                }
            }
            return fileNodeList.ToArray();
        }

        /// <summary>
        /// Same pattern as GetFiles, with FileSearchOption.dir and the flag set to true.
        /// </summary>
        public IDeviceFileInfo[] GetDirectories(string path)
        {
            List<AndroidFileInfo> fileNodeList = new List<AndroidFileInfo>();
            if (device.Connection.IsLocalConnection)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                if (dirInfo.Exists)
                {
                    DirectoryInfo[] dirs = dirInfo.GetDirectories();
                    foreach (var info in dirs)
                    {
                        fileNodeList.Add(new AndroidFileInfo(info));
                    }
                }
            }
            else
            {
                LoadFilesState loadState = new LoadFilesState(path, fileNodeList);
                IIQAsyncResult ctask = FileOperator.GetFiles(this.device.Session, 50, path, FileSearchOption.dir, true, OnLoadFiles, null, null, loadState);
                if (!ctask.WaitDone())
                {
                    if (loadState.e != null && loadState.e.ErrorCode == 6)
                        throw new MobileIOException(loadState.e.ErrorText, loadState.e.ErrorCode);
                }
            }
            return fileNodeList.ToArray();
        }

        /// <summary>
        /// Locally folders are listed before files; remotely entries keep the order in which
        /// replies arrive.
        /// </summary>
        public IDeviceFileInfo[] GetFileAndDirectories(string path)
        {
            List<AndroidFileInfo> fileNodeList = new List<AndroidFileInfo>();
            if (device.Connection.IsLocalConnection)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                if (dirInfo.Exists)
                {
                    DirectoryInfo[] dirs = dirInfo.GetDirectories();
                    foreach (var info in dirs)
                    {
                        fileNodeList.Add(new AndroidFileInfo(info));
                    }

                    FileInfo[] files = dirInfo.GetFiles();
                    foreach (var info in files)
                    {
                        fileNodeList.Add(new AndroidFileInfo(info));
                    }
                }
            }
            else
            {
                LoadFilesState loadState = new LoadFilesState(path, fileNodeList);
                IIQAsyncResult ctask = FileOperator.GetFiles(this.device.Session, 50, path, FileSearchOption.all, true, OnLoadFiles, null, null, loadState);
                if (!ctask.WaitDone())
                {
                    if (loadState.e != null && loadState.e.ErrorCode == 6)
                        throw new MobileIOException(loadState.e.ErrorText, loadState.e.ErrorCode);
                }
            }
            return fileNodeList.ToArray();
        }

        /// <summary>
        /// Passed as userState to the listing request so OnLoadFiles can reach the caller's list
        /// and path; files is the caller's own list, not a copy.
        /// </summary>
        class LoadFilesState
        {
            public string path;
            public List<AndroidFileInfo> files;
            /// <summary>
            /// Overwritten by each reply, so after the wait it holds the last reply, whose
            /// ErrorCode the listing methods check.
            /// </summary>
            public IQResponseEventArgs e = null;

            public LoadFilesState(string path, List<AndroidFileInfo> files)
            {
                this.path = path;
                this.files = files;
            }
        }

        /// <summary>
        /// Runs once per reply and appends that reply's nodes. It records e even for failed replies
        /// so the caller can inspect the error. Each node's full path is built from loadState.path.
        /// </summary>
        void OnLoadFiles(object sender, IQResponseEventArgs e)
        {
            LoadFilesState loadState = (LoadFilesState)e.UserState;
            loadState.e = e;
            if (e.State == IQResponseType.response)
            {
                FileResponse resFile = e.GetResponse<FileResponse>();
                if (resFile.items != null)
                {
                    foreach (var node in resFile.items)
                    {
                        var afileInfo = new AndroidFileInfo(node, loadState.path);
                        loadState.files.Add(afileInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only each hit's path, packed into e.PageItems; replies without items leave
        /// PageItems as it was.
        /// </summary>
        void OnLoadSearchFiles(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                FileSearchResponse resFile = e.GetResponse<FileSearchResponse>();
                if (resFile.items != null)
                {
                    ArrayList pageItems = new ArrayList();
                    foreach (var node in resFile.items)
                    {
                        pageItems.Add(node.path);
                    }
                    e.PageItems = pageItems;
                }
            }
        }

        /// <summary>
        /// Gives device paths Unix rules: '/' as separator, joined with UnixPath.Combine.
        /// </summary>
        class DevicePath : IDevicePath
        {
            #region IDevicePath 成员

            public string Combine(string path1, string path2)
            {
                return UnixPath.Combine(path1, path2);
            }

            public char DirectorySeparatorChar
            {
                get { return '/'; }
            }

            #endregion
        }

        /// <summary>
        /// Only local files are changed; on a remote connection nothing is sent and false is
        /// returned.
        /// </summary>
        public bool SetFileModifyTime(string path, DateTime modifyTime)
        {
            bool done = false;
            if (device.Connection.IsLocalConnection)
            {
                File.SetLastWriteTime(path, modifyTime);
                done = true;
            }
            return done;
        }

        public bool IsDirectory(string path)
        {
            // A missing path counts as not a folder.
            IDeviceFileInfo info = GetFileInfo(path);
            if (info != null)
                return info.IsFolder;
            return false;
        }

        /// <summary>
        /// True only when the path is non-empty, the device runs Android 4.4 or later, storage
        /// exists, and an external card is present with space available and a non-empty root path.
        /// The final test uses Contains, so the root may appear anywhere in the path, not only at
        /// its start.
        /// </summary>
        public bool IsExternalCardPath(string path)
        {
            IStorageSpaceInfo storage = device.StorageInfos.ExternalCard;
            return !string.IsNullOrEmpty(path) 
                && device.DeviceInfo.OSVersionCode.CompareTo(new Version(4, 4)) >= 0
                && device.IsStorageExists
                && storage != null
                && storage.Available > 0
                && !string.IsNullOrEmpty(storage.RootPath)
                && path.Contains(storage.RootPath);
        }
        #endregion


        public IDevicePath Path
        {
            // Returns the shared static DevicePath.
            get { return devicePath; }
        }

        public AndroidDevice Device
        {
            get { return this.device; }
        }
    }
}
