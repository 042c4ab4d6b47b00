/*
 * Defines a sequential Unicode struct describing one backup's device details, and a flag enum that
 * selects which content categories a custom backup or restore covers.
 */
namespace ZALRELIN.Device.IOS;

using System;
using System.Runtime.InteropServices;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

/// <summary>
/// 备份设备信息
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct BackupDeviceInfo
{
    public string DeviceName;
    public string UUID;
    public string SerialNumber;
    public string ProductType;
    public string ProductVersion;
    public bool IsEncrypted;
    /// <summary>
    /// Time is a plain string, so no date format is enforced by this struct.
    /// </summary>
    public string Time;
}

[Flags]
public enum CustomContentTypes : int
{
    None = 0,
    NONE = None,
    Contacts = 1,
    Messages = 2,
    Calendar = 4,
    Reminders = 8,
    CallLogs = 16,
    CameraPhotos = 32,
    CameraVideos = 64,
    /// <summary>
    /// Photos is the two camera bits combined (32 | 64 = 96), so a HasFlag test on it needs both
    /// bits set.
    /// </summary>
    Photos = CameraPhotos | CameraVideos,
    Music = 128,
    Videos = 256,
    Apps = 512,
    AppData = 1024,
    Ringtones = 2048,
    Recordings = 4096,
    Voicemail = 8192,
    BrowserMark = 16384,
    BrowserHistory = 32768,
    Notes = 65536,
    AppPhotos = 131072,
    AppVideos = 262144,
    AppDocuments = 524288,
    AllAppFiles = AppPhotos | AppVideos | AppDocuments,
    BlockedList = 1048576,
    BlockedNumber = BlockedList,
    AlarmClock = 2097152,
    Wallpaper = 4194304,
    AppList = 8388608,
    WhatsApp = 16777216,
    WeChat = 33554432,
    Line = 67108864,
    Kik = 134217728,
    Viber = 268435456,
    FacebookMessenger = 536870912,
    /// <summary>
    /// 0x3FFFFFFF is the low 30 bits, covering every single-bit member from Contacts (bit 0) up to
    /// FacebookMessenger (bit 29, 536870912).
    /// </summary>
    All = 0x3FFFFFFF
}
