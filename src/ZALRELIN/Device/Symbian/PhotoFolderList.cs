/*
 * Keeps the manager's photo folders and finds them by path or by camera category. Folders added
 * from a listing are matched by path before a new one is created. When no camera folder exists,
 * one is created on demand under the card root.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.Symbian
{
    internal class PhotoFolderList : DataItemList<PhotoFolder, IPhotoFolder>,IPhotoFolderList
    {
        PhotoManager photoManager;
        public PhotoFolderList(PhotoManager photoManager)
        {
            this.photoManager = photoManager;
        }
        #region IPhotoFolderList Members


        /// <summary>
        /// Returns the existing folder when one with the same path is already listed, ignoring
        /// case, so repeated scans of one directory share a folder. In that case the category
        /// argument has no effect.
        /// </summary>
        public IPhotoFolder AddFolder(IDeviceFileInfo fileInfo, MediaFolderCategory category)
        {

            IPhotoFolder folder = this.Find(fileInfo.Path);
            if (folder == null)
            {
                folder = new PhotoFolder(fileInfo, category);
                this.Add(folder);
            }
            return folder;
        }

        /// <summary>
        /// No path check here: each call adds a new folder. LoadFilesRecursive therefore looks up
        /// the camera folder with FindCameraFolder before calling this.
        /// </summary>
        public IPhotoFolder AddFolder(string name, string path, MediaFolderCategory category)
        {
            IPhotoFolder folder = new PhotoFolder(name, path, category);
            this.Add(folder);
            return folder;
        }

        /// <summary>
        /// Returns the first folder in list order with the Camera category, or null.
        /// </summary>
        public PhotoFolder FindCameraFolder()
        {
            foreach (PhotoFolder folder in this)
            {
                if (folder.Category == MediaFolderCategory.Camera)
                {
                    return folder;
                }
            }
            return null;
        }

        public PhotoFolder CameraFolder
        {
            get
            {
                PhotoFolder folder = this.FindCameraFolder();
                if (folder == null)
                {
                    // Built from the card's root path plus "Images\Camera". This requires the
                    // photo manager's FileManager and its device storage info to be available.
                    string path = Utilities.PathCombile(this.photoManager.FileManager.Device.StorageInfos.Card.RootPath, "Images\\Camera");
                    folder = new PhotoFolder("Camera", path, MediaFolderCategory.Camera);
                    this.Add(folder);
                    folder.AcceptChanges();
                }
                return folder;
            }

        }

        IPhotoFolder IPhotoFolderList.CameraFolder
        {
            get { return this.CameraFolder; }
        }

        public IPhotoFolder Find(string path)
        {
            foreach (PhotoFolder folder in this)
            {
                // Case-insensitive compare, so "E:\Images" matches "e:\IMAGES".
                if (string.Compare(folder.Path, path, true) == 0)
                    return folder;
            }
            return null;
        }

        public IPhotoFolder Add(string path, MediaFolderCategory category)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
