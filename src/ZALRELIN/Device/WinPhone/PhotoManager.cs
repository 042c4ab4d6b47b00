/*
 * Builds a read-only view of the photos on a Windows Phone MTP device. A load runs on an async
 * task and holds a shared lock throughout. It clears the folder list and seeds a Pictures library
 * folder and a Camera Roll folder on the first storage. It then walks the device's cached MTP
 * objects and files each item with an image extension into a folder keyed by its parent's path,
 * creating folders as needed. PhotoManager owns a PhotoFolderList, each PhotoFolder owns a
 * PhotoList of Photo items, and the counters read through that tree. Each load ends by setting the
 * sync state and bumping a version counter, and PrepareSave reuses a successful load instead of
 * loading again.
 */
using System;

// WinPhone
using ZALRELIN.Device;
using ZALRELIN.Device.MTP;
using System.IO;
using ZALRELIN.Conversion;
using ZALRELIN.Utilities.Hardware;

namespace ZALRELIN.Device.WinPhone
{
    /// <summary>
    /// Serves the photo, resource and sync interfaces for one device from a single folder tree, and
    /// reports only read support through SyncSupports.
    /// </summary>
    class PhotoManager : IPhotoManager, IMobileResManager, IMobileSync
    {
        WinPhoneBackupDevice device;
        PhotoFolderList folderList;
        /// <summary>
        /// Incremented once at the end of every load, whether it succeeded or failed, so a caller
        /// comparing two readings can tell the folder tree was rebuilt in between.
        /// </summary>
        int syncVersion;
        /// <summary>
        /// Holds the default SyncState until the first load, then Syncing while OnLoadWork runs and
        /// Succeed or Failure once it finishes.
        /// </summary>
        protected SyncState syncState;
        /// <summary>
        /// OnLoadWork takes this lock for the whole rebuild, and SyncRoot hands it out so outside
        /// code can hold it while reading the folder tree and not see the list half cleared.
        /// </summary>
        private object syncRoot = new object();
        /// <summary>
        /// The folder list keeps this manager as its owner, so the folders it creates can reach the
        /// MTP device through Device.
        /// </summary>
        internal PhotoManager(WinPhoneBackupDevice device)
        {
            this.device = device;
            folderList = new PhotoFolderList(this);
        }

        public PhotoFolderList Folders
        {
            get { return folderList; }
        }

        IPhotoFolderList IPhotoManager.Folders
        {
            get { return folderList; }
        }
        public IFavoriteFolders FavoriteFolders
        {
            // No favorite-folder collection is provided, so callers always get null here.
            get { return null; }
        }
        ~PhotoManager()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            // Take this object off the finalization queue and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
        }
        /// <summary>
        /// Stored without the dot. isPhoto adds a leading dot before comparing, and
        /// SupportFileExtensions hands out this same array.
        /// </summary>
        static string[] supportFileExtensions = new string[] { "jpg", "jpeg", "gif", "png", "bmp", "tif", "tiff" };
        /// <summary>
        /// Matches extensions without regard to case. For "IMG_01.JPG", Path.GetExtension gives
        /// ".JPG", which equals ".jpg" when case is ignored, so the result is true. A name with no
        /// extension gives an empty extension, which matches none of the entries.
        /// </summary>
        private bool isPhoto(string filename)
        {
            bool isphoto = false;
            string fileextension = Path.GetExtension(filename);
            foreach(string s in supportFileExtensions)
            {
                if (string.Compare(fileextension, "." + s, true) == 0)
                {
                    isphoto = true;
                    break;                
                }
            }
            return isphoto;
        }
        /// <summary>
        /// Load runs this as the work callback. It returns true only when the device reports at
        /// least one storage object.
        /// </summary>
        private bool OnLoadWork(AsyncTask task, object userState)
        {
            bool result = false;
            lock (this.syncRoot)
            {
                // Clearing first means each load rebuilds the tree from nothing instead of merging
                // into the folders from an earlier load.
                this.folderList.ListClear();
                this.syncState = SyncState.Syncing;
                // With no storage present, result stays false, the folder list stays empty and the
                // state below ends as Failure.
                if (this.device.MTPDevice.StorageMtpObjects != null && this.device.MTPDevice.StorageMtpObjects.Count > 0)
                {
                    MtpObject wpd = this.Device.MTPDevice.StorageMtpObjects[0];
                    // AddSelf appends without checking for duplicates, but the list was just
                    // cleared. This folder is added first, so LibraryFolder and LibraryPhotoCount
                    // find it as the first Library folder.
                    PhotoFolder folder = ((PhotoFolder)this.folderList.AddSelf(wpd.FullPath + "/Pictures", MediaFolderCategory.Library));
                    folder.AcceptChanges();

                    // Seeded with the Camera category so CameraFolder returns it even when it
                    // holds no photos.
                    PhotoFolder folderCameraRoll = ((PhotoFolder)this.folderList.AddSelf(wpd.FullPath + "/Pictures/Camera Roll", MediaFolderCategory.Camera));
                    folderCameraRoll.AcceptChanges();

                    System.Diagnostics.Trace.WriteLine(string.Format("WinPhoneBackupDevice.PhotoManager begin OnLoadWork", new object[0]));
                    result = true;
                    //Get MtpObject from cache.
                    foreach (MtpObject mobject in this.device.MTPDevice.GetCacheItems())
                    {
                        // Each cached object whose name passes isPhoto is grouped under its
                        // parent's full path, so photos outside Pictures also get folders of their
                        // own.
                        if (isPhoto(mobject.Name))
                        {
                            // Find ignores case, so a parent path that differs only in case from a
                            // seeded folder's path lands in that folder.
                            PhotoFolder folderpic = this.folderList.Find(mobject.Parent.FullPath);
                            if (folderpic == null)
                            {
                                // Folders found this way get default(MediaFolderCategory), not a
                                // category chosen from the path.
                                MediaFolderCategory type = default(MediaFolderCategory);
                                folderpic = (PhotoFolder)this.folderList.AddSelf(mobject.Parent.FullPath, type);
                            }
                            // Only file objects become photo items. An object that matched by name
                            // but is not an MtpFileObject still gets its folder, and nothing is
                            // added to it.
                            MtpFileObject filePhoto = mobject as MtpFileObject;
                            if (filePhoto != null)
                            {
                                folderpic.Items.Add(filePhoto, PhotoType.AllPhotos);
                            }
                            // An add can mark an accepted folder as modified through
                            // photos_ItemChanged. Both accepts run after every add so the loaded
                            // tree ends in the accepted state.
                            folderpic.Items.AcceptChanges();
                            folderpic.AcceptChanges();
                        }
                    }
                    System.Diagnostics.Trace.WriteLine(string.Format("WinPhoneBackupDevice.PhotoManager OnLoadWork over..", new object[0]));
                }
                if (result)
                {
                    this.syncState = SyncState.Succeed;
                }
                else
                {
                    this.syncState = SyncState.Failure;
                }
                // Incremented on both outcomes while the lock is still held.
                this.syncVersion++;
            }
            return result;
        }

        /// <summary>
        /// Starts OnLoadWork on a new AsyncTask and returns that task at once. callback and
        /// userState are passed to the task for completion.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(OnLoadWork), null, callback, userState);
            task.Start();
            return task;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// The read and merge purposes share one path. Once a load has succeeded, they get a task
        /// already finished with success and the tree is not rebuilt; otherwise they start Load.
        /// Reset and clear go to ClearAll, and any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.ForTest:
                case PurposeOfPrepareSave.ForView:
                case PurposeOfPrepareSave.Overwrite:
                case PurposeOfPrepareSave.Merge:
                    if (this.SyncState == SyncState.Succeed) { return new DummyAsyncTask(true, completed, userState); }
                    return Load(completed, userState);
                case PurposeOfPrepareSave.ForReset:
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);

            }
            throw new ArgumentOutOfRangeException("Purpose");
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }
        internal WinPhoneBackupDevice Device
        {
            get { return this.device; }
        }

        public object SyncRoot
        {
            get
            {
                return syncRoot;
            }
        }



        #region IMobileResManager 成员

        /// <summary>
        /// Walks every folder and sums the item counts on each read. With 3 photos in Pictures and
        /// 5 in Camera Roll, it returns 8 and writes that number to the trace.
        /// </summary>
        public int PhotoCount
        {
            get
            {
                int count = 0;
                foreach (PhotoFolder folder in folderList)
                {
                    count += folder.Items.Count;
                }
                System.Diagnostics.Trace.WriteLine(string.Format("PhotoCount = {0}", count));
                return count;
            }
        }

        /// <summary>
        /// Counts only the first folder with the Library category, which after a load is the seeded
        /// Pictures folder. Photos in Camera Roll and other subfolders are not included, and the
        /// count is 0 before the first load.
        /// </summary>
        public int LibraryPhotoCount
        {
            get
            {
                int count = 0;
                PhotoFolder folder = this.folderList.LibraryFolder;
                if (folder != null)
                {
                    count = folder.Items.Count;
                }
                return count;                
            }
        }

        #endregion

        #region IMobileResManager 成员


        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Library | MobileSyncMethods.Camera | MobileSyncMethods.FavoriteFolder; }
        }

        #endregion

        #region IMobileResManager 成员

        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        /// <summary>
        /// Built fresh on every read from the device's screen size, for photo album images, with
        /// the platform ID given here.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                IEncodeParams encodeParams;
                encodeParams = EPEncodeParams.Build(device.DeviceInfo.ScreenSize,MediaType.PhotoAlbumImage,MobilePlatformID.ICYAMOS);
                return encodeParams;
            }
        }

        #endregion

        #region IMobileResManager 成员

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Phoneable | MediaCapacitability.Tabletable | MediaCapacitability.Watchable | MediaCapacitability.Computable ; }
        }

        #endregion
    }

    /// <summary>
    /// The manager's folders, kept in order. Every lookup is a linear scan, so the first match wins
    /// when several folders share a path or category.
    /// </summary>
    class PhotoFolderList : DataItemList<PhotoFolder, IPhotoFolder>, IPhotoFolderList
    {
        PhotoManager owner;
        internal PhotoFolderList(PhotoManager owner)
        {
            this.owner = owner;
        }
        #region IPhotoFolderList Members

        /// <summary>
        /// Appends and accepts a folder at exactly the given path, with no duplicate check and no
        /// rewriting of the path. OnLoadWork uses it for device paths it has already worked out.
        /// </summary>
        public IPhotoFolder AddSelf(string path, MediaFolderCategory category)
        {
            //接口内部自动添加该目录，用户只管调用
            PhotoFolder folder = new PhotoFolder(owner, path, category, MediaAttributes.AccessReadWrite | MediaAttributes.HiddenOnDevice | MediaAttributes.Read | MediaAttributes.Normal);
            this.Add(folder);
            this.AcceptChanges();
            return folder;
        }
        /// <summary>
        /// Returns an existing folder whose path matches when case is ignored. Otherwise it maps
        /// the requested path into the first storage's Pictures tree, then creates and accepts a
        /// folder with the given category.
        /// </summary>
        public IPhotoFolder Add(string path, MediaFolderCategory category)
        {
            PhotoFolder folder = this.Find(path);
            if (folder == null)
            {
                MTP.MtpObject device = owner.Device.MTPDevice.StorageMtpObjects[0];
                // A null or empty path means the Pictures folder of the first storage.
                if (string.IsNullOrEmpty(path))
                {
                    path = device.FullPath + "/Pictures";
                }
                else
                {
                    bool bRuleTrue = false;
                    // strPath keeps only the last segment. strPathPart is the start of the path,
                    // as long as the first storage's path, and is compared case-sensitively with
                    // every storage's path. With a first storage "/Store" (6 characters) and the
                    // request "/Store/Album/Trip", strPathPart is "/Store" and strPath is "Trip".
                    string strPath = Path.GetFileName(path);
                    string strPathPart = path;
                    if (path.Length > device.FullPath.Length)
                    {
                        strPathPart = path.Substring(0, device.FullPath.Length);
                    }
                    foreach (MtpObject obj in owner.Device.MTPDevice.StorageMtpObjects)
                    {
                        if (string.Compare(strPathPart, obj.FullPath) == 0)
                        {
                            bRuleTrue = true;
                            break;
                        }
                    }
                    //去掉非法目录
                    if (!bRuleTrue)
                    {
                        // A path that does not begin with a storage path keeps only its last
                        // segment and goes under the first storage's Pictures folder, so
                        // "X:/a/Trip" becomes the first storage's path plus "/Pictures/Trip".
                        path = device.FullPath + "/Pictures/" + strPath;
                    }
                    else
                    {
                        string strTemp = "Pictures";
                        // When the last segment is exactly "Pictures", the result is that root's
                        // Pictures folder. Any other name becomes a direct child of Pictures,
                        // dropping the folders in between: "/Store/Album/Trip" becomes
                        // "/Store/Pictures/Trip".
                        if (string.Compare(strTemp, strPath) == 0)
                        {
                            path = strPathPart + "/" + strPath;                        
                        }
                        else
                        {
                            path = strPathPart + "/Pictures/" + strPath;                        
                        }
                        
                    }

                }
                folder = new PhotoFolder(owner, path, category, MediaAttributes.AccessReadWrite | MediaAttributes.HiddenOnDevice | MediaAttributes.Read | MediaAttributes.Normal);
                this.Add(folder);
                this.AcceptChanges();
            }
            return folder;
        }

        /// <summary>
        /// The first folder with the Camera category, which after a load is the seeded Camera Roll;
        /// null before any load.
        /// </summary>
        public PhotoFolder CameraFolder
        {
            get
            {
                foreach(PhotoFolder folder in this)
                {
                    if (folder.Category == MediaFolderCategory.Camera)
                    {
                        return folder;
                    }                    
                }
                return null;
            }
        }

        IPhotoFolder IPhotoFolderList.CameraFolder
        {
            get { return this.CameraFolder; }
        }

        public PhotoFolder LibraryFolder
        {
            get
            {
                foreach (PhotoFolder folder in this)
                {
                    if (folder.Category == MediaFolderCategory.Library)
                    {
                        return folder;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Compares full paths with case ignored and returns null when no folder matches.
        /// </summary>
        public PhotoFolder Find(string path)
        {
            foreach (PhotoFolder folder in this)
            {
                if (string.Compare(folder.Path, path, true) == 0)
                {
                    return folder;
                }
            }
            return null;
        }
        IPhotoFolder IPhotoFolderList.Find(string path)
        {
            return this.Find(path);
        }

        #endregion
    }

    /// <summary>
    /// One folder of photos. It tracks its own accepted or modified state from changes to its item
    /// list, and saving only settles that state without writing to the device.
    /// </summary>
    class PhotoFolder : DataItem<PhotoFolder.FolderRecord>, IPhotoFolder, IThumbnailMedia
    {
		public class FolderRecord : DataRecord
		{
			public int id;
			public string title;
			public MediaFolderCategory category;

			public FolderRecord()
			{                
			}
			public void From(int id, string title, MediaFolderCategory category)
			{
				this.id = id;
				this.title = title;
				this.category = category;
			}            
		}
         PhotoList photos;
        /// <summary>
        /// The full device path given at construction. Title and PhotoFolderList.Find work from it.
        /// </summary>
        string path = "";
         PhotoManager owner;
        string title = "";
        MediaAttributes attributes;
        MediaFolderCategory category;
        /// <summary>
        /// Subscribing to the item list's change event lets adding, removing or changing photos
        /// mark this folder as modified. The Search attribute is always added to the attributes the
        /// caller passes.
        /// </summary>
        internal PhotoFolder(PhotoManager owner, string path, MediaFolderCategory category, MediaAttributes attributes)
        {
            this.owner = owner;
            this.path = path;            
            this.category = category;                     
            this.photos = new PhotoList(this);
            ((DataItemListInternal)this.photos).ItemChanged += new DataItemChangeEventHandler(photos_ItemChanged);

            this.attributes = attributes | MediaAttributes.Search;
        }
        internal void Assign(int id)
        {
           
        }

        /// <summary>
        /// Only moves an accepted folder to modified. A folder that is already new, modified or
        /// removed keeps its state.
        /// </summary>
        void photos_ItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Remove:
                case DataItemAction.Change:
                    if (this.ItemState == DataItemState.Accepted) { this.SetModified(); }
                    break;
            }
        }

        /// <summary>
        /// Clears only the NewAdded bit and leaves every other attribute flag as it was.
        /// </summary>
        internal void ResetNewAdded()
        {
            this.attributes &= ~MediaAttributes.NewAdded;
        }
        public PhotoManager PhotoManager
        {
            get { return this.owner; }
        }

        public MediaFolderCategory Category
        {
            get { return category; }
        }

        public MediaFolderKind Kind
        {
            get { return MediaFolderKind.Normal; }
        }

        public MediaAttributes Attributes
        {
            get { return attributes; }
        }

        public PhotoList Items
        {
            get { return this.photos; }
        }

        IPhotoList IPhotoFolder.Items
        {
            get { return photos; }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return this.Id; }
        }

        /// <summary>
        /// Folders carry no id of their own here; PhotoFolderList finds them by path.
        /// </summary>
        public string Id
        {
            get { return ""; }
        }

        /// <summary>
        /// Taken from the last segment of the path, so ".../Pictures/Camera Roll" gives "Camera
        /// Roll".
        /// </summary>
        public string Title
        {
            get
            {
                return System.IO.Path.GetFileName(path);
            }
            set
            {
                if (this.Title != value) { title = value; }
            }
        }

        public string Path
        {
            get { return path; }
        }

        #region IThumbnailMedia Members
        /// <summary>
        /// The accessors store nothing, so handlers added here are never called.
        /// </summary>
        public event SyncItemCompletedHandler SyncItem
        {
            add
            {
            }
            remove
            {
            }
        }
        public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            //WPF没有对于的view应用，“相册”放在应用上经同步才能看到
            throw new NotSupportedException();
        }

        public IAsyncTask SetThumbnail(IFileProvider provider, SyncCompletedHandler completed, object userState)
        {
            //WPF没有对于的view应用，“相册”放在应用上经同步才能看到
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Performs no device write. A removed folder is accepted at once, and every state reports
        /// success.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            switch (this.ItemState)
            {
                case DataItemState.Removed:
                    AcceptChanges();
                    break;
                case DataItemState.Accepted:
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Runs when the save task completes. Only a successful result accepts the pending changes,
        /// so a failed save leaves the folder's state unchanged.
        /// </summary>
        void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeed)
            {
                AcceptChanges();
            }
        }

        /// <summary>
        /// Starts the save at once and returns the running task. OnSaveCompleted is the task's
        /// completion handler, and callback goes to the task together with this folder as the item.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            SyncItemAsyncTask task = new SyncItemAsyncTask(new AsyncTaskWorkCallback(OnSaveWork), null,
                new SyncCompletedHandler(OnSaveCompleted), userState,
                callback, this);
            task.Start();
            return task;
        }
    }

    /// <summary>
    /// The photos of one folder. Names for photos added by file name are made unique within this
    /// list before they are added.
    /// </summary>
    class PhotoList : DataItemList<Photo, IPhoto>, IPhotoList
    {
        PhotoFolder folder;
        public PhotoList(PhotoFolder folder)
        {
            this.folder = folder;
        }

        #region IPhotoList Members

        /// <summary>
        /// id is cast to string, so a non-string id throws InvalidCastException. Ids are compared
        /// by exact string equality.
        /// </summary>
        public IPhoto Find(object id)
        {
            foreach (Photo photo in this)
            {
                if (photo.Id == (string)id) { return photo; }
            }
            return null;
        }


        /// <summary>
        /// Exact, case-sensitive comparison, so "a.jpg" and "A.JPG" count as different names.
        /// </summary>
        private bool FileNameIsExist(string fileName)
        {
            foreach (IPhoto photo in this)
            {
                if(((Photo)photo).FileName == fileName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a counter before the extension until the name is free. If "cat.jpg" and
        /// "cat(1).jpg" both exist, it tries "cat(1).jpg" and then returns "cat(2).jpg". The
        /// counter starts again at 1 on every call.
        /// </summary>
        private string MakeUsableName(string fileName)
        {
            string fileExtension = Path.GetExtension(fileName);
            string fileNameOnly = Path.GetFileNameWithoutExtension(fileName);

            string usableFileName = fileNameOnly + fileExtension;
            int pos = 1;
            while (FileNameIsExist(usableFileName))
            {
                usableFileName = string.Format("{0}({1}){2}", fileNameOnly, pos, fileExtension);
                pos++;
            }
            return usableFileName;
        }
        /// <summary>
        /// Keeps only the file name, passes it through ReplaceFileNameInvalidChars with '_' as the
        /// replacement and makes it unique. The new photo has no MTP object yet.
        /// </summary>
        public IPhoto Add(string fileName)
        {
            string newfilename = Path.GetFileName(fileName);
            newfilename = WinPhoneBackupDevice.ReplaceFileNameInvalidChars(newfilename, '_');
            PhotoType type = PhotoType.AllPhotos;
            string ext = Path.GetExtension(newfilename);
            // Only an exact lower-case ".mp4" is filed as Camera; ".MP4" stays AllPhotos.
            if (ext == ".mp4") //处理录像
            {
                type = PhotoType.Camera;
            }
            Photo photo = new Photo(this.folder, null, type);
            photo.FileName=MakeUsableName(newfilename);
            base.Add(photo);
            return photo;
        }

        /// <summary>
        /// Wraps a file already on the device under its own name, with no renaming or uniqueness
        /// check. OnLoadWork adds its photos this way.
        /// </summary>
        public IPhoto Add(MtpFileObject wpd, PhotoType Type)
        {
            Photo photo = new Photo(this.folder, wpd, Type);
            base.Add(photo);
            return photo;
        }

        /// <summary>
        /// Names the photo the same way as Add(string), but the Camera type here comes from
        /// mediaType being Video rather than from the extension.
        /// </summary>
        public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            string newfilename = Path.GetFileName(destFileName);
            newfilename = WinPhoneBackupDevice.ReplaceFileNameInvalidChars(newfilename, '_');
            PhotoType type = PhotoType.AllPhotos;
            if (mediaType == MediaType.Video)
            {
                type = PhotoType.Camera;
            }
            Photo photo = new Photo(this.folder, null, type);
            photo.FileName = MakeUsableName(newfilename);
            base.Add(photo);
            return photo;
        }
        #endregion
    }

   
}
