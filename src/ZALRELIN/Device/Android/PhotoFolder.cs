/*
 * Represents one phone picture folder as an editable data item whose record holds the id, title
 * and path, and turns its pending state into a phone request. Folders are built either locally
 * from a path and category, where the id stays 0 until the phone confirms them, or from a folder
 * node the phone reports during a load. GetSaveTask maps the item state to an add, remove or
 * rename packet, and Save starts that task on the owner's session. The title setter keeps the
 * record's path in step, and the NewAddFolder attribute marks folders that the manager has not yet
 * seen in a phone listing.
 */
using System;
using System.Drawing;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Utilities;

namespace ZALRELIN.Device.Android
{
    internal class PhotoFolder : DataItem<PhotoFolder.FolderRecord>,
        IPhotoFolder
    {
        /// <summary>
        /// Plain record held by the data item; FromNode copies the phone's folder id and name but
        /// takes the path from the caller rather than from the node.
        /// </summary>
        public class FolderRecord : DataRecord
        {
            public int id;
            public string title;
            public string path;

            public void FromNode(MediaFolderNode node, string path)
            {
                this.id = node.id;
                this.title = node.name;
                this.path = path;
            }
        }

        #region Members
        private PhotoManager owner;
        private PhotoList photos;

        private MediaFolderCategory category;
        private MediaAttributes attrs;
        #endregion

        /// <summary>
        /// Locally created folders get the default attributes, including NewAddFolder, so a load
        /// that finds no photos in them does not drop them.
        /// </summary>
        internal PhotoFolder(PhotoManager owner,
            string path, MediaFolderCategory category)
            : this(owner, path, category, MediaAttributes.UserCanChange |
            MediaAttributes.AndroidWriteable |
            MediaAttributes.NewAddFolder |
            MediaAttributes.UserCanDelete)
        {
        }

        internal PhotoFolder(PhotoManager owner, string path, MediaFolderCategory category, MediaAttributes attrs)
        {
            string picturesPath;
            if (category == MediaFolderCategory.Camera)
            {
                picturesPath = owner.Device.StorageInfos.ANDROID_DIRECTORY_CAMERA;
                Record.id = 3;
            }
            else
            {
                picturesPath = owner.Device.StorageInfos.ANDROID_DIRECTORY_PICTURES;
            }

            this.owner = owner;
            this.category = category;
            // Whatever the category, a locally built folder ends up with id 0, which GetSaveTask
            // reads as not yet known to the phone.
            Record.id = 0;
            // An empty path means the base directory itself, a relative path is placed under it,
            // and a path starting with "/" is kept as is; for example, base "/x/Pictures" with
            // "Trips" gives the path "/x/Pictures/Trips".
            if (string.IsNullOrEmpty(path))
            {
                path = picturesPath;
                Record.path = path;
            }
            else if (!path.StartsWith(@"/"))
            {
                Record.path = System.IO.UnixPath.Combine(picturesPath, path);
            }
            else
            {
                Record.path = path;
            }

            // The title comes from the path argument as given, so for the relative "Trips" it is
            // "Trips", and for an empty path it is the base directory's last segment.
            Record.title = System.IO.UnixPath.GetFileName(path);
            this.photos = new PhotoList(this);
            this.attrs = attrs;
        }

        internal PhotoFolder(PhotoManager owner,
            MediaFolderNode node,
            string path)
        {
            this.owner = owner;
            Record.FromNode(node, path);

            // A phone folder counts as the camera folder either by its category id or by a
            // case-insensitive match with the camera directory; camera folders are not given
            // UserCanChange or AndroidWriteable.
            if (Record.id == AndroidConfiger.DCIM_CATGORY_ID ||
                string.Equals(path,
                owner.Device.StorageInfos.ANDROID_DIRECTORY_CAMERA,
                StringComparison.OrdinalIgnoreCase))
            {
                this.category = MediaFolderCategory.Camera;
                this.attrs = MediaAttributes.AndroidVideoOr2Quality |
                    MediaAttributes.UserCanDelete |
                    MediaAttributes.ChangeIdByMTP;
            }
            else
            {
                this.category = MediaFolderCategory.None;
                this.attrs = MediaAttributes.UserCanChange |
                    MediaAttributes.AndroidWriteable |
                    MediaAttributes.AndroidVideoOr2Quality |
                    MediaAttributes.UserCanDelete |
                    MediaAttributes.ChangeIdByMTP;
            }

            this.photos = new PhotoList(this);
        }

        /// <summary>
        /// Sets or clears only the NewAddFolder bit and leaves the other attributes as they are.
        /// </summary>
        internal void SetNewAdded(bool newAdded)
        {
            if (newAdded)
                attrs |= MediaAttributes.NewAddFolder;
            else
                attrs &= ~MediaAttributes.NewAddFolder;
        }

        #region IThumbnailMedia Members
        /// <summary>
        /// Both thumbnail members return null rather than a task.
        /// </summary>
        public IAsyncTask GetThumbnail(
            IFileConsumer storage, Size imageSize,
            SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask SetThumbnail(
            IFileProvider provider,
            SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion

        #region IMobileItemSync Members
        /// <summary>
        /// Returns null without contacting the phone when there is nothing to send, for example for
        /// an unchanged folder or for a deleted one the phone never knew.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed,
            object userState)
        {
            IQQueryTask saveTask = this.GetSaveTask(completed, userState);
            if (saveTask != null)
            {
                saveTask.Start(owner.Session);
            }

            return saveTask;
        }

        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed,
        object userState)
        {
            IQQueryTask saveTask = null;

            switch (ItemState)
            {
                case DataItemState.Deleted:
                    // A folder with id 0 never reached the phone, so deleting it only commits the
                    // local change and reports completion at once through the callback.
                    if (Id != 0)
                    {
                        saveTask = this.GetSaveTask(FileAction.remove,
                            this.OnDeleted, completed, userState);
                    }
                    else
                    {
                        this.AcceptChanges();
                        if (completed != null)
                            completed(this, new SyncItemCompletedEventArgs(
                                userState, this, SyncResult.Completed,
                                0, string.Empty,
                                SyncItemAction.Deley));
                    }
                    break;
                case DataItemState.Inserted:
                    // An insert always sends an add, whatever the id; OnSaveChanged then gives the
                    // folder a non-zero id.
                    saveTask = this.GetSaveTask(FileAction.add,
                        this.OnSaveChanged, completed, userState);
                    break;
                case DataItemState.Modified:
                    // The rename goes from OriginalRecord.path, the path before the edit, to the
                    // new title; a modified folder with id 0 yields no task.
                    if (Id != 0)
                    {
                        IQPacket iqPacket = new IQPacket(IQPacketType.set,
                            new RenameFileQuery(this.OriginalRecord.path, this.Title));
                        return new PhotoFolderRenameIQQueryTask(this,
                            iqPacket, this.OnModify, completed, userState);
                    }
                    break;
            }

            return saveTask;
        }

        /// <summary>
        /// Shared by add and remove: both send a create-file query for the current Path with the
        /// given action.
        /// </summary>
        private IQQueryTask GetSaveTask(FileAction action,
            IQResponseEventHandler response,
            SyncItemCompletedHandler completed, object userState)
        {
            IQPacket packet = new IQPacket(IQPacketType.set,
                new CreateFileQuery(action, Path, true));
            return new DataItemIQQueryTask(this, packet, response, completed, userState);
        }

        private void OnSaveChanged(object sender,
            IQResponseEventArgs e)
        {
            // Next(1, int.MaxValue) gives a value from 1 to int.MaxValue - 1, which makes Id
            // non-zero, so later deletes and renames of this folder are sent to the phone.
            Record.id = (new Random(Guid.NewGuid().GetHashCode())).Next(1, int.MaxValue);
        }

        private void OnModify(object sender, IQResponseEventArgs e)
        {
        }

        private void OnDeleted(object sender, IQResponseEventArgs e)
        {
        }
        #endregion

        internal PhotoManager Owner
        {
            get { return owner; }
        }

        #region DataRecord Members
        object IObjectIdKeyDataItem.Id
        {
            get
            {
                return Record.id;
            }
        }
        #endregion

        #region PhotoFolder Members
        public int Id
        {
            get
            {
                return Record.id;
            }
            set
            {
                // The setter does nothing while there is no record.
                if (Record != null)
                    Record.id = value;
            }
        }

        public string Title
        {
            get { return Record.title; }
            set
            {
                // A new title also replaces the last segment of the path: "/x/Pictures/Trips"
                // renamed to "Holiday" becomes "/x/Pictures/Holiday"; setting the same title
                // changes nothing.
                if (value != this.Record.title)
                {
                    Record.title = value;
                    Record.path = System.IO.UnixPath.Combine(System.IO.UnixPath.GetDirectoryName(Record.path), value);
                }
            }
        }

        public MediaFolderCategory Category
        {
            get { return category; }
        }

        public MediaFolderKind Kind
        {
            get
            {
                return MediaFolderKind.Folder;
            }
        }

        public string Path
        {
            get
            {
                return Record.path;
            }
            set
            {
                Record.path = value;
            }
        }

        public bool IsNewAdded
        {
            get
            {
                // True while the NewAddFolder bit is set, either by the local constructor's
                // defaults or by SetNewAdded.
                return (attrs & MediaAttributes.NewAddFolder) == MediaAttributes.NewAddFolder;
            }
        }

        public MediaAttributes Attributes
        {
            get { return this.attrs; }
        }

        public PhotoList Items
        {
            get { return this.photos; }
        }

        IPhotoList IPhotoFolder.Items
        {
            get { return this.photos; }
        }
        #endregion
    }
}
