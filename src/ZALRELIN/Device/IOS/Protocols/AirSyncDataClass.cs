namespace ZALRELIN.Device.IOS.Protocols;

using System;
using System.Runtime.InteropServices;
using ZALRELIN.Common;

/// <summary>
/// Service supports.
/// </summary>
[ComVisible(true)]
[Flags]
public enum AirSyncDataClass : int
{
    /// <summary>
    /// Each data class is one bit, so several can be combined.
    /// </summary>
    None = 0,

    /// <summary>
    /// 音视频
    /// </summary>
    Media = 1,

    /// <summary>
    /// 图片
    /// </summary>
    Photo = 2,

    /// <summary>
    /// 铃声
    /// </summary>
    Ringtone = 4,

    /// <summary>
    /// 语音备忘录
    /// </summary>
    VoiceMemo = 8,

    /// <summary>
    /// 书籍
    /// </summary>
    Book = 16,

    /// <summary>
    /// MessagePart
    /// </summary>
    MessagePart = 32,

    /// <summary>
    /// 应用
    /// </summary>
    Application = 64,

    /// <summary>
    /// Keybag
    /// </summary>
    Keybag = 128,

    /// <summary>
    /// 数据
    /// </summary>
    Data = 256
}
