// Stand-in for MonoMac.Foundation.NSDictionary: keys and values, keys compared by equality.
using System;
using System.Collections.Generic;

namespace MonoMac.Foundation
{
	public class NSDictionary : NSObject
	{
		private readonly Dictionary<NSObject, NSObject> entries = new Dictionary<NSObject, NSObject>();

		public NSDictionary()
		{
		}

		public NSObject ObjectForKey(NSObject key)
		{
			NSObject value;
			if (key != null && entries.TryGetValue(key, out value))
				return value;
			return null;
		}

		/// <summary>
		/// A dictionary of objects[i] under keys[i], each wrapped as FromObject does.
		/// </summary>
		public static NSDictionary FromObjectsAndKeys(object[] objects, object[] keys)
		{
			if (objects == null)
				throw new ArgumentNullException("objects");
			if (keys == null)
				throw new ArgumentNullException("keys");
			if (objects.Length != keys.Length)
				throw new ArgumentException("objects and keys arrays have different sizes");
			NSDictionary dict = new NSDictionary();
			for (int i = 0; i < keys.Length; i++)
				dict.Set(FromObject(keys[i]), FromObject(objects[i]));
			return dict;
		}

		private void Set(NSObject key, NSObject value)
		{
			if (key == null || value == null)
				throw new ArgumentNullException(key == null ? "key" : "value");
			entries[key] = value;
		}
	}
}
