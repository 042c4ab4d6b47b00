/*
 * Installs an APK that is already stored on the device by sending a pm install shell request over
 * the base class's transport and reading its output. OnWork first checks whether the requested
 * options and media make the device's SDK level matter. If so, it reads the level once per serial
 * into a shared static cache and turns it into two capability flags. DoInstall then builds the
 * command from those flags, sends it, and scans the lowered output lines for a success line, a
 * failure reason or a copy failure. A failure reason is stripped of its install prefixes and
 * underscores and parsed into AndroidAppInstallErrorCode, with zero when it names no member.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Resource;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Runs pm install on an APK already on the device and maps failure text to an error code.
    /// </summary>
    class ADBShellInstallTask : ADBTransportTask
    {
        private string remotePath;
        /// <summary>
        /// Chooses between -s, -f or no location flag; values other than SD, Auto and Memory add
        /// none.
        /// </summary>
        private AndroidAppInstallMedia installMedia;
        private AndroidAppInstallOptions options;

        /// <summary>
        /// Caches each device's SDK level by serial number; the lock guards it across tasks.
        /// </summary>
        static Dictionary<string, int> deviceVersions = new Dictionary<string, int>();

        /// <summary>
        /// Only stores its arguments; no device work happens until OnWork runs.
        /// </summary>
        public ADBShellInstallTask(string deviceSn, string remotePath, AndroidAppInstallMedia installMedia,
            AndroidAppInstallOptions options, SyncCompletedHandler completed,  object userState)
            : base(deviceSn, completed, userState)
        {
            this.remotePath = remotePath;
            this.installMedia = installMedia;
            this.options = options;
        }

        protected override bool OnWork(object workUserState)
        {
            // Both flags stay false when neither downgrade nor Auto or Memory media is requested,
            // which is exactly when DoInstall would not consult them.
            bool canAllowDowngrade = false;
            bool supportInstallMemory = false;
            // The SDK level is fetched only when -d or -f might be added.
            if ((options & AndroidAppInstallOptions.AllowDowngrade) == AndroidAppInstallOptions.AllowDowngrade
                || installMedia == AndroidAppInstallMedia.Auto
                || installMedia == AndroidAppInstallMedia.Memory)
            {
                int version;
                // The lock also covers the nested property query, so concurrent tasks wait for it
                // even when they target other devices.
                lock (deviceVersions)
                {
                    if (!deviceVersions.TryGetValue(this.DeviceSn, out version))
                    {
                        ADBGetShellPropTask versionTask = new ADBGetShellPropTask(transport.DeviceSn, "ro.build.version.sdk", null, null);
                        // If the query fails, nothing is cached and version keeps the zero that
                        // TryGetValue gave it.
                        if (ExecuteTask(versionTask))
                        {
                            try
                            {
                                // A property that does not parse leaves nothing cached, so the
                                // next install asks again.
                                version = System.Convert.ToInt32(versionTask.PropValue);
                                deviceVersions.Add(this.DeviceSn, version);
                            }
                            catch { }
                        }
                    }
                }
                
                // If the level could not be read, version stays zero and neither -d nor -f is
                // added.
                canAllowDowngrade = version >= 17;
                supportInstallMemory = version >= 8;
            }
            // Example: Overwrite and AllowDowngrade with Memory media on SDK level 19 sets both
            // flags, so DoInstall builds "shell:pm install -r -d -f" followed by the quoted path.
            return DoInstall(canAllowDowngrade, supportInstallMemory);
        }

        private bool DoInstall(bool canAllowDowngrade, bool supportInstallMemory)
        {
            bool result = false;
            // A failed connect returns false at once, with no output scanned and ErrorText and
            // ErrorCode left as they were.
            if (transport.Connect(this, false, true))
            {
                try
                {
                    //step
                    OnStepChanged(0.1);

                    StringBuilder cmdbuult = new StringBuilder();
                    cmdbuult.Append("shell:pm install");
                    if ((options & AndroidAppInstallOptions.Overwrite) == AndroidAppInstallOptions.Overwrite)
                    {
                        cmdbuult.Append(" -r");
                    }
                    if (canAllowDowngrade
                    && (options & AndroidAppInstallOptions.AllowDowngrade) == AndroidAppInstallOptions.AllowDowngrade)
                    {
                        cmdbuult.Append(" -d");
                    }
                    // SD adds -s without checking the SDK level; Auto and Memory add -f only at
                    // level 8 or higher.
                    switch (installMedia)
                    {
                        case AndroidAppInstallMedia.SD:
                            cmdbuult.Append(" -s");
                            break;
                        case AndroidAppInstallMedia.Auto:
                        case AndroidAppInstallMedia.Memory:
                            if (supportInstallMemory)
                            {
                                cmdbuult.Append(" -f");
                            }
                            break;
                    }

                    // The path is quoted, not shell-escaped, so it must not contain quote
                    // characters.
                    cmdbuult.AppendFormat(" \"{0}\"", remotePath);

                    // When the request is not accepted, result stays false and only the finally
                    // block runs.
                    if (transport.SendRequest(cmdbuult.ToString()))
                    {
                        //step
                        OnStepChanged(0.1);

                        // This value becomes the return value when the output has neither a
                        // success line nor a recognised failure line.
                        result = transport.ReadAndDump(OnNewOutputLine);

                        //step
                        OnStepChanged(0.8);

                        StringBuilder sb = new StringBuilder();
                        // Output is lowered here, so "failure " matches but the uppercase prefix
                        // checks below rely on their ignore-case comparison.
                        string[] lines = Output.ToLower().Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);
                        // Lines are checked in order, and the first success, failure or
                        // copy-failure line decides the outcome.
                        foreach (string line in lines)
                        {
                            // Returns as soon as a success line is seen; ErrorText is left
                            // unchanged.
                            if (line.StartsWith("success", System.StringComparison.CurrentCultureIgnoreCase))
                            {
                                return result = true;
                            }
                            else if (line.StartsWith("failure "))
                            {
                                // Example: "failure [install_failed_insufficient_storage]" gives
                                // "install_failed_insufficient_storage".
                                String text = line.Substring("failure ".Length).TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']', '\r' });
                                // ErrorText is set from the reason before any prefix is stripped,
                                // so it keeps words such as install and failed.
                                ErrorText = text.Replace('_', ' ');
                                // An empty reason skips the stripping, and Enum.Parse then fails
                                // on the empty string, so the error code falls to zero.
                                if (!string.IsNullOrEmpty(text)) //[asec_mount_failed]
                                {
                                    // The checks run longest prefix first, because running
                                    // INSTALL_ first would leave FAILED_ in front and stop the
                                    // longer prefixes from matching.
                                    if (text.StartsWith("INSTALL_FAILED_USER_RESTRICTED: ", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        text = text.Substring("INSTALL_FAILED_USER_RESTRICTED: ".Length);
                                    }
                                    if (text.StartsWith("INSTALL_PARSE_FAILED_", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        text = text.Substring("INSTALL_PARSE_FAILED_".Length);
                                    }
                                    if (text.StartsWith("INSTALL_FAILED_", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        text = text.Substring("INSTALL_FAILED_".Length);
                                    }
                                    if (text.StartsWith("INSTALL_", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        text = text.Substring("INSTALL_".Length);
                                    }

                                    // After prefixes are removed, "insufficient_storage" becomes
                                    // "insufficientstorage", which parses case-insensitively into
                                    // the enum.
                                    text = text.Replace("_", "");
                                }
                                
                                try
                                {
                                    // Example: "install_failed_user_restricted: install canceled
                                    // by user" loses its restricted prefix above and becomes
                                    // "installcanceledbyuser" here before parsing.
                                    var s = text.Replace(" ", string.Empty).Replace(":", string.Empty);
                                    AndroidAppInstallErrorCode errCode = (AndroidAppInstallErrorCode)Enum.Parse(typeof(AndroidAppInstallErrorCode), s, true);
                                    this.ErrorCode = (int)errCode;
                                }
                                catch
                                {
                                    // Text that names no enum member becomes error code zero.
                                    this.ErrorCode = 0;
                                }
                                // sb receives the underscore-to-space form set above, so the final
                                // assignment after the loop keeps that text.
                                sb.Append(ErrorText);
                                result = false;
                                break;
                            }
                            else if (line.StartsWith("failed to copy"))
                            {
                                // Lines starting with "failed to copy" map straight to
                                // InsufficientStorage without any parsing.
                                sb.Append("Insufficient Storage");
                                this.ErrorCode = (int)AndroidAppInstallErrorCode.InsufficientStorage;
                                result = false;
                                break;
                            }
                        }
                        // This overwrites ErrorText on every path that reaches it, leaving it
                        // empty when no failure line was found.
                        ErrorText = sb.ToString();
                    }

                }
                finally
                {
                    // Runs on every exit from the try, including the early return on a success
                    // line.
                    transport.Close();
                }
            }
            return result;
        }
    }
}
