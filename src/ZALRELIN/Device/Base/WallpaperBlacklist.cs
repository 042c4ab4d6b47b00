/*
 * Keeps a process-wide dictionary of preset wallpaper MD5 strings in static state guarded by
 * syncRoot. The dictionary is loaded from the file at
 * BaseConfig.Instance.Drivers.AppleWallpaperListPath. The static constructor calls Download, and
 * OnDownloaded, the completion handler, reloads the file. When nothing is loaded yet,
 * IsPresetWallpaper waits for a pending download or loads the file on demand.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    internal partial class WallpaperBlacklist
    {
        private static readonly object syncRoot = new object();

        private static NSDictionary filterWallpaperDic;

        private static bool downloaded;

        private static IAsyncTask downloadTask;

        static WallpaperBlacklist()
        {
            //针对个案问题，拓展升级方案，可下载不同壁纸黑名单
            Download();
        }

        // 下载问题
        private static void OnDownloaded(object sender, SyncCompletedEventArgs e)
        {
            Loger.Trace(string.Format("download wallpaper blacklist {0}", e.Status));

            // Cleared before Load so that a later IsPresetWallpaper call no longer waits on the
            // finished task.
            downloadTask = null;
            Load();
        }

        //iOS 9 default wallpaper
        private static bool Load()
        {
            bool loadOk = false;

            try
            {
                lock (syncRoot)
                {
                    string path = BaseConfig.Instance.Drivers.AppleWallpaperListPath;

                    if (File.Exists(path))
                    {
                        // Only the PresetMD5List entry is kept. A file without it falls back to
                        // the given empty dictionary, so every lookup then returns false.
                        filterWallpaperDic = NSDictionary.FromFile(path).TryGetDict("PresetMD5List", new NSDictionary());

                        if (filterWallpaperDic != null)
                        {
                            Loger.Trace(string.Format("load wallpaper blacklist file ok, count:{0}", filterWallpaperDic.Count));

                            loadOk = true;
                        }
                    }
                    else
                    {
                        Loger.Trace(string.Format("wallpaper blacklist file {0} not exists", path));
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Error("Load wallpaper blacklist file error: ", ex.Message);
            }

            return loadOk;
        }

        public static bool IsPresetWallpaper(string wallpapermd5)
        {
            if (filterWallpaperDic == null)
            {
                // Copied to a local because OnDownloaded can set the field to null on another
                // thread. The value passed to WaitDone is 20 * 1000, that is 20000.
                IAsyncTask syncTask = downloadTask;

                if (syncTask != null)
                {
                    syncTask.WaitDone(20 * 1000);
                }

                if (filterWallpaperDic == null)
                {
                    Load();
                }
            }

            // Returns false whenever no list could be loaded, so an unknown hash is never treated
            // as preset.
            return filterWallpaperDic != null && filterWallpaperDic.ContainsKey(wallpapermd5);
        }
    }
}
