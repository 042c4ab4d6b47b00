/*
 * Manages the installed-app list of one Android device and decides what happens to it before a
 * save. For Cancel, KeepState, Overwrite and Merge it runs the list's load, which empties the list
 * and deletes its file. For Restore and Clear it empties the list in memory and reports success.
 * Applications and EncodeParams return null, and IsAllowUnMarketInstall is false.
 */
namespace ZALRELIN.Device.Android
{
	using System;

	using ZALRELIN.Device.Android.Serialization;

	partial class AppListManager: IAppListManager
	{
		private AndroidDevice device;
		private AppListItemList list;
		static string[] supportFileExtensions = new string[]
		{
			"*"
		};
		public AppListManager(AndroidDevice device)
		{
			this.device = device;
			this.list = new AppListItemList(this);
		}

		internal void MarkDirty()
		{
			this.list.MarkDirty();
		}
		#region IAppListManager Members

		/// <summary>
		/// The list is cleared and moves from Sync to Synced around the version increment; no file
		/// is touched, and the returned task carries success.
		/// </summary>
		public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
		{
			list.ListClear();
			list.SyncState = SyncState.Sync;
			list.IncVersion();
			list.SyncState = SyncState.Synced;
			
			return new DummyAsyncTask(true, callback, userState);
		}

		#endregion

		#region IMobilePrepareSaveSync Members

		/// <summary>
		/// Unlike the document manager, Load runs here even when the list is already Synced, so the
		/// list file is removed before every non-clearing save.
		/// </summary>
		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch (purpose)
			{
				case PurposeOfPrepareSave.Cancel:
				case PurposeOfPrepareSave.KeepState:
				case PurposeOfPrepareSave.Overwrite:
				case PurposeOfPrepareSave.Merge:
					return list.Load(completed, userState);
				case PurposeOfPrepareSave.Restore:
				case PurposeOfPrepareSave.Clear:
					return ClearAll(completed, userState);

				default:
					throw new ArgumentOutOfRangeException("Purpose");
			}
		}
		#endregion

		#region IMobilePrepareSaveSync Members

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		#endregion

		#region IAppListManager Members

		public IAppListItemList AppList
		{
			get { return list; }
		}
		public IAppItemList Applications
		{
			get { return null; }
		}
		public bool IsAllowUnMarketInstall
		{
			get { return false; }
		}
		#endregion
		#region IMobileResManager Members
		public string[] SupportFileExtensions
		{
			get { return supportFileExtensions; }
		}
		#endregion

		#region IMobileResManager Members


		public IEncodeParams EncodeParams
		{
			get { return null; }
		}
		#endregion

		#region IMediaCapacitability 成员
		public MediaCapacitability Capacitabilities
		{
			get { return MediaCapacitability.Media; }
		}

		#endregion

		public AndroidDevice Device
		{
			get { return device; }
		}
	}
}
