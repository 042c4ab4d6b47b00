/*
 * Represents music playlists on a Windows Phone MTP device. A Playlist either wraps an existing
 * MTP playlist object, whose contents iniData reads into PlaylistItems, or is created by name with
 * no device object and marked as needing a save. Adding or removing items through the
 * PlaylistItems interface methods sets that flag again. Save writes the media ids to the device,
 * creating a new playlist under the first storage's Music/Playlist folder or updating an existing
 * one in place. Once a device object exists, Id and Title are read from it rather than from the
 * record.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.WinPhone
{
    class Playlist : DataItem<Playlist.ListRecord>, IPlaylist
    {
		public class ListRecord : DataRecord
		{
			public string id;
			public string name;
			public ListRecord()
			{
			}
		}
        PlaylistItems items;
        MTP.MtpPlayList wpdPlaylistObject;
        Playlists parent;
        /// <summary>
        /// Set by the by-name constructor and by item changes made through PlaylistItems.
        /// OnSaveWork writes to the device only while it is set and clears it after the write
        /// returns.
        /// </summary>
        bool mBneedSave;
        public Playlist(Playlists ower)
        {
            parent = ower;
            this.items = new PlaylistItems(this);
        }

        /// <summary>
        /// Copies the record's id and name from the device object, though Id and Title keep reading
        /// the live object afterwards. Items stay empty until iniData is called.
        /// </summary>
        public Playlist(Playlists ower, MTP.MtpPlayList wpd)
        {
            parent = ower;
            this.items = new PlaylistItems(this);
            wpdPlaylistObject = wpd;
            Record.id = this.wpdPlaylistObject.ObjectID;
            Record.name = this.wpdPlaylistObject.Name;
        }
        /// <summary>
        /// Has no device object and a null id, so the first save creates the playlist on the
        /// device.
        /// </summary>
        public Playlist(Playlists ower, string name)
        {
            parent = ower;
            this.items = new PlaylistItems(this);
            wpdPlaylistObject = null;
            Record.id = null;
            Record.name = name;
            this.mBneedSave = true;
        }

        /// <summary>
        /// Needs a device object. Each string from readMtpPlayList becomes a PlaylistItem with that
        /// media id, and the items are appended to the current list, so a second call duplicates
        /// them. The list's own Add is used, not the interface Add, so loading does not set the
        /// save flag, and AcceptChanges then marks the loaded state as unchanged.
        /// </summary>
        public void iniData()
        {
            string name = wpdPlaylistObject.Name;
            string path = wpdPlaylistObject.FullPath;
            List<string> contents = this.wpdPlaylistObject.readMtpPlayList();
            foreach (string infos in contents)
            {
                PlaylistItem item = new PlaylistItem(infos);
                this.items.Add(item);
            }
            base.AcceptChanges();
        }
        object IObjectIdKeyDataItem.Id
        {
            get { return this.Id; }
        }
        public MTP.MtpObject WpdPlaylistObject
        {
            get
            {
                return wpdPlaylistObject;
            }
        }
        /// <summary>
        /// Uses the device object's ObjectID once one exists. The setter writes only the record, so
        /// in that case it does not change what the getter returns.
        /// </summary>
        public string Id
        {
            get
            {
                return this.wpdPlaylistObject == null ? Record.id : this.wpdPlaylistObject.ObjectID;
            }
            set { Record.id = value; }
        }
        public string Title
        {
            get
            {
                return this.wpdPlaylistObject == null ? Record.name : this.wpdPlaylistObject.Name;
            }
            set { Record.name = value; }
        }

        public MediaFolderKind Kind
        {
            get { return MediaFolderKind.Normal; }
        }

        public PlaylistType Type
        {
            get { return PlaylistType.Normal; }
        }

        public MediaAttributes Attributes
        {
            get { return MediaAttributes.AccessReadOnly; }
        }

        public MediaFolderCategory Category
        {
            get { return MediaFolderCategory.Playlist; }
        }
        IPlaylistItems IPlaylist.Items
        {
            get { return this.items; }
        }
        public PlaylistItems Items
        {
            get { return this.items; }
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            // not implement
            throw new NotSupportedException();
        }
        /// <summary>
        /// Sends the media ids in list order. With no device object, it finds the first storage's
        /// /Music/Playlist folder, creates a playlist there named from the record, and keeps the
        /// new object so later saves go through updatePlayList.
        /// </summary>
        private void AddPlayList()
        {
            List<string> contentList = new List<string>();
            contentList.Clear();
            foreach (PlaylistItem item in items)
            {
                contentList.Add((string)item.MediaId);
            }
            if (this.wpdPlaylistObject == null)
            {

                MtpStorage wpdStorageObject = this.parent.MusicManager.Device.MTPDevice.StorageMtpObjects[0];

                MtpFileObject wpdMusicObject = this.parent.MusicManager.Device.MTPDevice.GetMtpFolderByPath(wpdStorageObject.FullPath
                    + @"/Music/Playlist");

                this.wpdPlaylistObject = new MtpPlayList(this.parent.MusicManager.Device.MTPDevice, wpdMusicObject, Record.name, null);

                wpdPlaylistObject.createPlayList(contentList);
            }
            else
            {
                this.wpdPlaylistObject.updatePlayList(contentList);
            }
        }
        /// <summary>
        /// Returns true even when nothing needed writing, so an unchanged playlist saves as a
        /// success without touching the device.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            if (this.mBneedSave)
            {
                // The flag is cleared after the write, so if AddPlayList throws, a later Save
                // tries the write again.
                AddPlayList();
                this.mBneedSave = false;
                base.AcceptChanges();
            }
            return true;
        }

        void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeed)
            {
                base.AcceptChanges();
            }
        }

        /// <summary>
        /// The task is returned without a Start call here, whereas PhotoFolder.Save starts its task
        /// itself.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            return new SyncItemAsyncTask(new AsyncTaskWorkCallback(OnSaveWork), null,
                new SyncCompletedHandler(OnSaveCompleted), userState,
                callback, this);
        }

        #region IPlaylist Members


        /// <summary>
        /// Reading any of the members from here to SmartInfo throws NotSupportedException.
        /// </summary>
        public bool IsSmart
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsFolder
        {
            get { throw new NotSupportedException(); }
        }

        public bool Shuffled
        {
            get { throw new NotSupportedException(); }
        }

        public bool ShuffleItems
        {
            get { throw new NotSupportedException(); }
        }

        public object ParentId
        {
            get { throw new NotSupportedException(); }
        }

        public int PlayOrder
        {
            get { throw new NotSupportedException(); }
        }

        public DateTime AddedTime
        {
            get { throw new NotSupportedException(); }
        }

        public DateTime ModifiedTime
        {
            get { throw new NotSupportedException(); }
        }

        public byte[] SmartCriteria
        {
            get { throw new NotSupportedException(); }
        }

        public byte[] SmartInfo
        {
            get { throw new NotSupportedException(); }
        }
        #endregion

        public bool IsAppleMusic { get { return false; } }


        public bool IsNeedSave { get { return mBneedSave; } }

        public void setNeedSave()
        {
            mBneedSave = true;
        }
    }

    class PlaylistItems : DataItemList<PlaylistItem, IPlaylistItem>, IPlaylistItems
    {
        Playlist owner;
        public PlaylistItems(Playlist owner)
        {
            this.owner = owner;
        }

        #region IPlaylistItems Members

        /// <summary>
        /// Only this interface Add marks the owner as needing a save. Items added through the
        /// list's own Add, as iniData does, leave the flag alone.
        /// </summary>
        IPlaylistItem IPlaylistItems.Add(object mediaId)
        {
            PlaylistItem item = new PlaylistItem((string)mediaId);
            this.Add(item);
            if (!this.owner.IsNeedSave)
            {
                this.owner.setNeedSave();
            }
            return item;
        }

        /// <summary>
        /// Id is an int, and int.Equals(object) is true only for a boxed int of the same value, so
        /// an id of any other type never matches.
        /// </summary>
        public IPlaylistItem FindById(object id)
        {
            foreach (PlaylistItem item in this)
            {
                if (item.Id.Equals(id)) { return item; }
            }
            return null;
        }

        /// <summary>
        /// Scans from the end, removes only the last item with a matching id, marks the owner for
        /// save and returns true; returns false when nothing matches.
        /// </summary>
        public bool RemoveById(object id)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].Id.Equals(id))
                {
                    this.RemoveAt(i);
                    this.owner.setNeedSave();
                    return true;
                }
            }
            return false;
        }
        #endregion
    }

    class PlaylistItem : DataItem<PlaylistItem.ItemRecord>, IPlaylistItem
    {
		public class ItemRecord : DataRecord
		{
			public int id;
			public int order;
			public string mediaid;
			public ItemRecord()
			{
			}
		}
        IPlayableMedia music;
      

        /// <summary>
        /// The item id is a non-negative random int drawn from a Random seeded with a new Guid's
        /// hash code. Order starts at 0.
        /// </summary>
        public PlaylistItem(string mediaid) 
        {
           
			Record.mediaid = mediaid;
			Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
		}

        #region IPlaylistItem Members

        public object MediaId { get { return this.Record.mediaid; } }

        public int Order { get { return this.Record.order; } set { this.Record.order = value; } }

        public bool Checked { get; set; }

        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.id; }
        }

        public int Id
        {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        public IPlayableMedia Media { get { return this.music; } set { this.music = value; } }
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
