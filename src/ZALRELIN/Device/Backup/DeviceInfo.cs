/*
 * Describes a backup device, keeping its serializable fields in the DeviceInfoContent base and
 * adding loading, saving and time lookups. Load and GetLoadTask produce an AsyncTask that reads
 * "DeviceInfo.list" from the device archive into the base fields and the key/value dictionary,
 * sets SyncState and raises Loaded. Save stamps LastWriteTime and writes the base fields back
 * through the FileManager. OSPlatform always reports Backup, while the stored platform is reached
 * through OriginalOSPlatform. The added and modified times fall back to the BackupBaseInfo values
 * while they still hold the construction time.
 */
using System;
using System.IO;
using System.Diagnostics;

using ZALRELIN.Device;

using ZALRELIN.Serialization;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup {
    internal class DeviceInfo : DeviceInfoContent, IDeviceInfo, IMobileAssignable, IMobileWriteSync, IBackupDeviceInfo {
        private const string DeviceInfoListFileName = "DeviceInfo.list";

        private BackupDevice device;
        private BackupBaseInfo baseInfo;
        private DateTime addedTime;
        /// <summary>
        /// Replaced by a new instance on each load that finds the file, so a reference taken
        /// earlier from DeviceInfoDict stops seeing updates.
        /// </summary>
        protected DeviceInfoDictionary dict = new DeviceInfoDictionary();

        public DeviceInfo(BackupDevice device, BackupBaseInfo baseInfo) {
            this.device = device;
            this.baseInfo = baseInfo;
            this.Model = String.Empty;
            this.Manufacturer = String.Empty;
            DateTime now;
            // All three times get the same moment; addedTime keeps it as the marker that AddedTime
            // and ModifiedTime compare against.
            now = addedTime = this.CreationTime = DateTime.Now;
            this.LastWriteTime = now;
        }

        public void LoadBaseInfo(IDeviceBaseInfo baseInfo) {
        }

        #region IMobileAssignable Members

        /// <summary>
        /// base.OSPlatform is written directly because this class's OSPlatform setter ignores
        /// values. The dictionary is cleared first, so keys missing from the source do not survive.
        /// </summary>
        public virtual void Assign(object src) {
            IDeviceInfo info = src as IDeviceInfo;
            if (info != null) {
                this.DisplayName = info.DisplayName;
                this.CustomName = info.CustomName;
                this.Manufacturer = info.Manufacturer;
                this.Brand = info.Brand;
                this.Model = info.Model;
                this.Carrier = info.Carrier;

                this.PhoneNumber = info.PhoneNumber;
                this.SerialNumber = info.SerialNumber;
                this.WiFiAddress = info.WiFiAddress;
                this.IMEI = info.IMEI;
                this.IMSI = info.IMSI;

                base.OSPlatform = info.OSPlatform;
                this.OSVersion = info.OSVersion;
                // Goes through the Version-typed property below, so only major and minor are kept.
                this.OSVersionCode = info.OSVersionCode;
                this.FirmwareVersion = info.FirmwareVersion;

                this.ScreenSize = info.ScreenSize;
                this.Language = info.Language;
                this.Country = info.Country;
                this.Baseband = info.Baseband;
                this.Bootloader = info.Bootloader;
                this.BatteryLevel = info.BatteryLevel;
                this.HasRoot = info.HasRoot;
                this.TimeZone = info.TimeZone;
                this.Locale = info.Locale;

                this.dict.Clear();
                foreach (var kv in info.DeviceInfoDict) {
                    this.dict[kv.Key] = kv.Value;
                }
            }
        }

        #endregion
        #region IDeviceInfo Member

        public IDeviceInfoDictionary DeviceInfoDict {
            get { return dict; }
        }

        public BatteryStatus BatteryStatus {
            get;
            private set;
        }

        /// <summary>
        /// Stored as text in the base. The getter parses it with Version's constructor, which
        /// throws on text it cannot parse, and null or empty text reads as null. The setter keeps
        /// two components, so 4.4.2 is stored as "4.4".
        /// </summary>
        public new Version OSVersionCode {
            get {
                return string.IsNullOrEmpty(base.OSVersionCode) ? null : new Version(base.OSVersionCode);
            }
            set {
                base.OSVersionCode = value == null ? null : value.ToString(2);
            }
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState) {
            AsyncTask task = this.GetLoadTask(callback, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Returns a task that has not started, for example to hand to AsyncChannel.Start; Load
        /// starts it at once.
        /// </summary>
        public AsyncTask GetLoadTask(SyncCompletedHandler callback, object userState) {
            return new AsyncTask(OnLoadWork, null, callback, userState);
        }

        /// <summary>
        /// A missing file sets SyncState to Initialization and reports false instead of failing.
        /// The local NSDictionary named dict feeds both the new dictionary field and the
        /// deserializer. Loaded is raised with the result before the result is returned.
        /// </summary>
        private bool OnLoadWork(AsyncTask task, object userState) {
            IArchiveFileInfo info = device.Archive.GetFileInfo(DeviceInfoListFileName);
            if (info.Exists) {
                using (Stream s = info.OpenRead()) {
                    NSDictionary dict = NSDictionary.FromStream(s);
                    this.dict = new DeviceInfoDictionary(dict);
                    // Fills this object's DeviceInfoContent fields from the parsed dictionary.
                    new PListSerializer().Deserialize(dict, this, typeof(DeviceInfoContent));
                }
                SyncState = SyncState.DownSynced;
            }
            else {
                SyncState = SyncState.Initialization;
            }
            bool result = SyncState == SyncState.DownSynced;
            this.OnLoad(task.GetCompletedEventArgs(result));
            return result;
        }

        private void OnLoad(SyncCompletedEventArgs e) {
            if (Loaded != null) {
                Loaded(this, e);
            }
        }

        private void OnChanged(EventArgs e) {
            if (Changed != null) {
                Changed(this, e);
            }
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState) {
            AsyncTask task = new AsyncTask(OnSaveWork, null, callback, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// LastWriteTime is stamped before writing so that the saved list carries it; it stays
        /// updated even when the save fails. Any exception is traced and reported as false.
        /// </summary>
        private bool OnSaveWork(AsyncTask task, object userState) {
            try {
                LastWriteTime = DateTime.Now;
                return device.FileManager.SavePList(DeviceInfoListFileName, typeof(DeviceInfoContent), this);
            }
            catch (Exception ex) {
                Trace.WriteLine("Save DeviceInfo Error: " + ex.Message);
            }
            return false;
        }

        public SyncState SyncState {
            get;
            private set;
        }

        public int SyncVersion {
            get;
            private set;
        }

        public MobilePlatformID OriginalOSPlatform {
            get {
                return base.OSPlatform;
            }
            set {
                base.OSPlatform = value;
            }
        }

        /// <summary>
        /// Hides the base property: it always returns Backup and ignores assignments, so the stored
        /// value is read and written through OriginalOSPlatform.
        /// </summary>
        public new MobilePlatformID OSPlatform {
            get {
                return MobilePlatformID.Backup;
            }
            set {

            }
        }

        public MobileSyncSupports SyncSupports {
            get { return MobileSyncSupports.Descendible | MobileSyncSupports.Submission; }
        }

        public event SyncCompletedHandler Loaded;
        public event EventHandler Changed;
        public event BatteryNotifyEventHandler BatteryNotification {
            add {
            }
            remove {
            }
        }
        #endregion

        #region IBackupDeviceBaseInfo Member

        /// <summary>
        /// Kept in the BackupBaseInfo, not in the serialized content.
        /// </summary>
        public string Path {
            get { return baseInfo.Path; }
            set { baseInfo.Path = value; }
        }

        /// <summary>
        /// If CreationTime still equals the construction time, the BackupBaseInfo time is used
        /// instead; for example, a device whose list was never loaded reports baseInfo.AddedTime.
        /// </summary>
        public DateTime AddedTime {
            get {
                DateTime dt = this.CreationTime;
                if (dt == addedTime) {
                    dt = baseInfo.AddedTime;
                }
                return dt;
            }
        }

        /// <summary>
        /// Same fallback for LastWriteTime: once Save stamps a new time, the device's own value is
        /// returned.
        /// </summary>
        public DateTime ModifiedTime {
            get {
                DateTime dt = LastWriteTime;
                if (dt == addedTime) {
                    dt = baseInfo.ModifiedTime;
                }
                return dt;
            }
        }

        #endregion

        public void Delete() {
            baseInfo.Delete();
        }
    }
}
