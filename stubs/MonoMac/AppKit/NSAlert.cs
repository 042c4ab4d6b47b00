// Stand-in for MonoMac.AppKit.NSAlert: an alert and the window it is shown in.
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public class NSAlert : NSObject
	{
		private readonly NSWindow window = new NSWindow();

		public NSAlert()
		{
		}

		public NSWindow Window
		{
			get { return window; }
		}
	}
}
