/*
 * Holds one track's record for the device database, extending the shared media type with numeric
 * ids, ordering slots, artist fallbacks and file traits. Sort strings go through the inherited
 * property table by kind, while ids, orders and the virtual artist fields are plain storage that
 * FillMediaInfo and other code fill. Several getters derive a value on each read: a format code
 * from the path's extension, a sample count from duration and rate, bookmark and shuffle flags
 * from NanoType, and an artwork status from the cache id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ZALRELIN.Device.IOS.iPod;

namespace ZALRELIN.Device.IOS.COM
{
    class iPodMedia : Media, IComparetor
    {
        private NanoMediaType nanoMediaType;

        //genreId  流派ID
        public int GenreId
        {
            get;
            set;
        }
        public long GeniusId
        {
            get;
            set;
        }
        //AlbumId   ID
        public long AlbumId             //归一化的  专辑ID
        {
            get;
            set;
        }
        public int TrackArtistId      //归一化的  作者ID
        {
            get;
            set;
        }
        public int ComposerId       //归一化的  创作者ID
        {
            get;
            set;
        }
        public long TitleOrder       //歌曲的ID
        {
            get;
            set;
        }
        public int TrackArtistOrder    //用作者ID 去ArtistWithPIDs找PersistentID 
        {
            get;
            set;
        }
        public int AlbumOrder         //专辑ID   去 Album找
        {
            get;
            set;
        }
        public int GenreOrder
        {
            get;
            set;
        }
        public int ComposerOrder      //创作者ID  去ComposerWithPIDS找
        {
            get;
            set;
        }
        public int AlbumArtistOrder  //专辑艺术家ID  去AlbumArtist找
        {
            get;
            set;
        }
        public int SeriesNameOrder
        {
            get;
            set;
        }
        public int PhysicalOrder
        {
            get;
            set;
        }
        public long AlbumArtistId     //归一化的  专辑艺术家ID
        {
            get;
            set;
        }
        public long RealAlbumArtistId     //归一化的  专辑艺术家ID
        {
            get;
            set;
        }
        /// <summary>
        /// Stored in the inherited Properties table under SortAlbumArtist, so this property and any
        /// code reading that kind see one value; SortArtist, SortAlbum, SortComposer and SortName
        /// below work the same way.
        /// </summary>
        public string SortAlbumArist
        {
            get
            {
                return GetValue(MediaPropertyKind.SortAlbumArtist);
            }
            set
            {
                Properties[MediaPropertyKind.SortAlbumArtist] = value;
            }
        }
        public string SortArtist
        {
            get
            {
                return GetValue(MediaPropertyKind.SortArtist);
            }
            set
            {
                Properties[MediaPropertyKind.SortArtist] = value;
            }
        }
        /// <summary>
        /// Display fallbacks that FillMediaInfo derives from Artist and AlbumArtist, each filled
        /// from the other when one is empty; unlike the sort strings they are plain fields, not
        /// entries in Properties.
        /// </summary>
        public string VirtualAlbumArtist
        {
            get ;
            set ;
        }
        public string VirtualArtist
        {
            get;
            set;
        }
        public string VirtualSortAlbumArtist
        {
            get ;
            set ;
        }
        public string VirtualSortArtist
        {
            get;
            set;
        }
        //AlbumSort
        public string SortAlbum
        {
            get
            {
                return GetValue(MediaPropertyKind.SortAlbum);
            }
            set
            {
                Properties[MediaPropertyKind.SortAlbum] = value;
            }
        }
        //ComposerSort
        public string SortComposer
        {
            get
            {
                return GetValue(MediaPropertyKind.SortComposer);
            }
            set
            {
                Properties[MediaPropertyKind.SortComposer] = value;
            }
        }
        /// <summary>
        /// Upper-cases and trims the path's extension, so ".m4a" gives 502, ".Wav" gives 701 and
        /// ".mp3" gives 301; an extension in none of the three lists, or no extension at all, also
        /// gives 301.
        /// </summary>
        public  int AudioFormat
        {
            get
            {
                string extenson = System.IO.Path.GetExtension(Path).ToUpper().Trim();
                if (group301.Contains(extenson))
                {
                    return 301;
                }
                if (group502.Contains(extenson))
                {
                    return 502;
                }
                if (group701.Contains(extenson))
                {
                    return 701;
                }
                //默认返回 301
                return 301;
            }
        }
        //采样率 * 长度
        public long SampleTimes
        {
            // Duration is in milliseconds, so dividing by 1000 turns duration times rate into a
            // sample count: 180000 ms at 44100 Hz gives 7938000, and the cast to long drops any
            // fraction.
            get
            {
                return (long)(Duration*SampleRate/1000);
            }
        }

        public int VideWidth
        {
            get;
            set;
        }

        public int VideoHeight
        {
            get;
            set;
        }
        /// <summary>
        /// Entries are upper case because AudioFormat upper-cases before the lookup, so a new
        /// extension must be added in that form; field initializers run before any constructor, so
        /// the lists exist even though declared after the getter.
        /// </summary>
        private List<string> group701 = new List<string>() { ".AIF", ".WAV" };
        private List<string> group301 = new List<string>() { ".MP3" };
        private List<string> group502 = new List<string>() { ".M4V", ".M4B", ".M4A", ".MP4" };

        public long Extension
        {
            get
            {
                return NanoCommonMethods.GetExtensionValue(Path);
            }
        }

        public string SortName
        {
            get
            {
                return GetValue(MediaPropertyKind.SortName);
            }
            set
            {
                Properties[MediaPropertyKind.SortName] = value;
            }
        }
        
        public NanoMediaType NanoType
        {
            get
            {
                return nanoMediaType;
            }
            set
            {
                nanoMediaType = value;
            }
        }

        public int LocationKindId
        {
            get;
            set;
        }
        public bool IsMovie
        {
            get;
            set;
        }
        public string Grouping
        {
            get;
            set;
        }
        /// <summary>
        /// Gives 0 for Music and MusicVideo and 1 for every other NanoType, such as podcasts,
        /// audiobooks, movies and TV shows.
        /// </summary>
        public int RememberBookmark
        {
            get
            {
                if (NanoType == NanoMediaType.Music ||
                    NanoType == NanoMediaType.MusicVideo)
                {
                    return 0;
                }
                return 1;
            }
        }
        /// <summary>
        /// Shares RememberBookmark's value: 0 for music and music videos, 1 for everything else.
        /// </summary>
        public int ExcludeFromShuffle
        {
            get { return RememberBookmark; }
        }

        public int BaseLocationId { get; set; }
        /// <summary>
        /// Gives 2 while ArtworkCacheId is still 0 and 1 once it holds any other value, negative
        /// ones included.
        /// </summary>
        public int ArtworkStatus
        {
            get
            {
                if (ArtworkCacheId == 0)
                {
                    return 2;
                }
                return 1;
            }
        }
        private int artworkid;
        public int ArtworkCacheId
        {
            get 
            { 
                return artworkid; 
            }
            set 
            { 
                artworkid = value; 
            }
        }
        public string Location { get; set; }
        public int addorder;
        public int artworksize;
    }
}
