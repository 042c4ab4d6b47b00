/*
 * Holds what is known about one file in a backup: its file ID, device-side name, name inside the
 * backup, the name it will be written out as, and its length and last write time. The out name
 * starts equal to the backup name and follows it through BackupFileName changes until it is set to
 * something else, at which point Redirected reports true. Length and time are taken from the
 * supplied IMutableFileInfo only when no length is given.
 */
using ZALRELIN.Common;
using System;
using System.IO;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class BackupedFileInfo
    {
        string fileID;
        string fileName;
        string backupFileName;
        string outFileName;
        string extension;
        long length;
        DateTime lastWriteTime = DateTime.Now;
        IMutableFileInfo fileInfo;
        /// <summary>
        /// Passes -1 as the length so the other constructor reads length and time from fileInfo
        /// when fileInfo is not null.
        /// </summary>
        public BackupedFileInfo(string fileID, string fileName, string backupFileName, string outFileName, IMutableFileInfo fileInfo) : this(fileID, fileName, backupFileName, outFileName, -1, fileInfo)
        { }

        public BackupedFileInfo(string fileID, string fileName, string backupFileName, string outFileName, long length, IMutableFileInfo fileInfo)
        {
            this.fileID = fileID;
            this.fileName = fileName;
            this.backupFileName = backupFileName;
            this.outFileName = outFileName;
            this.extension = UnixPath.GetExtensionWithoutDot(fileName);
            this.fileInfo = fileInfo;
            this.length = length;

            // A negative length means unknown. With no fileInfo the length stays negative and
            // lastWriteTime keeps the time of construction.
            if (length < 0 && fileInfo != null)
            {
                this.lastWriteTime = fileInfo.LastWriteTime;
                this.length = fileInfo.Length;
            }
        }
        public string FileId { get { return fileID; } }
        public string FileName { get { return fileName; } }
        public string BackupFileName
        {
            get { return backupFileName; }
            // The out name follows the backup name only while the two were equal, so an out name
            // set through OutFileName survives. Example: backup "a", out "a", set "b" gives out
            // "b"; with out "x" it stays "x".
            set
            {
                var old = this.backupFileName;
                this.backupFileName = value;
                if (this.outFileName == old)
                {
                    this.outFileName = value;
                }
            }
        }
        public string OutFileName
        {
            get
            {
                return this.outFileName;
            }
            set
            {
                this.outFileName = value;
            }
        }
        public string Extension { get { return extension; } }
        public bool Redirected
        {
            get
            {
                return outFileName != backupFileName;
            }
        }
        public long Length
        {
            get
            {
                return this.length;
            }
            set
            {
                this.length = value;
            }
        }
        public DateTime LastWriteTime
        {
            get
            {
                return this.lastWriteTime;
            }
        }

        public IMutableFileInfo FileInfo
        {
            get
            {
                return fileInfo;
            }
            set
            {
                fileInfo = value;
            }
        }
    }
}
