using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.WinPhone
{
    /// <summary>
    /// A plain list that is only read from the phone (the contact labels); subclasses fill it in
    /// OnLoad.
    /// </summary>
    internal abstract class ReadSyncList<T> : List<T>, IMobileReadSync
    {
        protected SyncState syncState = SyncState.Empty;
        protected int syncVersion = 0;

        protected abstract bool OnLoad(AsyncTask task, Object userState);

        internal AsyncTask GetLoadTask(SyncCompletedHandler completed, Object userState)
        {
            return new AsyncTask(OnLoadWork, null, completed, userState);
        }

        private bool OnLoadWork(AsyncTask task, Object userState)
        {
            bool bRet = false;
            try
            {
                bRet = OnLoad(task, userState);
            }
            finally
            {
                // The version moves on every load, also a failed one.
                ++syncVersion;
                syncState = bRet ? SyncState.Completed : SyncState.Failed;
            }
            return bRet;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, Object userState)
        {
            syncState = SyncState.Pending;
            AsyncTask task = GetLoadTask(completed, userState);
            task.Start();
            return task;
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public virtual MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }
    }
}
