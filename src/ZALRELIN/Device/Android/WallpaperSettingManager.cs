/*
 * Manages the wallpaper settings of an Android device by handing loading, saving, sync state and
 * version to a WallpaperList that it creates with itself as owner. ClearAll builds a
 * MultiAsyncTask that may load the list first and then runs ClearWorker, which deletes the
 * wallpapers, saves, removes files and resets the list. PrepareSave picks by purpose whether to do
 * nothing, load, or clear.
 */
namespace ZALRELIN.Device.Android
{
	using Serialization;
	using System;
	using System.IO;
	using ZALRELIN.Conversion;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Backup;
	using ZALRELIN.Suite.iTunes.DeviceConnection;


    internal class WallpaperSettingManager : IWallpaperSetting
	{
		private AndroidDevice device;
		private WallpaperList items;

		internal WallpaperSettingManager(AndroidDevice device)
		{
			this.device = device;
			// The list is created here with this manager as its owner, so Items and the sync
			// members always have a list to delegate to.
			this.items = new WallpaperList(this);
		}

		public void MarkDirty()
		{
			// This only changes the list's state; no save is started here.
			this.items.SyncState = SyncState.Dirty;
		}

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
            return this.items.Load(callback, userState);
		}

		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
            return this.items.Save(callback, userState);
		}

		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			return ClearAll(true, completed, userState);
		}

		/// <summary>
		/// When needLoad is set and the list is not ready, it is loaded first so every saved
		/// wallpaper is deleted.
		/// </summary>
		public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
		{
			MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // Ready and Completed count as loaded. Any other state, Dirty included, adds a load
            // step ahead of the clear step.
            if (needLoad && items.SyncState != SyncState.Ready && items.SyncState != SyncState.Completed)
            {
                task.Add(this.items.GetLoadTask(null, null));
            }
			// The clear step is added after any load step, so it follows it in the task's list.
			task.Add(new AsyncTask(ClearWorker, null));
			task.Start();
            return task;
        }

        /// <summary>
        /// Deletes each wallpaper, saves the emptied list, then removes loose files in the
        /// wallpapers folder while leaving subfolders.
        /// </summary>
        private bool ClearWorker(AsyncTask task, object userState)
        {
            foreach (var wallpaper in items)
            {
                wallpaper.Delete();
            }
            // The save runs inside this worker through ExecuteTask, after the deletes, so the
            // saved list reflects them.
            task.ExecuteTask(items.GetSaveTask(null, null, null));

            if (this.device.FileManager.Exists(items.WallpaperFilePath))
            {
                foreach (var file in device.FileManager.GetFiles(items.WallpaperFilePath))
                {
                    // Entries of any other type, such as folders, are skipped.
                    if (file.FileType == FileSystemType.File)
                    {
                        device.FileManager.Delete(file.Path);
                    }
                }
            }

            // Ends with an empty, ready list and a bumped version so observers see the change.
            this.items.ListClear();
            this.items.SyncState = SyncState.Ready;
            this.items.IncVersion();
            return true;
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                // Opening needs nothing; a partial save needs the list loaded; a full overwrite
                // clears everything first.
                case PurposeOfPrepareSave.Open:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.PrepareSave:
                case PurposeOfPrepareSave.Merge:
                    // When the list is already loaded, a dummy task reports success at once
                    // instead of loading again.
                    if (this.items.SyncState == SyncState.Ready || this.items.SyncState == SyncState.Completed)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return this.items.Load(completed, userState);
                case PurposeOfPrepareSave.FullyOverwrite:
                case PurposeOfPrepareSave.Clear:
                    return this.ClearAll(true, completed, userState);
                default:
                    // Any purpose that is not handled above throws instead of returning a task.
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // There is no check step: this gives null rather than a task.
            return null;
        }

        public AndroidDevice Device
		{
			get { return this.device; }
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get
			{
				// Both sync methods are reported together as one flag set.
				return MobileSyncMethods.FullCopy | MobileSyncMethods.Save;
			}
		}

		/// <summary>
		/// Sync state and version are those of the underlying list.
		/// </summary>
		public SyncState SyncState
		{
			get
			{
				return this.items.SyncState;
			}
			set
			{
				this.items.SyncState = value;
			}
		}

		public int SyncVersion
		{
			get
			{
				// ClearWorker raises this value through IncVersion after it empties the list.
				return this.items.SyncVersion;
			}
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.ReadWrite; }
		}

		public IWallpaperList Items
		{
			get { return this.items; }
		}
	}
}
