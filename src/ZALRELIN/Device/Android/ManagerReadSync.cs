namespace ZALRELIN.Device.Android
{
	/// <summary>
	/// The reminder manager reads as its reminder list does.
	/// </summary>
	internal partial class ReminderManager
	{
		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			return this.list.Load(completed, userState);
		}

		public SyncState SyncState
		{
			get { return this.list.SyncState; }
		}

		public int SyncVersion
		{
			get { return this.list.SyncVersion; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return this.list.SyncSupports; }
		}
	}

	/// <summary>
	/// The app list manager reads as its app list does.
	/// </summary>
	partial class AppListManager
	{
		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			return this.list.Load(completed, userState);
		}

		public SyncState SyncState
		{
			get { return this.list.SyncState; }
		}

		public int SyncVersion
		{
			get { return this.list.SyncVersion; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return this.list.SyncSupports; }
		}
	}
}
