using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.WinPhone
{
    /// <summary>
    /// A Windows Phone on USB. Its photos, music and videos are read and written over MTP; its
    /// contacts come from the cloud account whose access token is set in Token. The MTP device is
    /// opened when the connection reaches its final step and closed on disconnect or dispose.
    /// </summary>
    internal class WinPhoneBackupDevice : IMobileDevice, IOneDriveToken
    {
        private readonly WPConnection connection;
        private readonly DeviceInfo deviceInfo;
        private readonly StorageSpaceInfos storageInfos;
        private readonly CloudServeManager cloudServeManager;
        private readonly object mtpLock = new object();
        private MtpDevice mtpDevice;
        private string token;
        private bool isDisposed;

        private Statistics statistics;
        private FileManager fileManager;
        private ContactManager contactManager;
        private SMSManager smsManager;
        private CalllogManager callManager;
        private PhotoManager photoManager;
        private MusicManager musicManager;
        private VideoManager videoManager;

        public WinPhoneBackupDevice(WPConnection connection)
        {
            this.connection = connection;
            // The device info reads the connection's base info at once, so the connection is set
            // first.
            this.deviceInfo = new DeviceInfo(this);
            this.storageInfos = new StorageSpaceInfos(this);
            this.cloudServeManager = new CloudServeManager(this, null);

            connection.FinalConnection += this.OnFinalConnect;
            connection.DisConnected += this.OnDisConnected;
        }

        ~WinPhoneBackupDevice()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && !this.isDisposed)
            {
                this.isDisposed = true;
                this.connection.FinalConnection -= this.OnFinalConnect;
                this.connection.DisConnected -= this.OnDisConnected;
                this.CloseMtpDevice();
                this.connection.Dispose();
            }
        }

        /// <summary>
        /// Opens the phone's MTP device (the connection closes its own after the unlock wait),
        /// then reads the device info and the storages. The connection counts as connected only
        /// when all three succeed.
        /// </summary>
        private void OnFinalConnect(object sender, DeviceConnectionEventArgs e)
        {
            IAsyncTaskExecution exec = e.Task;
            IDeviceNodeInfo node = this.connection.DeviceInfo.DeviceNode;
            MtpDevice device = MtpDeviceHelper.CreateDevice(node.WpdId, node.SerialNumber);
            if (device == null)
            {
                Loger.WriteLine("WinPhoneBackupDevice: the MTP device could not be opened");
                e.Status = DeviceConnectionStatus.Connecting;
                return;
            }
            lock (this.mtpLock)
            {
                this.CloseMtpDevice();
                this.mtpDevice = device;
            }
            if (exec.ExecuteTask(this.deviceInfo.GetLoadTask(null, null), "LoadInfo", TaskStep.Step60, 0.3)
                && exec.ExecuteTask(this.storageInfos.Load(null, null), "LoadStorage", TaskStep.Step100, 0.3))
            {
                e.Status = DeviceConnectionStatus.Connected;
            }
            else
            {
                e.Status = DeviceConnectionStatus.Connecting;
            }
        }

        private void OnDisConnected(object sender, EventArgs e)
        {
            lock (this.mtpLock)
            {
                this.CloseMtpDevice();
            }
        }

        private void CloseMtpDevice()
        {
            if (this.mtpDevice != null)
            {
                MtpDeviceHelper.CloseMtpDevice(this.mtpDevice);
                this.mtpDevice = null;
            }
        }

        /// <summary>
        /// Replaces the characters a file name may not hold with newChar.
        /// </summary>
        internal static string ReplaceFileNameInvalidChars(string fileName, char newChar)
        {
            return PathUtils.ReplaceFileNameInvalidChars(fileName, newChar);
        }

        /// <summary>
        /// The phone's MTP device; null until the connection has connected, and again after it
        /// has disconnected.
        /// </summary>
        internal MtpDevice MTPDevice
        {
            get { return this.mtpDevice; }
        }

        internal CloudServeManager CloudServeManager
        {
            get { return this.cloudServeManager; }
        }

        /// <summary>
        /// The cloud account's access token; the contacts are read with it on their next load.
        /// </summary>
        public string Token
        {
            get { return this.token; }
            set
            {
                this.token = value;
                this.cloudServeManager.UpdateAccessToken(value);
            }
        }

        public IDeviceConnection Connection
        {
            get { return this.connection; }
        }

        public DeviceInfo DeviceInfo
        {
            get { return this.deviceInfo; }
        }

        IDeviceInfo IMobileDevice.DeviceInfo
        {
            get { return this.deviceInfo; }
        }

        public StorageSpaceInfos StorageInfos
        {
            get { return this.storageInfos; }
        }

        IStorageSpaceInfos IMobileDevice.StorageInfos
        {
            get { return this.storageInfos; }
        }

        public DeviceCapacitabilities Capacitabilities
        {
            get
            {
                return DeviceCapacitabilities.Contact
                    | DeviceCapacitabilities.Photo
                    | DeviceCapacitabilities.Music
                    | DeviceCapacitabilities.Video
                    | DeviceCapacitabilities.Statistics
                    | DeviceCapacitabilities.StorageInfos;
            }
        }

        /// <summary>
        /// True when the phone reports a storage of more than zero bytes.
        /// </summary>
        public bool IsStorageExists
        {
            get { return this.storageInfos.Card.Total > 0; }
        }

        public IDataStatistics Statistics
        {
            get { return this.statistics ?? (this.statistics = new Statistics(this)); }
        }

        public IFileManager FileManager
        {
            get { return this.fileManager ?? (this.fileManager = new FileManager(this)); }
        }

        public IContactManager ContactManager
        {
            get { return this.contactManager ?? (this.contactManager = new ContactManager(this)); }
        }

        public ISmsManager SmsManager
        {
            get { return this.smsManager ?? (this.smsManager = new SMSManager(this)); }
        }

        public ICallManager CallManager
        {
            get { return this.callManager ?? (this.callManager = new CalllogManager(this)); }
        }

        public IPhotoManager PhotoManager
        {
            get { return this.photoManager ?? (this.photoManager = new PhotoManager(this)); }
        }

        public IMusicManager MusicManager
        {
            get { return this.musicManager ?? (this.musicManager = new MusicManager(this)); }
        }

        public IVideoManager VideoManager
        {
            get { return this.videoManager ?? (this.videoManager = new VideoManager(this)); }
        }

        /// <summary>
        /// The phone runs no helper app and the program offers none of the following content
        /// kinds for it (Capacitabilities leaves them out), so these are null.
        /// </summary>
        public IDaemonManager DaemonManager
        {
            get { return null; }
        }

        public IDeviceSettings Settings
        {
            get { return null; }
        }

        public IAppManager AppManager
        {
            get { return null; }
        }

        public IMediaLibManager MediaManager
        {
            get { return null; }
        }

        public IBlockedListManager BlockedListManager
        {
            get { return null; }
        }

        public ICalendarManager CalendarManager
        {
            get { return null; }
        }

        public IRingtoneManager RingtoneManager
        {
            get { return null; }
        }

        public INotesManager NotesManager
        {
            get { return null; }
        }

        public IBrowserMarkManager BrowserMarkManager
        {
            get { return null; }
        }

        public IBrowserHistoryManager BrowserHistoryManager
        {
            get { return null; }
        }

        public IRecordingManager RecordingManager
        {
            get { return null; }
        }

        public IVoicemailManager VoicemailManager
        {
            get { return null; }
        }

        public IReminderManager ReminderManager
        {
            get { return null; }
        }

        public IAppDocumentManager AppDocumentManager
        {
            get { return null; }
        }

        public IWhatsappManager WhatsappManager
        {
            get { return null; }
        }

        public IWeChatManager WeChatManager
        {
            get { return null; }
        }

        public IAlarmClockManager AlarmManager
        {
            get { return null; }
        }

        public IAppListManager AppListManager
        {
            get { return null; }
        }

        /// <summary>
        /// MTP offers no screen capture.
        /// </summary>
        public Bitmap GetScreenshot()
        {
            return null;
        }
    }
}
