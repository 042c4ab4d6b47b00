/*
 * Exposes device file access as plain local file-system operations: Open maps access modes onto
 * System.IO.File calls, GetFile and PutFile start asynchronous copies between a local file and a
 * caller's consumer or provider, and Path supplies a combiner that tolerates null parts.
 */
namespace ZALRELIN.Device.WinPhone {
    using System;
    using System.IO;
    using System.Security.Authentication;
    
    class FileManager : IFileManager, IMobileResManager {
        private WinPhoneBackupDevice device;
        private object SyncObj = new Object();
        public FileManager(WinPhoneBackupDevice device) {
            this.device = device;
        }
        public void Close() {
        }
        /// <summary>
        /// 返回文件访问路径管理操作.
        /// </summary>
        public IDevicePath Path {
            get {
                // A new DevicePath is built on every read; it holds no state.
                return new DevicePath();
            }
        }
        public Stream Open(string deviceFile, FileStreamAccess access, FileOptions options) {
            // Write and ReadWrite both use create semantics, so an existing file is truncated;
            // ReadWrite still lets other readers open it through FileShare.Read. Unknown access
            // values yield null.
            switch (access) {
                case FileStreamAccess.Read:
                    return File.OpenRead(deviceFile);
                case FileStreamAccess.Write:
                    return File.Create(deviceFile);
                case FileStreamAccess.ReadWrite:
                    return File.Open(deviceFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                default:
                    return null;
            }
        }
        public IAsyncTask GetFile(string deviceFile, IFileConsumer storage, SyncCompletedHandler completed, object userState) {
            // The task is started before it is returned, so callers only wait for or observe
            // completion.
            AsyncTask task = IFileProviderHelper.CopyToAsync(FileProvider.FromFile(deviceFile), storage, completed, userState);
            task.Start();
            return task;
        }
        public IAsyncTask PutFile(string deviceFile, IFileProvider source, SyncCompletedHandler completed, object userState) {
            AsyncTask task = IFileProviderHelper.CopyToAsync(source, FileConsumer.FromFile(deviceFile), completed, userState);
            task.Start();
            return task; 
        }
        class DevicePath : IDevicePath {
            public string Combine(string path1, string path2) {
                // Null parts are dropped instead of passed on: (null, "b") gives "b" and (null,
                // null) gives an empty string.
                if (path1 != null && path2 != null)
                    return System.IO.Path.Combine(path1, path2);
                else if (path1 != null)
                    return path1;
                else if (path2 != null)
                    return path2;
                else
                    return String.Empty;
            }
            public char DirectorySeparatorChar {
                get {
                    return System.IO.Path.DirectorySeparatorChar;
                }
            }
        }
    }
}
