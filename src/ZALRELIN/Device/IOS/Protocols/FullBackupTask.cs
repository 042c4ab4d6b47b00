/*
 * Backs up the whole device: both constructors add ForceFullBackup to the caller's options, and
 * both file checks accept every file, so no filtering takes place.
 */
using ZALRELIN.IO;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// 整机备份
    /// </summary>
    public class FullBackupTask : BackupTask
    {
        /// <summary>
        /// 备份目标为明确架构的文件夹
        /// </summary>
        /// <param name="device"></param>
        /// <param name="storage"></param>
        /// <param name="options"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        public FullBackupTask(AMDevice device, IMutableDirectoryInfo storage, AppleBackupOptions options, SyncCompletedHandler completed, object userState)
            : base(device, storage, options | AppleBackupOptions.ForceFullBackup, completed, userState)
        {
        }

        /// <summary>
        /// Wraps the path in a MutableDirectoryInfo and chains to the first constructor, where
        /// adding the ForceFullBackup flag again has no further effect.
        /// </summary>
        public FullBackupTask(AMDevice device, string path, AppleBackupOptions options, SyncCompletedHandler completed, object userState)
            : this(device, new MutableDirectoryInfo(path), options | AppleBackupOptions.ForceFullBackup, completed, userState)
        {
        }

        protected override void OnCheckBackupFile(BackupFileEventArgs e)
        {
            e.UseFile = true;
        }

        protected override bool OnCheckIncBackupFile(MBFileRecord fileRecord)
        {
            return true;
        }
    }
}
