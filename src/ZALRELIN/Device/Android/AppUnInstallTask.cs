/*
 * Uninstalls a package from one device by running an ADBShellUninstallTask as a child of this task
 * and returning its success. If that run throws AdbDeviceOfflineException, the task is completed
 * as a failure with that exception attached.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    public class AppUninstallTask : AsyncReadLineTask
    {
        string deviceSN;
        string packageName;
        AndroidAppUninstallOptions options;

        public AppUninstallTask(string deviceSN, string packageName, AndroidAppUninstallOptions options, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.deviceSN = deviceSN;
            this.packageName = packageName;
            this.options = options;
        }

        protected override bool OnWork(object userState)
        {
            // A null or empty serial skips the uninstall and returns the base task's current
            // IsSuccess.
            if (!string.IsNullOrEmpty(deviceSN))
            {
                int startTicks = Environment.TickCount;

                while (true)
                {
                    try
                    {
                        ADBShellUninstallTask task = new ADBShellUninstallTask(deviceSN, packageName, options, null, null);

                        return base.ExecuteTask(task);
                    }
                    catch (AdbDeviceOfflineException ex)
                    {
                        // The offline exception is reported through DoComplete with success false,
                        // and the loop exits to return IsSuccess.
                        OnCompleted(SyncResult.Failure, ex);
                        break;
                    }
                }
            }

            return IsSuccess;
        }

        protected void OnCompleted(SyncResult syncState)
        {
            OnCompleted(syncState, null);
        }

        private void OnCompleted(SyncResult result, Exception exception)
        {
            // Only SyncResult.Completed counts as success; every other result completes the task
            // as failed.
            base.DoComplete(result == SyncResult.Completed, exception);
        }
    }
}
