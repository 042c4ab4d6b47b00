/*
 * Keeps the photo folders and photos of a device backup in one plist file, loads the favorite
 * folders on top of it, and keeps a count and total size summary. PhotoManager.OnLoad rebuilds
 * PhotoFolder and Photo objects from the file, and OnSave writes folder and photo records back.
 * LoadStat runs that load only when the summary is marked dirty and the manager is not already
 * synced. Folder ids come from PhotoFolderList, while photo ids come from PhotoManager.maxId,
 * which is shared by every folder. Loading a photo moves that counter past the photo's id.
 */
using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Conversion;
using ZALRELIN.Device.Backup.Serialization;
using DORLAVIO;

namespace ZALRELIN.Device.Backup
{
	class PhotoManager : ReadWriteSync, IPhotoManager, IMobilePrepareSaveSync
	{
		private const string PhotoListName = "Photos.list";
		private BackupDevice device;
		private PhotoFolderList folders;
		private FavoriteFolderList favorites;
		/// <summary>
		/// Photo id counter shared by every folder. PhotoList.Add increments it, and the Photo load
		/// constructor raises it.
		/// </summary>
		internal long maxId;
		private StatItem statItem = new StatItem();

		public PhotoManager(BackupDevice device)
		{
			this.device = device;
			this.folders = new PhotoFolderList(this);
			this.favorites = new FavoriteFolderList(this);
		}

		#region IMobileResManager Members

		/// <summary>
		/// Either way OnStatLoaded runs before the caller's handler, since a combined delegate
		/// calls its parts in order. The shortcut applies when the summary is clean or the
		/// manager's SyncState is Completed.
		/// </summary>
		public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
		{
			if (!statItem.IsDirtied || SyncState == SyncState.Completed)
				return new DummyAsyncTask(true, OnStatLoaded + completed, userState);

			statItem.statState = SyncState.Processing;
			return base.Load(OnStatLoaded + completed, userState);
		}

		/// <summary>
		/// Recomputes count and size from the loaded folders only on success and clears the dirty
		/// flag. On failure the flag stays set, so the next LoadStat loads again.
		/// </summary>
		private void OnStatLoaded(object sender, SyncCompletedEventArgs e)
		{
			if (e.IsSuccessCompleted)
			{
				this.statItem.Count = this.folders.PhotoCount;
				this.statItem.Size = folders.TotalSize;
				statItem.statState = SyncState.Succeeded; ;
				statItem.IsDirtied = false;
			}
			else
				statItem.statState = SyncState.Failed;
		}

		#endregion


		#region IMediaListSync Members

		/// <summary>
		/// Both lists are cleared first so a reload does not duplicate entries. Each folder is
		/// accepted before its photos are added, and each photo is accepted after it is added. The
		/// favorite folders are loaded inside the same task after the photos.
		/// </summary>
		protected override bool OnLoad(AsyncTask task, object userState)
		{
			this.folders.ListClear();
			this.favorites.ListClear();

			PhotoContent content = device.FileManager.LoadPList<PhotoContent>(PhotoListName);
			if (content != null)
			{
				foreach (PhotoFolderRecord folderRecord in content.Folders)
				{
					PhotoFolder folder = new PhotoFolder(this, folderRecord);
					folders.ListAdd(folder);
					folder.AcceptChanges();
					foreach (PhotoRecord pr in folderRecord.Items)
					{
						Photo photo = new Photo(folder, pr);
						folder.Items.ListAdd(photo);
						photo.AcceptChanges();
					}
				}
			}

			//??load favorite folder.
			task.ExecuteTask(this.favorites.GetLoadTask(null, null));
			return true;
		}

		/// <summary>
		/// Nests each folder's photo records in its folder record before writing. On success only
		/// the folder list is accepted; each PhotoFolder.AcceptChanges also accepts its photos.
		/// </summary>
		protected override bool OnSave(AsyncTask task, object userState)
		{
			PhotoContent content = new PhotoContent();
			content.Folders = this.folders.GetRecords<PhotoFolderRecord>();
			foreach (PhotoFolder ins in this.Folders)
			{
				PhotoFolderRecord folderRecord = ins.Record;
				folderRecord.Items = ins.Items.GetRecords<PhotoRecord>();
			}

			bool bRet = device.FileManager.SavePList(PhotoListName, content);
			if (bRet)
				this.folders.AcceptChanges();
			return bRet;
		}

		#endregion

		public BackupDevice Device
		{
			get
			{
				return this.device;
			}
		}


		public IPhotoFolderList Folders
		{
			get { return this.folders; }
		}

		public int PhotoCount
		{
			get
			{
				int cnt = 0;
				foreach (IPhotoFolder folder in this.folders)
					cnt += folder.Items.Count;
				return cnt;
			}
		}

		public IFavoriteFolders FavoriteFolders
		{
			get { return this.favorites; }
		}


		private static string[] supportFileExtensions = new string[] { "*", "jpg", "jpeg", "gif", "png" };
		public string[] SupportFileExtensions
		{
			get { return supportFileExtensions; }
		}


		/// <summary>
		/// Built again on each read from the device's current screen size.
		/// </summary>
		public IEncodeParams EncodeParams
		{
			get { return EPEncodeParams.Build(this.device.DeviceInfo.ScreenSize, MediaType.Photo, MobilePlatformID.ip5_20); }
		}


		public MediaCapacitability Capacitabilities
		{
			get { return MediaCapacitability.Album | MediaCapacitability.Deletable | MediaCapacitability.Readable | MediaCapacitability.Writable; }
		}

		public IStatItem StatItem
		{
			get { return statItem; }
		}


		/// <summary>
		/// These explicit interface members pass straight to the base ReadWriteSync methods.
		/// </summary>
		IAsyncTask IMobilePrepareSaveSync.ClearAll(SyncCompletedHandler callback, object userState)
		{
			return base.ClearAll(callback, userState);
		}

		IAsyncTask IMobilePrepareSaveSync.PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return base.PrepareSave(purpose, completed, userState);
		}

		IAsyncTask IMobilePrepareSaveSync.CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return base.CheckSave(purpose, completed, userState);
		}

	}

	class PhotoFolderList : DataItemList<PhotoFolder, IPhotoFolder>, IPhotoFolderList
	{
		private PhotoManager owner;
		private long maxId;

		public PhotoFolderList(PhotoManager owner)
		{
			this.owner = owner;
		}

		public IPhotoFolder Add(string path, MediaFolderCategory category)
		{
			path = UnixPath.ReplaceDirectorySeparatorChars(path);
			PhotoFolder folder = new PhotoFolder(this.owner, NextId(), path, category);
			this.Add(folder);
			return folder;
		}

		/// <summary>
		/// Scans for the highest id and then increments. With folders 3 and 7 it returns 8; because
		/// the field is never lowered, deleting folder 7 still gives 9 next.
		/// </summary>
		private long NextId()
		{
			foreach (IPhotoFolder folder in this)
			{
				long id = Convert.ToInt64(folder.Id);
				if (id > maxId)
					maxId = id;
			}
			return ++maxId;
		}

		/// <summary>
		/// Matches paths case-insensitively under the current culture. Add normalizes separators
		/// but this method does not, so callers pass an already normalized path.
		/// </summary>
		public IPhotoFolder Find(string path)
		{
			foreach (IPhotoFolder folder in this)
			{
				if (StringComparer.CurrentCultureIgnoreCase.Equals(folder.Path, path))
					return folder;
			}
			return null;
		}

		/// <summary>
		/// Reading this can create a folder. If no folder has the Camera category, one is made
		/// under the card's DCIM/Camera and accepted at once through ListAdd, unlike Add, which
		/// uses this.Add.
		/// </summary>
		public PhotoFolder CameraFolder
		{
			get
			{
				foreach (IPhotoFolder folder in this)
				{
					if (folder.Category == MediaFolderCategory.Camera)
						return (PhotoFolder)folder;
				}
				PhotoFolder cameraFolder = new PhotoFolder(this.owner, NextId(), UnixPath.Combine(this.owner.Device.StorageInfos.Card.RootPath, "DCIM/Camera"), MediaFolderCategory.Camera);
				this.ListAdd(cameraFolder);
				cameraFolder.AcceptChanges();
				return cameraFolder;
			}
		}

		IPhotoFolder IPhotoFolderList.CameraFolder
		{
			get { return this.CameraFolder; }
		}

		public PhotoFolder Find(MediaFolderCategory id)
		{
			foreach (IPhotoFolder folder in this)
			{
				if (folder.Category == id)
					return (PhotoFolder)folder;
			}
			return null;
		}

		public int PhotoCount
		{
			get
			{
				int cnt = 0;
				foreach (IPhotoFolder folder in this)
					cnt += folder.Items.Count;
				return cnt;
			}
		}

		/// <summary>
		/// Casts every item to Photo and sums the sizes of all photos in all folders.
		/// </summary>
		public long TotalSize
		{
			get
			{
				long size = 0;
				foreach (IPhotoFolder folder in this)
				{
					foreach (Photo ph in folder.Items)
						size += ph.Size;
				}
				return size;
			}
		}
	}

	/// <summary>
	/// A photo folder whose storage medium is worked out once from its path when it is built, and
	/// which every photo added through PhotoList inherits.
	/// </summary>
	class PhotoFolder : MediaFolder<PhotoFolderRecord>, IPhotoFolder
	{
		private PhotoManager owner;
		private PhotoList list;
		private StoreMedium storeMedium;

		public PhotoFolder(PhotoManager owner, long id, string path, MediaFolderCategory category)
			: base(path, category)
		{
			this.owner = owner;
			this.list = new PhotoList(this);
			this.Record.Id = id;
			this.storeMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
		}

		public PhotoFolder(PhotoManager owner, PhotoFolderRecord record)
			: base(record)
		{
			this.owner = owner;
			this.list = new PhotoList(this);
			this.storeMedium = Util.GetStoreMedium(owner.Device.StorageInfos, this.Path);
		}

		/// <summary>
		/// Also accepts every photo in the folder, so one call clears the whole folder.
		/// </summary>
		public override void AcceptChanges()
		{
			base.AcceptChanges();
			this.list.AcceptChanges();
		}

		public PhotoManager Owner
		{
			get
			{
				return this.owner;
			}
		}

		protected override FileManager FileManager
		{
			get { return this.owner.Device.FileManager; }
		}

		#region IPhotoAlbum Members

		IPhotoList IPhotoFolder.Items
		{
			get
			{
				return this.list;
			}
		}

		public PhotoList Items
		{
			get { return this.list; }
		}


		public object Id
		{
			get { return Record.Id; }
		}

		/// <summary>
		/// Thumbnails are not handled here; both methods return a task built with false and do no
		/// work.
		/// </summary>
		public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(false, completed, userState);
		}

		public IAsyncTask SetThumbnail(IFileProvider provider, SyncCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(false, completed, userState);
		}
		#endregion

		internal StoreMedium StoreMedium
		{
			get { return this.storeMedium; }
		}
	}

	class PhotoList : ObjectKeyMediaList<Photo, IPhoto>, IPhotoList
	{
		private PhotoFolder folder;

		public PhotoList(PhotoFolder folder)
		{
			this.folder = folder;
		}

		public IPhoto Add(string destFileName)
		{
			var now = DateTime.Now;
			return this.Add(destFileName, MediaType.Photo, now, now);
		}

		/// <summary>
		/// Cleans invalid characters from the name, places it under the folder path, and takes the
		/// next id from the manager counter shared by all folders.
		/// </summary>
		public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
		{
			destFileName = UnixPath.Combine(this.folder.Path, PathUtils.ReplaceFileNameInvalidChars(destFileName));
			Photo photo = new Photo(this.folder, ++this.folder.Owner.maxId, destFileName, mediaType, createTime, modifiedTime);
			photo.StoreMedium = this.folder.StoreMedium;
			this.Add(photo);
			return photo;
		}

		/// <summary>
		/// A photo that is deleted, changed or accepted marks its folder as modified when the
		/// folder is currently unchanged, so the folder record is rewritten on the next save.
		/// </summary>
		protected override void OnItemChanged(DataItemChangeEventArgs e)
		{
			base.OnItemChanged(e);
			switch (e.Action)
			{
				case DataItemAction.Delete:
				case DataItemAction.Change:
				case DataItemAction.Accept:
					if (this.folder.ItemState == DataItemState.Unchanged)
						this.folder.SetModified();
					break;
			}
		}
	}

	/// <summary>
	/// A photo backed by its record. It reaches the device file manager through its folder and the
	/// PhotoManager.
	/// </summary>
	class Photo : Media<PhotoRecord>, IPhoto
	{
		PhotoFolder folder;

		public Photo(PhotoFolder folder, PhotoRecord record)
		{
			this.folder = folder;
			// A loaded record gets no new id; the shared photo counter is moved past its id.
			this.Record = record;
			if (record.Id > folder.Owner.maxId)
				folder.Owner.maxId = record.Id;
		}

		public Photo(PhotoFolder folder, long id, string fullName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
			:base(fullName)
		{
			this.folder = folder;
			this.Record.Id = id;
			this.MediaType = mediaType;
			this.AddedTime = createTime;
			this.ModifiedTime = modifiedTime;
		}

		#region IFileMedia<PhotoRecord> Members

		public override FileManager FileManager
		{
			get { return this.folder.Owner.Device.FileManager; }
		}
		#endregion

		#region IAssignable<IPhoto> Members

		/// <summary>
		/// Base fields are copied first. The photo fields are then set through Record because
		/// Orientation has no setter.
		/// </summary>
		public override void Assign(object source)
		{
			base.Assign(source);
			IPhoto src = source as IPhoto;
			if (src != null)
			{
				this.Record.Orientation = src.Orientation;
				this.Record.Latitude = src.Latitude;
				this.Record.Longitude = src.Longitude;
				this.Record.Resolution = src.Resolution;
			}
		}
		#endregion

		#region IPhoto Members

		public PhotoOrientation Orientation
		{
			get { return this.Record.Orientation; }
		}

		public object Id
		{
			get { return this.Record.Id; }
		}

		public double Latitude
		{
			get
			{
				return Record.Latitude;
			}
			set
			{
				Record.Latitude = value;
			}
		}
		public double Longitude
		{
			get
			{
				return Record.Longitude;
			}
			set
			{
				Record.Longitude = value;
			}
		}

		#endregion


		#region IVisualMedia Members

		public Size Resolution
		{
			get
			{
				return Record.Resolution;
			}
			set
			{
				Record.Resolution = value;
			}
		}

		#endregion
	}
}
