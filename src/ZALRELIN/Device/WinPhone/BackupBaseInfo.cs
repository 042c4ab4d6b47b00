/*
 * Describes a Windows Phone backup that is stored at a file-system path as a read-only device. The
 * path doubles as the device Id, and the added and modified times come from the file's creation
 * and last-write times.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.WinPhone
{
    class BackupBaseInfo : DeviceBaseInfo, IBackupDeviceBaseInfo
    {
        /// <summary>
        /// Only the path and the platform are given; every other identity string is empty and the
        /// final flag is false.
        /// </summary>
        public BackupBaseInfo(string path)
            : base(path, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, MobilePlatformID.WindowsPhone, string.Empty, string.Empty, false)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public string Path
        {
            get
            {
                return Id;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public DateTime AddedTime
        {
            get
            {
                return File.GetCreationTime(Path);
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return File.GetLastWriteTime(Path);
            }
        }

        public void Delete()
        {
            throw new NotSupportedException();
        }
    }
}
