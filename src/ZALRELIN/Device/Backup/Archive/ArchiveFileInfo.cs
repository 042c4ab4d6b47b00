/*
 * Represents a file in one of two ways: as a zip entry reached through a shared ArchiveInfo, or as
 * a view of a local FileInfo with no archive. For entries, Delete, OpenRead, Create and Exists all
 * go to the ArchiveInfo, which opens the zip on first use and starts an update session for writes
 * that its Flush commits. Depth counts the '/' characters in the entry name, using the same level
 * scheme ArchiveDirectoryInfo uses when listing files. Directory builds a parent directory view
 * from the entry name.
 */
using System;
using System.IO;
using DORLAVIO.Zip;
using System.Drawing.Imaging;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup.Archive
{
    /// <summary>
    /// A file entry inside an archive. When built from a FileInfo it is instead a view of a local
    /// file with no archive.
    /// </summary>
    public class ArchiveFileInfo : IArchiveFileSystemInfo, IArchiveFileInfo
    {
        /// <summary>
        /// Null for the local FileInfo view; every archive-backed member works through this field.
        /// </summary>
        private ArchiveInfo archive;
        private int depth;
        /// <summary>
        /// Set only by the FileInfo constructor; OpenRead reads from it when there is no archive.
        /// </summary>
        private FileInfo fileInfo;

        internal ArchiveFileInfo(FileInfo fileInfo)
        {
            this.fileInfo = fileInfo;
            this.FullName = fileInfo.FullName;
            this.Name = fileInfo.Name;
            // This constructor strips the leading dot, unlike the entry constructors, which use
            // UnixPath.GetExtension.
            this.Extension = fileInfo.Extension.TrimStart(new char[] { '.' });
            this.CreationTime = fileInfo.CreationTime;
            this.Length = fileInfo.Length;
            // A local file always reports depth 0, however deeply its folder is nested on disk.
            this.depth = 0;
        }

        internal ArchiveFileInfo(ArchiveInfo archive, ZipEntry entry)
        {
            this.archive = archive;
            this.FullName = entry.Name;
            this.Name = UnixPath.GetFileName(this.FullName);
            this.Extension = UnixPath.GetExtension(this.FullName);
            this.CreationTime = entry.DateTime;
            this.Length = entry.Size;
            // For example, "a/b/x.txt" has 2 slashes, giving depth 2, which equals the depth of
            // "a/b/", so ArchiveDirectoryInfo.GetFiles treats it as a direct child.
            this.depth = GetDepth(this.FullName);
        }

        internal ArchiveFileInfo(ArchiveInfo archive, string fileName)
        {
            this.archive = archive;
            this.FullName = fileName;
            this.Name = UnixPath.GetFileName(fileName);
            this.Extension = UnixPath.GetExtension(fileName);
            // CreationTime comes from the archive root, not from the entry.
            this.CreationTime = archive.CreationTime;
            this.depth = GetDepth(this.FullName);
            // The length is -1 when the entry does not exist yet.
            var entry = archive.GetEntry(fileName);
            if (entry != null)
            {
                this.Length = entry.Size;
            }
            else
            {
                this.Length = -1;
            }
        }

        private int GetDepth(string path)
        {
            int count = 0;
            foreach(var c in path)
            {
                if(c == '/') count++;
            }
            return count;
        }

        public void Delete()
        {
            // Views built from a local FileInfo have no archive, so Delete does nothing for them.
            if (this.archive != null)
            {
                this.archive.Delete(this.FullName);
            }
        }

        public Stream OpenRead()
        {
            if (this.archive == null)
            {
                return this.fileInfo.OpenRead();
            }
            // Entries are opened by name through ArchiveInfo.OpenRead, which looks the name up
            // ignoring case and throws MobileFileNotFoundException if the zip file or the entry is
            // missing.
            return this.archive.OpenRead(this.FullName);
        }

        public Stream Create()
        {
          // Starts or joins an update session and returns a stream for a new deflated entry named
          // FullName; the entry is only committed when the archive is flushed or disposed.
          return this.archive.Create(this.FullName);
        }

        public void Create(Stream stream)
        {
          // Adds the source stream's content as a deflated entry; as with Create(), it becomes
          // permanent only when ArchiveInfo.Flush commits the update.
          this.archive.Create(stream, this.FullName);
        }

        public string DirectoryName
        {
            get
            {
                return UnixPath.GetDirectoryName(this.FullName);
            }
        }

        public IArchiveDirectoryInfo Directory
        {
            get
            {
                string directoryName = this.DirectoryName;
                if (directoryName == null)
                {
                    return null;
                }
                // An empty name is kept as it is, so a top-level file maps to the directory with
                // an empty prefix. Otherwise '/' is appended, so "a/b" becomes "a/b/", the form
                // ArchiveDirectoryInfo needs for prefix matching and depth.
                return new ArchiveDirectoryInfo(this.archive, directoryName.Length == 0 ? directoryName : directoryName + "/");
            }
        }

        public virtual bool Exists
        {
            get
            {
                string fullName = this.FullName;
                // Each call scans every entry, so the cost grows with the number of entries;
                // GetEntries also opens the zip if it is not open yet.
                foreach (ZipEntry entry in this.archive.GetEntries())
                {
                    // This comparison is ordinal and ignores case, while
                    // ArchiveDirectoryInfo.Exists uses the current culture.
                    if (entry.IsFile && string.Equals(entry.Name, fullName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public string Extension { get; private set; }

        public DateTime CreationTime { get; set; }

        public DateTime LastWriteTime { get; set; }

        public FileSystemType FileType
        {
            get { return FileSystemType.File; }
        }

        public long Length { get; private set; }

        public int Depth
        {
            get { return this.depth; }
        }
    }
}
