/*
 * Declares the COM vtable for a native manager that takes a media path plus an IComFileProvider
 * source and, from them, builds an IPlayMediaDecoder, reads media information in a fast or a full
 * form, or renders a thumbnail at a chosen time. Each path string crosses through the custom BSTR
 * marshaler in the VirtualFS assembly, so that assembly must load for any call to work. Members
 * map to vtable slots in declaration order after IUnknown, so reordering them breaks every call.
 */
namespace Syromex.Multimedia.Interfaces
{
    using Syromex.COM;
    using System.Runtime.InteropServices;

    [Guid("DFC99F04-F060-4a36-A3B5-1EF037EAABFA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IPlayDecMgr
    {
        /// <summary>
        /// None of these methods keep PreserveSig, so a failing native HRESULT is thrown as an
        /// exception and the declared return value is the native method's trailing out parameter.
        /// </summary>
        IPlayMediaDecoder CreateMediaDecoder([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.BSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string mediaPath, IComFileProvider pSource, [MarshalAs(UnmanagedType.LPStruct)] DecParam videoDecParam, [MarshalAs(UnmanagedType.LPStruct)] DecParam audioDecParam, DEC_MODEL decMode);
        IMediaInfo FastGetMediaInfo([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.BSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string mediaPath, IComFileProvider pSource, DEC_MODEL decMode);
        IMediaInfo GetMediaInfo([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.BSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string mediaPath, IComFileProvider pSource, DEC_MODEL decMode);
        /// <summary>
        /// removeBlackPicture is marshaled as a 4-byte Win32 BOOL, and the image comes back as a
        /// COM interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IDibImage GetThumbnail([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.BSTRMarshaler, VirtualFS, Version=3.1.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string mediaPath, [MarshalAs(UnmanagedType.Interface)] IComFileProvider pSource, [MarshalAs(UnmanagedType.LPStruct)] DecParam videoDecParam, DEC_MODEL decMode, double pickTime, [MarshalAs(UnmanagedType.Bool)] bool removeBlackPicture);
    }
}
