/*
 * Holds the entries of one favorite folder. Add gives each new item the next id not already in
 * use, FindById scans linearly by boxed equality, and RemoveById removes the highest-index match.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class FavoriteItemList : DataItemList<FavoriteItem, IFavoriteItem>, IFavoriteItems
    {
        private FavoriteFolder folder;
        private long maxId;

        public FavoriteItemList(FavoriteFolder folder)
        {
            this.folder = folder;
        }

        #region IFavoriteItems Members

        public IFavoriteItem Add(object folderId, object photoId)
        {
            FavoriteItem item= new FavoriteItem(folder);
            // This counter starts at zero and skips ids already held by loaded items.
            while (FindById(++maxId) != null) { }
            item.Id = maxId;
            item.FolderId = folderId;
            item.MediaId = photoId;
            Add(item);
            return item;
        }

        public IFavoriteItem FindById(object id)
        {
            foreach (var item in this)
            {
                if (item.Id.Equals(id))
                    return item;
            }
            return null;
        }

        public bool RemoveById(object id)
        {
            // Scanning backward keeps RemoveAt from shifting unchecked elements; the method
            // returns after the first hit, so at most one item is removed.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].Id.Equals(id))
                {
                    RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
