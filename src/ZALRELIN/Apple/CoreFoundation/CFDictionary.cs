/*
 * Wraps a Core Foundation dictionary whose keys are strings. Each string key becomes a CFString
 * before the CFLibrary call. Lookups, sets and clears turn a thrown exception into a zero-handle
 * result or false. ToDict serialises the dictionary to property-list XML, cleans the bytes and
 * parses them into an NSDictionary.
 */
using System;
using System.IO;
using ZALRELIN.Serialization;

namespace ZALRELIN.Apple.CoreFoundation
{
	public class CFDictionary : CFType
	{

		public CFDictionary()
		{ }

		public CFDictionary(IntPtr handle)
			: base(handle)
		{ }

		public CFDictionary(string[] keys, IntPtr[] values)
		{
			// The keys are converted into CFString handles one by one. The values array must hold
			// at least keys.Length entries, because that count is passed for both arrays.
			IntPtr[] keysArray = new IntPtr[keys.Length];
			for (int i = 0; i < keys.Length; i++)
			{
				keysArray[i] = new CFString(keys[i]);
			}
			handle = CFLibrary.CFDictionaryCreate(IntPtr.Zero, keysArray, values, keys.Length, CFLibrary.kCFTypeDictionaryKeyCallBacks, CFLibrary.kCFTypeDictionaryValueCallBacks);
		}

		public CFType GetValue(string value)
		{
			try
			{
				return new CFType(CFLibrary.CFDictionaryGetValue(handle, (IntPtr)new CFString(value)));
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
				CFLibrary.CFDictionarySetValue(handle, (IntPtr)new CFString(key), value.Handle);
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
		//// Gets the number of values contained in the CFDictionary.
		//// </summary>
		public int Count
		{
			get
			{
				return CFLibrary.CFDictionaryGetCount(handle);
			}
		}

		public static implicit operator CFDictionary(IntPtr value)
		{
			return new CFDictionary(value);
		}

		public static implicit operator IntPtr(CFDictionary value)
		{
			return value.handle;
		}

		public static implicit operator string(CFDictionary value)
		{
			return value.ToString();
		}

		public NSDictionary ToDict()
		{
			IntPtr cfData = CFLibrary.CFPropertyListCreateXMLData(IntPtr.Zero, this.handle);
			// If XML serialisation returns zero, the method falls through to an empty
			// NSDictionary.
			if (cfData != IntPtr.Zero)
			{
				using (var cfDataObj = new CFData(cfData))
				{
					byte[] retData = cfDataObj.ToByteArray();
					// Replaces characters that are not valid in XML with spaces, in place, so the
					// parser accepts the bytes.
					CFPropertyList.ReplaceInvalidateXmlCharToSpace(retData);
					using(MemoryStream stream = new MemoryStream(retData))
					{
						return NSDictionary.FromStream(stream);
					}
				}
			}

			return new NSDictionary();
		}

	}

}
