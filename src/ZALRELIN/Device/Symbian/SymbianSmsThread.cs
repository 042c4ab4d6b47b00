/*
 * Represents one conversation thread of text messages. The base data item's record holds the
 * thread's id, participant numbers, counts, snippet, time and read flag, and the thread owns its
 * own message list. A thread can also be the combined all-messages thread that the SMS manager
 * creates with the flag set. Contact names for the numbers are looked up through the owning
 * manager's device contact list the first time DisplayName or Names needs them, then cached in the
 * record. Sending adds an item to this thread's list and starts its send.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Symbian
{
    /// <summary>
    /// Represents a text message thread. 
    /// </summary>
    internal class SymbianSmsThread : DataItem<SymbianSmsThread.ThreadRecord>, ISmsThread
    {
        /// <summary>
        /// Plain data held as the thread's Record; the thread's properties read and write these
        /// fields directly.
        /// </summary>
        public class ThreadRecord : DataRecord
        {
            public int id;
            public int msgcount;
            public int unreadcount;
            public string snippet;
            public DateTime time;
            public bool read;
            public string[] numbers;
            public SmsContactName[] names;
            public ThreadRecord()
            {
                // Starts as ten null entries; each thread constructor shown replaces the array
                // with its own numbers.
                numbers = new string[10];
            }
        }
        SMSManager owner;
        SymbianSmsItemList sms;
        bool isAllThread;

        /// <summary>
        /// Builds a thread for several numbers with a known last message time and leaves the
        /// all-thread flag false. A null numbers array leaves DisplayName empty and Names null.
        /// </summary>
        internal SymbianSmsThread(SMSManager owner, int id, string[] numbers, DateTime lastTime)
        {
            this.owner = owner;
            sms = new SymbianSmsItemList(this);
            Record.id = id;
            Record.numbers = numbers;
            Record.time = lastTime;
        }
        /// <summary>
        /// Single-number thread that is never the all-messages thread.
        /// </summary>
        internal SymbianSmsThread(SMSManager owner, int id, string number)
            : this(owner, id, number, false)
        {

        }
        internal SymbianSmsThread(SMSManager owner, int id, string number, bool isAllThread)
        {
            this.owner = owner;
            this.isAllThread = isAllThread;
            sms = new SymbianSmsItemList(this);
            Record.id = id;
            // A single number is wrapped in a one-element array, so Number and Numbers behave as
            // for multi-number threads; the manager passes an empty string here for its combined
            // thread.
            Record.numbers = new string[] { number };
        }
        #region ISmsThread 成员

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            // Same contract as the manager's send: a null or empty number or content yields a null
            // item and a null task, and nothing is added.
            if (string.IsNullOrEmpty(toNumber) || string.IsNullOrEmpty(content))
            {
                task = null;
                return null;
            }
            SmsItem item = Items.Add(smsType, toNumber, content);
            task = item.Send(completed, null);
            return item;
        }
        /// <summary>
        /// Builds one name entry per number, in the same order, so names[0] belongs to numbers[0].
        /// For numbers ["A", "B"] where only "B" has a contact, the result is an entry holding just
        /// "A", then one with "B", the contact's id and its full name.
        /// </summary>
        private void GetContactNames()
        {
            if (Record.numbers == null || Record.numbers.Length == 0)
                return;
            // Reaches contacts through owner, its device and that device's contact manager, so
            // owner must be set before names are requested.
            IContactList contacts = owner.Device.ContactManager.Contacts;
            List<SmsContactName> names = new List<SmsContactName>();
            foreach (string number in this.Record.numbers)
            {
                IContact contact = contacts.FindByNumber(number);
                SmsContactName name;
                if (contact != null)
                {
                    name = new SmsContactName { Number = number, ContactId = contact.Id, ContactName = contact.FullName };
                }
                else
                {
                    name = new SmsContactName { Number = number };
                }
                names.Add(name);
            }
            Record.names = names.ToArray();
        }
        #endregion
        #region IMobileItemSync 成员

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            return null;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        public bool IsAllThread
        {
            get
            {
                return isAllThread;
            }
        }
        internal SMSManager Owner
        {
            get
            {
                return owner;
            }
        }
        /// <summary>
        /// 所有的消息是否都已阅读
        /// </summary>
        public bool AllRead
        {
            get
            {
                return Record.read;
            }
        }
        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Lookup runs only while names are missing or empty; with no numbers they stay
                // null, so every call repeats the check and returns an empty string.
                if (Record.names == null || Record.names.Length == 0)
                {
                    GetContactNames();
                }
                if (Record.names != null && Record.names.Length > 0)
                {
                    // Uses the first entry's contact name, which is not set when the first number
                    // has no matching contact.
                    return Record.names[0].ContactName;
                }
                return string.Empty;
            }
        }
        public SmsContactName[] Names
        {
            get
            {
                // Can still return null when the thread has no numbers.
                if (Record.names == null || Record.names.Length == 0)
                {
                    GetContactNames();
                }
                return Record.names;
            }
        }
        /// <summary>
        /// Id
        /// </summary>
        public int Id
        {
            get
            {
                return Record.id;
            }
            internal set
            {
                Record.id = value;
            }
        }
        /// <summary>
        /// 获得该记录的所有消息列表
        /// </summary>
        ISmsItemList ISmsThread.Items
        {
            get
            {
                return sms;
            }
        }
        /// <summary>
        /// Same list object as the interface property, typed as the Symbian list so callers can use
        /// its Add and SyncState.
        /// </summary>
        public SymbianSmsItemList Items
        {
            get
            {
                return sms;
            }
        }
        /// <summary>
        /// 未读取的条数
        /// </summary>
        public int UnReadCount
        {
            get
            {
                return Record.unreadcount;
            }
        }

        /// <summary>
        /// Reads the stored count from the record rather than counting Items, so the two can differ
        /// until the record is updated.
        /// </summary>
        public int MessageCount
        {
            get
            {
                return Record.msgcount;
            }
        }
        public string[] Numbers
        {
            get
            {
                return Record.numbers;
            }
        }
        public string Number
        {
            get
            {
                // First number, or an empty string when the array is empty.
                if (Record.numbers.Length > 0)
                {
                    return Record.numbers[0];
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// 最新消息的简介
        /// </summary>
        public string Snippet
        {
            get
            {
                return Record.snippet;
            }
            // Writable only inside the assembly, so the snippet and time are updated by this
            // library rather than by callers.
            internal set
            {
                Record.snippet = value;
            }
        }
        /// <summary>
        /// 获得收到最新消息的时间
        /// </summary>
        public DateTime Time
        {
            get
            {
                return Record.time;
            }
            internal set
            {
                Record.time = value;
            }
        }
    }
}
