using System;
using System.Collections.Generic;
using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Runs its tasks in the order they were added, at most MaxParallelTaskCount at a time. A
    /// task runs once it has been started and every task added before it has run or is running.
    /// </summary>
    public abstract class AsyncTaskScheduler : IAsyncTaskScheduler
    {
        private readonly List<ISchedulableAsyncTask> queue = new List<ISchedulableAsyncTask>();
        private readonly List<ISchedulableAsyncTask> running = new List<ISchedulableAsyncTask>();
        private readonly ManualResetEvent idleEvent = new ManualResetEvent(true);
        private int maxParallelTaskCount;

        protected AsyncTaskScheduler(int maxParallelTaskCount)
        {
            this.maxParallelTaskCount = Math.Max(1, maxParallelTaskCount);
        }

        protected int MaxParallel
        {
            get { return this.maxParallelTaskCount; }
            set
            {
                lock (this.queue)
                {
                    this.maxParallelTaskCount = Math.Max(1, value);
                }
                RunNext();
            }
        }

        public int Count
        {
            get
            {
                lock (this.queue)
                {
                    return this.queue.Count + this.running.Count;
                }
            }
        }

        /// <summary>
        /// Queues the task; it runs when started and its turn comes.
        /// </summary>
        public bool Add(ISchedulableAsyncTask task)
        {
            if (task == null || task.IsCompleted)
                return false;
            lock (this.queue)
            {
                if (this.queue.Contains(task) || this.running.Contains(task))
                    return true;
                task.Scheduler = this;
                this.queue.Add(task);
                this.idleEvent.Reset();
            }
            if (task.IsStarted)
                RunNext();
            return true;
        }

        /// <summary>
        /// Queues the task (if not yet queued) and starts it.
        /// </summary>
        public bool Start(ISchedulableAsyncTask task)
        {
            if (!Add(task))
                return false;
            if (!task.IsStarted)
                task.Start();
            else
                RunNext();
            return true;
        }

        /// <summary>
        /// Cancels every task queued or running.
        /// </summary>
        public void Clear()
        {
            List<ISchedulableAsyncTask> all;
            lock (this.queue)
            {
                all = new List<ISchedulableAsyncTask>(this.running);
                all.AddRange(this.queue);
                this.queue.Clear();
            }
            foreach (ISchedulableAsyncTask task in all)
            {
                task.Cancel();
                if (!task.IsRunning)
                    task.FireCompleted(false);
            }
            lock (this.queue)
            {
                if (this.running.Count == 0)
                    this.idleEvent.Set();
            }
        }

        /// <summary>
        /// Waits until no task is queued or running.
        /// </summary>
        public bool WaitDone(int millisecondsTimeout)
        {
            return this.idleEvent.WaitOne(millisecondsTimeout < 0 ? Timeout.Infinite : millisecondsTimeout);
        }

        internal void OnTaskCompleted(ISchedulableAsyncTask task)
        {
            lock (this.queue)
            {
                this.running.Remove(task);
                this.queue.Remove(task);
                if (this.running.Count == 0 && this.queue.Count == 0)
                    this.idleEvent.Set();
            }
            RunNext();
        }

        private void RunNext()
        {
            List<ISchedulableAsyncTask> toRun = new List<ISchedulableAsyncTask>();
            lock (this.queue)
            {
                while (this.running.Count + toRun.Count < this.maxParallelTaskCount && this.queue.Count > 0 &&
                    this.queue[0].IsStarted)
                {
                    ISchedulableAsyncTask task = this.queue[0];
                    this.queue.RemoveAt(0);
                    this.running.Add(task);
                    toRun.Add(task);
                }
            }
            foreach (ISchedulableAsyncTask task in toRun)
                task.Execute();
        }

        public override string ToString()
        {
            return String.Format("{0} ({1} tasks)", GetType().Name, Count);
        }
    }

    /// <summary>
    /// Runs its tasks one at a time, in order.
    /// </summary>
    public class SingleAsyncTaskScheduler : AsyncTaskScheduler
    {
        public SingleAsyncTaskScheduler()
            : base(1)
        {
        }
    }

    /// <summary>
    /// Runs up to MaxParallelTaskCount of its tasks at a time, in order.
    /// </summary>
    public class AsyncTaskParallelScheduler : AsyncTaskScheduler, IParallelAsyncTaskScheduler
    {
        public AsyncTaskParallelScheduler(int maxParallelTaskCount)
            : base(maxParallelTaskCount)
        {
        }

        public int MaxParallelTaskCount
        {
            get { return MaxParallel; }
            set { MaxParallel = value; }
        }
    }

    /// <summary>
    /// Helpers for holders of a task.
    /// </summary>
    public static class IAsyncTaskHelper
    {
        /// <summary>
        /// Starts the task if needed, waits for it and gives its Result when it succeeded
        /// (null otherwise).
        /// </summary>
        public static object WaitResultValue(IAsyncTaskControl task, int millisecondsTimeout)
        {
            if (task == null)
                return null;
            task.Start();
            return task.WaitDone(millisecondsTimeout) ? task.Result : null;
        }

        /// <summary>
        /// Waits for the task to end and gives its error code (0 when it succeeded).
        /// </summary>
        public static int WaitResultErrorCode(this IAsyncTaskControl task)
        {
            task.WaitDone();
            return task.ErrorCode;
        }
    }
}
