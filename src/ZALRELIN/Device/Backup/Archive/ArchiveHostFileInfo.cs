/*
 * Adapts a file on the host disk to the archive file interfaces by forwarding to a
 * System.IO.FileInfo, so host files can be handled through the same types as archive entries.
 */
using System;
using System.IO;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Archive
{
    public class ArchiveHostFileInfo : IArchiveFileInfo, IArchiveFileSystemInfo
    {
        /// <summary>
        /// Wrapped host file; every member except FileType, Depth and Create(Stream) forwards to
        /// it.
        /// </summary>
        private System.IO.FileInfo fileInfo;

        public ArchiveHostFileInfo(System.IO.FileInfo fileInfo)
        {
            this.fileInfo = fileInfo;
        }

        public ArchiveHostFileInfo(string fullName)
        {
            this.fileInfo = new System.IO.FileInfo(fullName);
        }

        public long Length
        {
            get
            {
                return this.fileInfo.Length;
            }
        }

        public string DirectoryName
        {
            get
            {
                return this.fileInfo.DirectoryName;
            }
        }

        public IArchiveDirectoryInfo Directory
        {
            get
            {
                // Each call wraps the host folder in a new ArchiveHostDirectoryInfo.
                return new ArchiveHostDirectoryInfo(this.fileInfo.Directory);
            }
        }

        public Stream OpenRead()
        {
            return this.fileInfo.OpenRead();
        }

        public string Name
        {
            get { return this.fileInfo.Name; }
        }

        public string FullName
        {
            get { return this.fileInfo.FullName; }
        }

        public string Extension
        {
            get { return this.fileInfo.Extension; }
        }

        public DateTime CreationTime
        {
            get { return this.fileInfo.CreationTime; }
            set { this.fileInfo.CreationTime = value; }
        }

        public DateTime LastWriteTime
        {
            get { return this.fileInfo.LastWriteTime; }
            set { this.fileInfo.LastWriteTime = value; }
        }

        public FileSystemType FileType
        {
            get { return FileSystemType.File; }
        }

        public bool Exists
        {
            get { return this.fileInfo.Exists; }
        }

        public int Depth
        {
            // -1 sets host files apart from archive directories, whose depth counts slashes and is
            // never below zero.
            get { return -1; }
        }

        public Stream Create()
        {
          // FileInfo.Create truncates an existing file, and the caller must dispose the returned
          // stream.
          return fileInfo.Create();
        }

        public void Create(Stream stream)
        {
          // Always throws; writing goes through the stream returned by Create().
          throw new NotSupportedException();
        }

        public void Delete()
        {
            this.fileInfo.Delete();
        }
    }
}
