/*
 * Adds saving to the read-only item list and reports the outcome of a save per item. Save starts
 * an AsyncTask around the subclass's OnSave. When OnSave returns, SaveWork maps the result to
 * Succeed, Cancelled or Failed. It then raises an item event for every item in the list, with an
 * action that follows the item's ItemState.
 */
using System;
using System.Collections.Generic;

using ElvoVex.Device;
using ElvoVex.Interface.Device.IO;

namespace ZALRELIN.Device.Backup {
	/// <summary>
	/// ReadWriteSyncItemList
	/// </summary>
	internal abstract class ReadWriteSyncItemList<T,TI> : ReadSyncDataItemList<T,TI>,IMobileWriteSync where T:class, IDataItem,TI {

		#region Abstract Method
		protected abstract bool OnSave(AsyncTask task,Object userState);
		#endregion


		#region IMobileWriteSync Method

		/// <summary>
		/// Save
		/// </summary>
		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, Object userState)
		{
			AsyncTask task = GetSaveTask(allCompleted,itemCompleted,userState);
			task.Start();
			return task;
		}

		public IAsyncTask Save( SyncCompletedHandler callback, Object userState ) {
			return Save( callback, null, userState );
		}

		/// <summary>
		/// This overload passes null as the user state, so SaveWork raises no per-item events for
		/// it.
		/// </summary>
		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted) {
			return Save(allCompleted, itemCompleted, null);
		}

		internal AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, Object userState) {
			return new AsyncTask( SaveWork, itemCompleted, allCompleted, userState );
		}

		private bool SaveWork( AsyncTask task, Object userState ) {
			bool bSucceeded = OnSave( task, userState );

			SyncResult result;
			if( bSucceeded ) {
				result = SyncResult.Succeed;
			} else if( task.IsCancelled ) {
				result = SyncResult.Cancelled;
			} else {
				result = SyncResult.Failed;
			}

			// Per-item events are raised only when the user state itself is a
			// SyncItemCompletedHandler; the itemCompleted argument given to Save goes to the
			// AsyncTask instead.
			SyncItemCompletedHandler itemCompleted = userState as SyncItemCompletedHandler;
			if( itemCompleted != null ) {
				foreach( TI listItem in (IEnumerable<TI>)this ) {
					T dataItem = (T)listItem;
					SyncItemAction action;
					switch( dataItem.ItemState ) {
						case DataItemState.Added:
							action = SyncItemAction.Added;
							break;
						case DataItemState.Modified:
							action = SyncItemAction.Modified;
							break;
						case DataItemState.Deleted:
							action = SyncItemAction.Deleted;
							break;
						default:
							// Items in any other state are still reported, with action None.
							action = SyncItemAction.None;
							break;
					}
					SyncItemCompletedEventArgs args =
						new SyncItemCompletedEventArgs
							(userState, dataItem, result, task.ErrorCode, task.ErrorText, action);
					itemCompleted( task, args );
				}
			}

			return bSucceeded;
		}

		#endregion


		#region IMobileSync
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
} // End Of NameSpace
