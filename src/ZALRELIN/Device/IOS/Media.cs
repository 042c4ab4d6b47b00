using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Text properties of a media row. The names are the keys of the property dictionary.
    /// </summary>
    public enum MediaPropertyKind
    {
        Title,
        Artist,
        Album,
        AlbumArtist,
        Genre,
        Composer,
        Description,
        Comments,
        Kind,
        UserType,
        EpisodeShow,
        EpisodeID,
        FeedURL,
        SortName,
        SortArtist,
        SortAlbum,
        SortAlbumArtist,
        SortComposer,
    }

    /// <summary>
    /// Where a media row came from.
    /// </summary>
    public enum SyncSource
    {
        /// <summary>
        /// Added to the device from this computer (or by this program).
        /// </summary>
        Local = 0,
        /// <summary>
        /// Put on the device by the player's own sync.
        /// </summary>
        Synced = 1,
    }

    /// <summary>
    /// Text properties of a media row by kind. Add replaces a value already stored under the
    /// kind, so reading a database row twice does not fail.
    /// </summary>
    public interface IMediaPropertyDictionary : IEnumerable<KeyValuePair<MediaPropertyKind, string>>
    {
        string this[MediaPropertyKind kind] { get; set; }

        int Count { get; }

        void Add(MediaPropertyKind kind, string value);

        bool TryGetValue(MediaPropertyKind kind, out string value);

        bool ContainsKey(MediaPropertyKind kind);

        bool Remove(MediaPropertyKind kind);
    }

    internal class MediaPropertyDictionary : IMediaPropertyDictionary
    {
        private readonly Dictionary<MediaPropertyKind, string> values = new Dictionary<MediaPropertyKind, string>();

        /// <summary>
        /// A kind with no value reads as null, like a missing tag.
        /// </summary>
        public string this[MediaPropertyKind kind]
        {
            get
            {
                string value;
                values.TryGetValue(kind, out value);
                return value;
            }
            set { values[kind] = value; }
        }

        public int Count
        {
            get { return values.Count; }
        }

        public void Add(MediaPropertyKind kind, string value)
        {
            values[kind] = value;
        }

        public bool TryGetValue(MediaPropertyKind kind, out string value)
        {
            return values.TryGetValue(kind, out value);
        }

        public bool ContainsKey(MediaPropertyKind kind)
        {
            return values.ContainsKey(kind);
        }

        public bool Remove(MediaPropertyKind kind)
        {
            return values.Remove(kind);
        }

        public IEnumerator<KeyValuePair<MediaPropertyKind, string>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }
    }

    /// <summary>
    /// One row of a device media database (a track or a video). The names shown in lists (title,
    /// artist, album, album artist, genre, composer) live in Properties, so a row read from the
    /// database and an item built from it show the same text. Duration is in milliseconds and
    /// the dates are local times, DateTime.MinValue when unset.
    /// </summary>
    internal class Media
    {
        private readonly MediaPropertyDictionary properties = new MediaPropertyDictionary();

        public long Id { get; set; }

        public string Path { get; set; }

        public long FileSize { get; set; }

        /// <summary>
        /// Length in milliseconds.
        /// </summary>
        public double Duration { get; set; }

        public Size Resolution { get; set; }

        public DateTime AddedTime { get; set; }

        public DateTime ModifiedTime { get; set; }

        public DateTime ReleasedDate { get; set; }

        public DateTime PurchasedDate { get; set; }

        public DateTime LastPlayDate { get; set; }

        public DateTime LastSkipDate { get; set; }

        public MediaDBCategoryType Category { get; set; }

        public MediaDBType MediaType { get; set; }

        /// <summary>
        /// The raw media kind the database stores for the row.
        /// </summary>
        public int MediaKind { get; set; }

        public int Year { get; set; }

        public int Season { get; set; }

        public int EpisodeNumber { get; set; }

        public int Rating { get; set; }

        public int AlbumRating { get; set; }

        public int PlayCountUser { get; set; }

        public int PlayCountRecent { get; set; }

        public int SkipCountUser { get; set; }

        public int SkipCountRecent { get; set; }

        public int SampleRate { get; set; }

        public int Bitrate { get; set; }

        public int BPM { get; set; }

        public int Volume { get; set; }

        public int TrackNumber { get; set; }

        public int TrackCount { get; set; }

        public int DiscNumber { get; set; }

        public int DiscCount { get; set; }

        public bool Compilation { get; set; }

        public int SkipWhenShuffling { get; set; }

        public int RememberPlaybackPosition { get; set; }

        public SyncSource Source { get; set; }

        /// <summary>
        /// True for rows the player's own sync put on the device.
        /// </summary>
        public bool IsSynced
        {
            get { return Source == SyncSource.Synced; }
        }

        public string Description { get; set; }

        public string Comments { get; set; }

        public string Name
        {
            get { return properties[MediaPropertyKind.Title]; }
            set { properties[MediaPropertyKind.Title] = value; }
        }

        public string Artist
        {
            get { return properties[MediaPropertyKind.Artist]; }
            set { properties[MediaPropertyKind.Artist] = value; }
        }

        public string Album
        {
            get { return properties[MediaPropertyKind.Album]; }
            set { properties[MediaPropertyKind.Album] = value; }
        }

        public string AlbumArtist
        {
            get { return properties[MediaPropertyKind.AlbumArtist]; }
            set { properties[MediaPropertyKind.AlbumArtist] = value; }
        }

        public string Genre
        {
            get { return properties[MediaPropertyKind.Genre]; }
            set { properties[MediaPropertyKind.Genre] = value; }
        }

        public string Composer
        {
            get { return properties[MediaPropertyKind.Composer]; }
            set { properties[MediaPropertyKind.Composer] = value; }
        }

        public string FeedURL
        {
            get { return properties[MediaPropertyKind.FeedURL]; }
            set { properties[MediaPropertyKind.FeedURL] = value; }
        }

        public IMediaPropertyDictionary Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// A kind with no value reads as an empty string.
        /// </summary>
        protected string GetValue(MediaPropertyKind kind)
        {
            string value;
            if (properties.TryGetValue(kind, out value) && value != null)
            {
                return value;
            }
            return string.Empty;
        }
    }
}
