/*
 * Keeps the device's reminders, which are calendar events recognized as belonging to the reminder
 * calendar. Load sends paged IQ queries over the device session, fetching calendars first when
 * they are not synchronized, and OnLoad filters each returned page into the list. Save queues the
 * reminder calendar's save task once per manager and then one save task per changed reminder in a
 * single multi-query task. The syncState field moves through Syncing, Putting, Syncronized and
 * Failed as these run.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Globalization;

namespace ZALRELIN.Device.Android
{
    class ReminderList : DataItemList<Reminder, IReminder>, IReminderList
    {
        ReminderManager owner;

        SyncState syncState;

        public ReminderList(ReminderManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The id is one more than maxid and is set after the reminder joins the list.
        /// </summary>
        public IReminder Add(String title, DateTime dueTime)
        {
            Reminder reminder = new Reminder(owner, title, dueTime);
            Add(reminder);

            reminder.Id = ++maxid;
            return reminder;
        }

        int maxid;
        #region ILoader Members

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Defaults to pages of 100 events with no per-page handler.
            return Load(100, null, completed, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            syncState = SyncState.Syncing;
            MultiIQQueryTask task = new MultiIQQueryTask(owner.Device.Session, completed, userState);

            // Calendars are fetched first when not synchronized, since IsReminder matches events
            // against the reminder calendar's id.
            if (owner.Device.CalendarManager.Calendars.SyncState != SyncState.Syncronized)
            {
                task.Add(new IQPacket(IQPacketType.get, new IQQuery("calendar")), new IQResponseEventHandler(owner.Device.CalendarManager.Calendars.OnLoad), userState, 3);//第一次加载
            }
            task.Add(new IQPacket(IQPacketType.get, new IQQuery("event", pageSize)), new IQResponseEventHandler(this.OnLoad), pageCompleted, userState, 9);

            task.Start();

            return task;
        }

        /// 判断是否是提醒
        private bool IsReminder(Calendar reminderCalendar, CalendarEventNode node)
        {
            // When the reminder calendar exists, is synced and the event has a nonzero calendar
            // id, the ids are compared; otherwise, as for an event with calendar id 0, only a
            // calendar named Reminders counts.
            return (reminderCalendar != null && reminderCalendar.ItemState == DataItemState.Synced && node.calendarid != 0) ? reminderCalendar.Id == node.calendarid : node.calendarname == "Reminders";
        }

        /// <summary>
        /// 加载日程数据
        /// </summary>
        internal void OnLoad(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {//接收数据
                CalendarEventResponse response = e.GetResponse<CalendarEventResponse>();
                if (response.IsFirstPage)
                {//如果是第一个页面就清空列表
                    ListClear();
                }
                if (response.items != null)//遍历日程项目
                {
                    Calendar reminderCalendar = owner.GetReminderCalender();
                    foreach (CalendarEventNode node in response.items)
                    {
                        if (this.IsReminder(reminderCalendar, node))
                        {
                            // A node that fails to parse is logged and skipped, and the rest of
                            // the page still loads.
                            try
                            {
                                Reminder reminder = new Reminder(owner, node);
                                if (node.id > maxid)//自动生成的提醒id一定大于10000
                                {
                                    maxid += 10000;
                                }
                                ListAdd(reminder);
                                reminder.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                Loger.Write("Parse reminder Error:", ex);
                            }
                        }

                    }
                }
                // Only the last page marks the list synchronized and raises its version, so the
                // version changes once per complete load.
                if (response.IsLastPage)
                {
                    syncState = SyncState.Syncronized;
                    IncVersion();
                }
            }
            else
            {
                // Any other response state marks the load failed; entries from earlier pages stay
                // in the list.
                syncState = SyncState.Failed;
            }
        }
        #endregion

        #region IDataItemListSync Members

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return Save(completed, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            syncState = SyncState.Putting;
            MultiIQQueryTask task = new MultiIQQueryTask(owner.Device.Session, new SyncCompletedHandler(this.OnSaveItems), allCompleted, userState);

            // The reminder calendar's save task is queued at most once per manager and ahead of
            // the reminders; the flag is set before the batch starts.
            if (!owner.reminderSaved)
            {//添加提醒专用日历用户创建了
                owner.reminderSaved = true;
                Calendar reminderCalendar = owner.GetReminderCalender();
                IQQueryTask reminderCalendarTask = reminderCalendar.GetSaveTask(null, null);
                if (reminderCalendarTask != null)
                {
                    task.Add(reminderCalendarTask);
                }
            }

            // Each changed reminder adds its own save task carrying the caller's per-item handler.
            foreach (Reminder item in this.GetChanges())
            {
                task.Add(item.GetSaveTask(itemCompleted, userState));
            }

            task.Start();

            return task;
        }

        private void OnSaveItems(object sender, SyncCompletedEventArgs e)
        {
            // Only a success result marks the list synchronized; otherwise syncState stays
            // Putting.
            if (e.Result == SyncResult.Success)
            {
                this.syncState = SyncState.Syncronized;
            }
        }
        #endregion

        #region IDataItemFinder Members

        public IReminder Find(int id)
        {
            // Linear scan; returns null when no reminder has the id.
            foreach (IReminder item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

        #endregion

        #region ISupportSyncList Members

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.FullSync | MobileSyncMethods.Save;
            }
        }

        #endregion

        #region ISyncItem Members

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
            // The internal setter lets ReminderManager reset the state or mark it dirty.
            internal set
            {
                syncState = value;
            }
        }

        #endregion

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Put | MobileSyncSupports.Read; }
        }
    }
}
