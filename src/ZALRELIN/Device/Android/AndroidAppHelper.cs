/*
 * Convenience entry points for app management. Each creates an install, uninstall or move task for
 * one device, starts it, and returns it so the caller can wait on it or cancel it. Completion is
 * also reported through the supplied handler and user state.
 */
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    public static partial class AndroidAppHelper
    {
        public static AppUninstallTask UnInstallApp(string deviceSN, string packageName, AndroidAppUninstallOptions options, SyncCompletedHandler completed, object userState)
        {
            AppUninstallTask task = new AppUninstallTask(deviceSN, packageName, options, completed, userState);
            task.Start();
            return task;
        }

        public static AppInstallTask InstallApp(string deviceSN, IFileProvider source, AndroidAppInstallMedia installMedia, AndroidAppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            AppInstallTask task=new AppInstallTask(deviceSN, source, installMedia, options, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// The remotePath argument is passed to the task's packageName parameter.
        /// </summary>
        public static AppMovePlaceTask MoveAppPlace(string deviceSN, string remotePath, AndroidAppInstallMedia installMedia, AndroidAppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            AppMovePlaceTask task = new AppMovePlaceTask(deviceSN, remotePath, installMedia, options, completed, userState);
            task.Start();
            return task;
        }
    }
}
