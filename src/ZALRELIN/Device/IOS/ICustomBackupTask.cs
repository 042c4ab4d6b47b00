/*
 * Declares a custom backup task that is narrowed by filters, content types and app ids before
 * Start is called, and that raises events around each backed-up file.
 */
namespace ZALRELIN.Device.IOS;

using ZALRELIN.Device.IOS.Protocols;

public interface ICustomBackupTask : IAsyncTask, IAsyncTaskEvents
{
    /// <summary>
    /// 添加备份白名单
    /// </summary>
    void AddFilter(ICustomBackupFilter filter);

    /// <summary>
    /// 添加白名单类型
    /// 默认添加所有数据。
    /// </summary>
    void AddContentFilter(CustomContentTypes types);

    void AddFilterAppId(string appId);

    /// <summary>
    /// 开始备份。
    /// </summary>
    bool Start();

    event BackupFileEventHandler BeforeBackupFile;

    event BackupFileEventHandler AfterBackupFile;
}
