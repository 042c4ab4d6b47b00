using System;

namespace ZALRELIN.Device.Symbian
{
	internal partial class SmsItem
	{
		/// <summary>
		/// Writes this message to the phone by its state: a new message is added, a changed one
		/// is written over its stored copy and a removed one is deleted. Any other state writes
		/// nothing and the task fails. The task is already running when it is returned.
		/// </summary>
		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			SyncItemAction action = SyncItemAction.None;
			switch (this.ItemState)
			{
				case DataItemState.New:
					action = SyncItemAction.Add;
					break;
				case DataItemState.Removed:
					action = SyncItemAction.Remove;
					break;
				case DataItemState.Modified:
					action = SyncItemAction.Update;
					break;
			}
			SymbianTask task = new SymbianTask(action, this.OnSaveSms, null, completed, userState);
			task.Start();
			return task;
		}

		/// <summary>
		/// Opens a message session of this message's type for the one write. On success the
		/// current values become the baseline; on failure the pending edits are rolled back.
		/// </summary>
		private bool OnSaveSms(AsyncTask task, object userState)
		{
			bool ret = false;
			using (MessageSDK sdk = new MessageSDK(thread.Owner, this.SmsType))
			{
				switch (((SymbianTask)task).Action)
				{
					case SyncItemAction.Add:
						ret = sdk.AddSMS(this);
						break;
					case SyncItemAction.Remove:
						ret = sdk.DeleteItem(this);
						break;
					case SyncItemAction.Update:
						ret = sdk.ModifySMS(this);
						break;
				}
			}

			if (ret)
			{
				this.AcceptChanges();
			}
			else
			{
				this.RejectChanges();
			}
			return ret;
		}
	}
}
