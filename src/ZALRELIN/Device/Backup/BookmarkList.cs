/*
 * Holds the device's browser bookmarks and stores them through the device's file manager as
 * Bookmark.list. Loading clears the list, wraps each stored record, marks it unchanged and tracks
 * the highest id, so Add can give a new bookmark the next id. Saving writes every record and
 * accepts changes only when the write succeeds.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class BookmarkList
       : ReadWriteSyncItemList<Bookmark, IBookmark>, IBookmarkList
    {
        private const string BookmarkListName = "Bookmark.list";

        private BookmarkManager owner;
        private int maxId;
        public BookmarkList(BookmarkManager manager)
        {
            this.owner = manager;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            BookmarkContent bookmarkListContent = new BookmarkContent();
            bookmarkListContent.Bookmarks = GetRecords<BookmarkRecord>();

            bool success = owner.Device.FileManager.SavePList(BookmarkListName, bookmarkListContent);

            // 在同步到设备成功后，重置为未修改过标记
            if (success)
                this.AcceptChanges();

            return success;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            this.ListClear();

            BookmarkContent bookmarkListContent = owner.Device.FileManager.LoadPList<BookmarkContent>(BookmarkListName);
            // A null content leaves the list empty, and the load still reports success.
            if (bookmarkListContent != null)
            {
                foreach (BookmarkRecord rec in bookmarkListContent.Bookmarks)
                {
                    Bookmark bookmark = new Bookmark(this.owner, rec);

                    // For example, stored ids 2 and 9 leave maxId at 9, and the next Add uses 10.
                    if (bookmark.Id > maxId)
                        maxId = bookmark.Id;

                    this.ListAdd(bookmark);
                    
                    // Accepting right after adding keeps loaded bookmarks from counting as pending
                    // changes.
                    bookmark.AcceptChanges();
                }
            }

            return true;
        }

        public IBookmark Add(string title, string url, int parentid, BookmarkType type)
        {
            Bookmark item = new Bookmark(owner, title, url, parentid, type);
            item.Id = ++maxId;
            this.Add(item);
            return item;
        }

        /// <summary>
        /// Returns the first bookmark with a matching id, or null if none matches.
        /// </summary>
        public IBookmark Find(int id)
        {
            foreach (IBookmark markItem in this)
            {
                if (markItem.Id == id)
                {
                    return markItem;
                }
            }
            return null;
        }
    }
}
