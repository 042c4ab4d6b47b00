using System;
using System.ComponentModel;
using System.Drawing;
using ZALRELIN.Common;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// What every transfer task shares: the source and destination devices, the transfer
    /// options, and the task running on the destination now (curTask).
    /// </summary>
    public abstract class MobileTransferTask : AsyncTask, IMobileTransferTask
    {
        protected IMobileDevice sourceDevice;
        protected IMobileDevice destDevice;
        protected TransferOptions options;

        /// <summary>
        /// The load or save task running now; a cancel of this task cancels it.
        /// </summary>
        protected internal IAsyncTask curTask;

        private bool completeProgress;
        private bool workStarted;

        protected MobileTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.sourceDevice = sourceDevice;
            this.destDevice = destDevice;
            this.options = options;
        }

        /// <summary>
        /// The thumbnail size items are transferred with (MobileDeviceTransferTask's setting).
        /// </summary>
        public static Size TransferThumbnailSize
        {
            get { return MobileDeviceTransferTask.TransferThumbnailSize; }
        }

        #region devices
        public IMobileDevice SourceDevice
        {
            get { return this.sourceDevice; }
        }

        public virtual IMobileDevice DestDevice
        {
            get { return this.destDevice; }
            set
            {
                if (value != this.destDevice)
                {
                    this.destDevice = value;
                    OnDestDeviceChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Called after DestDevice has been set to another device.
        /// </summary>
        protected virtual void OnDestDeviceChanged(EventArgs e)
        {
        }

        /// <summary>
        /// False (with the error text set) when the source or the destination is no longer online.
        /// </summary>
        protected bool CheckDeviceOnline()
        {
            if (this.sourceDevice == null || !this.sourceDevice.Connection.IsOnline)
            {
                this.ErrorText = ML.GetText("INF_Transfer_SourceOffline", "The source device is disconnected.");
                return false;
            }
            if (this.destDevice == null || !this.destDevice.Connection.IsOnline)
            {
                this.ErrorText = ML.GetText("INF_Transfer_DestOffline", "The destination device is disconnected.");
                return false;
            }
            return true;
        }
        #endregion

        #region options
        public TransferOptions Options
        {
            get { return this.options; }
            set { this.options = value; }
        }

        private bool HasOption(TransferOptions option)
        {
            return (this.options & option) == option;
        }

        /// <summary>
        /// Empty the destination's content of this kind before writing.
        /// </summary>
        public virtual bool ClearDest
        {
            get { return HasOption(TransferOptions.ClearDest); }
        }

        /// <summary>
        /// Merge an item into the same item already on the destination.
        /// </summary>
        public bool Merge
        {
            get { return HasOption(TransferOptions.Merge); }
        }

        /// <summary>
        /// Leave out items the destination already has.
        /// </summary>
        public bool SkipDuplicate
        {
            get { return HasOption(TransferOptions.SkipDuplicate); }
        }

        public bool ConvertOnDemand
        {
            get { return HasOption(TransferOptions.ConvertOnDemand); }
        }

        public bool TransferThumbnail
        {
            get { return HasOption(TransferOptions.TransferThumbnail); }
        }

        public bool TransferDeleted
        {
            get { return HasOption(TransferOptions.TransferDeleted); }
        }

        public bool ParallelTransfer
        {
            get { return HasOption(TransferOptions.ParallelTransfer); }
        }

        public bool EstimateRemaining
        {
            get { return HasOption(TransferOptions.EstimateRemaining); }
        }
        #endregion

        #region state
        /// <summary>
        /// When set, a task that ends without being cancelled reports its progress as full, also
        /// when it failed.
        /// </summary>
        public bool CompleteProgress
        {
            get { return this.completeProgress; }
            set { this.completeProgress = value; }
        }

        /// <summary>
        /// Cancelled before its work began.
        /// </summary>
        public bool IsCancelledAndStateNone
        {
            get { return this.IsCancelled && !this.workStarted; }
        }

        public TaskCompletedStatus CompletedStatus
        {
            get
            {
                switch (this.SyncResult)
                {
                    case SyncResult.Success:
                        return TaskCompletedStatus.Succeeded;
                    case SyncResult.Cancelled:
                        return TaskCompletedStatus.Cancelled;
                    case SyncResult.Exception:
                        return TaskCompletedStatus.Error;
                    case SyncResult.Timeout:
                        return TaskCompletedStatus.TimeOut;
                    default:
                        return TaskCompletedStatus.Failed;
                }
            }
        }

        protected override void OnPreExecute()
        {
            this.workStarted = true;
            base.OnPreExecute();
        }

        /// <summary>
        /// Marks the work begun for a task its owner drives itself rather than starting it.
        /// </summary>
        protected void MarkWorkStarted()
        {
            this.workStarted = true;
        }

        protected override void OnCancel()
        {
            IAsyncTask task = this.curTask;
            if (task != null)
            {
                task.Cancel();
            }
            base.OnCancel();
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            if (this.completeProgress && !this.IsCancelled && this.LastPercent < 100)
            {
                OnProgress(100);
            }
            base.OnCompleted(e);
        }
        #endregion
    }
}
