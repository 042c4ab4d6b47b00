using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel.Design;
using System.Threading;

using ZALRELIN;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Interop;
using ZALRELIN.Device.MTP;
using ZALRELIN.Configuration;
using Syromex.DataCollect;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// Driver Process Add/Update Cloud Driver
    /// </summary>
    class DriverProcessTask : AsyncTask
    {
        private static readonly IAsyncTaskScheduler InstallScheduler = new SingleAsyncTaskScheduler();
        private DeviceConnectPrepareStatus prepareStatus;
        private USBDeviceConnection connection;
        private IntPtr wndOwner;
        private AsyncTask parentTask;
        private int showDebugTimes;
        
        public DriverProcessTask(AsyncTask parentTask, USBDeviceConnection connection, DeviceConnectPrepareStatus prepareStatus, int showDebugTimes, IntPtr wndOwner,
            SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.parentTask = parentTask;
            this.connection = connection;
            this.prepareStatus = prepareStatus;
            this.wndOwner = wndOwner;
            this.showDebugTimes = showDebugTimes;
        }

        private void ReportDriverInstallResult()
        {
        }

        protected void CheckAndFire(bool drvierInstallOk)
        {
            prepareStatus = connection.ConnectPrepareCheck();
            if (CanContinue)
            {
                if ((prepareStatus & DeviceConnectPrepareStatus.AllReady) != DeviceConnectPrepareStatus.AllReady)
                {
                    WaitForPendingInstallEvents(60000);
                    prepareStatus = connection.ConnectPrepareCheck();
                }
                if (CanContinue)
                {
                    connection.DriverInitialize(this, drvierInstallOk);
                }
            }

            if ((prepareStatus & DeviceConnectPrepareStatus.AllReady) == DeviceConnectPrepareStatus.AllReady)
            {
                if ((prepareStatus & DeviceConnectPrepareStatus.DeviceInterfaceOk) != DeviceConnectPrepareStatus.DeviceInterfaceOk)
                {
                    parentTask.FireCompleted(false);
                    Loger.WriteLine("Driver Process Task Done! No DeviceInterfaceOk ", LogLevel.Debug);
                }
            }
            else if ((prepareStatus & DeviceConnectPrepareStatus.DeviceInterfaceOk) == DeviceConnectPrepareStatus.DeviceInterfaceOk
                && (connection.Status != DeviceConnectionStatus.Connected && connection.Status != DeviceConnectionStatus.Online))
            {
                parentTask.FireCompleted(false);
                Loger.WriteLine("Driver Process Task Done! DeviceInterfaceOk ", LogLevel.Debug);
            }
            Loger.WriteLine("Driver Process Task Done!", LogLevel.Debug);
        }

        protected override bool OnWork(object workUserState)
        {
            if (IsCancelled)
            { 
                return false; 
            }
            if (showDebugTimes > 1)
            {
                return true;
            }
            connection.DeviceInfo.DriverInstallState = DeviceDriverInstallState.Installing;
            bool processOk = false;

            processOk = ProcessLocalDriver();
            var expectInterface = connection.DeviceInfo.FindExpectInterface();
            if (!processOk || !DriverIsOk() || expectInterface == null)
            {
                processOk = ProcessCloudDriver();
            }

            CheckAndFire(processOk);

            if (processOk)
            {
                connection.DeviceInfo.DriverInstallState = DeviceDriverInstallState.Installed;
            }
            else
            {
                connection.DeviceInfo.DriverInstallState = DeviceDriverInstallState.Fail;
            }

            return processOk;
        }

        private bool ProcessLocalDriver()
        {
            #region Find Drivers, Download Local Driver
            DriverDownloadTask downloadTask = new DriverDownloadTask(connection, prepareStatus, PreferredDriverLocation.Local, null, null);
            if (!ExecuteTask(downloadTask, string.Empty, TaskStep.Downloading, 0.4))
            {
                downloadTask.DeleteLocal(this);
                return false;
            }
            #endregion

            if (IsCancelled)
            {
                return false;
            }

            DriverInstallTask installTask = new DriverInstallTask(connection, downloadTask.DriverInfo, wndOwner, null, null);
            InstallScheduler.Add(installTask);
            if (!ExecuteTask(installTask, "InstallDriver", TaskStep.InterfaceInstalling, downloadTask.DriverInfo.Name, 0.4))
            {
                installTask.WaitResultErrorCode();
                return false;
            }

            downloadTask.DeleteLocal(this);
            return true;
        }

        private bool ProcessCloudDriver()
        {
            ProcessCloudDriver processCloudDriverTask = new ProcessCloudDriver(connection, wndOwner, null, null);
            return ExecuteTask(processCloudDriverTask, "InstallCloudDriver", TaskStep.DriverInstalling, 0.4);
        }


        private bool DriverIsOk()
        {
            prepareStatus = connection.ConnectPrepareCheck();
            return (prepareStatus & DeviceConnectPrepareStatus.AllReady) == DeviceConnectPrepareStatus.AllReady;
        }

        private void WaitForPendingInstallEvents(int msec)
        {
            int startTick = Environment.TickCount;
            while (Environment.TickCount - startTick < msec && !IsCancelled)
            {
                if (!DeviceHelper.IsPendingInstallEvents(connection.DeviceInfo.Id, 200))
                {
                    break;
                }
            }
        }

        protected void Log(string line)
        {
        }
    }

    class DriverUnZipTask : AsyncTask
    {
        private static int lastId = new Random(Environment.TickCount).Next();
        private static readonly object syncId = new object();
        private USBDriverInfo driverInfo;
        private string unzipFolder;
        private string driverFilePath;

        public DriverUnZipTask(USBDriverInfo driverInfo, string driverFilePath
            , SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.driverInfo = driverInfo;
            this.driverFilePath = driverFilePath;
        }

        protected override bool OnWork(object workUserState)
        {
            return UnZipDriver(driverInfo);
        }

        /// <summary>
        /// Unzip driver folder
        /// </summary>
        private bool UnZipDriver(USBDriverInfo driverInfo)
        {
            string driversPath = Path.Combine(BaseConfig.Instance.Drivers.DriversPath, driverInfo.SVID);
            int newId = 0;
            lock (syncId)
            {
                newId = new Random(lastId).Next();
                lastId = newId;
            }
            unzipFolder = Path.Combine(driversPath, Path.GetFileNameWithoutExtension(driverInfo.DriverFileName) + newId.ToString());

            try
            {
                if (!DoUnZip(BaseConfig.Instance.System.DefaultEncryptKey))
                {
                    return DoUnZip(BaseConfig.Instance.System.GeneralEncryptKey);
                }
                return true;
            }
            catch (DORLAVIO.Zip.ZipException)
            {
                return DoUnZip(BaseConfig.Instance.System.GeneralEncryptKey);
            }
        }

        private bool DoUnZip(string password)
        {
            if (Directory.Exists(unzipFolder))
            {
                Directory.Delete(unzipFolder, true);
            }

            AsyncTask unzipTask = ZipHelper.UnZipFileTask(driverFilePath, unzipFolder, password);
            bool downloaded = ExecuteTask(unzipTask, TaskStep.UnzipCloudDriver);
            if (downloaded)
            {
                driverInfo.DriverPath = unzipFolder;
            }

            return downloaded;
        }

        public bool DeleteLocal(IAsyncTaskExecution task)
        {
            for (int i = 0; i < 3; ++i)
            {
                if (FileUtils.SafeDeleteDirectory(unzipFolder, true, 1))
                {
                    return true;
                }
                if (task != null)
                {
                    task.Sleep(3000);
                }
                else
                {
                    ThreadSleep(3000);
                }
            }

            return false;
        }
    }

    /// <summary>
    /// USB device connection
    /// </summary>
    public abstract class USBDeviceConnection : DeviceConnection, IUSBDeviceConnection
    {
        private IAsyncTask driverTask;

        public USBDeviceConnection(USBDeviceBaseInfo usbBaseInfo)
            : base(usbBaseInfo, DeviceConnectionMode.USB)
        {
            IServiceContainerHelper.AddService<IMTPConnection>(this, GetMtpConnection);
        }

        public IAsyncTask FixOffline(bool blockEvents)
        {
            AsyncTask task = GetFixOfflineTask(blockEvents);
            task.Start();
            return task;
        }

        public AsyncTask GetFixOfflineTask(bool blockEvents)
        {
            return AsyncTask.NewTask(string.Empty, DoFixOffline, blockEvents);
        }

        protected virtual bool DoFixOffline(IAsyncTaskExecution task, bool blockEvents)
        {
            Loger.WriteLine(string.Format("DoFixOffline({0})", DeviceInfo.Id), LogLevel.Info);
            if (blockEvents)
            {
                BeginPreventEvents(PreventingEvents.All);
            }
            try
            {
                bool fix = task.WaitTaskDone(DeviceInfo.DeviceNode.ChangeState(DeviceNodeStateChange.Stop | DeviceNodeStateChange.Start), 30000);
                if (fix)
                {
                    task.Sleep(1000);
                    WaitForPendingInstallEvents(task, 3000);
                }
                if (fix)
                {
                    DeviceInfo.DeviceNode.Refresh(true);
                    DeviceInfo.Refresh();
                }
                return fix;
            }
            finally
            {
                if (blockEvents)
                {
                    EndPreventEvents(true);
                }
            }
        }

        /// <summary>
        /// Wait for no pending # events.
        /// </summary>
        /// <returns>true, if No pending #, false, timeout.</returns>
        public bool WaitForPendingInstallEvents(IAsyncTaskExecution task, int msec)
        {
            bool result = false;
            int startTick = Environment.TickCount;
            while(Environment.TickCount - startTick < msec && (task == null || !task.IsCancelled))
            {
                WaitResult wr = DeviceHelper.WaitNoPendingInstallEvents(DeviceInfo.Id, 20);
                result = (wr == WaitResult.Success);
                if (wr != WaitResult.Timeout)
                {
                    break;
                }
            }

            return result;
        }

        protected virtual void DriverInstallStart(IAsyncTask task)
        {
            driverTask = task;
        }

        protected virtual void DriverInstallFinish(IAsyncTask task)
        {
            driverTask = null;
        }

        public bool WaitDriverInstallDone(IAsyncTaskExecution parentTask, int milliseconds)
        {
            bool result = true;

            IAsyncTask task = driverTask;
            if (task != null)
            {
                if (parentTask != null)
                {
                    result = parentTask.WaitTaskDone(task, milliseconds);
                }
                else
                {
                    result = task.WaitDone(milliseconds);
                }
            }

            return result;
        }

        public virtual bool DriverInitialize(IAsyncTaskExecution parentTask, bool installSuccess)
        {
            if (parentTask != null)
            {
                if (!IsReady && Status != DeviceConnectionStatus.Online && Status != DeviceConnectionStatus.InitWaitProcessing)
                {
                    parentTask.OnStepChanging("WaitReady", TaskStep.WaitReady);
                }
            }

            return true;
        } 

        public override AsyncTask GetBeginConnectTask(DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            return new USBConnectTask(this, toStatus, wndOwner, options, completed, userState);
        }

        protected override bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            bool ejected = this.DoDisConnect(task, null);
            if (ejected)
            {
                ejected = this.DeviceInfo.DeviceNode.Eject(options);
            }
            if (ejected)
            {
                ejected = base.DoEject(task, options);
            }

            return ejected;
        }

        double GetUSBTransferRate(double defaultRate)
        {
            double result = defaultRate;
            switch (DeviceInfo.DeviceNode.DeviceSpeed)
            {
                case USBDeviceSpeed.Low:
                    result = 768 * 256;
                    break;
                case USBDeviceSpeed.Full:
                    result = 768 * 2048;
                    break;
                case USBDeviceSpeed.High:
                    result = 480 * 1024 * 64;
                    break;
                case USBDeviceSpeed.Super:
                    result = 640 * 1024 * 64;
                    break;
            }

            if (!OSUtils.IsAndroid)
            {
                result *= 0.8;
            }

            return result;
        }

        public override double ReadTransferRate
        {
            get
            {
                double rate = base.ReadTransferRate;
                return GetUSBTransferRate(rate);
            }
        }

        public override double WriteTransferRate
        {
            get
            {
                double rate = base.WriteTransferRate;
                return GetUSBTransferRate(rate);
            }
        }

        public new USBDeviceBaseInfo DeviceInfo
        {
            get { return (USBDeviceBaseInfo)base.DeviceInfo; }
        }

        IUSBDeviceBaseInfo IUSBDeviceConnection.DeviceInfo
        {
            get { return (IUSBDeviceBaseInfo)DeviceInfo; }
        }

        private object GetMtpConnection(IServiceContainer container, Type serviceType)
        {
            return this.MtpConnection;
        }

        private MTPConnection mtpConnection;
        public virtual IMTPConnection MtpConnection
        {
            get
            {
                if (mtpConnection == null)
                {
                    mtpConnection = new MTPConnection(this);
                }
                return mtpConnection;
            }
        }

        /// <summary>
        /// MTP/WPD device connection
        /// </summary>
        internal class MTPConnection : USBDeviceConnection, IMTPConnection
        {
            private USBDeviceConnection owner;
            private MtpDevice device;
            private MtpDrives drives;
            private MtpFileService fileService;

            public MTPConnection(USBDeviceConnection owner)
                : base(owner.DeviceInfo)
            {
                this.owner = owner;
            }

            private void OnOwnerConnectStepChanged(object sender, ConnectionStepChangedEventArgs e)
            {
                OnConnectStepChanged(e);
            }

            public override DeviceConnectPrepareStatus ConnectPrepareCheck()
            {
                var ret = DeviceConnectPrepareStatus.AllReady;
                if (!string.IsNullOrEmpty(DeviceInfo.DeviceNode.WpdId))
                {
                    ret |= DeviceConnectPrepareStatus.DeviceInterfaceOk;
                }
                return ret;
            }

            protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
            {
                WaitDriverInstallDone(task, Timeout.Infinite);
                if (task.IsCancelled)
                {
                    return false;
                }

                var mode = DeviceInfo.WorkingMode;
                if (mode == DeviceWorkingMode.Recovery || mode == DeviceWorkingMode.AirPlay)
                {
                    this.Status = DeviceConnectionStatus.WorkingModeMess;
                    return false;
                }

                owner.ConnectStepChanged += OnOwnerConnectStepChanged;
                var result = owner.DoWaitReady(task, WaitReadyState.ReadyToConnect, wndOwner, options);
                owner.ConnectStepChanged -= OnOwnerConnectStepChanged;
                if (result)
                {
                    result = false;
                    var mtpNode = owner.DeviceInfo.DeviceNode.WpdNode;
                    if (mtpNode != null)
                    {
                        var dev = MtpDeviceHelper.CreateDevice(mtpNode.Id, mtpNode.SerialNumber);
                        if (dev != null)
                        {
                            this.device = dev;
                            if (Drives.Refresh())
                            {
                                this.Status = DeviceConnectionStatus.Online;

                                result = true;
                            }
                        }
                    }
                }
                return result;
            }

            public override IMTPConnection MtpConnection
            {
                get
                {
                    return this;
                }
            }

            private MtpDrives Drives
            {
                get
                {
                    if (drives == null)
                    {
                        drives = new MtpDrives(this);
                    }
                    return drives;
                }
            }

            IMTPDrives IMTPConnection.Drives
            {
                get { return Drives; }
            }

            public MtpDevice Device
            {
                get { return device; }
            }

            public IFileService FileService
            {
                get 
                {
                    if (fileService == null)
                    {
                        fileService = new MtpFileService(device);
                    }
                    return fileService; 
                }
            }

            private class MtpDrives : List<IMutableDriveInfo>, IMTPDrives
            {
                private MTPConnection owner;

                public MtpDrives(MTPConnection owner)
                {
                    this.owner = owner;
                    Refresh();
                }

                public bool Refresh()
                {
                    Clear();
                    foreach(var store in owner.Device.StorageMtpObjects)
                    {
                        var drive = new MtpDriveInfo(store);
                        Add(drive);
                    }

                    return this.Count > 0;
                }
            }

            private class MtpDriveInfo : IMutableDriveInfo
            {
                private MtpStorage storage;
                private MtpDirectoryInfo rootDirInfo;

                public MtpDriveInfo(MtpStorage storage)
                {
                    this.storage = storage;
                }

                public IMutableDirectoryInfo RootDirectory
                {
                    get 
                    {
                        if (rootDirInfo == null)
                        {
                            rootDirInfo = new MtpDirectoryInfo(storage);
                        }
                        return rootDirInfo; 
                    }
                }

                IDirectoryInfo IDriveInfo.RootDirectory
                {
                    get { return RootDirectory; }
                }

                public string Name
                {
                    get { return storage.Name; }
                }

                public string VolumeLabel
                {
                    get { return storage.ObjectID; }
                }

                public DriveType DriveType
                {
                    get { return DriveType.Removable; }
                }

                public string DriveFormat
                {
                    get { return "mtp"; }
                }

                public long TotalSize
                {
                    get { return (long)storage.TotalSpace; }
                }

                public long TotalFreeSpace
                {
                    get { return (long)storage.AvaiableSpace; }
                }

                public long AvailableFreeSpace
                {
                    get { return (long)storage.AvaiableSpace; }
                }
                public bool IsReady
                {
                    get { return !string.IsNullOrEmpty(storage.ObjectID); }
                }
            }
        }

        public class USBConnectTask : AsyncTask
        {
            private USBDeviceConnection connection;
            private DeviceConnectionToStatus toStatus;
            private string lastStep;
            private IntPtr wndOwner;
            private ConnectionOptions options;

            private double downloadStartPercent;
            private double downloadProgressWeight;
            private AsyncTask downloadInstallTask;

            public USBConnectTask(USBDeviceConnection connection, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.connection = connection;
                this.toStatus = toStatus;
                this.wndOwner = wndOwner;
                this.options = options;
                connection.ConnectStepChanged += OnStepChanged;
            }

            public override void Cancel()
            {
                base.Cancel();
                CancelDownload();
            }

            private void CancelDownload()
            {
                var downloadTask = this.downloadInstallTask;
                if (downloadTask != null)
                {
                    downloadTask.Cancel();
                }
            }

            protected override void OnCompleted(SyncCompletedEventArgs e)
            {
                base.OnCompleted(e);

                CancelDownload();

                string errorText = e.ErrorText;
                int errorCode = e.ErrorCode;
                if (e.IsSuccessCompleted)
                {
                    errorText = string.Empty;
                    errorCode = 0;
                }
                
#if NO_DATA_COLLECT_ONLINE
#else
                WSCollector.GetInstance().PushConnect(connection.DeviceInfo, connection.Status, toStatus, lastStep, errorText, errorCode, IsCancelled);
                if (!e.IsSuccessCompleted)
                {
                    if (string.IsNullOrEmpty(errorText))
                    {
                        errorText = connection.Status.ToString();
                    }
                    GATracker.Instance.TrackEvent("Connect_Behaviour", "ConnectFailed", errorText);
                }
#endif
            }

            private void OnStepChanged(object sender, ConnectionStepChangedEventArgs e)
            {
                if (e.Name.Length > 0)
                {
                    lastStep = e.Name;
                }

#if NO_DATA_COLLECT_ONLINE
#else
                switch (e.Step)
                {
                    case ConnectionStep.InstallGuard:
                        GATracker.Instance.TrackEvent("Connect_Behaviour", "Connect_InstallGuard", "InstallGuard");
                        break;
                    case ConnectionStep.StartGuard:
                        GATracker.Instance.TrackEvent("Connect_Behaviour", "Connect_InstallGuard", "StartGuard");
                        break;
                    case ConnectionStep.ConnectGuard:
                        GATracker.Instance.TrackEvent("Connect_Behaviour", "Connect_InstallGuard", "ConnectGuard");
                        break;
                }
#endif
            }

            private void DownloadAndInstallDriver(DeviceConnectPrepareStatus prepareStatus, double progressWeight, int showDebugTimes)
            {
                downloadStartPercent = this.LastPercent;
                downloadProgressWeight = progressWeight;
                
                downloadInstallTask = new DriverProcessTask(this, connection, prepareStatus, showDebugTimes, wndOwner, OnDownloadInstallCompleted, null);
                downloadInstallTask.ProgressChanged += OnDownloadInstallProgress;
                downloadInstallTask.StepChanged += OnDownloadStepChanged;
                downloadInstallTask.Start();

                connection.DriverInstallStart(downloadInstallTask);
            }

            private void OnDownloadInstallCompleted(object sender, SyncCompletedEventArgs e)
            {
                CancelChildrenTasks();

                connection.DriverInstallFinish(downloadInstallTask);
                downloadInstallTask = null;

#if NO_DATA_COLLECT_ONLINE
#else
                string result;
                if (e.IsSuccessCompleted)
                {
                    result = "success";
                }
                else
                {
                    result = "fail";
                }
                GATracker.Instance.TrackEvent("Connect_Behaviour", "Connect_InstallDriver", result);
#endif
            }

            private void OnDownloadStepChanged(object sender, IAsyncTaskStepEventArgs e)
            {
                OnStepChanged(e);
            }

            private void OnDownloadInstallProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
            {
                double percent = downloadStartPercent + Math.Round(downloadProgressWeight * e.ProgressPercentage);
                if (percent > this.LastPercent)
                {
                    this.OnProgress(percent);
                }
            }

            private bool WaitDriverDone()
            {
                AsyncTask task = downloadInstallTask;
                return task != null && task.WaitDone();
            }

            protected override bool OnWork(object workUserState)
            {
                switch (toStatus)
                {
                    case DeviceConnectionToStatus.ToConnect:
                    case DeviceConnectionToStatus.ToActive:
                        if (connection.Status == DeviceConnectionStatus.Connected || connection.Status == DeviceConnectionStatus.Online)
                        {
                            return true;
                        }
                        break;
                    case DeviceConnectionToStatus.ToOnline:
                        if (connection.Status == DeviceConnectionStatus.Online)
                        {
                            return true;
                        }
                        break;
                }

                return AutoConnect(this);
            }

            private void WaitForPendingInstallEvents(int msec)
            {
                connection.WaitForPendingInstallEvents(this, msec);
            }

            /// <summary>
            /// Autp Connect
            /// </summary>
            private bool AutoConnect(IAsyncTaskExecution task)
            {
                #region Connect Task
                connection.OnBeginConnected(this);
                try
                {
                    DeviceConnectPrepareStatus prepareStatus;

                    int tryTimes = 0;
                    bool connected = false;
                    int activeTimes = 0;
                    while (CanContinue && !connected && (tryTimes == 0 || connection.Status != DeviceConnectionStatus.TrustDevice))
                    {
                        ++tryTimes;

                        OnProgress(5);
                        double reminderWeight = 1;

                        connection.TipStatus = DeviceConnectionTipStatus.Connecting;

                        var info = connection.DeviceInfo;
                        switch (info.WorkingMode)
                        {
                            case DeviceWorkingMode.Recovery:
                            case DeviceWorkingMode.WebDAV:
                            case DeviceWorkingMode.AirPlay:
                            case DeviceWorkingMode.DNLA:
                                connection.Status = DeviceConnectionStatus.WorkingModeMess;
                                break;
                            default:
                                connection.Status = DeviceConnectionStatus.TryToConnect;
                                break;
                        }
                        OnStepChanging("Checking", TaskStep.Checking);
                        WaitForPendingInstallEvents(20000);
                        OnStepChanged(0.05);
                        if (IsCancelled)
                        {
                            return false;
                        }

                        var devNode = connection.DeviceInfo.DeviceNode;
                        var mtpNode = connection.DeviceInfo.FindExpectInterface();
                        if (devNode != null && tryTimes > 1)
                        {
                            if (devNode.Status == DeviceNodeStatus.NotLoad || devNode.Status == DeviceNodeStatus.Disabled || (mtpNode != null && mtpNode.Status == DeviceNodeStatus.NotLoad))
                            {
                                // Someone device will be error after driver installed. So immediately restart driver again after driver installed.
                                if (ExecuteTask(connection.GetFixOfflineTask(true)))
                                {
                                    continue;
                                }
                                else
                                {
                                    connection.Status = DeviceConnectionStatus.NeedReplug;
                                    OnStepChanging("NeedReplug", TaskStep.NeedReplug);
                                    WaitReplugTask replug = new WaitReplugTask(connection);
                                    if (ExecuteTask(replug))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                            }
                        }

                        prepareStatus = connection.ConnectPrepareCheck();

                        OnStepChanged(0.1);
                        reminderWeight -= 0.2;

                        bool onlyAssist = ((options & ConnectionOptions.AssistOnly) == ConnectionOptions.AssistOnly);

                        if (!IsCancelled
                            && info.WorkingMode == DeviceWorkingMode.Normal
                            && (prepareStatus & DeviceConnectPrepareStatus.DeviceInterfaceOk) != DeviceConnectPrepareStatus.DeviceInterfaceOk)
                        {
                            connection.Status = DeviceConnectionStatus.Active;
                            ++activeTimes;
                            if (!ExecuteTask(connection.GetWaitReadyTask(WaitReadyState.ApConnected, wndOwner, options)))
                            {
                                if (IsCancelled)
                                {
                                    break;
                                }
                                Sleep(3000);

                                if (onlyAssist)
                                {
                                    return false;
                                }
                            }
                            if (IsCancelled)
                            {
                                break;
                            }

                            if (connection.Status != DeviceConnectionStatus.TrustDevice)
                            {
                                connection.Status = DeviceConnectionStatus.TryToConnect;
                            }

                            OnStepChanging("Checking", TaskStep.Checking);
                            WaitForPendingInstallEvents(120000);
                            if (IsCancelled)
                            {
                                break;
                            }
                            prepareStatus = connection.ConnectPrepareCheck();
                        }

                        if (!IsCancelled
                            && !onlyAssist
                            && connection.Status != DeviceConnectionStatus.TrustDevice
                            && ((prepareStatus & DeviceConnectPrepareStatus.AllReady) != DeviceConnectPrepareStatus.AllReady)
                            && devNode != null && devNode.IsAvailable)
                        {
                            connection.Status = DeviceConnectionStatus.TryToActive;

                            reminderWeight -= 0.5;
                            DownloadAndInstallDriver(prepareStatus, 0.5, activeTimes);
                        }

                        if (IsCancelled)
                        {
                            break;
                        }

                        var connectTask = connection.GetConnectTask(toStatus, wndOwner, options, null, null);
                        connected = ExecuteTask(connectTask, string.Empty, 0, RemainWeight);
                        if (!connected && WaitDriverDone())
                        {
                            continue;
                        }

                        if ((connection.Status != DeviceConnectionStatus.InitWaitProcessing
                            && connection.ConnectPrepareCheck() == prepareStatus
                            && (prepareStatus & DeviceConnectPrepareStatus.DeviceInterfaceOk) == DeviceConnectPrepareStatus.DeviceInterfaceOk)
                            || info.WorkingMode != DeviceWorkingMode.Normal)
                        {
                            break;
                        }
                    }

                    return connected;
                }
                finally
                {
                    if (connection.Status == DeviceConnectionStatus.TryToConnect)
                    {
                        connection.Status = DeviceConnectionStatus.NotAllReady;
                    }
                    var connectingEventArgs = new DeviceConnectingEventArgs(this, connection.Status, IsCancelled);
                    if (connection.IsOnline)
                    {
                        connection.OnConnected(connectingEventArgs);
                    }
                    connection.OnEndConnected(connectingEventArgs);
                }
                #endregion
            }
        }
    }
}
