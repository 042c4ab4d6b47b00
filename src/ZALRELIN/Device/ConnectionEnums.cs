using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备连接模式。
    /// </summary>
    public enum DeviceConnectionMode
    {
        Unknown = 0,
        USB = 1,
        WiFi = 2,
        ADB = 3,
        WifiADB = 4,
        MTP = 5,
        UMS = 6,
        Backup = 7,
        // A backup file being written is named BackupConnection by the backup device and
        // MassStorage, VirtualBackup or Backup by the programs; one being read, RestoreConnection
        // and BackupFile.
        BackupConnection = Backup,
        BackupFile = RestoreConnection,
        CDKey = 10,
        Capture = 11,
        DataTransfer = 12,
        Disconnected = 13,
        IP_TF = 14,
        IosBackupMode = 15,
        Lockdown = 16,
        MassStorage = Backup,
        Mydrivers = 18,
        NCM = 19,
        NormalConnection = 20,
        PC = 21,
        PhoneFinder = 22,
        PhoneTransfer = 23,
        RNDIS = 24,
        RestoreConnection = 26,
        Sync = 27,
        VirtualBackup = Backup,
        WPD = 29,
        WinUSB = 30,
        WirelessADB = WifiADB,
        NetworkADB = WifiADB,
        // The statistics row's names of a backup file's connections (the backup device gives these two).
        Bkup = BackupConnection,
        Res = RestoreConnection,
        Normal = NormalConnection,
    }
    /// <summary>
    /// 设备工作模式。
    /// </summary>
    public enum DeviceWorkingMode
    {
        Normal = 0,
        Recovery = 1,
        Fastboot = 2,
        DFU = 3,
        AirPlay = 4,
        DNLA = 5,
        Download = 6,
        MTP = 7,
        Preloader = 8,
        Sideload = 9,
        WebDAV = 10,
        RecoveryMode = Recovery,
        DFUMode = DFU,
        Dfu = DFU,
        Bootloader = Fastboot,
        OS = Normal,
    }
    /// <summary>
    /// 设备关机类型。
    /// </summary>
    public enum DeviceShutdownKind
    {
        Shutdown = 0,
        Reboot = 1,
        RebootRecovery = 2,
        RebootFastboot = 3,
        Restart = Reboot,
        EnterRecoveryMode = RebootRecovery,
        RebootIntoBootloader = RebootFastboot,
    }
    /// <summary>
    /// 等待就绪的期望状态。
    /// </summary>
    public enum WaitReadyState
    {
        Ready = 0,
        Authorized = 1,
        Connected = 2,
        ApConnected = 3,
        ConnectedWithoutDriver = 4,
        ConnectedWithoutHelper = 5,
        Escorted = 6,
        Mtp = 7,
        Online = 8,
        Pairable = 9,
        Paired = 10,
        PassLock = 11,
        ReadyToConnect = 12,
        Working = 13,
    }
    /// <summary>
    /// 设备节点状态（配置管理器的节点状态与问题码）。
    /// </summary>
    public enum DeviceNodeStatus
    {
        Started = 0,
        DisableService = 1,
        Disabled = 2,
        HeldForEject = 3,
        MassStorageDriver = 4,
        NoPendingInstall = 5,
        NotInstalled = 6,
        NotLoad = 7,
        NotRunYet = 8,
        Offline = 9,
        Offline2 = 10,
        PendingClose = 11,
        PendingInstall = 12,
        Problem_DriverFailedLoad = 13,
        Problem_FailedInstall = 14,
        Problem_NotConfigured = 15,
        Problem_OtherDriverIsTheCompatible = 16,
        Problem_Reinstall = 17,
        Problem_UnsignedDriver = 18,
        Reinstall = 19,
        Unknown = -1, // the expected interface is not found (USBDeviceBaseInfo.ExpectInterfaceStatus)
        Normal = Started,
        OK = Started,
        NoProblem = Started,
        Enabled = Started,
    }
    /// <summary>
    /// 设备连接状态。An Android phone waiting for its debugging prompt is NeedAuth, which the
    /// Windows screens read as Alternate and WaitForAuth; an iPhone not yet trusted is NoPaired,
    /// read as WaitingForTrust.
    /// </summary>
    public enum DeviceConnectionStatus
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Authorized = 3,
        Ready = 4,
        Online = 5,
        Offline = 6,
        Lost = 7,
        Active = 8,
        Alternate = NeedAuth,
        AuthCloseSocket = 10,
        Busy = 11,
        CombinationMode = 12,
        ConfirmInstalldaemon = 13,
        ConnectNotReady = 14,
        DeviceStatusChanging = 15,
        Error = 16,
        InitWaitProcessing = 17,
        InstallDaemonFailed = 18,
        InstallDriverFailed = 19,
        Locked = 20,
        NeedAllowPCInstall = 21,
        NeedAllowUnknownSources = 22,
        NeedAuth = 23,
        NeedPlugUSB = 24,
        NeedReplug = 25,
        NeedTryReplug = 26,
        NoPaired = 27,
        Normal = 28,
        NotAllReady = 29,
        OfflineAndroidUnknown = 30,
        Paging = 31,
        ReSet = 32,
        ReadyTransfer = 33,
        Sleep = 34,
        StorageDriverSetupManualStopped = 35,
        Sync = 36,
        TrustDevice = 37,
        TryToActive = 38,
        TryToConnect = 39,
        UnSupport = 40,
        UnauthorizedName = 41,
        UpgradeFailed = 42,
        UserCancel = 43,
        UserDenyed = 44,
        UserDisableDriverSignature = 45,
        UserDisableDriverSignatureAndiTunesNotInstalled = 46,
        UserDisableDriverSignatureFailed = 47,
        WaitConfirmInstallDaemon = 48,
        WaitConfirmLock = 49,
        WaitForAuth = NeedAuth,
        WaitForDebug = 51,
        WaitForPsw = 52,
        WaitPhoneHaveNoSpace = 53,
        WaitToConfirm = 54,
        WaitUnknownSource = 55,
        Waiting = 56,
        WaitingDebuggingModeEnable = 57,
        WaitingDeviceWorking = 58,
        WaitingDriverInstallerDone = 59,
        WaitingForTrust = NoPaired,
        WorkingModeMess = 61,
        None = Disconnected,
        DisConnect = Disconnected,
        needAuth = NeedAuth,
        WaitingForAuth = WaitForAuth,
    }
    /// <summary>
    /// 设备连接提示状态。
    /// </summary>
    public enum DeviceConnectionTipStatus
    {
        None = 0,
        AllowInstallApp = 1,
        AuthTipWindow = 2,
        ConfirmInstallDaemonTipShowed = 3,
        Connected = 4,
        Connecting = 5,
        EncryBackupTipWindow = 6,
        InstallAppTip = 7,
        InstallDriver = 8,
        NeedAuth = 9,
        NeedAuthNotified = 10,
        PlugUsbHub = 11,
        Prepare_ConfirmInstallDaemon = 12,
        Prepare_InstallApp = 13,
        RecoveryModeTipWindow = 14,
        ReplugUsbHub = 15,
        ShowWaitForPhonePromptTip = 16,
        ShowWaitForPwdTip = 17,
        ShowWaitReplugTip = 18,
        SleepTipWindow = 19,
        UnlockIOS11UsbHub = 20,
        UnlockTipWindow = 21,
        UsbDebugTipWindow = 22,
        WaitForDebugTipShowed = 23,
        // The hub sets NoTip on a connection it adds or loses; a wait sets Normal to let the
        // Android prompts show again (the Android code tests TipStatus != NoTip).
        NoTip = 24,
        Normal = None,
    }
    /// <summary>
    /// 要连接到的状态。
    /// </summary>
    public enum DeviceConnectionToStatus
    {
        Ready = 0,
        Authorized = 1,
        Connected = 2,
        DisConnect = 3,
        Preparation = 4,
        Idle = 5,
        ToActive = 6,
        Online = Connected,
        ToOnline = 7,
        ToConnect = Connected,
    }
    /// <summary>
    /// 连接前准备检查的结果（已就绪的条件）。
    /// </summary>
    [Flags]
    public enum DeviceConnectPrepareStatus
    {
        None = 0,
        Driver = 1 << 0,
        DriverSetuped = 1 << 1,
        ServiceInstalled = 1 << 2,
        ServiceStarted = 1 << 3,
        NodeEnabled = 1 << 4,
        DeviceInterfaceOk = 1 << 5,
        MobileReady = 1 << 6,
        HelperReady = 1 << 7,
        UtilityReady = 1 << 8,
        WirelessDrive = 1 << 9,
        WirelessSDK = 1 << 10,
        CCDSuite = 1 << 11,
        SoftwareUltility = 1 << 12,
        ConnectFrameworkOk = 1 << 13,
        ConnectServiceOk = 1 << 14,
        ConnectPrepareValidPath = 1 << 15,
        Support = 1 << 16,
        Capacity = 1 << 17,
        NeedUpdateFirmware = 1 << 18,
        UpdateInBootLoaderMode = 1 << 19,
        RunningNotCompatibleProgram = 1 << 20,
        NoProcess = 1 << 21,
        CheckingRemoteDriver = 1 << 22,
        DriverReady = Driver | DriverSetuped,
        ConnectDriverOk = Driver | DriverSetuped,
        ReadyForConnect = Driver | DriverSetuped | ServiceInstalled | ServiceStarted | NodeEnabled | DeviceInterfaceOk,
        AllReady = ReadyForConnect | MobileReady,
        OK = AllReady,
        ConnectPrepareReady = AllReady,
        Connect = ReadyForConnect,
        ConnectPrepareNotReady = None,
        NotSupport = None,
    }
    /// <summary>
    /// 连接选项。
    /// </summary>
    [Flags]
    public enum ConnectionOptions
    {
        None = 0,
        Expression = 1 << 0,
        SheildingWordAppears = 1 << 1,
        AssistOnly = 1 << 2,
    }
    /// <summary>
    /// 弹出设备选项。
    /// </summary>
    [Flags]
    public enum EjectDeviceOptions
    {
        None = 0,
        NoLegacyMode = 1 << 0,
    }
    /// <summary>
    /// 连接上可被阻止的事件。
    /// </summary>
    [Flags]
    public enum PreventingEvents
    {
        None = 0,
        BeginConnected = 1 << 0,
        EndConnected = 1 << 1,
        Connected = 1 << 2,
        DisConnected = 1 << 3,
        Plugged = 1 << 4,
        Losted = 1 << 5,
        StepChanged = 1 << 6,
        CriticalStepChanged = 1 << 7,
        Device = 1 << 8,
        Volume = 1 << 9,
        ABMInterrupt = 1 << 10,
        ADBInterrupt = 1 << 11,
        DriverSetup = 1 << 12,
        CloudDriverSetup = 1 << 13,
        Watcher = 1 << 14,
        NodeChange = 1 << 15,
        Prepare = 1 << 16,
        Video = 1 << 17,
        Connect = BeginConnected | EndConnected,
        Connection = BeginConnected | EndConnected | Connected | DisConnected,
        All = BeginConnected | EndConnected | Connected | DisConnected | Plugged | Losted | StepChanged | CriticalStepChanged | Device | Volume | ABMInterrupt | ADBInterrupt | DriverSetup | CloudDriverSetup | Watcher | NodeChange | Prepare | Video,
    }
    /// <summary>
    /// 连接步骤。A connection passes on the steps of its tasks cast from TaskStep
    /// (DeviceConnection.OnConnectTaskStepChanged), so a step a task reports under a name has the
    /// number of the TaskStep it is reported with ("NeedAuth" is TaskStep.NeedAuth, "NeedUnlock"
    /// TaskStep.WaitUnlock, "InstallDaemon" TaskStep.Exec_30, ...); PhonePrompt is the Windows
    /// program's name for the NeedAuth prompt. The other steps lie above the TaskStep numbers.
    /// </summary>
    public enum ConnectionStep
    {
        Init = 1000,
        AskNotInstallSoftAlert = 3000,
        AutoReboot = 3001,
        CheckAuth = 3002,
        CheckEncryiTunesBackup = 3003,
        CheckLib = 3004,
        CheckVersion = 3005,
        ConfirmInstallDaemon = (int)TaskStep.ConfirmInstall,
        ConnectGuard = 3006,
        Connected = 3007,
        Connected2PC = 3008,
        Connecting = 3009,
        Connecting2PC = 3010,
        DebuggingItemEnable = (int)TaskStep.DebuggingItemEnable,
        Decompress = (int)TaskStep.Decompress,
        DeviceVerification = 3011,
        DownloadDriver = (int)TaskStep.DownloadDriver,
        Exit = 3012,
        InstallBackgroundService = 3013,
        InstallDaemon = (int)TaskStep.Exec_30,
        InstallDaemonNoSpace = 3014,
        InstallDaemonSuccess = 3015,
        InstallDriver = (int)TaskStep.InterfaceInstalling,
        InstallGuard = 3016,
        InstallingDeamon = 3017,
        InstallingDeamon2PC = 3018,
        LaunchApp = 3019,
        Locked = 3020,
        NeedAuth = (int)TaskStep.NeedAuth,
        NeedInstallDeamon = 3021,
        NeedUnlock = (int)TaskStep.WaitUnlock,
        PhonePrompt = NeedAuth,
        ResetToFastboot = 3022,
        SearchDriver = (int)TaskStep.SearchDriver,
        Sleeping = 3023,
        StartApp = 3024,
        StartGuard = 3025,
        Synchronize = 3026,
        UnPair = 3027,
        UsbDebugDisabled = 3028,
        WaitAuthorization = 3029,
        WaitForDebug = 3030,
        WaitForNetworking = 3031,
        WaitForPswSet = 3032,
        WaitForWpdAuth = 3033,
        WaitInput = 3034,
        WaitRelug = 3035,
        WaitUnknownSource = 3036,
        WriteAccessingFile = 3037,
        Initing = Init,
    }
}
