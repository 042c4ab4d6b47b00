/*
 * Declares the COM interface over a native object that ParseSD fills from raw file bytes.
 * AddMediaToSD and DelMediaToSD change its entries by ANSI path, and WriteiTunesSDSize then
 * WriteiTunesSD serialize it into a caller-allocated buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM
{
    /// <summary>
    /// iTunesSD操作的接口
    /// </summary>
    [ComImport, Guid("8DA284E6-E1F7-4a32-A328-C48C045DF474"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface iTunesSD
    {
		[PreserveSig]	
        int ParseSD([In, MarshalAs(UnmanagedType.LPArray)] byte[] buffer, [In] long size);
        [PreserveSig]
        int AddMediaToSD([In, MarshalAs(UnmanagedType.LPStr)] string path);
        [PreserveSig]
        int DelMediaToSD([In, MarshalAs(UnmanagedType.LPStr)] string path);
        [PreserveSig]
        int WriteiTunesSDSize([Out]out long size);
        [PreserveSig]
        int WriteiTunesSD([Out, MarshalAs(UnmanagedType.LPArray)] byte[] buffer, [In] long size);
    }
}
