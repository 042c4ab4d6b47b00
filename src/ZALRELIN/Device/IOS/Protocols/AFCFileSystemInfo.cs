using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// An entry of the device's file system reached over AFC. Its state is read from the device's
    /// file info (st_ifmt, st_size, st_mtime, st_birthtime in nanoseconds since 1970,
    /// st_linktarget) on first use and again after Refresh.
    /// </summary>
    public class AFCFileSystemInfo : IMutableFileSystemInfo
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        protected readonly AFCFileService service;
        private readonly string path;
        private bool loaded;
        private bool exists;
        private AFCFileType type = AFCFileType.Unknown;
        private long length;
        private DateTime creationTime;
        private DateTime lastWriteTime;
        private DateTime lastAccessTime;
        private string linkTarget;

        public AFCFileSystemInfo(AFCFileService service, string path)
        {
            this.service = service;
            this.path = string.IsNullOrEmpty(path) ? "/" : path.Replace('\\', '/');
        }

        /// <summary>
        /// Takes the state from a file info dictionary the device returned.
        /// </summary>
        internal void LoadInfo(NSDictionary dictInfo)
        {
            this.loaded = true;
            this.exists = dictInfo != null;
            if (dictInfo == null)
            {
                this.type = AFCFileType.Unknown;
                this.length = 0;
                return;
            }
            this.type = TypeFromString(dictInfo.TryGetValue("st_ifmt", string.Empty));
            this.length = dictInfo.TryGetValue("st_size", 0L);
            this.lastWriteTime = TimeFromNanoseconds(dictInfo.TryGetValue("st_mtime", 0L));
            long birth = dictInfo.TryGetValue("st_birthtime", 0L);
            this.creationTime = birth > 0 ? TimeFromNanoseconds(birth) : this.lastWriteTime;
            this.lastAccessTime = this.lastWriteTime;
            this.linkTarget = dictInfo.TryGetValue("st_linktarget", (string)null);
        }

        private void EnsureLoaded()
        {
            if (!this.loaded)
            {
                NSDictionary dictInfo;
                this.LoadInfo(this.service.GetFileInfoInternal(this.path, out dictInfo) == AFCErrorCode.Success ? dictInfo : null);
            }
        }

        private static DateTime TimeFromNanoseconds(long value)
        {
            if (value <= 0)
            {
                return DateTime.MinValue;
            }
            return Epoch.AddTicks(value / 100).ToLocalTime();
        }

        private static AFCFileType TypeFromString(string value)
        {
            switch (value)
            {
                case "S_IFDIR":
                    return AFCFileType.Directory;
                case "S_IFREG":
                    return AFCFileType.File;
                case "S_IFBLK":
                    return AFCFileType.BlockDevice;
                case "S_IFCHR":
                    return AFCFileType.CharDevice;
                case "S_IFIFO":
                    return AFCFileType.FIFO;
                case "S_IFLNK":
                    return AFCFileType.Link;
                case "S_IFMT":
                    return AFCFileType.FileMask;
                case "S_IFSOCK":
                    return AFCFileType.Socket;
            }
            return AFCFileType.Unknown;
        }

        /// <summary>
        /// The type the device reports; Unknown when the entry does not exist.
        /// </summary>
        public AFCFileType Type
        {
            get { this.EnsureLoaded(); return this.type; }
        }

        public string Name
        {
            get { return UnixPath.GetFileName(this.path.TrimEnd('/')); }
        }

        public string FullName
        {
            get { return this.path; }
        }

        public string Extension
        {
            get { return UnixPath.GetExtensionWithoutDot(this.path); }
        }

        public bool Exists
        {
            get { this.EnsureLoaded(); return this.exists; }
        }

        public long Length
        {
            get { this.EnsureLoaded(); return this.length; }
        }

        public DateTime CreationTime
        {
            get { this.EnsureLoaded(); return this.creationTime; }
            // AFC keeps no creation time; the value is kept on this object only.
            set { this.EnsureLoaded(); this.creationTime = value; }
        }

        public DateTime LastWriteTime
        {
            get { this.EnsureLoaded(); return this.lastWriteTime; }
            set
            {
                if (this.service.SetFileModifyTime(this.path, value))
                {
                    this.EnsureLoaded();
                    this.lastWriteTime = value;
                }
            }
        }

        public DateTime LastAccessTime
        {
            get { this.EnsureLoaded(); return this.lastAccessTime; }
            // AFC keeps no access time; the value is kept on this object only.
            set { this.EnsureLoaded(); this.lastAccessTime = value; }
        }

        public FileAttributes Attributes
        {
            get
            {
                FileAttributes attributes = this.FileType == FileSystemType.Directory ? FileAttributes.Directory : FileAttributes.Normal;
                if (this.Name.StartsWith("."))
                {
                    attributes |= FileAttributes.Hidden;
                }
                return attributes;
            }
            set
            {
                throw new NotSupportedException("AFC has no file attributes.");
            }
        }

        public bool IsHosted
        {
            get { return false; }
        }

        public FileSystemType FileType
        {
            get
            {
                AFCFileType t = this.Type;
                if ((t & AFCFileType.Directory) != 0)
                {
                    return FileSystemType.Directory;
                }
                if ((t & AFCFileType.Link) != 0)
                {
                    return FileSystemType.Link;
                }
                if ((t & AFCFileType.AllFile) != 0)
                {
                    return FileSystemType.File;
                }
                return FileSystemType.None;
            }
        }

        public IPathService PathUtils
        {
            get { return UnixPathUtilsBase.Instance; }
        }

        public string LinkTarget
        {
            get { this.EnsureLoaded(); return this.linkTarget; }
        }

        public AFCDirectoryInfo Parent
        {
            get
            {
                if (this.path == "/")
                {
                    return null;
                }
                string parent = UnixPath.GetDirectoryName(this.path.TrimEnd('/'));
                return new AFCDirectoryInfo(this.service, string.IsNullOrEmpty(parent) ? "/" : UnixPath.ReplaceDirectorySeparatorChars(parent));
            }
        }

        IMutableDirectoryInfo IMutableFileSystemInfo.Parent
        {
            get { return this.Parent; }
        }

        IDirectoryInfo IFileSystemInfo.Parent
        {
            get { return this.Parent; }
        }

        public void Refresh()
        {
            this.loaded = false;
        }

        public virtual void Delete()
        {
            this.service.DeleteFile(this.path);
            this.Refresh();
        }

        public override string ToString()
        {
            return this.path;
        }
    }

    /// <summary>
    /// A file on the device; read and written through IOSFileStream.
    /// </summary>
    public class AFCFileInfo : AFCFileSystemInfo, IMutableFileInfo, IFileProvider, IFileConsumer
    {
        public AFCFileInfo(AFCFileService service, string path)
            : base(service, path)
        {
        }

        public string MimeType
        {
            get { return MimeTypes.MimeTypeByExtension(this.Extension); }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IDirectoryInfo Directory
        {
            get { return this.Parent; }
        }

        public Stream OpenRead(FileOptions options)
        {
            return this.service.OpenRead(this.FullName);
        }

        public Stream Create(FileOptions options)
        {
            IOSFileStream stream = this.service.Create(this.FullName);
            this.Refresh();
            return stream;
        }

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            Stream stream = this.service.Open(this.FullName, access, options);
            this.Refresh();
            return stream;
        }
    }

    /// <summary>
    /// A folder on the device.
    /// </summary>
    public class AFCDirectoryInfo : AFCFileSystemInfo, IMutableDirectoryInfo
    {
        public AFCDirectoryInfo(AFCFileService service, string path)
            : base(service, path)
        {
        }

        private string ChildPath(string name)
        {
            return UnixPath.Combine(this.FullName, name);
        }

        public AFCFileInfo GetFile(string fileName)
        {
            return new AFCFileInfo(this.service, this.ChildPath(fileName));
        }

        public AFCDirectoryInfo GetDirectory(string directoryName)
        {
            return new AFCDirectoryInfo(this.service, this.ChildPath(directoryName));
        }

        IMutableFileInfo IMutableDirectoryInfo.GetFile(string fileName)
        {
            return this.GetFile(fileName);
        }

        IMutableDirectoryInfo IMutableDirectoryInfo.GetDirectory(string directoryName)
        {
            return this.GetDirectory(directoryName);
        }

        IFileInfo IDirectoryInfo.GetFile(string fileName)
        {
            return this.GetFile(fileName);
        }

        IDirectoryInfo IDirectoryInfo.GetDirectory(string directoryName)
        {
            return this.GetDirectory(directoryName);
        }

        public FileSystemType GetItemType(string itemName)
        {
            return this.service.GetItemType(this.ChildPath(itemName));
        }

        public IFileSystemInfo GetItem(string itemName, FileSystemType expectFileType)
        {
            return this.service.GetItemInfo(this.ChildPath(itemName), expectFileType);
        }

        public ICollection<IFileSystemInfo> GetContents(SearchContentOptions searchOptions)
        {
            List<IFileSystemInfo> ret = new List<IFileSystemInfo>();
            foreach (IFileSystemInfo item in this.service.GetFilesInfo(null, this.FullName, AFCFileType.All, false))
            {
                if (SearchContentOptionsHelper.Matching(searchOptions, item.FileType))
                {
                    ret.Add(item);
                }
            }
            return ret;
        }

        public void Create()
        {
            this.service.CreateDirectory(this.FullName);
            this.Refresh();
        }

        public override void Delete()
        {
            this.Delete(false);
        }

        public void Delete(bool recursive)
        {
            this.service.DeleteDirectory(this.FullName, recursive);
            this.Refresh();
        }
    }
}
