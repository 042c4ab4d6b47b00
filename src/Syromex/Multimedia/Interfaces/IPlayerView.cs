/*
 * Describes one native playback view: its own and parent window handles, its rectangle, and a view
 * mode and a zoom mode that can each be set and read back.
 */
namespace Syromex.Multimedia.Interfaces
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    [Guid("AA6C0BE3-F911-4b21-869C-2C35E717C5CD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    public interface IPlayerView
    {
        /// <summary>
        /// Getters marked PreserveSig return their values directly, while the setters throw on a
        /// failing HRESULT.
        /// </summary>
        [PreserveSig]
        IntPtr GetParentWND();
        [PreserveSig]
        RECT GetRect();
        [PreserveSig]
        IntPtr GetWND();
        void SetPlayViewMode(PlayViewMode eViewMode);
        [PreserveSig]
        PlayViewMode GetPlayViewMode();
        void SetDisplayResizeMode(VideoZoomMode irm);
        [PreserveSig]
        VideoZoomMode GetDisplayResizeMode();
    }
}
