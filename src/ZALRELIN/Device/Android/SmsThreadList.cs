/*
 * Holds the owner's conversation threads and exposes the shared message statistics. OnLoadThreads
 * rebuilds the list after waiting for contacts to load. It then loads the messages of a thread
 * with id 0 synchronously and keeps that thread only if it has any. Save sorts threads by time,
 * filling a missing time from the newest message, and runs each changed thread's save task in one
 * multi-query. Items call MarkStatDirtied after server adds and deletes.
 */
using System;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols.Query;
using DORLAVIO.Zip;

namespace ZALRELIN.Device.Android
{
    class SmsThreadList : DataItemList<SmsThread, ISmsThread>, ISmsThreadList, IMobileStatistics, IMobileSync
    {
        private SMSManager owner;
        private SyncState syncState;

        internal SmsThreadList(SMSManager owner)
        {
            this.owner = owner;
        }

        internal void Reset()
        {
            this.syncState = SyncState.NotSynced;
            // Returns the list to its unloaded state with no threads.
            this.ListClear();
        }

        internal void MarkDirty()
        {
            this.syncState = SyncState.Dirty;
        }

        #region IMobileReadSync 成员

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            this.syncState = SyncState.Synching;
            return SmsOperator.LoadThreads(this.owner.Session, this.OnLoadThreads, callback, userState);
        }

        private void OnLoadThreads(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                ListClear();
                SmsThread tmpThread;
                SmsThreadResponse response = args.GetResponse<SmsThreadResponse>();

                if (response.items != null)
                {
                    // 允许用户可以在联系人为空的情况下加载短信线程
                    // 但要保证加载短信线程前，一定先perform了加载联系人操作
                    // 已经 perform ，第二次加载联系人会很快返回的
                    IAsyncTask task = owner.Device.ContactManager.Load();
                    // The wait blocks this response callback until the contact load finishes.
                    if (task != null)
                        task.WaitDone();

                    foreach (SmsThreadResponse.SmsThreadNode node in response.items)
                    {
                        tmpThread = new SmsThread(this.owner, node);
                        Add(tmpThread);
                        tmpThread.AcceptChanges();
                    }
                }

                // A thread with id 0 gathers messages outside any thread; its items load before
                // the list is marked Synced, and it is added only when it holds messages.
                tmpThread = new SmsThread(this.owner, 0, string.Empty, 0, string.Empty, string.Empty, DateTime.Now, false);
                IAsyncTask itemTask = tmpThread.Items.Load(null, null);
                itemTask.WaitDone(-1);
                if (tmpThread.Items.Count > 0)
                {
                    Add(tmpThread);
                    tmpThread.AcceptChanges();
                }

                this.syncState = SyncState.Synced;
            }
            else
            {
                this.syncState = SyncState.SyncFailed;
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
            this.ListSort(this.TimeComparer);
            MultiIQQueryTask task = new MultiIQQueryTask(owner.Session, this.OnSaveSmsThread, allCompleted, userState);
            foreach (SmsThread thd in this.GetChanges())
            {
                task.Add(thd.GetSaveTask(callback, userState));
            }
            task.Start();
            return task;
        }

        private int TimeComparer(SmsThread a, SmsThread b)
        {
            // A thread with no time takes its newest message time, written back to the thread, so
            // sorting also fills missing times; messages at 09:00 and 11:00 give 11:00, and no
            // messages leaves MinValue.
            if (a.Time == DateTime.MinValue && a.Items != null)
            {
                DateTime time = DateTime.MinValue;
                foreach (ISmsItem item in a.Items)
                {
                    if (item.Time > time)
                        time = item.Time;
                }
                a.Time = time;
            }

            if (b.Time == DateTime.MinValue && b.Items != null)
            {
                DateTime time = DateTime.MinValue;
                foreach (ISmsItem item in b.Items)
                {
                    if (item.Time > time)
                        time = item.Time;
                }
                b.Time = time;
            }

            // Equal times fall back to id order so the sort result is deterministic.
            int sign = a.Time.CompareTo(b.Time);
            if (sign == 0)
                sign = a.Id.CompareTo(b.Id);

            return sign;
        }

        private void OnSaveSmsThread(object sender, SyncCompletedEventArgs args)
        {
            // Only success changes the state; a failure leaves it at Saving.
            if (args.Result == SyncResult.OK)
            {
                this.syncState = SyncState.Synced;
            }
        }

        #endregion

        #region ISmsThreadList 成员

        ISmsThread ISmsThreadList.Find(int id)
        {
            return Find(id);
        }

        public SmsThread Find(int id)
        {
            foreach (SmsThread thd in this)
            {
                if (thd.Id == id)
                    return thd;
            }
            return null;
        }

        ISmsThread ISmsThreadList.Find(string[] numbers)
        {
            return Find(numbers);
        }

        public SmsThread Find(string[] numbers)
        {
            foreach (SmsThread thd in this)
            {
                // Returns the first thread whose number set matches by StringArrayEquals, or null.
                if (StringUtils.StringArrayEquals(thd.Numbers, numbers))
                    return thd;
            }
            return null;
        }

        ISmsThread ISmsThreadList.Add(int id, string[] numbers, DateTime lastTime)
        {
            // Adding through this interface marks the list as not synced.
            this.SyncState = SyncState.NotSynced;
            SmsThread thd = new SmsThread(this.owner, id, numbers, lastTime);
            this.Add(thd);
            return thd;
        }

        ISmsThread ISmsThreadList.Add(int id)
        {
            // Fills the other thread fields with empty values, contact id 0 and the current time.
            return Add(id, string.Empty, 0, string.Empty, string.Empty, DateTime.Now);
        }

        public SmsThread Add(int id, string number, int contactId, string name, string content, DateTime time)
        {
            SmsThread thd = new SmsThread(this.owner, id, number, contactId, name, content, time);
            this.Add(thd);
            return thd;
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
            internal set { this.syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Retrieve | MobileSyncSupports.Attempt; }
        }

        #endregion

        #region IMobileStatistics 成员

        public new StatItem StatItem
        {
            get
            {
                // Hides the base member and casts the device's message statistics to the concrete
                // type.
                return (StatItem)this.owner.Device.Statistics.Msg;
            }
        }

        IStatItem IMobileStatistics.StatItem
        {
            get { return this.owner.Device.Statistics.Msg; }
        }

        /// <summary>
        /// Sets the dirty flag on the shared message statistics; SmsItem calls this after add and
        /// delete responses.
        /// </summary>
        internal void MarkStatDirtied()
        {
            ((StatItem)this.owner.Device.Statistics.Msg).IsDirtied = true;
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            // Statistics are loaded for the whole device, not for this list alone.
            return this.owner.Device.Statistics.Load(completed, userState);
        }

        public SyncState StatState
        {
            get { return this.owner.Device.Statistics.SyncState; }
        }

        #endregion
    }
}
