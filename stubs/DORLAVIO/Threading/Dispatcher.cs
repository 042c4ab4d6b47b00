// Stand-in for DORLAVIO.Threading.Dispatcher (runs calls on the thread that owns the user
// interface). A dispatcher belongs to the thread that first asks for CurrentDispatcher and runs
// calls there through a hidden window of that thread's message loop.
using System;
using System.Threading;
using System.Windows.Forms;

namespace DORLAVIO.Threading
{
	public enum DispatcherPriority
	{
		Background,
		Normal,
		Send
	}

	public sealed class Dispatcher
	{
		[ThreadStatic]
		private static Dispatcher current;

		private readonly Thread thread;
		private readonly Control marshal;

		private Dispatcher()
		{
			this.thread = Thread.CurrentThread;
			this.marshal = new Control();
			// Touching Handle creates the hidden window on this thread.
			IntPtr handle = this.marshal.Handle;
		}

		/// <summary>
		/// The dispatcher of the calling thread, made on first use.
		/// </summary>
		public static Dispatcher CurrentDispatcher
		{
			get
			{
				if (current == null)
					current = new Dispatcher();
				return current;
			}
		}

		/// <summary>
		/// Runs the method with the argument on the dispatcher's thread, waits for it and returns
		/// its result. On that thread itself it runs at once.
		/// </summary>
		public object Invoke(DispatcherPriority priority, Delegate method, object arg)
		{
			object[] args = new object[] { arg };
			if (Thread.CurrentThread == this.thread)
				return method.DynamicInvoke(args);
			return this.marshal.Invoke(method, args);
		}
	}
}
