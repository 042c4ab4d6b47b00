/*
 * Builds the photo group of a device-to-device transfer and copies it. Init lists the eligible
 * source photos as detail items and totals their sizes. Transfer first runs LoadPhotoInfo, which
 * calls PrepareTransfer and then asks the destination to prepare saving. It then runs
 * TransferFolders, which maps each source album to a destination folder, copies each photo through
 * TransSinglePhoto (or hands videos to the video manager) and batches the work in a destination
 * transaction when one is available. Afterwards TransferFavorites rebuilds favorites from
 * photoDict, which maps source photo ids to the new destination photos. Init and TransferFolders
 * must filter folders and items the same way, because TransferFolders finds each detail item by
 * position in SubItems.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Conversion;

using DORLAVIO.Localization;

namespace MobileTrans
{
    [System.ComponentModel.DesignerCategory("Code")]
    public class TransferPhotoListItem : TransferMediaListItem
    {
        public TransferPhotoListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask)
            : base(initialID, sourceDevice, destDevice, rootTask)
        {
            this.listType = UI.TransferContent.TRANS_ITEM_PHOTO;
        }
        protected override void Init()
        {
            GroupName = ML.GetText("INF_BACKUP_PHOTO", "Photos");
            int photoCount = 0;
            // Detail item ids follow the group's own id consecutively; with groupID 100, the
            // photos get 101, 102, 103 and so on.
            int itemID = groupID + 1;

            foreach (IPhotoFolder folder in sourceDevice.PhotoManager.Folders)
            {
                // Folders in these two categories are skipped here and in TransferFolders, so both
                // walks visit the same photos in the same order.
                if (folder.Category == MediaFolderCategory.LikePhotoStream || folder.Category == MediaFolderCategory.LikeSlowMotion)
                    continue;

                foreach (IPhoto p in folder.Items)
                {
                    DataItemState state = p.ItemState;
                    // Only Unchanged or Modified photos are listed. TransferFolders skips the same
                    // states, so its running index stays aligned with SubItems.
                    if (state != DataItemState.Unchanged && state != DataItemState.Modified)
                        continue;

                    TransferMediaDetailItem detailItem = new TransferMediaDetailItem(
                        this, itemID++, p.Title + '.' + p.Extension, groupID, p);

                    // Every listed photo adds its Size to needSpace, and TotalSize returns that
                    // sum.
                    needSpace += p.Size;
                    SubItems.Add(detailItem);
                    ++photoCount;
                }
            }

            TotalCount = photoCount;
        }

        public override bool Transfer()
        {
            // LoadPhotoInfo runs the check-save and load step and then the prepare-save step. A
            // cancel at that point skips the folder copy and makes Transfer return false.
            LoadPhotoInfo();
            if (rootTask.IsCanceled)
                return false;

            TransferFolders();
            // Returns true once the folder copy has run, even if it stopped early; per-item and
            // group results are kept in the detail items and in StepState.
            return true;
        }

        /// <summary>
        /// Prepares the destination. It lets the photo manager check that saving is possible, and
        /// when CleanBeforeTransfer is set it loads the destination photos and totals the size of
        /// those already marked for deletion, which DestTotalSize reports.
        /// </summary>
        public override void PrepareTransfer()
        {
            StepState = StepStates.Loading;

            IMobilePrepareSaveSync prepareMgr = destDevice.PhotoManager as IMobilePrepareSaveSync;
            if (prepareMgr != null)
            {
                // The purpose tells the destination whether new photos are added on top of
                // existing ones or after its contents are deleted; CleanBeforeTransfer selects the
                // latter.
                PurposeOfPrepareSave purpose = PurposeOfPrepareSave.AddNew;
                if (rootTask.CleanBeforeTransfer)
                {
                    purpose = PurposeOfPrepareSave.AddNewAfterDel;
                }

                // CheckSave may return null, and then there is nothing to wait for.
                curTask = prepareMgr.CheckSave(purpose, null, null);
                if (curTask != null)
                {
                    // The handler is attached before the blocking wait so that step changes raised
                    // during the check are seen.
                    curTask.StepChanged += new IAsyncTaskStepEventHandler(OnCheckSaveStepChanged);
                    // curTask holds the running task while this thread blocks and is cleared
                    // afterwards, so it only ever refers to work in progress.
                    curTask.WaitDone();
                    curTask = null;
                }
            }

            // Reset on each call so a repeated preparation does not add the deleted sizes twice.
            destReleasSpace = 0;
            if (rootTask.CleanBeforeTransfer) // cleanup destination before transfer
            {
                IPhotoManager photoMgr = destDevice.PhotoManager;

                // Load photos
                if (photoMgr.SyncState != SyncState.Syncing)
                {
                    // Loading is skipped while a sync is already running.
                    PhoneTransferTrace.Log("[PT]  destDevice.PhotoManager.Load");
                    curTask = photoMgr.Load(null, "autofix");
                    curTask.WaitDone();
                    curTask = null;
                }

                foreach (IPhotoFolder folder in photoMgr.Folders)
                {
                    foreach (IPhoto p in folder.Items)
                    {
                        // Only photos whose category is Delete count; for example, two such photos
                        // of 3000 and 2000 give destReleasSpace 5000.
                        if (p.Category == MediaCategoryType.Delete)
                        {
                            destReleasSpace += p.Size;
                        }
                    }
                }
            }

            // Loaded is set even when the check-save task finished without success; the result of
            // WaitDone is not examined.
            StepState = StepStates.Loaded;
        }

        private void LoadPhotoInfo()
        {
            // PrepareTransfer runs first, so the check-save step and the deleted-space total are
            // always done before PrepareSave.
            PrepareTransfer();

            StepState = StepStates.Loading;
            IMobilePrepareSaveSync prepareMgr = destDevice.PhotoManager as IMobilePrepareSaveSync;
            if (prepareMgr != null)
            {
                PurposeOfPrepareSave purpose;
                if (rootTask.CleanBeforeTransfer) // cleanup destination before transfer
                {
                    purpose = PurposeOfPrepareSave.AddNewAfterDel;
                }
                else
                {
                    purpose = PurposeOfPrepareSave.AddNew;
                }

                // PrepareSave gets the same purpose that PrepareTransfer passed to CheckSave.
                // curTask is cleared whether or not a task was returned.
                curTask = prepareMgr.PrepareSave(purpose, null, "autofix");
                if (curTask != null)
                {
                    curTask.WaitDone();
                }

                curTask = null;
            }

            // After a cancel StepState stays at Loading, and Transfer then returns false.
            if (rootTask.IsCanceled)
                return;

            StepState = StepStates.Loaded;
        }

        /// <summary>
        /// Returns the first destination favorite with the same subclass and a case-insensitive
        /// equal title, or null when folders is null or nothing matches; folder itself must not be
        /// null.
        /// </summary>
        private static IFavoriteFolder FindFavorite(IFavoriteFolders folders, IFavoriteFolder folder)
        {
            if (folders != null)
            {
                foreach (IFavoriteFolder f in folders)
                {
                    if (f.SubClass == folder.SubClass && 0 == string.Compare(f.Title, folder.Title, true))
                    {
                        return f;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Album version of the lookup: it matches on title only, case-insensitively, so a
        /// destination favorite of any subclass with that name is reused.
        /// </summary>
        private static IFavoriteFolder FindFavorite(IFavoriteFolders folders, IPhotoFolder folder)
        {
            if (folders != null)
            {
                foreach (IFavoriteFolder f in folders)
                {
                    if (0 == string.Compare(f.Title, folder.Title, true))
                    {
                        return f;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first video folder of the given category, or null. The list must not be
        /// null, because the foreach would throw.
        /// </summary>
        private static IVideoFolder FindFolder(IVideoFolderList folders, MediaFolderCategory category)
        {
            foreach (IVideoFolder folder in folders)
            {
                if (folder.Category == category)
                    return folder;
            }

            return null;
        }

        /// <summary>
        /// Rebuilds favorites on the destination. Each source favorite, and each source album, gets
        /// a matching destination favorite, which is filled with the destination ids that photoDict
        /// recorded for copied photos. Photos that were not copied have no entry and are left out.
        /// </summary>
        private void TransferFavorites(bool inTransaction)
        {
            IPhotoManager sourceMgr = sourceDevice.PhotoManager;
            IPhotoManager destMgr = destDevice.PhotoManager;

            // A null FavoriteFolders means the source has no favorites, and only this first loop
            // is skipped; the album loop below still runs.
            bool supportFavorites = (sourceMgr.FavoriteFolders != null);
            if (supportFavorites)
            {
                foreach (IFavoriteFolder fav in sourceMgr.FavoriteFolders)
                {
                    if (rootTask.IsCanceled)
                        return;

                    bool supportCategory = true;
                    // Favorites of the video subclasses are not recreated; every other subclass
                    // is.
                    switch (fav.SubClass)
                    {
                        case FavoriteSubClass.Video:
                        case FavoriteSubClass.FavoriteVideo:
                        case FavoriteSubClass.Movie:
                            supportCategory = false;
                            break;
                        default:
                            break;
                    }
                    if (!supportCategory)
                        continue;

                    // An existing destination favorite with the same subclass and title is reused.
                    // A new one can only be created once TransferFolders has found or made a
                    // Library folder, because Add needs libraryFolderId.
                    IFavoriteFolder folderNew = FindFavorite(destMgr.FavoriteFolders, fav);
                    if (folderNew == null)
                    {
                        if (libraryFolderId != null)
                        {
                            folderNew = destMgr.FavoriteFolders.Add(libraryFolderId, fav.SubClass, fav.Title);
                        }

                        IPhoto oldPhoto;
                        // A cover is set only on a favorite created here, and only when the source
                        // cover photo was copied and its destination copy is not marked
                        // RemoveFromLoad.
                        if (folderNew != null && fav.CoverMediaId != null && photoDict.TryGetValue(fav.CoverMediaId, out oldPhoto)
                            && oldPhoto != null && oldPhoto.ItemState != DataItemState.RemoveFromLoad)
                        {
                            folderNew.CoverMediaId = oldPhoto.Id;
                        }
                    }

                    foreach (IFavoriteItem item in fav.Items)
                    {
                        if (rootTask.IsCanceled)
                            return;

                        IPhoto oldPhoto;
                        // Each source item's media id is looked up in photoDict, and the
                        // destination copy's id is added. Items whose photo was not copied, or
                        // whose copy is RemoveFromLoad, are skipped.
                        if (item.MediaId != null && photoDict.TryGetValue(item.MediaId, out oldPhoto)
                            && oldPhoto != null && oldPhoto.ItemState != DataItemState.RemoveFromLoad && libraryFolderId != null)
                        {
                            folderNew.Items.Add(libraryFolderId, oldPhoto.Id);
                        }
                    }
                }
            }

            // Every source album is also mirrored as a Photo favorite matched by title. Albums
            // skipped during the copy contribute nothing, because their photos have no photoDict
            // entries.
            foreach (IPhotoFolder folder in sourceMgr.Folders)
            {
                if (rootTask.IsCanceled)
                    return;

                IFavoriteFolder folderNew = FindFavorite(destMgr.FavoriteFolders, folder);
                if (folderNew == null && libraryFolderId != null)
                {
                    folderNew = destMgr.FavoriteFolders.Add(libraryFolderId, FavoriteSubClass.Photo, folder.Title);
                }

                foreach (IPhoto item in folder.Items)
                {
                    if (rootTask.IsCanceled)
                        return;

                    IPhoto oldPhoto;
                    if (item.Id != null && photoDict.TryGetValue(item.Id, out oldPhoto)
                        && oldPhoto != null && oldPhoto.ItemState != DataItemState.RemoveFromLoad && libraryFolderId != null)
                    {
                        folderNew.Items.Add(libraryFolderId, oldPhoto.Id);
                    }
                }
            }

            if (!rootTask.IsCanceled)
            {
                // Inside a transaction the save is not awaited; the commit in TransferFolders'
                // finally block completes it. Otherwise this call blocks until the save ends.
                curTask = destMgr.FavoriteFolders.Save(null, null);
                if (!inTransaction) curTask.WaitDone();
                curTask = null;
            }
        }


        /// <summary>
        /// Copies one photo into destFolder. It picks the source name, decides whether a HEIC file
        /// must be converted, adds a destination item under a name adjusted for destFolder, and
        /// passes both to TransferMedia. It returns the new item, or null on failure.
        /// </summary>
        private IPhoto TransSinglePhoto(IMedia sourceMedia, IPhotoFolder destFolder, bool inTransaction)
        {
            string sourceName = sourceMedia.FileName;
            string extension = sourceMedia.Extension;
            IIOSPhoto iosPhoto = sourceMedia as IIOSPhoto;
            // For an edited iOS photo, the converted file's name and extension replace the
            // original's, and that name is what TransferMedia receives as sourceName.
            if (iosPhoto != null && (iosPhoto.PhotoState & PhotoState.Edited) == PhotoState.Edited)
            {
                IFileProvider convertedFile = iosPhoto.GetFile(IOSPhotoFileType.Converted);
                if (convertedFile != null)
                {
                    sourceName = convertedFile.GetFileName();
                    extension = convertedFile.GetFileExtension();
                }
            }
            
            string destName = sourceName;

            bool needConvert = false;
            // Files the destination accepts keep their name and are not converted.
            if (!destDevice.PhotoManager.IsSupportFile(sourceName))
            {
                // A HEIC file is converted to the destination's encode format, or to JPG when none
                // is given; for example, IMG_1.HEIC becomes IMG_1.JPG.
                if (HEIF.IsHEICFileExtension(extension))
                {
                    needConvert = true;
                    IEncodeParams encodeParams = destDevice.PhotoManager.EncodeParams;
                    string imageFormatExtension = string.Empty;
                    if (encodeParams != null)
                        imageFormatExtension = encodeParams.FormatExt;
                    if (string.IsNullOrEmpty(imageFormatExtension))
                        imageFormatExtension = "JPG";
                    destName = System.IO.UnixPath.ChangeExtension(destName, imageFormatExtension);
                }
                else
                {
                    // Other unsupported files fail with a tooltip when the destination reports
                    // CanExistDuplicateFile; otherwise they are copied unchanged.
                    if ((destDevice.PhotoManager.Capacitabilities & MediaCapacitabilities.CanExistDuplicateFile) == MediaCapacitabilities.CanExistDuplicateFile)
                    {
                        curItem.FailToolTip = ML.GetText("INF_PhoneTransferMain_NotSupportCopy", "data not Support");
                        curItem.Step = DetialStepStates.Failed;
                        return null;
                    }
                    needConvert = false;
                }
            }

            // The name is checked against destFolder by TransferUtils before the item is added,
            // and the adjusted name is used for both the new item and the copy.
            destName = TransferUtils.CheckDestPhotoExistModifyFilename(destFolder, destName);
            IPhoto destItem = destFolder.Items.Add(destName, sourceMedia.MediaType, sourceMedia.AddedTime, sourceMedia.ModifiedTime);
            if (destItem != null)
            {
                TransferMedia(sourceMedia, destItem, sourceName, destName,
                    sourceDevice.PhotoManager, destDevice.PhotoManager, needConvert, inTransaction);
            }
            else
            {
                // A null Add result marks the detail item failed, and the null return keeps
                // TransPhotoItem from recording a mapping.
                curItem.Step = DetialStepStates.Failed;
            }

            return destItem;
        }

        /// <summary>
        /// Copies a photo and records source id to destination photo in photoDict, which
        /// TransferFavorites uses later. Nothing is recorded when photoDict has been set to null.
        /// </summary>
        private void TransPhotoItem(IPhoto item, IPhotoFolder destFolder, bool isBatch)
        {
            IPhoto destItem = TransSinglePhoto(item, destFolder, isBatch);

            //Add To Item Table
            if (destItem != null && photoDict != null)
            {
                try
                {
                    // Dictionary.Add throws on a duplicate or null key. The exception is
                    // swallowed, so the first mapping for an id wins and the copy itself still
                    // counts.
                    photoDict.Add(item.Id, destItem);
                }
                catch { }
            }
        }

        /// <summary>
        /// Walks the source albums in the same order as Init. For each album it finds or creates
        /// the destination folder and copies each eligible item, committing in batches when the
        /// destination supports transactions. The finally block completes saving, commits or rolls
        /// back, and discards the destination's pending changes when the group did not finish.
        /// </summary>
        private void TransferFolders()
        {
            StepState = StepStates.Start;
            IPhotoManager photoMgr = sourceDevice.PhotoManager;
            IPhotoManager destMgr = destDevice.PhotoManager;
            // Destination album paths are built under the destination storage root with the most
            // available space. The source card root is removed from source paths so that only the
            // relative part carries over.
            string sdRootPath = IStorageSpaceInfosHelper.GetMaxAvailableStorageRootPath(destDevice.StorageInfos);
            string oldSdRootPath = sourceDevice.StorageInfos.Card.RootPath;

            // Transactions are used only when the destination advertises IsTransaction and its
            // manager actually implements IMobileTransaction.
            bool supportsTransaction = ((destMgr.SupportSyncMethods & SyncMethods.IsTransaction) == SyncMethods.IsTransaction);
            IMobileTransaction destTransaction = null;
            if (supportsTransaction)
            {
                destTransaction = destMgr as IMobileTransaction;
                supportsTransaction = (destTransaction != null);
            }

            bool canHaveFolders = ((photoMgr.Capacitabilities & MediaCapacitabilities.CanHaveFolder) == MediaCapacitabilities.CanHaveFolder);
            bool destCanHaveFolders = ((destMgr.Capacitabilities & MediaCapacitabilities.CanHaveFolder) == MediaCapacitabilities.CanHaveFolder);
            bool canHaveSpecial = ((destMgr.Capacitabilities & MediaCapacitabilities.CanHaveSpecialFolders) == MediaCapacitabilities.CanHaveSpecialFolders);
            // Without CanExistDuplicateAlbum, photoDict is dropped. That stops id mapping and also
            // skips TransferFavorites at the end.
            bool canHaveStream = ((destDevice.PhotoManager.Capacitabilities & MediaCapacitabilities.CanExistDuplicateAlbum) == MediaCapacitabilities.CanExistDuplicateAlbum);
            if (!canHaveStream)
            {
                photoDict = null;
            }

            IPhotoFolder librarryFolder = null;
            // The first destination Library folder is the fallback target when the destination has
            // no folders, and its id is required for creating favorites.
            foreach (IPhotoFolder folder in destMgr.Folders)
            {
                if (folder.Category == MediaFolderCategory.Library)
                {
                    librarryFolder = folder;
                    libraryFolderId = folder.Id;
                    break;
                }
            }

            bool isBatch = false;
            // The default of 100 matters only in batch mode; whether batch mode is used depends on
            // what BeginTransaction returns.
            int batchCount = 100;
            if (supportsTransaction)
            {
                batchCount = destTransaction.BatchCount;
                isBatch = destTransaction.BeginTransaction();
            }

            int oldBatchCount = 0;
            // tmpCurIndex starts at the group's CurrentIndex and advances once per eligible item,
            // pointing at the matching detail item made by Init.
            int tmpCurIndex = CurrentIndex;
            bool hasCameraVideo = false;
            try
            {
                foreach (IPhotoFolder folder in photoMgr.Folders)
                {
                    if (folder.Category == MediaFolderCategory.LikePhotoStream || folder.Category == MediaFolderCategory.LikeSlowMotion)
                        continue;

                    IPhotoFolder destFolder = null;
                    string tt = folder.Title;
                    string sourceAlbum = tt;
                    if (canHaveFolders)
                    {
                        sourceAlbum = folder.Path;
                        // With oldSdRootPath "/sdcard" and the path "/sdcard/DCIM/Trip",
                        // sourceAlbum becomes "/DCIM/Trip". A path outside the card root, or a
                        // null path, falls back to the album title.
                        if (sourceAlbum != null && !string.IsNullOrEmpty(oldSdRootPath) && sourceAlbum.StartsWith(oldSdRootPath))
                        {
                            sourceAlbum = sourceAlbum.Remove(0, oldSdRootPath.Length);
                        }
                        else
                        {
                            sourceAlbum = tt;
                        }
                    }

                    if (destCanHaveFolders)
                    {
                        // The relative path is placed under the chosen destination root. A result
                        // under /storage/emulated, compared case-insensitively, reverts to the
                        // plain album title.
                        sourceAlbum = destDevice.FileManager.Path.Combine(sdRootPath, sourceAlbum);
                        if (sourceAlbum.StartsWith("/storage/emulated", StringComparison.CurrentCultureIgnoreCase))
                        {
                            sourceAlbum = folder.Title;
                        }
                    }

                    // The camera roll goes to the destination camera folder when the destination
                    // has no special folders. Otherwise an existing folder is searched by title
                    // and path, and destinations without folders use the library folder.
                    if (folder.Category == MediaFolderCategory.CameraRoll && !canHaveSpecial)
                    {
                        destFolder = destMgr.Folders.CameraFolder;
                    }
                    else if (destCanHaveFolders)
                    {
                        destFolder = TransferUtils.IsPhotoFolderExist(destDevice, tt, sourceAlbum);
                    }
                    else
                    {
                        destFolder = librarryFolder;
                    }

                    if (destFolder == null)
                    {
                        MediaFolderCategory mediaFolderCategory = folder.Category;
                        string destFolderTitle = sourceAlbum;
                        // When no folder was found, one is added with the source category. A newly
                        // added Library folder becomes the library if none was known.
                        destFolder = destMgr.Folders.Add(destFolderTitle, mediaFolderCategory);

                        if (librarryFolder == null && mediaFolderCategory == MediaFolderCategory.Library)
                        {
                            librarryFolder = destFolder;
                            libraryFolderId = destFolder.Id;
                        }
                    }
                    if (destFolder != null)
                    {
                        // Outside batch mode, a newly added folder is saved before its photos are
                        // added. If that save fails, the group stops as Failed and the finally
                        // block discards the pending changes.
                        if (destFolder.ItemState == DataItemState.Added && !isBatch)
                        {
                            curTask = destFolder.Save(null, null);
                            if (curTask != null && !curTask.WaitDone())
                            {
                                StepState = StepStates.Failed;
                                return;
                            }
                        }

                        curTask = null;

                        foreach (IPhoto item in folder.Items)
                        {
                            if (rootTask.IsCanceled)
                                return;

                            // Same state filter as Init; skipped items do not advance tmpCurIndex.
                            if (item.ItemState != DataItemState.Unchanged && item.ItemState != DataItemState.Modified)
                                continue;

                            // The cast relies on Init having filled SubItems with
                            // TransferMediaDetailItem objects in this same order.
                            curItem = (TransferMediaDetailItem)SubItems[tmpCurIndex];
                            curItem.IsBatch = isBatch;
                            curItem.Step = DetialStepStates.Start;

                            switch (item.MediaType)
                            {
                                case MediaType.Photo:
                                case MediaType.Unknown:
                                    TransPhotoItem(item, destFolder, isBatch);
                                    ++oldBatchCount;
                                    break;
                                case MediaType.Video:
                                    // Without special folders, videos go through the video manager
                                    // instead, and they do not count toward the batch size.
                                    if (!canHaveSpecial)
                                    {
                                        hasCameraVideo = true;
                                        TransCameraVideo(item);
                                    }
                                    else
                                    {
                                        TransPhotoItem(item, destFolder, isBatch);
                                        ++oldBatchCount;
                                    }
                                    break;
                                default:
                                    // Other media types are marked failed but still use up their
                                    // slot in SubItems.
                                    curItem.Step = DetialStepStates.Failed;
                                    break;
                            }

                            //Set singel item progress
                            if (!isBatch && curItem.Step == DetialStepStates.Finish)
                            {
                                ShowProgressStep(1, true);
                            }

                            ++tmpCurIndex;
                            if (rootTask.IsCanceled)
                                return;

                            // In batch mode the transaction is committed after every batchCount
                            // counted items and then reopened; with 100, commits happen after
                            // items 100, 200 and so on. If BeginTransaction returns false, the
                            // remaining items are handled one at a time.
                            if (isBatch && batchCount > 0 && oldBatchCount >= batchCount)
                            {
                                curTask = destTransaction.Commit(null, null);
                                curTask.WaitDone();
                                curTask = null;

                                oldBatchCount = 0;

                                isBatch = destTransaction.BeginTransaction();
                            }
                        }
                    }
                }

                if (canHaveStream)
                {
                    // Favorites are rebuilt inside the current transaction, if any, so the final
                    // commit covers them.
                    TransferFavorites(isBatch);
                }
            }
            finally
            {
                //Batch item not call Save(can't set succeed rigth now), need finish group manual
                if ((destDevice.PhotoManager.SupportSyncMethods & SyncMethods.FlagNeedNotifyBatchSaves) == SyncMethods.OnlySaveAll)//Batch Save Only
                {
                    // When the masked sync flags equal OnlySaveAll, the destination saves
                    // everything at once, so Save runs here with OnBatchSave. A successful wait,
                    // or a null task, counts as finished.
                    IAsyncTask task = destDevice.PhotoManager.Save(OnBatchSave, null, null);
                    if (task != null)
                    {
                        curTask = task;
                        if (task.WaitDone())
                        {
                            StepState = StepStates.Finish;
                        }
                        curTask = null;
                    }
                    else
                    {
                        StepState = StepStates.Finish;
                    }

                    if (hasCameraVideo)
                    {
                        // In this mode, camera videos added through the video manager need their
                        // own save.
                        task = destDevice.VideoManager.Save(null, null, null);
                        if (task != null)
                        {
                            task.WaitDone();
                        }
                    }
                }
                else if (StepState != StepStates.Failed && !rootTask.IsCanceled)
                {
                    // Otherwise the group finishes unless it already failed or was canceled. The
                    // finally block also runs after the early returns on cancel.
                    StepState = StepStates.Finish;
                }

                if (isBatch)
                {
                    // An open transaction is rolled back on cancel and committed otherwise.
                    if (rootTask.IsCanceled)
                    {
                        destTransaction.Rollback();
                    }
                    else
                    {
                        curTask = destTransaction.Commit(null, null);
                        curTask.WaitDone();
                        curTask = null;
                        oldBatchCount = 0;
                    }
                }

                if (StepState != StepStates.Finish)
                {
                    // If the group did not reach Finish, pending changes are rejected on the
                    // destination folders, their items and any favorites.
                    destDevice.PhotoManager.Folders.RejectChanges();
                    foreach (IPhotoFolder folder in destDevice.PhotoManager.Folders)
                        folder.Items.RejectChanges();
                    IDataItemList si = destDevice.PhotoManager.FavoriteFolders;
                    if (si != null)
                        si.RejectChanges();
                }
            }
        }

        /// <summary>
        /// Copies a video found among photos into the destination's video library or camera folder.
        /// It returns without touching the detail item when the destination has no video manager.
        /// </summary>
        private void TransCameraVideo(IMedia sourceMedia)
        {
            if (destDevice.VideoManager == null)
                return;

            // Load videos
            if (destDevice.VideoManager.SyncState != SyncState.Syncing)
            {
                // The destination video list is loaded unless a sync is already running.
                curTask = destDevice.VideoManager.Load(null, null);
                curTask.WaitDone();
                curTask = null;
            }

            IVideoFolder destVideoFolder;
            bool canHaveSpecial = ((destDevice.VideoManager.Capacitabilities & MediaCapacitabilities.CanHaveSpecialFolders) == MediaCapacitabilities.CanHaveSpecialFolders);
            if (canHaveSpecial)
            {
                // With special folders, the Library video folder is used, and a CameraRoll folder
                // titled Camera is added when none exists.
                destVideoFolder = FindFolder(destDevice.VideoManager.Folders, MediaFolderCategory.Library);
                if (destVideoFolder == null)
                {
                    string title = "Camera";
                    MediaFolderCategory cat = MediaFolderCategory.CameraRoll;
                    destVideoFolder = destDevice.VideoManager.Folders.Add(title, cat);
                }
            }
            else
            {
                destVideoFolder = destDevice.VideoManager.Folders.CameraFolder;
                if (destVideoFolder == null)
                {
                    // Without special folders, the camera folder is used, or one is added at
                    // DCIM\Camera under the destination card root.
                    string destFolder = destDevice.FileManager.Path.Combine(destDevice.StorageInfos.Card.RootPath, "DCIM\\Camera");
                    MediaFolderCategory cat = MediaFolderCategory.CameraRoll;
                    destVideoFolder = destDevice.VideoManager.Folders.Add(destFolder, cat);
                }
            }

            if (destVideoFolder != null)
            {
                TransSingleVideo(sourceMedia, destVideoFolder, false);
            }
        }

        /// <summary>
        /// Copies one video into destFolder, converting it when the destination does not support
        /// its extension, and returns the new item or null.
        /// </summary>
        private IMedia TransSingleVideo(IMedia sourceMedia, IVideoFolder destFolder, bool inTransaction)
        {
            // A zero-size source fails at once with an error-file tooltip, before anything is
            // created on the destination.
            if (sourceMedia != null && sourceMedia.Size == 0)
            {
                curItem.FailToolTip = ML.GetText("INF_Transfer_Error_File", "Error file!");
                curItem.Step = DetialStepStates.Failed;
                return null;
            }
            // Load videos
            if (destDevice.VideoManager != null && destDevice.VideoManager.SyncState != SyncState.Syncing)
            {
                PhoneTransferTrace.Log("[PT]  destDevice.destMovieMgr.Load");
                curTask = destDevice.VideoManager.Load(null, null);
                curTask.WaitDone();
                curTask = null;
            }

            string sourceName = sourceMedia.FileName;
            string destName = sourceName;
            bool canHaveFolder = ((destDevice.VideoManager.Capacitabilities & MediaCapacitabilities.CanHaveFolder) == MediaCapacitabilities.CanHaveFolder);
            bool srcCanHaveFolder = ((sourceDevice.VideoManager.Capacitabilities & MediaCapacitabilities.CanHaveFolder) == MediaCapacitabilities.CanHaveFolder);

            bool hasFolder = srcCanHaveFolder && canHaveFolder;
            // When either side lacks folders, the name is rebuilt from Title and Extension instead
            // of FileName.
            if (!hasFolder)
                sourceName = sourceMedia.Title + "." + sourceMedia.Extension;

            bool needConvert = !TransferUtils.IsSupportFile(destDevice.VideoManager.SupportFileExtensions, sourceName);
            
            if (needConvert)
            {
                // A conversion changes the extension to the destination encode format.
                destName = System.IO.Path.ChangeExtension(sourceName, destDevice.VideoManager.EncodeParams.FormatExt);
            }

            // Invalid file-name characters are replaced with '_' before the name is checked
            // against the existing movies in destFolder.
            destName = System.IO.PathUtils.ReplaceFileNameInvalidChars(destName, '_');
            destName = TransferUtils.CheckDestMovieExistModifyFilename(destFolder, destName);

            IMedia destItem = destFolder.Items.Add(destName, sourceMedia.Category);
            if (destItem != null)
            {
                TransferMedia(sourceMedia, destItem,
                    sourceName, destName, sourceDevice.VideoManager,
                    destDevice.VideoManager, needConvert, inTransaction);
            }
            else
            {
                // A null Add result marks the current detail item failed.
                curItem.Step = DetialStepStates.Failed;
            }

            return destItem;
        }

        public override long TotalSize
        {
            get
            {
                // The sum of the listed photo sizes computed in Init.
                return needSpace;
            }
        }

        public override long DestTotalSize
        {
            get
            {
                // Space taken by destination photos marked for deletion; it is zero unless
                // CleanBeforeTransfer was set when PrepareTransfer ran.
                return destReleasSpace;
            }
        }

        /// <summary>
        /// Maps source photo ids to destination photos. It starts non-null, is set to null in
        /// TransferFolders when duplicate albums are not supported, and is never recreated.
        /// </summary>
        private Dictionary<object, IPhoto> photoDict = new Dictionary<object, IPhoto>();
        /// <summary>
        /// Id of the destination Library folder, set in TransferFolders. While it is null,
        /// TransferFavorites neither creates favorites nor adds items to them.
        /// </summary>
        private object libraryFolderId;
        /// <summary>
        /// Filled by PrepareTransfer and returned by DestTotalSize.
        /// </summary>
        long destReleasSpace;
    }
}
