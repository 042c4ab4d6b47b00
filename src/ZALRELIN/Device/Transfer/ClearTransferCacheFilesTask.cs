using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Deletes the files a transfer leaves in the cache folders (converted media, files read from
    /// the phones' backups). A file still in use is left and logged.
    /// </summary>
    class ClearTransferCacheFilesTask : AsyncTask
    {
        private TransferClearCacheFilesOptions options;

        public ClearTransferCacheFilesTask(TransferClearCacheFilesOptions options, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.options = options;
        }

        protected override bool OnWork(object workUserState)
        {
            string[] folders = new string[]
            {
                BaseConfig.Instance.WorkingDirectory.TransferCachePath,
                BaseConfig.Instance.WorkingDirectory.iOSCachePath
            };
            bool ok = true;
            double weight = 1D / folders.Length;
            foreach (string folder in folders)
            {
                if (!CanContinue)
                {
                    return false;
                }
                ok &= ClearFolder(folder);
                OnStepChanged(weight);
            }
            return ok;
        }

        private bool ClearFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return true;
            }
            bool ok = true;
            foreach (string file in Directory.GetFiles(folder))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    Loger.Warn(string.Format("Clear transfer cache file {0} failed: {1}", file, e.Message));
                    ok = false;
                }
            }
            foreach (string dir in Directory.GetDirectories(folder))
            {
                try
                {
                    Directory.Delete(dir, true);
                }
                catch (Exception e)
                {
                    Loger.Warn(string.Format("Clear transfer cache folder {0} failed: {1}", dir, e.Message));
                    ok = false;
                }
            }
            Loger.Trace(string.Format("Transfer cache {0} cleared ({1})", folder, this.options));
            return ok;
        }
    }
}
