/*
 * Serves a device's call log from the file Calllogs.list through the call-manager interface, with
 * no live call features. CalllogManager owns one CallItemList and uses PrepareSave to decide
 * whether to load it, clear it or do nothing. CallItemList reads records through the device's file
 * manager and, for some devices, remaps the stored call types while loading. It numbers new calls
 * after the highest loaded id and writes all records back on save.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    class CalllogManager : ICallManager, IMobilePrepareSaveSync
    {
        private BackupDevice device;
        private CallItemList callList;

        public CalllogManager(BackupDevice device)
        {
            this.device = device;
            this.callList = new CallItemList(this);
        }

        #region ICallManager 成员

        /// <summary>
        /// Clearing happens inside ClearWork, which this method hands to a new AsyncTask together
        /// with completed and userState.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(ClearWork, null, completed, userState);
        }

        /// <summary>
        /// Empties the list, marks it Synced and raises its version, so the empty list counts as
        /// current and PrepareSave does not reload the file over it. Always reports success.
        /// </summary>
        bool ClearWork(AsyncTask task, object userState)
        {
            callList.ListClear();
            callList.SyncState = SyncState.Synced;
            callList.IncVersion();
            return true;
        }


        /// <summary>
        /// Uses the same purpose mapping as the calendar manager, but checks the list's own state
        /// and treats both Synced and Completed as already loaded.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Save:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Load:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.Restore:
                    {
                        if (this.callList.SyncState == SyncState.Synced || this.callList.SyncState == SyncState.Completed)
                        {
                            return new DummyAsyncTask(true, completed, userState);
                        }
                        else
                        {
                            return callList.Load(completed, userState);
                        }
                    }
                case PurposeOfPrepareSave.Reset:
                case PurposeOfPrepareSave.Clear:
                case PurposeOfPrepareSave.Backup:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Returns null for every purpose.
            return null;
        }

        public BackupDevice Device
        {
            get { return device; }
        }


        public ICallItemList CallLog
        {
            get { return callList; }
        }

        /// <summary>
        /// Not supported on Backup device.
        /// </summary>
        /// <param name="completed"></param>
        /// <returns></returns>
        public IAsyncTask Hangup(SyncCompletedHandler completed)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported on Backup device.
        /// </summary>
        public event CallInEventHandler CallInNotification
        {
            // Handlers are accepted and dropped, so subscribing never fails and no call-in
            // notification is raised from here.
            add { }
            remove { }
        }

        public CallCapacitabilities Capacitabilities
        {
            get { return CallCapacitabilities.None; }
        }
        #endregion
    }

    /// <summary>
    /// Call-log items kept in Calllogs.list.
    /// </summary>
    class CallItemList : ReadWriteSyncItemList<CallItem, ICallItem>, ICallItemList
    {
        static private readonly string CallListName = "Calllogs.list";

        private CalllogManager owner;
        private int maxId = 0;

        public CallItemList(CalllogManager owner)
        {
            this.owner = owner;
        }

        #region ReadWrite 同步方法重载
        /// <summary>
        /// Writes all records and accepts changes only when SavePList succeeds.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            CalllogContent content = new CalllogContent();

            content.Calllog = GetRecords<CalllogRecord>();

            bool result = owner.Device.FileManager.SavePList(CallListName, content);

            if (result)
            {
                AcceptChanges();
            }
            return result;
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Cleared first so a reload replaces the list. A null file result or a null record
            // array gives an empty list, and both paths return true.
            ListClear();

            CalllogContent content = owner.Device.FileManager.LoadPList<CalllogContent>(CallListName);

            if (content != null)
            {
                if (content.Calllog != null)
                {
                    // Remapping applies only when the device's original platform is Generic and
                    // its manufacturer differs from the name shown, compared ignoring case.
                    bool fix_type = owner.Device.DeviceInfo.OriginalOSPlatform == MobilePlatformID.Generic &&
                        !String.Equals(owner.Device.DeviceInfo.Manufacturer, "Apple", StringComparison.OrdinalIgnoreCase);

                    foreach (CalllogRecord record in content.Calllog)
                    {
                        if (fix_type)
                        {
                            // Remaps in place before wrapping. Outgoing becomes Incoming, NoAnswer
                            // with a positive duration becomes Outgoing, and Incoming with a
                            // positive duration becomes Inbound; all other cases stay as they are.
                            // Each record passes through the switch once, so a call turned from
                            // Outgoing into Incoming is not then turned into Inbound.
                            switch (record.CallType)
                            {
                                case CallType.Outgoing:
                                    record.CallType = CallType.Incoming;
                                    break;
                                case CallType.NoAnswer:
                                    if (record.Duration > 0)
                                        record.CallType = CallType.Outgoing;
                                    else
                                        record.CallType = CallType.NoAnswer;
                                    break;
                                case CallType.Incoming:
                                    if (record.Duration > 0)
                                        record.CallType = CallType.Inbound;
                                    else
                                        record.CallType = CallType.Incoming;
                                    break;
                                case CallType.Busy:
                                    record.CallType = CallType.Busy;
                                    break;
                            }
                        }

                        CallItem call = new CallItem(owner, record);

                        this.ListAdd(call);
                        // Tracks the highest loaded id; for example, loaded ids 4 and 9 make the
                        // next Add return 10.
                        if (call.Id > maxId)
                            maxId = call.Id;
                        call.AcceptChanges();
                    }
                }
                return true;
            }
            return true;
        }
        #endregion


        #region ICallItemList 成员

        public ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            CallItem newItem = new CallItem(owner, number, time, duration, calltype);
            // Same id scheme as the calendar lists: starts after zero and is raised past the ids of
            // loaded records.
            newItem.Id = ++maxId;
            Add(newItem);
            return newItem;
        }

        /// <summary>
        /// Returns the first call with the id, or null when none matches.
        /// </summary>
        public ICallItem Find(int id)
        {
            ICallItem item = null;

            foreach (ICallItem call in this)
            {
                if (call.Id == id)
                {
                    item = call;
                    break;
                }
            }
            return item;
        }

        #endregion

    }
}
