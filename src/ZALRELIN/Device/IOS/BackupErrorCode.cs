namespace ZALRELIN.Device.IOS;

using ZALRELIN.Common;
using ZALRELIN.Data;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Tasks.Data;

/// <summary>
/// Errors occurred in backup operation
/// </summary>
public enum BackupErrorCode : int
{
    /// <summary>
    /// Success.
    /// </summary>
    Success = 0,

    /// <summary>
    /// Unknown ERROR
    /// </summary>
    Unknown = -1,

    /// <summary>
    /// No connection.
    /// </summary>
    DisConnection = -2,

    /// <summary>
    /// Need iOS5+
    /// </summary>
    iOSVersionIsLow = -3,

    /// <summary>
    /// Can not change encrypt configure in iOS5.1-.
    /// </summary>
    BackupWillEncrypted = -5,

    /// <summary>
    /// 无效密码？
    /// </summary>
    BackupIsEncrypted = -31,

    /// <summary>
    /// The device screen is locked; this shares its value with AppleBackupErrorCode.DeviceIsLocked.
    /// </summary>
    LockScreen = -35,

    /// <summary>
    /// Same value as AppleBackupErrorCode.FindMyiPhone.
    /// </summary>
    OpenFindmyiPhone = -37,

    /// <summary>
    /// Listed out of numeric order; the value still matches what callers compare against.
    /// </summary>
    InvalidPassWord = -27,

    /// <summary>
    /// The two disk-space codes are positive, unlike the other failure codes.
    /// </summary>
    InsufficientFreeDisk = 105,

    InsufficientFreeDevice = 106
}
