/*
 * Keeps one TransferItemList of per-content statistics for each source device it has seen. It
 * combines that list with both devices' capability flags to set the state, count and check mark of
 * each content row in transUI. Setting Device creates and registers a list for a device not seen
 * before, using the transUI value current at that moment. When a list for the current source or
 * destination finishes loading, a shared handler moves to the main thread and refreshes every row.
 * Once StatLoaded holds, it also raises DeviceStateLoaded. GetTransferParam and HaveCopy reuse the
 * checked, count and capability tests to decide what a transfer actually includes.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using System.Collections.Generic;
using System.Threading;
using MobileDevice;
using MobileHelper;
using MobileTrans.UI;
using iCloudDevice;
using System.ComponentModel;
using Tasks;
using ZALRELIN.Device;
using BackupDevice;
using DORLAVIO.Localization;
using MobilePlatform.Utility;

namespace MobileTrans
{
	public class TransferItemController :NSObject,ITransferStatisticsControl
	{
		IMobileDevice device;
		IMobileDevice oppositeDevice;
		/// <summary>
		/// Static, so it is shared by every controller instance. Only the Device setter takes it;
		/// lookups in the list run without it.
		/// </summary>
		private static object iTemLoadListLock = new object ();
		/// <summary>
		/// Entries are keyed by device reference and are only ever added here, so a device set
		/// again reuses its earlier statistics.
		/// </summary>
		List<TransferItemList> transferItemInfoList;
		public MobileTrans.UI.Transface transUI;

		/// <summary>
		/// Created once in the constructor and attached to every list this controller creates.
		/// </summary>
		EventHandler iTemLoadFinishEventHandler = null;
		public TransferItemController ()
			: base ()
		{
			transferItemInfoList = new List<TransferItemList> ();
			InitItemLoadFinishEventHandle ();
		}

		/// <summary>
		/// None doubles as "not read yet": the property getters re-query the device while the
		/// cached value is None.
		/// </summary>
		DeviceCapacitabilities srcCapacitabilities = DeviceCapacitabilities.None;
		DeviceCapacitabilities oppositeCapacitabilities = DeviceCapacitabilities.None;
		EventHandler deviceStateLoaded = null;

		private void OnDeviceStateLoad (EventArgs e)
		{
			// Copying to a local first means an unsubscribe between the null check and the call
			// cannot leave a null delegate to invoke.
			EventHandler handler = deviceStateLoaded;
			if (handler != null) {
				handler (this, e);
			}
		}

		/// <summary>
		/// Decides whether one content row can be offered and pushes the result to the UI. It
		/// starts from a capability test: with both devices present the item must be in both flag
		/// sets. With only a source, the source must have it and its item manager must support
		/// Read. Contacts, apps and call log then apply extra vetoes from the destination's
		/// managers. A vetoed row is disabled and unchecked; an allowed, loaded row shows its
		/// count.
		/// </summary>
		void UpdateItemUIState (DeviceCapacitabilities whichItem, TransferContent whichUI, TransferStatisticsItem statistics)
		{
			bool bOk = false;
			MobilePlatformID srcOS = device.DeviceInfo.OSPlatform;
			// A backup stands in for the device it was taken from, so its original platform is
			// compared with the destination in the Apps check.
			if (device.DeviceInfo is IBackupDeviceInfo) {
				srcOS = (device.DeviceInfo as IBackupDeviceInfo).OriginalOSPlatform;
			}
			if(Device != null && OppositeDevice != null)
			{
				var destCaps = OppositeCapacitabilities;
				var srcCaps = SrcCapacitabilities;

				// Example: whichItem = Contact, source has Contact and SMS, destination has SMS
				// only; destCaps & Contact is zero, which is not Contact, so bOk is false.
				bOk = ((destCaps & whichItem & (srcCaps & whichItem)) == whichItem);
			}
			else if(Device != null && statistics.ItemManager != null && (statistics.ItemManager.SyncSupports & SyncSupport.Read) == SyncSupport.Read)
			{
				bOk = ((SrcCapacitabilities & whichItem) == whichItem);
			}
            
			if (OppositeDevice != null && whichItem == DeviceCapacitabilities.Contact)
			{
				// Contacts need a destination whose ContactManager implements
				// IMobilePrepareSaveSync; GetTransferParam and HaveCopy apply the same rule.
				IMobilePrepareSaveSync impss = OppositeDevice.ContactManager as IMobilePrepareSaveSync;
				if (impss == null)
				{
					bOk = false;
					if (statistics.IsLoaded && statistics.TotalCount >= 0)
					{
						// The count is still shown even though the row is disabled further down.
						transUI.SetContentItemCount(whichUI, statistics.TotalCount); //decide by other param
					}
				}
			}
                
			if (Device != null && OppositeDevice != null && whichItem == DeviceCapacitabilities.Apps && bOk != false)
			{
				// Apps need a matching platform (or a BackupWin destination), a readable source
				// app manager, and a destination app list that supports the Write flag.
				bOk = ((srcOS == OppositeDevice.DeviceInfo.OSPlatform || OppositeDevice.DeviceInfo.OSPlatform == MobilePlatformID.BackupWin) && ((Device.AppManager.GetCapacitabilities() & AppCapacitabilities.Read) == AppCapacitabilities.Read)
                                                                && (((IMobileReadSync)OppositeDevice.AppManager.Applications).SyncSupports & SyncSupport.Write) == SyncSupport.Write);
				if (!bOk)
				{
					// Clearing the stored check as well keeps GetTransferParam from still
					// selecting apps for a row the user can no longer see as checked.
					SetTransferContentChecked(TransferContent.App, bOk);
				}
			}
			else if (Device != null && whichItem == DeviceCapacitabilities.Apps)
			{
				if (bOk)
				{
					bOk = ((Device.AppManager.GetCapacitabilities() & AppCapacitabilities.Read) == AppCapacitabilities.Read);
					if (!bOk)
					{
						SetTransferContentChecked(TransferContent.App, bOk);
					}
				}
			}
                
			if (OppositeDevice != null && whichItem == DeviceCapacitabilities.CallLog )
			{
				if (bOk)
				{
					// Any overlap with Write is enough here, whereas the Apps test requires the
					// whole Write flag.
					bOk = ((((IMobileReadSync)OppositeDevice.CallManager.CallLog).SyncSupports & SyncSupport.Write) != SyncSupport.None);
				}
			}

			if (!bOk)
			{
				transUI.SetContentState(whichUI, TransferContentState.Disable);
				transUI.SetContentChecked(whichUI, false);
			}
			else if (statistics.IsLoaded && statistics.TotalCount >= 0)
			{
				transUI.SetContentItemCount(whichUI, statistics.TotalCount);
				transUI.SetContentState(whichUI, TransferContentState.Normal);
                
				// With no destination, or nothing to copy, the row is shown but left disabled and
				// unchecked, even if the user had checked it before.
				if ((statistics.TotalCount > 0) && ((oppositeDevice) != null))
				{
					transUI.SetContentEnable(whichUI, true);
					// The stored SaveChecked value is restored, so the user's earlier choice
					// survives a refresh.
					transUI.SetContentChecked(whichUI, statistics.SaveChecked);
				}
				else
				{
					transUI.SetContentEnable(whichUI, false);
					transUI.SetContentChecked(whichUI, false);
				}

				// A failed sync still shows the count and the enabled state, then overrides the
				// row state with ErrorState.
				if (statistics.ItemManager != null && statistics.ItemManager.SyncState == SyncState.SyncFailed)
				{
					transUI.SetContentState(whichUI, TransferContentState.ErrorState); //做为不是错误的错误 处理
				}
			}
		}

		/// <summary>
		/// Refreshes all eight rows from the current source's list; does nothing when there is no
		/// UI or no list yet.
		/// </summary>
		private void OnDeviceStateLoading (EventArgs e)
		{
			if (transUI != null) {
				TransferItemList itemList = getTransferItemListByDevice (Device);
				if (itemList != null) {
					UpdateItemUIState (DeviceCapacitabilities.Contact, TransferContent.Contact, itemList.StContact);
					UpdateItemUIState (DeviceCapacitabilities.Calendar, TransferContent.Calendar, itemList.StCalendar);
					
					UpdateItemUIState (DeviceCapacitabilities.Apps, TransferContent.App, itemList.StApp);
					UpdateItemUIState (DeviceCapacitabilities.CallLog, TransferContent.CallLog, itemList.StCallLog);
					UpdateItemUIState (DeviceCapacitabilities.SMS, TransferContent.SMS, itemList.StSMS);
					UpdateItemUIState (DeviceCapacitabilities.Photo, TransferContent.Photo, itemList.StPhoto);
					UpdateItemUIState (DeviceCapacitabilities.Music, TransferContent.Music, itemList.StMusic);
                    UpdateItemUIState(DeviceCapacitabilities.Video,TransferContent.Movie,itemList.StVideo);
				}
			}
		}

		public void InitItemLoadFinishEventHandle ()
		{
			iTemLoadFinishEventHandler = delegate(object sender, EventArgs e) {
				// The cast assumes every list raises TransferItemInfoLoadFinishEventArgs; any
				// other args type throws InvalidCastException here.
				var een = (TransferItemInfoLoadFinishEventArgs)e;

				// Load events from lists of devices that are no longer the source or destination
				// are dropped.
				if (een.Device != Device && een.Device != OppositeDevice) {
					return;
				}

				// Loads may finish off the main thread, so UI work is queued to the main thread
				// without blocking the caller.
				BeginInvokeOnMainThread (delegate {
					if(transUI != null)
					{
						OnDeviceStateLoading(EventArgs.Empty);
						
						if (StatLoaded)
						{
							OnDeviceStateLoad(EventArgs.Empty);
						}
					}
				});
			};
		}



		public IMobileDevice Device {
			get {
				return device;
			}
			set {
				device = value;
				// Cleared before the list lookup so the next SrcCapacitabilities read fetches the
				// new device's flags.
				SrcCapacitabilities = DeviceCapacitabilities.None;
				// Lookup and add share one lock, so two setters racing on the same new device
				// cannot both add a list.
				lock (iTemLoadListLock) { 
					if (value != null) { 
						TransferItemList itl = getTransferItemListByDevice (value);
						if (itl == null) { 
							TransferItemList itemList = new TransferItemList (value, transUI);
							itemList.itemLoadedFinish += iTemLoadFinishEventHandler;
							transferItemInfoList.Add (itemList);
						}
					} 
				}
			}
		}

		public IMobileDevice OppositeDevice {
			get {
				return oppositeDevice;
			}
			set {
				// The cache is cleared even when the same device is set again, forcing a fresh
				// read of its capabilities.
				OppositeCapacitabilities = DeviceCapacitabilities.None;
				oppositeDevice = value;
			}
		}

		public DeviceCapacitabilities SrcCapacitabilities {
			get {
				// Read from the device only while the cache is None; setting Device resets it.
				if (srcCapacitabilities == DeviceCapacitabilities.None && Device != null) {
					srcCapacitabilities = Device.Capacitabilities;
				}
				return srcCapacitabilities;
			}
			set { 
				srcCapacitabilities = value; 
			}
		}

		public DeviceCapacitabilities OppositeCapacitabilities {
			get {
				// Stays None while there is no destination, which makes every destination
				// capability test in this class fail.
				if (oppositeCapacitabilities == DeviceCapacitabilities.None && OppositeDevice != null) {
					oppositeCapacitabilities = OppositeDevice.Capacitabilities;
				}
				return oppositeCapacitabilities;
			}
			set { 
				oppositeCapacitabilities = value; 
			}
		}

		bool IsDestinationDeviceValid ()
		{
			var dev = OppositeDevice;
			// The destination must exist and report its connection as online.
			return dev != null && dev.Connection.IsOnline;
		}

		public void CBSDataCollectTransInfo (TransMode currentMode)
		{

		}

		/// <summary>
		/// Returns an all-default TransferParam when the source, the destination or the source's
		/// list is missing.
		/// </summary>
		public TransferParam GetTransferParam ()
		{
			TransferParam param = new TransferParam ();
			if (Device == null) {
				return param;
			}

			if (OppositeDevice == null) {
				return param;
			}
			TransferItemList itemList = getTransferItemListByDevice (Device);
			if (itemList == null) {
				return param;
			}

			// Each flag requires the row to be checked, to have a count above zero and to be
			// supported by the destination. Source capabilities are not tested here.
			TransferParam transferParam = new TransferParam {
				AppNeedTransfer = itemList.StApp.SaveChecked && itemList.StApp.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Apps) == DeviceCapacitabilities.Apps,
				CalendarNeedTransfer = itemList.StCalendar.SaveChecked && itemList.StCalendar.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Calendar) == DeviceCapacitabilities.Calendar,
				ContactNeedTransfer = itemList.StContact.SaveChecked && itemList.StContact.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Contact) == DeviceCapacitabilities.Contact,
				CallLogNeedTransfer = itemList.StCallLog.SaveChecked && itemList.StCallLog.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.CallLog) == DeviceCapacitabilities.CallLog,
				SMSNeedTransfer = itemList.StSMS.SaveChecked && itemList.StSMS.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.SMS) == DeviceCapacitabilities.SMS,
                MusicNeedTransfer = itemList.StMusic.SaveChecked && itemList.StMusic.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Music) == DeviceCapacitabilities.Music,
                VideoNeedTransfer = itemList.StVideo.SaveChecked && itemList.StVideo.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Video) == DeviceCapacitabilities.Video,
				PhotoNeedTransfer = itemList.StPhoto.SaveChecked && itemList.StPhoto.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Photo) == DeviceCapacitabilities.Photo
			};
			// OppositeDevice is always non-null at this point because of the early return above.
			// The same contact and call-log vetoes as in UpdateItemUIState follow.
			if (OppositeDevice != null)
			{
				IMobilePrepareSaveSync impss = OppositeDevice.ContactManager as IMobilePrepareSaveSync;
				if (impss == null)
				{
					transferParam.ContactNeedTransfer=false;
				}	
			}
			if (OppositeDevice != null)
			{
				var bOk=((((IMobileReadSync)OppositeDevice.CallManager.CallLog).SyncSupports & SyncSupport.Write) != SyncSupport.None);
				if (!bOk)
				{
					transferParam.CallLogNeedTransfer=false;
				}	
			}
			return transferParam;
		}

		/// <summary>
		/// True only when the source's statistics have finished loading and the destination is
		/// online. The load-finish handler uses it to decide whether to raise DeviceStateLoaded.
		/// </summary>
		[Browsable (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public bool StatLoaded {
			get {
				bool bRet = false;

				bool bDeviceLoaded = false;

				TransferItemList itemList = getTransferItemListByDevice (Device);
				if (itemList != null) {
					bDeviceLoaded = itemList.IsLoaded;
				}

				bRet = bDeviceLoaded && IsDestinationDeviceValid ();

				return bRet;
			}
		}

		/// <summary>
		/// True when at least one content kind would be transferred, using the same tests as
		/// GetTransferParam. Without a destination, OppositeCapacitabilities is None, so every term
		/// is false.
		/// </summary>
		[Browsable (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public bool HaveCopy {
			get {
				bool bRet = false;

				TransferItemList itemList = getTransferItemListByDevice (Device);

				if (itemList != null) {
					bRet |= itemList.StApp.SaveChecked && itemList.StApp.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Apps) == DeviceCapacitabilities.Apps;
					bRet |= itemList.StCalendar.SaveChecked && itemList.StCalendar.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Calendar) == DeviceCapacitabilities.Calendar;
					bRet |= itemList.StSMS.SaveChecked && itemList.StSMS.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.SMS) == DeviceCapacitabilities.SMS;
					bRet |= itemList.StMusic.SaveChecked && itemList.StMusic.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Music) == DeviceCapacitabilities.Music;
					bRet |= itemList.StVideo.SaveChecked && itemList.StVideo.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Video) == DeviceCapacitabilities.Video;
					bRet |= itemList.StPhoto.SaveChecked && itemList.StPhoto.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Photo) == DeviceCapacitabilities.Photo;

					// Defaults to true, so with no destination the contact term falls back to the
					// capability test, which is false anyway.
					bool bOk = true;
					if (OppositeDevice != null)
					{
						IMobilePrepareSaveSync impss=OppositeDevice.ContactManager as IMobilePrepareSaveSync;
						if (impss == null)
						{
							bOk=false;
						}	
					}
					bRet |= bOk && itemList.StContact.SaveChecked && itemList.StContact.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.Contact) == DeviceCapacitabilities.Contact;
					
					var callLogOk = true;
					if (OppositeDevice != null)
					{						
						callLogOk = ((((IMobileReadSync)OppositeDevice.CallManager.CallLog).SyncSupports & SyncSupport.Write) != SyncSupport.None);		
					}

					bRet |= callLogOk && itemList.StCallLog.SaveChecked && itemList.StCallLog.TotalCount > 0 && (OppositeCapacitabilities & DeviceCapacitabilities.CallLog) == DeviceCapacitabilities.CallLog;
				}

				return bRet;
			}
		}

		[Browsable (false), DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		public bool CanCopyContacts {
			get {
				bool bRet = false;

				// Takes the first list whose device is the current source; false when there is
				// none.
				foreach (var itl in transferItemInfoList) {
					if (itl.Device == Device) {
						bRet = itl.CanCopyContacts;
						break;
					}
				}

				return bRet;
			}
		}

		/// <summary>
		/// Runs only while the source is online. All eight rows are set to Loading synchronously on
		/// the main thread before loading starts. The results arriving through the load-finish
		/// handler then replace that state.
		/// </summary>
		public void LoadStatisticsInfo (IMobileDevice device, bool forceReload)
		{
			// The pool drains Objective-C objects autoreleased when this runs on a background
			// thread.
			using (var pool = new NSAutoreleasePool ()) {
				IMobileDevice d = Device;
				if (d != null && d.Connection.IsOnline) { 
					InvokeOnMainThread (delegate {
						transUI.SetContentState (TransferContent.Contact, TransferContentState.Loading);
						transUI.SetContentState (TransferContent.SMS, TransferContentState.Loading);
						transUI.SetContentState (TransferContent.Calendar, TransferContentState.Loading);
						transUI.SetContentState (TransferContent.CallLog, TransferContentState.Loading);
						transUI.SetContentState (TransferContent.App, TransferContentState.Loading);
						transUI.SetContentState (TransferContent.Photo, TransferContentState.Loading);
						transUI.SetContentState (TransferContent.Music, TransferContentState.Loading);
						transUI.SetContentState (TransferContent.Movie, TransferContentState.Loading);
					});

					TransferItemList itemList = getTransferItemListByDevice (Device);
					// Returning here leaves the rows in the Loading state set above.
					if (itemList == null)
						return;

					itemList.LoadStatisticsInfo(forceReload);
				}
			}
		}

		/// <summary>
		/// Same flow as LoadStatisticsInfo, but only the music row is marked Loading and only music
		/// statistics are reloaded.
		/// </summary>
		public void LoadMusicStatisticsInfo(IMobileDevice device, bool forceReload)
		{
			using (var pool = new NSAutoreleasePool ()) {
				IMobileDevice d = Device;
				if (d != null && d.Connection.IsOnline) { 
					InvokeOnMainThread (delegate {
						transUI.SetContentState (TransferContent.Music, TransferContentState.Loading);
					});

					TransferItemList itemList = getTransferItemListByDevice (Device);
					if (itemList != null){
						itemList.LoadMusicStatisticsInfo(false);
					}
				}
			}
		}

		/// <summary>
		/// Devices are compared by reference; null input returns null without scanning.
		/// </summary>
		public TransferItemList getTransferItemListByDevice (IMobileDevice pdevice)
		{
			TransferItemList itemList = null;
			if (pdevice == null) {
				return itemList;
			}
			foreach (var itl in transferItemInfoList) {
				if (itl.Device == pdevice) {
					itemList = itl;
					break;
				}
			}

			return itemList;
		}

		/// <summary>
		/// Runs entirely on the main thread and waits for it. Rows go back to the plain state; with
		/// forced, both the source and destination lists are also reset, each only if one exists.
		/// </summary>
		public void ResetStatisticsInfo (bool forced)
		{
			InvokeOnMainThread (delegate {
				transUI.SetContentState (TransferContent.Contact, TransferContentState.Noraml);
				transUI.SetContentState (TransferContent.Calendar, TransferContentState.Noraml);
				transUI.SetContentState (TransferContent.SMS, TransferContentState.Noraml);
				transUI.SetContentState (TransferContent.CallLog, TransferContentState.Noraml);
				transUI.SetContentState (TransferContent.App, TransferContentState.Noraml);
				transUI.SetContentState (TransferContent.Photo, TransferContentState.Noraml);
				transUI.SetContentState (TransferContent.Music, TransferContentState.Noraml);
				transUI.SetContentState (TransferContent.Movie, TransferContentState.Noraml);				

				if (forced) {
					TransferItemList sitemList = getTransferItemListByDevice (Device);

					if (sitemList != null) {
						sitemList.Reset ();
					} 

					TransferItemList ditemList = getTransferItemListByDevice (OppositeDevice);

					if (ditemList != null) {
						ditemList.Reset ();
					} 
				}
			});
		}

		public void SetTransferContentChecked (TransferContent content, bool bChecked)
		{
			// Stores the choice on the source's list and does nothing while none exists; this is
			// what GetTransferParam and HaveCopy later read.
			TransferItemList itemList = getTransferItemListByDevice (Device);
			if (itemList != null)
				itemList.SetTransferContentChecked (content, bChecked);
		}



		/// <summary>
		/// Lock-free add: build the combined delegate and swap it in only if the field still holds
		/// the value it was built from. If another thread changed it meanwhile, retry with the new
		/// value.
		/// </summary>
		public event EventHandler DeviceStateLoaded {
			add {
				EventHandler expected;
				EventHandler current = this.deviceStateLoaded;
				do {
					expected = current;
					EventHandler updated = (EventHandler)Delegate.Combine (expected, value);
					current = Interlocked.CompareExchange<EventHandler> (ref this.deviceStateLoaded, updated, expected);
				} while (current != expected);
			}
			// Same compare-and-swap loop as add, using Delegate.Remove; removing a handler that is
			// not subscribed leaves the field unchanged.
			remove {
				EventHandler expected;
				EventHandler current = this.deviceStateLoaded;
				do {
					expected = current;
					EventHandler updated = (EventHandler)Delegate.Remove (expected, value);
					current = Interlocked.CompareExchange<EventHandler> (ref this.deviceStateLoaded, updated, expected);
				} while (current != expected);
			}
		}
	}
}
