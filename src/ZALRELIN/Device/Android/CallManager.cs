/*
 * Manages a device's call log list and incoming-call notifications. The constructor registers a
 * dispatcher handler for calllog message packets, which turns each packet into CallInEventArgs and
 * raises CallInNotification. ClearAll sends one remove request for the whole call log and, on
 * success, empties the local list without a reload. PrepareSave decides for each save purpose
 * whether nothing, a load or a full clear must happen first.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Xml;
using ZALRELIN.Device.Android.Protocols;

namespace ZALRELIN.Device.Android
{
	// 设计上, CallManager 只管理 CallItemList, 实际的保存, CallLog 直接干
	internal class CallManager : ICallManager, IMobileResManager, IMobilePrepareSaveSync
	{
		private AndroidDevice device;
		private CallItemList list;

		public CallManager(AndroidDevice device)
		{
			this.device = device;
			this.list = new CallItemList(this);
            // Packets are matched by XPath on a msg body whose ns attribute is calllog.
            device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='calllog']", OnCallIn);
        }

         const CallCapacitabilities capacitabilities = CallCapacitabilities.Load | CallCapacitabilities.ClearItems;

		internal void Reset()
		{
			this.list.Reset();
		}

		internal void MarkDirty()
		{
			this.list.MarkDirty();
		}

		void OnCallIn(object sender, XmlElement packet)
		{
            if (packet == null)
                return;

            MsgResponsePacket msg = new MsgResponsePacket(packet, typeof(CallInMsgBody));
            CallInMsgBody body = msg.Body as CallInMsgBody;
            if (body != null && body.item != null)
            {
                string number = body.item.number;
                string name = body.item.name;
                OnCallInNotification(new CallInEventArgs(number, name, (int)body.action));
            }
		}

		private void OnCallInNotification(CallInEventArgs e)
		{
			// The delegate is copied first, so a subscriber removed on another thread between the
			// check and the call cannot cause a call on null.
			CallInEventHandler handler = this.CallInNotification;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			return this.Session.SendIQPacket(new IQPacket(IQPacketType.set, new MediaIQQuery("calllog", MediaAction.remove)), OnClearAll, completed, userState);
		}

		void OnClearAll(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				this.list.ListClear();
				this.list.SyncState = SyncState.Value;
				return;
			}
			this.list.SyncState = SyncState.Error;
		}

		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch (purpose)
			{
				case PurposeOfPrepareSave.Append:
				case PurposeOfPrepareSave.Overwrite:
					return new DummyAsyncTask(true, completed, userState);
				// Merge and Restore need the current device list; a list already in Value state
				// completes at once, otherwise it is loaded.
				case PurposeOfPrepareSave.Merge:
				case PurposeOfPrepareSave.Restore:
					if (this.list.SyncState == SyncState.Value)
						return new DummyAsyncTask(true, completed, userState);
					return this.list.Load(completed, userState);
				case PurposeOfPrepareSave.Replace:
				// Replace, Clear and Backup all start by wiping the device call log.
				case PurposeOfPrepareSave.Clear:
				case PurposeOfPrepareSave.Backup:
					return ClearAll(completed, userState);
				default:
					throw new ArgumentOutOfRangeException("Purpose");
			}
		}

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			// Returns null rather than a task.
			return null;
		}

		public AndroidDevice Device
		{
			get { return this.device; }
		}

		public Session Session
		{
			get { return this.device.Session; }
		}

		public ICallItemList CallLog
		{
			get { return this.list; }
		}

		public CallCapacitabilities Capacitabilities
		{
			get { return capacitabilities; }
		}

		public IAsyncTask Hangup(SyncCompletedHandler completed)
		{
			// Hangup sends its request with no response handler and no user state.
			return this.Session.SendIQPacket(IQPacketType.set, new CallQuery(MediaAction.hangup), completed, null);
		}

		public event CallInEventHandler CallInNotification;
	}
}
