/*
 * Declares the operations a connected iOS device offers: backup, restore, backup-password
 * clearing, checking and changing, reset, custom backup and restore, and app checks, plus an enum
 * of value-type codes. Most operations take an ExpectTaskState, a completion callback and a user
 * state object, and return an IAsyncTask. CustomBackup instead returns an ICustomBackupTask, which
 * is configured and then started by the caller.
 */
namespace ZALRELIN.Device.IOS;

using ZALRELIN.Common;
using ZALRELIN.Data;
using ZALRELIN.Device.IOS.Protocols;

public interface IIOSDeviceConnection
{
    AMDevice BaseDevice { get; }

    /// <summary>
    /// Backup and Restore each have two overloads: one takes a plain path, the other a directory
    /// abstraction plus option flags.
    /// </summary>
    IAsyncTask Backup(ExpectTaskState taskState, string path, SyncCompletedHandler completed, object userState);

    IAsyncTask Restore(ExpectTaskState taskState, string path, string password, SyncCompletedHandler completed, object userState);

    IAsyncTask ClearBackupPassword(ExpectTaskState taskState, SyncCompletedHandler completed, object userState);

    IAsyncTask ChangeBackupPassword(ExpectTaskState taskState, string oldPassword, string newPassword, SyncCompletedHandler completed, object userState);

    IAsyncTask Backup(ExpectTaskState taskState, IMutableDirectoryInfo backupDir, AppleBackupOptions options, SyncCompletedHandler completed, object userState);

    IAsyncTask Restore(ExpectTaskState taskState, IMutableDirectoryInfo backupDir, string password, AppleRestoreOptions options, SyncCompletedHandler completed, object userState);

    IAsyncTask Reset(ExpectTaskState taskState, string password, AppleResetOptions options, SyncCompletedHandler completed, object userState);

    bool CheckIsBackup(IMutableDirectoryInfo backupDir);

    IAsyncTask CheckBackupPassword(ExpectTaskState taskState, SyncCompletedHandler completed, object userState);

    ICustomBackupTask CustomBackup(ExpectTaskState taskState, IMutableDirectoryInfo backupDir, SyncCompletedHandler completed, object userState);

    /// <summary>
    /// Unlike the other async operations, CustomRestore takes no ExpectTaskState and selects the
    /// restored data by content-type flags.
    /// </summary>
    IAsyncTask CustomRestore(string backupDir, string password, CustomContentTypes kind, SyncCompletedHandler completed, object userState);

    /// <summary>
    /// The installed app's version is returned through appversion.
    /// </summary>
    bool IsAppInstalled(CustomContentTypes type, out string appversion);
}

/// <summary>
/// 暂时不知数值意义
/// </summary>
public enum NSValueType : int
{
    NONE = 0,
    ID = 1,
    CLASS = 2,
    SEL = 3,
    STRING = 4,
    CHAR = 5,
    SHORT = 6,
    INT = 7,
    LONG = 8,
    FLOAT = 9,
    DOUBLE = 10,
    ARRAY = 11,
    STRUCT = 12,
    PTR = 13,
    LAST = 14,
}
