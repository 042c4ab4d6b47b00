/*
 * Represents one folder of device videos. It owns a VideoList of its items, exposes its folder
 * path, and saves through a SyncItemAsyncTask whose work and completion handlers accept the
 * folder's changes. Accepting a folder also accepts its list, so the folder and its videos leave
 * the pending state together. Folders built from a record have no path, so their Path and Title
 * come back null.
 */
using System;

using System.IO;

using ZALRELIN.Device.MTP;
using System.Drawing;

namespace ZALRELIN.Device.WinPhone
{
    class VideoFolder : DataItem<VideoFolder.VideoFolderRecord>, IVideoFolder
    {
        VideoManager owner;
        VideoList list;
        string path=null;
        /// <summary>
        /// Used for folders found or created on the device; the record id starts at 0 and the
        /// caller fixes the category.
        /// </summary>
        public VideoFolder(VideoManager owner, String path, MediaFolderCategory category)
        {
            this.owner = owner;
            this.list = new VideoList(this);
            Record.Id = 0;
            Category = category;
            this.path = path;
        }

        public VideoFolder(VideoManager owner, VideoFolderRecord record)
        {
            this.owner = owner;
            this.list = new VideoList(this);
            this.Record = record;
        }

        public override void AcceptChanges()
        {
            base.AcceptChanges();

            this.list.AcceptChanges();
        }

        #region IVideoFolder 成员

        public VideoManager Owner
        {
            get { return owner; }
        }

        IVideoList IVideoFolder.Items
        {
            get { return this.list; }
        }

        public VideoList Items
        {
            get
            {
                return this.list;
            }
        }

        public object Id { get { return Record.Id; } }

        #region IVideoFolder 成员

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion

        public MediaFolderCategory Category { get; set; }
        public MediaFolderKind Kind { get; set; }
        public string Path
        {
            get { 
                return path; 
            }
        }
        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        /// <summary>
        /// No device call is made here: a folder marked Deleted is only accepted locally, and every
        /// other state passes through unchanged.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            DataItemState ds = this.ItemState;
            if (ds == DataItemState.Deleted)
            {
                this.AcceptChanges();
            }
            return true;
        }

        void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Completed)
            {
                this.AcceptChanges();
            }
        }
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            SyncItemAsyncTask task = new SyncItemAsyncTask(new AsyncTaskWorkCallback(OnSaveWork), null, new SyncCompletedHandler(OnSaveCompleted), userState, callback, this);
            task.Start();
            return task;
        }

        #endregion

        #region ITitledObject 成员

        /// <summary>
        /// The title is the last segment of path, so a path ending in /Videos gives Videos;
        /// assignments are ignored.
        /// </summary>
        public String Title
        {
            get
            {
                return System.IO.Path.GetFileName(path);
            }
            set { }
        }
        #endregion

        #region MTPFolerRecord
        internal class VideoFolderRecord : DataRecord
        {
            public long Id { get; set; }
        }
        #endregion
    }
}
