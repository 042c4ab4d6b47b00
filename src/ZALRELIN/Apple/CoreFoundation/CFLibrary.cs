using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZALRELIN.Apple.CoreFoundation
{
	/// <summary>
	/// The CoreFoundation calls the wrappers make: CoreFoundation.dll on Windows (Apple's support
	/// libraries), the CoreFoundation framework on macOS.
	/// </summary>
	public static class CFLibrary
	{
		const string Lib = "CoreFoundation";
		const string MacPath = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

		[DllImport(Lib)]
		public static extern IntPtr CFArrayCreate(IntPtr allocator, IntPtr[] values, long numValues, IntPtr callBacks);

		[DllImport(Lib)]
		public static extern IntPtr CFArrayCreateMutable(IntPtr allocator, long capacity, IntPtr callBacks);

		[DllImport(Lib)]
		public static extern int CFArrayGetCount(IntPtr theArray);

		[DllImport(Lib)]
		public static extern IntPtr CFArrayGetValueAtIndex(IntPtr theArray, long idx);

		[DllImport(Lib)]
		public static extern void CFArrayAppendValue(IntPtr theArray, IntPtr value);

		[DllImport(Lib)]
		public static extern void CFArrayRemoveAllValues(IntPtr theArray);

		[DllImport(Lib)]
		public static extern IntPtr CFDictionaryCreate(IntPtr allocator, IntPtr[] keys, IntPtr[] values, long numValues, IntPtr keyCallBacks, IntPtr valueCallBacks);

		[DllImport(Lib)]
		public static extern IntPtr CFDictionaryCreateMutable(IntPtr allocator, long capacity, IntPtr keyCallBacks, IntPtr valueCallBacks);

		[DllImport(Lib)]
		public static extern int CFDictionaryGetCount(IntPtr theDict);

		[DllImport(Lib)]
		public static extern IntPtr CFDictionaryGetValue(IntPtr theDict, IntPtr key);

		[DllImport(Lib)]
		public static extern void CFDictionarySetValue(IntPtr theDict, IntPtr key, IntPtr value);

		[DllImport(Lib)]
		public static extern void CFDictionaryAddValue(IntPtr theDict, IntPtr key, IntPtr value);

		[DllImport(Lib)]
		public static extern void CFDictionaryRemoveAllValues(IntPtr theDict);

		[DllImport(Lib)]
		public static extern long CFDataGetLength(IntPtr theData);

		[DllImport(Lib)]
		public static extern IntPtr CFDataGetBytePtr(IntPtr theData);

		[DllImport(Lib)]
		public static extern long CFGetTypeID(IntPtr cf);

		[DllImport(Lib)]
		public static extern IntPtr CFNumberCreate(IntPtr allocator, long theType, ref int valuePtr);

		[DllImport(Lib)]
		public static extern IntPtr CFPropertyListCreateXMLData(IntPtr allocator, IntPtr propertyList);

		[DllImport(Lib, CharSet = CharSet.Unicode)]
		public static extern IntPtr CFStringCreateWithCharacters(IntPtr alloc, string chars, long numChars);

		[DllImport(Lib)]
		public static extern long CFStringGetLength(IntPtr theString);

		[DllImport(Lib, CharSet = CharSet.Unicode)]
		public static extern void CFStringGetCharacters(IntPtr theString, CFRange range, [Out] char[] buffer);

		[DllImport(Lib)]
		public static extern IntPtr CFUUIDGetConstantUUIDWithBytes(IntPtr alloc, byte byte0, byte byte1, byte byte2, byte byte3,
			byte byte4, byte byte5, byte byte6, byte byte7, byte byte8, byte byte9, byte byte10, byte byte11,
			byte byte12, byte byte13, byte byte14, byte byte15);

		[DllImport(Lib)]
		public static extern CFUUIDBytes CFUUIDGetUUIDBytes(IntPtr uuid);

		[DllImport(Lib)]
		public static extern IntPtr CFRunLoopGetCurrent();

		[DllImport(Lib)]
		public static extern void CFRunLoopRun();

		[DllImport(Lib)]
		public static extern void CFRunLoopStop(IntPtr rl);

		[DllImport(Lib)]
		public static extern void CFRunLoopAddSource(IntPtr rl, IntPtr source,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CFStringMarshaler))] string mode);

		[DllImport(Lib)]
		public static extern void CFRunLoopRemoveSource(IntPtr rl, IntPtr source,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CFStringMarshaler))] string mode);

		[DllImport(Lib, EntryPoint = "CFRelease")]
		static extern void CFReleaseNative(IntPtr cf);

		/// <summary>
		/// Releases a CoreFoundation object; 0 once it is released, -1 for a zero handle.
		/// </summary>
		public static int CFRelease(IntPtr cf)
		{
			if (cf == IntPtr.Zero)
				return -1;
			CFReleaseNative(cf);
			return 0;
		}

		/// <summary>The kCFBooleanTrue constant.</summary>
		public static IntPtr kCFBooleanTrue
		{
			get { return Marshal.ReadIntPtr(GetSymbol("kCFBooleanTrue")); }
		}

		/// <summary>The kCFBooleanFalse constant.</summary>
		public static IntPtr kCFBooleanFalse
		{
			get { return Marshal.ReadIntPtr(GetSymbol("kCFBooleanFalse")); }
		}

		/// <summary>The address of the kCFTypeArrayCallBacks structure.</summary>
		public static IntPtr kCFTypeArrayCallBacks
		{
			get { return GetSymbol("kCFTypeArrayCallBacks"); }
		}

		/// <summary>The address of the kCFTypeDictionaryKeyCallBacks structure.</summary>
		public static IntPtr kCFTypeDictionaryKeyCallBacks
		{
			get { return GetSymbol("kCFTypeDictionaryKeyCallBacks"); }
		}

		/// <summary>The address of the kCFTypeDictionaryValueCallBacks structure.</summary>
		public static IntPtr kCFTypeDictionaryValueCallBacks
		{
			get { return GetSymbol("kCFTypeDictionaryValueCallBacks"); }
		}

		static IntPtr library;

		/// <summary>
		/// The address of an exported data symbol of the library.
		/// </summary>
		static IntPtr GetSymbol(string name)
		{
			bool windows = Path.DirectorySeparatorChar == '\\';
			if (library == IntPtr.Zero)
			{
				library = windows ? LoadLibrary(Lib + ".dll") : dlopen(MacPath, 1);
				if (library == IntPtr.Zero)
					throw new DllNotFoundException(Lib);
			}
			IntPtr symbol = windows ? GetProcAddress(library, name) : dlsym(library, name);
			if (symbol == IntPtr.Zero)
				throw new EntryPointNotFoundException(name);
			return symbol;
		}

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern IntPtr LoadLibrary(string fileName);

		[DllImport("kernel32", CharSet = CharSet.Ansi)]
		static extern IntPtr GetProcAddress(IntPtr module, string procName);

		[DllImport("libdl")]
		static extern IntPtr dlopen(string path, int mode);

		[DllImport("libdl")]
		static extern IntPtr dlsym(IntPtr handle, string symbol);
	}
}
