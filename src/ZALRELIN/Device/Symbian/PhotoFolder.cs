/*
 * Describes one photo folder on the device. A FolderRecord holds its id, title and path, the
 * category is passed at construction, and a PhotoList owns the folder's photos. Renaming through
 * Title rewrites only the recorded path in memory. Id accepts any object whose text parses as an
 * integer.
 */
using System;

namespace ZALRELIN.Device.Symbian
{
    internal class PhotoFolder : DataItem<PhotoFolder.FolderRecord>, IPhotoFolder
    {
        public class FolderRecord : DataRecord
        {
            public int id;
            public string title;
            public string path;

            public void FromNode(int id, string title, string path)
            {
                this.id = id;
                this.title = title;
                this.path = path;
            }

        }

        PhotoList photos;
        MediaFolderCategory category;
        MediaAttributes attrs;
        /// <summary>
        /// Ids are fixed by category: 3 for Camera, 4 for Download and 0 for everything else. They
        /// replace the 0 set by FromNode.
        /// </summary>
        public PhotoFolder(IDeviceFileInfo fileInfo, MediaFolderCategory category)
        {
            this.Record.FromNode(0, fileInfo.Name, fileInfo.Path);
            this.category = category;
            switch (category)
            {
                case MediaFolderCategory.Camera:
                    this.Record.id = 3;
                    break;
                case MediaFolderCategory.Download:
                    this.Record.id = 4;
                    break;
                default:
                    this.Record.id = 0;
                    break;
            }
            // The list is handed this folder so every photo it creates points back here.
            photos = new PhotoList(this);
            attrs = MediaAttributes.None;
        }

        /// <summary>
        /// Unlike the file-info constructor, this one leaves the id at 0 whatever the category.
        /// </summary>
        public PhotoFolder(string name, string path, MediaFolderCategory category)
        {
            this.Record.FromNode(0, name, path);
            this.category = category;
            photos = new PhotoList(this);
            attrs = MediaAttributes.None;
        }

        #region IPhotoFolder Members


        public PhotoList Items
        {
            get { return this.photos; }
        }

        IPhotoList IPhotoFolder.Items
        {
            get { return this.photos; }
        }

        #endregion

        #region IMediaFolder Members

        public string Title
        {
            get { return this.Record.title; }
            set
            {
                if (value != this.Record.title)
                {
                    this.Record.title = value;
                    // Only the last segment is replaced, joined with a forward slash: renaming
                    // "E:\Images\Old" to "New" gives "E:\Images/New". Setting the same title
                    // leaves the path untouched, and nothing on the device is renamed.
                    this.Record.path = System.IO.Path.GetDirectoryName(this.Record.path) + "/" + value;
                }
            }
        }

        public string Path
        {
            get
            {
                return this.Record.path;
            }
            set
            {
                this.Record.path = value;
            }
        }



        #endregion

        #region IBaseFolder Members

        public MediaFolderCategory Category
        {
            get { return this.category; }
        }

        public MediaFolderKind Kind
        {
            get { return MediaFolderKind.Album; }
        }

        public MediaAttributes Attributes
        {
            get { return this.attrs; }
        }

        public object Id
        {
            get { return this.Record.id; }
            set
            {
                if (this.Record != null)
                {
                    // When the text does not parse, TryParse writes 0 into the id: 7 or "7" give
                    // 7, while "abc" gives 0.
                    int.TryParse(value.ToString(), out this.Record.id);
                }
            }
        }


        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            return null;
        }
        #endregion

    

        #region IThumbnailMedia Members

        public IAsyncTask GetThumbnail(IFileConsumer consumer, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask SetThumbnail(IFileProvider provider, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
