/*
 * Wraps one playlist entry's record, which stores a media id and a position in the playlist.
 * Loaded items keep their stored id and raise a process-wide counter. New items take the next
 * counter value, so their ids do not repeat any id seen so far in any playlist. Checked and Media
 * are held outside the record.
 */
using Stream = System.IO.Stream;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    class PlaylistItem : DeviceObject<PlaylistItemRecord>, IPlaylistItem
    {
        #region Fields
        private Playlist owner;
        private IPlayableMedia music;
        /// <summary>
        /// Shared by every playlist item in the process, so new item ids stay unique across all
        /// playlists; loaded records raise it to their own id.
        /// </summary>
        private static int maxId = 0;
        #endregion

        #region Construstors
        /// <summary>
        /// Wraps a loaded record. The static counter is raised so that ids given to later new items
        /// stay above this one.
        /// </summary>
        public PlaylistItem(Playlist owner, PlaylistItemRecord record)
        {
            this.owner = owner;
            base.Record = record;
            if (record.Id > maxId)
                maxId = (int)record.Id;
        }

        /// <summary>
        /// Creates an entry that points at the given media id. No Order is set here, so it stays at
        /// the record's default until a caller sets it.
        /// </summary>
        public PlaylistItem(Playlist owner, long mediaid)
        {
            this.owner = owner;
            Record.MediaId = mediaid;
            // Pre-increment gives the next free id. For example, after loading items with ids 3
            // and 9, maxId is 9 and this item gets 10.
            Record.Id = ++maxId;
        }
        #endregion

        #region IPlaylistItem Members
        public object MediaId
        {
            get { return Record.MediaId; }
        }

        public int Order
        {
            get { return Record.Order; }
            set { Record.Order = value; }
        }
        #endregion

        #region IStructDataItem
        object IObjectIdKeyDataItem.Id
        {
            get { return Record.Id; }
        }

        public int Id
        {
            get { return (int)Record.Id; }
            set { Record.Id = value; }
        }
        #endregion
        #region Extended 
        /// <summary>
        /// Checked and Media live only on this object and not in Record, so they are not carried by
        /// the record the playlist serialises.
        /// </summary>
        public bool Checked
        {
            get;
            set;
        }

        public IPlayableMedia Media
        {
            get { return music; }
            set { this.music = value; }
        }
        #endregion
    }
}
