/*
 * Groups several contact save tasks into one task, queued on a scheduler that every instance
 * shares. When the batch completes, each grouped task receives the same completion arguments
 * before the batch's own completion runs.
 */
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
	internal class BatchContactSaveTask : AsyncTask
	{
		SyncItemCompletedHandler completed;
		ICollection<ContactSaveTask> tasks;

		static readonly SingleAsyncTaskScheduler scheduler = new SingleAsyncTaskScheduler();

		public BatchContactSaveTask(ICollection<ContactSaveTask> tasks, SyncItemCompletedHandler completed, object userState)
		{
			this.tasks = tasks;
			this.completed = completed;
			this.userState = userState;
			// Queuing happens in the constructor, so a batch is scheduled as soon as it is
			// created.
			scheduler.Add(this);
		}

		public static bool WaitBatchDone()
		{
			return scheduler.WaitDone(-1);
		}

		protected override bool OnWork(object workUserState)
		{
			int c = tasks.Count;
			return true;
		}

		protected override void OnCompleted(SyncCompletedEventArgs e)
		{
			foreach (var task in tasks)
				task.FireCompleted(e);
			base.OnCompleted(e);
		}
	}
}
