using System;
using System.Threading;

namespace ZALRELIN.Common
{
	/// <summary>
	/// Runs a callback once, on a pool thread, after a delay, unless cancelled first.
	/// </summary>
	public class DelayExecutionHelper
	{
		readonly object locker = new object();
		readonly Action<object> callback;
		readonly object state;
		readonly int delay;
		Timer timer;

		public DelayExecutionHelper(int delay, Action<object> callback, object state)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");
			this.callback = callback;
			this.state = state;
			this.delay = delay;
			this.timer = new Timer(OnTimer, null, delay, Timeout.Infinite);
		}

		void OnTimer(object unused)
		{
			lock (locker)
			{
				if (timer == null)
					return;
				timer.Dispose();
				timer = null;
			}
			callback(state);
		}

		/// <summary>
		/// Starts the delay over, if the callback has not started yet.
		/// </summary>
		public void ContinueDelay()
		{
			lock (locker)
			{
				if (timer != null)
					timer.Change(delay, Timeout.Infinite);
			}
		}

		/// <summary>Drops the callback if it has not started yet.</summary>
		public void Cancel()
		{
			lock (locker)
			{
				if (timer != null)
				{
					timer.Dispose();
					timer = null;
				}
			}
		}
	}
}
