/*
 * Brings the MGA daemon on the device up to the version held in the common daemon directory and
 * then starts it over ADB. After a 5-second pause it refreshes the daemon file with
 * DaemonFileUpdateTask, reads the installed package's version code through AdbHelper, and installs
 * only when the file is newer. A failed install is followed by an uninstall and one more attempt.
 */
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// updating the mobilego android daemon.
    /// </summary>
    internal class CheckUpdateMGATask : AsyncTask
    {
        private AndroidDevice device;
        public CheckUpdateMGATask(AndroidDevice device, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
        }

        protected override bool OnWork(object workUserState)
        {
            Sleep(5000); // just check, it can wait for a while
            ZALRELIN.Common.Loger.WriteLine("DCDC : updating MGA.....", ZALRELIN.Common.LogLevel.Debug);

            bool result = false;
            DaemonConfig daemonConfig = DaemonConfig.FromConfig(DaemonType.MGA);
            DaemonFileUpdateTask updateTask = new DaemonFileUpdateTask(daemonConfig);
            if (ExecuteTask(updateTask))
            {
                string version;
                int versionCode;
                // The device is addressed by its PSN; the install decision compares against
                // whatever version code this query returns.
                AdbHelper.GetPackageVersion(null, device.DeviceInfo.PSN, daemonConfig.PackageName, out version, out versionCode);
                if (updateTask.CommonVersion.VersionCode > versionCode)
                {
                    result = InstallApp(updateTask.CommonVersion.Path);
                    if (!result)
                    {
                        // maybe found MGA is bundle app. try to uninstall again, it will retry install.
                        AppUninstallTask appUninstallTask = new AppUninstallTask(device.Connection.DeviceInfo.PSN, daemonConfig.PackageName, AndroidAppUninstallOptions.None, null, null);
                        if (ExecuteTask(appUninstallTask))
                        {
                            result = InstallApp(updateTask.CommonVersion.Path);
                        }
                    }
                    Sleep(3000); // just check, it can wait for a while.					
                }

                // StartUp runs after every successful file update, whether or not an install
                // happened; its result does not affect the return value, which is true only if an
                // install succeeded.
                StartUpResult startResult = ZALRELIN.Device.Android.AdbHelper.StartUp(daemonConfig.StartWindow, device.Connection.DeviceInfo.PSN, this);
            }
            return result;
        }

        private bool InstallApp(string appPath)
        {
            AsyncTask task = device.DaemonManager.GetInstallTask(appPath, AppInstallOptions.Default, null, null);
            return ExecuteTask(task);
        }
    }
}
