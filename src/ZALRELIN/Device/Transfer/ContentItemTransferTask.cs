using System;
using System.ComponentModel;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// The transfer of one item (a contact, a file) of a content transfer. The content task drives
    /// it: it calls the item's own Transfer method, which marks the item started (StartWorking)
    /// and writes the item to the destination; the item completes when that save completes
    /// (OnSaveCompleted), which may be only when the content task commits its transaction.
    /// </summary>
    public abstract class ContentItemTransferTask : MobileTransferTask, IContentItemTransferTask
    {
        protected IDataItem sourceItem;
        protected IDataItem destItem;
        private TransferContentType contentType;
        private ContentItemTransferStep step = ContentItemTransferStep.Waiting;
        private long processedSize;

        protected ContentItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IDataItem sourceItem,
            TransferContentType contentType, TransferOptions options)
            : base(sourceDevice, destDevice, options, null, null)
        {
            this.sourceItem = sourceItem;
            this.contentType = contentType;
        }

        public abstract IMobileResManager SourceContentManager { get; }
        public abstract IMobileResManager DestContentManager { get; }

        #region properties
        public IDataItem SourceItem
        {
            get { return this.sourceItem; }
        }

        public IDataItem DestItem
        {
            get { return this.destItem; }
        }

        public TransferContentType ContentType
        {
            get { return this.contentType; }
        }

        public ContentItemTransferStep Step
        {
            get { return this.step; }
            set
            {
                if (this.step != value)
                {
                    this.step = value;
                    OnStepChanged(value.ToString(), value, TaskCompletedStatus.None);
                }
            }
        }

        /// <summary>
        /// The size of the source item: a file's length, an app's data; 0 for records.
        /// </summary>
        public virtual long ContentSize
        {
            get
            {
                IFileMedia media = this.sourceItem as IFileMedia;
                if (media != null)
                {
                    return media.Size;
                }
                IAppDataAppItem app = this.sourceItem as IAppDataAppItem;
                if (app != null)
                {
                    return app.DataSize;
                }
                return 0;
            }
        }

        public long ProcessedSize
        {
            get { return this.processedSize; }
        }
        #endregion

        #region running
        /// <summary>
        /// Marks the item as running; its work is done by the caller's thread.
        /// </summary>
        protected void StartWorking()
        {
            MarkWorkStarted();
            Execute();
            this.Step = ContentItemTransferStep.Start;
        }

        /// <summary>
        /// The item's work is driven by its content task, so nothing is queued here.
        /// </summary>
        protected override void BeginExecute()
        {
        }

        /// <summary>
        /// Reports the progress of the save or upload running for this item as its own.
        /// </summary>
        protected void ReportStepProgress(ProgressChangedEventArgs e)
        {
            long size = this.ContentSize;
            if (size > 0)
            {
                this.processedSize = size * e.ProgressPercentage / 100;
            }
            OnProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// The destination save of the item has completed: the item completes with its result.
        /// </summary>
        protected void OnSaveCompleted(object sender, SyncItemCompletedEventArgs e)
        {
            if (e.IsSuccess && e.SyncObject is IDataItem)
            {
                this.destItem = (IDataItem)e.SyncObject;
            }
            FireCompleted(e);
        }

        /// <summary>
        /// A running item that is cancelled completes at once: its save is dropped with the
        /// transaction it waited in.
        /// </summary>
        protected override void OnCancel()
        {
            base.OnCancel();
            if (this.IsRunning)
            {
                Complete();
            }
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                this.Step = ContentItemTransferStep.Cancelled;
            }
            else if (e.IsSuccess)
            {
                this.processedSize = this.ContentSize;
                this.Step = ContentItemTransferStep.Success;
            }
            else
            {
                this.Step = ContentItemTransferStep.Failure;
            }
            base.OnCompleted(e);
        }
        #endregion
    }
}
