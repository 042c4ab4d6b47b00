using System;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Sets, changes or removes the password the device encrypts its backups with (the backup
    /// service's ChangePassword request; the device may ask the user to confirm).
    /// </summary>
    public class BackupPasswordTask : BaseBackupTask
    {
        private readonly string oldPassword;
        private readonly string newPassword;

        public BackupPasswordTask(AMDevice device, string oldPassword, string newPassword, SyncCompletedHandler completed, object userState)
            : base(device, new MutableDirectoryInfo(System.IO.Path.GetTempPath()), completed, userState)
        {
            this.oldPassword = oldPassword;
            this.newPassword = newPassword;
        }

        protected override bool SendRequest(BackupService service)
        {
            NSDictionary options = new NSDictionary();
            if (!string.IsNullOrEmpty(this.oldPassword))
            {
                options["OldPassword"] = this.oldPassword;
            }
            if (!string.IsNullOrEmpty(this.newPassword))
            {
                options["NewPassword"] = this.newPassword;
            }
            options["TargetIdentifier"] = this.TargetIdentifier;
            return service.SendRequest("ChangePassword", this.TargetIdentifier, null, options);
        }

        protected override bool OnWork(object workUserState)
        {
            bool ok = base.OnWork(workUserState);
            if (ok)
            {
                // The device's WillEncrypt value changes with the password.
                this.device.Info.BackupWillEncryptChecked = false;
            }
            return ok;
        }
    }

    /// <summary>
    /// Turns backup encryption off: a password change without a new password. Without the old
    /// password the device decides (it refuses while the password is still in force).
    /// </summary>
    public class BackupClearPasswordTask : BackupPasswordTask
    {
        public BackupClearPasswordTask(AMDevice device, SyncCompletedHandler completed, object userState)
            : base(device, null, null, completed, userState)
        {
        }
    }

    /// <summary>
    /// Checks, before a backup, that the device will not encrypt it (no backup password is set).
    /// The task fails with BackupIsEncrypted when one is set; Result is the WillEncrypt value.
    /// </summary>
    public class BackupCheckLoadTask : AsyncTask
    {
        private readonly AMDevice device;
        private bool willEncrypt;

        public BackupCheckLoadTask(AMDevice device, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
        }

        public bool WillEncrypt
        {
            get { return this.willEncrypt; }
        }

        public override object Result
        {
            get { return this.willEncrypt; }
        }

        protected override bool OnWork(object workUserState)
        {
            if (!this.device.IsArrived)
            {
                this.ErrorCode = (int)BackupErrorCode.DisConnection;
                this.ErrorText = "DisConnection";
                return false;
            }
            this.willEncrypt = this.device.Info.BackupWillEncrypt;
            this.device.Info.BackupWillEncryptChecked = true;
            if (this.willEncrypt)
            {
                this.ErrorCode = (int)BackupErrorCode.BackupIsEncrypted;
                this.ErrorText = "BackupIsEncrypted";
                this.OnStepChanged("BackupIsEncrypted", BackupErrorCode.BackupIsEncrypted, TaskCompletedStatus.Failed);
                return false;
            }
            return true;
        }
    }
}
