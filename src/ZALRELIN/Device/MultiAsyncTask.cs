using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Runs its child tasks one after another, each taking an equal share of the progress. It
    /// succeeds when every child succeeded; a cancel stops the children not yet run. Each
    /// child's completion is also reported as an item completion.
    /// </summary>
    public class MultiAsyncTask : AsyncTask, IMultiAsyncTask
    {
        private readonly List<IAsyncTask> tasks = new List<IAsyncTask>();
        private SyncItemCompletedHandler itemCompleted;
        private int succeededCount;
        private int failuredCount;

        public MultiAsyncTask()
        {
        }

        public MultiAsyncTask(SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
        }

        /// <summary>
        /// `first` runs before `completed`, so an owner can update its state before the caller
        /// hears of the end.
        /// </summary>
        public MultiAsyncTask(SyncCompletedHandler first, SyncCompletedHandler completed, object userState)
            : base(Combine(first, completed), userState)
        {
        }

        public MultiAsyncTask(SyncCompletedHandler first, SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
            : base(Combine(first, completed), userState)
        {
            this.itemCompleted = itemCompleted;
        }

        private static SyncCompletedHandler Combine(SyncCompletedHandler first, SyncCompletedHandler completed)
        {
            return (SyncCompletedHandler)Delegate.Combine(first, completed);
        }

        public IList<IAsyncTask> Tasks
        {
            get { return this.tasks; }
        }

        public void Add(IAsyncTask task)
        {
            if (task == null)
                return;
            lock (this.tasks)
            {
                this.tasks.Add(task);
            }
        }

        public virtual int SucceededCount
        {
            get { return this.succeededCount; }
        }

        public virtual int FailuredCount
        {
            get { return this.failuredCount; }
        }

        public virtual int UnSucceededCount
        {
            get { return this.tasks.Count - this.succeededCount; }
        }

        /// <summary>
        /// Called before the children run, to fill Tasks.
        /// </summary>
        protected virtual void InitTasks()
        {
        }

        /// <summary>
        /// The share of the progress a child takes.
        /// </summary>
        public virtual double GetItemWeight(IAsyncTask task)
        {
            int count = this.tasks.Count;
            return count == 0 ? 0D : RemainWeightAtStart / count;
        }

        private double remainWeightAtStart = 1D;

        protected double RemainWeightAtStart
        {
            get { return this.remainWeightAtStart; }
        }

        protected override bool OnWork(object workUserState)
        {
            InitTasks();
            this.remainWeightAtStart = RemainWeight;
            return ExecuteTasks();
        }

        /// <summary>
        /// Runs the children in order. Returns true when all succeeded.
        /// </summary>
        protected virtual bool ExecuteTasks()
        {
            bool ok = true;
            IAsyncTask[] list;
            lock (this.tasks)
            {
                list = this.tasks.ToArray();
            }
            foreach (IAsyncTask task in list)
            {
                if (!CanContinue)
                {
                    task.Cancel();
                    ok = false;
                    continue;
                }
                bool itemOk = ExecuteTask(task, GetItemWeight(task));
                OnItemCompleted(task, itemOk);
                ok &= itemOk;
            }
            return ok && !IsCancelled;
        }

        /// <summary>
        /// Counts a finished child and reports it to the item handler.
        /// </summary>
        protected virtual void OnItemCompleted(IAsyncTask task, bool success)
        {
            if (success)
                this.succeededCount++;
            else
                this.failuredCount++;
            SyncItemCompletedHandler handler = this.itemCompleted;
            if (handler != null)
            {
                SyncCompletedEventArgs e = task.WaitResult(0);
                handler(task, new SyncItemCompletedEventArgs(e, SyncItemAction.None));
            }
        }
    }
}
