/*
 * Transfers a device's wallpapers. Normal wallpapers become child WallpaperItemTransferTasks, and
 * other kinds are only counted as filtered content. InitTasks builds the child tasks.
 * OnLoadContent fills the counts and sizes. Transfer runs each child in order inside one
 * transaction, then saves the whole list when the destination requires it. It commits at the end
 * and rejects pending changes if anything failed.
 */
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device;
using System.Threading;
using System.Collections;
using DORLAVIO.Localization;
using ZALRELIN.Device.Connection.Device;

namespace ZALRELIN.Device.Transfer
{
    public class WallpaperSettingTransfer : FileContentTransferTask, IFilterContentTransferTask
    {
        /// <summary>
        /// Number of non-normal wallpapers seen at load, exposed through FilterContentCount.
        /// </summary>
        private int filterContentCount;

        public WallpaperSettingTransfer(IMobileDevice sourceDevice, IMobileDevice destDevice, System.Collections.ICollection transferItems,
            TransferOptions options,  SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.Wallpaper, options, completed, userState)
        {
            // Read sync and statistics come from the wallpaper setting only when the source is
            // compatible. Either can be null after its cast.
            if (DeviceConnectionHelper.IsCompatible(sourceDevice, DeviceCapacitabilities.ReadSettingWallpaperSync))
            {
                this.sourceReadSync = sourceDevice.Settings.WallpapaperSetting as IMobileReadSync;
                this.sourceStatSync = sourceDevice.Settings.WallpapaperSetting as IMobileStatistics;
            }
        }

        public WallpaperSettingTransfer(IMobileDevice sourceDevice, IMobileDevice destDevice,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as System.Collections.ICollection, options, completed, userState) { }

        protected override void InitTasks()
        {
            if (transferItems == null)
            {
                this.transferItems = sourceDevice.Settings.WallpapaperSetting.Items as System.Collections.ICollection;
            }
 
            // The collection's SyncRoot monitor is held for the whole rebuild and released in
            // finally, even if enumeration throws.
            object lockSyncRoot = this.transferItems.SyncRoot;
            Monitor.Enter(lockSyncRoot);
            try
            {
                // Clearing first means repeated calls rebuild the child list instead of appending
                // to it.
                Tasks.Clear();
                long totalSize = 0;
                foreach (var item in this.transferItems)
                {
                    IWallpaper wallpaper = item as IWallpaper;
                    if (wallpaper.Kind == WallpaperKind.Normal)
                    {
                        WallpaperItemTransferTask task = new WallpaperItemTransferTask(this.sourceDevice, this.destDevice, wallpaper, options );
                        Tasks.Add(task);
                        totalSize += wallpaper.Size;
                    }
                }
                // Only normal wallpapers count. Three normal ones of 1, 2 and 3 MB plus one other
                // kind give a count of 3 and a size of 6 MB.
                this.transferCount = Tasks.Count;
                this.transferSize = totalSize;
            }
            finally
            {
                Monitor.Exit(lockSyncRoot);
            }
        }

        /// <summary>
        /// Uses the same split as InitTasks. The example there gives contentCount 3, contentSize 6
        /// MB and filterContentCount 1.
        /// </summary>
        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            long size = 0;
            int count = 0;
            int filter = 0;
            foreach (var item in this.sourceDevice.Settings.WallpapaperSetting.Items as System.Collections.ICollection)
            {
                IWallpaper wallpaper = item as IWallpaper;
                if (wallpaper.Kind == WallpaperKind.Normal)
                {
                    size += wallpaper.Size;
                    count++;
                }
                else
                {
                    filter++;
                }
            }
            this.contentCount = count;
            this.contentSize = size;
            this.filterContentCount = filter;
            base.OnLoadContent(sender, e);
        }

        protected override void OnPrepareSave(object sender, SyncCompletedEventArgs e)
        {
            this.destExitCount = destDevice.Settings.WallpapaperSetting.Items.Count;
            base.OnPrepareSave(sender, e);
        }
        protected override bool Transfer()
        {
            bool result = true;

            Transaction transaction = BeginTransaction(destDevice.Settings.WallpapaperSetting);
            try
            {
                MobileSyncMethods destMethod = this.destDevice.Settings.WallpapaperSetting.SupportSyncMethods;
                foreach (WallpaperItemTransferTask task in this.Tasks)
                {
                    // Only cancellation is checked between children; a failed child clears result
                    // but the loop continues.
                    if (IsCancelled)
                    {
                        return false;
                    }
                    // Each child adds the shared destination entry and copies its file. No
                    // duplicate index is passed in.
                    result &= task.Transfer(inTransaction, null, ref this.duplicatedCount);
                }

                // The whole-list save and child completion signal run only outside a transaction,
                // when not cancelled, and when the destination supports Save without SaveItem.
                if (!base.IsCancelled && !inTransaction && (destMethod & (MobileSyncMethods.Save | MobileSyncMethods.SaveItem)) == MobileSyncMethods.Save)
                {
                    this.curTask = destDevice.Settings.WallpapaperSetting.Save();
                    if (curTask != null)
                    {
                        result &= base.ExecuteTask(curTask, 0);
                        curTask = null;
                    }
                    FireChildTasksCompleted(result);
                }
            }
            finally
            {
                // Commits with the remaining progress weight and rejects the destination list's
                // changes if any step failed.
                result &= Commit(transaction, AutoRemainWeight);
                if (!result)
                {
                    destDevice.Settings.WallpapaperSetting.Items.RejectChanges();
                }
            }

            return result;
        }

        #region ITransferTask Members

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.Settings.WallpapaperSetting; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.Settings.WallpapaperSetting; }
        }

        #endregion

        #region IFilterContentTransferTask Members

        public int FilterContentCount
        {
            get { return this.filterContentCount; }
        }

        #endregion
    }
}
