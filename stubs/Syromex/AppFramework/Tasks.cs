// Stand-in for Syromex.AppFramework.Tasks (the account framework's asynchronous operations): the
// task contract its login returns and the completion event.
using System;

namespace Syromex.AppFramework.Tasks
{
	public enum TaskCompletedStatus
	{
		None,
		Done,
		Failed,
		Cancelled
	}

	public class AsyncTaskCompletedEventArgs : EventArgs
	{
		private readonly TaskCompletedStatus status;

		public AsyncTaskCompletedEventArgs(TaskCompletedStatus status)
		{
			this.status = status;
		}

		public TaskCompletedStatus Status
		{
			get { return this.status; }
		}
	}

	public delegate void AsyncTaskCompletedEventHandler(object sender, AsyncTaskCompletedEventArgs e);

	public interface IAsyncTask
	{
		/// <summary>
		/// Raised once when the task ends. A handler added after the end is called at once.
		/// </summary>
		event AsyncTaskCompletedEventHandler Completed;
	}

	/// <summary>
	/// A task that runs one function on the thread pool and completes with its status.
	/// </summary>
	internal class FunctionTask : IAsyncTask
	{
		private readonly object sync = new object();
		private AsyncTaskCompletedEventHandler completed;
		private AsyncTaskCompletedEventArgs result;

		public FunctionTask(Func<AsyncTaskCompletedEventArgs> work)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(delegate
			{
				AsyncTaskCompletedEventArgs e;
				try
				{
					e = work();
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(ex);
					e = new AsyncTaskCompletedEventArgs(TaskCompletedStatus.Failed);
				}
				AsyncTaskCompletedEventHandler handlers;
				lock (sync)
				{
					result = e;
					handlers = completed;
					completed = null;
				}
				if (handlers != null)
					handlers(this, e);
			});
		}

		public event AsyncTaskCompletedEventHandler Completed
		{
			add
			{
				AsyncTaskCompletedEventArgs done;
				lock (sync)
				{
					done = result;
					if (done == null)
						completed += value;
				}
				if (done != null && value != null)
					value(this, done);
			}
			remove
			{
				lock (sync)
				{
					completed -= value;
				}
			}
		}
	}
}
