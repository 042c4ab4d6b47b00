/*
 * One text message in a thread, with its values kept in a MsgItemRecord and most properties
 * reading or writing that record directly. The constructors either create an empty or pre-filled
 * message tied to a thread, or wrap a record that was already loaded. Time is stored as UTC in the
 * record and converted to local time on every read and write. Save writes nothing and hands back a
 * DummyAsyncTask carrying false.
 */
using System;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.WinPhone
{
    using ZALRELIN.Device.WinPhone.Serialization;

    class SmsItem : DataItem<MsgItemRecord>, ISmsItem
    {
        SmsThread thread;

        /// <summary>
        /// Both of the first two constructors copy the thread's Id into Record.ThreadId, so a new
        /// message records its thread from the start.
        /// </summary>
        internal SmsItem(SmsThread thread)
        {
            this.thread = thread;
            Record.ThreadId = thread.Id;
        }

        internal SmsItem(SmsThread thread, string toNumber, string content, SmsType smsType)
        {
            this.thread = thread;
            Record.Number = toNumber;
            Record.Content = content;
            Record.SmsType = smsType;
            Record.ThreadId = thread.Id;
        }

        /// <summary>
        /// Wraps a loaded record as is. Its ThreadId is kept rather than taken from the thread.
        /// </summary>
        internal SmsItem(SmsThread thread, MsgItemRecord record)
        {
            this.thread = thread;
            this.Record = record;
        }
        #region From IMobileItemSync
        /// <summary>
        /// No device write happens. The returned dummy task reports false to completed.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }
        #endregion
        public int Id
        {
            get { return Record.Id; }
            internal set { Record.Id = value; }
        }

        public string Number
        {
            get { return Record.Number; }
            set { Record.Number = value; }
        }

        public string Body
        {
            get { return Record.Content; }
            set { Record.Content = value; }
        }

        public SmsType SmsType
        {
            get
            {
                return Record.SmsType;
            }
            set
            {
                Record.SmsType = value;
            }
        }

        /// <summary>
        /// For example, a local time passed to the setter is stored in UTC, and the getter converts
        /// it back to local time.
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

        public SmsSendState SendState
        {
            get
            {
                return Record.SendState;
            }
            set { Record.SendState = value; }
        }
        public string ContactId
        {
            get
            {
                return Record.ContactId;
            }
            set
            {
                Record.ContactId = value;
            }
        }

        /// <summary>
        /// Comes from the live thread rather than Record.ThreadId, and is 0 when the message has no
        /// thread.
        /// </summary>
        public int ThreadId
        {
            get
            {
                if (thread != null)
                {
                    return thread.Id;
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool Locked
        {
            get
            {
                return Record.Locked;
            }
            set
            {
                Record.Locked = value;
            }
        }

        public bool Read
        {
            get
            {
                return Record.Read;
            }
            set
            {
                Record.Read = value;
            }
        }

        /// <summary>
        /// WindowsPhone不支持读取分离消息
        /// </summary>
        public IAttachmentList Attachments
        {
            get { return null; }
        }

        /// <summary>
        /// Always empty. Setting it throws NotImplementedException.
        /// </summary>
        public string Subject
        {
            get { return ""; }
            set { throw new NotImplementedException(); }
        }

    }
}
