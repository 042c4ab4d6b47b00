/*
 * Wraps a stored playlist record as an editable playlist object. The playlist owns a PlaylistItems
 * list and folds that list back into the record's Items each time Record is read, so a save that
 * reads the records also captures the entries. Assign copies another IPlaylist's fields into the
 * record and converts its local times to UTC. Most IPlaylist members read straight from the
 * record.
 */
using System;
using Stream = System.IO.Stream;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
    class Playlist : DeviceObject<PlaylistRecord>, IPlaylist
    {
        private Playlists owner;
        private PlaylistItems items;
        /// <summary>
        /// Fixed permission set: rename, delete, edit and add. No code here changes it, so
        /// Attributes reports the same flags for every playlist.
        /// </summary>
        private MediaAttributes attrs = MediaAttributes.CanRenamed | MediaAttributes.CanDeleted 
            | MediaAttributes.CanEdit | MediaAttributes.CanAdd;
        #region Constructors
        /// <summary>
        /// Wraps a record loaded from the device. The item list starts empty, and Playlists.OnLoad
        /// fills it from record.Items after this constructor returns.
        /// </summary>
        internal Playlist(Playlists owner, PlaylistRecord record)
        {
            this.owner = owner;
            items = new PlaylistItems(this);
            base.Record = record;
        }

        /// <summary>
        /// Used for a playlist created in memory. It sets only the title; Playlists.Add assigns the
        /// Id right after construction.
        /// </summary>
        internal Playlist(Playlists owner, string name)
        {
            this.owner = owner;
            this.items = new PlaylistItems(this);
            base.Record.Title = name;
        }
        #endregion

        /// <summary>
        /// After the base copy, only an IPlaylist source has its playlist fields copied. Any other
        /// object gets just the base behaviour.
        /// </summary>
        public override void Assign(object src)
        {
            base.Assign(src);
            IPlaylist playlist = src as IPlaylist;
            if (playlist != null)
            {
                this.Record.Title = playlist.Title;
                // ParentId is exposed as object. It is copied only when it holds a boxed long, so
                // any other value leaves the current parent id in place.
                if (playlist.ParentId is long)
                    this.Record.ParentId = (long)playlist.ParentId;
                this.Record.PlayOrder = playlist.PlayOrder;
                this.Record.Category = playlist.Category;
                this.Record.Type = playlist.Type;
                this.Record.Kind = playlist.Kind;
                this.Record.SmartCriteria = playlist.SmartCriteria;
                this.Record.SmartInfo = playlist.SmartInfo;

                // DateTime.MinValue means the source has no time. That case is skipped and the
                // existing value kept; otherwise the local time is stored as UTC.
                if (playlist.AddedTime != DateTime.MinValue)
                    this.Record.AddedTime = DateTimeUtility.LocalToUtc(playlist.AddedTime);
                if (playlist.ModifiedTime != DateTime.MinValue)
                    this.Record.ModifiedTime = DateTimeUtility.LocalToUtc(playlist.ModifiedTime);
            }
        }

        /// <summary>
        /// Each read rebuilds result.Items from the live item list before returning the base
        /// record. This includes the reads made by the property getters below. A caller that
        /// serialises Record therefore always gets the current entries.
        /// </summary>
        public override PlaylistRecord Record
        {
            get
            {
                PlaylistRecord result = base.Record;
                result.Items = items.GetRecords<PlaylistItemRecord>();
                return result;
            }
        }
		#region Implementation of DeviceObject
        /// <summary>
        /// Accepts the playlist's own changes first and then every item's, so a saved playlist and
        /// its entries end up in the same state.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            items.AcceptChanges();
        }
		#endregion
        #region IPlaylist Members
        public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed,
            object userState)
        {
            return null;
        }


        object IObjectIdKeyDataItem.Id
        {
            get { return Record.Id; }
        }

        /// <summary>
        /// Record.Id is cast to int here. The explicit IObjectIdKeyDataItem.Id above returns the
        /// record value without the cast.
        /// </summary>
        public int Id
        {
            get { return (int)Record.Id; }
            set
            {
                Record.Id = value;
            }
        }

        public string Title
        {
            get { return Record.Title; }
            set
            {
                Record.Title = value;
            }
        }

        public MediaFolderKind Kind
        {
            get { return Record.Kind; }
        }


        public PlaylistType Type
        {
            get { return Record.Type; }
        }

        public MediaAttributes Attributes
        {
            get { return attrs; }
        }

        public MediaFolderCategory Category
        {
            get { return Record.Category; }
        }

        IPlaylistItems IPlaylist.Items
        {
            get { return items; }
        }

        public PlaylistItems Items
        {
            get { return items; }
        }

        long ParentId
        {
            get { return Record.ParentId; }
        }

        object IPlaylist.ParentId
        {
            get { return Record.ParentId; }
        }

        #region Smart Playlist
        /// <summary>
        /// A flag test, so a Kind that has the Smart bit set together with other bits still counts
        /// as smart.
        /// </summary>
        public bool IsSmart
        {
            get
            {
                return ((Kind & MediaFolderKind.Smart) == MediaFolderKind.Smart);
            }
        }


        public byte[] SmartCriteria
        {
            get { return Record.SmartCriteria; }
        }

        public byte[] SmartInfo
        {
            get { return Record.SmartInfo; }
        }
        #endregion


        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
        }

        public int PlayOrder
        {
            get { return Record.PlayOrder; }
        }
        #endregion

    }
}
