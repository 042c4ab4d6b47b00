/*
 * Backs up only selected content from an iOS device by adding filters on top of the base backup
 * task. Callers register content categories, app ids or outside filters before the task runs.
 * OnPreExecute binds every filter to this task, turns app-related flags into bundle ids and looks
 * up each app's container paths. During work, the existing manifest is first reduced by leaving
 * out records that are selected but not yet on disk. Each candidate file is then offered to the
 * filters in order, and the first filter to accept it is remembered until its after-backup
 * callback. After a successful run, a second manifest listing the records actually present in the
 * backup is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.IO;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// 仅备份自定义指定的核心数据卡功能
    /// </summary>
    internal class CustomBackupTask : BackupTask, ICustomBackupTask
    {
        /// <summary>
        /// Single filter shared by all built-in content categories; it is created on the first
        /// AddContentFilter call and also receives every app id, container path and app-group id
        /// resolved in AddAppContent.
        /// </summary>
        private CustomBackupFilter contentFilter;
        private CustomContentTypes contentTypes;
        /// <summary>
        /// Checked in insertion order by both OnCheckBackupFile and OnCheckIncBackupFile, and the
        /// first filter that accepts a file wins, so the order decides which filter gets the
        /// after-backup callback.
        /// </summary>
        private List<CustomBackupFilter> filters = new List<CustomBackupFilter>();
        /// <summary>
        /// Used as a set of lower-case extensions without the dot; it is filled in OnPreExecute and
        /// read by IsNeedAppFile for audio and document files.
        /// </summary>
        private Dictionary<string, int> includeExtensionDict = new Dictionary<string, int>();
        /// <summary>
        /// Union of the app media kinds enabled through AddContentFilter; IsNeedAppFile accepts an
        /// app file only if its extension maps to one of these.
        /// </summary>
        private MediaType filterAppMediaTypes;
        /// <summary>
        /// Keyed by FileID, it holds the BackupFileInfo of each non-manifest file that ended up
        /// used.
        /// </summary>
        private Dictionary<string, BackupedFileInfo> backupedfiles = new Dictionary<string, BackupedFileInfo>();
        /// <summary>
        /// Used as a set: adding the same id again keeps one entry, so each app is looked up only
        /// once in OnPreExecute.
        /// </summary>
        private Dictionary<string, int> filterAppIds = new Dictionary<string, int>();

        public CustomBackupTask(AMDevice device, IMutableDirectoryInfo source, AppleBackupOptions options, SyncCompletedHandler completed, object userState) 
            : base(device, source, options, completed, userState)
        {
            // Marks this run as not a full backup; the flag is a field of the base task.
            this.isFullBackup = false;
        }

        public void AddFilter(ICustomBackupFilter filter)
        {
            // Accepts only CustomBackupFilter instances; any other ICustomBackupFilter fails the
            // cast with an InvalidCastException.
            this.filters.Add((CustomBackupFilter)filter);
        }

        public void AddContentFilter(CustomContentTypes types)
        {
            // Flags add up across calls, so calling with Contacts and then with Messages leaves
            // both set; contentTypes is read again in OnPreExecute and in the all-app-files
            // checks.
            this.contentTypes |= types;
            int version = device.Info.ProductVersion.Major;

            // The shared filter is appended to filters only once, when it is first created, so its
            // position relative to filters from AddFilter depends on the order of calls.
            if (contentFilter == null)
            {
                contentFilter = new CustomBackupFilter();
                filters.Add(contentFilter);
            }

            // Contacts
            if ((types & CustomContentTypes.Contacts) == CustomContentTypes.Contacts)
            {
                this.contentFilter.AddFilterFiles(new string[] { "31bb7ba8914766d4ba40d6dfb6113c8b614be442",
                    // Contacts
                    "cd6702cea29fe89cf280a76794405adb17f9a0ee",
                    /*com.outlook.Z7.account.sqlite*/"943624fd13e27b800cc6d9ce1100c22356ee365c"});

                this.contentFilter.AddFilterDir("/var/mobile/Library/Accounts");
                this.contentFilter.AddFilterDir("/var/mobile/Library/AddressBook");
            }

            // Messages
            if ((types & CustomContentTypes.Messages) == CustomContentTypes.Messages)
            {
                this.contentFilter.AddFilterFiles(new string[] {  "3d0d7e5fb2ce288813306e4d4636395e047a3d28"   /*sms.db*/});

                this.contentFilter.AddFilterDir("/var/mobile/Library/SMS");
            }

            //CallLogs
            if ((types & CustomContentTypes.CallLogs) == CustomContentTypes.CallLogs)
            {
                // The call-history file ID depends on the major iOS version: 8 and later use the
                // first ID, older versions the second.
                if (device.Info.ProductVersion.Major >= 8)
                    this.contentFilter.AddFilterFiles(new string[] { "5a4935c78a5255723f707230a451d79c540d2741"   /*CallHistory.storedata*/ });
                else
                    this.contentFilter.AddFilterFiles(new string[] { "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca"   /*call_history.db*/ });

            }

            //BlockList
            if ((types & CustomContentTypes.BlockedList) == CustomContentTypes.BlockedList)
            {
                this.contentFilter.AddFilterFiles(new string[] { "87e0d90ff42cd4c7453134571403103fb97af437"   /*Library/Preferences/com.apple.corte....plist*/});
            }

            // Calendar
            if ((types & CustomContentTypes.Calendar) == CustomContentTypes.Calendar 
                || (types & CustomContentTypes.Reminders) == CustomContentTypes.Reminders )
            {
                // Calendar and Reminders share the same two file IDs, so selecting either one
                // backs up both.
                this.contentFilter.AddFilterFiles(new string[] { "2041457d5fe04d39d0ab481178355df6781e6858" /*ios5:Calendar.sqlitedb  ios7:Calendar.sqlitedb */,
                "22b5fb3c3890cfc5cee685c923922e8ebe8ee9fd"/*Library/Calendar/Calendar.sqlitedb*/});
            }

            //BrowserMark
            if ((types & CustomContentTypes.BrowserMark) == CustomContentTypes.BrowserMark)
            {
                this.contentFilter.AddFilterFiles(new string[] { "d1f062e2da26192a6625d968274bfda8d07821e4" /*ios7:Bookmarks.db ios6:bookmarks.plist*/});
            }

            if ((types & CustomContentTypes.BrowserHistory) == CustomContentTypes.BrowserHistory)
            {
                // Three ranges map to different IDs: major 8 and up, exactly 7, and 6 or lower;
                // the same flag also adds an app id in OnPreExecute.
                if(version>=8)
                    contentFilter.AddFilterFile("e74113c185fd8297e140cfcf9c99436c5cc06b57"  /*History.db*/);
                else if(version >= 7)
                    contentFilter.AddFilterFile("ed50eadf14505ef0b433e0c4a380526ad6656d3a"  /*History.plist*/);
                else
                    contentFilter.AddFilterFile("1d6740792a2b845f4c1e6220c43906d7f0afe8ab"   /*History.plist*/);
            }

            //Clock
            if ((types & CustomContentTypes.AlarmClock) == CustomContentTypes.AlarmClock)
            {
                // Branches are checked from newest down, and 9.3 is tested against the full
                // version because the major number alone cannot tell 9.2 from 9.3: 12.0 takes the
                // first branch, 9.3.5 the second, 9.2.1 the third.
                if (version >= 12)
                    contentFilter.AddFilterFile("cc723e4537a6d5120fb720dda7dd18b10f3f4a97"  /*com.apple.mobiletimerd.plist*/);
                else if (device.Info.ProductVersion >= new Version(9, 3, 0))
                    contentFilter.AddFilterFile("10d00bb4c9eddd89f462d1d19a1e0b352870d738"   /*Library/Accounts/com.apple.MobileTimerAccount.plist*/);
                else if(version >= 9)
                    contentFilter.AddFilterFile("38a7bc2f8af43c0fbe14088e46608261a45868c0"   /*Library/Preferences/com.apple.mobiletimerd.plist*/);
                else if (version >= 7)
                    contentFilter.AddFilterFile("d17178b36c7ed04b7da6802ac579c9bb5edc4892");
                else
                    contentFilter.AddFilterFile("40f85bf64e662a9fad385d4ae4c56352a2355443");
                
                // This ID is added for every version, in addition to the version-specific ID
                // above.
                contentFilter.AddFilterFile("f30d6ef41c65177e0d949cbbefa7e114bb39a212"                   /*Library/Preferences/com.apple.DataAccess.plist*/);
            }

            //Notes
            if ((types & CustomContentTypes.Notes) == CustomContentTypes.Notes)
            {
                // On 9 and later the same flag also makes OnPreExecute add the notes app id, so
                // that app's container is included too.
                if(version >= 9)
                    contentFilter.AddFilterFile("4f98687d8ab0d6d1a371110e6b7300f6e465bef2");          //Notes/note.sqlite
                contentFilter.AddFilterFile("ca3bc056d4da0bbf88b5fb3be254f3b7147e639c"                 /*Application Support/com.apple.stickers.notes/15.dat*/);
            }

            //Photos
            if ((types & CustomContentTypes.Photos) != 0)
            {
                // Unlike the other categories, this branch runs when any bit of Photos is present
                // in types, not only when all of its bits are.
                contentFilter.AddFilterFile("12b144c0bd44f2b3dffd9186d3f9c05b917cee25"                  /*Media/PhotoData/Photos.sqlite*/);
                contentFilter.AddFilterDirs(new string[]{
                    "/var/mobile/Media/DCIM/",
                    "/var/mobile/Media/PhotoData/Thumbnails/",
                    "/var/mobile/Media/PhotoData/Metadata/",
                    "/var/mobile/Media/PhotoData/Mutations/"
                });
            }

            if ((types & CustomContentTypes.Recordings) == CustomContentTypes.Recordings)
            {
                contentFilter.AddFilterFile("303e04f2a5b473c5ca2127d65365db4c3e055c05"              /*Library/Preferences/com.apple.voicememos.recordings.plist*/);
                // The recordings database file is registered only on 12 and later; the Recordings
                // directory is added on all versions.
                if(version >= 12)
                    contentFilter.AddFilterFile("d772584b01fa324f5e88f2775869130f56a46e02"              /*Library/Application Support/com.apple.voicememos/Recordings/CloudRecordings.db*/);
                contentFilter.AddFilterDir("/var/mobile/Media/Recordings");
            }

            if ((types & CustomContentTypes.Ringtones) == CustomContentTypes.Ringtones)
            {
                contentFilter.AddFilterFile("662bc19b13aecef58a7e855d0316e4cf61e2642b");
            }

            if ((types & CustomContentTypes.Voicemail) == CustomContentTypes.Voicemail)
            {
                contentFilter.AddFilterFile("992df473bbb9e132f4b3b6e4d33f72171e97bc7a"                  /*Library/Preferences/com.apple.voicemail.settings.plist*/);
                contentFilter.AddFilterDir("/var/mobile/Library/Voicemail");
            }

            //壁纸
            if ((types & CustomContentTypes.Wallpaper) == CustomContentTypes.Wallpaper)
            {
                contentFilter.AddFilterFiles(new string[]{
                    "662bc19b13aecef58a7e855d0316e4cf61e2642b",
                    "e779d740418fb576d2361bfbfa38dc20527c82df",
                    "b97b0c3bc8a6bb221d0849b450fbd92b5d06a301",
                    "0c371b8c5e4b666e1f09053b29c3a2d434b2e2d9",
                    "86736007d0166a18c646c567279b75093fc066fe"      /*Library/SpringBoard/LockBackground.cpbitmap, which WallpaperDB reads*/
                });
            }

            // 应用内照片
            if ((types & CustomContentTypes.AppPhotos) == CustomContentTypes.AppPhotos)
            {
                // App media kinds go both into this task's own mask, which IsNeedAppFile uses, and
                // into the shared filter.
                this.filterAppMediaTypes |= MediaType.photo;
                this.contentFilter.AddFilterAppMediaType(MediaType.photo);
            }
            // 应用内视频
            if ((types & CustomContentTypes.AppVideos) == CustomContentTypes.AppVideos)
            {
                this.filterAppMediaTypes |= MediaType.video;
                this.contentFilter.AddFilterAppMediaType(MediaType.video);
            }
            // 应用内文档
            if ((types & CustomContentTypes.AppDocuments) == CustomContentTypes.AppDocuments)
            {
                this.filterAppMediaTypes |= MediaType.document;
                this.contentFilter.AddFilterAppMediaType(MediaType.document);
            }
        }

        public void AddFilterAppId(string appId)
        {
            // Only records the id; the container lookup happens in OnPreExecute, so ids added
            // after that point are not resolved.
            this.filterAppIds[appId] = 1;
        }

        protected override void OnPreExecute()
        {
            // Base setup runs first, then every filter is bound to this task before any file is
            // checked.
            base.OnPreExecute();

            foreach (CustomBackupFilter filter in this.filters)
            {
                filter.SetBackupTask(this);
            }
            // App Docucments extensions
            string[] exts = new string[] { "txt", "pdf", "doc", "docx", "xls", "xlsx", "ppt", "pptx", "numbers", "pages", "key", "zip" };
            // Fills the extension set that IsNeedAppFile uses for audio and document files; the
            // value 1 only marks presence.
            foreach (string item in exts)
            {
                includeExtensionDict[item] = 1;
            }

            // Each app-related content flag is turned into that app's bundle id, so its container
            // directories are backed up.
            if ((this.contentTypes & CustomContentTypes.WeChat) == CustomContentTypes.WeChat)
            {
                this.AddFilterAppId("com.tencent.xin");
            }
            if ((this.contentTypes & CustomContentTypes.WhatsApp) == CustomContentTypes.WhatsApp)
            {
                this.AddFilterAppId("net.whatsapp.WhatsApp");
            }
            if ((this.contentTypes & CustomContentTypes.Line) == CustomContentTypes.Line)
            {
                this.AddFilterAppId("jp.naver.line");
            }
            if ((this.contentTypes & CustomContentTypes.Kik) == CustomContentTypes.Kik)
            {
                this.AddFilterAppId("com.kik.chat");
            }
            if ((this.contentTypes & CustomContentTypes.Viber) == CustomContentTypes.Viber)
            {
                this.AddFilterAppId("com.viber");
            }
            if ((this.contentTypes & CustomContentTypes.FacebookMessenger) == CustomContentTypes.FacebookMessenger)
            {
                this.AddFilterAppId("com.facebook.messenger");
            }
            if ((this.contentTypes & CustomContentTypes.BrowserHistory) == CustomContentTypes.BrowserHistory)
            {
                this.AddFilterAppId("com.apple.mobilesafari");
            }
            // Notes app data is added only on major version 9 or later, matching the version check
            // for the notes database in AddContentFilter.
            if (device.Info.ProductVersion.Major >= 9
                && (this.contentTypes & CustomContentTypes.Notes) == CustomContentTypes.Notes)
            {
                this.AddFilterAppId("com.apple.mobilenotes");
            }

            // Runs one synchronous lookup per distinct app id; this uses contentFilter, so
            // AddContentFilter must have been called first.
            foreach (string appId in this.filterAppIds.Keys)
            {
                AddAppContent(appId);
            }
        }

        protected override bool OnWork(object workUserState)
        {
            Loger.Trace(string.Format("CustomBackupTask Contents:{0}", this.contentTypes.ToString()));

            foreach (CustomBackupFilter filter in this.filters)
            {
                filter.Log();
            }

            // The manifest is reworked before the base work runs; its boolean result is not
            // checked here.
            RebuildMbdbFile();

            bool rc = base.OnWork(workUserState);
            // The manifest of files actually present is built only after a successful run.
            if (rc)
            {
                //显示已经备份的文件
                BuildBackupedManifest();
            }
            return rc;
        }

        private void BuildBackupedManifest()
        {
            // Without an existing manifest, nothing is written.
            IMutableFileInfo manifestDbFileInfo = MbdbFileParser.GetManifestFileInfo(this.device, this.source, false);
            if (!manifestDbFileInfo.Exists)
            {
                return;
            }
            try
            {
                MbdbFileParser manifestDb = new MbdbFileParser(manifestDbFileInfo.GetProvider());

                Dictionary<string, MBFileRecord> ms = new Dictionary<string, MBFileRecord>();
                foreach (var item in manifestDb.Files)
                {
                    MBFileRecord fileRecord = item.Value;
                    // Directory and other non-file records are dropped, as are files whose backup
                    // copy is missing from source.
                    if (fileRecord.FileType != MbdbFileType.File)
                    {
                        continue;
                    }

                    var backFileInfo = this.source.GetFile(this.GetBackupFilePath(item.Key));
                    if (!backFileInfo.Exists)
                    {
                        continue;
                    }

                    ms[item.Key] = fileRecord;
                }

                // The kept records go to a separate file whose path is derived from the manifest's
                // full name with "_exists", so the manifest itself is not rewritten; parse or
                // write errors are logged, not thrown.
                IMutableFileInfo fileInfo = source.GetFile(source.PathUtils.AppendFileName(manifestDbFileInfo.FullName, "_exists"));
                base.ExecuteTask(MbdbFileRebuildTask.GetRebuildTask(fileInfo, ms.Values, false), 0);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Parse mbdb error: ", ex);
            }
        }

        private void AddAppContent(string appId)
        {
            // The app id is registered with the filter even if the lookup below fails.
            this.contentFilter.AddFilterAppIds(new string[] { appId });
            LookupAppTask task = new LookupAppTask(this.device, appId, null, null);
            if (base.ExecuteTask(task, 0))
            {
                // Reads this app's entry under LookupResult; the group-container and entitlement
                // steps below run only when a non-empty container path was found.
                NSDictionary appInfo = task.AppInfo.TryGetDict(string.Format("LookupResult/{0}",appId), NSDictionary.Empty);
                if (appInfo != null)
                {
                    // A leading "/private" is stripped, so
                    // "/private/var/mobile/Containers/Data/Application/X" becomes
                    // "/var/mobile/Containers/Data/Application/X", the form OnCheckBackupFile
                    // compares against.
                    string container = appInfo.TryGetString("Container").RemoveStart("/private");
                    if (!string.IsNullOrEmpty(container))
                    {
                        contentFilter.AddFilterDir(container);

                        NSDictionary groups = appInfo.TryGetDict("GroupContainers", NSDictionary.Empty);
                        if (groups != null)
                        {
                            foreach (var item in groups)
                            {
                                // Group container values that are not strings, or are empty, are
                                // skipped.
                                string path = item.Value as string;
                                if(!string.IsNullOrEmpty(path))
                                    contentFilter.AddFilterDir(path.RemoveStart("/private"));
                            }
                        }

                        NSArray appGroupIds = appInfo.TryGetArray("Entitlements/com.apple.security.application-groups", NSArray.Empty);
                        if (appGroupIds != null)
                        {
                            // Each element is cast to string, and every app-group id is handed to
                            // the filter one at a time.
                            foreach (string item in appGroupIds)
                            {
                                this.contentFilter.AddFilterAppGroupIds(new string[] { item });
                            }
                        }
                    }
                }
            }
        }

        protected override void OnCheckBackupFile(BackupFileEventArgs e)
        {
            // Files already chosen by the base logic, and the manifest file itself, bypass the
            // filters.
            if (!e.UseFile && e.FileType != BackupFileType.ManifestFile)
            {
                foreach (CustomBackupFilter item in filters)
                {
                    item.OnCheckBackupFile(e);
                    if (e.UseFile)
                    {
                        // Remembers which filter accepted this file, so OnAfterBackupFile notifies
                        // only that filter.
                        item.LastUseFileID = e.FileID;
                        break;
                    }
                }

                // Fallback for the all-app-files setting: only app data container paths are
                // considered, and the decision rests on the file extension alone.
                if (!e.UseFile && (this.contentTypes & CustomContentTypes.AllAppFiles) != 0)
                {
                    if (e.FileName.StartsWith("/var/mobile/Containers/Data/Application/"))
                    {
                        e.UseFile = this.IsNeedAppFile(e.FileName);
                    }
                }
            }
        }

        protected override void OnAfterBackupFile(BackupFileEventArgs e)
        {
            base.OnAfterBackupFile(e);
            if (e.FileType != BackupFileType.ManifestFile)
            {
                foreach (CustomBackupFilter item in filters)
                {
                    // Only the filter that claimed this FileID gets the callback; every filter's
                    // LastUseFileID is then cleared, so a stale ID cannot match a later file.
                    if (item.LastUseFileID == e.FileID)
                    {
                        item.OnAfterBackupFile(e);
                    }
                    item.LastUseFileID = null;
                }

                if (e.UseFile)
                {
                    // A later file with the same FileID replaces the earlier entry.
                    backupedfiles[e.FileID] = e.BackupFileInfo;
                }
            }
        }

        private bool IsNeedAppFile(string fileName)
        {
            bool rc = false;
            // The extension is lower-cased first, so "IMG.JPG" and "img.jpg" are treated the same;
            // a name with no extension is rejected.
            string extensioin = UnixPath.GetExtensionWithoutDot(fileName).SafeToLower();
            if (!string.IsNullOrEmpty(extensioin))
            {
                MediaType mt = MediaTypeHelper.MediaTypeByExtension(extensioin);
                if ((mt & this.filterAppMediaTypes) != MediaType.None)
                {
                    // Photo and video are accepted by media type alone, while audio and document
                    // also need the extension in includeExtensionDict: "notes.pdf" passes when
                    // documents are enabled, but a document extension not in that list fails. A
                    // media type matching no case gives false.
                    switch (mt)
                    {
                        case MediaType.photo:
                        case MediaType.video:
                            rc = true;
                            break;
                        case MediaType.audio:
                            rc = includeExtensionDict.ContainsKey(extensioin);
                            break;
                        case MediaType.document:
                            rc = includeExtensionDict.ContainsKey(extensioin);
                            break;
                    }
                }
            }
            return rc;
        }

        private bool RebuildMbdbFile()
        {
            bool isOk = false;
            IMutableFileInfo manifestDbFileInfo = MbdbFileParser.GetManifestFileInfo(this.device, this.source, false);
            if (manifestDbFileInfo.Exists)
            {
                try
                {
                    MbdbFileParser manifestDb = new MbdbFileParser(manifestDbFileInfo.GetProvider());

                    Dictionary<string, MBFileRecord> ms = new Dictionary<string, MBFileRecord>();
                    // A record is left out of ms only when it is selected and has no local backup
                    // file yet; unselected records, and selected ones already on disk, are kept.
                    foreach (MBFileRecord item in manifestDb.Files.Values)
                    {
                        bool ok = OnCheckIncBackupFile(item);
                        if (ok)
                        {
                            ok = !IDirectoryInfoHelper.FileExists(this.source, this.GetBackupFilePath(item.Key));
                        }

                        if (ok)
                        {
                            continue;
                        }

                        ms.Add(item.Key, item);
                    }

                    // On success the method returns here; the fallback below is reached only when
                    // the manifest is missing or parsing threw.
                    return MakeIncManifestFile(ms, manifestDbFileInfo);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Parse mbdb error: ", ex);
                }
            }
            // A new manifest is built only off Android, so the build task's buildEmptydb argument
            // is always false on this path.
            if (!isOk && !OSUtils.IsAndroid)
            {
                isOk = base.ExecuteTask(MbdbFileBuildTask.GetBuildTask(device, manifestDbFileInfo, OSUtils.IsAndroid), 0);
            }
            return isOk;
        }

        protected override bool OnCheckIncBackupFile(MBFileRecord item)
        {
            bool rc = false;

            // The first filter that accepts the record ends the loop.
            foreach (CustomBackupFilter filter in this.filters)
            {
                rc = filter.OnCheckIncBackupFile(item);
                if (rc)
                {
                    break;
                }
            }

            if (!rc && (this.contentTypes & CustomContentTypes.AllAppFiles) != 0)
            {
                // The all-app-files fallback covers both app and app-group domains and judges the
                // record's relative path by extension through IsNeedAppFile.
                if (item.Domain.StartsWith("AppDomain-") || item.Domain.StartsWith("AppDomainGroup-"))
                {
                    rc = this.IsNeedAppFile(item.Path);
                }
            }
            return rc;
        }
    }
}
