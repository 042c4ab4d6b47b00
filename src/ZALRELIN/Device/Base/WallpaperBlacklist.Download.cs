using System;
using ZALRELIN.Configuration;
using ZALRELIN.Tasks.Download;

namespace ZALRELIN.Device.Base
{
    internal partial class WallpaperBlacklist
    {
        /// <summary>
        /// Fetches the newest list of the phone's preset wallpapers into AppleWallpaperListPath
        /// when AppleWallpaperListUrl is set; OnDownloaded loads it when the download ends. With
        /// no address set nothing is fetched and the list on disk is used.
        /// </summary>
        private static void Download()
        {
            string url = BaseConfig.Instance.Drivers.AppleWallpaperListUrl;
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            DownloadFileTask task = new DownloadFileTask(BaseConfig.Instance.Drivers.AppleWallpaperListPath, url, string.Empty, DownloadFileExistBehavior.Overwrite, null);
            task.Completed += OnDownloaded;
            downloadTask = task;
            downloaded = true;
            task.Start();
        }
    }
}
