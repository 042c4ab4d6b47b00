// Stand-in for MonoMac.AppKit.NSImage: an image known by the file it is read from; nothing is
// decoded.
using System;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public class NSImage : NSObject
	{
		public NSImage(string fileName)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");
			FileName = fileName;
		}

		public string FileName { get; private set; }
	}
}
