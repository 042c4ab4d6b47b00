/*
 * One SMS conversation: a MsgThreadRecord plus the SmsItemList of its messages, which the thread
 * creates and owns. It can be built by wrapping a loaded record, from a number array and last
 * time, or from a single number with a snippet. In the single-number case, an empty name triggers
 * a contact lookup through the owner's device. AcceptChanges cascades from the thread to its
 * messages. Load, Save and SendSms are not backed by device work: the first two return false dummy
 * tasks, and SendSms returns null.
 */
using System;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.WinPhone
{
    using ZALRELIN.Device.WinPhone.Serialization;

    class SmsThread : DataItem<MsgThreadRecord>, ISmsThread
    {
        SMSManager owner;
        SmsItemList sms;
        private bool isAllThread;

        /// <summary>
        /// Load path: the record arrives complete, and an empty message list is attached.
        /// </summary>
        internal SmsThread(SMSManager owner, MsgThreadRecord msgThread)
        {
            this.owner = owner;
            Record = msgThread;
            sms = new SmsItemList(this);
        }
        /// <summary>
        /// Stores the last time as UTC. The id may later be overwritten by SmsThreadList.Add.
        /// </summary>
        internal SmsThread(SMSManager owner, int id, string[] numbers, DateTime lastTime)
        {
            this.owner = owner;
            sms = new SmsItemList(this);
            Record.Id = id;
            Record.Numbers = numbers;
            Record.Time = DateTimeUtility.LocalToUtc(lastTime);
        }
        internal SmsThread(SMSManager owner, int id, string number, int contactId, string name, string content, DateTime time)
            : this(owner, id, number, contactId, name, content, time, false)
        {

        }
        /// <summary>
        /// Whatever number is given becomes a one-element Numbers array, so an empty number gives {
        /// "" }. The contact lookup needs owner.Device.ContactManager and runs only when name is
        /// empty and number is not.
        /// </summary>
        internal SmsThread(SMSManager owner, int id, string number, int contactId, string name, string content, DateTime time, bool isAllThread)
        {
            this.owner = owner;
            this.isAllThread = isAllThread;
            sms = new SmsItemList(this);
            Record.Id = id;
            Record.Snippet = content;
            Record.Time = DateTimeUtility.LocalToUtc(time);
            if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(number))
            {
                IContact contact = owner.Device.ContactManager.Contacts.FindByNumber(number);
                if (contact != null)
                {
                    contactId = contact.Id;
                    string s = contact.FullName;
                }
            }
            Record.Numbers = new string[] { number };
        }

        /// <summary>
        /// Accepts the thread's own state, then every message's state, so a thread marked as saved
        /// or loaded leaves no message pending.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            ((DataItemList<SmsItem, ISmsItem>)Items).AcceptChanges();
        }

        #region From ISmsThread
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType,
            SyncCompletedHandler completed, out IAsyncTask task)
        {
            task = null;
            return null;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }
        #endregion
        internal SMSManager Owner
        {
            get
            {
                return this.owner;
            }
        }
        /// <summary>
        /// The internal setter lets SmsThreadList replace the id passed to the constructor with its
        /// own counter value.
        /// </summary>
        public int Id
        {
            get
            {
                return Record.Id;
            }
            internal set
            {
                Record.Id = value;
            }
        }

        public int MessageCount
        {
            get
            {
                return Record.MessageCount;
            }
            set
            {
                Record.MessageCount = value;
            }
        }

        public int UnReadCount
        {
            get
            {
                return Record.UnReadCount;
            }
            set
            {
                Record.UnReadCount = value;
            }
        }

        public string Snippet
        {
            get
            {
                return Record.Snippet;
            }
            set
            {
                Record.Snippet = value;
            }
        }

        /// <summary>
        /// Stored as UTC in the record and returned in local time.
        /// </summary>
        public DateTime Time
        {
            get
            {
                return DateTimeUtility.UtcToLocal(Record.Time);
            }
            set
            {
                Record.Time = DateTimeUtility.LocalToUtc(value);
            }
        }

        public bool AllRead
        {
            get
            {
                return Record.AllRead;
            }
            set
            {
                Record.AllRead = value;
            }
        }

        /// <summary>
        /// Returns the record's array reference, so changes to its elements change the thread's
        /// numbers.
        /// </summary>
        public string[] Numbers
        {
            get
            {
                return Record.Numbers;
            }
        }

        public string DisplayName
        {
            get
            {
                return Record.DisplayName;
            }
        }

        public SmsItemList Items
        {
            get { return sms; }
        }
        ISmsItemList ISmsThread.Items
        {
            get { return sms; }
        }

        /// <summary>
        /// True only when the eight-argument constructor is called with true. Every other
        /// constructor leaves it false.
        /// </summary>
        public bool IsAllThread
        {
            get { return isAllThread; }
        }


        /// <summary>
        /// No contact names are provided, so this returns null.
        /// </summary>
        public SmsContactName[] Names
        {
            get
            {
                return null;
            }
        }
    }
}
