/*
 * Loads every playlist and its entries from the device file "Playlist.list" and saves them back as
 * one plist. Each loaded playlist and item is added to its list and then has its changes accepted.
 * On load, the highest playlist id is kept so that Add can hand out the next one. A save accepts
 * changes only when the file manager reports success.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    class Playlists : ReadWriteSyncItemList<Playlist, IPlaylist>, IPlaylists
    {
        #region Fields
        private BackupDevice device;
        private const string PlayListName = "Playlist.list";
        /// <summary>
        /// Counter for new playlist ids; loading raises it to the highest loaded id, so new ids do
        /// not repeat ids that were loaded.
        /// </summary>
        private int maxId = 0;
        #endregion
        #region Constructors
        internal Playlists(BackupDevice device)
        {
            this.device = device;
        }
        #endregion

        #region IMobileReadSync Members

        /// <summary>
        /// Clears the list first. A missing or unreadable file gives null content, and the result
        /// is still true with an empty list.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            ListClear();

            PlaylistContent content = device.FileManager.LoadPList<PlaylistContent>(PlayListName);
            if (content != null)
            {
                foreach (PlaylistRecord record in content.Playlists)
                {
                    // Track the highest loaded id; with ids 2 and 7 loaded, the next Add gives 8.
                    Playlist playlist = new Playlist(this, record);
                    if (playlist.Id > maxId)
                        maxId = playlist.Id;
                    ListAdd(playlist);
                    // Accepts the playlist's changes before its items are attached, and each item
                    // is accepted right after it is added.
                    playlist.AcceptChanges();
                    foreach (PlaylistItemRecord itemRecord in record.Items)
                    {
                        PlaylistItem item = new PlaylistItem(playlist, itemRecord);
                        playlist.Items.ListAdd(item);
                        item.AcceptChanges();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each Playlist.Record read folds that playlist's current items into the record, so the
        /// plist holds the playlists together with their entries.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            PlaylistContent content = new PlaylistContent();
            content.Playlists = GetRecords<PlaylistRecord>();
            bool result = device.FileManager.SavePList(PlayListName, content);
            // On failure, changes are not accepted, so the pending edits stay marked for a later
            // save.
            if (result)
                AcceptChanges();
            return result;
        }
        #endregion

        #region IPlaylists Members
        /// <summary>
        /// id must be a boxed int; any other boxed type throws InvalidCastException on the unboxing
        /// cast.
        /// </summary>
        IPlaylist IPlaylists.Find(object id)
        {
            return Find((int)id);
        }

        public Playlist Find(int id)
        {
            foreach (Playlist p in this)
            {
                if (p.Id == id)
                    return p;
            }
            return null;
        }

        /// <summary>
        /// The playlist gets ++maxId, so ids keep rising even after deletions, and a deleted id is
        /// not reused by later adds.
        /// </summary>
        public IPlaylist Add(string name)
        {
            Playlist playlist = new Playlist(this, name);
            playlist.Id = ++maxId;
            base.Add(playlist);
            return playlist;
        }
        #endregion
    }
}
