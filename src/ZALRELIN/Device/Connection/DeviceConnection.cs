/*
 * Provides the shared base for a device connection. It tracks connection status and runs connect,
 * wait-ready, retry-auth, disconnect, eject, shutdown and TCP-listen work as asynchronous tasks,
 * then raises connection events to listeners. BeginConnect keeps at most one connect task, created
 * through the subclass's GetBeginConnectTask under a lock, and OnConnectCompleted clears that task
 * again under the same lock; the base DoConnection runs a wait-ready subtask and then a
 * final-connection step before it sets the status. Nested BeginPreventEvents/EndPreventEvents
 * calls suppress chosen events, and when the outermost call ends they replay a held Connected,
 * DisConnected or Losted event that still matches the current state. A second counter gates
 * reboots: DoShutdown records a blocked attempt, and EndPreventReboot reports it, while most Do*
 * methods here are virtual and return false unless overridden.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.ComponentModel.Design;

namespace ZALRELIN.Device.Connection
{
    using ZALRELIN.Common;
    using ZALRELIN.Device;

    /// <summary>
    /// 设备连接。
    /// </summary>
    public abstract class DeviceConnection : Common.MarshalByRefServiceContainer, IDeviceConnection, IDeviceConnectionInner, IConnectionPlugManager
    {
        /// <summary>
        /// 连接/断开同步对象。
        /// </summary>
        private readonly object connectionSyncObject = new object();
        /// <summary>
        /// 最后一次记录的步骤名称。
        /// </summary>
        private string lastStepName;
        /// <summary>
        /// 基础设备信息。
        /// </summary>
        private DeviceBaseInfo baseInfo;
        /// <summary>
        /// 设备连接模式。
        /// </summary>
        private DeviceConnectionMode mode;
        /// <summary>
        /// 设备连接状态。
        /// </summary>
        private DeviceConnectionStatus status = DeviceConnectionStatus.Disconnected;
        /// <summary>
        /// 设备连接提示状态。
        /// </summary>
        private DeviceConnectionTipStatus tipStatus;
        /// <summary>
        /// 连接任务调度器。
        /// </summary>
        protected readonly IAsyncTaskScheduler ConnectionScheduler = new SingleAsyncTaskScheduler();

        /// <summary>
        /// 阻止事件的计数器。
        /// </summary>
        private int preventingCount;

        /// <summary>
        /// 阻止重启的计数器。
        /// </summary>
        private int preventingRebootCount;
        /// <summary>
        /// 是否阻止了重启。
        /// </summary>
        private bool hasPreventedReboot;

        /// <summary>
        /// 是否正在触发断开连接事件。
        /// </summary>
        private bool disconnecting;

        /// <summary>
        /// 是否已释放。
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// 连接任务。
        /// </summary>
        private IAsyncTask connectTask;

        /// <summary>
        /// 等待就绪任务。
        /// </summary>
        private IAsyncTask waitReadyTask;

        /// <summary>
        /// 设备是否已丢失。
        /// </summary>
        private bool isLosted;
        /// <summary>
        /// 丢失的时间。
        /// </summary>
        private DateTime lostTime;

        /// <summary>
        /// 连接步骤改变事件处理程序。
        /// </summary>
        private ConnectionStepChangedEventHandler connectStepChanged;

        /// <summary>
        /// 阻止时发生的事件标志。
        /// </summary>
        private PreventingEvents preventingEvents;

        /// <summary>
        /// 阻止时的设备状态。
        /// </summary>
        private DeviceConnectionStatus preventingStatus;

        /// <summary>
        /// 阻止时发生的断开连接事件参数。
        /// </summary>
        private EventArgs preventedDisArgs;
        /// <summary>
        /// 阻止时发生的连接事件参数。
        /// </summary>
        private EventArgs preventedConnArgs;

        /// <summary>
        /// 设备开始连接事件。
        /// </summary>
        public event DeviceConnectingEventHandler BeginConnected;
        /// <summary>
        /// 设备连接结束事件。
        /// </summary>
        public event DeviceConnectingEventHandler EndConnected;
        /// <summary>
        /// 连接步骤改变事件。
        /// </summary>
        public event ConnectionStepChangedEventHandler ConnectStepChanged
        {
            // When a handler is added while the connect task is running, OnConnectTaskStepChanged
            // is detached and then re-attached. BeginConnect already subscribed it, so the
            // remove-then-add pair leaves one subscription rather than two.
            add
            {
                this.connectStepChanged += value;
                // The field is read once into a local, so a concurrent OnConnectCompleted that
                // sets connectTask to null cannot change the value between the null check and the
                // subscription calls.
                IAsyncTask task = this.connectTask;
                if (value != null && task != null && task.State == AsyncTaskState.Running)
                {
                    task.StepChanged -= this.OnConnectTaskStepChanged;
                    task.StepChanged += this.OnConnectTaskStepChanged;
                }
            }
            remove
            {
                // Removal only detaches the handler from the backing delegate. The task keeps its
                // OnConnectTaskStepChanged subscription, and OnConnectStepChanged then finds fewer
                // handlers, or none, to call.
                this.connectStepChanged -= value;
            }
        }
        /// <summary>
        /// 设备已连接事件。
        /// </summary>
        public event EventHandler Connected;
        /// <summary>
        /// 设备已断开连接事件。
        /// </summary>
        public event EventHandler DisConnected;
        /// <summary>
        /// 连接任务完成事件。
        /// </summary>
        public event SyncCompletedHandler ConnectCompleted;
        /// <summary>
        /// 关闭中事件。
        /// </summary>
        public event DeviceShutdowningEventHandler Shutdowning;
        /// <summary>
        /// 最终连接事件。
        /// </summary>
        public event DeviceConnectionEventHandler FinalConnection;
        /// <summary>
        /// 阻止事件状态改变事件。
        /// </summary>
        public event EventHandler PreventingEventsChanged;
        /// <summary>
        /// 阻止重启状态改变事件。
        /// </summary>
        public event EventHandler PreventingRebootChanged;

        /// <summary>
        /// 设备已接入线缆事件。
        /// </summary>
        public event EventHandler Plugged;
        /// <summary>
        /// 设备已丢失连接事件。
        /// </summary>
        public event EventHandler Losted;

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="baseInfo">基础设备信息。</param>
        /// <param name="connectionMode">设备连接模式。</param>
        public DeviceConnection(DeviceBaseInfo baseInfo, DeviceConnectionMode connectionMode)
        {
            // This object takes ownership of baseInfo, because Dispose disposes it. The mode is
            // fixed for the object's lifetime and selects both the DefaultTransferRate value and
            // whether trace logging is skipped.
            this.baseInfo = baseInfo;
            this.mode = connectionMode;
        }

        /// <summary>
        /// 析构函数。
        /// </summary>
        ~DeviceConnection()
        {
            // The override below does not branch on the disposing flag. So the finalizer path also
            // cancels pending tasks, disposes the device info and raises Disposed, if these have
            // not already happened.
            Dispose(false);
        }

        /// <summary>
        /// 释放资源。
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // CancelConnect runs on every call, even a repeated one, because it comes before the
            // isDisposed check. Pending wait-ready and connect tasks are cancelled before the
            // container and the device info are released.
            this.CancelConnect();

            base.Dispose(disposing);

            // This flag limits device-info disposal and the Disposed event to one occurrence, no
            // matter how often Dispose or the finalizer run.
            if (!this.isDisposed)
            {
                this.isDisposed = true;

                if (this.baseInfo != null)
                {
                    this.baseInfo.Dispose();
                }

                this.OnDisposed(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 添加服务。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="service"></param>
        public void AddService<T>(T service)
        {
            // The service is registered under the static type T, not under the runtime type of the
            // object. A value added as an interface type is therefore found by GetService<T> with
            // that same interface type.
            this.AddService(typeof(T), service);
        }

        /// <summary>
        /// 获取服务。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetService<T>()
        {
            // The cast throws InvalidCastException if the stored object is not a T. When nothing
            // is registered, a reference-type T yields null, while a value-type T throws because
            // null cannot be unboxed.
            return (T)this.GetService(typeof(T));
        }

        /// <summary>
        /// 获取设备连接基础信息。
        /// </summary>
        IDeviceBaseInfo IDeviceConnection.DeviceInfo
        {
            get
            {
                return this.baseInfo;
            }
        }

        /// <summary>
        /// 获取设备连接基础信息。
        /// </summary>
        public DeviceBaseInfo DeviceInfo
        {
            get
            {
                return this.baseInfo;
            }
        }

        /// <summary>
        /// 获取是否为就绪状态。
        /// </summary>
        public bool IsReady
        {
            get
            {
                // Status is read once so that both comparisons see the same value. Ready means
                // Authorized or Connected, whereas IsOnline accepts only Connected.
                DeviceConnectionStatus status = this.Status;
                return status == DeviceConnectionStatus.Authorized || status == DeviceConnectionStatus.Connected;
            }
        }
        /// <summary>
        /// 获取是否为连接状态。
        /// </summary>
        public bool IsOnline
        {
            get
            {
                return this.Status == DeviceConnectionStatus.Connected;
            }
        }

        /// <summary>
        /// 获取是否为阻止事件状态。
        /// </summary>
        public bool IsPreventingEvents
        {
            get
            {
                // These are counters rather than flags, so nested Begin/End pairs work. With two
                // open BeginPreventEvents calls the count is 2, and the property stays true until
                // both matching End calls have run.
                return this.preventingCount > 0;
            }
        }
        /// <summary>
        /// 获取是否为阻止重启状态。
        /// </summary>
        public bool IsPreventingReboot
        {
            get
            {
                return this.preventingRebootCount > 0;
            }
        }
        /// <summary>
        /// 获取是否在连接。
        /// </summary>
        public bool IsConnecting
        {
            get
            {
                IAsyncTask task = this.connectTask;
                // This is true from the moment BeginConnect stores a task until it completes.
                // OnConnectCompleted later clears the field, so no stored task also reads as
                // false.
                return task != null && !task.IsCompleted;
            }
        }
        /// <summary>
        /// 获取或设置设备连接状态。
        /// </summary>
        public DeviceConnectionStatus Status
        {
            get
            {
                return this.status;
            }
            set
            {
                // The setter is a plain assignment and raises no event. Listeners learn of status
                // changes only through the Connected, DisConnected, Plugged and Losted events
                // raised elsewhere.
                this.status = value;
            }
        }
        /// <summary>
        /// 获取或设置设备连接提示状态。
        /// </summary>
        public DeviceConnectionTipStatus TipStatus
        {
            get
            {
                return this.tipStatus;
            }
            set
            {
                // The value is assigned only when it differs, and no notification is raised either
                // way.
                if (value != this.tipStatus)
                {
                    this.tipStatus = value;
                }
            }
        }

        /// <summary>
        /// 获取默认传输速率。
        /// </summary>
        protected double DefaultTransferRate
        {
            get
            {
                // 1048576 is 1024 × 1024, so each case scales a byte count. For example, MTP gives
                // 20 × 1048576 = 20971520, and ADB or WifiADB give 5 × 1048576 = 5242880.
                const double BytesPerMB = 1048576;
                switch (this.mode)
                {
                    case DeviceConnectionMode.MTP:
                        return (20.0 * BytesPerMB);

                    case DeviceConnectionMode.ADB:
                    case DeviceConnectionMode.WifiADB:
                        return (5.0 * BytesPerMB);

                    case DeviceConnectionMode.UMS:
                        return (1.0 * BytesPerMB);

                    case DeviceConnectionMode.Mydrivers:
                    case DeviceConnectionMode.CDKey:
                        return (10.0 * BytesPerMB);

                    case DeviceConnectionMode.IP_TF:
                        return (1.0 * BytesPerMB);

                    case DeviceConnectionMode.NCM:
                    case DeviceConnectionMode.RNDIS:
                        // NCM and RNDIS return 1024 × 500 = 512000. That is below the 1048576
                        // returned for UMS, IP_TF and unknown modes.
                        return 1024 * 500;

                    case DeviceConnectionMode.Unknown:
                    default:
                        // Unknown, and any enum value not listed above, falls back to 1048576.
                        return (1.0 * BytesPerMB);
                }
            }
        }

        /// <summary>
        /// 获取设备连接模式。
        /// </summary>
        public DeviceConnectionMode Mode
        {
            get
            {
                return this.mode;
            }
        }

        /// <summary>
        /// 获取读取传输速率。
        /// </summary>
        public virtual double ReadTransferRate
        {
            get
            {
                // Read and write rates both default to the same mode-based value. A subclass
                // overrides either property to report a different figure for one direction.
                return this.DefaultTransferRate;
            }
        }

        /// <summary>
        /// 获取写入传输速率。
        /// </summary>
        public virtual double WriteTransferRate
        {
            get
            {
                return this.DefaultTransferRate;
            }
        }

        /// <summary>
        /// 获取开始连接任务，由实现类提供。
        /// </summary>
        /// <param name="toStatus">要连接的状态。</param>
        /// <param name="wndOwner">所有者窗口句柄。</param>
        /// <param name="options">连接选项。</param>
        /// <param name="completed">任务完成委托。</param>
        /// <param name="userState">用户状态。</param>
        /// <returns></returns>
        public abstract AsyncTask GetBeginConnectTask(DeviceConnectionToStatus toStatus, nint wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// 获取等待就绪任务。
        /// </summary>
        /// <param name="expectState">期望状态。</param>
        /// <param name="wndOwner">所有者窗口。</param>
        /// <param name="options">选项。</param>
        /// <param name="completed">任务完成事件处理程序。</param>
        /// <param name="userState">用户状态。</param>
        /// <returns></returns>
        public virtual AsyncTask GetWaitReadyTask(WaitReadyState expectState, nint wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            // The new task is stored in waitReadyTask so that CancelConnect can reach it. Each
            // call replaces the stored reference, so only the most recently created wait-ready
            // task can be cancelled there, and WaitReadyWorker clears the field once its work
            // returns.
            AsyncTask task = AsyncTask.NewTask(string.Empty, this.WaitReadyWorker, expectState, wndOwner, options, completed, userState);
            this.waitReadyTask = task;
            return task;
        }
        /// <summary>
        /// 获取重试身份验证任务。
        /// </summary>
        /// <param name="completed">任务完成事件处理程序。</param>
        /// <param name="userState">用户状态。</param>
        /// <returns></returns>
        public virtual AsyncTask GetRetryAuthTask(SyncCompletedHandler completed, object userState)
        {
            // The base DoRetryAuth returns false, so this task reports failure unless a subclass
            // overrides it.
            return new AsyncTask(this.DoRetryAuth, null, completed, userState);
        }
        /// <summary>
        /// 获取开始连接任务。
        /// </summary>
        /// <param name="toStatus">要连接的状态。</param>
        /// <param name="wndOwner">所有者窗口句柄。</param>
        /// <param name="options">连接选项。</param>
        /// <param name="completed">任务完成委托，可以为空。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public virtual AsyncTask GetConnectTask(DeviceConnectionToStatus toStatus, nint wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            // The task runs DoConnection with toStatus, wndOwner and options. The completed
            // delegate and userState are handed to the task itself.
            return AsyncTask.NewTask(string.Empty, this.DoConnection, toStatus, wndOwner, options, completed, userState);
        }
        /// <summary>
        /// 获取开始断开连接任务。
        /// </summary>
        /// <param name="completed">任务完成委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public virtual AsyncTask GetDisConnectTask(SyncCompletedHandler completed, object userState)
        {
            // The null state argument means DoDisConnect always receives null as its userState
            // from this task.
            return new AsyncTask(this.DoDisConnect, null, completed, userState);
        }
        /// <summary>
        /// 获取弹出设备任务。
        /// </summary>
        /// <param name="options">弹出选项。</param>
        /// <param name="completed">任务完成委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public virtual AsyncTask GetEjectTask(EjectDeviceOptions options, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask(string.Empty, this.DoEject, options, completed, userState);
        }
        /// <summary>
        /// 获取关机任务。
        /// </summary>
        /// <param name="kind">关机类型。</param>
        /// <param name="completed">任务完成委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public virtual AsyncTask GetShutdownTask(DeviceShutdownKind kind, SyncCompletedHandler completed, object userState)
        {
            // kind travels as the task's state object. The private DoShutdown(object) overload
            // matches that state signature, unboxes the value and forwards to the virtual
            // overload, so subclass overrides still run.
            return new AsyncTask(this.DoShutdown, kind, completed, userState);
        }

        /// <summary>
        /// 执行等待就绪的任务方法。
        /// </summary>
        /// <param name="task">任务对象。</param>
        /// <param name="expectState">期望状态。</param>
        /// <param name="wndOwner">所有者窗口。</param>
        /// <param name="options">选项。</param>
        /// <returns></returns>
        protected virtual bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, nint wndOwner, ConnectionOptions options)
        {
            // The base wait fails. DoConnection then skips the final-connection step and returns
            // false.
            return false;
        }
        /// <summary>
        /// 执行重试身份验证的任务方法。
        /// </summary>
        /// <param name="task">任务对象。</param>
        /// <param name="userState">用户状态。</param>
        /// <returns></returns>
        protected virtual bool DoRetryAuth(IAsyncTaskExecution task, object userState)
        {
            return false;
        }
        /// <summary>
        /// 执行连接的任务方法并执行等待。
        /// </summary>
        /// <param name="task">任务对象。</param>
        /// <param name="toStatus">要连接的状态。</param>
        /// <param name="wndOwner">所有者窗口句柄。</param>
        /// <param name="options">连接选项。</param>
        /// <returns></returns>
        protected virtual bool DoConnection(IAsyncTaskExecution task, DeviceConnectionToStatus toStatus, nint wndOwner, ConnectionOptions options)
        {
            // Authorized is the starting value. A toStatus outside the three cases below therefore
            // still waits for the Authorized state.
            WaitReadyState expectState = WaitReadyState.Authorized;
            switch (toStatus)
            {
                case DeviceConnectionToStatus.Ready:
                    expectState = WaitReadyState.Ready;
                    break;
                case DeviceConnectionToStatus.Authorized:
                    expectState = WaitReadyState.Authorized;
                    break;
                case DeviceConnectionToStatus.Connected:
                    expectState = WaitReadyState.Connected;
                    break;
            }
            // Passing null for completion and state keeps this subtask's completion to itself. The
            // call also replaces waitReadyTask, so CancelConnect can stop this particular wait.
            IAsyncTask waitReadyTask = this.GetWaitReadyTask(expectState, wndOwner, options, null, null);
            // The wait runs as a child of the outer task. If it fails, nothing below runs, the
            // method returns false, and Status is not changed here.
            if (task.ExecuteTask(waitReadyTask, string.Empty, 0, 0.2))
            {
                switch (toStatus)
                {
                    // For Ready, the method stops after the wait succeeds. No final-connection
                    // event is raised and the status is not changed.
                    case DeviceConnectionToStatus.Ready:
                        //设备已连接为就绪状态。
                        return true;

                    case DeviceConnectionToStatus.Authorized:
                        //设备已连接为已验证状态。
                        IAsyncTask onFinalConnTask = AsyncTask.NewTask(string.Empty, new AsyncTaskFunc<DeviceConnectionToStatus>(this.OnFinalConnection), toStatus, null, null);
                        // The result of the final-connection step is ignored. Whatever status the
                        // FinalConnection handlers chose, the next line overwrites it with
                        // Authorized.
                        task.ExecuteTask(onFinalConnTask);
                        this.Status = DeviceConnectionStatus.Authorized;
                        return true;

                    case DeviceConnectionToStatus.Connected:
                        //设备已连接到连接状态。
                        onFinalConnTask = AsyncTask.NewTask(string.Empty, new AsyncTaskFunc<DeviceConnectionToStatus>(this.OnFinalConnection), toStatus, null, null);
                        // The Connected status is set only when ExecuteTask reports success.
                        // OnFinalConnection itself returns true only if the handlers left e.Status
                        // at Connected; otherwise the method falls through to false, and Status
                        // keeps the value the handlers assigned.
                        if (task.ExecuteTask(onFinalConnTask, string.Empty, 0, 0.8))
                        {
                            this.Status = DeviceConnectionStatus.Connected;
                            return true;
                        }
                        break;
                }
            }
            return false;
        }
        /// <summary>
        /// 执行断开连接的任务方法。
        /// </summary>
        /// <param name="task">任务对象。</param>
        /// <param name="userState">用户状态。</param>
        /// <returns></returns>
        protected virtual bool DoDisConnect(IAsyncTaskExecution task, object userState)
        {
            // The previous status is captured first so that the event fires only when leaving
            // Connected. From Authorized, Connecting or Lost, the status still drops to
            // Disconnected without an event, and the method always returns true.
            DeviceConnectionStatus lastStatus = this.Status;
            this.Status = DeviceConnectionStatus.Disconnected;
            if (lastStatus == DeviceConnectionStatus.Connected)
            {
                //触发断开连接事件。
                this.OnDisConnected(EventArgs.Empty);
            }
            return true;
        }

        /// <summary>
        /// 执行弹出设备的任务方法。
        /// </summary>
        /// <param name="task">任务对象。</param>
        /// <param name="options">弹出选项。</param>
        /// <returns></returns>
        protected virtual bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            //先断开连接。
            this.DoDisConnect(task, null);

            //触发丢失连接事件。
            this.OnLosted();

            // In the base class, eject first sets Disconnected, raising DisConnected if the device
            // was Connected. OnLosted then cancels pending tasks and sets Lost, so the final
            // status is Lost.
            return true;
        }
        /// <summary>
        /// 检查并记录是否阻止了重启。
        /// </summary>
        /// <param name="kind"></param>
        /// <returns>是否未阻止重启。</returns>
        protected bool CheckAndRecordRebootNotPreventing(DeviceShutdownKind kind)
        {
            // Returns true when no reboot prevention is open. Otherwise it records the blocked
            // attempt in hasPreventedReboot, which stays set until the outermost EndPreventReboot
            // reports it and clears it.
            bool ret = !this.IsPreventingReboot;
            if (!ret)
            {
                this.hasPreventedReboot = true;
            }
            return ret;
        }
        /// <summary>
        /// 执行关机的任务方法。
        /// </summary>
        /// <param name="task">任务对象。</param>
        /// <param name="kind">关机类型。</param>
        /// <returns></returns>
        protected virtual bool DoShutdown(IAsyncTaskExecution task, DeviceShutdownKind kind)
        {
            // The base class only records a prevented reboot. It performs no shutdown, always
            // returns false and discards the check's result.
            this.CheckAndRecordRebootNotPreventing(kind);
            return false;
        }
        /// <summary>
        /// 执行关机的任务方法。
        /// </summary>
        /// <param name="task">任务对象。</param>
        /// <param name="userState">关机类型。</param>
        /// <returns></returns>
        private bool DoShutdown(IAsyncTaskExecution task, object userState)
        {
            // The cast unboxes the state object. A userState that is not a DeviceShutdownKind
            // throws InvalidCastException, and null throws NullReferenceException.
            return this.DoShutdown(task, (DeviceShutdownKind)userState);
        }
        /// <summary>
        /// 异步执行连接到指定状态。
        /// </summary>
        /// <param name="toStatus">要连接的状态。</param>
        /// <param name="wndOwner">所有者窗口句柄。</param>
        /// <param name="options">连接选项。</param>
        /// <param name="completed">任务完成委托，可以为空。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为任务的方法执行时的参数。</param>
        /// <returns></returns>
        public IAsyncTask BeginConnect(DeviceConnectionToStatus toStatus, nint wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task;

            // This lock is shared with OnConnectCompleted. Checking, creating and storing
            // connectTask happen as one step against the code that clears it, so concurrent
            // callers end up sharing one task.
            lock (this.connectionSyncObject)
            {
                task = this.connectTask as AsyncTask;
                if (task != null)
                {
                    // When joining a task already in progress, this call's toStatus, wndOwner and
                    // options are ignored. The delegate is removed before it is added, so a caller
                    // passing the same completed delegate twice is not notified twice.
                    task.RemoveCompleteEvent(completed);
                    task.AddCompleteEvent(completed, userState);
                    return task;
                }

                // Delegate.Combine puts OnConnectCompleted first in the invocation list.
                // connectTask is therefore cleared and the status settled before the caller's
                // delegate runs, and a null completed leaves only OnConnectCompleted.
                task = this.GetBeginConnectTask(toStatus, wndOwner, options, (SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(this.OnConnectCompleted), completed), userState);
                task.StepChanged += this.OnConnectTaskStepChanged;
                this.connectTask = task;
                this.ConnectionScheduler.Add(task);
                // The field is written directly while the lock is held. OnConnectCompleted later
                // turns Connecting back into Disconnected if the task did not move the status on.
                this.status = DeviceConnectionStatus.Connecting;
            }

            // Start is called after the lock is released, so the lock covers only the bookkeeping
            // and not the start of the task's work.
            task.Start();
            // The tip status is reset only for a newly created task. The early return above leaves
            // it untouched when a caller joins an existing connection.
            this.TipStatus = DeviceConnectionTipStatus.None;
            return task;
        }
        /// <summary>
        /// 异步等待设备就绪。
        /// </summary>
        /// <param name="expectState">期望状态。</param>
        /// <param name="wndOwner">所有者窗口。</param>
        /// <param name="options">等待就绪选项。</param>
        /// <param name="completed">任务完成委托，为空则使用异步事件或同步方法来获取委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public IAsyncTask WaitReady(WaitReadyState expectState, nint wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            // Unlike BeginConnect, this method has no single-task guard: every call creates and
            // starts a new wait. OnWaitReadyCompleted only raises an Exit step and leaves
            // connectTask and Status alone, and this task's step changes also pass through
            // OnConnectTaskStepChanged.
            AsyncTask task = this.GetWaitReadyTask(expectState, wndOwner, options, (SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(this.OnWaitReadyCompleted), completed), userState);
            task.StepChanged += this.OnConnectTaskStepChanged;
            task.Start();
            return task;
        }
        /// <summary>
        /// 异步重试身份验证。
        /// </summary>
        /// <param name="completed">任务完成委托，为空则使用异步事件或同步方法来获取委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public IAsyncTask RetryAuth(SyncCompletedHandler completed, object userState)
        {
            // Retry-auth adds no status or event bookkeeping. Its completion goes straight to the
            // caller's delegate.
            AsyncTask task = this.GetRetryAuthTask(completed, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// 异步断开连接。
        /// </summary>
        /// <param name="completed">任务完成委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public IAsyncTask DisConnect(SyncCompletedHandler completed, object userState)
        {
            // Disconnect, eject, shutdown and the TCP-listen calls take neither the connection
            // lock nor the connection scheduler. Each call starts its own task immediately.
            AsyncTask task = this.GetDisConnectTask(completed, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// 异步弹出设备。
        /// </summary>
        /// <param name="options">弹出选项。</param>
        /// <param name="completed">任务完成委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public IAsyncTask Eject(EjectDeviceOptions options, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetEjectTask(options, completed, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// 异步关机。
        /// </summary>
        /// <param name="kind">关机类型。</param>
        /// <param name="completed">任务完成委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public IAsyncTask Shutdown(DeviceShutdownKind kind, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetShutdownTask(kind, completed, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// 执行等待就绪的异步任务方法。
        /// </summary>
        /// <param name="task">任务对象。</param>
        /// <param name="expectState">期望状态。</param>
        /// <param name="wndOwner">所有者窗口。</param>
        /// <param name="options">选项。</param>
        /// <returns></returns>
        private bool WaitReadyWorker(IAsyncTaskExecution task, WaitReadyState expectState, nint wndOwner, ConnectionOptions options)
        {
            // In the CombinationMode or Paging states no WaitReady analyzing step is reported.
            // DoWaitReady still runs in every state.
            if ((this.Status != DeviceConnectionStatus.CombinationMode) && (this.Status != DeviceConnectionStatus.Paging))
            {
                task.OnStepChanging("WaitReady", TaskStep.Analyzing);
            }
            bool ret = this.DoWaitReady(task, expectState, wndOwner, options);
            // The field is cleared after DoWaitReady returns, whether the wait succeeded or
            // failed. From then on, CancelConnect no longer reaches this task.
            this.waitReadyTask = null;
            return ret;
        }

        /// <summary>
        /// 获取开启Tcp监听任务。
        /// </summary>
        /// <param name="host">监听地址。</param>
        /// <param name="completed">任务完成委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public virtual AsyncTask GetStartTcpListenTask(IPEndPoint host, SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask(string.Empty, this.DoStartTcpListen, host, completed, userState);
        }
        /// <summary>
        /// 获取关闭Tcp监听任务。
        /// </summary>
        /// <param name="completed">任务完成委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public virtual AsyncTask GetStopTcpListenTask(SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask(string.Empty, this.DoStopTcpListen, completed, userState);
        }
        /// <summary>
        /// 执行开启Tcp监听服务的方法。
        /// </summary>
        /// <param name="task">任务对象。</param>
        /// <param name="host">监听地址。</param>
        /// <returns></returns>
        protected virtual bool DoStartTcpListen(IAsyncTaskExecution task, IPEndPoint host)
        {
            // The base class starts no listener and reports failure. The TcpListenChanged event is
            // raised only through OnTcpListenChanged.
            return false;
        }

        /// <summary>
        /// 执行关闭Tcp监听服务的方法。
        /// </summary>
        /// <param name="task">任务对象。</param>
        /// <returns></returns>
        protected virtual bool DoStopTcpListen(IAsyncTaskExecution task)
        {
            return false;
        }
        /// <summary>
        /// 异步开启Tcp监听服务。
        /// </summary>
        /// <param name="host">本地地址。</param>
        /// <param name="completed">任务完成委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public IAsyncTask StartTcpListen(IPEndPoint host, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetStartTcpListenTask(host, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// 异步关闭Tcp监听服务。
        /// </summary>
        /// <param name="completed">任务完成委托。</param>
        /// <param name="userState">任务完成时调用的委托方法的参数，也作为获取任务时调用任务方法的参数。</param>
        /// <returns></returns>
        public IAsyncTask StopTcpListen(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetStopTcpListenTask(completed, userState);
            task.Start();
            return task;
        }
        /// <summary>
        /// 取消连接。
        /// </summary>
        public void CancelConnect()
        {
            // Each field is read once into the local before it is tested, so a concurrent clear
            // cannot turn the call into one on null. Cancelling does not clear connectTask; that
            // happens in OnConnectCompleted.
            IAsyncTask task = this.waitReadyTask;
            if (task != null)
            {
                task.Cancel();
            }

            task = this.connectTask;
            if (task != null)
            {
                task.Cancel();
            }
        }

        /// <summary>
        /// 获取连接是否已被取消。
        /// </summary>
        public bool IsCancellingConnect
        {
            get
            {
                IAsyncTask task = this.connectTask;
                // This is true only while a cancelled connect task is still stored. Once
                // OnConnectCompleted clears the field, it reads false again.
                return task != null && task.IsCancelled;
            }
        }

        /// <summary>
        /// 检查是否超时。
        /// </summary>
        /// <param name="elapsed"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public bool CheckIsTimeout(TimeSpan elapsed, ConnectionOptions options)
        {
            // Both flags together give a 10-minute limit, Expression alone gives 3 minutes, and
            // without Expression the check never times out. For example, 5 elapsed minutes returns
            // false with both flags, true with Expression only, and false with
            // SheildingWordAppears only.
            if ((options & (ConnectionOptions.SheildingWordAppears | ConnectionOptions.Expression)) == (ConnectionOptions.SheildingWordAppears | ConnectionOptions.Expression))
            {
                return elapsed.TotalMinutes > 10;
            }
            else if ((options & ConnectionOptions.Expression) == ConnectionOptions.Expression)
            {
                return elapsed.TotalMinutes > 3;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 开始阻止事件。
        /// </summary>
        public void BeginPreventEvents(PreventingEvents preventingEvents = PreventingEvents.BeginConnected | PreventingEvents.EndConnected | PreventingEvents.Connected | PreventingEvents.DisConnected | PreventingEvents.Plugged | PreventingEvents.Losted)
        {
            // The outermost call clears the accumulated flags, snapshots Status as the baseline
            // that EndPreventEvents compares against, and raises PreventingEventsChanged. Nested
            // calls only add flags, and the default set covers six events but neither StepChanged
            // nor CriticalStepChanged.
            this.preventingCount++;
            if (this.preventingCount == 1)
            {
                this.preventingEvents = PreventingEvents.None;
                this.preventingStatus = this.Status;
                this.OnPreventingEventsChanged(EventArgs.Empty);
            }
            this.preventingEvents |= preventingEvents;
        }
        /// <summary>
        /// 结束阻止事件。
        /// </summary>
        /// <returns>是否整个过程曾经阻止了事件。</returns>
        public bool EndPreventEvents(bool reRaiseEvents = true)
        {
            bool isPreventedEvents = false;
            // Each End call must pair with an earlier Begin call. Only the call that brings the
            // count back to zero raises PreventingEventsChanged and replays held events.
            this.preventingCount--;
            if (this.preventingCount == 0)
            {
                this.OnPreventingEventsChanged(EventArgs.Empty);
                if (reRaiseEvents)
                {
                    // A held Connected event is replayed only if the device is online now, was not
                    // Connected when prevention began, Connected was among the prevented flags,
                    // and OnConnected actually stored arguments. For example, a device that goes
                    // from Disconnected to Connected during the window gets exactly one Connected
                    // event here, and the method returns true.
                    if (this.IsOnline)
                    {
                        if (this.preventingStatus != DeviceConnectionStatus.Connected && (this.preventingEvents & PreventingEvents.Connected) == PreventingEvents.Connected)
                        {
                            EventArgs preventedConnArgs = this.preventedConnArgs;
                            if (preventedConnArgs != null)
                            {
                                isPreventedEvents = true;
                                this.preventedConnArgs = null;
                                this.OnConnected(preventedConnArgs);
                            }
                        }
                    }
                    else
                    {
                        // This branch mirrors the one above. DisConnected is replayed only if the
                        // device was Connected at the start, is not online now, and an
                        // OnDisConnected call was held.
                        if (this.preventingStatus == DeviceConnectionStatus.Connected && (this.preventingEvents & PreventingEvents.DisConnected) == PreventingEvents.DisConnected)
                        {
                            EventArgs preventedDisArgs = this.preventedDisArgs;
                            if (preventedDisArgs != null)
                            {
                                isPreventedEvents = true;
                                this.preventedDisArgs = null;
                                this.OnDisConnected(preventedDisArgs);
                            }
                        }
                    }
                    // Losted is raised whenever the device is currently marked lost, whether or
                    // not a Losted event was suppressed. The count is now zero, so the preventing
                    // check inside OnLosted passes.
                    if (this.isLosted)
                    {
                        this.OnLosted(EventArgs.Empty);
                    }
                }
                // Held connect arguments are always discarded at the outermost end, even when
                // reRaiseEvents is false or the state did not qualify. A later prevention window
                // therefore cannot replay them.
                this.preventedConnArgs = null;
                this.preventingEvents = PreventingEvents.None;
            }
            // The result is true only if Connected or DisConnected was replayed. A replayed Losted
            // does not count.
            return isPreventedEvents;
        }

        /// <summary>
        /// 检查是否阻止了指定的事件。
        /// </summary>
        /// <param name="preventingEvents">阻止的事件标志。</param>
        /// <returns></returns>
        public bool CheckIsPreventingEvents(PreventingEvents preventingEvents)
        {
            // Every requested flag must be set. Asking about two flags at once returns true only
            // if both are prevented, and outside a prevention window the result is false whatever
            // flags remain.
            return this.IsPreventingEvents && (this.preventingEvents & preventingEvents) == preventingEvents;
        }
        /// <summary>
        /// 开始阻止重启。
        /// </summary>
        public void BeginPreventReboot()
        {
            // This counter mirrors the event counter. PreventingRebootChanged fires only on the
            // transitions from 0 to 1 and from 1 back to 0.
            this.preventingRebootCount++;
            if (this.preventingRebootCount == 1)
            {
                this.OnPreventingRebootChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// 结束阻止重启。
        /// </summary>
        /// <returns>是否整个过程曾经阻止了重启。</returns>
        public bool EndPreventReboot()
        {
            bool isPreventedReboot = false;
            this.preventingRebootCount--;
            if (this.preventingRebootCount == 0)
            {
                this.OnPreventingRebootChanged(EventArgs.Empty);
                // Reports whether any shutdown checked during the window was blocked, then clears
                // the record so the next window starts fresh.
                if (this.hasPreventedReboot)
                {
                    isPreventedReboot = true;
                    this.hasPreventedReboot = false;
                }
            }
            return isPreventedReboot;
        }
        /// <summary>
        /// 当任务步骤改变事件。
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        protected virtual void OnConnectTaskStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            // Only step values of type TaskStep or ConnectionStep are forwarded, and only for
            // succeeded steps whose connect task and sending task are not cancelled. The Cancel
            // value set by a ConnectStepChanged handler is copied back onto the task's step
            // arguments.
            if (e.Value is TaskStep || e.Value is ConnectionStep)
            {
                if (e.Status == TaskCompletedStatus.Succeeded && !this.IsCancellingConnect && !e.Task.IsCancelled)
                {
                    ConnectionStep step = (ConnectionStep)e.Value;
                    e.Cancel = this.OnConnectStepChanged(e.Task, e.Name, step, e.ValueName);
                }
            }
        }

        /// <summary>
        /// 当等待就绪任务完成。
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        private void OnWaitReadyCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Each finished wait-ready run reports an Exit step. Exit counts as critical, so only
            // CriticalStepChanged prevention hides it.
            this.OnConnectStepChanged(e.Task, string.Empty, ConnectionStep.Exit, string.Empty);
        }
        /// <summary>
        /// 当连接任务完成。
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        private void OnConnectCompleted(object sender, SyncCompletedEventArgs e)
        {
            lock (this.connectionSyncObject)
            {
                // Clearing the task under the lock lets the next BeginConnect create a fresh task.
                // The tip status is reset through the field, without going through the property.
                this.connectTask = null;
                this.tipStatus = DeviceConnectionTipStatus.None;

                // Only the Connecting value set by BeginConnect is undone. Authorized, Connected
                // or Lost, set by DoConnection, by handlers or by OnLosted, stays as it is.
                if (this.Status == DeviceConnectionStatus.Connecting)
                {
                    this.Status = DeviceConnectionStatus.Disconnected;
                }
            }

            // The Exit step and ConnectCompleted are raised after the lock is released, so
            // handlers run without holding it. A task that was cancelled has its Exit step dropped
            // by OnConnectStepChanged.
            this.OnConnectStepChanged(e.Task, string.Empty, ConnectionStep.Exit, string.Empty);
            this.OnConnectCompleted(e);
        }
        /// <summary>
        /// 触发设备开始连接事件。
        /// </summary>
        /// <param name="task"></param>
        protected void OnBeginConnected(IAsyncTaskExecution task)
        {
            // The arguments capture the current Status and the task's cancel state at the moment
            // of the call.
            this.OnBeginConnected(new DeviceConnectingEventArgs(task, this.Status, task.IsCancelled));
        }
        /// <summary>
        /// 触发设备连接结束事件。
        /// </summary>
        /// <param name="task"></param>
        protected void OnEndConnected(IAsyncTaskExecution task)
        {
            this.OnEndConnected(new DeviceConnectingEventArgs(task, this.Status, task.IsCancelled));
        }
        /// <summary>
        /// 触发设备已连接事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnConnected(EventArgs e)
        {
            // While Connected is prevented, the arguments are stored for EndPreventEvents instead.
            // Only the latest call's arguments are kept.
            if (!this.CheckIsPreventingEvents(PreventingEvents.Connected))
            {
                if (this.Connected != null)
                {
                    this.Connected(this, e);
                }
            }
            else
            {
                this.preventedConnArgs = e;
            }
        }

        /// <summary>
        /// 触发设备已断开连接事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnDisConnected(EventArgs e)
        {
            if (!this.CheckIsPreventingEvents(PreventingEvents.DisConnected))
            {
                // This guard blocks re-entry: if a handler triggers another disconnect while this
                // one is being raised, no nested DisConnected is sent. The finally block clears
                // the flag even when a handler throws.
                if (!this.disconnecting)
                {
                    this.disconnecting = true;
                    try
                    {
                        if (this.DisConnected != null)
                        {
                            this.DisConnected(this, e);
                        }
                    }
                    finally
                    {
                        this.disconnecting = false;
                    }
                }
            }
            else
            {
                // While DisConnected is prevented, the latest arguments are held so that
                // EndPreventEvents can replay them if the device is no longer online.
                this.preventedDisArgs = e;
            }
        }

        /// <summary>
        /// 触发设备开始连接事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnBeginConnected(DeviceConnectingEventArgs e)
        {
            // Trace logging is skipped for the CDKey and Mydrivers modes. The same rule applies in
            // OnEndConnected and OnConnectStepChanged.
            if (this.mode != DeviceConnectionMode.CDKey && this.mode != DeviceConnectionMode.Mydrivers)
            {
                Loger.Trace($"Connection begin {this.DeviceInfo.Id}");
            }
            if (!this.CheckIsPreventingEvents(PreventingEvents.BeginConnected))
            {
                // The handler is copied to a local, so an unsubscribe on another thread cannot
                // null it between the check and the call.
                DeviceConnectingEventHandler BeginConnected = this.BeginConnected;
                if (BeginConnected != null)
                {
                    BeginConnected(this, e);
                }
            }
        }
        /// <summary>
        /// 触发设备连接结束事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnEndConnected(DeviceConnectingEventArgs e)
        {
            if (this.mode != DeviceConnectionMode.CDKey && this.mode != DeviceConnectionMode.Mydrivers)
            {
                Loger.Trace($"Connection end {this.DeviceInfo.Id} {e.Status}");
            }
            if (!this.CheckIsPreventingEvents(PreventingEvents.EndConnected))
            {
                DeviceConnectingEventHandler EndConnected = this.EndConnected;
                if (EndConnected != null)
                {
                    EndConnected(this, e);
                }
            }
        }
        /// <summary>
        /// 触发连接步骤改变事件。
        /// </summary>
        /// <param name="task">当前任务。</param>
        /// <param name="name">步骤名。</param>
        /// <param name="step">步骤。</param>
        /// <param name="valueName">步骤值的文本。如果步骤是错误信息，则为错误信息的文本。</param>
        /// <returns>是否取消。</returns>
        private bool OnConnectStepChanged(IAsyncTask task, string name, ConnectionStep step, string valueName)
        {
            // The step is wrapped in arguments and raised through the virtual overload so that
            // overrides see it. The handlers' Cancel value is then returned to the caller.
            ConnectionStepChangedEventArgs e = new ConnectionStepChangedEventArgs(task, name, step, valueName);
            this.OnConnectStepChanged(e);
            return e.Cancel;
        }
        /// <summary>
        /// 判断是否是关键连接步骤。
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        private bool IsCriticalConnectStep(ConnectionStep step)
        {
            // Nine steps are classed as critical. They are filtered by the CriticalStepChanged
            // flag instead of StepChanged.
            switch (step)
            {
                case ConnectionStep.Exit:
                case ConnectionStep.Synchronize:
                case ConnectionStep.DeviceVerification:
                case ConnectionStep.WaitForNetworking:
                case ConnectionStep.WriteAccessingFile:
                case ConnectionStep.WaitInput:
                case ConnectionStep.WaitAuthorization:
                case ConnectionStep.AutoReboot:
                case ConnectionStep.ResetToFastboot:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// 触发连接步骤改变事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnConnectStepChanged(ConnectionStepChangedEventArgs e)
        {
            // Steps from a cancelled task are dropped before any logging or raising. A null task
            // passes this check.
            if (e.Task != null && e.Task.IsCancelled)
            {
                return;
            }
            string stepName = e.Name;
            if (this.mode != DeviceConnectionMode.CDKey && this.mode != DeviceConnectionMode.Mydrivers)
            {
                // Logging skips a step whose name matches the last logged name, even if its Step
                // value differs. For example, two steps with empty names, Exit and then
                // Synchronize: null differs from an empty string, so Exit is logged, but
                // Synchronize is not.
                if (!string.Equals(stepName, this.lastStepName))
                {
                    this.lastStepName = stepName;
                    string strStep = e.Step.ToString();
                    if (string.IsNullOrEmpty(stepName))
                    {
                        Loger.Trace($"Connection step {e.Step}");
                    }
                    else
                    {
                        // When the name equals the enum's text, it is logged once. Otherwise both
                        // the name and the step are written.
                        if (string.Equals(stepName, strStep))
                        {
                            Loger.Trace($"Connection step {e.Name}");
                        }
                        else
                        {
                            Loger.Trace($"Connection step {e.Name}, step:{e.Step}");
                        }
                    }
                }
            }
            bool isCriticalStep = this.IsCriticalConnectStep(e.Step);
            // Each step is checked only against its own flag. Because the default
            // BeginPreventEvents flags include neither flag, steps keep flowing unless the caller
            // adds StepChanged or CriticalStepChanged.
            if ((!isCriticalStep && !this.CheckIsPreventingEvents(PreventingEvents.StepChanged)) ||
                (isCriticalStep && !this.CheckIsPreventingEvents(PreventingEvents.CriticalStepChanged)))
            {
                // This raises the backing delegate filled by the custom ConnectStepChanged add
                // accessor.
                if (this.connectStepChanged != null)
                {
                    this.connectStepChanged(this, e);
                }
            }
        }
        /// <summary>
        /// 触发连接任务完成事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnConnectCompleted(SyncCompletedEventArgs e)
        {
            if (this.ConnectCompleted != null)
            {
                this.ConnectCompleted(this, e);
            }
        }

        /// <summary>
        /// 触发关闭中事件。
        /// </summary>
        /// <param name="kind">关闭类型。</param>
        /// <returns>是否可以关机。</returns>
        protected virtual bool OnShutdowning(DeviceShutdownKind kind)
        {
            // Returns true when no handler set Cancel, including when no handlers are attached.
            DeviceShutdowningEventArgs e = new DeviceShutdowningEventArgs(kind);
            this.OnShutdowning(e);
            return !e.Cancel;
        }
        /// <summary>
        /// 触发关闭中事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnShutdowning(DeviceShutdowningEventArgs e)
        {
            if (this.Shutdowning != null)
            {
                this.Shutdowning(this, e);
            }
        }

        /// <summary>
        /// 触发最终连接。
        /// </summary>
        /// <returns>触发事件后是否连接到成功状态。</returns>
        protected bool OnFinalConnection(IAsyncTaskExecution task, DeviceConnectionToStatus toStatus)
        {
            // The arguments start with the current Status and the target status. Handlers may
            // rewrite e.Status, and that value is adopted whatever it is; the method returns true
            // only if it is Connected.
            DeviceConnectionEventArgs e = new DeviceConnectionEventArgs(task, this.Status, toStatus);
            this.OnFinalConnection(e);
            this.Status = e.Status;
            return e.Status == DeviceConnectionStatus.Connected;
        }

        /// <summary>
        /// 触发最终连接事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnFinalConnection(DeviceConnectionEventArgs e)
        {
            if (this.FinalConnection != null)
            {
                this.FinalConnection(this, e);
            }
        }
        /// <summary>
        /// 触发阻止事件标志状态改变事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnPreventingEventsChanged(EventArgs e)
        {
            if (this.PreventingEventsChanged != null)
            {
                this.PreventingEventsChanged(this, e);
            }
        }

        /// <summary>
        /// 触发阻止重启状态改变事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnPreventingRebootChanged(EventArgs e)
        {
            if (this.PreventingRebootChanged != null)
            {
                this.PreventingRebootChanged(this, e);
            }
        }

        /// <summary>
        /// 触发通用Plugged事件。
        /// </summary>
        public void OnPlugged()
        {
            // Plugging in clears the lost flag and resets the status to Disconnected before the
            // event is raised. lostTime is kept, so LostTime still reports the last loss.
            this.isLosted = false;
            this.Status = DeviceConnectionStatus.Disconnected;
            this.OnPlugged(EventArgs.Empty);
        }

        /// <summary>
        /// 触发通用Losted事件。
        /// </summary>
        public void OnLosted()
        {
            // Pending wait-ready and connect tasks are cancelled first. OnConnectCompleted only
            // reverts Connecting, so a task that finishes afterwards leaves the Lost status in
            // place.
            this.CancelConnect();
            this.isLosted = true;
            this.TipStatus = DeviceConnectionTipStatus.None;
            this.Status = DeviceConnectionStatus.Lost;
            // The time is recorded in local time using DateTime.Now.
            this.lostTime = DateTime.Now;
            this.OnLosted(EventArgs.Empty);
        }

        /// <summary>
        /// 触发设备已接入线缆事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnPlugged(EventArgs e)
        {
            // A Plugged event raised during prevention is simply dropped, not stored. Losted is
            // likewise dropped, but EndPreventEvents recreates it from the isLosted flag.
            if (!this.CheckIsPreventingEvents(PreventingEvents.Plugged))
            {
                if (this.Plugged != null)
                {
                    this.Plugged(this, e);
                }
            }
        }

        /// <summary>
        /// 触发设备已丢失连接事件。
        /// </summary>
        /// <param name="e">选项。</param>
        protected virtual void OnLosted(EventArgs e)
        {
            if (!this.CheckIsPreventingEvents(PreventingEvents.Losted))
            {
                if (this.Losted != null)
                {
                    this.Losted(this, e);
                }
            }
        }
        /// <summary>
        /// 触发已释放事件。
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDisposed(EventArgs e)
        {
            // Dispose reaches this only once, guarded by isDisposed.
            if (this.Disposed != null)
            {
                this.Disposed(this, e);
            }
        }

        /// <summary>
        /// 获取上次丢失时间。
        /// </summary>
        public DateTime LostTime
        {
            get
            {
                // This holds default(DateTime) until OnLosted runs for the first time.
                return this.lostTime;
            }
        }
        /// <summary>
        /// 获取是否已经丢失。
        /// </summary>
        public bool IsLosted
        {
            get
            {
                return this.isLosted;
            }
        }

        /// <summary>
        /// 已释放事件。
        /// </summary>
        public event EventHandler Disposed;
        /// <summary>
        /// Tcp监听状态改变事件。
        /// </summary>
        public event EventHandler TcpListenChanged;
        /// <summary>
        /// 触发Tcp监听状态改变事件。
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnTcpListenChanged(EventArgs e)
        {
            // Raised only by callers of this method. The base TCP-listen methods return false and
            // do not call it.
            if (this.TcpListenChanged != null)
            {
                this.TcpListenChanged(this, e);
            }
        }

        /// <summary>
        /// 连接前的准备检查。
        /// </summary>
        /// <returns></returns>
        public abstract DeviceConnectPrepareStatus ConnectPrepareCheck();

    }
}
