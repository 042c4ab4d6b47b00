/*
 * Represents one call log entry on an Android device and turns its local state into device
 * requests. Records are read from CallLogNode replies through FromNode and sent back through
 * ToNode. A save picks add, remove or update from the item's state and wraps a set packet in a
 * query task started on the owner's session. The displayed contact name is filled lazily from the
 * device's contact manager.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
	internal class CallItem : BaseCalllog<CallItem.CallRecord>, ICallItem, IDataItem, IRWIntIdKeyDataItem, IMobileItemSync
	{
		private CallManager owner;

		public CallItem(CallManager owner)
		{
			this.owner = owner;
		}

		public CallItem(CallManager owner, CallLogNode node)
		{
			this.owner = owner;
			this.Record.FromNode(node);
		}

		public CallItem(CallManager owner, string number, DateTime time, TimeSpan duration, CallType calltype)
		{
			this.owner = owner;
			this.Record.number = number;
			this.Record.time = time;
			this.Record.duration = duration;
			this.Record.calltype = calltype;
			// A new local entry gets a random id seeded from a fresh Guid hash; Next() returns 0
			// up to Int32.MaxValue - 1, so zero is possible.
			this.Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
			this.Record.read = true;
		}

		public override IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			IQQueryTask task = this.GetSaveTask(completed, userState);
			if (task != null)
				task.Start(this.owner.Session);
			return task;
		}

		public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			switch (this.ItemState)
			{
				case DataItemState.Added:
					return GetSaveTask(MediaAction.add, OnAddItem, completed, userState);
				case DataItemState.Deleted:
					// An id of zero means the device never stored the entry, so the deletion is
					// settled locally: changes are accepted and the callback reports success
					// without any request.
					if (this.Id != 0)
						return GetSaveTask(MediaAction.remove, null, completed, userState);
					this.AcceptChanges();
					if (completed != null)
						completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
					break;
				case DataItemState.Modified:
					return GetSaveTask(MediaAction.update, null, completed, userState);
			}
			return null;
		}

		private IQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler callback, SyncItemCompletedHandler completed, object userState)
		{
			// The record is serialized according to the current state, so a remove packet carries
			// only the id.
			IQPacket packet = new IQPacket(IQPacketType.set, new CalllogQuery(action, this.Record.ToNode(this.ItemState)));
			return new DataItemIQQueryTask(this, packet, callback, completed, userState);
		}

		private void OnAddItem(object sender, IQResponseEventArgs e)
		{
			// Ignored unless the reply succeeded and the item is still pending as added; the first
			// node with a non-zero id wins and the item accepts its changes.
			if (e.State == IQResponseType.response && this.ItemState == DataItemState.Added)
			{
				CallLogResponse response = e.GetResponse<CallLogResponse>();
				if (response.items != null)
				{
					foreach (CallLogNode node in response.items)
					{
						if (node.id != 0)
						{
							this.Record.id = node.id;
							this.AcceptChanges();
							return;
						}
					}
				}
			}
		}

		public override string ContactName
		{
			get
			{
				// With no contact id, the number is matched and the found contact's id is cached;
				// otherwise, or when the number finds nothing, the lookup uses the current id. A
				// found name is stored, so later reads skip the lookup.
				if (string.IsNullOrEmpty(base.ContactName))
				{
					IContact contact = null;
					if (base.ContactId == 0)
					{
						contact = this.owner.Device.ContactManager.Contacts.FindByNumber(base.Number);
						if (contact != null)
							base.ContactId = ((IIntIdKeyDataItem)contact).Id;
					}
					if (contact == null)
						contact = this.owner.Device.ContactManager.Contacts.Find(base.ContactId);
					if (contact != null)
						base.ContactName = contact.FullName;
				}
				if (!string.IsNullOrEmpty(base.ContactName))
					return base.ContactName;
				// Without a name the number is shown; a call from 555 with no matching contact
				// reads as 555.
				return base.Number;
			}
			set
			{
				base.ContactName = value;
			}
		}

		internal class CallRecord : BaseCalllogRecord
		{
			public void FromNode(CallLogNode node)
			{
				this.id = node.id;
				this.number = node.number;
				this.contactName = node.name;
				this.time = AndroidUtils.UTCToDateTime(node.time);
				this.duration = TimeSpan.FromMilliseconds(node.duration);
				switch (node.type)
				{
					case CallLogType.IncomingCall:
						this.calltype = CallType.Incoming;
						break;
					case CallLogType.IncomingMissed:
						this.calltype = CallType.Missed;
						break;
					case CallLogType.OutgoingCall:
						// An outgoing call of zero duration counts as unanswered; ToNode reverses
						// this by sending OutgoingCall with duration 0.
						if (this.duration.TotalMilliseconds > 0)
							this.calltype = CallType.Outgoing;
						else
							this.calltype = CallType.Unanswered;
						break;
					case CallLogType.Unsaved:
						this.calltype = CallType.Unknown;
						break;
					case CallLogType.VoiceMail:
						this.calltype = CallType.Missed;
						break;
					default:
						this.calltype = CallType.Missed;
						break;
				}
				this.contactid = node.contactid;
			}

			public CallLogNode ToNode(DataItemState state)
			{
				CallLogNode node = new CallLogNode();
				node.id = this.id;
				if (state == DataItemState.Added || state == DataItemState.Modified)
				{
					// An empty number is sent as a single space rather than as empty.
					node.number = !string.IsNullOrEmpty(this.number) ? this.number : " ";
					node.time = AndroidUtils.DateTimeToUTC(this.time);
					// Negative durations are sent as their absolute value in milliseconds; -2 s
					// becomes 2000.
					node.duration = (long)Math.Abs(this.duration.TotalMilliseconds);
					node.name = this.contactName;
					switch (this.calltype)
					{
						case CallType.Incoming:
							node.type = CallLogType.IncomingCall;
							break;
						case CallType.Missed:
							node.type = CallLogType.IncomingMissed;
							break;
						case CallType.Outgoing:
							node.type = CallLogType.OutgoingCall;
							break;
						case CallType.Unanswered:
							node.type = CallLogType.OutgoingCall;
							node.duration = 0;
							break;
						case CallType.Unknown:
							node.type = CallLogType.Unsaved;
							break;
						default:
							node.type = CallLogType.IncomingMissed;
							break;
					}
					node.contactid = this.contactid;
				}
				return node;
			}
		}
	}
}
