// Stand-in for the unified-API ObjCRuntime types that the SyroMex.DraveBexBackpMac binding uses.
// There is no Objective-C runtime: no native class is loaded, selectors are interned names, and
// managed objects are found again by their handle.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ObjCRuntime
{
	[Flags]
	public enum BindingImplOptions
	{
		GeneratedCode = 1,
		Optimizable = 2,
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
	public sealed class BindingImplAttribute : Attribute
	{
		public BindingImplAttribute(BindingImplOptions options)
		{
			Options = options;
		}

		public BindingImplOptions Options { get; private set; }
	}

	public static class Class
	{
		/// <summary>
		/// The native class of that name; none is loaded here, so the handle is null.
		/// </summary>
		public static IntPtr GetHandle(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			return IntPtr.Zero;
		}
	}

	public static class Selector
	{
		private static readonly Dictionary<string, IntPtr> selectors = new Dictionary<string, IntPtr>();

		/// <summary>
		/// One handle per selector name, as sel_registerName gives.
		/// </summary>
		public static IntPtr GetHandle(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			lock (selectors)
			{
				IntPtr handle;
				if (!selectors.TryGetValue(name, out handle))
				{
					handle = new IntPtr(selectors.Count + 1);
					selectors.Add(name, handle);
				}
				return handle;
			}
		}
	}

	public static class Runtime
	{
		private static readonly Dictionary<IntPtr, WeakReference> objects = new Dictionary<IntPtr, WeakReference>();

		internal static void Register(Foundation.NSObject obj)
		{
			if (obj.Handle == IntPtr.Zero)
				return;
			lock (objects)
			{
				objects[obj.Handle] = new WeakReference(obj);
			}
		}

		public static Foundation.NSObject GetNSObject(IntPtr ptr)
		{
			if (ptr == IntPtr.Zero)
				return null;
			lock (objects)
			{
				WeakReference reference;
				if (objects.TryGetValue(ptr, out reference))
					return reference.Target as Foundation.NSObject;
				return null;
			}
		}

		public static T GetNSObject<T>(IntPtr ptr) where T : Foundation.NSObject
		{
			return GetNSObject(ptr) as T;
		}
	}

	public static class Dlfcn
	{
		public static IntPtr dlopen(string path, int mode)
		{
			return MonoMac.ObjCRuntime.Dlfcn.dlopen(path, mode);
		}
	}
}
