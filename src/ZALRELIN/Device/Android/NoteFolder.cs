/*
 * A note folder kept as a NoteFolderRecord together with its owning NotesManager and a
 * NoteItemList of its notes. Title, category, kind, id and parent id pass straight through to the
 * record, and Assign copies title, category and kind from another INoteFolder. Saving a folder
 * does no work of its own.
 */
using ZALRELIN.Device.Transfer;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    internal class NoteFolder : DataItem<Android.Serialization.NoteFolderRecord>, INoteFolder
    {
        private NotesManager owner;
        private NoteItemList items;
        /// <summary>
        /// Attributes are held in this field instead of the record, so every note folder reports
        /// the same fixed set.
        /// </summary>
        MediaAttributes attrs = MediaAttributes.Renamable | MediaAttributes.Moveable | MediaAttributes.Explorable | MediaAttributes.ReadOnlyProperty ;
        /// <summary>
        /// Starts from the record the base default constructor provides and sets only the title;
        /// the other constructor wraps an existing record.
        /// </summary>
        public NoteFolder(NotesManager owner, string folderName)
        {
            this.owner = owner;
            this.items = new NoteItemList(this);

            Record.Title = folderName;
        }

        public NoteFolder(NotesManager owner, Serialization.NoteFolderRecord record)
            : base(record)
        {
            this.owner = owner;
            this.items = new NoteItemList(this);
        }

        #region IMobileAssignable Members

        public void Assign(object source)
        {
            INoteFolder folder = source as INoteFolder;
            if (folder != null)
            {
                Title = folder.Title;
                Category = folder.Category;
                Kind = folder.Kind;
            }
        }

        #endregion

        #region IMobileItemSync Members

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            // Returns a task built with a true result flag and the caller's handler, without
            // touching the device.
            return new DummyAsyncTask(true, completed, userState);
        }

        #endregion

        public NotesManager Owner
        {
            get { return owner; }
        }

        public NoteItemList Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// The explicit implementation exposes the same list through the interface type.
        /// </summary>
        INoteItemList INoteFolder.Items
        {
            get { return items; }
        }

        #region IBaseFolder Members

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public MediaFolderCategory Category
        {
            get { return this.Record.Category; }
            set { this.Record.Category = value; }
        }

        public MediaFolderKind Kind
        {
            get { return Record.Kind; }
            set { Record.Kind = value; }
        }

        public MediaAttributes Attributes
        {
            get { return this.attrs; }
        }

        #endregion

        #region IDataItemKey Members

        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        #endregion


        #region INoteFolder Members

        public int ParentId
        {
            get { return Record.ParentId; }
            set { Record.ParentId = value; }
        }

        #endregion
    }


}
