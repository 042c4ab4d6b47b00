/*
 * Describes one file or folder, built either from a device reply node (a property query or a
 * directory listing) or from a local FileInfo or DirectoryInfo, and exposes it through read-only
 * IDeviceFileInfo getters. Each constructor fills the fields once and nothing changes them
 * afterwards. Whether the entry is a folder, a shortcut or a regular file is settled at
 * construction from the node's flags or from which local type was passed in.
 */
using System;
using System.IO;

using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    class AndroidFileInfo : IDeviceFileInfo
    {
        string fileName;
        string filePath;

        long fileSize;
        /// <summary>
        /// Starts with no flags; constructors OR in the read and write bits they find.
        /// </summary>
        FileAttribute attrs;

        bool hasChildFolder;
        DateTime creationTime;
        DateTime lastWriteTime;
        string shorCutPath;
        FileSystemType fileType;

        /// <summary>
        /// Built from a property-query node, whose path is used exactly as sent. A non-folder with
        /// a non-empty shortcut path becomes FileShortCut, while a folder stays Directory even if
        /// it has one. hasChildFolder is not set here, so it stays false.
        /// </summary>
        public AndroidFileInfo(FilePropResponse.FilePropNode node)
        {
            this.fileName = UnixPath.GetFileName(node.name);
            this.filePath = node.path;
            this.fileSize = node.length;
            this.creationTime = AndroidUtils.UTCToDateTime(node.addtime);
            this.lastWriteTime = AndroidUtils.UTCToDateTime(node.lastmodified);

            if (node.canread)
                attrs |= FileAttribute.NormalR;
            if (node.canwrite)
                attrs |= FileAttribute.NormalW;

            this.shorCutPath = node.shortcutpath;
            if (node.isdir)
                this.fileType = FileSystemType.Directory;
            else
            {
                if (!string.IsNullOrEmpty(node.shortcutpath))
                    this.fileType = FileSystemType.FileShortCut;
                else
                    this.fileType = FileSystemType.Regularfile;
            }
        }

        /// <summary>
        /// Built from a listing node, which carries only a name, so the full path is rebuilt from
        /// the listed folder with UnixPath.Combine; with a null parentPath the bare name becomes
        /// the path. Unlike the property-node constructor, a node with a shortcut path is still
        /// classed Regularfile here, and haschild is copied.
        /// </summary>
        public AndroidFileInfo(FileResponse.FileNode node, string parentPath)
        {
            this.fileName = UnixPath.GetFileName(node.name);
            if (parentPath != null)
                this.filePath = UnixPath.Combine(parentPath, node.name);
            else
                this.filePath = node.name;
            this.fileSize = node.length;
            this.creationTime = AndroidUtils.UTCToDateTime(node.addtime);
            this.lastWriteTime = AndroidUtils.UTCToDateTime(node.lastmodified);

            if (node.canread)
                attrs |= FileAttribute.NormalR;
            if (node.canwrite)
                attrs |= FileAttribute.NormalW;

            this.shorCutPath = node.shortcutpath;
            this.hasChildFolder = node.haschild;

            if (node.isdir)
                this.fileType = FileSystemType.Directory;
            else
                this.fileType = FileSystemType.Regularfile;
        }

        /// <summary>
        /// Local file: always readable, and writable only when not read-only. Times come from
        /// FileInfo as local times; shortcut path and hasChildFolder keep their defaults.
        /// </summary>
        public AndroidFileInfo(FileInfo fileInfo)
        {
            this.fileName = fileInfo.Name;
            this.filePath = fileInfo.FullName;
            this.fileSize = fileInfo.Length;
            this.attrs = FileAttribute.NormalR;
            if (!fileInfo.IsReadOnly)
                this.attrs |= FileAttribute.NormalW;
            this.creationTime = fileInfo.CreationTime;
            this.lastWriteTime = fileInfo.LastWriteTime;
            this.fileType = FileSystemType.Regularfile;
        }

        /// <summary>
        /// Local folder: size is fixed at 0 and both read and write flags are set whatever the real
        /// permissions are.
        /// </summary>
        public AndroidFileInfo(DirectoryInfo dirInfo)
        {
            this.fileName = dirInfo.Name;
            this.filePath = dirInfo.FullName;
            this.fileSize = 0;
            this.attrs = FileAttribute.NormalR | FileAttribute.NormalW;
            this.creationTime = dirInfo.CreationTime;
            this.lastWriteTime = dirInfo.LastWriteTime;
            this.fileType = FileSystemType.Directory;
        }

        /// <summary>
        /// Only path and name are set; size stays 0, times stay DateTime.MinValue, attrs has no
        /// flags and fileType keeps its default enum value.
        /// </summary>
        public AndroidFileInfo(string filePath)
        {
            this.filePath = filePath;
            this.fileName = UnixPath.GetFileName(filePath);
        }

        public string Name
        {
            get { return fileName; }
        }

        public string Path
        {
            get { return filePath; }
        }

        public long Length
        {
            get { return fileSize; }
        }

        public FileAttribute FileAttributes
        {
            get { return attrs; }
        }

        public DateTime CreationTime
        {
            get { return creationTime; }
        }

        public DateTime LastWriteTime
        {
            get { return lastWriteTime; }
        }

        public bool IsFolder
        {
            get { return fileType == FileSystemType.Directory; }
        }

        public string ShortCutPath
        {
            get { return shorCutPath; }
        }

        public bool HasChildFolder
        {
            get { return hasChildFolder; }
        }

        public FileSystemType FileType
        {
            get { return fileType; }
        }
    }
}
