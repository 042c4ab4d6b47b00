using System;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// A transfer task made of child tasks (content tasks of a device transfer, item tasks of a
    /// content transfer). It runs them one after another or several at a time, each filling its
    /// share of the progress, and counts how many succeeded.
    /// </summary>
    public abstract class MultiTransferTask : MobileTransferTask, IMultiAsyncTask
    {
        private readonly List<IAsyncTask> tasks = new List<IAsyncTask>();
        private readonly object weightLock = new object();
        private int succeededCount;
        [ThreadStatic]
        private static bool inParallelWorker;

        protected MultiTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, options, completed, userState)
        {
        }

        #region IMultiAsyncTask
        public IList<IAsyncTask> Tasks
        {
            get { return this.tasks; }
        }

        public int SucceededCount
        {
            get { return this.succeededCount; }
            protected set { this.succeededCount = value; }
        }

        /// <summary>
        /// Child tasks that completed without success and were not cancelled.
        /// </summary>
        public virtual int FailuredCount
        {
            get
            {
                int count = 0;
                foreach (IAsyncTask task in ChildTasks())
                {
                    if (task.IsCompleted && !task.IsCancelled && !task.IsSuccess)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public virtual int UnSucceededCount
        {
            get { return Math.Max(0, this.tasks.Count - this.succeededCount); }
        }

        protected void IncSucceededCount()
        {
            Interlocked.Increment(ref this.succeededCount);
        }

        private IAsyncTask[] ChildTasks()
        {
            lock (((System.Collections.ICollection)this.tasks).SyncRoot)
            {
                return this.tasks.ToArray();
            }
        }
        #endregion

        /// <summary>
        /// The progress weight not yet used.
        /// </summary>
        protected double AutoRemainWeight
        {
            get { return this.RemainWeight; }
        }

        /// <summary>
        /// Completes every child task that has not completed yet with the given result (for
        /// children whose work was saved by one save of the whole list).
        /// </summary>
        public void FireChildTasksCompleted(bool success)
        {
            foreach (IAsyncTask task in ChildTasks())
            {
                if (!task.IsCompleted)
                {
                    task.FireCompleted(success);
                }
            }
        }

        protected override bool OnWork(object workUserState)
        {
            return DoExecuteTasks(false, 1);
        }

        /// <summary>
        /// A cancel also cancels the child tasks not yet completed.
        /// </summary>
        protected override void OnCancel()
        {
            base.OnCancel();
            foreach (IAsyncTask task in ChildTasks())
            {
                if (!task.IsCompleted)
                {
                    task.Cancel();
                }
            }
        }

        #region running the children
        /// <summary>
        /// The share of totalWeight a child takes: an equal part of taskCount.
        /// </summary>
        public virtual double GetItemWeight(IAsyncTask task, int taskCount, double totalWeight)
        {
            if (taskCount <= 0)
            {
                return 0D;
            }
            return totalWeight / taskCount;
        }

        /// <summary>
        /// Runs the children, several at a time (at most maxParallelism) when parallel is set.
        /// Returns true when all succeeded.
        /// </summary>
        protected bool DoExecuteTasks(bool parallel, int maxParallelism)
        {
            if (parallel && maxParallelism > 1 && this.tasks.Count > 1)
            {
                return DoParallelExecuteTasks(maxParallelism);
            }
            return DoSerialExecuteTasks();
        }

        protected bool DoSerialExecuteTasks()
        {
            bool ok = true;
            IAsyncTask[] list = ChildTasks();
            double totalWeight = this.RemainWeight;
            foreach (IAsyncTask task in list)
            {
                if (!CanContinue)
                {
                    task.Cancel();
                    ok = false;
                    continue;
                }
                ok &= DoExecuteTask(task, GetItemWeight(task, list.Length, totalWeight));
            }
            return ok && !IsCancelled;
        }

        protected virtual bool DoParallelExecuteTasks(int maxParallelism)
        {
            bool ok = true;
            IAsyncTask[] list = ChildTasks();
            double totalWeight = this.RemainWeight;
            IAsyncTask parallelTask = ParallelTask.ForEach(list, maxParallelism, task =>
            {
                bool result = DoExecuteTask(task, GetItemWeight(task, list.Length, totalWeight));
                if (!result)
                {
                    ok = false;
                }
            });
            ok &= ExecuteTask(parallelTask, 0);
            return ok && !IsCancelled;
        }

        /// <summary>
        /// Runs one child, its progress filling `weight`, and counts its success. On a worker of
        /// a parallel run the child is waited for directly, so several can run at once.
        /// </summary>
        protected bool DoExecuteTask(IAsyncTask task, double weight)
        {
            if (task == null)
            {
                return false;
            }
            if (!CanContinue)
            {
                task.Cancel();
                return false;
            }
            PreExecuteTask(task);
            bool ok;
            if (inParallelWorker)
            {
                BaseAsyncTask child = task as BaseAsyncTask;
                if (child != null && child.ParentTask == null)
                {
                    child.ParentTask = this;
                }
                if (!task.IsCompleted)
                {
                    task.Start();
                }
                ok = WaitTaskDone(task);
                if (weight > 0)
                {
                    lock (this.weightLock)
                    {
                        OnStepChanged(weight);
                    }
                }
            }
            else
            {
                ok = ExecuteTask(task, weight);
            }
            if (ok)
            {
                IncSucceededCount();
            }
            return ok;
        }

        /// <summary>
        /// Copies the thumbnail of an item to its copy on the destination, when both keep
        /// thumbnails and TransferThumbnail is set; items without thumbnails have none to copy.
        /// An empty or unreadable thumbnail leaves the copy as it is; false only when writing
        /// failed.
        /// </summary>
        protected bool TransferMediaThumbnail(IDataItem sourceItem, IDataItem destItem, bool inTransaction)
        {
            IThumbnailMedia sourceMedia = sourceItem as IThumbnailMedia;
            IThumbnailMedia destMedia = destItem as IThumbnailMedia;
            if (!this.TransferThumbnail || sourceMedia == null || destMedia == null)
            {
                return true;
            }
            bool result = true;
            try
            {
                using (System.IO.MemoryStream thumbStream = new System.IO.MemoryStream())
                {
                    IAsyncTask task = sourceMedia.GetThumbnail(new StreamConsumer(thumbStream, false), TransferThumbnailSize, null, null);
                    if (task != null && ExecuteTask(task, 0) && thumbStream.Length > 0)
                    {
                        thumbStream.Position = 0;
                        task = destMedia.SetThumbnail(new StreamProvider(thumbStream, false), null, null);
                        result = task == null || ExecuteTask(task, 0);
                    }
                }
            }
            catch (Exception e)
            {
                Loger.Write(e);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Called before a child task runs.
        /// </summary>
        protected virtual void PreExecuteTask(IAsyncTask subTask)
        {
        }

        internal static bool InParallelWorker
        {
            get { return inParallelWorker; }
            set { inParallelWorker = value; }
        }
        #endregion
    }
}
