/*
 * Entry point for app documents on one Android device. It owns the AppDocumentList and decides
 * before a save whether that list is loaded, left alone or cleared. Loading runs the list's own
 * load task inside the caller's task. Clearing empties the list in memory, increments its version
 * and returns a success task without any device call.
 */
namespace ZALRELIN.Device.Android
{
	using System;
	using ZALRELIN.Device.Android.Serialization;

	class AppDocumentManager : BaseMobileReadSync, IAppDocumentManager
	{
		private AndroidDevice androidDevice;
		private AppDocumentList list;

		/// <summary>
		/// A single wildcard entry is reported as the supported extensions.
		/// </summary>
		static string[] supportFileExtensions = new string[]
		{
			"*"
		};

		public AppDocumentManager(AndroidDevice androidDevice)
		{
			this.androidDevice = androidDevice;
			this.list = new AppDocumentList(this);
		}

		internal void MarkDirty()
		{
			this.list.MarkDirty();
		}

		#region override

		/// <summary>
		/// The list's load task is run through task.ExecuteTask, and its outcome is returned as
		/// this load's result.
		/// </summary>
		protected override bool OnLoad(AsyncTask task, object userState)
		{
			IAsyncTask subTask = this.list.GetLoadTask(null, null);
			return task.ExecuteTask(subTask, 1.0);
		}

		#endregion

		#region IAppDocumentManager Members

		/// <summary>
		/// The list passes from Sync to Synced around the version increment, and the result is a
		/// DummyAsyncTask carrying success for the caller's callback.
		/// </summary>
		public ZALRELIN.Device.IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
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
		/// Cancel and Overwrite need nothing. KeepState and Merge load the list only when it is not
		/// already Synced. Restore and Clear empty it, and any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch (purpose)
			{
				case PurposeOfPrepareSave.Cancel:
				case PurposeOfPrepareSave.Overwrite:
					return new DummyAsyncTask(true, completed, userState);

				case PurposeOfPrepareSave.KeepState:
				case PurposeOfPrepareSave.Merge:
					if (this.list.SyncState != SyncState.Synced)
					{
						return this.list.Load(completed, userState);
					}
					else
					{
						return new DummyAsyncTask(true, completed, userState);
					}

				case PurposeOfPrepareSave.Restore:
				case PurposeOfPrepareSave.Clear:
					return this.ClearAll(completed, userState);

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
		#region IAppDocumentManager Members

		public IAppDocumentList Apps
		{
			get { return this.list; }
		}
		public AndroidDevice Device
		{
			get { return androidDevice; }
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
	}
}
