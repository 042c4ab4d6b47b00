/*
 * Device states as reported over ADB, with None as the zero default and Device as fully usable.
 */
using System.Reflection;

namespace ZALRELIN.Device.Android
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
    public enum AndroidDeviceStatus
    {
        None = 0,
        Unknown = 1,
        Offline = 2,
        Auth = 3,
        Device = 4,
        Recovery = 5,
        Fastboot = 6,
        Download = 7
    }
}
