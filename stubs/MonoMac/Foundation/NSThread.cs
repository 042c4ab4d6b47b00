// Stand-in for MonoMac.Foundation.NSThread: the main thread, or a started thread whose run loop
// serves selectors performed on it until it is cancelled.
using System.Threading;

namespace MonoMac.Foundation
{
	public class NSThread : NSObject
	{
		private static NSThread mainThread;
		private static readonly object mainLock = new object();
		internal readonly RunLoopQueue Queue;
		private volatile bool cancelled;

		public NSThread()
		{
			Queue = new RunLoopQueue();
		}

		private NSThread(RunLoopQueue queue)
		{
			Queue = queue;
		}

		public static NSThread MainThread
		{
			get
			{
				lock (mainLock)
				{
					if (mainThread == null)
						mainThread = new NSThread(RunLoopQueue.Main);
					return mainThread;
				}
			}
		}

		/// <summary>
		/// Starts the thread; its run loop serves performed selectors until Cancel.
		/// </summary>
		public void Start()
		{
			Thread thread = new Thread(() => Queue.Run(() => cancelled));
			thread.IsBackground = true;
			Queue.Thread = thread;
			thread.Start();
		}

		public void Cancel()
		{
			cancelled = true;
			Queue.Wake();
		}
	}
}
