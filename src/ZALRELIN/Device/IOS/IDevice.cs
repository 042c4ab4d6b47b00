/*
 * Declares the contract for one device. Reload takes a native handle, and Connect and DisConnect
 * return success flags. BeginCopyValue, CopyValue and EndCopyValue read values by domain into an
 * NSDictionary. The rest exposes identity, version and capability properties plus the FileSystem
 * and MediaDB modules, and IDisposable releases the instance.
 */
using System;

using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.DB;

namespace ZALRELIN.Device.IOS
{
    interface IDevice : IDisposable
    {
        void Reload(IntPtr handle);

        bool Connect();
        bool DisConnect();
        void LoadInfo();
        void BeginCopyValue();
        NSDictionary CopyValue(String domain);
        void EndCopyValue();

        String UDID { get; }
        String FirewireId { get; }

        String DeviceName { get; set; }
        String DeviceClass { get; }

        String ProductType { get; }
        String Product { get; }
        int ProductMajor { get; }
        int ProductMinor { get; }

        String SerialNumber { get; }
        Version OSVersion { get; }
        bool Jailbreaked { get; }

        String DevicePath { get; }
        String BuiltVersion { get; }
        String IMEI { get; }

        /// <summary>
        /// 硬盘操作模块的接口
        /// </summary>
        IFileSystem FileSystem { get; } 

        /// <summary>
        /// 媒体库操作的模块接口
        /// </summary>
        IMediaDB MediaDB { get; }

        NSDictionary DataStatistics { get; }

        Capacitabilities Capacitabilities { get; }
    }
}
