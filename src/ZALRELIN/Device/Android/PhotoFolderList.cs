/*
 * Keeps the photo folders of one PhotoManager and finds them by category, id or path with linear
 * scans that return the first match or null. Add creates a writable folder marked as newly
 * created. CameraFolder returns the existing camera folder, or builds one under the storage card
 * root at DCIM/Camera and accepts it at once, so it is not treated as a new folder to create.
 */
using System.IO;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    internal class PhotoFolderList : DataItemList<PhotoFolder, IPhotoFolder>, IPhotoFolderList
    {
        private PhotoManager owner;

        internal PhotoFolderList(PhotoManager owner)
        {
            this.owner = owner;
        }

        public IPhotoFolder Add(string path, MediaFolderCategory category)
        {
            // Separators are normalised here so that later Find(path) calls, which compare with
            // exact case-sensitive equality, see a consistent form.
            path = UnixPath.ReplaceDirectorySeparatorChars(path);
            var folder = new PhotoFolder(owner, path, category, MediaAttributes.IsCreateNew | MediaAttributes.CanWrite
                | MediaAttributes.CanRename
                | MediaAttributes.CanTitle
                | MediaAttributes.CanDelete);
            Add(folder);
            return folder;
        }

        /// <summary>
        /// Creating the fallback folder needs owner.Device.StorageInfos.Card. Unlike Add, the new
        /// folder gets no IsCreateNew flag and is added through ListAdd.
        /// </summary>
        public PhotoFolder CameraFolder
        {
            get
            {
                foreach (PhotoFolder folder in this)
                {
                    if (folder.Category == MediaFolderCategory.Camera)
                    {
                        return folder;
                    }
                }
                var path = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, "DCIM", "Camera");
                var newFolder = new PhotoFolder(owner, path, MediaFolderCategory.Camera, 
                    MediaAttributes.CanWrite | MediaAttributes.CanRename
                    | MediaAttributes.CanTitle | MediaAttributes.CanDelete);
                ListAdd(newFolder);
                newFolder.AcceptChanges(); //不触发IsCreateNew事件
                return newFolder;
            }
        }

        IPhotoFolder IPhotoFolderList.CameraFolder
        {
            get { return CameraFolder; }
        }

        /// <summary>
        /// Returns the first folder in list order that has the given category, or null when none
        /// does.
        /// </summary>
        public PhotoFolder Find(MediaFolderCategory id)
        {
            foreach (PhotoFolder folder in this)
            {
                if (folder.Category == id)
                {
                    return folder;
                }
            }
            return null;
        }

        public PhotoFolder Find(int id)
        {
            foreach (PhotoFolder folder in this)
            {
                if (folder.Id == id)
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares strings exactly and case-sensitively, so the path must be in the same
        /// normalised form that Add produces.
        /// </summary>
        public PhotoFolder Find(string path)
        {
            foreach (PhotoFolder folder in this)
            {
                if (folder.Path == path)
                {
                    return folder;
                }
            }
            return null;
        }
        IPhotoFolder IPhotoFolderList.Find(string path)
        {
            return Find(path);
        }
    }
}
