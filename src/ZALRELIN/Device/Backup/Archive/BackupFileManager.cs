/*
 * Static entry point for finding and creating backup archives. The lookup methods build a
 * BackupDiretoryInfo for each configured or given folder and join their ".bak" listings, all in
 * Restore mode. The creation methods build a timestamped path in the configured latest directory
 * and create a BackupDevice in Backup mode. When no key is supplied, the configured default key is
 * used only if backup encryption is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Backup.Archive
{
    public static class BackupFileManager
    {
        public static BackupDiretoryInfo[] GetDirectories()
        {
            List<BackupDiretoryInfo> list = new List<BackupDiretoryInfo>();

            // One entry per configured folder, whether or not it exists; missing ones simply list
            // no files.
            foreach (var d in BaseConfig.Instance.Backup.BackupDirectories)
            {
                list.Add(new BackupDiretoryInfo(d));
            }

            return list.ToArray();
        }

        public static IBackupFileInfo[] GetFiles()
        {
            List<IBackupFileInfo> list = new List<IBackupFileInfo>();

            foreach (var d in GetDirectories())
            {
                // An empty key here makes each file fall back to the configured default key when
                // its Device is first read.
                list.AddRange(d.GetFiles(String.Empty));
            }

            return list.ToArray();
        }

        public static IBackupFileInfo[] GetDefaultFiles(String encryptKey)
        {
            List<IBackupFileInfo> list = new List<IBackupFileInfo>();

            foreach (var d in GetDirectories())
            {
                // Same as GetFiles() except that the caller's key is given to every file found.
                list.AddRange(d.GetFiles(encryptKey));
            }

            return list.ToArray();
        }

        public static IBackupFileInfo[] GetFiles(String diretory, String encryptKey = "")
        {
            BackupDiretoryInfo dir = new BackupDiretoryInfo(diretory);

            return dir.GetFiles(encryptKey);
        }

        public static IBackupFileInfo[] GetFiles(String[] diretories, String encryptKey = "")
        {
            List<IBackupFileInfo> list = new List<IBackupFileInfo>();

            // A null array throws NullReferenceException here, while each unreadable folder
            // contributes nothing.
            foreach (String dp in diretories)
            {
                IBackupFileInfo[] fileInfos = GetFiles(dp, encryptKey);

                if (fileInfos != null)
                {
                    list.AddRange(fileInfos);
                }
            }

            return list.ToArray();
        }

        public static IBackupFileInfo GetFile(String filePath)
        {
            // Uses Restore mode with an empty key, so the configured default key applies once the
            // device is opened.
            return new BackupFileInfo(filePath, BackupRestoreMode.Restore, String.Empty);
        }

        /// <summary>
        /// 默认使用配置文件记录的存储目录和系统预定密钥
        /// </summary>
        /// <param name="sourceDevice"></param>
        /// <returns></returns>
        public static IBackupFileInfo CreateBackupFileInfo(IMobileDevice sourceDevice)
        {
            // The target path is generated now, but no device exists until the returned object's
            // Device is read.
            return new BackupFileInfo(GetBackupFilePath(sourceDevice), BackupRestoreMode.Backup, String.Empty);
        }

        /// <summary>
        /// 默认使用配置文件记录的存储目录和系统预定密钥
        /// </summary>
        /// <param name="sourceDevice"></param>
        /// <returns></returns>
        public static IMobileDevice CreateDevice(IMobileDevice sourceDevice)
        {
            String encryptKey = BaseConfig.Instance.Backup.IsEncryptBackupFile ? BaseConfig.Instance.System.DefaultEncryptKey : String.Empty;

            return CreateDevice(sourceDevice, encryptKey);
        }

        public static IMobileDevice CreateDevice(IMobileDevice sourceDevice, String encryptKey)
        {
            BackupDevice bkDevice = new BackupDevice(GetBackupFilePath(sourceDevice), encryptKey, BackupRestoreMode.Backup);

            // Null is passed for both remaining arguments, and the device is returned straight
            // after this call.
            DeviceConnectionHelper.BeginConnect(bkDevice.Connection, null, null);

            return bkDevice;
        }

        public static IMobileDevice CreateDevice(String path, String password, BackupRestoreMode mode)
        {
            // Unlike the other overloads, this one does not start a connection and uses the given
            // path unchanged.
            return new BackupDevice(path, password, mode);
        }

        /// <summary>
        /// 默认使用配置文件记录的存储目录和系统预定密钥 
        /// </summary>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public static IMobileDevice CreateDevice(String displayName)
        {
            // The name is the display name, an underscore, an 8-digit local date, an underscore, a
            // 6-digit 24-hour time, then ".bak". Two calls with the same name in the same second
            // produce the same path.
            String fileName = displayName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bak";
            // The whole name, timestamp included, is sanitised before it is joined to the
            // configured directory.
            string targetPath = System.IO.Path.Combine(BaseConfig.Instance.Backup.LastestDirectory, CheckCorrectFileName(fileName));
            String encryptKey = BaseConfig.Instance.Backup.IsEncryptBackupFile ? BaseConfig.Instance.System.DefaultEncryptKey : String.Empty;

            BackupDevice bkDevice = new BackupDevice(targetPath, encryptKey, BackupRestoreMode.Backup);

            DeviceConnectionHelper.BeginConnect(bkDevice.Connection, null, null);

            return bkDevice;
        }

        public static String GetBackupFilePath(IMobileDevice sourceDevice)
        {
            // Same naming as the display-name overload, taking the name from the source device. A
            // null device or DeviceInfo throws.
            String fileName = sourceDevice.DeviceInfo.DisplayName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bak";

            return System.IO.Path.Combine(BaseConfig.Instance.Backup.LastestDirectory, CheckCorrectFileName(fileName));
        }

        private static String CheckCorrectFileName(String fileName)
        {
            // Each character not allowed in a file name becomes a space.
            return PathUtils.ReplaceFileNameInvalidChars(fileName, ' ');
        }
    }
}
