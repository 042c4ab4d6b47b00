/*
 * Copies browser bookmarks from one device to another while keeping their folder structure. The
 * load and prepare hooks record counts; only normal URL bookmarks count as content or as transfer
 * items. Content size is the source database size when the manager exposes it. When a subset is
 * transferred, Transfer first recreates the folders that directly contain the selected items, then
 * the URL bookmarks. Each source folder id is translated through a map to the destination folder
 * id. Each item either reuses a matching destination bookmark or is added, assigned, given a
 * thumbnail and saved; any failure rejects the destination's pending changes.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection.Device;

namespace ZALRELIN.Device.Transfer
{
    using Threading = ZALRELIN.Device;
    public class BookmarkTransferTask : ContentTransferTask, IContentTransferTask
    {
        public BookmarkTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, System.Collections.ICollection transferItems,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, TransferContentType.BrowserMark, options, completed, userState)
        {
            // The bookmark list's read-sync and statistics interfaces are passed to the base only
            // for compatible sources. Either is null if the list doesn't implement it.
            if (DeviceConnectionHelper.IsCompatible(sourceDevice, DeviceCapacitabilities.BookmarkSync))
            {
                this.sourceReadSync = sourceDevice.BrowserMarkManager.Bookmarks as IMobileReadSync;
                this.sourceStatSync = sourceDevice.BrowserMarkManager.Bookmarks as IMobileStatistics;
            }
        }

        public BookmarkTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as System.Collections.ICollection, options, completed, userState) { }

        /// <summary>
        /// Only normal URL bookmarks are counted, so 3 folders plus 10 URLs give a content count of
        /// 10. The size is filled in only when there is at least one such bookmark and the manager
        /// reports a database size.
        /// </summary>
        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            int nCount = 0;
            foreach (var bookmark in sourceDevice.BrowserMarkManager.Bookmarks)
            {
                if (bookmark.Kind == BookmarkKind.Normal && bookmark.Type == BookmarkType.Url)
                {
                    nCount++;
                }
            }
            this.contentCount = nCount;
            if (contentCount > 0)
            {
                IMobileResDBSize sqlite = sourceDevice.BrowserMarkManager as IMobileResDBSize;
                if (sqlite != null)
                {
                    this.contentSize = sqlite.DBSize;
                }
            }

            base.OnLoadContent(sender, e);
        }

        protected override void OnPrepareSave(object sender, SyncCompletedEventArgs e)
        {
            // Records every destination bookmark, folders included.
            this.destExitCount = destDevice.BrowserMarkManager.Bookmarks.Count;
            base.OnPrepareSave(sender, e);
        }

        /// <summary>
        /// Saving also needs a destination bookmark list that supports writing.
        /// </summary>
        public override bool CanSave()
        {
            if (!base.CanSave())
                return false;
            return this.destDevice.BrowserMarkManager.Bookmarks != null
                && (this.destDevice.BrowserMarkManager.Bookmarks.SyncSupports & MobileSyncSupports.Write) == MobileSyncSupports.Write;
        }

        /// <summary>
        /// With no selection, the whole source list is transferred. transferCount counts only
        /// normal URLs, matching OnLoadContent. Folders are saved with weight 0 and do not add to
        /// progress.
        /// </summary>
        protected override void InitTasks()
        {
            base.InitTasks();

            if (transferItems == null)
            {
                this.transferItems = sourceDevice.BrowserMarkManager.Bookmarks as System.Collections.ICollection;
            }
            int count = 0;
            foreach (var item in this.transferItems)
            {
                IBookmark bookmark = item as IBookmark;
                if (bookmark.Kind == BookmarkKind.Normal && bookmark.Type == BookmarkType.Url)
                {
                    count++;
                }
            }

            this.transferCount = count;
        }

        protected override bool Transfer()
        {
            bool result = true;
            this.Step = ContentTransferStep.Start;

            IBrowserMarkManager sourceManager = sourceDevice.BrowserMarkManager;
            IBrowserMarkManager destManager = destDevice.BrowserMarkManager;
            // Smart sync means the destination can save bookmarks one at a time instead of only as
            // a whole list.
            bool supportSmartSync = (destManager.Bookmarks.SupportSyncMethods & MobileSyncMethods.SaveItem) == MobileSyncMethods.SaveItem;
            ContentTransferTask.Transaction trans = this.BeginTransaction(destManager);
            try
            {
                // mapOldAndNewIds maps source folder ids to destination folder ids and is filled
                // by TransferItem. parenDict serves only as a set of parent ids.
                Dictionary<int, int> mapOldAndNewIds = new Dictionary<int, int>();
                Dictionary<int, int> parenDict = new Dictionary<int, int>();

                // This is a reference comparison. For a subset, the parent folders are created
                // first so that their ids are mapped before the children are added. When the whole
                // source list is the transfer list, folders are handled in the main loop in list
                // order instead.
                if (sourceDevice.BrowserMarkManager.Bookmarks != transferItems)
                {
                    foreach (IBookmark item in this.transferItems)
                    {
                        // Cancellation or either device going offline returns false. The finally
                        // block still commits, but the local result is not changed by this return.
                        // Changes are therefore rejected only if an earlier step or the commit
                        // failed.
                        if (base.IsCancelled || !this.destDevice.Connection.IsOnline || !this.sourceDevice.Connection.IsOnline)
                        {
                            return false;
                        }
                        if (item.ParentId != 0 && !parenDict.ContainsKey(item.ParentId))
                        {
                            parenDict[item.ParentId] = 1;
                        }
                    }
                    // Walks the full source list in its own order, so a folder is mapped only
                    // after any folder listed before it.
                    foreach (IBookmark item in sourceDevice.BrowserMarkManager.Bookmarks)
                    {
                        if (base.IsCancelled || !this.destDevice.Connection.IsOnline || !this.sourceDevice.Connection.IsOnline)
                        {
                            return false;
                        }
                        if (item.Type == BookmarkType.Folder && parenDict.ContainsKey(item.Id))
                        {
                            this.TransferItem(item, destManager, mapOldAndNewIds, supportSmartSync, false, ref result);
                        }
                    }
                }
                // URL bookmarks are transferred with progress. Folders are transferred here only
                // when the whole list is being copied. Any other kind of item is skipped.
                foreach (IBookmark item in this.transferItems)
                {
                    if (base.IsCancelled || !this.destDevice.Connection.IsOnline || !this.sourceDevice.Connection.IsOnline)
                    {
                        return false;
                    }
                    if (item.Kind == BookmarkKind.Normal && item.Type == BookmarkType.Url)
                    {
                        this.TransferItem(item, destManager, mapOldAndNewIds, supportSmartSync, true, ref result);
                    }
                    else if (item.Type == BookmarkType.Folder && sourceDevice.BrowserMarkManager.Bookmarks == transferItems)
                    {
                        this.TransferItem(item, destManager, mapOldAndNewIds, supportSmartSync, false, ref result);
                    }
                }

                // A whole-list save happens only when the destination supports Save but not
                // SaveItem. For example, flags Save|SaveItem mask to a value that is not Save, so
                // no list save is run.
                if (!base.IsCancelled && !this.inTransaction && (destManager.Bookmarks.SupportSyncMethods & (MobileSyncMethods.Save | MobileSyncMethods.SaveItem)) == MobileSyncMethods.Save)
                {
                    this.curTask = destManager.Bookmarks.Save(null,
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
                // Always runs, including after a cancellation return, and contributes no progress
                // weight.
                result &= Commit(trans, 0);
                if (!result)
                {
                    destManager.Bookmarks.RejectChanges();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the destination bookmark, whether matched or newly added. result is cleared when
        /// a per-item save fails outside a transaction.
        /// </summary>
        private IBookmark TransferItem(IBookmark item, IBrowserMarkManager destManager, Dictionary<int, int> IdMapDict, bool supportSmartSync, bool updateProgress, ref bool result)
        {
            IBookmark destItem = null;
            int newParentId;
            // A parent that was never mapped falls back to 0, the value the code treats as no
            // parent.
            if (!IdMapDict.TryGetValue(item.ParentId, out newParentId))
            {
                newParentId = 0;
            }
            // The duplicate search is skipped only when ClearDest is set, Merge and SkipDuplicate
            // are both off, and the item is normal.
            if (!this.ClearDest || !(item.Kind == BookmarkKind.Normal) || this.Merge || this.SkipDuplicate)
            {
                destItem = FindSameBookmark(destManager.Bookmarks, item, newParentId);
                if (destItem != null)
                {
                    // When the match is a folder under a different id, its children are pointed at
                    // it. This uses the map and also remaps destination bookmarks that still carry
                    // the source id as their parent.
                    if (destItem.Type == BookmarkType.Folder && destItem.Id != item.Id)
                    {
                        IdMapDict[item.Id] = destItem.Id;
                        RemapBookmarksParentId(destManager.Bookmarks, item.Id, destItem.Id);
                    }
                    IMobileAssignable assign = destItem as IMobileAssignable;
                    if (assign != null)
                    {
                        assign.Assign(item);
                    }
                    // Matched URLs count as completed for progress. duplicatedCount grows for
                    // every match, folders included.
                    if (item.Kind == BookmarkKind.Normal && item.Type == BookmarkType.Url && updateProgress)
                        OnSaveItemCompleted(destItem, new Threading.SyncItemCompletedEventArgs(null, destItem, SyncResult.Success,
                        0, string.Empty, SyncItemAction.Add));
                    duplicatedCount++;
                    Loger.Warn(string.Format("Transfer skip duplicate bookmark id:{0}", item.Id));
                    return destItem;
                }
            }
            destItem = destManager.Bookmarks.Add(item.Title, item.Url, newParentId, item.Type);
            if (destItem.Type == BookmarkType.Folder)
            {
                // Recording a new folder's id lets later children be placed under it.
                IdMapDict[item.Id] = destItem.Id;
            }
            IMobileAssignable assignable = destItem as IMobileAssignable;
            if (assignable != null)
            {
                assignable.Assign(item);
            }
            else
            {
                // Copies the fields by hand when the destination item cannot assign itself from
                // the source.
                destItem.Kind = item.Kind;
                destItem.SpecialType = item.SpecialType;
                destItem.Position = item.Position;
                destItem.ChildrenCount = item.ChildrenCount;
                destItem.Read = item.Read;
            }
            // Its result does not affect this item's outcome.
            this.TransferMediaThumbnail(item, destItem, inTransaction);
            if (supportSmartSync)
            {
                Threading.SyncItemCompletedHandler onCompleted = this.OnSaveItemCompleted;
                // Folders get no completion callback, so they are not reported as finished items.
                if (item.Type != BookmarkType.Url)
                    onCompleted = null;
                curTask = ((IMobileItemSync)destItem).Save(onCompleted, null);
                if (curTask != null)
                {
                    // Inside a transaction the save task is created but not executed here.
                    if (!inTransaction)
                    {
                        double weight;
                        if (updateProgress)
                            weight = this.ItemWeight;
                        else
                            weight = 0;
                        result = result & base.ExecuteTask(curTask, weight);
                    }
                    curTask = null;
                }
            }
            return destItem;
        }

        /// <summary>
        /// Returns true when thumbnail transfer is off. The source thumbnail is read into memory
        /// and written to the destination only if the read succeeded and produced bytes. Any
        /// exception is logged and returns false.
        /// </summary>
        protected bool TransferMediaThumbnail(IThumbnailMedia sourceMedia, IThumbnailMedia destMedia, bool inTransaction)
        {
            bool result = true;
            if (this.TransferThumbnail)
            {
                try
                {
                    using (var thumbStream = new System.IO.MemoryStream())
                    {
                        StreamConsumer consumer = new StreamConsumer(thumbStream, false);

                        Threading.IAsyncTask async = sourceMedia.GetThumbnail(consumer, TransferThumbnailSize, null, null);
                        if (async != null && base.ExecuteTask(async, 0) && thumbStream.Length > 0)
                        {
                            // Rewinds the buffer so the provider reads from the first byte
                            // written.
                            thumbStream.Position = 0;
                            StreamProvider provider = new StreamProvider(thumbStream, false);
                            async = destMedia.SetThumbnail(provider, null, null);
                            result = base.ExecuteTask(async, 0);
                        }
                    }
                }
                catch (Exception err)
                {
                    Loger.Write(err);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first match in list order. A match is either an entry with the same non-None
        /// special type, wherever it sits, or one with the same mapped parent, type, title and URL.
        /// For example, a URL under source folder 5, mapped to 12, matches a destination entry with
        /// ParentId 12 and the same title and URL.
        /// </summary>
        private IBookmark FindSameBookmark(IBookmarkList items, IBookmark bookmark, int newParentId)
        {
            foreach (IBookmark item in items)
            {
                if ((bookmark.SpecialType != BookmarkSpecialType.None && item.SpecialType == bookmark.SpecialType) ||
                    (item.ParentId == newParentId && item.Type == bookmark.Type && item.Title == bookmark.Title && item.Url == bookmark.Url))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Rewrites ParentId on the destination list's entries in place.
        /// </summary>
        private void RemapBookmarksParentId(IBookmarkList items, int oldParentId, int newParentId)
        {
            foreach (IBookmark item in items)
            {
                if (item.ParentId == oldParentId)
                {
                    item.ParentId = newParentId;
                }
            }
        }

        #region ITransferTask Members

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.BrowserMarkManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.BrowserMarkManager; }
        }

        #endregion
    }
}
