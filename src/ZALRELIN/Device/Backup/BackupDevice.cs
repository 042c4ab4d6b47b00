/*
 * Presents a backup archive to the rest of the program through the IMobileDevice interface, so a
 * backup can be read the way a phone is. Both constructors only build a Connection, either from a
 * path, password and mode or from an ArchiveInfo that is already open. Every other member reaches
 * the archive through that connection. Content managers are created on demand with this device as
 * their owner, which lets them come back to Archive and Connection. Dispose releases the file
 * manager, if one was made, and then the connection; the finalizer path releases nothing.
 */
using System;

using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Backup.Archive;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// Presents a backup archive as a mobile device; each manager is created lazily on first access
    /// and then reused.
    /// </summary>
    internal class BackupDevice : IMobileDevice
    {
        /// <summary>
        /// Set by each constructor and never reassigned, so other members and Dispose read it
        /// without a null check.
        /// </summary>
        private Connection connection;

        /// <summary>
        /// Cache for the DeviceInfo wrapper; it stays null until DeviceInfo is first read.
        /// </summary>
        private DeviceInfo deviceInfo;

        private Statistics statistics;

        private StorageSpaceInfos storageSpaceInfos;

        /// <summary>
        /// Each manager field stays null until its property is first read. After that the field
        /// holds the one instance that every later read returns.
        /// </summary>
        private FileManager fileManager;
        private PhotoManager photoManager;
        private VideoManager videoManager;
        private AppManager appManager;
        private CalllogManager callLogManager;
        private ContactManager contactManager;
        private SMSManager smsManager;
        private MusicManager musicManager;
        private CalendarManager calendarManager;
        private RingtoneManager ringtoneManager;
        private NotesManager notesManager;
        private BookmarkManager bookmarkManager;
        private RecordingManager voiceMemoManager;
        private VoicemailManager voicemailManager;
        private ReminderManager remindersMangaer;
        private AppDocumentManager appDocumentManager;

        private BrowserHistoryManager browserHistoryManager;

        private AlarmClockManager alarmClockManager;

        private BlockedListManager blockedListManager;

        private WeChatManager wechatManager;

        private DeviceSettingManager settingManager;

        /// <summary>
        /// Passes this device to the connection along with path, password and mode; nothing else is
        /// set up until a member is read.
        /// </summary>
        public BackupDevice(string path, string password, BackupRestoreMode mode)
        {
            this.connection = new Connection(this, path, password, mode);
        }

        /// <summary>
        /// Wraps an ArchiveInfo the caller already has. Unlike the path constructor, this one does
        /// not pass the device itself to Connection.
        /// </summary>
        public BackupDevice(ArchiveInfo archiveInfo, BackupRestoreMode mode)
        {
            this.connection = new Connection(archiveInfo, mode);
        }

        /// <summary>
        /// The finalizer releases nothing itself, because managed members are only disposed when
        /// disposing is true.
        /// </summary>
        ~BackupDevice()
        {
            Dispose(false);
        }

        /// <summary>
        /// GC.SuppressFinalize runs after disposal, so the finalizer is skipped; it would only call
        /// Dispose(false), which does nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The file manager is disposed before the connection, since it reads through the archive
        /// that the connection owns.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Null when the file manager was never requested, because it is created lazily.
                if (fileManager != null)
                    fileManager.Dispose();

                connection.Dispose();
            }
        }

        /// <summary>
        /// Connects with the Idle target status, no window handle (IntPtr.Zero), default options
        /// and no callback or user state, since the result is taken by waiting.
        /// </summary>
        public bool Connect()
        {
            // Blocks until the connect task is done and returns its result.
            return connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone();
        }

        /// <summary>
        /// Passes no completion callback and no user state.
        /// </summary>
        public void DisConnect()
        {
            connection.DisConnect(null, null);
        }

        /// <summary>
        /// An archive has no screen, so no screenshot is available.
        /// </summary>
        public System.Drawing.Bitmap GetScreenshot()
        {
            return null;
        }

        /// <summary>
        /// Always reported as present, since storage is the archive itself.
        /// </summary>
        public bool IsStorageExists
        {
            get { return true; }
        }

        /// <summary>
        /// Explicit interface member that returns the same Connection object as the public
        /// property, typed as IDeviceConnection.
        /// </summary>
        IDeviceConnection IMobileDevice.Connection
        {
            get { return this.connection; }
        }

        public Connection Connection
        {
            get { return this.connection; }
        }

        public DeviceInfo DeviceInfo
        {
            get
            {
                // Built on first use from the connection's device info, so the connection must be
                // set up before this is read.
                if (this.deviceInfo == null)
                    this.deviceInfo = new DeviceInfo(this, this.connection.DeviceInfo);

                return this.deviceInfo;
            }
        }

        IDeviceInfo IMobileDevice.DeviceInfo
        {
            get { return this.DeviceInfo; }
        }

        /// <summary>
        /// Returns null instead of throwing, unlike MediaManager, WhatsappManager and
        /// AppListManager, so callers must handle a null result.
        /// </summary>
        public IDaemonManager DaemonManager
        {
            get { return null; }
        }

        /// <summary>
        /// Lists the content kinds this device offers; WhatsApp, media library and app list are
        /// left out and their properties throw NotSupportedException.
        /// </summary>
        public DeviceCapacitabilities Capacitabilities
        {
            get
            {
                // The flags are joined with bitwise OR. VoiceMemo and Recording are both set, and
                // the single RecordingManager property serves both. Settings here corresponds to
                // the Settings property below.
                return   DeviceCapacitabilities.Music
                       | DeviceCapacitabilities.Apps
                       | DeviceCapacitabilities.Callog
                       | DeviceCapacitabilities.Contact
                       | DeviceCapacitabilities.Photo
                       | DeviceCapacitabilities.SMS
                       | DeviceCapacitabilities.Video
                       | DeviceCapacitabilities.Settings
                       | DeviceCapacitabilities.Calendar
                       | DeviceCapacitabilities.Ringtone
                       | DeviceCapacitabilities.Notes
                       | DeviceCapacitabilities.Bookmark
                       | DeviceCapacitabilities.VoiceMemo | DeviceCapacitabilities.Recording
                       | DeviceCapacitabilities.Voicemail
                       | DeviceCapacitabilities.Reminders
                       | DeviceCapacitabilities.AppDocuments
                       | DeviceCapacitabilities.AlarmsClock
                       | DeviceCapacitabilities.BrowserHistory | DeviceCapacitabilities.Blocked
                       ;
            }
        }

        public DeviceSettingManager Settings
        {
            get
            {
                // Lazy creation: the manager receives this device and is cached. Repeated reads
                // therefore return the same instance, and any state it has loaded is kept for the
                // device's lifetime.
                if (this.settingManager == null)
                    this.settingManager = new DeviceSettingManager(this);

                return settingManager;
            }
        }

        IDeviceSettings IMobileDevice.Settings
        {
            get { return this.Settings; }
        }

        public IDataStatistics Statistics
        {
            get
            {
                // Statistics is built the same way, with this device as owner, and reused on every
                // later read.
                if (this.statistics == null)
                    this.statistics = new Statistics(this);

                return this.statistics;
            }
        }

        public IStorageSpaceInfos StorageInfos
        {
            get
            {
                if (this.storageSpaceInfos == null)
                    this.storageSpaceInfos = new StorageSpaceInfos(this);

                return this.storageSpaceInfos;
            }
        }

        /// <summary>
        /// Internal and typed as the concrete class so code in this assembly, Dispose included, can
        /// reach FileManager members; the interface view below returns this same instance.
        /// </summary>
        internal FileManager FileManager
        {
            get
            {
                if (fileManager == null)
                    fileManager = new FileManager(this);

                return this.fileManager;
            }
        }

        /// <summary>
        /// Going through the FileManager property means interface callers also trigger lazy
        /// creation, so Dispose sees the instance whichever route made it.
        /// </summary>
        IFileManager IMobileDevice.FileManager
        {
            get { return this.FileManager; }
        }

        public IContactManager ContactManager
        {
            get
            {
                // The contact manager is created on first read and then reused; the SMS, photo,
                // music, video and app managers below follow the same pattern.
                if (this.contactManager == null)
                    this.contactManager = new ContactManager(this);

                return this.contactManager;
            }
        }

        public ISmsManager SmsManager
        {
            get
            {
                if (this.smsManager == null)
                    this.smsManager = new SMSManager(this);

                return this.smsManager;
            }
        }

        public IPhotoManager PhotoManager
        {
            get
            {
                if (this.photoManager == null)
                    this.photoManager = new PhotoManager(this);

                return this.photoManager;
            }
        }

        public IMusicManager MusicManager
        {
            get
            {
                if (this.musicManager == null)
                    this.musicManager = new MusicManager(this);

                return this.musicManager;
            }
        }

        public IVideoManager VideoManager
        {
            get
            {
                if (this.videoManager == null)
                    this.videoManager = new VideoManager(this);

                return this.videoManager;
            }
        }

        public IAppManager AppManager
        {
            get
            {
                if (this.appManager == null)
                    this.appManager = new AppManager(this);

                return this.appManager;
            }
        }

        /// <summary>
        /// Not available for backups; callers must check Capacitabilities before use.
        /// </summary>
        public IMediaLibManager MediaManager
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public ICallManager CallManager
        {
            get
            {
                // Cached in callLogManager, the field behind the ICallManager property.
                if (this.callLogManager == null)
                    this.callLogManager = new CalllogManager(this);

                return this.callLogManager;
            }
        }

        public IBlockedListManager BlockedListManager
        {
            get
            {
                if (this.blockedListManager == null)
                    this.blockedListManager = new BlockedListManager(this);

                return this.blockedListManager;
            }
        }

        public ICalendarManager CalendarManager
        {
            get
            {
                if (this.calendarManager == null)
                    this.calendarManager = new CalendarManager(this);

                return this.calendarManager;
            }
        }

        public IRingtoneManager RingtoneManager
        {
            get
            {
                if (this.ringtoneManager == null)
                    this.ringtoneManager = new RingtoneManager(this);

                return this.ringtoneManager;
            }
        }

        public INotesManager NotesManager
        {
            get
            {
                if (this.notesManager == null)
                    this.notesManager = new NotesManager(this);

                return this.notesManager;
            }
        }

        public IBrowserMarkManager BrowserMarkManager
        {
            get
            {
                if (this.bookmarkManager == null)
                    this.bookmarkManager = new BookmarkManager(this);

                return this.bookmarkManager;
            }
        }

        public IBrowserHistoryManager BrowserHistoryManager
        {
            get
            {
                if (this.browserHistoryManager == null)
                    this.browserHistoryManager = new BrowserHistoryManager(this);

                return this.browserHistoryManager;
            }
        }

        public IRecordingManager RecordingManager
        {
            get
            {
                // The RecordingManager instance is kept in voiceMemoManager and returned for every
                // later read.
                if (this.voiceMemoManager == null)
                    this.voiceMemoManager = new RecordingManager(this);

                return this.voiceMemoManager;
            }
        }

        public IVoicemailManager VoicemailManager
        {
            get
            {
                if (this.voicemailManager == null)
                    this.voicemailManager = new VoicemailManager(this);

                return this.voicemailManager;
            }
        }

        public IReminderManager ReminderManager
        {
            get
            {
                // The ReminderManager instance is kept in remindersMangaer.
                if (this.remindersMangaer == null)
                    this.remindersMangaer = new ReminderManager(this);

                return this.remindersMangaer;
            }
        }

        public IAppDocumentManager AppDocumentManager
        {
            get
            {
                if (this.appDocumentManager == null)
                    this.appDocumentManager = new AppDocumentManager(this);

                return this.appDocumentManager;
            }
        }

        /// <summary>
        /// Throws on every read, so no WhatsApp manager is ever created for a backup.
        /// </summary>
        public IWhatsappManager WhatsappManager
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public IWeChatManager WeChatManager
        {
            get
            {
                // Created like the other managers, with this device as owner.
                if (this.wechatManager == null)
                    this.wechatManager = new WeChatManager(this);

                return this.wechatManager;
            }
        }

        /// <summary>
        /// Managers reach the archive through the connection rather than holding it themselves.
        /// </summary>
        internal ArchiveInfo Archive
        {
            // Read from the connection on every call and never cached, so it always returns
            // whatever archive the connection holds at that moment.
            get { return this.connection.Archive; }
        }

        public IAlarmClockManager AlarmManager
        {
            get
            {
                // Created on first read and reused afterwards.
                if (this.alarmClockManager == null)
                    this.alarmClockManager = new AlarmClockManager(this);

                return this.alarmClockManager;
            }
        }

        /// <summary>
        /// Throws on every read; apps in a backup are reached through AppManager, which is the
        /// route the Apps flag refers to.
        /// </summary>
        public IAppListManager AppListManager
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
