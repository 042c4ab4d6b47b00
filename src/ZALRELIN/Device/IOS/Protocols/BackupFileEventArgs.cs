using System;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// One file the device sends during a backup. Before it is stored, handlers decide whether it
    /// is kept (UseFile) and may redirect it (OutFileName, relative to the backup folder or
    /// rooted); after it is stored, BackupFileInfo describes the written file.
    /// </summary>
    public class BackupFileEventArgs : EventArgs
    {
        private readonly string fileID;
        private readonly string fileName;
        private readonly string backupFileName;
        private readonly BackupFileType fileType;
        private bool useFile;
        private BackupFileMatchType matchType;
        private string outFileName;
        private BackupedFileInfo backupFileInfo;

        /// <summary>
        /// fileID is the backup's name of the file (the hash of domain and path, or a manifest's
        /// name), fileName its path on the device, backupFileName where the backup keeps it.
        /// </summary>
        public BackupFileEventArgs(string fileID, string fileName, string backupFileName, BackupFileType fileType)
        {
            this.fileID = fileID;
            this.fileName = fileName ?? string.Empty;
            this.backupFileName = backupFileName;
            this.outFileName = backupFileName;
            this.fileType = fileType;
        }

        public string FileID
        {
            get { return this.fileID; }
        }

        public string FileName
        {
            get { return this.fileName; }
        }

        public string BackupFileName
        {
            get { return this.backupFileName; }
        }

        public BackupFileType FileType
        {
            get { return this.fileType; }
        }

        public bool UseFile
        {
            get { return this.useFile; }
            set { this.useFile = value; }
        }

        public BackupFileMatchType MatchType
        {
            get { return this.matchType; }
            set { this.matchType = value; }
        }

        public string OutFileName
        {
            get { return this.outFileName; }
            set { this.outFileName = value; }
        }

        public BackupedFileInfo BackupFileInfo
        {
            get { return this.backupFileInfo; }
            set { this.backupFileInfo = value; }
        }
    }
}
