/*
 * Builds a device media record from a source stream: it reads tags, probes the stream with a
 * remote media-info component when tags are missing or report video, fills the record with
 * fallbacks for names, sort keys and artists, reserves a random unused location under the control
 * folder's Music directory, creates its folder, then extracts artwork. ParseMediaStream drives
 * that sequence through the private helpers; IsSpaceEnough checks free space on its own. The
 * stream position is saved before each read and restored after it. The caller's locationList is
 * shared across calls and gains one entry per file that yields metadata, which keeps locations
 * distinct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Syromex.Multimedia.MetaTags;
using Syromex.Multimedia.MediaInfo;
using Syromex.Multimedia;
using System.Drawing;
using System.Drawing.Imaging;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.iPod;

namespace ZALRELIN.Device.IOS.COM
{
    static class iPodMediaDataManger
    {
        /// <summary>
        /// Returns false, leaving media untouched and artwork null, only when neither the tag
        /// reader nor the probe yields anything; otherwise it fills media, sets its location and
        /// path, and returns true even when artwork could not be read.
        /// </summary>
        public static bool ParseMediaStream(iPodMedia media,string fileName, Stream srcStream,
                        MediaDBCategoryType category, string driveName, List<string> locationList, out Bitmap artwork, string controlFolder = "iPod_Control")
        {
            // The out parameter is set first because the false path returns without reaching the
            // artwork step.
            artwork = null;
            long position = srcStream.Position;
            AbstractMetaFile tagFile = NanoCommonMethods.CreateTagFile(fileName, srcStream);
            // Tag parsing moves the stream, so the position is put back before the probe reads
            // from the same place.
            srcStream.Position = position;
            IMediaFileInfo mediaInfo = null;
            // The probe runs only without tags or for video, because FillMediaInfo takes
            // resolution and video stream data from the probe alone.
            if (tagFile == null || (tagFile.Properties.MediaTypes & Syromex.Multimedia.MetaTags.MediaTypes.Video) == Syromex.Multimedia.MetaTags.MediaTypes.Video)
            {
                IRemoteMediaInfo remoteMediaInfo = null;
                try
                {
                    remoteMediaInfo = RemoteMediaInfoHelper.CreateInstance();
                    IMediaFileInfo localMediaInfo = remoteMediaInfo.GetMediaInfo(fileName, new StreamProvider(srcStream, fileName, false),
                        FILE_TYPE.FT_NULL, DEC_MODEL.DEC_MODEL_S);
                    if (localMediaInfo != null)
                    {
                        // The wrapper is built before the component's object is released; keep
                        // that order if this step moves.
                        mediaInfo = new MediaFileInfo(localMediaInfo);
                        Syromex.COM.COMHelper.DisposeComObject(localMediaInfo);
                    }
                }
                catch (Exception ex)
                {
                    // A failed probe is only logged and leaves mediaInfo null, so a file with tags
                    // still goes on with tag data alone.
                    Loger.WriteLine(string.Format("Get MediaInfo Exception:{0}", ex.StackTrace), LogLevel.ERROR);
                }
                finally
                {
                    // Runs whether or not the probe throws, so the position is restored and the
                    // component released on every path.
                    srcStream.Position = position;
                    Syromex.COM.COMHelper.DisposeComObject(remoteMediaInfo);
                }
            }
            if (tagFile != null || mediaInfo != null)
            {
                media.FileSize = srcStream.Length;
                //设置Media的属性信息
                FillMediaInfo(media, fileName, tagFile, mediaInfo, category);
                //设备
                media.BaseLocationId = 1;
                // Reserves a new random location and records it in locationList, so a later call
                // sharing that list cannot get it again.
                media.Location = GetMeidaLocation(Path.GetExtension(fileName), locationList);
                // The location uses forward slashes; they become the platform separator only after
                // prefixing, e.g. "F07/QKZM.mp3" under "iPod_Control/Music/" (the control folder).
                media.Path = Path.Combine(driveName, (controlFolder + "/Music/" + media.Location).Replace('/', Path.DirectorySeparatorChar));
                // The F-folder may not exist yet on the device, so it is created before anything
                // is written to media.Path; an existing folder is left as is.
                string dirName = Path.GetDirectoryName(media.Path);
                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }
                //获取封面信息           
                try
                {
                    // Artwork failures are logged and ignored; the media still counts as parsed
                    // and artwork stays null.
                    artwork = GetArtwork(tagFile, fileName, srcStream, media.MediaType);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format("Get ArtWork Exception:{0}", ex.StackTrace), LogLevel.ERROR);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prefers the first embedded picture from the tags and falls back to a probe thumbnail
        /// only when the type is exactly Video, so a Video|Audio value gets no thumbnail; returns
        /// null when neither gives an image.
        /// </summary>
        private static Bitmap GetArtwork(AbstractMetaFile tagFile, string name, Stream srcStream, MediaDBType type)
        {
            Bitmap image = null;

            if (tagFile != null && tagFile.Tag.Pictures.Length > 0)
            {
                byte[] pricData = tagFile.Tag.Pictures[0].Data.Data;
                if (pricData != null && pricData.Length > 0)
                {
                    using (MemoryStream mStream = new MemoryStream(pricData))
                    {
                        // The decoded image is copied into a new Bitmap because GDI+ needs the
                        // source stream for the image's whole life; the copy outlives the
                        // MemoryStream disposed here.
                        using (System.Drawing.Image img = System.Drawing.Image.FromStream(mStream))
                        {
                            image = new Bitmap(img);
                        }
                    }
                }
            }
            IRemoteMediaInfo remoteMediaInfo = null;
            long position = srcStream.Position;
            try
            {
                // The thumbnail reader starts from the beginning of the stream; the caller's
                // position comes back in the finally block.
                srcStream.Position = 0;
                remoteMediaInfo = RemoteMediaInfoHelper.CreateInstance();
                if (image == null && type == MediaDBType.Video)
                {
                    double pos = 0;
                    IMarshalBitmapData bitmapData = remoteMediaInfo.GetThumbnail(name, new StreamProvider(srcStream, name, false),
                        480, 240, DEC_MODEL.DEC_MODEL_S, ref pos);
                    if (bitmapData != null)
                    {
                        // The returned bitmap is copied and disposed, then the marshalled data is
                        // released, so the caller holds only the copy.
                        using (Bitmap temp = bitmapData.ToBitmap())
                        {
                            image = new Bitmap(temp);
                        }
                        Syromex.COM.COMHelper.DisposeComObject(bitmapData);
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Get MediaInfo Exception:{0}", ex.StackTrace), LogLevel.ERROR);
            }
            finally
            {
                srcStream.Position = position;
                Syromex.COM.COMHelper.DisposeComObject(remoteMediaInfo);
            }
            return image;
        }

        /// <summary>
        /// Builds candidates like "F37/KQZD.mp3" from a folder F00 to F99, four random capital
        /// letters and the extension with its case as given, retrying until the candidate is absent
        /// from locationList, then adds it. Uniqueness is checked against that list only, not the
        /// disk, so the list must already hold every location in use; 100 folders times 26^4 names
        /// give 45,697,600 candidates per extension.
        /// </summary>
        private static string GetMeidaLocation(string extension, List<string> locationList)
        {
            bool hasValue = true;
            string result = string.Empty;
            while (hasValue)
            {
                // Each Random is seeded from a fresh GUID's hash, so instances made in quick
                // succession do not repeat the same sequence the way clock-based seeds can.
                Random r = new Random(Guid.NewGuid().GetHashCode());
                string folder = string.Format("F{0}{1}", r.Next(0, 10), r.Next(0, 10));
                string fileName = FindUniqueMediaPath() + extension;
                result = folder + "/" + fileName;
                hasValue = locationList.Contains(result);
            }
            locationList.Add(result);
            return result;
        }

        private static string FindUniqueMediaPath()
        {
            string location = string.Empty;
            Random r = new Random(Guid.NewGuid().GetHashCode());
            for (int i = 0; i < 4; i++)
            {
                // The upper bound is exclusive, so codes run 65 to 90, which cast to 'A' through
                // 'Z'.
                int iN = r.Next(65, 91);
                location += ((char)iN).ToString();
            }
            return location;
        }

        /// <summary>
        /// Sets file-name defaults first, lets tag values overwrite them, lets probe data override
        /// type, duration, sample rate and size, and last derives IsMovie and NanoType. Any
        /// exception, including the ArgumentException from SetMediaType, is logged and swallowed,
        /// so the media keeps whatever was set before the failure and ParseMediaStream still
        /// returns true.
        /// </summary>
        private static void FillMediaInfo(iPodMedia media, string name, AbstractMetaFile tagFile, IMediaFileInfo mediaFileInfo, MediaDBCategoryType category)
        {
            try
            {
                //通过名称获取信息
                media.Category = category;
                // "Song.mp3" gives Name "Song", which serves as title and sort name until a
                // non-empty tag title replaces them.
                media.Name = Path.GetFileNameWithoutExtension(name);
                media.SortName = media.Name;
                if (media.Category == MediaDBCategoryType.iTunesU || media.Category == MediaDBCategoryType.Podcast)
                {
                    media.Album = media.SortAlbum = media.Name;
                }
                // Audio is the default for files without tags; the tag block resets the type and
                // rebuilds it from the tag flags.
                media.MediaType = MediaDBType.Audio;
                //获取信息
                if (tagFile != null)
                {
                    media.Bitrate = tagFile.Properties.AudioBitrate;
                    media.SampleRate = tagFile.Properties.AudioSampleRate;
                    // These two overwrite the podcast and iTunesU defaults above even with empty
                    // values; the album fallback further down puts the name back when both end up
                    // empty.
                    media.Album = tagFile.Tag.Album;
                    media.SortAlbum = tagFile.Tag.AlbumSort;
                    if (!String.IsNullOrEmpty(tagFile.Tag.Title))
                    {
                        media.Name = tagFile.Tag.Title;
                        string sortTitle = tagFile.Tag.TitleSort;
                        if (!String.IsNullOrEmpty(sortTitle))
                        {
                            media.SortName = sortTitle;
                        }
                        else
                        {
                            media.SortName = media.Name;
                        }
                    }
                    media.AlbumArtist = ConvertArrayToStr(tagFile.Tag.AlbumArtists);
                    media.SortAlbumArist = ConvertArrayToStr(tagFile.Tag.AlbumArtistsSort);
                    media.Artist = ConvertArrayToStr(tagFile.Tag.Performers);
                    media.SortArtist = ConvertArrayToStr(tagFile.Tag.PerformersSort);
                    // Outside TVShow, empty sort keys take the display value and the virtual pair
                    // is filled from whichever of Artist and AlbumArtist is present; when both are
                    // empty the virtual pair is left unchanged.
                    if (media.Category != MediaDBCategoryType.TVShow)
                    {
                        if (String.IsNullOrEmpty(media.SortArtist) && !String.IsNullOrEmpty(media.Artist))
                        {
                            media.SortArtist = media.Artist;
                        }
                        if (String.IsNullOrEmpty(media.SortAlbumArist) && !String.IsNullOrEmpty(media.AlbumArtist))
                        {
                            media.SortAlbumArist = media.AlbumArtist;
                        }
                        //这里设备显示时，没有专辑艺术家，以艺术家—>专辑艺术家，专辑艺术家->艺术家
                        if (String.IsNullOrEmpty(media.AlbumArtist) && !String.IsNullOrEmpty(media.Artist))
                        {
                            media.VirtualAlbumArtist = media.Artist;
                            media.VirtualArtist = media.Artist;
                        }
                        else if (!String.IsNullOrEmpty(media.AlbumArtist) && String.IsNullOrEmpty(media.Artist))
                        {
                            media.VirtualArtist = media.AlbumArtist;
                            media.VirtualAlbumArtist = media.AlbumArtist;
                        }
                        else if (!String.IsNullOrEmpty(media.AlbumArtist) && !String.IsNullOrEmpty(media.Artist))
                        {
                            media.VirtualAlbumArtist = media.AlbumArtist;
                            media.VirtualArtist = media.Artist;
                        }
                        //显示排序，先艺术家->专辑艺术家
                        if (!String.IsNullOrEmpty(media.SortArtist))
                        {
                            media.VirtualSortArtist = media.SortArtist;
                        }
                        else
                        {
                            // Reached only when Artist is empty, since a non-empty Artist was
                            // already copied into SortArtist; with AlbumArtist "Band" this gives
                            // "Band".
                            media.VirtualSortArtist = media.VirtualArtist;
                        }
                        if (!String.IsNullOrEmpty(media.SortAlbumArist))
                        {
                            media.VirtualSortAlbumArtist = media.SortAlbumArist;
                        }
                        else
                        {
                            media.VirtualSortAlbumArtist = media.VirtualAlbumArtist;
                        }
                    }
                    else //电视节目显示作者（TVShow中没有专辑艺术家一说）
                    {
                        // TV shows fall back to the title for the artist, and the virtual fields
                        // copy the real ones, using Artist wherever AlbumArtist is empty.
                        if (String.IsNullOrEmpty(media.Artist))
                        {
                            media.Artist = media.Name;
                        }
                        if (String.IsNullOrEmpty(media.SortArtist))
                        {
                            media.SortArtist = media.Artist;
                        }
                        media.VirtualArtist = media.Artist;
                        media.VirtualSortArtist = media.SortArtist;
                        if (String.IsNullOrEmpty(media.AlbumArtist))
                        {
                            media.VirtualAlbumArtist = media.Artist;
                        }
                        else
                        {
                            media.VirtualAlbumArtist = media.AlbumArtist;
                        }
                        if (String.IsNullOrEmpty(media.SortAlbumArist))
                        {
                            // SortAlbumArist takes AlbumArtist here even when that is empty too,
                            // while the virtual sort key takes the virtual album artist filled
                            // just above.
                            media.SortAlbumArist = media.AlbumArtist;
                            media.VirtualSortAlbumArtist = media.VirtualAlbumArtist;
                        }
                        else
                        {
                            media.VirtualSortAlbumArtist = media.SortAlbumArist;
                        }
                    }
                    media.Comments = tagFile.Tag.Comment;
                    media.Rating = 0;
                    media.Composer = tagFile.Tag.FirstComposer;
                    media.SortComposer = tagFile.Tag.FirstComposerSort;
                    if (!String.IsNullOrEmpty(media.Composer) && String.IsNullOrEmpty(media.SortComposer))
                    {
                        media.SortComposer = media.Composer;
                    }
                    // AddedTime is the local time of parsing, not a value read from the tags.
                    media.AddedTime = DateTime.Now;
                    media.Description = tagFile.Properties.Description;
                    // Tag duration is in milliseconds; the probe block below may replace it.
                    media.Duration = tagFile.Properties.Duration.TotalMilliseconds;
                    // Album and SortAlbum fill each other when only one is set; when both are
                    // empty only podcasts and iTunesU get the name, so an episode titled "Ep12"
                    // with no album gets Album "Ep12".
                    if (!String.IsNullOrEmpty(media.Album) && string.IsNullOrEmpty(media.SortAlbum))
                    {
                        media.SortAlbum = media.Album;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(media.Album) && !string.IsNullOrEmpty(media.SortAlbum))
                        {
                            media.Album = media.SortAlbum;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(media.Album) && string.IsNullOrEmpty(media.SortAlbum))
                            {
                                if (media.Category == MediaDBCategoryType.iTunesU || media.Category == MediaDBCategoryType.Podcast)
                                {
                                    media.Album = media.SortAlbum = media.Name;
                                }
                            }
                        }
                    }
                    media.DiscCount = (int)tagFile.Tag.DiscCount;
                    media.DiscNumber = (int)tagFile.Tag.Disc;
                    media.Genre = tagFile.Tag.FirstGenre;
                    media.Grouping = tagFile.Tag.Grouping;
                    media.TrackCount = (int)tagFile.Tag.TrackCount;
                    media.TrackNumber = (int)tagFile.Tag.Track;
                    media.Year = (int)tagFile.Tag.Year;
                    // The type is rebuilt from tag flags: video and audio together give
                    // Video|Audio, and neither leaves None.
                    media.MediaType = MediaDBType.None;
                    if ((tagFile.Properties.MediaTypes & MediaTypes.Video) == MediaTypes.Video)
                    {
                        media.MediaType |= MediaDBType.Video;
                    }
                    if ((tagFile.Properties.MediaTypes & MediaTypes.Audio) == MediaTypes.Audio)
                    {
                        media.MediaType |= MediaDBType.Audio;
                    }
                    // Apple tags are preferred for feed URL and dates, then ID3v2; with neither,
                    // these fields stay unset.
                    var apiTag = tagFile.GetTag(TagTypes.Apple);
                    if (apiTag == null)
                    {
                        apiTag = tagFile.GetTag(TagTypes.ID3v2);
                    }
                    if (apiTag != null)
                    {
                        media.FeedURL = apiTag.FeedUrl;
                        media.ReleasedDate = apiTag.ReleaseDate;
                        media.PurchasedDate = apiTag.PurchaseDate;
                    }
                }
                //获取MediaInfo
                if (mediaFileInfo != null)
                {
                    // Probe data resets the type to Audio and switches it to Video only when a
                    // first video stream exists, so the result is exactly Audio or Video, the
                    // values SetMediaType's equality tests match; a probe with no program leaves
                    // even a video file as Audio.
                    media.MediaType = MediaDBType.Audio;
                    if (mediaFileInfo.Programs.Count > 0)
                    {
                        // Length is scaled by 1000 to the milliseconds the tag path uses, so 215.5
                        // becomes 215500.
                        media.Duration = mediaFileInfo.Length * 1000;
                        IMediaProgramInfo programInfo = mediaFileInfo.Programs[0];
                        if (programInfo != null)
                        {
                            if ((programInfo.AudioStreams != null) && (programInfo.AudioStreams.Count > 0))
                            {
                                IMediaAudioInfo audioInfo = programInfo.AudioStreams[0];
                                if (audioInfo != null)
                                {
                                    media.SampleRate = audioInfo.SampleRate;
                                }
                            }
                            if ((programInfo.VideoStreams != null) && (programInfo.VideoStreams.Count > 0))
                            {
                                IMediaVideoInfo videoInfo = programInfo.VideoStreams[0];
                                if (videoInfo != null)
                                {
                                    media.Resolution = new Size(videoInfo.Width, videoInfo.Height);
                                    media.VideWidth = videoInfo.Width;
                                    media.VideoHeight = videoInfo.Height;
                                    media.MediaType = MediaDBType.Video;
                                }
                            }
                        }
                    }
                }
                //设置是不是电影库文件
                if ((media.MediaType & MediaDBType.Video) == MediaDBType.Video
                    && category == MediaDBCategoryType.Movie)
                {
                    // HomeVideos also maps to NanoMediaType.Movie, but only video in the Movie
                    // category sets IsMovie.
                    media.IsMovie = true;
                }
                else
                {
                    media.IsMovie = false;
                }
                media.NanoType = SetMediaType(category, media.MediaType);
            }
            catch (Exception e)
            {
                Loger.Write(e);
            }
        }

        /// <summary>
        /// Music and MusicVideo test a flag, so Video|Audio passes both; Podcast, iTunesU and
        /// Audiobook test equality, so Video|Audio gives the audio podcast or iTunesU kind and
        /// throws for Audiobook. Movie, HomeVideos and TVShow ignore the type, and any other
        /// category throws.
        /// </summary>
        private static NanoMediaType SetMediaType(MediaDBCategoryType category, MediaDBType type)
        {
            switch (category)
            {
                case MediaDBCategoryType.Music:
                    if ((type & MediaDBType.Audio) == MediaDBType.Audio)
                    {
                        return NanoMediaType.Music;
                    }
                    // The message joins both names with no separator, so Music with type Video
                    // reads "MusicVideo", which looks like the other category's name.
                    throw new ArgumentException(category.ToString() + type.ToString());
                case MediaDBCategoryType.MusicVideo:
                    if ((type & MediaDBType.Video) == MediaDBType.Video)
                    {
                        return NanoMediaType.MusicVideo;
                    }
                    throw new ArgumentException(category.ToString() + type.ToString());
                case MediaDBCategoryType.Podcast:
                    if (type == MediaDBType.Video)
                    {
                        return NanoMediaType.VideoPodcast;
                    }
                    else
                    {
                        return NanoMediaType.AudioPodcast;
                    }
                case MediaDBCategoryType.iTunesU:
                    if (type == MediaDBType.Video)
                    {
                        return NanoMediaType.VideoiTunesU;
                    }
                    else
                    {
                        return NanoMediaType.AudioiTunesU;
                    }
                case MediaDBCategoryType.Audiobook:
                    if (type == MediaDBType.Audio)
                    {
                        return NanoMediaType.Audiobook;
                    }
                    throw new ArgumentException(category.ToString() + type.ToString());
                case MediaDBCategoryType.Movie:
                case MediaDBCategoryType.HomeVideos:
                    return NanoMediaType.Movie;
                case MediaDBCategoryType.TVShow:
                    return NanoMediaType.TVShow;
                default:
                    throw new ArgumentException("iDevice can't support this type: " + type);
            }
        }
        /// <summary>
        /// Joins the non-empty entries with "/", skipping null and empty ones: {"A", "", "B"} gives
        /// "A/B" and {"", "A"} gives "A". A null or empty array gives null, but an array of only
        /// empty entries gives an empty string; callers test with IsNullOrEmpty, so both count as
        /// missing.
        /// </summary>
        private static string ConvertArrayToStr(string[] strArr)
        {
            if (strArr != null && strArr.Length > 0)
            {
                string str = string.Empty;
                for (int i = 0; i < strArr.Length; i++)
                {
                    if (!string.IsNullOrEmpty(strArr[i]))
                    {
                        // When the next entry is non-empty the separator is added now; otherwise
                        // one is added before this entry only if str lacks it, which stops gaps
                        // from doubling it, as in {"A", "B", ""} giving "A/B".
                        if (i + 1 < strArr.Length && !string.IsNullOrEmpty(strArr[i + 1]))
                        {
                            str += strArr[i] + "/";
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(str))
                            {
                                str += strArr[i];
                            }
                            else
                            {
                                if (str.EndsWith("/"))
                                {
                                    str += strArr[i];
                                }
                                else
                                {
                                    str += "/" + strArr[i];
                                }
                            }
                        }
                    }
                }
                return str;
            }
            return null;
        }

        /// <summary>
        /// Compares the total size of files directly in the device's Artwork folder (subfolders not
        /// counted) with free space on the drive of the working copies.
        /// </summary>
        public static bool IsSpaceEnough(iPodDevice device)
        {
            long artworkSize = 0L;
            string artworkPath = Path.Combine(device.DevicePath, @"iPod_Control\Artwork");
            // A missing Artwork folder counts as zero bytes, so any free space above zero passes.
            if (Directory.Exists(artworkPath))
            {
                string[] artworks = Directory.GetFiles(artworkPath);
                if (artworks != null)
                {
                    foreach (string item in artworks)
                    {
                        FileInfo info = new FileInfo(item);
                        artworkSize = artworkSize + info.Length;
                    }
                }
            }
            // Free space is read on the root of the local temp path's drive, e.g. "C:\" for a path
            // on C:, and equal sizes return false because the test is strict.
            DriveInfo driveInfo = new DriveInfo(Directory.GetDirectoryRoot(iPodConfig.LocalTempPath));
            if (driveInfo.AvailableFreeSpace > artworkSize)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
