namespace ZALRELIN.Device.IOS.Protocols;

using System;
using ZALRELIN.Common;
using ZALRELIN.Data;
using ZALRELIN.Device.IOS.Protocols;

/// <summary>
/// Scheduler slots for long-running device services.
/// </summary>
public enum AMDeviceSchedulerKey : int
{
    Backup = 1,

    FileRelay = 2,

    AirTraffic = 3
}

[Flags]
public enum AMDeviceResKey : int
{
    /// <summary>
    /// Each resource has its own bit, so members can be combined and tested as flags.
    /// </summary>
    None = 0,

    AddressBook = 1,

    SMS = 2,

    Photo = 4,

    Media = 8,

    Calendar = 16,

    CallHistory = 32,

    Camera = 64,

    Note = 128,

    Bookmark = 256,

    Voicemail = 512,

    Whatsapp = 1024,

    BrowserHistory = 2048,

    WeChat = 4096,

    Preferences = 8192,

    /// <summary>
    /// Wallpaper
    /// </summary>
    Wallpaper = 16384,

    /// <summary>
    /// AlarmClock
    /// </summary>
    AlarmClock = 32768,

    /// <summary>
    /// BlockedCallList
    /// </summary>
    BlockedCallList = 0x10000,

    /// <summary>
    /// Ringtone
    /// </summary>
    Ringtone = 0x20000,

    /// <summary>
    /// UserDatabases leaves out Photo, Media, Camera, WhatsApp and WeChat.
    /// </summary>
    UserDatabases = AddressBook | SMS | Calendar | CallHistory | Note | Bookmark | Voicemail,

    /// <summary>
    /// AllBackup adds browser history, preferences, wallpaper, alarms and the blocked call list to
    /// UserDatabases.
    /// </summary>
    AllBackup = UserDatabases | BrowserHistory | Preferences | Wallpaper | AlarmClock | BlockedCallList
}

/// <summary>
/// Which device service stack a connection uses.
/// </summary>
public enum AppleMobileServiceType : int
{
    /// <summary>
    /// 未知的移动设备服务
    /// </summary>
    Unknown = 0,

    Unknow = Unknown,

    /// <summary>
    /// 苹果移动设备服务
    /// </summary>
    Apple = 1,

    /// <summary>
    /// MG移动设备服务
    /// </summary>
    MobileGo = 2
}

/// <summary>
/// Zero means success and every failure is negative, running from -1 down to -18.
/// </summary>
public enum CameraErrorCode : int
{
    Success = 0,

    Failed = -1,

    Canceled = -2,

    NotConnected = -3,

    TimeOut = -4,

    /// <summary>
    /// 没有此文件
    /// </summary>
    NoFile = -5,

    /// <summary>
    /// The device replied with an unexpected message.
    /// </summary>
    InvalidResponse = -6,

    Undefined = -7,

    ReadError = -8,

    WriteError = -9,

    MuxConnect = -10,

    BadHeader = -11,

    DeviceRefNoGood = -12,

    UnknownPacket = -13,

    Limit = -14,

    NoInstallGuard = -15,

    NotAccessPhoto = -16,

    NotSysAccessPhoto = -17,

    Waiting = -18,
}
