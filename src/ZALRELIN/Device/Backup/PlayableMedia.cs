/*
 * Adds an id, a duration and artist, album, genre and year metadata to media, all stored in
 * Record. Assign extends the media copy with these fields and overwrites them whatever this item
 * held. The category constructor sets Record.Category after the base constructors have processed
 * the path.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    abstract class PlayableMedia<T> : Media<T>
        where T : PlayableMediaRecord, new()
    {
        public PlayableMedia()
        {
            

        }
        public PlayableMedia(T record)
            : base(record)
        {
        }

        /// <summary>
        /// Music uses this constructor for new tracks, passing the category chosen in
        /// MusicList.Add.
        /// </summary>
        public PlayableMedia(string fullName, MediaCategoryType category)
            : base(fullName)
        {

            Record.Category = category;
        }

        #region IMobileAssignable members
        public override void Assign(object source)
        {
            base.Assign(source);

            IPlayableMedia media = source as IPlayableMedia;
            if (media != null)
            {
                Record.Duration = media.Duration;
                // IPlayableMedia
                // 所有基本属性
                // 所有元数据属性 -> IBaseMetaInfo

                Record.Artist = media.Artist;
                Record.Album = media.Album;
                Record.Genre = media.Genre;
                Record.Year = media.Year;
            }

        }
        #endregion


        #region IPlayable 成员

        /// <summary>
        /// The id is exposed as object but stored as long: the getter boxes it, and the setter
        /// unboxes it with a long cast. Assigning a boxed int such as 5 therefore throws
        /// InvalidCastException, while 5L works.
        /// </summary>
        public object Id
        {
            get
            {
                return Record.Id;
            }

            set
            {
                Record.Id = (long)value;
            }
        }

        public double Duration
        {
            get
            {
                return Record.Duration;
            }

            set
            {
                Record.Duration = value;
            }
        }

        #endregion

        #region IBaseMetaInfo 成员

        public string Artist
        {
            get
            {
                return Record.Artist;
            }

            set
            {
                Record.Artist = value;
            }
        }

        public string Album
        {
            get
            {
                return Record.Album;
            }

            set
            {
                Record.Album = value;
            }
        }

        public string Genre
        {
            get
            {
                return Record.Genre;
            }

            set
            {
                Record.Genre = value;
            }
        }

        public int Year
        {
            get
            {
                return Record.Year;
            }

            set
            {
                Record.Year = value;
            }
        }

        #endregion

    }
}
