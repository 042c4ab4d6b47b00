/*
 * Base for device records held in a DataItem, whose Save runs as an asynchronous sync task started
 * immediately. The default work step makes no device call; it accepts a Deleted item at once, and
 * on a Completed result all pending changes are accepted.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.IO;
using ZALRELIN.IO;

namespace ZALRELIN.Device.Android
{
	abstract class DeviceObject<T> : DataItem<T>, IMobileAssignable
		where T: class, ICloneable, new()
	{
		#region Constructor
		public DeviceObject()
		{
		}

		public DeviceObject(T record) : base(record)
		{
		}
		#endregion

		#region IMobileItemSync Members

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			// The task is started before it is returned, so callers get an already running
			// operation.
			SyncItemAsyncTask task = new SyncItemAsyncTask(OnSaveWork,
				null, OnSaveCompleted, userState, completed, this);
			task.Start();
			return task;
		}

		protected virtual bool OnSaveWork(AsyncTask task, object userState)
		{
			DataItemState state = ItemState;
			if (state == DataItemState.Deleted)
			{
				AcceptChanges();
			}
			return true;
		}

		private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
		{
			if(e.Result == SyncResult.Completed)
			{
				AcceptChanges();
			}
		}
		#endregion

        public virtual void Assign(object source)
        { }
        
	}
}
