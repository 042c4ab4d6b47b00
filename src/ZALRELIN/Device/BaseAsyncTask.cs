using System;
using System.ComponentModel;
using System.Threading;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The state every task keeps: completion (raised once), cancel, errors, progress, steps and
    /// waiting. It runs no work of its own; a subclass completes it through Complete or
    /// FireCompleted.
    /// </summary>
    public abstract class BaseAsyncTask : IAsyncTask, ISchedulableAsyncTask
    {
        protected object userState;
        private string name = String.Empty;
        private readonly object syncRoot = new object();
        private readonly ManualResetEvent doneEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent cancelEvent = new ManualResetEvent(false);
        private AsyncTaskState state = AsyncTaskState.Ready;
        private bool started;
        private bool cancelled;
        private bool completing;
        private bool isSuccess = true;
        private int errorCode;
        private string errorText = String.Empty;
        private Exception error;
        private object result;
        private int lastPercent;
        /// <summary>
        /// When the work started; subclasses that time their own work set it.
        /// </summary>
        protected DateTime startTime = DateTime.MinValue;
        private DateTime endTime = DateTime.MinValue;
        private SyncCompletedEventArgs completedArgs;
        private Thread completingThread;
        private IAsyncTaskScheduler scheduler;
        private bool disposed;

        private SyncCompletedHandler completed;
        private ProgressChangedEventHandler progressChanged;
        private IAsyncTaskStepEventHandler stepChanged;

        protected BaseAsyncTask()
        {
        }

        protected BaseAsyncTask(SyncCompletedHandler completed, object userState)
        {
            this.completed = completed;
            this.userState = userState;
        }

        #region events
        public event SyncCompletedHandler Completed
        {
            add { lock (this.syncRoot) { this.completed += value; } }
            remove { lock (this.syncRoot) { this.completed -= value; } }
        }

        public event ProgressChangedEventHandler ProgressChanged
        {
            add { lock (this.syncRoot) { this.progressChanged += value; } }
            remove { lock (this.syncRoot) { this.progressChanged -= value; } }
        }

        public event IAsyncTaskStepEventHandler StepChanged
        {
            add { lock (this.syncRoot) { this.stepChanged += value; } }
            remove { lock (this.syncRoot) { this.stepChanged -= value; } }
        }

        /// <summary>
        /// Adds a completion handler and takes the user state handed to it.
        /// </summary>
        public void AddCompleteEvent(SyncCompletedHandler completed, object userState)
        {
            lock (this.syncRoot)
            {
                this.completed += completed;
                if (userState != null)
                    this.userState = userState;
            }
        }

        public void RemoveCompleteEvent(SyncCompletedHandler completed)
        {
            lock (this.syncRoot)
            {
                this.completed -= completed;
            }
        }
        #endregion

        #region properties
        public string Name
        {
            get { return this.name; }
            set { this.name = value ?? String.Empty; }
        }

        public object UserState
        {
            get { return this.userState; }
            set { this.userState = value; }
        }

        public object AsyncState
        {
            get { return this.userState; }
        }

        /// <summary>
        /// Set when the task completes (as for an IAsyncResult).
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get { return this.doneEvent; }
        }

        /// <summary>
        /// A task always completes on its own thread, never during the call that started it.
        /// </summary>
        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this.syncRoot; }
        }

        public AsyncTaskState State
        {
            get { return this.state; }
            protected set { this.state = value; }
        }

        public bool IsStarted
        {
            get { return this.started; }
        }

        public bool IsRunning
        {
            get { return this.state == AsyncTaskState.Running; }
        }

        public bool IsCompleted
        {
            get { return this.state == AsyncTaskState.Completed; }
        }

        public bool IsCancelled
        {
            get { return this.cancelled; }
        }

        public bool IsCanceled
        {
            get { return this.cancelled; }
        }

        /// <summary>
        /// Neither cancelled nor completed: the work may go on.
        /// </summary>
        public virtual bool CanContinue
        {
            get { return !this.cancelled && this.state != AsyncTaskState.Completed; }
        }

        public bool IsSuccess
        {
            get { return this.isSuccess; }
            set { this.isSuccess = value; }
        }

        public int ErrorCode
        {
            get { return this.errorCode; }
            set { this.errorCode = value; }
        }

        public virtual string ErrorText
        {
            get { return this.errorText; }
            set { this.errorText = value ?? String.Empty; }
        }

        public Exception Error
        {
            get { return this.error; }
            set { this.error = value; }
        }

        public virtual object Result
        {
            get { return this.result; }
            set { this.result = value; }
        }

        /// <summary>
        /// The object the task works on (a data item being saved, for example).
        /// </summary>
        public object SyncObject { get; set; }

        /// <summary>
        /// The result set through Result, for a subclass whose Result works its own out when none
        /// was set.
        /// </summary>
        protected object UserResult
        {
            get { return this.result; }
        }

        public int LastPercent
        {
            get { return this.lastPercent; }
        }

        /// <summary>
        /// Time since the task started (up to its end once it has completed).
        /// </summary>
        public TimeSpan WorkingTime
        {
            get
            {
                if (this.startTime == DateTime.MinValue)
                    return TimeSpan.Zero;
                DateTime end = this.endTime == DateTime.MinValue ? DateTime.Now : this.endTime;
                return end - this.startTime;
            }
        }

        /// <summary>
        /// The result to report: cancelled, succeeded, failed by an exception, or failed.
        /// </summary>
        public SyncResult SyncResult
        {
            get
            {
                if (this.cancelled)
                    return SyncResult.Cancelled;
                if (this.isSuccess)
                    return SyncResult.Success;
                if (this.error != null)
                    return SyncResult.Exception;
                return SyncResult.Failed;
            }
        }

        public SyncCompletedEventArgs CompletedEventArgs
        {
            get { return this.completedArgs; }
        }

        /// <summary>
        /// The task that runs this one as its child; set by AsyncTask.ExecuteTask.
        /// </summary>
        public IAsyncTaskExecution ParentTask
        {
            get { return this.parentTask; }
            protected internal set { this.parentTask = value; }
        }

        private IAsyncTaskExecution parentTask;

        public IAsyncTaskScheduler Scheduler
        {
            get { return this.scheduler; }
            set { this.scheduler = value; }
        }

        protected WaitHandle CancelWaitHandle
        {
            get { return this.cancelEvent; }
        }

        protected WaitHandle DoneWaitHandle
        {
            get { return this.doneEvent; }
        }
        #endregion

        #region start
        /// <summary>
        /// Starts the task. A task held by a scheduler runs when its turn comes.
        /// </summary>
        public virtual void Start()
        {
            lock (this.syncRoot)
            {
                if (this.started)
                    return;
                this.started = true;
                this.startTime = DateTime.Now;
            }
            IAsyncTaskScheduler owner = this.scheduler;
            if (owner != null)
                owner.Start(this);
            else
                Execute();
        }

        /// <summary>
        /// Starts the task and, for the waiting states, returns only once it has completed.
        /// </summary>
        public IAsyncTask Start(ExpectTaskState expectState)
        {
            Start();
            if (expectState == ExpectTaskState.WaitCompleted)
                WaitDone();
            return this;
        }

        /// <summary>
        /// Starts the task and waits for it; returns its success.
        /// </summary>
        public bool Start(bool wait)
        {
            Start();
            return wait ? WaitDone() : true;
        }

        /// <summary>
        /// Runs the task now (the scheduler calls this in the task's turn).
        /// </summary>
        public void Execute()
        {
            lock (this.syncRoot)
            {
                if (this.state != AsyncTaskState.Ready)
                    return;
                this.state = AsyncTaskState.Running;
                if (this.startTime == DateTime.MinValue)
                    this.startTime = DateTime.Now;
                this.started = true;
            }
            if (this.cancelled)
            {
                Complete();
                return;
            }
            BeginExecute();
        }

        /// <summary>
        /// Begins the work. The base task has none: it waits for Complete or FireCompleted.
        /// </summary>
        protected virtual void BeginExecute()
        {
        }
        #endregion

        #region cancel
        public virtual void Cancel()
        {
            lock (this.syncRoot)
            {
                if (this.cancelled || this.state == AsyncTaskState.Completed)
                    return;
                this.cancelled = true;
            }
            this.cancelEvent.Set();
            OnCancel();
        }

        /// <summary>
        /// Called once when the task is cancelled. A task that never started completes now.
        /// </summary>
        protected virtual void OnCancel()
        {
            if (this.state == AsyncTaskState.Ready && this.scheduler == null)
                Complete();
        }

        /// <summary>
        /// Sleeps, waking early on cancel. Returns false when cancelled.
        /// </summary>
        public bool Sleep(int millisecondsTimeout)
        {
            this.cancelEvent.WaitOne(millisecondsTimeout < 0 ? Timeout.Infinite : millisecondsTimeout);
            return !this.cancelled;
        }

        public static void ThreadSleep(int millisecondsTimeout)
        {
            Thread.Sleep(millisecondsTimeout);
        }
        #endregion

        #region completion
        /// <summary>
        /// Completes the task with its current result. Only the first call counts.
        /// </summary>
        protected internal void Complete()
        {
            Complete(null);
        }

        protected void Complete(SyncCompletedEventArgs e)
        {
            lock (this.syncRoot)
            {
                if (this.completing)
                    return;
                this.completing = true;
                this.completingThread = Thread.CurrentThread;
            }
            try
            {
                if (e != null)
                {
                    if (e.Result != SyncResult.Success)
                        this.isSuccess = false;
                    if (e.ErrorCode != 0)
                        this.errorCode = e.ErrorCode;
                    if (!String.IsNullOrEmpty(e.ErrorText))
                        this.errorText = e.ErrorText;
                    if (e.Error != null)
                        this.error = e.Error;
                }
                this.endTime = DateTime.Now;
                this.state = AsyncTaskState.Completed;
                if (e == null)
                    e = GetCompletedEventArgs(this.isSuccess);
                this.completedArgs = e;
                try
                {
                    OnCompleted(e);
                }
                catch (Exception ex)
                {
                    Loger.Error(ex);
                }
            }
            finally
            {
                this.completingThread = null;
                this.doneEvent.Set();
                IAsyncTaskScheduler owner = this.scheduler;
                if (owner is AsyncTaskScheduler)
                    ((AsyncTaskScheduler)owner).OnTaskCompleted(this);
            }
        }

        /// <summary>
        /// Completes the task from outside its work, with the given success.
        /// </summary>
        public void FireCompleted(bool success)
        {
            if (!success)
                this.isSuccess = false;
            Complete();
        }

        public void FireCompleted()
        {
            Complete();
        }

        /// <summary>
        /// Completes the task from outside its work (another version's name for Complete).
        /// </summary>
        protected void DoComplete()
        {
            Complete();
        }

        /// <summary>
        /// Completes the task from outside its work with the given success and error.
        /// </summary>
        protected void DoComplete(bool success, Exception error)
        {
            if (!success)
                this.isSuccess = false;
            if (error != null)
                this.error = error;
            Complete();
        }

        public void FireCompleted(SyncCompletedEventArgs e)
        {
            Complete(e);
        }

        /// <summary>
        /// The arguments the completion reports.
        /// </summary>
        public virtual SyncCompletedEventArgs GetCompletedEventArgs(bool success)
        {
            SyncResult result = this.cancelled ? SyncResult.Cancelled
                : success ? SyncResult.Success
                : this.error != null ? SyncResult.Exception : SyncResult.Failed;
            return new SyncCompletedEventArgs(this, this.userState, this.Result, null, result, this.errorCode, this.errorText, this.error);
        }

        /// <summary>
        /// Raises Completed.
        /// </summary>
        protected virtual void OnCompleted(SyncCompletedEventArgs e)
        {
            SyncCompletedHandler handler = this.completed;
            if (handler != null)
                handler(this, e);
        }
        #endregion

        #region wait
        public bool WaitDone()
        {
            return WaitDone(Timeout.Infinite);
        }

        /// <summary>
        /// Waits for the task to complete. Returns true when it completed within the time and
        /// succeeded. Called from a completion handler of this task, it does not wait.
        /// </summary>
        public bool WaitDone(int millisecondsTimeout)
        {
            if (this.completingThread != Thread.CurrentThread)
            {
                if (!this.doneEvent.WaitOne(millisecondsTimeout < 0 ? Timeout.Infinite : millisecondsTimeout))
                    return false;
            }
            return this.isSuccess && !this.cancelled;
        }

        public SyncCompletedEventArgs WaitResult()
        {
            return WaitResult(Timeout.Infinite);
        }

        /// <summary>
        /// Waits for the task and gives its completion, or a timeout result when it is still
        /// running.
        /// </summary>
        public SyncCompletedEventArgs WaitResult(int millisecondsTimeout)
        {
            WaitDone(millisecondsTimeout);
            SyncCompletedEventArgs e = this.completedArgs;
            if (e == null)
                e = new SyncCompletedEventArgs(this, this.userState, null, null, SyncResult.Timeout, this.errorCode, this.errorText, null);
            return e;
        }

        public virtual bool IsDummyTask()
        {
            return false;
        }
        #endregion

        #region progress and steps
        /// <summary>
        /// Reports the percent done (0 to 100).
        /// </summary>
        /// <summary>
        /// Reports the percent done, rounded to a whole percent.
        /// </summary>
        public void OnProgress(double percent)
        {
            OnProgress((int)Math.Round(percent));
        }

        public virtual void OnProgress(int percent)
        {
            if (percent < 0)
                percent = 0;
            else if (percent > 100)
                percent = 100;
            OnProgress(new CancelableProgressChangedEventArgs(percent, this.userState));
        }

        /// <summary>
        /// Reports the percent done with a state of the progress (handed to the handlers).
        /// </summary>
        public void OnProgress(int percent, object progressState)
        {
            if (percent < 0)
                percent = 0;
            else if (percent > 100)
                percent = 100;
            OnProgress(new CancelableProgressChangedEventArgs(percent, progressState));
        }

        protected virtual void OnProgress(ProgressChangedEventArgs e)
        {
            this.lastPercent = e.ProgressPercentage;
            IProgressChangedEventArgs pe = e as IProgressChangedEventArgs;
            if (pe != null)
                OnAsyncProgress(pe);
            ProgressChangedEventHandler handler = this.progressChanged;
            if (handler != null)
                handler(this, e);
            if (pe != null && pe.Cancel)
                Cancel();
        }

        /// <summary>
        /// Called for each progress before ProgressChanged is raised.
        /// </summary>
        protected virtual void OnAsyncProgress(IProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Raises StepChanged.
        /// </summary>
        protected virtual void OnStepChanged(IAsyncTaskStepEventArgs e)
        {
            IAsyncTaskStepEventHandler handler = this.stepChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Reports a step the task is entering. Returns false when a listener cancelled it; the
        /// task is then cancelled.
        /// </summary>
        public bool OnStepChanging(string name, object value)
        {
            return OnStepChanging(name, value, null);
        }

        public bool OnStepChanging(string name, object value, object userValue)
        {
            AsyncTaskStepEventArgs e = new AsyncTaskStepEventArgs(this, this as IAsyncTaskExecution, name, value, TaskCompletedStatus.Succeeded, userValue);
            OnStepChanged(e);
            if (e.Cancel)
            {
                Cancel();
                return false;
            }
            return !this.cancelled;
        }

        /// <summary>
        /// Reports a step that ended with the given status.
        /// </summary>
        protected void OnStepChanged(string name, object value, TaskCompletedStatus status)
        {
            OnStepChanged(new AsyncTaskStepEventArgs(this, this as IAsyncTaskExecution, name, value, status));
        }

        protected void OnStepChanged(string name, object value)
        {
            OnStepChanged(name, value, TaskCompletedStatus.Succeeded);
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
                return;
            this.disposed = true;
            if (disposing && this.state == AsyncTaskState.Running)
                Cancel();
        }
        #endregion

        public override string ToString()
        {
            return String.IsNullOrEmpty(this.name) ? GetType().Name : this.name;
        }
    }
}
