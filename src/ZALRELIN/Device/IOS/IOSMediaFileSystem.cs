using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The media folder of an iOS device as the drive of an iPod (the file system the media
    /// library works on): paths under root, and the library's paths in the form its database
    /// keeps them ("/iTunes_Control/Music/F00/ABCD.mp3"), are the device's, reached over AFC
    /// (root itself is the AFC root, /var/mobile/Media); any other path is a local file of the
    /// computer (the library's working copies). As on a drive, failures give false, null or
    /// Stream.Null.
    /// </summary>
    internal class IOSMediaFileSystem : IFileSystem
    {
        private readonly AMDevice device;
        private readonly string root;
        private readonly string controlFolder;

        public IOSMediaFileSystem(AMDevice device, string root, string controlFolder)
        {
            this.device = device;
            this.root = Normalize(root).TrimEnd('/');
            this.controlFolder = "/" + controlFolder + "/";
        }

        private static string Normalize(string path)
        {
            return (path ?? string.Empty).Replace('\\', '/');
        }

        /// <summary>
        /// The device path of a path under root, or null for a local path.
        /// </summary>
        private string ToDevice(string path)
        {
            string normal = Normalize(path);
            if (string.Equals(normal, this.root, StringComparison.OrdinalIgnoreCase))
            {
                return "/";
            }
            if (normal.StartsWith(this.root + "/", StringComparison.OrdinalIgnoreCase))
            {
                return normal.Substring(this.root.Length);
            }
            return normal.StartsWith(this.controlFolder, StringComparison.OrdinalIgnoreCase) ? normal : null;
        }

        private string FromDevice(string devicePath)
        {
            return this.root + devicePath;
        }

        private AFCFileService Service
        {
            get { return IOSDeviceFileManager.ServiceOf(this.device); }
        }

        public bool GetFileInfo(out DevFileInfo info, string filePath)
        {
            info = new DevFileInfo();
            info.Path = filePath;
            info.Name = UnixPath.GetFileName(Normalize(filePath));
            try
            {
                string devicePath = ToDevice(filePath);
                if (devicePath == null)
                {
                    if (Directory.Exists(filePath))
                    {
                        info.Type = FileType.Folder;
                        return true;
                    }
                    if (File.Exists(filePath))
                    {
                        info.Type = FileType.File;
                        info.Size = new FileInfo(filePath).Length;
                        return true;
                    }
                    return false;
                }
                AFCFileInfo afcInfo = this.Service.GetFileInfo(devicePath);
                if (afcInfo == null || !afcInfo.Exists)
                {
                    return false;
                }
                info.Type = afcInfo.Type == AFCFileType.Directory ? FileType.Folder : FileType.File;
                info.Size = afcInfo.Length;
                info.createTime = afcInfo.CreationTime;
                info.modifyTime = afcInfo.LastWriteTime;
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetFileInfo " + filePath + " error: ", ex);
                return false;
            }
        }

        public Stream Open(string filePath, OpenMode type)
        {
            return Open(filePath, type, 0, -1);
        }

        /// <summary>
        /// A window of the file from offset, length bytes long (length below zero: to the end).
        /// </summary>
        public Stream Open(string path, OpenMode openMode, long offset, long length)
        {
            try
            {
                string devicePath = ToDevice(path);
                if (devicePath == null)
                {
                    FileMode mode = openMode == OpenMode.WriteNew ? FileMode.Create : openMode == OpenMode.Additional ? FileMode.Append : FileMode.Open;
                    FileAccess access = openMode == OpenMode.ReadOnly || openMode == OpenMode.None ? FileAccess.Read
                        : openMode == OpenMode.Additional ? FileAccess.Write : FileAccess.ReadWrite;
                    FileStream local = new FileStream(path, mode, access);
                    if (offset > 0)
                    {
                        local.Position = offset;
                    }
                    return local;
                }
                AFCFileMode afcMode;
                switch (openMode)
                {
                    case OpenMode.ReadWrite:
                        afcMode = AFCFileMode.ReadWrite;
                        break;
                    case OpenMode.WriteNew:
                        afcMode = AFCFileMode.WriteNew;
                        break;
                    case OpenMode.Additional:
                        afcMode = AFCFileMode.Append;
                        break;
                    default:
                        afcMode = AFCFileMode.ReadOnly;
                        break;
                }
                return length < 0 ? this.Service.Open(devicePath, afcMode) : this.Service.Open(devicePath, afcMode, offset, length);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Open " + path + " error: ", ex);
                return Stream.Null;
            }
        }

        public Stream Create(string filePath)
        {
            return Open(filePath, OpenMode.WriteNew);
        }

        public string[] GetFiles(string directory)
        {
            return GetFiles(directory, FileType.File);
        }

        public string[] GetDirectories(string directory)
        {
            return GetFiles(directory, FileType.Folder);
        }

        public string[] GetFiles(string directory, FileType fileType)
        {
            string devicePath = ToDevice(directory);
            List<string> result = new List<string>();
            try
            {
                if (devicePath == null)
                {
                    if ((fileType & FileType.File) == FileType.File)
                    {
                        result.AddRange(Directory.GetFiles(directory));
                    }
                    if ((fileType & FileType.Folder) == FileType.Folder)
                    {
                        result.AddRange(Directory.GetDirectories(directory));
                    }
                    return result.ToArray();
                }
                AFCFileType afcType = AFCFileType.None;
                if ((fileType & FileType.File) == FileType.File)
                {
                    afcType |= AFCFileType.File;
                }
                if ((fileType & FileType.Folder) == FileType.Folder)
                {
                    afcType |= AFCFileType.Directory;
                }
                foreach (string item in this.Service.GetFiles(devicePath, afcType))
                {
                    result.Add(FromDevice(item));
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetFiles " + directory + " error: ", ex);
            }
            return result.ToArray();
        }

        public string[] GetDirectorAllFiles(string fPath)
        {
            List<string> result = new List<string>(GetFiles(fPath));
            foreach (string dir in GetDirectories(fPath))
            {
                result.AddRange(GetDirectorAllFiles(dir));
            }
            return result.ToArray();
        }

        public bool CreateDirectory(string directory)
        {
            string devicePath = ToDevice(directory);
            if (devicePath == null)
            {
                return Directory.CreateDirectory(directory).Exists;
            }
            return this.Service.DirectoryExists(devicePath) || this.Service.CreateDirectory(devicePath);
        }

        public bool DeleteDirectory(string directory)
        {
            string devicePath = ToDevice(directory);
            if (devicePath == null)
            {
                Directory.Delete(directory, true);
                return true;
            }
            return this.Service.DeleteDirectory(devicePath, true);
        }

        public bool DirectoryExists(string directory)
        {
            string devicePath = ToDevice(directory);
            return devicePath == null ? Directory.Exists(directory) : this.Service.DirectoryExists(devicePath);
        }

        public bool DeleteFile(string filePath)
        {
            string devicePath = ToDevice(filePath);
            if (devicePath == null)
            {
                File.Delete(filePath);
                return true;
            }
            return this.Service.DeleteFile(devicePath);
        }

        public bool FileExists(string filePath)
        {
            string devicePath = ToDevice(filePath);
            return devicePath == null ? File.Exists(filePath) : this.Service.FileExists(devicePath);
        }

        public bool Rename(string filePath, string name)
        {
            string devicePath = ToDevice(filePath);
            if (devicePath == null)
            {
                File.Move(filePath, Path.Combine(Path.GetDirectoryName(filePath), name));
                return true;
            }
            return this.Service.Rename(devicePath, name);
        }

        /// <summary>
        /// The device's AFC service belongs to the device, which closes it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
