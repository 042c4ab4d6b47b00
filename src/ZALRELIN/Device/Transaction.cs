using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Write tasks of a manager that are held back while a transaction is open and run together
    /// on Commit. Outside a transaction a task given to AddTaskDelayCommit starts at once. Tasks
    /// are kept in batches; at commit each batch first goes to the Commiting handlers, which can
    /// take the tasks they handle themselves (GetCommitingTasks), and the tasks left in the batch
    /// then run one after another. With a scheduler every task runs through it.
    /// </summary>
    public class Transaction
    {
        private readonly object syncRoot = new object();
        private readonly IAsyncTaskScheduler scheduler;
        private List<List<IAsyncTask>> batches = new List<List<IAsyncTask>>();
        private List<IAsyncTask> commitingBatch;
        private bool inTransaction;

        public Transaction()
        {
        }

        public Transaction(IAsyncTaskScheduler scheduler)
        {
            this.scheduler = scheduler;
        }

        /// <summary>
        /// Runs on the commit task once per batch, before the batch's remaining tasks.
        /// </summary>
        public event AsyncTaskWorkCallback Commiting;

        /// <summary>
        /// Whether Commit still runs the Commiting handlers when no task was queued.
        /// </summary>
        public bool CommitWithEmpty { get; set; }

        public bool InTransaction
        {
            get { return this.inTransaction; }
        }

        public void Begin()
        {
            lock (this.syncRoot)
            {
                this.inTransaction = true;
                this.batches = new List<List<IAsyncTask>>();
            }
        }

        /// <summary>
        /// Ends the transaction and cancels the tasks it held, so whoever waits on them is
        /// released.
        /// </summary>
        public void Rollback()
        {
            List<List<IAsyncTask>> dropped;
            lock (this.syncRoot)
            {
                this.inTransaction = false;
                dropped = this.batches;
                this.batches = new List<List<IAsyncTask>>();
            }
            foreach (List<IAsyncTask> batch in dropped)
            {
                foreach (IAsyncTask task in batch)
                {
                    task.Cancel();
                }
            }
        }

        /// <summary>
        /// Holds the task in the current batch, or starts it when no transaction is open.
        /// </summary>
        public void AddTaskDelayCommit(IAsyncTask task)
        {
            AddTask(task, 0);
        }

        /// <summary>
        /// As AddTaskDelayCommit, with at most batchCount tasks in a batch.
        /// </summary>
        public void AddTaskBatch(IAsyncTask task, int batchCount)
        {
            AddTask(task, batchCount);
        }

        private void AddTask(IAsyncTask task, int batchCount)
        {
            if (task == null)
            {
                return;
            }
            lock (this.syncRoot)
            {
                if (this.inTransaction)
                {
                    List<IAsyncTask> last = this.batches.Count > 0 ? this.batches[this.batches.Count - 1] : null;
                    if (last == null || (batchCount > 0 && last.Count >= batchCount))
                    {
                        last = new List<IAsyncTask>();
                        this.batches.Add(last);
                    }
                    last.Add(task);
                    return;
                }
            }
            StartTask(task);
        }

        /// <summary>
        /// Called by a Commiting handler: takes the tasks of type T out of the batch being
        /// committed, so the handler runs them and the commit does not.
        /// </summary>
        public ICollection<T> GetCommitingTasks<T>() where T : class, IAsyncTask
        {
            List<T> result = new List<T>();
            lock (this.syncRoot)
            {
                if (this.commitingBatch != null)
                {
                    for (int i = 0; i < this.commitingBatch.Count; )
                    {
                        T task = this.commitingBatch[i] as T;
                        if (task != null)
                        {
                            result.Add(task);
                            this.commitingBatch.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Ends the transaction and starts a task that runs the held tasks. A batch larger than
        /// batchCount (when above zero) is committed in parts of batchCount tasks.
        /// </summary>
        public IAsyncTask Commit(int batchCount, SyncCompletedHandler completed, object userState)
        {
            List<List<IAsyncTask>> held;
            lock (this.syncRoot)
            {
                this.inTransaction = false;
                held = this.batches;
                this.batches = new List<List<IAsyncTask>>();
            }
            List<List<IAsyncTask>> parts = new List<List<IAsyncTask>>();
            foreach (List<IAsyncTask> batch in held)
            {
                if (batchCount > 0 && batch.Count > batchCount)
                {
                    for (int i = 0; i < batch.Count; i += batchCount)
                    {
                        parts.Add(batch.GetRange(i, Math.Min(batchCount, batch.Count - i)));
                    }
                }
                else if (batch.Count > 0)
                {
                    parts.Add(batch);
                }
            }
            if (parts.Count == 0 && this.CommitWithEmpty)
            {
                parts.Add(new List<IAsyncTask>());
            }
            // The commit task itself stays off the scheduler, which runs the held tasks it waits
            // for.
            AsyncTask task = AsyncTask.NewTask<List<List<IAsyncTask>>>("Commit", CommitWorker, parts, completed, userState);
            task.Start();
            return task;
        }

        private bool CommitWorker(AsyncTask task, List<List<IAsyncTask>> parts)
        {
            bool result = true;
            foreach (List<IAsyncTask> part in parts)
            {
                if (task.IsCancelled)
                {
                    foreach (IAsyncTask left in part)
                    {
                        left.Cancel();
                    }
                    result = false;
                    continue;
                }
                lock (this.syncRoot)
                {
                    this.commitingBatch = part;
                }
                try
                {
                    AsyncTaskWorkCallback handlers = this.Commiting;
                    if (handlers != null)
                    {
                        foreach (AsyncTaskWorkCallback handler in handlers.GetInvocationList())
                        {
                            result &= handler(task, null);
                        }
                    }
                }
                finally
                {
                    lock (this.syncRoot)
                    {
                        this.commitingBatch = null;
                    }
                }
                foreach (IAsyncTask item in part)
                {
                    ISchedulableAsyncTask schedulable = item as ISchedulableAsyncTask;
                    if (this.scheduler != null && schedulable != null)
                    {
                        this.scheduler.Add(schedulable);
                    }
                    result &= task.ExecuteTask(item);
                }
            }
            return result;
        }

        private void StartTask(IAsyncTask task)
        {
            ISchedulableAsyncTask schedulable = task as ISchedulableAsyncTask;
            if (this.scheduler != null && schedulable != null)
            {
                this.scheduler.Add(schedulable);
            }
            task.Start();
        }
    }
}
