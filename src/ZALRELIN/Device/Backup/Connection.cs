/*
 * Connects to a backup archive instead of a live phone, with the backup or restore mode fixed at
 * construction. Readiness checks, both the prepare check and the wait-ready step, pass only when
 * the archive info is present and the archive exists. Connecting in backup mode makes sure the
 * archive's parent folder exists, and connecting in restore mode runs the device-info load task
 * inside the caller's task. Disconnecting flushes the archive and reports whether that flush
 * worked.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Connection;
using ZALRELIN.Utilities;
using ZALRELIN.Device.Backup.Archive;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// BackupDevice connection.
    /// 
    /// Backup Mode:
    ///      WaitDeviceCallback: Only test if connection path valid; Connect: Create the archive folder if needed.
    ///
    /// Restore Mode:
    ///      WaitDeviceCallback: Only test if connection path valid; Connect: Load device info.
    /// 
    /// </summary>
    internal class Connection : VirtualDeviceConnection
    {
        BackupRestoreMode mode;
        /// <summary>
        /// Set only by the first constructor; the restore branch of DoConnect reads its DeviceInfo.
        /// </summary>
        BackupDevice backupDevice;

        public Connection( BackupDevice device, string path, string password, BackupRestoreMode mode):
            base(new BackupBaseInfo(path,password, mode), ConnectionModeFromBackupRestore( mode))
        {
            this.backupDevice = device;
            this.mode = mode;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        
        public Connection(ArchiveInfo archiveInfo, BackupRestoreMode mode):
            base(new BackupBaseInfo(archiveInfo, mode), ConnectionModeFromBackupRestore(mode))
        {
            this.mode = mode;
        }

        /// <summary>
        /// Any mode other than Backup or Restore maps to NormalConnection; the ConnectionMode
        /// property uses the same mapping.
        /// </summary>
        static DeviceConnectionMode ConnectionModeFromBackupRestore(BackupRestoreMode mode)
        {
            switch (mode)
            {
                case BackupRestoreMode.Backup:
                    return DeviceConnectionMode.BackupConnection;
                case BackupRestoreMode.Restore:
                    return DeviceConnectionMode.RestoreConnection;
                default:
                    return DeviceConnectionMode.NormalConnection;
            }
        }

        /// <summary>
        /// Test to see if connection is ready.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            // Both flags together say the path checked out and the connection can go ahead; any
            // other case reports NotReady only.
            if (IsValidatedPath)
            {
                return DeviceConnectPrepareStatus.ConnectPrepareValidPath | DeviceConnectPrepareStatus.ConnectPrepareReady;
            }
            else
            {
                return DeviceConnectPrepareStatus.ConnectPrepareNotReady;
            }
        }

        /// <summary>
        /// if backup mode: Create the archive folder if not exists; mark as connected only when the archive does not exist yet.
        /// if restore mode: load devicebase
        /// </summary>
        protected override bool DoConnect( IAsyncTaskExecution parentTask, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options )
        {
            DeviceConnectionStatus oldStatus = this.Status;

            // An already connected device returns at once, and no connecting events are raised.
            if (oldStatus == DeviceConnectionStatus.Connected)
            {
                return true;
            }

            // Status is set to Connecting before OnBeginConnected so that handlers see the new
            // state.
            this.Status = DeviceConnectionStatus.Connecting;
            DeviceConnectingEventArgs e = new DeviceConnectingEventArgs(parentTask, this.Status, parentTask.IsCancelled);           
            this.OnBeginConnected(e);

            try
            {
                switch(mode)
                {
                    case BackupRestoreMode.Backup:

                        if (!Archive.Parent.Exists)
                        {
                            // Creates the parent folder so that the archive can be written into it
                            // later.
                            Archive.Parent.Create();
                        }

                        // A new archive means Connected and true. If the archive already exists,
                        // the switch breaks, Status stays Connecting and the method ends with
                        // false.
                        if (!Archive.Exists)
                        {
                            this.Status = DeviceConnectionStatus.Connected;
                            return true;
                        }
                        break;
                    case BackupRestoreMode.Restore:
                        // Reports a LoadInfo step, then runs the device-info load as a child of
                        // parentTask and waits for its result.
                        parentTask.OnStepChanging("LoadInfo", TaskStep.None + 100);
                        if (parentTask.ExecuteTask(backupDevice.DeviceInfo.GetLoadTask(null, null)))
                        {
                            parentTask.OnStepChanging("Finished", TaskStep.None + 200);
                            this.Status = DeviceConnectionStatus.Connected;
                            return true;
                        }
                        else
                        {
                            // A failed or refused load leaves the connection Disconnected, and the
                            // method returns false.
                            this.Status = DeviceConnectionStatus.Disconnected;
                        }

                        return false;
                }
            }
            catch (Exception ex)
            {
                // Errors are not thrown to the caller; they are written to the trace, the status
                // drops to Disconnected and the method returns false.
                this.Status = DeviceConnectionStatus.Disconnected;
                Trace.WriteLine("Connect Backup Error: " + ex.ToString());
            }
            finally
            {
                // The finally block runs on every return path, including the early returns above.
                // It builds fresh arguments from the final Status so that listeners see the
                // outcome, and OnEndConnected always follows OnBeginConnected.
                e = new DeviceConnectingEventArgs(parentTask, this.Status, parentTask.IsCancelled);
                if (this.IsOnline)
                {
                    this.OnConnected(e);
                }
                this.OnEndConnected(e); 
            }

            return false;
        }

        /// <summary>
        /// If device ready.
        /// </summary>
        protected override bool DoWaitReady( IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options )
        {
            // Ignores the expected state and options; ready means only that the archive path is
            // valid.
            return IsValidatedPath;
        }

        /// <summary>
        /// close device.
        /// </summary>
        protected override bool DoDisConnect( IAsyncTaskExecution task, object userState )
        {
            // Status becomes Disconnected before the flush, so it stays Disconnected even if the
            // flush fails.
            this.Status = DeviceConnectionStatus.Disconnected;
            bool flushed = true;
            if (Archive != null)
            {
                // Without archive info there is nothing to flush, and the method returns true.
                flushed = Archive.Flush();
            }
            this.OnDisConnected(System.EventArgs.Empty);

            return flushed;
 
        }

        /// <summary>
        /// Connection mode
        /// </summary>
        public DeviceConnectionMode ConnectionMode
        {
            get {
                switch (mode)
                {
                    case BackupRestoreMode.Backup:
                        return DeviceConnectionMode.BackupConnection;
                    case BackupRestoreMode.Restore:
                        return DeviceConnectionMode.RestoreConnection;
                    default:
                        return DeviceConnectionMode.NormalConnection;
                }
            }
        }

        internal string Path
        {
            get { return DeviceInfo.Path; }
        }

        /// <summary>
        /// Hides the base property with a typed view; the cast holds because both constructors pass
        /// a BackupBaseInfo to the base.
        /// </summary>
        public new BackupBaseInfo DeviceInfo 
        {
            get { return (BackupBaseInfo)base.DeviceInfo; }
        }

        public ArchiveInfo Archive
        {
            get { return DeviceInfo.Archive; }
        }

        internal bool IsValidatedPath
        {
            get
            {
                // The null check comes first, so a missing archive counts as an invalid path and
                // not as an error.
                return Archive != null && Archive.Exists;                
            }
        }        
    }
}
