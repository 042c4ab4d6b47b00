/*
 * Describes a backup kept in an archive file and owns the ArchiveInfo that opens it. The archive
 * is opened read-write in Backup mode and read-only in any other mode, using the stored password.
 * The added and modified times and deletion are all handed to the archive. Setting a new Path
 * disposes the current archive and opens one at the new path with the same mode and password, and
 * disposing this object disposes the archive.
 */
using System;
using ZALRELIN.Device.Backup.Archive;

namespace ZALRELIN.Device.Backup
{
    internal class BackupBaseInfo : DeviceBaseInfo, IBackupDeviceBaseInfo
    {
        private string path;
        private string password;
        private ArchiveInfo archive;

        private BackupRestoreMode mode;

        public BackupBaseInfo(string path, string password, BackupRestoreMode mode)
            : base(path)
        {
            this.path = path;
            this.password = password;
            this.mode = mode;

            // The password must be assigned before this call, because InitArchive reads the field
            // and not a parameter.
            InitArchive(path, mode);
        }

        /// <summary>
        /// This constructor takes the path, password and mode from the archive, so a later Path
        /// change reopens the archive with them.
        /// </summary>
        public BackupBaseInfo(ArchiveInfo archiveInfo, BackupRestoreMode mode)
            : base(archiveInfo.FullName)
        {
            this.archive = archiveInfo;
            this.path = archiveInfo.FullName;
            this.password = archiveInfo.Password;
            this.mode = mode;
        }

        private void InitArchive(string path, BackupRestoreMode mode)
        {
            // For example, mode Backup gives FileAccess.ReadWrite, while Restore or any other mode
            // gives FileAccess.Read.
            this.archive = new ArchiveInfo(path, (mode == BackupRestoreMode.Backup? System.IO.FileAccess.ReadWrite: System.IO.FileAccess.Read), password);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if(disposing)
                archive.Dispose();
        }

        public ArchiveInfo Archive
        {
            get { return archive; }
        }

        public string Path
        {
            get
            {
                return path;
            }

            set
            {
                // Assigning the current path changes nothing, so the open archive stays in place.
                // A different path replaces it.
                if (value != path)
                {
                    if (archive != null)
                        archive.Dispose();

                    path = value;
                    InitArchive(value, mode);

                }
            }
        }

        public DateTime AddedTime
        {
            get
            {
                return archive.CreationTime;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return archive.ModifiedTime;
            }
        }

        public void Delete()
        {
            archive.Delete();
        }
    }
}
