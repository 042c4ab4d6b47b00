using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Common;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Copies the files apps keep in their own folders (photos, videos, documents, as the content
    /// types chosen say) into the same apps on the destination, one AppDocumentFileTransferTask a
    /// file. Several such tasks of one device transfer can share one destination transaction and
    /// one final save (AppDocumentMergeTransfer).
    /// </summary>
    public class AppDocumentTransferTask : FileContentTransferTask
    {
        public AppDocumentTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferApps,
            TransferContentType transferTypes, TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferApps, transferTypes & TransferContentType.AllAppFiles, options, completed, userState)
        {
            this.Name = ML.GetText("INF_TranferAppDocuments", "App Documents");
            if (sourceDevice != null)
            {
                this.sourceReadSync = sourceDevice.AppDocumentManager;
            }
        }

        public AppDocumentTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null, TransferContentType.AppDocuments, options, completed, userState)
        {
        }

        /// <summary>
        /// Whether the files of this app are copied.
        /// </summary>
        protected virtual bool IsNeedTransferApp(IAppDocumentItem appItem)
        {
            return true;
        }

        /// <summary>
        /// Whether this file is copied: photos with AppPhotos, videos with AppVideos, other files
        /// with AppDocuments.
        /// </summary>
        protected virtual bool IsNeedTransferFile(IAppDocumentFile docfile)
        {
            TransferContentType type;
            if ((docfile.MediaType & MediaType.Photo) == MediaType.Photo)
            {
                type = TransferContentType.AppPhotos;
            }
            else if ((docfile.MediaType & MediaType.Video) == MediaType.Video)
            {
                type = TransferContentType.AppVideos;
            }
            else
            {
                type = TransferContentType.AppDocuments;
            }
            return (this.ContentType & type) == type;
        }

        private List<IAppDocumentFile> GetFiles(IEnumerable apps)
        {
            List<IAppDocumentFile> result = new List<IAppDocumentFile>();
            foreach (IAppDocumentItem app in apps)
            {
                if (!IsNeedTransferApp(app))
                {
                    continue;
                }
                foreach (IAppDocumentFile file in app.Documents)
                {
                    if (file.ItemState != DataItemState.Deleted && IsNeedTransferFile(file))
                    {
                        result.Add(file);
                    }
                }
            }
            return result;
        }

        protected override void OnLoadContent(object sender, SyncCompletedEventArgs e)
        {
            long size = 0;
            List<IAppDocumentFile> files = GetFiles(this.sourceDevice.AppDocumentManager.Apps);
            foreach (IAppDocumentFile file in files)
            {
                size += file.Size;
            }
            this.contentCount = files.Count;
            this.contentSize = size;
            base.OnLoadContent(sender, e);
        }

        protected override void OnPrepareSave(object sender, SyncCompletedEventArgs e)
        {
            this.destExitCount = this.destDevice.AppDocumentManager.Apps.Count;
            base.OnPrepareSave(sender, e);
        }

        protected override void InitTasks()
        {
            base.InitTasks();
            IEnumerable apps = this.transferItems ?? (IEnumerable)this.sourceDevice.AppDocumentManager.Apps;
            this.Tasks.Clear();
            long size = 0;
            foreach (IAppDocumentFile file in GetFiles(apps))
            {
                this.Tasks.Add(new AppDocumentFileTransferTask(this.sourceDevice, this.destDevice, file, this.options));
                size += file.Size;
            }
            this.transferCount = this.Tasks.Count;
            this.transferSize = size;
        }

        public override bool CanSave()
        {
            return base.CanSave() && this.destDevice.AppDocumentManager.Apps != null;
        }

        protected override bool Transfer()
        {
            bool result = true;
            this.Step = ContentTransferStep.Start;

            IAppDocumentManager destManager = this.destDevice.AppDocumentManager;
            IAppDocumentList destApps = destManager.Apps;
            IMobileSync destSync = destApps as IMobileSync;
            MobileSyncMethods methods = destSync == null ? MobileSyncMethods.Save : destSync.SupportSyncMethods;

            Transaction trans = BeginTransaction(destManager);
            try
            {
                foreach (AppDocumentFileTransferTask task in this.Tasks)
                {
                    if (this.IsCancelled || !this.destDevice.Connection.IsOnline || !this.sourceDevice.Connection.IsOnline)
                    {
                        return false;
                    }
                    IAppDocumentItem sourceApp = task.SourceFile.Owner;
                    IAppDocumentItem destApp = destApps.Find(sourceApp.AppId)
                        ?? destApps.Add(sourceApp.AppId, sourceApp.AppName, sourceApp.SandBoxName);
                    if (destApp == null)
                    {
                        task.FireCompleted(false);
                        result = false;
                        continue;
                    }
                    // In a transaction the upload only waits for the commit and the item
                    // completes then.
                    bool ok = task.Transfer(destApp, this.inTransaction);
                    if (!this.inTransaction)
                    {
                        result &= ok;
                    }
                }

                if (!this.IsCancelled && !this.inTransaction
                    && (methods & (MobileSyncMethods.BatchSave | MobileSyncMethods.SaveItem)) == MobileSyncMethods.BatchSave
                    && CanBatchSave(destSync))
                {
                    this.curTask = IMobileSyncHelper.Save(destApps);
                    if (this.curTask != null)
                    {
                        result &= ExecuteTask(this.curTask, 0);
                        this.curTask = null;
                    }
                    FireChildTasksCompleted(result);
                }
            }
            finally
            {
                result &= Commit(trans, AutoRemainWeight);
                if (!result)
                {
                    IDataItemList list = destApps as IDataItemList;
                    if (list != null)
                    {
                        list.RejectChanges();
                    }
                }
            }
            return result;
        }

        public override IMobileResManager SourceContentManager
        {
            get { return this.sourceDevice.AppDocumentManager; }
        }

        public override IMobileResManager DestContentManager
        {
            get { return this.destDevice.AppDocumentManager; }
        }
    }
}
