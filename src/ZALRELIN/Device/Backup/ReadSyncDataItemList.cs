/*
 * Base for read-only device data lists that load their items through a subclass's OnLoad and also
 * report a count statistic. Load marks the list Pending and starts an AsyncTask. Its worker bumps
 * the list version, runs OnLoad and sets Completed or Failed. LoadStat reuses that path: it either
 * fills the StatItem straight away from an already completed list, or chains OnStatLoaded ahead of
 * the caller's handler on a new Load. Reset and MarkDirty change the state and version without
 * loading.
 */
using System;

using ElvoVex.Device;
using ElvoVex.Interface.Device.IO;

namespace ZALRELIN.Device.Backup {
	/// <summary>
	/// ReadSyncDataItemList---Interface ReadOnly
	/// </summary>
	internal abstract class ReadSyncDataItemList<T,TI> : DataItemList<T,TI>, IMobileReadSync, IMobileStatistics where T:class, IDataItem,TI {

		#region Field
		protected SyncState syncState = SyncState.Empty;

		/// <summary>
		/// Both fill paths below set Size to 0 and take Count from the list's own item count.
		/// </summary>
		protected StatItem statItem = new StatItem();
		#endregion

		#region Abstract Method
		protected abstract bool OnLoad( AsyncTask task, Object userState );
		#endregion

		#region IMobileItemList Method
		public void Reset()
		{
			ListClear();
			syncState = SyncState.Empty;
			IncVersion();
		}
		public void MarkDirty()
		{
			syncState = SyncState.Modified;
			statItem.statState = SyncState.Modified;
			IncVersion();
		}
		#endregion

		#region Load
		internal AsyncTask GetLoadTask( SyncCompletedHandler completed, Object userState )
		{
			return new AsyncTask( OnLoadWork, null, completed, userState );
		}
		private bool OnLoadWork( AsyncTask task, Object userState )
		{
			// The version moves before OnLoad runs, so observers see a change even if the load
			// then fails or throws.
			IncVersion();
			Boolean bRet = false;
			try {
				bRet = OnLoad( task, userState );
			} catch( Exception ) {
				syncState = SyncState.Failed;
				throw;
			}

			if( bRet ) {
				syncState = SyncState.Completed;
			} else {
				syncState = SyncState.Failed;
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

		#region IMobileStatistics
		/// <summary>
		/// LoadStat
		/// </summary>
		public IAsyncTask LoadStat( SyncCompletedHandler completed, Object userState )
		{
			if( SyncState == SyncState.Completed ) {
				OnStatLoaded( this, new SyncCompletedEventArgs( null, SyncResult.Succeed, 0, String.Empty ) );
				statItem.Count = this.Count;
				statItem.Size = 0;
				statItem.statState = SyncState.Completed;
				statItem.IsDirtied = false;
				return new DummyAsyncTask( true, completed, userState );
			}
			statItem.statState = SyncState.Pending;
			// The combined delegate runs OnStatLoaded first, so the statistic is filled before the
			// caller's handler sees the result.
			return Load( new SyncCompletedHandler( OnStatLoaded ) + completed, userState );
		}
		protected virtual void OnStatLoaded( Object sender, SyncCompletedEventArgs e )
		{
			if( e.IsSuccessCompleted ) {
				statItem.Count = Count;
				statItem.Size = 0;
				statItem.statState = SyncState.Completed;
				statItem.IsDirtied = false;
			} else {
				statItem.statState = SyncState.Failed;
			}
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

		public virtual MobileSyncSupports SyncSupports
		{
			get {
				return MobileSyncSupports.Read;
			}
		}
		#endregion

		#region IMobileItemList2
		public IStatItem StatItem
		{
			get {
				return statItem;
			}
		}
		public SyncState StatState
		{
			get {
				return statItem.statState;
			}
		}
		#endregion
	} // End Of Class
} // End Of Namespace
