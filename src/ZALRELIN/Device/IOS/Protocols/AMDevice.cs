/*
 * Wraps one iOS device identified by a serial string. AMDevice follows attach and detach events
 * from DeviceListener, creates a LockdownClient on demand for pairing, sessions and value access,
 * and hands out cached file and air-traffic services, per-key task schedulers and per-key resource
 * locks. AMDeviceInfo reads device properties through short-lived sessions and caches them; most
 * of its getters retry the load until one succeeds. Arrived subscribers receive a
 * DeviceArriveEventArgs both when the device attaches and when it is removed.
 * AMDeviceNotificationTask runs as an async task that observes named notifications through a
 * notification proxy and raises each one as an event. The id, lockdown client and service fields
 * are shared state, and attach, detach and Dispose all reset them.
 */
using System;
using System.Collections.Generic;
using System.IO.VirtualFileSystem;
using System.Drawing;
using System.Threading;

using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Crypto;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;
using ZALRELIN.Utilities;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// One device keyed by PSN. The id field is non-null only while the device is attached, and
    /// most operations return Undefined, NotConnected or null when it is not.
    /// </summary>
    public class AMDevice : IDisposable
    {

        public AMDevice(string psn)
        {
            // Trailing NUL characters are removed and a null argument becomes an empty string. The
            // PSN property and the attach and detach matching use this trimmed value.
            this.psn = (psn ?? string.Empty).TrimEnd('\0');

           // The shared listener is started before the lookup so that its device list can be
           // queried. If the lookup gives null, IsArrived stays false until a matching Attached
           // event arrives.
           DeviceListener.Start(null);

            this.id = DeviceListener.Devices.FindDevice(psn);

            // The static listener keeps a reference to this instance through these handlers until
            // Dispose(true) removes them.
            DeviceListener.Attached += OnAttached;
            DeviceListener.Detached += OnDeteached;
        }

        //destructor
        ~AMDevice()
        {
            // Finalization passes false, so nothing is released here. All cleanup happens only
            // through Dispose().
            this.Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);

            // Full cleanup has already run, so the finalizer pass is skipped.
            GC.SuppressFinalize(this);
        }
       
        /// <summary>
        /// The handlers are removed first so that no later attach event can reset isDisposing or
        /// install a new id. isDisposing then stops the FileService and AirTrafficService getters
        /// from creating services. After that the client and services are closed, the id is
        /// cleared, and any GCHandle from Handle is freed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                DeviceListener.Attached -= OnAttached;
                DeviceListener.Detached -= OnDeteached;

                isDisposing = true;
                CloseLockdown();
                StopAllService();

                this.id = null;

                if (this.handle != IntPtr.Zero)
                {
                    // Frees the Normal GCHandle allocated by Handle, which would otherwise keep
                    // this object alive.
                    System.Runtime.InteropServices.GCHandle.FromIntPtr(handle).Free();
                    this.handle = IntPtr.Zero;
                }
            }
        }

        #endregion

        /// <summary>
        /// Clears the queued work of every scheduler and stops the cached file and air-traffic
        /// services. The scheduler entries themselves stay in the dictionary, so GetScheduler
        /// returns the same emptied schedulers afterwards.
        /// </summary>
        private void StopAllService()
        {
            if (schedulers != null)
            {
                int i = 0;
                IAsyncTaskScheduler[] taskSchedulers = new IAsyncTaskScheduler[schedulers.Values.Count];

                // The values are copied into an array so that Clear runs over a snapshot rather
                // than over the live dictionary, which GetScheduler may add to.
                schedulers.Values.CopyTo(taskSchedulers, 0);

                foreach (var scheduler in taskSchedulers)
                {
                    scheduler.Clear();
                    i++;
                }
            }

            // Each service is read into a local so that the null check and Stop act on the same
            // reference even if the field is replaced meanwhile.
            AirTrafficService _airTrafficService = this.airTrafficService;
            if (_airTrafficService != null)
            {
                _airTrafficService.Stop();
                this.airTrafficService = null;
            }

            AFCFileService _fileService = this.fileService;
            if (_fileService != null)
            {
                _fileService.Stop();
                this.fileService = null;
            }
        }

        /// <summary>
        /// The field is set to null before Dispose so that other callers see no client while it is
        /// being torn down. AutoConnect and Connect create a new one on their next use.
        /// </summary>
        private void CloseLockdown()
        {
            LockdownClient lockdown = this.lockdown;
            if (lockdown != null)
            {
                this.lockdown = null;
                lockdown.Dispose();
            }
        }

        /// <summary>
        /// Creates the client from the current id on first need and lets it connect as it sees fit.
        /// It returns Undefined when no device is attached. StartSession, StopSession, StartService
        /// and the value methods all go through this.
        /// </summary>
        private LockdownErrorCode AutoConnect()
        {
            LockdownErrorCode code = LockdownErrorCode.Undefined;

            if (this.lockdown == null && this.id != null)
                this.lockdown = new LockdownClient(this.id);

            if (this.lockdown != null)
            {
                code = lockdown.AutoConnect();
            }

            return code;
        }

        /// <summary>
        /// Unlike AutoConnect, this always asks the client to Connect. The pairing methods below
        /// use it as their first step.
        /// </summary>
        public LockdownErrorCode Connect()
        {
            LockdownErrorCode code = LockdownErrorCode.Undefined;
            if (this.lockdown == null && this.id != null)
                this.lockdown = new LockdownClient(this.id);

            if (this.id != null)
            {
                code = lockdown.Connect();
            }

            return code;
        }

        /// <summary>
        /// Closes the connection but keeps the client object, so a later Connect or AutoConnect
        /// reuses it. It returns Undefined if no client exists.
        /// </summary>
        public LockdownErrorCode DisConnect()
        {
            LockdownErrorCode code = LockdownErrorCode.Undefined;
            if (this.lockdown != null)
            {
                code = lockdown.Close();
            }

            return code;
        }

        public bool HavePairedRecord()
        {
            // False when the device is detached; otherwise the id reports whether a pairing record
            // is present.
            return this.id != null && id.HavePairedRecord;
        }

        /// <summary>
        /// The pairing methods share one pattern: connect, and forward to the client only on
        /// Success. A failed connect code is returned unchanged.
        /// </summary>
        public LockdownErrorCode ValidatePair()
        {
            LockdownErrorCode code = Connect();
            if (code == LockdownErrorCode.Success && this.lockdown != null)
            {
                code = lockdown.ValidatePair();
            }

            return code;
        }

        public LockdownErrorCode CheckPair()
        {
            LockdownErrorCode code = Connect();
            if (code == LockdownErrorCode.Success && this.lockdown != null)
            {
                code = lockdown.CheckPair();
            }

            return code;
        }

        public LockdownErrorCode Pair()
        {
            LockdownErrorCode code = Connect();
            if (code == LockdownErrorCode.Success && this.lockdown != null)
            {
                code = lockdown.Pair();
            }
           
            return code;
        }

        public LockdownErrorCode Unpair()
        {
            LockdownErrorCode code = Connect();
            if (code == LockdownErrorCode.Success && this.lockdown != null)
            {
                code = lockdown.Unpair();
            }

            return code;
        }

        /// <summary>
        /// Both methods forward to the id and do nothing while the device is detached.
        /// </summary>
        public void InvalidEscrowBag()
        {
            if (this.id != null)
                id.InvalidEscrowBag();
        }

        public void InvalidHostID()
        {
            if (this.id != null)
                id.InvalidHostID();
        }

        /// <summary>
        /// Starts a lockdown session using the host id stored on the current id. No session is
        /// attempted unless AutoConnect returns Success.
        /// </summary>
        public LockdownErrorCode StartSession()
        {
            LockdownErrorCode code = AutoConnect();
            if (code == LockdownErrorCode.Success && this.lockdown != null)
            {
                code = lockdown.StartSession(this.id.HostID);
            }

            return code;
        }

        public LockdownErrorCode StopSession()
        {
            LockdownErrorCode code = AutoConnect();
            if (code == LockdownErrorCode.Success && this.lockdown != null)
            {
                code = lockdown.StopSession();
            }

            return code;
        }

        /// <summary>
        /// socket is set to null on every path where the client is not asked, so callers can test
        /// it whatever the code is.
        /// </summary>
        public LockdownErrorCode StartService(string serviceName, out AppleSocket socket)
        {
            LockdownErrorCode code = AutoConnect();
            if (code == LockdownErrorCode.Success && this.lockdown != null)
            {
                code = lockdown.StartService(serviceName, out socket);
            }
            else
            {
                socket = null;
            }
            return code;
        }

        public LockdownErrorCode GetValue(string domain, string key, out object value)
        {
            // value is cleared first so that it is null whenever the connect step fails.
            value = null;
            LockdownErrorCode code = AutoConnect();
            if (code == LockdownErrorCode.Success && this.lockdown != null)
            {
                code = lockdown.GetValue(domain, key, out value);
            }

            return code;
        }

        public LockdownErrorCode SetValue(string domain, string key, object value)
        {
            LockdownErrorCode code = AutoConnect();
            if (code == LockdownErrorCode.Success && this.lockdown != null)
            {
                code = lockdown.SetValue(domain, key, value);
            }

            return code;
        }

        public LockdownErrorCode RemoveValue(string domain, string key)
        {
            LockdownErrorCode code = AutoConnect();
            if (code == LockdownErrorCode.Success && this.lockdown != null)
            {
                code = lockdown.RemoveValue(domain, key);
            }

            return code;
        }

        /// <summary>
        /// The WithSession methods open a fresh Session through NewSession for a single call and
        /// dispose it afterwards, rather than using the long-lived lockdown client. When the device
        /// is detached they give null or NotConnected.
        /// </summary>
        public ZALRELIN.Serialization.NSPropertyList GetValuesWithSession(string domain)
        {
            using (Session session = this.NewSession)
            {
                return session != null ? session.GetValues(domain) : null;
            }
        }

        public NSDictionary GetDictValueWithSession(string domain)
        {
            using (Session session = this.NewSession)
            {
                return session != null ? session.GetDictValue(domain) : null;
            }
        }

        public object GetValueWithSession(string domain, string key)
        {
            using (Session session = this.NewSession)
            {
                if (session != null)
                {
                    return session.GetValue(domain, key);
                }
            }

            return null;
        }

        public LockdownErrorCode SetValueWithSession(string domain, string key, object value)
        {
            using (Session session = this.NewSession)
            {
                if (session != null)
                {
                    return session.SetValue(domain, key, value);
                }
            }

            return LockdownErrorCode.NotConnected;
        }

        public LockdownErrorCode RemoveValueWithSession(string domain, string key)
        {
            using (Session session = this.NewSession)
            {
                if (session != null)
                {
                    return session.RemoveValue(domain, key);
                }
            }

            return LockdownErrorCode.NotConnected;
        }

        private void OnAttached(AMDeviceListChangeEventArgs e)
        {
            // Attach and detach events arrive for every device. Only those whose PSN matches this
            // instance, ignoring case, are handled.
            if (string.Equals(e.Id.PSN, this.PSN, StringComparison.OrdinalIgnoreCase))
            {
                SetArrived(e.Id);
            }
        }

        private void OnDeteached(AMDeviceListChangeEventArgs e)
        {
            if (string.Equals(e.Id.PSN, this.PSN, StringComparison.OrdinalIgnoreCase))
            {
                SetUnArrived();
            }
        }

        /// <summary>
        /// Drops the old client, which was built on the previous id, before switching to the new
        /// id. The UDID already read into info is copied onto the new id, and isDisposing is
        /// cleared so that services can be created again.
        /// </summary>
        internal void SetArrived(AMDeviceId newId)
        {
            CloseLockdown();
            this.id = newId;

            if (id != null && this.info != null)
            {
                this.id.UDID = this.info.UDID;
            }
            this.isDisposing = false;

            OnArrived(new DeviceArriveEventArgs(this));
        }

        /// <summary>
        /// The arrived state is captured before anything is cleared, so subscribers are notified
        /// only if the device really was attached. The same Arrived event is raised, and handlers
        /// see removal through DeviceArriveEventArgs.IsArrived being false.
        /// </summary>
        public void SetUnArrived()
        {
            bool wasArrived = this.IsArrived;

            CloseLockdown();

            AMDeviceId _id =  this.id;
            if (_id != null)
            {
                // The pairing record is dropped from the old id before the field is cleared.
                _id.PairRecord = null;
                this.id = null;
            }

            StopAllService();

            
            if (wasArrived)
            {
                OnArrived(new DeviceArriveEventArgs(this));
            }
        }

        private void OnArrived(DeviceArriveEventArgs e)
        {
            // Copying the delegate into a local keeps a handler removed between the null check and
            // the call from causing a null invocation.
            DeviceArriveEventHandler handler = this.arrived;

            if (handler != null)
            {
                handler(this, e);
            }        
        }

        /// <summary>
        /// Queues the task on the scheduler for key with at most one task running at a time.
        /// </summary>
        public bool AddTask(AMDeviceSchedulerKey key, ISchedulableAsyncTask task)
        {
            return this.AddTask(key, 1, task);
        }

        public bool AddTask(AMDeviceSchedulerKey key, int maxParallelTaskCount, ISchedulableAsyncTask task)
        {
            return this.GetScheduler(key, maxParallelTaskCount).Add(task);
        }

        /// <summary>
        /// Returns the scheduler for key and creates it on first use. A count of 1 gives a
        /// SingleAsyncTaskScheduler and any other count a parallel one. For an existing scheduler
        /// the count is applied only if it is parallel, so a key first created with 1 stays single
        /// even when it is later asked for 4.
        /// </summary>
        public IAsyncTaskScheduler GetScheduler(AMDeviceSchedulerKey key, int maxParallelTaskCount)
        {
            lock (this.syncObject)
            {
                if (this.schedulers == null)
                {
                    this.schedulers = new Dictionary<AMDeviceSchedulerKey, IAsyncTaskScheduler>();
                }

                IAsyncTaskScheduler scheduler;
                if (this.schedulers.TryGetValue(key, out scheduler))
                {
                    IParallelAsyncTaskScheduler parallelScheduler = scheduler as IParallelAsyncTaskScheduler;
                    if (parallelScheduler != null)
                    {
                        parallelScheduler.MaxParallelTaskCount = maxParallelTaskCount;
                    }
          
                }
                else
                {
                    if (maxParallelTaskCount == 1)
                    {
                        scheduler = new SingleAsyncTaskScheduler();
                    }
                    else
                    {
                        scheduler = new AsyncTaskParallelScheduler(maxParallelTaskCount);
                    }

                    this.schedulers.Add(key, scheduler);
                }

                return scheduler;
            }
        }

        /// <summary>
        /// Hands out one lock object per key for the lifetime of the device, so every caller asking
        /// for the same key shares it. Entries are never removed.
        /// </summary>
        public object GetResLock(AMDeviceResKey key)
        {
            lock (this.resSyncObject)
            {
                if (this.resLocks == null)
                {
                    this.resLocks = new Dictionary<AMDeviceResKey, object>();
                }

                object lockObject;
                if (!this.resLocks.TryGetValue(key, out lockObject))
                {
                    lockObject = new object();
                    this.resLocks.Add(key, lockObject);
                }

                return lockObject;
            }
        }

        /// <summary>
        /// Each enum value is tested against keys in the ascending order in which Enum.GetValues
        /// returns them. lockObject ends as the lock of the last matching value, and only that
        /// object is entered. GetResLock takes resSyncObject again, which works because Monitor
        /// locks are reentrant on one thread.
        /// </summary>
        public void BeginLockRes(AMDeviceResKey keys)
        {
            object lockObject = null;
            lock (this.resSyncObject)
            {
                foreach (AMDeviceResKey key in Enum.GetValues(typeof(AMDeviceResKey)))
                {
                    if ((keys & key) == key)
                    {
                        lockObject = this.GetResLock(key);
                    }
                }
            }
            if (lockObject != null)
            {
                // Entered outside resSyncObject so that a caller blocked on a resource does not
                // hold up other lookups. EndLockRes must be called with the same keys on the same
                // thread, as Monitor.Exit requires.
                Monitor.Enter(lockObject);
            }
        }

        /// <summary>
        /// Scans keys the same way as BeginLockRes, so equal keys resolve to the same object to
        /// exit.
        /// </summary>
        public void EndLockRes(AMDeviceResKey keys)
        {
            object lockObject = null;
            lock (this.resSyncObject)
            {
                foreach (AMDeviceResKey key in Enum.GetValues(typeof(AMDeviceResKey)))
                {
                    if ((keys & key) == key)
                    {
                        lockObject = this.GetResLock(key);
                    }
                }
            }
            if (lockObject != null)
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Sends one Restart or Shutdown request to the diagnostics relay. The result is false if
        /// the service does not start or the send fails. If a reply is read, its Status must be
        /// "Success"; if no reply can be read, a successful send alone counts as success.
        /// </summary>
        public bool Reboot(DeviceShutdownKind kind)
        {
            bool result = false;
            string name = "com.apple.mobile.diagnostics_relay";
            // Devices whose major OS version is below 5 use a different relay service name.
            // Reading Info.ProductVersion may load device info on first use.
            if (this.Info.ProductVersion.Major < 5)
            {
                name = "com.apple.iosdiagnostics.relay";
            }
            using (Service service = new Service(this, name))
            {
                if (service.Start())
                {
                    NSDictionary dict = new NSDictionary();
                    if (kind == DeviceShutdownKind.Reboot)
                    {
                        dict.Add("Request", "Restart");
                    }
                    else
                    {
                        dict.Add("Request", "Shutdown");
                    }
                    result = service.SendPacket(dict, NSPropertyListFormat.XML);
                    NSDictionary response;
                    if (result && service.ReceivePacket(out response))
                    {
                        result = (response != null && response.TryGetString("Status") == "Success");
                    }
                }
            }

            return result;
        }

        public string PSN
        {
            get { return this.psn; }
            internal set { this.psn = value; }
        }

        /// <summary>
        /// Comes from Info. Until a load succeeds it holds the PSN that the info object was built
        /// with.
        /// </summary>
        public string UDID
        {
            get { return this.Info.UDID; }
        }

        public AMDeviceId Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// Allocates a Normal GCHandle to this object once and reuses it afterwards. Only
        /// Dispose(true) frees the handle, and until then it keeps the object alive.
        /// </summary>
        [Obsolete]
        public IntPtr Handle
        {
            get
            {
                if (this.handle == IntPtr.Zero)
                {
                    this.handle = System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(this, System.Runtime.InteropServices.GCHandleType.Normal));
                }

                return this.handle;
            }
        }

        /// <summary>
        /// Each read returns a new session from the id, which the caller must dispose. It is null
        /// when the device is detached.
        /// </summary>
        public Session NewSession
        {
            get 
            { 
                if (this.id != null)
                    return this.id.NewSession;

                return null;
            }
        }

        //防止在连接过程中，断开了设备，导致调用此接口时抛出异常
        internal Session NewSessionNoException
        {
            // Builds a Session on the current id and starts it with StartInternal(true) before
            // returning it. The caller must still dispose it, and null is returned only when the
            // device is detached.
            get
            {
                if (this.id != null)
                {
                    var session = new Session(this.id);
                    session.StartInternal(true);
                    return session;
                }

                return null;
            }
        }

        public AMDeviceInfo Info
        {
            get
            {
                // Created under syncObject so that concurrent readers share one instance. The
                // constructor only stores references; device values are read later by
                // AMDeviceInfo.LoadInfo.
                lock (this.syncObject)
                {
                    if (info == null)
                    {
                            info = new AMDeviceInfo(this);
                    }

                    return info;
                }
            }
        }

        public bool IsArrived
        {
            get { return this.id != null; }
        }

        public bool IsDisposing
        {
            get { return isDisposing; }
        }

        /// <summary>
        /// Returns the cached service while it reports Started. Otherwise, if the device is
        /// attached and not disposing, the service is replaced under fileSyncObject by a newly
        /// started one. When the device is detached or disposing, whatever was cached is returned,
        /// which may be null or a stopped service.
        /// </summary>
        public AFCFileService FileService
        {
            get
            {
                AFCFileService service = this.fileService;
                if (service != null && service.Started)
                {
                    return service;
                }

                if (this.IsArrived && !isDisposing)
                {
                    lock (this.fileSyncObject)
                    {
                        if (service != null)
                        {
                            // A service that has stopped is disposed before its replacement is
                            // created.
                            service.Dispose();
                        }

                        service = new AFCFileService(this);

                        service.Start();

                        this.fileService = service;
                    }
                }

                return service;
            }
        }

        /// <summary>
        /// Uses the same caching rule as FileService, guarded by its own lock object.
        /// </summary>
        public AirTrafficService AirTrafficService
        {
            get
            {
                AirTrafficService service = this.airTrafficService;
                if (service != null && service.Started)
                {
                    return service;
                }

                if (this.IsArrived && !isDisposing)
                {
                    lock (this.atcSyncObject)
                    {
                        service = new AirTrafficService(this);

                        service.Start();

                        this.airTrafficService = service;
                    }
                }

                return service;
            }
        }

        /// <summary>
        /// Adding a handler while the device is attached calls that one handler at once, so late
        /// subscribers still learn of the arrival. Other handlers are not invoked.
        /// </summary>
        public event DeviceArriveEventHandler Arrived
        {
            add
            {
                this.arrived += value;

                if (this.IsArrived)
                {
                    value(this, new DeviceArriveEventArgs(this));
                }
            }
            remove { this.arrived -= value; }
        }

        #region Members
        /// <summary>
        /// Serial string matched against listener events.
        /// </summary>
        string psn;
        /// <summary>
        /// Non-null exactly while the device is attached. IsArrived, NewSession and the connect
        /// methods all test it.
        /// </summary>
        AMDeviceId id;

        /// <summary>
        /// Zero until Handle is first read, and zero again after Dispose(true).
        /// </summary>
        IntPtr handle;
        /// <summary>
        /// Created on demand for the current id and discarded on every attach, detach and Dispose.
        /// </summary>
        LockdownClient lockdown;
        /// <summary>
        /// Set by Dispose(true) and cleared by SetArrived. While it is set, the service getters
        /// create nothing new.
        /// </summary>
        bool isDisposing;

        AMDeviceInfo info;

        /// <summary>
        /// Guards the creation of info and of the schedulers dictionary.
        /// </summary>
        object syncObject = new object();
        DeviceArriveEventHandler arrived;

        /// <summary>
        /// Guards only the resLocks dictionary, not the resources the locks stand for.
        /// </summary>
        object resSyncObject = new object();
        Dictionary<AMDeviceResKey, object> resLocks;

        //新版Windows每次修改文件的权限都会调用CreateFile,所以每次修改文件都要建立一个新的连接
        //这样重新连接很耗时，用新办法可快3-4秒。
        AFCFileService fileService;
        /// <summary>
        /// Serializes replacement of fileService.
        /// </summary>
        object fileSyncObject = new object();

        AirTrafficService airTrafficService;
        object atcSyncObject = new object();


        /// <summary>
        /// Created by the first GetScheduler call. StopAllService clears each scheduler but keeps
        /// the entries.
        /// </summary>
        Dictionary<AMDeviceSchedulerKey, IAsyncTaskScheduler> schedulers;
        #endregion
    }

    /// <summary>
    /// Caches device properties read over short sessions. Most getters call LoadInfo first, which
    /// loads once and is retried on later reads until a load succeeds.
    /// </summary>
    public class AMDeviceInfo
    {
        public AMDeviceInfo(AMDevice device)
        {
            this.device = device;

            // UDID starts as the PSN and is replaced by the device-reported UniqueDeviceID once
            // DoLoad reads a non-empty one.
            this.uniqueDeviceID = device.PSN;
        }

        /// <summary>
        /// Makes the next LoadiTunesInfo call read that domain again. The general loaded flag is
        /// not affected.
        /// </summary>
        internal void MakeDirted()
        {
            this.iTunesInfoLoaded = false;
        }

        public bool LoadInfo()
        {
            return LoadInfo(false);
        }

        /// <summary>
        /// Double-checked: the unlocked test skips the lock once loaded, and the test inside the
        /// lock stops two threads from both loading. When the device is detached nothing is read
        /// and the last loaded value is returned.
        /// </summary>
        public bool LoadInfo(bool forceReload)
        {
            if ((!this.loaded || forceReload) && device.IsArrived)
            {
                lock (this.syncRoot)
                {
                    if (this.loaded && !forceReload)
                    {
                        return this.loaded;
                    }

                    DoLoad();
                }
            }

            return this.loaded;
        }

        /// <summary>
        /// Reads the root domain, the enclosure color, the wireless-sync flag and the iTunes domain
        /// in one session, then parses them after the session is closed. A read exception is
        /// logged; anything read before the failure is still parsed, and anything after it stays
        /// null.
        /// </summary>
        private void DoLoad()
        {
            NSDictionary dict = null;
            NSDictionary itunes = null;
            object prop = null;

            try
            {
                using (Session session = this.device.NewSessionNoException)
                {
                    if (session != null)
                    {
                        dict = session.GetDictValue(string.Empty);
                        prop = session.GetValue(string.Empty, "DeviceEnclosureColor");

                        object wifiSyncProp = session.GetValue("com.apple.mobile.wireless_lockdown", "SupportsWifiSyncing");
                        if (wifiSyncProp is bool)
                        {
                            this.supportWifiSync = (bool)wifiSyncProp;
                            this.supportWifiSyncLoaded = true;
                        }

                        itunes = session.GetDictValue("com.apple.mobile.iTunes");
                    }
                }

                // Reached only if the session block did not throw. A null prop gives Color.Empty.
                this.deviceEnclosureColor = ColorFromProp(prop);
            }
            catch(Exception ex)
            {
                Loger.WriteLine("Load Info Error: ", ex);
            }

            if (dict != null)
            {

                string str;

                // An empty UDID from the device leaves the PSN-based value in place.
                str = dict.TryGetValue("UniqueDeviceID", string.Empty);
                if (!string.IsNullOrEmpty(str))
                {
                    this.uniqueDeviceID = str;
                    if (this.device.Id != null)
                    {
                        this.device.Id.UDID = str;
                    }
                }

                str = dict.TryGetValue("ProductVersion", string.Empty);
                if (!string.IsNullOrEmpty(str))
                {
                    try
                    {
                        // A malformed version string is logged and osVersion keeps its previous
                        // value, which starts as 0.0.
                        this.osVersion = new Version(str);
                    }
                    catch(Exception ex)
                    {
                        Loger.WriteLine("Parse Version Exception: " + ex.ToString(), LogLevel.Error);
                    }
                }

                this.productType = dict.TryGetValue("ProductType", string.Empty);
                this.deviceClass = dict.TryGetValue("DeviceClass", string.Empty);
                this.serialNumber = dict.TryGetValue("SerialNumber", string.Empty);
                this.deviceName = dict.TryGetValue("DeviceName", string.Empty);
                this.buildVersion = dict.TryGetValue("BuildVersion", string.Empty);
                this.deviceColorStr = dict.TryGetValue("DeviceColor", string.Empty);
                this.telephonyCapability = dict.TryGetValue("TelephonyCapability", false);
                this.deviceColor = this.ColorFromProp(this.deviceColorStr);

                this.imei = dict.TryGetValue("InternationalMobileEquipmentIdentity", string.Empty);
                this.meid = dict.TryGetValue("MobileEquipmentIdentifier", string.Empty);

                // Also fills simpleModel, which GetLargeIconWithColor uses to build image names.
                this.model = ProductTypeModelConverter.ModelFromProductType(null, productType, out this.simpleModel);

                // The load counts as done only if product type, model and a non-zero major version
                // were all obtained; otherwise the next getter retries. For example,
                // ProductVersion "0.1" parses but leaves loaded false.
                this.loaded = !(string.IsNullOrEmpty(this.productType) || string.IsNullOrEmpty(this.model) ||
                                this.osVersion == null || this.osVersion.Major == 0);

                if (this.device.Id != null)
                {
                    // Escrow bag sending is enabled for major version 7 and above: 6.1 gives false
                    // and 7.0 gives true.
                    this.device.Id.NeedSendEscrowBag = (this.osVersion.Major >= 7);
                }
            }

            if (itunes != null)
            {
                // The current values serve as defaults, so a missing key keeps the previous width
                // or height.
                this.screenSize.Width = itunes.TryGetValue("ScreenWidth", this.screenSize.Width);
                this.screenSize.Height = itunes.TryGetValue("ScreenHeight", this.screenSize.Height);
            }
        }

        /// <summary>
        /// Loads the capability flags once. The loaded flag is set only when the domain returned
        /// entries, so an empty or failed read is retried on the next getter call. If
        /// MinITunesVersion is missing or cannot be parsed, the Version constructor throws, the
        /// exception is logged and iTunesInfoLoaded stays false.
        /// </summary>
        private void LoadiTunesInfo()
        {
            if (!this.iTunesInfoLoaded)
            {
                NSDictionary itunes = null;

                try
                {
                    using (Session newSession = this.device.NewSessionNoException) //Avoid Exception
                    {
                        if(newSession != null)
                        {
                            itunes = newSession.GetDictValue("com.apple.mobile.iTunes");
                            if (itunes != null && itunes.Count > 0)
                            {
                                supportAirTraffic = itunes.TryGetValue("SupportsAirTraffic", false);
                                voiceMemosSupported = itunes.TryGetValue("VoiceMemosSupported", false);
                                ringtones = itunes.TryGetValue("Ringtones", false);
                                customerRingtones = itunes.TryGetValue("CustomerRingtones", false);
                                // Custom ringtone support implies ringtone support, so Ringtones
                                // is forced to true.
                                if (customerRingtones)
                                {
                                    ringtones = true;
                                }

                                string miniInfo = itunes.TryGetValue("MinITunesVersion", string.Empty);
                                this.minITunesVersion = new Version(miniInfo);

                                iTunesInfoLoaded = true;
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Loger.WriteLine("Load iTunes Info Error: ", ex);
                }
            }
        }

        public bool OpenWifiSync()
        {
            return WifiSyncSet(true);
        }

        public bool CloseWifiSync()
        {
            return WifiSyncSet(false);
        }

        /// <summary>
        /// The result reflects only the write of EnableWifiConnections. On success, opening also
        /// writes one random integer as both the wireless buddy id and the sync user id so that the
        /// two match, and closing removes both. The outcome of those follow-up writes is not
        /// checked.
        /// </summary>
        private bool WifiSyncSet(bool open)
        {
            bool result = false;
            using (var session = this.device.NewSession)
            {
                LockdownErrorCode code = session != null ? session.SetValue("com.apple.mobile.wireless_lockdown", "EnableWifiConnections", open) : LockdownErrorCode.NotConnected;
                if(code == LockdownErrorCode.Success)
                {
                    if(open)
                    {
                        // Seeded from the tick count; the same value goes into both keys below.
                        int cookie = new Random(Environment.TickCount).Next();                        
                        session.SetValue("com.apple.mobile.wireless_lockdown", "WirelessBuddyID", cookie);
                        session.SetValue("com.apple.iTunes", "WiFISyncingUserIDs", cookie);
                    }
                    else
                    {
                        session.RemoveValue("com.apple.mobile.wireless_lockdown", "WirelessBuddyID");
                        session.RemoveValue("com.apple.iTunes", "WiFISyncingUserIDs");
                    }
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Maps a property value to a Color. Codes "1" and "2" and the metal name return a fixed
        /// color at once, codes 3, 4, 5 and 8 are swapped for a color string, and any other text is
        /// parsed as an HTML color. Non-string, empty or "unknown" values give Color.Empty, and
        /// parse failures are logged and also give Color.Empty.
        /// </summary>
        Color ColorFromProp(object prop)
        {
            Color ret = Color.Empty;
            var str = prop as string;
            if (!string.IsNullOrEmpty(str) && !string.Equals(str, "unknown"))
            {
                try
                {
                    switch (str)
                    {
                        case "1":
                            return Color.Black;

                        case "2":
                            return Color.White;

                        case "3":
                            str = "#e1ccb5";
                            break;

                        case "4":
                            str = "#e4c1b9";
                            break;

                        case "5":
                            str = "#010101";
                            break;

                        case "8":
                            str = "coral";
                            break;

                        case "iPodShinyMetal":
                            return Color.Silver;
                    }

                    ret = ColorTranslator.FromHtml(str);
                   
                }
                catch (Exception ex)
                {
                    Loger.Write(string.Format("Parse Device EnclosureColor ({0}) error:", str), ex);
                }
            }

            return ret;
        }

        public string[] GetLargeIconWithColor(string largeIcon)
        {
            List<string> l = new List<string>();

            if (!string.IsNullOrEmpty(simpleModel) && !string.IsNullOrEmpty(BaseConfig.Instance.Drivers.DriversDBUrl))
            {
                //自动获取设备图标
                Uri uri = new Uri(BaseConfig.Instance.Drivers.DriversDBUrl);
                largeIcon = string.Format("http://{0}/DeviceImages/{1}.png", uri.Host, simpleModel.Replace(" ", ""));
                l.Add(largeIcon);
            }
            if (!string.IsNullOrEmpty(largeIcon))
            {
                string fileName = UnixPath.GetFileName(largeIcon);
                // dirPath keeps its trailing separator, so later joins are plain concatenation.
                string dirPath = largeIcon.Substring(0, largeIcon.Length - fileName.Length);
                // With a simple model the file name becomes the model without spaces and without
                // an extension; ext is still taken from largeIcon.
                if (!string.IsNullOrEmpty(simpleModel))
                {
                    fileName = simpleModel.Replace(" ", "");
                }

                // Only the first '#' is removed from the file name, and largeIcon is rebuilt from
                // the shortened name.
                if (fileName.Contains("#"))
                {
                    fileName = fileName.Remove(fileName.IndexOf('#'), 1);
                    largeIcon = UnixPath.Combine(dirPath, fileName);
                }

                string ext = UnixPath.GetExtension(largeIcon);
                // The preferred suffix is the enclosure color as HTML text, lower-cased and
                // without '#'. The raw DeviceColor string is the fallback when that is empty or
                // "unknown".
                string strDeviceEnclosureColor = ColorTranslator.ToHtml(DeviceEnclosureColor).TrimStart('#').ToLower();

                if (string.Equals(strDeviceEnclosureColor, "unknown", StringComparison.OrdinalIgnoreCase))
                {
                    strDeviceEnclosureColor = string.Empty;
                }
                if (string.IsNullOrEmpty(strDeviceEnclosureColor) && !string.IsNullOrEmpty(deviceColorStr) && !string.Equals(deviceColorStr, "unknown", StringComparison.OrdinalIgnoreCase))
                {
                    strDeviceEnclosureColor = deviceColorStr.TrimStart('#');
                }

                if (!string.IsNullOrEmpty(strDeviceEnclosureColor))
                {
                    // With a simple model the colored variant is always added. Otherwise it is
                    // added only when the icon does not already end in that color and extension.
                    if (!largeIcon.EndsWith(strDeviceEnclosureColor + ext) || !string.IsNullOrEmpty(this.simpleModel))//6p 没有白色，导致不是以此结尾;若是iphone6p的分支，认为有风险，向ios7的设备图片发出路径的请求
                    {
                        l.Insert(0, string.Format("{0}{1}_{2}{3}", dirPath, UnixPath.GetFileNameWithoutExtension(fileName), strDeviceEnclosureColor, ext));
                    }
                }
            }

            return l.ToArray();
        }

        #region Properties

        /// <summary>
        /// Most getters below call LoadInfo, so the first read may open a session. While the device
        /// is detached they return whatever was last loaded.
        /// </summary>
        public string BuildVersion
        {
            get { this.LoadInfo(); return this.buildVersion; }
        }

        public string ProductType
        {
            get { this.LoadInfo(); return this.productType; }
        }

        public string DeviceClass
        {
            get { this.LoadInfo(); return this.deviceClass; }
        }

        public string UDID
        {
            get { return this.uniqueDeviceID; }
        }

        /// <summary>
        /// Calls LoadInfo only while the serial number is still empty, so once set the cached value
        /// is returned.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if (string.IsNullOrEmpty(this.serialNumber))
                {
                    this.LoadInfo(); return this.serialNumber;
                }
                else
                {
                    return this.serialNumber;
                }
            }
        }

        public string IMEI
        {
            get { this.LoadInfo(); return this.imei; }
        }

        public string MEID
        {
            get { this.LoadInfo(); return this.meid; }
        }

        public string DeviceName
        {
            get
            {
                if (string.IsNullOrEmpty(this.deviceName))
                {
                    this.LoadInfo(); return this.deviceName;
                }
                else
                {
                    return this.deviceName;
                }
            }
        }

        /// <summary>
        /// Falls back from the user-given name to "Apple " plus the model, and then to the product
        /// type.
        /// </summary>
        public string DisplayName
        {
            get
            {
                this.LoadInfo();

                if (!string.IsNullOrEmpty(this.deviceName))
                {
                    return this.deviceName;
                }
                else if (!string.IsNullOrEmpty(this.model))
                {
                    return "Apple " + model;
                }
                return this.productType;
            }
        }

        public Color DeviceColor
        {
            get { return this.deviceColor; }
        }

        public Color DeviceEnclosureColor
        {
            get { return this.deviceEnclosureColor; }
        }

        public string Model
        {
            get { this.LoadInfo(); return this.model; }
        }

        /// <summary>
        /// Calls LoadInfo only while the version is still 0.0. osVersion is never null here,
        /// because it starts as an empty Version and parse failures keep the old value.
        /// </summary>
        public Version ProductVersion
        {
            get
            {
                if (this.osVersion.Major == 0 && this.osVersion.Minor == 0)
                {
                    this.LoadInfo(); return osVersion;              
                }
                else
                {
                    return this.osVersion;
                }
            }
        }

        /// <summary>
        /// Size.IsEmpty is true only for 0 by 0, so without screen keys every read calls LoadInfo,
        /// which returns at once when the info is already loaded.
        /// </summary>
        public Size ScreenSize
        {
            get
            {
                if (this.screenSize.IsEmpty)
                {
                    this.LoadInfo(); return this.screenSize;
                }
                return this.screenSize;
            }
        }

        /// <summary>
        /// Opens a new session on each read. It gives false when the device is detached, when the
        /// session is not started, or when the value is absent.
        /// </summary>
        public bool FindMyiPhone
        {
            get
            {
                using (var session = device.NewSession)
                {
                    if (session != null && session.Started)
                    {
                        object value = session.GetValue("com.apple.fmip", "IsAssociated");
                        if (value != null)
                        {
                            return Convert.ToBoolean(value);
                        }
                    }
                }
                return false;
            }
        }

        public bool SupportFileRelay
        {
            // Compares with the cached version: 7.1 gives true and 8.0 gives false.
            get { return ProductVersion < new Version(8, 0); }
        }

        public bool HasAtcBackDoor
        {
            // Needs the air-traffic flag and a version below 8.4.1; 8.4 qualifies and 8.4.1 does
            // not.
            get { return this.SupportAirTraffic && ProductVersion < new Version(8, 4, 1); }
        }

        public bool iTunesSetupComplete
        {
            get
            {
                // Reads through a one-shot session; a missing value gives false.
                object value = device.GetValueWithSession("com.apple.mobile.iTunes", "iTunesSetupComplete");
                return value != null && (bool)value;
            }
        }

        /// <summary>
        /// Queried fresh on each read and never cached. A non-boolean or missing value gives false.
        /// </summary>
        public bool BackupWillEncrypt
        {
            get
            {
                bool result = false;
                using (var session = device.NewSession)
                {
                    if (session != null && session.Started)
                    {
                        object value = session.GetValue("com.apple.mobile.backup", "WillEncrypt");
                        if (value is bool)
                        {
                            result = (bool)value;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// A plain flag stored for callers; nothing in this class sets it.
        /// </summary>
        public bool BackupWillEncryptChecked
        {
            get { return this.backupWillEncryptChecked; }
            set { this.backupWillEncryptChecked = value; }
        }

        /// <summary>
        /// Session errors are logged and give false.
        /// </summary>
        public bool PasswordProtected
        {
            get
            {
                bool result = false;
                try
                {
                    using (var session = device.NewSession)
                    {
                        if (session != null)
                        {
                            object passwordProtected = session.GetValue(string.Empty, "PasswordProtected");
                            if (passwordProtected is bool)
                            {
                                result = (bool)passwordProtected;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Get DeviceInfo Error: ", ex);
                }

                return result;
            }
        }

        /// <summary>
        /// A module counts as syncable when the data_sync domain exists and its
        /// "&lt;module&gt;/Sources" array is absent or lacks "iCloud". For example, Notes with
        /// Sources ["iCloud"] gives false. A missing domain or a detached device also gives false.
        /// </summary>
        public bool HasSyncService(string module)
        {
            using (Session session = device.NewSession)
            {
                NSDictionary value = session != null ? session.GetDictValue("com.apple.mobile.data_sync") : null;
                if (value != null)
                {
                    NSArray source = value.TryGetValue(string.Format("{0}/Sources", module), (NSArray)null);

                    return source == null || !source.Contains("iCloud");
                }

                return false;
            }
        }

        /// <summary>
        /// Maps the four supported enum values to module names. Any other value gives false without
        /// opening a session.
        /// </summary>
        public bool HasSyncService(MobileDataSync dataSync)
        {
            string serviceTypeValue = string.Empty;
            switch (dataSync)
            {
                case MobileDataSync.Contacts: serviceTypeValue = "Contacts"; break;
                case MobileDataSync.Bookmarks: serviceTypeValue = "Bookmarks"; break;
                case MobileDataSync.Calendars: serviceTypeValue = "Calendars"; break;
                case MobileDataSync.Notes: serviceTypeValue = "Notes"; break;
                default: break;
            }

            if (!string.IsNullOrEmpty(serviceTypeValue))
            {
                return this.HasSyncService(serviceTypeValue);
            }

            return false;
        }

        public Version MinITunesVersion
        {
            get { this.LoadiTunesInfo(); return this.minITunesVersion; }
        }

        public bool SupportAirTraffic
        {
            get { this.LoadiTunesInfo(); return this.supportAirTraffic; }
        }

        /// <summary>
        /// The result is cached only once a boolean is read; until then each read opens a session.
        /// A started session that returns no boolean resets the value to false.
        /// </summary>
        public bool SupportWifiSync
        {
            get
            {
                if (!this.supportWifiSyncLoaded)
                {
                    using (var session = device.NewSession)
                    {
                        if (session != null && session.Started)
                        {
                            this.supportWifiSync = false;
                            object value = session.GetValue("com.apple.mobile.wireless_lockdown", "SupportsWifiSyncing");
                            if (value is bool)
                            {
                                supportWifiSync = (bool)value;
                                this.supportWifiSyncLoaded = true;
                            }
                        }
                    }
                }

                return this.supportWifiSync;
            }
        }

        /// <summary>
        /// Refreshes the cached value whenever a boolean is read; otherwise the last seen value is
        /// returned, initially false.
        /// </summary>
        public bool WifiConnectOpen
        {
            get
            {
                using (var session = device.NewSession)
                {
                    if (session != null && session.Started)
                    {
                        object value = session.GetValue("com.apple.mobile.wireless_lockdown", "EnableWifiConnections");
                        if (value is bool)
                        {
                            this.openWifiConnect = (bool)value;
                        }
                    }
                }

                return this.openWifiConnect;
            }
        }


        public bool TelephonyCapability
        {
            get { this.LoadInfo(); return telephonyCapability; }
        }

        public bool VoiceMemosSupported
        {
            get { this.LoadiTunesInfo(); return this.voiceMemosSupported; }
        }

        public bool Ringtones
        {
            get { this.LoadiTunesInfo(); return this.ringtones; }
        }

        public bool CustomerRingtones
        {
            get { this.LoadiTunesInfo(); return this.customerRingtones; }
        }
        #endregion

        #region Members

        AMDevice device;

        /// <summary>
        /// True only after a load that produced a product type, a model and a non-zero major
        /// version.
        /// </summary>
        bool loaded;

        /// <summary>
        /// Starts at 0.0, which ProductVersion and the loaded check treat as not yet loaded.
        /// </summary>
        Version osVersion = new Version();

        string uniqueDeviceID;
        string productType;
        string deviceClass;
        string serialNumber;
        string deviceName;
        string buildVersion;
        string model;
        string simpleModel;
        string imei;
        string meid;

        string deviceColorStr;

        Color deviceColor;
        Color deviceEnclosureColor;

        bool telephonyCapability;
        bool supportAirTraffic;
        bool voiceMemosSupported;
        bool ringtones;
        bool customerRingtones;

        Version minITunesVersion;
        /// <summary>
        /// Set only by a LoadiTunesInfo read that returned entries, and cleared by MakeDirted.
        /// </summary>
        bool iTunesInfoLoaded;

        Size screenSize;

        bool openWifiConnect;

        bool supportWifiSync;
        /// <summary>
        /// Set by DoLoad or SupportWifiSync once a boolean value has been read.
        /// </summary>
        bool supportWifiSyncLoaded;

        bool backupWillEncryptChecked;

        /// <summary>
        /// Serializes DoLoad calls made through LoadInfo.
        /// </summary>
        object syncRoot = new object();


        #endregion
    }

    /// <summary>
    /// Carries the device to Arrived handlers. IsArrived is read from the device when queried, so
    /// it reflects the state at that moment rather than when the event was raised.
    /// </summary>
    public class DeviceArriveEventArgs : EventArgs
    {
        public DeviceArriveEventArgs(AMDevice device)
        {
            this.device = device;
        }

        public AMDevice Device { get { return this.device; } }

        public bool IsArrived { get { return this.device.IsArrived; } }

        private AMDevice device;

    }

    /// <summary>
    /// A long-running task that subscribes to the given notification names over its own proxy
    /// connection and raises Notification for each relayed event until the task is told to stop.
    /// </summary>
    public class AMDeviceNotificationTask : AsyncTask
    {
        public AMDeviceNotificationTask(AMDeviceId id, string[] eventNames)
        {
            this.id = id;
            this.eventNames = eventNames;
        }

        /// <summary>
        /// Returns false without looping if the proxy does not start or none of the names could be
        /// observed. Otherwise each pass waits on ReceivePacket with the timeout passed to it,
        /// handles any packet, pauses briefly, and checks CanContinue again.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool hasNotification = false;

            // The proxy service is disposed once the loop ends, which also ends the observation.
            using (var npService = new NotificationProxyService(this.id))
            {
                if (npService.Start())
                {
                    foreach (var str in eventNames)
                    {
                        if (npService.ObserveNotification(str))
                        {
                            hasNotification = true;
                        }
                    }

                    if (hasNotification)
                    {
                        while (base.CanContinue)
                        {
                                NSDictionary dict;
                                if (npService.Socket.ReceivePacket(out dict, 10000))
                                {
                                    // Packets without a Command, or with any other command, are
                                    // ignored.
                                    string cmd = dict.TryGetValue("Command", string.Empty);

                                    switch (cmd)
                                    {
                                        // A relayed event passes its Name. A proxy-death message
                                        // is reported as an empty event name, and the loop keeps
                                        // running.
                                        case "RelayNotification":
                                            string evtName = dict.TryGetValue("Name", string.Empty);
                                            OnDeviceEvent(evtName);
                                            break;

                                        case "ProxyDeath":
                                            OnDeviceEvent(string.Empty);
                                            break;
                                    }
                                }

                            base.Sleep(1);
                        }
                    }
                }
            }

            return hasNotification;
        }

        /// <summary>
        /// Handlers run on the thread executing OnWork, inside the receive loop, so a slow handler
        /// delays the next receive.
        /// </summary>
        private void OnDeviceEvent(string eventName)
        {
            AMDeviceNotificationEventHandler handler = Notification;

            if (handler != null)
            {
                handler(this, eventName);
            }
        }

        public event AMDeviceNotificationEventHandler Notification;

        private AMDeviceId id;
        private string[] eventNames;
    }
}
