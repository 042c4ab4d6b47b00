/*
 * The list of SMS threads belonging to an SMSManager. Loading clears the list and rebuilds threads
 * and their messages from records, accepting each one's changes so loaded entries count as
 * unchanged. Threads created through Add get ids from a counter instead of the id argument.
 * Threads can be found by id or by an exact number array. Saving is not implemented, and no sync
 * methods are advertised.
 */
using System;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.WinPhone.Serialization;
using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.WinPhone
{
    class SmsThreadList : ReadSyncDataItemList<SmsThread, ISmsThread>, ISmsThreadList
    {
        /// <summary>
        /// Owner passed to every created thread, and through the thread to its messages.
        /// </summary>
        SMSManager owner;
        /// <summary>
        /// Last id handed out by the Add overloads. Threads inserted during OnLoad do not advance
        /// it.
        /// </summary>
        int maxId;

        internal SmsThreadList(SMSManager owner)
        {
            this.owner = owner;
        }
        #region From DataItemList
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Clears the list first so that reloading never duplicates threads.
            this.ListClear();

            MsgThreadRecord[] msgThreads = null;
            if (msgThreads != null)
            {
                foreach (MsgThreadRecord thread in msgThreads)
                {
                    SmsThread t = new SmsThread(owner, thread);
                    base.ListAdd(t);
                    // Each thread and each message is accepted right after it is inserted, so
                    // loaded data is not reported as added or modified.
                    t.AcceptChanges();

                    foreach (MsgItemRecord record in thread.Items)
                    {
                        SmsItem sms = new SmsItem(t, record);
                        t.Items.ListAdd(sms);
                        sms.AcceptChanges();
                    }
                }
            }

            return true;

        }
        #endregion

        ISmsThread ISmsThreadList.Find(int id)
        {
            return this.Find(id);
        }
        /// <summary>
        /// Linear scan that returns the first thread with a matching id, or null.
        /// </summary>
        public SmsThread Find(int id)
        {
            foreach (SmsThread item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        ISmsThread ISmsThreadList.Find(string[] numbers)
        {
            return this.Find(numbers);
        }
        /// <summary>
        /// Compares the entire number array through StringUtils.StringArrayEquals and returns the
        /// first match, or null.
        /// </summary>
        public SmsThread Find(string[] numbers)
        {
            foreach (SmsThread item in this)
            {
                if (StringUtils.StringArrayEquals(item.Numbers, numbers))
                {
                    return item;
                }
            }
            return null;
        }

        ISmsThread ISmsThreadList.Add(int id, string[] numbers, DateTime lastTime)
        {
            // The id reaches the constructor but is then replaced by ++maxId, so threads added
            // this way get ids 1, 2, 3 in the order they are added.
            SmsThread thread = new SmsThread(owner, id, numbers, lastTime);
            thread.Id = ++maxId;
            this.Add(thread);
            return thread;
        }
        ISmsThread ISmsThreadList.Add(int id)
        {
            // Creates a thread with an empty number, contact 0 and the current time. Since both
            // name and number are empty, no contact lookup happens.
            return Add(id, string.Empty, 0, string.Empty, string.Empty, DateTime.Now);
        }
        /// <summary>
        /// As with the other Add, the id argument is replaced by the next counter value before the
        /// thread joins the list.
        /// </summary>
        public SmsThread Add(int id, string number, int contactId, string name, string content, DateTime time)
        {
            SmsThread thread = new SmsThread(owner, id, number, contactId, name, content, time);
            thread.Id = ++maxId;
            this.Add(thread);
            return thread;
        }

        #region ISmsThreadList 成员
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Reports None: this list offers no sync methods.
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
