using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace System.Windows.WPD
{
    #region COM interface definitions

    /// <summary>
    /// An opened portable device. Methods are declared in vtable order.
    /// </summary>
    [ComImport]
    [Guid("625E2DF8-6392-4CF0-9AD1-3CFA5F17775C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [CoClass(typeof(PortableDevice))]
    public interface IPortableDevice
    {
        void Open([In, MarshalAs(UnmanagedType.LPWStr)] string pszPnPDeviceID, [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pClientInfo);

        void SendCommand([In] uint dwFlags, [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pParameters, [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceValues ppResults);

        [return: MarshalAs(UnmanagedType.Interface)]
        IPortableDeviceContent Content();

        void Capabilities(out IntPtr ppCapabilities);

        void Cancel();

        void Close();

        void Advise([In] uint dwFlags, [In] IntPtr pCallback, [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pParameters, [MarshalAs(UnmanagedType.LPWStr)] out string ppszCookie);

        void Unadvise([In, MarshalAs(UnmanagedType.LPWStr)] string pszCookie);

        void GetPnPDeviceID([MarshalAs(UnmanagedType.LPWStr)] out string ppszPnPDeviceID);
    }

    /// <summary>
    /// The objects of a portable device. Methods are declared in vtable order.
    /// </summary>
    [ComImport]
    [Guid("6A96ED84-7C73-4480-9938-BF5AF477D426")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPortableDeviceContent
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumPortableDeviceObjectIDs EnumObjects([In] uint dwFlags, [In, MarshalAs(UnmanagedType.LPWStr)] string pszParentObjectID, [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pFilter);

        IPortableDeviceProperties Properties
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        void Transfer(out IntPtr ppResources);

        void CreateObjectWithPropertiesOnly([In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pValues, [In, Out, MarshalAs(UnmanagedType.LPWStr)] ref string ppszObjectID);

        void CreateObjectWithPropertiesAndData([In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pValues, out IntPtr ppData, [In, Out] ref uint pdwOptimalWriteBufferSize, [In, Out, MarshalAs(UnmanagedType.LPWStr)] ref string ppszCookie);

        /// <summary>
        /// ppResults may be zero when the caller wants no per-object results.
        /// </summary>
        void Delete([In] DELETE_OBJECT_OPTIONS dwOptions, [In, MarshalAs(UnmanagedType.Interface)] IPortableDevicePropVariantCollection pObjectIDs, [In] IntPtr ppResults = default(IntPtr));

        void GetObjectIDsFromPersistentUniqueIDs([In, MarshalAs(UnmanagedType.Interface)] IPortableDevicePropVariantCollection pPersistentUniqueIDs, [MarshalAs(UnmanagedType.Interface)] out IPortableDevicePropVariantCollection ppObjectIDs);

        void Cancel();

        void Move([In, MarshalAs(UnmanagedType.Interface)] IPortableDevicePropVariantCollection pObjectIDs, [In, MarshalAs(UnmanagedType.LPWStr)] string pszDestinationFolderObjectID, [In] IntPtr ppResults);

        void Copy([In, MarshalAs(UnmanagedType.Interface)] IPortableDevicePropVariantCollection pObjectIDs, [In, MarshalAs(UnmanagedType.LPWStr)] string pszDestinationFolderObjectID, [In] IntPtr ppResults);
    }

    /// <summary>
    /// Property access of the objects of a portable device. Methods are declared in vtable order.
    /// </summary>
    [ComImport]
    [Guid("7F6D695C-03DF-4439-A809-59266BEEE3A8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPortableDeviceProperties
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IPortableDeviceKeyCollection GetSupportedProperties([In, MarshalAs(UnmanagedType.LPWStr)] string pszObjectID);

        [return: MarshalAs(UnmanagedType.Interface)]
        IPortableDeviceValues GetPropertyAttributes([In, MarshalAs(UnmanagedType.LPWStr)] string pszObjectID, [In] ref tagpropertykey key);

        [return: MarshalAs(UnmanagedType.Interface)]
        IPortableDeviceValues GetValues([In, MarshalAs(UnmanagedType.LPWStr)] string pszObjectID, [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceKeyCollection pKeys);

        [return: MarshalAs(UnmanagedType.Interface)]
        IPortableDeviceValues SetValues([In, MarshalAs(UnmanagedType.LPWStr)] string pszObjectID, [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pValues);

        void Delete([In, MarshalAs(UnmanagedType.LPWStr)] string pszObjectID, [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceKeyCollection pKeys);

        void Cancel();
    }

    /// <summary>
    /// Enumerates object ids. Next returns how many ids it wrote; each id is a string the caller
    /// frees with Marshal.FreeCoTaskMem.
    /// </summary>
    [ComImport]
    [Guid("10ECE955-CF41-4728-BFA0-41EEDF1BBF19")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPortableDeviceObjectIDs
    {
        uint Next([In] uint cObjects, [In] IntPtr pObjIDs);

        void Skip([In] uint cObjects);

        void Reset();

        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumPortableDeviceObjectIDs Clone();

        void Cancel();
    }

    /// <summary>
    /// Whether deleting an object also deletes its children.
    /// </summary>
    public enum DELETE_OBJECT_OPTIONS : uint
    {
        NO_RECURSION = 0,
        WITH_RECURSION = 1,
    }

    #endregion

    #region COM classes

    [ComImport]
    [Guid("728A21C5-3D9E-48D7-9810-864848F0F404")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PortableDevice
    {
    }

    [ComImport]
    [Guid("0C15D503-D017-47CE-9016-7B3F978721CC")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PortableDeviceValues
    {
    }

    [ComImport]
    [Guid("3882134D-14CF-4220-9CB4-435F86D83F60")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PortableDeviceValuesCollection
    {
    }

    [ComImport]
    [Guid("DE2D022D-2480-43BE-97F0-D1FA2CF98F4F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PortableDeviceKeyCollection
    {
    }

    [ComImport]
    [Guid("08A99E2F-6D6D-4B80-AF5A-BAF2BCBE4CB9")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PortableDevicePropVariantCollection
    {
    }

    [ComImport]
    [Guid("0AF10CEC-2ECD-4B92-9581-34F6AE0637F3")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PortableDeviceManager
    {
    }

    #endregion

    /// <summary>
    /// The property keys the device wrappers read and write.
    /// </summary>
    public static class PortableDeviceKeys
    {
        private static readonly Guid ObjectProperties = new Guid("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C");
        private static readonly Guid DeviceProperties = new Guid("26D4979A-E643-4626-9E2B-736DC0C92FDC");
        private static readonly Guid ClientInformation = new Guid("204D9F0C-2292-4080-9F42-40664E70F859");

        public static tagpropertykey WPD_OBJECT_ID = Key(ObjectProperties, 2);
        public static tagpropertykey WPD_OBJECT_PARENT_ID = Key(ObjectProperties, 3);
        public static tagpropertykey WPD_OBJECT_NAME = Key(ObjectProperties, 4);
        public static tagpropertykey WPD_OBJECT_PERSISTENT_UNIQUE_ID = Key(ObjectProperties, 5);
        public static tagpropertykey WPD_OBJECT_FORMAT = Key(ObjectProperties, 6);
        public static tagpropertykey WPD_OBJECT_CONTENT_TYPE = Key(ObjectProperties, 7);
        public static tagpropertykey WPD_OBJECT_ORIGINAL_FILE_NAME = Key(ObjectProperties, 12);
        public static tagpropertykey WPD_OBJECT_CAN_DELETE = Key(ObjectProperties, 26);

        public static tagpropertykey WPD_DEVICE_FIRMWARE_VERSION = Key(DeviceProperties, 3);
        public static tagpropertykey WPD_DEVICE_MANUFACTURER = Key(DeviceProperties, 7);
        public static tagpropertykey WPD_DEVICE_MODEL = Key(DeviceProperties, 8);
        public static tagpropertykey WPD_DEVICE_SERIAL_NUMBER = Key(DeviceProperties, 9);
        public static tagpropertykey WPD_DEVICE_FRIENDLY_NAME = Key(DeviceProperties, 12);

        public static tagpropertykey WPD_CLIENT_NAME = Key(ClientInformation, 2);
        public static tagpropertykey WPD_CLIENT_MAJOR_VERSION = Key(ClientInformation, 3);
        public static tagpropertykey WPD_CLIENT_MINOR_VERSION = Key(ClientInformation, 4);
        public static tagpropertykey WPD_CLIENT_REVISION = Key(ClientInformation, 5);
        public static tagpropertykey WPD_CLIENT_SECURITY_QUALITY_OF_SERVICE = Key(ClientInformation, 8);

        private static tagpropertykey Key(Guid fmtid, uint pid)
        {
            tagpropertykey key;
            key.fmtid = fmtid;
            key.pid = pid;
            return key;
        }
    }

    /// <summary>
    /// Content types and object formats the device wrappers create objects with.
    /// </summary>
    public static class DeviceGuids
    {
        public static Guid WPD_CONTENT_TYPE_FOLDER = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85");
        public static Guid WPD_OBJECT_FORMAT_PROPERTIES_ONLY = new Guid("30010000-AE6C-4804-98BA-C57B46965FE7");
    }

    /// <summary>
    /// A property value as the device interfaces pass it (PROPVARIANT): the type tag, three
    /// reserved words and the value or a pointer to it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PropVariant
    {
        private const ushort VT_I4 = 3;
        private const ushort VT_BOOL = 11;
        private const ushort VT_UI4 = 19;
        private const ushort VT_I8 = 20;
        private const ushort VT_UI8 = 21;
        private const ushort VT_LPWSTR = 31;
        private const ushort VT_CLSID = 72;

        public ushort vt;
        public ushort wReserved1;
        public ushort wReserved2;
        public ushort wReserved3;
        public IntPtr p;
        public IntPtr p2;

        /// <summary>
        /// A value holding a string (allocated with the COM allocator, as the device frees it).
        /// </summary>
        public static PropVariant FromObject(string value)
        {
            PropVariant pv = new PropVariant();
            pv.vt = VT_LPWSTR;
            pv.p = Marshal.StringToCoTaskMemUni(value);
            return pv;
        }

        /// <summary>
        /// The value as a managed object; null for an empty value or a type not read here.
        /// </summary>
        public object Value
        {
            get
            {
                switch (this.vt)
                {
                    case VT_LPWSTR:
                        return Marshal.PtrToStringUni(this.p);
                    case VT_I4:
                        return unchecked((int)(this.p.ToInt64() & 0xFFFFFFFFL));
                    case VT_UI4:
                        return (uint)(this.p.ToInt64() & 0xFFFFFFFFL);
                    case VT_I8:
                        return this.p.ToInt64();
                    case VT_UI8:
                        return (ulong)this.p.ToInt64();
                    case VT_BOOL:
                        return (this.p.ToInt64() & 0xFFFF) != 0;
                    case VT_CLSID:
                        return this.p == IntPtr.Zero ? Guid.Empty : (Guid)Marshal.PtrToStructure(this.p, typeof(Guid));
                    default:
                        return null;
                }
            }
        }
    }

    /// <summary>
    /// Opens portable devices by their interface path.
    /// </summary>
    public static class PortableDeviceHelper
    {
        /// <summary>
        /// Opens the device and gives its root object; null when it cannot be opened, or when
        /// psn is given and the device reports another serial number.
        /// </summary>
        public static WpdObject CreateDevice(string pnpDeviceId, string psn)
        {
            try
            {
                IPortableDeviceManager manager = (IPortableDeviceManager)new PortableDeviceManager();
                WpdDevice device = new WpdDevice(manager, pnpDeviceId);
                string serialNumber = device.SerialNumber;
                if (!string.IsNullOrEmpty(psn) && !string.IsNullOrEmpty(serialNumber)
                    && !string.Equals(psn, serialNumber, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                return device.RootObject;
            }
            catch (Exception ex)
            {
                ZALRELIN.Common.Loger.WriteLine(string.Format("Open portable device {0} error: ", pnpDeviceId), ex);
                return null;
            }
        }
    }
}
