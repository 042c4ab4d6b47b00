using System;
using System.Collections.Generic;
using ZALRELIN.Data;
using ZALRELIN.Common;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Device.Interop;
using System.IO;
using System.Globalization;
using ZALRELIN.Device.IOS.iTunesBackup;
using ZALRELIN.Data.Plist;
using Microsoft.Win32;
using System.Security.AccessControl;
using ZALRELIN.Device.Content;
using ZALRELIN.Device.IOS.DeviceData;
namespace ZALRELIN.Device.IOS
{
    internal class IOSUSBConnection : USBDeviceConnection, IIOSDeviceConnection
    {
        /// <summary>
        /// Native device handle created from the node's PSN; its Arrived event drives plug and
        /// offline handling, and it is disposed in Dispose(true).
        /// </summary>
        private AMDevice device;
        /// <summary>
        /// Holds the result of the final DeviceListener.Start in InitService; DoWaitReady requests
        /// a forced restart only while this is true.
        /// </summary>
        private bool serviceOk;
        /// <summary>
        /// Records which service backs the listener. InitService reads it from DeviceListener, sets
        /// it to Apple or MobileGo after a fallback start, and passes it by ref to
        /// CheckServiceRunning, which may change it.
        /// </summary>
        private AppleMobileServiceType serviceType;
        /// <summary>
        /// True when the ConnectPrepareCheck inside InitService reported all four prepare flags; it
        /// gates both the fix-offline pass and the restart request in DoWaitReady.
        /// </summary>
        private bool driverIsOk;
        /// <summary>
        /// Set once a fix-offline task succeeds; from then on DoWaitReady passes needRestart as
        /// false to InitService.
        /// </summary>
        private bool fixedOffline;

        public IOSUSBConnection(USBDeviceBaseInfo baseInfo)
            : base(baseInfo)
        {
            // Writes WorkingMode, and outside Normal mode the ECID, onto the shared baseInfo
            // before the device handle is built; OnDeviceArrived and DoWaitReady later branch on
            // that mode.
            CheckWorkingMode(baseInfo);
            this.device = new AMDevice(baseInfo.PSN);
            this.device.Arrived += this.OnDeviceArrived;
            // Created eagerly here; the AppManager property recreates it if the field is ever
            // null.
            this.appManager = new BackupAppManager(device);
        }


        protected override void Dispose(bool disposing)
        {
            // The AMDevice is disposed only on the explicit disposal path, before the base class
            // releases its own state.
            if (disposing)
            {
                this.device.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Maps the USB product ID to a working mode: 0x1222 and 0x1227 give DFU, 0x1280 through
        /// 0x1283 give Recovery, and any other value gives Normal. When the node is null, the mode
        /// already stored on baseInfo is kept.
        /// </summary>
        private void CheckWorkingMode(USBDeviceBaseInfo baseInfo)
        {
            DeviceNodeInfo deviceNode = baseInfo.DeviceNode;
            if (deviceNode != null)
            {
                switch (deviceNode.PID)
                {
                    case 0x1222:
                    case 0x1227:

                        baseInfo.WorkingMode = DeviceWorkingMode.DFU;
                        break;
                    case 0x1280:
                    case 0x1281:
                    case 0x1282:
                    case 0x1283:

                        baseInfo.WorkingMode = DeviceWorkingMode.Recovery;
                        break;
                    default:

                        baseInfo.WorkingMode = DeviceWorkingMode.Normal;
                        break;
                }
            }
            // For example, a serial string containing the token "ECID:1A2B" yields ecid 6699 (hex
            // 1A2B); the parsed serial number output is not used.
            if (baseInfo.WorkingMode != DeviceWorkingMode.Normal)
            {
                ulong ecid;
                string sn;
                ParseECID(deviceNode.SerialNumber, out ecid, out sn);
                baseInfo.ECID = ecid;
            }
        }
        /// <summary>
        /// Splits on single spaces and scans every token. ECID: tokens are parsed as hexadecimal
        /// with the invariant culture. SRNM: tokens lose their five-character prefix and
        /// surrounding brackets, so "SRNM:[ABC123]" gives "ABC123". Both outputs start as 0 and
        /// empty, and a failed TryParse also leaves ecid at 0. A repeated field is overwritten, so
        /// the last token wins.
        /// </summary>
        private void ParseECID(string id, out ulong ecid, out string sn)
        {
            ecid = 0;
            sn = string.Empty;
            string[] strArray = id.Split(' ');
            for (int i = 0; i < strArray.Length; i++)
            {
                string str = strArray[i];
                if (str.StartsWith("ECID:", StringComparison.OrdinalIgnoreCase))
                {
                    ulong.TryParse(str.Substring("ECID:".Length), NumberStyles.AllowLeadingWhite | NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ecid);
                }
                else if (str.StartsWith("SRNM:", StringComparison.OrdinalIgnoreCase))
                {
                    sn = str.Substring("ECID:".Length).TrimStart('[').TrimEnd(']');
                }
            }
        }

        /// <summary>
        /// On arrival, the base plugged notification is raised first. Then, only in Normal mode and
        /// only if LoadInfo succeeds, device properties are copied into DeviceInfo, so DFU and
        /// Recovery devices are not queried. A departure matters only while online: the status
        /// becomes Offline before DisConnected is raised, so handlers already see the new state.
        /// </summary>
        private void OnDeviceArrived(object sender, DeviceArriveEventArgs e)
        {
            if (e.IsArrived)
            {
                base.OnPlugged();
                AMDeviceInfo deviceInfo = device.Info;
                if (base.DeviceInfo.WorkingMode == DeviceWorkingMode.Normal)
                { 
                    if (deviceInfo.LoadInfo())
                    {
                        this.UpdateDeviceInfo(null);
                    }
                } 
            }
            else if (base.IsOnline)
            {
                this.Status = DeviceConnectionStatus.Offline;
                this.OnDisConnected(EventArgs.Empty);
            }
        }
         
        internal bool InitMiniTunesVersion()
        {
            return true;
        }

        /// <summary>
        /// Outside PC mode, all four flags are reported at once. In PC mode, Driver,
        /// ServiceInstalled and ServiceStarted are added on every path, so only DriverSetuped
        /// depends on the node checks below.
        /// </summary>
        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            if (this.Mode == DeviceConnectionMode.PC)
            {
                DeviceConnectPrepareStatus status = DeviceConnectPrepareStatus.Driver;
                if (OSUtils.IsWindows)
                { 
                    // The expected child interface is checked first; DriverSetuped is added when
                    // its status is none of Reinstall, Started, DisableService, PendingClose or
                    // PendingInstall.
                    IDeviceNodeInfo node = this.DeviceInfo.FindExpectInterface();
                    if (node != null)
                    {
                        DeviceNodeStatus state = node.Status;
                        if ((state != DeviceNodeStatus.Reinstall) && (state != DeviceNodeStatus.Started)
                            && (state != DeviceNodeStatus.DisableService) && (state != DeviceNodeStatus.PendingClose)
                            && (state != DeviceNodeStatus.PendingInstall))
                        {
                            status |= DeviceConnectPrepareStatus.DriverSetuped;
                        }
                    }
                    else if ((this.DeviceInfo.WorkingMode != DeviceWorkingMode.Normal) && (this.DeviceInfo.DeviceNode != null))
                    {
                        // Without that interface, a DFU or Recovery device is judged by its own
                        // node using the same status rule.
                        DeviceNodeStatus state = this.DeviceInfo.DeviceNode.Status;
                        if ((state != DeviceNodeStatus.Reinstall) && (state != DeviceNodeStatus.Started)
                            && (state != DeviceNodeStatus.DisableService) && (state != DeviceNodeStatus.PendingClose)
                            && (state != DeviceNodeStatus.PendingInstall))
                        {
                            status |= DeviceConnectPrepareStatus.DriverSetuped;
                        }
                    }
                }
                else
                {
                    // On non-Windows hosts the driver is taken as set up.
                    status |= DeviceConnectPrepareStatus.DriverSetuped;
                }
                // From iTunes 12.1 on, the newer service name is tried first; otherwise the field
                // initializers put the older name first.
                if (AppleMobileDevice.iTunesVersion.CompareTo(new Version(12, 1)) >= 0)
                {
                    mobileServiceOne = mobileServiceNew;
                    mobileServiceTwo = mobileServiceOld;
                }
                status |= DeviceConnectPrepareStatus.ServiceInstalled;
                if (OSUtils.IsWindows)
                {
                    // When no service is detected running, the names are swapped if the first
                    // fails CheckService and the second passes. The swap is stored in the fields,
                    // so later start and stop calls keep the new order.
                    if (!DeviceListener.CheckServiceRunning(null, ref serviceType))
                    {
                        if (!this.CheckService(mobileServiceOne, ref status) && this.CheckService(mobileServiceTwo, ref status))
                        {
                            string str = mobileServiceOne;
                            mobileServiceOne = mobileServiceTwo;
                            mobileServiceTwo = str;
                        }
                    }
                }
                status |= DeviceConnectPrepareStatus.ServiceStarted;
                return status;
            }
            return (DeviceConnectPrepareStatus.Driver | DeviceConnectPrepareStatus.DriverSetuped | DeviceConnectPrepareStatus.ServiceStarted | DeviceConnectPrepareStatus.ServiceInstalled);
        }

        private const string mobileServiceOld = "Apple Mobile Device";
        private const string mobileServiceNew = "Apple Mobile Device Service";
        /// <summary>
        /// Preferred service name for StartiTunesService and StopiTunesService; ConnectPrepareCheck
        /// may reassign it or swap it with mobileServiceTwo.
        /// </summary>
        private string mobileServiceOne = "Apple Mobile Device";
        private string mobileServiceTwo = "Apple Mobile Device Service";
        /// <summary>
        /// Read directly by IsAppInstalled; the AppManager property recreates it on demand.
        /// </summary>
        private BackupAppManager appManager;
        /// <summary>
        /// Overload that discards the status flags by passing a throwaway None value.
        /// </summary>
        private bool CheckService(string serviceName)
        {
            DeviceConnectPrepareStatus status = DeviceConnectPrepareStatus.None;
            return this.CheckService(serviceName, ref status);
        }
        private bool CheckService(string serviceName, ref DeviceConnectPrepareStatus result)
        {

            return false;
        }

        /// <summary>
        /// Runs the base driver initialization, then brings up the listener service with no owner
        /// window and no forced restart; only InitService's result is returned.
        /// </summary>
        public override bool DriverInitialize(IAsyncTaskExecution parentTask, bool installSuccess)
        {
            base.DriverInitialize(parentTask, installSuccess);
            return this.InitService(parentTask, IntPtr.Zero, false);
        }

        /// <summary>
        /// Returns whether a device listener is running. On Android it only starts listening for
        /// this device id. Elsewhere DeviceListener.Start is tried first, and on other non-Windows
        /// hosts that result is final. On Windows, a failure escalates to starting the Apple
        /// service. If that still fails, the Apple service is stopped and the listener's own
        /// service is started, recorded as MobileGo. When running, the listener is started once
        /// more, and that result becomes both the return value and serviceOk.
        /// </summary>
        private bool InitService(IAsyncTaskExecution parentTask, IntPtr wndOwner, bool needRestart)
        {
            if (OSUtils.IsAndroid)
            {
                return DeviceHelper.StartListen(this.DeviceInfo.Id, wndOwner);
            }
            bool changed=false;
            bool running = DeviceListener.Start(parentTask);
            serviceType = DeviceListener.RunningServiceType;
            if (OSUtils.IsWindows)
            {
                if (!running)
                { 
                    // changed reports whether a service state was altered; together with an Apple
                    // service type it later triggers the fix-offline pass.
                    running = this.StartiTunesService(parentTask, out changed);
                    if (running)
                    {
                        serviceType = AppleMobileServiceType.Apple;
                        // Starting the service is not enough: the listener must also detect it
                        // running, and CheckServiceRunning may update serviceType.
                        running = DeviceListener.CheckServiceRunning(parentTask, ref serviceType);
                    }

                }

                if (!running)
                { 
                    // The Apple service is stopped before the listener's own service is started;
                    // the stop result is not checked.
                    this.StopiTunesService(parentTask);
                    running = DeviceListener.StartMyAppleService(parentTask, out changed);
                    if (running)
                    {
                        serviceType = AppleMobileServiceType.MobileGo;
                    } 
                }
                if (running)
                {
                    // HasFlag on the combined mask requires every one of the four bits to be
                    // present.
                    this.driverIsOk = this.ConnectPrepareCheck().HasFlag((DeviceConnectPrepareStatus.Driver | DeviceConnectPrepareStatus.DriverSetuped | DeviceConnectPrepareStatus.ServiceStarted | DeviceConnectPrepareStatus.ServiceInstalled));
                    if (!parentTask.IsCancelled && driverIsOk)
                    {
                        // Either a newly changed Apple service or a caller-requested restart stops
                        // the listener and runs the fix-offline task; success is remembered in
                        // fixedOffline.
                        if ((changed && (serviceType == AppleMobileServiceType.Apple)) || needRestart)
                        {
                            DeviceListener.Stop();
                            if (parentTask.ExecuteTask(this.GetFixOfflineTask(true)))
                            {
                                this.fixedOffline = true; 
                            }
                        }
                    }
                    // Start runs again on every running path, which reopens the listener after the
                    // Stop above.
                    running = DeviceListener.Start(parentTask);
                    this.serviceOk = running;
                }
            }
            return running;
        }
    

        /// <summary>
        /// An UnPair step reported with status None marks the connection Busy. It is forwarded to
        /// the base unless the tip currently shows InstallDriver. Every other step passes straight
        /// through.
        /// </summary>
        protected override void OnConnectTaskStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            if (((e.Value is ConnectionStep) && (e.Status == TaskCompletedStatus.None))
                && (((ConnectionStep)e.Value) == ConnectionStep.UnPair))
            {   //非正常流程，直接进入解锁配对状态
                base.Status = DeviceConnectionStatus.Busy;
                if (base.TipStatus != DeviceConnectionTipStatus.InstallDriver)
                {
                    base.OnConnectTaskStepChanged(sender, e);
                }
            }
            else
            {
                base.OnConnectTaskStepChanged(sender, e);
            }
        }

        /// <summary>
        /// Works in stages with a cancellation check between each one: wait for driver install, run
        /// InitService, reject DFU and Recovery as UnSupport, then wait for the listener to report
        /// this device's PSN. Any failed or cancelled stage returns false.
        /// </summary>
        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            if (task.IsCancelled)
            {
                return false;
            }
            base.WaitDriverInstallDone(task, -1);
            if (task.IsCancelled)
            {
                return false;
            }
            bool ready = this.InitService(task, wndOwner, false);
            if (!ready)
            {
                return false;
            }
            if (task.IsCancelled)
            {
                return false;
            } 
          
            DeviceWorkingMode mode = this.DeviceInfo.WorkingMode;
            if ((mode == DeviceWorkingMode.DFU) || (mode == DeviceWorkingMode.Recovery))
            {
                this.Status = DeviceConnectionStatus.UnSupport;
                return false;
            }
         
            // Each wait slice lasts 30000 ms, or 10000 ms on Android; the overall limit comes from
            // CheckIsTimeout applied to the time elapsed since span.
            int ms = 30000;
   
            IDeviceNodeInfo child = base.DeviceInfo.FindExpectInterfaceByClass();
            if (OSUtils.IsAndroid)
            {
                ms = 10000;
            }
            // WorkingTime is captured here so the timeout counts only time spent in the loop
            // below, not the earlier stages.
            TimeSpan span = task.WorkingTime;

            // The wait registered for this PSN is disposed when the loop ends, whether it ended
            // ready, timed out or cancelled.
            using (IAsyncTask waitTask = DeviceListener.AddWait(this.device.PSN, null, null))
            {
                while (!base.CheckIsTimeout(task.WorkingTime - span, options) && !task.IsCancelled)
                {
                    ready = task.WaitTaskDone(waitTask, ms);
                    if (ready)
                    {
                        break;
                    }

                    // A restart is requested only if no fix-offline has succeeded yet, the
                    // expected class interface exists and is Normal, both the service and driver
                    // checks passed, and the connection is not Offline. Otherwise InitService runs
                    // without forcing a restart.
                    bool restart = !task.IsCancelled && !this.fixedOffline && (((child != null) && (child.Status == DeviceNodeStatus.Normal)) 
                        && (this.serviceOk && this.driverIsOk) && (this.Status != DeviceConnectionStatus.Offline));
                    ready = this.InitService(task, wndOwner, restart);

                    // If the service cannot be brought back, waiting stops and the method fails.
                    if (!ready)
                    {
                        break;
                    }
                }
            }
            if (ready)
            {
                // Once the PSN appears, a WaitReadyTask carries the connection to the requested
                // state, and its result is the final answer.
                WaitReadyTask readyTask = new WaitReadyTask(this, expectState, options);
                ready = task.ExecuteTask(readyTask);
            }
            return ready;
        }

        /// <summary>
        /// Runs only when no task is given or the task can continue. Updates sit between
        /// BeginUpdate and EndUpdate, with EndUpdate in finally so an exception from a device
        /// property still closes the update. An empty model or name keeps the previous value, while
        /// the icon set and OS version are overwritten on every run.
        /// </summary>
        public void UpdateDeviceInfo(IAsyncTaskExecution task)
        {
            if (((task == null) || task.CanContinue) && (this.device != null))
            {
                AMDeviceInfo amInfo = this.device.Info;
                this.DeviceInfo.BeginUpdate();
                try
                {
                    string model = amInfo.Model;
                    if (!string.IsNullOrEmpty(model))
                    {
                        this.DeviceInfo.Model = model;
                    }
        
                    string deviceName = this.device.Info.DeviceName;
                    if (!string.IsNullOrEmpty(deviceName))
                    {
                        this.DeviceInfo.FriendlyName = deviceName;
                    }
                    this.DeviceInfo.AlternateImages = amInfo.GetLargeIconWithColor(this.DeviceInfo.LargeIcon);
                    this.DeviceInfo.OSVersion = amInfo.ProductVersion;
                    this.InitMiniTunesVersion();
                }
                finally
                {
                    DeviceInfo.EndUpdate();
                }
            }
        }

        /// <summary>
        /// A retried authorization is handled as a fix-offline run with events blocked; userState
        /// is not used.
        /// </summary>
        protected override bool DoRetryAuth(IAsyncTaskExecution task, object userState)
        {
            return DoFixOffline(task, true);
        }

        /// <summary>
        /// Tries three routes in order until one succeeds: the UWP service found by
        /// CheckUWPService, then mobileServiceOne, then mobileServiceTwo. Each named service is
        /// tried only if CheckService accepts it. stateChanged is true after a UWP start; for a
        /// named service it is whatever ServiceHelper.StartService reported for the last one
        /// attempted.
        /// </summary>
        private bool StartiTunesService(IAsyncTaskExecution task, out bool stateChanged)
        { 
            bool result = false;
            stateChanged = false;
            string uwpServicePath;
            if (CheckUWPService(out uwpServicePath))
            {
                // Wrapped as an AsyncTask that takes the executable path as its argument, and run
                // through the caller's ExecuteTask.
                AsyncTask uwpTask = AsyncTask.NewTask<string>(string.Empty, new AsyncTaskFunc<string>(StartUWPiTunesService), uwpServicePath, null, null);
                result = task.ExecuteTask(uwpTask);
                if (result)
                {
                    stateChanged = true;
                }
            }
            if (!result && this.CheckService(this.mobileServiceOne))
            {
                result = task.ExecuteTask(ServiceHelper.StartService(this.mobileServiceOne, out stateChanged));
            }
            if (!result && this.CheckService(this.mobileServiceTwo))
            {
                result = task.ExecuteTask(ServiceHelper.StartService(this.mobileServiceTwo, out stateChanged));
            }
            return result;
        }

        /// <summary>
        /// Reads the default value of the per-user App Paths key for iTunes.exe. If that file
        /// exists, its folder is searched for AppleMobileDeviceProcess.exe under AMDS64, then
        /// AMDS32, and the first match is returned. Any exception is swallowed and reported as not
        /// found with an empty path.
        /// </summary>
        private bool CheckUWPService(out string uwpServiceExePath)
        {
            try
            {
                using (RegistryKey itunes = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iTunes.exe"))
                {
                    if (itunes != null)
                    {
                        string defaultValue = (string)itunes.GetValue(string.Empty, string.Empty);
                        if (!string.IsNullOrEmpty(defaultValue) && File.Exists(defaultValue))
                        {
                            string itunesDir = Path.GetDirectoryName(defaultValue);
            
                            uwpServiceExePath = Path.Combine(itunesDir, "AMDS64", "AppleMobileDeviceProcess.exe");
                            if (File.Exists(uwpServiceExePath))
                            {
                                return true;
                            }

                            uwpServiceExePath = Path.Combine(itunesDir, "AMDS32", "AppleMobileDeviceProcess.exe");
                            if (File.Exists(uwpServiceExePath))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //ignore
            }
            uwpServiceExePath = string.Empty;
            return false;
        }

        /// <summary>
        /// Copies the service folder and its runtime DLLs to a folder named "iTunes" plus the
        /// source folder name (for example iTunesAMDS64) under CommonApplicationData\Apple
        /// Computer, then starts the copied executable through DeviceListener. Returns false if the
        /// source executable is missing or the copy does not exist.
        /// </summary>
        private bool StartUWPiTunesService(AsyncTask task, string uwpServiceExePath)
        {
            bool result = false;
            MutableFileInfo srcInfo = new MutableFileInfo(uwpServiceExePath);
            if (srcInfo.Exists)
            {
                MutableDirectoryInfo destDir = new MutableDirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                    , "Apple Computer","iTunes" + srcInfo.Directory.Name));
                // The whole AMDS folder is copied with overwrite, bringing the executable and its
                // sibling files.
                srcInfo.Directory.CopyTo(destDir,true);

                // Shared DLLs are taken from the folder one level up; CopyFileTo skips any that
                // are absent.
                var srcDir = srcInfo.Directory.Parent;
                CopyFileTo(srcDir, "AppleVersions.dll", destDir);
                CopyFileTo(srcDir, "ASL.dll", destDir);
                CopyFileTo(srcDir, "CFNetwork.dll", destDir);
                CopyFileTo(srcDir, "CoreFoundation.dll", destDir);
                CopyFileTo(srcDir, "dnssd.dll", destDir);
                CopyFileTo(srcDir, "icudt55.dll", destDir);
                CopyFileTo(srcDir, "libdispatch.dll", destDir);
                CopyFileTo(srcDir, "libicuin.dll", destDir);
                CopyFileTo(srcDir, "libicuuc.dll", destDir);
                CopyFileTo(srcDir, "libxml2.dll", destDir);
                CopyFileTo(srcDir, "objc.dll", destDir);
                CopyFileTo(srcDir, "pthreadVC2.dll", destDir);
                CopyFileTo(srcDir, "SQLite3.dll", destDir);
                CopyFileTo(srcDir, "zlib1.dll", destDir);

                // Runtime libraries come from VFS\SystemX64 under that same parent folder.
                var vfs = srcDir.GetDirectory(@"VFS\SystemX64");
                CopyFileTo(vfs, "msvcp100.dll", destDir);
                CopyFileTo(vfs, "msvcr100.dll", destDir);
                CopyFileTo(vfs, "msvcr120.dll", destDir);

                // Success depends on the copied executable existing, not on every DLL copy
                // succeeding.
                var destFile = destDir.GetFile(srcInfo.Name);
                result = destFile.Exists;
                if (result)
                {
                    result = DeviceListener.StartUWPAppleService(task, destFile.FullName);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies one named file with overwrite, and does nothing when the source file is absent.
        /// </summary>
        private void CopyFileTo(IDirectoryInfo srcDirInfo, string fileName,  IMutableDirectoryInfo destDirInfo)
        {
            var srcFileInfo = srcDirInfo.GetFile(fileName);
            if (srcFileInfo.Exists)
            {
                var destFileInfo = destDirInfo.GetFile(fileName);
                srcFileInfo.CopyTo(destFileInfo, true);
            }
        }

        /// <summary>
        /// Stops the first named service that CheckService accepts; the second is tried only if the
        /// first was not stopped. The stateChanged output is not used.
        /// </summary>
        private bool StopiTunesService(IAsyncTaskExecution task)
        {
            bool stopped = false;
            bool stateChanged;
            if (this.CheckService(this.mobileServiceOne))
            {
                stopped = task.ExecuteTask(ServiceHelper.StopService(this.mobileServiceOne, out stateChanged));
            }
            if (!stopped && this.CheckService(this.mobileServiceTwo))
            {
                stopped = task.ExecuteTask(ServiceHelper.StopService(this.mobileServiceTwo, out stateChanged));
            }
            return stopped;
        }

        /// <summary>
        /// The field is read once into a local, so the null check and the call use the same
        /// reference; the native device is disconnected before the base disconnect runs.
        /// </summary>
        protected override bool DoDisConnect(IAsyncTaskExecution task, object userState)
        {
            AMDevice device = this.device;
            if (device != null)
            {
                device.DisConnect();
            }
            return base.DoDisConnect(task, userState);
        }


        private void SetUnArrived()
        {
            this.device.SetUnArrived();
        }
  
        protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            return base.DoEject(task, options);
        }

        /// <summary>
        /// Runs only when the base check allows the shutdown kind and records the reboot; otherwise
        /// returns false without starting a task.
        /// </summary>
        protected override bool DoShutdown(IAsyncTaskExecution task, DeviceShutdownKind kind)
        {
            if (base.CheckAndRecordRebootNotPreventing(kind))
            {
                ShutdownTask shutdownTask = new ShutdownTask(this, kind);
                return task.ExecuteTask(shutdownTask, 1);
            }
            return false;
        }

        /// <summary>
        /// Exposes the base fix-offline logic internally, forwarding both arguments unchanged.
        /// </summary>
        internal new bool DoFixOffline(IAsyncTaskExecution task, bool blockEvents)
        {
            return base.DoFixOffline(task, blockEvents);
        }

        /// <summary>
        /// Performs reboot, shutdown or recovery entry according to the device's working mode, but
        /// only after the connection's OnShutdowning agrees; if it refuses, CancelAll is called.
        /// </summary>
        public class ShutdownTask : AsyncTask
        {
            private IOSUSBConnection connection;
            private DeviceShutdownKind kind;
            public ShutdownTask(IOSUSBConnection connection, DeviceShutdownKind kind)
            {
                this.connection = connection;
                this.kind = kind;
            }

            protected override bool OnWork(object workUserState)
            {

                bool success = false; 
                USBDeviceBaseInfo deviceInfo = this.connection.DeviceInfo;
                if (this.connection.OnShutdowning(this.kind))
                {
                    switch (deviceInfo.WorkingMode)
                    {
                        // Normal mode requires the device to be arrived; a departed device breaks
                        // out of the switch with success still false.
                        case DeviceWorkingMode.Normal:
                            AMDevice device = this.connection.BaseDevice;
                            if (device.IsArrived)
                            {
                                switch (this.kind)
                                {
                                    case DeviceShutdownKind.Reboot:
                                    case DeviceShutdownKind.Shutdown:
                                        if (device.Reboot(kind))
                                        {
                                            // After a successful reboot request, the connection is
                                            // ejected with NoLegacyMode, passing this task as the
                                            // execution context.
                                            this.connection.DoEject(this,EjectDeviceOptions.NoLegacyMode);
                                        }
                                        // For Shutdown, polls every 500 ms up to 120 times, about
                                        // 60 seconds, until the device departs or the task is
                                        // cancelled.
                                        if (kind == DeviceShutdownKind.Shutdown)
                                        {
                                            for (int i = 0; (!base.IsCancelled && device.IsArrived) && (i < 120); i++)
                                            {
                                                base.Sleep(500);
                                            }
                                        }
                                        break;

                                    case DeviceShutdownKind.EnterRecoveryMode:
                                        //cannot use this method to enter recovery mode only for restore devices.
                                        using(Session session = device.NewSession)
                                        {
                                            // The lockdown session is disposed after the call, and
                                            // success means the client returned
                                            // LockdownErrorCode.Success.
                                            success = session.Client.EnterRecovery() == LockdownErrorCode.Success;
                                        }
                                        return success;
                                    default:
                                        return success;
                                }
                            }
                            break;

                        case DeviceWorkingMode.DFU:
                            // DFU mode is rejected with an exception rather than a false result.
                            throw new MobileInvalidOperationException("DFU mode cannt support shutdown.", ExceptionCode.InvalidOperate);

                        case DeviceWorkingMode.Recovery:
                            // In Recovery only Reboot is handled: open the node's USB interface,
                            // enable auto-boot, then reboot, and close the interface afterwards.
                            // Any other kind returns false.
                            if (this.kind == DeviceShutdownKind.Reboot)
                            {
                                IUSBIOInterface usb = AppleMobileDevice.OpenRecoveryModeDevice(connection.DeviceInfo.DeviceNode.DevicePath);
                                if (usb != null)
                                {
                                    success = AppleMobileDevice.AMRecoveryModeDeviceSetAutoBoot(usb, true);
                                    if (success)
                                    {
                                        success = AppleMobileDevice.AMRecoveryModeDeviceReboot(usb);
                                    }
                                    usb.Close();
                                }
                            }
                            return success;
                    }
                }
                else
                {
                    base.CancelAll();
                }
                return success;
            }
        }
        public override double ReadTransferRate
        {
            get
            {
                if (OSUtils.IsAndroid)
                {
                    // On Android a fixed rate of 31,457,280 (30 × 1024 × 1024) is reported instead
                    // of the base value.
                    return 30 * 1024 * 1024;
                }
                return base.ReadTransferRate;
            }
        }

        public override double WriteTransferRate
        {
            get
            {
                if (OSUtils.IsAndroid)
                {
                    return 30 * 1024 * 1024;
                }
                return base.WriteTransferRate;
            }
        }

        /// <summary>
        /// Lazily recreates the manager for the current device when the field is null.
        /// </summary>
        internal BackupAppManager AppManager
        {
            get
            {
                if (appManager == null)
                {
                    appManager = new BackupAppManager(device);
                }
                return appManager;
            }
        }

        public IAsyncTask ClearBackupPassword(ExpectTaskState taskState, SyncCompletedHandler completed, object userState)
        {
            // Password operations use BaseDevice, which returns the same AMDevice held in device.
            return new BackupClearPasswordTask(BaseDevice, completed, userState)
                .Start(taskState);
        }

        public IAsyncTask ChangeBackupPassword(ExpectTaskState taskState, string oldPassword, string newPassword, SyncCompletedHandler completed, object userState)
        {
            return new BackupPasswordTask(BaseDevice, oldPassword, newPassword, completed, userState)
                .Start(taskState);
        }

        public IAsyncTask Backup(ExpectTaskState taskState, string path, SyncCompletedHandler completed, object userState)
        {
            // The path overload starts a full backup with no extra options.
            return new FullBackupTask(device, path, AppleBackupOptions.None, completed, userState)
                .Start(taskState);
        }

        public IAsyncTask Restore(ExpectTaskState taskState, string path, string password, SyncCompletedHandler completed, object userState)
        {
            // Wraps the path in a MutableDirectoryInfo and restores with
            // AppleRestoreOptions.Default.
            return new RestoreTask(device, new MutableDirectoryInfo(path), password, AppleRestoreOptions.Default, completed, userState)
                .Start(taskState);
        }

        public IAsyncTask Backup(ExpectTaskState taskState, IMutableDirectoryInfo backupDir, AppleBackupOptions options, SyncCompletedHandler completed, object userState)
        {
            return new FullBackupTask(device, backupDir, options, completed, userState)
                .Start(taskState);
        }

        public IAsyncTask Restore(ExpectTaskState taskState, IMutableDirectoryInfo backupDir, string password, AppleRestoreOptions options, SyncCompletedHandler completed, object userState)
        {
            return new RestoreTask(device, backupDir, password, options, completed, userState)
                .Start(taskState);
        }

        public IAsyncTask Reset(ExpectTaskState taskState, string password, AppleResetOptions options, SyncCompletedHandler completed, object userState)
        {
            return new ResetRestoreTask(device, password, options, completed, userState)
                .Start(taskState);
        }

        public bool CheckIsBackup(IMutableDirectoryInfo backupDir)
        { 
            // A folder counts as a backup when Info.plist, Status.plist and Manifest.plist all
            // exist, plus either Manifest.mbdb or Manifest.db.
            return backupDir.FileExists("Info.plist")
                && backupDir.FileExists("Status.plist")
                && backupDir.FileExists("Manifest.plist")
                && (backupDir.FileExists("Manifest.mbdb")
                || backupDir.FileExists("Manifest.db"));
        }

        /// <summary>
        /// 检测手机是否设置备份密码, 终止备份下一步方法
        /// </summary>
        public IAsyncTask CheckBackupPassword(ExpectTaskState taskState, SyncCompletedHandler completed, object userState)
        {
            return new BackupCheckLoadTask(device, completed, userState)
                .Start(taskState);
        }

        /// <summary>
        /// 备份自定义数据
        /// </summary>
        public ICustomBackupTask CustomBackup(ExpectTaskState taskState, IMutableDirectoryInfo backupDir, SyncCompletedHandler completed, object userState)
        {
            // The concrete task is kept in a local, so the ICustomBackupTask interface can be
            // returned after Start.
            var task= new CustomBackupTask(device, backupDir, AppleBackupOptions.None, completed, userState);
            task.Start(taskState);
            return task;
        }
        
        /// <summary>
        /// 还原app
        /// </summary>
        public IAsyncTask CustomRestore(string backupDir, string password,CustomContentTypes kind,SyncCompletedHandler completed, object userState)
        {
            // Built on this connection rather than the AMDevice, and started without an expected
            // task state.
            var task=new iTunesRestoreTask(this, backupDir, password, kind, completed, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// Only the first matching flag is tested, in the order WeChat, WhatsApp, Viber, Line, Kik,
        /// so a combined value checks just the earliest one. Each flag maps to a fixed bundle id
        /// looked up through appManager. When no flag matches, the method returns false and
        /// appversion stays empty.
        /// </summary>
        public bool IsAppInstalled(CustomContentTypes type, out string appversion)
        {
            bool exists = false;
            appversion = string.Empty;
            if ((type & CustomContentTypes.WeChat) == CustomContentTypes.WeChat)
            {
                if (appManager.IsAppInstalled("com.tencent.xin", out appversion))
                {
                    exists = true;
                } 
            }
            else if ((type & CustomContentTypes.WhatsApp) == CustomContentTypes.WhatsApp)
            {
                if (appManager.IsAppInstalled("net.whatsapp.WhatsApp", out appversion))
                {
                    exists = true; 
                }
            }
            else if ((type & CustomContentTypes.Viber) == CustomContentTypes.Viber)
            {
                if (appManager.IsAppInstalled("com.viber", out appversion))
                {
                    exists = true; 
                }
            }
            else if ((type & CustomContentTypes.Line) == CustomContentTypes.Line)
            {
                if (appManager.IsAppInstalled("jp.naver.line", out appversion))
                {
                    exists = true; 
                }
            }
            else if ((type & CustomContentTypes.Kik) == CustomContentTypes.Kik)
            {
                if (appManager.IsAppInstalled("com.kik.chat", out appversion))
                {
                    exists = true; 
                }
            }
            return exists;
        }
        public static BackupDeviceInfo GetiTunesBackup(string backuppath)
        {
            return iTunesBackupFilesBuildTask.ParseiTunesBackup(backuppath);
        }

        /// <summary>
        /// Public pass-through to the base DeviceInfo, which ShutdownTask reads through its
        /// connection.
        /// </summary>
        public USBDeviceBaseInfo DeviceInfo
        {
            get
            {
                return base.DeviceInfo;
            }
        }
        public AMDevice BaseDevice
        {
            get
            {
                return this.device;
            }
        }
    }
}
