/*
 * Holds the state shared by every statistics row: the bound device, its count, its load state and
 * the running task. LoadStat binds a device. LoadSourceStat then checks capabilities and sync
 * support, and either reports data already in place at once or starts an async load. Completion
 * callbacks funnel into the virtual OnStatLoad, which subclasses override to set TotalCount, and
 * itemLoaded is raised once the item reaches Loaded. Load steps that need the user, such as a
 * backup password, are moved to the main thread.
 */
using System;
using MonoMac.Foundation;
using ZALRELIN.Configuration.MT;
using ZALRELIN.Device;

namespace MobileTrans
{
	/// <summary>
	/// Carries the target device, the media database error code and a show-form flag for the
	/// dbErrored event raised by CheckMediaDBDrror.
	/// </summary>
	public class iTunesDBErrorEventArgs : EventArgs
	{
	    ZALRELIN.Device.IMobileDevice destDevice;
	    int errorCode;
	    bool showErrorForm;
	 	public iTunesDBErrorEventArgs (ZALRELIN.Device.IMobileDevice dstDevice, int error, bool showForm)
 		{
   			destDevice = dstDevice;
   			errorCode = error;
   			showErrorForm = showForm;
 		}
 		
 		public ZALRELIN.Device.IMobileDevice DestDevice 
 		{
 			get { return destDevice; }
 		}
 		
 		public int ErrorCode 
 		{
 			get { return errorCode; }
 		}
 		
 		public bool ShowErrorForm 
 		{
 			get { return showErrorForm; }
 		}
	}
	
	public class TransferStatisticsItem : NSObject
	{
		private string title;
		private int totalCount;
		
		private UpdateState itemUpdateState;
		
		protected ZALRELIN.Device.IMobileDevice device;
		/// <summary>
		/// The task loading this item, kept so CancelTask can stop it. It is null when no load is
		/// running.
		/// </summary>
		protected ZALRELIN.Device.IAsyncTask loadTask;
		protected string errorText;
		/// <summary>
		/// iOSMediaDBErrorShowed limits dbErrored to one firing; Reset does not clear it.
		/// </summary>
		protected bool iOSMediaDBErrorShowed;
		protected int iOSMediaDBError;
		
		private DeviceCapacitabilities deviceCapaci;
		
		
		// Event related
		public event EventHandler itemLoaded;
		public event iTunesDBErrorHandler dbErrored;
		protected MobileTrans.UI.Transface transUI;
		public TransferStatisticsItem(MobileTrans.UI.Transface ptransUI)
		{
			itemLoaded = null;
			dbErrored = null;
			transUI = ptransUI;
			Reset();
		}
		
		public void CancelTask()
		{
			// Reading the field once into a local keeps the check and the Cancel call on the same
			// task, even if a callback clears loadTask in between.
			ZALRELIN.Device.IAsyncTask task =  loadTask;
			if(task != null)
			{
				task.Cancel();
				loadTask = null;
			}
		}
		
		/// <summary>
		/// Returns the item to a fresh state. It cancels any running load, zeroes the count, checks
		/// the item for saving and clears the capability cache so it is re-read from the device.
		/// </summary>
		public void Reset()
		{
			CancelTask();
			TotalCount = 0;
			itemUpdateState = UpdateState.None;
			SaveChecked = true;
			DeviceCapaci = DeviceCapacitabilities.None;
		}

		/// <summary>
		/// The TotalCount getter calls this hook whenever the stored count is zero or less.
		/// </summary>
		public virtual void ReacquireTotalCount()
		{
			
		}
		
		public DeviceCapacitabilities DeviceCapaci{
			
			get {
					// None means the capabilities have not been read yet, so the getter keeps
					// retrying until a device is bound.
					if(deviceCapaci == DeviceCapacitabilities.None){
						if(device != null){
							deviceCapaci = device.Capacitabilities;
						}
					}
					return deviceCapaci;
				}
			set{deviceCapaci = value;}
		}
		
		public virtual DeviceCapacitabilities ItemCapacity{
			get{return DeviceCapacitabilities.None;}
		} 
		
		public virtual IMobileReadSync ItemManager {
			get { return null; }
		}
		
		public virtual void LoadStat(IMobileDevice sourceDevice, bool forceReload)
		{
			Console.WriteLine("LoadStat ...  ");
			// Binding a different device, including null, clears the count, error text, capability
			// cache and state so nothing carries over from the previous device. Rebinding the same
			// device keeps its state.
			if (sourceDevice != this.device)
			{
				TotalCount = 0;
				errorText = null;
				this.device = sourceDevice;
				deviceCapaci = DeviceCapacitabilities.None;
				itemUpdateState = UpdateState.None;
			}
		}

		/// <summary>
		/// Returns whether the item is loadable. It returns false for a missing manager or device,
		/// missing capability flags, no Load support, or an exception thrown before those checks
		/// pass.
		/// </summary>
		protected virtual bool LoadSourceStat(bool forceReload)
		{
			IMobileReadSync sourceManager = ItemManager;
			bool isSupported = false;
			try
			{
				// Every flag in ItemCapacity must be present. With DeviceCapaci =
				// ReadContacts|ReadSms and ItemCapacity = ReadSms, the AND gives ReadSms and the
				// check passes.
				if(sourceManager != null && device != null && (DeviceCapaci & ItemCapacity) == ItemCapacity 
						&& ((sourceManager.SyncSupports & (ZALRELIN.Device.MobileSyncSupports.Load)) == ZALRELIN.Device.MobileSyncSupports.Load))
				{
					isSupported = true;
					ZALRELIN.Device.IMobileStatistics sourceStat = sourceManager as ZALRELIN.Device.IMobileStatistics;
					if (forceReload == false)
					{
						// Without forceReload, data already in place is counted synchronously. A
						// plain manager qualifies when fully synced, and a statistics manager when
						// its stat item is not dirtied.
						if( (sourceStat == null && sourceManager.SyncState == ZALRELIN.Device.SyncState.ContentSynced )
						 || ( sourceStat != null && sourceStat.StatItem.IsDirtied == false ) )
						{
							Console.WriteLine("LoadSourceStat OnStatLoad [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++",sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName);
							OnStatLoad(sourceManager);
							return isSupported;
						}
					}
					
					// Prevents a second load from starting while one runs. The field is set
					// directly, so moving to Loading triggers no OnFinishedLoad.
					if (itemUpdateState != UpdateState.Loading)
					{
						Console.WriteLine("LoadSourceStat [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++",sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName);
						itemUpdateState = UpdateState.Loading;
						if (sourceStat != null)
						{
							if (forceReload)
							{
								Console.WriteLine("LoadSourceStat [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++ 0000",sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName);
								loadTask = sourceStat.LoadStat(ZALRELIN.Device.SyncLoadKind.Force, OnForceLoadStatInner,sourceManager);
							}
							else
							{
								Console.WriteLine("LoadSourceStat [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++ 1111",sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName);
								loadTask = sourceStat.LoadStat(ZALRELIN.Device.SyncLoadKind.Auto, OnLoadStatInner,sourceManager);
							}
						}
						else
						{
							Console.WriteLine("LoadSourceStat [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++ 2222",sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName);
							loadTask = sourceManager.Load(ZALRELIN.Device.SyncLoadKind.Auto, OnLoadStatInner, sourceManager);
						}
						
						if (loadTask != null)
						{
							// Removing the handler before adding it keeps it attached only once,
							// even if the same task object is returned again.
							loadTask.StepChanged -= OnLoadStepChanged;
							loadTask.StepChanged += OnLoadStepChanged;
						}
						Console.WriteLine("LoadSourceStat [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++ 3333",sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName);
					}
				}
				else
				{
					Console.WriteLine("Load Failed.LoadSourceStat:{0},device:{1}",sourceManager,device);	
				}
			}catch(Exception)
			{
				Console.WriteLine("Load exception.LoadSourceStat:{0},device:{1}",sourceManager,device);	
			}
			
			return isSupported;
		}
		
		protected void OnLoadStepChanged (object sender, IAsyncTaskStepEventArgs e)
		{
			// Step handlers may prompt the user, so they run on the main thread.
			// InvokeOnMainThread waits for them, so the task sees the answer when the event
			// returns.
			InvokeOnMainThread (delegate {
					OnSafeCheckSaveStepChanged(sender, e);
				});
		}
		
		protected void OnSafeCheckSaveStepChanged(object sender, ZALRELIN.Device.IAsyncTaskStepEventArgs e)
		{
			e.Handled = true;
			switch (e.Name)
			{
				case "BackupWillEncrypt":
				{
					string txt = transUI.PassWordFromiOSBackupEncryWindow();
					if (string.IsNullOrEmpty(txt) == false)
					{
						e.UserValue = txt;
					}
					else
					{
						e.Cancel = true;
					}
					
					break;
				}
				case "ChangeBackupPassword":
				{
					if (e.Status == ZALRELIN.Device.TaskCompletedStatus.Exception)
					{
						ShowAlert(UI.TransferAlertID.SynciOSBackupPswdError, "Remove Backup Password Error.");
					}
					
					break;	
				}
			}
		}
		
		public ModalResult ShowAlert(MobileTrans.UI.TransferAlertID alertId, string message)
		{
			ModalResult msgret = (ModalResult)transUI.CommonAlert(alertId);
			return msgret;
		}
		
		/// <summary>
		/// Runs when a forced statistics load completes. It blocks until a full manager load
		/// finishes, and that load's own completion does the counting. With no manager, it counts
		/// directly.
		/// </summary>
		protected void OnForceLoadStatInner(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			IMobileReadSync sourceManager = ItemManager;
			if(sourceManager != null)
			{
				var task = sourceManager.Load(OnLoadStatInner, sourceManager);
				loadTask = task;
				task.WaitDone();
				loadTask = null;
			}
			else
			{
				OnLoadStatInner(sender, e);
			}
		}
		
		void OnLoadStatInner(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			Console.WriteLine("OnLoadStatInner device:{0}",device);
			// The pool drains Cocoa objects autoreleased during counting, whichever thread the
			// callback runs on.
			using (NSAutoreleasePool pool = new NSAutoreleasePool()) 
			{
				OnLoadStat(sender, e);
			}
		}
		
		void OnLoadStat(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			if (device != null)
			{
				// UserState holds the manager that LoadSourceStat or OnForceLoadStatInner passed
				// when starting the load.
				IMobileReadSync sourceManager = (IMobileReadSync)e.UserState;
				if (sourceManager != null)
				{
					OnStatLoad(sourceManager);
					OnCheckMediaDBD(sourceManager,e);
				}
			}
		}
		protected virtual void OnCheckMediaDBD(IMobileReadSync sourceManager, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			
		}
		
		protected virtual void OnStatLoad(IMobileReadSync sourceManager)
		{
			// Overrides call this after setting TotalCount so that OnFinishedLoad sees Loaded.
			itemUpdateState = UpdateState.Loaded;
		}
		
		protected void OnFinishedLoad()
		{
			Console.WriteLine("OnFinishedLoad [{0}] sourceState [{1}] device[{2}]+++++",title, itemUpdateState, device != null ? device.DeviceInfo.DisplayName : null);
			if (itemUpdateState == UpdateState.Loaded)
			{
				if (itemLoaded != null)
				{
					itemLoaded(this, EventArgs.Empty);
				}
			}
		}
		
		protected void OnStatusChanged(EventArgs e)
		{
			OnFinishedLoad();
		}
		
		protected bool CheckMediaDBDrror(ZALRELIN.Device.IMobileDevice destDevice, bool showErrorForm)
		{
			// Returns whether an error is recorded on every call, but raises dbErrored only on the
			// first call that finds one.
			bool dbError = (iOSMediaDBError != 0);
			// when in lda to computer, these error form will disturb user do not need, so only show once
		 	if (dbError && iOSMediaDBErrorShowed == false)
			{
				iOSMediaDBErrorShowed = true;
				if (dbErrored != null)
				{
					dbErrored(this, new iTunesDBErrorEventArgs(destDevice, iOSMediaDBError, showErrorForm));	
				}
			}
			return dbError;
		}
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.BrowsableAttribute (false)]
		public string Title
		{
    		get 
    		{ 
    			return title; 
    		}
			set 
			{ 
				if (value != title)
	            {
	                title = value; 
	            }
			}
		}

		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.BrowsableAttribute (false)]
		public UpdateState ItemUpdateState
		{
    		get 
    		{ 
    			return itemUpdateState; 
    		}
			set 
			{ 
				// Only a real change calls OnStatusChanged, which raises itemLoaded when the new
				// state is Loaded.
				if (value != itemUpdateState)
	            {
	                itemUpdateState = value;
	                OnStatusChanged(EventArgs.Empty);
	            }
			}
		}
		

		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.BrowsableAttribute (false)]
		public int TotalCount
		{
    		get 
    		{
    			// A count of zero or less runs ReacquireTotalCount before the value is returned,
    			// so reading this property can run subclass code.
    			if (totalCount <= 0)
    			{
    				ReacquireTotalCount();
    			}
                return totalCount; 
    		}
			set 
			{ 
				totalCount = value; 
			}
		}
		
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.BrowsableAttribute (false)]
		public string ErrorText
		{
    		get 
    		{ 
    			return errorText; 
    		}
			set 
			{ 
				if (value != errorText)
	            {
	                errorText = value; 
	            }
			}
		}

		[System.ComponentModel.BrowsableAttribute (false)]
		public bool IsLoaded
		{
    		get 
    		{ 
    			return itemUpdateState == UpdateState.Loaded; 
    		}
		}
		
		
		public bool SaveChecked{get;set;}
	}
}
