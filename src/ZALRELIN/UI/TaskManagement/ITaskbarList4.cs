/*
 * Declares the Windows shell taskbar COM interface and the flag enums its methods take, so managed
 * code can set taskbar progress, overlay icons, thumbnail buttons, clips and tab registration for
 * a window handle. The interface is bound by its GUID as an IUnknown-based vtable, so calls map to
 * slots by declaration order, and moving or inserting a member shifts every later slot. HrInit
 * must be called on an instance before the other methods.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace ZALRELIN.UI.TaskManagement
{
    /// <summary>
    /// Combinable thumbnail-button flags; THBF_ENABLED is zero, so it means no other flag is set.
    /// </summary>
    [Flags]
    internal enum THBFLAGS
    {
        THBF_ENABLED = 0,
        THBF_DISABLED = 0x1,
        THBF_DISMISSONCLICK = 0x2,
        THBF_NOBACKGROUND = 0x4,
        THBF_HIDDEN = 0x8,
        THBF_NONINTERACTIVE = 0x10
    }

    /// <summary>
    /// Selects which THUMBBUTTON fields are valid; the values are single bits that can be OR-ed
    /// together.
    /// </summary>
    internal enum THBMASK
    {
        THB_BITMAP = 0x1,
        THB_ICON = 0x2,
        THB_TOOLTIP = 0x4,
        THB_FLAGS = 0x8
    }

    /// <summary>
    /// Progress states for SetProgressState; TBPF_NOPROGRESS clears the bar.
    /// </summary>
    internal enum TBPFLAG
    {
        TBPF_NOPROGRESS = 0,
        TBPF_INDETERMINATE = 0x1,
        TBPF_NORMAL = 0x2,
        TBPF_ERROR = 0x4,
        TBPF_PAUSED = 0x8
    }

    internal enum STPFLAG
    {
        STPF_NONE = 0,
        STPF_USEAPPTHUMBNAILALWAYS = 0x1,
        STPF_USEAPPTHUMBNAILWHENACTIVE = 0x2,
        STPF_USEAPPPEEKALWAYS = 0x4,
        STPF_USEAPPPEEKWHENACTIVE = 0x8
    }


    [ComImport]
    [Guid("c43dc798-95d1-4bea-9030-bb99e2983a1a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITaskbarList4
    {
        /// <summary>
        /// PreserveSig with a void return drops the HRESULT, so these calls report no failure.
        /// </summary>
        [PreserveSig]
        void HrInit();

        [PreserveSig]
        void AddTab(IntPtr hwnd);

        [PreserveSig]
        void DeleteTab(IntPtr hwnd);

        [PreserveSig]
        void ActivateTab(IntPtr hwnd);

        [PreserveSig]
        void SetActiveAlt(IntPtr hwnd);

        [PreserveSig]
        void MarkFullscreenWindow(
            IntPtr hwnd,
            [MarshalAs(UnmanagedType.Bool)] bool fFullscreen);

        /// <summary>
        /// Completed over total sets the fill: 50 of 200 shows a quarter-filled bar.
        /// </summary>
        [PreserveSig]
        void SetProgressValue(IntPtr hwnd, ulong ullCompleted, ulong ullTotal);

        [PreserveSig]
        void SetProgressState(IntPtr hwnd, TBPFLAG tbpFlags);

        [PreserveSig]
        void RegisterTab(IntPtr hwndTab, IntPtr hwndMDI);

        [PreserveSig]
        void UnregisterTab(IntPtr hwndTab);

        [PreserveSig]
        void SetTabOrder(IntPtr hwndTab, IntPtr hwndInsertBefore);

        [PreserveSig]
        void SetTabActive(IntPtr hwndTab, IntPtr hwndInsertBefore, uint dwReserved);

        /// <summary>
        /// The two thumbnail-button calls return the raw HRESULT as an int, where zero means
        /// success.
        /// </summary>
        [PreserveSig]
        int ThumbBarAddButtons(
            IntPtr hwnd,
            uint cButtons,
            [MarshalAs(UnmanagedType.LPArray)] THUMBBUTTON[] pButtons);

        [PreserveSig]
        int ThumbBarUpdateButtons(
            IntPtr hwnd,
            uint cButtons,
            [MarshalAs(UnmanagedType.LPArray)] THUMBBUTTON[] pButtons);

        [PreserveSig]
        void ThumbBarSetImageList(IntPtr hwnd, IntPtr himl);

        [PreserveSig]
        void SetOverlayIcon(
            IntPtr hwnd,
            IntPtr hIcon,
            [MarshalAs(UnmanagedType.LPWStr)] string pszDescription);

        [PreserveSig]
        void SetThumbnailTooltip(
            IntPtr hwnd,
            [MarshalAs(UnmanagedType.LPWStr)] string pszTip);

        [PreserveSig]
        void SetThumbnailClip(
            IntPtr hwnd,
            ref System.Windows.Forms.Win32NativeMethods.RECT prcClip);

        /// <summary>
        /// Without PreserveSig, a failing HRESULT is raised as an exception instead of being
        /// returned.
        /// </summary>
        void SetTabProperties(IntPtr hwndTab, STPFLAG stpFlags);
    };
}
