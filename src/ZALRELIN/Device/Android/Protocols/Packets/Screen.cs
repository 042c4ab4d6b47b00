using System;
using System.Xml.Serialization;


namespace ZALRELIN.Device.Android.Protocols.Packets {
    /// <summary>
    /// Values count quarter turns, not degrees. For example, Rotation_270 is 3.
    /// </summary>
    [Serializable]
    public enum ScreenRotation {
        Rotation_0 = 0,
        Rotation_90 = 1,
        Rotation_180 = 2,
        Rotation_270 = 3
    }

    /// <summary>
    /// Light has the value 1, between Lock at 0 and Unlock at 2.
    /// </summary>
    [Serializable]    
    public enum ScreenStatus {
        Lock = 0,
        Light = 1,
        Unlock = 2
    }
}
