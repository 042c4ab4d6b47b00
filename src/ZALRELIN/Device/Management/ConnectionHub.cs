/*
 * Keeps the application's view of attached mobile devices: live connections, connections that were
 * lost and are waiting for disposal, and USB devices that no platform handler accepted. USB
 * changes arrive either from window-message device notifications routed through DeviceHelper or
 * from queued scan tasks. Each device id becomes a node, is filtered and classified by platform,
 * and ends up as a connection or an unsupported entry. A removal goes to the connection's plug
 * manager; when the connection raises Losted it moves to the lost list, where a repeating timer
 * disposes entries that stay lost for eight seconds. Scan cleanups bracket their removals with
 * SuspendLost and ResumeLost, and CloseAllConnection, run at process exit, domain unload or by
 * callers, sets a flag that stops scans and several events.
 */
namespace ZALRELIN.Device.Management
{
    using Tasks = ZALRELIN.Device;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using ZALRELIN.Common;

    /// <summary>
    /// All state is static, so every caller shares one set of lists. connectionList.SyncRoot
    /// serialises scan results, USB additions and lost handling, while the lost-list cleanup takes
    /// lostList.SyncRoot.
    /// </summary>
    public static class ConnectionHub
    {

        /// <summary>
        /// Windows device-change message id; a host window that receives it passes it on through
        /// WmDeviceChange.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// Live connections; its SyncRoot is the lock most hub operations take before reading or
        /// changing the lists.
        /// </summary>
        private static DeviceConnectionList connectionList = new DeviceConnectionList(true);
        /// <summary>
        /// Connections that raised Losted; each stays here until it is plugged back in or ages out
        /// and is disposed by DoCleanLostList.
        /// </summary>
        private static DeviceConnectionList lostList = new DeviceConnectionList(false);
        /// <summary>
        /// USB devices for which no connection could be made, kept once per Id so
        /// UnsupportDeviceInserted fires only for the first sighting.
        /// </summary>
        private static USBDeviceBaseInfoList unknownList = new USBDeviceBaseInfoList();
        /// <summary>
        /// Driver-manager lookups keyed by "Id@SerialNumber", so a device seen again with the same
        /// id and serial reuses its earlier info object instead of doing a new lookup.
        /// </summary>
        private static Dictionary<string, USBDeviceBaseInfo> cachedUsbInfoDict = new Dictionary<string, USBDeviceBaseInfo>();
        /// <summary>
        /// Device nodes by instance id, filled by every arrival, scan result and GetDeviceInfo
        /// call.
        /// </summary>
        private static NodeInfoList nodeList = new NodeInfoList();
        /// <summary>
        /// Repeating timer driving DoCleanLostList; it is null whenever no cleanup is scheduled,
        /// and the tick handler checks for that before re-enabling it.
        /// </summary>
        private static System.Timers.Timer cleanLostTimer;
        /// <summary>
        /// Set while DoCleanLostList runs, so an overlapping call returns at once.
        /// </summary>
        private static bool cleaningLost;
        /// <summary>
        /// Result of the last completed USB scan, exposed through Loaded.
        /// </summary>
        private static bool loaded;
        /// <summary>
        /// Nesting depth of SuspendLost calls; while it is above zero, losses are counted instead
        /// of starting the timer.
        /// </summary>
        private static int lostSuspendCount;
        /// <summary>
        /// Number of lost connections waiting for cleanup; ResumeLost starts the timer only when it
        /// is above zero.
        /// </summary>
        private static int lostCount;
        /// <summary>
        /// Set by CloseAllConnection and never cleared here, so scans abort and several events stay
        /// silent for the rest of the process.
        /// </summary>
        private static bool isClosedAll;
        public static event EventHandler CurrentConnectionChanged;
        public static event DeviceConnectionChangedEventHandler ConnectionInserted;
        public static event DeviceConnectionChangedEventHandler ConnectionRemoved;
        public static event DeviceConnectionChangedEventHandler ConnectionDisposed;
        public static event UnsupportDeviceEventHandler UnsupportDeviceInserted;
        public static event UnsupportDeviceEventHandler UnsupportDeviceRemoved;
        public static event DeviceConnectionCreation ConnectionCreation;

        private static IDeviceConnection currentConnection;

        /// <summary>
        /// Runs once before first use. It registers the custom scan, then hooks shutdown so all
        /// connections get closed: the default domain uses ProcessExit, and a secondary domain uses
        /// DomainUnload because it can be unloaded while the process keeps running.
        /// </summary>
        static ConnectionHub()
        {
            ConnectionFilter.RegisterCustomScan();

            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
                AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);
            else
                AppDomain.CurrentDomain.DomainUnload += new EventHandler(OnProcessExit);
        }

        private static void OnProcessExit(object sender, EventArgs e)
        {
            // The count is read first because CloseAllConnection empties connectionList; passing
            // false raises no ConnectionRemoved events.
            int deviceCount = connectionList.Count;
            CloseAllConnection(false);

            //If there is enough time, suspend the process and wait for the device communication threads to exit gracefully.
            //This will be much safe for USB drivers to process the device communication threads.
            if (deviceCount > 0)
            {
                // With no devices the exit is not delayed.
                Tasks.AsyncTask.ThreadSleep(1000);
            }
        }
        /// <summary>
        /// Performs a scan of available wireless connections.
        /// </summary>
        /// <param name="completed">A completed delegate for after the scan is finished.</param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public static Tasks.IAsyncTask WirelessScan(Tasks.SyncCompletedHandler completed, object userState)
        {
            // The scan runs in OnWirelessScan once the task starts; the returned task lets the
            // caller wait, and completed fires after the scan ends.
            Tasks.AsyncTask task = Tasks.AsyncTask.NewTask(string.Empty, OnWirelessScan, null, completed, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// Performs a scan of available devices.
        /// </summary>
        /// <param name="completed">A completed delegate for after the scan is finished.</param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public static Tasks.IAsyncTask Scan(Tasks.SyncCompletedHandler completed, object userState)
        {
            // A plain scan passes rescan as false.
            return Scan(false, completed, userState);
        }
        /// <summary>
        /// Performs a scan of available devices.
        /// </summary>
        /// <param name="rescan"></param>
        /// <param name="completed">A completed delegate for after the scan is finished.</param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public static Tasks.IAsyncTask Scan(bool rescan, Tasks.SyncCompletedHandler completed, object userState)
        {
            // GetScanTask only queues the task; starting it here is what makes it run.
            Tasks.AsyncTask task = GetScanTask(rescan, completed, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// OnDeviceScanCompleted is combined ahead of the caller's handler. Combined delegates run
        /// in order, so the hub has applied the scan result to its lists before the caller's
        /// completed handler sees them.
        /// </summary>
        internal static Tasks.AsyncTask GetScanTask(bool rescan, Tasks.SyncCompletedHandler completed, object userState)
        {
            ConnectionScanTask task = new ConnectionScanTask(rescan,
                new Tasks.SyncCompletedHandler(OnDeviceScanCompleted) + completed,
                userState);
            // The task is queued on the shared scheduler and returned unstarted.
            ConnectionScanTask.scheduler.Add(task);
            return task;
        }
        /// <summary>
        /// Performs a scan of available WIRELESS devices.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        private static bool OnWirelessScan(Tasks.AsyncTask task, object userState)
        {
            // Wireless discovery runs before the lock is taken, so a slow scan doesn't hold up USB
            // handling. Returning false marks the pass as abandoned because everything was closed.
            IList<Connection.IWirelessConnectionInfo> list = ConnectionFilter.DoWirelessScan(task);

            lock (connectionList.SyncRoot)
            {
                // Records every connection matched or created in this pass; the cleanup below
                // drops any non-USB connection missing from it.
                Dictionary<IDeviceConnection, Connection.IWirelessConnectionInfo> deviceList = new Dictionary<IDeviceConnection, Connection.IWirelessConnectionInfo>();

                foreach (Connection.IWirelessConnectionInfo info in list)
                {
                    if (isClosedAll)
                        return false;
                    // Infos for unsupported platforms are skipped, so an existing wireless
                    // connection for them is removed below.
                    if (ConnectionFilter.IsSupportPlatform(info.OSPlatform))
                    {
                        // An existing connection for the same info is reused rather than
                        // duplicated.
                        IDeviceConnection currentConnection = connectionList.Find(info);
                        if (currentConnection != null)
                        {
                            deviceList.Add(currentConnection, info);
                        }
                        else
                        {
                            IDeviceConnection connection = info.CreateConnection();
                            AddConnection(connection);
                            deviceList.Add(connection, info);
                        }
                    }
                }

                // Suspending lost handling keeps each removal from starting the cleanup timer on
                // its own; ResumeLost in finally restarts it once, even if the loop exits early.
                SuspendLost();
                try
                {
                    //Clean off connections which are not in the new list.
                    for (int i = connectionList.Count - 1; i >= 0; i--)
                    {
                        // The loop walks from the end so indexes stay valid if a removal takes an
                        // entry out of connectionList while it runs.
                        if (isClosedAll)
                            return false;
                        IDeviceConnection device = connectionList[i];
                        // USB connections are left for the USB scan to manage.
                        if (device.Mode == DeviceConnectionMode.USB)
                            continue;
                        if (!deviceList.ContainsKey(device))
                        {
                            RemoveConnection(device);
                        }
                    }
                }
                finally
                {
                    ResumeLost();
                }
            }

            return true;
        }
        /// <summary>
        /// Handles the completion of a USB device scan.
        /// </summary>
        private static void OnDeviceScanCompleted(object sender, Tasks.SyncCompletedEventArgs e)
        {
            // Nothing is applied once all connections are closed, and loaded stays unchanged on
            // every early return.
            if (isClosedAll)
                return;
            ConnectionScanTask task = (ConnectionScanTask)e.Task;
            lock (connectionList.SyncRoot)
            {
                // The snapshot is taken before any additions, so devices added by this pass are
                // never candidates for removal in the loop below.
                IDeviceConnection[] prevDevices = connectionList.ToArray();

                List<string> deviceIds = task.DeviceIds;
                // A null id list means no additions and no cleanup, though loaded is still
                // updated.
                if (deviceIds != null)
                {
                    foreach (string deviceId in deviceIds)
                    {
                        if (isClosedAll)
                            return;
                        // Each id goes through the same path as a hot-plug arrival, so an already
                        // connected device is only refreshed.
                        AddUSBConnection(deviceId);
                    }

                    SuspendLost();
                    try
                    {
                        //Clean off connections which are not in the new list.
                        for (int i = prevDevices.Length - 1; i >= 0; i--)
                        {
                            if (isClosedAll)
                                return;
                            IDeviceConnection device = prevDevices[i];
                            // A USB connection whose id is missing from the new list is removed.
                            // For example, with ids {A, B} and prior connections A and C, only C
                            // is removed.
                            if (device.Mode == DeviceConnectionMode.USB && !deviceIds.Contains(device.DeviceInfo.Id))
                            {
                                RemoveConnection(device);
                            }
                            else if (device.DeviceInfo.OSPlatform == MobilePlatformID.iPod)
                            {
                                // An iPod that is still listed is removed anyway when its node
                                // reports it ejected.
                                IUSBDeviceBaseInfo info = device.DeviceInfo as IUSBDeviceBaseInfo;
                                if (ConnectionFilter.IsDeviceEjected(info.DeviceNode))
                                {
                                    RemoveConnection(device);
                                }
                            }
                        }
                    }
                    finally
                    {
                        ResumeLost();
                    }
                }
            }

            // Set from the task's success state, so Loaded turns false again after a failed
            // rescan.
            loaded = e.IsSuccessCompleted;
        }
        /// <summary>
        /// Registers the window for device notifications. Per-device arrivals and removals go to
        /// OnDeviceArrival, and list changes trigger a full Scan through OnListChanged.
        /// </summary>
        public static bool RegisterUSBDevicesNotify(HandleRef hRecipient)
        {
            Loger.Trace(string.Format("RegisterUSBDevicesNotify handle:{0}", hRecipient.Handle));
            return Interop.DeviceHelper.RegisterDevicesNotify(hRecipient, new Interop.USBDeviceArrivalNotification(OnDeviceArrival), new EventHandler(OnListChanged));
        }
        public static void StopDevicesNotify()
        {
            Loger.Trace("StopDevicesNotify");
            Interop.DeviceHelper.StopDevicesNotify();
        }
        /// <summary>
        /// The host window forwards its device-change messages here, and DeviceHelper turns them
        /// into the callbacks registered above.
        /// </summary>
        public static void WmDeviceChange(int Msg, IntPtr WParam, IntPtr LParam)
        {
            Interop.DeviceHelper.WmDeviceChange(Msg, WParam, LParam);
        }
        private static void OnListChanged(object sender, EventArgs e)
        {
            // A full USB scan with no callback and no user state.
            Scan(null, null);
        }
        /// <summary>
        /// Handles one device notification; the branch taken depends on whether the instance id
        /// yields an MI value and on the device's class.
        /// </summary>
        private static void OnDeviceArrival(Interop.IEnumDevNodeInfo deviceInfo, bool isArrival)
        {
            string deviceId = deviceInfo.InstanceId;
            //If it is not USB device,should find the first USB hub device of its ancestors.
            if (String.IsNullOrEmpty(Interop.DeviceHelper.GetMI(deviceId)))
            {
                // An id without an MI value is mapped to a hub child before a connection is added
                // or removed.
                deviceId = Interop.DeviceHelper.FindHubChildren(deviceId, isArrival);
                // On removal, an unresolved hub lookup falls back to the notified instance id so
                // the removal still has a key; on arrival, an unresolved lookup does nothing.
                if (!isArrival && String.IsNullOrEmpty(deviceId))
                    deviceId = deviceInfo.InstanceId;
                if (!String.IsNullOrEmpty(deviceId))
                {
                    if (isArrival)
                        AddUSBConnection(deviceId);
                    else
                        RemoveUSBConnection(deviceId);
                }
            }
            else if (isArrival && deviceInfo.ClassGuid == Interop.DeviceClassGuids.GUID_DEVINTERFACE_WPD)
            {
                // Arrivals of a WPD interface only record the node and refresh the name of a
                // matching connection; they never create a connection.
                deviceId = Interop.DeviceHelper.FindHubChildren(deviceId, isArrival);
                //On Windows XP, when WPD device is disconnected,
                //The GUID_DEVINTERFACE_WPD device will be notified as another device with interface GUID_DEVINTERFACE_WPD.
                //We should present this fault, avoid scaning and adding a wrong connection.
                if (!String.IsNullOrEmpty(deviceId))
                {
                    DeviceNodeInfo node = nodeList.Add(deviceId);
                    //Refresh PortableDevice WPD info
                    IUSBDeviceConnection connection = connectionList.Find(node);
                    // The refresh runs only while the connection still lacks a WPD name, so later
                    // notifications skip it.
                    if (connection != null && !connection.DeviceInfo.HasWpdName)
                    {
                        connection.DeviceInfo.Refresh();
                    }
                }
            }
            else
            {
                // Every other notification, including removals of ids that have an MI value, only
                // records the node and refreshes it; no connection is added or removed here.
                deviceId = Interop.DeviceHelper.FindHubChildren(deviceId, isArrival);
                if (!string.IsNullOrEmpty(deviceId))
                {
                    DeviceNodeInfo node = nodeList.Add(deviceId);
                    //Refresh unknown device info
                    node.Refresh(false);
                }
            }

        }
        /// <summary>
        /// Calls are paired with ResumeLost through try/finally in both scan paths.
        /// </summary>
        private static void SuspendLost()
        {
            lostSuspendCount++;
        }
        private static void ResumeLost()
        {
            lostSuspendCount--;
            // Only the outermost ResumeLost starts cleanup. For example, two nested suspensions
            // with three losses recorded in between give lostCount 3, and the timer starts when
            // the depth falls back to zero.
            if (lostSuspendCount == 0 && lostCount > 0)
                StartCleanLostTimer();
        }
        /// <summary>
        /// Any earlier timer is closed first so only one ever ticks; the first tick comes after
        /// five seconds, and the timer keeps repeating.
        /// </summary>
        private static void StartCleanLostTimer()
        {
            KillCleanLostTimer();
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Elapsed += new System.Timers.ElapsedEventHandler(DoCleanLostList);
            timer.Interval = 5000;
            timer.AutoReset = true;
            cleanLostTimer = timer;
            timer.Start();
        }
        /// <summary>
        /// The field is cleared before Close so a tick that is already running reads null and does
        /// not re-enable the closed timer.
        /// </summary>
        private static void KillCleanLostTimer()
        {
            System.Timers.Timer timer = cleanLostTimer;
            if (timer != null)
            {
                cleanLostTimer = null;
                timer.Close();
            }
        }
        /// <summary>
        /// The timer is paused while the list is cleaned so ticks don't stack up.
        /// </summary>
        private static void DoCleanLostList(object sender, System.Timers.ElapsedEventArgs e)
        {
            System.Timers.Timer timer = cleanLostTimer;
            if (timer != null)
            {
                timer.Enabled = false;
            }
            DoCleanLostList();
            // The field is read again because the pass may have killed the timer when the list
            // emptied.
            timer = cleanLostTimer;
            if (lostCount > 0 && timer != null)
            {
                timer.Enabled = true;
                // Later ticks come every three seconds. For example, a connection lost at zero
                // seconds is about five seconds old at the first tick and is kept, then about
                // eight at the next tick and is disposed.
                timer.Interval = 3000;
            }
        }
        /// <summary>
        /// Removes entries that came back and disposes those lost for eight seconds or more, then
        /// stops the timer once the list is empty.
        /// </summary>
        private static void DoCleanLostList()
        {
            // The flag is checked before the lock, so a second caller returns at once instead of
            // waiting for the running pass.
            if (cleaningLost)
                return;
            lock (lostList.SyncRoot)
            {
                cleaningLost = true;
                try
                {
                    // Walking backwards keeps indexes valid as entries are removed.
                    for (int i = lostList.Count - 1; i >= 0; i--)
                    {
                        IDeviceConnection device = lostList[i];
                        // A connection that is no longer lost has come back; it leaves the lost
                        // list without being disposed.
                        if (!device.IsLosted)
                        {
                            lostList.RemoveAt(i);
                            continue;
                        }
                        // The id is read before disposal so it can still be logged afterwards.
                        string deviceId = device.DeviceInfo.Id;
                        double totalTime = (DateTime.Now - device.LostTime).TotalSeconds;
                        if (totalTime >= 8)
                        {
                            // IsLosted is checked again after CancelConnect, and the connection is
                            // disposed only if it is still lost; otherwise it just leaves the
                            // list.
                            device.CancelConnect();
                            lostList.RemoveAt(i);
                            if (device.IsLosted)
                            {
                                OnConnectionDisposed(device, deviceId);
                            }
                        }
                    }
                    // lostCount is reset to what actually remains, so ResumeLost sees the true
                    // backlog.
                    lostCount = lostList.Count;
                    if (lostCount == 0)
                        KillCleanLostTimer();
                }
                finally
                {
                    cleaningLost = false;
                }
            }
        }
        /// <summary>
        /// Writes one log block for a first-seen node. Empty text fields are left out, and the
        /// serial number goes through AndroidTrimLength, as the PSN does elsewhere.
        /// </summary>
        private static void LogFoundDeviceInfo(string deviceId, IDeviceNodeInfo usbInfo)
        {
            Loger.Info("ConnectionHub.FoundDevice");
            Loger.Info(string.Format("\tId={0}", deviceId));
            if (!string.IsNullOrEmpty(usbInfo.Manufacturer))
                Loger.Info(string.Format("\tManufacturer={0}", usbInfo.Manufacturer));
            if (!string.IsNullOrEmpty(usbInfo.Product))
                Loger.Info(string.Format("\tProduct={0}", usbInfo.Product));
            if (!string.IsNullOrEmpty(usbInfo.FriendlyName))
                Loger.Info(string.Format("\tFriendlyName={0}", usbInfo.FriendlyName));
            if (!string.IsNullOrEmpty(usbInfo.SerialNumber))
                Loger.Info(string.Format("\tSN={0}", StringUtils.AndroidTrimLength(usbInfo.SerialNumber, 4, true)));
            Loger.Info(string.Format("\tVID={0}", usbInfo.VID));
            Loger.Info(string.Format("\tPID={0}", usbInfo.PID));
            Loger.Info(string.Format("\tClass={0}", usbInfo.ClassId));
            Loger.Info(string.Format("\tSubClass={0}", usbInfo.SubClassId));
            Loger.Info(string.Format("\tProtocol={0}", usbInfo.ProtocolId));
        }
        /// <summary>
        /// Resolves info for an id without adding anything. An existing USB connection's info wins;
        /// otherwise a fresh driver-manager lookup is platform-fixed. Unlike AddUSBConnection, this
        /// result is not stored in cachedUsbInfoDict.
        /// </summary>
        public static IUSBDeviceBaseInfo GetDeviceInfo(string deviceId)
        {
            // The node is registered even when a connection's info is returned.
            DeviceNodeInfo deviceInfo = nodeList.Add(deviceId);
            IDeviceConnection checkConnection = connectionList.Find(deviceId, DeviceConnectionMode.USB);
            if (checkConnection != null)
            {
                IUSBDeviceBaseInfo usbInfo = checkConnection.DeviceInfo as IUSBDeviceBaseInfo;
                if (usbInfo != null)
                    return usbInfo;
            }
            USBDeviceBaseInfo connectionInfo = Connection.USBDriverManager.GetDeviceInfo(deviceInfo);
            ConnectionFilter.FixOSPlatformID(connectionInfo, deviceInfo);
            return connectionInfo;
        }
        /// <summary>
        /// Check if the device is supported and add it to cached deviceList.
        /// </summary>
        /// <param name="deviceId"></param>
        private static void AddUSBConnection(string deviceId)
        {
            // The steps run in this order: node registration, the exclusion check outside the
            // lock, revival of a live or lost connection, info lookup, the blacklist, and then
            // platform checks, where the first check that accepts the device adds it.
            bool newlyCreated;
            DeviceNodeInfo deviceInfo = nodeList.Add(deviceId, out newlyCreated);
            // Only the first sighting of a node is logged, so replugs and rescans stay quiet.
            if (newlyCreated)
                LogFoundDeviceInfo(deviceId, deviceInfo);
            //cached deviceList checking,don't lock when doing time-consuming actions
            if (ConnectionFilter.IsExcludeUSBDevice(deviceInfo))//excluded interface,such as USB harddisk storage device
            {
                // Excluded devices are neither connected nor listed as unsupported.
                if (newlyCreated)
                    Loger.Info(string.Format("Ignored!"));
                return;
            }
            lock (connectionList.SyncRoot)
            {
                deviceInfo.EjectUsbStor();
                bool isUnknown = false;

                // An existing connection for this node means a repeat notice or a rescan. The
                // connection picks up a changed id and is told it was plugged in again if it had
                // been lost.
                IUSBDeviceConnection connection = connectionList.Find(deviceInfo);
                if (connection != null)
                {
                    IUSBDeviceBaseInfo connectionInfo = connection.DeviceInfo;
                    if (connectionInfo.Id != deviceId)
                    {
                        connectionInfo.ChangeId(deviceInfo.Id);
                        connectionInfo.Refresh();
                    }
                    IConnectionPlugManager lcm = connection as IConnectionPlugManager;
                    if (lcm != null && connection.IsLosted)
                        lcm.OnPlugged();
                    return;
                }

                // A connection still in the lost list is taken out first, so the cleanup timer
                // can't dispose it, and the same object then returns to the live list.
                connection = lostList.Find(deviceInfo);
                if (connection != null)
                {
                    lostList.Remove(connection);
                    IUSBDeviceBaseInfo connectionInfo = connection.DeviceInfo;

                    if (connectionInfo.Id != deviceId)
                    {
                        connectionInfo.ChangeId(deviceInfo.Id);
                        connectionInfo.Refresh();
                    }
                    IConnectionPlugManager lcm = connection as IConnectionPlugManager;
                    if (lcm != null && connection.IsLosted)
                        lcm.OnPlugged();
                    AddConnection(connection);
                    return;
                }



                // When another node matches this one, its id is given to the new node, and the
                // info below is flagged IsUnknown.
                DeviceNodeInfo oldDeviceNode = nodeList.Find(deviceInfo);
                if (oldDeviceNode != null && oldDeviceNode != deviceInfo)
                {
                    deviceInfo.AssignOldId(oldDeviceNode.Id);
                    isUnknown = true;
                }

                // The key is built after AssignOldId, so a re-enumerated device is keyed on the
                // reassigned id. With Id "ID" and SerialNumber "SN" the key is "ID@SN", and an
                // empty serial leaves "ID@".
                string nodeKey = deviceInfo.Id + "@" + deviceInfo.SerialNumber;
                USBDeviceBaseInfo cachedInfo;
                if (!cachedUsbInfoDict.TryGetValue(nodeKey, out cachedInfo))
                {
                    cachedInfo = Connection.USBDriverManager.GetDeviceInfo(deviceInfo);
                    if (cachedInfo != null)
                        cachedUsbInfoDict[nodeKey] = cachedInfo;
                }
                else
                {
                    // A cache hit is re-pointed at the node registered just now.
                    cachedInfo.DeviceNode = deviceInfo;
                }
                // A failed lookup ends here, and such a device is not added to the unsupported
                // list either.
                if (cachedInfo == null)
                    return;
                if (isUnknown)
                    cachedInfo.IsUnknown = true;

                //Some XB qishengtai sdk tablet devices has the same VID and PID with a Android device.
                //So we should release the OSPlatform.
                ConnectionFilter.FixOSPlatformID(cachedInfo, deviceInfo);
                // For a first sighting, only values that differ from the node's own are logged.
                if (newlyCreated)
                {
                    if (cachedInfo.Manufacturer != deviceInfo.Manufacturer)
                        Loger.Info(string.Format("\tManufacturer={0}", cachedInfo.Manufacturer));
                    if (cachedInfo.Model != deviceInfo.Product)
                        Loger.Info(string.Format("\tModel={0}", cachedInfo.Model));
                    if (cachedInfo.FriendlyName != deviceInfo.FriendlyName)
                        Loger.Info(string.Format("\tFriendlyName={0}", cachedInfo.FriendlyName));
                }
                // && binds tighter than ||, so this reads as (Android and on the Android
                // blacklist) or on the general blacklist. Either case clears the platform and adds
                // nothing.
                if (cachedInfo.OSPlatform == MobilePlatformID.Android && 
                    ConnectionFilter.CheckAndroidBlackList(deviceInfo.VID, deviceInfo.PID)
                    || ConnectionFilter.CheckBlackList(deviceInfo.VID, deviceInfo.PID))
                {
                    // Setting None changes the cached object too, so later arrivals with the same
                    // key start from None.
                    cachedInfo.OSPlatform = MobilePlatformID.None;
                    return;
                }
                //It is a known device.
                if (cachedInfo != null && cachedInfo.OSPlatform != MobilePlatformID.None)
                {
                    // A platform already known from the lookup skips the guessing checks below.
                    AddConnection(cachedInfo);
                    return;
                }
                //It is maybe Android device
                if (ConnectionFilter.CheckIsAndroidPlatform(cachedInfo))
                {
                    // The guessing checks run in a fixed order: Android, Windows Phone,
                    // BlackBerry, then generic. The first one that accepts the device adds it.
                    AddConnection(cachedInfo);
                    return;
                }
                //It is maybe Windows phone 8.0 Mode-modeswitch device
                if (ConnectionFilter.CheckIsWindowsPhonePlatform(cachedInfo))
                {
                    AddConnection(cachedInfo);
                    return;
                }
                //It is maybe BlackBerry device
                if (ConnectionFilter.CheckIsBlackBerryPlatform(cachedInfo))
                {
                    AddConnection(cachedInfo);
                    return;
                }

                //It is maybe common known device
                if (cachedInfo != null && 
                    cachedInfo.OSPlatform == MobilePlatformID.None
                    && !string.IsNullOrEmpty(cachedInfo.Manufacturer)
                    && ConnectionFilter.CheckIsMobileDevice(deviceInfo))
                {
                    // The last fallback needs a non-empty manufacturer and a mobile-device match
                    // on the node. A device that fails every check is dropped without an
                    // unsupported entry.
                    AddConnection(cachedInfo);
                    return;
                }
            }
        }
        /// <summary>
        /// Handles a removal notice. The node is dropped, and only if it reports itself unavailable
        /// is its live connection handed to RemoveConnection or its unsupported entry removed.
        /// </summary>
        private static void RemoveUSBConnection(string deviceId)
        {
            DeviceNodeInfo deviceInfo = nodeList.RemoveAll(deviceId);
            if (deviceInfo != null && !deviceInfo.IsAvailable)
            {
                IUSBDeviceConnection connection = connectionList.Find(deviceInfo);
                if (connection != null)
                    RemoveConnection(connection);
                else
                    RemoveUnsupportDevice(deviceId);
            }
        }
        /// <summary>
        /// Maps the platform to a connection type. If the platform is supported but no connection
        /// was made, ConnectionCreation handlers may supply one through the ref argument. With no
        /// connection at all, the info becomes an unsupported device; an unsupported platform skips
        /// the handlers.
        /// </summary>
        private static void AddConnection(USBDeviceBaseInfo deviceInfo)
        {
            IDeviceConnection connection = null;

            if (ConnectionFilter.IsSupportPlatform(deviceInfo))
            {
                switch (deviceInfo.OSPlatform)
                {
                    case MobilePlatformID.Android:
                        connection = CreateAndroidConnection(deviceInfo);
                        break;
                    case MobilePlatformID.iOS:
                    case MobilePlatformID.iPod://ipod's platform id are 2,128
                        if (ConnectionFilter.IsSupportPlatform(deviceInfo))
                            switch (deviceInfo.OSPlatform)
                            {
                                case MobilePlatformID.iOS:
                                    connection = CreateiOSConnection(deviceInfo);
                                    break;
                                case MobilePlatformID.iPod:
                                    connection = CreateiPodConnection(deviceInfo);
                                    break;
                            }
                        break;
                    case MobilePlatformID.Symbian:
                        connection = CreateSymbianConnection(deviceInfo);
                        break;
                    case MobilePlatformID.WindowsPhone:
                        connection = CreateWinPhoneConnection(deviceInfo);
                        break;
                    case MobilePlatformID.Unknown:
                    default:
                        break;
                }
                // Reached for platforms with no built-in type, such as Unknown, and for supported
                // platforms whose switch branch made nothing.
                if (connection == null)
                    OnConnectionCreation(deviceInfo, ref connection);
            }

            if (connection != null)
                AddConnection(connection);
            else
                AddUnsupportDevice(deviceInfo);
        }
        private static IDeviceConnection CreateAndroidConnection(USBDeviceBaseInfo deviceInfo)
        {
            return new Android.USBADBConnection(deviceInfo);
        }
        private static IDeviceConnection CreateiOSConnection(USBDeviceBaseInfo deviceInfo)
        {
            return new IOS.IOSUSBConnection(deviceInfo);
        }
        private static IDeviceConnection CreateiPodConnection(USBDeviceBaseInfo deviceInfo)
        {
            // The platform is set again to iPod so the iPod connection always sees that id.
            deviceInfo.OSPlatform = MobilePlatformID.iPod;
            return new IOS.iPodConnection(deviceInfo);
        }
        private static IDeviceConnection CreateSymbianConnection(USBDeviceBaseInfo deviceInfo)
        {
            return new Symbian.SymbianUSBConnection(deviceInfo);
        }
        private static IDeviceConnection CreateWinPhoneConnection(USBDeviceBaseInfo deviceInfo)
        {
            return new WinPhone.WPConnection(deviceInfo);
        }

        /// <summary>
        /// Runs DoAddConnection as a task with the platform, address and second argument; the
        /// connection ends up in the task's Result.
        /// </summary>
        public static Tasks.IAsyncTask AddWirelessConnection(MobilePlatformID osplatform, string address, string argument2, Tasks.SyncCompletedHandler completed, object userState)
        {
            Tasks.AsyncTask task = Tasks.AsyncTask.NewTask<MobilePlatformID, string, string>(string.Empty, DoAddConnection, osplatform, address, argument2, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// The connection step runs as a subtask. Only when it completes is its result read and
        /// matched against the live list, so an existing connection for the same info is returned
        /// rather than duplicated. On failure task.Result is left unset.
        /// </summary>
        private static bool DoAddConnection(Tasks.AsyncTask task, MobilePlatformID osplatform, string address, string argument2)
        {
            bool complete = false;

            Tasks.IAsyncTaskControl subtask = ConnectionFilter.DoAddConnection(osplatform, address, argument2, null, null);
            complete = task.ExecuteTask((Tasks.IAsyncTask)subtask, 1);

            if (complete)
            {
                Connection.IWirelessConnectionInfo info = (Connection.IWirelessConnectionInfo)Tasks.IAsyncTaskHelper.WaitResultValue(subtask, -1);
                IDeviceConnection connection = connectionList.Find(info);
                if (connection == null)
                {
                    IDeviceConnection newConnection = info.CreateConnection();
                    connectionList.Add(newConnection);
                    task.Result = newConnection;
                }
                else
                {
                    task.Result = connection;
                }
            }
            return complete;
        }
        /// <summary>
        /// Logs the new connection with a trimmed PSN, clears its tip status, and raises the insert
        /// path that subscribes the hub to its events.
        /// </summary>
        internal static void OnAddConnection(IDeviceConnection connection)
        {
            Loger.Trace(string.Format("ConnectionHub.AddConnection({0}, {1}, {2})",
                connection.DeviceInfo.Id, connection.DeviceInfo.OSPlatform, StringUtils.AndroidTrimLength(connection.DeviceInfo.PSN, 4, true)));
            connection.TipStatus = DeviceConnectionTipStatus.NoTip;
            OnConnectionInserted(connection);
        }
        /// <summary>
        /// Shuts everything down for good. The flag is set first so running scans and arrivals
        /// stop, then notifications and the cleanup timer end before the lists are emptied.
        /// </summary>
        public static void CloseAllConnection(bool raiseEvent)
        {
            isClosedAll = true;
            Interop.DeviceHelper.StopDevicesNotify();
            KillCleanLostTimer();
            Interop.DriverInstallerUtils.ReleaseInstaller();

            // The snapshot lets the loop remove entries from connectionList while it walks.
            IDeviceConnection[] connections = connectionList.ToArray();
            // One last cleanup pass runs before the lost list is cleared.
            DoCleanLostList();
            lostList.Clear();

            // Every live connection is removed and disposed, and ConnectionRemoved is raised only
            // when asked. Any CurrentConnectionChanged this causes stays silent because
            // isClosedAll is already set.
            for (int i = connections.Length - 1; i >= 0; i--)
            {
                IDeviceConnection device = connections[i];
                string deviceId = device.DeviceInfo.Id;
                connectionList.Remove(device);
                if (raiseEvent)
                    OnConnectionRemoved(device);
                OnConnectionDisposed(device, deviceId);
            }
        }
        #region Events

        /// <summary>
        /// Runs when a connection reports itself lost; the sender is the connection.
        /// </summary>
        private static void OnLosted(object sender, EventArgs e)
        {
            IDeviceConnection device = (IDeviceConnection)sender;
            // A connection that is preventing connection events is only logged and stays in the
            // live list.
            if (!device.CheckIsPreventingEvents(PreventingEvents.Connection))
            {
                lock (connectionList.SyncRoot)
                {
                    device.TipStatus = DeviceConnectionTipStatus.NoTip;
                    Loger.Trace(string.Format("ConnectionHub.OnConnectionLost({0})", device.DeviceInfo.Id));

                    // Unsubscribing first keeps a repeated Losted signal from queueing the same
                    // connection twice.
                    device.Losted -= new EventHandler(OnLosted);
                    lostList.Add(device);
                    connectionList.Remove(device);
                    OnConnectionRemoved(device);
                }
                // Outside a suspended scan the timer starts at once; inside one, the loss is only
                // counted and ResumeLost starts the timer later.
                if (lostSuspendCount == 0)
                    StartCleanLostTimer();
                else
                    lostCount++;
            }
            else
            {
                Loger.Trace(string.Format("ConnectionHub.OnConnectionLost({0}, IsPreventingEvents)", device.DeviceInfo.Id));
            }
        }
        /// <summary>
        /// Device info changes are saved to history; the sender is the info object, not the
        /// connection.
        /// </summary>
        private static void OnDeviceInfoChanged(object sender, EventArgs e)
        {
            IDeviceBaseInfo info = sender as IDeviceBaseInfo;
            Connection.USBDriverManager.SaveDeviceHistory(info);
        }
        /// <summary>
        /// After a USB connection succeeds, missing icon data is filled from a model match, history
        /// is saved and the success is reported. An info flagged unknown in AddUSBConnection is
        /// also uploaded.
        /// </summary>
        private static void OnConnected(object sender, EventArgs e)
        {
            IUSBDeviceConnection device = sender as IUSBDeviceConnection;
            if (device != null)
            {
                IUSBDeviceBaseInfo connectionInfo = device.DeviceInfo;
                // Only infos without a large icon look up a master record by manufacturer and
                // model.
                if (string.IsNullOrEmpty(connectionInfo.LargeIcon))
                {
                    DeviceBaseInfo masterDevice = Connection.USBDriverManager.FindDeviceInfoByModel(connectionInfo.Manufacturer, connectionInfo.Model);
                    if (masterDevice != null)
                    {
                        IMobileAssignable assignable = connectionInfo as IMobileAssignable;
                        if (assignable != null)
                            assignable.Assign(masterDevice);
                    }
                }
                Connection.USBDriverManager.SaveDeviceHistory(connectionInfo);
                Connection.RemoteDeviceOperate.ReportConnectSuccessDevice(connectionInfo);
                if (connectionInfo.IsUnknown)
                {
                    Loger.WriteLine(string.Format("A new unknown device {0} was connected, now add it into my database.)",
                        device.DeviceInfo.Id), LogLevel.Debug);
                    Connection.USBDriverManager.UploadNewDeviceInfo(connectionInfo);
                }
            }
        }

        /// <summary>
        /// Only adds the connection to the list; the hub's event subscriptions are made in
        /// OnConnectionInserted.
        /// </summary>
        private static void AddConnection(IDeviceConnection connection)
        {
            connectionList.Add(connection);
        }

        /// <summary>
        /// Does not take the connection out of connectionList. It asks the plug manager to mark the
        /// connection lost, and OnLosted then moves it. A connection without a plug manager stays
        /// as it is.
        /// </summary>
        private static void RemoveConnection(IDeviceConnection connection)
        {
            Loger.Trace(string.Format("ConnectionHub.RemoveConnection({0}, {1})",
                connection.DeviceInfo.Id, StringUtils.AndroidTrimLength(connection.DeviceInfo.PSN, 4, true)));
            IUSBDeviceBaseInfo nodeInfo = connection.DeviceInfo as IUSBDeviceBaseInfo;
            if (nodeInfo != null)
            {
                connection.TipStatus = DeviceConnectionTipStatus.NoTip;
                // A connection that is preventing events, or an Android connection that is still
                // connecting, gets a five-second wait before its node is checked.
                if (connection.CheckIsPreventingEvents(PreventingEvents.Connection)
                    || (nodeInfo.OSPlatform == MobilePlatformID.Android && connection.IsConnecting))
                    Tasks.AsyncTask.ThreadSleep(5000);
                // If the node is available again after that wait, the connection is kept.
                if (nodeInfo.DeviceNode.IsAvailable)
                    return;
            }
            IConnectionPlugManager lsm = connection as IConnectionPlugManager;
            if (lsm != null)
                lsm.OnLosted();
        }
        /// <summary>
        /// Clears the tip status, then resets CurrentConnection if it was this connection, so
        /// CurrentConnectionChanged fires before ConnectionRemoved.
        /// </summary>
        internal static void OnConnectionRemoved(IDeviceConnection connection)
        {
            connection.TipStatus = DeviceConnectionTipStatus.NoTip;
            if (connection == currentConnection)
                CurrentConnection = null;
            // Raised even after CloseAllConnection, unlike the insert event.
            if (ConnectionRemoved != null)
                ConnectionRemoved(connection);
        }

        /// <summary>
        /// When a connection stops preventing events, a full USB scan runs unless everything is
        /// closed.
        /// </summary>
        private static void OnPreventingEventsChanged(object sender, EventArgs e)
        {
            IDeviceConnection device = sender as IDeviceConnection;
            if (device != null && !device.IsPreventingEvents && !IsClosedAll)
                Scan(null, null);
        }

        /// <summary>
        /// The event's sender is the new current connection, which can be null.
        /// </summary>
        private static void OnCurrentConnectionChanged(EventArgs e)
        {
            if (!isClosedAll)
            {
                if (CurrentConnectionChanged != null)
                    CurrentConnectionChanged(currentConnection, e);
            }
        }

        /// <summary>
        /// Each handler is removed before it is added, so a connection inserted more than once ends
        /// with one subscription per event. After closing, nothing is subscribed or raised.
        /// </summary>
        private static void OnConnectionInserted(IDeviceConnection connection)
        {
            if (!isClosedAll)
            {
                connection.DeviceInfo.Changed -= new EventHandler(OnDeviceInfoChanged);
                connection.DeviceInfo.Changed += new EventHandler(OnDeviceInfoChanged);

                connection.Connected -= new EventHandler(OnConnected);
                connection.Connected += new EventHandler(OnConnected);

                connection.Losted -= new EventHandler(OnLosted);
                connection.Losted += new EventHandler(OnLosted);

                connection.PreventingEventsChanged -= new EventHandler(OnPreventingEventsChanged);
                connection.PreventingEventsChanged += new EventHandler(OnPreventingEventsChanged);

                connection.TcpListenChanged -= new EventHandler(OnTcpListenChanged);
                connection.TcpListenChanged += new EventHandler(OnTcpListenChanged);

                if (ConnectionInserted != null)
                    ConnectionInserted(connection);
            }
        }

        /// <summary>
        /// A change in a connection's TCP listening state triggers a wireless scan with no
        /// callback.
        /// </summary>
        private static void OnTcpListenChanged(object sender, EventArgs e)
        {
            WirelessScan(null, null);
        }

        #endregion
        #region unsupported devices

        /// <summary>
        /// Duplicates by Id are ignored, so the insert event fires once per device id.
        /// </summary>
        private static void AddUnsupportDevice(USBDeviceBaseInfo deviceInfo)
        {
            if (!unknownList.Contains(deviceInfo.Id))
            {
                unknownList.Add(deviceInfo);
                OnUnsupportDeviceInserted(deviceInfo);
            }

        }
        /// <summary>
        /// An id with no unsupported entry is ignored.
        /// </summary>
        private static void RemoveUnsupportDevice(string deviceId)
        {
            IUSBDeviceBaseInfo deviceInfo = unknownList.Find(deviceId);
            if (deviceInfo != null)
            {
                unknownList.Remove(deviceInfo);
                OnUnsupportDeviceRemoved(deviceInfo);
            }
        }
        /// <summary>
        /// Insert events stop after closing, while the removal event below is still raised.
        /// </summary>
        private static void OnUnsupportDeviceInserted(IUSBDeviceBaseInfo deviceInfo)
        {
            if (!IsClosedAll && UnsupportDeviceInserted != null)
                UnsupportDeviceInserted(deviceInfo);
        }
        private static void OnUnsupportDeviceRemoved(IUSBDeviceBaseInfo deviceInfo)
        {
            if (UnsupportDeviceRemoved != null)
                UnsupportDeviceRemoved(deviceInfo);
        }
        #endregion

        /// <summary>
        /// ConnectionDisposed is raised before Dispose, so handlers still get a live object. A
        /// Dispose exception is logged and swallowed, so callers such as the close loop carry on.
        /// </summary>
        private static void OnConnectionDisposed(IDeviceConnection connection, string deviceId)
        {
            if (ConnectionDisposed != null)
                ConnectionDisposed(connection);
            try
            {
                connection.Dispose();
                Loger.Trace(string.Format("Connection {0} disposed.", deviceId));
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Connection {0} dispose error: ", deviceId), ex);
            }
        }

        /// <summary>
        /// With several handlers, the same ref variable is passed to each in turn, so a later
        /// handler sees, and can replace, what an earlier one set.
        /// </summary>
        private static void OnConnectionCreation(IUSBDeviceBaseInfo deviceInfo, ref IDeviceConnection connection)
        {
            if (ConnectionCreation != null)
                ConnectionCreation(deviceInfo, ref connection);
        }

        public static IDeviceConnection CurrentConnection
        {
            get { return currentConnection; }
            set
            {
                // Setting the same value again raises nothing.
                if (value != currentConnection)
                {
                    currentConnection = value;
                    OnCurrentConnectionChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Reports whether the last completed USB scan succeeded; it is false until a scan
        /// completes.
        /// </summary>
        public static bool Loaded
        {
            get
            {
                return loaded;
            }
        }

        public static bool IsClosedAll
        {
            get
            {
                return isClosedAll;
            }
        }

        /// <summary>
        /// Gets a list of supported devices.
        /// </summary>
        public static DeviceConnectionList Devices
        {
            // Returns the live list object itself, which the hub changes under its SyncRoot.
            get
            {
                return connectionList;
            }
        }

        /// <summary>
        /// Gets UnsupportedDevices.
        /// </summary>
        public static USBDeviceBaseInfoList UnsupportDevices
        {
            // Returns the live unsupported list, which AddUnsupportDevice and
            // RemoveUnsupportDevice change in place.
            get
            {
                return unknownList;
            }
        }
    }
}
