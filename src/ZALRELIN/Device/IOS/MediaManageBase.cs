using System;
using StatItem = ZALRELIN.Device.Backup.StatItem;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The count of a media manager: LoadCount reads the number and size of its kind of media
    /// from the device database into StatItem.
    /// </summary>
    internal partial class MediaManageBase
    {
        private StatItem statItem = new StatItem();

        public StatItem StatItem
        {
            get { return statItem; }
        }

        /// <summary>
        /// Counts on the media read scheduler; StatItem holds the result when the callback runs.
        /// </summary>
        public IAsyncTask LoadCount(SyncCompletedHandler callback)
        {
            return LoadCount(callback, null);
        }

        public IAsyncTask LoadCount(SyncCompletedHandler callback, object userState)
        {
            CountAsyncTask task = new CountAsyncTask(this, callback, userState);
            device.MediaReadConn.Add(task);
            task.Start();
            return task;
        }

        private class CountAsyncTask : AsyncExecuteTask
        {
            private readonly MediaManageBase manager;

            public CountAsyncTask(MediaManageBase manager, SyncCompletedHandler callback, object userState)
                : base(manager, userState, callback)
            {
                this.manager = manager;
            }

            protected override void OnExecute()
            {
                manager.statItem = manager.GetCount();
                FireComplete();
            }
        }
    }
}
