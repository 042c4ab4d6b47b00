/*
 * Wraps an Android device connection as a mobile device. The constructor subscribes to connection
 * and session events and builds the session manager, the device info and the statistics; every
 * other manager is created on first property access and cached in a private field. When the
 * connection reports a final connect with Online status, an ADB or Wi-Fi connect task runs through
 * the event's task object, chosen by the connection's ADB support, and the task's status is
 * written back to the event. A lost connection marks created managers dirty through Reset. Dispose
 * unsubscribes, resets a smaller set of managers and disposes the session manager. Session
 * heartbeats drive the restore-mode check, and capabilities and screenshots are derived from the
 * connection mode, the Android version and the device model.
 */
using System;

using System.Drawing;
using System.Drawing.Imaging;

using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Data;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Implements the device contract together with the restore-mode, keep-alive and reset-sync
    /// contracts, so a single instance is handed out under each of these interfaces.
    /// </summary>
    internal class AndroidDevice : IMobileDevice, IDisposable, IMobileRestoreMode, IMobileKeepAliveMode, IMobileResetSync
    {
        public const int DefaultTimeout = 60000;
        public AndroidDevice(IAndroidDeviceConnection connection)
        {
            this.connection = connection;
            // Removing OnLosted before adding it leaves exactly one Losted subscription even if
            // the handler was already attached; the other handlers are added without this guard.
            connection.Losted -= OnLosted;
            connection.Losted += OnLosted;
            connection.FinalConnection += OnFinalConnect;


            connection.DisConnected += OnDisConnected;

            // The session manager is created here rather than lazily, because its Session must
            // exist before the heartbeat, begin and disconnect handlers can be attached to it.
            this.sessionMgr = new SessionManager(connection);
            this.sessionMgr.Session.HeartCheck += OnSessionHeartCheck;
            this.sessionMgr.Session.BeginSession += OnBeginSession;
            this.sessionMgr.Session.DisConnected += OnSessionDisConnected;

            // Device info wraps the connection's own device info and is created eagerly, since
            // Capacitabilities and GetScreenshot read it without a null check.
            this.deviceInfo = new AndroidDeviceInfo(this, connection.DeviceInfo);
            this.statistics = new Statistics(this);
        }

        ~AndroidDevice()
        {
            // The finalizer passes false, so nothing is unsubscribed or disposed on that path; all
            // cleanup is done only from an explicit Dispose call.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected void Dispose(bool disposing)
        {
            // The handlers are detached before ResetAll, so a Losted event raised during teardown
            // cannot call Reset on objects that are being reset. The session event handlers are
            // not detached here; the session manager is disposed last.
            if (disposing)
            {
                this.connection.Losted -= OnLosted;
                this.connection.FinalConnection -= OnFinalConnect;
                this.connection.DisConnected -= OnDisConnected;
                this.ResetAll();
                this.sessionMgr.Dispose();
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private void OnFinalConnect(object sender, DeviceConnectionEventArgs e)
        {
            // Only a transition to Online is handled; for any other target status the event's
            // Status and Task are left untouched.
            if (e.ToStatus == DeviceConnectionToStatus.Online)
            {
                if (this.connection.IsSupportADB)
                {
                    ADBConnect(sender, e);
                }
                else
                {
                    WiFiConnect(sender, e);
                }
            }
        }

        private void ADBConnect(object sender, DeviceConnectionEventArgs e)
        {
            //
            // 初始化Session
            //
            ADBConnectTask task = new ADBConnectTask(this, connection);
            // The task's Status is read right after ExecuteTask returns and copied into e.Status,
            // which is how the outcome reaches the code that raised FinalConnection. After this,
            // the ADB path also starts the daemon update; the Wi-Fi path does not.
            e.Task.ExecuteTask(task);
            e.Status = task.Status;

            // start update task
            daemonManager.StartUpdateMGADaemon();
        }

        private void WiFiConnect(object sender, DeviceConnectionEventArgs e)
        {
            //
            // 初始化Session
            //
            WiFiConnectTask task = new WiFiConnectTask(this, connection);
            e.Task.ExecuteTask(task);
            e.Status = task.Status;
        }

        private void OnBeginSession(object sender, EventArgs e)
        {
        }

        private void OnLosted(object sender, EventArgs e)
        {
            // Marks cached data dirty instead of discarding managers, so references that callers
            // already hold stay the same instances after the device comes back.
            this.Reset();
        }

        private void OnDisConnected(object sender, EventArgs e)
        {
            // The two disconnect handlers work as a pair: a connection disconnect closes the
            // command session, and a session disconnect here in turn disconnects the connection.
            this.sessionMgr.CloseCommandSession();
        }
        private void OnSessionDisConnected(object sender, EventArgs e)
        {
            this.connection.DisConnect();
        }

        private void OnSessionHeartCheck(object sender, EventArgs e)
        {
            // Each session heartbeat re-runs the restore-mode check, so the daemon restart or the
            // exit from restore mode is retried on every beat for as long as the conditions hold.
            this.OnRestoreModeHeart(sender);
        }

        /// <summary>
        /// Used only by Dispose. It calls Reset on eleven objects, fewer than Reset marks dirty;
        /// the notes, bookmark, alarm, ringtone, app list, recording, voicemail, reminder, app
        /// document and settings managers are left as they are.
        /// </summary>
        private void ResetAll()
        {
            if (this.deviceInfo != null) this.deviceInfo.Reset();
            if (photoMgr != null) photoMgr.Reset();
            if (musicMgr != null) musicMgr.Reset();
            if (movieMgr != null) movieMgr.Reset();
            if (contactMgr != null) contactMgr.Reset();
            if (smsMgr != null) smsMgr.Reset();
            if (appMgr != null) appMgr.Reset();
            if (callLogMgr != null) callLogMgr.Reset();
            if (calendarMgr != null) calendarMgr.Reset();
            if (storageInfos != null) storageInfos.Reset();
            if (statistics != null) statistics.Reset();
        }

        /// <summary>
        /// Marks twenty-one objects dirty. Each is null-checked because most are created lazily, so
        /// a Reset never forces a manager into existence. The file, media, blocked-list, daemon,
        /// keep-alive and restore managers are not touched.
        /// </summary>
        public void Reset()
        {
            if (this.deviceInfo != null) this.deviceInfo.MarkDirty();
            if (photoMgr != null) photoMgr.MarkDirty();
            if (musicMgr != null) musicMgr.MarkDirty();
            if (movieMgr != null) movieMgr.MarkDirty();
            if (contactMgr != null) contactMgr.MarkDirty();
            if (smsMgr != null) smsMgr.MarkDirty();
            if (appMgr != null) appMgr.MarkDirty();
            if (callLogMgr != null) callLogMgr.MarkDirty();
            if (calendarMgr != null) calendarMgr.MarkDirty();
            if (storageInfos != null) storageInfos.MarkDirty();
            if (statistics != null) statistics.MarkDirty();
            if (this.reminderManager != null) this.reminderManager.MarkDirty();

            if (this.notesManager != null) this.notesManager.MarkDirty();
            if (this.bookmarkManager != null) this.bookmarkManager.MarkDirty();
            if (this.alarmclockMgr != null) this.alarmclockMgr.MarkDirty();
            if (this.ringtoneManager != null) this.ringtoneManager.MarkDirty();
            if (this.appListManager != null) this.appListManager.MarkDirty();
            if (this.recordingManager != null) this.recordingManager.MarkDirty();
            if (this.voicemailManager != null) this.voicemailManager.MarkDirty();

            if (this.appDocumentManager != null) this.appDocumentManager.MarkDirty();
            if (this.settingsMgr != null) this.settingsMgr.MarkDirty();
        }

        private void OnRestoreModeHeart(Object sender)
        {
            // The check is skipped entirely unless the restore or keep-alive manager reports its
            // mode as active.
            if (this.IsRestoreMode)
            {
                if (this.connection.IsOnline)
                {
                    // we need restart mg_daemon
                    if (this.connection.IsSupportADB)
                    {
                        // Any exception from restarting the daemon is swallowed so that one failed
                        // attempt does not break heartbeat handling; the next heartbeat tries
                        // again.
                        try
                        {
                            this.DaemonManager.Start(null, null);
                        }
                        catch (Exception) { }
                    }
                }
                else
                {
                    // Once the connection is no longer online, restore mode is left with a false
                    // argument instead of restarting the daemon.
                    this.RestoreManager.LeaveRestoreMode(false);
                }
            }
        }

        public IAsyncTask ResetFactory(SyncCompletedHandler completed, object userState)
        {
            // Throws InvalidOperationException for any status other than Online, so the factory
            // reset task is only created for an online device; otherwise the returned task comes
            // from OthersOperator with a null second argument.
            if (connection.Status != DeviceConnectionStatus.Online)
                throw new InvalidOperationException("Only online device can be reset");
            return OthersOperator.ResetFactory(this.Session, null, completed, userState);
        }

        public bool IsStorageExists
        {
            get
            {
                // The internal card is checked first, and the external card only when the internal
                // card is absent or has Total 0. Example: Card.Total 0 and ExternalCard.Total 32
                // gives true; both null gives false.
                bool isExists = false;
                if (this.StorageInfos.Card != null) isExists = this.StorageInfos.Card.Total > 0;
                if (!isExists && this.storageInfos.ExternalCard != null)
                    isExists = this.StorageInfos.ExternalCard.Total > 0;

                return isExists;
            }
        }

        public bool IsRestoreMode
        {
            get
            {
                // The two managers are read through their fields, so checking the mode never
                // creates them; a manager that does not exist yet counts as not active.
                bool isRestoreMode = false;
                if (this.restoreManager != null)
                {
                    isRestoreMode |= restoreManager.InRestoreMode;
                }

                if (this.keepAliveManager != null)
                {
                    isRestoreMode |= keepAliveManager.InKeepAliveMode;
                }
                return isRestoreMode;
            }
        }

        public Bitmap GetScreenshot()
        {
            // Returns null without ADB support, and also when the capture throws, because that
            // exception is swallowed and bmp stays null.
            if (!this.connection.IsSupportADB)
                return null;

            Screenshot screenShot = new Screenshot(this.deviceInfo.PSN);
            Bitmap bmp = null;
            try
            {
                bmp = screenShot.GetScreenshot();
            }
            catch { }

            if (bmp != null)
            {
                // The model is lower-cased, so the substring checks below ignore case. RotateFlip
                // changes the bitmap in place.
                string model = this.deviceInfo.Model.ToLower();
                if (model.Contains("a500"))
                {
                    // An "a500" model is turned 90 degrees only, whatever its shape, and skips
                    // every other rule below.
                    bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                else
                {

                    if (model.Contains("v880") || model.Contains("p7500"))
                    {
                        // "v880" and "p7500" models are first turned 180 degrees and can still
                        // receive the landscape rotation below, so a landscape v880 capture ends
                        // up turned 180 and then 90 degrees.
                        bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    }

                    // Landscape and square captures are turned upright: 270 degrees for "p1000",
                    // 90 for every other model. Example: an 800x480 capture becomes 480x800, while
                    // a 480x800 capture is left as it is.
                    if (bmp.Width >= bmp.Height)
                    {
                        if (model.Contains("p1000"))
                        {
                            bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        }
                        else
                        {
                            bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        }
                    }
                }
            }

            return bmp;
        }

        internal void CloseCommandSession()
        {
            this.sessionMgr.CloseCommandSession();
        }

        #region IMobileDevice

        /// <summary>
        /// The explicit interface members return the same cached objects as the typed public
        /// properties, so both views always share one instance.
        /// </summary>
        IDeviceConnection IMobileDevice.Connection { get { return this.connection; } }

        public IAndroidDeviceConnection Connection { get { return this.connection; } }

        public AndroidDeviceInfo DeviceInfo { get { return this.deviceInfo; } }
        IDeviceInfo IMobileDevice.DeviceInfo { get { return this.deviceInfo; } }

        public DaemonManager DaemonManager
        {
            get
            {
                // Created on first access and cached; every later call returns the same instance.
                // The same lazy pattern is used by the manager properties below.
                if (daemonManager == null) daemonManager = new DaemonManager(this);
                return daemonManager;
            }
        }

        IDaemonManager IMobileDevice.DaemonManager { get { return this.DaemonManager; } }

        public DeviceCapacitabilities Capacitabilities
        {
            get
            {
                // The base set applies to every connection; the steps below can only add flags,
                // except the Samsung step, which clears one.
                DeviceCapacitabilities ret = DeviceCapacitabilities.A_USB
                    | DeviceCapacitabilities.A_BLOCKEDLIST
                    | DeviceCapacitabilities.A_CALENDAR
                    | DeviceCapacitabilities.A_CONTACT
                    | DeviceCapacitabilities.A_SMS
                    | DeviceCapacitabilities.A_APP
                    | DeviceCapacitabilities.F_CALLGROUP
                    | DeviceCapacitabilities.F_MULTIACCOUNT;
                // Local connections also get contact group deletion, the music, photo and video
                // counts, and MRU deletion.
                if (this.connection.IsLocalConnection)
                {
                    ret = ret
                        | DeviceCapacitabilities.F_CONTACTGRPDEL
                        | DeviceCapacitabilities.A_MUSICCOUNT
                        | DeviceCapacitabilities.A_PHOTOCOUNT
                        | DeviceCapacitabilities.A_VIDEOCOUNT
                        | DeviceCapacitabilities.A_DELETEMRU;
                }

                // Contact search is added only when the reported Android version code is at or
                // above the JELLYBEAN constant.
                if (deviceInfo.AndroidVersionCode >= ZALRELINAndroidVer.JELLYBEAN)
                {
                    ret = ret
                        | DeviceCapacitabilities.F_SEARCHCONTACT;
                }

                // filter some capacitabilities
                if (deviceInfo.IsSamsung)
                {
                    // samsung auto complete num won't be synced correct, so filter this option
                    ret = ret & ~(DeviceCapacitabilities.F_CONTACT_AUTOCOMPLETE);
                }

                if (this.connection.Mode == DeviceConnectionMode.USB)
                {
                    // In USB mode the connection's device info is read as IUSBDeviceBaseInfo, and
                    // A_WPD is added only when its device node has a WPD node.
                    IUSBDeviceBaseInfo baseInfo = connection.DeviceInfo as IUSBDeviceBaseInfo;
                    IDeviceNodeInfo deviceNode = baseInfo.DeviceNode.WpdNode;
                    if (deviceNode != null)
                    {
                        ret |= (DeviceCapacitabilities.A_WPD);
                    }
                }

                // Example: an ADB-capable, non-local, pre-JELLYBEAN, non-Samsung device over Wi-Fi
                // gets the eight base flags plus F_PLAYME.
                if (this.connection.IsSupportADB) ret |= DeviceCapacitabilities.F_PLAYME;
                return ret;
            }
        }
        public SessionManager SessionMgr { get { return this.sessionMgr; } }
        /// <summary>
        /// Shortcut to the session that is owned by the session manager; it is the session passed
        /// to the factory reset operation.
        /// </summary>
        public ZALRELIN.Device.Android.Protocols.Session Session { get { return this.sessionMgr.Session; } }



        internal bool SupportStreamMode { get { return this.daemonManager.SupportStreamMode; } }

        IStorageSpaceInfos IMobileDevice.StorageInfos { get { return StorageInfos; } }

        public string SDCardRoot { get { return this.StorageInfos.SDCardRoot; } }
        public string SDCardRootTransfer
        {
            // The transfer folder is the "itransfer" subfolder under the storage root, joined with
            // Path.Combine, so it follows SDCardRoot whenever that value changes.
            get { return Path.Combine(this.StorageInfos.SDCardRoot, "itransfer"); }
        }

        public StorageSpaceInfos StorageInfos
        {
            get
            {
                if (storageInfos == null)
                {
                    storageInfos = new StorageSpaceInfos(this);
                }
                return storageInfos;
            }
        }

        public Statistics Statistics
        {
            // Statistics is already created in the constructor, so this null check only matters if
            // the field is cleared elsewhere.
            get { if (statistics == null) statistics = new Statistics(this); return statistics; }
        }
        IDataStatistics IMobileDevice.Statistics { get { return this.Statistics; } }

        public IDeviceSettings Settings
        {
            get
            {
                // The settings manager is created on demand, and after that Reset marks it dirty
                // along with the other data managers.
                if (this.settingsMgr == null) this.settingsMgr = new DeviceSettingManager(this);
                return this.settingsMgr;
            }
        }

        public FileManager2 FileManager
        {
            get
            {
                if (fileMgr == null) fileMgr = new FileManager2(this);
                return fileMgr;
            }
        }
        IFileManager IMobileDevice.FileManager { get { return this.FileManager; } }

        public IAppManager AppManager
        {
            get
            {
                if (appMgr == null) appMgr = new AppManager(this);
                return appMgr;
            }
        }

        public ContactManager ContactManager
        {
            get
            {
                if (contactMgr == null) contactMgr = new ContactManager(this);
                return contactMgr;
            }
        }
        IContactManager IMobileDevice.ContactManager { get { return this.ContactManager; } }

        public SMSManager SmsManager
        {
            get
            {
                if (smsMgr == null) smsMgr = new SMSManager(this);
                return smsMgr;
            }
        }
        ISmsManager IMobileDevice.SmsManager { get { return this.SmsManager; } }

        public IPhotoManager PhotoManager
        {
            get
            {
                if (photoMgr == null) photoMgr = new PhotoManager(this);
                return photoMgr;
            }
        }
        IMusicManager IMobileDevice.MusicManager { get { return MusicManager; } }

        public MusicManager MusicManager
        {
            get
            {
                if (musicMgr == null) musicMgr = new MusicManager(this);
                return musicMgr;
            }
        }

        public IVideoManager VideoManager
        {
            get
            {
                if (movieMgr == null) movieMgr = new VideoManager(this);
                return movieMgr;
            }
        }

        public IMediaLibManager MediaManager
        {
            get
            {
                if (this.mediaManager == null) this.mediaManager = new MediaManager(this);
                return this.mediaManager;
            }
        }

        ICalendarManager IMobileDevice.CalendarManager { get { return this.CalendarManager; } }

        public CalendarManager CalendarManager
        {
            get
            {
                if (calendarMgr == null) calendarMgr = new CalendarManager(this);
                return calendarMgr;
            }
        }

        public ICallManager CallManager
        {
            get
            {
                if (callLogMgr == null) callLogMgr = new CallManager(this);
                return callLogMgr;
            }
        }

        public IBlockedListManager BlockedListManager
        {
            get
            {
                if (blockedListManager == null) blockedListManager = new BlockedListManager(this);
                return blockedListManager;
            }
        }

        public IRingtoneManager RingtoneManager
        {
            get { if (this.ringtoneManager == null) this.ringtoneManager = new RingtoneManager(this); return this.ringtoneManager; }
        }

        public IBrowserMarkManager BrowserMarkManager
        {
            get
            {
                if (this.bookmarkManager == null) this.bookmarkManager = new BookmarkManager(this);
                return this.bookmarkManager;
            }
        }

        /// <summary>
        /// Always throws NotSupportedException, so callers must not read browser history from an
        /// Android device.
        /// </summary>
        public IBrowserHistoryManager BrowserHistoryManager
        {
            get { throw new NotSupportedException(); }
        }

        public INotesManager NotesManager
        {
            // Notes, recordings, voicemail, reminders and app documents all follow the same
            // create-on-first-read pattern and are included in Reset.
            get { if (this.notesManager == null) this.notesManager = new NotesManager(this); return this.notesManager; }
        }

        public IRecordingManager RecordingManager
        {
            get { if (this.recordingManager == null) this.recordingManager = new RecordingManager(this); return this.recordingManager; }
        }

        public IVoicemailManager VoicemailManager
        {
            get { if (this.voicemailManager == null) this.voicemailManager = new VoicemailManager(this); return this.voicemailManager; }
        }

        public IReminderManager ReminderManager
        {
            get { if (this.reminderManager == null) this.reminderManager = new ReminderManager(this); return this.reminderManager; }
        }

        public IAppDocumentManager AppDocumentManager
        {
            get { if (this.appDocumentManager == null) this.appDocumentManager = new AppDocumentManager(this); return this.appDocumentManager; }
        }

        public IMobileKeepAliveManager KeepAliveManager
        {
            get
            {
                // Once created, the keep-alive manager feeds IsRestoreMode through its
                // InKeepAliveMode flag.
                if (this.keepAliveManager == null) this.keepAliveManager = new KeepAliveManager(this);
                return this.keepAliveManager;
            }
        }

        public RestoreManager RestoreManager
        {
            // The restore manager is used both by the heartbeat check, which can call
            // LeaveRestoreMode, and by IsRestoreMode through its InRestoreMode flag.
            get { if (this.restoreManager == null) this.restoreManager = new RestoreManager(this); return this.restoreManager; }
        }
        IMobileRestoreManager IMobileRestoreMode.RestoreManager
        {
            get { return this.RestoreManager; }
        }

        /// <summary>
        /// Both messaging manager properties always throw NotSupportedException on this device
        /// type.
        /// </summary>
        public IWhatsappManager WhatsappManager { get { throw new NotSupportedException(); } }
        public IWeChatManager WeChatManager { get { throw new NotSupportedException(); } }
        public IAlarmClockManager AlarmManager
        {
            get { if (this.alarmclockMgr == null) this.alarmclockMgr = new AlarmClockManager(this); return this.alarmclockMgr; }
        }
        public IAppListManager AppListManager
        {
            get { if (this.appListManager == null) this.appListManager = new AppListManager(this); return this.appListManager; }
        }
        #endregion

        /// <summary>
        /// Set once in the constructor and never replaced; every event subscription and status
        /// check in this class goes through it.
        /// </summary>
        private IAndroidDeviceConnection connection;

        // managers
        private DaemonManager daemonManager;
        private AndroidDeviceInfo deviceInfo;
        /// <summary>
        /// Of the manager fields, only the session manager, the device info and the statistics are
        /// assigned in the constructor; all others stay null until their property is first read.
        /// </summary>
        private SessionManager sessionMgr;
        private PhotoManager photoMgr;
        private MusicManager musicMgr;
        private VideoManager movieMgr;
        private ContactManager contactMgr;
        private SMSManager smsMgr;
        private FileManager2 fileMgr;
        private AppManager appMgr;
        private CallManager callLogMgr;
        private CalendarManager calendarMgr;
        private StorageSpaceInfos storageInfos;
        private Statistics statistics;
        private DeviceSettingManager settingsMgr;
        private MediaManager mediaManager;
        private RestoreManager restoreManager;

        private KeepAliveManager keepAliveManager;
        private BookmarkManager bookmarkManager;
        private AlarmClockManager alarmclockMgr;
        private NotesManager notesManager;
        private RingtoneManager ringtoneManager;
        private AppListManager appListManager;
        private RecordingManager recordingManager;
        private VoicemailManager voicemailManager;
        private AppDocumentManager appDocumentManager;
        private ReminderManager reminderManager;
        private BlockedListManager blockedListManager;
    }
}
