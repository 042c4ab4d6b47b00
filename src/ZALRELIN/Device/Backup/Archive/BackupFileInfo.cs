/*
 * Represents one backup file on disk and opens it as a BackupDevice only when Device is first
 * read, using the stored mode and key. Delete tears that device down before deleting the file
 * itself.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Backup.Archive
{
    public class BackupFileInfo : MutableFileInfo, IBackupFileInfo 
    {
        /// <summary>
        /// Null until Device is first read, and set back to null by Delete.
        /// </summary>
        BackupDevice device;
        BackupRestoreMode mode;
        String encryptKey;

        public BackupFileInfo(String filePath, BackupRestoreMode mode, String encryptKey)
            : base(filePath) 
        {
            this.mode = mode;
            this.encryptKey = encryptKey;
        }

        public String FilePath
        {
            get
            {
                return base.FullName;
            }
        }

        public override void Delete()
        {
            if (device != null)
            {
                // The device is disconnected, its archive deleted and then disposed, all before
                // the file is deleted.
                device.DisConnect();
                device.Archive.Delete();
                device.Dispose();
                device = null;
            }

            base.Delete();
        }       

        public ZALRELIN.Device.IMobileDevice Device
        {
            get 
            {
                if (device == null)
                {
					// An empty key is replaced with the configured default key if backup
					// encryption is on, otherwise it stays empty. The result is stored, so this
					// choice is made only once.
					if (String.IsNullOrEmpty(encryptKey))
					{
						encryptKey = BaseConfig.Instance.Backup.IsEncryptBackupFile ? BaseConfig.Instance.System.DefaultEncryptKey : String.Empty;
					}

                    device = new BackupDevice(fileInfo.FullName, encryptKey, mode);
                }

                return device;
            }
        }

		public Boolean IsEncryption
		{
			get 
			{ 
				return true;
			}
		}
    }
}
