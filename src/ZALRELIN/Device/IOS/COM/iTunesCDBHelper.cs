using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.iPod;

namespace ZALRELIN.Device.IOS.COM
{
    /// <summary>
    /// The iTunes database of an iPod through the iTunesCDB component: reading it from a file,
    /// its tracks and playlists, and writing it back. Component calls return 0 on success;
    /// these helpers turn that into a bool. Track locations are stored the player's way, as
    /// ":iPod_Control:Music:F00:ABCD.mp3".
    /// </summary>
    internal static class iTunesCDBHelper
    {
        /// <summary>
        /// iTunes database text (mhod) types beyond those of CDBMediaTagType.
        /// </summary>
        private const int MHOD_CATEGORY = 9;
        private const int MHOD_GROUPING = 13;
        private const int MHOD_PODCAST_RSS = 16;
        private const int MHOD_TVSHOW = 19;
        private const int MHOD_EPISODE_ID = 20;
        private const int MHOD_SORT_ARTIST = 23;
        private const int MHOD_SORT_TITLE = 27;
        private const int MHOD_SORT_ALBUM = 28;
        private const int MHOD_SORT_ALBUMARTIST = 29;
        private const int MHOD_SORT_COMPOSER = 30;

        /// <summary>
        /// Distinguished kinds of the podcast and iTunes U playlists.
        /// </summary>
        private const int DISTINGUISHED_PODCAST = 11;
        private const int DISTINGUISHED_ITUNESU = 34;

        #region Database

        /// <summary>
        /// Reads the database file at path (a local or device path of fileSystem); nitunesCDB is 1
        /// for the compressed iTunesCDB of the later nanos. On failure itunesDB is null.
        /// </summary>
        public static bool ParseCDB(IFileSystem fileSystem, string path, int nitunesCDB, out iTunesCDB itunesDB)
        {
            itunesDB = null;
            try
            {
                if (!fileSystem.FileExists(path))
                {
                    return false;
                }
                byte[] data;
                using (Stream stream = fileSystem.Open(path, OpenMode.ReadOnly))
                {
                    if (stream == Stream.Null)
                    {
                        return false;
                    }
                    data = ReadAll(stream);
                }
                iTunesCDB db = CreateiTunesCDB();
                if (db.Parse(data, data.Length, iTunesCDBVersion.iPod, nitunesCDB) != 0)
                {
                    ReleaseiTunesCDB(db);
                    return false;
                }
                itunesDB = db;
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ParseCDB failed: " + ex.Message, LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Decides which copy of the database is good: the player's own copy when it can be read
        /// (it is then copied over the working copy), otherwise the working copy if that can be
        /// read. itunesDB is the one read, or null when neither is.
        /// </summary>
        public static bool IsCDBNoProblem(IFileSystem fileSystem, string devicePath, string tmpPath, int nitunesCDB, out iTunesCDB itunesDB)
        {
            if (ParseCDB(fileSystem, devicePath, nitunesCDB, out itunesDB))
            {
                try
                {
                    using (Stream device = fileSystem.Open(devicePath, OpenMode.ReadOnly))
                    using (Stream copy = fileSystem.Open(tmpPath, OpenMode.WriteNew))
                    {
                        device.CopyTo(copy);
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("IsCDBNoProblem copy failed: " + ex.Message, LogLevel.Error);
                }
                return true;
            }
            return ParseCDB(fileSystem, tmpPath, nitunesCDB, out itunesDB);
        }

        /// <summary>
        /// A new database for a player whose own can't be read, with its master playlist named
        /// after the player; the nano SQLite library is rebuilt beside it when the model needs
        /// one. The database reaches the player with the next write.
        /// </summary>
        public static iTunesCDB RepairCDB(MediaDB mediaDB, iPodDevice device, string devicePath)
        {
            iTunesCDB itunesDB;
            if (!RepairediTunesCDBFile((int)iTunesCDBVersion.iPod, device.ProductType, device.ProductType, device.FirewireId, out itunesDB))
            {
                Loger.WriteLine("RepairCDB failed for " + devicePath, LogLevel.Error);
                return null;
            }
            mediaDB.RepairiPodDevice(itunesDB, false, device.ProductType, device.ProductType, device.FirewireId, device.DevicePath, device.UDID, device.m_nHashType);
            return itunesDB;
        }

        /// <summary>
        /// Makes an empty database of the player's kind holding only the master playlist, named
        /// devname or, when that is empty, productType.
        /// </summary>
        public static bool RepairediTunesCDBFile(int cdbVersion, string productType, string devname, string firewireId, out iTunesCDB itunesDB)
        {
            itunesDB = null;
            try
            {
                iTunesCDB db = CreateiTunesCDB();
                if (db.CreateNewiTunesCDB((iTunesCDBVersion)cdbVersion, GetDevType(productType)) != 0)
                {
                    ReleaseiTunesCDB(db);
                    return false;
                }
                string name = string.IsNullOrEmpty(devname) ? productType : devname;
                int now = ToTime(DateTime.Now);
                if (db.AddPlayList(IOSUtils.GenerateRandomLongId(), 1, 0, 0, 0, 0, 0, now, 0, 0, now, name ?? string.Empty) != 0)
                {
                    ReleaseiTunesCDB(db);
                    return false;
                }
                itunesDB = db;
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("RepairediTunesCDBFile failed: " + ex.Message, LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes the nano SQLite library (Library.itdb and its companions) for the database
        /// into libraryPath.
        /// </summary>
        public static bool RepairedNanoSQLiteDB(iTunesCDB itunesDB, string libraryPath, string productType, string uuid, int hashType)
        {
            int ret = itunesDB.CreateiPodNanoSQLite(libraryPath, GetDevType(productType));
            if (ret != 0)
            {
                Loger.WriteLine(string.Format("RepairedNanoSQLiteDB for {0} failed: 0x{1:X8}", uuid, ret), LogLevel.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the database to stream, signed the way the model demands, keyed by deviceId.
        /// Throws IOException when the component can't write it, so nothing half-written is
        /// copied to the player.
        /// </summary>
        public static bool ReadCDBContent(iTunesCDB itunesDB, string productType, string deviceId, Stream stream)
        {
            HashVersion hash = GetHashVersion(productType);
            int size;
            int ret = itunesDB.WriteSize(deviceId ?? string.Empty, hash, out size);
            if (ret != 0)
            {
                throw new IOException(string.Format("iTunesDB WriteSize failed: 0x{0:X8}", ret));
            }
            byte[] buffer = new byte[size];
            ret = itunesDB.Write((int)hash, buffer, size);
            if (ret != 0)
            {
                throw new IOException(string.Format("iTunesDB Write failed: 0x{0:X8}", ret));
            }
            stream.Write(buffer, 0, size);
            itunesDB.ReleaseBuffer();
            return true;
        }

        /// <summary>
        /// Signs the database file at path with the hash58 checksum keyed by the player's
        /// FireWire id.
        /// </summary>
        public static bool CreateHash58iTunesDB(string path, string firewireId)
        {
            try
            {
                byte[] data = File.ReadAllBytes(path);
                iTunesCDB db = CreateiTunesCDB();
                try
                {
                    if (db.Parse(data, data.Length, iTunesCDBVersion.iPod, 0) != 0)
                    {
                        return false;
                    }
                    int size;
                    if (db.WriteSize(firewireId ?? string.Empty, HashVersion.Hash58, out size) != 0)
                    {
                        Loger.WriteLine("CreateHash58iTunesDB: the database component can't sign with hash58", LogLevel.Error);
                        return false;
                    }
                    byte[] buffer = new byte[size];
                    if (db.Write((int)HashVersion.Hash58, buffer, size) != 0)
                    {
                        return false;
                    }
                    File.WriteAllBytes(path, buffer);
                    return true;
                }
                finally
                {
                    ReleaseiTunesCDB(db);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("CreateHash58iTunesDB failed: " + ex.Message, LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// The database as XML text.
        /// </summary>
        public static bool ReadCDBXMLContent(iTunesCDB itunesDB, Stream stream)
        {
            int size;
            if (itunesDB.PrintfSize(out size) != 0)
            {
                return false;
            }
            byte[] buffer = new byte[size];
            if (itunesDB.Printf(buffer, size) != 0)
            {
                return false;
            }
            stream.Write(buffer, 0, size);
            itunesDB.ReleaseBuffer();
            return true;
        }

        public static void ReleaseiTunesCDB(iTunesCDB itunesDB)
        {
            if (itunesDB == null)
            {
                return;
            }
            itunesDB.ReleaseBuffer();
            if (Marshal.IsComObject(itunesDB))
            {
                Marshal.ReleaseComObject(itunesDB);
            }
        }

        /// <summary>
        /// Writes an empty shuffle list to path.
        /// </summary>
        public static bool CreateNewiTunesSD(string path, string productType)
        {
            try
            {
                iTunesSD itunesSD = iTunesSDHelper.CreateiTunesSD();
                if (itunesSD == null)
                {
                    return false;
                }
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    return iTunesSDHelper.WriteiTunesSD(itunesSD, stream);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("CreateNewiTunesSD for {0} failed: {1}", productType, ex.Message), LogLevel.Error);
                return false;
            }
        }

        #endregion

        #region Tracks

        public static int GetMediaAllCount(iTunesCDB itunesDB)
        {
            return itunesDB.GetMediaCounts();
        }

        /// <summary>
        /// Tracks of one stored media kind (an ITUNESDB_MEDIA_CATEGORY value).
        /// </summary>
        public static int GetMediaTrackCount(iTunesCDB itunesDB, int mediaType)
        {
            if (itunesDB == null)
            {
                return 0;
            }
            return itunesDB.GetMediaTypeCount(mediaType);
        }

        /// <summary>
        /// The track at index with its text tags.
        /// </summary>
        public static bool GetMediaTrack(int index, iTunesCDB itunesDB, out iTunesDB_Track track)
        {
            track = new iTunesDB_Track();
            MEDIA media;
            string others;
            if (itunesDB.GetMediaTrack(index, out media, out others) != 0)
            {
                return false;
            }
            track.ituensdb_track = media;
            foreach (KeyValuePair<int, string> tag in ParseTags(others))
            {
                switch (tag.Key)
                {
                    case (int)CDBMediaTagType.Title:
                        track.title = tag.Value;
                        break;
                    case (int)CDBMediaTagType.Path:
                        track.path = tag.Value;
                        break;
                    case (int)CDBMediaTagType.Album:
                        track.album = tag.Value;
                        break;
                    case (int)CDBMediaTagType.Artist:
                        track.artist = tag.Value;
                        break;
                    case (int)CDBMediaTagType.Genre:
                        track.genre = tag.Value;
                        break;
                    case (int)CDBMediaTagType.MediaKind:
                        track.kind = tag.Value;
                        break;
                    case (int)CDBMediaTagType.Cantor:
                        track.comments = tag.Value;
                        break;
                    case (int)CDBMediaTagType.Composer:
                        track.composer = tag.Value;
                        break;
                    case (int)CDBMediaTagType.Description:
                        track.description = tag.Value;
                        break;
                    case (int)CDBMediaTagType.AlbumArtist:
                        track.albumartist = tag.Value;
                        break;
                    case MHOD_CATEGORY:
                        track.category = tag.Value;
                        break;
                    case MHOD_GROUPING:
                        track.grouping = tag.Value;
                        break;
                    case MHOD_TVSHOW:
                        track.EpisodeShow = tag.Value;
                        break;
                    case MHOD_EPISODE_ID:
                        track.EpisodeID = tag.Value;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds an uploaded track: its numbers, its text tags and its location on the player.
        /// familyId is the player family the track is meant for; the iTunes database stores the
        /// track the same way for every family.
        /// </summary>
        public static bool AddiPodMedia(iTunesCDB itunesDB, iPodMedia media, MediaDBCategoryType category, int artworkId, int artworkSize, int familyId)
        {
            string extension = Path.GetExtension(media.Path ?? string.Empty);
            bool isVideo = (media.MediaType & MediaDBType.Video) == MediaDBType.Video;
            int now = ToTime(DateTime.Now);
            int added = media.AddedTime == DateTime.MinValue ? now : ToTime(media.AddedTime);
            int codingType = string.Equals(extension, ".mp3", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            int ret = itunesDB.AddList(media.Id, category == MediaDBCategoryType.Audiobook ? ListType.AudioBook : ListType.Media,
                (int)NanoCommonMethods.GetExtensionValue(media.Path), (int)category, now, (int)media.FileSize, (int)media.Duration,
                media.TrackNumber, media.Year, media.Bitrate, media.SampleRate, added, artworkId != 0 ? 1 : 0, codingType,
                isVideo ? 1 : 0, GetStoredMediaType(media, category), ToTime(media.ReleasedDate), artworkId, artworkSize);
            if (ret != 0)
            {
                Loger.WriteLine(string.Format("AddiPodMedia {0} failed: 0x{1:X8}", media.Id, ret), LogLevel.Error);
                return false;
            }
            ListType listType = category == MediaDBCategoryType.Audiobook ? ListType.AudioBook : ListType.Media;
            AddName(itunesDB, media.Id, listType, (int)CDBMediaTagType.Title, media.Name);
            AddName(itunesDB, media.Id, listType, (int)CDBMediaTagType.Path, ToLocation(media.Path));
            AddName(itunesDB, media.Id, listType, (int)CDBMediaTagType.Album, media.Album);
            AddName(itunesDB, media.Id, listType, (int)CDBMediaTagType.Artist, media.Artist);
            AddName(itunesDB, media.Id, listType, (int)CDBMediaTagType.Genre, media.Genre);
            AddName(itunesDB, media.Id, listType, (int)CDBMediaTagType.MediaKind, GetKindText(extension));
            AddName(itunesDB, media.Id, listType, (int)CDBMediaTagType.Cantor, media.Comments);
            AddName(itunesDB, media.Id, listType, (int)CDBMediaTagType.Composer, media.Composer);
            AddName(itunesDB, media.Id, listType, (int)CDBMediaTagType.Description, media.Description);
            AddName(itunesDB, media.Id, listType, (int)CDBMediaTagType.AlbumArtist, media.AlbumArtist);
            AddName(itunesDB, media.Id, listType, MHOD_GROUPING, media.Grouping);
            AddName(itunesDB, media.Id, listType, MHOD_PODCAST_RSS, media.FeedURL);
            AddName(itunesDB, media.Id, listType, MHOD_SORT_TITLE, media.SortName);
            AddName(itunesDB, media.Id, listType, MHOD_SORT_ARTIST, media.SortArtist);
            AddName(itunesDB, media.Id, listType, MHOD_SORT_ALBUM, media.SortAlbum);
            AddName(itunesDB, media.Id, listType, MHOD_SORT_ALBUMARTIST, media.SortAlbumArist);
            AddName(itunesDB, media.Id, listType, MHOD_SORT_COMPOSER, media.SortComposer);
            return true;
        }

        /// <summary>
        /// Adds a track found on the player's disk (repair): the track and its entry in the
        /// master playlist.
        /// </summary>
        public static bool AddMedia(iTunesCDB itunesDB, iPodMedia media, MediaDBCategoryType category)
        {
            return AddiPodMedia(itunesDB, media, category, media.ArtworkCacheId, media.artworksize, 0)
                && AddMediaToDefaultPlaylist(itunesDB, media.Id);
        }

        /// <summary>
        /// Stores the edited tags and numbers of a track; tags the media leaves null are kept.
        /// </summary>
        public static bool EditiPodMedia(iTunesCDB itunesDB, Media media)
        {
            MEDIA stored;
            if (itunesDB.GetMediaTrackByPid(media.Id, out stored) != 0)
            {
                return false;
            }
            bool ok = true;
            ok &= EditName(itunesDB, media.Id, (int)CDBMediaTagType.Title, media.Name);
            ok &= EditName(itunesDB, media.Id, (int)CDBMediaTagType.Album, media.Album);
            ok &= EditName(itunesDB, media.Id, (int)CDBMediaTagType.Artist, media.Artist);
            ok &= EditName(itunesDB, media.Id, (int)CDBMediaTagType.Genre, media.Genre);
            ok &= EditName(itunesDB, media.Id, (int)CDBMediaTagType.Composer, media.Composer);
            ok &= EditName(itunesDB, media.Id, (int)CDBMediaTagType.AlbumArtist, media.AlbumArtist);
            ok &= EditName(itunesDB, media.Id, (int)CDBMediaTagType.Description, media.Description);
            ok &= EditName(itunesDB, media.Id, (int)CDBMediaTagType.Cantor, media.Comments);
            if (media.TrackNumber != 0)
            {
                ok &= itunesDB.EditMediaHeadTag(media.Id, ListType.Media, (int)CDBMediaHeadSign.TrackNumber, media.TrackNumber) == 0;
            }
            if (media.Year != 0)
            {
                ok &= itunesDB.EditMediaHeadTag(media.Id, ListType.Media, (int)CDBMediaHeadSign.Year, media.Year) == 0;
            }
            return ok;
        }

        public static bool DeleteiPodMedia(iTunesCDB itunesDB, long id)
        {
            return itunesDB.DelList(id, ListType.Media) == 0;
        }

        /// <summary>
        /// The category of a stored media kind. The kinds with two values (audio and video
        /// podcast, music video, TV show, iTunes U) give the same category.
        /// </summary>
        public static MediaDBCategoryType MediaCategoryToMediaType(int mediaType)
        {
            switch ((ITUNESDB_MEDIA_CATEGORY)mediaType)
            {
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_MUSIC:
                    return MediaDBCategoryType.Music;
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_MOVIE:
                    return MediaDBCategoryType.Movie;
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_PODCAST:
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_PODCAST_VIDEO:
                    return MediaDBCategoryType.Podcast;
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_AUDIOBOOK:
                    return MediaDBCategoryType.Audiobook;
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_MUSIC_VIDEO:
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_MUSIC_VIDEO_1:
                    return MediaDBCategoryType.MusicVideo;
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_TV_EPISODE:
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_TV_EPISODE_CLASSIC:
                    return MediaDBCategoryType.TVShow;
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_HOME_VIDEO:
                    return MediaDBCategoryType.HomeVideos;
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_ITUNESU:
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_ITUNESU_NANO6:
                case ITUNESDB_MEDIA_CATEGORY.MEDIA_ITUNESU_VIDEO:
                    return MediaDBCategoryType.iTunesU;
                default:
                    return MediaDBCategoryType.Unknown;
            }
        }

        #endregion

        #region Playlists

        public static bool GetMasterPlaylistPid(iTunesCDB itunesDB, out long pid)
        {
            return itunesDB.GetDefaultPlayListPid(out pid) == 0;
        }

        public static bool IsMasterPlaylistPid(iTunesCDB itunesDB, long pid)
        {
            long master;
            return GetMasterPlaylistPid(itunesDB, out master) && master == pid;
        }

        /// <summary>
        /// The name of the master playlist, which is the player's name; empty when there is none.
        /// </summary>
        public static string GetMasterPlaylistName(iTunesCDB itunesDB)
        {
            long pid;
            MEDIA_PLAYLIST playlist;
            if (GetMasterPlaylistPid(itunesDB, out pid) && GetMediaPlayLists(pid, itunesDB, out playlist))
            {
                return playlist.name;
            }
            return string.Empty;
        }

        public static bool ExistPlaylist(iTunesCDB itunesDB, long pid)
        {
            MEDIA_PLAYLIST playlist;
            return GetMediaPlayLists(pid, itunesDB, out playlist);
        }

        public static bool GetMediaPlayLists(long pid, iTunesCDB itunesDB, out MEDIA_PLAYLIST playlist)
        {
            playlist = new MEDIA_PLAYLIST();
            string name = string.Empty;
            int ret = itunesDB.GetPlayList(pid, out playlist.isMasterPlaylistflag, out playlist.listSortOrder, out playlist.podcastFlag,
                out playlist.groupFlag, out playlist.parent_pid, out playlist.timeStamp1, out playlist.distinguished,
                out playlist.isUserFlag, out playlist.timeStamp2, ref name, out playlist.itemCount, out playlist.issmart);
            playlist.pid = pid;
            playlist.name = name ?? string.Empty;
            return ret == 0;
        }

        /// <summary>
        /// All playlists with their details. The master playlist is the hidden one.
        /// </summary>
        public static List<iPodPlayListInfo> GetAllPlayLists(iTunesCDB itunesDB)
        {
            List<iPodPlayListInfo> result = new List<iPodPlayListInfo>();
            int count;
            if (itunesDB.GetPlayListCount(out count) != 0)
            {
                return result;
            }
            for (int i = 0; i < count; i++)
            {
                long pid;
                MEDIA_PLAYLIST playlist;
                if (itunesDB.GetPlayListPid(i, out pid) != 0 || !GetMediaPlayLists(pid, itunesDB, out playlist))
                {
                    continue;
                }
                bool isMaster = playlist.isMasterPlaylistflag != 0;
                iPodPlayListInfo info = new iPodPlayListInfo(pid, playlist.name, string.Empty, FromTime(playlist.timeStamp1),
                    playlist.issmart != 0, isMaster, playlist.distinguished, isMaster, false);
                info.ParentId = playlist.parent_pid;
                info.ModifiedTime = FromTime(playlist.timeStamp2);
                info.PlayOrder = playlist.listSortOrder;
                info.IsFromDB = true;
                if (playlist.issmart != 0)
                {
                    string criteria;
                    if (itunesDB.GetSmartCriteria(pid, 1, out criteria) == 0 && !string.IsNullOrEmpty(criteria))
                    {
                        info.SmartCriteria = Encoding.UTF8.GetBytes(criteria);
                    }
                }
                result.Add(info);
            }
            return result;
        }

        /// <summary>
        /// The track ids of a playlist, in order; count is their number.
        /// </summary>
        public static bool GetPlaylistItemPids(long pid, iTunesCDB itunesDB, out long[] pids, out int count)
        {
            pids = new long[0];
            count = 0;
            int total;
            if (itunesDB.GetPlayListItemCount(pid, out total) != 0)
            {
                return false;
            }
            List<long> items = new List<long>(total);
            for (int i = 0; i < total; i++)
            {
                long item;
                if (itunesDB.GetPlayListItem(pid, i, out item) == 0)
                {
                    items.Add(item);
                }
            }
            pids = items.ToArray();
            count = pids.Length;
            return true;
        }

        /// <summary>
        /// Adds a normal playlist (or a podcast or iTunes U one, by its distinguished kind).
        /// </summary>
        public static bool AddPlayList(iTunesCDB itunesDB, IPlayListInfo playlist)
        {
            int distinguished = (int)playlist.DistinguishedKind;
            int created = ToTime(playlist.CreateTime);
            int ret = itunesDB.AddPlayList(playlist.Id, playlist.IsMaster ? 1 : 0, playlist.Smart ? 1 : 0, playlist.PlayOrder,
                playlist.DistinguishedKind == DistinguishedKind.Podcast ? 1 : 0, 0, 0, created, distinguished, 1,
                ToTime(playlist.ModifiedTime), playlist.Title ?? string.Empty);
            return ret == 0;
        }

        public static bool EditPlayList(iTunesCDB itunesDB, long pid, string name)
        {
            return itunesDB.EditPlayListName(pid, name ?? string.Empty) == 0;
        }

        public static bool DeletePlaylist(iTunesCDB itunesDB, long pid)
        {
            return itunesDB.DelPlayList(pid) == 0;
        }

        public static bool AddMediaToPlayList(iTunesCDB itunesDB, long pid, long mediaId)
        {
            return itunesDB.AddPlayListItem(pid, mediaId) == 0;
        }

        public static bool RemoveMediaFromPlaylist(iTunesCDB itunesDB, long pid, long mediaId)
        {
            return itunesDB.DelPlayListItem(pid, mediaId) == 0;
        }

        public static bool AddMediaToDefaultPlaylist(iTunesCDB itunesDB, long mediaId)
        {
            long master;
            return GetMasterPlaylistPid(itunesDB, out master) && AddMediaToPlayList(itunesDB, master, mediaId);
        }

        public static bool RemoveMediaFromDefaultPlaylist(iTunesCDB itunesDB, long mediaId)
        {
            long master;
            return GetMasterPlaylistPid(itunesDB, out master) && RemoveMediaFromPlaylist(itunesDB, master, mediaId);
        }

        /// <summary>
        /// A podcast or iTunes U track needs the player's Podcasts or iTunes U playlist: it is
        /// added to the database and to playlists when missing. The track itself joins it when
        /// the database is written (MediaDB fills these playlists by category).
        /// </summary>
        public static bool PodcastORiTunesUPlaylistExsit(iTunesCDB itunesDB, List<iPodPlayListInfo> playlists, iPodMedia media, int familyId)
        {
            DistinguishedKind kind;
            string title;
            int distinguished;
            if (media.Category == MediaDBCategoryType.Podcast)
            {
                kind = DistinguishedKind.Podcast;
                title = "Podcasts";
                distinguished = DISTINGUISHED_PODCAST;
            }
            else if (media.Category == MediaDBCategoryType.iTunesU)
            {
                kind = DistinguishedKind.iTunesU;
                title = "iTunes U";
                distinguished = DISTINGUISHED_ITUNESU;
            }
            else
            {
                return false;
            }
            foreach (iPodPlayListInfo playlist in playlists)
            {
                if (playlist.DistinguishedKind == kind)
                {
                    return true;
                }
            }
            long pid = IOSUtils.GenerateRandomLongId();
            int now = ToTime(DateTime.Now);
            if (itunesDB.AddPlayList(pid, 0, 0, 0, kind == DistinguishedKind.Podcast ? 1 : 0, 0, 0, now, distinguished, 0, now, title) != 0)
            {
                return false;
            }
            iPodPlayListInfo info = new iPodPlayListInfo(pid, title, string.Empty, DateTime.Now, false, false, distinguished, false, false);
            info.IsFromDB = true;
            playlists.Add(info);
            return true;
        }

        #endregion

        #region Helpers

        private static iTunesCDB CreateiTunesCDB()
        {
            iTunesCDB db = IOSFactory.CreateObject(typeof(iTunesCDB)) as iTunesCDB;
            if (db == null)
            {
                throw new InvalidOperationException("No iTunesCDB component.");
            }
            return db;
        }

        /// <summary>
        /// The checksum the model's database must carry.
        /// </summary>
        private static HashVersion GetHashVersion(string productType)
        {
            string type = (productType ?? string.Empty).ToLower().Replace(" ", "");
            if (type.Contains("nano6") || type.Contains("nano7"))
                return HashVersion.HashAB;
            if (type.Contains("nano5"))
                return HashVersion.Hash72;
            if (type.Contains("classic") || type.Contains("nano3") || type.Contains("nano4"))
                return HashVersion.Hash58;
            return HashVersion.NoHash;
        }

        private static DevType GetDevType(string productType)
        {
            string type = (productType ?? string.Empty).ToLower().Replace(" ", "");
            if (type.Contains("nano7"))
                return DevType.Nano7;
            if (type.Contains("nano6"))
                return DevType.Nano6;
            if (type.Contains("nano5"))
                return DevType.Nano5;
            if (type.Contains("classic"))
                return DevType.Classic;
            if (type.Contains("shuffle"))
                return DevType.Shuffle;
            return DevType.None;
        }

        /// <summary>
        /// The stored media kind of an uploaded track: its device kind, audio music when that
        /// was not worked out.
        /// </summary>
        private static int GetStoredMediaType(iPodMedia media, MediaDBCategoryType category)
        {
            switch (media.NanoType)
            {
                case NanoMediaType.None:
                    return category == MediaDBCategoryType.Movie ? (int)ITUNESDB_MEDIA_CATEGORY.MEDIA_MOVIE : (int)ITUNESDB_MEDIA_CATEGORY.MEDIA_MUSIC;
                case NanoMediaType.MovieEx:
                    return (int)ITUNESDB_MEDIA_CATEGORY.MEDIA_MOVIE;
                case NanoMediaType.AudioiTunesU:
                    return (int)ITUNESDB_MEDIA_CATEGORY.MEDIA_ITUNESU;
                default:
                    return (int)media.NanoType;
            }
        }

        /// <summary>
        /// "/iPod_Control/Music/F00/ABCD.mp3" gives ":iPod_Control:Music:F00:ABCD.mp3".
        /// </summary>
        private static string ToLocation(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string location = path.Replace('\\', '/').Replace('/', ':');
            return location.StartsWith(":") ? location : ":" + location;
        }

        private static string GetKindText(string extension)
        {
            try
            {
                return NanoCommonMethods.GetMediaKind(extension, true);
            }
            catch (ArgumentException)
            {
                return extension.TrimStart('.').ToUpper();
            }
        }

        private static void AddName(iTunesCDB itunesDB, long pid, ListType listType, int type, string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                itunesDB.AddListName(pid, listType, type, name);
            }
        }

        private static bool EditName(iTunesCDB itunesDB, long pid, int type, string name)
        {
            if (name == null)
            {
                return true;
            }
            return itunesDB.EditListName(pid, ListType.Media, type, name) == 0;
        }

        /// <summary>
        /// Splits the component's tag text: tags separated by U+001E, each the mhod type, U+001F
        /// and the text.
        /// </summary>
        private static IEnumerable<KeyValuePair<int, string>> ParseTags(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                yield break;
            }
            foreach (string entry in text.Split('\u001E'))
            {
                int separator = entry.IndexOf('\u001F');
                int type;
                if (separator > 0 && int.TryParse(entry.Substring(0, separator), out type))
                {
                    yield return new KeyValuePair<int, string>(type, entry.Substring(separator + 1));
                }
            }
        }

        /// <summary>
        /// Seconds since 1904-01-01, the database's time; 0 for an unset time.
        /// </summary>
        private static int ToTime(DateTime time)
        {
            if (time == DateTime.MinValue || time < DateTimeUtils.Epoch1904)
            {
                return 0;
            }
            return (int)(uint)time.ToEpoch1904();
        }

        private static DateTime FromTime(int time)
        {
            return time == 0 ? DateTime.MinValue : DateTimeUtils.DateTimeFrom1904((uint)time);
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        #endregion
    }
}
