// Managed stand-in for the player-database component behind the iTunesCDB interface (the native
// engine that can't be had here). It reads and writes the iTunes database of iPods: the mhbd
// file of chunks (tracks mhlt/mhit, playlists mhlp/mhyp/mhip, albums mhla/mhia, artists
// mhli/mhii, text mhod), little-endian, and the zlib-compressed iTunesCDB form of the later
// nanos. What it can't do it answers with E_NOTIMPL: the checksums the newer players demand
// (hash58, hash72, hashAB), their cbk file and the nano SQLite library.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace ZALRELIN.Device.IOS.COM
{
    internal class ManagediTunesCDB : iTunesCDB
    {
        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_INVALIDARG = unchecked((int)0x80070057);

        private const int MHBD_HEADER = 0xBC;
        private const int MHSD_HEADER = 0x60;
        private const int LIST_HEADER = 0x5C;
        private const int MHIT_HEADER = 0x184;
        private const int MHOD_HEADER = 0x18;
        private const int MHYP_HEADER = 0x6C;
        private const int MHIP_HEADER = 0x4C;
        private const int MHIA_HEADER = 0x58;
        private const int MHII_HEADER = 0x50;
        private const int DB_VERSION = 0x19;
        private const int MHBD_COMPRESSED_OFFSET = 0xA8;

        /// <summary>
        /// Text mhod of a playlist holding its smart rules as written by GetSmartCriteria.
        /// </summary>
        private const int MHOD_SMART_TEXT = 152;
        private const int MHOD_POSITION = 100;
        private const int MHOD_ARTIST_NAME = 300;

        private class Track
        {
            public MEDIA Media;
            public ListType NodeType = ListType.Media;
            public readonly SortedDictionary<int, string> Strings = new SortedDictionary<int, string>();
        }

        private class Playlist
        {
            public long Pid;
            public bool IsMaster;
            public bool IsSmart;
            public int SortOrder;
            public int PodcastFlag;
            public int GroupFlag;
            public long ParentPid;
            public int TimeStamp1;
            public int Distinguished;
            public int IsUser;
            public int TimeStamp2;
            public string Name = string.Empty;
            public string SmartCriteria = string.Empty;
            public readonly List<long> Items = new List<long>();
        }

        private class Album
        {
            public long Pid;
            public int Kind;
            public int ArtworkStatus;
            public long ArtworkItemId;
            public readonly SortedDictionary<int, string> Strings = new SortedDictionary<int, string>();
        }

        private class Artist
        {
            public long Pid;
            public string Name = string.Empty;
        }

        private readonly List<Track> tracks = new List<Track>();
        private readonly List<Playlist> playlists = new List<Playlist>();
        private readonly List<Album> albums = new List<Album>();
        private readonly List<Artist> artists = new List<Artist>();
        private long databaseId = NewId();
        private bool compressed;
        private byte[] writeBuffer;
        private byte[] printBuffer;

        #region Parse and write

        public int Parse(byte[] buffer, int size, iTunesCDBVersion cdbVersion, int itunescdb)
        {
            if (buffer == null || size < MHBD_HEADER || size > buffer.Length)
            {
                return E_INVALIDARG;
            }
            try
            {
                if (Tag(buffer, 0) != "mhbd")
                {
                    return E_FAIL;
                }
                int headerLength = ReadInt(buffer, 4);
                bool isCompressed = itunescdb != 0 || (headerLength > MHBD_COMPRESSED_OFFSET + 2 && ReadShort(buffer, MHBD_COMPRESSED_OFFSET) == 1);
                byte[] data = buffer;
                int end = size;
                if (isCompressed)
                {
                    byte[] body = Inflate(buffer, headerLength, size - headerLength);
                    data = new byte[headerLength + body.Length];
                    Buffer.BlockCopy(buffer, 0, data, 0, headerLength);
                    Buffer.BlockCopy(body, 0, data, headerLength, body.Length);
                    end = data.Length;
                }

                tracks.Clear();
                playlists.Clear();
                albums.Clear();
                artists.Clear();
                compressed = isCompressed;
                databaseId = ReadLong(data, 0x18);

                Dictionary<uint, long> pidById = new Dictionary<uint, long>();
                List<Playlist> podcastLists = null;
                int children = ReadInt(data, 0x14);
                int offset = headerLength;
                for (int i = 0; i < children && offset + MHSD_HEADER <= end; i++)
                {
                    if (Tag(data, offset) != "mhsd")
                    {
                        return E_FAIL;
                    }
                    int sectionLength = ReadInt(data, offset + 8);
                    int type = ReadInt(data, offset + 12);
                    int listOffset = offset + ReadInt(data, offset + 4);
                    switch (type)
                    {
                        case 1:
                            ParseTracks(data, listOffset, pidById);
                            break;
                        case 2:
                            playlists.AddRange(ParsePlaylists(data, listOffset, pidById));
                            break;
                        case 3:
                            podcastLists = ParsePlaylists(data, listOffset, pidById);
                            break;
                        case 4:
                            ParseAlbums(data, listOffset);
                            break;
                        case 8:
                            ParseArtists(data, listOffset);
                            break;
                    }
                    offset += sectionLength;
                }
                // Players that only wrote the podcast form of the playlists still have them.
                if (playlists.Count == 0 && podcastLists != null)
                {
                    playlists.AddRange(podcastLists);
                }
                return S_OK;
            }
            catch (Exception)
            {
                return E_FAIL;
            }
        }

        public int WriteSize(string uniqueDeviceId, HashVersion hashVersion, out int size)
        {
            size = 0;
            if (hashVersion != HashVersion.NoHash)
            {
                return E_NOTIMPL;
            }
            writeBuffer = Build();
            size = writeBuffer.Length;
            return S_OK;
        }

        public int Write(int HashVersion, byte[] buffer, int size)
        {
            if (HashVersion != (int)COM.HashVersion.NoHash)
            {
                return E_NOTIMPL;
            }
            if (writeBuffer == null)
            {
                writeBuffer = Build();
            }
            if (buffer == null || size < writeBuffer.Length || buffer.Length < writeBuffer.Length)
            {
                return E_INVALIDARG;
            }
            Buffer.BlockCopy(writeBuffer, 0, buffer, 0, writeBuffer.Length);
            return S_OK;
        }

        public int PrintfSize(out int size)
        {
            printBuffer = Print();
            size = printBuffer.Length;
            return S_OK;
        }

        public int Printf(byte[] buffer, int size)
        {
            if (printBuffer == null)
            {
                printBuffer = Print();
            }
            if (buffer == null || size < printBuffer.Length || buffer.Length < printBuffer.Length)
            {
                return E_INVALIDARG;
            }
            Buffer.BlockCopy(printBuffer, 0, buffer, 0, printBuffer.Length);
            return S_OK;
        }

        public int ReleaseBuffer()
        {
            writeBuffer = null;
            printBuffer = null;
            return S_OK;
        }

        /// <summary>
        /// Starts an empty database; the later nanos (5G to 7G) keep it compressed.
        /// </summary>
        public int CreateNewiTunesCDB(iTunesCDBVersion iOSiPod, DevType ntype)
        {
            tracks.Clear();
            playlists.Clear();
            albums.Clear();
            artists.Clear();
            databaseId = NewId();
            compressed = ntype == DevType.Nano5 || ntype == DevType.Nano6 || ntype == DevType.Nano7;
            writeBuffer = null;
            return S_OK;
        }

        public int GetCBKSize(byte[] buffer, int length, string uniqueDevId, out int size, int HashVersion)
        {
            size = 0;
            return E_NOTIMPL;
        }

        public int GetCBK(byte[] buffer, int length)
        {
            return E_NOTIMPL;
        }

        public int CreateiPodNanoSQLite(string saveDir, DevType ntype)
        {
            return E_NOTIMPL;
        }

        public int ModifyMediaPlayOrder(long pid, int nType, byte[] buffer)
        {
            return E_NOTIMPL;
        }

        #endregion

        #region Tracks

        public int AddList(long pid, ListType nodeType, int extension, int extensionId, int modifiedTime, int size, int length,
            int trackNumber, int year, int bitRate, int sampleRate, int dataAdded, int hasArtWork, int codingType,
            int movieFileFlag, int category, int dateReleased, int ArtworkID, int ArtworkSize)
        {
            if (FindTrack(pid) != null)
            {
                return E_INVALIDARG;
            }
            Track track = new Track();
            track.NodeType = nodeType;
            track.Media.pid = pid;
            track.Media.filetype = (uint)extension;
            track.Media.category = (uint)extensionId;
            track.Media.modifytime = (uint)modifiedTime;
            track.Media.filesize = (uint)size;
            track.Media.length = (uint)length;
            track.Media.TrackNumber = (uint)trackNumber;
            track.Media.year = (uint)year;
            track.Media.bitrate = (uint)bitRate;
            track.Media.sampleRate = (uint)sampleRate;
            track.Media.addtime = (uint)dataAdded;
            track.Media.HasArtwork = (uint)hasArtWork;
            track.Media.codingType = (uint)codingType;
            track.Media.MovieFileFlag = (uint)movieFileFlag;
            track.Media.MediaType = (uint)category;
            track.Media.ReleaseData = (uint)dateReleased;
            track.Media.ArtworkId = (uint)ArtworkID;
            track.Media.ArtworkSize = (uint)ArtworkSize;
            tracks.Add(track);
            writeBuffer = null;
            return S_OK;
        }

        public int AddListName(long pid, ListType nodeType, int type, string name)
        {
            return EditListName(pid, nodeType, type, name);
        }

        public int EditListName(long pid, ListType nodeType, int type, string name)
        {
            Track track = FindTrack(pid);
            if (track == null)
            {
                return E_INVALIDARG;
            }
            if (string.IsNullOrEmpty(name))
            {
                track.Strings.Remove(type);
            }
            else
            {
                track.Strings[type] = name;
            }
            writeBuffer = null;
            return S_OK;
        }

        /// <summary>
        /// Removes the track and its entries in every playlist.
        /// </summary>
        public int DelList(long pid, ListType nodeType)
        {
            Track track = FindTrack(pid);
            if (track == null)
            {
                return E_INVALIDARG;
            }
            tracks.Remove(track);
            foreach (Playlist playlist in playlists)
            {
                playlist.Items.RemoveAll(item => item == pid);
            }
            writeBuffer = null;
            return S_OK;
        }

        /// <summary>
        /// nType is a CDBMediaHeadSign: the id (pid), track number, year or play count.
        /// </summary>
        public int EditMediaHeadTag(long pid, ListType NodeType, int nType, long newInfo)
        {
            Track track = FindTrack(pid);
            if (track == null)
            {
                return E_INVALIDARG;
            }
            switch ((CDBMediaHeadSign)nType)
            {
                case CDBMediaHeadSign.Id:
                    if (FindTrack(newInfo) != null)
                    {
                        return E_INVALIDARG;
                    }
                    track.Media.pid = newInfo;
                    foreach (Playlist playlist in playlists)
                    {
                        for (int i = 0; i < playlist.Items.Count; i++)
                        {
                            if (playlist.Items[i] == pid)
                            {
                                playlist.Items[i] = newInfo;
                            }
                        }
                    }
                    break;
                case CDBMediaHeadSign.TrackNumber:
                    track.Media.TrackNumber = (uint)newInfo;
                    break;
                case CDBMediaHeadSign.Year:
                    track.Media.year = (uint)newInfo;
                    break;
                case CDBMediaHeadSign.PlayCount:
                    track.Media.playCount = (uint)newInfo;
                    break;
                default:
                    return E_INVALIDARG;
            }
            writeBuffer = null;
            return S_OK;
        }

        /// <summary>
        /// Returns the number of tracks of that media kind.
        /// </summary>
        public int GetMediaTypeCount(int MediaType)
        {
            int count = 0;
            foreach (Track track in tracks)
            {
                if (track.Media.MediaType == (uint)MediaType)
                {
                    count++;
                }
            }
            return count;
        }

        public int GetMediaCounts()
        {
            return tracks.Count;
        }

        /// <summary>
        /// strother holds the text tags, each as the mhod type, U+001F and the text, the tags
        /// separated by U+001E.
        /// </summary>
        public int GetMediaTrack(int nIndex, out MEDIA mhod_track, out string strother)
        {
            mhod_track = new MEDIA();
            strother = string.Empty;
            if (nIndex < 0 || nIndex >= tracks.Count)
            {
                return E_INVALIDARG;
            }
            Track track = tracks[nIndex];
            mhod_track = track.Media;
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<int, string> pair in track.Strings)
            {
                if (text.Length > 0)
                {
                    text.Append('\u001E');
                }
                text.Append(pair.Key).Append('\u001F').Append(pair.Value);
            }
            strother = text.ToString();
            return S_OK;
        }

        public int GetMediaTrackByPid(long pid, out MEDIA track)
        {
            Track found = FindTrack(pid);
            track = found == null ? new MEDIA() : found.Media;
            return found == null ? E_INVALIDARG : S_OK;
        }

        #endregion

        #region Albums and artists

        public int AddAlbumList(long pid, int kind, int artwork_starus, long artworkItemId)
        {
            if (FindAlbum(pid) != null)
            {
                return E_INVALIDARG;
            }
            Album album = new Album();
            album.Pid = pid;
            album.Kind = kind;
            album.ArtworkStatus = artwork_starus;
            album.ArtworkItemId = artworkItemId;
            albums.Add(album);
            writeBuffer = null;
            return S_OK;
        }

        public int AddAlbumListName(long pid, int type, string name)
        {
            Album album = FindAlbum(pid);
            if (album == null)
            {
                return E_INVALIDARG;
            }
            album.Strings[type] = name ?? string.Empty;
            writeBuffer = null;
            return S_OK;
        }

        public int DelAlbumList(long pid)
        {
            Album album = FindAlbum(pid);
            if (album == null)
            {
                return E_INVALIDARG;
            }
            albums.Remove(album);
            writeBuffer = null;
            return S_OK;
        }

        public int GetAblumArtworkpid(long id2, out long artworkpid)
        {
            Album album = FindAlbum(id2);
            artworkpid = album == null ? 0 : album.ArtworkItemId;
            return album == null ? E_INVALIDARG : S_OK;
        }

        public int AddArtistList(long pid)
        {
            if (FindArtist(pid) != null)
            {
                return E_INVALIDARG;
            }
            Artist artist = new Artist();
            artist.Pid = pid;
            artists.Add(artist);
            writeBuffer = null;
            return S_OK;
        }

        public int AddArtistListName(long pid, string name)
        {
            Artist artist = FindArtist(pid);
            if (artist == null)
            {
                return E_INVALIDARG;
            }
            artist.Name = name ?? string.Empty;
            writeBuffer = null;
            return S_OK;
        }

        public int DelArtistList(long pid)
        {
            Artist artist = FindArtist(pid);
            if (artist == null)
            {
                return E_INVALIDARG;
            }
            artists.Remove(artist);
            writeBuffer = null;
            return S_OK;
        }

        #endregion

        #region Playlists

        public int GetDefaultPlayListPid(out long pid)
        {
            foreach (Playlist playlist in playlists)
            {
                if (playlist.IsMaster)
                {
                    pid = playlist.Pid;
                    return S_OK;
                }
            }
            pid = 0;
            return E_FAIL;
        }

        public int GetPlayListCount(out int size)
        {
            size = playlists.Count;
            return S_OK;
        }

        public int GetPlayListPid(int index, out long pid)
        {
            if (index < 0 || index >= playlists.Count)
            {
                pid = 0;
                return E_INVALIDARG;
            }
            pid = playlists[index].Pid;
            return S_OK;
        }

        public int GetPlayList(long pid, out int isMasterPlaylistflag, out int listSortOrder, out int podcastFlag, out int groupFlag,
            out long parent_pid, out int timeStamp1, out int distinguished, out int isUserFlag, out int timeStamp2,
            ref string name, out int itemCount, out int issmart)
        {
            Playlist playlist = FindPlaylist(pid);
            if (playlist == null)
            {
                isMasterPlaylistflag = listSortOrder = podcastFlag = groupFlag = timeStamp1 = distinguished = isUserFlag = timeStamp2 = itemCount = issmart = 0;
                parent_pid = 0;
                return E_INVALIDARG;
            }
            isMasterPlaylistflag = playlist.IsMaster ? 1 : 0;
            listSortOrder = playlist.SortOrder;
            podcastFlag = playlist.PodcastFlag;
            groupFlag = playlist.GroupFlag;
            parent_pid = playlist.ParentPid;
            timeStamp1 = playlist.TimeStamp1;
            distinguished = playlist.Distinguished;
            isUserFlag = playlist.IsUser;
            timeStamp2 = playlist.TimeStamp2;
            name = playlist.Name;
            itemCount = playlist.Items.Count;
            issmart = playlist.IsSmart ? 1 : 0;
            return S_OK;
        }

        public int EditPlayListName(long pid, string name)
        {
            Playlist playlist = FindPlaylist(pid);
            if (playlist == null)
            {
                return E_INVALIDARG;
            }
            playlist.Name = name ?? string.Empty;
            writeBuffer = null;
            return S_OK;
        }

        public int GetPlayListItemCount(long pid, out int count)
        {
            Playlist playlist = FindPlaylist(pid);
            count = playlist == null ? 0 : playlist.Items.Count;
            return playlist == null ? E_INVALIDARG : S_OK;
        }

        public int GetPlayListItem(long pid, int index, out long item_pid)
        {
            Playlist playlist = FindPlaylist(pid);
            if (playlist == null || index < 0 || index >= playlist.Items.Count)
            {
                item_pid = 0;
                return E_INVALIDARG;
            }
            item_pid = playlist.Items[index];
            return S_OK;
        }

        /// <summary>
        /// The master playlist always comes first; a second master is refused.
        /// </summary>
        public int AddPlayList(long pid, int isMasterPlaylistflag, int IsSmart, int listSortOrder, int podcastFlag, int groupFlag,
            long parent_pid, int timeStamp1, int distinguished, int isUserFlag, int timeStamp2, string name)
        {
            if (FindPlaylist(pid) != null)
            {
                return E_INVALIDARG;
            }
            Playlist playlist = new Playlist();
            playlist.Pid = pid;
            playlist.IsMaster = isMasterPlaylistflag != 0;
            playlist.IsSmart = IsSmart != 0;
            playlist.SortOrder = listSortOrder;
            playlist.PodcastFlag = podcastFlag;
            playlist.GroupFlag = groupFlag;
            playlist.ParentPid = parent_pid;
            playlist.TimeStamp1 = timeStamp1;
            playlist.Distinguished = distinguished;
            playlist.IsUser = isUserFlag;
            playlist.TimeStamp2 = timeStamp2;
            playlist.Name = name ?? string.Empty;
            if (playlist.IsMaster)
            {
                long masterPid;
                if (GetDefaultPlayListPid(out masterPid) == S_OK)
                {
                    return E_INVALIDARG;
                }
                playlists.Insert(0, playlist);
            }
            else
            {
                playlists.Add(playlist);
            }
            writeBuffer = null;
            return S_OK;
        }

        public int DelPlayList(long pid)
        {
            Playlist playlist = FindPlaylist(pid);
            if (playlist == null || playlist.IsMaster)
            {
                return E_INVALIDARG;
            }
            playlists.Remove(playlist);
            writeBuffer = null;
            return S_OK;
        }

        /// <summary>
        /// A playlist holds a track once, and only a track of the database.
        /// </summary>
        public int AddPlayListItem(long pid, long itemId)
        {
            Playlist playlist = FindPlaylist(pid);
            if (playlist == null || FindTrack(itemId) == null)
            {
                return E_INVALIDARG;
            }
            if (!playlist.Items.Contains(itemId))
            {
                playlist.Items.Add(itemId);
                writeBuffer = null;
            }
            return S_OK;
        }

        public int DelPlayListItem(long pid, long itemId)
        {
            Playlist playlist = FindPlaylist(pid);
            if (playlist == null || !playlist.Items.Remove(itemId))
            {
                return E_INVALIDARG;
            }
            writeBuffer = null;
            return S_OK;
        }

        public int GetSmartCriteria(long pid, int IsSmart, out string SmartCriteria)
        {
            Playlist playlist = FindPlaylist(pid);
            SmartCriteria = playlist == null ? string.Empty : playlist.SmartCriteria;
            return playlist == null ? E_INVALIDARG : S_OK;
        }

        #endregion

        #region Lookups

        private Track FindTrack(long pid)
        {
            foreach (Track track in tracks)
            {
                if (track.Media.pid == pid)
                {
                    return track;
                }
            }
            return null;
        }

        private Playlist FindPlaylist(long pid)
        {
            foreach (Playlist playlist in playlists)
            {
                if (playlist.Pid == pid)
                {
                    return playlist;
                }
            }
            return null;
        }

        private Album FindAlbum(long pid)
        {
            foreach (Album album in albums)
            {
                if (album.Pid == pid)
                {
                    return album;
                }
            }
            return null;
        }

        private Artist FindArtist(long pid)
        {
            foreach (Artist artist in artists)
            {
                if (artist.Pid == pid)
                {
                    return artist;
                }
            }
            return null;
        }

        private static long NewId()
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            return BitConverter.ToInt64(bytes, 0);
        }

        #endregion

        #region Reading chunks

        private void ParseTracks(byte[] data, int offset, Dictionary<uint, long> pidById)
        {
            if (Tag(data, offset) != "mhlt")
            {
                throw new InvalidDataException("mhlt expected");
            }
            int count = ReadInt(data, offset + 8);
            offset += ReadInt(data, offset + 4);
            for (int i = 0; i < count; i++)
            {
                if (Tag(data, offset) != "mhit")
                {
                    throw new InvalidDataException("mhit expected");
                }
                int header = ReadInt(data, offset + 4);
                int total = ReadInt(data, offset + 8);
                int mhods = ReadInt(data, offset + 12);
                Track track = new Track();
                MEDIA m = new MEDIA();
                uint id = (uint)ReadInt(data, offset + 0x10);
                m.filetype = (uint)ReadInt(data, offset + 0x18);
                m.codingType = data[offset + 0x1C];
                m.Compilation = data[offset + 0x1E];
                m.StartRating = data[offset + 0x1F];
                m.modifytime = (uint)ReadInt(data, offset + 0x20);
                m.filesize = (uint)ReadInt(data, offset + 0x24);
                m.length = (uint)ReadInt(data, offset + 0x28);
                m.TrackNumber = (uint)ReadInt(data, offset + 0x2C);
                m.TotalTracks = (uint)ReadInt(data, offset + 0x30);
                m.year = (uint)ReadInt(data, offset + 0x34);
                m.bitrate = (uint)ReadInt(data, offset + 0x38);
                m.sampleRate = (uint)ReadInt(data, offset + 0x3C) >> 16;
                m.Volume = ReadInt(data, offset + 0x40);
                m.playCount = (uint)ReadInt(data, offset + 0x50);
                m.LastPlayedTime = (uint)ReadInt(data, offset + 0x58);
                m.DiscNumber = (uint)ReadInt(data, offset + 0x5C);
                m.TotalDisc = (uint)ReadInt(data, offset + 0x60);
                m.addtime = (uint)ReadInt(data, offset + 0x68);
                m.pid = ReadLong(data, offset + 0x70);
                m.BPM = ReadShort(data, offset + 0x7A);
                m.ArtworkSize = (uint)ReadInt(data, offset + 0x80);
                m.ReleaseData = (uint)ReadInt(data, offset + 0x8C);
                m.Skipcount = (uint)ReadInt(data, offset + 0x9C);
                m.LastSkipped = (uint)ReadInt(data, offset + 0xA0);
                m.HasArtwork = data[offset + 0xA4];
                m.Skip_when_shuffling = data[offset + 0xA5];
                m.Remember_playback_position = data[offset + 0xA6];
                m.MovieFileFlag = data[offset + 0xB1];
                if (header >= 0xDC)
                {
                    m.MediaType = (uint)ReadInt(data, offset + 0xD0);
                    m.SeasonNumber = (uint)ReadInt(data, offset + 0xD4);
                    m.EpisodeNumber = (uint)ReadInt(data, offset + 0xD8);
                }
                if (header >= MHIT_HEADER)
                {
                    m.AlbumStars = (uint)ReadInt(data, offset + 0x120);
                    m.Purchased = (uint)ReadInt(data, offset + 0x124);
                    m.category = (uint)ReadInt(data, offset + 0x128);
                    m.ArtworkId = (uint)ReadInt(data, offset + 0x160);
                }
                if (m.MediaType == 0)
                {
                    // Older players leave the kind out: audio unless it is a movie file.
                    m.MediaType = m.MovieFileFlag != 0 ? (uint)ITUNESDB_MEDIA_CATEGORY.MEDIA_MOVIE : (uint)ITUNESDB_MEDIA_CATEGORY.MEDIA_MUSIC;
                }
                track.Media = m;
                ReadStrings(data, offset + header, mhods, track.Strings);
                pidById[id] = m.pid;
                tracks.Add(track);
                offset += total;
            }
        }

        private List<Playlist> ParsePlaylists(byte[] data, int offset, Dictionary<uint, long> pidById)
        {
            List<Playlist> result = new List<Playlist>();
            if (Tag(data, offset) != "mhlp")
            {
                throw new InvalidDataException("mhlp expected");
            }
            int count = ReadInt(data, offset + 8);
            offset += ReadInt(data, offset + 4);
            for (int i = 0; i < count; i++)
            {
                if (Tag(data, offset) != "mhyp")
                {
                    throw new InvalidDataException("mhyp expected");
                }
                int header = ReadInt(data, offset + 4);
                int total = ReadInt(data, offset + 8);
                int mhods = ReadInt(data, offset + 12);
                int items = ReadInt(data, offset + 16);
                Playlist playlist = new Playlist();
                playlist.IsMaster = data[offset + 0x14] != 0;
                playlist.TimeStamp1 = ReadInt(data, offset + 0x18);
                playlist.Pid = ReadLong(data, offset + 0x1C);
                playlist.PodcastFlag = ReadShort(data, offset + 0x2A);
                playlist.SortOrder = ReadInt(data, offset + 0x2C);
                if (header >= MHYP_HEADER)
                {
                    playlist.ParentPid = ReadLong(data, offset + 0x30);
                    playlist.GroupFlag = ReadInt(data, offset + 0x38);
                    playlist.Distinguished = ReadInt(data, offset + 0x3C);
                    playlist.IsUser = ReadInt(data, offset + 0x40);
                    playlist.TimeStamp2 = ReadInt(data, offset + 0x44);
                    playlist.IsSmart = ReadInt(data, offset + 0x48) != 0;
                }
                SortedDictionary<int, string> strings = new SortedDictionary<int, string>();
                int next = ReadStrings(data, offset + header, mhods, strings);
                string text;
                if (strings.TryGetValue(1, out text))
                {
                    playlist.Name = text;
                }
                if (strings.TryGetValue(MHOD_SMART_TEXT, out text))
                {
                    playlist.SmartCriteria = text;
                    playlist.IsSmart = true;
                }
                for (int j = 0; j < items; j++)
                {
                    if (Tag(data, next) != "mhip")
                    {
                        throw new InvalidDataException("mhip expected");
                    }
                    uint trackId = (uint)ReadInt(data, next + 0x18);
                    long pid;
                    if (pidById.TryGetValue(trackId, out pid))
                    {
                        playlist.Items.Add(pid);
                    }
                    next += ReadInt(data, next + 8);
                }
                result.Add(playlist);
                offset += total;
            }
            return result;
        }

        private void ParseAlbums(byte[] data, int offset)
        {
            if (Tag(data, offset) != "mhla")
            {
                return;
            }
            int count = ReadInt(data, offset + 8);
            offset += ReadInt(data, offset + 4);
            for (int i = 0; i < count; i++)
            {
                if (Tag(data, offset) != "mhia")
                {
                    return;
                }
                int header = ReadInt(data, offset + 4);
                Album album = new Album();
                album.Pid = ReadLong(data, offset + 0x14);
                if (header >= MHIA_HEADER)
                {
                    album.Kind = ReadInt(data, offset + 0x1C);
                    album.ArtworkStatus = ReadInt(data, offset + 0x20);
                    album.ArtworkItemId = ReadLong(data, offset + 0x24);
                }
                ReadStrings(data, offset + header, ReadInt(data, offset + 12), album.Strings);
                albums.Add(album);
                offset += ReadInt(data, offset + 8);
            }
        }

        private void ParseArtists(byte[] data, int offset)
        {
            if (Tag(data, offset) != "mhli")
            {
                return;
            }
            int count = ReadInt(data, offset + 8);
            offset += ReadInt(data, offset + 4);
            for (int i = 0; i < count; i++)
            {
                if (Tag(data, offset) != "mhii")
                {
                    return;
                }
                int header = ReadInt(data, offset + 4);
                Artist artist = new Artist();
                artist.Pid = ReadLong(data, offset + 0x14);
                SortedDictionary<int, string> strings = new SortedDictionary<int, string>();
                ReadStrings(data, offset + header, ReadInt(data, offset + 12), strings);
                string name;
                if (strings.TryGetValue(MHOD_ARTIST_NAME, out name))
                {
                    artist.Name = name;
                }
                artists.Add(artist);
                offset += ReadInt(data, offset + 8);
            }
        }

        /// <summary>
        /// Reads count mhods from offset, keeping the text ones; returns the offset after them.
        /// </summary>
        private static int ReadStrings(byte[] data, int offset, int count, IDictionary<int, string> strings)
        {
            for (int i = 0; i < count; i++)
            {
                if (Tag(data, offset) != "mhod")
                {
                    throw new InvalidDataException("mhod expected");
                }
                int header = ReadInt(data, offset + 4);
                int total = ReadInt(data, offset + 8);
                int type = ReadInt(data, offset + 12);
                if (header == MHOD_HEADER && IsTextType(type) && total >= header + 16)
                {
                    int length = ReadInt(data, offset + header + 4);
                    int encoding = ReadInt(data, offset + header + 8);
                    int start = offset + header + 16;
                    if (length >= 0 && start + length <= offset + total)
                    {
                        strings[type] = encoding == 2
                            ? Encoding.UTF8.GetString(data, start, length)
                            : Encoding.Unicode.GetString(data, start, length);
                    }
                }
                offset += total;
            }
            return offset;
        }

        /// <summary>
        /// The mhod types that hold text: track tags (1 to 31, without the binary 17),
        /// album texts (200 to 204), artist names (300) and the smart-rules text.
        /// </summary>
        private static bool IsTextType(int type)
        {
            return (type >= 1 && type <= 31 && type != 17)
                || (type >= 200 && type <= 204)
                || type == MHOD_ARTIST_NAME
                || type == MHOD_SMART_TEXT;
        }

        #endregion

        #region Writing chunks

        private byte[] Build()
        {
            Dictionary<long, uint> idByPid = new Dictionary<long, uint>();
            uint nextId = 1;
            foreach (Track track in tracks)
            {
                idByPid[track.Media.pid] = nextId++;
            }

            MemoryStream body = new MemoryStream();
            WriteSection(body, 1, BuildTracks(idByPid));
            byte[] playlistChunk = BuildPlaylists(idByPid);
            WriteSection(body, 3, playlistChunk);
            WriteSection(body, 2, playlistChunk);
            WriteSection(body, 4, BuildAlbums());
            WriteSection(body, 8, BuildArtists());
            byte[] children = body.ToArray();

            byte[] header = new byte[MHBD_HEADER];
            WriteTag(header, 0, "mhbd");
            WriteInt(header, 4, MHBD_HEADER);
            WriteInt(header, 0x0C, 1);
            WriteInt(header, 0x10, DB_VERSION);
            WriteInt(header, 0x14, 5);
            WriteLong(header, 0x18, databaseId);
            WriteShort(header, 0x20, 2);
            WriteLong(header, 0x48, databaseId);
            header[0x46] = (byte)'e';
            header[0x47] = (byte)'n';

            byte[] payload = children;
            if (compressed)
            {
                WriteShort(header, MHBD_COMPRESSED_OFFSET, 1);
                payload = Deflate(children);
            }
            WriteInt(header, 8, MHBD_HEADER + payload.Length);
            byte[] result = new byte[header.Length + payload.Length];
            Buffer.BlockCopy(header, 0, result, 0, header.Length);
            Buffer.BlockCopy(payload, 0, result, header.Length, payload.Length);
            return result;
        }

        private static void WriteSection(Stream stream, int type, byte[] list)
        {
            byte[] header = new byte[MHSD_HEADER];
            WriteTag(header, 0, "mhsd");
            WriteInt(header, 4, MHSD_HEADER);
            WriteInt(header, 8, MHSD_HEADER + list.Length);
            WriteInt(header, 12, type);
            stream.Write(header, 0, header.Length);
            stream.Write(list, 0, list.Length);
        }

        private static byte[] ListHeader(string tag, int count)
        {
            byte[] header = new byte[LIST_HEADER];
            WriteTag(header, 0, tag);
            WriteInt(header, 4, LIST_HEADER);
            WriteInt(header, 8, count);
            return header;
        }

        private byte[] BuildTracks(Dictionary<long, uint> idByPid)
        {
            MemoryStream stream = new MemoryStream();
            Append(stream, ListHeader("mhlt", tracks.Count));
            foreach (Track track in tracks)
            {
                MEDIA m = track.Media;
                MemoryStream mhods = new MemoryStream();
                int mhodCount = 0;
                foreach (KeyValuePair<int, string> pair in track.Strings)
                {
                    Append(mhods, StringMhod(pair.Key, pair.Value));
                    mhodCount++;
                }
                byte[] h = new byte[MHIT_HEADER];
                WriteTag(h, 0, "mhit");
                WriteInt(h, 4, MHIT_HEADER);
                WriteInt(h, 8, MHIT_HEADER + (int)mhods.Length);
                WriteInt(h, 0x0C, mhodCount);
                WriteInt(h, 0x10, (int)idByPid[m.pid]);
                WriteInt(h, 0x14, 1);
                WriteInt(h, 0x18, (int)m.filetype);
                h[0x1C] = (byte)m.codingType;
                h[0x1D] = (byte)m.codingType;
                h[0x1E] = (byte)m.Compilation;
                h[0x1F] = (byte)m.StartRating;
                WriteInt(h, 0x20, (int)m.modifytime);
                WriteInt(h, 0x24, (int)m.filesize);
                WriteInt(h, 0x28, (int)m.length);
                WriteInt(h, 0x2C, (int)m.TrackNumber);
                WriteInt(h, 0x30, (int)m.TotalTracks);
                WriteInt(h, 0x34, (int)m.year);
                WriteInt(h, 0x38, (int)m.bitrate);
                WriteInt(h, 0x3C, (int)(m.sampleRate << 16));
                WriteInt(h, 0x40, m.Volume);
                WriteInt(h, 0x50, (int)m.playCount);
                WriteInt(h, 0x54, (int)m.playCount);
                WriteInt(h, 0x58, (int)m.LastPlayedTime);
                WriteInt(h, 0x5C, (int)m.DiscNumber);
                WriteInt(h, 0x60, (int)m.TotalDisc);
                WriteInt(h, 0x68, (int)m.addtime);
                WriteLong(h, 0x70, m.pid);
                WriteShort(h, 0x7A, m.BPM);
                WriteShort(h, 0x7C, m.HasArtwork != 0 ? 1 : 0);
                WriteInt(h, 0x80, (int)m.ArtworkSize);
                WriteInt(h, 0x8C, (int)m.ReleaseData);
                WriteInt(h, 0x9C, (int)m.Skipcount);
                WriteInt(h, 0xA0, (int)m.LastSkipped);
                h[0xA4] = (byte)(m.HasArtwork != 0 ? 1 : 2);
                h[0xA5] = (byte)m.Skip_when_shuffling;
                h[0xA6] = (byte)m.Remember_playback_position;
                WriteLong(h, 0xA8, m.pid);
                h[0xB1] = (byte)m.MovieFileFlag;
                WriteInt(h, 0xD0, (int)m.MediaType);
                WriteInt(h, 0xD4, (int)m.SeasonNumber);
                WriteInt(h, 0xD8, (int)m.EpisodeNumber);
                WriteInt(h, 0x120, (int)m.AlbumStars);
                WriteInt(h, 0x124, (int)m.Purchased);
                WriteInt(h, 0x128, (int)m.category);
                WriteInt(h, 0x160, (int)m.ArtworkId);
                Append(stream, h);
                Append(stream, mhods.ToArray());
            }
            return stream.ToArray();
        }

        private byte[] BuildPlaylists(Dictionary<long, uint> idByPid)
        {
            MemoryStream stream = new MemoryStream();
            Append(stream, ListHeader("mhlp", playlists.Count));
            foreach (Playlist playlist in playlists)
            {
                MemoryStream mhods = new MemoryStream();
                int mhodCount = 1;
                Append(mhods, StringMhod(1, playlist.Name));
                if (!string.IsNullOrEmpty(playlist.SmartCriteria))
                {
                    Append(mhods, StringMhod(MHOD_SMART_TEXT, playlist.SmartCriteria));
                    mhodCount++;
                }
                int itemCount = 0;
                for (int i = 0; i < playlist.Items.Count; i++)
                {
                    uint trackId;
                    if (!idByPid.TryGetValue(playlist.Items[i], out trackId))
                    {
                        continue;
                    }
                    byte[] item = new byte[MHIP_HEADER + 0x2C];
                    WriteTag(item, 0, "mhip");
                    WriteInt(item, 4, MHIP_HEADER);
                    WriteInt(item, 8, item.Length);
                    WriteInt(item, 0x0C, 1);
                    WriteInt(item, 0x14, itemCount + 1);
                    WriteInt(item, 0x18, (int)trackId);
                    WriteInt(item, 0x1C, playlist.TimeStamp1);
                    WriteTag(item, MHIP_HEADER, "mhod");
                    WriteInt(item, MHIP_HEADER + 4, MHOD_HEADER);
                    WriteInt(item, MHIP_HEADER + 8, 0x2C);
                    WriteInt(item, MHIP_HEADER + 12, MHOD_POSITION);
                    WriteInt(item, MHIP_HEADER + MHOD_HEADER, itemCount);
                    Append(mhods, item);
                    itemCount++;
                }
                byte[] h = new byte[MHYP_HEADER];
                WriteTag(h, 0, "mhyp");
                WriteInt(h, 4, MHYP_HEADER);
                WriteInt(h, 8, MHYP_HEADER + (int)mhods.Length);
                WriteInt(h, 0x0C, mhodCount);
                WriteInt(h, 0x10, itemCount);
                h[0x14] = (byte)(playlist.IsMaster ? 1 : 0);
                WriteInt(h, 0x18, playlist.TimeStamp1);
                WriteLong(h, 0x1C, playlist.Pid);
                WriteShort(h, 0x28, mhodCount);
                WriteShort(h, 0x2A, playlist.PodcastFlag);
                WriteInt(h, 0x2C, playlist.SortOrder);
                WriteLong(h, 0x30, playlist.ParentPid);
                WriteInt(h, 0x38, playlist.GroupFlag);
                WriteInt(h, 0x3C, playlist.Distinguished);
                WriteInt(h, 0x40, playlist.IsUser);
                WriteInt(h, 0x44, playlist.TimeStamp2);
                WriteInt(h, 0x48, playlist.IsSmart ? 1 : 0);
                Append(stream, h);
                Append(stream, mhods.ToArray());
            }
            return stream.ToArray();
        }

        private byte[] BuildAlbums()
        {
            MemoryStream stream = new MemoryStream();
            Append(stream, ListHeader("mhla", albums.Count));
            int albumId = 1;
            foreach (Album album in albums)
            {
                MemoryStream mhods = new MemoryStream();
                foreach (KeyValuePair<int, string> pair in album.Strings)
                {
                    Append(mhods, StringMhod(pair.Key, pair.Value));
                }
                byte[] h = new byte[MHIA_HEADER];
                WriteTag(h, 0, "mhia");
                WriteInt(h, 4, MHIA_HEADER);
                WriteInt(h, 8, MHIA_HEADER + (int)mhods.Length);
                WriteInt(h, 0x0C, album.Strings.Count);
                WriteInt(h, 0x10, albumId++);
                WriteLong(h, 0x14, album.Pid);
                WriteInt(h, 0x1C, album.Kind);
                WriteInt(h, 0x20, album.ArtworkStatus);
                WriteLong(h, 0x24, album.ArtworkItemId);
                Append(stream, h);
                Append(stream, mhods.ToArray());
            }
            return stream.ToArray();
        }

        private byte[] BuildArtists()
        {
            MemoryStream stream = new MemoryStream();
            Append(stream, ListHeader("mhli", artists.Count));
            int artistId = 1;
            foreach (Artist artist in artists)
            {
                byte[] name = StringMhod(MHOD_ARTIST_NAME, artist.Name);
                byte[] h = new byte[MHII_HEADER];
                WriteTag(h, 0, "mhii");
                WriteInt(h, 4, MHII_HEADER);
                WriteInt(h, 8, MHII_HEADER + name.Length);
                WriteInt(h, 0x0C, 1);
                WriteInt(h, 0x10, artistId++);
                WriteLong(h, 0x14, artist.Pid);
                Append(stream, h);
                Append(stream, name);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// A text mhod: the 0x18-byte header, then position, byte length, encoding (1, UTF-16)
        /// and a reserved word, then the UTF-16LE text.
        /// </summary>
        private static byte[] StringMhod(int type, string text)
        {
            byte[] value = Encoding.Unicode.GetBytes(text ?? string.Empty);
            byte[] mhod = new byte[MHOD_HEADER + 16 + value.Length];
            WriteTag(mhod, 0, "mhod");
            WriteInt(mhod, 4, MHOD_HEADER);
            WriteInt(mhod, 8, mhod.Length);
            WriteInt(mhod, 12, type);
            WriteInt(mhod, MHOD_HEADER, 1);
            WriteInt(mhod, MHOD_HEADER + 4, value.Length);
            WriteInt(mhod, MHOD_HEADER + 8, 1);
            Buffer.BlockCopy(value, 0, mhod, MHOD_HEADER + 16, value.Length);
            return mhod;
        }

        #endregion

        #region Dump

        /// <summary>
        /// The database as XML text (UTF-8): every track with its numbers and tags and every
        /// playlist with its tracks' ids.
        /// </summary>
        private byte[] Print()
        {
            MemoryStream stream = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartElement("iTunesDB");
                writer.WriteAttributeString("id", databaseId.ToString());
                foreach (Track track in tracks)
                {
                    writer.WriteStartElement("track");
                    writer.WriteAttributeString("pid", track.Media.pid.ToString());
                    writer.WriteAttributeString("mediatype", track.Media.MediaType.ToString());
                    writer.WriteAttributeString("size", track.Media.filesize.ToString());
                    writer.WriteAttributeString("length", track.Media.length.ToString());
                    foreach (KeyValuePair<int, string> pair in track.Strings)
                    {
                        writer.WriteStartElement("mhod");
                        writer.WriteAttributeString("type", pair.Key.ToString());
                        writer.WriteString(pair.Value);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                foreach (Playlist playlist in playlists)
                {
                    writer.WriteStartElement("playlist");
                    writer.WriteAttributeString("pid", playlist.Pid.ToString());
                    writer.WriteAttributeString("name", playlist.Name);
                    writer.WriteAttributeString("master", playlist.IsMaster ? "1" : "0");
                    foreach (long item in playlist.Items)
                    {
                        writer.WriteElementString("item", item.ToString());
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return stream.ToArray();
        }

        #endregion

        #region Bytes

        private static void Append(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        private static string Tag(byte[] data, int offset)
        {
            if (offset < 0 || offset + 4 > data.Length)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(data, offset, 4);
        }

        private static void WriteTag(byte[] data, int offset, string tag)
        {
            Encoding.ASCII.GetBytes(tag, 0, 4, data, offset);
        }

        private static int ReadInt(byte[] data, int offset)
        {
            return BitConverter.ToInt32(data, offset);
        }

        private static int ReadShort(byte[] data, int offset)
        {
            return BitConverter.ToUInt16(data, offset);
        }

        private static long ReadLong(byte[] data, int offset)
        {
            return BitConverter.ToInt64(data, offset);
        }

        private static void WriteInt(byte[] data, int offset, int value)
        {
            data[offset] = (byte)value;
            data[offset + 1] = (byte)(value >> 8);
            data[offset + 2] = (byte)(value >> 16);
            data[offset + 3] = (byte)(value >> 24);
        }

        private static void WriteShort(byte[] data, int offset, int value)
        {
            data[offset] = (byte)value;
            data[offset + 1] = (byte)(value >> 8);
        }

        private static void WriteLong(byte[] data, int offset, long value)
        {
            WriteInt(data, offset, (int)value);
            WriteInt(data, offset + 4, (int)(value >> 32));
        }

        /// <summary>
        /// zlib stream: a 2-byte header, the deflate data and the Adler-32 of the input.
        /// </summary>
        private static byte[] Deflate(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            output.WriteByte(0x78);
            output.WriteByte(0x9C);
            using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress, true))
            {
                deflate.Write(data, 0, data.Length);
            }
            uint a = 1, b = 0;
            foreach (byte value in data)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }
            uint adler = (b << 16) | a;
            output.WriteByte((byte)(adler >> 24));
            output.WriteByte((byte)(adler >> 16));
            output.WriteByte((byte)(adler >> 8));
            output.WriteByte((byte)adler);
            return output.ToArray();
        }

        private static byte[] Inflate(byte[] data, int offset, int count)
        {
            if (count < 2)
            {
                throw new InvalidDataException("zlib header expected");
            }
            using (MemoryStream input = new MemoryStream(data, offset + 2, count - 2))
            using (DeflateStream inflate = new DeflateStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                inflate.CopyTo(output);
                return output.ToArray();
            }
        }

        #endregion
    }
}
