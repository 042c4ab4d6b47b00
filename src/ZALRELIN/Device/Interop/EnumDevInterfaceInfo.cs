/*
 * Extends an enumerated device node record with a device name and an integer flags value, both
 * fixed at construction; the interface GUID is passed to the base class in the slot that the base
 * stores as its class GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.Interop
{
    /// <summary> 表示一个设备的接口信息。</summary>
    internal class EnumDevInterfaceInfo : EnumDevNodeInfo, IEnumDevInterfaceInfo
    {
        /// <summary>
        /// Set only by the constructor; no member of this class changes it afterwards.
        /// </summary>
        string deviceName; // 设备名字
        int flags;      // 标志

        /// <summary> 构造函数。</summary>
        public EnumDevInterfaceInfo(SafeHandle handle, string id,
            Guid interfaceGuid, DevNodeStatus status, string deviceName, int flags)
            : base(handle, id, interfaceGuid, status)
        {
            this.deviceName = deviceName;
            this.flags = flags;
        }

        /// <summary> 获取支持设备物理名称。 </summary>
        public string DeviceName
        {
            get { return this.deviceName; }
        }

        /// <summary> 获取该设备的标志 。</summary>
        public int Flags
        {
            get { return this.flags; }
        }
    }
}
