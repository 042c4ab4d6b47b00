using System;
using System.Net;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备连接。DeviceConnection 是它的实现，设备、连接中心和界面都通过它使用连接。
    /// </summary>
    public interface IDeviceConnection : IServiceProvider, IDisposable
    {
        event DeviceConnectingEventHandler BeginConnected;
        event DeviceConnectingEventHandler EndConnected;
        event ConnectionStepChangedEventHandler ConnectStepChanged;
        event EventHandler Connected;
        event EventHandler DisConnected;
        event SyncCompletedHandler ConnectCompleted;
        event DeviceShutdowningEventHandler Shutdowning;
        event DeviceConnectionEventHandler FinalConnection;
        event EventHandler PreventingEventsChanged;
        event EventHandler PreventingRebootChanged;
        event EventHandler Plugged;
        event EventHandler Losted;
        event EventHandler Disposed;
        event EventHandler TcpListenChanged;

        IDeviceBaseInfo DeviceInfo { get; }
        DeviceConnectionMode Mode { get; }
        DeviceConnectionStatus Status { get; }
        DeviceConnectionTipStatus TipStatus { get; set; }
        bool IsReady { get; }
        bool IsOnline { get; }
        bool IsConnecting { get; }
        bool IsCancellingConnect { get; }
        bool IsPreventingEvents { get; }
        bool IsPreventingReboot { get; }
        bool IsLosted { get; }
        DateTime LostTime { get; }
        double ReadTransferRate { get; }
        double WriteTransferRate { get; }

        IAsyncTask BeginConnect(DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState);
        IAsyncTask WaitReady(WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState);
        IAsyncTask RetryAuth(SyncCompletedHandler completed, object userState);
        IAsyncTask DisConnect(SyncCompletedHandler completed, object userState);
        IAsyncTask Eject(EjectDeviceOptions options, SyncCompletedHandler completed, object userState);
        IAsyncTask Shutdown(DeviceShutdownKind kind, SyncCompletedHandler completed, object userState);
        IAsyncTask StartTcpListen(IPEndPoint host, SyncCompletedHandler completed, object userState);
        IAsyncTask StopTcpListen(SyncCompletedHandler completed, object userState);
        void CancelConnect();
        bool CheckIsTimeout(TimeSpan elapsed, ConnectionOptions options);
        DeviceConnectPrepareStatus ConnectPrepareCheck();

        void BeginPreventEvents(PreventingEvents preventingEvents = PreventingEvents.BeginConnected | PreventingEvents.EndConnected | PreventingEvents.Connected | PreventingEvents.DisConnected | PreventingEvents.Plugged | PreventingEvents.Losted);
        bool EndPreventEvents(bool reRaiseEvents = true);
        bool CheckIsPreventingEvents(PreventingEvents preventingEvents);
        void BeginPreventReboot();
        bool EndPreventReboot();

        void AddService<T>(T service);
        T GetService<T>();
    }

    /// <summary>
    /// USB 设备连接：设备信息带有 USB 设备节点。
    /// </summary>
    public interface IUSBDeviceConnection : IDeviceConnection
    {
        new IUSBDeviceBaseInfo DeviceInfo { get; }

        /// <summary>
        /// Tries to bring an offline device back (re-plugging it in software); the task is started.
        /// </summary>
        IAsyncTask FixOffline(bool blockEvents);
    }

    /// <summary>
    /// The volumes of a device reached over MTP.
    /// </summary>
    public interface IMTPDrives : System.Collections.Generic.IList<IMutableDriveInfo>
    {
        /// <summary>
        /// Reads the volumes again; false when the device has none.
        /// </summary>
        bool Refresh();
    }

    /// <summary>
    /// The MTP side of a USB connection: its volumes and its files.
    /// </summary>
    public interface IMTPConnection : IUSBDeviceConnection
    {
        IMTPDrives Drives { get; }
        IFileService FileService { get; }
    }

    /// <summary>
    /// 连接中心用来让连接得知接入与丢失的接口。
    /// </summary>
    public interface IConnectionPlugManager
    {
        void OnPlugged();
        void OnLosted();
    }

    /// <summary>
    /// 设备开始/结束连接事件参数。
    /// </summary>
    public class DeviceConnectingEventArgs : EventArgs
    {
        private readonly IAsyncTaskExecution task;
        private readonly DeviceConnectionStatus status;
        private readonly bool cancelled;

        public DeviceConnectingEventArgs(IAsyncTaskExecution task, DeviceConnectionStatus status, bool cancelled)
        {
            this.task = task;
            this.status = status;
            this.cancelled = cancelled;
        }

        /// <summary>
        /// 连接任务。
        /// </summary>
        public IAsyncTaskExecution Task
        {
            get { return this.task; }
        }

        /// <summary>
        /// 触发事件时的连接状态。
        /// </summary>
        public DeviceConnectionStatus Status
        {
            get { return this.status; }
        }

        /// <summary>
        /// 触发事件时连接任务是否已取消。
        /// </summary>
        public bool IsCancelled
        {
            get { return this.cancelled; }
        }

        public bool Cancelled
        {
            get { return this.cancelled; }
        }
    }
    public delegate void DeviceConnectingEventHandler(object sender, DeviceConnectingEventArgs e);

    /// <summary>
    /// 连接步骤改变事件参数；处理程序设置 Cancel 可取消连接。
    /// </summary>
    public class ConnectionStepChangedEventArgs : EventArgs
    {
        private readonly IAsyncTask task;
        private readonly string name;
        private readonly ConnectionStep step;
        private readonly string valueName;

        public ConnectionStepChangedEventArgs(IAsyncTask task, string name, ConnectionStep step, string valueName)
        {
            this.task = task;
            this.name = name;
            this.step = step;
            this.valueName = valueName;
        }

        public IAsyncTask Task
        {
            get { return this.task; }
        }

        /// <summary>
        /// 步骤名。
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        public ConnectionStep Step
        {
            get { return this.step; }
        }

        /// <summary>
        /// 步骤值的文本；步骤是错误时为错误信息。
        /// </summary>
        public string ValueName
        {
            get { return this.valueName; }
        }

        public bool Cancel { get; set; }
    }
    public delegate void ConnectionStepChangedEventHandler(object sender, ConnectionStepChangedEventArgs e);

    /// <summary>
    /// 设备关机/重启前的事件参数；处理程序设置 Cancel 可阻止。
    /// </summary>
    public class DeviceShutdowningEventArgs : EventArgs
    {
        private readonly DeviceShutdownKind kind;

        public DeviceShutdowningEventArgs(DeviceShutdownKind kind)
        {
            this.kind = kind;
        }

        public DeviceShutdownKind Kind
        {
            get { return this.kind; }
        }

        public bool Cancel { get; set; }
    }
    public delegate void DeviceShutdowningEventHandler(object sender, DeviceShutdowningEventArgs e);

    /// <summary>
    /// 最终连接事件参数：处理程序在 Task 中完成会话的建立，并把结果写回 Status。
    /// </summary>
    public class DeviceConnectionEventArgs : EventArgs
    {
        private readonly IAsyncTaskExecution task;
        private readonly DeviceConnectionToStatus toStatus;

        public DeviceConnectionEventArgs(IAsyncTaskExecution task, DeviceConnectionStatus status, DeviceConnectionToStatus toStatus)
        {
            this.task = task;
            this.Status = status;
            this.toStatus = toStatus;
        }

        public IAsyncTaskExecution Task
        {
            get { return this.task; }
        }

        /// <summary>
        /// 连接状态，处理程序写入连接的结果。
        /// </summary>
        public DeviceConnectionStatus Status { get; set; }

        /// <summary>
        /// 要连接到的状态。
        /// </summary>
        public DeviceConnectionToStatus ToStatus
        {
            get { return this.toStatus; }
        }
    }
    public delegate void DeviceConnectionEventHandler(object sender, DeviceConnectionEventArgs e);
}

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// A wireless scan: each platform's handler adds the connections it finds to the list.
    /// </summary>
    public delegate void WirelessConnectionScanHandler(IAsyncTaskExecution parentTask, System.Collections.Generic.IList<IWirelessConnectionInfo> list);

    /// <summary>
    /// Adds a wireless connection of a platform by address; the task's result is the
    /// IWirelessConnectionInfo found.
    /// </summary>
    public delegate IAsyncTaskControl AddWirelessConnectionHandler(MobilePlatformID osPlatform, string address, string argument2, SyncCompletedHandler completed, object userState);

    /// <summary>
    /// 无线扫描找到的一个连接：能与已有连接比较，也能创建新的连接。
    /// </summary>
    public interface IWirelessConnectionInfo
    {
        MobilePlatformID OSPlatform { get; }
        DeviceConnectionMode Mode { get; }
        bool IsEqual(IDeviceConnection connection);
        IDeviceConnection CreateConnection();
    }
}
