using System;
using System.ComponentModel;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The completion event of a task.
    /// </summary>
    public interface ISyncTaskEvents
    {
        event SyncCompletedHandler Completed;
        event ProgressChangedEventHandler ProgressChanged;
    }

    /// <summary>
    /// The step event of a task.
    /// </summary>
    public interface IAsyncTaskEvents
    {
        event IAsyncTaskStepEventHandler StepChanged;
    }

    /// <summary>
    /// What a holder of a task can do with it: start, cancel and wait.
    /// </summary>
    public interface IAsyncTaskControl : IDisposable
    {
        string Name { get; }
        object UserState { get; }
        AsyncTaskState State { get; }
        bool IsCompleted { get; }
        bool IsCancelled { get; }
        bool IsCanceled { get; }
        bool IsSuccess { get; }
        int ErrorCode { get; }
        string ErrorText { get; }
        object Result { get; }
        int LastPercent { get; }
        TimeSpan WorkingTime { get; }
        /// <summary>
        /// The task that runs this one as its child (ExecuteTask), or null.
        /// </summary>
        IAsyncTaskExecution ParentTask { get; }

        void Start();
        IAsyncTask Start(ExpectTaskState expectState);
        void Cancel();
        bool WaitDone();
        bool WaitDone(int millisecondsTimeout);
        SyncCompletedEventArgs WaitResult();
        SyncCompletedEventArgs WaitResult(int millisecondsTimeout);
        bool IsDummyTask();
    }

    /// <summary>
    /// A task: started once, cancelled, waited for, and reporting progress, steps and its end.
    /// </summary>
    public interface IAsyncTask : IAsyncTaskControl, ISyncTaskEvents, IAsyncTaskEvents
    {
        /// <summary>
        /// Neither cancelled nor completed: the work may go on.
        /// </summary>
        bool CanContinue { get; }
        void AddCompleteEvent(SyncCompletedHandler completed, object userState);
        void RemoveCompleteEvent(SyncCompletedHandler completed);
        void FireCompleted(bool success);
        void FireCompleted(SyncCompletedEventArgs e);
    }

    /// <summary>
    /// A task as seen from inside its own work: it runs child tasks, reports steps and sleeps
    /// while watching for cancel.
    /// </summary>
    public interface IAsyncTaskExecution : IAsyncTask
    {
        bool CanContinue { get; }
        bool ExecuteTask(IAsyncTask task);
        bool ExecuteTask(IAsyncTask task, double weight);
        bool ExecuteTask(IAsyncTask task, string name, object stepValue, double weight);
        bool WaitTaskDone(IAsyncTask task);
        bool WaitTaskDone(IAsyncTask task, int millisecondsTimeout);
        bool OnStepChanging(string name, object value);
        bool OnStepChanging(string name, object value, object userValue);
        void OnStepChanged(double weight);
        void OnStepChanged(int percent, double weight);
        void OnProgress(int percent);
        bool Sleep(int millisecondsTimeout);
    }

    /// <summary>
    /// A task whose work takes part in a transaction (its writes are committed together).
    /// </summary>
    public interface ITransactionAsyncTask : IAsyncTask
    {
    }

    /// <summary>
    /// A task that a scheduler runs in its turn.
    /// </summary>
    public interface ISchedulableAsyncTask : IAsyncTask
    {
        IAsyncTaskScheduler Scheduler { get; set; }
        bool IsStarted { get; }
        bool IsRunning { get; }
        void Execute();
    }

    /// <summary>
    /// A task that runs child tasks and counts how many of them succeeded.
    /// </summary>
    public interface IMultiAsyncTask : IAsyncTask
    {
        int SucceededCount { get; }
        int FailuredCount { get; }
        int UnSucceededCount { get; }
        System.Collections.Generic.IList<IAsyncTask> Tasks { get; }
    }

    /// <summary>
    /// Runs its tasks in the order they were added, a limited number at a time. A task added
    /// here runs once it is started and its turn has come.
    /// </summary>
    public interface IAsyncTaskScheduler
    {
        bool Add(ISchedulableAsyncTask task);
        bool Start(ISchedulableAsyncTask task);
        void Clear();
        int Count { get; }
        bool WaitDone(int millisecondsTimeout);
    }

    public interface IParallelAsyncTaskScheduler : IAsyncTaskScheduler
    {
        int MaxParallelTaskCount { get; set; }
    }

    /// <summary>
    /// A task that reads the lines of a process or a stream and reports each one.
    /// </summary>
    public interface IAsyncReadLineTask : IAsyncTask
    {
        event AsyncTaskReadLineEventHandler NewOutputLine;
    }
}
