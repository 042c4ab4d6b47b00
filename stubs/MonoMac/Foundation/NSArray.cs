// Stand-in for MonoMac.Foundation.NSArray and NSMutableArray: an ordered list of objects.
using System;
using System.Collections.Generic;

namespace MonoMac.Foundation
{
	public class NSArray : NSObject
	{
		internal readonly List<NSObject> Items;

		public NSArray()
		{
			Items = new List<NSObject>();
		}

		public uint Count
		{
			get { return (uint)Items.Count; }
		}

		public T GetItem<T>(uint index) where T : NSObject
		{
			return (T)Items[(int)index];
		}
	}

	public class NSMutableArray : NSArray
	{
		public NSMutableArray()
		{
		}

		public void Add(NSObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");
			Items.Add(obj);
		}
	}
}
