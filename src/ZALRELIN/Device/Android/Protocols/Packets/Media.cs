using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets {
    /// <summary>
    /// Each XML code equals its member name.
    /// </summary>
    [Serializable()]
    public enum MediaMountState {
        [XmlEnum("unmounted")]
        unmounted,
        [XmlEnum("mounted")]
        mounted,
        [XmlEnum("shared")]
        shared
    }

    /// <summary>
    /// none is written as an empty string, and the other members use their names. Values run from 0
    /// to 0x1B without gaps, so they are plain codes, not bits. For example, length is 5, which
    /// equals add | update.
    /// </summary>
    [Serializable()]
    public enum MediaAction {
        [XmlEnum("")]
        [System.Reflection.Obfuscation()]
        none = 0x00000000,
        [System.Reflection.Obfuscation()]
        add = 0x00000001,
        [System.Reflection.Obfuscation()]
        remove = 0x00000002,
        [System.Reflection.Obfuscation()]
        update = 0x00000004,
        [System.Reflection.Obfuscation()]
        length = 0x00000005,
        [System.Reflection.Obfuscation()]
        sync = 0x00000006,
        [System.Reflection.Obfuscation()]
        read = 0x00000007,
        [System.Reflection.Obfuscation()]
        prop = 0x00000008,
        [System.Reflection.Obfuscation()]
        exist = 0x00000009,
        [System.Reflection.Obfuscation()]
        app2sd = 0x0000000A,
        [System.Reflection.Obfuscation()]
        root = 0x0000000B,
        [System.Reflection.Obfuscation()]
        hangup = 0x0000000C,
        [System.Reflection.Obfuscation()]
        thumbnail = 0x0000000D,
        [System.Reflection.Obfuscation()]
        smsapp = 0x0000000E,
        [System.Reflection.Obfuscation()]
        clearappdata = 0x0000000F,
        [System.Reflection.Obfuscation()]
        bootapp = 0x00000010,
        [System.Reflection.Obfuscation()]
        browserhistory = 0x00000011,
        [System.Reflection.Obfuscation()]
        cacheapp = 0x00000012,
        [System.Reflection.Obfuscation()]
        process = 0x00000013,
        [System.Reflection.Obfuscation()]
        killprocess = 0x00000014,
        [System.Reflection.Obfuscation()]
        browser = 0x00000015,
        [System.Reflection.Obfuscation()]
        revert = 0x00000016,
        [System.Reflection.Obfuscation()]
        wipedata = 0x00000017,
        [System.Reflection.Obfuscation()]
        stopwipedata = 0x00000018,
        [System.Reflection.Obfuscation()]
        screen = 0x00000019,
        [System.Reflection.Obfuscation()]
        runningapp = 0x0000001A,
        [System.Reflection.Obfuscation()]
        batch = 0x0000001B
    }
}
