/*
 * Holds a device's calendar events and keeps them in step with the device. Load sends a paged
 * "event" get query. OnLoad handles each response page: it clears the list on the first page,
 * builds a CalendarEvent for each node, and on the last page marks the list Synchronized and bumps
 * its version. Save gathers the save tasks of changed events into one MultiIQQueryTask on the
 * owner's session, and OnSaveItems marks the list Synchronized when the batch succeeds. The
 * syncState field tracks progress: Reset sets None, MarkDirty sets Reload, and requests set
 * Loading or Saving while they run.
 */
using System;
using Packets = ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    class CalendarEventList : DataItemList<CalendarEvent, ICalendarEvent>, ICalendarEventList, IMobileListSync
    {
        private SyncState syncState;
        private CalendarManager owner;

        internal CalendarEventList(CalendarManager owner)
        {
            this.owner = owner;
        }

        internal void Reset()
        {
            syncState = SyncState.None;
            this.ListClear();
        }

        internal void MarkDirty()
        {
            syncState = SyncState.Reload;
        }

        #region IMobileReadSync | IMobilePageSync

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Uses a default page size of 100 and no per-page callback.
            return Load(100, null, completed, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            this.syncState = SyncState.Loading;
            return owner.Session.SendIQPacket(
                new Packets.IQPacket(
                    Packets.IQPacketType.get,
                    new Packets.IQQuery("event", pageSize)),
                new Packets.IQResponseEventHandler(OnLoad),
                pageCompleted,
                completed,
                userState);
        }

        internal void OnLoad(object sender, Packets.IQResponseEventArgs e)
        {
            if (e.State == Packets.IQResponseType.response)
            {
                Packets.CalendarEventResponse evt = e.GetResponse<Packets.CalendarEventResponse>();

                // Clearing on the first page makes a reload replace the list; later pages append
                // to it.
                if (evt.IsFirstPage)
                    this.ListClear();

                if (evt.items != null)
                {
                    // Init list
                    foreach (Packets.CalendarEventNode node in evt.items)
                    {
                        CalendarEvent item = null;

                        // A node that fails to parse is logged and skipped, and the rest of the
                        // page is still loaded.
                        try
                        {
                            item = new CalendarEvent(owner, node);

                            this.ListAdd(item);
                            // Accepts the add so the loaded event does not count as a pending
                            // change for Save.
                            item.AcceptChanges();
                        }
                        catch (Exception ex)
                        {
                            ZALRELIN.Common.Loger.Write("Parse calendar event Error:", ex);
                        }
                    }
                }

                // The state stays Loading between pages and becomes Synchronized only after the
                // last page arrives.
                if (evt.IsLastPage)
                {
                    syncState = SyncState.Synchronized;
                    this.IncVersion();
                }
            }
            else
            {
                // A failed reply sets Error, and the list keeps whatever earlier pages added.
                syncState = SyncState.Error;
            }
        }
        #endregion

        #region IMobileItemSync

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return Save(completed, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted)
        {
            return Save(allCompleted, itemCompleted, null);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            // Only a Succeeded batch result moves the state on, so a failed save leaves it at
            // Saving.
            syncState = SyncState.Saving;

            MultiIQQueryTask tasks = new MultiIQQueryTask(
                this.owner.Session,
                new SyncCompletedHandler(OnSaveItems),
                allCompleted,
                userState);

            // Each changed event adds its own task; the shared userState reaches both the item
            // callbacks and the batch.
            foreach (CalendarEvent item in this.GetChanges())
                tasks.Add(item.GetSaveTask(itemCompleted, userState));

            tasks.Start();

            return tasks;
        }

        private void OnSaveItems(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
                syncState = SyncState.Synchronized;
        }
        #endregion

        #region ICalendarEventList

        #region IMobileSync
        public MobileSyncMethods SupportSyncMethods { get { return MobileSyncMethods.Full; } }

        public SyncState SyncState { get { return syncState; } internal set { syncState = value; } }

        public MobileSyncSupports SyncSupports { get { return MobileSyncSupports.FullReadWrite; } }

        #endregion

        public ICalendarEvent Add()
        {
            CalendarEvent result = new CalendarEvent(owner);

            Add(result);

            return result;
        }

        ICalendarEvent ICalendarEventList.Find(int id)
        {
            return Find(id);
        }

        /// <summary>
        /// Scans the list in order and returns the first event with a matching id, or null if none
        /// matches.
        /// </summary>
        public CalendarEvent Find(int id)
        {
            foreach (CalendarEvent item in this)
                if (item.Id == id)
                    return item;

            return null;
        }
        #endregion

    }
}
