// Stand-in for MonoMac.Foundation.NSAutoreleasePool: pools nest per thread and must be disposed
// innermost first. Managed objects need no draining.
using System;

namespace MonoMac.Foundation
{
	public class NSAutoreleasePool : NSObject
	{
		[ThreadStatic]
		private static NSAutoreleasePool innermost;
		private readonly NSAutoreleasePool outer;
		private bool drained;

		public NSAutoreleasePool()
		{
			outer = innermost;
			innermost = this;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !drained)
			{
				if (innermost != this)
					throw new InvalidOperationException("An autorelease pool was disposed while an inner pool is still open.");
				innermost = outer;
				drained = true;
			}
			base.Dispose(disposing);
		}
	}
}
