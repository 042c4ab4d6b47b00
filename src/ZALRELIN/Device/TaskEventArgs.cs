using System;
using System.ComponentModel;

namespace ZALRELIN.Device
{
    public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);

    public delegate void SyncItemCompletedHandler(object sender, SyncItemCompletedEventArgs e);

    public delegate void SyncPageReadHandler(object sender, SyncPageReadEventArgs e);

    public delegate void IAsyncTaskStepEventHandler(object sender, IAsyncTaskStepEventArgs e);

    public delegate void AsyncTaskReadLineEventHandler(object sender, AsyncTaskReadLineEventArgs e);

    /// <summary>
    /// Work of a task built from a callback: returns true when the work succeeded.
    /// </summary>
    public delegate bool AsyncTaskWorkCallback(AsyncTask task, object workUserState);

    public delegate bool AsyncTaskFunc(AsyncTask task);

    public delegate bool AsyncTaskFunc<T>(AsyncTask task, T arg);

    public delegate bool AsyncTaskFunc<T1, T2>(AsyncTask task, T1 arg1, T2 arg2);

    public delegate bool AsyncTaskFunc<T1, T2, T3>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3);

    public delegate bool AsyncTaskFunc<T1, T2, T3, T4>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4);

    /// <summary>
    /// The end of a task: its result, error and the object it worked on.
    /// </summary>
    public interface IAsyncTaskCompletedEventArgs
    {
        IAsyncTask Task { get; }
        object Result { get; }
        SyncResult SyncResult { get; }
        TaskCompletedStatus Status { get; }
        int ErrorCode { get; }
        string ErrorText { get; }
        Exception Error { get; }
        object UserState { get; }
    }

    /// <summary>
    /// Arguments of SyncCompletedHandler.
    /// </summary>
    public class SyncCompletedEventArgs : AsyncCompletedEventArgs, IAsyncTaskCompletedEventArgs
    {
        private IAsyncTask task;
        private object syncObject;
        private object response;
        private SyncResult result;
        private int errorCode;
        private string errorText;

        public SyncCompletedEventArgs(object userState, SyncResult result, int errorCode, string errorText)
            : this(null, userState, null, null, result, errorCode, errorText, null)
        {
        }

        public SyncCompletedEventArgs(object userState, object syncObject, SyncResult result, int errorCode, string errorText)
            : this(null, userState, syncObject, null, result, errorCode, errorText, null)
        {
        }

        public SyncCompletedEventArgs(object userState, object syncObject, SyncResult result, int errorCode, string errorText, Exception error)
            : this(null, userState, syncObject, null, result, errorCode, errorText, error)
        {
        }

        public SyncCompletedEventArgs(IAsyncTask task, object userState, SyncResult result, int errorCode, string errorText, Exception error)
            : this(task, userState, null, null, result, errorCode, errorText, error)
        {
        }

        public SyncCompletedEventArgs(IAsyncTask task, object userState, object syncObject, object response,
            SyncResult result, int errorCode, string errorText, Exception error)
            : base(error, result == SyncResult.Cancelled, userState)
        {
            this.task = task;
            this.syncObject = syncObject;
            this.response = response;
            this.result = result;
            this.errorCode = errorCode;
            this.errorText = errorText ?? String.Empty;
        }

        /// <summary>
        /// As above, the outcome given as a task status.
        /// </summary>
        public SyncCompletedEventArgs(IAsyncTask task, object userState, object syncObject, object response,
            TaskCompletedStatus status, int errorCode, string errorText, Exception error)
            : this(task, userState, syncObject, response, ToSyncResult(status), errorCode, errorText, error)
        {
        }

        /// <summary>
        /// The outcome a task status stands for.
        /// </summary>
        public static SyncResult ToSyncResult(TaskCompletedStatus status)
        {
            switch (status)
            {
                case TaskCompletedStatus.Succeeded:
                    return SyncResult.Success;
                case TaskCompletedStatus.Failed:
                    return SyncResult.Failed;
                case TaskCompletedStatus.Error:
                    return SyncResult.Exception;
                case TaskCompletedStatus.Cancelled:
                    return SyncResult.Cancelled;
                case TaskCompletedStatus.TimeOut:
                    return SyncResult.Timeout;
                default:
                    return SyncResult.None;
            }
        }

        protected SyncCompletedEventArgs(SyncCompletedEventArgs e)
            : this(e.task, e.UserState, e.syncObject, e.response, e.result, e.errorCode, e.errorText, e.Error)
        {
        }

        public IAsyncTask Task { get { return this.task; } }

        /// <summary>
        /// How long the task worked; zero when the arguments come from no task.
        /// </summary>
        public TimeSpan ElapsedTime { get { return this.task == null ? TimeSpan.Zero : this.task.WorkingTime; } }

        public object SyncObject { get { return this.syncObject; } }

        public object Response { get { return this.response; } }

        public SyncResult Result { get { return this.result; } }

        public SyncResult SyncResult { get { return this.result; } }

        /// <summary>
        /// For a task's completion: what the task produced (its Result).
        /// </summary>
        object IAsyncTaskCompletedEventArgs.Result { get { return this.syncObject; } }

        public bool IsSuccess { get { return this.result == SyncResult.Success; } }

        public bool IsSuccessCompleted { get { return this.IsSuccess; } }

        public int ErrorCode { get { return this.errorCode; } }

        public string ErrorText { get { return this.errorText; } }

        public TaskCompletedStatus Status
        {
            get
            {
                switch (this.result)
                {
                    case SyncResult.Success:
                        return TaskCompletedStatus.Succeeded;
                    case SyncResult.Cancelled:
                        return TaskCompletedStatus.Cancelled;
                    case SyncResult.Timeout:
                        return TaskCompletedStatus.TimeOut;
                    case SyncResult.Exception:
                        return TaskCompletedStatus.Error;
                    case SyncResult.None:
                        return TaskCompletedStatus.None;
                    default:
                        return TaskCompletedStatus.Failed;
                }
            }
        }
    }

    /// <summary>
    /// Arguments of SyncItemCompletedHandler: a completion that also names the action done on
    /// the item.
    /// </summary>
    public class SyncItemCompletedEventArgs : SyncCompletedEventArgs
    {
        private SyncItemAction action;

        public SyncItemCompletedEventArgs(object userState, object syncObject, SyncResult result, int errorCode, string errorText)
            : base(userState, syncObject, result, errorCode, errorText)
        {
        }

        public SyncItemCompletedEventArgs(object userState, object syncObject, SyncResult result, int errorCode, string errorText, SyncItemAction action)
            : base(userState, syncObject, result, errorCode, errorText)
        {
            this.action = action;
        }

        public SyncItemCompletedEventArgs(IAsyncTask task, object userState, object syncObject, object response,
            SyncResult result, int errorCode, string errorText, Exception error, SyncItemAction action)
            : base(task, userState, syncObject, response, result, errorCode, errorText, error)
        {
            this.action = action;
        }

        public SyncItemCompletedEventArgs(IAsyncTask task, object userState, object syncObject, object response,
            TaskCompletedStatus status, int errorCode, string errorText, Exception error, SyncItemAction action)
            : base(task, userState, syncObject, response, status, errorCode, errorText, error)
        {
            this.action = action;
        }

        public SyncItemCompletedEventArgs(SyncCompletedEventArgs e, SyncItemAction action)
            : base(e)
        {
            this.action = action;
        }

        public SyncItemAction Action { get { return this.action; } }
    }

    /// <summary>
    /// One page of a paged read.
    /// </summary>
    public class SyncPageReadEventArgs : EventArgs
    {
        private int pageIndex;
        private int pageCount;
        private int pageSize;
        private int total;
        private System.Collections.IList pageItems;

        public SyncPageReadEventArgs(int pageIndex, int pageCount, int pageSize, int total, System.Collections.IList pageItems)
        {
            this.pageIndex = pageIndex;
            this.pageCount = pageCount;
            this.pageSize = pageSize;
            this.total = total;
            this.pageItems = pageItems;
        }

        /// <summary>
        /// As above, the page's items given as a collection (kept as a list).
        /// </summary>
        public SyncPageReadEventArgs(int pageIndex, int pageCount, int pageSize, int total, System.Collections.ICollection pageItems)
            : this(pageIndex, pageCount, pageSize, total, pageItems == null ? null : (pageItems as System.Collections.IList ?? new System.Collections.ArrayList(pageItems)))
        {
        }

        public int PageIndex { get { return this.pageIndex; } }
        public int PageCount { get { return this.pageCount; } }
        public int PageSize { get { return this.pageSize; } }
        public int Total { get { return this.total; } }
        public System.Collections.IList PageItems { get { return this.pageItems; } }
        public bool IsLastPage { get { return this.pageIndex >= this.pageCount - 1; } }
    }

    /// <summary>
    /// Progress with a finer percentage and a time estimate.
    /// </summary>
    public interface IProgressChangedEventArgs
    {
        int ProgressPercentage { get; }
        double HiProgressPercentage { get; }
        object UserState { get; }
        bool Cancel { get; set; }
    }

    /// <summary>
    /// Progress that a listener can answer with Cancel, and that carries the time worked and
    /// the time still expected (TimeSpan.MaxValue when unknown).
    /// </summary>
    public class CancelableProgressChangedEventArgs : ProgressChangedEventArgs, IProgressChangedEventArgs
    {
        private double hiPercent;
        private TimeSpan workingTime;
        private TimeSpan remainingTime;
        private bool cancel;

        public CancelableProgressChangedEventArgs(int progressPercentage, object userState)
            : this(progressPercentage, userState, TimeSpan.Zero, TimeSpan.MaxValue)
        {
        }

        public CancelableProgressChangedEventArgs(double progressPercentage, object userState)
            : this(progressPercentage, userState, TimeSpan.Zero, TimeSpan.MaxValue)
        {
        }

        public CancelableProgressChangedEventArgs(double progressPercentage, TimeSpan workingTime, TimeSpan remainingTime)
            : this(progressPercentage, null, workingTime, remainingTime)
        {
        }

        public CancelableProgressChangedEventArgs(double progressPercentage, object userState, TimeSpan workingTime, TimeSpan remainingTime)
            : base(ToPercent(progressPercentage), userState)
        {
            this.hiPercent = progressPercentage;
            this.workingTime = workingTime;
            this.remainingTime = remainingTime;
        }

        private static int ToPercent(double percent)
        {
            if (double.IsNaN(percent) || percent < 0)
                return 0;
            if (percent > 100)
                return 100;
            return (int)percent;
        }

        public double HiProgressPercentage { get { return this.hiPercent; } }

        public TimeSpan WorkingTime { get { return this.workingTime; } }

        public TimeSpan RemainingTime { get { return this.remainingTime; } }

        public bool Cancel
        {
            get { return this.cancel; }
            set { this.cancel = value; }
        }
    }

    /// <summary>
    /// A step of a task: a name, a value (TaskStep or a caller's own enum) and the status it
    /// reached. Listeners answer through Cancel, Handled and UserValue.
    /// </summary>
    public interface IAsyncTaskStepEventArgs
    {
        IAsyncTask Task { get; }
        IAsyncTaskExecution ParentTask { get; }
        string Name { get; set; }
        object Value { get; }
        string ValueName { get; }
        TaskCompletedStatus Status { get; }
        object UserValue { get; set; }
        bool Cancel { get; set; }
        bool Handled { get; set; }
    }

    public class AsyncTaskStepEventArgs : EventArgs, IAsyncTaskStepEventArgs
    {
        private IAsyncTask task;
        private IAsyncTaskExecution parentTask;
        private string name;
        private object value;
        private TaskCompletedStatus status;
        private object userValue;
        private bool cancel;
        private bool handled;

        public AsyncTaskStepEventArgs(IAsyncTask task, IAsyncTaskExecution parentTask, string name, object value)
            : this(task, parentTask, name, value, TaskCompletedStatus.Succeeded, null)
        {
        }

        public AsyncTaskStepEventArgs(IAsyncTask task, IAsyncTaskExecution parentTask, string name, object value, TaskCompletedStatus status)
            : this(task, parentTask, name, value, status, null)
        {
        }

        public AsyncTaskStepEventArgs(IAsyncTask task, IAsyncTaskExecution parentTask, string name, object value, TaskCompletedStatus status, object userValue)
        {
            this.task = task;
            this.parentTask = parentTask;
            this.name = name ?? String.Empty;
            this.value = value;
            this.status = status;
            this.userValue = userValue;
        }

        public IAsyncTask Task { get { return this.task; } }

        public IAsyncTaskExecution ParentTask { get { return this.parentTask; } }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public object Value { get { return this.value; } }

        public string ValueName { get { return this.value == null ? String.Empty : this.value.ToString(); } }

        public TaskCompletedStatus Status { get { return this.status; } }

        public object UserValue
        {
            get { return this.userValue; }
            set { this.userValue = value; }
        }

        public bool Cancel
        {
            get { return this.cancel; }
            set { this.cancel = value; }
        }

        public bool Handled
        {
            get { return this.handled; }
            set { this.handled = value; }
        }
    }

    /// <summary>
    /// A line of output read by a task.
    /// </summary>
    public class AsyncTaskReadLineEventArgs : EventArgs
    {
        private IAsyncTask task;
        private string line;

        public AsyncTaskReadLineEventArgs(IAsyncTask task, string line)
        {
            this.task = task;
            this.line = line;
        }

        public IAsyncTask Task { get { return this.task; } }

        /// <summary>
        /// The line read.
        /// </summary>
        public string Result { get { return this.line; } }
    }
}
