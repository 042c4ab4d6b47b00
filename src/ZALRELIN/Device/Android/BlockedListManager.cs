/*
 * Manages a device's blocked-call list over its session. Clearing sends an IQ "set" packet
 * carrying a "blocked" remove query, and the reply handler updates the list's sync state. Before a
 * save, PrepareSave uses that state to decide whether the list must be loaded, cleared or left
 * alone. The check calls hand off to the SMS manager on Android 4.0 and later and return null on
 * older versions.
 */
using System;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Serialization;

namespace ZALRELIN.Device.Android
{	
	internal class BlockedListManager : IBlockedListManager, IMobilePrepareLoadSync
	{
		public BlockedListManager(AndroidDevice device)
		{
			this.device = device;
			this.list = new BlockedCallList(this);
		}

		internal void Reset()
		{
			list.Reset();
		}

		internal void MarkDirty()
		{
			list.MarkDirty();
		}

		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			MediaIQQuery query = new MediaIQQuery("blocked", MediaAction.remove);
			return this.Session.SendIQPacket(new IQPacket(IQPacketType.set, query), this.OnClearAll, completed, userState);
		}

		/// <summary>
		/// Runs when the clear request gets a reply. Any state other than response marks the list
		/// LoadFailed, so a later Normal or Merge save will try to load it again.
		/// </summary>
		private void OnClearAll(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				this.list.ListClear();
				this.list.SyncState = SyncState.Loaded;
			}
			else
			{
				this.list.SyncState = SyncState.LoadFailed;
			}
		}

		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch (purpose)
			{
				case PurposeOfPrepareSave.OtherSync:
				case PurposeOfPrepareSave.Overwrite:
					// These purposes need no current list contents, so a placeholder task built
					// with true is returned and nothing is sent.
					return new DummyAsyncTask(true, completed, userState);
				case PurposeOfPrepareSave.Normal:
				case PurposeOfPrepareSave.Merge:
					// A load is skipped only when an earlier load or a successful clear has
					// already left the list Loaded.
					if (this.list.SyncState == SyncState.Loaded)
					{
						return new DummyAsyncTask(true, completed, userState);
					}
					return this.list.Load(completed, userState);
				case PurposeOfPrepareSave.ClearFirst:
				case PurposeOfPrepareSave.Clear:
					return ClearAll(completed, userState);
				default:
					throw new ArgumentOutOfRangeException("Purpose");
			}
		}

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			if (device.DeviceInfo.AndroidVersionCode >= ZALRELIN.Device.Android.AndroidVersionCode.Android4_0)
			{
				return device.SmsManager.CheckSave(purpose, completed, userState);
			}
			// Below Android 4.0 no check is made, so callers must handle a null task.
			return null;
		}

		public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
		{
			if (device.DeviceInfo.AndroidVersionCode >= ZALRELIN.Device.Android.AndroidVersionCode.Android4_0)
			{
				return device.SmsManager.CheckLoad(purpose, completed, userState);
			}
			return null;
		}

		public AndroidDevice Device
		{
			get
			{
				return device;
			}
		}

		public Session Session
		{
			get
			{
				return device.Session;
			}
		}

		public IBlockedCallList BlockedList
		{
			get
			{
				return list;
			}
		}

		private AndroidDevice device;

		private BlockedCallList list;

		private string saveSmsAppName;
	}
}
