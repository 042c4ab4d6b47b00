// Stand-in for MonoMac.Foundation.NSNumber: a boxed number or boolean.
using System;
using System.Globalization;

namespace MonoMac.Foundation
{
	public class NSNumber : NSObject
	{
		private readonly IConvertible value;

		public NSNumber(int value)
		{
			this.value = value;
		}

		internal NSNumber(IConvertible value)
		{
			this.value = value;
		}

		public int IntValue
		{
			get { return value.ToInt32(CultureInfo.InvariantCulture); }
		}

		public override string ToString()
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
