using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Result of a sync operation. Callers from several versions spell the same outcome in
    /// different ways; those spellings share one value.
    /// </summary>
    public enum SyncResult
    {
        None = 0,
        Success = 1,
        Succeeded = Success,
        Succeed = Success,
        Successful = Success,
        SuccessCompleted = Success,
        Sucess = Success,
        Sucessed = Success,
        SUCCEEDED = Success,
        OK = Success,
        Ok = Success,
        Completed = Success,
        Finished = Success,
        Failed = 2,
        Fail = Failed,
        Failure = Failed,
        Error = Failed,
        Cancelled = 3,
        Canceled = Cancelled,
        Abort = Cancelled,
        Exception = 4,
        Timeout = 5,
        TimeOut = Timeout,
        ErrorData = 6,
        Existed = 7,
        ACCESS_DENIED = 8,
    }

    /// <summary>
    /// Load/save state of a synchronised list or item. Spellings of one state from different
    /// versions share one value.
    /// </summary>
    public enum SyncState
    {
        None = 0,
        Unknown = None,
        Unsynced = 1,
        UnSynced = Unsynced,
        Unsync = Unsynced,
        NotSynced = Unsynced,
        NotSync = Unsynced,
        NotLoaded = 2,
        NotLoad = NotLoaded,
        NOTLOAD = NotLoaded,
        NoLoad = NotLoaded,
        NeverLoad = NotLoaded,
        Unload = NotLoaded,
        Unloaded = NotLoaded,
        Loading = 3,
        LOADING = Loading,
        Reading = Loading,
        Loaded = 4,
        LOADED = Loaded,
        ContentLoaded = Loaded,
        Synced = 5,
        Synchronized = Synced,
        Syncronized = Synced,
        ContentSynced = Synced,
        DownSynced = Synced,
        Syncing = 6,
        Synching = Syncing,
        Synchronizing = Syncing,
        Sync = Syncing,
        InProgress = Syncing,
        Processing = Syncing,
        Saving = 7,
        SAVING = Saving,
        Save = Saving,
        Writing = Saving,
        Putting = Saving,
        Uploading = Saving,
        Saved = 8,
        Dirty = 9,
        DIRTY = Dirty,
        Dirtied = Dirty,
        Modified = Dirty,
        Changed = Dirty,
        Failed = 10,
        FAILED = Failed,
        Fail = Failed,
        Failure = Failed,
        Failured = Failed,
        Faulted = Failed,
        SyncFailed = Failed,
        Error = 11,
        ErrorOccurred = Error,
        SyncError = Error,
        ErrorWhenSync = Error,
        LoadFailed = 12,
        LoadError = LoadFailed,
        LastLoadingFailed = LoadFailed,
        Completed = 13,
        Complete = Completed,
        Done = Completed,
        WriteCompleted = Completed,
        SyncState_Completed = Completed,
        Success = 14,
        Succeed = Success,
        Succeeded = Success,
        Sucessed = Success,
        OK = Success,
        Ready = 15,
        Valid = 16,
        Value = Valid,
        Have = 17,
        Empty = 18,
        Pending = 19,
        Aborted = 20,
        Reload = 21,
        Clearing = 22,
        Connected = 23,
        Invalid = 24,
        Obsolete = 25,
        NonActive = 26,
        Initialization = 27,
    }

    /// <summary>
    /// A step reported by a task through StepChanged. Numeric steps of a caller's own
    /// (TaskStep.None + n) stay below the named ones. Exec_70 is the adb connection's "NeedAuth"
    /// step (ADBConnectTask): the same step as NeedAuth once cast to ConnectionStep.
    /// </summary>
    public enum TaskStep
    {
        None = 0,
        Step6 = 6,
        Step10 = 10,
        Step20 = 20,
        Step60 = 60,
        Step100 = 100,
        Exec_30 = 1030,
        Exec_40 = 1040,
        Exec_50 = 1050,
        Exec_60 = 1060,
        Exec_70 = NeedAuth,
        Exec_100 = 1100,
        StepDone = 2000,
        Finished,
        Ready,
        DeviceReady,
        WaitReady,
        Checking,
        Check,
        Analyzing,
        Cancel,
        PlugUSB,
        NeedReplug,
        NeedAuth,
        DenyedAuth,
        NeedUnlock,
        WaitUnlock,
        NeedAllowPCInstall,
        DebuggingItemEnable,
        ConfirmInstall,
        ConfirmTransfer,
        InstallFile,
        Download,
        Downloading,
        DownloadDriver,
        Decompress,
        UnzipDriver,
        UnzipCloudDriver,
        SearchDriver,
        StartDriverService,
        InstallInfDriver,
        DriverInstalling,
        InterfaceInstalling,
    }

    /// <summary>
    /// How a caller wants a task started: left running in the background, or waited for.
    /// </summary>
    public enum ExpectTaskState
    {
        Started = 0,
        Asynchronous = Started,
        Thread = 1,
        WaitCompleted = 2,
        Waiting = WaitCompleted,
        Synchronous = WaitCompleted,
        Completed = WaitCompleted,
        Done = WaitCompleted,
        Success = WaitCompleted,
    }

    /// <summary>
    /// How a task (or one of its steps) ended.
    /// </summary>
    public enum TaskCompletedStatus
    {
        None = 0,
        Succeeded = 1,
        Success = Succeeded,
        Succeed = Succeeded,
        Completed = Succeeded,
        Done = Succeeded,
        Finish = Succeeded,
        Failed = 2,
        Error = 3,
        Faulted = Error,
        Exception = Error,
        Cancelled = 4,
        Aborted = Cancelled,
        TimeOut = 5,
    }

    /// <summary>
    /// Life cycle of a task.
    /// </summary>
    public enum AsyncTaskState
    {
        None = 0,
        Ready = 1,
        Running = 2,
        Completed = 3,
    }
}
