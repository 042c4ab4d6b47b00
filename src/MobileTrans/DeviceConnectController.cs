/*
 * Binds one mobile device to one slot of the transfer UI, either source or destination, and drives
 * that device's connection until it is loaded. Assigning Device moves the connection event
 * subscriptions to the new device, shows a default image, then runs LoadDevice, which starts a
 * connection through TryConnectDevice, and raises DeviceChanged. Connection callbacks are
 * marshalled to the main thread before they touch the UI. Step events open modal tips guarded by
 * the connection's TipStatus, and CloseTipWindows dismisses whichever sheet or alert is tracked in
 * currSheetWindow or currAlert. The end of a connection shows the error page, shows a
 * recovery-mode view, or records device statistics; a completed connect raises DeviceLoaded.
 */
using System;
using System.Collections.Generic;
using Syromex.IO;
using System.IO;
using System.Threading;
using System.ComponentModel;

using MonoMac.Foundation;
using MonoMac.AppKit;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device;
using ZALRELIN.Device.Management;
using ZALRELIN.Configuration;
using ZALRELIN.Configuration.MT;
using ZALRELIN.Device.SimpleFile;
using Syromex;
using Syromex.Exception;

using MobileTrans.UI;
using MobileTrans.Foundation;

namespace MobileTrans {
    public class DeviceConnectController : NSObject, IConnectControl {
        string title;
        /// <summary>
        /// The device currently bound to this controller. It is only replaced through the Device
        /// setter, which also moves the event subscriptions, so assigning this field directly would
        /// leave handlers attached to the wrong connection.
        /// </summary>
        IMobileDevice device = null;
        /// <summary>
        /// Task returned by BeginConnect in StartConnect. It is kept so CancelCurTask can cancel
        /// it, and it is cleared in SafeOnEndConnected once the attempt finishes.
        /// </summary>
        private IAsyncTask connectTask = null;
        private ConnectionPageType currentPage = ConnectionPageType.Welcome;
        /// <summary>
        /// Marker for the image last sent to the UI. It holds a cached file path, a default image
        /// path or the remote icon URL, and LoadDeviceImage compares against it to skip resending
        /// the same image. RefreshUI empties it to force a resend.
        /// </summary>
        private string phoneImagePath = null;
        private string defaultPhoneImage;
        private string defaultAndroidImage;
        private string defaultWinPhoneImage;
        /// <summary>
        /// Static, so every controller instance shares it. OnEndConnected holds it while waiting
        /// for the main thread, which means end-of-connection handling for the source and
        /// destination controllers runs one at a time.
        /// </summary>
        private static object uiLock = new object();
        /// <summary>
        /// UI facade that receives state, name, icon and progress changes. Some paths check it for
        /// null, but the tip and statistics paths call it directly, so it must be set before a
        /// device is assigned.
        /// </summary>
        public UI.Transface transUI = null;
        /// <summary>
        /// Chooses which UI slot, Destination or Source, every UI call from this controller
        /// targets. The reboot handler reacts only when this is Destination.
        /// </summary>
        public DeviceTypes deviceType = DeviceTypes.Destination;
        /// <summary>
        /// Sheet window currently shown by RunSheetModal. It is kept so CloseTipWindows can stop
        /// its modal loop and close it, and it is null whenever no sheet from this controller is
        /// running.
        /// </summary>
        private NSWindow currSheetWindow = null;
        /// <summary>
        /// Alert whose sheet CloseTipWindows and OnEndReboot end when it is non-null. In the code
        /// here it is only ever reset to null.
        /// </summary>
        private NSAlert currAlert = null;    
        /// <summary>
        /// Set to false when the Android authorization tip opens, and to true when OnDeviceReady or
        /// OnInstallDaemonReady report success.
        /// </summary>
        private bool isReadySuccess;
        /// <summary>
        /// True only while AndroidAuthorTip has its modal sheet open, and reset to false as soon as
        /// the sheet returns.
        /// </summary>
        public bool ifNeedShowAgain;

        /// <summary>
        /// Device ids in the order SwitchToAnotherDevice last selected them, oldest first. The list
        /// is created lazily on the first switch.
        /// </summary>
        List<string> usedDeviceIds = null;

        /// <summary>
        /// UI state last computed by ShowPage. It is read inside the queued main-thread block, so
        /// that block sends the value the field holds when it runs.
        /// </summary>
        UI.MobileState currstate = UI.MobileState.Welcome;

        /// <summary>
        /// Default image paths are built once from the bundle's resource folder. They are used when
        /// no cached or downloaded device image is available.
        /// </summary>
        public DeviceConnectController() {
            this.defaultPhoneImage = NSBundle.MainBundle.ResourcePath + "/ios.png";
            this.defaultAndroidImage = NSBundle.MainBundle.ResourcePath + "/android.png";
            this.defaultWinPhoneImage = NSBundle.MainBundle.ResourcePath + "/wphone.png";
        }

        /// <summary>
        /// InvokeOnMainThread blocks the calling thread until the alert below has been answered.
        /// The event source therefore waits for the user's choice.
        /// </summary>
        void OniTunesDBError(object sender, MobileTrans.iTunesDBErrorEventArgs e)
        {
            InvokeOnMainThread(delegate()
                {
                    this.ShowiTunesDBError(sender, e);
                });
        }

        /// <summary>
        /// Reads the error code, chooses an alert and, for the result 1, launches the application
        /// named in the call.
        /// </summary>
        void ShowiTunesDBError(object sender, MobileTrans.iTunesDBErrorEventArgs e)
        {
			int result = 0;
			String deviceName = e.DestDevice.DeviceInfo.DisplayName;
			int errorCode = e.ErrorCode;
			bool bShowForm = e.ShowErrorForm;
			
			this.currAlert = null;
			// The test requires every bit of the mask to be set, so a code matching both masks
			// takes this first branch. When ShowErrorForm is false no alert is shown and result
			// stays 0.
			if ((errorCode & 0x10001) == 0x10001)
			{
				if (bShowForm) {
					result = this.transUI.CommonAlertWithString(TransferAlertID.iTunesDBNotFound, deviceName);
				}
			}
			else if ((errorCode & 0x10002) == 0x10002)
			{
				if (bShowForm) {
					result = this.transUI.CommonAlertWithString(TransferAlertID.iTunesDBCorrupted, deviceName);
				}
			}
			
			// Only an alert answer of 1 triggers the launch. Codes matching neither mask, and
			// suppressed alerts, leave result at 0 and do nothing.
			if (result == 1)
			{
				NSWorkspace.SharedWorkspace.LaunchApplication("iTunes");
			}
			
			this.currAlert = null;	
        }

        /// <summary>
        /// Records the page synchronously so CurrentPage reflects it at once, maps it to a UI
        /// state, then queues the UI update to the main thread without waiting.
        /// </summary>
        void ShowPage(ConnectionPageType page)
        {
            this.currentPage = page;
            // A page value not listed here leaves currstate as it was, so the UI is sent the
            // previous state again.
            switch (page) {
                case ConnectionPageType.Welcome:
                    System.Console.WriteLine("ShowPage ConnectionPageType.Welcome");

                    currstate = MobileTrans.UI.MobileState.Welcome;
                    break;
                case ConnectionPageType.Connecting:
                    System.Console.WriteLine("ShowPage ConnectionPageType.Connecting");

                    currstate = MobileTrans.UI.MobileState.Connecting;
                    break;
                case ConnectionPageType.Info:
                    System.Console.WriteLine("ShowPage ConnectionPageType.Info");

                    currstate = MobileTrans.UI.MobileState.Info;
                    break;
                case ConnectionPageType.Error:
                    System.Console.WriteLine("ShowPage ConnectionPageType.Error");

                    currstate = MobileTrans.UI.MobileState.Error;
                    break;
                            
                case ConnectionPageType.winphone:
                    System.Console.WriteLine("ShowPage connectionPageType.Winphone");

                    currstate = MobileTrans.UI.MobileState.Winphone;
                    break;
            }

            System.Console.WriteLine(currstate);
            // The slot is chosen by deviceType when the block runs. A null transUI simply skips
            // the update rather than failing.
            BeginInvokeOnMainThread(delegate()
                {
                    if (deviceType == DeviceTypes.Destination) {
                        if(this.transUI != null){
                            this.transUI.ChangeMobileState(UI.MobileIdentifier.Destination, currstate);
                        }

                    } else {

                        if(this.transUI != null){
                            this.transUI.ChangeMobileState(UI.MobileIdentifier.Source, currstate);
                        }

                    }

                });
        }

        void showBlackBerryGuide() {

            if(this.transUI != null){

            }
        }

        /// <summary>
        /// Resends the page, image and name for the current device. Clearing phoneImagePath first
        /// makes the comparisons in LoadDeviceImage see the image as not yet shown, so it is pushed
        /// again.
        /// </summary>
        public void RefreshUI()
        {
            this.phoneImagePath = string.Empty;
            this.ShowPage(currentPage);
            this.LoadDeviceImage();
            this.LoadDeviceInfo();
        }

        /// <summary>
        /// Runs from OnDeviceChanged after a device swap. With a device, it shows Connecting and
        /// queues TryConnectDevice on the main thread, so the connect attempt starts after the
        /// current call stack returns. Without a device, it shows the Welcome page.
        /// </summary>
        void LoadDevice()
        {
            this.LoadDeviceImage();
            this.LoadDeviceInfo();
            if (this.device != null) {
                ShowPage(ConnectionPageType.Connecting);			
                this.BeginInvokeOnMainThread(delegate() {
                        this.TryConnectDevice();
                    });
            } else {
                ShowPage(ConnectionPageType.Welcome);
            }
        }


        /// <summary>
        /// The name is computed here on the calling thread and captured by the queued block. With
        /// no device an empty name is sent, which clears the slot's label.
        /// </summary>
        void LoadDeviceInfo ()
        {
            string nameTitle = string.Empty;;
            if (device != null)
            {
                var device_info = device.DeviceInfo;
                nameTitle = string.Format("{0}", device_info.DisplayName);
                Console.WriteLine("LoadDeviceInfo {0}", nameTitle);
            }

            if (this.transUI != null){

                this.BeginInvokeOnMainThread(delegate()
                    {
                        if(deviceType == DeviceTypes.Destination){
                            this.transUI.ChangeMobileName(UI.MobileIdentifier.Destination, nameTitle);
                        }else{
                            this.transUI.ChangeMobileName(UI.MobileIdentifier.Source, nameTitle);
                        }
                    });
            }
        }

        /// <summary>
        /// Picks the device image in three steps. A cached copy of the large icon is shown only if
        /// it differs from the last image sent. With no cache, the platform default is shown and
        /// the icon URL is downloaded in the background, which fills the cache. Without a device or
        /// an icon, LoadDefaultDeviceImage is used.
        /// </summary>
        void LoadDeviceImage()
        {
            if (this.device != null && !string.IsNullOrEmpty(this.device.Connection.DeviceInfo.LargeIcon))
            {
                var deviceConnectInfo = device.Connection.DeviceInfo;
                string fileName = null;
                // The cache file name is derived from the icon URL, so the same URL always maps to
                // the same cached file and File.Exists acts as the cache test.
                fileName = ZalrelinConfig.AppConfig.WorkingDirectory.GetCachedFileName(ZalrelinConfig.AppConfig.WorkingDirectory.DeviceImageCachePath, deviceConnectInfo.LargeIcon, true);
				
                if (File.Exists(fileName))
                {
                    if (fileName.CompareTo(phoneImagePath) != 0)
                    {
                        this.phoneImagePath = fileName;
                        this.ChangeMobileImage(phoneImagePath);
                    }
                }
                else if (deviceConnectInfo.LargeIcon != this.phoneImagePath)
                {
					if (device.DeviceInfo.OSPlatform == MobilePlatformID.Android){
						this.ChangeMobileImage(this.defaultAndroidImage);
					} else if (device.DeviceInfo.OSPlatform == MobilePlatformID.WinPhone){
                        this.ChangeMobileImage(this.defaultWinPhoneImage);
                    }else{
                        this.ChangeMobileImage(this.defaultPhoneImage);
					}
					
                    // The URL is stored, not the default image path, so the check above sees this
                    // icon as already requested.
                    this.phoneImagePath = deviceConnectInfo.LargeIcon;
                    this.AsyncLoadImage(this.phoneImagePath);
                }
            }
            else
            {
                this.LoadDefaultDeviceImage();
            }
        }

        /// <summary>
        /// Returns without doing anything when no device is bound. Otherwise it stores and shows
        /// the bundled image matching the platform, with the iOS image used for any platform other
        /// than Android and WinPhone.
        /// </summary>
        void LoadDefaultDeviceImage()
        {
            if (device == null)
                return;
			
			if (device.DeviceInfo.OSPlatform == MobilePlatformID.Android) {
				phoneImagePath = this.defaultAndroidImage;
			} else if (device.DeviceInfo.OSPlatform == MobilePlatformID.WinPhone){                
                this.phoneImagePath = this.defaultWinPhoneImage;
            }else{                 
				phoneImagePath = this.defaultPhoneImage;
			}
			
            this.ChangeMobileImage(phoneImagePath);
        }

        /// <summary>
        /// The image and platform are queued to the main thread without waiting. Only the platform
        /// icon is sent to the UI. Any exception, including a null device or transUI, is caught and
        /// only logged.
        /// </summary>
        void ChangeMobileImage(string imagePath)
        {
            // lock(this) only serialises the queueing of the block. The block itself runs later on
            // the main thread, outside the lock.
            System.Console.WriteLine("Will ChangeMobileImage onMainthread for imagePath {0}...", imagePath);
            lock (this)
            {
                this.BeginInvokeOnMainThread (delegate() {
                    try
                    {                        
                        System.Console.WriteLine("ChangeMobileImage imagePath {0}...", imagePath);
                        NSImage image = new NSImage(imagePath);
                        DeviceSystem osSystem = DeviceSystem.ios;
                        // Platforms other than the three listed keep the ios value set above.
                        switch(device.DeviceInfo.OSPlatform){
                            case MobilePlatformID.Android:
                                osSystem = DeviceSystem.android;
                                break;
                            case MobilePlatformID.iPhoneOS:
                                osSystem = DeviceSystem.ios;
                                break;
                            case MobilePlatformID.WinPhone:
                                osSystem = DeviceSystem.winphone;
                                break;
                        }
                        if (deviceType == DeviceTypes.Destination) {
                            transUI.ChangeMobileIcon(UI.MobileIdentifier.Destination, osSystem);
                        }else{
                            transUI.ChangeMobileIcon(UI.MobileIdentifier.Source, osSystem);
                        }
                    }catch(Exception){
                        // Logs a fixed message and swallows the exception, so a failure here never
                        // reaches the main run loop.
                        System.Console.WriteLine("加载图片异常");
                    }finally
                    {
                        
                    }
                });
            }
        }

        /// <summary>
        /// Downloads on a thread-pool thread so the network fetch in DoLoadImage does not block the
        /// caller.
        /// </summary>
        void AsyncLoadImage(string imageURL)
        {
            ThreadPool.QueueUserWorkItem(DoLoadImage, imageURL);
        }

        /// <summary>
        /// Runs on a pool thread. The device is read once into a local so a concurrent Device swap
        /// cannot change it partway through.
        /// </summary>
        void DoLoadImage(object URLobj)
        {
            IMobileDevice dev = this.device;
            if (dev != null)
            {
                // Cocoa objects created off the main thread need their own autorelease pool. The
                // using block drains it when the download finishes.
                using (new NSAutoreleasePool())
                {
                    string imageURL = URLobj as string;
                    NSUrl url = new NSUrl(imageURL);
                    NSData imageData = NSData.FromUrl(url);
                    
                    if (imageData == null && !string.IsNullOrEmpty(dev.DeviceInfo.Model)) {
                        Uri driversUri = new Uri(ZalrelinConfig.AppConfig.Drivers.DriversDBUrl);
                        imageURL = string.Format("http://{0}/DeviceImages/{1}.png", driversUri.Host, dev.DeviceInfo.Model.Replace(" ", string.Empty));
                        
                        url = new NSUrl(imageURL);
                        imageData = NSData.FromUrl(url);
                    }
                  
                    if (imageData != null && imageData.Length > 0)
                    {                        
                        NSError error;
                        // The cache name is derived from the URL that succeeded, which may be the
                        // fallback URL rather than the original icon URL.
                        string fileName = ZalrelinConfig.AppConfig.WorkingDirectory.GetCachedFileName(ZalrelinConfig.AppConfig.WorkingDirectory.DeviceImageCachePath, imageURL, true);
                        imageData.Save(fileName, false, out error);
                        this.phoneImagePath = fileName;
                        // Showing the image goes through ChangeMobileImage, which queues its UI
                        // work to the main thread, so calling it from this pool thread is
                        // permitted.
                        this.ChangeMobileImage(phoneImagePath);
                    } else {
                        Console.WriteLine(string.Format("Download image URL:{0} failed...", imageURL));
                        PhoneTransferTrace.Log(string.Format("Download image URL:{0} failed...", imageURL));
                    }
                }
            }
        }
		
        /// <summary>
        /// Asks the connection to retry authorization with null arguments. Does nothing when no
        /// device is bound.
        /// </summary>
        public void reConnectDevice()
        {
            if(device==null) return;
            device.Connection.RetryAuth(null, null);
        }


        /// <summary>
        /// Acts on the connection status. Connected shows the Info page (or the winphone page) and
        /// raises DeviceLoaded. Connecting only shows the Connecting page, since an attempt is
        /// already running. Any other status shows Connecting and starts a new attempt. Several
        /// ready or authorization callbacks call this again, so it must stay idempotent for an
        /// attempt in progress.
        /// </summary>
        public void TryConnectDevice()
        {
            if (this.device != null)
            {
                if (device.Connection.Status == DeviceConnectionStatus.Connected)
                {
                    if(this.device.DeviceInfo.OSPlatform == MobilePlatformID.WinPhone){
                        this.ShowPage(ConnectionPageType.winphone);
                    }else{
                        this.ShowPage(ConnectionPageType.Info);
                    }
                    OnDeviceLoaded(EventArgs.Empty);
                }
                else if (device.Connection.Status == DeviceConnectionStatus.Connecting)
                {
                    this.ShowPage(ConnectionPageType.Connecting);
                }
                else
                {
                    this.ShowPage(ConnectionPageType.Connecting);
                    this.StartConnect();
                }
            }
        }

        void StartConnect ()
        {
            Console.WriteLine ("StartConnect with device {0}...", this.device.DeviceInfo.DisplayName);
            if (this.device != null)
            {
                // Requests a connection all the way to the Connected state. The returned task is
                // stored so CancelCurTask can stop it.
                IAsyncTask asyncTask = device.Connection.BeginConnect(DeviceConnectionToStatus.Connected, IntPtr.Zero);
                this.connectTask = asyncTask;
                if (asyncTask != null)
                {
                    // The progress handler is attached only when a task is returned. A null task
                    // means no progress bar updates for this attempt.
                    asyncTask.ProgressChanged += new ProgressChangedEventHandler(this.OnConnectProgressChanged);
                }
            }
        }

        /// <summary>
        /// Converts ProgressPercentage from 0 to 100 into the 0 to 1 fraction the UI expects; for
        /// example, 45 becomes 0.45.
        /// </summary>
        void OnConnectProgressChanged (object sender, ProgressChangedEventArgs e)
        {
            this.BeginInvokeOnMainThread(delegate() {
                Console.WriteLine("SafeOnConnectProgressChanged {0}...", e.ProgressPercentage);

                if(this.transUI != null){
                    if (deviceType == DeviceTypes.Destination) {
                        this.transUI.ChangeMobileConnectProgress(UI.MobileIdentifier.Destination, (float)e.ProgressPercentage / 100);
                    } else {
                        this.transUI.ChangeMobileConnectProgress(UI.MobileIdentifier.Source, (float)e.ProgressPercentage / 100);
                    }
                }

            });
        }

        /// <summary>
        /// Acts only while the device is bound and not Connected, so a late error after a connect
        /// succeeded is ignored. It records failure statistics and shows the Error page.
        /// </summary>
        void OnConnectError()
        {
            using (new NSAutoreleasePool())
            {
                IMobileDevice dev = this.device;
                if (dev != null && dev.Connection.Status != DeviceConnectionStatus.Connected)
                {
                    PhoneTransferTrace.Log("OnDeviceConnectError");
                    // The failure counter is keyed by manufacturer and model joined with an
                    // underscore, such as "Maker_Model".
                    Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("ConnectFailDevice", dev.DeviceInfo.Manufacturer + "_" + dev.DeviceInfo.Model);
                    Syromex.CBS.ProductClient.CustomStringDataCollect("ConnectFailType", "General Error");
                    this.ShowPage(ConnectionPageType.Error);

                    if (dev.DeviceInfo.OSPlatform == MobilePlatformID.Android){
                        this.transUI.collect("Connect_Behaviour", "Connect_Android_Status", "fail", null);
                    }

                    if (dev.DeviceInfo.OSPlatform == MobilePlatformID.iPhoneOS){
                        this.transUI.collect("Connect_Behaviour", "Connect_iOS_status", "fail", null);
                    }
                }
            }
        }

        /// <summary>
        /// Loads device info if it is not loaded yet and blocks on WaitDone, so the name and
        /// statistics read afterwards see loaded values. Only a device that is still online goes on
        /// to statistics and SafeOnConnected.
        /// </summary>
        void OnConnected (object sender, EventArgs e)
        {
            Console.WriteLine("OnConnected, device.DeviceInfo.Load...");

            if (this.device.DeviceInfo.SyncState != SyncState.Loaded)
            {
                IAsyncTask op = device.DeviceInfo.Load();
                if (op != null)
                {
                    op.WaitDone();
                }
            }

            if(device!=null && device.Connection.IsOnline){
                CollectDevicePlatform();
                CBSDataCollectDeviceVersion();
                SafeOnConnected(sender, e);
            }

        }

        /// <summary>
        /// Handles the start of a device reboot for the destination slot only. It sets the transfer
        /// state to rebooting and, when the connection status is ReSet, asks the user to restart
        /// the device manually.
        /// </summary>
        void OnBeginReboot(object sender, EventArgs e){
            this.BeginInvokeOnMainThread (delegate() {

                    if (deviceType == DeviceTypes.Destination) {

                        if(this.transUI != null){

                            Console.WriteLine("iOSDevice is rebooting...");
                            this.transUI.SetTranferState(TransferState.onDeviceRebooting);

                            if(this.device.Connection.Status == DeviceConnectionStatus.ReSet){
                                Console.WriteLine("test! isAuth = true");

                                if(this.transUI.ConnectWindow.AttachedSheet == null){
                                    this.transUI.CommonAlertWithString(TransferAlertID.NeedManualRestart,device.DeviceInfo.DisplayName);
                                }else {
                                    
                                    this.transUI.CommonAlertWithString(TransferAlertID.NeedManualRestart,device.DeviceInfo.DisplayName);
                                    
                                }
                            }else{
                                Console.WriteLine("test! isAuth = false,no window");
                            }
                        }                    
                    }
                });
        }

        /// <summary>
        /// Clears the rebooting state and ends any tracked alert sheet. StopModal is also needed so
        /// the modal loop that was showing that alert returns.
        /// </summary>
        void OnEndReboot(object sender, EventArgs e){
            this.BeginInvokeOnMainThread (delegate() {
                Console.WriteLine("iOSDevice is reboot finish...");
                this.transUI.SetTranferState(TransferState.none);

                if (this.currAlert != null) {
                    NSApplication.SharedApplication.EndSheet (this.currAlert.Window);
                    NSApplication.SharedApplication.StopModal ();
                    this.currAlert = null;
                }                    
            });
        }

        /// <summary>
        /// Refreshes the name and image before switching pages, so the Info page appears with
        /// current details. It then raises DeviceLoaded.
        /// </summary>
        void SafeOnConnected (object sender, EventArgs e)
        {
            this.LoadDeviceInfo();
            this.LoadDeviceImage();
            Console.WriteLine("SafeOnConnected will ShowPage {0}...", this.device.DeviceInfo.DisplayName);

            if (this.device.DeviceInfo.OSPlatform == MobilePlatformID.WinPhone) {
                ShowPage(ConnectionPageType.winphone);
            } else {
                ShowPage(ConnectionPageType.Info);
            }
            this.OnDeviceLoaded(e);
        }

        /// <summary>
        /// The sender check ignores disconnect events from any connection other than the bound
        /// device's.
        /// </summary>
        void OnDisConnected (object sender, EventArgs e)
        {
            Console.WriteLine("OnDisConnected...");
            if ( this.device != null && sender == this.device.Connection )
            {
                this.ShowPage(ConnectionPageType.Error);
                this.OnDeviceDisConnected(e);
            }
        }

        /// <summary>
        /// Shows Connecting and records a connect-start statistic for Android and iOS devices.
        /// Other platforms record nothing.
        /// </summary>
        void OnBeginConnect (object sender, EventArgs e)
        {
            Console.WriteLine("OnBeginConnect...");
            this.ShowPage(ConnectionPageType.Connecting);

            if (this.device != null && this.device.DeviceInfo.OSPlatform == MobilePlatformID.Android){
                this.transUI.collect("Connect_Behaviour", "Connect_Android", "Clone", null);
            }

            if (this.device != null && this.device.DeviceInfo.OSPlatform == MobilePlatformID.iPhoneOS){
                this.transUI.collect("Connect_Behaviour", "Connect_iOS", "Clone", null);
            }
        }

        /// <summary>
        /// Queues the step handling to the main thread without waiting, because the handlers below
        /// open modal windows.
        /// </summary>
        void OnConnectStepChanged (object sender, ConnectionStepChangedEventArgs e)
        {
            this.BeginInvokeOnMainThread (delegate() {
                this.SafeOnConnectStepChanged(sender, e);
            });
        }




        /// <summary>
        /// Handles a connection step only while the device is not yet online. Steps that need the
        /// user follow one pattern: TipStatus is set before the tip opens, and reset to None once
        /// the tip closes. Because a step is skipped while TipStatus already equals its tip,
        /// repeated step events do not stack duplicate windows. Most tips cancel the connection
        /// when Button2 is chosen.
        /// </summary>
        void SafeOnConnectStepChanged(object sender, ConnectionStepChangedEventArgs e){

            Console.WriteLine("OnOnConnectStepChanged...");
            IMobileDevice dev = this.device;

            if(dev != null && !dev.Connection.IsOnline){
                ModalResult result = ModalResult.None;

                switch(e.Step)
                {
                    case ConnectionStep.Connecting: break;
                    case ConnectionStep.CheckAuth: break;
                    case ConnectionStep.CheckVersion: break;
                    case ConnectionStep.CheckLib: break;
                    case ConnectionStep.Initing: break;


                    case ConnectionStep.UsbDebugDisabled: {
                        if (dev.Connection.TipStatus != DeviceConnectionTipStatus.UsbDebugTipWindow) {
                            dev.Connection.TipStatus = DeviceConnectionTipStatus.UsbDebugTipWindow;
                            // Any previous tip is closed first so only one sheet or alert from
                            // this controller is open at a time.
                            this.CloseTipWindows();
                            this.transUI.collect("Connect_Behaviour", "Connect_AndroidProcess", "DebugClosed", null);
                            // RunSheetModal blocks until the sheet closes. It returns None without
                            // showing anything when another sheet already occupies the connect
                            // window.
                            result = this.RunSheetModal(this.transUI.USBDebugTipWindow, this.GetModalParentWindow());
                            if (result == ModalResult.Button2 && dev != null)
                            {
                                dev.Connection.CancelConnect();
                            }
                            if (dev != null) {
                                dev.Connection.TipStatus = DeviceConnectionTipStatus.None;
                            }
                        }
                        break;
                    }
                    case ConnectionStep.Locked: break;

                    case ConnectionStep.NeedInstallDeamon: {
                        // On iOS this step closes tips and cancels the connection at once, without
                        // asking the user. Other platforms ignore it.
                        if(dev.DeviceInfo.OSPlatform == MobilePlatformID.iPhoneOS){
                            this.CloseTipWindows();
                            dev.Connection.CancelConnect();
                            if(dev != null){
                                dev.Connection.TipStatus = DeviceConnectionTipStatus.None;
                            }
                        }
                        break;
                    }
                    case ConnectionStep.NeedAuth: {
                        if (dev.Connection.TipStatus != DeviceConnectionTipStatus.AuthTipWindow) {
                            dev.Connection.TipStatus = DeviceConnectionTipStatus.AuthTipWindow;
                            CloseTipWindows();

                            if(dev.DeviceInfo.OSPlatform != MobilePlatformID.iPhoneOS){
                                Console.WriteLine("SafeOnConnectStepChanged ConnectionStep.NeedAuth Android");                                

                                this.transUI.collect("Connect_Behaviour", "Connect_AndroidProcess", "NotTrusted", null);
                                
                                // AndroidAuthorTip returns Continues when the device still needs
                                // authorization after the sheet closes, so only an explicit
                                // Stopped result cancels here.
                                result = this.AndroidAuthorTip();
                                if (result == ModalResult.Stopped && dev != null)
                                {
                                    dev.Connection.CancelConnect();

                                }
                            }else {
                                Console.WriteLine("SafeOnConnectStepChanged ConnectionStep.NeedAuth iOS ver:{0}", dev.Connection.DeviceInfo.OSVersion.Major);
                                
                                // The iOS major version selects the alert text. IOSAuthorizeTip
                                // returns None without showing anything if another sheet occupies
                                // the connect window.
                                result = this.IOSAuthorizeTip(dev.Connection.DeviceInfo.OSVersion.Major);
                                
                                this.transUI.collect("Connect_Behaviour", "Connect_iOS_NotTrusted", "Clone", null);
                                if (result == ModalResult.Button2 && dev != null)
                                {
                                    dev.Connection.CancelConnect();
                                }
                            }
                            if (dev != null) {
                                dev.Connection.TipStatus = DeviceConnectionTipStatus.None;
                            }
                        }
                        break;
                    }
                    case ConnectionStep.NeedUnlock: {
                        if (dev.Connection.TipStatus != DeviceConnectionTipStatus.UnlockTipWindow) {
                            dev.Connection.TipStatus = DeviceConnectionTipStatus.UnlockTipWindow;
                            this.CloseTipWindows();
                            if (Console.Out != null){
                                Console.WriteLine("SafeOnConnectStepChanged ConnectionStep.NeedUnlock");
                            }
                            if (this.IOSUnlockTip() == ModalResult.Button2 && dev != null)
                            {
                            }
                            if (dev != null) {
                                dev.Connection.TipStatus = DeviceConnectionTipStatus.None;
                            }
                        }
                        break;
                    }

                    case ConnectionStep.Sleeping: {
                        if (dev.Connection.TipStatus != DeviceConnectionTipStatus.SleepTipWindow) {
                            dev.Connection.TipStatus = DeviceConnectionTipStatus.SleepTipWindow;
                            this.CloseTipWindows();
                            Console.WriteLine("SafeOnEndConnected DeviceConnectionStatus.Sleep");
                            result = this.RunSheetModal(this.transUI.AndroidReconnectTipWindow, this.GetModalParentWindow());
                            // TipStatus is reset before the result is checked, unlike the other
                            // tips. The reset happens whatever the answer.
                            dev.Connection.TipStatus = DeviceConnectionTipStatus.None;
                            if (result == ModalResult.Button2 && dev != null)
                            {
                                dev.Connection.CancelConnect();
                            }
                        }
                        break;
                    }

                    case ConnectionStep.Connected: break;

                    case ConnectionStep.Connecting2PC: break;
                    case ConnectionStep.Connected2PC: 
                        // The device has reached the PC, so any tip still open is dismissed.
                        this.CloseTipWindows();
                        break;

                    case ConnectionStep.AskNotInstallSoftAlert: {
                        if (dev.Connection.TipStatus != DeviceConnectionTipStatus.InstallAppTip) {
                            dev.Connection.TipStatus = DeviceConnectionTipStatus.InstallAppTip;
                            this.CloseTipWindows();
                            result = ModalResult.None;
                            // The alert is shown only when the connect window has no sheet
                            // attached, or the attached sheet is the transfer window. Otherwise
                            // the step passes silently and the connection continues.
                            NSWindow parentWindow = this.transUI.ConnectWindow.AttachedSheet;
                            if (parentWindow == null || parentWindow == this.transUI.TransferWindow)
                            {
                                int alertResult = this.transUI.CommonAlertWithString(TransferAlertID.NotTransferNoInstalledApp, dev.DeviceInfo.DisplayName);
                                // An alert result of -1 cancels the connection. Any other answer
                                // lets it continue.
                                if (alertResult == -1 && dev != null)
                                {
                                    dev.Connection.CancelConnect();
                                }
                            }
                            if (dev != null){
                                dev.Connection.TipStatus = DeviceConnectionTipStatus.None;
                            }
                        }
                        break;
                    }

                    case ConnectionStep.InstallingDeamon:
                    case ConnectionStep.InstallingDeamon2PC: {
                        // Turns on the slot's daemon-installing indicator. There is no TipStatus
                        // guard here because no modal window is opened.
                        this.transUI.ChangeMobileInstallDeamon((deviceType == DeviceTypes.Destination)?UI.MobileIdentifier.Destination:UI.MobileIdentifier.Source, true);
                        break;
                    }
					// Uses the same guarded-alert pattern as the install prompt above. A -1 answer
					// cancels the connection.
					case ConnectionStep.CheckEncryiTunesBackup: {
                        if (dev.Connection.TipStatus != DeviceConnectionTipStatus.EncryBackupTipWindow) {
                            dev.Connection.TipStatus = DeviceConnectionTipStatus.EncryBackupTipWindow;
                            CloseTipWindows();
                            result = ModalResult.None;
                            NSWindow parentWindow = this.transUI.ConnectWindow.AttachedSheet;
                            if (parentWindow == null || parentWindow == this.transUI.TransferWindow)
                            {
                                int alertResult = this.transUI.CommonAlertWithString(TransferAlertID.NeedCancelBackupEncryption, dev.DeviceInfo.DisplayName);
                                if (alertResult == -1 && dev != null)
                                {
                                    dev.Connection.CancelConnect();
									
                                }
                            }
                            if (dev != null) {
                                dev.Connection.TipStatus = DeviceConnectionTipStatus.None;
                            }
                        }


                        break;
                    }
                    default: break;
                }

            }
        }

        /// <summary>
        /// The static uiLock is held while InvokeOnMainThread blocks, so end-of-connection handling
        /// from all controllers runs strictly one at a time.
        /// </summary>
        void OnEndConnected (object sender, EventArgs e)
        {
            lock (uiLock){
                InvokeOnMainThread (delegate() {
                    this.SafeOnEndConnected(sender, e);
                });
            }			
        }

        /// <summary>
        /// Closes the connection attempt. If the device is bound, not every device has been closed,
        /// and the device is not Connected, it shows the recovery-mode view when the status is Sync
        /// and otherwise reports an error. In every other case it records device statistics. Tips
        /// are always closed at the end.
        /// </summary>
        void SafeOnEndConnected (object sender, EventArgs e)
        {
            this.connectTask = null;
            Console.WriteLine("OnEndConnected...");
            
            IMobileDevice dev = this.device;
            if ( dev != null && !DeviceManager.IsClosedAlldevice && dev.Connection.Status != DeviceConnectionStatus.Connected)
            {
                if (dev.Connection.Status == DeviceConnectionStatus.Sync){

                    // The recovery view is shown only when no other sheet is attached to the
                    // connect window. Otherwise the Sync status passes without an error or a view.
                    if (this.transUI.ConnectWindow.AttachedSheet == null) {
                        NSWindow theNowWindow;
                        if (dev.Connection.DeviceInfo.WorkingMode == DeviceWorkingMode.Dfu) {
                            // The view argument is 1 for DFU mode and 0 for every other working
                            // mode.
                            theNowWindow = this.transUI.displayiOSRecoveryModeView(1);
                            this.transUI.collect("Device_Info", "iOS_Model", "DFU", null);
                        } else {
                            theNowWindow = this.transUI.displayiOSRecoveryModeView(0);
                            this.transUI.collect("Device_Info", "iOS_Model", "Recovery", null);
                        }

                        dev.Connection.TipStatus = DeviceConnectionTipStatus.RecoveryModeTipWindow;
                        ModalResult result = this.RunSheetModal(theNowWindow, this.transUI.ConnectWindow);
                        dev.Connection.TipStatus = DeviceConnectionTipStatus.None;
                        // Only a Stopped result counts as a failed connection. Other results leave
                        // the device on its current page.
                        if (result == ModalResult.Stopped) {
                            this.OnConnectError();
                        }
                    }
                }
                else
                {
                    this.OnConnectError();
                }
            }
            else
            {
                this.collectionDeviceInfo();
            }
            
            this.CloseTipWindows();
        }

        /// <summary>
        /// Sends brand, model, OS version and root state for Android, or model, OS version and a
        /// rounded capacity for iOS, followed by a success record. A null model or Android version
        /// is sent as the text "None".
        /// </summary>
        void collectionDeviceInfo(){
            IMobileDevice dev = this.device;
            if (dev == null){
                return;
            }

            IDeviceInfo deviceInfo = dev.DeviceInfo;

            if (deviceInfo.OSPlatform == MobilePlatformID.Android){

                string phone_brand = deviceInfo.Brand;
                string phone_model = deviceInfo.Model;
                string phone_systemVersion = deviceInfo.OSVersion;
                bool phone_isRoot = deviceInfo.HasRoot;
                string phone_rootState = "1";
                if (!phone_isRoot) {
                    phone_rootState = "0";
                }

                this.transUI.collect("Device_Info", "Android_DeviceBrand", phone_brand, null);
                if (phone_model == null) {
                    this.transUI.collect("Device_Info", "Android_DeviceModel", "None", null);
                } else {
                    this.transUI.collect("Device_Info", "Android_DeviceModel", phone_model, null);
                }
                if (phone_systemVersion == null) {
                    this.transUI.collect("Device_Info", "Android_SystemVersion", "None", null);
                } else {
                    this.transUI.collect("Device_Info", "Android_SystemVersion", phone_systemVersion, null);
                }

                this.transUI.collect("Device_Info", "Android_IfHaveRoot", phone_rootState, null);
            }

            if (deviceInfo.OSPlatform == MobilePlatformID.iPhoneOS){

                string ios_model = deviceInfo.Model;
                string ios_version = deviceInfo.OSVersion;
                // Adds card, memory and external card totals into a single byte count for the
                // capacity tier below.
                ulong ios_size = (ulong)(dev.StorageInfos.Card.Total + dev.StorageInfos.Memory.Total + dev.StorageInfos.ExternalCard.Total);

                // Capacity is taken in decimal gigabytes and raised to a marketing tier. For
                // example, 59,600,000,000 bytes gives 59, which is above 32 and is reported as 64
                // GB; 240e9 bytes gives 240, reported as 256 GB. Anything above 256 is reported as
                // 512, and 8 or less as 8.
                ulong ios_capacity = ios_size/1000000000L;
                if (ios_capacity >256) {
                    ios_capacity = 512;
                }else if (ios_capacity >128) {
                    ios_capacity = 256;
                } else if (ios_capacity >64) {
                    ios_capacity = 128;
                } else if (ios_capacity >32) {
                    ios_capacity = 64;
                } else if (ios_capacity >16) {
                    ios_capacity = 32;
                } else if (ios_capacity > 8) {
                    ios_capacity = 16;
                } else{
                    ios_capacity = 8;
                }
                string ios_size_capacity = ios_capacity.ToString() + " GB";

                if (ios_model == null) {
                    this.transUI.collect("Device_Info", "iOS_Model", "None", null);
                } else {
                    this.transUI.collect("Device_Info", "iOS_Model", ios_model, null);
                }

                this.transUI.collect("Device_Info", "iOS_SystemVersion", ios_version, null);
                this.transUI.collect("Device_Info", "iOS_Capacity", ios_size_capacity, null);
            }

            if (dev.DeviceInfo.OSPlatform == MobilePlatformID.Android){
                this.transUI.collect("Connect_Behaviour", "Connect_Android_Status", "success", null);
                this.transUI.collect("Connect_Behaviour", "Connect_AndroidProcess", "OpenDebug", null);
            }

            if (dev.DeviceInfo.OSPlatform == MobilePlatformID.iPhoneOS){
                this.transUI.collect("Connect_Behaviour", "Connect_iOS_status", "success", null);
                this.transUI.collect("Device_Info", "iOS_Status", "Normal", null);
            }
        }

        /// <summary>
        /// When the authorization event is cancelled, the attempt is reported as failed. Otherwise
        /// the connect is retried on the main thread.
        /// </summary>
        void OnDeviceAuthed (object sender, CancelEventArgs e)
        {
            Console.WriteLine("OnDeviceAuthed...");
            if (!e.Cancel) {

                this.BeginInvokeOnMainThread (delegate() {
                    this.TryConnectDevice();
                });
            } else {

                this.OnConnectError();
            }
        }

        /// <summary>
        /// Results other than OK are ignored here. Only a successful sync closes tips and retries
        /// the connection.
        /// </summary>
        void OnDeviceReady (object sender, SyncCompletedEventArgs e)
        {
            if ( e.Result == SyncResult.OK )
            {
                this.BeginInvokeOnMainThread (delegate() {
                    this.CloseTipWindows();
                    isReadySuccess = true;
                    this.TryConnectDevice();
                });
            }
        }

        /// <summary>
        /// OK behaves like OnDeviceReady. Abort queues the tip closing but calls OnConnectError at
        /// once on the calling thread, so the error page may appear before the tips close. Other
        /// results are ignored.
        /// </summary>
        void OnInstallDaemonReady(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.OK)
            {
                this.BeginInvokeOnMainThread(delegate()
                {
                    this.CloseTipWindows();
                    isReadySuccess = true;
                    this.TryConnectDevice();
                });
            }
            else if (e.Result == SyncResult.Abort)
            {
                this.BeginInvokeOnMainThread(delegate()
                {
                    this.CloseTipWindows();
					
                });
                this.OnConnectError();
            }
        }

        /// <summary>
        /// Refreshes only the displayed name. The device image is left as it is.
        /// </summary>
        void OnDeviceInfoChanged (object sender, EventArgs e)
        {
            Console.WriteLine("SafeOnDeviceInfoChanged...");
            this.LoadDeviceInfo();
        }

        /// <summary>
        /// LoadDevice runs before subscribers are notified, so by the time DeviceChanged fires, the
        /// page is already Connecting or Welcome.
        /// </summary>
        void OnDeviceChanged(EventArgs e)
        {
            LoadDevice();
            // The handler is copied to a local before the null check, so a subscriber removed
            // between the check and the call cannot cause a null invocation.
            EventHandler handler = this.DeviceChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised when the device reaches Connected, from TryConnectDevice or from SafeOnConnected.
        /// </summary>
        void OnDeviceLoaded(EventArgs e)
        {
            Console.WriteLine("OnDeviceLoaded...");
            EventHandler handler = this.DeviceLoaded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised from OnDisConnected after the Error page is shown.
        /// </summary>
        void OnDeviceDisConnected (EventArgs e)
        {
            EventHandler handler = this.DeviceDisConnected;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Cancels both the connection and any stored connect task, then records a cancel statistic
        /// for Android or iOS. This call does not clear connectTask.
        /// </summary>
        public void CancelCurTask()
        {
            if (device != null) {
                device.Connection.CancelConnect();
            }

            IAsyncTask task = connectTask;
            if (task != null) {
                task.Cancel();
            }

            //统计
            if (device != null && device.DeviceInfo.OSPlatform == MobilePlatformID.Android) {
                this.transUI.collect("Connect_Behaviour", "Connect_Android_Status", "cancel", null);
            }
            if (device != null && device.DeviceInfo.OSPlatform == MobilePlatformID.iPhoneOS) {
                this.transUI.collect("Connect_Behaviour", "Connect_iOS_status", "cancel", null);
            }
        }

        //############################################show window#######################################
        private ModalResult RunSheetModal(NSWindow sheetWindow, NSWindow docWindow){
            // Shows the sheet only when the connect window has nothing attached, or the transfer
            // window is attached. Otherwise it returns None at once. While the sheet runs,
            // currSheetWindow points to it so CloseTipWindows can stop the modal loop. The modal
            // result integer is cast to ModalResult.
            ModalResult result = ModalResult.None;
            NSWindow parentWindow = this.transUI.ConnectWindow.AttachedSheet;
            if (parentWindow == null || parentWindow == this.transUI.TransferWindow)
            {
                TransferUIUtil.SharedInstance().DocWindow = docWindow;
                this.currSheetWindow = sheetWindow;
                result = (ModalResult)TransferUIUtil.SharedInstance().ShowModalWindow(sheetWindow);
                this.currSheetWindow = null;
            }
            return result;
        }

        /// <summary>
        /// Opens the Android authorization sheet. If the connection still reports needAuth after
        /// the sheet closes, the result is overridden to Continues, so the caller's Stopped check
        /// will not cancel a connection that is still waiting for authorization.
        /// </summary>
        private ModalResult AndroidAuthorTip()
        {
            ModalResult result = ModalResult.None;

            isReadySuccess = false;
            ifNeedShowAgain = true;
            result = this.RunSheetModal(this.transUI.AndroidAuthorizeTipWindow, this.GetModalParentWindow());
            
            ifNeedShowAgain = false;
            if (device != null && device.Connection.Status == DeviceConnectionStatus.needAuth)
            {
                result = ModalResult.Continues;
            }
            return result;
        }

        /// <summary>
        /// For iOS major version 11 or later the newer authorization alert is used; for example, 12
        /// uses it and 10 uses the older one. TipStatus is set for the duration of the alert, and
        /// the alert's integer result is cast to ModalResult.
        /// </summary>
        private ModalResult ShowIOSAuthorizeTip(int iosVer)
        {
            device.Connection.TipStatus = DeviceConnectionTipStatus.AuthTipWindow;
            int result = 0;
            if (iosVer >= 11) {
                result = this.transUI.CommonAlertWithString(TransferAlertID.CheckIos11AuthorizeState, device.DeviceInfo.DisplayName);
            } else {
                result = this.transUI.CommonAlertWithString(TransferAlertID.CheckIosAuthorizeState, device.DeviceInfo.DisplayName);
            }
            if (device != null) {
                device.Connection.TipStatus = DeviceConnectionTipStatus.None;
            }

            return (ModalResult)result;
        }
        /// <summary>
        /// Applies the same attached-sheet guard as RunSheetModal, so the authorization alert is
        /// skipped and None is returned when another sheet is present.
        /// </summary>
        private ModalResult IOSAuthorizeTip(int iosVer)
        {
            ModalResult result = ModalResult.None;
            NSWindow sheetWindow = this.transUI.ConnectWindow.AttachedSheet;
            if (sheetWindow == null || sheetWindow ==  this.transUI.TransferWindow)
            {
                result = this.ShowIOSAuthorizeTip(iosVer);
            }
            return result;
        }

        /// <summary>
        /// Shows the unlock alert with TipStatus set to UnlockTipWindow for its duration, then
        /// returns the alert's integer result as a ModalResult.
        /// </summary>
        private ModalResult ShowIOSUnlockTip()
        {
            device.Connection.TipStatus = DeviceConnectionTipStatus.UnlockTipWindow;
            int result = this.transUI.CommonAlertWithString(TransferAlertID.CheckIosUnlockState, device.DeviceInfo.DisplayName);
            if (device != null) {
                device.Connection.TipStatus = DeviceConnectionTipStatus.None;
            }

            return (ModalResult)result;
        }

        /// <summary>
        /// Skips the unlock alert and returns None when another sheet occupies the connect window.
        /// </summary>
        private ModalResult IOSUnlockTip()
        {
            ModalResult result = ModalResult.None;

            NSWindow sheetWindow = this.transUI.ConnectWindow.AttachedSheet;
            if (sheetWindow == null || sheetWindow == this.transUI.TransferWindow)
            {
                result = this.ShowIOSUnlockTip();
            }

            return result;
        }

        /// <summary>
        /// Prefers the sheet already attached to the connect window as the parent, so a new modal
        /// stacks on top of it. Otherwise the connect window itself is used.
        /// </summary>
        private NSWindow GetModalParentWindow()
        {
            NSWindow parentWindow = this.transUI.ConnectWindow.AttachedSheet;
            if (parentWindow != null)
            {
                return parentWindow;
            }
            else
            {
                return this.transUI.ConnectWindow;
            }
        }

        /// <summary>
        /// Dismisses this controller's tracked alert and sheet. StopModalWithCode ends the running
        /// modal loop with the fixed code shown, so a blocked RunSheetModal or alert call returns
        /// and its caller continues. Both fields are cleared, which makes the method a no-op on a
        /// second call.
        /// </summary>
        private void CloseTipWindows()
        {
            NSAlert alert = this.currAlert;
            if (alert != null)
            {
                NSApplication.SharedApplication.EndSheet(alert.Window);
                NSApplication.SharedApplication.StopModalWithCode(-1002);
                this.currAlert = null;
            }

            NSWindow window = this.currSheetWindow;
            if (window != null)
            {
                NSApplication.SharedApplication.StopModalWithCode(-1002);
                window.Close();
                this.currSheetWindow = null;
            }
        }

        /// <summary>
        /// Rotates the bound device among connected devices, ignoring the two given ones. Ids never
        /// used are taken first; after that the oldest used id still present is chosen and moved to
        /// the end. For example, with devices A, B, C and usedDeviceIds [A, B], C is chosen, giving
        /// [A, B, C]; the next call picks A, giving [B, C, A]. If every device is skipped, Device
        /// stays unchanged.
        /// </summary>
        public void SwitchToAnotherDevice(IMobileDevice skipDevice1, IMobileDevice skipDevice2)
        {
            if (this.usedDeviceIds == null) {
                this.usedDeviceIds = new List<string>();
            }

            IMobileDevice[] allDevices = DeviceManager.Devices.ToArray();
            //先找未用过的设备
            foreach (IMobileDevice dev in allDevices) {
                string id = dev.Connection.DeviceInfo.Id;
                if (dev != skipDevice1 && dev != skipDevice2 && !(this.usedDeviceIds.Contains(id))) {
                    // Assigning through the Device property runs the full swap: handlers move, and
                    // LoadDevice starts connecting.
                    this.Device = dev;
                    this.usedDeviceIds.Add(id);
                    return;
                }
            }
            //全部切换完时，找已用过的最先的设备, 同时将找到的设备重新插入到最后
            foreach (string id in this.usedDeviceIds.ToArray()) {
                IMobileDevice dev = FindDevice(id, allDevices);
                if (dev != null) {
                    if (dev != skipDevice1 && dev != skipDevice2) {
                        this.Device = dev;
                        this.usedDeviceIds.Remove(id);
                        this.usedDeviceIds.Add(id);
                        return;
                    }
                }else{
                    //可能已插拔过，将id去掉
                    this.usedDeviceIds.Remove(id);
                }
            }
        }

        /// <summary>
        /// Returns the first device whose connection id equals id under ordinal comparison, or null
        /// when none matches.
        /// </summary>
        private static IMobileDevice FindDevice(string id, IMobileDevice[] devices) {
            foreach (IMobileDevice dev in devices) {
                string deviceId = dev.Connection.DeviceInfo.Id;
                if (string.Equals(deviceId, id)) {
                    return dev;
                }
            }
            return null;
        }

		/// <summary>
		/// Increments one driver-install counter for Android, iOS or Symbian. Other platforms
		/// record nothing.
		/// </summary>
		private void CBSDataCollectDriverInstall(){

            using (new NSAutoreleasePool())
            {
                switch (device.DeviceInfo.OSPlatform)
                {
                    case MobilePlatformID.Android:
                        {
                            Syromex.CBS.ProductClient.CommIncreaseDataCollect ("OtherCompetitors", "InstallDriver_Android");
                            break;
                        }
                    case MobilePlatformID.iPhoneOS:
                        {
                            Syromex.CBS.ProductClient.CommIncreaseDataCollect ("OtherCompetitors", "InstallDriver_iTunes");
                            break;
                        }
                    case MobilePlatformID.Symbian:
                        {
                            Syromex.CBS.ProductClient.CommIncreaseDataCollect ("OtherCompetitors", "InstallDriver_Symbian");
                            break;
                        }

                }
            }

        }

        /// <summary>
        /// For iOS, records the device class name only when the info object implements the iOS info
        /// interface. For Symbian, records a counter only when the manufacturer contains the fixed
        /// string, ignoring case. Other platforms record nothing.
        /// </summary>
        private void CollectDevicePlatform()
        {
            using (new NSAutoreleasePool())
            {
                MobilePlatformID kind = device.DeviceInfo.OSPlatform;
                switch (kind) 
                {
                    case MobilePlatformID.iPhoneOS:
                        {
                            ZALRELIN.Device.IOS.IIOSDeviceInfo devInfo = device.DeviceInfo as ZALRELIN.Device.IOS.IIOSDeviceInfo;
                            if (devInfo != null)
                            {
                                Syromex.CBS.ProductClient.CommIncreaseDataCollect ("TransPlatform", "Has" + devInfo.DeviceClassName);                                
                                System.Console.WriteLine("CollectDevicePlatform iOS...");
							}
							break;
						}
                    case MobilePlatformID.Symbian:
                        {
                            string manufacturer = device.DeviceInfo.Manufacturer;
                            if ((!string.IsNullOrEmpty(manufacturer)) && manufacturer.IndexOf("NOKIA", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                Syromex.CBS.ProductClient.CommIncreaseDataCollect ("TransPlatform", "HasNokia");                                
                                System.Console.WriteLine("CollectDevicePlatform Symbian...");
                            }
                            break;
                        }

                }
            }
        }

        /// <summary>
        /// Called from OnConnected after device info is loaded. It records the OS version per
        /// platform, plus root state for Android, then model, brand, carrier, screen size, total
        /// storage and SD card presence for every platform.
        /// </summary>
        private void CBSDataCollectDeviceVersion()
        {
            using (new NSAutoreleasePool())
            {
                MobilePlatformID platform = device.DeviceInfo.OSPlatform;
                switch (platform)
                {
                    case MobilePlatformID.Android:
                        {
                            Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("DeviceOsUnique_Android", Utils.ProcessCBSData(device.DeviceInfo.OSPlatform.ToString() + "_" + device.DeviceInfo.OSVersion));

                            if (device.DeviceInfo.HasRoot)
                            {
                                Syromex.CBS.ProductClient.CommIncreaseDataCollect("Root_First", "Root");
                            }
                            else
                            {
                                Syromex.CBS.ProductClient.CommIncreaseDataCollect("Root_First", "UnRoot");
                            }

                            break;
                        }
                    case MobilePlatformID.iPhoneOS:
                        {
                            Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("DeviceOsUnique_iOS", Utils.ProcessCBSData(device.DeviceInfo.OSPlatform.ToString() + "_" + device.DeviceInfo.OSVersion));
                            break;
                        }
                    case MobilePlatformID.Symbian:
                        {
                            Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("DeviceOsUnique_Symbian", Utils.ProcessCBSData(device.DeviceInfo.OSPlatform.ToString() + "_" + device.DeviceInfo.OSVersion));
                            break;
                        }
                }                
                string DeviceType = Utils.ProcessCBSData(device.DeviceInfo.Manufacturer + " " + device.DeviceInfo.Model);
                Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("DeviceTypeUnique", DeviceType.ToUpper()); 
                Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("DeviceBrand", device.DeviceInfo.Manufacturer.ToUpper());
                
                if (!string.IsNullOrEmpty(device.DeviceInfo.Carrier))
                {
                    Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("DeviceCarrier", device.DeviceInfo.Carrier.ToUpper());
                }
                Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("DeviceScreenSize", string.Format("{0}*{1}", device.DeviceInfo.ScreenSize.Width, device.DeviceInfo.ScreenSize.Height));
                
                Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("DeviceStorage", GetFileSizeStr(device.StorageInfos.Card.Total + device.StorageInfos.Memory.Total + device.StorageInfos.ExternalCard.Total));
                
                // The two card checks are independent, so a device with both cards counts both
                // InnerSD and OutsideSD. NoSD is counted only when both totals are zero or less.
                if (device.StorageInfos.Card.Total > 0)
                {
                    Syromex.CBS.ProductClient.CommIncreaseDataCollect("SDCard", "InnerSD");
                }
                if (device.StorageInfos.ExternalCard.Total > 0)
                {
                    Syromex.CBS.ProductClient.CommIncreaseDataCollect("SDCard", "OutsideSD");
                }
                if (device.StorageInfos.ExternalCard.Total <= 0 && device.StorageInfos.Card.Total <= 0)
                {
                    Syromex.CBS.ProductClient.CommIncreaseDataCollect("SDCard", "NoSD");
                }
                
                // Card.Total is divided by 1024 three times, giving binary gigabytes, before
                // formatting with the precision argument 2.
                Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("SDcardAmount", Utils.FormatNumbersRegion(device.StorageInfos.Card.Total / 1024 / 1024 / 1024, 2)); 

            }
        }

        /// <summary>
        /// Formats a size in binary units, truncating toward zero. For example, 1536 gives "1KB"
        /// and 3,221,225,472 gives "3GB". Zero, negative values and sizes of 1 TiB or more return
        /// an empty string.
        /// </summary>
        private string GetFileSizeStr(long fileSize)
        {
            string str = string.Empty;
            if (fileSize > 0 && fileSize < 1024L)
                str = string.Format("{0}B", fileSize);
            else if (fileSize >= 1024L && fileSize < 1048576L)
                str = string.Format("{0}KB", fileSize / 1024L);
            else if (fileSize >= 1048576L && fileSize < 1073741824L)
                str = string.Format("{0}MB", fileSize / 1048576L);
            else if (fileSize >= 1073741824L && fileSize < 1099511627776L)
                str = string.Format("{0}GB", fileSize / 1073741824L);
            return str;
        }

        /// <summary>
        /// Read and written without side effects. A change takes effect on the next UI update, not
        /// immediately.
        /// </summary>
        public DeviceTypes DeviceType{
            get { return this.deviceType; }
            set { this.deviceType = value; }        
        }

        /// <summary>
        /// The setter reloads the displayed device name only when the value actually changes.
        /// </summary>
        public string Title {
            get {
                return this.title;
            }
            set {
                if (value != this.title) {
                    this.title = value;
                    this.LoadDeviceInfo();
                }
            }
        }

        /// <summary>
        /// CurrentPage is hidden from the property browser and the designer. Setting it goes
        /// through ShowPage, so it updates the UI as well as the stored page.
        /// </summary>
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ConnectionPageType CurrentPage{
            get { 
                return this.currentPage;
            }
            set{
                ShowPage(value);
            }        
        }
        /// <summary>
        /// Device is hidden from the property browser and the designer. Setting it is a no-op for
        /// the same device. Otherwise it unsubscribes the old connection's handlers, resets the
        /// slot, subscribes the new one and runs OnDeviceChanged, which starts connecting.
        /// Unsubscribing with new delegate instances works because delegate equality compares
        /// target and method.
        /// </summary>
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMobileDevice Device {
            get {
                return this.device;
            }
            set {
                if (value != this.device) {
                    if (this.device != null) {
                        this.device.Connection.Connected -= new EventHandler(OnConnected);
                        this.device.Connection.DisConnected -= new EventHandler(OnDisConnected);
                        this.device.Connection.BeginConnected -= new DeviceConnectingEventHandler(OnBeginConnect);
                        this.device.Connection.ConnectStepChanged -= new ConnectionStepChangedEventHandler(OnConnectStepChanged);
                        this.device.Connection.EndConnected -= new DeviceConnectingEventHandler(OnEndConnected);
                        this.device.Connection.DeviceInfo.Changed -= new EventHandler(OnDeviceInfoChanged);
                        this.ShowPage(ConnectionPageType.Welcome);

                        // Tip closing and progress reset are queued without waiting, so they may
                        // run after the new device is already assigned below.
                        BeginInvokeOnMainThread(delegate() {
                                this.CloseTipWindows();
                                if (deviceType == DeviceTypes.Destination) {
                                    this.transUI.ChangeMobileConnectProgress(UI.MobileIdentifier.Destination, 0);
                                } else {
                                    this.transUI.ChangeMobileConnectProgress(UI.MobileIdentifier.Source, 0);
                                }
                        });
                    }

                    this.device = value;
                    if (this.device != null) {
                        // Shows the platform default image right away. A cached or downloaded
                        // image replaces it later, through LoadDevice.
                        this.LoadDefaultDeviceImage();

                        this.device.Connection.Connected += new EventHandler(OnConnected);
                        this.device.Connection.DisConnected += new EventHandler(OnDisConnected);
                        this.device.Connection.BeginConnected += new DeviceConnectingEventHandler(OnBeginConnect);
                        this.device.Connection.ConnectStepChanged += new ConnectionStepChangedEventHandler(OnConnectStepChanged);
                        this.device.Connection.EndConnected += new DeviceConnectingEventHandler(OnEndConnected);
                        this.device.Connection.DeviceInfo.Changed += new EventHandler(OnDeviceInfoChanged);
                    }

                    this.OnDeviceChanged(EventArgs.Empty);
                }
            }
        }

     
        private delegate int EncryiTunesBackupFlagMethod();

        /// <summary>
        /// Raised after every Device swap, including a swap to null, once LoadDevice has run.
        /// </summary>
        public event EventHandler DeviceChanged;
        /// <summary>
        /// Raised when the bound device reaches the Connected state.
        /// </summary>
        public event EventHandler DeviceLoaded;

        /// <summary>
        /// Raised only for disconnects from the currently bound device's connection.
        /// </summary>
        public event EventHandler DeviceDisConnected;

    }
}
