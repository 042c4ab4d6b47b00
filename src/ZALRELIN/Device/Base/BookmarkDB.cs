using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A row of Safari's bookmarks table: a link or a folder under its parent folder (0 is the
    /// root).
    /// </summary>
    public class BaseIOSBookmarkRecord : DataRecord
    {
        [Obfuscation]
        public int id;
        [Obfuscation]
        public int parent;
        [Obfuscation]
        public int type;
        [Obfuscation]
        public string title;
        [Obfuscation]
        public string url;
        [Obfuscation]
        public int num_children;
        [Obfuscation]
        public int order_index;
        [Obfuscation]
        public bool read;
        [Obfuscation]
        public string external_uuid;
        public BookmarkKind kind;
        public BookmarkSpecialType specialType;
    }

    /// <summary>
    /// A bookmark or folder over its record.
    /// </summary>
    public abstract class BaseIOSBookmark<T> : DataItem<T>, IBookmark where T : BaseIOSBookmarkRecord, new()
    {
        protected BaseIOSBookmark()
        {
        }

        protected BaseIOSBookmark(T record)
            : base(record)
        {
        }

        public int Id { get { return this.Record.id; } set { this.Record.id = value; } }
        public string Title { get { return this.Record.title; } set { this.Record.title = value; } }
        public string Url { get { return this.Record.url; } set { this.Record.url = value; } }
        public BookmarkType Type { get { return (BookmarkType)this.Record.type; } set { this.Record.type = (int)value; } }
        public BookmarkSpecialType SpecialType { get { return this.Record.specialType; } set { this.Record.specialType = value; } }
        public BookmarkKind Kind { get { return this.Record.kind; } set { this.Record.kind = value; } }
        public int ChildrenCount { get { return this.Record.num_children; } set { this.Record.num_children = value; } }
        public int Position { get { return this.Record.order_index; } set { this.Record.order_index = value; } }
        public bool Read { get { return this.Record.read; } set { this.Record.read = value; } }
        public int ParentId { get { return this.Record.parent; } set { this.Record.parent = value; } }

        /// <summary>
        /// Takes the kind, place and state of a bookmark of any device; the item keeps its own id,
        /// parent, title and address.
        /// </summary>
        public override void Assign(object source)
        {
            IBookmark item = source as IBookmark;
            if (item == null || object.ReferenceEquals(item, this))
            {
                return;
            }
            this.Kind = item.Kind;
            this.SpecialType = item.SpecialType;
            this.Position = item.Position;
            this.Read = item.Read;
            this.OnItemChanged(DataItemAction.Modify);
        }
    }

    /// <summary>
    /// Safari's Bookmarks.db (iOS 7 and later): the bookmarks table, whose special folders
    /// (special_id not 0: the favorites bar, the reading list) are not listed. New entries may
    /// name a folder added in the same update by the negative id it was given; it is written
    /// under that folder's new id.
    /// </summary>
    internal class BookmarkDB : SqliteDatabase, IBookmarkDB
    {
        private const string SelectItems = "select id, parent, type, title, url, num_children, order_index, external_uuid, read is not null and read <> 0 as read from bookmarks where id > 0 and special_id = 0 order by parent, order_index";
        private const string InsertItem = "insert into bookmarks (special_id, parent, type, title, url, num_children, editable, deletable, hidden, hidden_ancestor_count, order_index, external_uuid, last_modified, added, deleted) values (0, @parent, @type, @title, @url, 0, 1, 1, 0, 0, (select count(*) from bookmarks where parent = @parent), @uuid, @modified, 1, 0)";
        private const string DeleteItem = "delete from bookmarks where id = @id and special_id = 0";
        private const string UpdateChildren = "update bookmarks set num_children = (select count(*) from bookmarks as b where b.parent = bookmarks.id) where type = 1";

        private readonly Dictionary<int, int> newIds = new Dictionary<int, int>();

        public BookmarkDB(string dbPath)
            : base(dbPath, null)
        {
        }

        public int GetBookmarksCount()
        {
            return this.helper.ExecuteIntScalar("select count(*) from bookmarks where id > 0 and special_id = 0 and type = 0");
        }

        public IList<BaseIOSBookmarkRecord> GetItems()
        {
            List<BaseIOSBookmarkRecord> items = new List<BaseIOSBookmarkRecord>();
            if (this.Exists)
            {
                items.AddRange(this.helper.ExecuteDataList<BaseIOSBookmarkRecord>(SelectItems));
            }
            return items;
        }

        /// <summary>
        /// Inserts a new entry (its id becomes the row's) or removes a deleted one; 1 when a row
        /// changed.
        /// </summary>
        public int UpdateItem(BaseIOSBookmark<BaseIOSBookmarkRecord> item)
        {
            switch (item.ItemState)
            {
                case DataItemState.New:
                    {
                        int parent;
                        if (this.newIds.TryGetValue(item.ParentId, out parent))
                        {
                            item.ParentId = parent;
                        }
                        int ret = this.helper.ExecuteNonQuery(InsertItem,
                            new SQLiteParameter("@parent", item.ParentId),
                            new SQLiteParameter("@type", (int)item.Type),
                            new SQLiteParameter("@title", item.Title),
                            new SQLiteParameter("@url", item.Type == BookmarkType.Folder ? null : item.Url),
                            new SQLiteParameter("@uuid", Guid.NewGuid().ToString().ToUpperInvariant()),
                            new SQLiteParameter("@modified", DateTime.Now.ToEpoch2001()));
                        if (ret > 0)
                        {
                            int id = (int)this.helper.GetLastInsertRowId();
                            this.newIds[item.Id] = id;
                            item.Id = id;
                        }
                        return ret;
                    }
                case DataItemState.Deleted:
                    return this.helper.ExecuteNonQuery(DeleteItem, new SQLiteParameter("@id", item.Id));
                default:
                    return 0;
            }
        }

        public int ClearAll()
        {
            return this.helper.ExecuteNonQuery("delete from bookmarks where id > 0 and special_id = 0");
        }

        public void BeginUpdate()
        {
            this.newIds.Clear();
            this.helper.ExecuteNonQuery("BEGIN");
        }

        /// <summary>
        /// Counts the folders' children anew and commits.
        /// </summary>
        public void EndUpdate()
        {
            this.helper.ExecuteNonQuery(UpdateChildren);
            this.helper.ExecuteNonQuery("COMMIT");
        }
    }
}
