using System;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Restores a backup folder to the device. The backup may come from another device: its
    /// identifier (Info.plist's Target Identifier, else Manifest.plist's UniqueDeviceID) is sent
    /// as the source, and the device asks for the folder's files under that name.
    /// </summary>
    public class RestoreTask : BaseBackupTask
    {
        private readonly string password;
        private readonly AppleRestoreOptions options;
        private string sourceIdentifier;

        public RestoreTask(AMDevice device, IMutableDirectoryInfo backupDir, string password, AppleRestoreOptions options, SyncCompletedHandler completed, object userState)
            : base(device, backupDir, completed, userState)
        {
            this.password = password;
            this.options = options;
        }

        protected override string SourceIdentifier
        {
            get
            {
                if (this.sourceIdentifier == null)
                {
                    this.sourceIdentifier = ReadBackupIdentifier(this.source) ?? this.device.UDID;
                }
                return this.sourceIdentifier;
            }
        }

        /// <summary>
        /// The identifier of the device a backup folder belongs to; null when the folder names
        /// none.
        /// </summary>
        public static string ReadBackupIdentifier(IDirectoryInfo backupDir)
        {
            string id = ReadString(backupDir, "Info.plist", "Target Identifier");
            if (string.IsNullOrEmpty(id))
            {
                id = ReadString(backupDir, "Manifest.plist", "Lockdown/UniqueDeviceID");
            }
            return string.IsNullOrEmpty(id) ? null : id;
        }

        private static string ReadString(IDirectoryInfo dir, string fileName, string key)
        {
            IFileInfo file = dir.GetFile(fileName);
            if (!file.Exists)
            {
                return null;
            }
            try
            {
                using (System.IO.Stream stream = file.OpenRead(System.IO.FileOptions.None))
                {
                    NSDictionary dict = NSPropertyList.FromStream(stream).ContentDict;
                    return dict == null ? null : dict.TryGetString(key, null);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Read {0} error: ", fileName), ex);
                return null;
            }
        }

        protected override bool OnWork(object workUserState)
        {
            if (!this.source.Exists || !this.source.FileExists("Manifest.plist"))
            {
                this.ErrorCode = (int)AppleBackupErrorCode.NoBackupExists;
                this.ErrorText = "NoBackupExists";
                return false;
            }
            return base.OnWork(workUserState);
        }

        protected override bool SendRequest(BackupService service)
        {
            NSDictionary requestOptions = new NSDictionary();
            requestOptions["RestoreSystemFiles"] = this.Has(AppleRestoreOptions.RestoreSystemFiles);
            requestOptions["RestoreShouldReboot"] = this.Has(AppleRestoreOptions.RestoreShouldReboot);
            requestOptions["RestoreDontCopyBackup"] = this.Has(AppleRestoreOptions.RestoreDontCopyBackup);
            requestOptions["RestorePreserveSettings"] = this.Has(AppleRestoreOptions.RestorePreserveSettings);
            requestOptions["RemoveItemsNotRestored"] = this.Has(AppleRestoreOptions.RemoveItemsNotRestored);
            requestOptions["RestorePreserveCameraRoll"] = this.Has(AppleRestoreOptions.RestorePreserveCameraRoll);
            if (!string.IsNullOrEmpty(this.password))
            {
                requestOptions["Password"] = this.password;
            }
            return service.SendRequest("Restore", this.TargetIdentifier, this.SourceIdentifier, requestOptions);
        }

        private bool Has(AppleRestoreOptions option)
        {
            return (this.options & option) == option;
        }
    }

    /// <summary>
    /// Resets the device through the backup service. The service erases all content and
    /// settings (EraseDevice); it offers no reset of the settings alone, so those options fail.
    /// </summary>
    public class ResetRestoreTask : BaseBackupTask
    {
        private readonly string password;
        private readonly AppleResetOptions options;

        public ResetRestoreTask(AMDevice device, string password, AppleResetOptions options, SyncCompletedHandler completed, object userState)
            : base(device, new MutableDirectoryInfo(System.IO.Path.GetTempPath()), completed, userState)
        {
            this.password = password;
            this.options = options;
        }

        protected override bool OnWork(object workUserState)
        {
            if (this.options != AppleResetOptions.EraseAllContentAndSettings)
            {
                this.ErrorCode = (int)BackupErrorCode.Unknown;
                this.ErrorText = string.Format("The backup service cannot reset {0}.", this.options);
                return false;
            }
            return base.OnWork(workUserState);
        }

        protected override bool SendRequest(BackupService service)
        {
            NSDictionary requestOptions = null;
            if (!string.IsNullOrEmpty(this.password))
            {
                requestOptions = new NSDictionary();
                requestOptions["Password"] = this.password;
            }
            return service.SendRequest("EraseDevice", this.TargetIdentifier, this.SourceIdentifier, requestOptions);
        }
    }
}
