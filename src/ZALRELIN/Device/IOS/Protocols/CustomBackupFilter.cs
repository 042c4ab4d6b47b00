/*
 * Decides which files a custom backup takes, using four filter sets kept as dictionary keys: exact
 * file IDs, path prefixes, app IDs and app group IDs. OnCheckBackupFile handles full backups. It
 * tries an exact file ID first, then a path prefix, then an app group match; once a group matches,
 * its folder becomes a new prefix filter. OnCheckIncBackupFile makes the equivalent check for
 * MBFileRecord entries by key, domain and full path. SetBackupTask must run before any check gets
 * past the exact-ID test, because those checks read PathUtils from the task's source.
 */
using ZALRELIN.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class CustomBackupFilter : ICustomBackupFilter
    {
        /// <summary>
        /// These dictionaries serve as sets. A non-empty value in needfiles or includeDirs is used
        /// as the output file name or output folder; the Add methods shown store empty values.
        /// </summary>
        protected IDictionary<string, string> needfiles = new Dictionary<string, string>();
        protected IDictionary<string, string> includeDirs = new Dictionary<string, string>();
        protected IDictionary<string, string> includeAppIds = new Dictionary<string, string>();
        protected IDictionary<string, string> includeAppGroupIds = new Dictionary<string, string>();
        /// <summary>
        /// Group folder names already tested in OnCheckBackupFile, whether they matched or not.
        /// </summary>
        private IDictionary<string, string> groupDict = new Dictionary<string, string>();
        const string containersshareAppGroupRoot = "/var/mobile/Containers/Shared/AppGroup/";
        private CustomBackupTask backupTask;
        IMutableDirectoryInfo source;
        string lastUseFileID;
        MediaType filterAppMediaTypes = MediaType.None;

        public CustomBackupFilter()
        {

        }

        internal void SetBackupTask(CustomBackupTask task)
        {
            backupTask = task;
            this.source = task.Source;
        }
        internal void Log()
        {
            foreach (var item in needfiles)
            {
                Loger.Trace(string.Format("CustomBackupTask filter file:{0}", item.Key));
            }

            foreach (var item in includeDirs)
            {
                Loger.Trace(string.Format("CustomBackupTask filter dir:{0}", item.Key));
            }

            foreach (var item in includeAppIds)
            {
                Loger.Trace(string.Format("CustomBackupTask filter appid:{0}", item.Key));
            }

            foreach (var item in includeAppGroupIds)
            {
                Loger.Trace(string.Format("CustomBackupTask filter appGroupId:{0}", item.Key));
            }
        }
        public void AddFilterAppMediaType(MediaType type)
        {
            this.filterAppMediaTypes |= type;
        }
        public void AddFilterDir(string dir)
        {
            includeDirs[dir] = string.Empty;
        }
        public void AddFilterDirs(params string[] dirs)
        {
            foreach (var item in dirs)
            {
                includeDirs[item] = string.Empty;
            }
        }
        public void AddFilterFile(string fileId)
        {
            needfiles[fileId] = string.Empty;
        }
        public void AddFilterFiles(params string[] fileIds)
        {
            foreach (var item in fileIds)
            {
                needfiles[item] = string.Empty;
            }
        }
        public void AddFilterAppIds(params string[] appIds)
        {
            foreach (var item in appIds)
            {
                includeAppIds[item] = string.Empty;
            }
        }
        public void AddFilterAppGroupIds(params string[] appIds)
        {
            foreach (var item in appIds)
            {
                includeAppGroupIds[item] = string.Empty;
            }
        }
        public virtual void OnAfterBackupFile(BackupFileEventArgs e)
        {
        }
        public virtual void OnCheckBackupFile(BackupFileEventArgs e)
        {
            // With no filter of any kind, every file is used. A media type flag or a single tested
            // group folder is enough on its own to switch filtering on.
            if (needfiles.Count <= 0 && includeAppIds.Count <= 0 && includeAppGroupIds.Count <= 0 && includeDirs.Count <= 0
                && groupDict.Count <= 0 && this.filterAppMediaTypes == MediaType.None)
            {
                e.UseFile = true;
                e.MatchType = BackupFileMatchType.None;
                return;
            }
            string outPath;
            e.UseFile = needfiles.TryGetValue(e.FileID, out outPath);
            if (e.UseFile)
            {
                if (!string.IsNullOrEmpty(outPath))
                {
                    e.OutFileName = outPath;
                }
                e.MatchType = BackupFileMatchType.Exact;
                return;
            }
            // Requires SetBackupTask to have run; source is null otherwise.
            var pathUtils = this.source.PathUtils;

            if (includeDirs != null)
            {
                foreach (var item in includeDirs)
                {
                    // Prefix match on the device path; the first matching entry in enumeration
                    // order wins. Example: an entry "/var/mobile/Media/" with a value sends
                    // "/var/mobile/Media/DCIM/a.jpg" to that value folder combined with
                    // "DCIM/a.jpg", after invalid characters are replaced with '_'.
                    if (e.FileName.StartsWith(item.Key))
                    {
                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            e.OutFileName = pathUtils.Combine(item.Value, pathUtils.ReplacePathInvalidChars(e.FileName.Substring(item.Key.Length), '_'));
                        }
                        e.UseFile = true;
                        e.MatchType = BackupFileMatchType.Fuzzy;
                        break;
                    }
                }
            }

            //AppGroup根目录下的目录不采用固定的fileID生成方式
            if (!e.UseFile && e.FileName.StartsWith(containersshareAppGroupRoot))
            {
                // For "/var/mobile/Containers/Shared/AppGroup/ABC/Library/x", the key is "ABC" and
                // relativePath is "Library/x". On an id match,
                // "/var/mobile/Containers/Shared/AppGroup/ABC/" is added as a dir filter. That
                // lets later files under it match by prefix; the current file is marked as used
                // too.
                var rootpath = e.FileName.Substring(containersshareAppGroupRoot.Length);
                var end = rootpath.IndexOf('/');
                // A file placed directly in the AppGroup root has no slash after its name and is
                // not matched here.
                if (end >= 0)
                {
                    var key = rootpath.Substring(0, end);
                    // The first file seen in a group folder decides for the whole folder. On a
                    // match, the folder becomes a prefix filter that catches later files earlier
                    // in this method; on no match, the folder is never tested again.
                    if (!groupDict.ContainsKey(key))
                    {
                        var relativePath = rootpath.Substring(end + 1);
                        foreach (var item in includeAppGroupIds.Keys)
                        {
                            // The expected file ID is computed from the domain "AppDomainGroup-"
                            // plus the group ID and the path relative to the group folder, then
                            // compared with the file's actual ID.
                            var fileid = BackupService.GetBackupFileId("AppDomainGroup-" + item, relativePath);
                            if (fileid == e.FileID)
                            {
                                var dir = e.FileName.Substring(0, containersshareAppGroupRoot.Length + end + 1);
                                this.AddFilterDir(dir);
                                e.UseFile = true;
                                e.MatchType = BackupFileMatchType.Fuzzy;
                                Loger.Trace(string.Format("CustomBackupTask add filter dir:{0}", dir));
                                break;
                            }
                        }
                        //避免重复计算
                        groupDict[key] = string.Empty;
                    }
                }
            }
        }
        public virtual bool OnCheckIncBackupFile(MBFileRecord item)
        {
            string outPath;
            // Incremental records are checked against the exact-ID set by key first. Unlike
            // OnCheckBackupFile, empty filter sets select nothing here.
            var useFile = needfiles.TryGetValue(item.Key, out outPath);
            if (!useFile)
            {
                // "AppDomainGroup-" does not start with "AppDomain-" (its tenth character is 'G'),
                // so group domains reach the second branch. A domain matches when it ends with a
                // listed ID, e.g. "AppDomain-com.example.app" with "com.example.app".
                if (item.Domain.StartsWith("AppDomain-"))
                {
                    foreach (var dir in includeAppIds)
                    {
                        if (item.Domain.EndsWith(dir.Key))
                        {
                            useFile = true;
                            break;
                        }
                    }
                }
                else if (item.Domain.StartsWith("AppDomainGroup-"))
                {
                    foreach (var dir in includeAppGroupIds)
                    {
                        if (item.Domain.EndsWith(dir.Key))
                        {
                            useFile = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Other domains fall back to prefix matching on the record's full path.
                    var pathUtils = this.source.PathUtils;
                    if (includeDirs != null)
                    {
                        foreach (var dir in includeDirs)
                        {
                            if (item.FullName.StartsWith(dir.Key))
                            {
                                useFile = true;
                                break;
                            }
                        }
                    }
                }
            }
            return useFile;
        }

        public string LastUseFileID
        {
            get
            {
                return lastUseFileID;
            }
            set
            {
                lastUseFileID = value;
            }
        }
    }
}
