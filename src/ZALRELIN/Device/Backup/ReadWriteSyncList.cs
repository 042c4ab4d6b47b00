using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// A plain list (accounts, labels) that loads from and saves to the archive as a whole;
	/// subclasses read and write the list in OnLoad and OnSave.
	/// </summary>
	internal abstract class ReadWriteSyncList<T> : List<T>, IMobileSync
	{
		#region Field
		protected SyncState syncState = SyncState.Empty;
		protected int syncVersion = 0;
		#endregion

		#region Abstract Method
		protected abstract bool OnLoad( AsyncTask task, Object userState );
		protected abstract bool OnSave( AsyncTask task, Object userState );
		#endregion

		#region Load
		internal AsyncTask GetLoadTask( SyncCompletedHandler completed, Object userState )
		{
			return new AsyncTask( OnLoadWork, null, completed, userState );
		}

		private bool OnLoadWork( AsyncTask task, Object userState )
		{
			bool bRet = false;
			try {
				bRet = OnLoad( task, userState );
			} finally {
				// The version moves on every load, also a failed one, so holders of an earlier
				// version see that the list was read again.
				++ syncVersion;
				syncState = bRet ? SyncState.Completed : SyncState.Failed;
			}
			return bRet;
		}

		public IAsyncTask Load( SyncCompletedHandler completed, Object userState )
		{
			syncState = SyncState.Pending;
			AsyncTask task = GetLoadTask( completed, userState );
			task.Start();
			return task;
		}
		#endregion

		#region Save
		internal AsyncTask GetSaveTask( SyncCompletedHandler completed, Object userState )
		{
			return new AsyncTask( OnSaveWork, null, completed, userState );
		}

		private bool OnSaveWork( AsyncTask task, Object userState )
		{
			return OnSave( task, userState );
		}

		public IAsyncTask Save( SyncCompletedHandler completed, Object userState )
		{
			AsyncTask task = GetSaveTask( completed, userState );
			task.Start();
			return task;
		}
		#endregion

		#region IMobileSync
		public SyncState SyncState
		{
			get {
				return syncState;
			}
		}

		public int SyncVersion
		{
			get {
				return syncVersion;
			}
		}

		public virtual MobileSyncSupports SyncSupports
		{
			get {
				return MobileSyncSupports.Read | MobileSyncSupports.Write;
			}
		}

		public virtual MobileSyncMethods SupportSyncMethods
		{
			get {
				return MobileSyncMethods.Full;
			}
		}
		#endregion
	} // End Of Class
} // End Of Namespace
