/*
 * A favorite folder backed by a FavoriteFolderRecord, owning a FavoriteItemList of its entries and
 * reaching the archive through the owning PhotoManager's device FileManager. Ids are stored as
 * long in the record but exposed as object, so setters unbox and callers must pass boxed long
 * values. Thumbnails are not supported, and the folder's own save step does nothing, so folders
 * are written by FavoriteFolderList.OnSave. AcceptChanges cascades from the folder to its items.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class FavoriteFolder : BaseFolder<FavoriteFolderRecord>, IFavoriteFolder
    {
        private PhotoManager owner;
        private FavoriteItemList items;

        public FavoriteFolder(PhotoManager owner)
        {
            this.owner = owner;
            this.items = new FavoriteItemList(this);
        }

        public FavoriteFolder(PhotoManager owner, FavoriteFolderRecord record)
            : this(owner)
        {
            // The incoming record is changed in place: a NoClass subclass becomes General before
            // the record is adopted.
            if (record.SubClass == FavoriteSubClass.NoClass)
                record.SubClass = FavoriteSubClass.General;
            this.Record = record;
        }

        #region IFavoriteFolder Members

        public object DefaultFolderId
        {
            get { return Record.DefaultFolderId; }
            set 
            {
                // A null id is ignored and the old value kept; a boxed int throws
                // InvalidCastException, since unboxing needs an exact long.
                if (value != null)
                    Record.DefaultFolderId = (long)value;
            }
        }

        public FavoriteSubClass SubClass
        {
            get { return Record.SubClass; }
            set { Record.SubClass = value; }
        }

        public object CoverMediaId
        {
            get
            {
                return Record.CoverMediaId;
            }
            set
            {
                Record.CoverMediaId = (long)value;
            }
        }

        public FavoriteItemList Items
        {
            get { return items; }
        }

        IFavoriteItems IFavoriteFolder.Items
        {
            get { return Items; }
        }

        #endregion

        #region IThumbnailMedia Members

        public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            // Returns a DummyAsyncTask built with false and the caller's callback; no thumbnail
            // data is read or written.
            return new DummyAsyncTask(false, completed, userState);
        }

        public IAsyncTask SetThumbnail(IFileProvider provider, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }

        #endregion

        protected override bool OnSaveWork(AsyncTask task, object userState)
        {
            return true;
        }

        protected override FileManager FileManager
        {
            get { return owner.Device.FileManager; }
        }

        public override void AcceptChanges()
        {
            base.AcceptChanges();
            items.AcceptChanges();
        }

        #region IObjectIdKeyDataItem Members

        public object Id
        {
            get { return Record.Id; }
            set { Record.Id = (long)value; }
        }

        #endregion        
    }
}
