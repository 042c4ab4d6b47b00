/*
 * Gives access to a Windows Phone backup device's text messages, held as a list of threads that
 * each own their messages. The thread list is created with this manager as its owner, so threads
 * can reach the device and its contacts. Only reading, PDU and clearing are advertised. Sending
 * returns nothing, and clearing empties the in-memory list and returns an already finished task.
 */
using ZALRELIN.Device.WinPhone.Serialization;

namespace ZALRELIN.Device.WinPhone
{
    class SMSManager : ISmsManager
    {
        WinPhoneBackupDevice device;
        /// <summary>
        /// Capabilities reported to callers: PDU, Read and ClearAll.
        /// </summary>
        const SmsCapacitabilities capacitities = SmsCapacitabilities.PDU| SmsCapacitabilities.Read | SmsCapacitabilities.ClearAll;

        SmsThreadList threads;

        public SMSManager(WinPhoneBackupDevice device)
        {
            this.device = device;
            // The manager is passed in so each thread created by the list can reach Device, for
            // example for contact lookups.
            this.threads = new SmsThreadList(this);
        }


        /// <summary>
        /// Sending is not performed: the out task and the returned item are both null.
        /// </summary>
        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            task = null;
            return null;
        }

        public event SmsNotificationEventHandler SmsNotification;
        /// <summary>
        /// Raises SmsNotification only when a handler is attached.
        /// </summary>
        internal void OnSmsNotification(SmsNotificationEventArgs e)
        {
            if (SmsNotification != null) SmsNotification(this, e);
        }

        /// <summary>
        /// Empties only the in-memory thread list. The returned DummyAsyncTask reports success to
        /// completed.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            threads.ListClear();
            return new DummyAsyncTask(true, completed, userState);
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose
            , SyncCompletedHandler completed, object userState)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Sums message counts over all threads. For example, threads holding 3 and 2 messages give
        /// 5.
        /// </summary>
        public int SMSCount
        {
            get
            {
                int count = 0;
                foreach (SmsThread thread in threads)
                {
                    count += thread.Items.Count;
                }
                return count;
            }
        }

        public WinPhoneBackupDevice Device
        {
            get
            {
                return device;

            }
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
        /// <summary>
        /// No flat list of all messages is offered, so this returns null.
        /// </summary>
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
                return capacitities;
            }
        }

    }
}
