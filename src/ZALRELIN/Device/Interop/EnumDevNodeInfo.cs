/*
 * Read-only record for one enumerated device: instance id, handle, class GUID, status and a
 * reserved pointer, all set in the constructor and exposed only through getters. The four-argument
 * constructor chains to the five-argument one, passing IntPtr.Zero as the reserved value.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.Interop
{
    /// <summary> 表示一个枚举到得设备信息。</summary>
    internal class EnumDevNodeInfo : IEnumDevNodeInfo
    {
        private string instanceId; // 设备实例ID
        private SafeHandle handle; // 设备相关的句柄
        private Guid classGuid; // 设备的安装类GUID
        private DevNodeStatus status; // 设备状态
        /// <summary>
        /// Stays IntPtr.Zero whenever the shorter constructor is used.
        /// </summary>
        private IntPtr reserved; // 保留句柄

        /// <summary>使用设备信息初始化新的实例 <see cref="EnumDevNodeInfo"/>。</summary>
        public EnumDevNodeInfo(SafeHandle handle, string id, Guid classGuid, DevNodeStatus status)
            : this(handle, id, classGuid, status, IntPtr.Zero)
        {
        }

        /// <summary> 使用设备信息初始化新的实例<see cref="EnumDevNodeInfo"/>。</summary>
        public EnumDevNodeInfo(SafeHandle handle, string id, Guid classGuid,
            DevNodeStatus status, IntPtr reserved)
        {
            this.instanceId = id;
            // The handle is stored as given and is neither opened nor disposed by this class, so
            // closing it stays with whoever created it.
            this.handle = handle;
            this.classGuid = classGuid;
            this.status = status;
            this.reserved = reserved;
        }

        //
        // 属性
        //
        // 获取设备实例的ID
        public string InstanceId
        {
            get { return this.instanceId; }
        }

        // 获取设备相关的句柄
        public SafeHandle Handle
        {
            get { return this.handle; }
        }

        // 获取设备的安装类GUID
        public Guid ClassGuid
        {
            get { return this.classGuid; }
        }

        // 获取设备状态
        public DevNodeStatus Status
        {
            get { return this.status; }
        }

        // 获取保留句炳，如果没有为*IntPtr#Zero*
        public IntPtr Reserved
        {
            get { return this.reserved; }
        }
    }
}
