/*
 * Runs a subclass's OnLoad as an AsyncTask and records the outcome in SyncState and SyncVersion.
 * Load marks the state Pending and starts the task in the background. SyncLoad runs the same work
 * inline, either on its own or inside a parent task. On both paths OnLoadWork sets Completed or
 * Failed from OnLoad's return value and then bumps the version.
 */
using System;

using ElvoVex.Device;
using ElvoVex.Interface.Device.IO;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// ReadSync Abstract class
	/// </summary>
	internal abstract class ReadSync : IMobileReadSync {
		#region Field
		protected SyncState syncState = SyncState.Empty;
		protected int syncVersion = 0;
		#endregion


		#region Abstract Method
		protected abstract bool OnLoad( AsyncTask task, Object userState );
		#endregion


		#region Load
		internal AsyncTask GetLoadTask( SyncCompletedHandler complted, Object userState )
		{
			return new AsyncTask( OnLoadWork, null, complted, userState );
		}
		/// <summary>
		/// If OnLoad throws, neither the state nor the version is updated, so after Load the state
		/// stays Pending.
		/// </summary>
		private bool OnLoadWork( AsyncTask task, Object userState )
		{
		    bool bRet = OnLoad(task,userState);

			// Completed
			if( bRet ) {
				syncState = SyncState.Completed;
			} else {
				syncState = SyncState.Failed;
			}

			++ syncVersion;
			return bRet;
		}

		public bool SyncLoad( AsyncTask parentTask ) {
			AsyncTask loadTask = GetLoadTask( null, null );
			if (parentTask != null) {
				return parentTask.ExecuteTask(loadTask);
			} else {
				return loadTask.Run();
			}
		}

		public IAsyncTask Load( SyncCompletedHandler callback, Object userState )
		{
			syncState = SyncState.Pending;
			AsyncTask loadTask = GetLoadTask( callback, userState );
			loadTask.Start();

			return loadTask;
		}
		#endregion

		#region IMobileSync
		public SyncState SyncState {
			get {
				return syncState;
			}
			set {
				syncState = value;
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
				return MobileSyncSupports.Read;
			}
		}
		#endregion
	} // End Of Class
} // End Of Nemaspace
