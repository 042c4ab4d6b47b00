// Stand-in for Syromex.Forms.BackgroundWorkerQueue (the forms library's queue of background
// work items): the items run one after another, in the order added, on one background thread;
// Dispose drops the items not yet started and ends the thread once the running one returns.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Syromex.Forms
{
	public class BackgroundWorkerQueue : IDisposable
	{
		private readonly Queue<KeyValuePair<WaitCallback, object>> items = new Queue<KeyValuePair<WaitCallback, object>>();
		private Thread worker;
		private bool disposed;

		public void AddTask(WaitCallback callback)
		{
			AddTask(callback, null);
		}

		public void AddTask(WaitCallback callback, object state)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");
			lock (this.items)
			{
				if (this.disposed)
					throw new ObjectDisposedException(GetType().Name);
				this.items.Enqueue(new KeyValuePair<WaitCallback, object>(callback, state));
				if (this.worker == null)
				{
					this.worker = new Thread(Run);
					this.worker.IsBackground = true;
					this.worker.Name = "BackgroundWorkerQueue";
					this.worker.Start();
				}
				else
				{
					Monitor.Pulse(this.items);
				}
			}
		}

		public void Dispose()
		{
			lock (this.items)
			{
				this.disposed = true;
				this.items.Clear();
				Monitor.PulseAll(this.items);
			}
		}

		private void Run()
		{
			while (true)
			{
				KeyValuePair<WaitCallback, object> item;
				lock (this.items)
				{
					while (this.items.Count == 0 && !this.disposed)
						Monitor.Wait(this.items);
					if (this.disposed)
						return;
					item = this.items.Dequeue();
				}
				try
				{
					item.Key(item.Value);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("BackgroundWorkerQueue: " + ex);
				}
			}
		}
	}
}
