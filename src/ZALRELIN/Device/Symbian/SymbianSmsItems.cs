using System;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Device;
using ZALRELIN.Utilities;
using System.Runtime.InteropServices;
using ZALRELIN.ThirdParty.Nokia;
namespace ZALRELIN.Device.Symbian
{
    internal partial class SymbianSmsThreadList : DataItemList<SymbianSmsThread, ISmsThread>, ISmsThreadList
    {
        /// <summary>
        /// Back-reference used to create threads and their message SDK sessions; every thread in
        /// this list shares this manager.
        /// </summary>
        SMSManager owner;
        /// <summary>
        /// Orders threads newest first by swapping the operands, so the most recent conversation
        /// leads the list.
        /// </summary>
        public class TimeComparer : IComparer<SymbianSmsThread>
        {

            #region IComparer<SmsItem> Members

            public int Compare(SymbianSmsThread a, SymbianSmsThread b)
            {
                return b.Time.CompareTo(a.Time);
            }

            #endregion
        }
        /// <summary>
        /// The owner must be set before Load, since LoadSMS passes it to the message SDK and to
        /// every new thread.
        /// </summary>
        internal SymbianSmsThreadList(SMSManager owner)
        {
            this.owner = owner;
        }
        #region ISmsThreadList 成员
        public ZALRELIN.Device.ISmsThread Add(int id, string[] numbers, DateTime lastTime)
        {
            SymbianSmsThread thread = new SymbianSmsThread(owner, id, numbers, lastTime);
            this.Add(thread);
            return thread;
        }
        public SymbianSmsThread Add(int id, string number)
        {
            SymbianSmsThread thread = new SymbianSmsThread(owner, id, number);
            this.Add(thread);
            return thread;
        }
        SyncState syncState = SyncState.NotSync;
        /// <summary>
        /// Marks the list as syncing before the task starts, so callers reading SyncState see
        /// Syncing until LoadSMS finishes.
        /// </summary>
        public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Syncing;
            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(LoadSMS), null, callback, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// Rebuilds the thread list from the newest inbox messages: one thread per distinct number,
        /// plus thread 0 for messages with no number. Returns true only when the whole pass
        /// finished without an exception.
        /// </summary>
        private bool LoadSMS(AsyncTask task, object userState)
        {
            // The list is cleared first, so a reload never keeps threads from an earlier pass.
            this.ListClear();
            MessageSDK sdk = new MessageSDK(owner, SmsType.Inbox);
            try
            {
                sdk.ProgressChanged = new ItemProgressChanged(task.OnProgress);
                //加载最近50条sms
                List<SmsItem> items = sdk.LoadItems(0, 50);
                // Loading counts as the first half of the progress; grouping fills 50 to 100.
                task.OnProgress(50);
                // Serves both as the progress counter and as the id of a new thread, so ids follow
                // the position of the first message from each number.
                int messageNumber = 1;
                int total = items.Count;
                Dictionary<string, SymbianSmsThread> dic = new Dictionary<string, SymbianSmsThread>();
                int oldpr = 0;
                foreach (SmsItem item in items)
                {
                    SymbianSmsThread thread;
                    // Messages with no number share thread 0, which is created once and reused.
                    if (string.IsNullOrEmpty(item.Number))
                    {
                        thread = this.Find(0);
                        if (thread == null)
                        {
                            thread = this.Add(0, string.Empty);
                            thread.AcceptChanges();
                        }
                    }
                    else
                    {
                        // The dictionary keys on the exact number string, so numbers that differ
                        // only in formatting end up in separate threads.
                        if (dic.TryGetValue(item.Number, out thread) == false)
                        {
                            thread = new SymbianSmsThread(owner, messageNumber, item.Number);
                            this.ListAdd(thread);
                            thread.AcceptChanges();
                            dic.Add(item.Number, thread);
                        }
                    }
                    thread.Items.AddSms(item);
                    // With 8 messages, the first gives 50 + 1*50/8 = 56 and the last gives 100.
                    // The loop body only runs when total is at least 1, so there is no division by
                    // zero.
                    int pr = 50 + messageNumber * 50 / total;
                    // Progress is reported only when the integer percentage changes, which avoids
                    // repeated callbacks when there are many messages.
                    if (pr != oldpr)
                    {
                        task.OnProgress(pr);
                        oldpr = pr;
                    }
                    messageNumber++;
                }
                // Second pass over the finished threads: order the messages, count them and the
                // unread ones, and take the time and snippet from the newest message.
                foreach (SymbianSmsThread thread in this)
                {
                    thread.Items.SortByTime();
                    thread.Record.msgcount = thread.Items.Count;
                    // The counts and the snippet are written inside BeginEdit/EndEdit and then
                    // accepted, so they become the thread's baseline values and are not pending
                    // edits.
                    thread.BeginEdit();
                    thread.Record.unreadcount = 0;
                    foreach (SmsItem item in thread.Items)
                    {
                        if (item.Read == false)
                        {
                            thread.Record.unreadcount++;
                        }
                    }
                    // After the ascending sort, the last item is the newest message, and it
                    // supplies the thread time and snippet.
                    if (thread.Items.Count > 0)
                    {
                        SmsItem item = (SmsItem)(thread.Items[thread.Items.Count - 1]);
                        thread.Time = item.Time;
                        thread.Snippet = item.Body;
                    }
                    thread.Items.SyncState = SyncState.Synced;
                    thread.EndEdit();
                    thread.AcceptChanges();
                }
                // Runs after each thread time is set, since TimeComparer sorts on that time.
                this.SortByTime();
                syncState = SyncState.Synced;
            }
            catch
            {
                syncState = SyncState.Error;
            }
            finally
            {
                // The SDK session is disposed whether the load succeeds or fails.
                sdk.Dispose();
            }
            return syncState == SyncState.Synced ? true : false;
        }
        private void SortByTime()
        {
            this.ListSort(new TimeComparer());
        }
        #endregion

        #region ISmsThreadList 成员

        ISmsThread ISmsThreadList.Find(int id)
        {
            return this.Find(id);
        }
        ISmsThread ISmsThreadList.Add(int id)
        {
            return this.Add(id, string.Empty);
        }
        public SymbianSmsThread Find(int id)
        {
            foreach (SymbianSmsThread thread in this)
            {
                if (thread.Id == id)
                {
                    return thread;
                }
            }
            return null;
        }
        ISmsThread ISmsThreadList.Find(string[] numbers)
        {
            return this.Find(numbers);
        }
        /// <summary>
        /// Finds the first thread whose number array matches; returns null if none does.
        /// </summary>
        public SymbianSmsThread Find(string[] numbers)
        {
            foreach (SymbianSmsThread thread in this)
            {
                if (System.StringUtils.StringArrayEquals(thread.Numbers, numbers))
                {
                    return thread;
                }
            }
            return null;
        }
        #endregion

        #region IMobileListSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get { return ZALRELIN.Device.MobileSyncMethods.InSequence; }
        }

        /// <summary>
        /// The phone's messages are read only through the messaging SDK.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return new DummyAsyncTask(false, "The phone's messages are read only.", callback, userState);
        }
        #endregion

        #region IMobileSync 成员

        public SyncState SyncState
        {
            get { return syncState; }
        }

        #endregion

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }
    }

    /// <summary>
    /// The messages of one thread. For the all-messages thread it holds every loaded message;
    /// otherwise only the messages whose number matches the thread's number.
    /// </summary>
    internal class SymbianSmsItemList : DataItemList<SmsItem, ISmsItem>, ISmsItemList
    {
        SymbianSmsThread thread;
        /// <summary>
        /// Orders messages oldest first; callers rely on the last item being the newest.
        /// </summary>
        public class SmsTimeComparer : IComparer<SmsItem>
        {
            #region IComparer<SmsItem> Members

            public int Compare(SmsItem a, SmsItem b)
            {
                return a.Time.CompareTo(b.Time);
            }

            #endregion
        }
        internal SymbianSmsItemList(SymbianSmsThread thread)
        {
            this.thread = thread;
        }
        #region ISmsItemList 成员

        ISmsItem ISmsItemList.Add(SmsType SmsType, string numbers, string body)
        {
            return this.Add(SmsType, numbers, body);
        }
        /// <summary>
        /// Creates a new outgoing message stamped with the current time and marked NotSent. Its id
        /// is random, not taken from the phone.
        /// </summary>
        public SmsItem Add(SmsType SmsType, string numbers, string body)
        {
            SmsItem item = new SmsItem(thread);
            item.SmsType = SmsType;
            item.Number = numbers;
            item.Body = body;
            item.Time = DateTime.Now;
            item.SendState = SmsSendState.NotSent;
            this.Add(item);
            return item;
        }
        /// <summary>
        /// Copies a message read from the phone into this thread. The folder id decides the send
        /// state, the phone's timestamp replaces the current time, and the result is accepted so it
        /// does not count as a local change.
        /// </summary>
        internal SmsItem AddSms(SmsItem item)
        {
            SmsItem newItem = this.Add(item.SmsType, item.Number, item.Body);
            newItem.Read = item.Read;
            newItem.SendState = SmsItem.FolderIdToState(item.FolderId);
            newItem.Time = item.Time;
            newItem.Record.threadid = thread.Id;
            newItem.AcceptChanges();
            return newItem;
        }
        internal void SortByTime()
        {
            this.ListSort(new SmsTimeComparer());
        }
        public ISmsItem Find(int id)
        {
            foreach (SmsItem item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }
        ISmsItem ISmsItemList.Find(int id)
        {
            return this.Find(id);
        }
        #endregion

        #region IMobileReadSync 成员

        SyncState syncState = SyncState.NotSync;
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Syncing;
            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(LoadSMS), null, callback, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// The all-messages thread takes every message; any other thread takes only those matching
        /// its number.
        /// </summary>
        private bool LoadSMS(AsyncTask task, object userState)
        {
            if (thread.IsAllThread)
            {
                return LoadAllSMS(task, userState);
            }
            return LoadThreadSMS(task, userState);
        }
        internal bool LoadAllSMS(AsyncTask task, object userState)
        {
            this.ListClear();
            MessageSDK sdk = null;
            try
            {
                // The same session reads the inbox and then the outbox. Only the list returned by
                // the second LoadItems call is used below.
                sdk = new MessageSDK(thread.Owner, SmsType.Inbox);
                sdk.ProgressChanged = new ItemProgressChanged(task.OnProgress);
                sdk.LoadItems(0, 25);
                sdk.Init(SmsType.Outbox);
                List<SmsItem> items = sdk.LoadItems(25, 50);
                task.OnProgress(50);
                int messageNumber = 1;
                int total = items.Count;
                int oldpr = 0;
                foreach (SmsItem item in items)
                {
                    AddSms(item);
                    // Same scaling as the thread load: the first half covers loading, the second
                    // half covers adding messages.
                    int pr = 50 + messageNumber * 50 / total;
                    if (pr != oldpr)
                    {
                        task.OnProgress(pr);
                        oldpr = pr;
                    }
                    messageNumber++;
                }
                syncState = SyncState.Synced;
            }
            catch
            {
                syncState = SyncState.Error;
            }
            finally
            {
                if (sdk != null)
                {
                    sdk.Dispose();
                }
            }
            return syncState == SyncState.Synced ? true : false;
        }
        internal bool LoadThreadSMS(AsyncTask task, object userState)
        {
            this.ListClear();
            MessageSDK sdk = null;
            try
            {
                sdk = new MessageSDK(thread.Owner, SmsType.Inbox);
                sdk.ProgressChanged = new ItemProgressChanged(task.OnProgress);
                sdk.LoadItems(0, 25);
                sdk.Init(SmsType.Outbox);
                List<SmsItem> items = sdk.LoadItems(25, 50);
                task.OnProgress(50);
                int messageNumber = 1;
                int total = items.Count;
                int oldpr = 0;
                foreach (SmsItem item in items)
                {
                    // Messages with no number belong only to thread 0.
                    if (string.IsNullOrEmpty(item.Number))
                    {
                        if (thread.Id == 0)
                        {
                            AddSms(item);
                        }
                    }
                    else
                    {
                        // Numbers are compared ignoring case under the current culture, and only
                        // against the thread's first number.
                        if (string.Equals(item.Number, thread.Number, StringComparison.CurrentCultureIgnoreCase))
                        {
                            AddSms(item);
                        }
                    }
                    int pr = 50 + messageNumber * 50 / total;
                    if (pr != oldpr)
                    {
                        task.OnProgress(pr);
                        oldpr = pr;
                    }
                    messageNumber++;
                }
                // The message and unread counts are recomputed from the messages kept here and
                // accepted as the thread's baseline.
                thread.BeginEdit();
                thread.Record.msgcount = this.Count;
                thread.Record.unreadcount = 0;
                foreach (SmsItem item in this)
                {
                    if (item.Read == false)
                    {
                        thread.Record.unreadcount++;
                    }
                }
                thread.EndEdit();
                thread.AcceptChanges();
                syncState = SyncState.Synced;
            }
            catch
            {
                syncState = SyncState.Error;
            }
            finally
            {
                if (sdk != null)
                {
                    sdk.Dispose();
                }
            }
            return syncState == SyncState.Synced ? true : false;
        }
        #endregion

        #region IMobileWriteSync 成员

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }
        #endregion

        #region IMobileListSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.InSequence; }
        }
        #endregion

        #region IMobileSync 成员

        public SyncState SyncState
        {
            get { return syncState; }
            internal set
            {
                syncState = value;
            }
        }

        #endregion

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }
    }

    internal partial class SmsItem : DataItem<SmsItem.SmsRecord>, ISmsItem, IIntIdKeyDataItem, IMobileItemSync, IPIMItem
    {

        public class SmsRecord : DataRecord
        {
            public int id;
            public string content;
            public string number;
            public SmsType smstype;
            public DateTime time;
            public SmsSendState sendstate;
            public string contactid;
            public int threadid;
            public bool locked;
            public bool read;
            public int folderid;
            public byte[] itemUid;
        }
        SymbianSmsThread thread;
        /// <summary>
        /// Builds an outbox item from an RENVATEC record: the raw payload is copied into RENVATECData and no
        /// text body is set. Status codes 4 and 5 set the read flag; the others set the send state.
        /// </summary>
        internal SmsItem(CA_RENVATEC_DATA caMsg, CA_ITEM_ID caId)
        {
            this.ParseAddrs(caMsg.pAddress, caMsg.bAddressCount);
            this.RENVATECData = new byte[caMsg.iDataLength];
            // Copies the native payload into managed memory, so the item does not depend on the
            // native buffer staying alive.
            Marshal.Copy(caMsg.pbData, RENVATECData, 0, caMsg.iDataLength);
            this.Time = PCSuitFormat.ConvertPIMDataDate(caMsg.messageDate);
            switch (CADataDefinitions.CA_GET_MESSAGE_STATUS(caMsg.iInfoField))
            {
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_SENT:
                case 9:
                    this.SendState = SmsSendState.Sent;
                    break;
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_UNREAD:
                    this.Read = false;
                    break;
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_READ:
                    this.Read = true;
                    break;
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_DRAFT:
                    this.SendState = SmsSendState.Sending;
                    break;
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_FAILED:
                    this.SendState = SmsSendState.Error;
                    break;
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_WAITING:
                    this.SendState = SmsSendState.Pending;
                    break;
                default:
                    break;
            }
            this.SmsType = SmsType.Outbox;
            this.FolderId = caId.iFolderId;
            this.ItemId = caId.iTemporaryID;
            this.ItemUID = new byte[caId.iUidLen];
            if (caId.iUidLen > 0)
            {
                Marshal.Copy(caId.pbUid, this.ItemUID, 0, caId.iUidLen);
            }
        }
        /// <summary>
        /// Joins all addresses into one string, each followed by ';'. For example, two addresses
        /// "A" and "B" become "A;B;". A null pointer gives an empty number.
        /// </summary>
        unsafe private void ParseAddrs(IntPtr pAddress, int count)
        {
            if (pAddress != IntPtr.Zero)
            {
                StringBuilder sb = new StringBuilder();
                CA_DATA_ADDRESS* pp = (CA_DATA_ADDRESS*)pAddress;

                // The native array is walked one CA_DATA_ADDRESS at a time, and count must not
                // exceed the real array length.
                for (int index = 0; index < count; index++)
                {
                    sb.Append(Marshal.PtrToStringUni((*pp).pstrAddress));
                    sb.Append(";");
                    pp++;
                }
                this.Number = sb.ToString();
            }
            else
            {
                this.Number = string.Empty;
            }
        }
        public SmsItem(CA_DATA_MSG caMsg, CA_ITEM_ID caId)
        {
            ParseAddrs(caMsg.pAddress, caMsg.bAddressCount);
            // The body is read only when the data format is 1 and there is a non-null buffer with
            // data. The body is taken as UTF-16, so the character count is the byte length / 2
            // (for example, 10 bytes give 5 characters).
            if (caMsg.iDataLength > 0 &&
                CADataDefinitions.CA_GET_DATA_FORMAT(caMsg.iInfoField) == (int)SymbianConstants.SMSConstants.CA_DATA_MSG_FORMAT_TEXT &&
                caMsg.pbData != IntPtr.Zero)
            {
                this.Body = Marshal.PtrToStringUni(caMsg.pbData, caMsg.iDataLength / 2);
            }
            this.Time = PCSuitFormat.ConvertPIMDataDate(caMsg.messageDate);
            switch (CADataDefinitions.CA_GET_MESSAGE_STATUS(caMsg.iInfoField))
            {
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_SENT:
                    this.SendState = SmsSendState.Sent;
                    break;
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_UNREAD:
                    this.Read = false;
                    break;
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_READ:
                    this.Read = true;
                    break;
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_DRAFT:
                    this.SendState = SmsSendState.Sending;
                    break;
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_FAILED:
                    this.SendState = SmsSendState.Error;
                    break;
                case 9:
                    this.SendState = SmsSendState.Sent;
                    break;
                case (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_WAITING:
                    this.SendState = SmsSendState.Pending;
                    break;
                default:
                    break;
            }
            this.SmsType = SmsType.Inbox;
            this.FolderId = caId.iFolderId;
            this.ItemId = caId.iTemporaryID;
            this.ItemUID = new byte[caId.iUidLen];
            // The UID bytes are copied out of native memory so that the item owns its own copy.
            if (caId.iUidLen > 0)
            {
                Marshal.Copy(caId.pbUid, this.ItemUID, 0, caId.iUidLen);
            }
        }
        internal SmsItem(SymbianSmsThread thread)
        {
            this.thread = thread;
            // A GUID hash seeds a new Random, so items created close together in time still get
            // different random ids. Duplicates remain possible.
            Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
            Record.threadid = thread.Id;
        }
        internal SmsItem(SymbianSmsThread thread, string toNumber, string content, SmsType smstype)
        {

            this.thread = thread;
            Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
            Record.number = toNumber;
            Record.content = content;
            Record.smstype = smstype;
            Record.threadid = thread.Id;
        }

        /// <summary>
        /// Maps a phone folder id to a send state; any unknown folder is treated as NotSent.
        /// </summary>
        internal static SmsSendState FolderIdToState(int folderId)
        {
            switch (folderId)
            {
                case 1:
                case 4:
                    return SmsSendState.NotSent;
                case 2:
                    return SmsSendState.Error;
                case 3:
                    return SmsSendState.Sent;
                case 5:
                    return SmsSendState.Sending;
                default:
                    return SmsSendState.NotSent;
            }
        }

        internal IAsyncTask Send(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(OnSendSms), null, completed, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// Sends by writing the message into the phone's outbox. The folder list is searched for
        /// the folder named "predefoutbox", and FolderId is left unchanged if it is not found.
        /// </summary>
        private bool OnSendSms(AsyncTask task, object userState)
        {
            task.OnProgress(0);
            this.SendState = SmsSendState.Pending;
            List<PIMFolder> folders;
            // The folder browsing session is closed before the message session is opened.
            using (PIMContentSDK contentsdk = new PIMContentSDK(thread.Owner.Device.Connection.DeviceInfo.PSN, 4))
            {
                contentsdk.TraverseFolder(0, 20);
                folders = contentsdk.Folders;
            }
            foreach (PIMFolder folder in folders)
            {
                if (folder.Name == "predefoutbox")
                {
                    this.FolderId = folder.Id;
                    break;
                }
            }
            task.OnProgress(20);
            using (MessageSDK sdk = new MessageSDK(thread.Owner, this.SmsType))
            {
                sdk.AddSMS(this);
            }
            this.AcceptChanges();
            task.OnProgress(100);
            // The state is set to Sent once AddSMS returns without throwing; an exception leaves
            // it Pending.
            this.SendState = SmsSendState.Sent;
            return true;
        }

        public IAttachmentList Attachments
        {
            get { return null; }
        }
        internal Byte[] RENVATECData
        {
            get;
            set;
        }

        #region ISmsItem 成员

        public string Body
        {
            get { return Record.content; }
            set { Record.content = value; }
        }

        public string ContactId
        {
            get { return Record.contactid; }
            set { Record.contactid = value; }
        }

        public int Id
        {
            get { return Record.id; }
        }

        public bool Locked
        {
            get { return Record.locked; }
            set { Record.locked = value; }
        }

        public string Number
        {
            get { return Record.number; }
            set { Record.number = value; }
        }

        public bool Read
        {
            get { return Record.read; }
            set { Record.read = value; }
        }

        public SmsSendState SendState
        {
            get { return Record.sendstate; }
            set { Record.sendstate = value; }
        }

        public SmsType SmsType
        {
            get { return Record.smstype; }
            set { Record.smstype = value; }
        }

        public int ThreadId
        {
            get { return Record.threadid; }
        }

        public DateTime Time
        {
            get { return Record.time; }
            set { Record.time = value; }
        }

        #endregion

        #region IPIMItem 成员

        public int ItemId
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public int FolderId
        {
            get { return Record.folderid; }
            set
            {
                Record.folderid = value;
            }
        }

        public byte[] ItemUID
        {
            get
            {
                return Record.itemUid;
            }
            set
            {
                Record.itemUid = value;
            }
        }

        public string Subject
        {
            get { return string.Empty; }
            set
            { }
        }

        #endregion
    }
}
