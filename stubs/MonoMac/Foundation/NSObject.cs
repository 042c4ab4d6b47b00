// Stand-in for MonoMac.Foundation.NSObject and the attributes and delegate that the bindings'
// generated code uses. An object gets a handle of its own (there is no Objective-C runtime);
// selectors are found by their [Export] names on the managed class.
using System;
using System.Reflection;
using System.Threading;
using MonoMac.ObjCRuntime;

namespace MonoMac.Foundation
{
	public delegate void NSAction();

	/// <summary>
	/// Marks the constructors that generated code chains to without creating a native object.
	/// </summary>
	public sealed class NSObjectFlag
	{
		public static readonly NSObjectFlag Empty = null;

		private NSObjectFlag()
		{
		}
	}

	/// <summary>
	/// Names the Objective-C class a managed class is registered as.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// Names the selector a method or property is reached by.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute(string selector)
		{
			Selector = selector;
		}

		public string Selector { get; private set; }
	}

	/// <summary>
	/// An exported method that a nib connects a control's action to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ActionAttribute : ExportAttribute
	{
		public ActionAttribute(string selector) : base(selector)
		{
		}
	}

	/// <summary>
	/// Thrown by a protocol model's methods that the subclass did not override.
	/// </summary>
	public class You_Should_Not_Call_base_In_This_Method : Exception
	{
		public You_Should_Not_Call_base_In_This_Method()
			: base("This method is optional in its protocol; the subclass does not implement it.")
		{
		}
	}

	public class NSObject : IDisposable
	{
		private static long lastHandle;
		private IntPtr handle;
		private int retainCount = 1;

		public NSObject()
		{
			handle = new IntPtr(Interlocked.Increment(ref lastHandle));
		}

		public NSObject(NSObjectFlag x) : this()
		{
		}

		public NSObject(IntPtr handle)
		{
			this.handle = handle;
		}

		~NSObject()
		{
			Dispose(false);
		}

		public IntPtr Handle
		{
			get { return handle; }
		}

		/// <summary>
		/// Runs the action on the main thread and waits until it has run.
		/// </summary>
		public void InvokeOnMainThread(NSAction action)
		{
			if (action == null)
				throw new ArgumentNullException("action");
			RunLoopQueue.Main.Send(() => action());
		}

		/// <summary>
		/// Queues the action on the main thread and returns at once.
		/// </summary>
		public void BeginInvokeOnMainThread(NSAction action)
		{
			if (action == null)
				throw new ArgumentNullException("action");
			RunLoopQueue.Main.Post(() => action());
		}

		/// <summary>
		/// Calls the method exported under the selector, with the argument, on the given thread.
		/// </summary>
		public void PerformSelector(Selector selector, NSThread onThread, NSObject argument, bool waitUntilDone)
		{
			if (selector == null)
				throw new ArgumentNullException("selector");
			if (onThread == null)
				throw new ArgumentNullException("onThread");
			MethodInfo method = FindExport(GetType(), selector.Name);
			if (method == null)
				throw new InvalidOperationException(string.Format("{0} does not respond to selector {1}", GetType().Name, selector.Name));
			Action call = () => Messaging.Invoke(this, method, argument);
			if (waitUntilDone)
				onThread.Queue.Send(call);
			else
				onThread.Queue.Post(call);
		}

		public NSObject Retain()
		{
			Interlocked.Increment(ref retainCount);
			return this;
		}

		/// <summary>
		/// Drops one reference; the last one disposes the object.
		/// </summary>
		public void Release()
		{
			if (Interlocked.Decrement(ref retainCount) <= 0)
				Dispose();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			handle = IntPtr.Zero;
		}

		/// <summary>
		/// Wraps a plain value the way the bindings do: strings as NSString, numbers and booleans
		/// as NSNumber, NSObjects as themselves.
		/// </summary>
		public static NSObject FromObject(object obj)
		{
			if (obj == null)
				return null;
			NSObject nsobj = obj as NSObject;
			if (nsobj != null)
				return nsobj;
			string str = obj as string;
			if (str != null)
				return new NSString(str);
			if (obj is bool || obj is int || obj is long || obj is uint || obj is ulong || obj is short || obj is ushort
			    || obj is byte || obj is sbyte || obj is float || obj is double)
				return new NSNumber((IConvertible)obj);
			throw new ArgumentException(string.Format("Can not box {0} into an NSObject", obj.GetType()));
		}

		/// <summary>
		/// The instance method exported under the selector, searched from the class up.
		/// </summary>
		internal static MethodInfo FindExport(Type type, string selector)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					foreach (ExportAttribute export in method.GetCustomAttributes(typeof(ExportAttribute), false))
					{
						if (export.Selector == selector)
							return method;
					}
				}
			}
			return null;
		}
	}
}
