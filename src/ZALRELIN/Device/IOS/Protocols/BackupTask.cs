using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Backs the device up into a folder in the device's backup layout (Info.plist, Status.plist,
    /// Manifest.plist, the manifest database and the files under their hashed names). Each file
    /// the device sends is offered to OnCheckBackupFile and BeforeBackupFile first; a partial
    /// backup keeps only the files they accept, a full backup keeps all.
    /// </summary>
    public class BackupTask : BaseBackupTask
    {
        private readonly AppleBackupOptions options;
        /// <summary>
        /// A full backup keeps every file; partial backups (set by subclasses) keep what the
        /// checks accept.
        /// </summary>
        protected bool isFullBackup = true;

        private static readonly string[] manifestFileNames = { "Manifest.db", "Manifest.mbdb", "Manifest.plist", "Status.plist", "Info.plist" };

        public BackupTask(AMDevice device, IMutableDirectoryInfo storage, AppleBackupOptions options, SyncCompletedHandler completed, object userState)
            : base(device, storage, completed, userState)
        {
            this.options = options;
        }

        /// <summary>
        /// Starts the backup; true once it is running.
        /// </summary>
        public new bool Start()
        {
            base.Start();
            return this.IsStarted;
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();
            if (!this.source.Exists)
            {
                this.source.Create();
            }
        }

        protected override bool OnWork(object workUserState)
        {
            if (this.device.IsArrived)
            {
                this.WriteInfoPlist();
            }
            bool notify = (this.options & AppleBackupOptions.BackupNotifySpringBoard) == AppleBackupOptions.BackupNotifySpringBoard;
            if (notify)
            {
                this.PostNotification("com.apple.itunes-mobdev.syncWillStart");
            }
            try
            {
                return base.OnWork(workUserState);
            }
            finally
            {
                if (notify)
                {
                    this.PostNotification("com.apple.itunes-mobdev.syncDidFinish");
                }
            }
        }

        protected override bool SendRequest(BackupService service)
        {
            NSDictionary requestOptions = new NSDictionary();
            if ((this.options & AppleBackupOptions.ForceFullBackup) == AppleBackupOptions.ForceFullBackup)
            {
                requestOptions["ForceFullBackup"] = true;
            }
            return service.SendRequest("Backup", this.TargetIdentifier, this.SourceIdentifier, requestOptions);
        }

        private void PostNotification(string name)
        {
            try
            {
                using (NotificationProxyService np = new NotificationProxyService(this.device.Id))
                {
                    if (np.Start())
                    {
                        np.PostNotification(name);
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Post notification " + name + " failed: ", ex);
            }
        }

        /// <summary>
        /// Info.plist is the host's record of the backup (the device does not send it).
        /// </summary>
        private void WriteInfoPlist()
        {
            AMDeviceInfo info = this.device.Info;
            NSDictionary dict = new NSDictionary();
            dict["Build Version"] = info.BuildVersion ?? string.Empty;
            dict["Device Name"] = info.DeviceName ?? string.Empty;
            dict["Display Name"] = info.DisplayName ?? string.Empty;
            dict["GUID"] = Guid.NewGuid().ToString("N").ToUpperInvariant();
            dict["IMEI"] = info.IMEI ?? string.Empty;
            dict["Last Backup Date"] = DateTime.Now.ToUniversalTime();
            dict["Product Type"] = info.ProductType ?? string.Empty;
            dict["Product Version"] = info.ProductVersion.ToString();
            dict["Serial Number"] = info.SerialNumber ?? string.Empty;
            dict["Target Identifier"] = this.device.UDID;
            dict["Target Type"] = "Device";
            dict["Unique Identifier"] = this.device.UDID.ToUpperInvariant();
            using (Stream stream = this.source.GetFile("Info.plist").Create(FileOptions.None))
            {
                dict.Save(stream, NSPropertyListFormat.Xml);
            }
        }

        #region files

        /// <summary>
        /// Where the backup keeps the file of this key: in a folder named by the key's first two
        /// characters for iOS 10 and later (Manifest.db backups), else beside the manifest.
        /// </summary>
        protected string GetBackupFilePath(string key)
        {
            if (!string.IsNullOrEmpty(key) && key.Length > 20 && this.device.Info.ProductVersion.Major >= 10)
            {
                return this.source.PathUtils.Combine(key.Substring(0, 2), key);
            }
            return key;
        }

        private static bool IsManifestFile(string fileId)
        {
            foreach (string name in manifestFileNames)
            {
                if (string.Equals(fileId, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private class ReceiveState
        {
            public BackupFileEventArgs Args;
            public IMutableFileInfo File;
        }

        protected override Stream BeginReceiveFile(string dname, string fname, out object state)
        {
            string relative = this.GetRelativePath(dname);
            string fileId = UnixPath.GetFileName(dname.Replace('\\', '/'));
            BackupFileType type = IsManifestFile(fileId) ? BackupFileType.ManifestFile : BackupFileType.Unknown;

            BackupFileEventArgs e = new BackupFileEventArgs(fileId, fname, relative, type);
            e.UseFile = type == BackupFileType.ManifestFile;
            this.OnCheckBackupFile(e);
            BackupFileEventHandler before = this.BeforeBackupFile;
            if (before != null)
            {
                before(this, e);
            }

            ReceiveState receive = new ReceiveState();
            receive.Args = e;
            state = receive;
            if (!e.UseFile)
            {
                return null;
            }
            string outName = string.IsNullOrEmpty(e.OutFileName) ? relative : e.OutFileName;
            receive.File = Path.IsPathRooted(outName) && this.source.IsHosted
                ? new MutableFileInfo(outName)
                : this.source.GetFile(outName);
            return receive.File.Create(FileOptions.SequentialScan);
        }

        protected override void EndReceiveFile(object state, bool ok, long length)
        {
            ReceiveState receive = (ReceiveState)state;
            BackupFileEventArgs e = receive.Args;
            if (receive.File != null)
            {
                receive.File.Refresh();
                if (!ok)
                {
                    if (receive.File.Exists)
                    {
                        receive.File.Delete();
                    }
                    e.UseFile = false;
                }
                else
                {
                    e.BackupFileInfo = new BackupedFileInfo(e.FileID, e.FileName, e.BackupFileName, e.OutFileName, length, receive.File);
                }
            }
            this.OnAfterBackupFile(e);
        }

        /// <summary>
        /// Decides whether a file the device sends is kept: a full backup keeps every file.
        /// </summary>
        protected virtual void OnCheckBackupFile(BackupFileEventArgs e)
        {
            if (this.isFullBackup)
            {
                e.UseFile = true;
            }
        }

        /// <summary>
        /// A file has been handled; raises AfterBackupFile.
        /// </summary>
        protected virtual void OnAfterBackupFile(BackupFileEventArgs e)
        {
            BackupFileEventHandler after = this.AfterBackupFile;
            if (after != null)
            {
                after(this, e);
            }
        }

        /// <summary>
        /// Whether an entry of an earlier manifest belongs to this backup's selection.
        /// </summary>
        protected virtual bool OnCheckIncBackupFile(MBFileRecord fileRecord)
        {
            return this.isFullBackup;
        }

        /// <summary>
        /// Rewrites the manifest with only the given records, so the device sends again every
        /// file not listed. Without records the manifest is removed and the device sends all.
        /// </summary>
        protected bool MakeIncManifestFile(Dictionary<string, MBFileRecord> records, IMutableFileInfo manifestFileInfo)
        {
            if (records.Count == 0)
            {
                if (manifestFileInfo.Exists)
                {
                    manifestFileInfo.Delete();
                }
                return true;
            }
            return this.ExecuteTask(MbdbFileRebuildTask.GetRebuildTask(manifestFileInfo, records.Values, false), 0);
        }

        public event BackupFileEventHandler BeforeBackupFile;

        public event BackupFileEventHandler AfterBackupFile;

        #endregion
    }
}
