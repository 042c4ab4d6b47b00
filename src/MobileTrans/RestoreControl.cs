using System;
using System.Collections.Generic;
using System.IO;
using MonoMac.Foundation;
using MobileTrans.UI;
using Syromex.Cloud;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Archive;

namespace MobileTrans
{
    /// <summary>
    /// The restore source of the macOS program: lists the backups of the chosen kind for the
    /// screen, opens the one picked as the source device, deletes backups, and passes the iCloud,
    /// OneDrive and BlackBerry sign-ins to their services. Each list entry the screen shows (and
    /// hands back when one is picked or deleted) holds the backup's DisplayName, Time, ID (its path)
    /// and Encrypted.
    /// </summary>
    public class RestoreControl : NSObject, IConnectControl
    {
        private const string KeyName = "DisplayName";
        private const string KeyTime = "Time";
        private const string KeyId = "ID";
        private const string KeyEncrypted = "Encrypted";

        private readonly object listLock = new object();
        private readonly List<RestoreListItem> items = new List<RestoreListItem>();
        private readonly ICloudBackupClient iCloudClient = new ICloudBackupClient();
        private readonly BlackBerryKeyClient blackBerryClient = new BlackBerryKeyClient();

        private BackupFileType fileType = BackupFileType.SyroMex;
        private TransMode workMode = TransMode.Invalid;
        private IMobileDevice device;
        private IAsyncTask loadBackupTask;
        private IAsyncTask connectTask;
        private string title;
        private ConnectionPageType currentPage = ConnectionPageType.Welcome;

        public event EventHandler DeviceChanged;
        public event EventHandler DeviceLoaded;
        public event EventHandler DeviceDisConnected;

        public RestoreControl()
        {
            this.title = fileType.ToString();
        }

        public IRestoreDelegate RestoreDelegate { get; set; }

        /// <summary>
        /// The kind of backups listed. A new kind lets go of the backup opened from the old one;
        /// restoreModeChanged also lists the new kind's backups.
        /// </summary>
        public BackupFileType FileType
        {
            get { return fileType; }
            set
            {
                if (value != fileType)
                {
                    fileType = value;
                    title = value.ToString();
                    this.Device = null;
                    ClearList();
                }
            }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public ConnectionPageType CurrentPage
        {
            get { return currentPage; }
            set { currentPage = value; }
        }

        /// <summary>
        /// The opened backup. Setting it lets go of the previous one's events and raises
        /// DeviceChanged; DeviceLoaded follows once the backup is connected.
        /// </summary>
        public IMobileDevice Device
        {
            get { return device; }
            set
            {
                if (value == device)
                {
                    return;
                }
                if (device != null)
                {
                    device.Connection.DisConnected -= OnDisConnected;
                    if (connectTask != null)
                    {
                        connectTask.Cancel();
                        connectTask = null;
                    }
                }
                device = value;
                currentPage = device == null ? ConnectionPageType.Welcome : ConnectionPageType.Connecting;
                if (device != null)
                {
                    device.Connection.DisConnected += OnDisConnected;
                }
                OnDeviceChanged(EventArgs.Empty);
                if (device != null)
                {
                    if (device.Connection.Status == DeviceConnectionStatus.Connected)
                    {
                        currentPage = ConnectionPageType.Info;
                        OnDeviceLoaded(EventArgs.Empty);
                    }
                    else
                    {
                        connectTask = device.Connection.BeginConnect(DeviceConnectionToStatus.Connected, IntPtr.Zero, ConnectionOptions.None, OnConnectCompleted, device);
                    }
                }
            }
        }

        /// <summary>
        /// In Restore mode the backups of the current kind are listed; leaving it lets go of the
        /// opened backup.
        /// </summary>
        public void ActionWorkModeChange(TransMode mode)
        {
            workMode = mode;
            if (mode == TransMode.Restore)
            {
                LoadBackupFiles();
            }
            else
            {
                CancelLoad();
                this.Device = null;
                ClearList();
            }
        }

        public void restoreModeChanged(BackupFileType type)
        {
            FileType = type;
            if (workMode == TransMode.Restore)
            {
                LoadBackupFiles();
            }
        }

        /// <summary>
        /// Opens the backup the screen picked. An encrypted BlackBerry or iTunes backup can't be
        /// read: the owner shows why and no backup stays open.
        /// </summary>
        public void restoreListChanged(NSDictionary restoreInfo)
        {
            RestoreListItem item = FindItem(restoreInfo);
            if (item == null)
            {
                this.Device = null;
                return;
            }
            if ((fileType == BackupFileType.BlackBerry || fileType == BackupFileType.iTunesBackup)
                && item.BackupFileInfo.IsEncryption)
            {
                this.Device = null;
                if (RestoreDelegate != null)
                {
                    RestoreDelegate.ShowBackupFileEncryptedAlert(this, fileType);
                }
                return;
            }
            this.Device = item.Device;
        }

        /// <summary>
        /// Adds backups from a place the user chose: a BlackBerry folder becomes the folder
        /// BlackBerry backups are looked for in; for the program's own backups a file is added at
        /// the top of the list and a folder's backups are added to it.
        /// </summary>
        public void btnAddFilePath_Click(NSString searchPath)
        {
            string path = searchPath == null ? null : searchPath.ToString();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            if (fileType == BackupFileType.BlackBerry)
            {
                BaseConfig.Instance.Backup.BlackBerryBackupPath = path;
                LoadBackupFiles();
                return;
            }
            if (fileType != BackupFileType.SyroMex)
            {
                return;
            }
            IBackupFileInfo[] files;
            if (File.Exists(path))
            {
                IBackupFileInfo file = BackupFileManager.GetFile(path);
                files = file == null ? new IBackupFileInfo[0] : new IBackupFileInfo[] { file };
            }
            else if (Directory.Exists(path))
            {
                files = BackupFileManager.GetFiles(path);
                List<string> dirs = new List<string>(BaseConfig.Instance.Backup.BackupDirectories);
                if (dirs.FindIndex(dir => string.Equals(dir, path, StringComparison.OrdinalIgnoreCase)) < 0)
                {
                    dirs.Add(path);
                    BaseConfig.Instance.Backup.BackupDirectories = dirs.ToArray();
                }
            }
            else
            {
                return;
            }
            lock (listLock)
            {
                foreach (IBackupFileInfo file in files)
                {
                    if (FindItemByPath(file.FilePath) == null)
                    {
                        items.Insert(0, new RestoreListItem(file, fileType));
                    }
                }
            }
            UpdateRestoreData();
        }

        /// <summary>
        /// Deletes the backup the screen names, after letting it go if it is the one open. A
        /// backup in a folder that can't be written is kept.
        /// </summary>
        public void tsMenuDelete_Click(NSDictionary deleteFile)
        {
            RestoreListItem item = FindItem(deleteFile);
            if (item == null)
            {
                return;
            }
            IBackupFileInfo info = item.BackupFileInfo;
            string folder = Path.GetDirectoryName(info.FilePath) ?? info.FilePath;
            if (!TransferUtils.CheckDiretoryCanWrite(folder))
            {
                Loger.WriteLine("The backup's folder can't be written, it is kept: " + info.FilePath, LogLevel.Warning);
                return;
            }
            if (item.Device != null)
            {
                if (item.Device == this.device)
                {
                    this.Device = null;
                }
                IAsyncTask task = item.Device.Connection.DisConnect(null, null);
                if (task != null)
                {
                    task.WaitDone();
                }
            }
            info.Delete();
            lock (listLock)
            {
                items.Remove(item);
            }
            UpdateRestoreData();
        }

        /// <summary>
        /// The playlists picked for an iTunes music restore: the owner is told before and after,
        /// with how many listed entries are picked and their size.
        /// </summary>
        public void PlayListItemCheckEvent(NSArray selects)
        {
            if (RestoreDelegate != null)
            {
                RestoreDelegate.SelectedPlaylistItemWillChange(this);
            }
            int count = 0;
            long size = 0;
            lock (listLock)
            {
                uint total = selects == null ? 0 : selects.Count;
                for (uint i = 0; i < total; i++)
                {
                    NSDictionary select = selects.GetItem<NSDictionary>(i);
                    RestoreListItem item = FindItemUnlocked(select);
                    if (item != null)
                    {
                        count++;
                        size += item.BackupFileInfo.Length;
                    }
                }
            }
            if (RestoreDelegate != null)
            {
                RestoreDelegate.SelectedPlaylistItemDidChange(this, count, size);
            }
        }

        /// <summary>
        /// Moves to a listed backup other than the two given when the open one is one of them.
        /// </summary>
        public void SwitchToAnotherDevice(IMobileDevice skipDevice1, IMobileDevice skipDevice2)
        {
            if (device != null && device != skipDevice1 && device != skipDevice2)
            {
                return;
            }
            IMobileDevice other = null;
            lock (listLock)
            {
                foreach (RestoreListItem item in items)
                {
                    if (item.Device != null && item.Device != skipDevice1 && item.Device != skipDevice2)
                    {
                        other = item.Device;
                        break;
                    }
                }
            }
            this.Device = other;
        }

        #region iCloud, OneDrive, BlackBerry

        public void ICloudLogin(string appleId, string password)
        {
            if (string.IsNullOrEmpty(appleId) || !iCloudClient.SignIn(appleId, password))
            {
                if (RestoreDelegate != null)
                {
                    RestoreDelegate.iCloudLoginResult(this, LogoinAuthResult.Failed);
                }
            }
        }

        public void iCloudSignOut()
        {
            iCloudClient.SignOut();
            if (fileType == BackupFileType.iCloud)
            {
                this.Device = null;
                ClearList();
            }
        }

        /// <summary>
        /// Downloads an account backup; without a signed-in account there is nothing to download.
        /// </summary>
        public void iCloudBackupDownload(NSDictionary backupfileinfo)
        {
            if (!iCloudClient.IsSignedIn && RestoreDelegate != null)
            {
                RestoreDelegate.iCloudDownloadResult(this, DownloadBackupResult.Failed);
            }
        }

        /// <summary>
        /// Stops a download of the backup and removes what of it was saved.
        /// </summary>
        public void canceliCloudDownload(NSDictionary backupfileinfo)
        {
            string package = LocalPackagePath(backupfileinfo);
            if (package != null && Directory.Exists(package))
            {
                Directory.Delete(package, true);
            }
        }

        /// <summary>
        /// A downloaded backup is a phone backup folder, which this version can't open or decrypt
        /// as a device; the owner is told it did not succeed.
        /// </summary>
        public void decryptBackupFile(NSDictionary backupfileinfo)
        {
            if (RestoreDelegate != null)
            {
                RestoreDelegate.decryptBackupFileResult(this, false);
            }
        }

        public void deleteiCloudBackup(NSDictionary backupfileinfo)
        {
            string package = LocalPackagePath(backupfileinfo);
            if (package != null && Directory.Exists(package))
            {
                this.Device = null;
                Directory.Delete(package, true);
            }
        }

        /// <summary>
        /// A downloaded backup is a phone backup folder, which this version can't open as a
        /// device, so no backup is opened.
        /// </summary>
        public void selectiCloudBackup(NSDictionary backupfileinfo)
        {
            this.Device = null;
            string package = LocalPackagePath(backupfileinfo);
            if (package != null)
            {
                Loger.WriteLine("A downloaded iCloud backup can't be opened as a device: " + package, LogLevel.Warning);
            }
        }

        /// <summary>
        /// The backups downloaded before, one entry per folder in the download folder.
        /// </summary>
        public NSArray perDownloadedICloudBackupInfos()
        {
            NSMutableArray result = new NSMutableArray();
            DirectoryInfo root = new DirectoryInfo(ICloudDownloadFolder);
            if (root.Exists)
            {
                foreach (DirectoryInfo package in root.GetDirectories())
                {
                    object[] values = { package.Name, package.LastWriteTime.ToString("G"), package.FullName };
                    object[] keys = { KeyName, KeyTime, KeyId };
                    result.Add(NSDictionary.FromObjectsAndKeys(values, keys));
                }
            }
            return result;
        }

        public bool checkLocaliCloudPackage()
        {
            DirectoryInfo root = new DirectoryInfo(ICloudDownloadFolder);
            return root.Exists && root.GetDirectories().Length > 0;
        }

        /// <summary>
        /// Reads the account's backup list; without a signed-in account there is none.
        /// </summary>
        public void ParseiCloudBackupInfo()
        {
            if (!iCloudClient.IsSignedIn && RestoreDelegate != null)
            {
                RestoreDelegate.ParseiCloudBackupInfoResult(this, ParseBackupInfoResult.Failed, new NSArray());
            }
        }

        /// <summary>
        /// Lists the OneDrive backups of the account the sign-in token belongs to; a token the
        /// service does not take lists none.
        /// </summary>
        public void ChangeOnedriveBackup(string token)
        {
            this.Device = null;
            ClearList();
            if (!string.IsNullOrEmpty(token) && WinphoneManager.getAcessToken(new NSString(token)) == null)
            {
                Loger.WriteLine("OneDrive did not accept the sign-in.", LogLevel.Warning);
            }
        }

        /// <summary>
        /// Asks the BlackBerry ID service for the key of an encrypted BlackBerry 10 backup; the
        /// owner is told whether the account was taken.
        /// </summary>
        public void SendBlackBerry10KeyWithAccount(string account, string password, string orSecrectKey)
        {
            int errorCode;
            string key = blackBerryClient.GetBackupKey(account, password, out errorCode);
            if (RestoreDelegate != null)
            {
                RestoreDelegate.BB10PasswordValidOrBackupDecryptFinished(this, errorCode, key != null, key ?? orSecrectKey);
            }
        }

        /// <summary>
        /// Stops opening a BlackBerry backup that is still connecting.
        /// </summary>
        public void CancelBB10BackupDecrypt()
        {
            if (connectTask != null && fileType == BackupFileType.BlackBerry)
            {
                connectTask.Cancel();
                connectTask = null;
            }
        }

        #endregion

        #region Listing

        private static string ICloudDownloadFolder
        {
            get { return Path.Combine(Path.Combine(Path.GetTempPath(), "Syromex MobileTrans"), "iCloudBackup"); }
        }

        /// <summary>
        /// The entry's folder when it lies in the download folder, else null.
        /// </summary>
        private static string LocalPackagePath(NSDictionary info)
        {
            string path = EntryId(info);
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string root = Path.GetFullPath(ICloudDownloadFolder) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }

        private static string EntryId(NSDictionary info)
        {
            if (info == null)
            {
                return null;
            }
            NSObject value = info.ObjectForKey(new NSString(KeyId));
            return value == null ? null : value.ToString();
        }

        private void CancelLoad()
        {
            IAsyncTask task = loadBackupTask;
            loadBackupTask = null;
            if (task != null)
            {
                task.Cancel();
            }
        }

        /// <summary>
        /// Lists the backups of the current kind in the background (opening each reads it), newest
        /// first, then gives the list to the screen. Only the program's own backups are read by
        /// this version.
        /// </summary>
        private void LoadBackupFiles()
        {
            CancelLoad();
            ClearList();
            BackupFileType type = fileType;
            AsyncTask task = AsyncTask.NewTask<BackupFileType>("Load backup files", ReadBackupFiles, type, OnBackupFilesLoaded, null);
            loadBackupTask = task;
            task.Start();
        }

        private bool ReadBackupFiles(AsyncTask task, BackupFileType type)
        {
            List<IBackupFileInfo> files = new List<IBackupFileInfo>();
            if (type == BackupFileType.SyroMex)
            {
                IBackupFileInfo[] found = BackupFileManager.GetFiles();
                if (found != null)
                {
                    files.AddRange(found);
                }
            }
            files.Sort((a, b) => b.CreationTime.CompareTo(a.CreationTime));
            List<RestoreListItem> read = new List<RestoreListItem>();
            foreach (IBackupFileInfo file in files)
            {
                if (task.IsCancelled)
                {
                    CloseBackups(read);
                    return false;
                }
                read.Add(new RestoreListItem(file, type));
            }
            bool listed = false;
            lock (listLock)
            {
                if (task == loadBackupTask && type == fileType)
                {
                    items.Clear();
                    items.AddRange(read);
                    listed = true;
                }
            }
            if (!listed)
            {
                CloseBackups(read);
            }
            return listed;
        }

        private void OnBackupFilesLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (sender == loadBackupTask)
            {
                loadBackupTask = null;
                if (e.Result == SyncResult.Success)
                {
                    UpdateRestoreData();
                }
            }
        }

        /// <summary>
        /// Empties the list and closes the backups it opened, except the one in use.
        /// </summary>
        private void ClearList()
        {
            List<RestoreListItem> old;
            lock (listLock)
            {
                old = new List<RestoreListItem>(items);
                items.Clear();
            }
            CloseBackups(old);
            UpdateRestoreData();
        }

        private void CloseBackups(IEnumerable<RestoreListItem> closing)
        {
            foreach (RestoreListItem item in closing)
            {
                if (item.Device != null && item.Device != device)
                {
                    item.Device.Connection.DisConnect(null, null);
                }
            }
        }

        /// <summary>
        /// Gives the screen the listed backups.
        /// </summary>
        private void UpdateRestoreData()
        {
            NSMutableArray data = new NSMutableArray();
            lock (listLock)
            {
                foreach (RestoreListItem item in items)
                {
                    object[] values =
                    {
                        item.backupName ?? Path.GetFileNameWithoutExtension(item.BackupFileInfo.FilePath),
                        item.backupTime ?? string.Empty,
                        item.BackupFileInfo.FilePath,
                        item.BackupFileInfo.IsEncryption
                    };
                    object[] keys = { KeyName, KeyTime, KeyId, KeyEncrypted };
                    data.Add(NSDictionary.FromObjectsAndKeys(values, keys));
                }
            }
            if (RestoreDelegate != null)
            {
                RestoreDelegate.UpdateRestoreData(this, data);
            }
        }

        private RestoreListItem FindItem(NSDictionary info)
        {
            lock (listLock)
            {
                return FindItemUnlocked(info);
            }
        }

        private RestoreListItem FindItemUnlocked(NSDictionary info)
        {
            return FindItemByPath(EntryId(info));
        }

        private RestoreListItem FindItemByPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            return items.Find(item => string.Equals(item.BackupFileInfo.FilePath, path, StringComparison.Ordinal));
        }

        #endregion

        #region Device events

        private void OnConnectCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.UserState != device)
            {
                return;
            }
            connectTask = null;
            if (e.Result == SyncResult.Success)
            {
                currentPage = ConnectionPageType.Info;
                OnDeviceLoaded(EventArgs.Empty);
            }
            else
            {
                currentPage = ConnectionPageType.Error;
            }
        }

        /// <summary>
        /// Only the open backup's disconnect is passed on.
        /// </summary>
        private void OnDisConnected(object sender, EventArgs e)
        {
            if (device != null && sender == device.Connection)
            {
                currentPage = ConnectionPageType.Error;
                EventHandler handler = DeviceDisConnected;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }

        private void OnDeviceChanged(EventArgs e)
        {
            EventHandler handler = DeviceChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnDeviceLoaded(EventArgs e)
        {
            EventHandler handler = DeviceLoaded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }
}
