/*
 * Keeps the daemon APK in the common directory current for one DaemonConfig. OnWork first copies
 * the local APK over the common one when it is newer, then installs any previously downloaded temp
 * file, and finally asks the version URL whether a newer build exists. When one does, it downloads
 * into a temp file beside the common APK, and OnDownloadCompleted swaps that file into place once
 * its version can be read.
 */
using System;
using ZALRELIN.Device;
using System.IO;
using ZALRELIN.Tasks.Download;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android
{
	/// <summary>
	/// this class is for checking update daemon.
	/// </summary>
	internal class DaemonFileUpdateTask : AsyncTask
	{
		public DaemonFileUpdateTask(DaemonConfig config)
		{
			this.config = config;

			this.localVersionInfo = config.LocalVersion;
			this.commonVersonInfo = config.CommonVersion;
			this.remoteVersionInfo = config.RemoteVersion;
		}
		
		protected override bool OnWork(object workUserState)
		{
			if (localVersionInfo == null)
			{
				localVersionInfo = DaemonVersionInfo.FromFile(config.LocalPath);
			}

			if (commonVersonInfo == null)
			{
				commonVersonInfo = DaemonVersionInfo.FromFile(config.CommonPath);
			}

			if (remoteVersionInfo == null)
			{
				remoteVersionInfo = DaemonVersionInfo.FromWeb(config.VersionUrl);
			}

			// The temp file sits next to the common APK with a .temp suffix, so a download
			// finished during an earlier run is picked up by ReplaceCommonDaemon below.
			tempDaemonFilePath = commonVersonInfo.Path + ".temp";
			
			// The order matters: the local copy is promoted first, then a pending download
			// replaces it, so the common file holds the newest available version before the remote
			// check compares against it.
			CopyLocalToCommon();
			ReplaceCommonDaemon();
			return CheckUpdateDaemon();
		}

		private void CopyLocalToCommon()
		{
            localVersionInfo.Load();
            commonVersonInfo.Load();
			if (localVersionInfo.Exists)
			{
				// Copies when the common APK is missing or older; equal versions are left alone,
				// and a copy failure is only logged.
				if (!commonVersonInfo.Exists || localVersionInfo.CompareTo(commonVersonInfo) > 0)
				{
                    try
                    {
                        // new behavior, copy latest local daemon to common dir.
                        File.Copy(localVersionInfo.Path, commonVersonInfo.Path, true);
                    }
                    catch (Exception e)
                    {
                        Loger.Write(e);
                    }
				}
			}
		}

		private bool CheckUpdateDaemon()
		{
			bool ret = false;
			// If the remote version cannot be read the method returns false, even when a usable
			// APK exists.
			if (remoteVersionInfo.Load())
			{
				DaemonVersionInfo availableVersionInfo = commonVersonInfo;
                if (!availableVersionInfo.Exists)
                {
                    // Falls back to the local APK when no common copy exists.
                    availableVersionInfo = localVersionInfo;
                }
                int result = remoteVersionInfo.CompareTo(availableVersionInfo);
                // A remote version equal to or older than the available file counts as up to date.
                ret = result <= 0;
                if (result > 0)
                {
                    DownloadFileTask updateDaemonTask = new DownloadFileTask(tempDaemonFilePath, config.DownloadUrl);
                    updateDaemonTask.Completed += new SyncCompletedHandler(OnDownloadCompleted);
                    // With no APK at all the download is awaited and its result returned;
                    // otherwise it runs in the background, true is returned at once, and the
                    // existing file stays in use for this run.
                    if (!localVersionInfo.Exists && !commonVersonInfo.Exists)
                    {
                        ret = this.ExecuteTask(updateDaemonTask);
                    }
                    else
                    {
                        updateDaemonTask.Start();
                        return true;
                    }
                }
			}
			return ret;
		}

        

		private void OnDownloadCompleted(object sender, SyncCompletedEventArgs e)
		{
			// isDaemonDownloadOK is static, so it is shared by every instance of this task.
			isDaemonDownloadOK = e.IsSuccessCompleted;

			if (isDaemonDownloadOK)
			{
				Loger.WriteLine(String.Format("Download Daemon Ok, Version={0}", remoteVersionInfo.VersionName), LogLevel.Normal);
				ReplaceCommonDaemon();
			}
		}

		private bool ReplaceCommonDaemon()
		{
            try
            {
                if (!String.IsNullOrEmpty(tempDaemonFilePath))
                {
                    FileInfo info = new FileInfo(tempDaemonFilePath);
                    if (info.Exists && info.Length > 0)
                    {
                        DaemonVersionInfo ConfirmVer = DaemonVersionInfo.FromFile(tempDaemonFilePath);
                        // The temp file replaces the common APK only if its package can be
                        // decoded; any exception here is swallowed and false is returned.
                        if (ConfirmVer.Load())
                        {
                            File.Delete(commonVersonInfo.Path);
                            info.MoveTo(commonVersonInfo.Path);
                            commonVersonInfo.Assign(ConfirmVer);
                            // When the replace called from OnDownloadCompleted succeeds, the flag
                            // is cleared straight away.
                            isDaemonDownloadOK = false;
                            return true;
                        }
                    }
                }
            }
            catch
            {
                
            }
            return false;
		}

		public bool IsDaemonDownloadOK
		{
			get { return isDaemonDownloadOK; }
		}

		public DaemonVersionInfo CommonVersion
		{
			get { return commonVersonInfo; }
		}

		public DaemonVersionInfo RemoteVersion
		{
			get { return remoteVersionInfo; }
		}


		private DaemonConfig config;
		private DaemonVersionInfo localVersionInfo;

		private DaemonVersionInfo commonVersonInfo;
		private DaemonVersionInfo remoteVersionInfo;
		private string tempDaemonFilePath;
		private static bool isDaemonDownloadOK;
	}
}
