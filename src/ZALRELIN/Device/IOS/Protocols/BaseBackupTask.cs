using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The host side of one backup-service operation (backup, restore, password change, erase):
    /// it starts the service, exchanges versions, sends the operation's request, then serves the
    /// device's file requests on the backup folder until the device reports the operation's
    /// result. Paths in the device's requests start with the device's identifier, the name of
    /// the backup folder; they are resolved inside Source.
    /// </summary>
    public abstract class BaseBackupTask : AsyncTask
    {
        private const int ReceiveBlockSize = 0x100000;

        /// <summary>
        /// Error codes the device knows for host file errors.
        /// </summary>
        private const int DeviceErrorNoSuchFile = -6;
        private const int DeviceErrorFileExists = -7;
        private const int DeviceErrorIO = -11;
        private const int DeviceErrorNoSpace = -15;
        private const int DeviceErrorUnknown = -1;

        protected AMDevice device;
        protected IMutableDirectoryInfo source;

        private static readonly Dictionary<string, string> domainRoots = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "HomeDomain", "/var/mobile" },
            { "MediaDomain", "/var/mobile" },
            { "CameraRollDomain", "/var/mobile" },
            { "TonesDomain", "/var/mobile" },
            { "KeyboardDomain", "/var/mobile" },
            { "HomeKitDomain", "/var/mobile" },
            { "HealthDomain", "/var/mobile/Library" },
            { "BooksDomain", "/var/mobile/Media/Books" },
            { "RootDomain", "/var/root" },
            { "KeychainDomain", "/var/Keychains" },
            { "WirelessDomain", "/var/wireless" },
            { "SystemPreferencesDomain", "/var/preferences" },
            { "ManagedPreferencesDomain", "/var/Managed Preferences" },
            { "MobileDeviceDomain", "/var/MobileDevice" },
            { "DatabaseDomain", "/var/db" },
            { "InstallDomain", "/var/installd" },
            { "NetworkDomain", "/var/networkd" },
            { "ProtectedDomain", "/var/protected" },
        };

        private static readonly KeyValuePair<string, string>[] domainPrefixRoots = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("AppDomainGroup-", "/var/mobile/Containers/Shared/AppGroup/"),
            new KeyValuePair<string, string>("AppDomainPlugin-", "/var/mobile/Containers/Data/PluginKitPlugin/"),
            new KeyValuePair<string, string>("AppDomain-", "/var/mobile/Containers/Data/Application/"),
            new KeyValuePair<string, string>("SysSharedContainerDomain-", "/var/containers/Shared/SystemGroup/"),
            new KeyValuePair<string, string>("SysContainerDomain-", "/var/containers/Data/System/"),
        };

        protected BaseBackupTask(AMDevice device, IMutableDirectoryInfo source, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.source = source;
        }

        /// <summary>
        /// The device path of a backup entry: the domain's root folder on the device followed by
        /// the entry's relative path ("HomeDomain", "Library/SMS/sms.db" gives
        /// "/var/mobile/Library/SMS/sms.db"). App containers are named by their bundle id.
        /// </summary>
        public static string GetDomainFullPath(string domain, string path)
        {
            string root = null;
            if (!string.IsNullOrEmpty(domain))
            {
                if (!domainRoots.TryGetValue(domain, out root))
                {
                    foreach (KeyValuePair<string, string> prefix in domainPrefixRoots)
                    {
                        if (domain.StartsWith(prefix.Key, StringComparison.Ordinal))
                        {
                            root = prefix.Value + domain.Substring(prefix.Key.Length);
                            break;
                        }
                    }
                }
            }
            if (root == null)
            {
                root = "/var/mobile";
            }
            if (string.IsNullOrEmpty(path))
            {
                return root;
            }
            return root.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        /// <summary>
        /// The backup folder (named after the device it belongs to).
        /// </summary>
        public IMutableDirectoryInfo Source
        {
            get { return this.source; }
        }

        /// <summary>
        /// The device the operation runs on.
        /// </summary>
        protected virtual string TargetIdentifier
        {
            get { return this.device.UDID; }
        }

        /// <summary>
        /// The device whose backup the folder holds.
        /// </summary>
        protected virtual string SourceIdentifier
        {
            get { return this.device.UDID; }
        }

        /// <summary>
        /// Sends the operation's request once the service is ready.
        /// </summary>
        protected abstract bool SendRequest(BackupService service);

        protected override bool OnWork(object workUserState)
        {
            if (!this.device.IsArrived)
            {
                this.ErrorCode = (int)BackupErrorCode.DisConnection;
                this.ErrorText = "DisConnection";
                return false;
            }
            if (this.device.Info.ProductVersion.Major < 5)
            {
                this.OnStepChanged("iOSVersionIsLow", BackupErrorCode.iOSVersionIsLow, TaskCompletedStatus.Failed);
                this.ErrorCode = (int)BackupErrorCode.iOSVersionIsLow;
                this.ErrorText = "iOSVersionIsLow";
                return false;
            }
            using (BackupService backupService = new BackupService(this.device))
            {
                if (!backupService.Start())
                {
                    this.ErrorCode = (int)BackupErrorCode.DisConnection;
                    this.ErrorText = "Could not start " + BackupService.ServiceName;
                    return false;
                }
                int helloError;
                if (!backupService.VersionExchange(out helloError))
                {
                    this.ErrorCode = helloError != 0 ? helloError : (int)BackupErrorCode.Unknown;
                    this.ErrorText = "Backup service version exchange failed";
                    return false;
                }
                if (!this.SendRequest(backupService))
                {
                    this.ErrorText = "Could not send the request";
                    return false;
                }
                bool ok = this.RunMessageLoop(backupService);
                if (backupService.Started)
                {
                    backupService.SendDisconnect();
                }
                return ok;
            }
        }

        /// <summary>
        /// Serves the device until it reports the result (DLMessageProcessMessage) or leaves.
        /// </summary>
        private bool RunMessageLoop(BackupService backupService)
        {
            while (true)
            {
                if (this.IsCancelled)
                {
                    return false;
                }
                NSArray message;
                string name;
                if (!backupService.ReceiveMessage(out message, out name))
                {
                    this.ErrorCode = (int)BackupErrorCode.DisConnection;
                    this.ErrorText = "The device closed the backup connection";
                    return false;
                }
                this.ReportProgress(message, name);
                switch (name)
                {
                    case "DLMessageDownloadFiles":
                        if (!this.SendFiles(backupService, message))
                        {
                            return false;
                        }
                        break;
                    case "DLMessageUploadFiles":
                        if (!this.ReceiveFiles(backupService))
                        {
                            return false;
                        }
                        break;
                    case "DLMessageGetFreeDiskSpace":
                        backupService.SendStatusResponse(0, null, this.GetFreeSpace());
                        break;
                    case "DLContentsOfDirectory":
                        backupService.SendStatusResponse(0, null, this.ListDirectory(message.Count > 1 ? message[1] as string : null));
                        break;
                    case "DLMessageCreateDirectory":
                        this.AnswerFileOperation(backupService, () => this.GetDirectory(message[1] as string).Create());
                        break;
                    case "DLMessageMoveFiles":
                    case "DLMessageMoveItems":
                        this.AnswerFileOperation(backupService, () => this.MoveItems(message[1] as NSDictionary));
                        break;
                    case "DLMessageRemoveFiles":
                    case "DLMessageRemoveItems":
                        this.AnswerFileOperation(backupService, () => this.RemoveItems(message[1] as NSArray));
                        break;
                    case "DLMessageCopyItem":
                        this.AnswerFileOperation(backupService, () => this.CopyItem(message[1] as string, message[2] as string));
                        break;
                    case "DLMessageProcessMessage":
                        return this.OnResult(message.Count > 1 ? message[1] as NSDictionary : null);
                    case "DLMessageDisconnect":
                        this.ErrorText = "The device ended the backup session";
                        return false;
                    default:
                        Loger.WriteLine(string.Format("mobilebackup2: unknown message {0}", name), LogLevel.Error);
                        backupService.SendStatusResponse(DeviceErrorUnknown, "Operation not supported", null);
                        break;
                }
            }
        }

        /// <summary>
        /// The overall progress (0-100) the device gives with its file messages.
        /// </summary>
        private void ReportProgress(NSArray message, string name)
        {
            int index;
            switch (name)
            {
                case "DLMessageUploadFiles":
                    index = 2;
                    break;
                case "DLMessageDownloadFiles":
                case "DLMessageMoveFiles":
                case "DLMessageMoveItems":
                case "DLMessageRemoveFiles":
                case "DLMessageRemoveItems":
                    index = 3;
                    break;
                default:
                    return;
            }
            if (message.Count > index && (message[index] is double || message[index] is float || message[index] is long || message[index] is int))
            {
                double progress = Convert.ToDouble(message[index]);
                if (progress > 0 && progress <= 100 && (int)progress > this.LastPercent)
                {
                    this.OnProgress((int)progress);
                }
            }
        }

        /// <summary>
        /// The device's final answer: ErrorCode 0 is success; otherwise the code and description
        /// become the task's error.
        /// </summary>
        protected virtual bool OnResult(NSDictionary result)
        {
            if (result == null)
            {
                this.ErrorCode = (int)BackupErrorCode.Unknown;
                return false;
            }
            int resultCode = result.TryGetValue("ErrorCode", 0);
            if (resultCode == 0)
            {
                return true;
            }
            this.ErrorCode = resultCode;
            this.ErrorText = result.TryGetString("ErrorDescription", string.Empty);
            Loger.WriteLine(string.Format("mobilebackup2: operation failed, {0} {1}", resultCode, this.ErrorText), LogLevel.Error);
            if (Enum.IsDefined(typeof(BackupErrorCode), resultCode))
            {
                BackupErrorCode code = (BackupErrorCode)resultCode;
                this.OnStepChanged(code.ToString(), code, TaskCompletedStatus.Failed);
            }
            return false;
        }

        #region paths

        /// <summary>
        /// The path inside Source of a path the device names; its first part, the device's
        /// identifier, is the backup folder itself.
        /// </summary>
        protected string GetRelativePath(string devicePath)
        {
            string rel = (devicePath ?? string.Empty).Replace('\\', '/').TrimStart('/');
            int slash = rel.IndexOf('/');
            string first = slash < 0 ? rel : rel.Substring(0, slash);
            if (string.Equals(first, this.TargetIdentifier, StringComparison.OrdinalIgnoreCase)
                || string.Equals(first, this.SourceIdentifier, StringComparison.OrdinalIgnoreCase))
            {
                rel = slash < 0 ? string.Empty : rel.Substring(slash + 1);
            }
            return rel.Replace('/', this.source.PathUtils.DirectorySeparatorChar);
        }

        protected IMutableFileInfo GetFile(string devicePath)
        {
            return this.source.GetFile(this.GetRelativePath(devicePath));
        }

        protected IMutableDirectoryInfo GetDirectory(string devicePath)
        {
            string rel = this.GetRelativePath(devicePath);
            return string.IsNullOrEmpty(rel) ? this.source : this.source.GetDirectory(rel);
        }

        #endregion

        #region file requests

        /// <summary>
        /// Sends the files the device asks for; missing ones are answered with an error each,
        /// collected in the final status.
        /// </summary>
        private bool SendFiles(BackupService backupService, NSArray message)
        {
            NSArray files = message.Count > 1 ? message[1] as NSArray : null;
            NSDictionary errors = null;
            if (files != null)
            {
                foreach (object item in files)
                {
                    string path = item as string;
                    if (path == null)
                    {
                        continue;
                    }
                    if (this.IsCancelled || !this.SendFile(backupService, path, ref errors))
                    {
                        return false;
                    }
                }
            }
            if (!backupService.SendUInt32(0))
            {
                return false;
            }
            if (errors == null)
            {
                return backupService.SendStatusResponse(0, null, new NSDictionary());
            }
            return backupService.SendStatusResponse(-13, "Multi status", errors);
        }

        private bool SendFile(BackupService backupService, string path, ref NSDictionary errors)
        {
            byte[] pathBytes = System.Text.Encoding.UTF8.GetBytes(path);
            if (!backupService.SendUInt32((uint)pathBytes.Length) || !backupService.SendRaw(pathBytes, 0, pathBytes.Length))
            {
                return false;
            }
            IMutableFileInfo file = this.GetFile(path);
            Stream input = null;
            try
            {
                if (file.Exists)
                {
                    input = file.OpenRead(FileOptions.SequentialScan);
                }
            }
            catch (IOException ex)
            {
                Loger.WriteLine("mobilebackup2: could not open " + file.FullName, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                Loger.WriteLine("mobilebackup2: could not open " + file.FullName, ex);
            }
            if (input == null)
            {
                int code = DeviceErrorNoSuchFile;
                string text = "No such file or directory";
                if (errors == null)
                {
                    errors = new NSDictionary();
                }
                NSDictionary fileError = new NSDictionary();
                fileError["DLFileErrorString"] = text;
                fileError["DLFileErrorCode"] = (long)code;
                errors[path] = fileError;
                return this.SendBlock(backupService, BackupService.CODE_ERROR_LOCAL, System.Text.Encoding.UTF8.GetBytes(text), 0, text.Length);
            }
            using (input)
            {
                byte[] buffer = new byte[IOSBufferConfig.DefaultWriteBufferSize];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (this.IsCancelled || !this.SendBlock(backupService, BackupService.CODE_FILE_DATA, buffer, 0, read))
                    {
                        return false;
                    }
                }
            }
            return this.SendBlock(backupService, BackupService.CODE_SUCCESS, null, 0, 0);
        }

        private bool SendBlock(BackupService backupService, byte code, byte[] data, int offset, int count)
        {
            return backupService.SendUInt32((uint)(count + 1))
                && backupService.SendRaw(new byte[] { code }, 0, 1)
                && (count == 0 || backupService.SendRaw(data, offset, count));
        }

        /// <summary>
        /// Receives the files the device sends until it sends an empty name.
        /// </summary>
        private bool ReceiveFiles(BackupService backupService)
        {
            byte[] buffer = new byte[ReceiveBlockSize];
            while (true)
            {
                string dname;
                if (!this.ReceiveName(backupService, out dname))
                {
                    return false;
                }
                if (dname == null)
                {
                    break;
                }
                string fname;
                if (!this.ReceiveName(backupService, out fname) || fname == null)
                {
                    return false;
                }
                uint length;
                byte[] code = new byte[1];
                if (!backupService.ReceiveUInt32(out length) || !backupService.ReceiveRaw(code, 0, 1))
                {
                    return false;
                }
                object state;
                Stream output = this.BeginReceiveFile(dname, fname, out state);
                long total = 0;
                bool ok = true;
                try
                {
                    while (code[0] == BackupService.CODE_FILE_DATA)
                    {
                        long remaining = (long)length - 1;
                        while (remaining > 0)
                        {
                            int chunk = (int)Math.Min(remaining, buffer.Length);
                            if (!backupService.ReceiveRaw(buffer, 0, chunk))
                            {
                                return false;
                            }
                            if (output != null)
                            {
                                output.Write(buffer, 0, chunk);
                            }
                            total += chunk;
                            remaining -= chunk;
                        }
                        if (!backupService.ReceiveUInt32(out length) || !backupService.ReceiveRaw(code, 0, 1))
                        {
                            return false;
                        }
                    }
                    if (code[0] != BackupService.CODE_SUCCESS)
                    {
                        ok = false;
                        int count = (int)length - 1;
                        if (count > 0)
                        {
                            byte[] text = new byte[count];
                            if (!backupService.ReceiveRaw(text, 0, count))
                            {
                                return false;
                            }
                            Loger.WriteLine(string.Format("mobilebackup2: the device could not send {0}: {1}", fname, System.Text.Encoding.UTF8.GetString(text)), LogLevel.Error);
                        }
                    }
                }
                finally
                {
                    if (output != null)
                    {
                        output.Dispose();
                    }
                }
                this.EndReceiveFile(state, ok, total);
                if (this.IsCancelled)
                {
                    return false;
                }
            }
            return backupService.SendStatusResponse(0, null, new NSDictionary());
        }

        /// <summary>
        /// Reads a length-prefixed name; null (and true) for the empty name that ends a list.
        /// </summary>
        private bool ReceiveName(BackupService backupService, out string name)
        {
            name = null;
            uint length;
            if (!backupService.ReceiveUInt32(out length))
            {
                return false;
            }
            if (length == 0)
            {
                return true;
            }
            if (length > 0x10000)
            {
                return false;
            }
            byte[] data = new byte[length];
            if (!backupService.ReceiveRaw(data, 0, (int)length))
            {
                return false;
            }
            name = System.Text.Encoding.UTF8.GetString(data);
            return true;
        }

        /// <summary>
        /// Where a file the device sends (dname inside the backup, fname its device path) is
        /// written; null reads it over without keeping it. state is handed to EndReceiveFile.
        /// </summary>
        protected virtual Stream BeginReceiveFile(string dname, string fname, out object state)
        {
            IMutableFileInfo file = this.GetFile(dname);
            state = file;
            return file.Create(FileOptions.SequentialScan);
        }

        /// <summary>
        /// The file has been received (ok false when the device reported an error for it).
        /// </summary>
        protected virtual void EndReceiveFile(object state, bool ok, long length)
        {
            IMutableFileInfo file = state as IMutableFileInfo;
            if (!ok && file != null && file.Exists)
            {
                file.Delete();
            }
        }

        private object GetFreeSpace()
        {
            string path = this.source.IsHosted ? this.source.FullName : Path.GetTempPath();
            try
            {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
                return drive.AvailableFreeSpace;
            }
            catch (ArgumentException)
            {
                return 0L;
            }
            catch (IOException)
            {
                return 0L;
            }
        }

        private NSDictionary ListDirectory(string devicePath)
        {
            NSDictionary list = new NSDictionary();
            IMutableDirectoryInfo dir = this.GetDirectory(devicePath);
            if (!dir.Exists)
            {
                return list;
            }
            foreach (IFileSystemInfo item in dir.GetContents(SearchContentOptions.All))
            {
                NSDictionary entry = new NSDictionary();
                bool isDirectory = item.FileType == FileSystemType.Directory;
                entry["DLFileType"] = isDirectory ? "DLFileTypeDirectory" : "DLFileTypeRegular";
                entry["DLFileSize"] = isDirectory ? 0L : item.GetLength();
                entry["DLFileModificationDate"] = item.LastWriteTime.ToUniversalTime();
                list[item.Name] = entry;
            }
            return list;
        }

        /// <summary>
        /// Runs a file operation the device asked for and answers with its status.
        /// </summary>
        private void AnswerFileOperation(BackupService backupService, Action operation)
        {
            int code = 0;
            string text = null;
            try
            {
                operation();
            }
            catch (Exception ex)
            {
                code = ex is FileNotFoundException || ex is DirectoryNotFoundException ? DeviceErrorNoSuchFile
                    : ex is IOException ? DeviceErrorIO : DeviceErrorUnknown;
                text = ex.Message;
                Loger.WriteLine("mobilebackup2: file operation failed: ", ex);
            }
            backupService.SendStatusResponse(code, text, null);
        }

        private void MoveItems(NSDictionary moves)
        {
            if (moves == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> move in moves)
            {
                string target = move.Value as string;
                if (target == null)
                {
                    continue;
                }
                IMutableDirectoryInfo sourceDir = this.GetDirectory(move.Key);
                if (sourceDir.Exists && sourceDir.FileType == FileSystemType.Directory)
                {
                    IMutableDirectoryInfo targetDir = this.GetDirectory(target);
                    if (targetDir.Exists)
                    {
                        targetDir.Delete(true);
                    }
                    sourceDir.CopyTo(targetDir, true);
                    sourceDir.Delete(true);
                    continue;
                }
                IMutableFileInfo sourceFile = this.GetFile(move.Key);
                if (!sourceFile.Exists)
                {
                    continue;
                }
                IMutableFileInfo targetFile = this.GetFile(target);
                sourceFile.CopyTo(targetFile, true);
                sourceFile.Delete();
            }
        }

        private void RemoveItems(NSArray paths)
        {
            if (paths == null)
            {
                return;
            }
            foreach (object item in paths)
            {
                string path = item as string;
                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }
                IMutableDirectoryInfo dir = this.GetDirectory(path);
                if (dir.Exists && dir.FileType == FileSystemType.Directory)
                {
                    dir.Delete(true);
                    continue;
                }
                IMutableFileInfo file = this.GetFile(path);
                if (file.Exists)
                {
                    file.Delete();
                }
            }
        }

        private void CopyItem(string from, string to)
        {
            IMutableDirectoryInfo sourceDir = this.GetDirectory(from);
            if (sourceDir.Exists && sourceDir.FileType == FileSystemType.Directory)
            {
                sourceDir.CopyTo(this.GetDirectory(to), true);
                return;
            }
            IMutableFileInfo sourceFile = this.GetFile(from);
            if (!sourceFile.Exists)
            {
                throw new FileNotFoundException("No such file", sourceFile.FullName);
            }
            sourceFile.CopyTo(this.GetFile(to), true);
        }

        #endregion
    }
}
