using System;
using System.Threading;
using System.Collections.Generic;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task whose work runs on a pool thread: OnWork (or the callback it was built with)
    /// returns its success, and the task completes with it. Inside the work the task runs child
    /// tasks with ExecuteTask, each taking a weight of the task's progress, and reports steps.
    /// </summary>
    public partial class AsyncTask : BaseAsyncTask, IAsyncTaskExecution
    {
        private AsyncTaskWorkCallback work;
        private object workUserState;
        private readonly object childLock = new object();
        private IAsyncTask currentChild;
        private double doneWeight;
        private double childWeight;

        public AsyncTask()
        {
        }

        public AsyncTask(SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
        }

        /// <summary>
        /// A task running the work, with no completion handler.
        /// </summary>
        public AsyncTask(AsyncTaskWorkCallback work, object workUserState)
            : this(work, workUserState, null, null)
        {
        }

        public AsyncTask(AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.work = work;
            this.workUserState = workUserState;
        }

        public AsyncTask(string name, AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState)
            : this(work, workUserState, completed, userState)
        {
            Name = name;
        }

        #region NewTask
        public static AsyncTask NewTask(string name, AsyncTaskFunc func)
        {
            return NewTask(name, func, null, null);
        }

        public static AsyncTask NewTask(string name, AsyncTaskFunc func, SyncCompletedHandler completed)
        {
            return NewTask(name, func, completed, null);
        }

        public static AsyncTask NewTask(string name, AsyncTaskFunc func, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, delegate (AsyncTask task, object state) { return func(task); }, null, completed, userState);
        }

        public static AsyncTask NewTask(string name, AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, work, workUserState, completed, userState);
        }

        public static AsyncTask NewTask<T>(string name, AsyncTaskFunc<T> func, T arg)
        {
            return NewTask<T>(name, func, arg, null, null);
        }

        public static AsyncTask NewTask<T>(string name, AsyncTaskFunc<T> func, T arg, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, delegate (AsyncTask task, object state) { return func(task, arg); }, null, completed, userState);
        }

        public static AsyncTask NewTask<T1, T2>(string name, AsyncTaskFunc<T1, T2> func, T1 arg1, T2 arg2)
        {
            return NewTask<T1, T2>(name, func, arg1, arg2, null, null);
        }

        public static AsyncTask NewTask<T1, T2>(string name, AsyncTaskFunc<T1, T2> func, T1 arg1, T2 arg2, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, delegate (AsyncTask task, object state) { return func(task, arg1, arg2); }, null, completed, userState);
        }

        public static AsyncTask NewTask<T1, T2, T3>(string name, AsyncTaskFunc<T1, T2, T3> func, T1 arg1, T2 arg2, T3 arg3)
        {
            return NewTask<T1, T2, T3>(name, func, arg1, arg2, arg3, null, null);
        }

        public static AsyncTask NewTask<T1, T2, T3>(string name, AsyncTaskFunc<T1, T2, T3> func, T1 arg1, T2 arg2, T3 arg3, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, delegate (AsyncTask task, object state) { return func(task, arg1, arg2, arg3); }, null, completed, userState);
        }

        public static AsyncTask NewTask<T1, T2, T3, T4>(string name, AsyncTaskFunc<T1, T2, T3, T4> func, T1 arg1, T2 arg2, T3 arg3, T4 arg4, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, delegate (AsyncTask task, object state) { return func(task, arg1, arg2, arg3, arg4); }, null, completed, userState);
        }
        #endregion

        #region work
        protected object WorkUserState
        {
            get { return this.workUserState; }
            set { this.workUserState = value; }
        }

        /// <summary>
        /// Queues the work on the thread pool.
        /// </summary>
        protected override void BeginExecute()
        {
            if (this.runInline)
                Run(null);
            else
                ThreadPool.QueueUserWorkItem(new WaitCallback(Run));
        }

        private bool runInline;

        /// <summary>
        /// Runs the task on the caller's thread instead of the thread pool; returns its success.
        /// </summary>
        public bool Run()
        {
            this.runInline = true;
            Execute();
            return WaitDone();
        }

        private void Run(object state)
        {
            bool success = false;
            try
            {
                OnPreExecute();
                if (!IsCancelled)
                    success = OnWork(this.workUserState);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Loger.Error(ex);
                Error = ex;
                if (String.IsNullOrEmpty(ErrorText))
                    ErrorText = ex.Message;
                success = false;
            }
            if (!success)
                IsSuccess = false;
            if (success && !IsCancelled && LastPercent < 100)
            {
                try
                {
                    OnProgress(100);
                }
                catch (Exception ex)
                {
                    Loger.Error(ex);
                }
            }
            Complete();
        }

        /// <summary>
        /// Called on the work thread before OnWork.
        /// </summary>
        protected virtual void OnPreExecute()
        {
        }

        /// <summary>
        /// The work. Returns true on success. Without a callback, the task waits until it is
        /// completed from outside (FireCompleted) or cancelled.
        /// </summary>
        protected virtual bool OnWork(object workUserState)
        {
            if (this.work != null)
                return this.work(this, workUserState);
            WaitHandle.WaitAny(new WaitHandle[] { DoneWaitHandle, CancelWaitHandle });
            return IsSuccess && !IsCancelled;
        }

        /// <summary>
        /// Cancels the running child task too.
        /// </summary>
        protected override void OnCancel()
        {
            IAsyncTask child;
            lock (this.childLock)
            {
                child = this.currentChild;
            }
            if (child != null)
                child.Cancel();
            base.OnCancel();
        }
        #endregion

        #region child tasks
        /// <summary>
        /// Weight of the progress not yet taken by finished steps (1 is the whole task).
        /// </summary>
        public double RemainWeight
        {
            get { return Math.Max(0D, 1D - this.doneWeight); }
        }

        public bool ExecuteTask(IAsyncTask task)
        {
            return ExecuteTask(task, null, null, 0D);
        }

        public bool ExecuteTask(IAsyncTask task, double weight)
        {
            return ExecuteTask(task, null, null, weight);
        }

        /// <summary>
        /// Runs a child task after reporting the step value (no name, no progress weight).
        /// </summary>
        public bool ExecuteTask(IAsyncTask task, object stepValue)
        {
            return ExecuteTask(task, null, stepValue, 0D);
        }

        /// <summary>
        /// Runs a child task after reporting the named step (no progress weight).
        /// </summary>
        public bool ExecuteTask(IAsyncTask task, string name, object stepValue)
        {
            return ExecuteTask(task, name, stepValue, 0D);
        }

        /// <summary>
        /// As ExecuteTask(task, name, stepValue, weight), the step reported with a user value
        /// (for example the name of what the child works on).
        /// </summary>
        public bool ExecuteTask(IAsyncTask task, string name, object stepValue, object userValue, double weight)
        {
            if (task == null)
                return false;
            if (!OnStepChanging(name, stepValue, userValue))
            {
                task.Cancel();
                return false;
            }
            return ExecuteTask(task, null, null, weight);
        }

        /// <summary>
        /// Cancels the child task running now, if any; this task goes on.
        /// </summary>
        public void CancelChildrenTasks()
        {
            IAsyncTask child;
            lock (this.childLock)
            {
                child = this.currentChild;
            }
            if (child != null)
                child.Cancel();
        }

        /// <summary>
        /// Runs a child task and waits for it. The step (name, value) is reported first when
        /// given; the child's progress fills `weight` of this task's progress, its steps are
        /// passed on, and a cancel of this task cancels it. Returns the child's success.
        /// </summary>
        public bool ExecuteTask(IAsyncTask task, string name, object stepValue, double weight)
        {
            if (task == null)
                return false;
            if (!String.IsNullOrEmpty(name) || (stepValue != null && !IsDefaultStep(stepValue)))
            {
                if (!OnStepChanging(name, stepValue))
                {
                    task.Cancel();
                    return false;
                }
            }
            if (IsCancelled)
            {
                task.Cancel();
                return false;
            }
            lock (this.childLock)
            {
                this.currentChild = task;
                this.childWeight = weight;
            }
            BaseAsyncTask child = task as BaseAsyncTask;
            if (child != null && child.ParentTask == null)
                child.ParentTask = this;
            task.ProgressChanged += OnChildProgress;
            task.StepChanged += OnChildStepChanged;
            try
            {
                if (!task.IsCompleted)
                    task.Start();
                bool ok = WaitTaskDone(task);
                if (!ok && String.IsNullOrEmpty(ErrorText) && !String.IsNullOrEmpty(task.ErrorText))
                {
                    ErrorText = task.ErrorText;
                    ErrorCode = task.ErrorCode;
                }
                return ok;
            }
            finally
            {
                task.ProgressChanged -= OnChildProgress;
                task.StepChanged -= OnChildStepChanged;
                lock (this.childLock)
                {
                    this.currentChild = null;
                    this.childWeight = 0D;
                }
                if (weight > 0D)
                    OnStepChanged(weight);
            }
        }

        private static bool IsDefaultStep(object value)
        {
            if (value is Enum || value is int)
                return Convert.ToInt64(value) == 0;
            return false;
        }

        private void OnChildProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            double weight = this.childWeight;
            if (weight > 0D)
                ReportWeightProgress(this.doneWeight + weight * e.ProgressPercentage / 100D);
        }

        private void OnChildStepChanged(object sender, IAsyncTaskStepEventArgs e)
        {
            OnStepChanged(e);
        }

        public bool WaitTaskDone(IAsyncTask task)
        {
            return WaitTaskDone(task, Timeout.Infinite);
        }

        /// <summary>
        /// Waits for another task while watching this task's cancel: a cancel here cancels that
        /// task. Returns that task's success.
        /// </summary>
        public bool WaitTaskDone(IAsyncTask task, int millisecondsTimeout)
        {
            if (task == null)
                return false;
            int start = Environment.TickCount;
            while (!task.IsCompleted)
            {
                int wait = 100;
                if (millisecondsTimeout >= 0)
                {
                    int left = millisecondsTimeout - (Environment.TickCount - start);
                    if (left <= 0)
                        return false;
                    wait = Math.Min(wait, left);
                }
                if (task.WaitDone(wait))
                    break;
                if (IsCancelled && !task.IsCancelled)
                    task.Cancel();
            }
            // Completed, that task may still be running its completion handlers: its done signal follows them.
            return task.WaitDone();
        }

        /// <summary>
        /// Waits for another task as a child of this one, its progress filling `weight`.
        /// </summary>
        public bool WaitTaskDone(IAsyncTask task, double weight, int millisecondsTimeout)
        {
            if (task == null)
                return false;
            lock (this.childLock)
            {
                this.currentChild = task;
                this.childWeight = weight;
            }
            task.ProgressChanged += OnChildProgress;
            try
            {
                return WaitTaskDone(task, millisecondsTimeout <= 0 ? Timeout.Infinite : millisecondsTimeout);
            }
            finally
            {
                task.ProgressChanged -= OnChildProgress;
                lock (this.childLock)
                {
                    this.currentChild = null;
                    this.childWeight = 0D;
                }
                if (weight > 0D)
                    OnStepChanged(weight);
            }
        }
        #endregion

        /// <summary>
        /// Waits for all the tasks (as children of this one); true when every one succeeded.
        /// </summary>
        public bool WaitAll(IEnumerable<IAsyncTask> tasks)
        {
            bool ok = true;
            foreach (IAsyncTask task in tasks)
            {
                if (task != null)
                    ok &= WaitTaskDone(task);
            }
            return ok;
        }

        #region progress by weight
        private int stepCount;

        /// <summary>
        /// The number of equal steps the work is split into, for IncStep.
        /// </summary>
        public int StepCount
        {
            get { return this.stepCount; }
            set { this.stepCount = value; }
        }

        /// <summary>
        /// One of the StepCount steps has finished: its share of the progress is reported.
        /// </summary>
        public void IncStep()
        {
            if (this.stepCount > 0)
                OnStepChanged(1D / this.stepCount);
        }
        /// <summary>
        /// A step taking `weight` of the progress has finished.
        /// </summary>
        public void OnStepChanged(double weight)
        {
            this.doneWeight = Math.Min(1D, this.doneWeight + weight);
            ReportWeightProgress(this.doneWeight);
        }

        /// <summary>
        /// A step taking `weight` has finished and the task stands at `percent`.
        /// </summary>
        public void OnStepChanged(int percent, double weight)
        {
            this.doneWeight = Math.Min(1D, Math.Max(this.doneWeight + weight, percent / 100D));
            ReportWeightProgress(this.doneWeight);
        }

        private void ReportWeightProgress(double value)
        {
            int percent = (int)Math.Round(Math.Min(1D, Math.Max(0D, value)) * 100D);
            if (percent > LastPercent)
                OnProgress(new CancelableProgressChangedEventArgs(Math.Min(100D, value * 100D), UserState, WorkingTime, TimeSpan.MaxValue));
        }
        #endregion
    }
}
