/*
 * Moves an installed app between install locations by running an ADBShellInstallTask as a child of
 * this task. It reports success only when that child runs and its lowercased combined output
 * contains "success". Output containing "device offline" throws AdbDeviceOfflineException instead
 * of returning.
 */
using System;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    public class AppMovePlaceTask : AsyncReadLineTask
    {
        string deviceSN;
        AndroidAppInstallOptions options;
        AndroidAppInstallMedia installMedia;
        string packageName;

        internal AppMovePlaceTask(string deviceSN, string packageName, AndroidAppInstallMedia installMedia, AndroidAppInstallOptions options, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.options = options;
            this.packageName = packageName;
            this.installMedia = installMedia;
            this.deviceSN = deviceSN;
        }

        protected override bool OnWork(object userState)
        {
            // Stays false unless the child runs and its output reports success; a child that fails
            // to run yields false without any output checks.
            bool ret = false;

                StringBuilder sb = new StringBuilder();
                string output = string.Empty;

                ADBShellInstallTask task = new ADBShellInstallTask(deviceSN, packageName, installMedia, options, null, null);
                if (base.ExecuteTask(task))
                {
                    output = task.Result + Environment.NewLine + task.ErrorText;
                    System.Diagnostics.Trace.WriteLine("ADB move App place : " + ErrorText);

                    if (output != null)
                    {
                        output = output.ToLower();

                        if (output.Contains("device offline"))
                        {
                            throw new AdbDeviceOfflineException();
                        }
                        else if (output.Contains("success"))
                        {
                            ret = true;
                        }
                        // Looks for the first line starting with "failure " and strips the
                        // brackets, e.g. "failure [insufficient_storage]" gives
                        // insufficient_storage.
                        string[] contents = output.Split(new string[]{Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string info in contents)
                        {
                            if (info.StartsWith("failure "))
                            {
                                sb.Append(info.Substring("failure ".Length).TrimStart('[').TrimEnd(']'));
                                break;
                            }
                        }

                        if (sb.Length > 0)
                        {
                            output = sb.ToString();
                        }
                    }
                }

            return ret;
        }

    }
}
