using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Common.Security;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.IO;
using ZALRELIN.IO.VFS;
using ZALRELIN.Serialization;
using ZALRELIN.Tasks;
using ZALRELIN.Utilities;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.IOS.iTunesBackup
{
    /// <summary>
    /// Builds a restorable backup folder for the selected chat apps: writes Info.plist,
    /// Status.plist and Manifest.plist, fills FilterRecords through sub-tasks, then writes the file
    /// index as Manifest.db or Manifest.mbdb.
    /// </summary>
    internal class iTunesBackupFilesBuildTask : MbdbBuildTask
    {
        private Boolean bManifestDB = false;
        private String BackupPath;
        private CustomContentTypes Kinds;
        private Dictionary<String, MBFileRecord> FilterRecords;
        private AMDevice Device;
        private BackupAppManager appManager;
        public iTunesBackupFilesBuildTask(AMDevice Device, String BackupPath, Dictionary<String, MBFileRecord> FilterRecords,CustomContentTypes Kinds,
            SyncCompletedHandler completed, object userState)
            : base(new MutableDirectoryInfo(BackupPath), completed, userState)
        {
            this.Device = Device;
            this.BackupPath = BackupPath;
            this.Kinds = Kinds;
            this.FilterRecords = FilterRecords;
            Init();
        }
        protected override bool OnWork(object userstate)
        {
            Loger.WriteLine("Start itunes backup files check", LogLevel.verbose);
            // Init can pick the Manifest.db format for a folder that already holds Manifest.db
            // even when the device runs an older major version, so that combination is refused
            // here before any file is written.
            if(bManifestDB && this.Device.Info.ProductVersion.Major < 10)
            {
                this.OnStepChanged("iOSVersionIsLow", BackupErrorCode.iOSVersionIsLow, TaskCompletedStatus.Failed);
                base.ErrorCode = -3;
                this.ErrorText = "iOSVersionIsLow";
                return false;
            }
            // The three plist writers run before the index is built. Only CrateBackupInfo reports
            // failure by its return value and CreateBackupManifestPlist logs its own errors, so
            // none of them stops the task.
            CrateBackupInfo();
            CreateStatusPlist();
            CreateBackupManifestPlist();
            // This must stay ahead of the sub-tasks below, because they add entries to
            // FilterRecords and rely on the record properties set up here.
            SetMbdbRecordProperties(bManifestDB,FilterRecords);
            //重建原备份信息 begin
            PurplebuddyMbdbBuildTask fbmSubTask = new PurplebuddyMbdbBuildTask(this.Device, bManifestDB, FilterRecords, this.localsource, null, null);
            base.ExecuteTask(fbmSubTask, 0);//在这里会添加MBFileRecord中的数据，所以需要在前面执行IosMbdbBuildTask.SetMbdbRecordProperties初始化数据
            //重建原备份信息 end
            KvsDbMbdbBuildTask fbmSubTask2 = new KvsDbMbdbBuildTask(this.Device, FilterRecords, this.localsource, null, null);
            base.ExecuteTask(fbmSubTask2, 0);

            Loger.WriteLine("Create new mbdb", LogLevel.verbose);
            // The index is rebuilt from whatever FilterRecords holds once both sub-tasks have
            // finished.
            return CreateNewBackup(FilterRecords);
        }
        /// <summary>
        /// Writes the index next to the plists, named to match the format chosen in Init, from
        /// every record in the list.
        /// </summary>
        private Boolean CreateNewBackup(Dictionary<String, MBFileRecord> recordlist)
        {
            String WhatsAppFile = Path.Combine(this.BackupPath, "Manifest.db");
            if (!bManifestDB)
            {
                WhatsAppFile = Path.Combine(this.BackupPath, "Manifest.mbdb");
            }
            MutableFileInfo filetosync = new MutableFileInfo(WhatsAppFile);
            MbdbFileRebuildTask fbgenerattask = MbdbFileRebuildTask.GetRebuildTask(filetosync, recordlist.Values,true);
            return base.ExecuteTask(fbgenerattask, 0.9);
        }
        /// <summary>
        /// Format choice: an existing Manifest.mbdb always selects mbdb, even when Manifest.db is
        /// also present. Otherwise an existing Manifest.db selects db, and with neither file
        /// present the device's major version decides, 10 or later meaning db.
        /// </summary>
        private void Init()
        {
            bManifestDB = false;
            if (!File.Exists(Path.Combine(this.BackupPath, "Manifest.mbdb")))
            {
                if (File.Exists(Path.Combine(this.BackupPath, "Manifest.db")))
                {
                    bManifestDB = true;
                    return;
                }
                else
                {
                    if (this.Device.Info.ProductVersion.Major >= 10)
                    {
                        bManifestDB = true;
                        return;
                    }else
                        bManifestDB = false;
                }
            }           
        }
        /// <summary>
        /// Adds an app-group container entry and an app container entry under Applications. A null
        /// dictionary adds nothing. An app that GetAppInfo does not return is left out, while its
        /// group entry is still added.
        /// </summary>
        private void AddAppManifestPlistDictNode(NSDictionary srcDict, String appid, String appgroupid)
        {
            if (srcDict != null)
            {
                if (!String.IsNullOrEmpty(appgroupid))
                {
                    NSDictionary groupDict = new NSDictionary();
                    // NSDictionary.Add on a key already present may throw, and
                    // CreateBackupManifestPlist would then catch it and skip writing the plist.
                    srcDict.Add(appgroupid, groupDict);
                    groupDict.Add("CFBundleIdentifier", appgroupid);
                    groupDict.Add("ContainerContentClass", "Shared/AppGroup");
                }
                if (!String.IsNullOrEmpty(appid))
                {
                    NSDictionary subapps = new NSDictionary();
                    iOSAppItem appinfo = this.GetAppInfo(appid);
                    if (appinfo != null)
                    {
                        srcDict.Add(appid, subapps);
                        subapps.Add("CFBundleIdentifier", appid);
                        subapps.Add("CFBundleVersion", appinfo.versionname);
                        subapps.Add("ContainerContentClass", "Data/Application");
                        subapps.Add("Path", appinfo.path);
                    }                   
                }
            }
        }
        /// <summary>
        /// The BackupAppManager is created on first use and then shared by all later lookups.
        /// </summary>
        private iOSAppItem GetAppInfo(String appid)
        {
            if (appManager == null)
                appManager = new BackupAppManager(Device);
            return appManager.GetAppInfo(appid);            
        }
        /// <summary>
        /// Any exception here is only logged, so Manifest.plist can end up missing or stale while
        /// the build carries on.
        /// </summary>
        private void CreateBackupManifestPlist()
        {
            try
            {
                String bkpkey = string.Empty;
                NSDictionary dict_ManifestPlist = new NSDictionary();
                NSDictionary subapps = new NSDictionary();
                dict_ManifestPlist.Add("Applications", subapps);
                // Safari and the Notes group are listed only for devices at major version 9 or
                // later.
                if (this.Device.Info.ProductVersion.Major >= 9)
                {
                    //add safari
                    NSDictionary sfdict = new NSDictionary();
                    subapps.Add("com.apple.mobilesafari", sfdict);
                    sfdict.Add("CFBundleIdentifier", "com.apple.mobilesafari");
                    sfdict.Add("CFBundleVersion", "600.1");
                    sfdict.Add("ContainerContentClass", "Data/Application");
                    sfdict.Add("Path", "/Applications/MobileSafari.app");
                    //add group notes
                    NSDictionary groupdict = new NSDictionary();
                    subapps.Add("group.com.apple.notes", groupdict);
                    groupdict.Add("CFBundleIdentifier", "group.com.apple.notes");
                    groupdict.Add("ContainerContentClass", "Shared/AppGroup");
                }
                // Each selected content kind adds its own app and group container pair. Several
                // kinds may be combined in Kinds.
                if((this.Kinds & CustomContentTypes.WhatsApp) == CustomContentTypes.WhatsApp)
                {
                    AddAppManifestPlistDictNode(subapps, "net.whatsapp.WhatsApp", "group.net.whatsapp.WhatsApp.shared");
                }
                if ((this.Kinds & CustomContentTypes.WeChat) == CustomContentTypes.WeChat)
                {
                    AddAppManifestPlistDictNode(subapps, "com.tencent.xin", "group.com.tencent.xin");
                }
                if ((this.Kinds & CustomContentTypes.Viber) == CustomContentTypes.Viber)
                {
                    AddAppManifestPlistDictNode(subapps, "com.viber", "group.viber.share.container");
                }
                if ((this.Kinds & CustomContentTypes.Kik) == CustomContentTypes.Kik)
                {
                    AddAppManifestPlistDictNode(subapps, "com.kik.chat", "group.com.kik.chat");
                }
                if ((this.Kinds & CustomContentTypes.Line) == CustomContentTypes.Line)
                {
                    AddAppManifestPlistDictNode(subapps, "jp.naver.line", "group.com.linecorp.line");
                }
                bkpkey = "VkVSUwAAAAQAAAADVFlQRQAAAAQAAAABVVVJRAAAABA3inHV9cdF3IvQHNRXYGWwSE1DSwAAACgAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAV1JBUAAAAAQAAAAAU0FMVAAAABQlcERi6tJpifVFj0kF9CHEpa61RklURVIAAAAEAAAnEFVVSUQAAAAQM304zYbSTmyv6+q1OzQKXkNMQVMAAAAEAAAAC1dSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAoVkEkJkpH1gU6UACDhsZyvwAFVAMHJrpE8oTzYJ8wz+gWwFA0Qi1TFFVVSUQAAAAQBySNuI3OS8uUmXC1OweJiUNMQVMAAAAEAAAACldSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAovT15SeSvXLhHZ0G/dIswGk68WjbL5qm1Tq5gxYcNY8YNWNYwoBtFT1VVSUQAAAAQCXNFRRtRTIu4AvWgs4DXVENMQVMAAAAEAAAACVdSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAogpfe0FNVV02SWH21P7t/K3EKtde/zcliy0AhOdaUuwM4xOE3HsbQG1VVSUQAAAAQjth+7XsbTtqOEOOaAmB2UUNMQVMAAAAEAAAACFdSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAoX+QmShPZUGn9EeakfiYNLSd0fTZKiTQ+0BNbd5Lm2qi4A+n89e8ncFVVSUQAAAAQzIJAaF87SY6mVfgXSL7dUkNMQVMAAAAEAAAAB1dSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAo7HkdWdEvgvgNfm7hVjncZJHJSFVyKPXfkz9nZKpB6IodmvkURrBw8lVVSUQAAAAQRJwq/oevQPm30SGJSMg8JUNMQVMAAAAEAAAABldSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAoRFKLUVKWM5oFimCR/fc0rK+oQCniuP/ubg0T/OuGQt47t83gHMWb4FVVSUQAAAAQuZ4e7mwYSaqESNr5RFZg10NMQVMAAAAEAAAABVdSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAosG+sKCJMVQNPb65BG3cSEtLankhg6ZKNvluQ/xQ1an59OkN1EA5JDlVVSUQAAAAQQVc69M4SQOKhY0YW8pJ2LENMQVMAAAAEAAAABFdSQVAAAAAEAAAAAktUWVAAAAAEAAAAAFdQS1kAAAAodfjViaYeYP6ATsyNQZ2kAnq0VuFZoOIFiiz+Y9mUaAB+GPAbDNtM31VVSUQAAAAQUNVQg1WgRGO3+9wkNpkblkNMQVMAAAAEAAAAA1dSQVAAAAAEAAAAAktUWVAAAAAEAAAAAFdQS1kAAAAoB2WgXif6XPOmqf76Zv0lYrJ9CSIsrAUM00Wo2stYGVMEuUF8aY83ClVVSUQAAAAQp8mg/NjzTl+N4RTN2Js6TkNMQVMAAAAEAAAAAldSQVAAAAAEAAAAAktUWVAAAAAEAAAAAFdQS1kAAAAo9uqlzbojfNDoT1gU7rpbPLj7+xycZ+IJiFqwyWa9R6e54HvMOqznUFVVSUQAAAAQlT2QXhW+R3uwu0/fcjX22kNMQVMAAAAEAAAAAVdSQVAAAAAEAAAAAktUWVAAAAAEAAAAAFdQS1kAAAAo1ckh/fHntDXbmX9tN6O0r7MVNKth2HtWCTY+R9cFGI4Y4IGoUQeuSQ==";

                //add Accessibility
                NSDictionary accessibility = new NSDictionary();
                accessibility.Add("ClosedCaptioningEnabledByiTunes", false);
                accessibility.Add("InvertDisplayEnabledByiTunes", false);
                accessibility.Add("MonoAudioEnabledByiTunes", false);
                accessibility.Add("SpeakAutoCorrectionsEnabledByiTunes", false);
                accessibility.Add("VoiceOverTouchEnabledByiTunes", false);
                accessibility.Add("ZoomTouchEnabledByiTunes", false);
                //add data_sync
                NSDictionary Notes = new NSDictionary();
                Notes.Add("AccountNames", new NSArray());
                Notes.Add("Sources", new NSArray());
                NSDictionary Calendars = new NSDictionary();
                Calendars.Add("AccountNames", new NSArray());
                Calendars.Add("Sources", new NSArray());
                NSDictionary data_sync = new NSDictionary();
                data_sync.Add("Calendars", Calendars);
                data_sync.Add("Notes", Notes);
                NSDictionary Lockdown = new NSDictionary();
                Lockdown.Add("BuildVersion", this.Device.Info.BuildVersion);
                Lockdown.Add("DeviceName", this.Device.Info.DeviceName);
                Lockdown.Add("ProductType", this.Device.Info.ProductType);
                Lockdown.Add("ProductVersion", this.Device.Info.ProductVersion.ToString());
                Lockdown.Add("SerialNumber", this.Device.Info.SerialNumber);
                Lockdown.Add("UniqueDeviceID", this.Device.Info.UDID);
                Lockdown.Add("com.apple.Accessibility", accessibility);
                Lockdown.Add("com.apple.MobileDeviceCrashCopy", new NSDictionary());
                Lockdown.Add("com.apple.TerminalFlashr", new NSDictionary());
                Lockdown.Add("com.apple.mobile.data_sync", data_sync);
                Lockdown.Add("com.apple.mobile.iTunes.accessories", new NSDictionary());
                Lockdown.Add("com.apple.mobile.wireless_lockdown", new NSDictionary());
                // The BackupKeyBag is taken from the fixed base64 text above and stored as raw
                // bytes.
                dict_ManifestPlist.Add("BackupKeyBag", Convert.FromBase64String(bkpkey));
                dict_ManifestPlist.Add("Date", DateTime.Now.ToUniversalTime());
                // The manifest is always marked unencrypted.
                dict_ManifestPlist.Add("IsEncrypted", false);
                dict_ManifestPlist.Add("Lockdown", Lockdown);
                // The version strings follow the index format chosen in Init and need to stay
                // consistent with Status.plist's Version.
                if (bManifestDB)
                {
                    dict_ManifestPlist.Add("SystemDomainsVersion", "24.0");
                    dict_ManifestPlist.Add("Version", "10.0");
                }
                else
                {
                    dict_ManifestPlist.Add("SystemDomainsVersion", "12.0");
                    dict_ManifestPlist.Add("Version", "9.0");
                }
                dict_ManifestPlist.Add("WasPasscodeSet", false);
                //Write the file
                if (!Directory.Exists(BackupPath))
                {
                    Directory.CreateDirectory(BackupPath);
                }
                String filename = Path.Combine(BackupPath, "Manifest.plist");
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                PListHelper.SavePlistFile(dict_ManifestPlist, filename);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("CreateManifestPlist failed: " + ex.Message, LogLevel.error);
            }
        }
        /// <summary>
        /// Always returns true. Exceptions are not caught here and pass on to OnWork.
        /// </summary>
        private Boolean CreateStatusPlist()
        {
            NSDictionary statusDict = new NSDictionary();
            statusDict.Add("BackupState", "new");
            statusDict.Add("Date", DateTime.Now.ToUniversalTime());
            statusDict.Add("IsFullBackup", false);
            statusDict.Add("SnapshotState", "finished");
            statusDict.Add("UUID", System.Guid.NewGuid().ToString());
            if (bManifestDB)
            {
                statusDict.Add("Version", "3.0");
            }
            else
            {
                statusDict.Add("Version", "2.4");
            }

            //Write the file
            if (!Directory.Exists(BackupPath))
            {
                Directory.CreateDirectory(BackupPath);
            }
            String filename = Path.Combine(BackupPath, "Status.plist");
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
            PListHelper.SavePlistFile(statusDict, filename);
            return true;
        }
        /// <summary>
        /// Returns false and logs when the plist cannot be written. OnWork ignores the result.
        /// </summary>
        private Boolean CrateBackupInfo()
        {
            try
            {
                NSDictionary dict_InfoDictionary = new NSDictionary();
                dict_InfoDictionary.Add("Build Version", this.Device.Info.BuildVersion);
                dict_InfoDictionary.Add("Device Name", this.Device.Info.DeviceName);
                dict_InfoDictionary.Add("Display Name", this.Device.Info.DisplayName);
                // A fresh GUID, written as 32 upper-case hex digits without dashes, is generated
                // on every build.
                dict_InfoDictionary.Add("GUID", System.Guid.NewGuid().ToString().Replace("-", "").ToUpper());
                dict_InfoDictionary.Add("IMEI", this.Device.Info.IMEI);
                dict_InfoDictionary.Add("Last Backup Date", DateTime.Now.ToUniversalTime());
                dict_InfoDictionary.Add("Product Type", this.Device.Info.ProductType);
                dict_InfoDictionary.Add("Product Version", this.Device.Info.ProductVersion.ToString());
                dict_InfoDictionary.Add("Serial Number", this.Device.Info.SerialNumber);
                dict_InfoDictionary.Add("Target Identifier", this.Device.Info.UDID);
                dict_InfoDictionary.Add("Target Type", "Device");
                // ToUpper throws when UDID is null, and the catch below turns that into a false
                // return.
                dict_InfoDictionary.Add("Unique Identifier", this.Device.Info.UDID.ToUpper());
                dict_InfoDictionary.Add("iTunes Version", "10.5.2");

                //Write the file
                String filename = Path.Combine(BackupPath, "Info.plist");
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                PListHelper.SavePlistFile(dict_InfoDictionary, filename);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("CreateInfoPlist failed: " + ex.Message, LogLevel.error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads summary fields from a backup's Manifest.plist. A missing file gives an empty
        /// BackupDeviceInfo, and absent keys leave their fields unset.
        /// </summary>
        public static BackupDeviceInfo ParseiTunesBackup(String backuppath)
        {
            String filepath = Path.Combine(backuppath, "Manifest.plist");
            if (File.Exists(filepath))
            {
                NSPropertyList plist = NSPropertyList.FromFile(filepath);
                BackupDeviceInfo result = new BackupDeviceInfo();
                if (plist.ContentDict.ContainsKey("IsEncrypted"))
                {
                    result.IsEncrypted = plist.ContentDict.TryGetValue("IsEncrypted", false);
                }
                if (plist.ContentDict.ContainsKey("Date"))
                {
                    result.Time = plist.ContentDict.TryGetString("Date");
                }
                if (plist.ContentDict.ContainsKey("Lockdown"))
                {
                    // If Lockdown is not a dictionary, subdict is null and the next line throws.
                    NSDictionary subdict = plist.ContentDict["Lockdown"] as NSDictionary;
                    if (subdict.ContainsKey("UniqueDeviceID"))
                    {
                        result.UUID = subdict.TryGetString("UniqueDeviceID");
                    }
                    if (subdict.ContainsKey("SerialNumber"))
                    {
                        result.SerialNumber = subdict.TryGetString("SerialNumber");
                    }
                    if (subdict.ContainsKey("ProductVersion"))
                    {
                        result.ProductVersion = subdict.TryGetString("ProductVersion");
                    }
                    if (subdict.ContainsKey("ProductType"))
                    {
                        result.ProductType = subdict.TryGetString("ProductType");
                    }
                    if (subdict.ContainsKey("DeviceName"))
                    {
                        result.DeviceName = subdict.TryGetString("DeviceName");
                    }
                }
                return result;
            }
            return new BackupDeviceInfo();
        }
    }

    /// <summary>
    /// Restores a backup folder to the device. For custom, unencrypted backups it first sets the
    /// index and plists aside under "_custom" names, and OnCompleted puts them back afterwards.
    /// </summary>
    class iTunesRestoreTask : AsyncTask
    {
        IOSUSBConnection Connection;
        String BackupDir;
        String PassWord;
        CustomContentTypes Kind;
        public iTunesRestoreTask(IOSUSBConnection Connection,String BackupDir, String PassWord, CustomContentTypes Kind,
            SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.Connection = Connection;
            this.BackupDir = BackupDir;
            this.Kind = Kind;
            this.PassWord = PassWord;
        }
        private static String CUSTOMMANIFESTDB = "Manifest.db_custom";
        private static String CUSTOMMANIFESTMBDB = "Manifest.mbdb_custom";
        private static String CUSTOMSIGN = "_custom";
        private static String MANIFESTDB = "Manifest.db";
        private static String MANIFESTMBDB = "Manifest.mbdb";
        protected override bool OnWork(object userState)
        {
            AppleRestoreOptions options = AppleRestoreOptions.Default;
            // Encrypted backups and those with no custom kind use the default restore options and
            // skip the renaming.
            if (!String.IsNullOrEmpty(this.PassWord) || this.Kind == CustomContentTypes.NONE)
            {
                options = AppleRestoreOptions.Default;
            }
            else//不是加密的是特殊备份方式，从而设置特殊参数
            {
                options = AppleRestoreOptions.RestoreSystemFiles | AppleRestoreOptions.RestoreShouldReboot |
                   AppleRestoreOptions.RestoreDontCopyBackup | AppleRestoreOptions.RestorePreserveSettings;
                // If preparation fails or returns no task, the renamed files are put back right
                // away before returning.
                if (!base.ExecuteTask(this.ResetBackupFiles(BackupDir, Kind), 0.1))
                {
                    this.RevertBackupFiles(BackupDir);
                    return false;
                }
            }
            // OnCompleted runs when the restore finishes and reverts the renamed files.
            return base.ExecuteTask(this.Connection.Restore(ExpectTaskState.Success, new MutableDirectoryInfo(this.BackupDir), PassWord, options, new SyncCompletedHandler(this.OnCompleted), null), 0.9);
        }
        private void OnCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (this.Kind != CustomContentTypes.NONE)
                RevertBackupFiles(this.BackupDir);
        }
        /// <summary>
        /// Copies first and then optionally deletes, so the source survives when the copy fails.
        /// Errors are logged and never rethrown.
        /// </summary>
        private void ChangeFileName(String srcname,String newname,Boolean bDelold)
        {
            try
            {
                if (!String.IsNullOrEmpty(srcname) && File.Exists(srcname) && !String.IsNullOrEmpty(newname))
                {
                    File.Copy(srcname, newname,true);
                    if(bDelold)
                        File.Delete(srcname);
                }
            }
            catch(Exception ex)
            {
                Loger.WriteLine("ChangeFileName failed: " + srcname, ex);
            }
        }
        private IAsyncTask ResetBackupFiles(String backuppath, CustomContentTypes kind)
        {
            String WhatsAppFile = Path.Combine(backuppath, iTunesRestoreTask.MANIFESTDB);
            if (!File.Exists(WhatsAppFile))
            {
                WhatsAppFile = Path.Combine(backuppath, iTunesRestoreTask.MANIFESTMBDB);
            }
            else
            {
                // Opening and closing the database here happens before its file is copied.
                using (SqliteHelper fdb = new SqliteHelper(WhatsAppFile))
                {
                    fdb.Open();
                    fdb.Close();
                }
            }
            if (File.Exists(WhatsAppFile))
            {
                String newmbdbfile = WhatsAppFile + CUSTOMSIGN;
                // The index is copied without deleting it, so the original stays in place while
                // the plists are moved aside.
                this.ChangeFileName(WhatsAppFile, newmbdbfile, false);
                String newinfofile = Path.Combine(backuppath, "Status.plist");
                newmbdbfile = newinfofile + CUSTOMSIGN;
                this.ChangeFileName(newinfofile, newmbdbfile,true);
                newinfofile = Path.Combine(backuppath, "Manifest.plist");
                newmbdbfile = newinfofile + CUSTOMSIGN;
                this.ChangeFileName(newinfofile, newmbdbfile,true);
                newinfofile = Path.Combine(backuppath, "Info.plist");
                newmbdbfile = newinfofile + CUSTOMSIGN;
                this.ChangeFileName(newinfofile, newmbdbfile,true);
                CustomRestoreMbdbBuildTask PurplebuddyTask = new CustomRestoreMbdbBuildTask(this.Connection, backuppath, kind, null, null);
                PurplebuddyTask.Start();
                return PurplebuddyTask;
            }
            return null;
        }
        /// <summary>
        /// Undoes ResetBackupFiles. The mbdb name is checked first, then the db name. Example:
        /// "Manifest.db_custom" becomes "Manifest.db" once the "_custom" suffix is removed.
        /// </summary>
        private void RevertBackupFiles(String backuppath)
        {
            String WhatsAppFile = Path.Combine(backuppath, iTunesRestoreTask.CUSTOMMANIFESTMBDB);
            if (!File.Exists(WhatsAppFile))
            {
                WhatsAppFile = Path.Combine(backuppath, iTunesRestoreTask.CUSTOMMANIFESTDB);
            }
            if (File.Exists(WhatsAppFile))
            {
                String newmbdbfile = WhatsAppFile.Remove(WhatsAppFile.LastIndexOf(iTunesRestoreTask.CUSTOMSIGN));
                this.ChangeFileName(WhatsAppFile, newmbdbfile,true);
                String newinfofile = Path.Combine(backuppath, "Status.plist");
                newmbdbfile = newinfofile + CUSTOMSIGN;
                this.ChangeFileName(newmbdbfile, newinfofile,true);
                newinfofile = Path.Combine(backuppath, "Manifest.plist");
                newmbdbfile = newinfofile + CUSTOMSIGN;
                this.ChangeFileName(newmbdbfile, newinfofile,true);
                newinfofile = Path.Combine(backuppath, "Info.plist");
                newmbdbfile = newinfofile + CUSTOMSIGN;
                // When Info.plist has no saved copy, any Info.plist left in the folder is deleted
                // instead.
                if (File.Exists(newmbdbfile))
                {
                    this.ChangeFileName(newmbdbfile, newinfofile,true);
                }
                else if (File.Exists(newinfofile))
                {
                   try
                   {
                       File.Delete(newinfofile);
                   }
                   catch
                   {
                   }
                }
            }
        }
    }
}
