namespace ZALRELIN.Device.IOS.Protocols;

using System;
using ZALRELIN.Device.IOS.Protocols;

/// <summary>
/// Options specifying whether to restore system files, reboot after restore, or leave the data at its original location.
/// </summary>
[Flags]
public enum AppleBackupOptions : int
{
    /// <summary>
    /// Default equals None, so no options are set.
    /// </summary>
    None = 0,

    Default = None,

    /// <summary>
    /// Force a full backup
    /// </summary>
    ForceFullBackup = 0x0008,

    /// <summary>
    /// Backup Notify SpringBoard.
    /// </summary>
    BackupNotifySpringBoard = 0x0010
}

/// <summary>
/// 备份过程中，设备发来的消息。
/// </summary>
internal enum AppleBackupErrorCode : int
{
    /// <summary>
    /// 未知错误
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Several members share values. ErrorCopyingiTMSKVSdb equals ErrorSettingWillEncrypt (1), so a
    /// switch cannot use both.
    /// </summary>
    OnlyALockdownDeviceIdentifierIsSupported = -2,

    /// <summary>
    /// Attaching to the device caused a Trust dialog to be shown.
    /// </summary>
    ErrorAttachingToDevice = -19,

    /// <summary>
    /// The negative codes are device errors and the positive codes are backup step errors.
    /// </summary>
    UUIDInvalid = -20,

    /// <summary>
    /// 密码错误
    /// </summary>
    PasswordError = -31,

    /// <summary>
    /// NoBackupExists
    /// </summary>
    NoBackupExists = -32,

    /// <summary>
    /// When changing the backup password, the user has rejected it on their device.
    /// </summary>
    DeviceIsLocked = -35,

    /// <summary>
    /// The device does not have enough room for the backup.
    /// </summary>
    DiskIsFull = -36,

    /// <summary>
    /// 设备开启了“查找我的iPhone”
    /// </summary>
    FindMyiPhone = -37,

    /// <summary>
    /// 设置备份密码出错
    /// </summary>
    ErrorSettingWillEncrypt = 1,

    /// <summary>
    /// 无此文件
    /// </summary>
    NoSuchFile = 4,

    /// <summary>
    /// The backup comes from a newer iOS version than the device.
    /// </summary>
    NewerOSVersion = 203,

    ManifestReferencesFileNotInBackup = 205,

    NoBackupPassword = 207,

    /// <summary>
    /// Hex literals: 0x10 is 16, 0x64 is 100, 0x68 is 104 and 0x16 is 22.
    /// </summary>
    ErrorCopyingiTMSKVSdb = 0x1,

    UnableOpenDB = 0x10,

    ErrorWritingKeychainBackup = 0x64,

    /// <summary>
    /// 由于锁屏等问题导致备份出错
    /// </summary>
    UnableToBackupUntilSetupIsFinished = 212,

    MultipleErrorUploadingFiles = 0x68,

    CannotRemoveiTunesBackupEncryption = 0x16,
}
