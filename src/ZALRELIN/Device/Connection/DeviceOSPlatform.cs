/*
 * Lists the device operating system platforms as an internal enum with explicit values 0 to 8.
 * Unknown is 0, so it is also the value of any field of this type that was never assigned.
 */
using ZALRELIN.Common;

namespace ZALRELIN.Device.Connection
{
    internal enum DeviceOSPlatform
    {
        /// <summary>
        /// 未知平台
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Android平台
        /// </summary>
        Android = 1,
        /// <summary>
        /// iOS平台
        /// </summary>
        iOS = 2,
        /// <summary>
        /// Symbian平台
        /// </summary>
        Symbian = 3,
        /// <summary>
        /// Windows
        /// </summary>
        Windows = 4,
        /// <summary>
        /// BlackBerry
        /// </summary>
        BlackBerry = 5,
        /// <summary>
        /// MTK
        /// </summary>
        MTK = 6,

        Backup = 7,

        iPod = 8
    }
}
