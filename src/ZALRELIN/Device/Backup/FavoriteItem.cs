/*
 * One entry of a favorite folder, backed by a FavoriteItemRecord whose id, folder id and media id
 * are longs exposed as object. Order, Media and Folder are plain auto-properties outside the
 * record, so FavoriteFolderList.OnSave never writes them and a reload leaves them at their
 * defaults.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class FavoriteItem : DeviceObject<FavoriteItemRecord>, IFavoriteItem
    {
        private FavoriteFolder folder;

        public FavoriteItem(FavoriteFolder folder)
        {
            this.folder = folder;
        }

        public FavoriteItem(FavoriteFolder folder, FavoriteItemRecord record):this(folder)
        {
            this.Record = record;
        }

        #region IFavoriteItem Members

        public object Id
        {
            get
            {
                return Record.Id;
            }
            set
            {
                // Unboxing requires a boxed long: null throws NullReferenceException and a boxed
                // int throws InvalidCastException, as in the other two id setters.
                Record.Id = (long)value;
            }
        }

        public object FolderId
        {
            get
            {
                return Record.FolderId;
            }
            set
            {
                Record.FolderId = (long)value;
            }
        }

        public object MediaId
        {
            get
            {
                return Record.MediaId;
            }
            set
            {
                Record.MediaId = (long)value;
            }
        }

        public int Order
        {
            get;
            set;
        }

        public IMedia Media
        {
            get;
            set;
        }

        public IMediaFolder Folder
        {
            get;
            set;
        }
        #endregion
    }
}
