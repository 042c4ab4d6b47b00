/*
 * Creates native player views inside a parent window and keeps them as a list you read by count
 * and index.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("365082F9-F57B-4b57-A493-CA386DDFB308"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IPlayerViewMgr
    {
        /// <summary>
        /// rect is passed by reference, so native code reads it and any change it makes is copied
        /// back.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IPlayerView CreatePlayView([MarshalAs(UnmanagedType.SysInt)] IntPtr parentWnd, ref RECT rect);
        [PreserveSig]
        int GetCount();
        /// <summary>
        /// Remove returns its raw status code, and a failure does not throw.
        /// </summary>
        [PreserveSig]
        int Remove(int index);
        [return: MarshalAs(UnmanagedType.Interface)]
        IPlayerView GetItem(int index);
    }
}
