/*
 * Coordinates a phone-transfer window: it chooses which objects act as the source and destination
 * sides, follows USB devices as they arrive and leave, and drives content statistics, copy,
 * backup, restore and wipe operations. The two IConnectControl slots point at the two
 * DeviceConnectController instances or at the RestoreControl, depending on the work mode, and slot
 * event subscriptions follow whichever objects currently sit in those slots. Device-manager
 * insertions and removals are handled on the thread pool and placed into a slot by mode-specific
 * rules. Event-driven UI updates go through the Transface, marshalled to the main thread.
 * InitializeComponent must run before ChangeWorkMode because the mode and device methods read the
 * UI and slots it wires up, and ExitTranferPage undoes a mode and resets both slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.Security;
using Syromex.CBS;
using ZALRELIN;
using ZALRELIN.Utilities;
using ZALRELIN.Device;
using ZALRELIN.Device.Management;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.WinPhone;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.BlackBerry;
using ZALRELIN.Device.BlackBerry.Restore;
using ZALRELIN.Filters;
using ZALRELIN.Control.SE;
using ZALRELIN.Configuration;
using ZALRELIN.Configuration.MT;
using ZALRELIN.Common;

using MobileTrans.UI;

namespace MobileTrans
{
    /// <summary>
    /// Acts as the window delegate and as the RestoreControl's delegate, so restore and iCloud
    /// results come back through the IRestoreDelegate methods near the end of the class.
    /// </summary>
    public class MainController : NSWindowDelegate, IRestoreDelegate
    {
        /// <summary>
        /// Connection controller for the source side. ChangeWorkMode and ExitTranferPage put it
        /// back into sourceDeviceControl, and ExchangeDevice may move it into the destination slot.
        /// </summary>
        private DeviceConnectController sourceConnectController;
		private DeviceConnectController destConnectController;
		/// <summary>
		/// Holds per-content statistics and check state. LoadStatisticsInfo and ResetStatisticsInfo
		/// point it at the current source and destination devices before each call.
		/// </summary>
		private TransferItemController transStatistician;
		/// <summary>
		/// Occupies the source slot in Restore mode, so a backup is presented where a source device
		/// would be. It reports back to this class through RestoreDelegate.
		/// </summary>
		private RestoreControl restoreControl;
		/// <summary>
		/// The slots the rest of the class reads. Each holds one of the three controls above, so
		/// code may cast a slot to DeviceConnectController only where the restore control cannot be
		/// in it.
		/// </summary>
		private IConnectControl sourceDeviceControl;
		private IConnectControl destDeviceControl;

        /// <summary>
        /// Set only when the trial-limit sheet returns 1 during a copy, and exposed through
        /// HasTryCopyInTrial. InitializeComponent clears it.
        /// </summary>
        private bool hasTryCopyInTrial = false;

        private Transface transUI;
        private TransferController transferCtl;
        /// <summary>
        /// When true, the transfer parameters ask for the destination to be cleared first. It is
        /// dropped whenever the destination leaves, the devices are swapped or the page is exited.
        /// </summary>
        private bool bClearDestinationMobile;
        /// <summary>
        /// The trial-limit window while its sheet is up in btnCopy_Click. ModalWindowWillClose
        /// compares against it to end the sheet with the UI's status code, and
        /// ShowTrialRegistWindow closes it after registration succeeds.
        /// </summary>
        private NSWindow trialWnd;
        private TransMode currentMode;
        /// <summary>
        /// Wipe controller created by btnWipeData_prepare. Insertion and removal consult its wipe
        /// state, so an iOS device that reappears mid-wipe is reattached instead of being handled
        /// as a new device.
        /// </summary>
        private SEControl seController;
        /// <summary>
        /// A device that the next Erase-mode pass of AutoHostDevices puts into the source slot
        /// before clearing this field.
        /// </summary>
        private IMobileDevice shouldEraseDevice;
        /// <summary>
        /// True for the duration of btnCopy_Click. FindBlcakBerryDevice checks it so the BlackBerry
        /// search does not run while a copy is being set up.
        /// </summary>
        private bool isCopying;

        /// <summary>
        /// Devices whose connection announced a restart through Device_Shutdowning.
        /// LoadStatisticsInfo forces one reload when the source is in this list and then removes
        /// it.
        /// </summary>
        List<IMobileDevice> rebootDevices = new List<IMobileDevice>();

		public MainController()
		{
            deviceInsertCount = 0;
			Console.WriteLine("MainController initialize...");
			// Creates the controllers only; the UI is attached later by InitializeComponent.
			Initialize();
		}

		private void RegisterDeviceEvents()
		{
			// Unsubscribing first keeps each handler attached once even though ChangeWorkMode
			// calls this on every mode change. Adding the same delegate twice would make it fire
			// twice.
			UnRegisterDeviceEvents();

            if (sourceDeviceControl != null)
            {
                sourceDeviceControl.DeviceChanged += OnSourceDeviceChanged;
                sourceDeviceControl.DeviceLoaded += OnSourceDeviceLoaded;
                sourceDeviceControl.DeviceDisConnected += OnSourceDeviceDisConnected;
            }

			if(transStatistician != null)
            {
                transStatistician.DeviceStateLoaded += new EventHandler(OnDeviceContentsLoaded);
			}

			if(destDeviceControl != null)
			{
				destDeviceControl.DeviceChanged += OnDestDeviceChanged;
				destDeviceControl.DeviceLoaded += OnDestDeviceLoaded;
				destDeviceControl.DeviceDisConnected += OnDestDeviceDisConnected;
			}
		}

		/// <summary>
		/// Detaches the source and destination handlers from the controls now in the two slots.
		/// ExchangeDevice does its own detaching because it moves handlers between controls.
		/// </summary>
		private void UnRegisterDeviceEvents()
		{
			if (sourceDeviceControl != null)
			{
				sourceDeviceControl.DeviceChanged -= OnSourceDeviceChanged;
				sourceDeviceControl.DeviceLoaded -= OnSourceDeviceLoaded;
				sourceDeviceControl.DeviceDisConnected -= OnSourceDeviceDisConnected;
			}

			if (destDeviceControl != null)
			{
				destDeviceControl.DeviceChanged -= OnDestDeviceChanged;
				destDeviceControl.DeviceLoaded -= OnDestDeviceLoaded;
				destDeviceControl.DeviceDisConnected -= OnDestDeviceDisConnected;
			}
		}

		private void Initialize()
		{
			sourceConnectController = new DeviceConnectController();
			destConnectController = new DeviceConnectController();
			transStatistician = new TransferItemController();
			restoreControl = new RestoreControl();
			// Registers this object so the restore control can report results through the
			// IRestoreDelegate methods.
			restoreControl.RestoreDelegate = this;

			// The two controllers differ only in their DeviceTypes value, which ExchangeDevice
			// rewrites after a swap.
			sourceConnectController.DeviceType = DeviceTypes.Source;
			destConnectController.deviceType = DeviceTypes.Destination;
		}

		/// <summary>
		/// Attaches the UI to every controller, resets both slots to the connection controllers,
		/// subscribes to unsupported-device notifications and starts a device scan, then hooks the
		/// close event of each modal helper window. Remove-then-add on the DeviceManager events
		/// keeps a single subscription if this runs more than once.
		/// </summary>
		public void InitializeComponent(Transface ui)
		{
			Console.WriteLine("MainController IinitializeComponent...");
			transUI = ui;
			sourceConnectController.transUI = transUI;
			destConnectController.transUI = transUI;
			transStatistician.transUI = transUI;

			sourceDeviceControl = sourceConnectController;
			destDeviceControl = destConnectController;
            

            hasTryCopyInTrial = false;

			ZALRELIN.Device.Management.DeviceManager.UnsupportDeviceInserted -= OnUnsupportDeviceInserted;
			ZALRELIN.Device.Management.DeviceManager.UnsupportDeviceRemoved -= OnUnsupportDeviceRemoved;
			ZALRELIN.Device.Management.DeviceManager.UnsupportDeviceInserted += OnUnsupportDeviceInserted;
            ZALRELIN.Device.Management.DeviceManager.UnsupportDeviceRemoved += OnUnsupportDeviceRemoved;
            ZALRELIN.Device.Management.DeviceManager.RegisterUSBDevicesNotify(new HandleRef(this, IntPtr.Zero));
            ZALRELIN.Device.Management.DeviceManager.ScanDevices(null, null);


            transUI.InstallDeamonWindow.WillClose += new EventHandler(ModalWindowWillClose);
            transUI.AndroidAuthorizeTipWindow.WillClose += new EventHandler(ModalWindowWillClose);
            transUI.USBDebugTipWindow.WillClose += new EventHandler(ModalWindowWillClose);
            transUI.LGPTPWindow.WillClose += new EventHandler(ModalWindowWillClose);
            transUI.AndroidRecommendationWindow.WillClose += new EventHandler(ModalWindowWillClose);
            transUI.iOSRecommendationWindow.WillClose += new EventHandler(ModalWindowWillClose);
            transUI.AndroidReconnectTipWindow.WillClose += new EventHandler(ModalWindowWillClose);
            transUI.ConnectWindow.WillClose += new EventHandler(ModalWindowWillClose);
        }
        public event EventHandler WipingDeviceConnect;

        /// <summary>
        /// Maps a restore mode to the backup file type the RestoreControl reads. Unknown modes fall
        /// back to SyroMex.
        /// </summary>
        public BackupFileType switchRestoreMode(RestoreMode restoreMode)
        {
            BackupFileType fileType = BackupFileType.SyroMex;
            switch(restoreMode){
                case RestoreMode.SyroMex:
                    fileType = BackupFileType.SyroMex;
                    break;
                case RestoreMode.BlackBerry:
                    fileType = BackupFileType.BlackBerry;
                    break;
                case RestoreMode.iTunes:
                    fileType = BackupFileType.iTunesBackup;
                    break;
                case RestoreMode.iTunesMusic:
                    fileType = BackupFileType.iTunesMusic;
                    break;
                case RestoreMode.iCloud:
                    fileType = BackupFileType.iCloud;
                    break;
                case RestoreMode.OneDrive:
                    fileType = BackupFileType.oneDrive;
                    break;
                default:
                    fileType = BackupFileType.SyroMex;
                    break;
            }
            return fileType;
        }

        /// <summary>
        /// Assigns the file type directly on the restore control, whereas ChangeRestoreMode hands
        /// it to restoreModeChanged instead of setting the property.
        /// </summary>
        public void setRestoreMode(RestoreMode restoreMode)
        {
            restoreControl.FileType = switchRestoreMode(restoreMode);
        }

        public void ChangeRestoreMode(RestoreMode restoreMode)
        {
			BackupFileType fileType = switchRestoreMode(restoreMode);
			restoreControl.restoreModeChanged(fileType);
        }

        /// <summary>
        /// Statistics are force-reset before the restore control switches backups, and copy status
        /// is re-evaluated afterwards. This way counts from the previously selected backup cannot
        /// keep the copy button enabled.
        /// </summary>
        public void ChangeSelectRestore(NSDictionary restoreInfo)
        {
			ResetStatisticsInfo(true);
			restoreControl.restoreListChanged(restoreInfo);
            UpdateCopyStatus();
        }

        /// <summary>
        /// This and the iCloud and backup-file calls below forward only in Restore mode, when the
        /// restore control sits in the source slot. In other modes they do nothing, and the query
        /// methods return an empty array or false.
        /// </summary>
        public void ICloudLogin(NSString AppleID, NSString password)
        {
            if (currentMode == TransMode.Restore) 
            {
                // NSString arguments are converted to managed strings, and null passes through as
                // null.
                restoreControl.ICloudLogin(AppleID==null? null : AppleID.ToString(),
                    password==null ? null : password.ToString());
            }
        }

        public void iCloudSignOut()
        {
            if (currentMode == TransMode.Restore) 
            {
                restoreControl.iCloudSignOut();
            }
        }

        public void iCloudBackupDownload(NSDictionary backupfileinfo)
        {
            if (currentMode == TransMode.Restore)
            {
                restoreControl.iCloudBackupDownload(backupfileinfo);
            }
        }

        public void canceliCloudDownload(NSDictionary backupfileinfo)
        {
            if (currentMode == TransMode.Restore) 
            {
                restoreControl.canceliCloudDownload(backupfileinfo);
            }
        }

        public void decryptBackupFile(NSDictionary backupfileinfo)
        {
            if (currentMode == TransMode.Restore)
            {
                restoreControl.decryptBackupFile(backupfileinfo);
            }
        }

        public void deleteiCloudBackup(NSDictionary backupfileinfo)
        {
            if (currentMode == TransMode.Restore)
            {
                restoreControl.deleteiCloudBackup(backupfileinfo);
            }
        }

        public void selectiCloudBackup(NSDictionary backupfileinfo)
        {
            if (currentMode == TransMode.Restore) 
            {
                // Same reset, select, then update order as ChangeSelectRestore, so stale
                // statistics cannot enable copying.
                ResetStatisticsInfo(true);
                restoreControl.selectiCloudBackup(backupfileinfo);
                UpdateCopyStatus();
            }
        }

        public NSArray perDownloadedICloudBackupInfos()
        {
            if (currentMode == TransMode.Restore)
            {
                return restoreControl.perDownloadedICloudBackupInfos();
            }
            return new NSArray();
        }

        public bool checkLocaliCloudPackage()
        {
            if (currentMode == TransMode.Restore)
            {
                return restoreControl.checkLocaliCloudPackage();
            }
            return false;
        }

		public void ParseiCloudBackupInfo()
		{
            if (currentMode == TransMode.Restore)
            {
                restoreControl.ParseiCloudBackupInfo();
            }
		}

        public void iCloudLoginResult(RestoreControl ctl, LogoinAuthResult Result)
        {
            // Results are posted to the main thread with BeginInvokeOnMainThread, which returns
            // without waiting, before the UI is touched.
            BeginInvokeOnMainThread (() => transUI.iCloudLoginResult(Result));
        }

        public void iCloudDownloadProgress(RestoreControl ctl, long progress, long size)
        {
            // Progress and size are cast from long to int for the UI. A size such as 3,000,000,000
            // exceeds int.MaxValue and wraps to a negative number in an unchecked context.
            BeginInvokeOnMainThread(() => transUI.iCloudDownloadProgress((int)progress, (int)size));
        }
        public void iCloudDownloadResult(RestoreControl ctl, DownloadBackupResult Result)
        {
            BeginInvokeOnMainThread(() => transUI.iCloudDownloadResult(Result));
        }

		public void ParseiCloudBackupInfoResult(RestoreControl ctl, ParseBackupInfoResult Result, NSArray fileinfos)
		{
			BeginInvokeOnMainThread(() => transUI.ParseiCloudBackupInfoResult(Result, fileinfos));
		}

    	public void decryptBackupFileResult(RestoreControl ctl, bool success)
        {
            BeginInvokeOnMainThread(() => transUI.decryptBackupFileResult(success));
        }


        public NSString getBackupDirPath()
        {
            // Returns the latest backup directory only in Backup mode with a destination present;
            // in Backup mode that destination is the backup-file device built from the source.
            // Otherwise it returns an empty NSString.
            if (currentMode == TransMode.Backup)
            {
                if (destDeviceControl.Device != null)
                {
                    return new NSString (BaseConfig.Instance.Backup.LastestDiretory);
                }
            }
            return new NSString (String.Empty);
        }


        public void ChangeOneDriveBackup(NSString strToken)
        {
            // In Restore mode the token goes to the restore control. In OneClick or Backup mode it
            // is converted to an access token and stored on the source device, then statistics are
            // force-reset and force-reloaded.
            if (currentMode == TransMode.Restore)
            {
                restoreControl.ChangeOnedriveBackup(strToken == null ? null : strToken.ToString());
                UpdateCopyStatus();
            }
            else if (currentMode == TransMode.OneClick || currentMode == TransMode.Backup)
            {
                // A null token leaves the device and the statistics untouched.
                if (strToken != null)
                {
                    string accessToken = WinphoneManager.getAcessToken(strToken);
                    // The source device is expected to implement IOneDriveToken here, since the
                    // result of the cast is used directly.
                    IOneDriveToken oneDriveToken = sourceDeviceControl.Device as IOneDriveToken;
                    oneDriveToken.Token = accessToken;

                    ResetStatisticsInfo(true);
                    LoadStatisticsInfo(true);
                    UpdateCopyStatus();
                }
            }
        }

    public void SendBlackBerry10KeyWithAccount(string account, string password, string orSecrectKey)
    {
        // Forwards straight to the restore control with no mode check, unlike the iCloud calls
        // above.
        restoreControl.SendBlackBerry10KeyWithAccount (account, password, orSecrectKey);
    }

    public void CancelBB10BackupDecrypt()
    {
        restoreControl.CancelBB10BackupDecrypt ();

    }


    public void RebootiOSdevice()
    {
        // Restarts the destination, then the source, but only a device that is Connected and whose
        // tip status is also Connected. WaitDone waits on each restart request in turn, so the
        // call is synchronous.
        IMobileDevice shutdownDevice = destDeviceControl.Device;
        if (shutdownDevice != null && shutdownDevice.Connection.Status == DeviceConnectionStatus.Connected) {
            if (    shutdownDevice.Connection.TipStatus == DeviceConnectionTipStatus.Connected) {
                shutdownDevice.Connection.Shutdown(DeviceShutdownKind.Restart, null, null).WaitDone();            
            }
        }

        shutdownDevice = sourceDeviceControl.Device;
        if ((shutdownDevice != null) && (shutdownDevice.Connection.Status == DeviceConnectionStatus.Connected)) {
            if (shutdownDevice.Connection.TipStatus == DeviceConnectionTipStatus.Connected) {
                shutdownDevice.Connection.Shutdown(DeviceShutdownKind.Restart, null, null).WaitDone();            
            }
        }
    }

        public void androidUSBDebugShowAgain()
        {
            // Retries only one side per call: the destination when its controller flags
            // ifNeedShowAgain, the source otherwise.
            if (destConnectController.ifNeedShowAgain)
            {
                destConnectController.reConnectDevice();
            }
            else
            {
                sourceConnectController.reConnectDevice();
            }
        }
        /// <summary>
        /// Reassigns the source slot for the mode (the restore control in Restore, the source
        /// connection controller otherwise), records a usage counter and resubscribes to insertion
        /// and removal. It then places connected devices, reloads statistics and rebinds the slot
        /// events.
        /// </summary>
        public void ChangeWorkMode(TransMode workMode)
		{
			currentMode = workMode;
            // CollectKey stays empty for Invalid and any unlisted mode, so no counter is sent for
            // them.
            string CollectKey = string.Empty;
            switch (workMode)
            {
                case TransMode.Backup:
                    CollectKey = "Use_Backup";
                    sourceDeviceControl = sourceConnectController;
                    break;
                case TransMode.Restore:
                    sourceDeviceControl = restoreControl;
                    CollectKey = "Use_Restore";
                    break;
                case TransMode.OneClick:
                    sourceDeviceControl = sourceConnectController;
                    CollectKey = "Use_OneClick";
                    break;
                case TransMode.Erase:
                    sourceDeviceControl = sourceConnectController;
                    CollectKey = "Use_Wipe";
                    break;
                default:
                    break;
            }
            if (!string.IsNullOrEmpty(CollectKey))
            {
                ProductClient.CommIncreaseDataCollect("HomeSelect", CollectKey);
            }
            // Remove-then-add keeps exactly one subscription no matter how many times the mode
            // changes.
            ZALRELIN.Device.Management.DeviceManager.DeviceInserted -= OnDeviceInserted;
			ZALRELIN.Device.Management.DeviceManager.DeviceRemoved -= OnDeviceRemoved;
			ZALRELIN.Device.Management.DeviceManager.DeviceInserted += OnDeviceInserted;
			ZALRELIN.Device.Management.DeviceManager.DeviceRemoved += OnDeviceRemoved;
			// The restore control is told about every mode change, including Invalid.
			restoreControl.ActionWorkModeChange(workMode);

			if (workMode != TransMode.Invalid)
			{
				// try connect host devices
				AutoHostDevices();
                // Erase mode skips the statistics load; its capacity display comes from
                // OnSourceDeviceLoaded instead.
                if (workMode != TransMode.Erase)
                {
                    ResetStatisticsInfo(true);
                    LoadStatisticsInfo(true);
                }
			}

			// Registration comes after the slot reassignment above, so the handlers attach to the
			// control now in the source slot.
			RegisterDeviceEvents();

            if (workMode == TransMode.OneClick)
            {
                // Clearing the flag lets the BlackBerry check run again in this OneClick session;
                // null fills the WaitCallback-shaped parameter.
                blackberryNavShowed = false;
                FindBlcakBerryDevice(null);
            }
		}

		/// <summary>
		/// Reverses ChangeWorkMode: detaches slot events first, so clearing the devices does not
		/// reach the slot handlers. It then returns both pages to Welcome, restores the original
		/// controller assignment, stops listening for insertion and removal, and drops the
		/// clear-destination choice.
		/// </summary>
		public void ExitTranferPage()
		{
			UnRegisterDeviceEvents();

			// In Restore mode this also clears the restore control's device, because it occupies
			// the source slot at this point.
			destDeviceControl.Device = sourceDeviceControl.Device = null;
			transStatistician.OppositeDevice = transStatistician.Device = null;

			sourceDeviceControl.CurrentPage = ConnectionPageType.Welcome;
			destDeviceControl.CurrentPage = ConnectionPageType.Welcome;

			sourceConnectController.deviceType = DeviceTypes.Source;
			destConnectController.deviceType = DeviceTypes.Destination;
			sourceDeviceControl = sourceConnectController;
			destDeviceControl = destConnectController;
            

			ResetStatisticsInfo(false);
			ZALRELIN.Device.Management.DeviceManager.DeviceInserted -= OnDeviceInserted;
			ZALRELIN.Device.Management.DeviceManager.DeviceRemoved -= OnDeviceRemoved;
            currentMode = TransMode.Invalid;
			bClearDestinationMobile = false;
			transUI.ChangeDestinationClearState (false);
		}

		public void				DeviceSelectChanged(NSDictionary deviceInfo, MobileIdentifier nMobileID)
		{
            // Matches the chosen entry against every managed device by connection ID and assigns
            // the match to the requested side. The source side accepts Backup, OneClick and Erase;
            // the destination side accepts OneClick and Restore. Any other combination only logs.
            IMobileDevice[] devices = DeviceManager.Devices.ToArray();
            foreach (IMobileDevice item in devices)
            {
                NSString key = new NSString("ID");
                if (item.Connection.DeviceInfo.Id == deviceInfo.ObjectForKey(key).ToString())
                {
                    if (nMobileID == MobileIdentifier.Source)
                    {
                        if (currentMode == TransMode.Backup || currentMode == TransMode.OneClick)
                        {
                            // Statistics for the previous pair are reset before the slot changes,
                            // then loaded for the new pair.
                            ResetStatisticsInfo(false);
                            if (currentMode == TransMode.Backup)
                            {
                                // In Backup mode the destination is the backup-file device built
                                // from the chosen source, so it is rebuilt together with the
                                // source.
                                destDeviceControl.Device = BackupFileManager.CreateDevice(item);
                            }
                            sourceDeviceControl.Device = item;
	                        LoadStatisticsInfo(false);
                            SetControlOppsiteDevice(destDeviceControl.Device, sourceDeviceControl.Device);
                        }
                        else if (currentMode == TransMode.Erase)
                        {
                            ResetStatisticsInfo(false);
                            sourceDeviceControl.Device = item;
                            LoadStatisticsInfo(false);
                            SetControlOppsiteDevice(destDeviceControl.Device, sourceDeviceControl.Device);
                        }
                        else
                        {
                            Console.WriteLine("can't to set source");
                        }
                    }
                    else
                    {
                        if (currentMode == TransMode.OneClick || currentMode == TransMode.Restore)
                        {
                            destDeviceControl.Device = item;
                            LoadStatisticsInfo(false);
                            SetControlOppsiteDevice(item, sourceDeviceControl.Device);
                        }
                        else
                        {
                            Console.WriteLine("can't to set DEST");
                        }
                    }
                }
            }
		}

		public NSArray			getOtherDevice()
		{
            // Lists the devices the user can switch to, as dictionaries with DisplayName and ID
            // keys. BlackBerry devices are never listed, Windows devices are hidden in Erase mode,
            // and devices already in the relevant slots are skipped. For example, in Backup mode
            // with phone A as source and phone B also connected, only B is returned. In Invalid
            // mode the result is null.
            if (currentMode != TransMode.Invalid)
            {
                IMobileDevice[] devices = DeviceManager.Devices.ToArray();
                NSMutableArray selectArray = new NSMutableArray();
                foreach (IMobileDevice item in devices)
                {
                    if (item.DeviceInfo.OSPlatform == MobilePlatformID.BlackBerry)
                    {
                        continue;
                    }
                    if (currentMode == TransMode.Erase && item.DeviceInfo.OSPlatform == MobilePlatformID.Windows)
                    {
                        continue;
                    }
                    if (currentMode == TransMode.OneClick)
                    {
                        if (sourceDeviceControl.Device == item)
                        {
                            continue;
                        }
                        if (destDeviceControl.Device == item)
                        {
                            continue;
                        }
                    }
                    else if (currentMode == TransMode.Backup || currentMode == TransMode.Erase)
                    {
                        if (sourceDeviceControl.Device == item)
                        {
                            continue;
                        }
                    }
                    else if (currentMode == TransMode.Restore)
                    {
                        if (destDeviceControl.Device == item)
                        {
                            continue;
                        }
                    }

                    Object[] objs = { item.DeviceInfo.DisplayName, item.Connection.DeviceInfo.Id };
                    string[] keys = { "DisplayName", "ID" };
                    selectArray.Add(NSDictionary.FromObjectsAndKeys(objs, keys));
                }
                return selectArray;
            }
            return null;
		}

		public void				AddBlackBerryBackupSearchPath(NSString searchPath)
		{
			restoreControl.btnAddFilePath_Click(searchPath);
		}

		public void				DeleteBackupFile(NSDictionary deleteFile)
		{
			restoreControl.tsMenuDelete_Click(deleteFile);
            UpdateCopyStatus();
		}

		public void				ChangeiTunesMusicSelects(NSArray selects)
		{
			restoreControl.PlayListItemCheckEvent(selects);
		}

		#region Device Manage events...
        /// <summary>
        /// Stops the BlackBerry check from running repeatedly. It is set once a BlackBerry is found
        /// in OneClick mode, and cleared when no other one remains after a removal or when OneClick
        /// is entered again.
        /// </summary>
        bool blackberryNavShowed = false;

        private void OnUnsupportDeviceInserted(IUSBDeviceBaseInfo deviceInfo)
        {
            if (deviceInfo != null)
            {
                // BlackBerry devices arrive as unsupported devices, and the search for them runs
                // on the thread pool.
                if (deviceInfo.OSPlatform == MobilePlatformID.BlackBerry)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(FindBlcakBerryDevice));
                }
            }
        }

        private void OnUnsupportDeviceRemoved(IUSBDeviceBaseInfo deviceInfo)
        {
            if (deviceInfo != null)
            {
                if (deviceInfo.OSPlatform == MobilePlatformID.BlackBerry)
                {
                    // The removed device is passed as the exclusion, so the flag resets only when
                    // no other BlackBerry remains in the unsupported list.
                    if (!CheckHasBlackBerryDevice(deviceInfo))
                    {
                        blackberryNavShowed = false;
                    }
                }
            }
        }

        private void FindBlcakBerryDevice(object param)
        {
            // Runs its check only in OneClick mode, while no copy is being set up and before a
            // BlackBerry has already been found.
            if (currentMode == TransMode.OneClick && !isCopying && !blackberryNavShowed)
            {
                if (CheckHasBlackBerryDevice(null))
                {
                    blackberryNavShowed = true;
                }
            }
        }

        private bool CheckHasBlackBerryDevice(IUSBDeviceBaseInfo excludeDevice)
        {
            // Linear scan of ConnectionHub.UnsupportDevices comparing by reference. A null
            // excludeDevice excludes nothing.
            bool result = false;
            foreach (IUSBDeviceBaseInfo device in ZALRELIN.Device.Management.ConnectionHub.UnsupportDevices)
            {
                if ((device != excludeDevice) && (device.OSPlatform == MobilePlatformID.BlackBerry))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Device count shown in the UI, with BlackBerry devices left out, and Windows devices also
        /// left out when counted in Erase mode.
        /// </summary>
        private int deviceInsertCount = 0;
		private void OnDeviceInserted(IMobileDevice device)
		{
			Console.WriteLine("OnDeviceInserted... " + device.DeviceInfo.SerialNumber);
			// Devices already in either slot are ignored. The rest go to the thread pool, where
			// SafeDeviceInserted checks the slots again because they may have changed in between.
			if (device != destDeviceControl.Device &&
			    device != sourceDeviceControl.Device)
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(SafeDeviceInserted), device);
			}
		}

		private void OnDeviceRemoved(IMobileDevice device)
		{
			Console.WriteLine("OnDeviceRemoved...");
			// Every removal is queued, even for a device in neither slot, because
			// SafeDeviceRemoved also refreshes the count and re-runs auto-placement.
			ThreadPool.QueueUserWorkItem(new WaitCallback(SafeDeviceRemoved), device);
		}

		private void SafeDeviceInserted(object state)
		{
			// Places a new device by mode: OneClick fills destination then source, Backup fills
			// source and builds the backup-file destination, Restore fills destination, and Erase
			// fills source. Any exception is swallowed, which leaves slots as they were at that
			// point and skips the count update.
			IMobileDevice device = state as IMobileDevice;
            if (device.DeviceInfo.OSPlatform != MobilePlatformID.BlackBerry)
            {
                if (device != destDeviceControl.Device && device != sourceDeviceControl.Device)
                {
                    try
                    {
                        Console.WriteLine("SafeDeviceInserted... " + device.DeviceInfo.SerialNumber);
                        if (currentMode == TransMode.OneClick)
                        {
                            if (destDeviceControl.Device == null)
                            {
                                destDeviceControl.Device = device;
                            }
                            else if (sourceDeviceControl.Device == null)
                            {
                                sourceDeviceControl.Device = device;
                            }
                        }
                        else if (currentMode == TransMode.Backup)
                        {
                            if (sourceDeviceControl.Device == null)
                            {
                                sourceDeviceControl.Device = device;
                                destDeviceControl.Device = BackupFileManager.CreateDevice(device);
                            }
                        }
                        else if (currentMode == TransMode.Restore)
                        {
                            if (destDeviceControl.Device == null)
                            {
                                destDeviceControl.Device = device;
                            }
                        }
                        else if (currentMode == TransMode.Erase)
                        {
                            if (device.DeviceInfo.OSPlatform != MobilePlatformID.Windows)
                            {
                                // During a wipe, an iOS device that reappears is reconnected and
                                // its info loaded. If its PSN matches the device being wiped,
                                // compared case-insensitively, it replaces the old object and the
                                // wipe controller is pointed at it. The method returns without
                                // updating the count in either case.
                                if (seController != null && seController.getDeviceisWipeState())
                                {
                                    if (sourceDeviceControl.Device != null && device.DeviceInfo.OSPlatform == MobilePlatformID.iOS)
                                    {
                                        DeviceConnectionHelper.Connect(device.Connection);
                                        device.DeviceInfo.Load(null, null).WaitDone();
                                        if (device.Connection.DeviceInfo.PSN.ToLower() == sourceDeviceControl.Device.Connection.DeviceInfo.PSN.ToLower())
                                        {
                                            sourceDeviceControl.Device = device;
                                            seController.SEControl_setPara(device, transUI, WipeLevel.High);
                                            seController.SEControl_WipingDeviceConnect(this, EventArgs.Empty);
                                        }
                                    }
                                    return;
                                }
                                else
                                {
                                    if (sourceDeviceControl.Device == null)
                                    {
                                        sourceDeviceControl.Device = device;
                                    }
                                }

                            }
                        }
                        // Example: three devices with one BlackBerry give 2. In Erase mode, if one
                        // of the remaining two is a Windows device, the second loop brings the
                        // count to 1 and the flip control stays enabled.
                        deviceInsertCount = DeviceManager.Devices.Count;

                        foreach (var item in DeviceManager.Devices)
                        {
                            if (item.DeviceInfo.OSPlatform == MobilePlatformID.BlackBerry)
                            {
                                deviceInsertCount--;
                                Console.WriteLine("insert blackberry device do not add count");
                            }
                        }

                        Console.WriteLine("after Inserted device count = {0}", deviceInsertCount);
                        if (transUI != null)
                        { 
                            if (currentMode == TransMode.Erase)
                            {
                                foreach (var item in DeviceManager.Devices)
                                {
                                    if (item.DeviceInfo.OSPlatform == MobilePlatformID.Windows)
                                    {
                                        deviceInsertCount--;
                                        Console.WriteLine("in eraseMode insert Windows device do not add count");
                                    }
                                }
                                
                            }
                            transUI.ChangeMobieConnectCount(deviceInsertCount);
                            transUI.ChangeFlipEnabled((deviceInsertCount > 0));
                        }
                    }
                    catch (System.Exception)
                    {
				    }  
				}
			}
		}

        private void SafeDeviceRemoved(object state)
        {
            IMobileDevice device = state as IMobileDevice;
            Console.WriteLine("SafeDeviceRemoved...");
            try
            {
                // Ignores removals while an iOS source is being wiped, because that device
                // disappears during its restart. The guard has its own try, so a failure inside it
                // still lets the normal removal run.
                if (sourceDeviceControl != null && sourceDeviceControl.Device != null &&
                    sourceDeviceControl.Device.DeviceInfo.OSPlatform == MobilePlatformID.iOS)
                {
                    if (seController != null)
                    {
                        if (seController.getDeviceisWipeState())
                        {
                            return;
                        }
                    }
                }
            }
            catch
            {
            }
            try
            {
                // Clears whichever slot held the device, along with the matching statistician
                // side. Losing the destination also drops the clear-before-transfer choice.
                if (sourceDeviceControl.Device == device)
                {
                    sourceDeviceControl.Device = null;
                    transStatistician.Device = null;
                }
                else if (destDeviceControl.Device == device)
                {
                    destDeviceControl.Device = null;
                    transStatistician.OppositeDevice = null;
                    bClearDestinationMobile = false;
                    transUI.ChangeDestinationClearState(false);
                }

                // This count includes BlackBerry devices, but AutoHostDevices on the next line
                // recomputes it without them before the values below reach the UI.
                deviceInsertCount = DeviceManager.Devices.Count;

                AutoHostDevices();
                if (seController != null)
                {
                    // The wipe controller is told about every removal, whichever device it was.
                    seController.deviceDisConnectWhenWipe();
                }

                Console.WriteLine("after Remove device count = {0}", deviceInsertCount);
                if (transUI != null)
                {
                    transUI.ChangeMobieConnectCount(deviceInsertCount);
                    transUI.ChangeFlipEnabled((deviceInsertCount > 0));
                }
            }
            catch (System.Exception)
            {
            }  
        }
		#endregion

		private void SetControlOppsiteDevice(IMobileDevice sourceOppositeDevice, IMobileDevice destOppositeDevice)
		{
		}

		public void AutoHostDevices()
		{          
            // Fills empty slots from connected non-BlackBerry devices according to the mode and
            // refreshes the count shown in the UI. OneClick may fill both slots in one pass;
            // Backup, Restore and Erase stop after placing one device.
            var devices = DeviceManager.Devices.ToArray();
            List<IMobileDevice> list = new List<IMobileDevice>();
            foreach (var item in devices)
            {          
                if (item.DeviceInfo.OSPlatform != MobilePlatformID.BlackBerry)
                {
                    list.Add(item);
				}
            }
	
			var devicesNoBB = list.ToArray();
            // More than two non-BlackBerry devices means there are extras beyond the pair. With
            // three phones in OneClick, the one left over after both slots are filled is reported
            // as ThirdDevice.
            bool isMultipleDevices = devicesNoBB.Length > 2;
			int multipleDeviceIndex = 0;
			deviceInsertCount = DeviceManager.Devices.Count;

			foreach (var item in DeviceManager.Devices)
			{
				if (item.DeviceInfo.OSPlatform == MobilePlatformID.BlackBerry)
				{
					deviceInsertCount--;
					Console.WriteLine("insert blackberry device do not add count");
				}
			}
			if (transUI != null)
			{
				transUI.ChangeMobieConnectCount(deviceInsertCount);
				transUI.ChangeFlipEnabled((deviceInsertCount > 0));
			}

            foreach (IMobileDevice connected in devicesNoBB)
			{
				if (currentMode == TransMode.OneClick)
				{
                    if (connected.DeviceInfo.OSPlatform != MobilePlatformID.Unknown)
                    {
						multipleDeviceIndex++;                  
						// The destination is filled first while its page is Welcome. The current
						// source is skipped, and so is an iCloud device while no source exists, so
						// that such a device falls through to the source check below.
						if (destDeviceControl.CurrentPage == ConnectionPageType.Welcome)
						{
							bool isICloudDevice = (sourceDeviceControl.Device == null && connected.DeviceInfo.OSPlatform == MobilePlatformID.iCloud);
							if (!isICloudDevice && sourceDeviceControl.Device != connected)
							{
								if (destDeviceControl.Device == null)
								{
									destDeviceControl.Device = connected;
									// continue stops the device just placed as destination from
									// also being offered to the source slot.
									continue;
								}
							}
						}
						if (sourceDeviceControl.CurrentPage == ConnectionPageType.Welcome
							&& destDeviceControl.Device != connected
							&& sourceDeviceControl.Device == null)
						{
							sourceDeviceControl.Device = connected;
						}
						else if (isMultipleDevices)
						{

							ProductClient.AutoCreatedIncreaseDataCollect("ThirdDevice", connected.DeviceInfo.Manufacturer + "_" + connected.DeviceInfo.Model);
						}
					}
				}
				else if (currentMode == TransMode.Backup)
				{
					if (sourceDeviceControl.CurrentPage == ConnectionPageType.Welcome)
					{
						if (sourceDeviceControl.Device == null)
						{
							sourceDeviceControl.Device = connected;
							SetControlOppsiteDevice(destDeviceControl.Device, sourceDeviceControl.Device);
							if (sourceDeviceControl.Device != null)
							{
								// Backup mode pairs the new source with a backup-file destination
								// and switches that side to its Info page.
								destDeviceControl.Device = BackupFileManager.CreateDevice(sourceDeviceControl.Device);
								destDeviceControl.CurrentPage = ConnectionPageType.Info;
							}
							break;
						}
					}
				}
				else if (currentMode == TransMode.Restore)
				{
					if (destDeviceControl.CurrentPage == ConnectionPageType.Welcome)
					{
						if (destDeviceControl.Device == null)
						{
							destDeviceControl.Device = connected;
							SetControlOppsiteDevice(connected, sourceDeviceControl.Device);
							break;
						}
					}
				}
                else if (currentMode == TransMode.Erase)
                {
                    if (connected.DeviceInfo.OSPlatform != MobilePlatformID.Windows)
                    {
                        // A device recorded in shouldEraseDevice wins over the first eligible
                        // device and is consumed after one use.
                        if (shouldEraseDevice != null)
                        {
                            sourceDeviceControl.Device = shouldEraseDevice;
                            shouldEraseDevice = null;
                            break;
                        }
                        else
                        {
                            if (sourceDeviceControl.CurrentPage == ConnectionPageType.Welcome)
                            {
                                if (sourceDeviceControl.Device == null)
                                {
                                    sourceDeviceControl.Device = connected;
                                    SetControlOppsiteDevice(destDeviceControl.Device, sourceDeviceControl.Device);
                                    break;
                                }
                            }
                        }
                    }

                }
            }
		}
        
		private void LoadStatisticsInfo(bool forceReload)
		{
            // When the source restarted during a transfer, the reload is forced once and the
            // device is removed from the list, so later calls use the caller's flag again.
            if (rebootDevices.Contains(sourceDeviceControl.Device)) {
                forceReload = true;
                rebootDevices.Remove(sourceDeviceControl.Device);
            }
        
			if (transStatistician != null)
			{              
				transStatistician.Device = sourceDeviceControl.Device;
				transStatistician.OppositeDevice = destDeviceControl.Device;

                // try load contents
                transStatistician.LoadStatisticsInfo(destDeviceControl.Device, forceReload);
			}
		}

		private void LoadMusicStaticsInfo(bool forceReload)
		{
			if (transStatistician != null)
			{
				transStatistician.LoadMusicStatisticsInfo(destDeviceControl.Device , forceReload);
			}
		}

        private void ResetStatisticsInfo(bool forced)
		{
			// The statistician is pointed at the current pair only for the reset and detached
			// afterwards. It therefore holds no devices until the next LoadStatisticsInfo.
			if (transStatistician != null)
			{
				transStatistician.Device = sourceDeviceControl.Device;
				transStatistician.OppositeDevice = destDeviceControl.Device;

				transStatistician.ResetStatisticsInfo(forced);

				transStatistician.Device = null;
				transStatistician.OppositeDevice = null;
				Loger.WriteLine("ResetStatisticsInfo", LogLevel.Info);
			}
		}

		private void UpdateCopyStatus()
		{
            // Copy is enabled only when statistics are loaded, both slots show the Info or
            // winphone page, and at least one content item is checked. A source still on its
            // Welcome page, for instance, keeps the button disabled whatever is selected.
            bool enabled = transStatistician.StatLoaded &&
                ((sourceDeviceControl.CurrentPage == ConnectionPageType.Info || sourceDeviceControl.CurrentPage == ConnectionPageType.winphone)
                    && (destDeviceControl.CurrentPage == ConnectionPageType.Info || destDeviceControl.CurrentPage == ConnectionPageType.winphone));
            if (enabled)
            {
                // at least has copy set
                bool haveCopy = transStatistician.HaveCopy;
                enabled &= haveCopy;
            }

			if (transUI != null)
				transUI.ChangeStartCopyEnabled(enabled);
		}

		// Source Device Event Callbacks...
		private void OnSourceDeviceChanged(object sender, System.EventArgs e)
		{
            // Only a cleared source is handled here; a new source is handled once it finishes
            // loading.
            if (sourceDeviceControl.Device == null)
            {
                ResetStatisticsInfo(false);
            }
		}

		private void OnSourceDeviceLoaded(object sender, System.EventArgs e)
		{
            // The statistics load runs on the main thread and this call waits for it. In Erase
            // mode the start button is enabled as soon as a source loads, and storage information
            // is requested asynchronously.
            InvokeOnMainThread(() =>
            {
                if (currentMode != TransMode.Erase)
                {
                    LoadStatisticsInfo(false);
                    UpdateCopyStatus();
                }
            });
            if (currentMode == TransMode.Erase &&  sourceDeviceControl.Device != null)
            {
                SetControlOppsiteDevice(destDeviceControl.Device, sourceDeviceControl.Device);
                transUI.ChangeStartCopyEnabled(true);
                sourceDeviceControl.Device.StorageInfos.Load(this.GetStorageInfosCompletedHandler, null);
            }
		}
        private void GetStorageInfosCompletedHandler(object sender, SyncCompletedEventArgs e)
        {
            try
            {
                // Reports capacity only if the mode is still Erase with a source present, since
                // either may have changed while storage loaded. Exceptions are swallowed and leave
                // the displayed capacity as it was.
                if (currentMode == TransMode.Erase && sourceDeviceControl.Device != null)
                {
                    IStorageSpaceInfos spaceInfos = sourceDeviceControl.Device.StorageInfos;
                    long total = spaceInfos.Card.Total;

                    // For Android with major version up to 4 and minor below 4 the external card
                    // is added: 4.3 qualifies, while 4.4 and 5.0 do not.
                    if (sourceDeviceControl.Device.DeviceInfo.OSPlatform == MobilePlatformID.Android && 
                        (sourceDeviceControl.Device.DeviceInfo.OSVersionCode.Major <= 4 && sourceDeviceControl.Device.DeviceInfo.OSVersionCode.Minor < 4))
                    {
                        total += spaceInfos.ExternalCard != null ? spaceInfos.ExternalCard.Total : 0;
                    }
					
					transUI.ChangeMobileTotalCapacity (MobileIdentifier.Source, total);
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void OnSourceDeviceDisConnected(object sender, System.EventArgs e)
		{
            // The reset is posted without waiting, while the Erase-mode disable below runs at once
            // on the calling thread.
            BeginInvokeOnMainThread(() => 
                {
                    ResetStatisticsInfo(false);
                    UpdateCopyStatus();
                });

            if (currentMode == TransMode.Erase && sourceDeviceControl.Device != null)
            {
                transUI.ChangeStartCopyEnabled (false);
            }
		}

		// * Dest Device Event Handlers Here...
		private void OnDestDeviceLoaded(object sender, System.EventArgs e)
		{
			System.Console.WriteLine("OnDestDeviceLoaded");
			InvokeOnMainThread(() =>
				{
					LoadStatisticsInfo(false);
					UpdateCopyStatus();
				});
		}

		private void OnDestDeviceDisConnected(object sender, System.EventArgs e)
		{
			InvokeOnMainThread(() =>
				{
					UpdateCopyStatus();
				});

            // In Backup mode a lost destination is rebuilt from the source, because that
            // destination is derived from it. With no source it is cleared.
            if(currentMode == TransMode.Backup){
                if (sourceDeviceControl.Device != null)
                {
                    destDeviceControl.Device = BackupFileManager.CreateDevice(sourceDeviceControl.Device);
                }
                else
                {
                    destDeviceControl.Device = null;
                }
            }
		}

		private void OnDestDeviceChanged(object sender, System.EventArgs e)
		{
			// A destination change reloads statistics for the new pair on the main thread, and
			// this call waits for it.
			InvokeOnMainThread(() =>
				{
					LoadStatisticsInfo(false);
					UpdateCopyStatus();
				});
		}

		// * Statistician Events Handler Here...
		private void OnDeviceContentsLoaded(object sender, System.EventArgs e)
		{
			InvokeOnMainThread(() =>
				{
					UpdateCopyStatus();
				});
		}

		private void ExchangeDevice(Object state)
		{
			// Swaps the two slot objects and moves the handlers with them: the old source loses
			// the source handlers and the new source gains them, and likewise for the destination.
			// Both slots must hold DeviceConnectController instances, since the casts below are
			// dereferenced.
			Console.WriteLine("ExchangeDevice...");

			// basic swap device
			IConnectControl tempControl = sourceDeviceControl;
			IConnectControl tempOppsite = destDeviceControl;
			sourceDeviceControl = tempOppsite;
			destDeviceControl = tempControl;

			// Setup events posuing
			tempControl.DeviceChanged -= OnSourceDeviceChanged;
			tempControl.DeviceLoaded -= OnSourceDeviceLoaded;
			tempControl.DeviceDisConnected -= OnSourceDeviceDisConnected;
			sourceDeviceControl.DeviceChanged += OnSourceDeviceChanged;
			sourceDeviceControl.DeviceLoaded += OnSourceDeviceLoaded;
			sourceDeviceControl.DeviceDisConnected += OnSourceDeviceDisConnected;

			tempOppsite.DeviceChanged -= OnDestDeviceChanged;
			tempOppsite.DeviceLoaded -= OnDestDeviceLoaded;
			tempOppsite.DeviceDisConnected -= OnDestDeviceDisConnected;
			destDeviceControl.DeviceChanged += OnDestDeviceChanged;
			destDeviceControl.DeviceLoaded += OnDestDeviceLoaded;
			destDeviceControl.DeviceDisConnected += OnDestDeviceDisConnected;

			// fill deviceTypes
			DeviceConnectController deviceControl = sourceDeviceControl as DeviceConnectController;
			DeviceConnectController destControl = destDeviceControl as DeviceConnectController;
			// deviceType follows the slot, not the object, so whichever controller now sits in the
			// source slot reports itself as Source.
			deviceControl.deviceType = DeviceTypes.Source;
			destControl.deviceType = DeviceTypes.Destination;

            deviceControl.RefreshUI();
            destControl.RefreshUI();

            // Statistics are rebuilt for the swapped pair, and the clear-destination choice is
            // dropped because it was made for the previous destination.
            ResetStatisticsInfo(false);
            LoadStatisticsInfo(false);
			UpdateCopyStatus();
			bClearDestinationMobile = false;
			transUI.ChangeDestinationClearState (bClearDestinationMobile);
		}

		public void SetClearDestination(bool bClear)
		{
			// Turning clearing on with content selected asks the user through ClearDataAlert and
			// enables it only on a result of 1. With nothing selected it is enabled without
			// asking, and turning it off never prompts.
			bool bActive = false;
			if (bClear)
			{
                NSArray selectArray = GetSelectedContent();
                if(selectArray.Count > 0){

                    // This branch expects a destination device, since its display name is read for
                    // the alert.
                    string deviceName = destDeviceControl.Device.DeviceInfo.DisplayName;

                    int nRet = transUI.ClearDataAlert(selectArray, deviceName);
                    if (nRet == 1)
                    {
                        bActive = true;
                    }
                }else{
                    bActive = bClear;
                }
			}

			bClearDestinationMobile = bActive;
			transUI.ChangeDestinationClearState(bActive);
		}

		#region UI Actions...
		public void btnExchange_Click(object sender, EventArgs e)
		{
			// The swap runs on the thread pool, so the click handler returns before the devices
			// have changed.
			ThreadPool.QueueUserWorkItem(new WaitCallback(ExchangeDevice));
		}

		public void					ReConnectDevice(DeviceTypes type)
		{
			if (type == DeviceTypes.Destination)
			{
				var destControl = destDeviceControl as DeviceConnectController;
				destControl.TryConnectDevice();
			}
			else
			{
				var sourceControl = sourceDeviceControl as DeviceConnectController;
				sourceControl.TryConnectDevice();
			}
		}

		public void					CancelConnectDevice(DeviceTypes type)
		{

			if (type == DeviceTypes.Destination)
			{
				var destControl = destDeviceControl as DeviceConnectController;
				destControl.CancelCurTask();
			}
			else
			{
				var sourceControl = sourceDeviceControl as DeviceConnectController;
				sourceControl.CancelCurTask();
			}
		}

		public void					SetTransContentEnabled(TransferContent content, bool enabled)
		{
			// Ignored when no source device exists. Otherwise the check state changes and copy
			// status is recomputed.
			if (sourceDeviceControl != null && sourceDeviceControl.Device != null)
			{
				transStatistician.SetTransferContentChecked(content, enabled);

				// update to global
				UpdateCopyStatus();
			}
		}

		public MobileSystemType		GetDeviceType(MobileIdentifier nMobileID)
		{
			// Only iOS and Android are told apart. Any other platform, a missing device or missing
			// DeviceInfo gives Unknown.
			MobileSystemType os = MobileSystemType.Unknown;

            if (nMobileID == MobileIdentifier.Destination)
            {
                if (destDeviceControl.Device != null && destDeviceControl.Device.DeviceInfo != null)
                {
                    if (destDeviceControl.Device.DeviceInfo.OSPlatform == MobilePlatformID.iOS)
                    {
                        os = MobileSystemType.iOS;
                    }
                    else if (destDeviceControl.Device.DeviceInfo.OSPlatform == MobilePlatformID.Android)
                    {
                        os = MobileSystemType.Android;
                    }
                }
            }
            else if (nMobileID == MobileIdentifier.Source)
            {
                if (sourceDeviceControl.Device != null && sourceDeviceControl.Device.DeviceInfo != null)
                {
                    if (sourceDeviceControl.Device.DeviceInfo.OSPlatform == MobilePlatformID.iOS)
                    {
                        os = MobileSystemType.iOS;
                    }
                    else if (sourceDeviceControl.Device.DeviceInfo.OSPlatform == MobilePlatformID.Android)
                    {
                        os = MobileSystemType.Android;
                    }
                }
            }

            return os;
		}

        public void ForceReloadDevice()
        {
            if (sourceDeviceControl.Device != null)
            {
                LoadStatisticsInfo(true);
            }
        }
        
		private TransferParam		GetTransferParam(bool isTrialVersion)
		{
			TransferParam param = transStatistician.GetTransferParam();
			// Trial copies never clear the destination, whatever bClearDestinationMobile says.
			param.CleanBeforeTransfer = isTrialVersion ? false : bClearDestinationMobile;
			return param;
		}

		private int ShowConfirmInfo()
		{
            // Missing devices show as empty names. The UI's answer is returned as is, and
            // btnCopy_Click goes ahead only on 1.
            string sourceDeviceName = String.Empty;
            string destDeviceName = String.Empty;
            if(sourceDeviceControl.Device != null){
                sourceDeviceName = sourceDeviceControl.Device.DeviceInfo.DisplayName;
            }
            if(destDeviceControl.Device != null){
                destDeviceName = destDeviceControl.Device.DeviceInfo.DisplayName;
            }
            return transUI.ConfirmContentAlert(sourceDeviceName, destDeviceName);
		}

        public NSString deviceInfo(IMobileDevice destDevice)
        {
            // Identifies the device by IMEI, falling back to the connection PSN when the IMEI is
            // empty. Returns null if both are empty.
            string psn = destDevice.DeviceInfo.IMEI;
            if (string.IsNullOrEmpty(psn))
            {
                Console.WriteLine("uniqueDeviceInfo: IEMI NULL");
				psn = destDevice.Connection.DeviceInfo.PSN;
            }

            if (!string.IsNullOrEmpty(psn))
            {
                Console.WriteLine("-----deviceInfo----"+psn);
                return new NSString(psn);
            }
            return null;
        }

        public NSArray usedDevieInfo()
        {
            NSMutableArray array = new NSMutableArray();
            // The store holds entries of the form ID:count separated by pipes, and only the IDs
            // are returned; 'A:2|B:1|' yields A and B. An empty store gives null rather than an
            // empty array.
            string k = LimitCommonUtil.GetDeviceInfosFromRegedit();
            if (string.IsNullOrEmpty(k))
            {
                return null;
            }
            string[] infos = k.Split(new char[] { '|' });
            foreach (string str2 in infos)
            {
                if (!string.IsNullOrEmpty(str2))
                {
                    string[] strArray2 = str2.Split(new char[] { ':' });
                    if (!string.IsNullOrEmpty(strArray2[0]))
                    {
                        array.Add(new NSString(strArray2[0]));
                    }
                }
            }
            return array;
        }

        private void saveDeviceInfo(bool IsRegistered)
        {
            // Increments the stored count for the destination's IMEI, or appends it with count 1.
            // Backup mode and a destination without an IMEI leave the store unchanged. Example:
            // 'A:2|B:1|' with IMEI B becomes 'A:2|B:2|', and with IMEI C becomes 'A:2|B:1|C:1|'.
            if(currentMode != TransMode.Backup){
                if (IsRegistered) // 注册成功
                {
                    IMobileDevice TransDestDevice = destDeviceControl.Device;
                    if (string.IsNullOrEmpty(TransDestDevice.DeviceInfo.IMEI))
                    {
                        Console.WriteLine("TransDestDevice.IMEI:" + TransDestDevice.DeviceInfo.IMEI);
                        return;
                    }
                    string vlues = LimitCommonUtil.GetDeviceInfosFromRegedit();
                    if (string.IsNullOrEmpty(vlues))
                    {
                        Console.WriteLine("saveDeviceInfo" + TransDestDevice.DeviceInfo.IMEI + ":" + 1 + "|");
                        LimitCommonUtil.SetDeviceInfosFromRegedit(TransDestDevice.DeviceInfo.IMEI + ":" + 1 + "|"); 
                    }
                    else
                    {
                        string[] array = vlues.Split('|');
                        StringBuilder sb = new StringBuilder();
                        bool flag = false;
                        foreach (string str2 in array)
                        {
                            if (!string.IsNullOrEmpty(str2))
                            {
                                string[] strArray2 = str2.Split(':');
                                if (strArray2[0] == TransDestDevice.DeviceInfo.IMEI)
                                {
                                    int num = int.Parse(strArray2[1]);
                                    num++;
                                    sb.Append(strArray2[0] + ":" + num + "|");
                                    flag = true;
                                }
                                else
                                {
                                    sb.Append(strArray2[0] + ":" + strArray2[1] + "|");
                                }
                            }
                        }
                        if (!flag)
                        {
                            sb.Append(TransDestDevice.DeviceInfo.IMEI + ":" + 1 + "|");
                        }
                        
                        Console.WriteLine("saveDeviceInfodest"+sb.ToString());
                        LimitCommonUtil.SetDeviceInfosFromRegedit(sb.ToString());
                    }

                }
            }
        }

        public void btnWipeData_prepare(object sender, EventArgs e, int nTaskID)
        {
           // Only when authStatusDevice returns 1 is a fresh wipe controller created and prepared
           // for the source device and task ID. It replaces and disposes any earlier one, and
           // btnWipeData_start later runs this same controller.
           AppDelegate cApp = NSApplication.SharedApplication.Delegate as AppDelegate;
           int authMode = cApp.authStatusDevice(null);

            if (authMode == 1)
            {
                if (seController != null)
                {
                    seController.Dispose();
                }
                seController = new SEControl();
                seController.eraseTaskID = nTaskID;
                seController.SEControl_setPara(sourceDeviceControl.Device, transUI, WipeLevel.High);
                seController.prepareWipeData();
            }
        }
        public void btnWipeData_start(object sender, EventArgs e)
        {
            AppDelegate cApp = NSApplication.SharedApplication.Delegate as AppDelegate;
            int authMode = cApp.authStatusDevice(null);

            // Start requires the same authorization result and a controller from
            // btnWipeData_prepare; without one it does nothing.
            if (authMode == 1)
            {
                if (seController != null)
                {
                    seController.SEControl_WipeData(this, EventArgs.Empty);
                }
            }
        }
        public void btnWipeData_stop(object sender, EventArgs e)
        {
            if(seController != null)
            seController.ForceClose();
        }

        /// <summary>
        /// 获取已绑定绑定设备信息 
        /// </summary>
        /// <returns></returns>
        public int getDeviceLimit()
        {
            // Compares the number of stored entries with the UI's limit, but only when the source
            // IMEI is non-empty and not already stored. Contains is a substring test, so an IMEI
            // found inside any stored text counts as stored. Example: limit 3, store
            // 'A:1|B:1|C:1|', new IMEI D gives three entries, so the alert shows and 1 is
            // returned.
            int timeLimit = 0;
            timeLimit = transUI.TransferLimitTimes();

            string vlues = LimitCommonUtil.GetDeviceInfosFromRegedit();
            
            if (!string.IsNullOrEmpty(vlues) && !string.IsNullOrEmpty(sourceDeviceControl.Device.DeviceInfo.IMEI) 
                && !vlues.Contains(sourceDeviceControl.Device.DeviceInfo.IMEI))
            {
                string[] usedCount = vlues.Split(new char[] { '|' },StringSplitOptions.RemoveEmptyEntries);
                if (usedCount.Length >= timeLimit)
                {
                    transUI.CommonAlertWithString(TransferAlertID.MessageMaxBandedDevice, timeLimit.ToString());
                    return 1;
                }
                return 0;
            }
            return 0;
        }        

		public void btnCopy_Click(object sender, EventArgs e)
		{
			// Runs a copy in this order: check the backup directory, send usage counters, decide
			// authorization and trial status, show trial or account-limit alerts, confirm
			// clearing, then build and start a TransferController. isCopying is reset on each
			// early return and at the end.
			isCopying = true;
            string backupPath;
            if (currentMode == TransMode.Backup)
            {
                backupPath = ZalrelinConfig.AppConfig.Backup.LastestDiretory;
                // An empty directory skips the write check and lets the copy continue.
                if (!string.IsNullOrEmpty(backupPath) && !TransferUtils.CheckDiretoryCanWrite(backupPath))
                {
                    isCopying = false;
                    return;
                }
            }
            CBSDataCollectTransInfo();
            
            bool isAuth = true;
            bool isTrial = true;
            bool isPhoneViewTrial = false;
            int Limit = int.MaxValue;

            AppDelegate cApp = NSApplication.SharedApplication.Delegate as AppDelegate;
			cApp.SetRegisterPlace (FunctionOrderFrontPlace.Transfer);
            cApp.SetBuyPlace(FunctionOrderFrontPlace.Transfer);
            int authMode = 1;
            isAuth = cApp.IsAuth();
            // A MassStorage destination keeps authMode at 1 and counts as a trial. The destination
            // must be non-null here because it is dereferenced just below.
            if (destDeviceControl.Device != null && destDeviceControl.Device.Connection.Mode != DeviceConnectionMode.MassStorage)
                authMode = cApp.authStatusDevice(deviceInfo(destDeviceControl.Device));
            
            isTrial = (destDeviceControl.Device.Connection.Mode == DeviceConnectionMode.MassStorage);
            // Unregistered users with a device destination see the trial-limit sheet, and a result
            // of 1 records that a trial copy was attempted.
            if (!isAuth && destDeviceControl.Device.Connection.Mode != DeviceConnectionMode.MassStorage)
            {
                bool isContactEnabled = transStatistician.CanCopyContacts;
                if (destDeviceControl.Device.DeviceInfo != null && destDeviceControl.Device.DeviceInfo.OSPlatform == MobilePlatformID.Windows)
                {
                    isContactEnabled = false;
                }
                
                trialWnd = transUI.TrialLimitWindow;
                // Hooking WillClose lets ModalWindowWillClose end this sheet with the UI's status
                // code when trialWnd closes.
                trialWnd.WillClose += new EventHandler(ModalWindowWillClose);
                TransferUIUtil.SharedInstance().DocWindow = transUI.ConnectWindow;
                transUI.collect("Buy_Behaviour", "BuyModule_Trail", "Clone", null);
                int nRet = TransferUIUtil.SharedInstance().ShowWindowSheetForrespond(trialWnd);
                if (isAuth)
                {
                    Limit = int.MaxValue;
                }
                else
                {
                    if (nRet == 1)
                    {
                        hasTryCopyInTrial = true;
                        isTrial = true; 
                    }
                }
                Console.WriteLine("Trial Limit is closed! + nRet is {0} , free trial is {1}, registered is {2} ", nRet,isTrial,isAuth);
                trialWnd = null;
            }
            else
            {
                // authMode 4 and 5 each raise their own account-limit alert and abort the copy,
                // unless the destination is MassStorage.
                if (authMode == 4 || authMode == 5)
                {
                    if(destDeviceControl.Device.Connection.Mode != DeviceConnectionMode.MassStorage){
                        if (authMode == 4)
                            transUI.runWAFLimitAlert(TransferAlertID.Alert_AccountDeviceOut);
                        else
                            transUI.runWAFLimitAlert(TransferAlertID.Alert_AccountEmailOut);            
                        isCopying = false;
                        return;
                    }
                }
            }
            if (!transStatistician.HaveCopy)
            {
                Console.WriteLine("source device does not have copy contents selected!");
                isCopying = false;
                return;
            }

            // Goes ahead when the user is registered or in trial. An unregistered user who did not
            // accept the trial sheet reaches the end with nothing started.
            if (isAuth || isTrial)
            {
                // if set clear, transUI alert now.
                int alertRet = 1;
                if (bClearDestinationMobile)
                {
                    alertRet = ShowConfirmInfo();
                }

                if (alertRet == 1)
                {
                    // create transfer controller
                    destDeviceControl.Device.Connection.Shutdowning -= Device_Shutdowning;
                    destDeviceControl.Device.Connection.Shutdowning += Device_Shutdowning;
                    if (transferCtl != null)
                    {
                        transferCtl = null;
                    }
                    // A new controller is built for each copy, and the trial flag also disables
                    // clearing through GetTransferParam.
                    transferCtl = new TransferController(destDeviceControl.Device, sourceDeviceControl.Device, 
                        GetTransferParam(isTrial), Limit, transUI);
                    transferCtl.currentMode = currentMode;
                    int startTransRet = transferCtl.StartTransfer();

                    // collect...
                    if (startTransRet == 1){
                        IMobileDevice srcDevice = null;
                        IMobileDevice dstDevice = null;
                        try
                        {
                            srcDevice = sourceDeviceControl.Device;
                            dstDevice = destDeviceControl.Device;
                        }
                        catch
                        {
                            srcDevice = null;
                            dstDevice = null;
                        }

                        if (dstDevice != null && currentMode != TransMode.Backup)
                        {
							cApp.authWithDeviceID(deviceInfo(dstDevice));
                        }
                        
                        if (srcDevice != null && dstDevice != null)
                        {
                            RecommendType recomment = RecommendType.None;
                            
                            MobilePlatformID srcOs = srcDevice.DeviceInfo.OSPlatform;
                            MobilePlatformID desOs = dstDevice.DeviceInfo.OSPlatform;
                            // The recommendation prefers the destination's platform and falls back
                            // to the source's. A Windows source with an Android destination gives
                            // Android, and an Android source with a Windows destination also gives
                            // Android.
                            if (desOs == MobilePlatformID.iOS)
                            {
                                recomment = RecommendType.iOS;
                            }
                            else if (desOs == MobilePlatformID.Android)
                            {
                                recomment = RecommendType.Android;
                            }
                            else if (srcOs == MobilePlatformID.iOS)
                            {
                                recomment = RecommendType.iOS;
                            }
                            else if (srcOs == MobilePlatformID.Android)
                            {
                                recomment = RecommendType.Android;
                            }
                            if (!isAuth || recomment != RecommendType.None)
                            {
                                if (!isAuth && !isPhoneViewTrial)
                                {
									cApp.SetRegisterPlace(FunctionOrderFrontPlace.TransferWithRecommond);
									cApp.SetBuyPlace(FunctionOrderFrontPlace.TransferWithRecommond);
                                    cApp.Register.ShowRegisterSheet(transUI.ConnectWindow);
                                }
                            }
                        }
                        
                    }
                    
					// A MassStorage destination is disconnected after the start. If the start did
					// not return 1, the file named by its connection ID is deleted, and with no
					// source the UI states are reset on the main thread.
					if (destDeviceControl.Device != null && destDeviceControl.Device.Connection.Mode == DeviceConnectionMode.MassStorage) {
						string connectionIdString = destDeviceControl.Device.Connection.DeviceInfo.Id;
						destDeviceControl.Device.Connection.DisConnect (null, null);
						if (startTransRet != 1) {
							File.Delete (connectionIdString);
							if (sourceDeviceControl.Device == null) {
								BeginInvokeOnMainThread (() => {
									transUI.ChangeMobileState (MobileIdentifier.Destination, MobileState.Monopolize);
									transUI.ChangeMobileState (MobileIdentifier.Source, MobileState.Normal);
								});
							}
						}
					}
                    if (isPhoneViewTrial)
                    {
                        shouldEraseDevice = sourceDeviceControl.Device;
                        transUI.modeChanged(TransMode.Erase, RestoreMode.Unassigned);
                    }
                    else
                    {
                        shouldEraseDevice = null;
                    }
                }
            }
            isCopying = false;
		}
        private void Device_Shutdowning(object sender, DeviceShutdowningEventArgs e)
        { 
            // Records devices whose connection announces a restart that was not cancelled, so the
            // next LoadStatisticsInfo for that source forces a reload. The sender is taken as the
            // device, and duplicates are not added.
            if (e.Kind == DeviceShutdownKind.Restart && !e.Cancel)
            {
                if(!rebootDevices.Contains(sender as IMobileDevice)){
                    rebootDevices.Add(sender as IMobileDevice);
                }
            }

        }
        public void StopTransfer()
        {
            // While a transfer is working, the user must confirm the stop. It is cancelled only on
            // 1 and only if it has not completed in the meantime; otherwise the UI is told to
            // continue. With no transfer working, the transfer window closes directly.
            if (transferCtl != null && transferCtl.CurrentState == TransferWorkState.Working)
            {
                transUI.SetTranferState(TransferState.WantToStop);

                int ret = transUI.CommonAlert(TransferAlertID.StopTransferAlert);
                if (ret == 1 && transferCtl.CurrentState != TransferWorkState.Completed)
                {
                    transUI.SetTranferState(TransferState.Cancelling);
                    transferCtl.CancelTransfer();
                    transferCtl = null;
                }
                else
                {
                    transUI.SetTranferState(TransferState.ContinueTransfer);
                }
            }
            else
            {
                // close directly.
                transUI.TransferWindow.Close();
            }
        }

		public void					ShowTrialRegistWindow(NSWindow registWnd)
		{
            // RunModalForWindow blocks until the registration window's modal session ends. If the
            // trial sheet is still up and registration succeeded, closing it ends that sheet
            // through ModalWindowWillClose.
            NSApplication.SharedApplication.RunModalForWindow(registWnd);

            AppDelegate cApp = NSApplication.SharedApplication.Delegate as AppDelegate;
            if (trialWnd != null && cApp.IsAuth())
            {
                trialWnd.Close();
            }
		}

        private void ShowRecommondWindow(RecommendType rcType)
        {
            if (rcType == RecommendType.None)
            {
                return;
            }

            NSWindow wnd = null;
            if (rcType == RecommendType.Android)
            {
                wnd = transUI.AndroidRecommendationWindow;
            }
            else if (rcType == RecommendType.iOS)
            {
                wnd = transUI.iOSRecommendationWindow;
            }

            if (wnd != null)
            {
                TransferUIUtil.SharedInstance().DocWindow = transUI.ConnectWindow;
                TransferUIUtil.SharedInstance().ShowWindowSelector(wnd);
            }
        }

        private void CBSDataCollect() 
        {
            // Both devices must be present and both configured paths non-empty, and
            // BackupDirectories needs at least one entry.
            if (sourceDeviceControl.Device == null || destDeviceControl.Device == null)
                return;

            string desktopPath = ZalrelinConfig.AppConfig.Backup.DefaultDirectory;
            string backupPath = ZalrelinConfig.AppConfig.Backup.BackupDirectories[0];
            if (string.IsNullOrEmpty(desktopPath) || string.IsNullOrEmpty(backupPath))
            {
                return;
            }
            string CollectKey = string.Empty;
            // In Backup mode it reports whether the backup directory equals the default one,
            // compared case-insensitively.
            if (currentMode == TransMode.Backup)
            {
                if (desktopPath.Equals(backupPath, StringComparison.InvariantCultureIgnoreCase))
                {
                     CollectKey = "DefaultBackupPlace";
                }
                else
                {
                     CollectKey = "ChangeBackupPlace";
                }
                ProductClient.CommIncreaseDataCollect("BackupPlace", CollectKey);
            }
            // In OneClick mode it reports whether some backup's name contains the source's display
            // name, whether other backups exist, or whether there are none.
            if (currentMode == TransMode.OneClick)
            {

                CollectKey = string.Empty;
                bool exit = false;
                foreach (IBackupFileInfo item in ZALRELIN.Device.Backup.Archive.BackupFileManager.GetFiles())
                {
                    BackupFileInfo bkInfo = (BackupFileInfo)item;
					
                    if (!string.IsNullOrEmpty(sourceDeviceControl.Device.DeviceInfo.DisplayName) &&
                        bkInfo.Name.Contains(sourceDeviceControl.Device.DeviceInfo.DisplayName))
                    {
                        exit = true;
                        break;
                    }
                }

                if (exit)
                {
                    CollectKey = "SameSourcePhone";
                }
                else
                {
                    if (ZALRELIN.Device.Backup.Archive.BackupFileManager.GetFiles().Length>0)
                    {
                        CollectKey = "DifferentSourcePhone";
                    }
                    else
                    {
                        CollectKey = "NoBackupOneClick";
                    }
                }

                if (!string.IsNullOrEmpty(CollectKey))
                {
                    ProductClient.CommIncreaseDataCollect("BackupButOneClick", CollectKey);
                }
            }
        }

        private void CBSDataCollectBackupInfo(IMobileDevice device, bool isBackup)
        {
            string CollectValue = string.Empty;
            string CollectKey = string.Empty;
            // Builds a Backup_OS or Restore_OS counter from the device platform. Platforms other
            // than Android and iOS leave the value empty, so nothing is sent.
            if (isBackup)
            {
                CollectKey = "Backup_OS";
                if (device.DeviceInfo.OSPlatform == MobilePlatformID.Android)
                {
                    CollectValue = "Android_Backup";
                }
                else if (device.DeviceInfo.OSPlatform == MobilePlatformID.iOS)
                {
                    CollectValue = "iOS_Backup";
                }
            }
            else
            {
                CollectKey = "Restore_OS";
                
                if (device.DeviceInfo.OSPlatform == MobilePlatformID.Android)
                {
                    CollectValue = "Android_Restore";
                }
                else if (device.DeviceInfo.OSPlatform == MobilePlatformID.iOS)
                {
                    CollectValue = "iOS_Restore";
                }
            }
            if (!string.IsNullOrEmpty(CollectKey) && !string.IsNullOrEmpty(CollectValue))
            {
                ProductClient.CommIncreaseDataCollect(CollectKey, CollectValue);
            }


        }

        private void CBSDataCollectTransInfo()
        {
            IMobileDevice srcDevice = sourceDeviceControl.Device;
            IMobileDevice dstDevice = destDeviceControl.Device;
            // Sends counters only when both slots hold devices. A MassStorage destination adds
            // backup counters for the source. A BackupFile source adds restore counters keyed by
            // the restore file type, and for the two iTunes types also the time since the other
            // type was last restored.
            if (srcDevice != null && dstDevice != null)
            {
                string sourceOsName = srcDevice.DeviceInfo.OSPlatform.ToString();
                string dstOsName = dstDevice.DeviceInfo.OSPlatform.ToString();

                // The keys begin with four tab characters, which are part of the collected string.
                ProductClient.CommIncreaseDataCollect("TransOS", string.Format("\t\t\t\t{0}_{1}", sourceOsName, dstOsName));
                string sourceModel = srcDevice.DeviceInfo.DisplayName;
                string dstModel = dstDevice.DeviceInfo.DisplayName;
                string keyString = string.Format("\t\t\t\t{0}_{1}_{2}", sourceModel, dstModel, bClearDestinationMobile ? "Clear" : "UnClear");

                ProductClient.AutoCreatedIncreaseDataCollect("ClearPhone", keyString);

                transStatistician.CBSDataCollectTransInfo(currentMode);

                CBSDataCollect();

                if (dstDevice.Connection.Mode == (DeviceConnectionMode.MassStorage))
                {
                    CBSDataCollectBackupInfo(srcDevice, true);
                }

                if (srcDevice.Connection.Mode == (DeviceConnectionMode.BackupFile))
                {
                    CBSDataCollectBackupInfo(dstDevice, false);
                    StringBuilder sb = new StringBuilder(srcDevice.DeviceInfo.OSPlatform.ToString());
                    sb.AppendFormat("_{0}", dstDevice.DeviceInfo.OSPlatform.ToString());
                    ProductClient.AutoCreatedIncreaseDataCollect("BackupOS_RestoreOS", sb.ToString());

                    string CollectKey = string.Empty;
                    if(restoreControl == null)
                        return;
                    
                    string fromandroid = string.Empty;
                    switch (restoreControl.FileType)
                    {
                        case BackupFileType.BlackBerry:
                            CollectKey = "Restore_BlackberryFile";
                            break;
                        case BackupFileType.SyroMex:
                            CollectKey = "Restore_MobileTransFile";
                            break;
                        case BackupFileType.iTunesBackup:
                            CollectKey = "Restore_iTunesFile";
                            break;
                        case BackupFileType.iTunesMusic:
                            CollectKey = "Restore_iTunesMusicFile";
                            break;
                        case BackupFileType.iCloud:
                            CollectKey = "Restore_iCloudFile";
                            break;
                        case BackupFileType.oneDrive:
                            CollectKey = "Restore_OneDriveFile";
                            break;
                    }
                    if (!string.IsNullOrEmpty(CollectKey))
                    {
                        ProductClient.CommIncreaseDataCollect("RestoreFileSource", CollectKey + fromandroid);
                    }

                    // Each iTunes type reports the gap since the other type was last restored, if
                    // a time other than the fixed comparison value was recorded, then stamps its
                    // own time. A later restore of the other type measures against that stamp.
                    if (restoreControl.FileType == BackupFileType.iTunesBackup)
                    {
                        if (ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesMusicTime != new DateTime(1971, 1, 1))
                        {
                            CollectiTunesRestoreTime(ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesMusicTime, "iTunesMusicHowLongiTunesFile",
                                new string[] { "MusicRestoreFileSameDay", "MusicRestoreFile3Day", "MusicRestoreFileAfter3Day" });
                        }
                        ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesTime = System.DateTime.Now;
                    }
                    if (restoreControl.FileType == BackupFileType.iTunesMusic)
                    {
                        if (ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesTime != new DateTime(1971, 1, 1))
                        {
                            CollectiTunesRestoreTime(ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesTime, "iTunesFileHowLongiTunesMusic",
                                new string[] { "FileRestoreMusicSameDay", "FileRestoreMusic3Day", "FileRestoreMusicAfter3Day" });
                        }
                        ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesMusicTime = System.DateTime.Now;
                    }
                }
			}
        }
            
        public void CollectiTunesRestoreTime(DateTime time, string target, string[] key)
        {
            if (key.Length < 3)
                return;

            string collectKey = string.Empty;
            // Buckets the whole days elapsed: under 1 picks key[0], 1 or 2 picks key[1], and 3 or
            // more picks key[2]. For example, 2 days 20 hours has Days 2 and picks key[1]. A key
            // array shorter than three sends nothing.
            int intervalDay = (DateTime.Now - time).Days;
            if (intervalDay < 1)
                collectKey = key[0];
            else if (intervalDay >= 1 && intervalDay < 3)
                collectKey = key[1];
            else
                collectKey = key[2];
            
            if(!string.IsNullOrEmpty(collectKey))
            {
                ProductClient.CommIncreaseDataCollect(target, collectKey);
            }
        }

		private NSArray GetTrialContacts(IMobileDevice device, bool CanCopy)
		{
            NSMutableArray contactsCurrent = new NSMutableArray();
			if (device.ContactManager == null)
				return contactsCurrent;
				
			if (device.ContactManager.SyncState != SyncState.Completed)
			{
				var task = device.ContactManager.Load(null, null);
				task.WaitDone();
			}

            int showCount = CanCopy ? 5 : 0;
            int len = device.ContactManager.Contacts.Count < showCount ? device.ContactManager.Contacts.Count : showCount;
            for (int i = 0; i < len; i++)
            {
                IContact cnt = device.ContactManager.Contacts[i];
                string displayName = cnt.FullName;
                if (string.IsNullOrEmpty(displayName))
                {
                    if (cnt.PhoneNumbers.Count > 0)
                    {
                        displayName = cnt.PhoneNumbers[0].Value;
                    }
                    else if (cnt.Emails.Count > 0)
                    {
                        displayName = cnt.Emails[0].Value;
                    }
                }
                contactsCurrent.Add(new NSString(displayName));
            }
			return contactsCurrent;
		}

		private NSArray GetSelectedContent()
		{
			// Encodes each selected content type as its integer TransferContent value inside an
			// NSString, in a fixed order, for the clear-data alert. GetTransferParam(false) keeps
			// the trial override out of the selection.
			TransferParam param = GetTransferParam(false);
			NSMutableArray selIds = new NSMutableArray();

			if (param.AppNeedTransfer)
				selIds.Add(new NSString(String.Format("{0}", (int)TransferContent.APPS)));
			if (param.CallLogNeedTransfer)
				selIds.Add(new NSString(String.Format("{0}", (int)TransferContent.CALLLOG)));
			if (param.ContactNeedTransfer)
				selIds.Add(new NSString(String.Format("{0}", (int)TransferContent.CONTACTS)));
			if (param.CalendarNeedTransfer)
				selIds.Add(new NSString(String.Format("{0}", (int)TransferContent.CALENDAR)));
			if (param.MusicNeedTransfer)
				selIds.Add(new NSString(String.Format("{0}", (int)TransferContent.MUSIC)));
			if (param.PhotoNeedTransfer)
				selIds.Add(new NSString(String.Format("{0}", (int)TransferContent.PHOTO)));
			if (param.SMSNeedTransfer)
				selIds.Add(new NSString(String.Format("{0}", (int)TransferContent.SMS)));
			if (param.VideoNeedTransfer)
				selIds.Add(new NSString(String.Format("{0}", (int)TransferContent.VIDEO)));

			return selIds;
		}
		#endregion


        public bool HasTryCopyInTrial
        {
            get { return hasTryCopyInTrial; }
        }


        public void lbMorethanTwoPhone_DoubleClick(object sender,EventArgs e)
        {
            OnSwitchDeviceClick(this.destDeviceControl, e);

        }
        private void OnSwitchDeviceClick(object sender, EventArgs e)
        {
			// Switching happens only with more than two devices connected. The destination control
			// passed in as sender must be a DeviceConnectController.
			int count = DeviceManager.Devices.Count;
			
			if (count > 2)
			{
                DeviceConnectController dc = (DeviceConnectController)sender;
                dc.SwitchToAnotherDevice(sourceDeviceControl.Device,destDeviceControl.Device);
			}
        }

        private void miRefreshContent_Click(Object sender, EventArgs e)
        { 
            LoadStatisticsInfo(true);
        }


		private bool isUnknownIOSDevice(IMobileDevice iDevice)
		{
			IUSBDeviceBaseInfo usbInfo = iDevice.Connection.DeviceInfo as IUSBDeviceBaseInfo;
			if (iDevice.DeviceInfo.OSPlatform == MobilePlatformID.iOS     && usbInfo.ExpectInterfaceStatus == USBExpectInterface.Unknown)
			{
				return true;
			}
			return false;
		}

        public void ModalWindowWillClose(object sender, EventArgs e)
        {
            // Routes a window's close. The trial window ends its sheet with the UI status code,
            // the listed helper windows end their sheets plainly, and closing the connect window
            // terminates the application. The sender is expected to be an NSNotification whose
            // Object is the window.
            NSNotification notification = sender as NSNotification;
            NSWindow closingWindow = notification.Object as NSWindow;

            if (closingWindow == trialWnd)
            {
                NSApplication.SharedApplication.EndSheet(closingWindow, transUI.TrialLimitWindowStatusCode());
            }
            else if (closingWindow == transUI.AndroidAuthorizeTipWindow || closingWindow == transUI.AndroidRecommendationWindow ||
                     closingWindow == transUI.iOSRecommendationWindow || closingWindow == transUI.USBDebugTipWindow|| closingWindow == transUI.AndroidReconnectTipWindow || closingWindow == transUI.LGPTPWindow || closingWindow == transUI.InstallDeamonWindow)
            {
                NSApplication.SharedApplication.EndSheet(closingWindow);
            }
            else if (closingWindow == transUI.ConnectWindow)
            {
                NSApplication.SharedApplication.Terminate(this);
            }
        }

        public void SelectedPlaylistItemWillChange(RestoreControl ctl)
		{
			// Marks music as not updated while the restore control changes its playlist selection;
			// SelectedPlaylistItemDidChange then sets the new count and shows the size.
			TransferItemList contentList = transStatistician.getTransferItemListByDevice(ctl.Device);
			if (contentList != null)
			{
				contentList.StMusic.ItemUpdateState = UpdateState.None;
			}
		}

		public void SelectedPlaylistItemDidChange(RestoreControl ctl, int count, long size)
		{
            TransferItemList contentList = transStatistician.getTransferItemListByDevice(ctl.Device);
            if (contentList != null)
            {
                contentList.StMusic.TotalCount = count;
            }
            // The size text is built with the 1000 divisor passed to GetFileSizeStr.
            transUI.SetiTunesMusicSelectSize(TransferUtils.GetFileSizeStr(size, 1000));
		}
        
        public void MusicStateWillReset(RestoreControl ctl)
        {
            TransferItemList contentList = transStatistician.getTransferItemListByDevice(ctl.Device);
            if (contentList != null)
            {
                contentList.StMusic.ItemUpdateState = UpdateState.None;
            }
        }

        public void MusicStateDidReset(RestoreControl ctl)
        {
        }

        public void ShowBackupFileEncryptedAlert(RestoreControl ctl, BackupFileType type)
		{
			// Only the BlackBerry and iTunesBackup file types raise an alert; other types are
			// ignored.
			if (type == BackupFileType.BlackBerry)
			{
				transUI.CommonAlert(TransferAlertID.DecryptRecordAlert);
			}
			if (type == BackupFileType.iTunesBackup )
			{
				transUI.CommonAlert(TransferAlertID.DecryptiTunesAfterSelectBackup);
			}
		}
        
		public void ShowiTunesOpenedAlert(RestoreControl ctl)
		{
			transUI.CommonAlert(TransferAlertID.iTunesIsOpenAlert);
		}

        public void UpdateRestoreData(RestoreControl ctl, NSArray restoreData)
        {
            // A null result is replaced by an empty array so the UI receives an array rather than
            // null, and the update is posted to the main thread.
            if (restoreData == null)
            {
                restoreData = new NSArray();
            }
            BeginInvokeOnMainThread(() => { transUI.SetRestoreData(restoreData); });
        }

        public void ResetStatisticsInformation(RestoreControl ctl)
        {
            ResetStatisticsInfo(false);
        }

        public void ReloadStatisticsInformation(RestoreControl ctl)
        {
            LoadStatisticsInfo(false);
        }

		public void ReloadStatisticsInformation(RestoreControl ctl, bool forceReload)
		{
			// This overload force-resets before loading, while the one-argument version loads
			// without resetting or forcing.
			ResetStatisticsInfo(true);
			LoadStatisticsInfo(forceReload);
		}

        public void ReloadMusicStatisticsInformation(RestoreControl ctl, bool forceReload)
		{
			// Music is marked PRE_LOADING in the UI before its reload starts, so that state shows
			// while loading runs.
			transUI.SetContentState(TransferContent.MUSIC, TransferContentState.PRE_LOADING);
			LoadMusicStaticsInfo(forceReload);
        }

        public void GetBlackBerryPasswordWithAccount(RestoreControl ctl, string account, string password)
        {
            transUI.getBlackBerryPasswordWithAccount(account, password);
        }

        public void BB10PasswordValidOrBackupDecryptFinished(RestoreControl ctl, int errorCode, bool pwIsValid, string key)
        {
            
            transUI.BB10PasswordValidOrBackupDecryptFinished(errorCode, pwIsValid, key);
        }


    }

}
