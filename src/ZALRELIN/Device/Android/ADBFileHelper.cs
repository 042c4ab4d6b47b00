using System;

using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// File work on the device over adb, for when the phone-side program cannot do it: the push
    /// and pull run over the adb sync service, the rest as shell commands. Each task is started
    /// before it is returned, so a caller can wait for it or execute it as a child.
    /// </summary>
    internal static class ADBFileHelper
    {
        /// <summary>
        /// Sends a local file to the device path.
        /// </summary>
        public static AsyncTask PushFile(string deviceSn, string localPath, string remotePath)
        {
            return Start(new ADBPushFileTask(deviceSn, localPath, remotePath, false, null, null));
        }

        public static AsyncTask PushFile(string deviceSn, IFileProvider source, string remotePath, bool copyAttrs)
        {
            return Start(new ADBPushFileTask(deviceSn, source, remotePath, copyAttrs, null, null));
        }

        /// <summary>
        /// Fetches the device file into the storage.
        /// </summary>
        public static AsyncTask PullFile(string deviceSn, string remotePath, IFileConsumer storage, bool copyAttrs)
        {
            return Start(new ADBPullFileTask(deviceSn, remotePath, storage, copyAttrs, null, null));
        }

        /// <summary>
        /// Makes the folder and any missing parents.
        /// </summary>
        public static AsyncTask CreateDirectory(string deviceSn, string path, SyncCompletedHandler completed, object userState)
        {
            return Start(new ADBCreateDirectoryTask(deviceSn, path, true, completed, userState));
        }

        /// <summary>
        /// Removes the folder with everything in it.
        /// </summary>
        public static AsyncTask DeleteDirectory(string deviceSn, string path, SyncCompletedHandler completed, object userState)
        {
            return Start(new ADBDeleteFileTask(deviceSn, path, true, completed, userState));
        }

        public static AsyncTask DeleteFile(string deviceSn, string path)
        {
            return DeleteFile(deviceSn, path, null, null);
        }

        public static AsyncTask DeleteFile(string deviceSn, string path, SyncCompletedHandler completed, object userState)
        {
            return Start(new ADBDeleteFileTask(deviceSn, path, false, completed, userState));
        }

        /// <summary>
        /// Renames the file within its folder; only the file name of newName is used.
        /// </summary>
        public static AsyncTask RenameFile(string deviceSn, string path, string newName)
        {
            return RenameFile(deviceSn, path, newName, null, null);
        }

        public static AsyncTask RenameFile(string deviceSn, string path, string newName, SyncCompletedHandler completed, object userState)
        {
            return Start(new ADBRenameFileTask(deviceSn, path, newName, completed, userState));
        }

        private static AsyncTask Start(AsyncTask task)
        {
            task.Start();
            return task;
        }
    }
}
