/*
 * Wraps a DirectoryInfo so that a local folder can be browsed through the same interface as an
 * archive directory, for example as the parent of an archive root. Every property and operation
 * goes to the wrapped DirectoryInfo. Listings and child lookups wrap their results as
 * ArchiveHostDirectoryInfo and ArchiveHostFileInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Archive
{
    /// <summary>
    /// Exposes a local disk directory through the same interface as an archive directory.
    /// </summary>
    public class ArchiveHostDirectoryInfo : IArchiveDirectoryInfo, IArchiveFileSystemInfo
    {
        /// <summary>
        /// This is the only state; every member reads or writes the disk through it.
        /// </summary>
        private DirectoryInfo dirInfo;

        public ArchiveHostDirectoryInfo(DirectoryInfo dirInfo)
        {
            this.dirInfo = dirInfo;
        }

        /// <summary>
        /// The folder is not required to exist; a missing folder shows up through Exists or when a
        /// listing is attempted.
        /// </summary>
        public ArchiveHostDirectoryInfo(string dirFullName)
        {
            this.dirInfo = new DirectoryInfo(dirFullName);
        }

        public IArchiveDirectoryInfo[] GetDirectories(SearchOption searchOption)
        {
            var list = new List<IArchiveDirectoryInfo>();
            // A match-all search pattern with a SearchOption is passed straight to DirectoryInfo.
            var dirs = this.dirInfo.GetDirectories("*", searchOption);
            foreach (var dir in dirs)
            {
                list.Add(new ArchiveHostDirectoryInfo(dir));
            }

            return list.ToArray();
        }

        public IArchiveFileInfo[] GetFiles(SearchOption searchOption)
        {
            var list = new List<IArchiveFileInfo>();
            // With AllDirectories, files from every subfolder come back in one flat array, each
            // wrapped as a host file view.
            var files = this.dirInfo.GetFiles("*", searchOption);
            foreach (var file in files)
            {
                list.Add(new ArchiveHostFileInfo(file));
            }

            return list.ToArray();
        }

        public IArchiveDirectoryInfo GetDirectoryInfo(string directoryName)
        {
            // Path.Combine returns directoryName unchanged when it is an absolute path, so the
            // result can lie outside this folder.
            return new ArchiveHostDirectoryInfo(Path.Combine(this.dirInfo.FullName, directoryName));
        }

        public IArchiveFileInfo GetFileInfo(string fileName)
        {
            return new ArchiveHostFileInfo(Path.Combine(this.dirInfo.FullName, fileName));
        }

        public string Name
        {
            get { return this.dirInfo.Name; }
        }

        public string FullName
        {
            get { return this.dirInfo.FullName; }
        }

        public string Extension
        {
            // DirectoryInfo.Extension keeps the leading dot, so a folder named "logs.old" gives
            // ".old".
            get { return this.dirInfo.Extension; }
        }

        public DateTime CreationTime
        {
            get { return this.dirInfo.CreationTime; }
            set
            {
                // Setting the time writes it straight to the folder on disk.
                this.dirInfo.CreationTime = value;
            }
        }

        public DateTime LastWriteTime
        {
            get { return this.dirInfo.LastWriteTime; }
            set
            {
                this.dirInfo.LastWriteTime = value;
            }
        }

        public FileSystemType FileType
        {
            get { return FileSystemType.Directory; }
        }

        public bool Exists
        {
            get { return this.dirInfo.Exists; }
        }

        /// <summary>
        /// Local directories always report depth 0, which matches the depth of the archive root.
        /// </summary>
        public int Depth
        {
            get { return 0; }
        }

        public void Create()
        {
            // DirectoryInfo.Create also makes any missing parent folders and does nothing when the
            // folder already exists.
            this.dirInfo.Create();
        }

        public void Delete()
        {
            // The parameterless DirectoryInfo.Delete removes only an empty folder; a folder with
            // contents throws an IOException.
            this.dirInfo.Delete();
        }

        public IArchiveDirectoryInfo Parent
        {
            // At a drive root, DirectoryInfo.Parent is null, and that null is passed to the
            // constructor.
            get { return new ArchiveHostDirectoryInfo(this.dirInfo.Parent); }
        }
    }
}
