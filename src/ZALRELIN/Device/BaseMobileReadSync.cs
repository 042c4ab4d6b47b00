using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A readable manager whose load runs OnLoad on a task; success leaves it Synced, failure
    /// Failed, and every finished load moves SyncVersion on.
    /// </summary>
    public abstract class BaseMobileReadSync : IMobileReadSync
    {
        private SyncState syncState = SyncState.Empty;
        private int syncVersion;

        protected abstract bool OnLoad(AsyncTask task, object userState);

        public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(this.OnLoadWork, null, completed, userState);
        }

        private bool OnLoadWork(AsyncTask task, object userState)
        {
            bool result = false;
            try
            {
                result = this.OnLoad(task, userState);
            }
            finally
            {
                this.syncState = result ? SyncState.Synced : SyncState.Failed;
                ++this.syncVersion;
            }
            return result;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Pending is set before the task starts, so a caller reading SyncState right after
            // Load never sees the old state.
            this.syncState = SyncState.Pending;
            AsyncTask task = this.GetLoadTask(completed, userState);
            task.Start();
            return task;
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
            protected set { this.syncState = value; }
        }

        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        public virtual MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }
    }
}
