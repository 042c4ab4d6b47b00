using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A task whose work (OnExecute) reports through the progress interface of the media
    /// database code: percent, user abort, error text and a sync result it sets itself. The
    /// work may end the task early with FireComplete.
    /// </summary>
    public abstract class AsyncExecuteTask : AsyncTask, IProgress
    {
        protected object owner;
        protected string errorText = String.Empty;
        protected SyncResult syncResult = SyncResult.None;

        protected AsyncExecuteTask(object owner, object userState, SyncCompletedHandler completed)
            : base(completed, userState)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A task with no owner and no completion handler; its callers follow it through the
        /// Complete event or their own item callback.
        /// </summary>
        protected AsyncExecuteTask(object userState)
            : this(null, userState, null)
        {
        }

        /// <summary>
        /// Raised once when the task ends, after OnComplete and before the completion handlers.
        /// </summary>
        public new event EventHandler Complete;

        public object Owner
        {
            get { return this.owner; }
        }

        /// <summary>
        /// The work, run on the task's thread.
        /// </summary>
        protected abstract void OnExecute();

        protected override bool OnWork(object workUserState)
        {
            OnExecuting(EventArgs.Empty);
            try
            {
                OnExecute();
            }
            finally
            {
                OnExecuted(EventArgs.Empty);
            }
            if (this.syncResult != SyncResult.None)
                return this.syncResult == SyncResult.Success;
            return !IsCancelled;
        }

        /// <summary>
        /// The result the work set; without one, the task's own outcome.
        /// </summary>
        public new SyncResult SyncResult
        {
            get { return this.syncResult != SyncResult.None ? this.syncResult : base.SyncResult; }
            set { this.syncResult = value; }
        }

        public override string ErrorText
        {
            get { return this.errorText; }
            set { this.errorText = value ?? String.Empty; }
        }

        public bool UserAbort
        {
            get { return IsCancelled; }
        }

        public int ProgressPercentage
        {
            get { return LastPercent; }
        }

        void ITaskProgresser.OnProgress(int percent)
        {
            OnProgress(percent);
        }

        /// <summary>
        /// Ends the task now with the result set so far.
        /// </summary>
        public void FireComplete()
        {
            if (this.syncResult != SyncResult.None && this.syncResult != SyncResult.Success)
                IsSuccess = false;
            base.Complete();
        }

        /// <summary>
        /// Called on the task's thread before OnExecute.
        /// </summary>
        protected virtual void OnExecuting(EventArgs e)
        {
        }

        /// <summary>
        /// Called on the task's thread after OnExecute, also when it threw.
        /// </summary>
        protected virtual void OnExecuted(EventArgs e)
        {
        }

        /// <summary>
        /// Called once when the task ends, before the completion handlers.
        /// </summary>
        protected virtual void OnComplete(EventArgs e)
        {
        }

        /// <summary>
        /// Raises the completion handlers.
        /// </summary>
        protected virtual void SyncCompleted(SyncCompletedEventArgs e)
        {
            base.OnCompleted(e);
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            OnComplete(EventArgs.Empty);
            EventHandler handler = Complete;
            if (handler != null)
                handler(this, EventArgs.Empty);
            SyncCompleted(e);
        }

        public override SyncCompletedEventArgs GetCompletedEventArgs(bool success)
        {
            SyncResult result = this.syncResult;
            if (IsCancelled)
                result = SyncResult.Cancelled;
            else if (result == SyncResult.None)
                result = success ? SyncResult.Success : SyncResult.Failed;
            return new SyncCompletedEventArgs(this, UserState, Result, null, result, ErrorCode, ErrorText, Error);
        }
    }
}
