/*
 * Represents one browser bookmark as a thumbnail media item backed by a BookmarkRecord. Its file
 * manager is taken from the owning BookmarkManager's device. Every property reads and writes a
 * record field directly, so changing one changes the record that BookmarkList later saves. New
 * bookmarks are built from a title, URL, parent id and type, and BookmarkList.Add gives them their
 * id.
 */
using System;

using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class Bookmark : ThumbnailMedia<BookmarkRecord>, IBookmark
    {
        private BookmarkManager owner;

        public Bookmark(BookmarkManager owner, BookmarkRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        public Bookmark(BookmarkManager owner, string title, string url, int parentid, BookmarkType type)
        {
            this.owner = owner;

            Record.Title = title;
            // A parent id of 0 is not written, so the record keeps whatever ParentId it starts
            // with.
            if (parentid != 0)
            {
                Record.ParentId = parentid;
            }
            Record.Url = url;
            Record.Type = type;
        }

        /// <summary>
        /// Copies display, tree and read-state fields from any IBookmark. This override copies
        /// neither Id nor ParentId, so the target keeps its own.
        /// </summary>
        public override void Assign(object src)
        {
            base.Assign(src);

            IBookmark bookmark = src as IBookmark;
            if (bookmark != null)
            {
                Title = bookmark.Title;
                Url = bookmark.Url;
                Type = bookmark.Type;
                SpecialType = bookmark.SpecialType;
                Kind = bookmark.Kind;
                ChildrenCount = bookmark.ChildrenCount;
                Position = bookmark.Position;
                Read = bookmark.Read;
            }
        }

        public override FileManager FileManager
        {
            // This is looked up through the owner on every access, and both constructors set the
            // owner.
            get { return owner.Device.FileManager; }
        }

        public int Id
        {
            get { return this.Record.Id; }
            set { this.Record.Id = value; }
        }

        public int ParentId
        {
            get { return this.Record.ParentId; }
            set { this.Record.ParentId = value; }
        }

        public string Title
        {
            get { return this.Record.Title; }
            set { this.Record.Title = value; }
        }

        public string Url
        {
            get { return this.Record.Url; }
            set { this.Record.Url = value; }
        }

        public int ChildrenCount
        {
            get { return this.Record.ChildrenCount; }
            set { this.Record.ChildrenCount = value; }
        }

        public BookmarkType Type
        {
            get { return this.Record.Type; }
            set { this.Record.Type = value; }
        }

        public BookmarkSpecialType SpecialType
        {
            get { return this.Record.SpecialType; }
            set { this.Record.SpecialType = value; }
        }

        public BookmarkKind Kind
        {
            get { return this.Record.Kind; }
            set { this.Record.Kind = value; }
        }

        public int Position
        {
            get { return this.Record.Position; }
            set { this.Record.Position = value; }
        }

        public bool Read
        {
            get { return this.Record.Read; }
            set { this.Record.Read = value; }
        }
    }
}
