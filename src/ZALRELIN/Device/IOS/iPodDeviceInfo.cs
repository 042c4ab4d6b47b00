using System.Drawing;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// What is known of an iPod or iOS device beyond the common device information.
    /// </summary>
    internal interface iPodDeviceInfo : IDeviceInfo
    {
        string ProductType { get; }

        string DeviceClass { get; }

        string UniqueDeviceID { get; }

        string DeviceColor { get; }

        Color DeviceEnclosureColor { get; }

        string SimpleModel { get; }

        string MinITunesVersion { get; }

        bool Jailbreaked { get; }

        bool PasswordProtected { get; }

        ulong ECID { get; }
    }
}
