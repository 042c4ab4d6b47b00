/*
 * Builds a custom restore in two steps. A CustomRestoreFilter first selects the backup records for
 * Kinds, then an iTunesBackupFilesBuildTask gets that filter's FilterRecords together with the
 * device, the backup path and the same Kinds.
 */
using System.Collections.Generic;
using ZALRELIN.Device.Data;
using ZALRELIN.Device.IOS.Contacts;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common.Utilities;
using ZALRELIN.Device.IOS.Calendar;

namespace ZALRELIN.Device.IOS.iTunesBackup
{
    class CustomRestoreMbdbBuildTask : AsyncTask
    {
        Dictionary<string, MBFileRecord> FilterRecords;
        IOSUSBConnection Connection;
        CustomContentTypes Kinds;
        string BackupPath;

        public CustomRestoreMbdbBuildTask(IOSUSBConnection Connection, string BackupPath, CustomContentTypes Kinds, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.Connection = Connection;
            this.BackupPath = BackupPath;
            this.Kinds = Kinds;
            FilterRecords = new Dictionary<string, MBFileRecord>();
        }

        protected override bool OnWork(object workUserState)
        {
            // The handler and state are null because this task runs the filter itself through
            // ExecuteTask.
            CustomRestoreFilter CustomRestoreFilter = new CustomRestoreFilter(BackupPath, Kinds, null, null);

            // Because of &&, the file build runs only if the filter step returns true; 0.7 and 0.3
            // are the second arguments passed to ExecuteTask.
            return base.ExecuteTask(CustomRestoreFilter, 0.7) 
                && base.ExecuteTask(new iTunesBackupFilesBuildTask(Connection.BaseDevice, BackupPath, CustomRestoreFilter.FilterRecords, Kinds, null, null), 0.3); 
        }
    }
}
