/*
 * Holds one process-wide percent-encoding implementation injected through InitializeURLCoder. Both
 * methods pass text through to it and return null until a coder is set. A later call replaces the
 * coder.
 */
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using MonoMac.Foundation;

namespace ZALRELIN.Common
{
	public interface IURLCoder
	{
		string RemovingPercentEncoding(string txt);
		string AddingPercentEncoding(string txt);
	}
	public static class CocoaBag
	{
		private static IURLCoder urlCoder;
		
		public static void InitializeURLCoder(IURLCoder coder)
		{
			urlCoder = coder;
		}
		
		public static string RemovingPercentEncoding(string txt)
		{
			if (urlCoder != null) {
				return urlCoder.RemovingPercentEncoding(txt);
			}
			
			return null;
		}
		
		public static string AddingPercentEncoding(string txt)
		{
			if (urlCoder != null) {
				return urlCoder.AddingPercentEncoding(txt);
			}
			
			return null;	
		}
	}
}
