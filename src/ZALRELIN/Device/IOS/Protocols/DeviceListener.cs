/*
 * Tracks iOS devices over a usbmuxd connection and can launch the local service that provides it.
 * Start runs DoMonitor on its own thread; it sends a listen request on the shared socket, then
 * reads attach, detach and pairing events, updates the shared devices list and raises Attached and
 * Detached, and reconnects after a read error while its task can continue. PullDevices asks for
 * the current list once over a separate connection, and AddWait lets a caller wait for a device by
 * serial or UDID, which AddDevice completes. Replies to listen and list requests set
 * runningServiceType, and a BADVERSION reply changes the static USBMuxdClient.ProtocolVersion
 * before a retry. Stop closes the socket and cancels the monitor, and it runs at process exit once
 * Start has been called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Serialization;
namespace ZALRELIN.Device.IOS.Protocols
{
    public static class DeviceListener
    {
        /// <summary>
        /// The running monitor's task, or null when none runs; Start, Stop and DoMonitor's finally
        /// block all read and replace it.
        /// </summary>
        private static AsyncTask monitorTask = null;
        /// <summary>
        /// Shared list of known devices; every change and lookup locks its SyncRoot.
        /// </summary>
        private static AMDeviceIdList devices = new AMDeviceIdList();
        /// <summary>
        /// Guards waitEvents only; AddWaitHandler takes it before the devices lock, so the order is
        /// this object, then devices.SyncRoot.
        /// </summary>
        private static readonly object syncObject = new object();
        /// <summary>
        /// Serializes the service start methods and Start, so only one service launch or monitor
        /// start runs at a time.
        /// </summary>
        private static readonly object initSyncObject = new object();
        private static List<DeviceWaitEvent> waitEvents = new List<DeviceWaitEvent>();
        /// <summary>
        /// Set from the ServiceType entry of a successful listen or list reply: MobileGo when that
        /// entry matches case-insensitively, otherwise Apple.
        /// </summary>
        private static AppleMobileServiceType runningServiceType;
        /// <summary>
        /// Makes sure the ProcessExit handler is added only once, even if the monitor is started
        /// again after it ends.
        /// </summary>
        private static bool handledExit = false;

        /// <summary>
        /// Launches the service at the configured AppleServicePath as a hidden process with no
        /// shell, and waits through parentTask when one is given or blocks otherwise.
        /// serviceStateChanged is true only when a process launched by this call reports success.
        /// </summary>
        public static bool StartMyAppleService(IAsyncTaskExecution parentTask,out bool serviceStateChanged)
        {
            bool trueBool = false;
            serviceStateChanged = false;
            // TryEnter fails only when another thread holds the start lock. The probe is released
            // at once; it only records that a start was already under way when this call began.
            bool needrestartService = !Monitor.TryEnter(initSyncObject);
            if (!needrestartService)
                Monitor.Exit(initSyncObject);
            lock(initSyncObject)
            {
                // When another start was running, that start may have brought the service up
                // already, so an answering service returns true without launching a second
                // process, and serviceStateChanged stays false.
                if(needrestartService)
                {
                    trueBool = CheckServiceRunning(parentTask, ref runningServiceType);
                    if(trueBool)
                        return trueBool;
                }
                    
                ProcessStartInfo startInfo = new ProcessStartInfo(BaseConfig.Instance.Drivers.AppleServicePath);
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                AsyncProcessTask task = new AsyncProcessTask(startInfo, ExecuteWait.ExitCode, null, null);
                // The service's console output is watched so that its ready line can finish the
                // task.
                task.NewOutputLine += new AsyncTaskReadLineEventHandler(OnStartServiceNewLine);
                if (parentTask != null)
                {
                    trueBool = parentTask.ExecuteTask(task, 0d);
                }
                else
                {
                    task.Start();
                    trueBool = task.WaitDone();
                }
                if(trueBool)
                    serviceStateChanged = true;
            }
            return trueBool;
        }

        /// <summary>
        /// Completes the launch task as successful when the service prints the ready line; the
        /// comparison ignores case and needs the whole line to match.
        /// </summary>
        private static void OnStartServiceNewLine(object sender, AsyncTaskReadLineEventArgs e)
        {
            if (string.Equals(e.Result, "Init ok", StringComparison.OrdinalIgnoreCase))
                e.Task.FireCompleted(true);
        }
        /// <summary>
        /// Works like StartMyAppleService, but the executable path comes from the caller, no output
        /// line is watched, ExecuteWait.None is used, and nothing reports whether the state
        /// changed.
        /// </summary>
        public static bool StartUWPAppleService(IAsyncTaskExecution parentTask,string servicePath)
        {
            bool trueBool = false;
            bool needrestartService = !Monitor.TryEnter(initSyncObject);
            if (!needrestartService)
                Monitor.Exit(initSyncObject);
            lock (initSyncObject)
            {
                if(needrestartService)
                {
                    trueBool = CheckServiceRunning(parentTask, ref runningServiceType);
                    if (trueBool)
                        return trueBool;
                }
                    
                ProcessStartInfo startInfo = new ProcessStartInfo(servicePath);
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                AsyncProcessTask task = new AsyncProcessTask(startInfo, ExecuteWait.None, null, null);
                if (parentTask != null)
                {
                    trueBool = parentTask.ExecuteTask(task, 0d);
                }
                else
                {
                    task.Start();
                    trueBool = task.WaitDone();
                }
            }
            return trueBool;
        }

        /// <summary>
        /// Starts the monitor thread unless one already exists, and returns the result of its first
        /// listen attempt. Calling it while a monitor runs returns true without waiting.
        /// </summary>
        public static bool Start(IAsyncTaskExecution parentTask)
        {
            bool trueBool = false;
            lock (initSyncObject)
            {
                if (monitorTask == null)
                {
                    if(!handledExit)
                    {
                        handledExit = true;
                        // Stop is tied to process exit so that the socket is closed and the
                        // monitor cancelled when the process ends.
                        AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcExit);
                    }
                    // prepare startup event
                    WaitAsyncTask startWaitTask = new WaitAsyncTask();

                    // DoMonitor receives startWaitTask as its state and completes it after the
                    // first listen attempt, so the wait below ends with that attempt's result.
                    AsyncTask task = AsyncTask.NewTask("usbmuxd monitor", DoMonitor, startWaitTask, null, null);

                    // monitorTask is assigned before the monitor starts so that a concurrent
                    // Start sees it as running; DoMonitor clears it again in its finally block
                    // when listening fails, which may happen before StartInThread returns.
                    monitorTask = task;
                    task.StartInThread();

                    // wait for monitor start
                    if (parentTask != null)
                        trueBool = parentTask.ExecuteTask(startWaitTask);
                    else
                        trueBool = startWaitTask.WaitDone();
                }
                else
                    trueBool = true;
            }
            return trueBool;
        }
        private static void OnProcExit(object sender, EventArgs e)
        {
            DeviceListener.Stop();
        }
        /// <summary>
        /// Closes the shared socket first, which makes a blocking read on the monitor thread end,
        /// then clears monitorTask and cancels the task. Returns whether a monitor was running.
        /// </summary>
        public static bool Stop()
        {
            // notification device watcher that server is killed
            DeviceListener.socket.Close();

            AsyncTask task = monitorTask;
            if (task != null)
            {
                monitorTask = null;
                task.Cancel();
            }

            return task != null;
        }

        /// <summary>
        /// Opens a separate usbmuxd connection and sends the exit-listen request. Returns true only
        /// when the connect and send succeed and the reply is OK.
        /// </summary>
        public static bool Exit()
        {
            bool ok = false;
            using (USBMuxdClient s = new USBMuxdClient(5000))
            {
                if (s.Connect() && s.send_exit_listen_packet())
                {
                    usbmuxd_result res;
                    NSPropertyList resData = null;
                    ok = s.usbmuxd_get_result(out res, out resData) && (res == usbmuxd_result.OK);
                }
            }
            return ok;
        }

        private static USBMuxdClient socket = new USBMuxdClient(0);

        /// <summary>
        /// Runs on the monitor thread: listens, then reads events until an error, and reconnects
        /// while the task can continue. Unless a newer monitor has been started, an exit clears the
        /// device list and raises Detached for each device.
        /// </summary>
        private static bool DoMonitor(AsyncTask task, WaitAsyncTask startTask)
        {
            bool trueBool = false;
            try
            {
                // The outer loop reconnects: after the event loop ends on a non-OK result or an
                // exception, the next pass calls usbmuxd_listen again for as long as the task can
                // continue.
                while (task.CanContinue)
                {
                    // Listen device
                    try
                    {
                        trueBool = DeviceListener.usbmuxd_listen();
                    }
                    catch (Exception ex)
                    {
                        trueBool = false;
                        Loger.WriteLine("Start Listen Error: ", ex);
                    }
                    // Only the first listen attempt completes the start wait; startTask is then
                    // set to null, so later reconnects cannot complete it again.
                    if (startTask != null)
                    {
                        startTask.FireCompleted(trueBool);
                        startTask = null;
                    }
                    if (!trueBool)
                    {
                        break;
                    }
                    // Get next event
                    try
                    {
                        // Reads one event at a time; any result other than OK, such as BadPacket,
                        // ends this loop and leads to a reconnect.
                        while (task.CanContinue && DeviceListener.get_next_event() == usbmuxd_result.OK)
                            task.Sleep(1);
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("Listen Event Error: ", ex);
                        // Closing the socket after an exception lets the next pass connect again
                        // from a clean state.
                        DeviceListener.socket.Close();
                    }
                }
            }
            finally
            {
                // Clean devices, unless a monitor started after this one was stopped owns them
                if (monitorTask == null || monitorTask == task)
                    Cleanup();

                // Clearing monitorTask here lets Start create a new monitor after this one has
                // ended on its own; a newer monitor's task is left in place.
                Interlocked.CompareExchange(ref monitorTask, null, task);
            }
            return trueBool;
        }

        /// <summary>
        /// Connects the shared socket and sends listen requests until one succeeds or a retry is
        /// not possible. On BADVERSION it changes ProtocolVersion and sends again: 1 becomes 0, and
        /// 0 or 2 becomes 1. Any other version ends the loop.
        /// </summary>
        private static bool usbmuxd_listen()
        {
            bool ok = false;
            if (DeviceListener.socket.Connect())
            {
                usbmuxd_result res;
                while (true)
                {
                    ok = DeviceListener.socket.send_listen_packet();
                    if (!ok)
                        break;

                    NSPropertyList resData = null;
                    ok = DeviceListener.socket.usbmuxd_get_result(out res, out resData) && (res == usbmuxd_result.OK);
                    if (ok)
                    {
                        // A successful reply without a dictionary leaves runningServiceType
                        // unchanged.
                        if (resData != null)
                        {
                            if (string.Equals(resData.ContentDict.TryGetValue("ServiceType", string.Empty), "MobileGo", StringComparison.OrdinalIgnoreCase))
                                runningServiceType = AppleMobileServiceType.MobileGo;
                            else
                                runningServiceType = AppleMobileServiceType.Apple;
                        }
                        break;
                    }
                    // Only a BADVERSION reply leads to a retry; any other failed result is logged
                    // and returns false.
                    if (res != usbmuxd_result.BADVERSION)
                    {
                        Loger.WriteLine(string.Format("ERROR: did not get OK but {0}", res), LogLevel.NetError);
                        break;
                    }
                    switch (USBMuxdClient.ProtocolVersion)
                    {
                        case 0:
                            USBMuxdClient.ProtocolVersion = 1;
                            continue;
                        case 1:
                            USBMuxdClient.ProtocolVersion = 0;
                            continue;
                        case 2:
                            USBMuxdClient.ProtocolVersion = 1;
                            continue;
                    }
                    Loger.WriteLine(string.Format("ERROR: BADVersion {0}", res), LogLevel.NetError);
                    Loger.WriteLine(string.Format("ERROR: did not get OK but {0}", res), LogLevel.NetError);
                    break;
                }
            }
            return ok;
        }

        /// <summary>
        /// Reads one packet from the shared socket and applies it, returning the receive result, or
        /// BadPacket when the payload is missing. A DEVICE_ADD payload is read as a
        /// usbmuxd_device_record, and the first four bytes of a DEVICE_REMOVE payload give the
        /// device id.
        /// </summary>
        private static usbmuxd_result get_next_event()
        {
            usbmuxd_result res = usbmuxd_result.Unknown;
            usbmuxd_header packet_in;
            byte[] packet = null;

            int packet_length;

            NSPropertyList prop = null;

            res = DeviceListener.socket.receive_packet(out packet_in, out packet, out prop, out packet_length);
            if (res != usbmuxd_result.OK)
            {
                return res;
            }

            if (packet == null)
            {
                Loger.WriteLine("Invalid packet received, payload is missing!", LogLevel.NetError);
                return usbmuxd_result.BadPacket;
            }

            // check if it's an attach or detach event and update respective lists
            if (packet_in.message == usbmuxd_msgtype.DEVICE_ADD)
            {
                AddDevice((usbmuxd_device_record)
                    ByteArrayHelper.ToStructure(packet, 0, typeof(usbmuxd_device_record)));
            }
            else if (packet_in.message == usbmuxd_msgtype.DEVICE_REMOVE)
            {
                RemoveDevice(BitConverter.ToInt32(packet, 0));
            }
            else if (packet_in.message == usbmuxd_msgtype.PLIST && prop != null)
            {
                if (prop.ContectType == NSDataType.Dictionary)
                {
                    NSDictionary dict = prop.ContentDict;
                    // A dictionary without MessageType yields the empty string and matches neither
                    // case. A missing DeviceID yields 0, which only reaches a device if one has id
                    // 0.
                    switch (dict.TryGetValue("MessageType", string.Empty))
                    {
                        case "Paired":
                            {
                                int id = dict.TryGetValue("DeviceID", 0);
                                AMDeviceId device = devices.FindDevice(id);

                                // notify paired
                                if (device != null)
                                    device.OnPaired();

                                break;
                            }
                        case "UnPaired":
                            {
                                int id = dict.TryGetValue("DeviceID", 0);
                                AMDeviceId device = devices.FindDevice(id);

                                // notify unpaired
                                if (device != null)
                                    device.OnUnPaired();

                                break;
                            }
                    }
                }
            }
            else if (packet_in.length > 0)
            {
                Loger.WriteLine(string.Format("Unexpected message type {0} length {1} received!", packet_in.message, packet_in.length), LogLevel.NetError);
            }
            return res;
        }

        /// <summary>
        /// Asks for the current device list over its own connection and adds each entry through
        /// AddDevice, which raises Attached even for devices already known. It retries only when
        /// the reply is BADVERSION at protocol version 1, switching to 0 and reconnecting.
        /// </summary>
        private static bool DoPullDevices(AsyncTask task, object userState)
        {
            bool trueBool = false;
            using (USBMuxdClient s = new USBMuxdClient(5000))
            {
                while (true)
                {
                    bool ok = s.Connect() && s.send_list_devices_packet();
                    if (!ok)
                        break;

                    usbmuxd_result res;
                    NSPropertyList resData = null;
                    if (s.usbmuxd_get_result(out res, out resData) && (res == usbmuxd_result.OK))
                    {
                        NSDictionary dict = resData.ContentDict;
                        if (string.Equals(dict.TryGetValue("ServiceType", string.Empty), "MobileGo", StringComparison.OrdinalIgnoreCase))
                            runningServiceType = AppleMobileServiceType.MobileGo;
                        else
                            runningServiceType = AppleMobileServiceType.Apple;
                        NSArray deviceList = dict["DeviceList"] as NSArray;
                        lock (deviceList.SyncRoot)
                        {
                            foreach (NSDictionary device in deviceList)
                            {
                                NSDictionary props = (NSDictionary)device["Properties"];
                                AddDevice(new usbmuxd_device_record
                                {
                                    deviceId = device.TryGetValue("DeviceID", 0),
                                    locationId = (int)(uint)props.TryGetValue("LocationID", 0L),
                                    productId = (ushort)props.TryGetValue("ProductID", 0),
                                    serialNumber = props.TryGetValue("SerialNumber", string.Empty)
                                });
                            }
                        }
                        trueBool = true;
                        break;
                    }

                    // Auto detect list devices protocol.
                    if (res == usbmuxd_result.BADVERSION && USBMuxdClient.ProtocolVersion == 1)
                    {
                        USBMuxdClient.ProtocolVersion = 0;
                        s.Close();
                        continue;
                    }
                    break;
                }
            }
            return trueBool;
        }

        /// <summary>
        /// Removes every device and raises Detached for each while holding the list lock. Going
        /// from the end keeps RemoveAt from shifting entries that are still to be visited.
        /// </summary>
        private static void Cleanup()
        {
            lock (devices.SyncRoot)
            {
                for (int i = devices.Count - 1; i >= 0; i--)
                {
                    AMDeviceId id = devices[i];
                    devices.RemoveAt(i);
                    OnDetached(new AMDeviceListChangeEventArgs(id));
                }
            }
        }

        /// <summary>
        /// Looks the device up by id, then by serial number, and creates an entry only when both
        /// miss. Attached and the wait notifications run outside the list lock, for a found device
        /// as well as a new one.
        /// </summary>
        private static void AddDevice(usbmuxd_device_record devInfo)
        {
            if (Loger.Contain(LogLevel.NetInfo))
                Loger.WriteFormat(LogLevel.NetInfo, "DLAddDevice({0}, {1})",
                    devInfo.serialNumber, devInfo.deviceId);

            AMDeviceId device = null;
            lock (devices.SyncRoot)
            {
                device = devices.FindDevice(devInfo.deviceId);
                if (device == null)
                {
                    device = devices.FindDevice(devInfo.serialNumber);
                }
                if (device == null)
                {
                    device = new AMDeviceId(devInfo.deviceId,
                        devInfo.productId, devInfo.serialNumber, devInfo.locationId);
                    devices.Add(device);
                }
            }

            if (device != null)
            {
                OnAttached(new AMDeviceListChangeEventArgs(device));
                NotificationWaitHandles(true, device);
            }
        }

        /// <summary>
        /// Unknown ids are logged and ignored. A found device is removed under the lock, then
        /// Detached is raised and the device is disposed after the lock is released.
        /// </summary>
        private static void RemoveDevice(int deviceId)
        {
            AMDeviceId device = null;
            lock (devices.SyncRoot)
            {
                device = devices.FindDevice(deviceId);
                if (device != null)
                {
                    devices.Remove(device);
                }
                else
                {
                    Loger.WriteLine(string.Format(
                        "WARNING: got device remove message for handle {0}, " +
                        "but couldn't find the corresponding handle in the device list. This event will be ignored.",
                        deviceId), LogLevel.NetError);
                }
            }

            if (device != null)
            {
                if (Loger.Contain(LogLevel.NetInfo))
                    Loger.WriteFormat(LogLevel.NetInfo, "DLRemoveDevice({0}, {1})",
                        device.UDID, device.Id);

                OnDetached(new AMDeviceListChangeEventArgs(device));
                device.Dispose();
            }
        }

        /// <summary>
        /// Reports whether the service answers a listen request, through parentTask as a child task
        /// or directly. On the direct path an exception counts as false. serviceType changes only
        /// on success and when the stored type is not Unknow.
        /// </summary>
        public static bool CheckServiceRunning(IAsyncTaskExecution parentTask,ref AppleMobileServiceType serviceType)
        {
            bool trueBool = false;
            if (parentTask != null)
                trueBool = parentTask.ExecuteTask(GetCheckServiceTask(), 0d);
            else
            {
                try
                {
                    trueBool = DoCheckService(null,null);

                }
                catch(Exception)
                {
                }
            }
            if (trueBool && runningServiceType != AppleMobileServiceType.Unknow)
                serviceType = runningServiceType;
            return trueBool;
        }
        private static AsyncTask GetCheckServiceTask()
        {
            return AsyncTask.NewTask(string.Empty,DoCheckService,null,null,null);
        }
        /// <summary>
        /// Sends a listen request on a short-lived connection only to learn whether the service
        /// answers and which ServiceType it reports. On BADVERSION it switches ProtocolVersion, 1
        /// to 0 and any other value to 1, then closes and retries.
        /// </summary>
        private static bool DoCheckService(AsyncTask task,object userState)
        {
            bool trueBool = false;
            using (USBMuxdClient s = new USBMuxdClient(5000))
            {
                while (true)
                {
                    bool ok = s.Connect() && s.send_listen_packet();
                    if (!ok)
                        break;

                    usbmuxd_result res;
                    NSPropertyList resData = null;
                    if (s.usbmuxd_get_result(out res, out resData) && (res == usbmuxd_result.OK))
                    {
                        if (resData != null)
                        {
                            if (string.Equals(resData.ContentDict.TryGetValue("ServiceType", string.Empty), "MobileGo", StringComparison.OrdinalIgnoreCase))
                                runningServiceType = AppleMobileServiceType.MobileGo;
                            else
                                runningServiceType = AppleMobileServiceType.Apple;
                        }
                        trueBool = true;
                        break;
                    }

                    // Auto detect list devices protocol.
                    if (res == usbmuxd_result.BADVERSION)
                    {
                        if (USBMuxdClient.ProtocolVersion == 1)
                            USBMuxdClient.ProtocolVersion = 0;
                        else
                            USBMuxdClient.ProtocolVersion = 1;
                        s.Close();
                        continue;
                    }
                    break;
                }
            }
            return trueBool;
        }
        /// <summary>
        /// Starts a task running DoPullDevices and returns it; completed and userState are passed
        /// to the task.
        /// </summary>
        public static IAsyncTask PullDevices(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetPullDevicesTask(completed, userState);
            task.Start();
            return task;
        }
        private static AsyncTask GetPullDevicesTask(SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask(string.Empty, DoPullDevices, null, completed, userState);
        }

        public static event AMDeviceListChangeEventHandler Attached;
        private static void OnAttached(AMDeviceListChangeEventArgs e)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate.
            var handler = Attached;
            if (handler != null)
                handler(e);
        }

        public static event AMDeviceListChangeEventHandler Detached;
        private static void OnDetached(AMDeviceListChangeEventArgs e)
        {
            var handler = Detached;
            if (handler != null)
                handler(e);
        }

        /// <summary>
        /// Copies the pending waits under syncObject and completes them outside it, so completion
        /// callbacks run without that lock. A wait matches when its PSN equals the device's PSN or
        /// UDID, ignoring case, and each matched wait is removed.
        /// </summary>
        private static void NotificationWaitHandles(bool isConnected, AMDeviceId device)
        {
            DeviceWaitEvent[] waits;
            lock (syncObject)
            {
                waits = waitEvents.ToArray();
            }
            foreach (DeviceWaitEvent wait in waits)
            {
                if (string.Equals(wait.PSN, device.PSN, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(wait.PSN, device.UDID, StringComparison.OrdinalIgnoreCase))
                {
                    wait.FireCompleted(isConnected, device);
                    RemoveWaitHandler(wait);
                }
            }
        }

        /// <summary>
        /// Returns a task that completes when a device with this serial or UDID is present. The
        /// value is compared against both PSN and UDID.
        /// </summary>
        public static IAsyncTask AddWait(string udid, SyncCompletedHandler completed, object userState)
        {
            DeviceWaitEvent wait = new DeviceWaitEvent(udid, completed, userState);

            AddWaitHandler(wait);

            return wait;
        }
        /// <summary>
        /// A device that is already listed completes the wait at once, and the wait is never
        /// stored. Otherwise it stays queued until AddDevice reports a match. Both steps happen
        /// under syncObject.
        /// </summary>
        private static void AddWaitHandler(DeviceWaitEvent waitEvent)
        {
            lock (syncObject)
            {
                AMDeviceId device = devices.FindDevice(waitEvent.PSN);
                if (device != null)
                {
                    waitEvent.FireCompleted(true, device);
                    return;
                }

                waitEvents.Add(waitEvent);
            }
        }
        private static void RemoveWaitHandler(DeviceWaitEvent waitEvent)
        {
            lock (syncObject)
            {
                waitEvents.Remove(waitEvent);
            }
        }

        /// <summary>
        /// Returns the live shared list, not a copy, so callers that walk it need to lock its
        /// SyncRoot.
        /// </summary>
        public static AMDeviceIdList Devices
        {
            get
            {
                return devices;
            }
        }

        public static AppleMobileServiceType RunningServiceType
        {
            get
            {
                return runningServiceType;
            }
        }

        #region DeviceWaitEvent
        /// <summary>
        /// A wait for one device; its Result and DeviceId are the matched device, and are null
        /// until completion.
        /// </summary>
        class DeviceWaitEvent : BaseAsyncTask
        {
            public DeviceWaitEvent(string psn, SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.psn = psn;
            }
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                // Do not remove wait handler here.
            }

            internal void FireCompleted(bool isConnected, AMDeviceId device)
            {
                deviceId = device;
                // The &= keeps a success flag that is already false, so isConnected can only lower
                // it, never raise it.
                IsSuccess &= isConnected;
                Complete();
            }

            public AMDeviceId DeviceId
            {
                get
                {
                    return deviceId;
                }
            }

            public string PSN
            {
                get
                {
                    return psn;
                }
            }

            public override object Result
            {
                get
                {
                    return deviceId;
                }
            }

            private string psn;
            private AMDeviceId deviceId;
        }
        #endregion
    }

    public class AMDeviceListChangeEventArgs : EventArgs
    {
        public AMDeviceListChangeEventArgs(AMDeviceId id)
        {
            this.id = id;
        }
        public AMDeviceId Id
        {
            get
            {
                return id;
            }
        }

        private AMDeviceId id;
    }

    /// <summary>
    /// Device list whose lookups lock the list's own SyncRoot. That lock is reentrant, so code
    /// already holding it, such as AddDevice, can call these lookups.
    /// </summary>
    public class AMDeviceIdList : List<AMDeviceId>
    {
        public AMDeviceId FindDevice(int id)
        {
            lock (SyncRoot)
            {
                foreach (AMDeviceId test in this)
                {
                    if (test.Id == id)
                    {
                        return test;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Matches the value against either PSN or UDID, ignoring case, and returns the first match
        /// in list order.
        /// </summary>
        public AMDeviceId FindDevice(string psn)
        {
            lock (SyncRoot)
            {
                foreach (AMDeviceId test in this)
                {
                    if (string.Equals(test.PSN, psn, StringComparison.OrdinalIgnoreCase) || string.Equals(test.UDID, psn, StringComparison.OrdinalIgnoreCase))
                    {
                        return test;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Exposes the ICollection sync object of the underlying List, which is the single lock
        /// used for all access to this list.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return ((ICollection)this).SyncRoot;
            }
        }
    }
}
