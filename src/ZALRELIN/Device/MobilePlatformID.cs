using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备平台（可组合）。
    /// </summary>
    [Flags]
    public enum MobilePlatformID
    {
        None = 0,
        Android = 0x1,
        iOS = 0x2,
        WindowsPhone = 0x8,
        Symbian = 0x4,
        BlackBerry = 0x10,
        Backup = 0x20,
        Udisk = 0x40,
        MTK = 0x100,
        Windows = 0x200,
        macOS = 0x400,
        iCloud = 0x800,
        Common = 0x1000,
        Unknown = None,
        iPod = iOS | 0x80,
        iPhoneOS = iOS,
        iPhone = iOS,
        IOS = iOS,
        Apple = iOS,
        Apples = Android | iOS | WindowsPhone | Symbian | Udisk,
        IphoneFamily = iOS,
        ip5_20 = iOS,
        UnShell = iOS,
        WinPhone = WindowsPhone,
        WP = WindowsPhone,
        Mozart = WindowsPhone,
        ICYAMOS = WindowsPhone,
        WinPhone8 = WindowsPhone,
        Win8 = Windows,
        AndroidPlatform = Android,
        AnyPlatform = Android,
        Generic = 0x2000,
        BackupWin = Backup,
        All = Android | iOS | WindowsPhone | Symbian | BlackBerry,
        AllPlatform = All,
    }
}
