/*
 * Declares the per-file backup event delegate, plus enums for how a backup file path is matched
 * and which special kind of file it is.
 */
namespace ZALRELIN.Device.IOS.Protocols;

using ZALRELIN.Data;
using ZALRELIN.Device.IOS.Protocols;

public delegate void BackupFileEventHandler(object sender, BackupFileEventArgs e);

public enum BackupFileMatchType : int
{
    None = 0,
    Exact = 1,
    Fuzzy = 2
}

public enum BackupFileType : int
{
    Unknown = 0,

    /// <summary>
    /// 清单文件，此类型的文件加密存储，备份不予以记录。
    /// </summary>
    ManifestFile = 1,

    /// <summary>
    /// 记录标识文件，此类型的文件加密存储，备份不等意义上文本形式保存。
    /// </summary>
    RedirectedFile = 2
}
