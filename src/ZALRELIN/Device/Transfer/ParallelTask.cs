using System;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// Runs an action on each item of a list, on at most maxParallelism threads at once. A cancel
    /// stops handing out further items; the task succeeds when every action ran without an
    /// exception.
    /// </summary>
    public class ParallelTask<T> : AsyncTask
    {
        private readonly Queue<T> queue;
        private readonly int maxParallelism;
        private readonly Action<T> body;
        private int failures;

        public ParallelTask(IEnumerable<T> items, int maxParallelism, Action<T> body)
        {
            this.queue = new Queue<T>(items);
            this.maxParallelism = Math.Max(1, maxParallelism);
            this.body = body;
        }

        protected override bool OnWork(object workUserState)
        {
            int count = Math.Min(this.maxParallelism, this.queue.Count);
            List<Thread> workers = new List<Thread>();
            for (int i = 0; i < count; i++)
            {
                Thread worker = new Thread(Work);
                worker.IsBackground = true;
                worker.Name = "ParallelTask";
                workers.Add(worker);
                worker.Start();
            }
            foreach (Thread worker in workers)
            {
                worker.Join();
            }
            return this.failures == 0 && !IsCancelled;
        }

        private void Work()
        {
            MultiTransferTask.InParallelWorker = true;
            while (!IsCancelled)
            {
                T item;
                lock (this.queue)
                {
                    if (this.queue.Count == 0)
                    {
                        return;
                    }
                    item = this.queue.Dequeue();
                }
                try
                {
                    this.body(item);
                }
                catch (Exception e)
                {
                    Loger.Error(e);
                    Interlocked.Increment(ref this.failures);
                }
            }
        }
    }

    public static class ParallelTask
    {
        /// <summary>
        /// A task (not yet started) running body on each item, at most maxParallelism at once.
        /// </summary>
        public static IAsyncTask ForEach<T>(IEnumerable<T> items, int maxParallelism, Action<T> body)
        {
            return new ParallelTask<T>(items, maxParallelism, body);
        }
    }

    /// <summary>
    /// The total time of tasks run on a number of workers: each task, in the order added, goes to
    /// the worker that becomes free first; the total is when the last worker ends.
    /// </summary>
    public class ParallelTaskTimeHelper
    {
        private readonly TimeSpan[] workers;

        public ParallelTaskTimeHelper(int parallelism)
        {
            this.workers = new TimeSpan[Math.Max(1, parallelism)];
        }

        public void AddTask(TimeSpan time)
        {
            int first = 0;
            for (int i = 1; i < this.workers.Length; i++)
            {
                if (this.workers[i] < this.workers[first])
                {
                    first = i;
                }
            }
            this.workers[first] += time;
        }

        public TimeSpan FinalTotalTaskTime
        {
            get
            {
                TimeSpan result = TimeSpan.Zero;
                foreach (TimeSpan time in this.workers)
                {
                    if (time > result)
                    {
                        result = time;
                    }
                }
                return result;
            }
        }
    }
}
