/*
 * Represents one calendar on an Android device and sends its pending change to the device as an IQ
 * set packet. GetSaveTask picks the work from the item state. Added and modified items get a query
 * task whose reply goes to OnAddItem, removed items with a nonzero id get a task with no reply
 * handler, and removed items with id zero are settled locally. GetSaveQuery is handed to the task
 * as the packet builder, and it uses CalRecord.ToNode to turn the record into a protocol node.
 * When a reply carries a new id, events of the owning manager that still point at the old id are
 * moved to it.
 */
using System;

using Packets=ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    class Calendar : Base.BaseCalendar<Calendar.CalRecord>, ICalendar, IMobileItemSync
    {
        /// <summary>
        /// Supplies the Session that save tasks start on and the Events list that OnAddItem
        /// retargets.
        /// </summary>
        private CalendarManager owner;

        internal Calendar(CalendarManager owner)
        {
            this.owner = owner;
            // A new calendar gets a random id, seeded from the hash of a fresh Guid, which serves
            // until a device reply replaces it in OnAddItem.
            Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
        }

        internal Calendar(CalendarManager owner, ZALRELIN.Device.Android.Protocols.Packets.CalendarNode node)
        {
            this.owner = owner;
            this.Record.FromNode(node);
        }

        #region IMobileItemSync

        /// <summary>
        /// Starts the task only when GetSaveTask built one, so a null return means nothing was
        /// sent.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            IQQueryTask task = GetSaveTask(completed, userState);
            if (task != null)
                task.Start(owner.Session);

            return task;
        }

        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (base.ItemState)
            {
                case DataItemState.Added:
                    return GetSaveTask(new Packets.IQResponseEventHandler(OnAddItem), completed, userState);

                case DataItemState.Removed:
                    // A removed calendar with id zero has nothing to delete on the device, so its
                    // changes are accepted and completed is called at once with Succeeded and
                    // Delete; no task is returned.
                    if (base.Id == 0)
                    {
                        AcceptChanges();
                        if (completed != null)
                            completed(
                                this, 
                                new SyncItemCompletedEventArgs(
                                    userState, 
                                    this, 
                                    SyncResult.Succeeded, 
                                    0, 
                                    string.Empty, 
                                    SyncItemAction.Delete));
                    }
                    else
                        return GetSaveTask(null, completed, userState);
                    // Falls through to return null, so the caller gets no task for this case.
                    break;

                // Modified items share OnAddItem as reply handler, so an update reply listing a
                // node with nonzero id and oldid also rewrites Record.id and retargets events.
                case DataItemState.Modified:
                    return GetSaveTask(new Packets.IQResponseEventHandler(OnAddItem), completed, userState);
            }

            return null;
        }

        private IQQueryTask GetSaveTask(Packets.IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
        {
            return new DataItemDelayIQQueryTask(this, new GetIQQueryHandler(GetSaveQuery), callback, completed, userState);
        }

        private Packets.IQPacket GetSaveQuery(ZALRELIN.Device.IDataItem dataItem)
        {
            // For any state other than the three below, action stays none and no packet is built.
            Packets.MediaAction action = ZALRELIN.Device.Android.Protocols.Packets.MediaAction.none;

            switch (base.ItemState)
            {
                case DataItemState.Added:
                    action = ZALRELIN.Device.Android.Protocols.Packets.MediaAction.add;
                    break;

                case DataItemState.Removed:
                    action = ZALRELIN.Device.Android.Protocols.Packets.MediaAction.remove;
                    break;

                case DataItemState.Modified:
                    action = ZALRELIN.Device.Android.Protocols.Packets.MediaAction.update;
                    break;
            }

            if (action == ZALRELIN.Device.Android.Protocols.Packets.MediaAction.none)
                return null;

            // ToNode is given the current state, so a removal sends only the id.
            return new Packets.IQPacket(
                 Packets.IQPacketType.set,
                 new Packets.CalendarQuery(action, this.Record.ToNode(this.ItemState)));
        }

        private void OnAddItem(object sender, Packets.IQResponseEventArgs e)
        {
            // Only a successful response is handled; any other reply leaves Record.id unchanged.
            if (e.State == Packets.IQResponseType.response)
            {
                Packets.CalendarResponse res = e.GetResponse<Packets.CalendarResponse>();
                if (res.items == null)
                    return;

                foreach (ZALRELIN.Device.Android.Protocols.Packets.CalendarNode item in res.items)
                {
                    // Only the first node is looked at, because the loop breaks after it either
                    // way; a zero id or zero oldid stops it without any change.
                    if (item.id == 0
                        || item.oldid == 0)
                        break;

                    Record.id = item.id;

                    // Moves only events whose CalendarId equals oldid and that are not yet flagged
                    // real, then flags them so a later reply cannot move them again.
                    foreach (CalendarEvent evt in owner.Events)
                        if (evt.CalendarId == item.oldid
                            && !evt.IsRealCalendarID)
                        {
                            evt.CalendarId = Record.id;
                            evt.IsRealCalendarID = true;
                        }

                    break;
                }
            }
        }
        #endregion

        #region IMobileAssignable
        /// <summary>
        /// A src that is not an ICalendar is ignored. An empty account type becomes "LOCAL" and an
        /// empty account name becomes "My calendar".
        /// </summary>
        public virtual void Assign(object src)
        {
            ICalendar dataItem = src as ICalendar;

            if (dataItem != null)
            {
                this.Id = dataItem.Id;
                this.Title = dataItem.Title;
                this.AccountType = string.IsNullOrEmpty(dataItem.AccountType) ? "LOCAL" : dataItem.AccountType;
                this.AccountName = string.IsNullOrEmpty(dataItem.AccountName) ? "My calendar" : dataItem.AccountName;
            }
        }
        #endregion

        #region CalRecord
        public class CalRecord : Base.BaseCalendarRecord
        {
            public CalRecord()
            {
            }

            /// <summary>
            /// Copies the device fields into the record; the node-based constructor relies on this.
            /// </summary>
            public void FromNode(ZALRELIN.Device.Android.Protocols.Packets.CalendarNode node)
            {
                this.id = node.id;
                this.title = node.calendarname;
                this.accountName = node.accountname;
                this.accountType = node.accounttype;
            }

            /// <summary>
            /// The id is always sent. Name and account fields are filled only for Added or
            /// Modified, and the account type is always sent as "LOCAL" whatever the record holds.
            /// ca__name and owner__account copy result.accountname, which this method leaves unset
            /// for removals.
            /// </summary>
            public ZALRELIN.Device.Android.Protocols.Packets.CalendarNode ToNode(DataItemState state)
            {
                ZALRELIN.Device.Android.Protocols.Packets.CalendarNode result = new ZALRELIN.Device.Android.Protocols.Packets.CalendarNode();

                result.id = this.id;

                if (state == DataItemState.Added || state == DataItemState.Modified)
                {
                    result.calendarname = this.title;
                    result.accountname = this.accountName;
                    result.accounttype = "LOCAL";
                }

                result.ca__name = result.accountname;
                result.owner__account = result.accountname;

                return result;
            }
        }
        #endregion
    }
}
