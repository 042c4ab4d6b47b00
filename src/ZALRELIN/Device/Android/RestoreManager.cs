/*
 * Collects asynchronous media-scan tasks during a restore, and the restore worker waits for all of
 * them before reporting success. The list is created lazily under SyncRoot and cleared after each
 * wait, so the next restore starts empty.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.Android
{
    class RestoreManager : Base.BaseRestoreManager
    {
        private AndroidDevice device;
        private List<IAsyncTask> scanMediaTasks;

        public RestoreManager(AndroidDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Null tasks are ignored.
        /// </summary>
        public void AddScanTask(IAsyncTask task)
        {
            if (task != null)
            {
                lock (SyncRoot)
                {
                    if (scanMediaTasks == null)
                    {
                        scanMediaTasks = new List<IAsyncTask>();
                    }
                    scanMediaTasks.Add(task);
                }
            }
        }

        /// <summary>
        /// Always returns true, whatever commit is. The wait runs inside the lock, so AddScanTask
        /// blocks until it ends.
        /// </summary>
        protected override bool RestoreWorker(AsyncTask task, bool commit)
        {
            lock (SyncRoot)
            {
                if (this.scanMediaTasks != null)
                {
                    task.WaitAll(this.scanMediaTasks);
                    this.scanMediaTasks = null;
                }
            }
            return true;
        }
    }
}
