using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Restore mode kept as a count, so nested Enter/Leave pairs keep the mode until the last
	/// Leave. The restore task runs the device's RestoreWorker and then leaves the mode.
	/// </summary>
	public abstract class BaseRestoreManager : IMobileRestoreManager
	{
		private readonly object syncRoot = new object();
		private int restoreCount;

		public object SyncRoot
		{
			get { return syncRoot; }
		}

		public bool InRestoreMode
		{
			get { return restoreCount > 0; }
		}

		public void EnterRestoreMode()
		{
			lock (syncRoot)
			{
				restoreCount++;
			}
		}

		public void LeaveRestoreMode(bool commit)
		{
			lock (syncRoot)
			{
				if (restoreCount > 0)
				{
					restoreCount--;
				}
			}
		}

		public IAsyncTask GetRestoreTask(bool commit, SyncCompletedHandler completed, object userState)
		{
			return AsyncTask.NewTask<bool>("Restore", DoRestore, commit, completed, userState);
		}

		private bool DoRestore(AsyncTask task, bool commit)
		{
			try
			{
				return RestoreWorker(task, commit);
			}
			finally
			{
				LeaveRestoreMode(commit);
			}
		}

		/// <summary>
		/// Finishes what the device wrote during restore mode.
		/// </summary>
		protected abstract bool RestoreWorker(AsyncTask task, bool commit);
	}
}
