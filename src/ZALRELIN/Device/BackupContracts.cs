using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The base info of a device that is a backup file: where the file is, when it was made and
    /// last changed, and deleting it (a cancelled backup removes its unfinished file).
    /// </summary>
    public interface IBackupDeviceBaseInfo
    {
        string Path { get; set; }
        DateTime AddedTime { get; }
        DateTime ModifiedTime { get; }
        void Delete();
    }

    /// <summary>
    /// The information of a device opened from a backup file: its OSPlatform is the backup's, and
    /// OriginalOSPlatform is the platform of the phone the backup was made from.
    /// </summary>
    public interface IBackupDeviceInfo : IDeviceInfo
    {
        MobilePlatformID OriginalOSPlatform { get; }
    }

    /// <summary>
    /// A backup file on the computer, listed for restore; Device opens it as a device.
    /// </summary>
    public interface IBackupFileInfo : IMutableFileInfo
    {
        string FilePath { get; }
        IMobileDevice Device { get; }
        bool IsEncryption { get; }
    }

    /// <summary>
    /// Every key and value a device reported about itself, also the ones without a property of
    /// their own in IDeviceInfo.
    /// </summary>
    public interface IDeviceInfoDictionary : IEnumerable<KeyValuePair<string, object>>
    {
    }

    public class DeviceInfoDictionary : Dictionary<string, object>, IDeviceInfoDictionary
    {
        public DeviceInfoDictionary()
            : base(StringComparer.Ordinal)
        {
        }

        /// <summary>
        /// A copy of the given keys and values (for example a plist dictionary read from a
        /// backup).
        /// </summary>
        public DeviceInfoDictionary(IDictionary<string, object> source)
            : base(source, StringComparer.Ordinal)
        {
        }
    }

    /// <summary>
    /// The battery's charging state; the values follow the phone's own codes, counted from 0.
    /// </summary>
    public enum BatteryStatus
    {
        Unknown,
        Charging,
        Discharging,
        NotCharging,
        Fulled,
    }

    /// <summary>
    /// What a battery notification reports; the values are the phone's own battery-state codes.
    /// </summary>
    public enum BatteryNotifyType
    {
    }

    public class BatteryNotifyEventArgs : EventArgs
    {
        public BatteryNotifyEventArgs(BatteryNotifyType type, BatteryStatus status, int level)
        {
            this.Type = type;
            this.Status = status;
            this.Level = level;
        }

        public BatteryNotifyType Type { get; private set; }
        public BatteryStatus Status { get; private set; }
        /// <summary>
        /// The charge in percent.
        /// </summary>
        public int Level { get; private set; }
    }

    public delegate void BatteryNotifyEventHandler(object sender, BatteryNotifyEventArgs e);
}
