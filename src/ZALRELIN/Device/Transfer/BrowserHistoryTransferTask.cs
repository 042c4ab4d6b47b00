/*
 * Copies the source phone's browser history onto the destination phone. The load, prepare and init
 * overrides record the source count, the destination's existing count and the progress total.
 * Transfer then walks the chosen entries, matching each against the destination by title, URL and
 * visit time. A match is updated and reported; otherwise a new entry and its thumbnail are added.
 * Changes are saved per item or once for the whole list, and the transaction opened before the
 * loop is committed in the finally block, with a failure rejecting all pending destination
 * changes.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Connection.Device;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Transfer
{
    using Threading = ZALRELIN.Device;
    /// <summary>
    /// Copies browser history entries, treating an entry with the same title, URL and visit time as
    /// already present.
    /// </summary>
    public class BrowserHistoryTransferTask : ContentTransferTask, IContentTransferTask
    {
        /// <summary>
        /// A null transferItems means the whole source history list, which InitTasks substitutes
        /// later.
        /// </summary>
        public BrowserHistoryTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, System.Collections.ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.BrowserHistory, options, completed, userState)
        {
            // The source sync hooks are set only when browser history sync is supported.
            if (DeviceConnectionHelper.IsCompatible(sourceDevice, DeviceCapacitabilities.BrowserHistorySync))
            {
                // The list converts to the read-sync hook without a cast; the statistics hook
                // below uses as, so it is null when the list does not implement IMobileStatistics.
                this.sourceReadSync = sourceDevice.BrowserHistoryManager.Histories;
                this.sourceStatSync = sourceDevice.BrowserHistoryManager.Histories as IMobileStatistics;
            }
        }

        /// <summary>
        /// Passes a null selection, so InitTasks falls back to every source history entry.
        /// </summary>
        public BrowserHistoryTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as System.Collections.ICollection, options, completed, userState) { }

        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            // Unlike the bookmark task, there is no kind filter and no database size is read here,
            // so contentSize is not set by this method.
            this.contentCount = sourceDevice.BrowserHistoryManager.Histories.Count;
            base.OnLoadContent(sender, e);
        }

        protected override void OnPrepareSave(object sender, SyncCompletedEventArgs e)
        {
            // Captured before any write, so it holds the destination's pre-transfer count.
            this.destExitCount = destDevice.BrowserHistoryManager.Histories.Count;
            base.OnPrepareSave(sender, e);
        }

        public override bool CanSave()
        {
            if (!base.CanSave())
                return false;
            // A null list or a list without Write support makes saving impossible.
            return this.destDevice.BrowserHistoryManager.Histories != null
                && (this.destDevice.BrowserHistoryManager.Histories.SyncSupports & MobileSyncSupports.Write) == MobileSyncSupports.Write;
        }

        protected override void InitTasks()
        {
            base.InitTasks();

            // Transfer later iterates this same collection, so the substituted list is the one
            // copied.
            if (transferItems == null)
            {
                this.transferItems = sourceDevice.BrowserHistoryManager.Histories as System.Collections.ICollection;
            }

            int count = 0;
            foreach (var item in this.transferItems)
            {
                // The cast throws on a non-history item; the total counts every entry.
                IBrowserHistory history = (IBrowserHistory)item;
                count++;
            }
            // Duplicates stay in the total because they are still reported through
            // OnSaveItemCompleted; for example, 12 selected entries with 3 already on the
            // destination give a total of 12 and 12 reports.
            this.transferCount = count;
        }

        protected override bool Transfer()
        {
            bool result = true;
            this.Step = ContentTransferStep.Start;

            IBrowserHistoryManager sourceManager = sourceDevice.BrowserHistoryManager;
            IBrowserHistoryManager destManager = destDevice.BrowserHistoryManager;
            // With SaveItem, each new entry is saved as it is added; with only Save, the list is
            // saved once after the loop; with neither, nothing is saved until Commit.
            bool supportSmartSync = (destManager.Histories.SupportSyncMethods & MobileSyncMethods.SaveItem) == MobileSyncMethods.SaveItem;

            // The finally block commits this transaction on every exit, including the early
            // returns inside the loop.
            ContentTransferTask.Transaction trans = this.BeginTransaction(destManager);
            try
            {
                foreach (IBrowserHistory item in this.transferItems)
                {
                    IBrowserHistory destItem = null;

                    // The early return yields false, but the finally block tests the local result,
                    // which is still true unless an earlier save or the commit failed, so
                    // RejectChanges runs only in those cases.
                    if (base.IsCancelled || !this.destDevice.Connection.IsOnline || !this.sourceDevice.Connection.IsOnline)
                    {
                        return false;
                    }

                    // Clearing the destination skips the duplicate search, so every entry is added
                    // again.
                    if (!this.ClearDest)
                    {
                        // Each lookup scans the whole destination list, so the cost grows with
                        // both list sizes.
                        destItem = FindSameHistory(destManager.Histories, item);
                        if (destItem != null)
                        {
                            // A duplicate is updated in place through Assign, but it is still
                            // counted as skipped and reported as added.
                            IMobileAssignable assign = destItem as IMobileAssignable;
                            if (assign != null)
                            {
                                assign.Assign(item);
                            }
                            duplicatedCount++;
                            // Reporting a success here advances progress by one item even though
                            // nothing new is written.
                            OnSaveItemCompleted(destItem, new SyncItemCompletedEventArgs(null, destItem, SyncResult.Success,
                                0, string.Empty, SyncItemAction.Add));
                            Loger.Warn(string.Format("Transfer skip duplicate BrowserHistory Title:{0},Url:{1}", destItem.Title, destItem.Url));
                            continue;
                        }
                    }
                    // The new entry is only pending on the destination until it is saved or
                    // committed.
                    destItem = destManager.Histories.Add(item.Title, item.Url, item.VisitTime);
                    IMobileAssignable assignable = destItem as IMobileAssignable;
                    if (assignable != null)
                    {
                        assignable.Assign(item);
                    }
                    else
                    {
                        // Without Assign, only this flag is copied beyond the title, URL and visit
                        // time passed to Add.
                        destItem.LoadSuccessful = item.LoadSuccessful;
                    }
                    // A thumbnail failure is ignored and does not fail the entry.
                    this.TransferMediaThumbnail(item, destItem, this.inTransaction);
                    if (supportSmartSync)
                    {
                        // Progress for this entry comes from the completion callback, weighted by
                        // ItemWeight when run outside a transaction.
                        curTask = destItem.Save(new Threading.SyncItemCompletedHandler(this.OnSaveItemCompleted), null);
                        if (curTask != null)
                        {
                            // Inside a transaction the save is left pending for Commit.
                            if (!inTransaction)
                                result &= this.ExecuteTask(curTask, this.ItemWeight);
                            curTask = null;
                        }
                    }
                }

                // Masking both flags picks the case: Save alone matches; Save plus SaveItem does
                // not, because items were already saved; zero does not either.
                if (!base.IsCancelled && !inTransaction && (destManager.Histories.SupportSyncMethods & (MobileSyncMethods.Save | MobileSyncMethods.SaveItem)) == MobileSyncMethods.Save)
                {
                    this.curTask = destManager.Histories.Save(null,
                        new Threading.SyncItemCompletedHandler(this.OnSaveItemCompleted),
                        null);
                    if (this.curTask != null)
                    {
                        result &= base.ExecuteTask(curTask);
                        curTask = null;
                    }
                }
            }
            finally
            {
                // A failed commit turns result false even when every item succeeded.
                result &= Commit(trans, 0);                                 
                if (!result)
                {
                    destManager.Histories.RejectChanges();
                }
            }
            return result;
        }

        /// <summary>
        /// Same thumbnail copy as in the bookmark task: an empty or failed read is not an error.
        /// </summary>
        protected bool TransferMediaThumbnail(IThumbnailMedia sourceMedia, IThumbnailMedia destMedia, bool inTransaction)
        {
            // When TransferThumbnail is off, nothing is read and the method returns true.
            bool result = true;
            if (this.TransferThumbnail)
            {
                try
                {
                    using (var thumbStream = new System.IO.MemoryStream())
                    {
                        StreamConsumer consumer = new StreamConsumer(thumbStream, false);

                        Threading.IAsyncTask async = sourceMedia.GetThumbnail(consumer, TransferThumbnailSize, null, null);
                        // The write is skipped, leaving result true, if no read task is returned,
                        // the read fails, or nothing was written to the buffer.
                        if (async != null && base.ExecuteTask(async, 0) && thumbStream.Length > 0)
                        {
                            // The consumer leaves the position at the end of the data, so it is
                            // rewound before the provider reads it.
                            thumbStream.Position = 0;
                            StreamProvider provider = new StreamProvider(thumbStream, false);
                            async = destMedia.SetThumbnail(provider, null, null);
                            result = base.ExecuteTask(async, 0);
                        }
                    }
                }
                catch (Exception err)
                {
                    // The caller discards this result, so a logged exception does not fail the
                    // entry.
                    Loger.Write(err);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first match in destination list order, or null when none matches.
        /// </summary>
        private IBrowserHistory FindSameHistory(IBrowserHistoryList items, IBrowserHistory history)
        {
            foreach (IBrowserHistory item in items)
            {
                // The visit time must match exactly, so revisits of the same page are separate
                // entries.
                if (item.Title == history.Title && item.Url == history.Url && item.VisitTime == history.VisitTime)
                {
                    return item;
                }
            }
            return null;
        }

        #region ITransferTask Members

        /// <summary>
        /// Both managers are browser history managers, so source and destination expose the same
        /// kind of content.
        /// </summary>
        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.BrowserHistoryManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.BrowserHistoryManager; }
        }

        #endregion
    }
}
