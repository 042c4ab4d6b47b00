namespace ZALRELIN.Device.WinPhone
{
    /// <summary>
    /// The batch save of the music manager: the changed songs one after another, then the
    /// playlists.
    /// </summary>
    partial class MusicManager
    {
        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return Save(completed, null, userState);
        }

        /// <summary>
        /// Each changed song reports to itemCompleted when it is done; the result is false when any
        /// song or the playlists failed, or when the task was cancelled.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            AsyncTask task = new AsyncTask(OnBatchSave, itemCompleted, allCompleted, userState);
            task.Start();
            return task;
        }

        private bool OnBatchSave(AsyncTask task, object workUserState)
        {
            SyncItemCompletedHandler itemCompleted = (SyncItemCompletedHandler)workUserState;
            bool result = true;
            lock (syncRoot)
            {
                foreach (Music music in musicList.GetChanges())
                {
                    if (task.IsCancelled)
                    {
                        return false;
                    }
                    if (!music.Save(itemCompleted, task.UserState).WaitDone())
                    {
                        result = false;
                    }
                }
                if (!task.ExecuteTask(playlists.Save(null, null)))
                {
                    result = false;
                }
                syncVersion++;
            }
            return result;
        }
    }
}
