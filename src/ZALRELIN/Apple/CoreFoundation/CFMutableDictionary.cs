/*
 * Wraps a mutable Core Foundation dictionary created with the standard CFType key and value
 * callbacks, so the dictionary holds its own references to whatever it stores. The Add overloads
 * wrap string and int arguments in temporary CFString or CFNumber objects, hand their handles to
 * CFDictionaryAddValue and then dispose the wrappers. Lookups and updates by string key return a
 * zero-handle wrapper or false when a call throws.
 */
using System;

namespace ZALRELIN.Apple.CoreFoundation
{
	public class CFMutableDictionary : CFType
	{
		public CFMutableDictionary(IntPtr handle) : base(handle) { }

		/// <summary>
		/// A capacity of 0 lets the dictionary grow without a fixed limit.
		/// </summary>
		public CFMutableDictionary() : this(0) { }

		public CFMutableDictionary(int capacity)
		{
			handle = CFLibrary.CFDictionaryCreateMutable(IntPtr.Zero, capacity, CFLibrary.kCFTypeDictionaryKeyCallBacks, CFLibrary.kCFTypeDictionaryValueCallBacks);
		}

		//// <summary>
		//// Add a Key Value to the mutable dictionary
		//// </summary>
		public void Add(CFType key, CFType value)
		{
			// CFDictionaryAddValue leaves an existing entry unchanged when the key is already
			// present.
			CFLibrary.CFDictionaryAddValue(handle, key.Handle, value.Handle);
		}

		public void Add(string key, CFType value)
		{
			var cfKey = new CFString(key);
			CFLibrary.CFDictionaryAddValue(handle, cfKey.Handle, value.Handle);
			// The key wrapper can be disposed here because the dictionary keeps its own reference
			// through the key callbacks.
			cfKey.Dispose();
		}

		public void Add(string key, string value)
		{
			var cfKey = new CFString(key);
			var cfValue = new CFString(value);
			Add(cfKey, cfValue);
			cfKey.Dispose();
			cfValue.Dispose();
		}

		public void Add(string key, int value)
		{
			var cfValue = new CFNumber(value);
			// Goes through the string-key overload, which creates and disposes its own CFString
			// key.
			Add(key, cfValue);
			cfValue.Dispose();
		}

		public CFType GetValue(string value)
		{
			try
			{
				CFString cfStr = new CFString(value);
				return new CFType(CFLibrary.CFDictionaryGetValue(handle, cfStr));
			}
			catch
			{
				return new CFType(IntPtr.Zero);
			}
		}

		public bool SetValue(string key, CFType value)
		{
			try
			{
				CFString cfKey = new CFString(key);
				// Unlike Add, CFDictionarySetValue replaces any value already stored under the
				// key.
				CFLibrary.CFDictionarySetValue(handle, cfKey, value.Handle);
				return true;
			}
			catch
			{ }

			return false;
		}

		public bool RemoveAllValues()
		{
			try
			{
				CFLibrary.CFDictionaryRemoveAllValues(handle);
				return true;
			}
			catch
			{ }

			return false;
		}

		//// <summary>
		//// Gets the number of values contained in the CFMutableDictionary.
		//// </summary>
		public int Count
		{
			get
			{
				return CFLibrary.CFDictionaryGetCount(handle);
			}
		}

		public static implicit operator CFMutableDictionary(IntPtr value)
		{
			return new CFMutableDictionary(value);
		}

		public static implicit operator IntPtr(CFMutableDictionary value)
		{
			return value.handle;
		}

		public static implicit operator string(CFMutableDictionary value)
		{
			return value.ToString();
		}
	}

}
