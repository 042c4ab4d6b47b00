/*
 * Declares managed views of the Windows Portable Devices COM interfaces and the property-key
 * struct they share, so managed code can call the native device manager and property containers
 * through runtime-callable wrappers. tagpropertykey names each property, and IPortableDeviceValues
 * stores typed values under those keys and can hold the other collection interfaces as nested
 * values. IPortableDeviceManager lists devices by PnP ID and reads their descriptive strings.
 * Every interface is IUnknown-based, so calls go through the vtable in declaration order, and
 * members must not be reordered, inserted or removed.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Syromex.COM;

namespace System.Windows.WPD
{
    #region COM interface definitions

    /// <summary>
    /// Pack = 4 keeps the 16-byte Guid at offset 0 and the 4-byte pid at offset 16, giving a
    /// 20-byte struct with no padding; it is passed by ref to every keyed call, so this layout must
    /// not change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }

    /// <summary>
    /// The CoClass attribute lets code write new IPortableDevicePropVariantCollection() to create
    /// the named class; the other interfaces that carry the attribute work the same way.
    /// </summary>
    [ComImport,
    Guid("89B2E422-4F1B-4316-BCEF-A44AFEA83EB3"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [CoClass(typeof(PortableDevicePropVariantCollection))]
    public interface IPortableDevicePropVariantCollection
    {
        uint Count { get; }

        /// <summary>
        /// The index is an int here but a uint in RemoveAt; both marshal as one 32-bit value.
        /// </summary>
        PropVariant GetAt([In] int dwIndex);

        void Add([In] ref PropVariant pValue);

        /// <summary>
        /// Called through the interface type, this reaches the COM method rather than
        /// object.GetType, returning the collection's VARTYPE as a 16-bit value that ChangeType
        /// takes back.
        /// </summary>
        ushort GetType();

        void ChangeType([In] ushort vt);

        void Clear();

        void RemoveAt([In] uint dwIndex);
    }


    /// <summary>
    /// Typed property bag keyed by tagpropertykey; members without PreserveSig turn a failed
    /// HRESULT into a COMException.
    /// </summary>
    [ComImport]
    [ComConversionLoss]
    [Guid("6848F6F2-3155-4F86-B6F5-263EEEAB3143")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [CoClass(typeof(PortableDeviceValues))]
    public interface IPortableDeviceValues
    {
        uint Count { get; }

        /// <summary>
        /// Returns the value stored at index and writes that entry's key into pKey, so one loop
        /// over Count reads both halves of each pair.
        /// </summary>
        PropVariant GetAt([In] uint index, [In, Out] ref tagpropertykey pKey);

        void SetValue([In] ref tagpropertykey key, [In] ref PropVariant pValue);

        PropVariant GetValue([In] ref tagpropertykey key);

        void SetStringValue([In] ref tagpropertykey key, [In, MarshalAs(UnmanagedType.LPWStr)] string Value);

        /// <summary>
        /// PreserveSig hands back the raw HRESULT, 0 on success and negative on failure, in which
        /// case pValue should not be used; callers test the code instead of catching an exception.
        /// </summary>
        [PreserveSig]
        int GetStringValue([In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.LPWStr)] out string pValue);

        void SetUnsignedIntegerValue([In] ref tagpropertykey key, [In] uint Value);

        void GetUnsignedIntegerValue(
            [In] ref tagpropertykey key,
            out uint pValue);

        void SetSignedIntegerValue([In] ref tagpropertykey key, [In] int Value);

        void GetSignedIntegerValue(
            [In] ref tagpropertykey key,
            out int pValue);

        void SetUnsignedLargeIntegerValue([In] ref tagpropertykey key, [In] ulong Value);

        void GetUnsignedLargeIntegerValue(
            [In] ref tagpropertykey key,
            out ulong pValue);

        void SetSignedLargeIntegerValue([In] ref tagpropertykey key, [In] long Value);

        void GetSignedLargeIntegerValue(
            [In] ref tagpropertykey key,
            out long pValue);

        void SetFloatValue([In] ref tagpropertykey key, [In] float Value);

        void GetFloatValue(
            [In] ref tagpropertykey key,
            out float pValue);

        /// <summary>
        /// UnmanagedType.Error marshals the int as an HRESULT value.
        /// </summary>
        void SetErrorValue([In] ref tagpropertykey key, [In][MarshalAs(UnmanagedType.Error)] int Value);

        void GetErrorValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.Error)] out int pValue);

        void SetKeyValue([In] ref tagpropertykey key, [In] ref tagpropertykey Value);

        void GetKeyValue(
            [In] ref tagpropertykey key,
            out tagpropertykey pValue);

        /// <summary>
        /// The BOOL travels as a 4-byte int: 0 is false and any other value is true.
        /// </summary>
        void SetBoolValue([In] ref tagpropertykey key, [In] int Value);

        /// <summary>
        /// Like GetStringValue, this returns the HRESULT rather than throwing, and pValue is the
        /// 4-byte BOOL.
        /// </summary>
        [PreserveSig]
        int GetBoolValue(
            [In] ref tagpropertykey key,
            out int pValue);

        void SetIUnknownValue([In] ref tagpropertykey key, [In, MarshalAs(UnmanagedType.IUnknown)] object pValue);

        void GetIUnknownValue([In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppValue);

        void SetGuidValue([In] ref tagpropertykey key, [In] ref Guid Value);

        void GetGuidValue(
            [In] ref tagpropertykey key,
            out Guid pValue);

        /// <summary>
        /// ref byte passes the address of the caller's first buffer byte, so callers pass ref
        /// data[0] with cbValue as the length; for a 3-byte array cbValue is 3.
        /// </summary>
        void SetBufferValue([In] ref tagpropertykey key, [In] ref byte pValue, [In] uint cbValue);

        void GetBufferValue([In] ref tagpropertykey key, [Out] IntPtr ppValue, out uint pcbValue);

        /// <summary>
        /// These setters store a whole container as one value, so a single IPortableDeviceValues
        /// can hold a tree of values and collections.
        /// </summary>
        void SetIPortableDeviceValuesValue(
               [In] ref tagpropertykey key,
               [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pValue);

        void GetIPortableDeviceValuesValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceValues ppValue);

        void SetIPortableDevicePropVariantCollectionValue(
            [In] ref tagpropertykey key,
            [In, MarshalAs(UnmanagedType.Interface)] IPortableDevicePropVariantCollection pValue);

        void GetIPortableDevicePropVariantCollectionValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDevicePropVariantCollection ppValue);

        void SetIPortableDeviceKeyCollectionValue(
            [In] ref tagpropertykey key,
            [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceKeyCollection pValue);

        void GetIPortableDeviceKeyCollectionValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceKeyCollection ppValue);

        void SetIPortableDeviceValuesCollectionValue(
            [In] ref tagpropertykey key,
            [In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValuesCollection pValue);

        void GetIPortableDeviceValuesCollectionValue(
            [In] ref tagpropertykey key,
            [MarshalAs(UnmanagedType.Interface)] out IPortableDeviceValuesCollection ppValue);

        void RemoveValue([In] ref tagpropertykey key);

        /// <summary>
        /// The store is typed object and marshalled as an interface pointer, so callers pass a COM
        /// property-store wrapper.
        /// </summary>
        void CopyValuesFromPropertyStore([In, MarshalAs(UnmanagedType.Interface)] object pStore);

        void CopyValuesToPropertyStore([In, MarshalAs(UnmanagedType.Interface)] object pStore);

        void Clear();
    }

    [ComImport]
    [Guid("6E3F2D79-4E07-48C4-8208-D8C2E5AF4A99")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [CoClass(typeof(PortableDeviceValuesCollection))]
    public interface IPortableDeviceValuesCollection
    {
        uint Count { get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        IPortableDeviceValues GetAt([In] int dwIndex);

        void Add([In, MarshalAs(UnmanagedType.Interface)] IPortableDeviceValues pValues);

        void Clear();

        void RemoveAt([In] uint dwIndex);
    }

    /// <summary>
    /// Adds object-ID lookup and cancellation after the members it takes from ICOMStream.
    /// </summary>
    [ComImport]
    [ComConversionLoss]
    [Guid("88e04db3-1012-4d64-9996-f703a950d3f4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPortableDeviceDataStream : ICOMStream
    {
        void GetObjectID([MarshalAs(UnmanagedType.LPWStr)] out string ppszObjectID);

        void Cancel();
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("a1567595-4c2f-4574-a6fa-ecef917b9a40")]
    [CoClass(typeof(PortableDeviceManager))]
    public interface IPortableDeviceManager
    {
        /// <summary>
        /// pcPnPDeviceIDs is in/out: it carries the array capacity in and the number of device IDs
        /// out, and each array slot gets a native pointer to a wide-character ID string.
        /// </summary>
        void GetDevices([MarshalAs(UnmanagedType.LPArray)] IntPtr[] pPnPDeviceIDs, ref int pcPnPDeviceIDs);

        void RefreshDeviceList();

        /// <summary>
        /// The ref count is in/out in characters: the StringBuilder's capacity goes in and the
        /// length comes out; the description and manufacturer calls below follow the same contract.
        /// </summary>
        void GetDeviceFriendlyName([MarshalAs(UnmanagedType.LPWStr), In] string pszPnPDeviceID, StringBuilder pDeviceFriendlyName, [In, Out] ref int pcchDeviceFriendlyName);

        void GetDeviceDescription([MarshalAs(UnmanagedType.LPWStr), In] string pszPnPDeviceID, StringBuilder pDeviceDescription, [In, Out] ref int pcchDeviceDescription);

        void GetDeviceManufacturer([MarshalAs(UnmanagedType.LPWStr), In] string pszPnPDeviceID, StringBuilder pDeviceManufacturer, [In, Out] ref int pcchDeviceManufacturer);

        /// <summary>
        /// pData is ref byte, so callers pass the first element of their buffer; pcbData carries
        /// its size in bytes in and the data size out, and pdwType receives the value's type code.
        /// </summary>
        void GetDeviceProperty([MarshalAs(UnmanagedType.LPWStr), In] string pszPnPDeviceID, [MarshalAs(UnmanagedType.LPWStr), In] string pszDevicePropertyName, [In, Out] ref byte pData, [In, Out] ref uint pcbData, [In, Out] ref uint pdwType);

        /// <summary>
        /// Follows the same count-in, count-out contract as GetDevices.
        /// </summary>
        void GetPrivateDevices(IntPtr[] pPnPDeviceIDs, [In, Out] ref int pcPnPDeviceIDs);
    }

    /// <summary>
    /// Ordered list of property keys: GetAt returns a key by value, and Add takes one by ref like
    /// every keyed call here.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("DADA2357-E0AD-492E-98DB-DD61C53BA353")]
    [CoClass(typeof(PortableDeviceKeyCollection))]
    public interface IPortableDeviceKeyCollection
    {
        uint Count { get; }

        tagpropertykey GetAt([In] int dwIndex);

        void Add([In] ref tagpropertykey key);

        void Clear();

        void RemoveAt([In] uint dwIndex);
    }

    #endregion
}
