/*
 * Keeps the device's playlists in a change-tracked list with its own load and save state. Load
 * asks the device for all playlists, and OnLoadPlaylists replaces the list with accepted playlists
 * built from the response. Save groups the save task of each changed playlist into one multi-query
 * task, whose completion sets the state. Lookup is by numeric id or exact name, and Add creates a
 * playlist locally to be sent on a later save.
 */
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
	class Playlists : DataItemList<Playlist, IPlaylist>, IPlaylists
	{
		internal Playlists(AndroidDevice device)
		{
			this.device = device;
		}

		public void Reset()
		{
			syncState = SyncState.Unload;
			ListClear();
		}

		public void MarkDirty()
		{
			syncState = SyncState.Loaded;
		}

		#region IMobileItemSync Memebers

		public AndroidDevice Device
		{
			get { return device; }
		}

		AndroidDevice device;

		#endregion

		#region IMobilelistSync 成员

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			syncState = SyncState.Loading;
			return MediaOperator.LoadPlaylists(device.Session, OnLoadPlaylists, callback, userState);
		}

		private void OnLoadPlaylists(object sender, IQResponseEventArgs e)
		{
			// Only a response replaces the list; on failure the old playlists stay and the state
			// becomes LoadError.
			if (e.State == IQResponseType.response)
			{
				ListClear();
				PlaylistResponse resp = e.GetResponse<PlaylistResponse>();
				if (resp.items != null)
				{
					foreach (PlaylistResponse.PlaylistNode node in resp.items)
					{
						Playlist item = new Playlist(device, node);
						ListAdd(item);
						item.AcceptChanges();
					}
				}
				syncState = SyncState.Ready;
			}
			else
			{
				syncState = SyncState.LoadError;
			}
		}

		public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState)
		{
			return Save(allCompleted, null, userState);
		}
		#endregion


		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
		{
			syncState = SyncState.Saving;
			MultiIQQueryTask task = new MultiIQQueryTask(device.Session, OnSavePlaylists, allCompleted, userState);
			// Each changed playlist adds its own task, which also takes over any save still
			// waiting in that playlist's batch.
			foreach (Playlist v in GetChanges())
			{
				task.Add(v.GetSaveTask(callback, userState));
			}
			task.Start();
			return task;
		}

		private void OnSavePlaylists(object sender, SyncCompletedEventArgs args)
		{
			if (args.Result == SyncResult.Success)
			{
				syncState = SyncState.Ready;
			}
			else
			{
				syncState = SyncState.LoadError;
			}
		}

		/// <summary>
		/// Unboxes to int, so an id boxed as another type, such as long, throws
		/// InvalidCastException.
		/// </summary>
		IPlaylist IPlaylists.Find(object id)
		{
			return Find((int)id);
		}

		public Playlist Find(int id)
		{
			foreach (Playlist v in this)
			{
				if (v.Id == id) return v;
			}
			return null;
		}

		public IPlaylist Find(string name)
		{
			foreach (Playlist v in this)
			{
				// Uses ordinal string equality, so names that differ only in case are distinct.
				if (v.Title == name) return v;
			}
			return null;
		}

		/// <summary>
		/// Returns the first playlist with that name, creating and adding one only when none
		/// exists.
		/// </summary>
		public IPlaylist CheckAdd(string name)
		{
			IPlaylist r = Find(name);
			if (r == null)
				r = Add(name);
			return r;
		}

		#region IMobileSync 成员

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Sync | MobileSyncMethods.Async; }
		}

		internal SyncState syncState = SyncState.Unload;
		public SyncState SyncState
		{
			get { return syncState; }
            internal set { syncState = value; }
		}


        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.LoadFromDevice | MobileSyncSupports.AddToDevice; }
        }

		#endregion

		#region IPlaylists 成员

		public IPlaylist Add(string name)
		{
            Playlist r = new Playlist(device, name);
            base.Add(r);
			return r;
		}

		#endregion
	}
}
