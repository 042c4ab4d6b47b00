using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Safari's bookmarks and folders, read from and written to the device's Bookmarks.db
    /// through BookmarkDB; changes reach the device by a restore of the database.
    /// </summary>
    internal class IOSBookmarkManager : IOSWritableContentManager, IBrowserMarkManager, IMobileResDBSize
    {
        private const string BookmarksPath = "Library/Safari/Bookmarks.db";
        private readonly BookmarkList bookmarks;
        private long dbSize;

        public IOSBookmarkManager(IOSDevice device)
            : base(device)
        {
            this.bookmarks = new BookmarkList(this);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.BrowserMark; }
        }

        public IBookmarkList Bookmarks
        {
            get { return this.bookmarks; }
        }

        public long DBSize
        {
            get { return this.dbSize; }
        }

        protected override bool OnLoad(AsyncTask task)
        {
            List<Bookmark> items = new List<Bookmark>();
            string dbPath = this.GetDBFile("HomeDomain", BookmarksPath);
            this.dbSize = 0;
            if (dbPath != null)
            {
                this.dbSize = new System.IO.FileInfo(dbPath).Length;
                using (BookmarkDB db = new BookmarkDB(dbPath))
                {
                    foreach (BaseIOSBookmarkRecord record in db.GetItems())
                    {
                        items.Add(new Bookmark(record));
                    }
                }
            }
            this.bookmarks.Reload(items);
            this.statItem.Set(items.FindAll(item => item.Type == BookmarkType.Url).Count, this.dbSize);
            return true;
        }

        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            Bookmark[] changes = DeletedFirst(this.bookmarks.GetChanges());
            if (changes.Length == 0)
            {
                return true;
            }
            string dbPath = this.GetDBFile("HomeDomain", BookmarksPath);
            if (dbPath == null)
            {
                task.ErrorText = "The device has no bookmarks database.";
                return false;
            }
            using (BookmarkDB db = new BookmarkDB(dbPath))
            {
                db.BeginUpdate();
                // Entries come in the list's order, so a new folder is written before what it
                // holds.
                foreach (Bookmark item in changes)
                {
                    db.UpdateItem(item);
                }
                db.EndUpdate();
            }
            files.Add(new KeyValuePair<string, string>("HomeDomain", BookmarksPath));
            return true;
        }

        protected override void OnClear()
        {
            this.bookmarks.Clear();
        }

        /// <summary>
        /// The written database gives the new entries' ids and places: it is read again.
        /// </summary>
        protected override void OnAccepted()
        {
            this.OnLoad(null);
        }

        internal class Bookmark : BaseIOSBookmark<BaseIOSBookmarkRecord>
        {
            public Bookmark()
            {
            }

            public Bookmark(BaseIOSBookmarkRecord record)
                : base(record)
            {
            }

            public override string ToString()
            {
                return this.Title;
            }
        }

        /// <summary>
        /// The bookmarks; a new entry has a negative id (what it holds names it by that) until it
        /// is written.
        /// </summary>
        internal class BookmarkList : IOSItemList<Bookmark, IBookmark>, IBookmarkList
        {
            private int newIds;

            public BookmarkList(IOSBookmarkManager owner)
                : base(owner)
            {
            }

            public IBookmark Add(string title, string url, int parentId, BookmarkType type)
            {
                Bookmark item = new Bookmark();
                item.Id = -(++this.newIds);
                item.Title = title;
                item.Url = url;
                item.ParentId = parentId;
                item.Type = type;
                this.Add(item);
                return item;
            }

            IBookmark IBookmarkList.Find(int id)
            {
                return this.Find(id);
            }
        }
    }
}
