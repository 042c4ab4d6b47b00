/*
 * Keeps the Music items of one MusicManager. The Add overloads create new local items whose ids
 * continue from the current count, placing bare file names in a default or given directory. The
 * Find overloads scan the list for the first item matching an id or a path.
 */
namespace ZALRELIN.Device.Android
{
    using System;
    using ZALRELIN.Common;
    using ZALRELIN.Device.Android.Protocols.Packets;
    using System.IO;

    class MusicList : DataItemList<Music, IAudio>, IAudioList
    {
        private MusicManager owner;

        internal MusicList(MusicManager owner)
            : base()
        {
            this.owner = owner;
        }
        #region IMusicList Members

        public IAudio Add(String fileName)
        {
            return this.Add(fileName, MediaCategoryType.music);
        }

        /// <summary>
        /// A name whose root contains a colon, such as a drive-letter path, is cut to its file
        /// name. A bare name is then placed under the device's music directory, the title is the
        /// name without its extension, and both timestamps are the current time.
        /// </summary>
        public IAudio Add(String destFileName, MediaCategoryType category)
        {            
            if(!string.IsNullOrEmpty(destFileName) && UnixPath.GetPathRoot(destFileName).Contains(":"))
            {
                destFileName = UnixPath.GetFileName(destFileName);
            }
            String name = destFileName;
            String path = this.owner.Device.StorageInfos.ANDROID_DIRECTORY_MUSIC;
            if (string.IsNullOrEmpty(UnixPath.GetDirectoryName(destFileName)))
            {
                name = UnixPath.Combine(path, destFileName);
            }

            String title = UnixPath.GetFileNameWithoutExtension(destFileName);
            // The provisional id is Count + 1, so a list of 3 items gives 4.
            Music song = new Music(this.owner, this.Count + 1, title, name, DateTime.Now, DateTime.Now);       
            base.Add(song);
            return song;
        }

        /// <summary>
        /// Same as the overload above, except that a bare name goes under the caller's directory
        /// and names with a colon are not cut.
        /// </summary>
        public IAudio Add(String sMusicPath, String destFileName)
        {
            String name = destFileName;
            String path = sMusicPath;
            if (string.IsNullOrEmpty(UnixPath.GetDirectoryName(destFileName)))
            {
                name = UnixPath.Combine(path, destFileName);
            }

            String title = UnixPath.GetFileNameWithoutExtension(destFileName);
            Music song = new Music(this.owner, this.Count + 1, title, name, DateTime.Now, DateTime.Now);
            base.Add(song);
            return song;             
        }
       
        /// <summary>
        /// int.Equals(object) is true only for a boxed int of the same value, so passing a long 5
        /// finds nothing.
        /// </summary>
        public IAudio Find(Object id)
        {
            foreach (Music song in this)
            {
                if(song.Id.Equals(id))
                {
                    return song;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares paths ignoring case and returns the first match.
        /// </summary>
        public IAudio Find(String path)
        {
            foreach (Music song in this)
            {
                if (String.Compare(song.Path, path, true) == 0)
                {
                    return song;                   
                }
            }
            return null;
        }

        #endregion
    }
}
