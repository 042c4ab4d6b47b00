using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.Interop
{
    /// <summary>
    /// State of an enumerated device node as the system helper reports it.
    /// </summary>
    public enum DevNodeStatus
    {
        /// <summary>
        /// The node could not be opened.
        /// </summary>
        Invalid = -1,
        /// <summary>
        /// Not read yet (enumeration does not read the state).
        /// </summary>
        None = 0,
        /// <summary>
        /// The node is active with a driver started.
        /// </summary>
        SUCCESS = 1,
        /// <summary>
        /// A driver is loaded but the node is not active.
        /// </summary>
        DN_DRIVER_LOADED = 2,
    }

    /// <summary>
    /// One device node found by an enumeration or a plug notification.
    /// </summary>
    public interface IEnumDevNodeInfo
    {
        string InstanceId { get; }
        SafeHandle Handle { get; }
        Guid ClassGuid { get; }
        DevNodeStatus Status { get; }
        IntPtr Reserved { get; }
    }

    /// <summary>
    /// One device interface found by an enumeration: the node plus the interface path.
    /// </summary>
    public interface IEnumDevInterfaceInfo : IEnumDevNodeInfo
    {
        string DeviceName { get; }
        int Flags { get; }
    }

    /// <summary>
    /// Called for each node that arrives (isArrival true) or goes away.
    /// </summary>
    public delegate void USBDeviceArrivalNotification(IEnumDevNodeInfo deviceInfo, bool isArrival);

    /// <summary>
    /// Bus speed as the USB stack numbers it.
    /// </summary>
    public enum USBConnectionSpeed
    {
        Low = 0,
        Full = 1,
        High = 2,
        Super = 3,
    }

    /// <summary>
    /// Transfer type of an endpoint (bits 0-1 of bmAttributes).
    /// </summary>
    public enum USBEndpointType
    {
        Control = 0,
        Isochronous = 1,
        Bulk = 2,
        Interrupt = 3,
    }

    /// <summary>
    /// Direction of an endpoint (bit 7 of bEndpointAddress).
    /// </summary>
    public enum USBEndpointDirection
    {
        Out = 0,
        In = 1,
    }

    /// <summary>
    /// Standard USB descriptor constants.
    /// </summary>
    public static class USBConsts
    {
        public const int kUSBHubClass = 9;
    }

    /// <summary>
    /// Setup and interface class Guids the device code matches nodes against.
    /// </summary>
    public static class DeviceClassGuids
    {
        /// <summary>
        /// The debug-bridge interface (ff/42/01).
        /// </summary>
        public static readonly Guid AndroidUSBClassId = new Guid("F72FE0D4-CBCB-407D-8814-9ED673D0DD6B");
        /// <summary>
        /// Debug-bridge devices set up by the system's generic USB class.
        /// </summary>
        public static readonly Guid AndroidWinUSBClassId = new Guid("3F966BD9-FA04-4EC5-991C-D326973B5128");
        /// <summary>
        /// The vendor interface (ff/fe/02) phones multiplex their services over.
        /// </summary>
        public static readonly Guid IOSUSBInterfaceId = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
        /// <summary>
        /// The USB device setup class.
        /// </summary>
        public static readonly Guid IOSUSBClassId = new Guid("36FC9E60-C465-11CF-8056-444553540000");
        /// <summary>
        /// The portable device (MTP/PTP) setup class.
        /// </summary>
        public static readonly Guid GUID_DEVINTERCLASS_WPD = new Guid("EEC5AD98-8080-425F-922A-DABF3DE3F69A");
        /// <summary>
        /// The portable device (MTP/PTP) interface class.
        /// </summary>
        public static readonly Guid GUID_DEVINTERFACE_WPD = new Guid("6AC27878-A6FA-4155-BA85-F98F491D4F33");
        /// <summary>
        /// USB hubs.
        /// </summary>
        public static readonly Guid UsbHubClassId = new Guid("F18A0E88-C30C-11D0-8815-00A0C906BED8");
        /// <summary>
        /// Devices bound to the generic libusb driver, which the device code cannot use.
        /// </summary>
        public static readonly Guid LibUSBClassId = new Guid("EB781AAF-9C70-4523-A5DF-642A87ECA567");
    }

    /// <summary>
    /// USB vendor ids of Android phone makers: a node with one of these ids is checked for the
    /// Android interfaces, and the member name is the maker shown for an unknown model.
    /// </summary>
    public enum AndroidVenderIds
    {
        Acer = 0x0502,
        Dell = 0x413C,
        Foxconn = 0x0489,
        Fujitsu = 0x04C5,
        Google = 0x18D1,
        Haier = 0x201E,
        Hisense = 0x109B,
        HTC = 0x0BB4,
        Kyocera = 0x0482,
        LG = 0x1004,
        Motorola = 0x22B8,
        Motorola2 = 0x19D2,
        MTK = 0x0E8D,
        NEC = 0x0409,
        Nvidia = 0x0955,
        Pantech = 0x10A9,
        Philips = 0x0471,
        Qualcomm = 0x05C6,
        ASUS = 0x12D1,
        Samsung = 0x17EF,
        Sharp = 0x04DD,
        Sony = 0x0FCE,
        Teleepoch = 0x2340,
        Toshiba = 0x0930,
    }

    /// <summary>
    /// USB vendor ids of Windows Phone makers.
    /// </summary>
    public enum WindowsPhoneVenderIds
    {
        Microsoft = 0x045E,
        Nokia = 0x0421,
    }

    /// <summary>
    /// USB vendor ids of BlackBerry devices.
    /// </summary>
    public enum BlackBerryVenderIds
    {
        RIM = 0x0FCA,
    }

    /// <summary>
    /// A USB endpoint descriptor.
    /// </summary>
    public interface IUSBEndpointDescInfo
    {
        int DescriptorType { get; }
        int Address { get; }
        USBEndpointDirection Direction { get; }
        USBEndpointType Type { get; }
        int Attributes { get; }
        int MaxPacketSize { get; }
        int Interval { get; }
    }

    /// <summary>
    /// A USB interface descriptor with its endpoints.
    /// </summary>
    public interface IUSBInterfaceDescInfo
    {
        int Number { get; }
        int AlternateSetting { get; }
        int NumEndpoints { get; }
        int InterfaceClass { get; }
        int InterfaceSubClass { get; }
        int InterfaceProtocol { get; }
        int iInterface { get; }
        string InterfaceName { get; }
        int LocationID { get; }
        string ClientClass { get; }
        ICollection<IUSBEndpointDescInfo> Endpoints { get; }
        Guid ClassGuid { get; }
    }

    /// <summary>
    /// A USB device descriptor with the strings, the port and the interfaces of the device.
    /// </summary>
    public interface IUSBDeviceDescInfo
    {
        string Id { get; }
        string Name { get; }
        SafeHandle Handle { get; }
        string Manufacturer { get; }
        string Product { get; }
        string SerialNumber { get; }
        int BCDUSB { get; }
        int DeviceClass { get; }
        int DeviceSubClass { get; }
        int DeviceProtocol { get; }
        int MaxPacketSize0 { get; }
        int IdVendor { get; }
        int IdProduct { get; }
        int BCDDevice { get; }
        int IManufacturer { get; }
        int IProduct { get; }
        int ISerialNumber { get; }
        int NumConfigurations { get; }
        int LocationID { get; }
        int Address { get; }
        int PortNum { get; }
        bool DeviceIsHub { get; }
        int NumberOfOpenPipes { get; }
        string ClientClass { get; }
        Guid ClassGuid { get; }
        USBConnectionStatus ConnectionStatus { get; }
        USBConnectionSpeed Speed { get; }
        bool SupportsIPhoneOS { get; }
        bool BuiltIn { get; }
        bool NonRemovable { get; }
        ICollection<IUSBInterfaceDescInfo> Interfaces { get; }
    }

    /// <summary>
    /// An opened USB device that takes control requests.
    /// </summary>
    public interface IUSBIOInterface
    {
        IntPtr Handle { get; }
        bool Open(IntPtr wndOwner);
        bool IOCtl(int ctlcode, int bmRequestType, int bRequest, int wValue, int wIndex, byte[] data, int offset, int count);
        void Close();
    }

    /// <summary>
    /// Null-safe checks and closing of native handles.
    /// </summary>
    public static class SafeHandleHelper
    {
        /// <summary>
        /// True for a handle that is not null, not closed and not invalid.
        /// </summary>
        public static bool IsValid(this SafeHandle handle)
        {
            return handle != null && !handle.IsClosed && !handle.IsInvalid;
        }

        /// <summary>
        /// Closes a handle that is not null and not yet closed.
        /// </summary>
        public static void SafeClose(this SafeHandle handle)
        {
            if (handle != null && !handle.IsClosed)
            {
                handle.Close();
            }
        }
    }
}
