/*
 * Copies the videos of a source device to a destination device as one group of a transfer list.
 * Init builds one detail item per source video and sums their sizes. PrepareTransfer checks the
 * destination and, when cleaning is requested, measures the destination's existing videos.
 * Transfer then copies folder by folder and matches source videos to SubItems by position. Init
 * and TransferMovie must therefore apply the same folder filter in the same order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZALRELIN.Device;

namespace MobileTrans
{
    [DesignerCategory("Code")]
    public class TransferVideoListItem : TransferMediaListItem
    {
        /// <summary>
        /// Sum of the sizes of the videos already on the destination, taken in PrepareTransfer only
        /// when cleaning is requested; otherwise it is reset to zero.
        /// </summary>
        private long destReleasSpace;
        public TransferVideoListItem(Int32 initialID, ZALRELIN.Device.IMobileDevice sourceDevice, ZALRELIN.Device.IMobileDevice destDevice, IRootTransferTask rootTask)
            : base(initialID, sourceDevice, destDevice, rootTask)
        {
            this.listType = MobileTrans.UI.TransferContent.TransferContent_Movie;
        }

        /// <summary>
        /// Detail IDs start one past groupID and rise by one per video, so with groupID 100 the
        /// first three videos get 101, 102 and 103. TotalCount comes from the manager's VideoCount,
        /// while SubItems and needSpace cover only the videos in folders that pass the filter.
        /// </summary>
        protected override void Init() // Inits the transfer list
        {
            GroupName = DORLAVIO.Localization.ML.GetText("INF_BACKUP_MOVIE", "Videos");
            TotalCount = (sourceDevice.VideoManager == null) ? 0 : sourceDevice.VideoManager.VideoCount;
            if (sourceDevice.VideoManager == null) return;
            int initID = groupID + 1;
            foreach (ZALRELIN.Device.IVideoFolder folder in sourceDevice.VideoManager.Folders)
            {
                // We filter out the RECENTLY ADDED folder from the sync, its the iOS7/Android JB temp storage folder
                if (folder.Category == ZALRELIN.Device.MediaFolderCategory.MediaFolderCategory_SyncRecently) continue;

                foreach (ZALRELIN.Device.IVideo video in folder.Items)
                {
                    // With title "Trip" and extension "mp4" the item is shown as "Trip.mp4"; the
                    // video is kept as the item's transfer object, which TransferMovie reads back.
                    TransferMediaDetailItem newItem = new TransferMediaDetailItem(this, initID++, video.Title + "." + video.Extension, this.groupID, video);
                    needSpace += video.Size;
                    SubItems.Add(newItem);
                }
            }
        }

        /// <summary>
        /// Blocks until the destination's save check finishes, adding the Clean purpose only when
        /// the root task asks for cleaning. In that case it also loads the destination library if
        /// its sync has not completed, and then totals the destination video sizes.
        /// </summary>
        public override void PrepareTransfer()
        {
            StepState = StepStates.Loading;
            ZALRELIN.Device.IMobilePrepareSaveSync task = destDevice.VideoManager as ZALRELIN.Device.IMobilePrepareSaveSync;
            if (task != null)
            {
                ZALRELIN.Device.PurposeOfPrepareSave lver = ZALRELIN.Device.PurposeOfPrepareSave.PurposeOfPrepareSave_Transfer;
                if (rootTask.CleanBeforeTransfer)
                {
                    lver = ZALRELIN.Device.PurposeOfPrepareSave.PurposeOfPrepareSave_Transfer | ZALRELIN.Device.PurposeOfPrepareSave.PurposeOfPrepareSave_Clean;
                }
                curTask = task.CheckSave(lver, null, null);
                if (curTask != null)
                {
                    // Step changes of the check reach OnCheckSaveStepChanged while this thread
                    // waits.
                    curTask.StepChanged += OnCheckSaveStepChanged;
                    curTask.WaitDone();
                    curTask = null;
                }
            }

            destReleasSpace = 0;
            if (this.rootTask.CleanBeforeTransfer)
            {
                ZALRELIN.Device.IVideoManager manager = destDevice.VideoManager;
                if (manager!=null && manager.SyncState != ZALRELIN.Device.SyncState.SyncState_Completed)
                {
                    PhoneTransferTrace.Log("[PT]  destDevice.destMovieMgr.Load");
                    curTask = manager.Load(null, null);
                    curTask.WaitDone();
                    curTask = null;
                }
                if (manager != null)
                {
                    foreach (ZALRELIN.Device.IVideoFolder folder in manager.Folders)
                    {
                        foreach (ZALRELIN.Device.IVideo video in folder.Items)
                        {
                            destReleasSpace += video.Size;
                        }
                    }
                }
            }
            StepState = StepStates.Loaded;
        }

        /// <summary>
        /// Runs and waits for the destination's PrepareSave, using the same purpose flags that
        /// PrepareTransfer chose, before any copy starts.
        /// </summary>
        private void CleanDestMovie()
        {
            StepState = StepStates.Loading;
            PhoneTransferTrace.Log("[PT] TransferMovie: sourceMovieMgr.Load");
            long destSize = this.DestTotalSize;
            ZALRELIN.Device.IMobilePrepareSaveSync task = destDevice.VideoManager as ZALRELIN.Device.IMobilePrepareSaveSync;
            if (task != null)
            {
                ZALRELIN.Device.PurposeOfPrepareSave lver;
                if (rootTask.CleanBeforeTransfer)
                {
                    lver = ZALRELIN.Device.PurposeOfPrepareSave.PurposeOfPrepareSave_Transfer | ZALRELIN.Device.PurposeOfPrepareSave.PurposeOfPrepareSave_Clean;
                }
                else
                {
                    lver = ZALRELIN.Device.PurposeOfPrepareSave.PurposeOfPrepareSave_Transfer;
                }
                curTask = task.PrepareSave(lver, null, null);
                if (curTask != null)
                {
                    curTask.WaitDone();
                }
                curTask = null;
            }
            StepState = StepStates.Loaded;
        }


        /// <summary>
        /// Returns false only on a cancel after preparation; once TransferMovie runs the result is
        /// true even when items fail, because failures are recorded on each detail item.
        /// </summary>
        public override bool Transfer()
        {
            CleanDestMovie();
            if (rootTask.IsCanceled)
            {
                return false;
            }
            TransferMovie();
            return true;
        }

        /// <summary>
        /// Adds one destination video, copies the source into it and returns it, or returns null on
        /// failure. Example: title "Trip", file "IMG_1.mov", no shared CheckCopy capability, mov
        /// not supported by the destination, encoder format "mp4": the name becomes "Trip.mp4".
        /// Invalid characters then become '_', and the name is made unique within the folder.
        /// </summary>
        private ZALRELIN.Device.IMedia TransSingleMovie(ZALRELIN.Device.IMedia sourceMedia, ZALRELIN.Device.IVideoFolder destFolder, bool inTransaction)
        {
            string sourceFileName = sourceMedia.FileName;
            string destFileName = sourceFileName;

            // The first flag reads the destination's capability and the second reads the source's;
            // the source file name is kept only when both flags are set.
            bool isSameType = (destDevice.VideoManager.Capacitabilities & ZALRELIN.Device.MediaCapacitability.CheckCopy) == ZALRELIN.Device.MediaCapacitability.CheckCopy;
            bool isFromiOSDevice = (sourceDevice.VideoManager.Capacitabilities & ZALRELIN.Device.MediaCapacitability.CheckCopy) == ZALRELIN.Device.MediaCapacitability.CheckCopy;

            bool fromIosToIos = isFromiOSDevice && isSameType;
            if (!fromIosToIos)    //allow ios to ios to keep the original file extension
                destFileName = sourceMedia.Title + "." + sourceMedia.Extension;
            // Support is tested against the source file name, and when it fails TransferMedia is
            // asked to convert the file.
            bool isSameFormat = TransferUtils.IsSupportFile(destDevice.VideoManager.SupportFileExtensions, sourceFileName);
            if (!isSameFormat)
            {
                destFileName = System.IO.Path.ChangeExtension(destFileName, destDevice.VideoManager.EncodeParams.FormatExt);
            }
            destFileName = System.IO.PathUtils.ReplaceFileNameInvalidChars(destFileName, '_');
            destFileName = TransferUtils.CheckDestMovieExistModifyFilename(destFolder, destFileName);
            
            ZALRELIN.Device.IBaseMedia destMedia = destFolder.Items.Add(destFileName, sourceMedia.Category);
            // If the folder refuses the new item, the detail item is marked failed and the null is
            // returned through the cast below.
            if (destMedia != null)
            {
                if (!TransferMedia(sourceMedia as ZALRELIN.Device.IMedia, destMedia as ZALRELIN.Device.IMedia, sourceFileName, destFileName, sourceDevice.VideoManager, destDevice.VideoManager, !isSameFormat, inTransaction))
                {
                    return null;
                }
            }
            else
                curItem.Step = DetialStepStates.Failed;
            return destMedia as ZALRELIN.Device.IMedia;
        }
        /// <summary>
        /// Copies filtered source videos in SubItems order, starting at CurrentIndex. Inside a
        /// transaction, copies are committed every batchCount items, and the remainder is committed
        /// in finally. Without a transaction, each copy shows progress, and a list save may follow.
        /// Any ending that does not reach Finish rejects the destination's pending changes.
        /// </summary>
        private void TransferMovie()
        {
            this.StepState = StepStates.Start;

            ZALRELIN.Device.IVideoManager sourceMovieMgr = sourceDevice.VideoManager;
            ZALRELIN.Device.IVideoManager destMovieMgr = destDevice.VideoManager;
            string maxAvailableStoragePath = ZALRELIN.Device.IStorageSpaceInfosHelper.GetMaxAvailableStorageRootPath(destDevice.StorageInfos);
            string sourceRootPath = sourceDevice.StorageInfos.Card.RootPath;
            // Batching needs both the Transaction sync method and an IMobileTransaction
            // implementation.
            bool batchSave = (destMovieMgr.SupportSyncMethods & ZALRELIN.Device.MobileSyncMethods.Transaction) == ZALRELIN.Device.MobileSyncMethods.Transaction;
            ZALRELIN.Device.IMobileTransaction transaction = null;
            if (batchSave)
            {
                transaction = destMovieMgr as ZALRELIN.Device.IMobileTransaction;
                batchSave = transaction != null;
            }
            bool isSourceIOSPhone = (sourceMovieMgr.Capacitabilities & ZALRELIN.Device.MediaCapacitability.CheckCopy) == ZALRELIN.Device.MediaCapacitability.CheckCopy;
            bool isDestIOSPhone = (destMovieMgr.Capacitabilities & ZALRELIN.Device.MediaCapacitability.CheckCopy) == ZALRELIN.Device.MediaCapacitability.CheckCopy;
            bool isSameType = isSourceIOSPhone & isDestIOSPhone;

            // The first Normal destination folder is the target for non-camera folders when the
            // destination lacks CheckCopy.
            ZALRELIN.Device.IVideoFolder cameraRoll = null;
            object cameraRollID = null;
            foreach (ZALRELIN.Device.IVideoFolder dest in destMovieMgr.Folders)
            {
                if (dest.Category == ZALRELIN.Device.MediaFolderCategory.MediaFolderCategory_Normal)
                {
                    cameraRoll = dest;
                    cameraRollID = dest.Id;
                    break;
                }
            }

            bool beginOK = false;
            // An open transaction replaces this default of ten with its own BatchCount. Batch mode
            // follows beginOK, so a failed BeginTransaction falls back to saving item by item.
            int batchCount = 10;
            if (batchSave)
            {
                batchCount = transaction.BatchCount;
                beginOK = transaction.BeginTransaction();
            }
            int saveCount = 0;
            int curIndex = CurrentIndex;
            try
            {
                // step 1. create folder
                foreach (ZALRELIN.Device.IVideoFolder sourceFolder in sourceMovieMgr.Folders)
                {
                    // Same folder filter as Init, so the items stay in step with SubItems.
                    if (sourceFolder.Category == ZALRELIN.Device.MediaFolderCategory.MediaFolderCategory_SyncRecently) continue;
                    ZALRELIN.Device.IVideoFolder destFolder = null;

                    string sourceFolderName = sourceFolder.Title;
                    string destFolderName = sourceFolderName;
                    // With a CheckCopy source, the folder path minus the card root becomes the
                    // name, so root "/media/" and path "/media/Clips" give "Clips". A path outside
                    // that root falls back to the title.
                    if (isSourceIOSPhone)
                    {
                        destFolderName = sourceFolder.Path;
                        if (destFolderName != null && !string.IsNullOrEmpty(sourceRootPath) &&
                            destFolderName.StartsWith(sourceRootPath))
                        {
                            destFolderName = destFolderName.Remove(0, sourceRootPath.Length);
                        }
                        else
                        {
                            destFolderName = sourceFolderName;
                        }
                    }
                    // A CheckCopy destination places the name under its storage root with the most
                    // free space. A result under "/storage/emulated" is replaced by the source
                    // title, or by "Movies" when that title is empty.
                    if (isDestIOSPhone)
                    {
                        destFolderName = destDevice.FileManager.Path.Combine(maxAvailableStoragePath, destFolderName);
                        if (destFolderName.StartsWith("/storage/emulated", StringComparison.CurrentCultureIgnoreCase))
                        {
                            destFolderName = sourceFolder.Title;
                            if (string.IsNullOrEmpty(destFolderName))
                            {
                                destFolderName = "Movies";
                            }
                        }
                    }
                    // A camera folder maps to the destination camera folder, a CheckCopy
                    // destination reuses a matching folder, and other folders use the first Normal
                    // folder. A folder is added only if none of these is found.
                    if (sourceFolder.Category == ZALRELIN.Device.MediaFolderCategory.MediaFolderCategory_Camera)
                    {
                        destFolder = destMovieMgr.Folders.CameraFolder;
                    }
                    else if (isDestIOSPhone)
                    {
                        destFolder = TransferUtils.IsMovieFolderExist(destDevice, sourceFolderName, destFolderName);
                    }
                    else
                    {
                        destFolder = cameraRoll;
                    }
                    if (destFolder == null)
                    {
                        destFolder = destMovieMgr.Folders.Add(destFolderName, sourceFolder.Category);
                    }
                    if (destFolder != null)
                    {
                        // Save the created folder immediately, for druiod if don't create folder on the phone, all transfering movies will be lose
                        if (destFolder.ItemState == ZALRELIN.Device.DataItemState.DataItemState_Added)
                        {
                            // The save is awaited only outside a transaction. If an awaited save
                            // fails, items are marked failed and the break leaves the whole folder
                            // loop, so no later folder is copied.
                            curTask = destFolder.Save(null, null);
                            if (curTask != null)
                            {
                                if (!beginOK)
                                {
                                    if (!curTask.WaitDone())
                                    {
                                        foreach (ZALRELIN.Device.IBaseMedia sourceMedia in sourceFolder.Items)
                                        {
                                            if (rootTask.IsCanceled)
                                            {
                                                return;
                                            }
                                            curItem = SubItems[CurrentIndex] as TransferMediaDetailItem;
                                            curItem.Step = DetialStepStates.Failed;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        curTask = null;
                    }
                    // step 2. transfer movie
                    foreach (ZALRELIN.Device.IVideo video in sourceFolder.Items)
                    {
                        // Returning inside try still runs finally, which rolls back an open
                        // transaction.
                        if (rootTask.IsCanceled)
                        {
                            return;
                        }
                        // Guards against more source videos than Init recorded.
                        if (curIndex >= SubItems.Count)
                        {
                            break;
                        }
                        curItem = this.SubItems[curIndex] as TransferMediaDetailItem;
                        curItem.IsBatch = beginOK;
                        curItem.Step = DetialStepStates.Start;
                        // The media copied is the one stored on the detail item, not the loop's
                        // video, so both sequences must keep the same order.
                        ZALRELIN.Device.IMedia sourceMedia = curItem.TransferObject as ZALRELIN.Device.IMedia;

                        ZALRELIN.Device.IMedia destMedia = TransSingleMovie(sourceMedia as ZALRELIN.Device.IMedia, destFolder as ZALRELIN.Device.IVideoFolder, beginOK);
                        if (!beginOK && destMedia != null)
                        {
                            ShowProgressStep(1, true);
                        }

                        saveCount++;
                        curIndex++;

                        // Save the items to phone each batch count
                        if (rootTask.IsCanceled)
                        {
                            return;
                        }
                        // With batchCount 10, commits follow the 10th, 20th and later attempts,
                        // counting failed copies. If the new BeginTransaction fails, the remaining
                        // items continue outside batch mode.
                        if (beginOK && saveCount >= batchCount)
                        {
                            curTask = ZALRELIN.Device.IMobileTransactionHelper.Commit(transaction, null, null);
                            curTask.WaitDone();
                            curTask = null;
                            saveCount = 0;
                            beginOK = transaction.BeginTransaction();
                        }
                    }
                }
            }
            finally
            {
                // A cancel rolls back the open transaction; otherwise the leftover items are
                // committed, and only a successful commit sets Finish.
                if (beginOK)
                {
                    if (rootTask.IsCanceled)
                    {
                        transaction.Rollback();
                    }
                    else
                    {
                        curTask = ZALRELIN.Device.IMobileTransactionHelper.Commit(transaction, null, null);
                        if (curTask.WaitDone())
                        {
                            this.StepState = StepStates.Finish;
                        }
                        curTask = null;
                        saveCount = 0;
                    }
                }
                else if (!rootTask.IsCanceled)
                {
                    // Masking both flags means a list save runs only when SaveItem is supported
                    // without Save. With both flags, or Save alone, the step is marked finished
                    // directly, and a null task also counts as finished.
                    if ((destDevice.VideoManager.SupportSyncMethods & (ZALRELIN.Device.MobileSyncMethods.SaveItem | ZALRELIN.Device.MobileSyncMethods.Save)) == ZALRELIN.Device.MobileSyncMethods.SaveItem)
                    {
                        ZALRELIN.Device.IAsyncTask task = (destDevice.VideoManager as ZALRELIN.Device.IMobileListSync).Save(OnBatchSave, null, null);
                        if (task != null)
                        {
                            curTask = task;
                            if (task.WaitDone())
                            {
                                this.StepState = StepStates.Finish;
                            }
                            curTask = null;
                        }
                        else
                        {
                            this.StepState = StepStates.Finish;
                        }
                    }
                    else
                    {
                        this.StepState = StepStates.Finish;
                    }
                }
                // Reached on a cancel or a failed commit or save: unsaved added folders and media
                // are discarded from the folder list and from every folder's items.
                if (StepState != StepStates.Finish)
                {
                    destDevice.VideoManager.Folders.RejectChanges();
                    foreach (ZALRELIN.Device.IVideoFolder destFolder in destDevice.VideoManager.Folders)
                    {
                        destFolder.Items.RejectChanges();
                    }
                }
            }
        }

        public override long TotalSize
        {
            get
            {
                return needSpace;
            }
        }

        /// <summary>
        /// Zero unless PrepareTransfer measured the destination for cleaning.
        /// </summary>
        public override long DestTotalSize
        {
            get
            {
                return destReleasSpace;
            }
        }
    }
}
