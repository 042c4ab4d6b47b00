/*
 * Represents one SMS conversation thread whose record (id, counts, snippet, time, read flag,
 * numbers, contact names) converts to and from protocol thread nodes. A thread is built from a
 * device node, or locally with an id taken from the owner's shared maxId counter when none is
 * given. Load recomputes the summary from local messages for id 0 and otherwise queries the
 * device. Save builds a delayed IQ task that the owner commits later. Response handlers remap the
 * id, reset the summary or recount messages. Contact names are resolved lazily from the contact
 * list under its SyncRoot lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols.Debugging;

namespace ZALRELIN.Device.Android
{
	internal class SmsThread : DataItem<SmsThread.ThreadRecord>, ISmsThread, IRemapIntIdItem, IMobileItemSync
	{
		public class ThreadRecord : DataRecord
		{
			public int id;
			public int msgcount;
			public int unreadcount;
			public string snippet;
			public DateTime time;
			public bool read;
			/// <summary>
			/// Node numbers are split on ';' or ',' but joined back with ';', so "1,2" is sent as
			/// "1;2".
			/// </summary>
			public string[] numbers;
			/// <summary>
			/// Not read from the node; GetContactNames fills it.
			/// </summary>
			public SmsContactName[] names;

			public void FromNode(SmsThreadResponse.SmsThreadNode node)
			{
				id = node.id;
				msgcount = node.msgcount;
				unreadcount = node.unreadcount;
				snippet = node.snippet;
				read = node.read != 0;
				if (node.numbers != null)
					numbers = node.numbers.Split(";,".ToCharArray());
				else numbers = new string[0];
				time = AndroidUtils.UTCToDateTime(node.time);
			}

			/// <summary>
			/// New sends every field with Add. Updated sends only the read flag and leaves state
			/// unset. Removed sends only the id with Remove. Other states send only the id.
			/// </summary>
			public SmsThreadResponse.SmsThreadNode ToNode(DataItemState state)
			{
				SmsThreadResponse.SmsThreadNode node = new SmsThreadResponse.SmsThreadNode();

				node.id = id;
				switch (state)
				{
					case DataItemState.New:
						node.state = DataUpdateState.Add;
						node.msgcount = msgcount;
						node.unreadcount = unreadcount;
						node.snippet = snippet;
						node.read = read ? 1 : 0;
						if (numbers != null)
							node.numbers = string.Join(";", numbers);
						node.time = AndroidUtils.DateTimeToUTC(time);
						break;
					case DataItemState.Updated:
						node.read = read ? 1 : 0;
						break;
					case DataItemState.Removed:
						node.state = DataUpdateState.Remove;
						break;
				}
				return node;
			}
		}


		SMSManager owner;
		SmsItemList sms;
		internal SmsThread(SMSManager owner, SmsThreadResponse.SmsThreadNode node)
		{
			this.owner = owner;
			sms = new SmsItemList(this);
			Record.FromNode(node);
			GetContactNames();
			// The counter jumps 1000 past a larger loaded id: with maxId 50 and node id 70, maxId
			// becomes 1070 and the next local id is 1071.
			if (node.id > owner.maxId)
				owner.maxId = node.id + 1000;
		}

		internal SmsThread(SMSManager owner, int id, string[] numbers, DateTime lastTime)
		{
			this.owner = owner;
			sms = new SmsItemList(this);
			// An id of 0 takes the next value of the owner's counter, which all threads of that
			// owner share.
			if (id == 0)
				id = ++owner.maxId;
			Record.id = id;
			Record.numbers = numbers;
			Record.time = lastTime;
		}

		internal SmsThread(SMSManager owner, int id, string number, int contactId, string name, string content, DateTime time)
			: this(owner, id, number, contactId, name, content, time, false)
		{
		}

		/// <summary>
		/// Only the eight-argument constructor can set this; all other constructors leave it false.
		/// </summary>
		bool isAllThread;
		internal SmsThread(SMSManager owner, int id, string number, int contactId, string name, string content, DateTime time, bool isAllThread)
		{
			this.owner = owner;
			this.isAllThread = isAllThread;
			sms = new SmsItemList(this);
			if (id == 0)
				id = ++owner.maxId;
			Record.id = id;
			Record.snippet = content;
			Record.time = time;
			Record.numbers = new string[] { number };
		}

		/// <summary>
		/// Each number gets one entry, with a contact id and name when FindByNumber matches. With
		/// no numbers the existing names are left untouched.
		/// </summary>
		void GetContactNames()
		{
			if (Record.numbers != null && Record.numbers.Length > 0)
			{
				lock (owner.Device.ContactManager.Contacts.SyncRoot)
				{
					ContactList contacts = owner.Device.ContactManager.Contacts;
					List<SmsContactName> names = new List<SmsContactName>();
					foreach (string number in Record.numbers)
					{
						IContact contact = contacts.FindByNumber(number);
						SmsContactName name;
						if (contact != null)
							name = new SmsContactName()
							{
								Number = number,
								ContactId = contact.Id,
								ContactName = contact.FullName
							};
						else name = new SmsContactName()
						{
							Number = number
						};
						names.Add(name);
					}
					Record.names = names.ToArray();
				}
			}
		}

		/// <summary>
		/// A thread with id 0 is never queried. If it is not Synchronized, its count, unread count,
		/// snippet and time are taken from the local items, with snippet and time from the last
		/// item in the list. An empty list resets everything. The returned dummy task reports
		/// success.
		/// </summary>
		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			if (Id == 0)
			{
				if (ItemState != DataItemState.Synchronized)
				{
					int count = Items.Count;
					if (count > 0)
					{
						ISmsItem item = Items[count - 1];
						Record.msgcount = count;
						Record.unreadcount = Items.UnreadCount;
						Record.snippet = item.Body;
						Record.time = item.Time;
					}
					else
					{
						Record.msgcount = 0;
						Record.unreadcount = 0;
						Record.snippet = string.Empty;
						Record.time = DateTime.MinValue;
						Record.numbers = new string[0];
						Record.names = new SmsContactName[0];
					}
				}
				return new DummyAsyncTask(true, completed, userState);
			}
			else
			{
				// Otherwise a read query for this id is sent and OnLoadThread applies the reply.
				IQPacket packet = new IQPacket(IQPacketType.@get, new SmsThreadQuery(MediaAction.read, Id));
				return Session.SendIQPacket(packet, OnLoadThread, completed, userState);
			}
		}

		void OnLoadThread(object sender, IQResponseEventArgs e)
		{
			// Only successful replies are handled: the first returned node replaces the record.
			// With no nodes, an unsynchronized thread without local items is reset.
			if (e.State == IQResponseType.response)
			{
				SmsThreadResponse response = e.GetResponse<SmsThreadResponse>();
				if (response.items != null && response.items.Length > 0)
				{
					SmsThreadResponse.SmsThreadNode node = response.items[0];
					Record.FromNode(node);
					AcceptChanges();
				}
				else if (ItemState != DataItemState.Synchronized && Items.Count == 0)
				{
					BeginEdit();
					Record.msgcount = 0;
					Record.unreadcount = 0;
					Record.snippet = string.Empty;
					Record.time = DateTime.MinValue;
					Record.numbers = new string[0];
					Record.names = new SmsContactName[0];
					EndEdit();
					AcceptChanges();
				}
			}
		}


		/// <summary>
		/// GetSaveTask can return null, for example for Synchronized items, and that null is passed
		/// on for delayed commit as well.
		/// </summary>
		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			IQQueryTask saveTask = GetSaveTask(completed, userState);
			owner.AddTaskDelayCommit(saveTask);
			return saveTask;
		}

		public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			switch (ItemState)
			{
				case DataItemState.New:
					return GetSaveTask(MediaAction.add, OnAddThread, completed, userState);
				case DataItemState.Removed:
					// A removed thread that never got a device id is accepted locally and reported
					// as deleted successfully, without any request.
					if (Id != 0)
						return GetSaveTask(MediaAction.remove, OnDeleteSms, completed, userState);
					AcceptChanges();
					if (completed != null) completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Succeeded, 0, string.Empty, SyncItemAction.Deleted));
					break;
				case DataItemState.Updated:
					return GetSaveTask(MediaAction.update, OnUpdateThread, completed, userState);
			}
			return null;
		}

		/// <summary>
		/// The action argument is not used; the task gets GetUpdateQuery, which reads ItemState
		/// when it is called.
		/// </summary>
		private IQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
		{
			return new DataItemDelayIQQueryTask(this, GetUpdateQuery, callback, completed, userState);
		}

		public IQPacket GetUpdateQuery(IDataItem dataItem)
		{
			DataItemState state = ItemState;
			return new IQPacket(IQPacketType.set, new SmsThreadUpdateQuery(
				MediaActionHelper.ToAction(state),
				Record.ToNode(state)));
		}

		/// <summary>
		/// Arguments are (oldId, newId); the id changes only when it currently equals oldId.
		/// </summary>
		public void RemapId(int oldId, int newId)
		{
			if (newId != oldId && oldId == Id)
			{
				BeginEdit();
				Id = newId;
				EndEdit();
				AcceptChanges();
			}
		}

		/// <summary>
		/// On success a still-new thread takes the id of the node whose oldid matches its local id.
		/// On failure an existing item's id is reset to 0, so Load then treats it as local.
		/// </summary>
		void OnAddThread(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				if (ItemState == DataItemState.New)
				{
					SmsThreadResponse response = e.GetResponse<SmsThreadResponse>();
					if (response.items != null)
					{
						foreach (SmsThreadResponse.SmsThreadNode node in response.items)
						{
							if (node.oldid == Id)
							{
								BeginEdit();
								Id = node.id;
								EndEdit();
								AcceptChanges();
								break;
							}
						}
					}
				}
			}
			else if (ItemExists)
			{
				BeginEdit();
				Id = 0;
				EndEdit();
				AcceptChanges();
			}
		}

		/// <summary>
		/// Stats are always marked dirty on success. When the items are synchronized the counts are
		/// recomputed from them, for example 5 items with 2 unread give MessageCount 5 and
		/// UnReadCount 2.
		/// </summary>
		void OnUpdateThread(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				owner.Threads.MarkStatDirtied();
				if (Items.SyncState == SyncState.Synchronized)
				{
					int unread = 0;
					int count = 0;
					foreach (ISmsItem item in Items)
					{
						count++;
						if (!item.Read)
							unread++;
					}
					UnReadCount = unread;
					MessageCount = count;
					AcceptChanges();
				}
			}
		}

		void OnDeleteSms(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				owner.Threads.MarkStatDirtied();
			}
		}

		#region properties
		internal SMSManager Owner { get { return owner; } }
		public Session Session { get { return owner.Session; } }

		public int Id
		{
			get { return Record.id; }
			internal set
			{
				Record.id = value;
			}
		}

		public int MessageCount
		{
			get { return Record.msgcount; }
			set { Record.msgcount = value; }
		}

		public int UnReadCount
		{
			get { return Record.unreadcount; }
			set { Record.unreadcount = value; }
		}

		public string Snippet
		{
			get { return Record.snippet; }
			set { Record.snippet = value; }
		}

		public DateTime Time
		{
			get { return Record.time; }
			set { Record.time = value; }
		}

		public bool AllRead
		{
			get { return Record.read; }
			set { Record.read = value; }
		}

		public string[] Numbers { get { return Record.numbers; } }

		/// <summary>
		/// Names are resolved on first use. The result is the first entry's contact name, or its
		/// number when no contact matched, and is empty when there are no numbers.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (Record.names == null || Record.names.Length == 0)
				{
					GetContactNames();
				}
				if (Record.names != null && Record.names.Length > 0)
				{
					SmsContactName name = Record.names[0];
					if (string.IsNullOrEmpty(name.ContactName))
						return name.Number;
					return name.ContactName;
				}
				return string.Empty;
			}
		}

		public SmsContactName[] Names
		{
			get
			{
				if (Record.names == null || Record.names.Length == 0)
				{
					GetContactNames();
				}
				return Record.names;
			}
			set
			{
				Record.names = value;
			}
		}

		public SmsItemList Items { get { return sms; } }
		ISmsItemList ISmsThread.Items { get { return sms; } }

		public bool IsAllThread { get { return isAllThread; } }

		#endregion

		/// <summary>
		/// Both the number and the content must be non-empty; otherwise the task is null and no
		/// item is added. The new item is added to Items before it is sent.
		/// </summary>
		public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
		{
			if (!string.IsNullOrEmpty(toNumber) && !string.IsNullOrEmpty(content))
			{
				SmsItem smsItem = Items.Add(smsType, toNumber, content);
				task = smsItem.Send(owner.Session, completed);
				return smsItem;
			}
			task = null;
			return null;
		}
	}
}
