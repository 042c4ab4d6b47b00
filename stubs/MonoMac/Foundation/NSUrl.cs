// Stand-in for MonoMac.Foundation.NSUrl: a URL kept as its text.
using System;

namespace MonoMac.Foundation
{
	public class NSUrl : NSObject
	{
		private readonly string absoluteString;

		public NSUrl(string urlString)
		{
			if (urlString == null)
				throw new ArgumentNullException("urlString");
			absoluteString = urlString;
		}

		public string AbsoluteString
		{
			get { return absoluteString; }
		}

		public override string ToString()
		{
			return absoluteString;
		}
	}
}
