/*
 * Interop layout of a Windows taskbar thumbnail-toolbar button, marshalled field by field in
 * order, with the tooltip held in a fixed 260-character buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.UI.TaskManagement
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct THUMBBUTTON
	{
		[MarshalAs(UnmanagedType.U4)]
		internal THBMASK dwMask;

		internal uint iId;

		internal uint iBitmap;

		internal IntPtr hIcon;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		internal string szTip;

		[MarshalAs(UnmanagedType.U4)]
		internal THBFLAGS dwFlags;

		/// <summary>
		/// Notification code 0x1800 that Windows sends when a thumbnail button is clicked.
		/// </summary>
		internal const int THBN_CLICKED = 6144;
	}
}
