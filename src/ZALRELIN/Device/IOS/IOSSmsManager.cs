using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.SMS;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's messages (SMS and iMessage), read from sms.db through SMSDB5 (iOS 5) or
    /// SMSDB6 (iOS 6 and later), grouped in the device's conversations. Added and removed
    /// threads and messages are written into the backed-up sms.db through the same classes
    /// (UpdateThread, UpdateMsg) and restored to the device on Save, a new message's attachment
    /// files with it (UpdateAttachment). A computer cannot send a message through the device.
    /// </summary>
    internal class IOSSmsManager : IOSWritableContentManager, ISmsManager
    {
        private readonly SmsItemList allSms;
        private readonly ThreadList threads;

        public IOSSmsManager(IOSDevice device)
            : base(device)
        {
            this.threads = new ThreadList(this);
            this.allSms = new SmsItemList(this, null);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.Messages; }
        }

        public ISmsItemList AllSms
        {
            get { return this.allSms; }
        }

        public SmsCapacitabilities Capacitabilities
        {
            get { return SmsCapacitabilities.Read | SmsCapacitabilities.Thread; }
        }

        public int SMSCount
        {
            get { return this.allSms.Count; }
        }

        public ISmsThreadList Threads
        {
            get { return this.threads; }
        }

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            task = new DummyAsyncTask(false, "An iOS device does not send messages for the computer.", completed, null);
            return null;
        }

        private const string HomeDomain = "HomeDomain";
        private const string MediaDomain = "MediaDomain";
        private const string SmsDBPath = "Library/SMS/sms.db";

        private ISMSDB OpenDB(string dbPath)
        {
            return this.IOSVersion.Major >= 6
                ? (ISMSDB)new SMSDB6(dbPath, this.IOSVersion, false)
                : new SMSDB5(dbPath, this.IOSVersion, false);
        }

        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            // Removed threads go first: a thread written anew for the same numbers then gets a
            // chat of its own instead of the one being removed.
            List<Thread> changed = new List<Thread>();
            foreach (Thread thread in this.threads.GetChanges())
            {
                if (thread.ItemState == DataItemState.Deleted)
                {
                    changed.Insert(0, thread);
                }
                else
                {
                    changed.Add(thread);
                }
            }
            foreach (Thread thread in this.threads)
            {
                if (thread.ItemState == DataItemState.NotChanged && thread.SmsItems.HasChanges)
                {
                    changed.Add(thread);
                }
            }
            if (changed.Count == 0)
            {
                return true;
            }
            string dbPath = this.GetDBFile(HomeDomain, SmsDBPath);
            if (dbPath == null)
            {
                task.ErrorText = "The device has no message database.";
                return false;
            }
            List<IOSThreadRecord> known = new List<IOSThreadRecord>();
            foreach (Thread thread in this.threads)
            {
                known.Add(thread.Record);
            }
            IOSDeviceInfo info = (IOSDeviceInfo)this.device.DeviceInfo;
            IOSSmsWriteContext context = new IOSSmsWriteContext(known, info.PhoneNumber, info.Locale, this.device.BaseDevice.Info.TelephonyCapability);
            using (ISMSDB db = this.OpenDB(dbPath))
            {
                if (!db.Exists)
                {
                    return false;
                }
                db.BeginUpdate();
                foreach (Thread thread in changed)
                {
                    if (task.IsCancelled)
                    {
                        return false;
                    }
                    IOSSmsWriteThread writeThread = new IOSSmsWriteThread(thread, context);
                    db.UpdateThread(writeThread);
                    if (thread.ItemState == DataItemState.Deleted)
                    {
                        continue;
                    }
                    foreach (SmsItem item in thread.SmsItems.GetChanges())
                    {
                        bool isNew = item.ItemState == DataItemState.New;
                        if (isNew)
                        {
                            PlaceAttachments(item);
                        }
                        IOSSmsWriteItem writeItem = new IOSSmsWriteItem(item, writeThread);
                        db.UpdateMsg(writeItem);
                        if (isNew)
                        {
                            this.WriteAttachments(db, item, writeItem, files);
                        }
                    }
                }
                db.EndUpdate();
            }
            files.Add(new KeyValuePair<string, string>(HomeDomain, SmsDBPath));
            return true;
        }

        /// <summary>
        /// Gives a new message's attachment files their GUIDs and their places on the device
        /// (~/Library/SMS/Attachments/xx/yy/GUID/name).
        /// </summary>
        private static void PlaceAttachments(SmsItem item)
        {
            foreach (Attachment attachment in item.AttachmentItems)
            {
                if (attachment.ItemState != DataItemState.New || !System.IO.File.Exists(attachment.LocalPath))
                {
                    continue;
                }
                string guid = System.Guid.NewGuid().ToString().ToUpperInvariant();
                string hex = guid.Replace("-", string.Empty).ToLowerInvariant();
                string name = string.IsNullOrEmpty(attachment.FileName) ? guid : attachment.FileName;
                attachment.UID = guid;
                attachment.Path = UnixPath.Combine(IOSSMSDBGeneral.VarMobilePath, "Library/SMS/Attachments/" + hex.Substring(0, 2) + "/" + hex.Substring(2, 2) + "/" + guid + "/" + name);
            }
        }

        /// <summary>
        /// Writes a new message's attachment rows and puts their files into the backup folder,
        /// where the restore takes them from.
        /// </summary>
        private void WriteAttachments(ISMSDB db, SmsItem item, IOSSmsWriteItem writeItem, ICollection<KeyValuePair<string, string>> files)
        {
            foreach (Attachment attachment in item.AttachmentItems)
            {
                if (attachment.ItemState != DataItemState.New || string.IsNullOrEmpty(attachment.Path))
                {
                    continue;
                }
                attachment.WriteItem = writeItem;
                db.UpdateAttachment(attachment);
                string relative = attachment.Path.Substring(IOSSMSDBGeneral.VarMobilePath.Length).TrimStart('/');
                string local = this.GetNewFile(MediaDomain, relative);
                System.IO.File.Copy(attachment.LocalPath, local, true);
                System.IO.File.Delete(attachment.LocalPath);
                attachment.LocalPath = local;
                files.Add(new KeyValuePair<string, string>(MediaDomain, relative));
            }
        }

        protected override void OnClear()
        {
            this.threads.Clear();
        }

        protected override void OnAccepted()
        {
            List<SmsItem> items = new List<SmsItem>();
            foreach (Thread thread in this.threads)
            {
                thread.SmsItems.AcceptChanges();
                foreach (ISmsItem item in thread.SmsItems)
                {
                    items.Add((SmsItem)item);
                }
            }
            this.threads.AcceptChanges();
            this.allSms.Reload(items);
            this.statItem.Set(items.Count, 0);
        }

        protected override bool OnLoad(AsyncTask task)
        {
            string dbPath = this.GetDBFile(HomeDomain, SmsDBPath);
            if (dbPath == null)
            {
                this.allSms.Reload(new SmsItem[0]);
                this.threads.Reload(new Thread[0]);
                this.statItem.Set(0, 0);
                return true;
            }
            IList<IOSThreadRecord> threadRecords;
            IList<IOSSmsRecord> itemRecords;
            using (ISMSDB db = this.OpenDB(dbPath))
            {
                if (!db.Exists)
                {
                    return false;
                }
                threadRecords = db.GetThreads();
                itemRecords = db.GetItems();
            }

            Dictionary<int, Thread> threadById = new Dictionary<int, Thread>();
            List<Thread> threadItems = new List<Thread>();
            foreach (IOSThreadRecord record in threadRecords)
            {
                Thread thread = new Thread(this, record);
                threadItems.Add(thread);
                threadById[record.id] = thread;
                foreach (int id in record.Ids)
                {
                    threadById[id] = thread;
                }
            }
            List<SmsItem> items = new List<SmsItem>();
            Dictionary<Thread, List<SmsItem>> itemsByThread = new Dictionary<Thread, List<SmsItem>>();
            foreach (IOSSmsRecord record in itemRecords)
            {
                if (task.IsCancelled)
                {
                    return false;
                }
                SmsItem item = new SmsItem(record);
                items.Add(item);
                Thread thread;
                if (threadById.TryGetValue(record.chat_id, out thread))
                {
                    List<SmsItem> list;
                    if (!itemsByThread.TryGetValue(thread, out list))
                    {
                        list = new List<SmsItem>();
                        itemsByThread.Add(thread, list);
                    }
                    list.Add(item);
                }
            }
            foreach (Thread thread in threadItems)
            {
                List<SmsItem> list;
                thread.SmsItems.Reload(itemsByThread.TryGetValue(thread, out list) ? list : new List<SmsItem>());
            }
            // A message's files are its attachment rows, found in the backup's media domain.
            using (ISMSDB db = this.OpenDB(dbPath))
            {
                foreach (SmsItem item in items)
                {
                    List<Attachment> attachments = new List<Attachment>();
                    foreach (IOSAttachmentRecord record in db.GetAttachments(new IOSSmsWriteItem(item, null), this.device.BackupSource.Folder, true))
                    {
                        if (!string.IsNullOrEmpty(record.path))
                        {
                            attachments.Add(new Attachment(record, attachments.Count));
                        }
                    }
                    item.AttachmentItems.Reload(attachments);
                }
            }
            this.threads.Reload(threadItems);
            this.allSms.Reload(items);
            this.statItem.Set(items.Count, 0);
            return true;
        }

        internal class SmsItem : DataItem<IOSSmsRecord>, IIOSSmsItem
        {
            private readonly AttachmentList attachments = new AttachmentList();

            internal AttachmentList AttachmentItems
            {
                get { return this.attachments; }
            }

            public SmsItem()
            {
            }

            public SmsItem(IOSSmsRecord record)
                : base(record)
            {
            }

            public int Id { get { return this.Record.id; } }
            public IAttachmentList Attachments { get { return this.attachments; } }
            public string Body { get { return this.Record.text; } set { this.Record.text = value; } }
            public string ContactId
            {
                get { return this.Record.contactid.ToString(System.Globalization.CultureInfo.InvariantCulture); }
                set { int id; this.Record.contactid = int.TryParse(value, out id) ? id : 0; }
            }
            public bool Locked { get { return this.Record.locked; } set { this.Record.locked = value; } }
            public string Number { get { return this.Record.number; } set { this.Record.number = value; } }
            public bool Read { get { return this.Record.read; } set { this.Record.read = value; } }
            public SmsSendState SendState { get { return this.Record.sendstate; } set { this.Record.sendstate = value; } }
            public SmsType SmsType { get { return this.Record.smstype; } set { this.Record.smstype = value; } }
            public string Subject { get { return this.Record.subject; } set { this.Record.subject = value; } }
            public int ThreadId { get { return this.Record.chat_id; } }
            public DateTime Time { get { return this.Record.time; } set { this.Record.time = value; } }
            public string UID { get { return this.Record.guid; } set { this.Record.guid = value; } }
            public string MimeType { get { return this.Record.mimeType; } set { this.Record.mimeType = value; } }
            public byte[] Payload { get { return this.Record.payload; } set { this.Record.payload = value; } }

            public override string ToString()
            {
                return this.Body;
            }

            /// <summary>
            /// Saves the message with its list's other changes.
            /// </summary>
            public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
            {
                return IOSContentManager.SaveItemOf(this, completed, userState);
            }

            /// <summary>
            /// Takes the content of a message of any device (its text, number, kind, time and
            /// state, and an iPhone message's app data); the message keeps its own place: its row,
            /// thread, handle and GUID stay this device's.
            /// </summary>
            public override void Assign(object source)
            {
                ISmsItem item = source as ISmsItem;
                if (item == null || object.ReferenceEquals(item, this))
                {
                    return;
                }
                this.Body = item.Body;
                this.Number = item.Number;
                this.SmsType = item.SmsType;
                this.Subject = item.Subject;
                this.Time = item.Time;
                this.Read = item.Read;
                this.Locked = item.Locked;
                this.SendState = item.SendState;
                SmsItem iosItem = source as SmsItem;
                if (iosItem != null)
                {
                    this.MimeType = iosItem.MimeType;
                    this.Payload = iosItem.Payload;
                    this.Record.readTime = iosItem.Record.readTime;
                    this.Record.deliveredTime = iosItem.Record.deliveredTime;
                }
                this.OnItemChanged(DataItemAction.Modify);
            }
        }

        internal class SmsItemList : IOSItemList<SmsItem, ISmsItem>, ISmsItemList
        {
            private readonly Thread thread;

            public SmsItemList(IOSSmsManager owner, Thread thread)
                : base(owner)
            {
                this.thread = thread;
            }

            public ISmsItem Add(SmsType smsType, string number, string body)
            {
                SmsItem item = new SmsItem();
                item.SmsType = smsType;
                item.Number = number;
                item.Body = body;
                item.Time = DateTime.Now;
                item.SendState = SmsSendState.Sent;
                if (this.thread != null)
                {
                    item.Record.chat_id = this.thread.Id;
                }
                this.Add(item);
                return item;
            }

            ISmsItem ISmsItemList.Find(int id)
            {
                return this.Find(id);
            }
        }

        internal class Thread : DataItem<IOSThreadRecord>, ISmsThread
        {
            private readonly IOSSmsManager owner;
            private readonly SmsItemList items;

            public Thread(IOSSmsManager owner, IOSThreadRecord record)
                : base(record)
            {
                this.owner = owner;
                this.items = new SmsItemList(owner, this);
            }

            internal SmsItemList SmsItems
            {
                get { return this.items; }
            }

            public int Id { get { return this.Record.id; } }

            public bool AllRead
            {
                get { return this.UnReadCount == 0; }
            }

            public string DisplayName
            {
                get
                {
                    if (!string.IsNullOrEmpty(this.Record.displayname))
                    {
                        return this.Record.displayname;
                    }
                    return this.Record.numbers != null ? string.Join(", ", this.Record.numbers) : string.Empty;
                }
            }

            public ISmsItemList Items { get { return this.items; } }

            public int MessageCount
            {
                get { return this.items.Count > 0 ? this.items.Count : this.Record.msgcount; }
            }

            public string[] Numbers { get { return this.Record.numbers ?? new string[0]; } }

            public string Snippet { get { return this.Record.snippet; } }

            public DateTime Time { get { return this.Record.time; } }

            public int UnReadCount
            {
                get
                {
                    if (this.items.Count == 0)
                    {
                        return this.Record.unreadcount;
                    }
                    int unread = 0;
                    foreach (ISmsItem item in this.items)
                    {
                        if (!item.Read && item.SendState == SmsSendState.Received)
                        {
                            unread++;
                        }
                    }
                    return unread;
                }
            }

            /// <summary>
            /// The conversation's messages come with the manager's load.
            /// </summary>
            public IAsyncTask Load(SyncCompletedHandler completed, object userState)
            {
                return this.owner.Load(completed, userState);
            }

            public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
            {
                return this.owner.SendSms(toNumber, content, smsType, completed, out task);
            }

            /// <summary>
            /// Saves the thread with the manager's other changes.
            /// </summary>
            public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
            {
                return this.owner.SaveItem(this, completed, userState);
            }
        }

        internal class ThreadList : IOSItemList<Thread, ISmsThread>, ISmsThreadList
        {
            private readonly IOSSmsManager owner;

            public ThreadList(IOSSmsManager owner)
                : base(owner)
            {
                this.owner = owner;
            }

            public ISmsThread Add(int id)
            {
                return this.Add(id, new string[0], DateTime.Now);
            }

            /// <summary>
            /// A new conversation. The id given is the source device's; where this device's
            /// threads use it, the thread takes one above all of theirs (its chat row's id).
            /// </summary>
            public ISmsThread Add(int id, string[] numbers, DateTime lastTime)
            {
                IOSThreadRecord record = new IOSThreadRecord();
                foreach (Thread known in this.GetChanges())
                {
                    id = Math.Max(id, known.Id + 1);
                }
                foreach (Thread known in this)
                {
                    id = Math.Max(id, known.Id + 1);
                }
                record.id = id;
                record.numbers = numbers;
                record.time = lastTime;
                record.numberInfos.Add(numbers);
                Thread thread = new Thread(this.owner, record);
                this.Add(thread);
                return thread;
            }

            public ISmsThread Find(string[] numbers)
            {
                foreach (Thread thread in this)
                {
                    if (StringUtils.StringArrayEquals(thread.Numbers, numbers))
                    {
                        return thread;
                    }
                }
                return null;
            }

            ISmsThread ISmsThreadList.Find(int id)
            {
                return this.Find(id);
            }
        }

        /// <summary>
        /// A message's attachment: a file of the device (its path under ~/Library/SMS), read from
        /// its backed-up copy; a new one's file is taken by Put and written into the backup
        /// folder, under a new GUID, when its message is saved. An attachment without a path is
        /// text of the message (a part between its files).
        /// </summary>
        internal class Attachment : DataItem<IOSAttachmentRecord>, IBaseIOSAttachment, IFileMedia
        {
            private int index;

            public Attachment()
            {
            }

            public Attachment(IOSAttachmentRecord record, int index)
                : base(record)
            {
                this.index = index;
            }

            /// <summary>
            /// The message as the database's writer takes it (set when the message is written).
            /// </summary>
            internal IBaseIOSSmsItem WriteItem { get; set; }

            object IObjectIdKeyDataItem.Id { get { return this.Record.guid ?? this.Record.localPath; } }
            public int Id { get { return this.Record.id; } set { this.Record.id = value; } }
            public string Title { get { return this.Record.text; } set { this.Record.text = value; } }
            string ITitledObject.Title { get { return this.Record.text; } }
            public string MimeType { get { return this.Record.mimeType; } }
            public MediaType MediaType { get { return this.Record.mediaType; } }
            public string FileName { get { return this.Record.fileName; } }
            public DateTime AddedTime { get { return this.Record.createTime; } }
            public DateTime ModifiedTime { get { return this.Record.modifiedTime; } }
            public string UID { get { return this.Record.guid; } set { this.Record.guid = value; } }
            public string Guid { get { return this.Record.guid; } }
            public IBaseIOSSmsItem SmsItem { get { return this.WriteItem; } }
            public int Index { get { return this.index; } }
            public string Path { get { return this.Record.path; } set { this.Record.path = value; } }
            public bool IsFile { get { return !string.IsNullOrEmpty(this.Record.path) || !string.IsNullOrEmpty(this.Record.localPath); } }
            public StoreMedium StoreMedium { get { return StoreMedium.Memory; } }

            public string Extension
            {
                get { return string.IsNullOrEmpty(this.Record.extension) ? UnixPath.GetExtensionWithoutDot(this.Record.fileName) : this.Record.extension; }
            }

            /// <summary>
            /// The local copy of the file.
            /// </summary>
            internal string LocalPath
            {
                get { return this.Record.localPath; }
                set { this.Record.localPath = value; }
            }

            public long LocalFileSize
            {
                get { return System.IO.File.Exists(this.Record.localPath) ? new System.IO.FileInfo(this.Record.localPath).Length : 0; }
            }

            public long Size
            {
                get { return this.Record.fileSize > 0 ? this.Record.fileSize : this.LocalFileSize; }
            }

            public System.IO.Stream Open(FileStreamAccess access, System.IO.FileOptions options)
            {
                if (access != FileStreamAccess.Read)
                {
                    return System.IO.File.Create(this.NewLocalPath());
                }
                if (!System.IO.File.Exists(this.Record.localPath))
                {
                    throw new MobileFileNotFoundException(this.FileName);
                }
                return new System.IO.FileStream(this.Record.localPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read, 4096, options);
            }

            public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
            {
                if (!System.IO.File.Exists(this.Record.localPath))
                {
                    return new DummyAsyncTask(false, "The attachment is not in the backup.", completed, userState);
                }
                AsyncTask task = IFileProviderHelper.CopyToAsync(new FileProvider(this.Record.localPath), storage, completed, userState);
                task.Start();
                return task;
            }

            /// <summary>
            /// Takes the file of a new attachment; it goes to the device with its message.
            /// </summary>
            public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
            {
                AsyncTask task = IFileProviderHelper.CopyToAsync(source, new FileConsumer(this.NewLocalPath()), completed, userState);
                task.Start();
                return task;
            }

            private string NewLocalPath()
            {
                if (string.IsNullOrEmpty(this.Record.localPath) || (this.ItemState == DataItemState.New && string.IsNullOrEmpty(this.Record.path)))
                {
                    this.Record.localPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ZALRELIN-iOS-attachment-" + System.Guid.NewGuid().ToString("N"));
                }
                return this.Record.localPath;
            }
        }

        /// <summary>
        /// The attachments of a message.
        /// </summary>
        internal class AttachmentList : IOSItemList<Attachment, IAttachment>, IAttachmentList
        {
            public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
            {
                Attachment attachment = new Attachment();
                attachment.Record.text = title;
                attachment.Record.fileName = UnixPath.GetFileName((fileName ?? string.Empty).Replace('\\', '/'));
                attachment.Record.extension = UnixPath.GetExtensionWithoutDot(attachment.Record.fileName);
                attachment.Record.mimeType = mimeType;
                attachment.Record.mediaType = mediaType;
                attachment.Record.createTime = DateTime.Now;
                attachment.Record.modifiedTime = attachment.Record.createTime;
                this.Add(attachment);
                return attachment;
            }

            IAttachment IAttachmentList.Find(object id)
            {
                foreach (Attachment attachment in this)
                {
                    if (object.Equals(((IObjectIdKeyDataItem)attachment).Id, id))
                    {
                        return attachment;
                    }
                }
                return null;
            }
        }
    }
}
