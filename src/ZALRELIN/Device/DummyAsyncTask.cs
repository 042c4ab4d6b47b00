using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task with nothing to do: it completes as it is made, with the given success (so a caller
    /// may wait on it without starting it). Used where an operation has nothing to load or save.
    /// </summary>
    public class DummyAsyncTask : BaseAsyncTask
    {
        public DummyAsyncTask(bool success)
            : this(success, String.Empty, null, null)
        {
        }

        public DummyAsyncTask(bool success, SyncCompletedHandler completed, object userState)
            : this(success, String.Empty, completed, userState)
        {
        }

        public DummyAsyncTask(bool success, string errorText, SyncCompletedHandler completed, object userState)
            : this(success, errorText, completed, null, userState)
        {
        }

        private SyncItemCompletedHandler itemCompleted;

        /// <summary>
        /// For a save of one item: its end is reported to the item handler (with no action).
        /// </summary>
        public DummyAsyncTask(bool success, SyncItemCompletedHandler itemCompleted, object userState)
            : this(success, String.Empty, null, itemCompleted, userState)
        {
        }

        private DummyAsyncTask(bool success, string errorText, SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
            : base(completed, userState)
        {
            IsSuccess = success;
            ErrorText = errorText;
            this.itemCompleted = itemCompleted;
            Start();
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            SyncItemCompletedHandler handler = this.itemCompleted;
            if (handler != null)
                handler(this, new SyncItemCompletedEventArgs(e, SyncItemAction.None));
            base.OnCompleted(e);
        }

        protected override void BeginExecute()
        {
            if (IsSuccess)
                OnProgress(100);
            Complete();
        }

        public override bool IsDummyTask()
        {
            return true;
        }
    }

    /// <summary>
    /// A task that only waits until someone completes it (FireCompleted) or cancels it.
    /// </summary>
    public class WaitAsyncTask : AsyncTask
    {
        public WaitAsyncTask()
        {
        }

        public WaitAsyncTask(SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
        }
    }

    /// <summary>
    /// A task of work on one item: its end is reported to the item handler with the action
    /// done, then to the completion handler.
    /// </summary>
    public class SyncItemAsyncTask : AsyncTask
    {
        private SyncItemAction action;
        private SyncItemCompletedHandler itemCompleted;
        private object item;

        public SyncItemAsyncTask(AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed,
            object userState, SyncItemCompletedHandler itemCompleted, object item)
            : base(work, workUserState, completed, userState)
        {
            this.itemCompleted = itemCompleted;
            this.item = item;
        }

        public SyncItemAsyncTask(SyncItemAction action, AsyncTaskWorkCallback work, object workUserState,
            SyncItemCompletedHandler itemCompleted, object userState)
            : base(work, workUserState, null, userState)
        {
            this.action = action;
            this.itemCompleted = itemCompleted;
        }

        public SyncItemAction Action
        {
            get { return this.action; }
            set { this.action = value; }
        }

        public object Item
        {
            get { return this.item; }
        }

        public override object Result
        {
            get { return base.Result ?? this.item; }
            set { base.Result = value; }
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            SyncItemCompletedHandler handler = this.itemCompleted;
            if (handler != null)
                handler(this, new SyncItemCompletedEventArgs(e, this.action));
            base.OnCompleted(e);
        }
    }
}
