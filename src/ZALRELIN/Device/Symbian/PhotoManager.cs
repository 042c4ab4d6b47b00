/*
 * Loads the device's images into photo folders by walking the file system from its root on a
 * background AsyncTask. LoadPhotos clears the folder list, opens a file-system handle and calls
 * LoadFilesRecursive. That walk classifies each directory as Camera, Download or Normal, attaches
 * it to a folder, adds the directory's supported image files and recurses. Camera directories
 * reuse the first camera folder in the list. Folders left without photos are rejected rather than
 * accepted, and SyncState and SyncVersion report the outcome of the last load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ZALRELIN.Device.Symbian
{
    internal class PhotoManager : IPhotoManager
    {
        private SyncState syncState;
        private int syncVersion;
        private PhotoFolderList folderList;
        FileManager fileManager;
        /// <summary>
        /// The folder list receives this manager so that its CameraFolder can reach the device
        /// through FileManager.
        /// </summary>
        public PhotoManager(FileManager fileManager)
        {
            this.fileManager = fileManager;
            folderList = new PhotoFolderList(this);
            syncState = SyncState.None;
        }
        #region IMobileListSync Members

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return Load(50, null, callback, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // The state turns InProgress before the task starts, so an immediate read of SyncState
            // does not show the previous result.
            syncState = SyncState.InProgress;
            AsyncTask task = new AsyncTask(this.LoadPhotos, null, completed, userState);
            task.Start();
            return task;
        }
       
        private bool LoadPhotos(AsyncTask task, object userState)
        {
            // The lock keeps concurrent loads from clearing and filling the folder list at the
            // same time.
            lock (this)
            {
                string rootPath = @"\\";
                // The list is emptied before scanning, so a reload starts with no folders. Photo
                // ids start again at 1 because each new folder gets a fresh PhotoList.
                folderList.ListClear();
                IntPtr fsHanlde = this.fileManager.OpenFileSystem();
                try
                {
                    if (fsHanlde != IntPtr.Zero)
                    {
                        LoadFilesRecursive(rootPath, fsHanlde);
                        syncState = SyncState.Success;
                    }
                    else
                        syncState = SyncState.Failed;
                }
                catch (Exception exp)
                {
                    syncState = SyncState.Failed;
                    Trace.WriteLine(exp.Message);
                    Trace.WriteLine(exp.StackTrace);
                }
                finally
                {
                    // Runs on every path, including the zero-handle one, so CloseFileSystem may
                    // receive zero.
                    this.fileManager.CloseFileSystem(fsHanlde);
                }
                // Bumped whether the load succeeded or failed.
                syncVersion++;
            }
            return this.syncState == SyncState.Success;
        }


        internal void LoadFilesRecursive(string parentPath, IntPtr fsHanlde)
        {
            IDeviceFileInfo[] dirs = this.fileManager.GetDirectories(parentPath, fsHanlde);
            foreach (IDeviceFileInfo dir in dirs)
            {
                // Entries not flagged as folders are neither scanned nor descended into.
                if (dir.IsFolder)
                {
                    string folderPath = dir.Path;
                    IPhotoFolder photoFolder;
                    MediaFolderCategory category = GetFolderType(folderPath);
                    if (category == MediaFolderCategory.Camera)
                    {
                        // Every camera directory, including subfolders below one, reuses the first
                        // camera folder in the list, so their photos land together.
                        photoFolder = this.folderList.FindCameraFolder();
                        if (photoFolder == null)
                        {
                            string folderName = folderPath;
                            string[] ss = folderName.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                            // Trims the path to its first three segments so the folder stands for
                            // the camera root. Example: "\\E:\Images\Camera\2010" splits into E:,
                            // Images, Camera and 2010, and becomes "\\E:\Images\Camera" named
                            // "Camera". A path with three or fewer segments is kept whole.
                            if(ss.Length > 3)
                            {
                                folderName = @"\\" + string.Join(@"\", ss, 0, 3);
                            }
                            photoFolder = this.folderList.AddFolder(Path.GetFileName(folderName), folderName, category);
                        }
                     
                    }
                    else
                        photoFolder = this.folderList.AddFolder(dir, category);
                    // Files are read from the scanned directory itself, even when its photos go
                    // into the shared camera folder.
                    IDeviceFileInfo[] files = this.fileManager.GetFiles(folderPath, fsHanlde);

                    foreach (IDeviceFileInfo dcfile in files)
                    {
                        // A file is kept only when it is not a folder, carries the Normal
                        // attribute flag, has at least one byte and has a listed image extension.
                        if (!dcfile.IsFolder && (dcfile.FileAttributes & FileAttribute.Normal) == FileAttribute.Normal
                            && dcfile.Length > 0 && IsSupported(dcfile.Name))
                        {
                            System.Diagnostics.Trace.WriteLine("Symbian Photo:" + dcfile.Path);
                            // The cast holds because the folder list only ever holds PhotoFolder
                            // objects, created by either AddFolder overload.
                            IPhoto photo = ((PhotoFolder)photoFolder).Items.AddPhoto(dcfile, this.fileManager);
                            photo.AcceptChanges();
                        }
                    }
                    // A folder holding photos is accepted; one left empty is rejected. For the
                    // shared camera folder, this check runs after each camera directory is
                    // scanned.
                    if(((System.Collections.ICollection)photoFolder.Items).Count > 0)
                        photoFolder.AcceptChanges();
                    else
                        photoFolder.RejectChanges();
                    // Recursion happens after this folder's own files are added, so parent folders
                    // are filled first.
                    LoadFilesRecursive(dir.Path, fsHanlde);
                }
            }
        }

        internal static bool IsSupported(string fileName)
        {
            // Case-insensitive match on the last extension: "IMG.JPG" gives "jpg" and passes,
            // "a.jpg.tmp" gives "tmp" and fails, and a name without a dot gives "" and fails.
            string ext = Path.GetExtension(fileName).TrimStart('.').ToLower();
            return Array.Exists<string>(supportFileExtensions, delegate(string item) { return item == ext; });
        }

        private MediaFolderCategory GetFolderType(string folderName)
        {
            // Case-sensitive suffix test: a path ending in "\download" is Download, while one
            // ending in "\Download" is not and goes on to the camera checks.
            if (folderName.EndsWith(@"\download"))
                return MediaFolderCategory.Download;
            // Camera directories are matched by a segment inside the path, with a trailing
            // backslash added, so the camera folder itself and any subfolder below it are Camera.
            string cameraName = "\\Images\\Camera\\";
            // Example: "\\E:\Images\Camera" becomes "\\E:\Images\Camera\" and matches, while
            // "\\E:\Images\CameraRoll" does not.
            if ((folderName + "\\").Contains(cameraName))
                return MediaFolderCategory.Camera;
            // A second directory name under Images is matched the same way.
            cameraName = "\\Images\\\u7167\u76f8\\";
            if ((folderName + "\\").Contains(cameraName))
                return MediaFolderCategory.Camera;
            return MediaFolderCategory.Normal;
        }
        /// <summary>
        /// Lower case and without dots, to match the lowered extension produced in IsSupported.
        /// </summary>
        static string[] supportFileExtensions = new string[] { "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff", "jpe", "jfif"};
        #endregion

        #region IPhotoManager Members

        public IPhotoFolderList Folders
        {
            get { return folderList; }
        }

        public int PhotoCount
        {
            // Recounted on every read by summing each folder's items; nothing is cached.
            get {
                int count = 0;
                foreach (PhotoFolder folder in folderList)
                {
                    count += folder.Items.Count;
                }
                return count;
            }
        }

        /// <summary>
        /// Exposed for PhotoFolderList, which builds the camera folder path from the device's card
        /// root.
        /// </summary>
        public FileManager FileManager
        {
            get { return fileManager; }
        }


        #endregion
        #region IMobileSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.MultiSync; }
        }

        public MobileSyncSupports SyncSupports
        {
            get {return MobileSyncSupports.Read ; }
        }

        #endregion

        #region IMobileResManager Members

        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }

        #endregion

 
        #region IMobileSync Members

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Read | MediaCapacitability.Write; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        #endregion

        #region IFavoriteManager Members

        public IFavoriteFolders FavoriteFolders
        {
            get { return null; }
        }

        #endregion

        #region IMobileSync Members

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IMobileWriteSync Members

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
