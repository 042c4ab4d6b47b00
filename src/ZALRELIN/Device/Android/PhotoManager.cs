/*
 * Keeps the device's photo folders in step with the phone: Load requests image pages, OnLoadImages
 * merges each page into the folder list under that list's lock, and Save queues every changed
 * photo in one multi-request task. A load empties folder contents on its first page and puts back
 * photos that are still marked as newly added. On the last page it adds default camera and
 * pictures folders if the list is empty, then drops folders left empty. PrepareSave chooses, by
 * purpose, between doing nothing, reloading (optionally merging camera videos from the video
 * manager), wiping every image on the phone, or rescanning each folder. syncState records how
 * these operations progress.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    internal partial class PhotoManager : IPhotoManager, IMediaCapacitability, IMobilePrepareSaveSync
    {
        // Members
        private AndroidDevice device;
        private PhotoFolderList folderList = null;
        /// <summary>
        /// Photos still marked as newly added, taken out of their folders on a load's first page
        /// and keyed by lower-case path; the dictionary lives across calls so that later pages of
        /// the same load can still match against it.
        /// </summary>
        private Dictionary<string, Photo> loadNewAdds = new Dictionary<string, Photo>();
        /// <summary>
        /// Moves through Syncing, Writing, Loaded, Synced or Failed as loads, saves and clears run;
        /// MarkDirty sets it to Changed.
        /// </summary>
        private SyncState syncState = SyncState.None;
        /// <summary>
        /// Set by PrepareSave: true for every handled purpose except ActionFiles.
        /// </summary>
        private bool transfering = false;

        // Constructor
        public PhotoManager(AndroidDevice device)
        {
            this.device = device;
            this.folderList = new PhotoFolderList(this);
        }

        // Methods
        internal void Reset()
        {
            // Drops every folder and forgets the sync state, so the next load starts from an empty
            // list.
            this.syncState = SyncState.None;
            this.folderList.ListClear();
        }

        internal void MarkDirty()
        {
            this.syncState = SyncState.Changed;
        }

        #region Sync APIs
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The default page size is 50, with no per-page callback.
            return Load(50, null, callback, userState);
        }

        public IAsyncTask Load(int pageSize,
            SyncPageReadHandler pageComplated,
            SyncCompletedHandler callback, object userState)
        {
            // Marked Syncing before the request is sent; OnLoadImages moves it to Loaded on the
            // last page or to Failed on an error response.
            this.syncState = SyncState.Syncing;

            return MediaOperator.LoadImages(device.Session,
                pageSize,
                this.OnLoadImages, pageComplated, callback, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted,
            SyncItemCompletedHandler itemCompleted,
            object userState)
        {
            syncState = SyncState.Writing;

            // Each photo save becomes one sub-task of this task; OnSaveImages runs once all of
            // them have finished.
            MultiIQQueryTask tasks =
                new MultiIQQueryTask(
                device.Session,
                this.OnSaveImages,
                allCompleted, userState);

            // add all of changes to task collection!!!
            foreach (PhotoFolder folder in folderList)
            {
                // Only the photos' pending changes are gathered here, read from each folder's item
                // list.
                foreach (Photo image in folder.Items.GetChanges())
                {
                    tasks.Add(image.GetSaveTask(itemCompleted, userState));
                }
            }

            tasks.Start();
            return tasks;
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted,
            object userState)
        {
            return this.Save(allCompleted, null, userState);
        }

        private void OnSaveImages(object sender,
            SyncCompletedEventArgs args)
        {
            // Any result other than Completed leaves the state at Writing.
            if (args.Result == SyncResult.Completed)
            {
                syncState = SyncState.Synced;
            }
        }
        #endregion

        // Events
        private void OnLoadImages(object sender, IQResponseEventArgs args)
        {
            // An error response marks the load Failed and leaves the folder list as it was.
            if (args.State != IQResponseType.response)
            {
                syncState = SyncState.Failed;
                return;
            }

            // Cleared on every successful page so that the next DoLoadForChange merges camera
            // videos into the freshly loaded folders again.
            isCameraVideosLoaded = false;

            lock (folderList.SyncRoot)
            {
                ImageResponse imageReesponse =
                    args.GetResponse<ImageResponse>();

                // This index of folders by phone id is built anew on each call, so it is filled
                // from the existing list only on the first page; on later pages a folder is found
                // by path or created.
                Dictionary<int, PhotoFolder> folders =
                    new Dictionary<int, PhotoFolder>();
                Dictionary<string, Photo> newadds = this.loadNewAdds;

                // On the first page every folder is emptied, but items still marked as newly added
                // are kept aside by lower-case path for every page of this load, so a reload does
                // not lose local additions the phone has not reported yet.
                if (imageReesponse.IsFirstPage)
                {
                    newadds.Clear();
                    foreach (PhotoFolder folder in folderList)
                    {
                        if (folder.Id != 0 && !folders.ContainsKey(folder.Id))
                            folders.Add(folder.Id, folder);
                        // Walks backwards so that removing by index keeps the indices not yet
                        // visited valid.
                        for (int i = folder.Items.Count - 1; i >= 0; i--)
                        {
                            Photo mediaFile = (Photo)folder.Items[i];
                            folder.Items.ListRemoveAt(i);

                            if (mediaFile.IsNewAdded)
                                newadds.Add(mediaFile.Path.ToLower(), mediaFile);
                        }
                    }
                }

                if (imageReesponse.items != null)
                {
                    foreach (ImageNode image in imageReesponse.items)
                    {
                        // Entries with no folder, a folder id of 0, an empty path or a size of
                        // zero or less are skipped.
                        if (image.folder == null ||
                            image.folder.id == 0 ||
                            string.IsNullOrEmpty(image.path) ||
                            image.size <= 0)
                        {
                            continue;
                        }

                        int folderId = image.folder.id;
                        PhotoFolder folder;

                        #region locate folder
                        if (folders.TryGetValue(folderId, out folder))
                        {
                            // A known folder takes the phone's id and name inside an edit, and
                            // AcceptChanges then commits them as the unchanged state; the title
                            // setter also renames the last segment of the folder's path.
                            folder.BeginEdit();
                            folder.Id = folderId;
                            folder.Title = image.folder.name;
                            folder.EndEdit();
                            folder.AcceptChanges();
                        }
                        else
                        {
                            // Otherwise the folder is matched by the image's parent directory; if
                            // none matches, one is built from the phone's folder node, committed,
                            // added to the list and indexed by id.
                            string folderPath = System.IO.UnixPath.GetDirectoryName(image.path);
                            if (string.IsNullOrEmpty(folderPath))
                                continue;

                            folder = folderList.Find(folderPath);
                            if (folder == null)
                            {
                                folder = new PhotoFolder(this, image.folder, folderPath);
                                folderList.ListAdd(folder);
                                folder.AcceptChanges();

                                folders.Add(folderId, folder);
                            }
                        }
                        #endregion

                        if (folder == null)
                            continue;

                        #region Build photo item
                        Photo newaddPhoto;
                        // Any folder the phone reports a photo in is no longer treated as newly
                        // added, so the last-page sweep may remove it once it is empty.
                        folder.SetNewAdded(false);
                        // Both sides are lower-cased, so a stashed "/x/DCIM/A.JPG" matches
                        // "/x/DCIM/a.jpg" from the phone; the stashed photo loses its new-added
                        // mark instead of being added a second time.
                        if (newadds.TryGetValue(image.path.ToLower(),
                            out newaddPhoto))
                        {
                            newaddPhoto.ResetNewAdded();
                        }
                        else
                        {
                            newaddPhoto = new Photo(folder, image);
                            folder.Items.ListAdd(newaddPhoto);
                            newaddPhoto.AcceptChanges();
                        }
                        #endregion
                    }

                    // Stashed photos go back into their folders once, after the first page,
                    // whether or not the phone reported them; later pages only clear the mark on
                    // the ones they match.
                    if (imageReesponse.IsFirstPage)
                    {
                        foreach (Photo photo in newadds.Values)
                        {
                            photo.Folder.Items.ListAdd(photo);
                        }
                    }

                    if (imageReesponse.IsLastPage)
                    {
                        IPhotoFolder cameraFolder = null;
                        // The camera and pictures folders are created only when no folder exists
                        // at the end of the load; both get the default attributes, which include
                        // NewAddFolder.
                        if (folderList.Count == 0)
                        {
                            string camerapath = device.StorageInfos.ANDROID_DIRECTORY_CAMERA;

                            cameraFolder = folderList.Find(camerapath);
                            if (cameraFolder == null)
                            {
                                cameraFolder = new PhotoFolder(this, camerapath, MediaFolderCategory.Camera);
                                folderList.Add(cameraFolder);
                            }

                            string picturePath = device.StorageInfos.ANDROID_DIRECTORY_PICTURES;
                            PhotoFolder pictureFolder = folderList.Find(picturePath);
                            if (pictureFolder == null)
                            {
                                pictureFolder = new PhotoFolder(this, picturePath, MediaFolderCategory.Phone);
                                folderList.Add(pictureFolder);
                            }
                        }

                        // Empty folders are removed unless they are still newly added or are the
                        // camera folder created just above; for example, a phone folder that
                        // received no photos in this load disappears here.
                        for (int i = folderList.Count - 1; i >= 0; i--)
                        {
                            PhotoFolder folder = (PhotoFolder)folderList[i];
                            if (((IPhotoFolder)folder) != cameraFolder &&
                                !folder.IsNewAdded &&
                                folder.Items.Count == 0)
                            {
                                folderList.ListRemoveAt(i);
                            }
                        }
                    }
                }
            }

            // Loaded is set from the response's own last-page flag, outside the lock.
            if (args.IsLastPage)
            {
                syncState = SyncState.Loaded;
            }
        }

        #region IMobileWriteSync Members
        public IAsyncTask ClearAll(SyncCompletedHandler completed,
            object userState)
        {
            // Asks the phone to remove every image; OnClearAll empties the local list only when
            // that request succeeds.
            return Session.SendIQPacket(
                new IQPacket(IQPacketType.set, new MediaIQQuery("image", MediaAction.remove)),
                this.OnClearAll,
                completed,
                userState);
        }

        private void OnClearAll(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                isCameraVideosLoaded = false;
                folderList.ListClear();
                syncState = SyncState.Loaded;
            }
            else
            {
                syncState = SyncState.Failed;
            }
        }
        #endregion

        #region IMobilePrepareSaveSync Members
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Sync and Overwrite need no preparation; SyncStatus, Merge and AddNew reload first;
            // Delete, Clear and AddNewAfterDel wipe the phone's images; ActionFiles rescans each
            // folder. Any other purpose throws.
            switch (purpose)
            {
                case PurposeOfPrepareSave.Sync:
                case PurposeOfPrepareSave.Overwrite:
                    transfering = true;
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.SyncStatus:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.AddNew:
                    transfering = true;
                    return AsyncTask.NewTask(string.Empty, this.DoLoadForChange, completed, userState);
                case PurposeOfPrepareSave.Delete:
                case PurposeOfPrepareSave.Clear:
                case PurposeOfPrepareSave.AddNewAfterDel:
                    transfering = true;
                    return ClearAll(completed, userState);

                case PurposeOfPrepareSave.ActionFiles:
                    transfering = false;
                    return AsyncTask.NewTask(string.Empty, this.DoScanAllFolderPhoto, completed, userState);
            }

            throw new ArgumentOutOfRangeException("Purpose");
        }

        /// <summary>
        /// Keeps the camera-video merge to at most once between loads; OnLoadImages and OnClearAll
        /// reset it.
        /// </summary>
        bool isCameraVideosLoaded = false;
        private bool DoLoadForChange(AsyncTask task)
        {
            // With the user state "LoadCameraVideo" the photo load takes half of the task's
            // progress and the video load takes what remains; otherwise the photo load takes all
            // of it.
            bool bLoadCameraVideos = task.UserState as string == "LoadCameraVideo";
            double weight = 1.0;
            if (bLoadCameraVideos)
            {
                weight = 0.5;
            }

            IAsyncTask loadTask = IMobileReadSyncHelper.Load(this, SyncLoadKind.All, null, null);

            // Only this result is returned; the result of the video load is not used.
            bool succeed = task.ExecuteTask(loadTask, weight);

            lock (folderList.SyncRoot)
            {
                if (bLoadCameraVideos && !isCameraVideosLoaded)
                {
                    isCameraVideosLoaded = true;

                    task.ExecuteTask(IMobileReadSyncHelper.Load(
                        device.VideoManager, SyncLoadKind.All), task.RemainWeight);

                    lock (((System.Collections.ICollection)device.VideoManager.Folders).SyncRoot)
                    {
                        foreach (IVideoFolder videoFolder in device.VideoManager.Folders)
                        {
                            // Each camera video folder is mirrored into a photo folder with the
                            // same path, which is created if absent, and its items of media type
                            // Video are added as photos; AcceptChanges commits them as unchanged,
                            // so the next Save does not send them.
                            if (videoFolder.Category == MediaFolderCategory.Camera)
                            {
                                PhotoFolder photoFolder = folderList.Find(videoFolder.Path);
                                if (photoFolder == null)
                                {
                                    photoFolder = (PhotoFolder)folderList.Add(videoFolder.Path,
                                        MediaFolderCategory.Camera);
                                }
                                foreach (Video video in videoFolder.Items)
                                {
                                    if (video.MediaType == MediaType.Video)
                                    {
                                        IPhoto photo = photoFolder.Items.Add(video);
                                        photo.AcceptChanges();
                                    }
                                }

                                photoFolder.AcceptChanges();
                            }
                        }
                    }
                }
            }

            return succeed;
        }

        private bool DoScanAllFolderPhoto(AsyncTask task)
        {
            bool succeed = true;
            foreach (IPhotoFolder folder in this.Folders)
            {
                // Using &= runs every scan even after a failure, and the result is true only if
                // all scans succeed; with no folders it stays true.
                succeed &= task.ExecuteTask(device.FileManager.MediaFileScanTask(folder.Path, null, null));
            }
            return succeed;
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // No check is made; null is returned for every purpose.
            return null;
        }
        #endregion

        public AndroidDevice Device
        {
            get { return device; }
        }

        public Session Session
        {
            get { return device.Session; }
        }

        public PhotoFolderList Folders
        {
            get { return folderList; }
        }

        public IFavoriteFolders FavoriteFolders
        {
            get { return null; }
        }

        IPhotoFolderList IPhotoManager.Folders
        {
            get { return folderList; }
        }

        public int PhotoCount
        {
            get
            {
                // Recomputed on each read by summing the item counts of all folders.
                int count = 0;
                foreach (PhotoFolder folder in folderList)
                {
                    count += folder.Items.Count;
                }

                return count;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                MobileSyncMethods methods = MobileSyncMethods.ByApp |
                    MobileSyncMethods.ByMedia;

                // Local connections add ByOS and ByiTunes to the app and media methods.
                if (device.Connection.IsLocalConnection)
                    methods |= MobileSyncMethods.ByOS | MobileSyncMethods.ByiTunes;

                return methods;
            }
        }

        internal bool Transfering
        {
            get { return this.transfering; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Append |
                    MobileSyncSupports.Modify | MobileSyncSupports.Read;
            }
        }
        static string[] supportFileExtensions =
            new string[] { "jpg", "jpeg", "gif", "png", "bmp", "mov", "mp4", "3gp", "webp" };
        static string[] supportFileExtensionsPie =
            new string[] { "jpg", "jpeg", "gif", "png", "bmp", "mov", "mp4", "3gp", "webp", "heic", "heif" };
        public string[] SupportFileExtensions
        {
            get {
                // Android Pie and later also accept heic and heif.
                if (device.DeviceInfo.AndroidVersionCode >= AndroidVersionCode.Pie)
                    return supportFileExtensionsPie;
                return supportFileExtensions;
            }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                // Built on each read from the device's screen size.
                return Conversion.EPEncodeParams.Build(
                    device.DeviceInfo.ScreenSize, MediaType.Image, MobilePlatformID.Android);
            }
        }

        public int SyncVersion
        {
            get { return ((DataItemListInternal)this.folderList).SyncVersion; }
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Camera | MediaCapacitability.Sync | MediaCapacitability.Direct;
            }
        }
    }
}
