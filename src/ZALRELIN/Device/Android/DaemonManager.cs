/*
 * Manages the daemon app on one Android device: reading its installed version, installing,
 * uninstalling, starting and stopping it, and passing on confirmation prompts from the phone. Load
 * sends a "daemon" IQ query over the device session, and OnLoad fills the shared deviceVersion
 * from the reply or, failing that, from the installed package version read over adb. Every install
 * entry point goes through GetInstallTask, which picks a package file or falls back to a
 * check-update task. It also hooks OnInstallTask, which mirrors install steps into the connection
 * status, and OnInstallCompleted, which records the new version. The constructor subscribes
 * OnConfirmOnPhone so that phone-side root prompts raise ElevationRootConfirm.
 */
using System;
using System.IO;
using System.Xml;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Utility;
using ZALRELIN.Device.Android.Utility;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    class DaemonManager : IDaemonManager, IMobileReadSync
    {
        private AndroidDevice device;
        /// <summary>
        /// Incremented only when the IQ query succeeds, not when OnLoad falls back to adb, so it
        /// counts successful daemon reads.
        /// </summary>
        int syncVersion;
        private SyncState syncState;
        private bool hasRootPower;
        
        private bool supportStreamMode = true;
        private DaemonConfig config = DaemonConfig.Current;
        /// <summary>
        /// A single instance updated in place by OnLoad and OnInstallCompleted, so anyone holding
        /// DeviceVersionInfo sees later changes.
        /// </summary>
        private DaemonVersionInfo deviceVersion;

        /// <summary>
        /// Non-null once StartUpdateMGADaemon has started a task, which keeps a second one from
        /// starting.
        /// </summary>
        private CheckUpdateMGATask updateMGATask = null;

        public DaemonManager(AndroidDevice device)
        {
            this.device = device;
            deviceVersion = DaemonVersionInfo.FromFile(string.Empty);

            // Routes incoming message packets whose body namespace is confirmonphone to
            // OnConfirmOnPhone.
            device.Session.PacketDispatcher.AddHandler("/msg/body[@ns='confirmonphone']", OnConfirmOnPhone);
        }

        public IAsyncTask Load(SyncCompletedHandler completed, Object userState)
        {
            IQPacket iqPacket = new IQPacket(IQPacketType.get,
                new IQQuery("daemon"));

            // OnLoad runs when the reply arrives; completed and userState are carried by the
            // session's async result, not by this class.
            IIQAsyncResult result = device.Session.SendIQPacket(iqPacket, OnLoad,
                completed, userState);

            return result;
        }

        /// <summary>
        /// A reply of type response sets the version from the packet; any other response state
        /// triggers an adb package-version lookup instead.
        /// </summary>
        private void OnLoad(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                DaemonPacket packet = e.GetResponse<DaemonPacket>();

                deviceVersion.Load(packet.daemon.versionname, packet.daemon.versioncode);

                syncVersion++;
                syncState = SyncState.Success;
            }
            else
            {
                string version;
                int versioncode;
                // Success here also marks the sync as Success, but syncVersion is left unchanged.
                bool result = AdbHelper.GetPackageVersion(null, device.Connection.DeviceInfo.PSN, DaemonConfig.Current.PackageName, out version, out versioncode);

                if (result)
                {
                    syncState = SyncState.Success;
                    deviceVersion.Load(version, versioncode);
                }
                else
                {
                    syncState = SyncState.Failed;
                }

            }
        }

        /// <summary>
        /// 安装Daemon
        /// </summary>
        public IAsyncTask Install(IFileProvider source, AppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            // Builds the task through the same path as InstallDaemon and starts it at once.
            AsyncTask task = this.GetInstallTask(source, options, completed, userState);
            task.Start();
            return task;
        }

        public IAsyncTask UnInstall(AppUninstallOptions options, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetUnInstallTask(options, completed, userState);
            task.Start();
            return task;
        }

        public AsyncTask GetUnInstallTask(AppUninstallOptions options, SyncCompletedHandler completed, Object userState)
        {
            // Uninstalls by the configured package name, converting the generic options to their
            // Android form.
            AppUninstallTask task = new AppUninstallTask(device.Connection.DeviceInfo.PSN, DaemonConfig.Current.PackageName, AndroidAppOptions.ToAndroid(options), completed, userState);
            return task;
        }

        /// <summary>
        /// 安装Daemon
        /// </summary>
        internal IAsyncTask InstallDaemon(IFileProvider source, AppInstallOptions options, SyncCompletedHandler completed, Object userState)
        {
            AsyncTask task = GetInstallTask(source, options, completed, userState);
            task.Start();
            return task;
        }

        public AsyncTask GetInstallTask(string daemonFile, AppInstallOptions options, SyncCompletedHandler completed, Object userState)
        {
            IFileProvider source = null;
            // A null or empty path leaves source null, so the other overload searches the
            // configured package paths.
            if (!String.IsNullOrEmpty(daemonFile))
            {
                source = new FileProvider(daemonFile);
            }

            return GetInstallTask(source, options, completed, userState);
        }
        
        public AsyncTask GetInstallTask(IFileProvider source, AppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            if (source == null)
            {
                // Search order is CommonPath, then LocalPath, and each is used only if the file
                // exists on disk; if neither exists, source stays null.
                if (!String.IsNullOrEmpty(config.CommonPath) && File.Exists(config.CommonPath))
                {
                    source = new FileProvider(config.CommonPath);
                }
                else if (!String.IsNullOrEmpty(config.LocalPath) && File.Exists(config.LocalPath))
                {
                    source = new FileProvider(config.LocalPath);
                }
            }

            // Delegate combination appends OnInstallCompleted, so the caller's handler runs first;
            // if completed was null, only OnInstallCompleted remains.
            completed += OnInstallCompleted;

            AsyncTask task;
            if (source != null)
            {
                task = AndroidAppHelper.InstallApp(device.Connection.DeviceInfo.PSN, source, AndroidAppInstallMedia.Auto, options, completed, userState);
            }
            else
            {
                // With no package file found, the check-update task takes over and gets the same
                // completed chain.
                task = GetCheckUpdateDaemonTask(completed, userState);
            }

            // Hooked for both task kinds, so install steps from either update the connection
            // status.
            task.StepChanged += OnInstallTask;
            return task;
        }

        /// <summary>
        /// Acts only when the step carries a parent task and an AndroidAppInstallStep value. Each
        /// handled step sets a matching DeviceConnectionStatus and re-raises a named step on the
        /// parent. Any other step is ignored.
        /// </summary>
        void OnInstallTask(object sender, IAsyncTaskStepEventArgs e)
        {
            IAsyncTaskExecution task = e.ParentTask;

            if (task != null && e.Value is AndroidAppInstallStep)
            {
                AndroidAppInstallStep step = (AndroidAppInstallStep)e.Value;
                switch (step)
                {
                    case AndroidAppInstallStep.NeedConfirmation:
                        ((DeviceConnection)device.Connection).Status = DeviceConnectionStatus.NeedAllowUnknownSources;
                        task.OnStepChanging("NeedAllowUnknownSource", TaskStep.InstallFile);
                        break;
                    case AndroidAppInstallStep.ConfirmInstall:
                        ((DeviceConnection)device.Connection).Status = DeviceConnectionStatus.ConfirmInstalldaemon;
                        task.OnStepChanging("ConfirmInstallDaemon", TaskStep.ConfirmInstall);
                        break;
                    case AndroidAppInstallStep.InsufficientStorage:
                        ((DeviceConnection)device.Connection).Status = DeviceConnectionStatus.Error;
                        task.OnStepChanging("InsufficientStorage", TaskStep.Check);

                        break;
                    case AndroidAppInstallStep.NeedAllowPCInstall:
                        ((DeviceConnection)device.Connection).Status = DeviceConnectionStatus.NeedAllowPCInstall;
                        task.OnStepChanging("NeedAllowUSBInstall", TaskStep.NeedAllowPCInstall);
                        break;
                }
            }
        }

        /// <summary>
        /// On success the version is taken from config.CommonVersion, whichever file was actually
        /// installed, and its name is copied into the device info.
        /// </summary>
        internal void OnInstallCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                deviceVersion.Assign(config.CommonVersion);
                device.DeviceInfo.DaemonVersion = deviceVersion.VersionName;
            }
            else
            {
                int errorCode = e.ErrorCode;
                // Error codes 8 and 33 get the same status and step as the NeedConfirmation
                // install step.
                if (errorCode == 8
                    || errorCode == 33)
                {
                    ((DeviceConnection)device.Connection).Status = DeviceConnectionStatus.NeedAllowUnknownSources;
                    ((IAsyncTaskExecution)e.Task).OnStepChanging("NeedAllowUnknownSource", TaskStep.InstallFile);                    
                }
            }
        }


        public IAsyncTask CheckUpdateDaemon(SyncCompletedHandler completed, Object userState)
        {
            CheckUpdateDaemonTask task = GetCheckUpdateDaemonTask(completed, userState);
            task.Start();
            return task;
        }
        
        /// <summary>
        /// Returns the task unstarted; CheckUpdateDaemon or the install task's caller starts it.
        /// </summary>
        public CheckUpdateDaemonTask GetCheckUpdateDaemonTask(SyncCompletedHandler completed, Object userState)
        {
            return new CheckUpdateDaemonTask(this, completed, userState);
        }
        

        public void StartUpdateMGADaemon()
        {
            // Starts only once per manager, and only when the configured daemon is not MGA and the
            // driver settings ask for MGA to be installed; it is given no completion handler.
            if (updateMGATask == null && config.DaemonType != DaemonType.MGA && BaseConfig.Instance.Drivers.InstallMGA)
            {
                updateMGATask = new CheckUpdateMGATask(this.device, null, null);
                updateMGATask.Start();
            }
        }

        public string PackageName
        {
            get { return config.PackageName; }
        }

        public string FileName
        {
            get { return config.FileName; }
        }

        public bool Exists
        {
            get 
            {
                try
                {
                    // Reading this property runs the start command. Only a FileNotFound result
                    // counts as absent, so any other result, such as a start failure, still
                    // reports true.
                    return AdbHelper.StartUp(config.StartCommand, device.Connection.DeviceInfo.PSN, null)
                            != StartUpResult.FileNotFound;
                }
                catch (Exception)
                {
                    // An exception from the start attempt is also treated as present.
                    return true;
                }
            }
        }

        public bool Start(IAsyncTaskExecution parentTask)
        {
            // True only for Succeed; every other StartUpResult gives false.
            bool result = AdbHelper.StartUp(config.StartCommand, device.Connection.DeviceInfo.PSN, parentTask) == StartUpResult.Succeed;
            return result;
        }

        public bool Stop(IAsyncTaskExecution parentTask)
        {
            bool result = false;
            try
            {
                // An UnknownCommandException leaves the result false, while any other exception
                // reaches the caller.
                result = AdbHelper.Stop(config.StopCommand, device.Connection.DeviceInfo.PSN, parentTask) == StartUpResult.Succeed;
            }
            catch (UnknownCommandException)
            {

            }
            return result;
        }

        public IAsyncTask Start(SyncCompletedHandler completed, Object userState)
        {
            // The adb call runs synchronously before any task exists, and the returned
            // DummyAsyncTask just carries the finished boolean.
            bool result = AdbHelper.StartUp(config.StartCommand, device.Connection.DeviceInfo.PSN, null) == StartUpResult.Succeed;
            
            return new DummyAsyncTask(result, string.Empty, completed, userState);
        }

        public IAsyncTask Stop(SyncCompletedHandler completed, Object userState)
        {
            bool result = false;
            try
            {
                // Same synchronous pattern as the Start overload, with an UnknownCommandException
                // giving a false result.
                result = AdbHelper.Stop(config.StopCommand, device.Connection.DeviceInfo.PSN, null) == StartUpResult.Succeed;
            }
            catch (UnknownCommandException)
            {
                
            }

            return new DummyAsyncTask(result, string.Empty, completed, userState);
        }

        public AndroidDevice Device
        {
            get { return device; }
        }

        public bool HasRootPower
        {
            get { return hasRootPower; }
            // Only code in this assembly can set it; nothing in this class assigns it.
            internal set { hasRootPower = value; }
        }

        public bool SupportStreamMode
        {
            // Set to true at construction and not changed anywhere in this class.
            get { return supportStreamMode; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Basic; }
        }

        public DaemonVersionInfo DeviceVersionInfo
        {
            get { return deviceVersion; }
        }

        public string Version
        {
            get { return deviceVersion.VersionName; }
        }

        public int VersionCode
        {
            get { return deviceVersion.VersionCode; }
        }

        private void OnElevationRootConfirm(EventArgs e)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot make the call fail.
            EventHandler handler = ElevationRootConfirm;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler ElevationRootConfirm;

        private void OnConfirmOnPhone(object sender, XmlElement packet)
        {
            // A null packet is ignored.
            if(packet == null)
            {
                return;
            }


            MsgResponsePacket response = new MsgResponsePacket(packet, typeof(RootRequestConfirmMsgBody));
            // The as-cast gives null if the body did not parse as a root-request confirmation, and
            // the message is then dropped.
            RootRequestConfirmMsgBody body = response.Body as RootRequestConfirmMsgBody;

            if (body != null && body.item != null)
            {
                ConfirmOnPhoneType type = body.item.type;
                // Only ElevationRoot raises an event; other confirmation types are ignored.
                switch(type)
                {
                    case ConfirmOnPhoneType.ElevationRoot:
                        OnElevationRootConfirm(EventArgs.Empty);
                        break;
                }
            }
        }
    }
}
