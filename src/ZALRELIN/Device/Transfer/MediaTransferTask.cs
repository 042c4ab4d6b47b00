using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Copies media files (photos, music, videos, ringtones, recordings, voicemail) from the
    /// source's manager into the destination's: one item task a file, each file added to the
    /// destination list it belongs in and put there, inside a transaction when the destination
    /// has one; then the destination's lists are saved, or their changes rejected on failure.
    /// Files the destination cannot take are converted when ConvertOnDemand is set; protected
    /// (DRM) files and files kept in the cloud are counted but not copied.
    /// </summary>
    public abstract class MediaTransferTask : FileContentTransferTask, IMediaContentTransferTask
    {
        private int drmContentCount;
        private int cloudContentCount;

        protected MediaTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferContentType contentType, TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, contentType, options, completed, userState)
        {
        }

        #region what each kind of media gives
        /// <summary>
        /// The source's files of this kind.
        /// </summary>
        protected abstract IEnumerable<IFileMedia> GetSourceMedias();

        /// <summary>
        /// The destination's files of this kind.
        /// </summary>
        protected abstract IEnumerable<IFileMedia> GetAllDestMedias();

        /// <summary>
        /// The destination list sourceMedia is copied into (made on the destination when it is
        /// missing there).
        /// </summary>
        protected abstract MediaTarget GetDestTarget(IFileMedia sourceMedia);

        /// <summary>
        /// The file extensions the destination takes (none listed: all).
        /// </summary>
        protected abstract string[] DestSupportFileExtensions { get; }

        /// <summary>
        /// The format files are converted to for the destination, or null.
        /// </summary>
        protected virtual IEncodeParams DestEncodeParams
        {
            get
            {
                IMediaCapacitability capacitability = this.DestContentManager as IMediaCapacitability;
                return capacitability == null ? null : capacitability.EncodeParams;
            }
        }

        /// <summary>
        /// Saves what was added to the destination: the destination manager as a whole when it
        /// saves itself, else each list written to; null when there is nothing to save.
        /// </summary>
        protected virtual IAsyncTask SaveDestChanges(ICollection<MediaTarget> targets)
        {
            IMobileWriteSync writeSync = this.DestContentManager as IMobileWriteSync;
            if (writeSync != null)
            {
                return writeSync.Save(null, null);
            }
            MultiAsyncTask saveTask = new MultiAsyncTask();
            foreach (MediaTarget target in targets)
            {
                saveTask.Add(target.Save());
            }
            return saveTask.Tasks.Count == 0 ? null : saveTask;
        }

        /// <summary>
        /// A file kept in the cloud, which is not on the device to be copied.
        /// </summary>
        protected virtual bool IsCloudMedia(IFileMedia media)
        {
            return false;
        }

        /// <summary>
        /// A copy-protected file ("m4p", protected AAC), which no other device can play.
        /// </summary>
        protected virtual bool IsDRMMedia(IFileMedia media)
        {
            return string.Equals((media.Extension ?? string.Empty).TrimStart('.'), "m4p", StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetExtension(media.FileName ?? string.Empty), ".m4p", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A destination list media files are added to: its files, how a file is added, how the
        /// list is saved and how its changes are dropped.
        /// </summary>
        public sealed class MediaTarget
        {
            private readonly Func<IEnumerable<IFileMedia>> items;
            private readonly Func<IFileMedia, string, IFileMedia> add;
            private readonly Func<IAsyncTask> save;
            private readonly Action reject;

            public MediaTarget(Func<IEnumerable<IFileMedia>> items, Func<IFileMedia, string, IFileMedia> add,
                Func<IAsyncTask> save, Action reject)
            {
                this.items = items;
                this.add = add;
                this.save = save;
                this.reject = reject;
            }

            public IEnumerable<IFileMedia> Items
            {
                get { return this.items(); }
            }

            public IFileMedia Add(IFileMedia sourceMedia, string fileName)
            {
                return this.add(sourceMedia, fileName);
            }

            public IAsyncTask Save()
            {
                return this.save == null ? null : this.save();
            }

            public void Reject()
            {
                if (this.reject != null)
                {
                    this.reject();
                }
            }
        }

        /// <summary>
        /// Rejects the changes of a destination list (a list of data items).
        /// </summary>
        protected static void RejectListChanges(object list)
        {
            IDataItemList dataItemList = list as IDataItemList;
            if (dataItemList != null)
            {
                dataItemList.RejectChanges();
            }
        }
        #endregion

        #region IMediaContentTransferTask
        public int DRMContentCount
        {
            get { return this.drmContentCount; }
        }

        public int CloudContentCount
        {
            get { return this.cloudContentCount; }
        }
        #endregion

        private bool CanCopy(IFileMedia media)
        {
            return media != null && !IsDRMMedia(media) && !IsCloudMedia(media);
        }

        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            int count = 0;
            long size = 0;
            int drm = 0;
            int cloud = 0;
            foreach (IFileMedia media in GetSourceMedias())
            {
                if (IsDRMMedia(media))
                {
                    drm++;
                }
                else if (IsCloudMedia(media))
                {
                    cloud++;
                }
                else
                {
                    count++;
                    size += media.Size;
                }
            }
            this.contentCount = count;
            this.contentSize = size;
            this.drmContentCount = drm;
            this.cloudContentCount = cloud;
            base.OnLoadContent(sender, e);
        }

        protected override void InitTasks()
        {
            base.InitTasks();
            ICollection items = this.transferItems;
            if (items == null)
            {
                items = new List<IFileMedia>(GetSourceMedias());
            }
            this.Tasks.Clear();
            long size = 0;
            foreach (object item in items)
            {
                IFileMedia media = item as IFileMedia;
                if (CanCopy(media))
                {
                    this.Tasks.Add(new MediaItemTransferTask(this.sourceDevice, this.destDevice, media, this.contentType, this.options,
                        this.SourceContentManager, this.DestContentManager));
                    size += media.Size;
                }
            }
            this.transferCount = this.Tasks.Count;
            this.transferSize = size;
        }

        protected override void OnPrepareSave(object sender, SyncCompletedEventArgs e)
        {
            int count = 0;
            foreach (IFileMedia media in GetAllDestMedias())
            {
                count++;
            }
            this.destExitCount = count;
            base.OnPrepareSave(sender, e);
        }

        /// <summary>
        /// A name for the copy that no file of the destination list has yet (or the name of the
        /// same file already there, with skipDup set, when duplicates are skipped; or the name of
        /// the destination file it is to be written over, given as overwritten, when overwriting).
        /// </summary>
        private static string GetDestFileName(MediaTarget target, IFileMedia sourceMedia, string fileName, bool skipDuplicate, bool overwrite, out bool skipDup, out IFileMedia overwritten)
        {
            skipDup = false;
            overwritten = null;
            List<IFileMedia> existing = new List<IFileMedia>(target.Items);
            if (skipDuplicate)
            {
                foreach (IFileMedia dest in existing)
                {
                    if (string.Equals(dest.FileName, fileName, StringComparison.OrdinalIgnoreCase) && dest.Size == sourceMedia.Size)
                    {
                        skipDup = true;
                        return fileName;
                    }
                }
            }
            foreach (IFileMedia dest in existing)
            {
                if (overwrite && string.Equals(dest.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                {
                    overwritten = dest;
                    return fileName;
                }
            }
            bool taken = true;
            while (taken)
            {
                taken = false;
                foreach (IFileMedia dest in existing)
                {
                    if (string.Equals(dest.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        fileName = TransferUtils.AutoIncreaceFileName(fileName);
                        taken = true;
                        break;
                    }
                }
            }
            return fileName;
        }

        protected override bool Transfer()
        {
            bool result = true;
            this.Step = ContentTransferStep.Start;

            IMobileSync destSync = this.DestWriteSync;
            MobileSyncMethods methods = destSync == null ? MobileSyncMethods.Save : destSync.SupportSyncMethods;
            string[] supportExtensions = this.DestSupportFileExtensions;
            IEncodeParams encodeParams = this.ConvertOnDemand ? this.DestEncodeParams : null;

            List<MediaTarget> targets = new List<MediaTarget>();
            Transaction trans = BeginTransaction(this.DestContentManager);
            try
            {
                foreach (MediaItemTransferTask task in this.Tasks)
                {
                    if (this.IsCancelled || !this.destDevice.Connection.IsOnline || !this.sourceDevice.Connection.IsOnline)
                    {
                        return false;
                    }
                    IFileMedia sourceMedia = task.SourceMedia;
                    MediaTarget target = GetDestTarget(sourceMedia);
                    if (target == null)
                    {
                        task.FireCompleted(false);
                        result = false;
                        continue;
                    }
                    if (!targets.Contains(target))
                    {
                        targets.Add(target);
                    }
                    string fileName = sourceMedia.FileName;
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = System.IO.UnixPath.GetFileName(sourceMedia.Path);
                    }
                    IEncodeParams taskEncodeParams = null;
                    if (encodeParams != null && !TransferUtils.IsSupportFile(supportExtensions, fileName))
                    {
                        taskEncodeParams = encodeParams;
                        fileName = Path.ChangeExtension(fileName, encodeParams.FormatExt);
                    }
                    bool skipDup;
                    IFileMedia overwritten;
                    fileName = GetDestFileName(target, sourceMedia, fileName, this.SkipDuplicate && !this.ClearDest,
                        (this.options & TransferOptions.MediaOverwrite) == TransferOptions.MediaOverwrite, out skipDup, out overwritten);
                    if (skipDup)
                    {
                        this.duplicatedCount++;
                    }
                    result &= task.Transfer(target, fileName, skipDup ? null : taskEncodeParams, skipDup, this.inTransaction, overwritten);
                }

                if (!this.IsCancelled && !this.inTransaction && (methods & MobileSyncMethods.SaveItem) != MobileSyncMethods.SaveItem)
                {
                    this.curTask = SaveDestChanges(targets);
                    if (this.curTask != null)
                    {
                        result &= ExecuteTask(this.curTask, 0);
                        this.curTask = null;
                    }
                }
            }
            finally
            {
                result &= Commit(trans, AutoRemainWeight);
                if (!result)
                {
                    foreach (MediaTarget target in targets)
                    {
                        target.Reject();
                    }
                }
            }
            return result;
        }

    }

    /// <summary>
    /// One media file of a media transfer.
    /// </summary>
    public class MediaItemTransferTask : FileMediaItemTransferTask
    {
        private readonly IMobileResManager sourceManager;
        private readonly IMobileResManager destManager;

        public MediaItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IFileMedia sourceItem,
            TransferContentType contentType, TransferOptions options, IMobileResManager sourceManager, IMobileResManager destManager)
            : base(sourceDevice, destDevice, sourceItem, contentType, options)
        {
            this.sourceManager = sourceManager;
            this.destManager = destManager;
        }

        /// <summary>
        /// Copies the file into a new file of the target, or into the destination file given to be
        /// written over.
        /// </summary>
        internal bool Transfer(MediaTransferTask.MediaTarget target, string destFileName, IEncodeParams encodeParams, bool skipDup, bool inTransaction, IFileMedia overwritten)
        {
            StartWorking();
            IFileMedia sourceMedia = this.SourceMedia;
            if (sourceMedia.Size == 0)
            {
                this.ErrorText = ML.GetText("INF_Transfer_Error_File", "Error file!");
                FireCompleted(false);
                return false;
            }
            IFileMedia destMedia = overwritten;
            if (!skipDup && destMedia == null)
            {
                destMedia = target.Add(sourceMedia, destFileName);
                if (destMedia == null)
                {
                    FireCompleted(false);
                    return false;
                }
            }
            return TransferMedia(sourceMedia, destMedia, sourceMedia.FileName, destFileName, encodeParams, skipDup, inTransaction);
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destManager; }
        }
    }
}
