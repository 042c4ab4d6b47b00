/*
 * Playable media items that add id, duration, artist, album, genre and year to the media record.
 * Assign copies those tags from any IPlayableMedia source after the base copy. Load takes the id,
 * and the duration when it is nonzero, from a scanned media node after the base load.
 */
using System;

using ZALRELIN.Device.Transfer;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Serialization;

namespace ZALRELIN.Device.Android
{
    internal abstract class PlayableMedia<T> : Media<T>
        where T : PlayableMediaRecord, new()
    {
        public PlayableMedia() : base()
        {
        }

        public PlayableMedia(T record)
            : base(record)
        {
        }

        public PlayableMedia(string fullName, MediaCategoryType category)
            : base(fullName)
        {
            Record.Category = category;
        }

        public override void Assign(object source)
        {
            base.Assign(source);

            IPlayableMedia file = source as IPlayableMedia;
            if (file != null)
            {
                Record.Duration = file.Duration;
                Record.Artist = file.Artist;
                Record.Album = file.Album;
                Record.Genre = file.Genre;
                Record.Year = file.Year;
            }
        }

        protected override void Load(MediaScanResponse.MediaNode node)
        {
            base.Load(node);

            Record.Id = node.id;
            // A zero duration in the scan counts as unknown and leaves the stored duration
            // unchanged.
            if (node.duration != 0)
            {
                Record.Duration = node.duration;
            }
        }

        public object Id
        {
            get { return Record.Id; }
            // The record stores an int, so any value is converted with Convert.ToInt32; e.g. the
            // string "42" and a long 42 both become 42.
            set { Record.Id = Convert.ToInt32(value); }
        }

        public double Duration
        {
            get { return Record.Duration; }
            set { Record.Duration = value; }
        }

        public string Artist
        {
            get { return Record.Artist; }
            set { Record.Artist = value; }
        }

        public string Album
        {
            get { return Record.Album; }
            set { Record.Album = value; }
        }

        public string Genre
        {
            get { return Record.Genre; }
            set { Record.Genre = value; }
        }

        public int Year
        {
            get { return Record.Year; }
            set { Record.Year = value; }
        }
    }


}
