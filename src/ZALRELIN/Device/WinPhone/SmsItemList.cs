/*
 * The messages of one thread. Messages added through Add receive ids from a counter that starts at
 * 0, so the first one gets 1. Lookups scan the list in order. Adding, deleting or clearing items
 * marks the owning thread as modified. Loading and saving the list do nothing and report true.
 */
using System;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.WinPhone
{
    class SmsItemList : ReadWriteSyncItemList<SmsItem, ISmsItem>, ISmsItemList
    {
        SmsThread thread;

        /// <summary>
        /// Last id handed out by Add. Items inserted with ListAdd, as SmsThreadList does during
        /// load, do not advance it.
        /// </summary>
        int maxId;

        internal SmsItemList(SmsThread thread)
        {
            this.thread = thread;
        }

        #region From ItemList
        /// <summary>
        /// The base handler runs first. Only structural changes affect the thread, so editing a
        /// message's properties leaves the thread's state alone.
        /// </summary>
        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);

            switch (e.Action)
            {
                case DataItemAction.Added:
                case DataItemAction.Deleted:
                case DataItemAction.Cleared:
                    if (thread.ItemState == DataItemState.Unchanged) // if state= New, it cannot be set modified.
                    {
                        thread.SetModified();
                    }
                    break;
                default:
                    break;
            }
        }
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            return true;
        }
        protected override bool OnSave(AsyncTask task, object userState)
        {
            return true;
        }

        #endregion

        ISmsItem ISmsItemList.Find(int id)
        {
            return Find(id);
        }
        /// <summary>
        /// Returns the first message with a matching id, or null when none matches.
        /// </summary>
        public SmsItem Find(int id)
        {
            foreach (SmsItem sms in this)
            {
                if (sms.Id == id)
                {
                    return sms;
                }
            }

            return null;
        }

        /// <summary>
        /// Assigns the next counter value before adding. For example, after two calls the next
        /// message gets id 3.
        /// </summary>
        public SmsItem Add()
        {
            SmsItem sms = new SmsItem(thread);
            sms.Id = ++maxId;
            this.Add(sms);
            return sms;
        }

        /// <summary>
        /// Builds a message through Add, so it gets the next id, and marks its send state as
        /// Completed.
        /// </summary>
        public SmsItem Add(SmsType smsType, string number, string body)
        {
            SmsItem sms = Add();

            sms.SmsType = smsType;
            sms.Number = number;
            sms.Body = body;
            sms.Time = DateTimeUtility.LocalToUtc(DateTime.Now);
            sms.SendState = SmsSendState.Completed;

            return sms;
        }
        ISmsItem ISmsItemList.Add(SmsType smsType, string number, string body)
        {
            return Add(smsType, number, body);
        }

        /// <summary>
        /// Counts the messages whose Read flag is false.
        /// </summary>
        public int UnreadCount
        {
            get
            {
                int count = 0;
                foreach (ISmsItem sms in this)
                {
                    if (!sms.Read)
                    {
                        count++;
                    }
                }
                return count;
            }
        }
    }
}
