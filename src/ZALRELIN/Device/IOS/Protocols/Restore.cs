namespace ZALRELIN.Device.IOS.Protocols;

using System;
using ZALRELIN.Common;

/// <summary>
/// Options specifying whether to restore system files, reboot after restore, or leave the data at its original location.
/// </summary>
[Flags]
public enum AppleRestoreOptions : int
{
    /// <summary>
    /// Default turns on every option except RestorePreserveCameraRoll, which gives 0x1F.
    /// </summary>
    None = 0,

    /// <summary>
    /// Default depends on members declared after it, which C# allows in enums.
    /// </summary>
    Default = RestoreSystemFiles | RestoreShouldReboot | RestoreDontCopyBackup | RestorePreserveSettings | RemoveItemsNotRestored,

    /// <summary>
    /// Specify whether to restore system files.
    /// </summary>
    RestoreSystemFiles = 0x0001,

    /// <summary>
    /// Specify whether to restore reboot after restore.
    /// </summary>
    RestoreShouldReboot = 0x0002,

    RestoreDontCopyBackup = 0x0004,

    RestorePreserveSettings = 0x0008,

    RemoveItemsNotRestored = 0x0010,

    RestorePreserveCameraRoll = 0x0020
}

/// <summary>
/// Options specifying whether to reset all or some settings.
/// </summary>
public enum AppleResetOptions : int
{
    /// <summary>
    /// Restore all settings to default.
    /// </summary>
    Settings = 0,

    /// <summary>
    /// These values are not flags, so only one option can be chosen at a time.
    /// </summary>
    EraseAllContentAndSettings = 1,

    NetworkSettings = 2,
}
