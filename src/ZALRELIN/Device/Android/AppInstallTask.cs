/*
 * Installs an APK on one device by running an ADBInstallTask as a child of this task. When the
 * install fails, it maps the child's combined output and error text to this task's ErrorText and
 * ErrorCode by case-insensitive substring matching. The first matching pattern decides the error,
 * and every failure path ends with false.
 */
using System;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    public class AppInstallTask : AsyncReadLineTask
    {
        string deviceSN;
        AndroidAppInstallOptions options;
        AndroidAppInstallMedia installMedia;
        IFileProvider source;

        internal AppInstallTask(string deviceSN, IFileProvider source, AndroidAppInstallMedia installMedia, AndroidAppInstallOptions options, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.options = options;
            this.source = source;
            this.installMedia = installMedia;
            this.deviceSN = deviceSN;
        }

        protected override bool OnWork(object userState)
        {
            // The file name is logged before the serial is checked, so a null source throws here.
            Loger.WriteLine("installing app : " + source.GetFileName(), LogLevel.InfoFile);

            // With a null serial nothing is installed and the base task's current IsSuccess is
            // returned.
            if (deviceSN != null)
            {
                // A missing or zero-length source fails at once without setting ErrorText or
                // ErrorCode.
                if (!source.Exists || source.Length == 0)
                {
                    return false;
                }

                int startTicks = Environment.TickCount;

                string output = string.Empty;
                StringBuilder sb = new StringBuilder();

                // Every path through the loop body returns, so at most one ADBInstallTask runs per
                // call.
                while (!IsCancelled)
                {
                    sb.Length = 0;
                    ADBInstallTask task = new ADBInstallTask(deviceSN, source, installMedia, options, null, null);

                    if (base.ExecuteTask(task))
                    {
                        return true;
                    }

                    // Result and ErrorText are joined so that messages from either source can be
                    // matched below.
                    output = task.Result + Environment.NewLine + task.ErrorText;
                    System.Diagnostics.Trace.WriteLine("ADB install App: " + output);

                    if (output != null)
                    {
                        // Lowercasing makes the matching case-insensitive, e.g. "error: device
                        // offline" sets ErrorText to "device offline" and the DEVICE_OFFLINE code.
                        output = output.Trim().ToLower();

                        if (output.Contains("device offline"))
                        {
                            ErrorText = "device offline";
                            ErrorCode = AndroidExceptionErrorCodeRange.DEVICE_OFFLINE;
                            return false;
                        }
                        else if (output.Contains("device not found"))
                        {
                            ErrorText = "device not found";
                            ErrorCode = AndroidExceptionErrorCodeRange.DEVICE_NOT_FOUND;
                            return false;
                        }
                        else if (output.Contains("cannot connect to daemon"))
                        {
                            output = "protocol failure";
                            return false;
                        }
                        else if (output.Contains("install failed invalid uri"))
                        {
                            ErrorCode = AndroidExceptionErrorCodeRange.INSTALL_FAILED_INVALID_URI;
                            return false;
                        }
                        else if (output.Contains("failed to copy"))
                        {
                            // A copy failure that mentions neither permission nor space still
                            // returns false, but leaves ErrorText and ErrorCode unchanged.
                            if (output.Contains("permission denied"))
                            {
                                ErrorText = "permission denied";
                                ErrorCode = AndroidExceptionErrorCodeRange.FAILED_TO_COPY;
                            }
                            else if (output.Contains("no space left on device"))
                            {
                                ErrorText = "Insufficient storage space";
                                ErrorCode = AndroidExceptionErrorCodeRange.INSUFFICIENT_STORAGE_SPACE;
                            }

                            return false;
                        }
                        else if (sb.Length > 0)
                        {
                            output = sb.ToString();
                            break;
                        }
                        else
                        {
                            if (!output.Contains("failure"))
                            {
                                output = string.Empty;
                            }
                        }
                    }

                    return false;
                }
            }

            return IsSuccess;
        }

        void task_NewOutputLine(object sender, AsyncTaskReadLineEventArgs e)
        {
            // Cancels the whole install once the child prints the exact trimmed line "- waiting
            // for device -".
            if (e.Result.Trim() == "- waiting for device -")
            {
                this.Cancel();
            }
        }
    }
}
