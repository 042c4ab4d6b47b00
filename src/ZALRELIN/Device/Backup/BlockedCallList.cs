/*
 * Holds the device's blocked-call list and stores it through the device's file manager as the
 * plist BlockedCallList.list. Loading clears the list, wraps each stored record in an item, marks
 * it unchanged and tracks the highest id. Add then hands out ids above that maximum. Saving writes
 * every item's record and accepts changes only on success, so after a failed save the items still
 * count as modified.
 */
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class BlockedCallList
       : ReadWriteSyncItemList<BlockedCallItem, IBlockedCallItem>, IBlockedCallList
    {
        private const string BlockedCallListName = "BlockedCallList.list";

        private BlockedListManager owner;
        /// <summary>
        /// Highest id seen while loading or handed out by Add. It starts at 0, so if nothing was
        /// loaded the first added item gets id 1.
        /// </summary>
        private int maxId;
        public BlockedCallList(BlockedListManager owner)
        {
            this.owner = owner;
        }
       #region sync locally
        protected override bool OnSave(AsyncTask task, object userState)
        {         
            BlockedCallContent blockedListContent = new BlockedCallContent();
            blockedListContent.BlockedList = GetRecords<BlockedCallRecord>();            

            bool success = owner.Device.FileManager.SavePList(BlockedCallListName, blockedListContent);

            // 在同步到设备成功后，重置为未修改过标记
            if (success)
                this.AcceptChanges();

            return success;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            this.ListClear();

            BlockedCallContent blockedListContent = owner.Device.FileManager.LoadPList<BlockedCallContent>(BlockedCallListName);
            // Both a null content and a null record list leave the list empty, and the load still
            // reports success.
            if (blockedListContent != null)
            {
                if (blockedListContent.BlockedList != null)
                {
                    foreach (BlockedCallRecord rec in blockedListContent.BlockedList)
                    {
                        BlockedCallItem item = new BlockedCallItem(owner, rec);

                        // For example, loaded ids 3, 7 and 5 leave maxId at 7, so the next Add
                        // gets id 8.
                        if (item.Id > maxId)
                            maxId = item.Id;

                        this.ListAdd(item);

                        // Accepting right after adding keeps loaded items from counting as pending
                        // changes.
                        item.AcceptChanges();
                    }
                }
                return true;
            }
            else
            {
                return true;
            }
        }
        #endregion

        public IBlockedCallItem Add(string number, string unCanonNumber)
        {

            BlockedCallItem item = new BlockedCallItem(owner, number, unCanonNumber);
            item.Id = ++maxId;
            this.Add(item);
            return item;
        }

        /// <summary>
        /// A linear scan that returns the first item with a matching id, or null if none matches.
        /// </summary>
        public IBlockedCallItem Find(int id)
        {
            IBlockedCallItem item = null;
            foreach(IBlockedCallItem call in this)
            {
                if(call.Id == id)
                {
                    item = call;
                    break;
                }
            }
            return item;
        }
    }
}
