// Stand-in for the Cocoa run loop that serves the main thread (and NSThread): a queue of work
// that one thread runs until told to stop. Work sent from the serving thread itself runs at once.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace MonoMac.Foundation
{
	internal sealed class RunLoopQueue
	{
		private sealed class WorkItem
		{
			public Action Action;
			public ManualResetEvent Done;
			public ExceptionDispatchInfo Error;
		}

		/// <summary>
		/// The run loop of the application's main thread (the thread that called NSApplication.Init).
		/// </summary>
		public static readonly RunLoopQueue Main = new RunLoopQueue();

		private readonly object sync = new object();
		private readonly Queue<WorkItem> items = new Queue<WorkItem>();

		/// <summary>
		/// The thread that serves this loop; null until one is named.
		/// </summary>
		public Thread Thread { get; set; }

		public bool IsServingThread
		{
			get { return Thread == System.Threading.Thread.CurrentThread; }
		}

		/// <summary>
		/// Queues the work and returns at once.
		/// </summary>
		public void Post(Action action)
		{
			if (action == null)
				throw new ArgumentNullException("action");
			lock (sync)
			{
				items.Enqueue(new WorkItem { Action = action });
				Monitor.PulseAll(sync);
			}
		}

		/// <summary>
		/// Runs the work on the serving thread and waits for it; an exception it throws is thrown
		/// again here.
		/// </summary>
		public void Send(Action action)
		{
			if (action == null)
				throw new ArgumentNullException("action");
			if (IsServingThread)
			{
				action();
				return;
			}
			WorkItem item = new WorkItem { Action = action, Done = new ManualResetEvent(false) };
			lock (sync)
			{
				items.Enqueue(item);
				Monitor.PulseAll(sync);
			}
			item.Done.WaitOne();
			item.Done.Close();
			if (item.Error != null)
				item.Error.Throw();
		}

		/// <summary>
		/// Wakes the serving thread so it looks at its stop condition again.
		/// </summary>
		public void Wake()
		{
			lock (sync)
			{
				Monitor.PulseAll(sync);
			}
		}

		/// <summary>
		/// Serves queued work on the calling thread until stop() answers true. Loops nest: a modal
		/// session runs its own Run inside a piece of work. An exception from posted work leaves
		/// the loop (as an unhandled exception ends a Cocoa program); one from sent work goes back
		/// to the sender.
		/// </summary>
		public void Run(Func<bool> stop)
		{
			while (true)
			{
				WorkItem item;
				lock (sync)
				{
					while (items.Count == 0 && !stop())
						Monitor.Wait(sync, 100);
					if (stop())
						return;
					item = items.Dequeue();
				}
				if (item.Done == null)
				{
					item.Action();
					continue;
				}
				try
				{
					item.Action();
				}
				catch (Exception ex)
				{
					item.Error = ExceptionDispatchInfo.Capture(ex);
				}
				finally
				{
					item.Done.Set();
				}
			}
		}
	}
}
