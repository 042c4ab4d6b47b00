namespace ZALRELIN.Device.IOS;

using System.Security.Cryptography;
using ZALRELIN.Data;
using ZALRELIN.Device.IOS.Protocols;

/// <summary>
/// Whitelist filter for a custom backup. Only files that match something added here are kept.
/// </summary>
public interface ICustomBackupFilter
{
    /// <summary>
    /// 添加白名单文件
    /// </summary>
    void AddFilterFiles(params string[] fileId);

    /// <summary>
    /// 添加白名单目录，此目录下的文件可以备份。
    /// </summary>
    void AddFilterDirs(params string[] dirs);

    /// <summary>
    /// 添加白名单应用，此应用的文件可以备份。
    /// </summary>
    void AddFilterAppIds(params string[] appIds);

    /// <summary>
    /// 添加白名单应用组，此应用的文件可以备份。
    /// </summary>
    void AddFilterAppGroupIds(params string[] groupIds);

    /// <summary>
    /// 检查是否需要备份的文件
    /// </summary>
    void OnCheckBackupFile(BackupFileEventArgs e);

    /// <summary>
    /// 备份完毕后检查
    /// </summary>
    void OnAfterBackupFile(BackupFileEventArgs e);

    /// <summary>
    /// 检查是否备份一个文件
    /// </summary>
    bool OnCheckIncBackupFile(MBFileRecord item);
}
