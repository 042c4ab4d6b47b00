/*
 * Adds saving and clearing to ReadSync for sources that are written back as a whole. Save starts
 * an AsyncTask around the subclass's OnSave, and SyncSave runs the same work inline or under a
 * parent task. PrepareSave picks what to do before a save from the purpose: nothing, a load if the
 * data is not yet Completed, or a clear through OnClear. The clear sets the shared SyncState to
 * Completed or Failed.
 */
using System;

using ElvoVex.Device;
using ElvoVex.Interface.Device.IO;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// ReadWriteSync
	/// </summary>
	internal abstract class ReadWriteSync : ReadSync, IMobileWriteSync {

		#region Abstract Method
		protected abstract bool OnSave(AsyncTask task,Object userState);
		#endregion

		public bool SyncSave( AsyncTask parentTask ) {
			AsyncTask saveTask = GetSaveTask( null, null, null );
			if (parentTask != null) {
				return parentTask.ExecuteTask(saveTask);
			} else {
				return saveTask.Run();
			}
		}

		public IAsyncTask Save(SyncCompletedHandler allCompleted,SyncItemCompletedHandler itemCompleted, Object userState)
		{
			AsyncTask task = GetSaveTask(allCompleted,itemCompleted,userState);
			task.Start();
			return task;
		}

		public IAsyncTask Save(SyncCompletedHandler callback, Object userState) {
			return Save(callback, null, userState);
		}

		internal AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, Object userState) {
			return new AsyncTask( SaveWork, itemCompleted, allCompleted, userState );
		}

		private bool SaveWork(AsyncTask task, Object userState) {
			return OnSave(task, userState);
		}

		public IAsyncTask ClearAll( SyncCompletedHandler completed, Object userState ) {
			return new AsyncTask( ClearWork, null, completed, userState );
		}

		/// <summary>
		/// Unlike OnLoadWork in ReadSync, this path leaves SyncVersion unchanged.
		/// </summary>
		protected virtual bool ClearWork( AsyncTask task, Object userState ) {
			bool result = OnClear(task,userState);
			if( result == true ) {
				syncState = SyncState.Completed;
				return true;
			} else {
				syncState = SyncState.Failed;
				return result;
			}
		}

		/// <summary>
		/// The default has nothing to clear and reports success; subclasses override it when
		/// clearing needs work.
		/// </summary>
		protected virtual bool OnClear( AsyncTask task, Object userState ) {
			return true;
		}

		#region IMobileWriteSync Method
		public IAsyncTask PrepareSave(
			PurposeOfPrepareSave purpose,
			SyncCompletedHandler completed,
			Object userState )
		{
			// For example, Merge on an already Completed source returns a finished DummyAsyncTask,
			// while the same purpose on an Empty source starts a Load.
			switch( purpose ) {
				case PurposeOfPrepareSave.AutoDetect:
				case PurposeOfPrepareSave.Overwrite:
					return new DummyAsyncTask( true, completed, userState );

				case PurposeOfPrepareSave.Pull:
				case PurposeOfPrepareSave.Merge:
				case PurposeOfPrepareSave.AddNew:
				case PurposeOfPrepareSave.PrepareSave:
				case PurposeOfPrepareSave.PurposeOfPrepareSave_Transfer:
					if( SyncState == SyncState.Completed ) {
						return new DummyAsyncTask( true, completed, userState );
					} else {
						return Load( completed, userState );
					}

				case PurposeOfPrepareSave.Clear:
				case PurposeOfPrepareSave.AddNewAfterDel:
				case PurposeOfPrepareSave.CleanBeforeRestore:
				// Only this exact combined value clears; Transfer on its own takes the load branch
				// above, and any other combination reaches the default and throws.
				case PurposeOfPrepareSave.PurposeOfPrepareSave_Transfer | PurposeOfPrepareSave.PurposeOfPrepareSave_Clean:
					return ClearAll( completed, userState );

				default:
					throw new ArgumentOutOfRangeException( "Purpose" );
			}
		}

		public IAsyncTask CheckSave(
			PurposeOfPrepareSave purpose,
			SyncCompletedHandler completed,
			Object userState )
		{
			return null;
		}
		#endregion

		#region IMobileSync
		/// <summary>
		/// The OR keeps the Read flag from ReadSync, so the source advertises both Read and Write.
		/// </summary>
		public override MobileSyncSupports SyncSupports
		{
			get {
				return base.SyncSupports | MobileSyncSupports.Write;
			}
		}
		#endregion

		#region IMobileListSync
		public virtual MobileSyncMethods SupportSyncMethods
		{
			get {
				return MobileSyncMethods.Incremental | MobileSyncMethods.Save;
			}
		}
		#endregion
	} // End Of Class
} // End Of Namespace
