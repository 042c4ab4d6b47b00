using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// One artist, album or genre name of the media library.
    /// </summary>
    internal class MusicCategory : IAudioCategory
    {
        private readonly int id;
        private readonly string title;

        public MusicCategory(int id, string title)
        {
            this.id = id;
            this.title = title;
        }

        public int Id
        {
            get { return id; }
        }

        public string Title
        {
            get { return title; }
        }
    }

    /// <summary>
    /// The artists, albums or genres of the media library, rebuilt on every load.
    /// </summary>
    internal class MusicCategoryList : List<IAudioCategory>, IAudioCategoryList
    {
        /// <summary>
        /// The first category with this title (case-sensitive), or null.
        /// </summary>
        public IAudioCategory Find(string title)
        {
            foreach (IAudioCategory category in this)
            {
                if (string.Equals(category.Title, title))
                {
                    return category;
                }
            }
            return null;
        }
    }
}
