using System.Runtime.InteropServices;

namespace System.Windows.Forms
{
	/// <summary>
	/// The few user32 calls the program makes on its windows. Where user32 isn't there (Mono on
	/// Linux or macOS) the window state is read from the Windows Forms control behind the handle,
	/// and flashing is left to the window system (nothing flashes).
	/// </summary>
	public static class Win32NativeMethods
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FLASHWINFO
		{
			public int cbSize;
			public IntPtr hwnd;
			public int dwFlags;
			public int uCount;
			public int dwTimeout;
		}

		private static bool HasUser32
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
		}

		/// <summary>
		/// Whether the window is minimised.
		/// </summary>
		public static bool IsIconic(HandleRef hWnd)
		{
			if (HasUser32)
				return NativeIsIconic(hWnd);
			Form form = Control.FromHandle(hWnd.Handle) as Form;
			return form != null && form.WindowState == FormWindowState.Minimized;
		}

		/// <summary>
		/// Whether the window (and every parent of it) is shown.
		/// </summary>
		public static bool IsWindowVisible(HandleRef hWnd)
		{
			if (HasUser32)
				return NativeIsWindowVisible(hWnd);
			Control control = Control.FromHandle(hWnd.Handle);
			for (; control != null; control = control.Parent)
			{
				if (!control.Visible)
					return false;
			}
			return Control.FromHandle(hWnd.Handle) != null;
		}

		/// <summary>
		/// Flashes the window's caption and taskbar button; false where it can't be done.
		/// </summary>
		public static bool FlashWindowEx(ref FLASHWINFO pwfi)
		{
			if (!HasUser32)
				return false;
			return NativeFlashWindowEx(ref pwfi);
		}

		[DllImport("user32.dll", EntryPoint = "IsIconic")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool NativeIsIconic(HandleRef hWnd);

		[DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool NativeIsWindowVisible(HandleRef hWnd);

		[DllImport("user32.dll", EntryPoint = "FlashWindowEx")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool NativeFlashWindowEx(ref FLASHWINFO pwfi);
	}
}
