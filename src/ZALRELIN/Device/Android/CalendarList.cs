/*
 * Holds the calendars of a device, loading them with one unpaged "calendar" get query and saving
 * changes as a batch. OnLoad replaces the whole list on a successful response, building a Calendar
 * from each node under SyncRoot and accepting its changes. It then marks the list Synchronized and
 * bumps its version, even when the reply has no items. Save collects the GetSaveTask of each
 * changed calendar into a MultiIQQueryTask on the owner's session. CheckAdd finds a calendar by
 * title or creates one.
 */
using Packets = ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    class CalendarList : DataItemList<Calendar, ICalendar>, ICalendarList
    {
        private CalendarManager owner;
        /// <summary>
        /// Tracks progress: Reset sets None, MarkDirty sets Reload, Load and Save set Loading and
        /// Saving, and replies set Synchronized or Error.
        /// </summary>
        private SyncState syncState;

        internal CalendarList(CalendarManager owner)
        {
            this.owner = owner;
        }

        internal void Reset()
        {
            this.syncState = SyncState.None;
            this.ListClear();
        }

        internal void MarkDirty()
        {
            this.syncState = SyncState.Reload;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            syncState = SyncState.Loading;

            return this.owner.Session.SendIQPacket(
                new Packets.IQPacket(
                    Packets.IQPacketType.get,
                    new Packets.IQQuery("calendar")),
                new Packets.IQResponseEventHandler(OnLoad),
                completed,
                userState);
        }

        internal void OnLoad(object sender, Packets.IQResponseEventArgs e)
        {
            if (e.State == Packets.IQResponseType.response)
            {
                // Clears before parsing, so each successful load replaces the list rather than
                // merging into it.
                this.ListClear();

                Packets.CalendarResponse res = e.GetResponse<Packets.CalendarResponse>();

                if (res.items != null)
                {
                    // Init list
                    lock (this.SyncRoot)
                    {
                        foreach (Packets.CalendarNode node in res.items)
                        {
                            Calendar item = new Calendar(this.owner, node);
                            this.ListAdd(item);
                            // Accepts the add so calendars loaded from the device are not seen as
                            // pending changes by Save.
                            item.AcceptChanges();
                        }
                    }

                }
                // A reply with no items still counts as a full sync and leaves the list empty.
                syncState = SyncState.Synchronized;
                this.IncVersion();

            }
            else
                syncState = SyncState.Error;
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            // The state moves to Synchronized only when OnSaveItems sees Succeeded; otherwise it
            // stays Saving.
            syncState = SyncState.Saving;

            MultiIQQueryTask tasks = new MultiIQQueryTask(
                this.owner.Session,
                new SyncCompletedHandler(OnSaveItems),
                allCompleted,
                userState);

            foreach (Calendar item in this.GetChanges())
                tasks.Add(item.GetSaveTask(itemCompleted, userState));

            tasks.Start();

            return tasks;
        }

        private void OnSaveItems(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
                syncState = SyncState.Synchronized;
        }

        /// <summary>
        /// Saves with no per-item callback.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState)
        {
            return Save(allCompleted, null, userState);
        }

        #region IMobileSync
        public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Full; } }

        public SyncState SyncState { get { return syncState; } internal set { syncState = value; } }

        public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.FullReadWrite; } }
        #endregion

        #region ICalendarList
        public ICalendar Add()
        {
            Calendar result = new Calendar(this.owner);

            this.Add(result);

            return result;
        }

        public ICalendar Find(int id)
        {
            foreach (Calendar item in this)
                if (item.Id == id)
                    return item;

            return null;
        }
        #endregion

        #region Local Methods
        /// <summary>
        /// Holding SyncRoot across the search and the add means two CheckAdd calls with the same
        /// name cannot both create a calendar. Titles are compared with exact string equality, and
        /// the first match wins.
        /// </summary>
        public Calendar CheckAdd(string name)
        {
            lock (SyncRoot)
            {
                foreach (Calendar cal in this)
                    if (cal.Title == name)
                        return cal;

                // The new calendar gets its random temporary id from the Calendar constructor and
                // exists only locally until Save sends it.
                Calendar result = this.Add() as Calendar;
                result.Title = name;
                result.AccountName = "Reminders";
                result.AccountType = "LOCAL";

                return result;
            }
        }
        #endregion
    }
}
