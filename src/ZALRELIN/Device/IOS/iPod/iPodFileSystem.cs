/*
 * Offers the IFileSystem operations over a device that is reachable as a local folder: file info,
 * opening and creating streams, listing, creating, deleting and renaming entries. Each method
 * first turns a '/'-separated device path into the platform form with Rbevel2Bevel. It then uses
 * that path as is when it already names an existing local entry, and otherwise resolves it under
 * deviceRootPath, which the constructor takes from the device. Most methods catch errors, log
 * them, and report failure as false, null or Stream.Null rather than throwing. Streams handed out
 * belong to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.iPod
{
    internal class iPodFileSystem : ZALRELIN.Device.IOS.IFileSystem, IDisposable
    {
        /// <summary>
        /// Local folder that device-relative paths are joined to; it is fixed when the object is
        /// built.
        /// </summary>
        private string deviceRootPath;//设备的路径
        public iPodFileSystem(iPodDevice ipod)
        {
            deviceRootPath = ipod.DevicePath;
        }
        public bool GetFileInfo(out DevFileInfo info, string filePath)
        {
            // info is assigned first so the out parameter is set even on failure; Path and Name
            // keep the caller's original '/'-style path.
            info = new DevFileInfo();

            try
            {
                info.Path = filePath;
                info.Name = Path.GetFileName(filePath);

                //这里将拿到的路径从URL格式转为WIN形式
                string startPath = string.Empty;
                Rbevel2Bevel(filePath, out filePath);

                if (File.Exists(filePath))
                {
                    startPath = filePath;
                }
                else
                {
                    startPath = Path.Combine(deviceRootPath, filePath);
                }

                // Both files and folders are accepted, and FileInfo is then used only to read the
                // attributes and, for files, the length.
                if (FileExists(startPath) || DirectoryExists(startPath))
                {
                    FileInfo fileInfo = new FileInfo(startPath);
                    if ((fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        // Folders keep the default Size.
                        info.Type = FileType.Folder;
                    }
                    else
                    {
                        info.Type = FileType.File;
                        info.Size = fileInfo.Length;
                    }
                    return true;
                }
            }
            catch(Exception ex)
            {
                Loger.WriteLine(string.Format("{0} GetFileInfo(2 param) error is: {1}", filePath, ex), LogLevel.ERROR);
                return false;
            }

            // Reached when the path matches neither a file nor a folder.
            return false;
        }

        public Stream Open(string fPath, OpenMode type)
        {
            Rbevel2Bevel(fPath, out fPath);
            string startPath = string.Empty;
            if (File.Exists(fPath))
            {
                startPath = fPath;
            }
            else
            {
                startPath = Path.Combine(deviceRootPath, fPath);
            }

            Stream stream = Stream.Null;
            try
            {
                // ReadOnly and None open the same way: the file must exist, access is read-only,
                // and other readers may share it.
                switch (type)
                {
                    case OpenMode.ReadOnly:

                        stream = new FileStream(
                            startPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        break;
                    // Append mode allows write access only. Any other access makes the FileStream
                    // constructor throw an ArgumentException.
                    case OpenMode.Additional:
                        stream = new FileStream(
                           startPath, FileMode.Append, FileAccess.Write);
                        break;
                    // ReadWrite needs an existing file; WriteNew creates or empties the file and
                    // shuts out every other opener.
                    case OpenMode.ReadWrite:
                        stream = new FileStream(
                          startPath, FileMode.Open, FileAccess.ReadWrite);
                        break;
                    case OpenMode.WriteNew:
                        stream = new FileStream(
                          startPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                        break;
                    case OpenMode.None:
                        stream = new FileStream(
                            startPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        break;
                    // A mode not listed leaves Stream.Null, so callers must compare the result
                    // with Stream.Null, not with null.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                stream = Stream.Null;
                Loger.WriteLine(@"iPodFileSystem Stream Open(2 param) error is: " + ex.Message, LogLevel.ERROR);
            }
            return stream;
        }

        public Stream Open(string fPath, OpenMode openMode, long offset, long length)
        {
            try
            {
                Rbevel2Bevel(fPath, out fPath);
                string startPath = string.Empty;
                if (File.Exists(fPath))
                {
                    startPath = fPath;
                }
                else
                {
                    startPath = Path.Combine(deviceRootPath, fPath);
                }
                Stream fileStream = this.Open(startPath, openMode);
                // The inner Open never returns null. It reports failure with Stream.Null.
                if (fileStream != Stream.Null)
                {
                    // The requested range is copied into memory and the file is closed at once, so
                    // the caller gets a MemoryStream exactly length bytes long; for example,
                    // offset 512 and length 1024 request bytes 512 to 1535.
                    byte[] buffer = new byte[length];
                    fileStream.Seek(offset, SeekOrigin.Begin);
                    fileStream.Read(buffer, 0, (int)length);
                    fileStream.Dispose();
                    return new MemoryStream(buffer);
                }
                return Stream.Null;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(@"iPodFileSystem Stream Open(4 param) error is: " + ex.Message, LogLevel.ERROR);
                // Any failure, such as a negative offset or length, is logged and gives
                // Stream.Null.
                return Stream.Null;
            }
        }

        public Stream Create(string fPath)
        {
            Rbevel2Bevel(fPath, out fPath);
            string startPath = string.Empty;
            if (File.Exists(fPath))
            {
                startPath = fPath;
            }
            else
            {
                startPath = Path.Combine(deviceRootPath, fPath);
            }
            try
            {
                // FileMode.Create makes a new file or empties an existing one.
                return new FileStream(startPath, FileMode.Create, FileAccess.ReadWrite);
            }
            catch (Exception ex)
            {
                Loger.WriteLine(@"iPodFileSystem Stream Stream Create(1 param) error is: " + ex.Message, LogLevel.ERROR);
                return Stream.Null;
            }
        }

        public string[] GetFiles(string fPath)
        {
            Rbevel2Bevel(fPath, out fPath);
            string startPath = string.Empty;
            // Listing methods test Directory.Exists to decide whether the path is already local,
            // while the file methods test File.Exists.
            if (Directory.Exists(fPath))
            {
                startPath = fPath;
            }
            else
            {
                startPath = Path.Combine(deviceRootPath, fPath);
            }
            try
            {
                // Returns the full paths of files directly inside the folder, or null (not an
                // empty array) when the folder is missing or the listing fails.
                if (Directory.Exists(startPath))
                {
                    List<string> pathList = new List<string>();
                    DirectoryInfo dir = new DirectoryInfo(startPath);
                    FileInfo[] fileArray = dir.GetFiles("*", SearchOption.TopDirectoryOnly);
                    foreach (FileInfo fi in fileArray)
                    {
                        pathList.Add(fi.FullName);
                    }
                    return pathList.ToArray();
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(@"iPodFileSystem Stream  GetFiles(1 param) error is: " + ex.Message, LogLevel.ERROR);
                return null;
            }
            return null;
        }

        public string[] GetDirectorAllFiles(string fPath)
        {
            Rbevel2Bevel(fPath, out fPath);
            string startPath = string.Empty;
            if (Directory.Exists(fPath))
            {
                startPath = fPath;
            }
            else
            {
                startPath = Path.Combine(deviceRootPath, fPath);
            }
            // This method has no try/catch, so listing errors reach the caller; subfolders are
            // searched recursively, and a missing folder gives null.
            if (Directory.Exists(startPath))
            {
                return Directory.GetFiles(startPath, "*.*", SearchOption.AllDirectories);
            }
            return null;
        }

        public string[] GetDirectories(string fPath)
        {
            Rbevel2Bevel(fPath, out fPath);
            string startPath = string.Empty;
            if (Directory.Exists(fPath))
            {
                startPath = fPath;
            }
            else
            {
                startPath = Path.Combine(deviceRootPath, fPath);
            }
            try
            {
                if (Directory.Exists(startPath))
                {
                    // Full paths of the immediate subfolders only.
                    return Directory.GetDirectories(startPath);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(@"iPodFileSystem Stream  GetDirectories(1 param) error is: " + ex.Message, LogLevel.ERROR);
            }
            return null;
        }

        public string[] GetFiles(string path, FileType fileType)
        {
            Rbevel2Bevel(path, out path);
            string startPath = string.Empty;
            if (Directory.Exists(path))
            {
                startPath = path;
            }
            else
            {
                startPath = Path.Combine(deviceRootPath, path);
            }
            try
            {
                List<string> pathList = new List<string>();
                // A missing folder gives an empty array here, while the one-argument GetFiles
                // gives null; an exception still gives null.
                if (Directory.Exists(startPath))
                {
                    DirectoryInfo di = new DirectoryInfo(startPath);
                    // FileType is tested as flags, so one call can return folders, files or both,
                    // with folders listed first.
                    if ((fileType & FileType.Folder) == FileType.Folder)
                    {
                        DirectoryInfo[] aryDi = di.GetDirectories("*", SearchOption.TopDirectoryOnly);
                        foreach (DirectoryInfo d in aryDi)
                        {
                            pathList.Add(d.FullName);
                        }
                    }
                    if ((fileType & FileType.File) == FileType.File)
                    {
                        FileInfo[] aryFi = di.GetFiles("*", SearchOption.TopDirectoryOnly);
                        foreach (FileInfo file in aryFi)
                        {
                            pathList.Add(file.FullName);
                        }
                    }
                }
                return pathList.ToArray();
            }
            catch (Exception ex)
            {
                Loger.WriteLine(@"iPodFileSystem Stream  GetFiles(2 param) error is: " + ex.Message, LogLevel.ERROR);
                return null;
            }
        }

        public bool CreateDirectory(string fPath)
        {
            try
            {
                Rbevel2Bevel(fPath, out fPath);
                // The path is always joined to the device root, with no local-existence check;
                // Directory.CreateDirectory also creates missing parent folders and succeeds if
                // the folder already exists.
                Directory.CreateDirectory(Path.Combine(deviceRootPath, fPath));
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(@"iPodFileSystem  CreateDirectory(1 param) error is: " + ex.Message, LogLevel.ERROR);
                return false;
            }
        }

        public bool DeleteDirectory(string fPath)
        {
            try
            {
                Rbevel2Bevel(fPath, out fPath);
                string startPath = string.Empty;
                if (Directory.Exists(fPath))
                {
                    startPath = fPath;
                }
                else
                {
                    startPath = Path.Combine(deviceRootPath, fPath);
                }
                if (Directory.Exists(startPath))
                {
                    // The delete is recursive and removes all contents; a missing folder returns
                    // false without throwing.
                    Directory.Delete(startPath, true);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(@"iPodFileSystem  DeleteDirectory(1 param) error is: " + ex.Message, LogLevel.ERROR);
                return false;
            }
        }

        public bool DirectoryExists(string fPath)
        {
            Rbevel2Bevel(fPath, out fPath);
            string startPath = string.Empty;
            if (Directory.Exists(fPath))
            {
                startPath = fPath;
            }
            else
            {
                startPath = Path.Combine(deviceRootPath, fPath);
            }
            return Directory.Exists(startPath);
        }

        public bool DeleteFile(string fPath)
        {
            try
            {
                Rbevel2Bevel(fPath, out fPath);
                string startPath = string.Empty;
                if (File.Exists(fPath))
                {
                    startPath = fPath;
                }
                else
                {
                    startPath = Path.Combine(deviceRootPath, fPath);
                }
                // A missing file gives false rather than an exception.
                if (File.Exists(startPath))
                {
                    File.Delete(startPath);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(@"iPodFileSystem  DeleteFile(1 param) error is: " + ex.Message, LogLevel.ERROR);
                return false;
            }

        }

        public bool FileExists(string fPath)
        {
            Rbevel2Bevel(fPath, out fPath);
            string startPath = string.Empty;
            if (File.Exists(fPath))
            {
                startPath = fPath;
            }
            else
            {
                startPath = Path.Combine(deviceRootPath, fPath);
            }
            return File.Exists(startPath);
        }

        public bool Rename(string fPath, string name)
        {
            Rbevel2Bevel(fPath, out fPath);
            string path = string.Empty;
            // isfile tells whether the resolved path is a file, so File.Move or Directory.Move is
            // chosen accordingly.
            bool isfile = true;
            // A path that exists locally is used directly, as a file or a folder; otherwise the
            // device-relative path counts as a file unless a folder exists there.
            if (File.Exists(fPath))
            {
                path = fPath;
            }
            else if (Directory.Exists(fPath))
            {
                isfile = false;
                path = fPath;
            }
            else
            {
                path = Path.Combine(deviceRootPath, fPath);
                isfile = !Directory.Exists(path);
            }
            if (File.Exists(path) || Directory.Exists(path))
            {
                try
                {
                    // name is only the new leaf name, so the entry stays in its parent folder; for
                    // example, renaming ...\Music\a.mp3 to b.mp3 gives ...\Music\b.mp3.
                    string destPath = Path.Combine(Path.GetDirectoryName(path), name);
                    if (isfile)
                    {
                        File.Move(path, destPath);
                    }
                    else
                    {
                        Directory.Move(path, destPath);
                    }
                    return true;
                }
                catch (Exception)
                {
                    // Move failures, for example when the target name already exists, return false
                    // without logging.
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Nothing to release: the object holds only the root path, and callers dispose the streams
        /// they get.
        /// </summary>
        public void Dispose()
        {
            
        }

        private void Rbevel2Bevel(string scrpath, out string afterpath)
        {
            // The input comes back unchanged when the platform separator is already '/' or the
            // path is null or empty.
            afterpath = scrpath;
            char ss = Path.DirectorySeparatorChar;
            if ((ss != '/') && !string.IsNullOrEmpty(scrpath))
            {
                // Only one leading '/' is removed, so the result stays relative and Path.Combine
                // appends it to deviceRootPath instead of treating it as rooted; for example,
                // "/Music/a.db" becomes "Music\a.db" on Windows.
                if (scrpath.IndexOf('/') == 0)
                {
                    scrpath = scrpath.Substring(1, scrpath.Length-1);
                }
                afterpath = scrpath.Replace('/', ss);
            }
        }
    }
}
