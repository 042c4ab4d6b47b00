/*
 * Selects whether a backup device writes a new archive (Backup) or opens an existing one
 * (Restore). None selects neither.
 */
namespace ZALRELIN.Device.Backup
{
    public enum BackupRestoreMode
    {
        None,
        Backup,
        Restore,
    }
}
