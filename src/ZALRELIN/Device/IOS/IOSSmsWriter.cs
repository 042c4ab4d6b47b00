using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// What writing the device's messages needs beyond the threads themselves: the accounts the
    /// device's chats use (taken from the threads read), the device's own number and region, and
    /// whether it can send SMS at all.
    /// </summary>
    internal sealed class IOSSmsWriteContext
    {
        private readonly Dictionary<bool, string> accountIds = new Dictionary<bool, string>();
        private readonly Dictionary<bool, string> accountLogins = new Dictionary<bool, string>();
        private readonly string ownNumber;
        private readonly string region;
        private readonly bool telephonyCapability;

        public IOSSmsWriteContext(IEnumerable<IOSThreadRecord> threads, string ownNumber, string locale, bool telephonyCapability)
        {
            foreach (IOSThreadRecord record in threads)
            {
                if (!string.IsNullOrEmpty(record.accountId) && !this.accountIds.ContainsKey(record.ismadrid))
                {
                    this.accountIds[record.ismadrid] = record.accountId;
                }
                if (!string.IsNullOrEmpty(record.accountLogin) && !this.accountLogins.ContainsKey(record.ismadrid))
                {
                    this.accountLogins[record.ismadrid] = record.accountLogin;
                }
                if (this.region == null && record.numberInfos != null)
                {
                    foreach (IMsgNumber number in record.numberInfos)
                    {
                        if (!string.IsNullOrEmpty(number.Country))
                        {
                            this.region = number.Country;
                            break;
                        }
                    }
                }
            }
            if (this.region == null && !string.IsNullOrEmpty(locale))
            {
                // "en_US" is the locale of the region "us".
                int separator = locale.LastIndexOf('_');
                if (separator >= 0 && separator + 1 < locale.Length)
                {
                    this.region = locale.Substring(separator + 1).ToLowerInvariant();
                }
            }
            this.ownNumber = string.IsNullOrEmpty(ownNumber) ? null : PhoneNumberUtils.stripSeparators(ownNumber);
            this.telephonyCapability = telephonyCapability;
        }

        public string Region
        {
            get { return this.region; }
        }

        public bool TelephonyCapability
        {
            get { return this.telephonyCapability; }
        }

        /// <summary>
        /// The account (GUID) the device's chats of the service use; a new one when it has none
        /// yet, kept for the rest of the write.
        /// </summary>
        public string AccountId(bool isMadrid)
        {
            string id;
            if (!this.accountIds.TryGetValue(isMadrid, out id))
            {
                id = Guid.NewGuid().ToString().ToUpperInvariant();
                this.accountIds[isMadrid] = id;
            }
            return id;
        }

        /// <summary>
        /// The login the device's chats of the service use: the one the device has, else its own
        /// number ("P:+49...").
        /// </summary>
        public string AccountLogin(bool isMadrid)
        {
            string login;
            if (!this.accountLogins.TryGetValue(isMadrid, out login))
            {
                login = string.IsNullOrEmpty(this.ownNumber) ? "E:" : "P:" + this.ownNumber;
                this.accountLogins[isMadrid] = login;
            }
            return login;
        }
    }

    /// <summary>
    /// A thread of the manager as the message database's writer (SMSDB6, SMSDB5) takes it: the
    /// thread's record, state and id, its messages as IOSSmsWriteItem, and the accounts and
    /// region from the write context.
    /// </summary>
    internal sealed class IOSSmsWriteThread : IBaseIOSSmsThread
    {
        private readonly IOSSmsManager.Thread thread;
        private readonly IOSSmsWriteContext context;
        private readonly WriteItemList items;
        private string twoLetterRegionName;

        public IOSSmsWriteThread(IOSSmsManager.Thread thread, IOSSmsWriteContext context)
        {
            this.thread = thread;
            this.context = context;
            this.items = new WriteItemList(this);
            foreach (ISmsItem item in thread.SmsItems)
            {
                this.items.Add(new IOSSmsWriteItem((IOSSmsManager.SmsItem)item, this));
            }
        }

        internal IOSSmsManager.Thread Thread
        {
            get { return this.thread; }
        }

        /// <summary>
        /// Takes another thread's content into the manager's thread.
        /// </summary>
        public void Assign(object source)
        {
            this.thread.Assign(source);
        }

        private IOSThreadRecord ThreadRecord
        {
            get { return this.thread.Record; }
        }

        #region record and state

        public DataItemState ItemState
        {
            get { return this.thread.ItemState; }
        }

        public object Record
        {
            get { return this.thread.Record; }
        }

        public object OriginalRecord
        {
            get { return this.thread.OriginalRecord; }
        }

        public void AcceptChanges()
        {
            this.thread.AcceptChanges();
        }

        public void RejectChanges()
        {
            this.thread.RejectChanges();
        }

        /// <summary>
        /// The chat's row; a new thread gets the row it was written to.
        /// </summary>
        public int Id
        {
            get { return this.ThreadRecord.id; }
            set
            {
                this.ThreadRecord.id = value;
                if (!this.ThreadRecord.Ids.Contains(value))
                {
                    this.ThreadRecord.Ids.Add(value);
                }
            }
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return this.thread.Save(completed, userState);
        }

        #endregion

        #region thread

        public bool AllRead
        {
            get { return this.thread.AllRead; }
            set
            {
                foreach (ISmsItem item in this.thread.SmsItems)
                {
                    if (item.SendState == SmsSendState.Received)
                    {
                        item.Read = value;
                    }
                }
            }
        }

        public string DisplayName
        {
            get { return this.thread.DisplayName; }
            set { this.ThreadRecord.displayname = value; }
        }

        public ISmsItemList Items
        {
            get { return this.items; }
        }

        public int MessageCount
        {
            get { return this.thread.MessageCount; }
            set { this.ThreadRecord.msgcount = value; }
        }

        public string[] Numbers
        {
            get { return this.thread.Numbers; }
        }

        public string Snippet
        {
            get { return this.thread.Snippet; }
            set { this.ThreadRecord.snippet = value; }
        }

        public DateTime Time
        {
            get { return this.thread.Time; }
            set { this.ThreadRecord.time = value; }
        }

        public int UnReadCount
        {
            get { return this.thread.UnReadCount; }
            set { this.ThreadRecord.unreadcount = value; }
        }

        public bool IsAllThread
        {
            get { return false; }
        }

        public IMsgNumberList NumberInfos
        {
            get { return this.ThreadRecord.numberInfos; }
        }

        /// <summary>
        /// The chat's group id (its GUID).
        /// </summary>
        public string UID
        {
            get { return this.ThreadRecord.group_id; }
            set { this.ThreadRecord.group_id = value; }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return this.thread.Load(completed, userState);
        }

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            return this.thread.SendSms(toNumber, content, smsType, completed, out task);
        }

        /// <summary>
        /// Adds the numbers of the thread's messages that the thread does not list yet.
        /// </summary>
        public void AddAllSmsNumbers()
        {
            List<string> numbers = new List<string>(this.thread.Numbers);
            foreach (ISmsItem item in this.thread.SmsItems)
            {
                if (string.IsNullOrEmpty(item.Number))
                {
                    continue;
                }
                bool known = false;
                foreach (string number in numbers)
                {
                    if (SameNumber(number, item.Number))
                    {
                        known = true;
                        break;
                    }
                }
                if (!known)
                {
                    numbers.Add(item.Number);
                    this.ThreadRecord.numberInfos.Add(new string[] { item.Number });
                }
            }
            this.ThreadRecord.numbers = numbers.ToArray();
        }

        private static bool SameNumber(string a, string b)
        {
            string da = PhoneNumberUtils.stripSeparators(a);
            string db = PhoneNumberUtils.stripSeparators(b);
            return string.Equals(da, db, StringComparison.OrdinalIgnoreCase)
                || (da.Length >= 7 && db.Length >= 7 && (da.EndsWith(db.Substring(db.Length - 7), StringComparison.Ordinal) && db.EndsWith(da.Substring(da.Length - 7), StringComparison.Ordinal)));
        }

        public string CheckAddAccount(string accountId, bool isMadrid)
        {
            return string.IsNullOrEmpty(accountId) ? this.context.AccountId(isMadrid) : accountId;
        }

        public string CheckAddAccountLogin(string accountLogin, bool isMadrid)
        {
            return string.IsNullOrEmpty(accountLogin) ? this.context.AccountLogin(isMadrid) : accountLogin;
        }

        /// <summary>
        /// The region the thread's numbers are read in: its first number's, else the device's.
        /// </summary>
        public string TwoLetterRegionName
        {
            get
            {
                if (this.twoLetterRegionName == null)
                {
                    foreach (IMsgNumber number in this.ThreadRecord.numberInfos)
                    {
                        if (!string.IsNullOrEmpty(number.Country))
                        {
                            this.twoLetterRegionName = number.Country;
                            break;
                        }
                    }
                    if (this.twoLetterRegionName == null)
                    {
                        this.twoLetterRegionName = this.context.Region;
                    }
                }
                return this.twoLetterRegionName;
            }
            set { this.twoLetterRegionName = value; }
        }

        public bool TelephonyCapability
        {
            get { return this.context.TelephonyCapability; }
        }

        /// <summary>
        /// The chat identifier of a one-number chat (read as its room name); none for a group
        /// chat or a thread not written yet.
        /// </summary>
        public string ChatIdentifier
        {
            get { return this.thread.Numbers.Length == 1 ? this.ThreadRecord.roomName : null; }
        }

        public SmsType SmsType
        {
            get { return this.ThreadRecord.ismadrid ? SmsType.AppleSMS : SmsType.Sms; }
        }

        public string RoomName
        {
            get { return this.ThreadRecord.roomName; }
        }

        public bool IsMadrid
        {
            get { return this.ThreadRecord.ismadrid; }
            set { this.ThreadRecord.ismadrid = value; }
        }

        #endregion

        /// <summary>
        /// The thread's messages as the writer takes them; a message added here is added to the
        /// manager's thread.
        /// </summary>
        private sealed class WriteItemList : List<ISmsItem>, ISmsItemList
        {
            private readonly IOSSmsWriteThread owner;

            public WriteItemList(IOSSmsWriteThread owner)
            {
                this.owner = owner;
            }

            public ISmsItem Add(SmsType smsType, string number, string body)
            {
                IOSSmsManager.SmsItem added = (IOSSmsManager.SmsItem)this.owner.thread.SmsItems.Add(smsType, number, body);
                IOSSmsWriteItem item = new IOSSmsWriteItem(added, this.owner);
                this.Add(item);
                return item;
            }

            /// <summary>
            /// The messages are read and their state kept by the manager's thread.
            /// </summary>
            public SyncState SyncState
            {
                get { return this.owner.thread.SmsItems.SyncState; }
            }

            public int SyncVersion
            {
                get { return this.owner.thread.SmsItems.SyncVersion; }
            }

            public MobileSyncSupports SyncSupports
            {
                get { return this.owner.thread.SmsItems.SyncSupports; }
            }

            public IAsyncTask Load(SyncCompletedHandler completed, object userState)
            {
                return this.owner.thread.SmsItems.Load(completed, userState);
            }

            public ISmsItem Find(int id)
            {
                foreach (ISmsItem item in this)
                {
                    if (item.Id == id)
                    {
                        return item;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// A message of the manager as the message database's writer takes it, with its attachments
    /// as the message's text holds them: a text part (the body, when it names no file) then its
    /// files.
    /// </summary>
    internal sealed class IOSSmsWriteItem : IBaseIOSSmsItem
    {
        private const string VarMobile = "/var/mobile/";
        private readonly IOSSmsManager.SmsItem item;
        private readonly IOSSmsWriteThread thread;
        private readonly WriteAttachmentList attachments = new WriteAttachmentList();

        public IOSSmsWriteItem(IOSSmsManager.SmsItem item, IOSSmsWriteThread thread)
        {
            this.item = item;
            this.thread = thread;
            if (item.AttachmentItems.Count > 0 && !string.IsNullOrEmpty(item.Body) && item.Body.IndexOf((char)65532) < 0)
            {
                this.attachments.Add(item.Body, null, "text/plain", MediaType.None);
            }
            foreach (IAttachment attachment in item.AttachmentItems)
            {
                this.attachments.Add(attachment);
            }
        }

        /// <summary>
        /// The parts of a message being written.
        /// </summary>
        private sealed class WriteAttachmentList : List<IAttachment>, IAttachmentList
        {
            /// <summary>
            /// A text part.
            /// </summary>
            public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
            {
                IOSSmsManager.Attachment part = new IOSSmsManager.Attachment();
                part.Title = title;
                part.Record.mimeType = mimeType;
                part.Record.mediaType = mediaType;
                this.Add(part);
                return part;
            }

            public IAttachment Find(object id)
            {
                return this.Find(part => object.Equals(((IObjectIdKeyDataItem)part).Id, id));
            }
        }

        /// <summary>
        /// Takes another message's content into the manager's message.
        /// </summary>
        public void Assign(object source)
        {
            this.item.Assign(source);
        }

        private IOSSmsRecord SmsRecord
        {
            get { return this.item.Record; }
        }

        public DataItemState ItemState
        {
            get { return this.item.ItemState; }
        }

        public object Record
        {
            get { return this.item.Record; }
        }

        public object OriginalRecord
        {
            get { return this.item.OriginalRecord; }
        }

        public void AcceptChanges()
        {
            this.item.AcceptChanges();
        }

        public void RejectChanges()
        {
            this.item.RejectChanges();
        }

        public int Id
        {
            get { return this.SmsRecord.id; }
            set { this.SmsRecord.id = value; }
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return this.thread.Thread.Save(completed, userState);
        }

        public IAttachmentList Attachments
        {
            get { return this.attachments; }
        }

        public string Body
        {
            get { return this.item.Body; }
            set { this.item.Body = value; }
        }

        public string ContactId
        {
            get { return this.item.ContactId; }
            set { this.item.ContactId = value; }
        }

        public bool Locked
        {
            get { return this.item.Locked; }
            set { this.item.Locked = value; }
        }

        public string Number
        {
            get { return this.item.Number; }
            set { this.item.Number = value; }
        }

        public bool Read
        {
            get { return this.item.Read; }
            set { this.item.Read = value; }
        }

        public SmsSendState SendState
        {
            get { return this.item.SendState; }
            set { this.item.SendState = value; }
        }

        public SmsType SmsType
        {
            get { return this.item.SmsType; }
            set { this.item.SmsType = value; }
        }

        public string Subject
        {
            get { return this.item.Subject; }
            set { this.item.Subject = value; }
        }

        public int ThreadId
        {
            get { return this.SmsRecord.chat_id; }
            set { this.SmsRecord.chat_id = value; }
        }

        public DateTime Time
        {
            get { return this.item.Time; }
            set { this.item.Time = value; }
        }

        public string UID
        {
            get { return this.item.UID; }
            set { this.item.UID = value; }
        }

        public string MimeType
        {
            get { return this.item.MimeType; }
            set { this.item.MimeType = value; }
        }

        public byte[] Payload
        {
            get { return this.item.Payload; }
            set { this.item.Payload = value; }
        }

        public IBaseIOSSmsThread Thread
        {
            get { return this.thread; }
        }

        public byte[] AttachmentInfo
        {
            get { return this.SmsRecord.attachmentInfo; }
        }

        /// <summary>
        /// Where the backup keeps an attachment the message names by its device path: in the
        /// media domain, under its hashed name (useHashFileName) or its path below the mobile
        /// folder. The device keeps no preview of its own beside the file.
        /// </summary>
        public bool DevicePathToLocalPath(string localRootPath, string path, bool useHashFileName, bool isReceive, out string localPath, out string previewPath, out string extension, out bool needFlipPreview)
        {
            localPath = null;
            previewPath = null;
            needFlipPreview = false;
            extension = UnixPath.GetExtensionWithoutDot(path);
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(localRootPath))
            {
                return false;
            }
            string relative = path.StartsWith(VarMobile, StringComparison.Ordinal) ? path.Substring(VarMobile.Length) : path.TrimStart('~', '/');
            if (useHashFileName)
            {
                string key = MbdbFileParser.ComputeKey("MediaDomain", relative);
                localPath = Path.Combine(Path.Combine(localRootPath, key.Substring(0, 2)), key);
            }
            else
            {
                localPath = Path.Combine(localRootPath, relative.Replace('/', Path.DirectorySeparatorChar));
            }
            return true;
        }
    }
}
