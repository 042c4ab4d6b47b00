/*
 * Holds the entries of one playlist. When an entry is added, deleted or the list is cleared, a
 * synchronized owning playlist is flagged as modified so that it will be saved. Lookup and removal
 * by id scan the list in order.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    class PlaylistItems : DataItemList<PlaylistItem, IPlaylistItem>, IPlaylistItems
    {
        private Playlist owner;
        public PlaylistItems(Playlist owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only structural changes count. An Order edit on an item does not reach this switch, and
        /// a playlist that is not in the Synchronized state keeps its current state.
        /// </summary>
        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);

            switch (e.Action)
            {
                case DataItemAction.AddNew:
                case DataItemAction.Delete:
                case DataItemAction.Clear:
                    if (owner.ItemState == DataItemState.Synchronized)
                        owner.SetModified();
                    break;
            }
        }

        #region IPlaylistItems Members

        /// <summary>
        /// mediaId must hold a boxed long, because unboxing to long throws InvalidCastException for
        /// any other boxed type, such as an int.
        /// </summary>
        IPlaylistItem IPlaylistItems.Add(object mediaId)
        {
            PlaylistItem item = new PlaylistItem(owner, (long)mediaId);
            base.Add(item);
            return item;
        }

        /// <summary>
        /// Compares the int Id through int.Equals(object). That is true only when id is a boxed int
        /// of equal value, so a boxed long 5 does not match item 5.
        /// </summary>
        public IPlaylistItem FindById(object id)
        {
            foreach (PlaylistItem i in this)
            {
                if (i.Id.Equals(id))
                    return i;
            }
            return null;
        }

        /// <summary>
        /// Walks from the end and removes only the first match it finds, so with duplicate ids the
        /// last one goes. It matches on the record Id seen through the interface, so id must be
        /// boxed in that same type.
        /// </summary>
        public bool RemoveById(object id)
        {
            for (int i = (Count - 1); i >= 0; i--)
            {
                if (((IObjectIdKeyDataItem)this[i]).Id.Equals(id))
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
