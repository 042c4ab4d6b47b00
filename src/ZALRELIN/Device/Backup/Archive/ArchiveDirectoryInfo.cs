/*
 * Describes a directory inside a zip archive and lists its children by scanning the flat list of
 * entries that ArchiveInfo reads. Each entry name's count of '/' serves as its depth, and the
 * directory's own entry path serves as a name prefix. The archive root is the special case with an
 * empty path and depth 0, and ArchiveInfo derives from this type through that root constructor.
 * Objects built from a path describe a directory that may not exist yet; Create, Delete and Exists
 * act on or check the matching directory entry. Parent steps up inside the archive, and from the
 * root it steps out to the host folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DORLAVIO.Zip;

namespace ZALRELIN.Device.Backup.Archive
{
    public class ArchiveDirectoryInfo : IArchiveFileSystemInfo, IArchiveDirectoryInfo
    {
        /// <summary>
        /// Archive whose entries are scanned; ArchiveInfo sets this to itself, so the same listing
        /// code also serves the archive root.
        /// </summary>
        protected ArchiveInfo archive;
        /// <summary>
        /// Entry-name prefix of this directory inside the zip, kept with its trailing slash (e.g.
        /// "docs/"), or empty for the archive root; child paths are formed by appending to it.
        /// </summary>
        protected string archivePath;
        /// <summary>
        /// Number of '/' characters in archivePath, e.g. 1 for "docs/" and 0 for the root; the
        /// listings compare entry depths against it.
        /// </summary>
        private int depth;

        /// <summary>
        /// Root form used by ArchiveInfo: FullName is the host path of the archive file, and both
        /// timestamps are read from that file.
        /// </summary>
        internal ArchiveDirectoryInfo(string archivePath)
        {
            this.FullName = archivePath;
            this.Name = UnixPath.GetFileName(archivePath);
            this.Extension = UnixPath.GetExtension(archivePath);
            this.CreationTime = System.IO.File.GetCreationTime(archivePath);
            this.LastWriteTime = System.IO.File.GetLastWriteTime(archivePath);
            this.depth = 0;
            this.archivePath = "";
        }

        internal ArchiveDirectoryInfo(ArchiveInfo archive, ZipEntry entry)
        {
            this.archive = archive;
            if (entry != null)
            {
                // The trailing slash is dropped for FullName and Name but kept in archivePath, so
                // the depth and prefix tests still count it.
                this.FullName = entry.Name.TrimEnd(new char[] { '/' });
                this.Name = UnixPath.GetFileName(this.FullName);
                this.Extension = UnixPath.GetExtensionWithoutDot(this.FullName);
                this.CreationTime = entry.DateTime;
                this.LastWriteTime = entry.DateTime;
                this.archivePath = entry.Name;
                this.depth = GetDepth(entry.Name);
            }
        }

        /// <summary>
        /// Builds a directory from a path without reading any entry, so the timestamps stay unset;
        /// callers in this class pass paths that end with '/'.
        /// </summary>
        internal ArchiveDirectoryInfo(ArchiveInfo archive, string path)
        {
            this.archive = archive;
            if (path != null)
            {
                this.FullName = path.TrimEnd(new char[] { '/' });
                this.Name = UnixPath.GetFileName(this.FullName);
                this.Extension = UnixPath.GetExtensionWithoutDot(this.FullName);
                this.archivePath = path;
                this.depth = GetDepth(path);
            }
        }

        private int GetDepth(string path)
        {
            int count=0;
            foreach(var c in path)
            {
                if(c == '/') count++;
            }
            return count;
        }

        public IArchiveDirectoryInfo[] GetDirectories(SearchOption searchOption)
        {
            var list = new List<IArchiveDirectoryInfo>();
            foreach (var entry in this.archive.GetEntries())
            {
                if (!entry.IsFile)
                {
                    // One slash is subtracted for the directory's own trailing slash: "docs/img/"
                    // gives 2 - 1 = 1, equal to the depth of "docs/", so it is a direct child,
                    // while "docs/" itself gives 0 and is left out.
                    int entryDepth = this.GetDepth(entry.Name) - 1;
                    if (searchOption == SearchOption.TopDirectoryOnly)
                    {
                        // The prefix test ignores case under the current culture, and the root's
                        // empty prefix lets every entry pass.
                        if (entryDepth == this.depth && entry.Name.StartsWith(this.archivePath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            list.Add(new ArchiveDirectoryInfo(this.archive, entry));
                        }
                    }
                    else if (entryDepth >= this.depth && entry.Name.StartsWith(this.archivePath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        list.Add(new ArchiveDirectoryInfo(this.archive, entry));
                    }
                }
            }
            return list.ToArray();
        }

        public IArchiveFileInfo[] GetFiles(SearchOption searchOption)
        {
            var list = new List<IArchiveFileInfo>();
            foreach (ZipEntry entry in this.archive.GetEntries())
            {
                if (entry.IsFile)
                {
                    // File names have no trailing slash, so "docs/a.txt" has depth 1 and matches
                    // the directory "docs/" directly, while "docs/img/b.png" has depth 2 and only
                    // appears with AllDirectories.
                    int entryDepth = this.GetDepth(entry.Name);
                    if (searchOption == SearchOption.TopDirectoryOnly)
                    {
                        if (entryDepth == this.depth && entry.Name.StartsWith(this.archivePath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            list.Add(new ArchiveFileInfo(this.archive, entry));
                        }
                    }
                    else if (entryDepth >= this.depth && entry.Name.StartsWith(this.archivePath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        list.Add(new ArchiveFileInfo(this.archive, entry));
                    }
                }
            }
            return list.ToArray();
        }

        public IArchiveFileInfo GetFileInfo(string fileName)
        {
            // Plain concatenation, which relies on archivePath being empty or ending with '/'.
            return new ArchiveFileInfo(this.archive, this.archivePath + fileName);
        }

        public IArchiveDirectoryInfo GetDirectoryInfo(string directoryName)
        {
            // The added slash keeps the new object's depth and prefix in the same form as
            // directories built from entries.
            return new ArchiveDirectoryInfo(this.archive, this.archivePath + directoryName + "/");
        }

        public virtual void Delete()
        {
            // Removes the entry named exactly by archivePath; the removal stays part of the
            // pending update until ArchiveInfo is flushed.
            this.archive.Delete(this.archivePath);
        }

        public virtual void Create()
        {
            this.archive.AddDirectory(this.FullName);
        }

        public IArchiveDirectoryInfo Parent
        {
            get
            {
                var path = this.FullName;
                // An empty archivePath marks the archive root, whose parent is the host folder
                // that holds the archive file.
                if (string.IsNullOrEmpty(this.archivePath))
                {
                    return new ArchiveHostDirectoryInfo(Path.GetDirectoryName(path));
                }
                if (path.Length > 3 && path.EndsWith("/"))
                {
                    path = path.Substring(0, path.Length - 1);
                }
                string parentPath = UnixPath.GetDirectoryName(path);
                // Top-level directories inside the archive return null here instead of the archive
                // object.
                if (string.IsNullOrEmpty(parentPath))
                {
                    return null;
                }
                return new ArchiveDirectoryInfo(this.archive, parentPath + "/");
            }
        }

        public virtual bool Exists
        {
            get
            {
                // Only an explicit directory entry counts, so a folder implied only by file names
                // such as "docs/a.txt" reports false.
                string text = this.FullName + "/";
                foreach (ZipEntry entry in this.archive.GetEntries())
                {
                    if (!entry.IsFile && string.Equals(entry.Name, text, StringComparison.CurrentCultureIgnoreCase))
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
            get { return FileSystemType.Directory; }
        }

        public int Depth
        {
            get
            {
                return this.depth;
            }
        }

        internal string ArchivePath
        {
            get
            {
                return this.archivePath;
            }
        }
    }
}
