/*
 * Describes one sub-picture stream by type, ID, FourCC, language and description, and is read
 * through ISubPicStreamInfos.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("FB73C029-B0BD-4cbb-A0CE-971E64D4BDD4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface ISubPicStreamInfo
    {
        [PreserveSig]
        SubPicType GetSubPicType();
        [PreserveSig]
        int GetID();
        [PreserveSig]
        uint GetFourCC();
        /// <summary>
        /// Both string getters lack PreserveSig and use the VirtualFS BSTR marshaler, so either a
        /// failing HRESULT or a marshaler that cannot load surfaces as an exception.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.BSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")]
        string GetLanguage();
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.BSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")]
        string GetDescription();
    }
}
