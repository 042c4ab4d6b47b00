using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's databases in a working folder: a custom backup of the content types asked
    /// for, kept (and updated incrementally) in a temporary folder named after the device and
    /// removed when the device goes. Files are found by their backup domain and path. Databases
    /// changed in the folder go back to the device by a restore of just those files (Restore).
    /// </summary>
    internal class IOSBackupSource : IDisposable
    {
        /// <summary>
        /// The content read from the device's databases.
        /// </summary>
        public const CustomContentTypes PersonalData = CustomContentTypes.Contacts | CustomContentTypes.Messages
            | CustomContentTypes.CallLogs | CustomContentTypes.Calendar | CustomContentTypes.Notes;

        private readonly AMDevice device;
        private readonly object syncObject = new object();
        private CustomContentTypes loaded = CustomContentTypes.None;
        private string folder;

        public IOSBackupSource(AMDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// The working folder of the backup.
        /// </summary>
        public string Folder
        {
            get
            {
                if (this.folder == null)
                {
                    string id = this.device.UDID;
                    if (string.IsNullOrEmpty(id))
                    {
                        id = this.device.PSN;
                    }
                    this.folder = Path.Combine(Path.Combine(Path.GetTempPath(), "ZALRELIN-iOS"), id);
                }
                return this.folder;
            }
        }

        /// <summary>
        /// Backs up the content types not brought yet (as a child of task); true when they are
        /// all at hand.
        /// </summary>
        public bool Prepare(IAsyncTaskExecution task, CustomContentTypes types)
        {
            lock (this.syncObject)
            {
                CustomContentTypes missing = types & ~this.loaded;
                if (missing == CustomContentTypes.None)
                {
                    return true;
                }
                if (!this.device.IsArrived)
                {
                    return false;
                }
                Directory.CreateDirectory(this.Folder);
                CustomBackupTask backup = new CustomBackupTask(this.device, new MutableDirectoryInfo(this.Folder), AppleBackupOptions.None, null, null);
                backup.AddContentFilter(missing);
                bool ok = task != null ? task.ExecuteTask(backup) : backup.Start(true);
                if (ok)
                {
                    this.loaded |= missing;
                }
                else
                {
                    Loger.WriteLine(string.Format("iOS backup of {0} failed: {1}", missing, backup.ErrorText), LogLevel.Error);
                }
                return ok;
            }
        }

        /// <summary>
        /// The local path of a backed-up file, or null when the backup does not hold it.
        /// </summary>
        public string GetFile(string domain, string relativePath)
        {
            string key = MbdbFileParser.ComputeKey(domain, relativePath);
            string nested = Path.Combine(Path.Combine(this.Folder, key.Substring(0, 2)), key);
            if (File.Exists(nested))
            {
                return nested;
            }
            string flat = Path.Combine(this.Folder, key);
            return File.Exists(flat) ? flat : null;
        }

        /// <summary>
        /// Where the working folder keeps a file (its backed-up copy, or a file new to the device
        /// written there for a restore); its folder is made.
        /// </summary>
        public string GetNewFile(string domain, string relativePath)
        {
            string local = this.GetFile(domain, relativePath);
            if (local != null)
            {
                return local;
            }
            string key = MbdbFileParser.ComputeKey(domain, relativePath);
            string dir = Path.Combine(this.Folder, key.Substring(0, 2));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, key);
        }

        /// <summary>
        /// The options of a restore of some files: the files are written, everything else on the
        /// device stays, and the device restarts to take them (the options the program's custom
        /// restores use).
        /// </summary>
        private const AppleRestoreOptions PartialRestoreOptions = AppleRestoreOptions.RestoreSystemFiles | AppleRestoreOptions.RestoreShouldReboot
            | AppleRestoreOptions.RestoreDontCopyBackup | AppleRestoreOptions.RestorePreserveSettings;

        /// <summary>
        /// Writes the working folder's copies of the given files (domain, relative path) back to
        /// the device (as a child of task): a backup folder holding just these files, with their
        /// manifest entries brought to the files' new sizes and times, is restored to the device.
        /// Once the device has taken them the working manifest lists the new versions, so the
        /// next backup does not bring them again.
        /// </summary>
        public bool Restore(IAsyncTaskExecution task, ICollection<KeyValuePair<string, string>> files)
        {
            lock (this.syncObject)
            {
                if (!this.device.IsArrived)
                {
                    return false;
                }
                string manifestPath = Path.Combine(this.Folder, MbdbFileParser.ManifestdbFileName);
                if (!File.Exists(manifestPath))
                {
                    Loger.WriteLine("iOS restore: the working folder holds no manifest", LogLevel.Error);
                    return false;
                }
                MbdbFileParser manifest = new MbdbFileParser(manifestPath);
                string dir = Path.Combine(Path.Combine(Path.GetTempPath(), "ZALRELIN-iOS-restore"), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                try
                {
                    foreach (string name in new[] { "Info.plist", "Status.plist", "Manifest.plist" })
                    {
                        string source = Path.Combine(this.Folder, name);
                        if (File.Exists(source))
                        {
                            File.Copy(source, Path.Combine(dir, name), true);
                        }
                    }
                    List<MBFileRecord> records = new List<MBFileRecord>();
                    foreach (KeyValuePair<string, string> file in files)
                    {
                        string local = this.GetFile(file.Key, file.Value);
                        if (local == null)
                        {
                            Loger.WriteLine(string.Format("iOS restore: {0} {1} is not in the working folder", file.Key, file.Value), LogLevel.Error);
                            return false;
                        }
                        string key = MbdbFileParser.ComputeKey(file.Key, file.Value);
                        MBFileRecord record;
                        if (!manifest.Files.TryGetValue(key, out record))
                        {
                            record = NewFileRecord(key, file.Key, file.Value);
                            manifest.Files[key] = record;
                        }
                        record.UpdateFileInfo(new MutableFileInfo(local), false);
                        string target = Path.Combine(Path.Combine(dir, key.Substring(0, 2)), key);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(local, target, true);
                        records.Add(record);
                    }
                    MutableFileInfo restoreManifest = new MutableFileInfo(Path.Combine(dir, MbdbFileParser.ManifestdbFileName));
                    if (!task.ExecuteTask(MbdbFileRebuildTask.GetRebuildTask(restoreManifest, records, false), 0))
                    {
                        return false;
                    }
                    RestoreTask restore = new RestoreTask(this.device, new MutableDirectoryInfo(dir), null, PartialRestoreOptions, null, null);
                    if (!task.ExecuteTask(restore, 0.8))
                    {
                        Loger.WriteLine(string.Format("iOS restore failed: {0} {1}", restore.ErrorCode, restore.ErrorText), LogLevel.Error);
                        return false;
                    }
                    task.ExecuteTask(MbdbFileRebuildTask.GetRebuildTask(new MutableFileInfo(manifestPath), manifest.Files.Values, false), 0);
                    return true;
                }
                finally
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (IOException ex)
                    {
                        Loger.WriteLine("Delete iOS restore folder error: ", ex);
                    }
                }
            }
        }

        /// <summary>
        /// The manifest entry of a file the device did not have yet: a regular file of the
        /// mobile user, readable by the device while unlocked.
        /// </summary>
        private static MBFileRecord NewFileRecord(string key, string domain, string relativePath)
        {
            MBFileRecord record = new MBFileRecord();
            record.Key = key;
            record.Domain = domain;
            record.Path = relativePath;
            record.FileType = MbdbFileType.File;
            record.Mode = 0x81A4;
            record.UserId = 501;
            record.GroupId = 501;
            record.inode = ++MBFileRecord.maxinode;
            record.ProtectionClass = MbdbProtectionClass.ProtectionClass3;
            return record;
        }

        /// <summary>
        /// Drops the working copies of the given files and forgets the content types read from
        /// them, so the next Prepare brings them from the device again (after a write that did
        /// not reach the device).
        /// </summary>
        public void Discard(CustomContentTypes types, ICollection<KeyValuePair<string, string>> files)
        {
            lock (this.syncObject)
            {
                this.loaded &= ~types;
                foreach (KeyValuePair<string, string> file in files)
                {
                    string local = this.GetFile(file.Key, file.Value);
                    if (local != null)
                    {
                        File.Delete(local);
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (this.syncObject)
            {
                this.loaded = CustomContentTypes.None;
                if (this.folder != null && Directory.Exists(this.folder))
                {
                    try
                    {
                        Directory.Delete(this.folder, true);
                    }
                    catch (IOException ex)
                    {
                        Loger.WriteLine("Delete iOS working folder error: ", ex);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Loger.WriteLine("Delete iOS working folder error: ", ex);
                    }
                }
            }
        }
    }
}
