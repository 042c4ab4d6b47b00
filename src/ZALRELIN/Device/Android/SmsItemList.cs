/*
 * Holds the messages of one thread, loading them from the device and pushing local changes back.
 * Load asks for every message when the thread is the all-messages thread, and otherwise for that
 * thread's id. OnLoadThreadSms rebuilds the list, counts unread received messages and updates the
 * thread's counters. Save sorts items by time, then id, and gathers each changed item's save task
 * into one multi-query, after which OnSaveSms refreshes the thread's count and, for thread 0, its
 * snippet and time.
 */
using System;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols.Query;

namespace ZALRELIN.Device.Android
{
    class SmsItemList : DataItemList<SmsItem, ISmsItem>, ISmsItemList, IMobileSync
    {
        private SmsThread thread;
        private SyncState syncState;

        internal SmsItemList(SmsThread thread)
        {
            this.thread = thread;
        }

        #region IMobileReadSync 成员

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            this.syncState = SyncState.Synching;
            if (thread.IsAllThread)
            {
                return SmsOperator.LoadSms(thread.Session, this.OnLoadThreadSms, callback, userState);
            }
            else
            {
                return SmsOperator.LoadSms(thread.Session, thread.Id, this.OnLoadThreadSms, callback, userState);
            }
        }

        private void OnLoadThreadSms(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                // A load replaces the list; each item is accepted as it is added.
                this.ListClear();

                int unreadCount = 0;
                SmsResponse response = args.GetResponse<SmsResponse>();
                if (response.items != null)
                {
                    foreach (SmsResponse.SmsNode node in response.items)
                    {
                        SmsItem smsItem = new SmsItem(thread, node);
                        // Only received messages count as unread here, e.g. 2 unread received and
                        // 1 unread sent give 2.
                        if (smsItem.SendState == SmsSendState.Received && !smsItem.Read)
                        {
                            ++unreadCount;
                        }
                        this.ListAdd(smsItem);
                        smsItem.AcceptChanges();
                    }
                }

                thread.MessageCount = this.Count;
                thread.UnReadCount = unreadCount;
                thread.AllRead = unreadCount == 0;

                // 未归类消息使用消息线程保存一些统计信息
                if (thread.Id == 0 && this.Count > 0)
                {
                    // The last entry in list order supplies the thread's snippet and time.
                    ISmsItem lastItem = this[this.Count - 1];
                    thread.Snippet = lastItem.Body;
                    thread.Time = lastItem.Time;
                }

                thread.AcceptChanges();

                this.syncState = SyncState.Synced;
            }
            else
            {
                this.syncState = SyncState.SyncFailed;
            }

            // The caller's handler arrives as user state and is called on success and failure
            // alike.
            if (args.UserState is SyncCompletedHandler)
            {
                (args.UserState as SyncCompletedHandler)(this, args.ToSyncCompletedEventArgs(sender as IAsyncTask, null));
            }
        }

        #endregion

        #region IMobileWriteSync 成员

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
        {
            this.syncState = SyncState.Saving;

            // Sorting before gathering changes orders the list oldest first, with the smaller id
            // first on equal times, e.g. ids 5 and 3 at the same time become 3, 5.
            this.ListSort(this.TimeComparer);
            MultiIQQueryTask task = new MultiIQQueryTask(thread.Session, this.OnSaveSms, allCompleted, userState);
            foreach (SmsItem sms in this.GetChanges())
            {
                task.Add(sms.GetSaveTask(callback, userState));
            }
            task.Start();
            return task;
        }

        private int TimeComparer(SmsItem a, SmsItem b)
        {
            int sign = a.Time.CompareTo(b.Time);
            if (sign == 0)
                sign = a.Id.CompareTo(b.Id);

            return sign;
        }

        private void OnSaveSms(object sender, SyncCompletedEventArgs args)
        {
            if (args.Result == SyncResult.OK)
            {
                // The thread enters edit mode only if it was unchanged and is then committed, so a
                // thread with its own pending edits keeps them pending.
                bool dirty = this.thread.ItemState == DataItemState.NotChanged;
                if (dirty)
                    this.thread.BeginEdit();

                this.thread.MessageCount = this.Count;
                if (this.thread.Id == 0 && this.Count > 0)
                {
                    ISmsItem lastItem = this[this.Count - 1];
                    this.thread.Snippet = lastItem.Body;
                    this.thread.Time = lastItem.Time;
                }

                if (dirty)
                {
                    this.thread.EndEdit();
                    this.thread.AcceptChanges();
                }

                this.syncState = SyncState.Synced;
            }
        }

        #endregion

        #region ISmsItemList 成员

        ISmsItem ISmsItemList.Find(int id)
        {
            return Find(id);
        }

        public SmsItem Find(int id)
        {
            foreach (SmsItem item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

        public SmsItem Add(SmsType smsType, string number, string body)
        {
            // Takes the owner's next id, the current local time and the Received state, and goes
            // through Add rather than the ListAdd used when loading.
            SmsItem item = new SmsItem(thread);
            item.SmsType = smsType;
            item.Number = number;
            item.Body = body;
            item.Time = DateTime.Now;
            item.SendState = SmsSendState.Received;
            Add(item);
            return item;
        }

        ISmsItem ISmsItemList.Add(SmsType smsType, string number, string body)
        {
            return Add(smsType, number, body);
        }

        public int UnreadCount
        {
            get
            {
                // Counts every unread item whatever its direction, unlike the load count, which
                // counts only received messages.
                int count = 0;
                foreach (ISmsItem item in this)
                {
                    if (!item.Read)
                        ++count;
                }
                return count;
            }
        }
        #endregion

        #region IMobileSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.All; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Retrieve | MobileSyncSupports.Attempt; }
        }

        #endregion
    }
}
