using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM
{
    /// <summary>
    /// Media kinds as the iTunes database stores them on a track. Podcasts, music videos, TV
    /// shows and iTunes U each have two values (audio and video form, or the older and newer
    /// players' value).
    /// </summary>
    internal enum ITUNESDB_MEDIA_CATEGORY
    {
        MEDIA_MUSIC = 0x1,
        MEDIA_MOVIE = 0x2,
        MEDIA_PODCAST = 0x4,
        MEDIA_PODCAST_VIDEO = 0x6,
        MEDIA_AUDIOBOOK = 0x8,
        MEDIA_MUSIC_VIDEO = 0x20,
        MEDIA_MUSIC_VIDEO_1 = 0x22,
        MEDIA_TV_EPISODE = 0x40,
        MEDIA_TV_EPISODE_CLASSIC = 0x42,
        MEDIA_HOME_VIDEO = 0x400,
        MEDIA_ITUNESU = 0x200001,
        MEDIA_ITUNESU_NANO6 = 0x200000,
        MEDIA_ITUNESU_VIDEO = 0x200002,
    }

    /// <summary>
    /// The numbers of one track of the database. Times are seconds since 1904-01-01, 0 when
    /// unset; length is in milliseconds and ratings run from 0 to 100 (20 a star).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct MEDIA
    {
        public long pid;
        public uint filetype;
        public uint category;
        public uint codingType;
        public uint filesize;
        public uint length;
        public uint bitrate;
        public uint sampleRate;
        public uint year;
        public uint TrackNumber;
        public uint TotalTracks;
        public uint DiscNumber;
        public uint TotalDisc;
        public uint playCount;
        public uint Skipcount;
        public uint StartRating;
        public uint AlbumStars;
        public int Volume;
        public int BPM;
        public uint addtime;
        public uint modifytime;
        public uint LastPlayedTime;
        public uint LastSkipped;
        public uint ReleaseData;
        public uint Purchased;
        public uint MediaType;
        public uint MovieFileFlag;
        public uint SeasonNumber;
        public uint EpisodeNumber;
        public int Skip_when_shuffling;
        public int Remember_playback_position;
        public int Compilation;
        public uint HasArtwork;
        public uint ArtworkId;
        public uint ArtworkSize;
    }

    /// <summary>
    /// One playlist of the database, as GetPlayList gives it.
    /// </summary>
    internal struct MEDIA_PLAYLIST
    {
        public long pid;
        public int isMasterPlaylistflag;
        public int listSortOrder;
        public int podcastFlag;
        public int groupFlag;
        public long parent_pid;
        public int timeStamp1;
        public int distinguished;
        public int isUserFlag;
        public int timeStamp2;
        public string name;
        public int itemCount;
        public int issmart;
    }

    /// <summary>
    /// A track with its text tags.
    /// </summary>
    internal class iTunesDB_Track
    {
        public MEDIA ituensdb_track;
        public string title = string.Empty;
        public string path = string.Empty;
        public string album = string.Empty;
        public string artist = string.Empty;
        public string genre = string.Empty;
        public string kind = string.Empty;
        public string comments = string.Empty;
        public string category = string.Empty;
        public string composer = string.Empty;
        public string grouping = string.Empty;
        public string description = string.Empty;
        public string EpisodeShow = string.Empty;
        public string EpisodeID = string.Empty;
        public string albumartist = string.Empty;
    }
}
