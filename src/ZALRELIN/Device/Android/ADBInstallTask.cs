/*
 * Installs an APK on an Android device, with retries and a fallback. Each attempt picks storage
 * with room for twice the package size, pushes the file under a fresh GUID name and runs the shell
 * install. It then deletes the pushed copy and sorts the outcome as success, retryable or final
 * failure. OnWork makes up to four attempts and, if none succeeds, hands the package to
 * ADBRawInstallTask, which runs the adb executable directly. ParseCmdArgs separately turns
 * adb-style install arguments into the path, media and options this task takes.
 */
using System;
using System.Timers;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Resource;

namespace ZALRELIN.Device.Android
{
    class ADBInstallTask : AsyncReadLineTask
    {
        /// <summary>
        /// Remote staging folders; the trailing slash matters because the insufficient-storage
        /// cleanup appends '*' to the folder to match its contents.
        /// </summary>
        const string DATA_DEST = "/data/local/tmp/";
        const string SD_DEST = "/sdcard/tmp/";
        private string deviceSn;
        private IFileProvider source;
        private AndroidAppInstallMedia installMedia;
        private AndroidAppInstallOptions options;
        private string remoteFolder;
        private string remotePath;

        public ADBInstallTask(string deviceSn, IFileProvider source, AndroidAppInstallMedia installMedia, AndroidAppInstallOptions options, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.deviceSn = deviceSn;
            this.source = source;
            this.installMedia = installMedia;
            this.options = options;
        }

        private bool ExecRawInstall()
        {
            return base.ExecuteTask(new ADBRawInstallTask(source, this.deviceSn));
        }

        /// <summary>
        /// Internal memory is checked first and wins when its free space is at least twice the
        /// package length; for example, a 30 MB package needs 60 MB free on /data. Otherwise
        /// /sdcard is tried, and when neither query succeeds with enough space, Memory is returned
        /// anyway.
        /// </summary>
        private AndroidAppInstallMedia SelectInstallMedia()
        {
            ADBStorageInfoTask infoTask = new ADBStorageInfoTask(deviceSn, "/data", null, null);
            if (base.ExecuteTask(infoTask) && 
                infoTask.Free >= source.Length * 2)
            {
                return AndroidAppInstallMedia.Memory;
            }
            infoTask = new ADBStorageInfoTask(deviceSn, "/sdcard", null, null);
            if (base.ExecuteTask(infoTask) &&
                infoTask.Free >= source.Length * 2)
            {
                return AndroidAppInstallMedia.SD;
            }
            return AndroidAppInstallMedia.Memory;
        }

        /// <summary>
        /// Returns true when the failure is worth another attempt: insufficient storage and any
        /// code not listed. The three cancel and verification codes return false, which ends the
        /// retry loop.
        /// </summary>
        private bool CheckInstallResult(AndroidAppInstallErrorCode ErrorCode)
        {
            bool canAbort = false;
            AsyncTaskStepEventArgs e = null;
            switch (ErrorCode)
            {
                case AndroidAppInstallErrorCode.InstallCanceledByUser:
                    e = new AsyncTaskStepEventArgs(this, null, "InstallCanceledByUser", AndroidAppInstallStep.InstallCanceledByUser);
                    OnStepChanged(e);
                    break;
                case AndroidAppInstallErrorCode.InsufficientStorage:
                    canAbort = true;
                    e = new AsyncTaskStepEventArgs(this, null, "InsufficientStorage", AndroidAppInstallStep.InsufficientStorage);
                    OnStepChanged(e);
                    // Before the retry, everything in the staging folder is removed and the task
                    // waits three seconds.
                    this.ExecuteTask(new ADBCmdRequestTask(this.deviceSn, string.Format("shell rm -rf {0}*", this.remoteFolder), null, null));
                    base.Sleep(3000);
                    break;
                case AndroidAppInstallErrorCode.CanceledByUser:
                case AndroidAppInstallErrorCode.VerificationTimeout:
                    e = new AsyncTaskStepEventArgs(this, null, "ConfirmInstall", AndroidAppInstallStep.Confirm);
                    OnStepChanged(e);
                    // The three-second wait is skipped once the task is cancelled.
                    if (!IsCancelled)
                    {
                        base.Sleep(3000);
                    }
                    break;
                default:
                    canAbort = true;
                    break;
            }// end switch

            return canAbort;
        }

        private InstallResultFlag OnWorkOnce(object workUserState)
        {
            // Format "B" gives a GUID in braces, so every attempt stages the package under a new
            // name.
            string fileName = Guid.NewGuid().ToString("B") + ".apk";
            // Storage is chosen again on each attempt, replacing the media passed to the
            // constructor.
            installMedia = SelectInstallMedia();
            remoteFolder = installMedia == AndroidAppInstallMedia.Memory ? DATA_DEST : SD_DEST;
            remotePath = UnixPath.Combine(remoteFolder, fileName);

            ADBPushFileTask pushTask = new ADBPushFileTask(deviceSn, source, remotePath, false, null, null);
            if (!ExecuteTask(pushTask, "Send", 0, 0.9))
            {
                return InstallResultFlag.CanTryMore;
            }

            ADBShellInstallTask installTask = new ADBShellInstallTask(this.deviceSn, remotePath, installMedia, options, null, null);
            bool instalResult = base.ExecuteTask(installTask, "Install", 0, 0.1);
            // The staged copy is deleted whether or not the install succeeded, before the error
            // code is examined.
            base.ExecuteTask(new ADBDeleteFileTask(this.deviceSn, remotePath, null, null));
            if (!instalResult)
            {
                if (CheckInstallResult((AndroidAppInstallErrorCode)this.ErrorCode))
                {
                    return InstallResultFlag.CanTryMore;
                }
                return InstallResultFlag.InstallFail;
            }
            return InstallResultFlag.Sucess;
        }

        protected override bool OnWork(object workUserState)
        {
            // A failed push or a retryable install error counts as CanTryMore; any other result
            // stops the loop at once.
            int retryCount = 4;
            InstallResultFlag resultFlag = InstallResultFlag.InstallFail;
            for (int i = 0; i < retryCount; i++)
            {
                resultFlag = OnWorkOnce(workUserState);
                if (resultFlag != InstallResultFlag.CanTryMore)
                {
                    break;
                }
            }
            bool instalResult = resultFlag == InstallResultFlag.Sucess;
            // Every non-success outcome, including a user cancel, falls through to the raw adb
            // install.
            if (!instalResult)
            {
                return ExecRawInstall();
            }
            return instalResult;
        }

        #region static method

        // Usage: adb install [-l] [-r] [-s] <file>
        public static void ParseCmdArgs(string[] args, out string localPath, out AndroidAppInstallMedia installMedia,
            out AndroidAppInstallOptions options)
        {
            installMedia = AndroidAppInstallMedia.Auto;
            options = AndroidAppInstallOptions.None;
            localPath = string.Empty;
            // The loop starts at 1, skipping args[0], the command word. For the arguments install,
            // -r and a quoted "app.apk", the result is Overwrite, Auto media and localPath
            // app.apk. The flags -l, -t and -i are accepted and ignored, and when several
            // arguments end in .apk, the last one wins.
            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i];
                switch (arg.ToLower())
                {
                    case "-l":
                        break;
                    case "-t":
                        break;
                    case "-i":
                        break;
                    case "-s":
                        installMedia = AndroidAppInstallMedia.SD;
                        break;
                    case "-f":
                        installMedia = AndroidAppInstallMedia.Memory;
                        break;
                    case "-r":
                        options |= AndroidAppInstallOptions.Overwrite;
                        break;
                    case "-d":
                        options |= AndroidAppInstallOptions.AllowDowngrade;
                        break;
                    default:
                        {
                            // Surrounding double quotes are stripped only when the argument is
                            // longer than two characters; anything not ending in .apk is then
                            // ignored.
                            if (arg.Length > 2 && arg[0] == '\"' && arg[arg.Length - 1] == '\"')
                            {
                                arg = arg.Substring(1, arg.Length - 2);
                            }
                            if (arg.EndsWith(".apk", StringComparison.OrdinalIgnoreCase))
                            {
                                localPath = arg;
                            }
                            break;
                        }
                }// end switch
            }//end for
        }

        #endregion
    }
}
