/*
 * Wraps one backup folder and lists the ".bak" files directly inside it as BackupFileInfo objects
 * in Restore mode, each given the caller's key. The folder path is fixed at construction. Name and
 * CreationTime are read from that path each time they are accessed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Backup.Archive
{
    public class BackupDiretoryInfo
    {
        /// <summary>
        /// Passed to Directory.GetFiles without a SearchOption, so only the folder's top level is
        /// searched.
        /// </summary>
        String filePatternName = "*.bak";
        String filePath = "";

        public BackupDiretoryInfo(String backupPath)
        {
            filePath = backupPath;
        }

        public BackupFileInfo[] GetFiles(String encryptKey)
        {
            List<BackupFileInfo> fileInfos = new List<BackupFileInfo>();

            // A missing folder yields an empty array rather than an exception.
            if (Directory.Exists(filePath))
            {
                try
                {
                    String[] filePaths = Directory.GetFiles(this.filePath, filePatternName);

                    if (filePaths.Length > 0)
                    {
                        // The loop variable shadows the filePath field, which is why the listing
                        // call above uses this.filePath.
                        foreach (String filePath in filePaths)
                        {
                            BackupFileInfo fileInfo = new BackupFileInfo(filePath, BackupRestoreMode.Restore, encryptKey);

                            fileInfos.Add(fileInfo);
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any failure is logged and swallowed, so callers get whatever files were
                    // collected before it, possibly none.
                    Loger.Write(ex);
                }
            }

            return fileInfos.ToArray();
        }

        public String Name
        {
            get
            {
                // Gives the last path segment, or an empty string if the path ends with a
                // separator.
                return Path.GetFileName(filePath);
            }
        }

        public String FilePath
        {
            get
            {
                return filePath;
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return Directory.GetCreationTime(filePath);
            }
        }
    }
}
