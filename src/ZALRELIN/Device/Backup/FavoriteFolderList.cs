/*
 * Keeps the favorite folders of one PhotoManager and persists them, items included, as a single
 * XML property list named Favorites.list through the device FileManager. OnLoad rebuilds folders
 * and their items from the stored records and raises maxId past every loaded folder id. OnSave
 * copies each folder's item records into the folder record, writes the whole tree, and accepts
 * changes only when the write reports success.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using ZALRELIN.Serialization;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class FavoriteFolderList : ReadWriteSyncItemList<FavoriteFolder, IFavoriteFolder>, IFavoriteFolders
    {
        private const string FavoriteListName = "Favorites.list";

        private PhotoManager owner;
        /// <summary>
        /// Highest id handed out by Add or seen while loading. It starts at zero and loading
        /// raises it, so new ids do not match ids that were loaded.
        /// </summary>
        private long maxId = 0;

        public FavoriteFolderList(PhotoManager owner)
        {
            this.owner = owner;
        }

        #region IFavoriteFolders Members

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2")]
        public IFavoriteFolder Add(object defaultFolderId, string name)
        {
            return Add(defaultFolderId, FavoriteSubClass.General, name);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3")]
        public IFavoriteFolder Add(object defaultFolderId, FavoriteSubClass subClass, string name)
        {
            var folder = new FavoriteFolder(owner);
            folder.DefaultFolderId = defaultFolderId;
            folder.Title = name;
            folder.SubClass = subClass;
            // Pre-increment gives the next id: if the highest loaded id is 7, the new folder gets
            // 8.
            folder.Id = ++maxId;
            Add(folder);
            return folder;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public IFavoriteFolder Find(object id)
        {
            foreach (var folder in this)
            {
                // Id holds a boxed long, and Equals on it matches only another boxed long of the
                // same value, so Find(5) with an int argument returns null.
                if (folder.Id.Equals(id))
                    return folder;
            }
            return null;
        }

        #endregion			
		
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            FavoriteContent folderSaver = owner.Device.FileManager.LoadPList<FavoriteContent>(FavoriteListName);
            // A missing file yields null, leaving the list empty while the load still reports
            // true.
            if (folderSaver != null)
            {
                foreach (FavoriteFolderRecord record in folderSaver.Folders)
                {
                    FavoriteFolder folder = new FavoriteFolder(owner, record);
                    ListAdd(folder);
                    // Each loaded folder and item is accepted right after ListAdd, so the load
                    // itself leaves nothing pending for the next save.
                    folder.AcceptChanges();
                    if (record.Id > maxId)
                        maxId = record.Id;
                    foreach (FavoriteItemRecord itemRecord in record.Items)
                    {
                        FavoriteItem item = new FavoriteItem(folder, itemRecord);
                        folder.Items.ListAdd(item);
                        item.AcceptChanges();
                    }
                }
            }
            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            FavoriteContent saver = new FavoriteContent();
            saver.Folders = GetRecords<FavoriteFolderRecord>();
            foreach (FavoriteFolder folder in this)
            {
                folder.Record.Items = folder.Items.GetRecords<FavoriteItemRecord>();
            }
            // SavePList returns true or throws, so AcceptChanges runs whenever the write completes
            // without an exception.
            bool result = owner.Device.FileManager.SavePList(FavoriteListName, saver);
            if (result) 
                AcceptChanges();
            return result;
        }
    }
}
