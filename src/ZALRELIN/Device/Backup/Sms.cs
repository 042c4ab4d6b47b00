using System;

using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// In-memory list of the messages in one thread; loading and saving are no-ops that report
	/// success, so contents arrive only through Add or the SmsItem constructors.
	/// </summary>
	internal class SmsItemList : ReadWriteSyncItemList<SmsItem, ISmsItem>,
		ISmsItemList
	{
		private SmsThread thread;
		/// <summary>
		/// Highest id handed out by Add; starts at zero, so the first message added gets id 1.
		/// Add also looks past the ids of items placed in the list by other means.
		/// </summary>
		private int maxId;
		
		internal SmsItemList(SmsThread thread)
		{
			this.thread = thread;
		}
		
		/// <summary>
		/// Only structural changes (add, remove, clear) flag the owning thread as modified; edits
		/// to a message's fields do not. A thread already marked modified or added is left in that
		/// state.
		/// </summary>
		protected override void OnItemChanged(DataItemChangeEventArgs e)
		{
			base.OnItemChanged(e);
			switch(e.Action)
			{
				case DataItemAction.Add:
				case DataItemAction.Remove:
				case DataItemAction.Clear:
					if(thread.ItemState == DataItemState.Unchanged)
					{
						thread.SetModified();
					}
					break;
				default:
					break;
			}
		}
		
		protected override bool OnLoad(AsyncTask task, object userState)
		{
			return true;
		}
		
		protected override bool OnSave(AsyncTask task, object userState)
		{
			return true;
		}
		
		ISmsItem ISmsItemList.Find(int id)
		{
			return Find(id);
		}
		
		/// <summary>
		/// Linear scan in list order; returns the first message with a matching id, or null when
		/// none matches.
		/// </summary>
		public new SmsItem Find(int id)
		{
			foreach(SmsItem item in this)
			{
				if(item.Id == id)
				{
					return item;
				}
			}
			return null;
		}
		
		public SmsItem Add()
		{
			SmsItem item = new SmsItem(thread);
			// Pre-increment keeps ids unique and increasing among messages created through this
			// method.
			foreach (SmsItem loaded in this) if (loaded.Id > maxId) maxId = loaded.Id;
			item.Id = ++maxId;
			Add(item);
			return item;
		}
		
		public SmsItem Add(SmsType smsType, string number, string body)
		{
			SmsItem item = Add();
			item.SmsType = smsType;
			item.Number = number;
			item.Body = body;
			// The current local time is converted to UTC here, and the Time setter converts again
			// from local to UTC, so the stored value goes through LocalToUtc twice.
			item.Time = DateTimeUtility.LocalToUtc(DateTime.Now);			
			// A message created here counts as already sent successfully, whatever its type.
			item.SendState = SmsSendState.Success;
			return item;
		}
		
		ISmsItem ISmsItemList.Add(SmsType smsType, string number, string body)
		{
			return Add(smsType, number, body);
		}
	
		/// <summary>
		/// Counted on every read by walking the whole list; this does not read or update the
		/// thread's stored UnReadCount.
		/// </summary>
		public int UnreadCount
		{
			get
			{
				int count = 0;
				foreach(ISmsItem item in this)
				{
					if(!item.Read)
					{
						count++;
					}
				}
				return count;
			}
		}
	}
	
	/// <summary>
	/// One message, stored as a MsgItemRecord. The public Time property is in local time while the
	/// record holds UTC.
	/// </summary>
	internal class SmsItem : DataItem<MsgItemRecord>, ISmsItem
	{
		private SmsThread thread;
		private AttachmentList attachmentList;

		#region Construct

		internal SmsItem(SmsThread thread)
		{
			this.thread = thread;
			attachmentList = new AttachmentList(this);
			// The thread id is copied into the record at creation; the ThreadId property reads it
			// from the thread instead, so the two can differ if the thread's id changes later.
			this.Record.ThreadId = thread.Id;
		}
		
		internal SmsItem(SmsThread thread, string toNumber, string content, SmsType smsType)
			: this(thread)
		{
			Record.Number = toNumber;
			Record.Content = content;
			Record.SmsType = smsType;
		}
		
		internal SmsItem(SmsThread thread, MsgItemRecord record)
			: this(thread)
		{
			// The record passed in replaces the one used by the base constructor, so the ThreadId
			// set there is lost and the record's own value is kept.
			Record = record;
			// This writes to the caller's record as well, turning its stored UTC time into local
			// time, after which the Time getter converts it once more.
			this.Record.Time = DateTimeUtility.UtcToLocal(record.Time);
			if(record.Attachments != null)
			{
				foreach(MsgAttachmentRecord item in record.Attachments)
				{
					Attachment attachment = new Attachment(this, item);
					// Attachments from the record are placed without raising add events and marked
					// unchanged, so loading them does not flag the thread as modified.
					attachmentList.ListAdd(attachment);
					attachment.AcceptChanges();
				}
			}
		}

		#endregion

		#region IMobileAssignable

		/// <summary>
		/// Copies the shared message fields from any ISmsItem, then the iOS-only fields when the
		/// source also implements IIOSSmsItem. Attachments and Id are not copied.
		/// </summary>
		public void Assign(object source)
		{
			ISmsItem smsItem = source as ISmsItem;
			if(smsItem != null)
			{
				Number = smsItem.Number;
				Body = smsItem.Body;
				Time = smsItem.Time;
				Subject = smsItem.Subject;
				SmsType = smsItem.SmsType;
				SendState = smsItem.SendState;
				Read = smsItem.Read;
				Locked = smsItem.Locked;
			}

			IIOSSmsItem iosSmsItem = source as IIOSSmsItem;
			if(iosSmsItem != null)
			{
				UID = iosSmsItem.UID;
				MimeType = iosSmsItem.MimeType;
				Payload = iosSmsItem.Payload;
			}
		}

		#endregion

		#region IMobileItemSync members

		/// <summary>
		/// Returns a dummy task without writing anything.
		/// </summary>
		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(false, completed, userState);
		}
		
		#endregion

		#region ISmsItem

		#region IMsgItem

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
		
		public string UID
		{
			get
			{
				return Record.UID;
			}
			set
			{
				Record.UID = value;
			}
		}

		public SmsThread Thread
		{
			get
			{
				return thread;
			}
		}

		public string Number
		{
			get
			{
				return Record.Number;
			}
			set
			{
				Record.Number = value;
			}
		}
		
		public string Body
		{
			get
			{
				return Record.Content;
			}
			set
			{
				Record.Content = value;
			}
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
			set
			{
				Record.SendState = value;
			}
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
		
		public int ThreadId
		{
			get
			{
				if(thread!=null)
					return thread.Id;
				return 0;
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

		IAttachmentList ISmsItem.Attachments
		{
			get
			{
				return attachmentList;
			}
		}

		public AttachmentList Attachments
		{
			get
			{
				return attachmentList;
			}
		}

		#endregion

		#region IIOSSmsItem members

		public string Subject
		{
			get
			{
				return Record.Subject;
			}
			set
			{
				Record.Subject = value;
			}
		}
		
		public string MimeType
		{
			get
			{
				return Record.MimeType;
			}
			set
			{
				Record.MimeType = value;
			}
		}

		public byte[] Payload
		{
			get
			{
				return Record.Payload;
			}
			set
			{
				Record.Payload = value;
			}
		}

		#endregion

		#endregion
	}

	/// <summary>
	/// One message thread and the messages it holds; Time is local outside and UTC in the record.
	/// </summary>
	internal class SmsThread : DataItem<MsgThreadRecord>, ISmsThread, ISmsThread2
	{
		private SMSManager owner;
		private SmsItemList items;
		private MsgNumberList numbers;
		private bool isAllThread;

		#region Construct

		internal SmsThread(SMSManager owner, MsgThreadRecord msgThread)
		{
			this.owner = owner;
			items = new SmsItemList(this);
			numbers = new MsgNumberList();
			Record = msgThread;
		}

		internal SmsThread(SMSManager owner, int id, string[] numbers, DateTime lastTime)
		{
			this.owner = owner;
			items = new SmsItemList(this);
			this.numbers = new MsgNumberList();
			// lastTime is taken as local time and kept in UTC.
			this.Record.Id = id;
			this.Record.Numbers = numbers;
			this.Record.Time = DateTimeUtility.LocalToUtc(lastTime);
		}
		
		internal SmsThread(SMSManager owner, int id, string number, int contactId, string name, string content, DateTime time)
			: this(owner, id, number, contactId, name, content, time, false)
		{
		}
		
		internal SmsThread(SMSManager owner, int id , string number, int contactId, string name, string content, DateTime time, bool isAllThread)
		{
			this.owner = owner;
			this.isAllThread = isAllThread;
			items = new SmsItemList(this);
			numbers = new MsgNumberList();
			Record.Id = id;
			Record.Snippet = content;
			Record.Time = DateTimeUtility.LocalToUtc(time);

			// When no name is given, the name and contact id are looked up from the device
			// contacts by number. The name, if any, is stored as the display name; the record has
			// no field for the contact id, so that is not stored.
			if(string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(number))
			{
				IContact contact = owner.Device.ContactManager.Contacts.FindByNumber(number);
				if(contact != null)
				{
					contactId = contact.Id;
					name = contact.FullName;
				}
			}
			Record.DisplayName = string.IsNullOrEmpty(name) ? null : name;
			// A single-number thread; a null number still gives a one-element array holding null.
			Record.Numbers = new string[] {number};
		}

		#endregion

		#region Overrides

		/// <summary>
		/// The thread and all of its messages are marked unchanged together.
		/// </summary>
		public override void AcceptChanges()
		{
			base.AcceptChanges();
			Items.AcceptChanges();
		}

		#endregion

		#region IMobileAssignable

		/// <summary>
		/// NumberInfos is cleared for any ISmsThread source and filled again only when the source
		/// also implements ISmsThread2, so a plain ISmsThread source leaves it empty.
		/// </summary>
		public void Assign(object source)
		{
			ISmsThread smsThread = source as ISmsThread;
			if(smsThread != null)
			{
				Numbers = smsThread.Numbers;
				Snippet = smsThread.Snippet;
				Time = smsThread.Time;
				DisplayName = smsThread.DisplayName;
				AllRead = smsThread.AllRead;
				UnReadCount = smsThread.UnReadCount;
				MessageCount = smsThread.MessageCount;
				NumberInfos.Clear();
			}

			ISmsThread2 iosSmsThread = source as ISmsThread2;
			if(iosSmsThread != null)
			{
				UID = iosSmsThread.UID;
				NumberInfos.Assign(iosSmsThread.NumberInfos);
			}
		}
		
		#endregion

		#region IMobileItemSync members

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(false, completed, userState);
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(false, completed, userState);
		}

		#endregion

		#region ISmsThread

		#region IMsgThread

		/// <summary>
		/// Sending is not supported on a backup; this always returns null with a null task.
		/// </summary>
		public ISmsItem SendSms(string toNumber, string content, SmsType smsType,
			SyncCompletedHandler completed, out IAsyncTask task)
		{
			task = null;
			return null;
		}

		internal SMSManager Owner
		{
			get
			{
				return owner;
			}
		}
		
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
		
		public string UID
		{
			get
			{
				return Record.UID;
			}
			set
			{
				Record.UID = value;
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

		public string[] Numbers
		{
			get
			{
				return Record.Numbers;
			}
			set
			{
				Record.Numbers = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return Record.DisplayName;
			}
			set
			{
				Record.DisplayName = value;
			}
		}

		IMsgNumberList ISmsThread2.NumberInfos
		{
			get
			{
				return numbers;
			}
		}

		public MsgNumberList NumberInfos
		{
			get
			{
				return numbers;
			}
		}
		
		#endregion
		
		public SmsItemList Items
		{
			get
			{
				return items;
			}
		}

		ISmsItemList ISmsThread.Items
		{
			get
			{
				return items;
			}
		}

        public bool IsAllThread
        {
            get
            {
                return isAllThread;
            }
        }

		public SmsContactName[] Names
		{
			get
			{
				return null;
			}
		}
		#endregion
	}
}
