using System;
using System.Globalization;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// A UID value of a property list: the index of an object in a keyed archive's "$objects"
	/// array.
	/// </summary>
	public sealed class NSUID : IEquatable<NSUID>
	{
		private readonly long value;

		public NSUID(long value)
		{
			if (value < 0)
			{
				throw new ArgumentOutOfRangeException("value", "A UID is not negative.");
			}
			this.value = value;
		}

		public long Value
		{
			get { return value; }
		}

		public bool Equals(NSUID other)
		{
			return other != null && other.value == value;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as NSUID);
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
