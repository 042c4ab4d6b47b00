/*
 * Keeps an in-memory model of one WeChat account's data for a backup device and moves it to and
 * from plist files through the device's FileManager. The manager owns a thread list, a contact
 * list, the account details and an app-document list. Each thread owns its message items, and each
 * message owns its attachments. Load runs the app-document load and the thread load together, and
 * the reported SyncState follows the thread list only. Saving the threads writes the message and
 * attachment records onto their parent records before the whole tree is written as one plist file.
 */
using System;
using System.Text;
using DORLAVIO.VirtualFileSystem;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Xml;
using ZALRELIN.Multimedia;
using ZALRELIN.Media;
using ZALRELIN.Device.Backup.Serialization;
using System.Drawing;
using System.Drawing.Imaging;

/*
 *
 * WeChat Device实现
 * 涉及微信数据包括：微信聊天记录，微信通讯录，微信小程序
 *
 */
namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// Root object that the lists hold a reference to, so they can reach Device.FileManager, the
    /// account and AccountDir.
    /// </summary>
    internal class WeChatManager : IWeChatManager
    {
        private BackupDevice device;
        private WeChatThreadList threads;
        private WeChatContactItemList contacts;
        /// <summary>
        /// Starts null. The WeChatAttachment constructor fills it lazily with an MD5 of the account
        /// id the first time it is still empty and an id is known.
        /// </summary>
        private string accountdir;
        private WeChatAccount wechatAccount;
        /// <summary>
        /// Loaded in Load alongside the threads. The setter allows it to be replaced, and the
        /// replacement is what later loads use.
        /// </summary>
        private WeChatAppDocDomainList appFilesList;

        /// <summary>
        /// Fixed flag set reported by Capacitabilities. Nothing in this class changes it.
        /// </summary>
        private SmsCapacitabilities capacitities = SmsCapacitabilities.RENVATEC |
                                                   SmsCapacitabilities.CONTACTS;

        // init
        public WeChatManager(BackupDevice device)
        {
            // The lists below receive this manager, so the device must be assigned before anything
            // asks them for a FileManager.
            this.device = device;

            // set data items list
            this.threads = new WeChatThreadList(this);
            this.contacts = new WeChatContactItemList(this);
            // Starts as an empty account whose fields are all null until SetWeChatAccount or the
            // Account setter supplies values.
            this.wechatAccount = new WeChatAccount();

            this.appFilesList = new WeChatAppDocDomainList(this);
        }

        /// <summary>
        /// Empties only the in-memory thread and contact lists. The app-document list, the account
        /// and any files are left as they are. The returned DummyAsyncTask is built with success
        /// set to true.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            this.threads.ListClear();
            this.contacts.ListClear();
            return new DummyAsyncTask(true, completed, userState);
        }

        /// <summary>
        /// Chooses what must happen before a save. Copy and Overwrite need nothing. Attach and
        /// Merge need the existing data in memory. Restore and Clear start from empty lists.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Copy:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Attach:
                case PurposeOfPrepareSave.Merge:
                    // Only the thread list's state is checked, so contacts that were never loaded
                    // do not trigger a Load here.
                    if (this.SyncState == SyncState.Completed)
                        return new DummyAsyncTask(true, completed, userState);
                    else
                        return Load(completed, userState);
                case PurposeOfPrepareSave.Restore:
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
            }
            // Reached only for a purpose value that none of the cases above handles.
            throw new ArgumentOutOfRangeException("Purpose");
        }

        /// <summary>
        /// Marks the threads as Loading before building the tasks, so SyncState reports Loading
        /// even before the child tasks run. Contacts are not part of this load.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            this.threads.SyncState = SyncState.Loading;
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // The same completed handler and userState go to both child tasks and to the combined
            // task.
            AsyncTask wechatTask = appFilesList.GetLoadTask(completed, userState);
            AsyncTask messagesTask = threads.GetLoadTask(completed, userState);

            task.Add(wechatTask);
            task.Add(messagesTask);
            task.Start();

            return task;
        }

        /// <summary>
        /// Returns null rather than a task, so any caller has to cope with a null result.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public SyncState SyncState
        {
            get { return threads.SyncState; }
        }

        public BackupDevice Device
        {
            get { return this.device; }
        }

        /// <summary>
        /// Replaces the account with a new object. Any Name or HeadImage set earlier goes back to
        /// null, and AccountDir, already derived from an old id, is not recomputed.
        /// </summary>
        public void SetWeChatAccount(string wechatid, string phonenumber)
        {
            this.wechatAccount = new WeChatAccount();
            this.wechatAccount.Id = wechatid;
            this.wechatAccount.PhoneNumber = phonenumber;
        }

        /// <summary>
        /// When the cached statistic is dirtied, the count is worked out by summing each loaded
        /// thread's message count. For example, threads with 3 and 5 messages give 8. If the
        /// statistic is dirtied but the threads are not fully loaded, it returns 0 instead of a
        /// partial sum.
        /// </summary>
        public int MsgTotalCount
        {
            get
            {
                if (threads.StatItem.IsDirtied)
                {
                    if (this.threads.SyncState == SyncState.Completed)
                    {
                        int sum = 0;
                        foreach (WeChatThread thread in this.threads)
                        {
                            sum += thread.WeChatMsgItems.Count;
                        }
                        return sum;
                    }
                    else
                        return 0;
                }
                else
                    return threads.StatItem.Count;
            }
        }

        public SmsCapacitabilities Capacitabilities
        {
            get { return this.capacitities; }
        }

        public WeChatThreadList Threads
        {
            get { return this.threads; }
        }

        public WeChatContactItemList Contacts
        {
            get { return this.contacts; }
        }

        IWeChatThreadList IWeChatManager.Threads
        {
            get { return this.threads; }
        }

        IWeChatContactItemList IWeChatManager.Contacts
        {
            get { return this.contacts; }
        }

        IWeChatAccount IWeChatManager.Account
        {
            get { return this.wechatAccount; }
        }

        public WeChatAccount Account
        {
            get { return this.wechatAccount; }
            set { this.wechatAccount = value; }
        }

        IAppDocumentDomainList IWeChatManager.AppFiles
        {
            get { return this.appFilesList; }
        }

        public WeChatAppDocDomainList AppFiles
        {
            get { return this.appFilesList; }
            set { this.appFilesList = value; }
        }

        public string AccountDir
        {
            get { return this.accountdir; }
            set { this.accountdir = value; }
        }
    }

    /// <summary>
    /// Plain holder for the account identity. Every field is null until set, and PhoneNumber is
    /// stored in the wechatnumber field.
    /// </summary>
    internal class WeChatAccount : IWeChatAccount
    {
        private string wechatid;
        private string wechatnumber;
        private string wechatname;
        private string headimage;

        public WeChatAccount()
        {
        }

        public string Id
        {
            get { return this.wechatid; }
            set { this.wechatid = value; }
        }

        public string PhoneNumber
        {
            get { return this.wechatnumber; }
            set { this.wechatnumber = value; }
        }

        public string Name
        {
            get { return this.wechatname; }
            set { this.wechatname = value; }
        }

        public string HeadImage
        {
            get { return this.headimage; }
            set { this.headimage = value; }
        }
    }

    #region WeChatContactItemList

    /// <summary>
    /// Contact list stored as its own plist file, apart from the messages. Each item is tied back
    /// to the manager.
    /// </summary>
    internal class WeChatContactItemList :
        ReadWriteSyncItemList<WeChatContactItem, IWeChatContactItem>, IWeChatContactItemList
    {
        private WeChatManager wechatManager;
        private const string ContactListName = "WeChatContacts.list";

        internal WeChatContactItemList(WeChatManager manager)
        {
            this.wechatManager = manager;
        }

        /// <summary>
        /// Clears first so that a repeated load replaces the list instead of appending to it. Null
        /// content leaves the list empty.
        /// </summary>
        private void LoadContent(WeChatContent content)
        {
            ListClear();
            if (content != null)
            {
                foreach (WeChatContactRecord weChatContactItems in content.Contacts)
                {
                    WeChatContactItem tmpItem = new WeChatContactItem(wechatManager, weChatContactItems);
                    ListAdd(tmpItem);
                    // Accepted right after insertion, so items read from the file start with no
                    // pending changes.
                    tmpItem.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Reports success even when LoadPList yields null, in which case the list simply ends up
        /// empty.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            WeChatContent WeChatItemList = Owner.Device.FileManager.LoadPList<WeChatContent>(ContactListName);

            //update property
            LoadContent(WeChatItemList);

            return true;
        }

        protected override void OnStatLoaded(object sender, SyncCompletedEventArgs e)
        {
            base.OnStatLoaded(sender, e);
        }

        /// <summary>
        /// Writes only the contact records into a fresh WeChatContent and leaves the account fields
        /// unset.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            WeChatContent content = new WeChatContent();

            // get record list
            content.Contacts = GetRecords<WeChatContactRecord>();

            bool success = Owner.Device.FileManager.SavePList(ContactListName, content);

            // Changes are accepted only after a successful write, so a failed save keeps them
            // pending for the next attempt.
            if (success)
                AcceptChanges();

            return success;
        }

        IWeChatContactItem IWeChatContactItemList.Find(string userName)
        {
            return Find(userName);
        }

        /// <summary>
        /// Returns the first item whose UserName matches under an invariant, case-insensitive
        /// comparison, or null when none does. For example, "Alice" finds "alice".
        /// </summary>
        public WeChatContactItem Find(string userName)
        {
            foreach (WeChatContactItem item in this)
            {
                if (item.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
                    return item;
            }
            return null;
        }

        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);
        }

        /// <summary>
        /// Builds a contact from its raw fields and byte blobs, adds it through Add rather than
        /// ListAdd, and returns the typed item.
        /// </summary>
        public WeChatContactItem Add(string wechatid, string userName, int type, int flag, string encodename, byte[] contactlocal, byte[] contactother, byte[] contactremark,
            byte[] headimage, byte[] profile, byte[] social, byte[] chatroom, byte[] brand)
        {
            WeChatContactItem item = new WeChatContactItem(wechatManager, wechatid, userName, type, flag, encodename, contactlocal, contactother, contactremark,
            headimage, profile, social, chatroom, brand);
            Add(item);
            return item;
        }

        IWeChatContactItem IWeChatContactItemList.Add(string wechatid, string userName, int type, int flag, string encodename, byte[] contactlocal, byte[] contactother, byte[] contactremark,
            byte[] headimage, byte[] profile, byte[] social, byte[] chatroom, byte[] brand)
        {
            return Add(wechatid, userName, type, flag, encodename, contactlocal, contactother, contactremark, headimage, profile, social, chatroom, brand);
        }

        public WeChatManager Owner
        {
            get { return this.wechatManager; }
        }
    }

    #endregion

    #region WeChatThreadList

    /// <summary>
    /// Conversation list persisted as one plist file that carries threads, their messages and the
    /// messages' attachment records.
    /// </summary>
    internal class WeChatThreadList :
        ReadWriteSyncItemList<WeChatThread, IWeChatThread>, IWeChatThreadList
    {
        private const string WeChatMsgListName = "WeChatMessages.list";
        private WeChatManager owner;
        /// <summary>
        /// Last thread id handed out, or the highest seen through OnAddItem. Ids are
        /// pre-incremented, so the first one is 1.
        /// </summary>
        private int autoid = 0;

        internal WeChatThreadList(WeChatManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Rebuilds threads from the file in file order and numbers them from the running counter.
        /// ListClear does not reset that counter, so a second load of 3 threads after a first load
        /// of 3 numbers them 4 to 6.
        /// </summary>
        private void LoadContent(WeChatContent content)
        {
            ListClear();
            if (content != null)
            {
                foreach (WeChatThreadRecord weChatThreadItems in content.Threads)
                {
                    WeChatThread tmpItem = new WeChatThread(owner, weChatThreadItems);
                    tmpItem.autoid = ++this.autoid;
                    ListAdd(tmpItem);

                    //add msgitem and attachment
                    foreach (WeChatMsgRecord msgRecord in weChatThreadItems.Items)
                    {
                        // Message items built from records take their Id from the record's
                        // Localid. The list's own counter is not used here.
                        WeChatMsgItem item = new WeChatMsgItem(tmpItem, msgRecord);
                        tmpItem.WeChatMsgItems.ListAdd(item);

                        item.AcceptChanges();
                    }

                    // The thread is accepted only after its messages are attached, so loading
                    // leaves both levels with no pending changes.
                    tmpItem.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Same contract as the contact list: null content gives an empty list and still returns
        /// true.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            WeChatContent WeChatItemList = owner.Device.FileManager.LoadPList<WeChatContent>(WeChatMsgListName);

            //update property
            LoadContent(WeChatItemList);

            return true;
        }

        /// <summary>
        /// Account id, phone number and name come from Owner.Account and are null if they were
        /// never set.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            WeChatContent content = new WeChatContent();

            content.Account = this.Owner.Account.Id;
            content.PhoneNumber = this.Owner.Account.PhoneNumber;
            content.AccountName = this.Owner.Account.Name;
            content.Threads = GetRecords<WeChatThreadRecord>();

            // Fills each thread record's Items and each message record's Attachments before
            // SavePList runs, so the nested data travels with the thread records.
            foreach (WeChatThread thread in this)
            {
                thread.Record.Items = thread.WeChatMsgItems.GetRecords<WeChatMsgRecord>();
                foreach (WeChatMsgItem item in thread.WeChatMsgItems)
                {
                    item.Record.Attachments = item.WeChatAttachments.GetRecords<WeChatAttachmentRecord>();
                }
            }

            bool success = owner.Device.FileManager.SavePList(WeChatMsgListName, content);

            // Accepted only on a successful write. A failed save leaves the thread changes
            // pending.
            if (success)
                AcceptChanges();

            return success;

        }
        /// <summary>
        /// First thread whose ChatId matches under an invariant, case-insensitive comparison, or
        /// null.
        /// </summary>
        public IWeChatThread Find(string chatid)
        {
            foreach (WeChatThread item in this)
            {
                if (item.ChatId.Equals(chatid, StringComparison.InvariantCultureIgnoreCase))
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Raises the counter to the highest Id of any thread added through this hook. For example,
        /// adding a thread with Id 10 while the counter is 3 moves it to 10, so the next Add gives
        /// 11.
        /// </summary>
        protected override void OnAddItem(WeChatThread item)
        {
            base.OnAddItem(item);
            if (item.Id > this.autoid)
                this.autoid = item.Id;
        }

        /// <summary>
        /// Takes the next id before filling the fields and adding the thread, then returns it.
        /// </summary>
        public IWeChatThread Add(string chatid, DateTime modifytime, string strres, byte[] byres)
        {
            WeChatThread item = new WeChatThread(owner);
            item.autoid = ++this.autoid;
            item.ChatId = chatid;
            item.StrRes = strres;
            item.ByteRes = byres;
            item.ChatTime = modifytime;
            Add(item);
            return item;
        }

        public WeChatManager Owner
        {
            get { return this.owner; }
        }
    }

    #endregion

    #region WeChatMsgItemList

    /// <summary>
    /// Per-thread message list. Its counter is separate from the thread list's counter and starts
    /// at 0 for each thread.
    /// </summary>
    internal class WeChatMsgItemList :
        DataItemList<WeChatMsgItem, IWeChatMsgItem>, IWeChatMsgItemList
    {
        private WeChatThread thread;
        private int autoId = 0;

        internal WeChatMsgItemList(WeChatThread thread)
        {
            this.thread = thread;

        }

        /// <summary>
        /// Exact match on ServerId. The first match wins, and null is returned when there is none.
        /// </summary>
        public IWeChatMsgItem Find(Int64 servierid)
        {
            foreach (WeChatMsgItem item in this)
            {
                if (item.ServerId == servierid)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Sets the new item's autoid field from this list's counter. The item's Id property reads
        /// LocalId instead, which is given here as localid.
        /// </summary>
        public IWeChatMsgItem Add(string chatid,int tableid, int localid, Int64 servierid, DateTime modifytime, string msg, int status, int type, int des, string sender)
        {
            WeChatMsgItem item = new WeChatMsgItem(thread, chatid, tableid, localid, servierid,modifytime, msg, status, type, des, sender);
            item.autoid = ++this.autoId;
            this.Add(item);
            return item;
        }

        public WeChatThread Owner
        {
            get { return this.thread; }
        }
    }

    #endregion

    #region WeChatThread

    /// <summary>
    /// Thread wrapper whose properties read and write the underlying WeChatThreadRecord. Its Id is
    /// the list-assigned number held in autoid and is not stored in the record.
    /// </summary>
    internal class WeChatThread :
        DataItem<WeChatThreadRecord>, IWeChatThread, IMobileAssignable
    {
        private WeChatManager owner;
        private WeChatMsgItemList items;
        internal int autoid;

        internal WeChatThread(WeChatManager owner)
        {
            this.owner = owner;
            // Each thread gets its own empty message list bound to it, so new messages can reach
            // the thread and, through it, the manager.
            this.items = new WeChatMsgItemList(this);
        }

        internal WeChatThread(WeChatManager owner, WeChatThreadRecord record)
            : base(record)
        {
            this.owner = owner;
            this.items = new WeChatMsgItemList(this);
        }

        #region IMobileAssignable Members

        /// <summary>
        /// Copies only chat id, resources and time from another IWeChatThread. Messages and Id are
        /// not copied, and a source of any other type is ignored.
        /// </summary>
        public void Assign(object source)
        {
            IWeChatThread thread = source as IWeChatThread;
            if (thread != null)
            {
                ChatId = thread.ChatId;
                StrRes = thread.StrRes;
                ByteRes = thread.ByteRes;
                ChatTime = thread.ChatTime;
            }
        }
        #endregion

        /// <summary>
        /// Starts a plain AsyncTask. No thread-specific reading happens here, because messages
        /// arrive through the thread list's LoadContent.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Saving a single thread is not done here. The DummyAsyncTask is built with false, and
        /// saving goes through the thread list's OnSave.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }

        #region IWeChatThread Members

        public string ChatId
        {
            get { return Record.Chatid; }
            set { Record.Chatid = value; }
        }

        public DateTime ChatTime
        {
            get { return Record.ModifyTime; }
            set { Record.ModifyTime = value; }
        }

        public string StrRes
        {
            get { return Record.StrRes; }
            set { Record.StrRes = value; }
        }

        public byte[] ByteRes
        {
            get { return Record.ByRes; }
            set { Record.ByRes = value; }
        }

        public string ChatName
        {
            // Read-only. This class never sets a name, so the value can only come from the record
            // as it was loaded.
            get { return Record.ChatName; }
        }

        public string[] ChatImage
        {
            get { return Record.ChatImage; }
        }

        #endregion

        #region IRWIntIdKeyDataItem Members

        public int Id
        {
            get { return this.autoid; }
            set { this.autoid = value; }
        }

        #endregion

        public WeChatManager Owner
        {
            get { return this.owner; }
        }

        #region IWeChatThread Members

        public WeChatMsgItemList WeChatMsgItems
        {
            get { return this.items; }
        }

        IWeChatMsgItemList IWeChatThread.WeChatMsgItems
        {
            get { return this.items; }
        }

        public WeChatThreadType ThreadType
        {
            // Read-only thread type taken from the record's ChatType.
            get { return Record.ChatType; }
        }

        public bool IsDeleted
        {
            get { return false; }
        }

        #endregion
    }

    #endregion

    #region WeChatMsgItem

    /// <summary>
    /// Message wrapper over WeChatMsgRecord. Body, Number and MsgTime are aliases for Msg, Sender
    /// and Time, and the other SMS-style members throw NotSupportedException.
    /// </summary>
    internal class WeChatMsgItem : DataItem<WeChatMsgRecord>, IWeChatMsgItem, IMobileAssignable
    {
        private WeChatThread thread;
        private WeChatAttachmentList attachments;
        internal int autoid;

        internal WeChatMsgItem(WeChatThread thread)
        {
            // The attachment list is created before any field is set, so attachments can read this
            // message's fields once it is populated.
            this.attachments = new WeChatAttachmentList(this);
            this.thread = thread;
        }

        internal WeChatMsgItem(WeChatThread thread, WeChatMsgRecord record)
            : base(record)
        {
            this.thread = thread;
            this.attachments = new WeChatAttachmentList(this);
        }

        /// <summary>
        /// Chains to the thread-only constructor so the attachment list exists first.
        /// AttachmentType is not set here and keeps the record's value.
        /// </summary>
        internal WeChatMsgItem(WeChatThread thread, string chatid, int tableid, int localid, Int64 servierid, DateTime modifytime, string msg, int status, int type, int des, string sender)
            : this(thread)
        {
           ChatId = chatid;
           TableId = tableid;
           LocalId = localid;
           ServerId = servierid;
           Time = modifytime;
           Status = status;
           Des = des;
           Msg = msg;
           Type = type;
           Sender = sender;
        }

        #region IMobileAssignable Members

        /// <summary>
        /// Unlike the field constructor, this also copies AttachmentType. Attachments and
        /// SenderHeadImage are not copied, and non-message sources are ignored.
        /// </summary>
        public void Assign(object source)
        {
            IWeChatMsgItem item = source as IWeChatMsgItem;
            if (item != null)
            {
                ChatId = item.ChatId;
                TableId = item.TableId;
                LocalId = item.LocalId;
                ServerId = item.ServerId;
                Time = item.MsgTime;
                Status = item.Status;
                Des = item.Des;
                Msg = item.Msg;
                Type = item.Type;
                AttachmentType = item.AttachmentType;
                Sender = item.Sender;
            }
        }
        #endregion

        /// <summary>
        /// As with threads, a per-item save is not done here, and the DummyAsyncTask is built with
        /// false.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }

        public WeChatThread Thread
        {
            get { return this.thread; }
        }

        #region IWeChatMsgItem Members

        public string ChatId
        {
            get { return Record.Chatid; }
            set { Record.Chatid = value; }
        }

        public int TableId
        {
            get { return Record.Tableid; }
            set { Record.Tableid = value; }
        }

        public int LocalId
        {
            get { return Record.Localid; }
            set { Record.Localid = value; }
        }

        public long ServerId
        {
            get { return Record.Serverid; }
            set { Record.Serverid = value; }
        }

        /// <summary>
        /// Stored in the record's Modifytime, and also exposed as MsgTime.
        /// </summary>
        public DateTime Time
        {
            get { return Record.Modifytime; }
            set { Record.Modifytime = value; }
        }

        public string Msg
        {
            get { return Record.MsgText; }
            set { Record.MsgText = value; }
        }

        public int Status
        {
            get { return Record.Status; }
            set { Record.Status = value; }
        }

        public int Type
        {
            get { return Record.Type; }
            set { Record.Type = value; }
        }

        public int Des
        {
            get { return Record.Des; }
            set { Record.Des = value; }
        }

        /// <summary>
        /// Stored in the record's MsgType. WeChatAttachment reads it to decide IsFile and passes it
        /// to the attachment record.
        /// </summary>
        public WeChatAttachmentType AttachmentType
        {
            get { return Record.MsgType;}
            set { Record.MsgType = value; }
        }

        public string Sender
        {
            get { return Record.Sender; }
            set { Record.Sender = value; }
        }

        public string SenderName
        {
            // Read-only. This class never assigns a sender name, so the value can only come from
            // the record as it was loaded.
            get { return Record.SenderName;}
        }

        public string[] SenderHeadImage
        {
            get { return Record.SendheadImages; }
            set { Record.SendheadImages = value; }
        }
        #endregion

        #region IWeChatMsgItem Members

        IWeChatAttachmentList IWeChatMsgItem.WeChatAttachments
        {
            get { return this.attachments; }
        }

        public WeChatAttachmentList WeChatAttachments
        {
            get { return this.attachments; }
        }


        #endregion

        #region IDataItem Members

        public bool IsDeleted
        {
            get { return false; }
        }

        #endregion
        #region ISmsItem Members

        /// <summary>
        /// Throws. The attachments of a WeChat message are reached through WeChatAttachments
        /// instead.
        /// </summary>
        public IAttachmentList Attachments
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public DateTime MsgTime
        {
            get
            {
                return this.Time;
            }
            set
            {
                this.Time = value;
            }
        }

        public string Body
        {
            get
            {
                return this.Msg;
            }
            set
            {
                this.Msg = value;
            }
        }

        /// <summary>
        /// Alias for Sender, so setting Number changes the record's Sender.
        /// </summary>
        public string Number
        {
            get
            {
                return this.Sender;
            }
            set
            {
                this.Sender = value;
            }
        }

        public int ThreadId
        {
            get { throw new NotSupportedException(); }
        }

        public string Subject
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public SmsType SmsType
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public SmsSendState SendState
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public string ContactId
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public bool Locked
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public bool Read
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region IRWIntIdKeyDataItem Members

        /// <summary>
        /// Shares storage with LocalId, so setting Id changes LocalId and the other way round.
        /// </summary>
        public int Id
        {
            get { return Record.Localid; }
            set { Record.Localid = value; }
        }

        #endregion
    }

    #endregion

    #region WeChatAttachment

    /// <summary>
    /// File-backed attachment of one message. It keeps the local file and thumbnail paths and a
    /// device-side path of the form WeChatAttachments/&lt;guid&gt;/&lt;FileName&gt;.
    /// </summary>
    internal class WeChatAttachment :
        FileMedia<WeChatAttachmentRecord>, IWeChatAttachment, IMobileAssignable
    {
        /// <summary>
        /// Root folder of the device-side path built in the path constructor.
        /// </summary>
        private const string basicPath = "WeChatAttachments";
        private WeChatMsgItem msgItem;
        private string AccDir = null;

        public WeChatAttachment(WeChatMsgItem msgItem)
        {
            this.msgItem = msgItem;
        }

        /// <summary>
        /// Builds an attachment from local file paths and fills the record from the account folder,
        /// chat id, message LocalId and message AttachmentType. The message should already carry
        /// these values when this runs.
        /// </summary>
        public WeChatAttachment(WeChatMsgItem msgItem, string filePath, string thumbpath)
            : this(msgItem)
        {
            // Computes the account folder once and stores it on the manager, so later attachments
            // of the same account reuse it. If there is no account id, the folder stays empty.
            if (String.IsNullOrEmpty(msgItem.Thread.Owner.AccountDir) && !String.IsNullOrEmpty(msgItem.Thread.Owner.Account.Id))
            {
                msgItem.Thread.Owner.AccountDir = HashHelper.ComputeMD5(msgItem.Thread.Owner.Account.Id, Encoding.UTF8, false);
            }
            AccDir = msgItem.Thread.Owner.AccountDir;
            Record.From(AccDir , msgItem.ChatId, msgItem.LocalId, msgItem.AttachmentType, filePath, thumbpath);
            // A fresh GUID in "N" format, which has 32 hex digits and no hyphens, makes a unique
            // folder so equal file names do not clash. For example, "a.jpg" becomes
            // WeChatAttachments/<32 hex>/a.jpg. With no file name, Path is left unset.
            if (!string.IsNullOrEmpty(Record.FileName))
                Record.Path = UnixPath.Combine(basicPath, Guid.NewGuid().ToString("N"), Record.FileName);
        }

        /// <summary>
        /// Wraps an existing record, such as one read back from the plist, without recomputing any
        /// paths.
        /// </summary>
        public WeChatAttachment(WeChatMsgItem msgItem, WeChatAttachmentRecord newRecord)
            : base(newRecord)
        {
            this.msgItem = msgItem;
        }

        /// <summary>
        /// After the base copy, the source's Path and Thumbpath become this attachment's local file
        /// and local thumbnail.
        /// </summary>
        public override void Assign(object src)
        {
            base.Assign(src);
            IWeChatAttachment attachment = src as IWeChatAttachment;
            if (attachment != null)
            {
                Record.LocalPath = attachment.Path;
                Record.LocalThumb = attachment.Thumbpath;
            }
        }

        /// <summary>
        /// Returns null unless the local thumbnail or the local file exists. The thumbnail is tried
        /// first, and the full file is used as a fallback only for images.
        /// </summary>
        public Image GetThumbnailImage(Size resolution)
        {
            Image thumbImage = null;
            if (File.Exists(Record.LocalThumb) || File.Exists(Record.LocalPath))
            {
                thumbImage = new FileMediaHelper(Record.LocalThumb).GetThumbnailImage(resolution);
                if (thumbImage == null && (MediaType == MediaType.Image))
                {
                    thumbImage = new FileMediaHelper(Record.LocalPath).GetThumbnailImage(resolution);
                }
            }
            return thumbImage;
        }

        /// <summary>
        /// Resolves through message, thread and manager to the device, so an attachment must stay
        /// attached to a message in a thread of a manager.
        /// </summary>
        public override FileManager FileManager
        {
            get { return msgItem.Thread.Owner.Device.FileManager; }
        }

        public WeChatMsgItem MsgItem
        {
            get
            {
                return this.msgItem;
            }
        }

        #region IWeChatAttachment Members

        public string Thumbpath
        {
            get { return Record.LocalThumb; }
            set { Record.LocalThumb = value; }
        }

        public bool IsDeleted
        {
            get { return false; }
        }

        /// <summary>
        /// Returns 0 for an empty path, for a missing file or when any exception occurs while
        /// reading the file information.
        /// </summary>
        public long LocalFileSize
        {
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(this.LocalPath))
                    {
                        FileInfo fi = new FileInfo(this.LocalPath);
                        if (fi.Exists)
                        {
                            return fi.Length;
                        }
                    }
                    return 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public string LocalPath
        {
            get { return Record.LocalPath; }
            set { Record.LocalPath = value; }
        }

        public string PreviewPath
        {
            get 
            { 
                // Device-side thumbnail path read from the record's DevthumbPath. It is not the
                // local thumbnail.
                return Record.DevthumbPath; 
            }
        }

        public string LocalPreviewPath
        {
            get { return Record.LocalThumb; }
        }

        /// <summary>
        /// Always returns an empty string, and setting a value throws NotSupportedException.
        /// </summary>
        public String UID
        {
            get { return string.Empty; }
            set
            {
                throw new NotSupportedException();
            }
        }

        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        /// <summary>
        /// Explicit interface form that returns the same record Id, boxed as an object.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return Record.Id; }
        }

        public string Extension
        {
            get
            {
                return Record.Extension;
            }
            set
            {
                Record.Extension = value;
            }
        }

        public string FileName
        {
            get
            {
                return Record.FileName;
            }
            set
            {
                Record.FileName = value;
            }
        }
        #endregion

        /// <summary>
        /// Taken from the parent message's AttachmentType. It is false only for the Contact type.
        /// </summary>
        public bool IsFile
        {
            get
            {
                return this.msgItem.AttachmentType != WeChatAttachmentType.Contact;
            }
        }
    }

    /// <summary>
    /// Per-message attachment list. New attachments are bound to the message given here.
    /// </summary>
    internal class WeChatAttachmentList :
        DataItemList<WeChatAttachment, IWeChatAttachment>, IWeChatAttachmentList
    {
        private WeChatMsgItem smsItem;

        public WeChatAttachmentList(WeChatMsgItem smsItem)
        {
            this.smsItem = smsItem;
        }

        /// <summary>
        /// The constructor reads the attachment type from the owning message, builds the paths and
        /// then adds the result.
        /// </summary>
        public IWeChatAttachment Add(string filePath, string thumbpath, WeChatAttachmentType msgType)
        {
            WeChatAttachment attachment = new WeChatAttachment(smsItem, filePath, thumbpath);
            Add(attachment);
            return attachment;
        }

        /// <summary>
        /// Compares only the file-name part of each Thumbpath, case-insensitively, with thumbname
        /// cast to string. A non-string argument makes the cast throw, and null is returned when
        /// nothing matches.
        /// </summary>
        public IWeChatAttachment Find(object thumbname)
        {
            foreach (IWeChatAttachment item in this)
            {
                if (System.IO.UnixPath.GetFileName(item.Thumbpath).Equals((string)thumbname ,StringComparison.InvariantCultureIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        public WeChatMsgItem SmsItem
        {
            get { return this.smsItem; }
        }
    }
    #endregion
}
