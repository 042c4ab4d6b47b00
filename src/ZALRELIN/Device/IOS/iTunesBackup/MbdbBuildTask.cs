using System;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.iTunesBackup
{
    /// <summary>
    /// Builds entries in a shared key-to-record map for a backup index and places each file's
    /// content in the backup store under its computed key.
    /// </summary>
    class MbdbBuildTask : AsyncTask
    {
        protected IMutableDirectoryInfo localsource = null;
        protected IMutableDirectoryInfo storage = null;
        protected bool isManifestDB = false;
        protected Dictionary<string, MBFileRecord> files = null;

        public MbdbBuildTask(IMutableDirectoryInfo localsource, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.localsource = localsource;
            // Storage starts as the local source, so backup paths resolve against the same
            // directory tree unless a subclass changes it.
            this.storage = localsource;
        }

        protected override bool OnWork(object userState)
        {
            return base.OnWork(userState);
        }

       
        /// <summary>
        /// Both the index format flag and the record map must be set before any Add method runs,
        /// since every one of them reads the map.
        /// </summary>
        protected void SetMbdbRecordProperties(bool biOS10, Dictionary<string, MBFileRecord> records)
        {
            this.isManifestDB = biOS10;
            this.files = records;
        }

        private IMutableFileInfo GetBackupFileInfo(string key)
        {
            string filePath = this.GetBackupFilePath(key);
            return storage.GetFile(filePath);
        }

        protected string GetLocalBackupFilePath(string key)
        {
            string localFilePath; ;
            // In the manifest database layout, a key longer than 20 characters lives in a
            // subfolder named by its first two characters; a key "ab12..." maps to "ab/ab12...".
            // Shorter, null or empty keys stay flat.
            if (this.isManifestDB && !string.IsNullOrEmpty(key) && key.Length > 20)
            {
                localFilePath = PathUtils.Combine(storage.FullName,
                    key.Substring(0, 2), key);
                return localFilePath;
            }

            localFilePath = PathUtils.Combine(storage.FullName, key);
            return localFilePath;
        }

        /// <summary>
        /// Same layout rule as the local path, but relative to storage, so the two must change
        /// together.
        /// </summary>
        protected string GetBackupFilePath(string key)
        {
            string remoteFilePath;

            if (this.isManifestDB && !string.IsNullOrEmpty(key) && key.Length > 20)
            {
                remoteFilePath = storage.PathUtils.Combine(key.Substring(0, 2), key);
                return remoteFilePath;
            }

            remoteFilePath = key;
            return remoteFilePath;
        }

        protected IFileInfo CopyLocalFileToBackup(string itemKey, IFileInfo fileInfo)
        {
            IMutableFileInfo backupfilefileinfo = GetBackupFileInfo(itemKey);

            // A copy failure is logged and swallowed; callers find out through the returned file's
            // Exists check.
            try
            {
                if (fileInfo.Exists)
                {
                    fileInfo.CopyTo(backupfilefileinfo, true);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Copy file to backup Error: ", ex);
            }

            return backupfilefileinfo;
        }

        /// <summary>
        /// Adds records for every parent folder before the folder itself, so the index never holds
        /// a path whose parent is missing.
        /// </summary>
        protected void AddDir(string domain, string remotePath, Dictionary<string, string> domaindirs)
        {
            try
            {
                if (!string.IsNullOrEmpty(remotePath))
                {
                    string remotedir = System.IO.UnixPath.ReplaceDirectorySeparatorChars(System.IO.UnixPath.GetDirectoryName(remotePath));

                    // The domaindirs map stops repeat recursion for parents already added; a
                    // parent at the top level yields an empty name, whose IsNullOrEmpty check ends
                    // the recursion.
                    if (!domaindirs.ContainsKey(remotedir))
                    {
                        domaindirs.Add(remotedir, remotedir);
                        AddDir(domain, remotedir, domaindirs);
                    }

                }
                // Mode 0x41C0 is octal 040700, a directory with owner-only access.
                this.AddDirRecord(domain, remotePath, null, MbdbProtectionClass.No, (ushort)0x41C0); //040700
            }
            catch (Exception ex)
            {
                Loger.WriteLine("AddDir failed: ", ex);
            }

            return ;
        }

        protected void AddFileRecord(string domain, string remotePath, IFileInfo fileInfo, MbdbProtectionClass protection, bool needHash)
        {
            string key = MbdbFileParser.ComputeKey(domain, remotePath);
            IFileInfo backupFileInfo = CopyLocalFileToBackup(key, fileInfo);
            MBFileRecord record;
            // A new key gets a record only if the copy produced a file; an existing record whose
            // backup file is gone is removed rather than left pointing at nothing.
            if (!files.TryGetValue(key, out record))
            {
                if (backupFileInfo.Exists)
                {
                    record = MBFileRecord.CreateFile(backupFileInfo, key, domain, remotePath, needHash);
                    record.ProtectionClass = protection;
                    files.Add(key, record);
                }
            }
            else
            {
                if (backupFileInfo.Exists)
                {
                    record.UpdateFileInfo(backupFileInfo, needHash);
                    record.ProtectionClass = protection;
                }
                else
                {
                    files.Remove(key);
                }
            }

            return;
        }

        /// <summary>
        /// For a key already present, only the hash and protection class are taken from the
        /// incoming record; other fields of the existing record are kept.
        /// </summary>
        protected void AddFileRecord(MBFileRecord record)
        {
            MBFileRecord crtRecord;
            if (!files.TryGetValue(record.Key, out crtRecord))
            {
                files.Add(record.Key, record);
            }
            else
            {
                crtRecord.hashData = record.hashData;
                crtRecord.ProtectionClass = record.ProtectionClass;
            }
        }

        /// <summary>
        /// Unlike the overload above, this one builds and updates the record from the source file
        /// info rather than the backup copy, and sets the mode only on new records. Returns null
        /// when no record exists or was just removed.
        /// </summary>
        protected MBFileRecord AddFileRecord(string domain, string remotePath, IFileInfo fileInfo, MbdbProtectionClass protection, bool needHash, uint mode)
        {
            string key = MbdbFileParser.ComputeKey(domain, remotePath);
            IFileInfo backupFileInfo = CopyLocalFileToBackup(key, fileInfo);

            MBFileRecord record;
            if (!files.TryGetValue(key, out record))
            {
                if (backupFileInfo.Exists)
                {
                    record = MBFileRecord.CreateFile(fileInfo, key, domain, remotePath, needHash);
                    record.ProtectionClass = protection;
                    record.Mode = (ushort)mode;
                    files.Add(key, record);
                }
            }
            else
            {
                if (backupFileInfo.Exists)
                {
                    record.UpdateFileInfo(fileInfo, needHash);
                    record.ProtectionClass = protection;
                }
                else
                {
                    files.Remove(key);
                }
            }

            return record;
        }

        /// <summary>
        /// Existing directory records are left as they are; mode and protection apply only on first
        /// insert.
        /// </summary>
        protected void AddDirRecord(string domain, string remotePath, IDirectoryInfo dirInfo, MbdbProtectionClass protection, uint mode = 0x41C0u)
        {
            string key = MbdbFileParser.ComputeKey(domain, remotePath);
            MBFileRecord record;
            if (!files.TryGetValue(key, out record))
            {
                record = MBFileRecord.CreateDir(dirInfo, key, domain, remotePath);
                record.ProtectionClass = protection;
                record.Mode = (ushort)mode;
                files.Add(key, record);
            }

            return;
        }

        protected void AddDirRecord(string domain, string remotePath, IDirectoryInfo dirInfo, MbdbProtectionClass protection, ushort mode)
        {
            string key = MbdbFileParser.ComputeKey(domain, remotePath);
            MBFileRecord record;
            if (!files.TryGetValue(key, out record))
            {
                record = MBFileRecord.CreateDir(dirInfo, key, domain, remotePath);
                record.ProtectionClass = protection;
                record.Mode = mode;
                files.Add(key, record);
            }

            return;
        }

        /// <summary>
        /// A SQLite database is indexed together with its -shm and -wal companions. Each companion
        /// is taken from its own key's file if it has content, otherwise from a file named after
        /// the database key plus the suffix, otherwise created empty, so all three entries always
        /// have a file.
        /// </summary>
        protected void AddSqliteRecord(string domain, string key, string devpath, bool bHash)
        {
            string backupFilePath;

            IMutableFileInfo backupfilefileinfo;
            backupfilefileinfo = localsource.GetFile(GetBackupFilePath(key));
            
            // Mode 0x81A4 is octal 0100644, a regular file readable by all and writable by the
            // owner.
            this.AddFileRecord(domain, devpath, backupfilefileinfo, MbdbProtectionClass.NSFileProtectionComplete, bHash, 0x81A4u); //0100644

            string shmfilepath = devpath + "-shm";
            string walfilepath = devpath + "-wal";
            string shmkey = MbdbFileParser.ComputeKey(domain, shmfilepath);
            string walkey = MbdbFileParser.ComputeKey(domain, walfilepath);

            backupfilefileinfo = localsource.GetFile(GetBackupFilePath(shmkey));
            if (!backupfilefileinfo.Exists || backupfilefileinfo.Length <= 0)
            {
                backupFilePath = GetBackupFilePath(key + "-shm");
                IMutableFileInfo shmFileInfo = localsource.GetFile(backupFilePath);

                if (shmFileInfo.Exists)
                {
                    shmFileInfo.CopyTo(backupfilefileinfo, true);
                }
                else
                {
                    using (backupfilefileinfo.Create())
                    {
                    }
                }
                // Refresh is needed so Exists and Length reflect the file just copied or created
                // before the record is built from it.
                backupfilefileinfo.Refresh();
            }

            this.AddFileRecord(domain, shmfilepath, backupfilefileinfo, MbdbProtectionClass.NSFileProtectionComplete, bHash, 0x81A4u);

            backupfilefileinfo = localsource.GetFile(GetBackupFilePath(walkey));
            if (!backupfilefileinfo.Exists || backupfilefileinfo.Length <= 0)
            {
                backupFilePath = GetBackupFilePath(key + "-wal");
                IMutableFileInfo walFileInfo = localsource.GetFile(backupFilePath);

                if (walFileInfo.Exists)
                {
                    walFileInfo.CopyTo(backupfilefileinfo, true);
                }
                else
                {
                    using (backupfilefileinfo.Create())
                    {
                    }
                }
                backupfilefileinfo.Refresh();
            }

            this.AddFileRecord(domain, walfilepath, backupfilefileinfo, MbdbProtectionClass.NSFileProtectionComplete, bHash, 0x81A4u);
        }

        /// <summary>
        /// Copies a local file into the backup store at the location its key maps to, creating the
        /// subfolder first, then indexes it. File.Copy overwrites any earlier copy.
        /// </summary>
        protected void AddRecord(string domain, string srcpath, string devpath)
        {
            string key;

            key = MbdbFileParser.ComputeKey(domain, devpath);

            string localkey = GetLocalBackupFilePath(key);

            string localdir = Path.GetDirectoryName(localkey);
            if (!Directory.Exists(localdir))
            {
                Directory.CreateDirectory(localdir);
            }

            File.Copy(srcpath, localkey, true);

            IMutableFileInfo backupfilefileinfo;

            backupfilefileinfo = localsource.GetFile(GetBackupFilePath(key));

            this.AddFileRecord(domain, devpath, backupfilefileinfo, MbdbProtectionClass.Yes, false, 0x81A4u);
        }

    }
}
