using System;
using System.ComponentModel;
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Root of the favorites backup, grouped by folder.
    /// </summary>
    internal class FavoriteContent
    {
        [Obfuscation]
        public FavoriteFolderRecord[] Folders;
    }

    internal class FavoriteFolderRecord : BaseFolderRecord
    {
        [Obfuscation]
        public long Id;

        /// <summary>
        /// DefaultFolderId and CoverMediaId hold ids of other records; nothing here checks that
        /// they exist.
        /// </summary>
        [Obfuscation]
        public long DefaultFolderId;

        [Obfuscation]
        public long CoverMediaId;

        [Obfuscation]
        public FavoriteSubClass SubClass;

        [Obfuscation]
        public FavoriteItemRecord[] Items;
    }

    internal class FavoriteItemRecord : DataRecord
    {
        [Obfuscation]
        public long Id;

        /// <summary>
        /// FolderId matches the owning FavoriteFolderRecord.Id, and MediaId points to a media
        /// record stored elsewhere.
        /// </summary>
        [Obfuscation]
        public long FolderId;

        [Obfuscation]
        public long MediaId;
    }

    internal class PlaylistContent
    {
        [Obfuscation]
        public PlaylistRecord[] Playlists;
    }

    /// <summary>
    /// Playlists form a tree through ParentId, with each playlist's items nested under it.
    /// </summary>
    internal class PlaylistRecord : BaseFolderRecord
    {
        [Obfuscation]
        public long Id;

        [Obfuscation]
        public long ParentId;

        [Obfuscation]
        public PlaylistType Type;

        [Obfuscation, DefaultValue(0)]
        public int PlayOrder;

        /// <summary>
        /// Kept as opaque bytes and written as base64; nothing here reads their contents.
        /// </summary>
        [Obfuscation]
        public byte[] SmartCriteria;

        [Obfuscation]
        public byte[] SmartInfo;

        /// <summary>
        /// A DateTime parsed from an empty string is treated as the "unset" default, so an unset
        /// time is omitted when written.
        /// </summary>
        [Obfuscation, DefaultValue(typeof(DateTime), "")]
        public DateTime AddedTime;

        [Obfuscation, DefaultValue(typeof(DateTime), "")]
        public DateTime ModifiedTime;

        [Obfuscation]
        public PlaylistItemRecord[] Items;
    }

    internal class PlaylistItemRecord : DataRecord
    {
        [Obfuscation]
        public long Id;

        [Obfuscation]
        public long MediaId;

        /// <summary>
        /// Order gives the position within the playlist; 0 is the default and is not written.
        /// </summary>
        [Obfuscation, DefaultValue(0)]
        public int Order;
    }
}
