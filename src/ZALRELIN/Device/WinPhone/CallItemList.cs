/*
 * Holds the call items of one CalllogManager. Items added through Add get ids counted up from
 * maxId, and Find looks them up by id. Saving is not offered, since SupportSyncMethods is None.
 */
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ZALRELIN.Device.WinPhone
{
    // Calllog Collection
    class CallItemList : ReadSyncDataItemList<CallItem, ICallItem>, ICallItemList
    {
        const string CallListName = "Calllogs.list";

        private CalllogManager owner;
        private int maxId;

        public CallItemList(CalllogManager owner)
        {
            this.owner = owner;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Loading starts from an empty list, so a reload never duplicates items.
            ListClear();

            CalllogRecord[] record = null;

            if (record != null)
            {
                foreach (CalllogRecord ci in record)
                {
                    CallItem callItem = new CallItem(owner, ci);
                    ListAdd(callItem);
                    // Each loaded item is accepted right after it is added, so it starts with no
                    // pending changes.
                    callItem.AcceptChanges();
                }
            }
            return true;
        }

        public ICallItem Add(string number, System.DateTime time, System.TimeSpan duration, CallType calltype)
        {
            CallItem item = new CallItem(owner, number, time, duration, calltype);
            // maxId starts at 0, so the first item added gets id 1, the next gets 2, and so on.
            item.Id = (++maxId); // init the item's unique number
            Add(item);
            return item;
        }

        /// <summary>
        /// A linear scan that returns the first item with a matching id, or null when none matches.
        /// </summary>
        public ICallItem Find(int id)
        {
            ICallItem info = null;
            foreach (ICallItem item in this)
            {
                if (item.Id == id)
                {
                    info = item;
                    break;
                }
            }
            return info;
        }

        public ZALRELIN.Device.IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new System.NotImplementedException();
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }

        public ZALRELIN.Device.IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new System.NotImplementedException();
        }
    }
}
