/*
 * Call-log manager for a backup device. It owns a single CallItemList and offers only clearing it;
 * hang-up, incoming-call events and blocked lists either throw, ignore subscribers or report no
 * capability.
 */
using System;
using ZALRELIN.Device.Backup;

namespace ZALRELIN.Device.WinPhone
{
    class CalllogManager : ICallManager
    {
        private WinPhoneBackupDevice device;
        private CallItemList callList;

        public CalllogManager(WinPhoneBackupDevice device)
        {
            this.device = device;
            callList = new CallItemList(this);
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // Clearing is deferred into ClearWork, which runs when the returned task executes.
            return new AsyncTask(ClearWork, null, completed, userState);
        }

        private bool ClearWork(AsyncTask task, object userState)
        {
            callList.ListClear();
            // After the list is emptied, it is marked Done and its version is raised so readers
            // can see that it changed.
            callList.SyncState = SyncState.Done;
            callList.IncVersion();
            return true;
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        public WinPhoneBackupDevice Device
        {
            get { return device; }
        }

        public ICallItemList CallLog
        {
            get { return callList; }
        }

        public IAsyncTask Hangup(SyncCompletedHandler completed)
        {
            throw new NotSupportedException();
        }

        public event CallInEventHandler CallInNotification
        {
            // Handlers are neither stored nor invoked.
            add { }
            remove { }
        }

        public CallCapacitabilities Capacitabilities
        {
            get { return CallCapacitabilities.None; }
        }

        public IBlockedCallList BlockedList
        {
            get { throw new NotImplementedException(); }
        }
    }
}
