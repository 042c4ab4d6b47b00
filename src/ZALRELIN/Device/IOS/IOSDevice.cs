using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// An iPhone, iPad or iPod touch connected over USB. Its personal data (contacts, messages,
    /// calls, calendars, notes) is read from the device's own databases, which a custom backup
    /// brings to a working folder (IOSBackupSource); files go over AFC and apps over the app
    /// installer.
    /// </summary>
    internal class IOSDevice : IMobileDevice
    {
        private readonly IOSUSBConnection connection;
        private readonly AMDevice baseDevice;
        private readonly IOSDeviceInfo deviceInfo;
        private readonly IOSBackupSource backupSource;
        private readonly IOSStatistics statistics;
        private IOSDeviceFileManager fileManager;
        private IOSContactManager contactManager;
        private IOSSmsManager smsManager;
        private IOSCallManager callManager;
        private IOSCalendarManager calendarManager;
        private IOSNotesManager notesManager;
        private IOSAppManager appManager;
        private PodDevice mediaDevice;
        private IOSMusicManager musicManager;
        private IOSPhotoManager photoManager;
        private IOSRingtoneManager ringtoneManager;
        private IOSRecordingManager recordingManager;
        private IOSDeviceSettings settings;
        private IOSReminderManager reminderManager;
        private IOSBlockedListManager blockedListManager;
        private IOSBookmarkManager bookmarkManager;
        private IOSBrowserHistoryManager browserHistoryManager;
        private IOSVoicemailManager voicemailManager;
        private IOSAlarmManager alarmManager;
        private readonly object syncObject = new object();
        private bool disposed;

        public IOSDevice(IOSUSBConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            this.connection = connection;
            this.baseDevice = connection.BaseDevice;
            this.deviceInfo = new IOSDeviceInfo(this);
            this.backupSource = new IOSBackupSource(this.baseDevice);
            this.statistics = new IOSStatistics(this);
            connection.FinalConnection += this.OnFinalConnect;
        }

        /// <summary>
        /// The last step of connecting: the device is connected once lockdown gave its
        /// information.
        /// </summary>
        private void OnFinalConnect(object sender, DeviceConnectionEventArgs e)
        {
            if (this.baseDevice.IsArrived && e.Task.ExecuteTask(this.deviceInfo.GetLoadTask(null, null), "LoadInfo", TaskStep.Step60, 0.5))
            {
                e.Status = DeviceConnectionStatus.Connected;
            }
            else
            {
                e.Status = DeviceConnectionStatus.Connecting;
            }
        }

        internal AMDevice BaseDevice
        {
            get { return this.baseDevice; }
        }

        internal IOSBackupSource BackupSource
        {
            get { return this.backupSource; }
        }

        internal Version ProductVersion
        {
            get { return this.baseDevice.Info.ProductVersion; }
        }

        public IDeviceConnection Connection
        {
            get { return this.connection; }
        }

        public IDeviceInfo DeviceInfo
        {
            get { return this.deviceInfo; }
        }

        /// <summary>
        /// An iOS device runs no helper daemon of the program.
        /// </summary>
        public IDaemonManager DaemonManager
        {
            get { return null; }
        }

        public DeviceCapacitabilities Capacitabilities
        {
            get
            {
                return DeviceCapacitabilities.Contact | DeviceCapacitabilities.SMS | DeviceCapacitabilities.CallLog
                    | DeviceCapacitabilities.Calendar | DeviceCapacitabilities.Notes | DeviceCapacitabilities.Apps
                    | DeviceCapacitabilities.Photo | DeviceCapacitabilities.Music | DeviceCapacitabilities.Video
                    | DeviceCapacitabilities.Ringtone | DeviceCapacitabilities.Recording | DeviceCapacitabilities.Wallpaper
                    | DeviceCapacitabilities.Settings
                    | DeviceCapacitabilities.Reminders | DeviceCapacitabilities.Blocked | DeviceCapacitabilities.Bookmark
                    | DeviceCapacitabilities.BrowserHistory | DeviceCapacitabilities.Voicemail | DeviceCapacitabilities.AlarmClock;
            }
        }

        public IDeviceSettings Settings
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.settings == null)
                    {
                        this.settings = new IOSDeviceSettings(this);
                    }
                    return this.settings;
                }
            }
        }

        public IDataStatistics Statistics
        {
            get { return this.statistics; }
        }

        public IStorageSpaceInfos StorageInfos
        {
            get
            {
                lock (this.syncObject)
                {
                    return this.MediaDevice.StorageInfos;
                }
            }
        }

        public bool IsStorageExists
        {
            get { return this.baseDevice.IsArrived; }
        }

        public IFileManager FileManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.fileManager == null)
                    {
                        this.fileManager = new IOSDeviceFileManager(this.baseDevice);
                    }
                    return this.fileManager;
                }
            }
        }

        public IContactManager ContactManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.contactManager == null)
                    {
                        this.contactManager = new IOSContactManager(this);
                    }
                    return this.contactManager;
                }
            }
        }

        public ISmsManager SmsManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.smsManager == null)
                    {
                        this.smsManager = new IOSSmsManager(this);
                    }
                    return this.smsManager;
                }
            }
        }

        public ICallManager CallManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.callManager == null)
                    {
                        this.callManager = new IOSCallManager(this);
                    }
                    return this.callManager;
                }
            }
        }

        public ICalendarManager CalendarManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.calendarManager == null)
                    {
                        this.calendarManager = new IOSCalendarManager(this);
                    }
                    return this.calendarManager;
                }
            }
        }

        public INotesManager NotesManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.notesManager == null)
                    {
                        this.notesManager = new IOSNotesManager(this);
                    }
                    return this.notesManager;
                }
            }
        }

        public IAppManager AppManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.appManager == null)
                    {
                        this.appManager = new IOSAppManager(this);
                    }
                    return this.appManager;
                }
            }
        }

        /// <summary>
        /// The device's media library (songs, videos and playlists in iTunes_Control), read and
        /// written over AFC as an iPod's, and its storage.
        /// </summary>
        private PodDevice MediaDevice
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.mediaDevice == null)
                    {
                        this.mediaDevice = new PodDevice(this);
                    }
                    return this.mediaDevice;
                }
            }
        }

        public IMediaLibManager MediaManager
        {
            get { return this.MediaDevice.MediaManager; }
        }

        public IVideoManager VideoManager
        {
            get { return this.MediaDevice.VideoManager; }
        }

        public IMusicManager MusicManager
        {
            get
            {
                PodDevice media = this.MediaDevice;
                lock (this.syncObject)
                {
                    if (this.musicManager == null)
                    {
                        this.musicManager = new IOSMusicManager(media, (IOSMediaManager)media.MediaManager);
                    }
                    return this.musicManager;
                }
            }
        }

        public IPhotoManager PhotoManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.photoManager == null)
                    {
                        this.photoManager = new IOSPhotoManager(this);
                    }
                    return this.photoManager;
                }
            }
        }

        public IRingtoneManager RingtoneManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.ringtoneManager == null)
                    {
                        this.ringtoneManager = new IOSRingtoneManager(this);
                    }
                    return this.ringtoneManager;
                }
            }
        }

        public IRecordingManager RecordingManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.recordingManager == null)
                    {
                        this.recordingManager = new IOSRecordingManager(this);
                    }
                    return this.recordingManager;
                }
            }
        }

        public IReminderManager ReminderManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.reminderManager == null)
                    {
                        this.reminderManager = new IOSReminderManager(this);
                    }
                    return this.reminderManager;
                }
            }
        }

        public IBlockedListManager BlockedListManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.blockedListManager == null)
                    {
                        this.blockedListManager = new IOSBlockedListManager(this);
                    }
                    return this.blockedListManager;
                }
            }
        }

        public IBrowserMarkManager BrowserMarkManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.bookmarkManager == null)
                    {
                        this.bookmarkManager = new IOSBookmarkManager(this);
                    }
                    return this.bookmarkManager;
                }
            }
        }

        public IBrowserHistoryManager BrowserHistoryManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.browserHistoryManager == null)
                    {
                        this.browserHistoryManager = new IOSBrowserHistoryManager(this);
                    }
                    return this.browserHistoryManager;
                }
            }
        }

        public IVoicemailManager VoicemailManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.voicemailManager == null)
                    {
                        this.voicemailManager = new IOSVoicemailManager(this);
                    }
                    return this.voicemailManager;
                }
            }
        }

        public IAlarmClockManager AlarmManager
        {
            get
            {
                lock (this.syncObject)
                {
                    if (this.alarmManager == null)
                    {
                        this.alarmManager = new IOSAlarmManager(this);
                    }
                    return this.alarmManager;
                }
            }
        }

        // Content this device does not offer.
        public IAppDocumentManager AppDocumentManager { get { return null; } }
        public IWhatsappManager WhatsappManager { get { return null; } }
        public IWeChatManager WeChatManager { get { return null; } }
        public IAppListManager AppListManager { get { return null; } }

        /// <summary>
        /// The screen as the device's screenshot service gives it (a TIFF image); null when the
        /// service cannot be started (it needs the developer disk image mounted).
        /// </summary>
        public Bitmap GetScreenshot()
        {
            using (ScreenshotService service = new ScreenshotService(this.baseDevice))
            {
                try
                {
                    if (!service.Start())
                    {
                        return null;
                    }
                }
                catch (MobileIOException ex)
                {
                    Loger.WriteLine("Screenshot service: ", ex);
                    return null;
                }
                byte[] data = service.TakeScreenshot();
                if (data == null)
                {
                    return null;
                }
                using (MemoryStream stream = new MemoryStream(data))
                using (Image image = Image.FromStream(stream))
                {
                    return new Bitmap(image);
                }
            }
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }
            this.disposed = true;
            this.connection.FinalConnection -= this.OnFinalConnect;
            this.backupSource.Dispose();
            if (this.mediaDevice != null)
            {
                this.mediaDevice.Dispose();
            }
        }
    }

    /// <summary>
    /// What the program shows of an iOS device beyond the common device information.
    /// </summary>
    public interface IIOSDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Whether the device encrypts its backups (a backup password is set).
        /// </summary>
        bool BackupWillEncrypt { get; }

        bool FindMyiPhone { get; }

        /// <summary>
        /// Whether a passcode is set.
        /// </summary>
        bool PasswordProtected { get; }

        /// <summary>
        /// The device class (iPhone, iPad, iPod).
        /// </summary>
        string DeviceClassName { get; }
    }

    /// <summary>
    /// The device's information as lockdown reports it.
    /// </summary>
    internal class IOSDeviceInfo : DeviceInfo, IIOSDeviceInfo
    {
        private readonly IOSDevice device;

        public IOSDeviceInfo(IOSDevice device)
            : base(device.Connection.DeviceInfo as IDeviceBaseInfo)
        {
            this.device = device;
            this.OSPlatform = MobilePlatformID.iOS;
            this.Manufacturer = "Apple";
            this.Brand = "Apple";
        }

        public override IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = this.GetLoadTask(callback, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// The load as a task not started yet (for a parent task to run).
        /// </summary>
        internal AsyncTask GetLoadTask(SyncCompletedHandler callback, object userState)
        {
            this.SyncState = SyncState.Pending;
            return AsyncTask.NewTask("Load iOS device info", this.DoLoad, null, callback, userState);
        }

        private bool DoLoad(AsyncTask task, object userState)
        {
            AMDevice baseDevice = this.device.BaseDevice;
            AMDeviceInfo info = baseDevice.Info;
            bool ok = info.LoadInfo(true);
            if (ok)
            {
                this.Model = info.Model;
                this.Alias = info.DeviceName;
                this.SerialNumber = info.SerialNumber;
                if (!string.IsNullOrEmpty(info.IMEI))
                {
                    this.IMEI = info.IMEI;
                }
                this.OSVersion = info.ProductVersion.ToString();
                this.OSVersionCode = info.ProductVersion;
                this.FirmwareVersion = info.BuildVersion;
                this.ScreenSize = info.ScreenSize;
                NSDictionary values = null;
                try
                {
                    values = baseDevice.GetDictValueWithSession(string.Empty);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Read lockdown values error: ", ex);
                }
                if (values != null)
                {
                    this.PhoneNumber = values.TryGetString("PhoneNumber");
                    this.Baseband = values.TryGetString("BasebandVersion");
                    this.WiFiAddress = values.TryGetString("WiFiAddress");
                    this.TimeZone = values.TryGetString("TimeZone");
                    this.dict["ProductType"] = info.ProductType;
                    this.dict["DeviceClass"] = info.DeviceClass;
                    this.dict["UniqueDeviceID"] = info.UDID;
                }
                object language = baseDevice.GetValueWithSession("com.apple.international", "Language");
                if (language is string)
                {
                    this.Language = (string)language;
                }
                object locale = baseDevice.GetValueWithSession("com.apple.international", "Locale");
                if (locale is string)
                {
                    this.Locale = (string)locale;
                }
            }
            this.SyncState = ok ? SyncState.Completed : SyncState.Failed;
            this.SyncVersion++;
            this.OnChanged(EventArgs.Empty);
            return ok;
        }

        public override string CustomName
        {
            get
            {
                string name = this.device.BaseDevice.Info.DeviceName;
                return string.IsNullOrEmpty(name) ? base.CustomName : name;
            }
        }

        public bool BackupWillEncrypt
        {
            get { return this.device.BaseDevice.Info.BackupWillEncrypt; }
        }

        public bool FindMyiPhone
        {
            get { return this.device.BaseDevice.Info.FindMyiPhone; }
        }

        public bool PasswordProtected
        {
            get { return this.device.BaseDevice.Info.PasswordProtected; }
        }

        public string DeviceClassName
        {
            get { return this.device.BaseDevice.Info.DeviceClass; }
        }
    }

    /// <summary>
    /// One statistic of a content list.
    /// </summary>
    internal class IOSStatItem : ZALRELIN.Device.Backup.StatItem
    {
        public void Set(int count, long size)
        {
            this.Count = count;
            this.Size = size;
            this.IsDirtied = false;
        }
    }

    /// <summary>
    /// The counts of the device's content; Load reads every content list of the device.
    /// </summary>
    internal class IOSStatistics : IDataStatistics
    {
        private readonly IOSDevice device;
        private readonly IOSStatItem contacts = new IOSStatItem();
        private readonly IOSStatItem sms = new IOSStatItem();
        private readonly IOSStatItem renvatec = new IOSStatItem();
        private readonly IOSStatItem msg = new IOSStatItem();
        private readonly IOSStatItem appInfo = new IOSStatItem();
        private readonly IOSStatItem photos = new IOSStatItem();
        private readonly IOSStatItem musics = new IOSStatItem();
        private readonly IOSStatItem movies = new IOSStatItem();
        private readonly IOSStatItem calllog = new IOSStatItem();
        private readonly IOSStatItem events = new IOSStatItem();
        private readonly IOSStatItem playlists = new IOSStatItem();
        private readonly IOSStatItem medias = new IOSStatItem();
        private readonly IOSStatItem books = new IOSStatItem();
        private readonly IOSStatItem cameras = new IOSStatItem();
        private readonly IOSStatItem recordings = new IOSStatItem();
        private readonly IOSStatItem ringtones = new IOSStatItem();
        private readonly IOSStatItem userData = new IOSStatItem();
        private readonly IOSStatItem pictures = new IOSStatItem();
        private SyncState syncState = SyncState.Empty;
        private int syncVersion;

        public IOSStatistics(IOSDevice device)
        {
            this.device = device;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            this.syncState = SyncState.Pending;
            AsyncTask task = AsyncTask.NewTask("Load iOS statistics", this.DoLoad, null, completed, userState);
            task.Start();
            return task;
        }

        private bool DoLoad(AsyncTask task, object userState)
        {
            // One backup brings every database the counts are read from.
            bool ok = this.device.BackupSource.Prepare(task, IOSBackupSource.PersonalData);
            if (ok)
            {
                ok &= LoadList(task, (IMobileReadSync)this.device.ContactManager);
                this.contacts.Set(this.device.ContactManager.Contacts.Count, 0);
                ok &= LoadList(task, (IMobileReadSync)this.device.SmsManager);
                this.sms.Set(this.device.SmsManager.SMSCount, 0);
                this.msg.Set(this.device.SmsManager.SMSCount, 0);
                ok &= LoadList(task, (IMobileReadSync)this.device.CallManager);
                this.calllog.Set(this.device.CallManager.CallLog.Count, 0);
                ok &= LoadList(task, this.device.CalendarManager);
                this.events.Set(this.device.CalendarManager.Events.Count, 0);
            }
            ok &= LoadList(task, (IMobileReadSync)this.device.AppManager);
            long appSize = 0;
            foreach (IDeviceAppItem app in this.device.AppManager.Applications)
            {
                appSize += app.DataSize;
            }
            this.appInfo.Set(this.device.AppManager.Applications.Count, appSize);
            this.syncState = ok ? SyncState.Completed : SyncState.Failed;
            this.syncVersion++;
            return ok;
        }

        private static bool LoadList(AsyncTask task, IMobileReadSync list)
        {
            return task.ExecuteTask(list.Load(null, null));
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public IStatItem Contacts { get { return this.contacts; } }
        public IStatItem Sms { get { return this.sms; } }
        public IStatItem RENVATEC { get { return this.renvatec; } }
        public IStatItem Msg { get { return this.msg; } }
        public IStatItem AppInfo { get { return this.appInfo; } }
        public IStatItem Photos { get { return this.photos; } }
        public IStatItem Musics { get { return this.musics; } }
        public IStatItem Movies { get { return this.movies; } }
        public IStatItem Calllog { get { return this.calllog; } }
        public IStatItem Events { get { return this.events; } }
        public IStatItem Playlists { get { return this.playlists; } }
        public IStatItem Medias { get { return this.medias; } }
        public IStatItem Books { get { return this.books; } }
        public IStatItem Cameras { get { return this.cameras; } }
        public IStatItem Recordings { get { return this.recordings; } }
        public IStatItem Ringtones { get { return this.ringtones; } }
        public IStatItem UserData { get { return this.userData; } }
        public IStatItem Pictures { get { return this.pictures; } }
    }

    /// <summary>
    /// The device's media folder (the AFC root) by path.
    /// </summary>
    internal class IOSDeviceFileManager : IFileManager, IDevicePath
    {
        private readonly AMDevice device;

        public IOSDeviceFileManager(AMDevice device)
        {
            this.device = device;
        }

        private AFCFileService Service
        {
            get { return ServiceOf(this.device); }
        }

        /// <summary>
        /// The device's AFC service; a device not connected has none.
        /// </summary>
        internal static AFCFileService ServiceOf(AMDevice device)
        {
            AFCFileService service = device.FileService;
            if (service == null)
            {
                throw new MobileIOException("The device is not connected.");
            }
            return service;
        }

        public IDevicePath Path
        {
            get { return this; }
        }

        public char DirectorySeparatorChar
        {
            get { return '/'; }
        }

        public string Combine(string path1, string path2)
        {
            return UnixPathUtilsBase.Instance.Combine(path1, path2);
        }

        public Stream Open(string deviceFile, FileStreamAccess access, FileOptions options)
        {
            return this.Service.Open(deviceFile, access, options);
        }

        public IAsyncTask GetFile(string deviceFile, IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return this.Service.GetFile(deviceFile, storage, completed, userState);
        }

        public IAsyncTask PutFile(string deviceFile, IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return this.Service.PutFile(deviceFile, source, completed, userState);
        }
    }

    /// <summary>
    /// The device's screenshot service (DeviceLink framing): a ScreenShotRequest is answered
    /// with the screen as TIFF data.
    /// </summary>
    internal class ScreenshotService : Service
    {
        public const string ServiceName = "com.apple.mobile.screenshotr";

        public ScreenshotService(AMDevice device)
            : base(device, ServiceName)
        {
        }

        public byte[] TakeScreenshot()
        {
            NSArray message;
            if (!this.ReceivePacket(out message) || message == null || message.Count < 2 || (message[0] as string) != "DLMessageVersionExchange")
            {
                return null;
            }
            if (!this.SendBinaryPacket("DLMessageVersionExchange", "DLVersionsOk", message[1]))
            {
                return null;
            }
            if (!this.ReceivePacket(out message) || message == null || message.Count < 1 || (message[0] as string) != "DLMessageDeviceReady")
            {
                return null;
            }
            NSDictionary request = new NSDictionary();
            request["MessageType"] = "ScreenShotRequest";
            if (!this.SendBinaryPacket("DLMessageProcessMessage", request))
            {
                return null;
            }
            if (!this.ReceivePacket(out message) || message == null || message.Count < 2)
            {
                return null;
            }
            NSDictionary reply = message[1] as NSDictionary;
            if (reply == null || reply.TryGetString("MessageType") != "ScreenShotReply")
            {
                return null;
            }
            return reply.TryGetValue("ScreenShotData", (byte[])null);
        }
    }
}
