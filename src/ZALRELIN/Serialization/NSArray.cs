using System.Collections;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// A property-list array. Its items are plain values (string, bool, numbers, DateTime,
	/// byte[]), NSUID, NSDictionary or NSArray; numbers read from a property list are long or
	/// double.
	/// </summary>
	public class NSArray : ArrayList
	{
		/// <summary>
		/// A shared empty array for lookups that want a non-null default; not to be filled.
		/// </summary>
		public static readonly NSArray Empty = new NSArray();

		public NSArray()
		{
		}

		public NSArray(ICollection values) : base(values)
		{
		}
	}
}
