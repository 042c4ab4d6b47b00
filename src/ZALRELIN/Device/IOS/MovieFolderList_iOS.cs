/*
 * Holds the manager's video folders, and in MovieList one folder's movies. Both lists set the
 * parent of each item added or updated, which items need to reach the manager. New folders and
 * movies reserve an id from the media database before the item is built and added.
 */
using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    class MovieFolderList : DataItemList<MovieFolder, IVideoFolder>, IVideoFolderList
    {
        IOSMovieManager owner;

        internal MovieFolderList(IOSMovieManager owner)
            : base()
        {
            this.owner = owner;
        }

        /// <summary>
        /// The path becomes the title. A folder made here is deletable, renamable and new.
        /// </summary>
        public IVideoFolder Add(string path, MediaFolderCategory category)
        {
            long id;
            owner.MediaDB.BeginAddPlaylist(out id);
            MovieFolder node = new MovieFolder(id, path, category, MediaAttributes.Deletable | MediaAttributes.Renamable | MediaAttributes.NewAdded);            
            Add(node);
            return node;
        }

        /// <summary>
        /// Returns the first Camera-category folder, creating one titled "Camera" if none exists,
        /// so reading the property can add a folder.
        /// </summary>
        public MovieFolder CameraFolder
        {
            get
            {
                foreach (MovieFolder node in this)
                {
                    if (node.Category == MediaFolderCategory.Camera)
                    {
                        return node;
                    }
                }

                return (MovieFolder)Add("Camera", MediaFolderCategory.Camera);
            }
        }

        IVideoFolder IVideoFolderList.CameraFolder
        {
            get { return CameraFolder; }
        }

        /// <summary>
        /// Path is the id as text, so "42" finds the folder with id 42; the comparison ignores
        /// case. Returns null when nothing matches.
        /// </summary>
        public MovieFolder Find(string path)
        {
            foreach (MovieFolder node in this)
            {
                if (string.Compare(node.Path, path, true) == 0)
                {
                    return node;
                }
            }

            return null;
        }

        IVideoFolder IVideoFolderList.Find(string path)
        {
            return Find(path);
        }

        /// <summary>
        /// Linking the folder here gives it the path to the manager.
        /// </summary>
        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);

            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Update:
                    ((MovieFolder)e.DataItem).Parent = this;
                    break;
            }
        }

        public IOSMovieManager MovieManager
        {
            get { return owner; }
        }
    }

    class MovieList : DataItemList<Movie, IVideo>, IVideoList
    {
        MovieFolder folder;

        public MovieList(MovieFolder folder)
            : base()
        {
            this.folder = folder;
        }

        /// <summary>
        /// Defaults to the Camera category.
        /// </summary>
        public IVideo Add(string fileName)
        {
            return Add(fileName, MediaCategoryType.Camera);
        }

        public IVideo Add(string fileName, MediaCategoryType category)
        {
            long id;
            // The id is reserved under the mapped database category before the movie exists; its
            // added time is the local time now.
            folder.MovieManager.MediaDB.BeginAddMedia(out id, IOSMediaManager.CategoryToDBCategory(category));

            Movie node = new Movie(id, fileName, category, DateTime.Now);
            base.Add(node);
            return node;
        }

        /// <summary>
        /// Linking the movie here gives it the path to the manager.
        /// </summary>
        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);

            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Update:
                    ((Movie)e.DataItem).Parent = folder;
                    break;
            }
        }
    }
}
