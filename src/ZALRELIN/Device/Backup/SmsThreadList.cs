/*
 * Holds SMS threads with their phone numbers, messages and attachments, and persists them as the
 * plist "Messages.list". Loading rebuilds threads, number entries and items from records, and
 * accepts the changes for each thread and item. Saving turns the threads back into records,
 * rebuilding number lists, items, attachments, the message count and the read flag for each
 * thread. Statistics count messages and add up attachment sizes. New threads get ids from a
 * counter raised by loading.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    class SmsThreadList : ReadWriteSyncItemList<SmsThread, ISmsThread>, ISmsThreadList
    {
        private const string SMSListName = "Messages.list";
        private SMSManager owner;
        /// <summary>
        /// Counter for new thread ids; loaded threads raise it to their highest id.
        /// </summary>
        private int maxId = 0;
        internal SmsThreadList(SMSManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Clears first, so a reload replaces the list rather than appending to it. Null content
        /// leaves the list empty.
        /// </summary>
        private void LoadContent(MessageContent content)
        {
            ListClear();

            if (content != null)
            {
                foreach (MsgThreadRecord recordThread in content.Threads)
                {
                    SmsThread thread = new SmsThread(this.owner, recordThread);
                    // Number info is optional in stored records, so a thread without it keeps an
                    // empty NumberInfos list.
                    if (recordThread.NumberInfos != null)
                    {
                        foreach (MsgNumberRecord recordNumber in recordThread.NumberInfos)
                        {
                            MsgNumber number = new MsgNumber(recordNumber.Number, 
                                recordNumber.UnCanonNumber, recordNumber.Country);
                            thread.NumberInfos.Add(number);
                        }
                    }
                    ListAdd(thread);
                    if (thread.Id > maxId)
                        maxId = thread.Id;
                    // The thread is accepted before its items are added, and each item is accepted
                    // as it is attached.
                    thread.AcceptChanges();
                    foreach (MsgItemRecord recordItem in recordThread.Items)
                    {
                        SmsItem item = new SmsItem(thread, recordItem);
                        thread.Items.ListAdd(item);
                        item.AcceptChanges();
                    }
                }
            }
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            MessageContent content = owner.Device.FileManager.LoadPList<MessageContent>(SMSListName);
            LoadContent(content);
  
            return true;
        }

        /// <summary>
        /// After the base handling, and only on success, the count and size are recomputed from the
        /// loaded threads. For example, two threads with 3 and 4 messages and attachments of 100
        /// and 50 bytes give Count 7 and Size 150.
        /// </summary>
        protected override void OnStatLoaded(object sender, SyncCompletedEventArgs e)
        {
            base.OnStatLoaded(sender, e);
            if (e.IsSuccessCompleted)
            {
                int count = 0;
                long size = 0;
                foreach (SmsThread thread in this)
                {
                    count += thread.Items.Count;
                    foreach (SmsItem item in thread.Items)
                    {
                        foreach (Attachment attach in item.Attachments)
                        {
                            size += attach.Size;
                        }
                    }
                } 
                statItem.Count = count;
                statItem.Size = size;
            }
        }

        /// <summary>
        /// NumberInfos is rebuilt from scratch on each save, so numbers removed from a thread do
        /// not remain in its record.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState)
        {
            MessageContent content = new MessageContent();
            content.Threads = GetRecords<MsgThreadRecord>();
            foreach (SmsThread thread in this)
            {
                MsgThreadRecord recordThread = thread.Record;
                List<MsgNumberRecord> numberList = new List<MsgNumberRecord>();
                foreach (IMsgNumber number in thread.NumberInfos)
                {
                    MsgNumberRecord record = new MsgNumberRecord();
                    record.Number = number.Number;
                    record.UnCanonNumber = number.UnCanonNumber;
                    record.Country = number.Country;
                    numberList.Add(record);
                }
                recordThread.NumberInfos = numberList.ToArray();
                recordThread.Items = thread.Items.GetRecords<MsgItemRecord>();
             
                foreach (SmsItem item in thread.Items)
                {
                    item.Record.Attachments = item.Attachments.GetRecords<MsgAttachmentRecord>();
                }
                // The count and read flag are derived at save time. For example, a thread with 5
                // items and UnReadCount 0 is stored with MessageCount 5 and AllRead true.
                recordThread.MessageCount = thread.Items.Count;
                recordThread.AllRead = thread.UnReadCount == 0;
            }

            // Changes are accepted only after a successful write, so a failed save keeps them
            // pending.
            bool result = owner.Device.FileManager.SavePList(SMSListName, content);
            if (result)
                AcceptChanges();
            return result;
        }

        #region ISmsThreadList Members

        ISmsThread ISmsThreadList.Find(int id)
        {
            return this.Find(id);
        }

        public SmsThread Find(int id)
        {
            foreach (SmsThread thread in this)
            {
                if (thread.Id == id)
                    return thread;
            }
            return null;
        }

        ISmsThread ISmsThreadList.Find(string[] numbers)
        {
            return this.Find(numbers);
        }

        /// <summary>
        /// Returns the first thread whose Numbers match per StringUtils.StringArrayEquals, or null.
        /// </summary>
        public SmsThread Find(string[] numbers)
        {
            foreach (SmsThread thread in this)
            {
                if (StringUtils.StringArrayEquals(thread.Numbers, numbers))
                    return thread;
            }
            return null;
        }

        /// <summary>
        /// The thread's Id is set to ++maxId after construction; with maxId at 7, the new thread
        /// becomes 8.
        /// </summary>
        ISmsThread ISmsThreadList.Add(int id, string[] numbers, DateTime lastTime)
        {
            SmsThread thread = new SmsThread(this.owner, id, numbers, lastTime);
            thread.Id = ++maxId;
            base.Add(thread);
            return thread;
        }

        /// <summary>
        /// Delegates to the single-number Add with empty number, name and content, contact id 0 and
        /// the current local time.
        /// </summary>
        ISmsThread ISmsThreadList.Add(int id)
        {
            return this.Add(id, string.Empty, 0, string.Empty, string.Empty, DateTime.Now);
        }
        public SmsThread Add(int id, string number, int contactId, string name, string content, DateTime time)
        {
            SmsThread thread = new SmsThread(this.owner, id, number, contactId, name, content, time);
            thread.Id = ++maxId;
            base.Add(thread);
            return thread;
        }

        #endregion
    }
}
