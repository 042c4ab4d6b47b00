namespace ZALRELIN.Device.Base {
    using Common;
    using Common.Data;
    using System;
    using DORLAVIO;
    using ZALRELIN;

    /// <summary>
    /// Thread view over a BaseWhatsappMsgThreadRecord. Members read straight from the record, so
    /// its lists must not be null. The record's own constructor creates them empty.
    /// </summary>
    public class BaseWhatsappMessageThreadItem<T> : DataItem<T>, IWhatsappThread, ISmsThread, IDataItem, IIntIdKeyDataItem, IMobileItemSync
        where T : BaseWhatsappMsgThreadRecord, new()
    {
        public BaseWhatsappMessageThreadItem()
        {
        }

        public BaseWhatsappMessageThreadItem(T record)
            : base(record)
        {
        }

        /// <summary>
        /// Reads and writes the record's id field directly, so a change here shows in every holder
        /// of the same record.
        /// </summary>
        public Int32 Id
        {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        #region ISmsThread

        IAsyncTask ISmsThread.Load(SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        ISmsItem ISmsThread.SendSms(String toNumber, String content,
            SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            throw new NotImplementedException();
        }

        #endregion ISmsThread

        #region ISmsThreadItem

        /// <summary>
        /// Counts only the message records already loaded into msglist. It is zero until the caller
        /// fills that list.
        /// </summary>
        public int MessageCount
        { get { return (this.Record.msglist.Count); } }

        public int UnReadCount
        { get { throw new NotImplementedException(); } }

        public bool AllRead
        { get { throw new NotImplementedException(); } }

        /// <summary>
        /// Snippet and DisplayName both return chatname.
        /// </summary>
        public String Snippet
        {
            get { return (this.Record.chatname); }
        }

        public DateTime Time
        {
            get { return (this.Record.modifytime); }
        }

        /// <summary>
        /// ToArray gives a copy, so editing the returned array leaves contactslist unchanged.
        /// </summary>
        public string[] Numbers
        {
            get { return (this.Record.contactslist.ToArray()); }
        }

        public string DisplayName
        {
            get { return (this.Record.chatname); }
        }

        public SmsContactName[] Names
        {
            get { throw new NotImplementedException(); }
        }

        public ISmsItemList Items
        {
            get { throw new NotImplementedException(); }
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion ISmsThreadItem

        #region IWhatsappThread

        public IWhatsappMsgItemList WhatsappMsgItems
        {
            get { throw new NotImplementedException(); }
        }

        #endregion IWhatsappThread
    }
}
