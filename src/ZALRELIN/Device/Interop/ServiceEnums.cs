using System;

namespace ZALRELIN.Device.Interop
{
    /// <summary>
    /// Numeric values are passed straight to native calls, so they must not be renumbered.
    /// </summary>
    internal enum StateChangeCode
    {
        Enable = 0x00000001,
        Disable = 0x00000002,
        PropChange = 0x00000003,
        Start = 0x00000004,
        Stop = 0x00000005,
    }
    /// <summary>
    /// Object0 means the object was signalled, 0x102 means the wait timed out, and -1 means the
    /// wait failed.
    /// </summary>
    internal enum WaitResult
    {
        Failed = -1,
        Object0 = 0,
        Success = Object0,
        Timeout = 0x00000102
    }

    /// <summary>
    /// Values are property indexes and follow no order, so keep them explicit.
    /// </summary>
    internal enum DevPropId
    {
        DEVICEDESC = 0x00000001,
        HARDWAREID = 0x00000002,
        COMPATIBLEIDS = 0x00000003,

        CAPABILITIES = 0x00000010,

        /// <summary>
        /// Listed out of numeric order; each value is an explicit index, so moving lines changes
        /// nothing.
        /// </summary>
        PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000F,
        CLASSGUID = 0x00000009,
        CLASS = 0x00000008,
        DRIVER = 0x0000000A,
        MFG = 0x0000000C,
        LOCATION_INFORMATION = 0x0000000E,
        FRIENDLYNAME = 0x0000000D,
        /// <summary>
        /// A REG_MULTI_SZ value that contains filter driver names, in the order in 
        /// which the filter drivers are to be loaded
        /// </summary>
        LOWERFILTERS = 0x00000013,
        ADDRESS = 0x0000001D,
        SERVICE = 0x00000005
    }

    // The CapabilityFlags structure identifies per-device capabilities and setup flags that
    // are assigned by the PnP manager during device enumeration. The CapabilityFlags  
    // structure is a 32-bit data item.
    [Flags]
    internal enum DevNodeCapacility
    {
        /// <summary>
        /// Flags can be combined; test each with HasFlag or a mask, e.g. Started|Removable =
        /// 0x4008.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Set by the PnP manager. The device has successfully been 
        /// started with a loaded driver stack.
        /// </summary>
        DriverLoaded = 0x00000002, // The driver for this device has been loaded.

        /// <summary>
        /// 	Set by the PnP manager. The device has been enumerated by the
        /// bus driver. 
        /// </summary>
        Started = 0x00000008,

        /// <summary>
        /// Set by the PnP manager. The device has been discovered by the 
        /// hardware detection routine in Autorun.dll or OEMAspi.dll.
        /// </summary>
        NeedToEnum = 0x00000020,

        /// <summary>
        /// Set by the PnP manager. The driver has reported that a
        /// 	device reset or reconfiguration is required to make the device
        /// 	work properly.
        /// </summary>
        NeedRestart = 0x00000100,

        /// <summary>
        /// Set by the PnP manager. An error has placed this device in a 
        /// 	problem state.
        /// </summary> 
        HasProblem = 0x00000400,

        /// <summary>
        /// Enumerator initial value. This flag does not indicate whether 
        /// or not the device is disableable at a given point in time.
        /// 	If this flag is set the device can be disabled by means of CM_Disable_DevNode()
        /// </summary>
        Disableable = 0x00002000,

        /// <summary>
        /// Enumerator initial value. This flag indicates whether or not 
        /// the device was designed to be removed from the machine while it is running.
        /// </summary> 
        Removable = 0x00004000,

        /// <summary>
        /// Enumerator initial value.
        /// </summary>
        WillBeRemoved = 0x00040000,
    }


    /// <summary>
    /// Value 1 sits between Unknown and Automatic, so these numbers are local to this tool rather
    /// than raw native start types.
    /// </summary>
    public enum ServiceStartType
    {
        Unknown = 0,
        Automatic_DelayedStart = 1,
        Automatic = 2,
        Manual = 3,
        Disabled = 4,
    }
}
