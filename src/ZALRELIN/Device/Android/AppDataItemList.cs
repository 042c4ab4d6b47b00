/*
 * Keeps the list of an installed app's data folders on the device and tracks the list's sync
 * state. Load starts an async worker that clears the list, then visits each store medium in the
 * static table. For each, it builds the folder path for the owning app's package and adds an item
 * only when that folder tree holds a non-empty file. Save collects the changed items into one
 * MultiAsyncTask and sets Synced only when that whole task succeeds.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using ZALRELIN.Device.Android.AppData;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    internal class AppDataItemList : DataItemList<AppDataItem, IAppDataItem>, IAppDataItemList
    {
        private AppItem owner;
		private SyncState syncState;
		/// <summary>
		/// Maps each store medium to the sub-path searched under that medium's root; LoadWorker
		/// visits every entry, so each entry can contribute one item per load.
		/// </summary>
		private static readonly Dictionary<StoreMedium, string> dicts = new Dictionary<StoreMedium, string>
		{
			{StoreMedium.MemoryCard, "/data/data"},
			{StoreMedium.MassStorage, "/Android/data/"}
		};
		public AppDataItemList(AppItem owner)
        {
            this.owner = owner;
        }

        #region IAppDataItemList 成员

        public IAppDataItem Add(string directory, string fullName, StoreMedium storeMedium)
        {
            AppDataItem item = new AppDataItem(this, directory, fullName, storeMedium);
            Add(item);
            return item;
        }

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			this.syncState = SyncState.Sync;
			AsyncTask task = AsyncTask.NewTask(string.Empty, LoadWorker, null, completed, userState);
			task.Start();
			return task;
		}

		private bool LoadWorker(AsyncTask task, object workUserState)
		{
			AndroidDevice ad = owner.Owner.Device;
			FileManager2 fileMgr = ad.FileManager;
			// The list is rebuilt from scratch, so items from an earlier load do not survive a
			// reload.
			base.ListClear();
			foreach (var item in dicts)
			{
				var storeMedium = item.Key;
				var shortPath = item.Value;
				string rootPath = AppDataHelper.GetRootPath(ad, storeMedium);
				// The path is the medium root, then the table's sub-path, then the package name,
				// joined with the file manager's own path rules.
				string directoryPath = fileMgr.Path.Combine(fileMgr.Path.Combine(rootPath, shortPath), owner.PackageName);
				if (CheckContainFile(fileMgr, directoryPath))
				{
					// Passing the computed path as fullName makes the item constructor skip its
					// own path derivation; the table's sub-path is kept as the item's directory.
					AppDataItem appDataItem = new AppDataItem(this, shortPath, directoryPath, storeMedium);
					base.ListAdd(appDataItem);
					// Accepting changes right after adding marks loaded items as unchanged, which
					// keeps them out of GetChanges in the next Save.
					appDataItem.AcceptChanges();
				}
			}

			// Synced is set after every table entry has been checked, and the worker reports
			// success even when no folder qualified.
			syncState = SyncState.Synced;
			return true;
		}
		/// <summary>
		/// Walks dir depth first and returns true at the first file whose Length is above zero. A
		/// listing failure is traced and counts as false. Entries named lib in any letter case are
		/// skipped, and so is any entry whose Path differs from ShortCutPath. Example: a folder
		/// holding only an empty file and a lib folder returns false.
		/// </summary>
		private bool CheckContainFile(FileManager fileManager, string dir)
		{
			bool containsFile = false;
			IDeviceFileInfo[] fileAndDirectories = null;
			try
			{
				fileAndDirectories = fileManager.GetFileAndDirectories(dir);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("read file dir" + ex.Message);
				return false;
			}
			foreach (IDeviceFileInfo info in fileAndDirectories)
			{
				bool isLibFolder = info.Name.Equals("lib", StringComparison.OrdinalIgnoreCase);
				if ((info.Path == info.ShortCutPath) && !isLibFolder)
				{
					if (info.IsFolder)
					{
						// A true result from a sub-folder ends the loop; a false one lets the scan
						// go on to the remaining siblings.
						containsFile = this.CheckContainFile(fileManager, info.Path);
						if (containsFile)
						{
							break;
						}
					}
					else if (info.Length > 0)
					{
						return true;
					}
				}
			}
			return containsFile;
		}
		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			return Save(completed, null, userState);
		}
		/// <summary>
		/// Only items reported by GetChanges get a task, so with no changes the MultiAsyncTask
		/// starts with nothing to run.
		/// </summary>
		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted,
			object userState)
		{
			syncState = SyncState.Uploading;

			MultiAsyncTask task = new MultiAsyncTask(allCompleted, OnSaveItems,
				itemCompleted, userState);
			foreach (AppDataItem item in GetChanges())
			{
				task.Add(item.GetSaveTask(itemCompleted, userState));
			}

			task.Start();

			return task;
		}
		/// <summary>
		/// The list is cleared and marked Synced only when the response state is response; any
		/// other state leaves both untouched.
		/// </summary>
		private void OnClear(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				base.ListClear();
				syncState = Device.SyncState.Synced;
			}
		}

		private void OnSaveItems(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Success)
			{
				syncState = SyncState.Synced;
			}
		}

		#endregion
		public AppItem Owner
		{
			get { return owner; }
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Snapshot; }
		}
		public SyncState SyncState
		{
			get { return syncState; }
			internal set { this.syncState = value; }
		}
		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Get | MobileSyncSupports.Save; }
		}
	}
}
