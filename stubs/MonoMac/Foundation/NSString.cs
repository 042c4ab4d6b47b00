// Stand-in for MonoMac.Foundation.NSString: an immutable string; equal when the text is equal.
using System;

namespace MonoMac.Foundation
{
	public class NSString : NSObject
	{
		private readonly string value;

		public NSString(string str)
		{
			if (str == null)
				throw new ArgumentNullException("str");
			value = str;
		}

		public static implicit operator string(NSString str)
		{
			return str == null ? null : str.value;
		}

		public override bool Equals(object obj)
		{
			NSString other = obj as NSString;
			return other != null && other.value == value;
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value;
		}
	}
}
