/*
 * Manages text messages for a Symbian device. It pairs a list of threads with one extra thread,
 * created with id 0, an empty number and the all-thread flag set. That extra thread's item list
 * serves as the flat list of all messages and is where new outgoing messages are added. Sending
 * adds an item to that combined list and starts its send, handing back both the item and the
 * asynchronous task. The message count uses the combined list once it reports a synced state and
 * otherwise sums the per-thread lists.
 */
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Symbian.Connection.Universal;
using ZALRELIN.Device.Symbian.Connection;
using ZALRELIN.Utilities;
using ZALRELIN.Device.Symbian.S60;
using ZALRELIN.Device.Symbian.RegisteryDevice;
namespace ZALRELIN.Device.Symbian
{
    /// <summary>
    /// Symbian
    /// </summary>
    internal class SMSManager : ISmsManager, IMobileResManager
    {
        SymbianDevice device;
        SymbianSmsThreadList threads;
        /// <summary>
        /// Combined thread for both inbox and outbox; AllSms exposes its item list, and SendSms
        /// adds new messages to it.
        /// </summary>
        SymbianSmsThread sendingThread;//新短信线程，用于收件箱和发件箱的整合

        /// <summary>
        /// Fixed capability set of receive, send and thread grouping, returned unchanged by
        /// Capacitabilities.
        /// </summary>
        const SmsCapacitabilities capacitities = SmsCapacitabilities.Receive | SmsCapacitabilities.Send | SmsCapacitabilities.Thread;
        public SMSManager(SymbianDevice device)
        {
            this.device = device;
            threads = new SymbianSmsThreadList(this);
            // Created once here, so AllSms and SendSms work on the same list object for this
            // manager's lifetime.
            sendingThread = new SymbianSmsThread(this, 0, string.Empty, true);
        }


        #region ISmsManager 成员

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            // A null or empty number or content adds nothing and yields a null item and a null
            // task, so callers must check both.
            if (string.IsNullOrEmpty(toNumber) || string.IsNullOrEmpty(content))
            {
                task = null;
                return null;
            }
            // The item is added to the combined list before its send starts; completion is
            // reported through completed, with no user state passed.
            SmsItem item = (SmsItem)sendingThread.Items.Add(smsType, toNumber, content);
            task = item.Send(completed, null);
            return item;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        private void OnSmsNotification(SmsNotificationEventArgs e)
        {
            // Checking for subscribers first keeps raising the event from failing when nobody has
            // attached a handler.
            if (SmsNotification != null)
            {
                SmsNotification(this, e);
            }
        }
        public event SmsNotificationEventHandler SmsNotification;

        public int SMSCount
        {
            get
            {
                // Example: a synced combined list holding 12 items returns 12 without touching the
                // threads; otherwise threads holding 4, 5 and 3 items sum to 12.
                if (sendingThread.Items.SyncState == SyncState.Synced)
                {
                    return sendingThread.Items.Count;
                }
                else
                {
                    int count = 0;
                    foreach (SymbianSmsThread thread in threads)
                    {
                        count += thread.Items.Count;
                    }
                    return count;
                }
            }
        }
        #endregion
        public SymbianDevice Device
        {
            get
            {
                return device;
            }
        }
        public ISmsThreadList Threads
        {
            get { return threads; }
        }
        /// <summary>
        /// The explicit interface members return the same objects as the public properties, which
        /// expose the concrete Symbian types.
        /// </summary>
        ISmsThreadList ISmsManager.Threads
        {
            get { return threads; }
        }

        ISmsItemList ISmsManager.AllSms
        {
            get { return sendingThread.Items; }
        }
        public SymbianSmsItemList AllSms
        {
            get { return sendingThread.Items; }
        }

        public SmsCapacitabilities Capacitabilities
        {
            get { return capacitities; }
        }

    }
}
