/*
 * Base for device-side data items that wrap a record of type T. Save builds a SyncItemAsyncTask
 * around OnSaveWork and OnSaveCompleted, starts it at once and returns it. A successful result
 * accepts the item's changes, and subclasses may replace the work step.
 */
using System;

using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup
{
    internal abstract class DeviceObject<T> : DataItem<T>, IMobileAssignable
        where T : class,  ICloneable, new()
    {
        public DeviceObject()
        { }

        public DeviceObject(T record) : base(record)
        { }

        #region IMobileSync Members

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            SyncItemAsyncTask task = new SyncItemAsyncTask(
                OnSaveWork, null, OnSaveCompleted, userState, completed, this);
            task.Start();
            return task;
        }

        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            DataItemState state = ItemState;
            // Only an item in the Update state accepts its changes during the work step. Items in
            // any other state pass through, and the step still reports true.
            if (state == DataItemState.Update)
            {
                AcceptChanges();
            }
            return true;
        }

        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
                AcceptChanges();            
        }

        #endregion

        #region IMobileAssignable Members

        public virtual void Assign(object source)
        { }

        #endregion
    }
}
