using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 一部设备（手机或备份文件）：它的连接、设备信息，以及各类内容的管理器。
    /// </summary>
    public interface IMobileDevice : IDisposable
    {
        IDeviceConnection Connection { get; }
        IDeviceInfo DeviceInfo { get; }
        IDaemonManager DaemonManager { get; }
        DeviceCapacitabilities Capacitabilities { get; }
        IDeviceSettings Settings { get; }
        IDataStatistics Statistics { get; }
        IStorageSpaceInfos StorageInfos { get; }
        bool IsStorageExists { get; }

        IFileManager FileManager { get; }
        IContactManager ContactManager { get; }
        ISmsManager SmsManager { get; }
        IPhotoManager PhotoManager { get; }
        IMusicManager MusicManager { get; }
        IVideoManager VideoManager { get; }
        IAppManager AppManager { get; }
        IMediaLibManager MediaManager { get; }
        ICallManager CallManager { get; }
        IBlockedListManager BlockedListManager { get; }
        ICalendarManager CalendarManager { get; }
        IRingtoneManager RingtoneManager { get; }
        INotesManager NotesManager { get; }
        IBrowserMarkManager BrowserMarkManager { get; }
        IBrowserHistoryManager BrowserHistoryManager { get; }
        IRecordingManager RecordingManager { get; }
        IVoicemailManager VoicemailManager { get; }
        IReminderManager ReminderManager { get; }
        IAppDocumentManager AppDocumentManager { get; }
        IWhatsappManager WhatsappManager { get; }
        IWeChatManager WeChatManager { get; }
        IAlarmClockManager AlarmManager { get; }
        IAppListManager AppListManager { get; }

        Bitmap GetScreenshot();
    }

    /// <summary>
    /// 设备信息（从设备或备份中读取）。
    /// </summary>
    public interface IDeviceInfo : IMobileReadSync
    {
        string DisplayName { get; }
        string Manufacturer { get; }
        string Brand { get; }
        string Model { get; }
        string Carrier { get; }
        string PhoneNumber { get; }
        string SerialNumber { get; }
        string IMEI { get; }
        MobilePlatformID OSPlatform { get; }
        string OSVersion { get; }
        Size ScreenSize { get; }
        bool HasRoot { get; }
        string CustomName { get; }
        string WiFiAddress { get; }
        string IMSI { get; }
        Version OSVersionCode { get; }
        string FirmwareVersion { get; }
        string Language { get; }
        string Country { get; }
        string Baseband { get; }
        string Bootloader { get; }
        string BatteryLevel { get; }
        string TimeZone { get; }
        string Locale { get; }
        /// <summary>
        /// 设备报告的全部键值（包括没有单独属性的）。
        /// </summary>
        IDeviceInfoDictionary DeviceInfoDict { get; }
    }

    /// <summary>
    /// 设备端守护程序的管理。
    /// </summary>
    public interface IDaemonManager : IMobileReadSync
    {
        /// <summary>
        /// 守护程序请求用户确认提权时发生。
        /// </summary>
        event EventHandler ElevationRootConfirm;

        string PackageName { get; }
        bool Exists { get; }
        string Version { get; }
        int VersionCode { get; }
        bool HasRootPower { get; }

        IAsyncTask Start(SyncCompletedHandler completed, object userState);
        IAsyncTask Stop(SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// 设备各类内容的数量统计。
    /// </summary>
    public interface IDataStatistics : IMobileReadSync
    {
        IStatItem Contacts { get; }
        IStatItem Sms { get; }
        IStatItem RENVATEC { get; }
        IStatItem Msg { get; }
        IStatItem AppInfo { get; }
        IStatItem Photos { get; }
        IStatItem Musics { get; }
        IStatItem Movies { get; }
        IStatItem Calllog { get; }
        IStatItem Events { get; }
        IStatItem Playlists { get; }
        IStatItem Medias { get; }
        IStatItem Books { get; }
        IStatItem Cameras { get; }
        IStatItem Recordings { get; }
        IStatItem Ringtones { get; }
        IStatItem UserData { get; }
        IStatItem Pictures { get; }
    }

    /// <summary>
    /// 一项统计：数量和大小，-1 表示未知。
    /// </summary>
    public interface IStatItem
    {
        int Count { get; }
        long Size { get; }
        /// <summary>
        /// 统计是否已过期、需要重新读取。
        /// </summary>
        bool IsDirtied { get; }
    }

    /// <summary>
    /// 带有存储卡分项和同步状态的统计。
    /// </summary>
    public interface IStatItemEx : IStatItem
    {
        long SDSize { get; }
        long SDExtSize { get; }
        SyncState SyncState { get; }
    }

    /// <summary>
    /// 带名称和内容类别的统计（备份中按类别保存）。
    /// </summary>
    public interface IStatItem2 : IStatItem
    {
        string Name { get; }
        MobileDataType Type { get; }
    }

    /// <summary>
    /// 统计所属的内容类别。
    /// </summary>
    public enum MobileDataType
    {
        Contacts,
        SMS,
        RENVATEC,
        Msg,
        AppInformation,
        Photos,
        Musics,
        Movies,
        CallLog,
        Events,
        Playlists,
        Medias,
        Books,
        Camera,
        Recordings,
        Ringtones,
        UserData,
        Picture
    }

    /// <summary>
    /// 按内容类别查找的统计列表。
    /// </summary>
    public interface IStatItems : IEnumerable<IStatItem2>
    {
        /// <summary>
        /// 该类别的统计，没有时为 null。
        /// </summary>
        IStatItem2 Find(MobileDataType type);
        bool Contains(MobileDataType type);
    }

    /// <summary>
    /// 带有按类别统计列表的设备统计。
    /// </summary>
    public interface IDataStatistics2 : IDataStatistics
    {
        IStatItems Stats { get; }
    }

    /// <summary>
    /// 能单独读取自身统计的内容列表或管理器。
    /// </summary>
    public interface IMobileStatistics
    {
        IStatItem StatItem { get; }
        IAsyncTask LoadStat(SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// 可读取的设备内容。
    /// </summary>
    public interface IMobileReadSync
    {
        SyncState SyncState { get; }
        /// <summary>
        /// 每次读取完成后递增，用来判断内容是否重新读取过。
        /// </summary>
        int SyncVersion { get; }
        MobileSyncSupports SyncSupports { get; }
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// 可整体写回设备的内容。
    /// </summary>
    public interface IMobileWriteSync : IMobileReadSync
    {
        IAsyncTask Save(SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// 可读写并说明写回方式的内容。
    /// </summary>
    public interface IMobileSync : IMobileWriteSync
    {
        MobileSyncMethods SupportSyncMethods { get; }
    }

    /// <summary>
    /// 可整表写回、并逐项报告结果的列表。
    /// </summary>
    public interface IMobileListSync : IMobileSync
    {
        IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState);
    }

    /// <summary>
    /// 可单独写回设备的一项内容。
    /// </summary>
    public interface IMobileItemSync
    {
        IAsyncTask Save(SyncItemCompletedHandler completed, object userState);
    }

    /// <summary>
    /// 写入前的准备：清空、按目的预读、检查。
    /// </summary>
    public interface IMobilePrepareSaveSync
    {
        IAsyncTask ClearAll(SyncCompletedHandler completed, object userState);
        IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState);
        IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// 批量写入：事务中的写入在 Commit 时按批提交，Rollback 丢弃。
    /// </summary>
    public interface IMobileTransaction
    {
        bool InTransaction { get; }
        /// <summary>
        /// 每批提交的项数。
        /// </summary>
        int BatchCount { get; }
        bool BeginTransaction();
        void Rollback();
        IAsyncTask Commit(int batchCount, SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// 设备内容的管理器（传输任务的来源和目标）。
    /// </summary>
    public interface IMobileResManager
    {
    }

    /// <summary>
    /// 内容的读取途径。
    /// </summary>
    [Flags]
    public enum MobileResLoadWays
    {
        None = 0,
        /// <summary>
        /// 直接从设备读取。
        /// </summary>
        Default = 1 << 0,
        /// <summary>
        /// 从设备的备份中读取。
        /// </summary>
        Backup = 1 << 1,
        /// <summary>
        /// 从设备的文件读取。
        /// </summary>
        File = 1 << 2,
        /// <summary>
        /// 从应用的安装包读取。
        /// </summary>
        Package = 1 << 3,
        /// <summary>
        /// 异步读取。
        /// </summary>
        AsyncLoad = 1 << 4,
    }

    /// <summary>
    /// 管理器所提供的读取途径。
    /// </summary>
    public interface IMobileResLoadWays
    {
        MobileResLoadWays LoadWays { get; }
    }

    public static class MobileResManagerHelper
    {
        /// <summary>
        /// 管理器能提供的读取途径：自己声明的，否则按它实现的接口推断。
        /// </summary>
        public static MobileResLoadWays GetLoadWays(this IMobileResManager manager)
        {
            if (manager == null)
            {
                return MobileResLoadWays.None;
            }
            IMobileResLoadWays declared = manager as IMobileResLoadWays;
            if (declared != null)
            {
                return declared.LoadWays;
            }
            MobileResLoadWays ways = MobileResLoadWays.None;
            if (manager is IMobileReadSync)
            {
                // Load returns a task, so a readable manager loads directly and asynchronously.
                ways |= MobileResLoadWays.Default | MobileResLoadWays.AsyncLoad;
            }
            if (manager is IFileManager)
            {
                ways |= MobileResLoadWays.File;
            }
            return ways;
        }

        /// <summary>
        /// 管理器是否提供所给途径中的任一种。
        /// </summary>
        public static bool HaveLoadWays(this IMobileResManager manager, MobileResLoadWays loadWays)
        {
            return (manager.GetLoadWays() & loadWays) != MobileResLoadWays.None;
        }
    }
}
