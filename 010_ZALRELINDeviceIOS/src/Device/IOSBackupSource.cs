using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's databases in a working folder: a custom backup of the content types asked
    /// for, kept (and updated incrementally) in a temporary folder named after the device and
    /// removed when the device goes. Files are found by their backup domain and path.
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
