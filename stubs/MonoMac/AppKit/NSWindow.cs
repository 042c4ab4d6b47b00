// Stand-in for MonoMac.AppKit.NSWindow and NSWindowDelegate: a window that keeps its title,
// frame, visibility and attached sheet, and raises WillClose (with the NSNotification as sender)
// when it closes. Nothing is drawn; the screen is a notional 1440x900 one.
using System;
using System.Drawing;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public class NSWindowDelegate : NSObject
	{
	}

	public class NSWindow : NSObject
	{
		private static readonly SizeF ScreenSize = new SizeF(1440, 900);
		private RectangleF frame = new RectangleF(0, 0, 480, 360);

		public NSWindow()
		{
		}

		public event EventHandler WillClose;

		public string Title { get; set; }

		public RectangleF Frame
		{
			get { return frame; }
		}

		public bool IsVisible { get; private set; }

		/// <summary>
		/// The sheet attached to this window, or null.
		/// </summary>
		public NSWindow AttachedSheet { get; internal set; }

		internal NSWindow SheetParent { get; set; }

		/// <summary>
		/// Places the window in the middle of the screen, a little above centre as Cocoa does.
		/// </summary>
		public void Center()
		{
			frame.X = (ScreenSize.Width - frame.Width) / 2;
			frame.Y = (ScreenSize.Height - frame.Height) * 2 / 3;
		}

		public void MakeKeyAndOrderFront(NSObject sender)
		{
			IsVisible = true;
			NSApplication app = NSApplication.SharedApplication;
			if (app != null)
				app.WindowOrderedFront(this);
		}

		public void OrderOut(NSObject sender)
		{
			IsVisible = false;
			NSApplication app = NSApplication.SharedApplication;
			if (app != null)
				app.WindowOrderedOut(this, false);
		}

		/// <summary>
		/// Raises WillClose, posts NSWindowWillCloseNotification and takes the window off screen.
		/// </summary>
		public void Close()
		{
			NSNotification notification = NSNotification.FromName("NSWindowWillCloseNotification", this);
			EventHandler handler = WillClose;
			if (handler != null)
				handler(notification, EventArgs.Empty);
			NSNotificationCenter.DefaultCenter.PostNotificationName(notification.Name, this);
			IsVisible = false;
			NSApplication app = NSApplication.SharedApplication;
			if (app != null)
				app.WindowOrderedOut(this, true);
		}
	}
}
