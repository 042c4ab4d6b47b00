/*
 * Exposes the device's SMS threads and handles preparing them before a write. PrepareSave either
 * confirms that the threads are already loaded, loads them, or clears them, depending on the
 * purpose. SMSCount uses the loaded statistics when they are complete and otherwise counts
 * messages thread by thread. Notifications raised through OnSmsNotification go to SmsNotification
 * subscribers with this manager as sender.
 */
using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup
{
	class SMSManager : ISmsManager, IMobilePrepareSaveSync
	{
        private BackupDevice device;
        /// <summary>
        /// A fixed capability set, returned as-is by Capacitabilities.
        /// </summary>
        private const SmsCapacitabilities capacitities = 
            SmsCapacitabilities.Delete | SmsCapacitabilities.Add | SmsCapacitabilities.Save | SmsCapacitabilities.AddReadState;
        private SmsThreadList threads;
		public SMSManager(BackupDevice device)
		{
			this.device = device;
            threads = new SmsThreadList(this);
		}
        internal void Reset()
        {
            threads.Reset();
        }
        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Raises the event only when there is at least one subscriber.
        /// </summary>
        internal void OnSmsNotification(SmsNotificationEventArgs e)
        {
            if (SmsNotification != null)
                SmsNotification(this, e);
        }

        /// <summary>
        /// Empties the in-memory thread list only. Nothing reaches the device file until
        /// SmsThreadList.OnSave runs.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            threads.ListClear();
            return new DummyAsyncTask(true, completed, userState);
        }

        /// <summary>
        /// Unlike the reminder manager, Write also leads to a load when needed, and WriteWithClean
        /// clears the threads as Clear does. The loaded check tests the thread list's own SyncState
        /// for Completed.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Sync:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Load:
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.Write:
                    if (threads.SyncState == SyncState.Completed)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return threads.Load(completed, userState);
                    }
                case PurposeOfPrepareSave.Clear:
                case PurposeOfPrepareSave.WriteWithClean:
                    return this.ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// Prefers the statistics count once they are complete. Otherwise it adds up each loaded
        /// thread's items; for example, threads with 3 and 4 messages give 7.
        /// </summary>
        public int SMSCount
        {
            get
            {
                int count = 0;
                if (this.threads.StatState == SyncState.Completed)
                {
                    count = this.threads.StatItem.Count;
                }
                else
                {
                    foreach (ISmsThread td in threads)
                    {
                        count += td.Items.Count;
                    }
                }
                return count;
            }
        }
		#region ISmsManager Members

        public BackupDevice Device
        {
            get { return device; }
        }

        ISmsThreadList ISmsManager.Threads
        {
            get
            {
                return this.threads;
            }
        }

        public SmsThreadList Threads
        {
            get
            {
                return this.threads;
            }
        }

        ISmsItemList ISmsManager.AllSms
        {
            get
            {
                return null;
            }
        }

		public SmsCapacitabilities Capacitabilities
		{
			get
			{
				return SMSManager.capacitities;
			}
		}

        public event SmsNotificationEventHandler SmsNotification;
		#endregion
	}
}
