// Stand-in for MonoMac.ObjCRuntime.Selector: a selector is its name; two selectors with the same
// name are the same selector.
using System;

namespace MonoMac.ObjCRuntime
{
	public class Selector
	{
		private readonly string name;

		public Selector(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public static bool operator ==(Selector left, Selector right)
		{
			if (ReferenceEquals(left, right))
				return true;
			if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
				return false;
			return left.name == right.name;
		}

		public static bool operator !=(Selector left, Selector right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			return this == (obj as Selector);
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		public override string ToString()
		{
			return name;
		}
	}
}
