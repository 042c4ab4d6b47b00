using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Tests
{
    public class TaskFrameworkTests
    {
        private class FailingTask : AsyncTask
        {
            public FailingTask(SyncCompletedHandler completed)
                : base(completed, null)
            {
            }

            protected override bool OnWork(object workUserState)
            {
                throw new InvalidOperationException("disk full");
            }
        }

        private class LoopTask : AsyncTask
        {
            public int Rounds;

            protected override bool OnWork(object workUserState)
            {
                while (Sleep(20))
                    Rounds++;
                return true;
            }
        }

        [Fact]
        public void TaskCompletesWithItsResultAndProgress()
        {
            SyncCompletedEventArgs args = null;
            int lastPercent = -1;
            AsyncTask task = AsyncTask.NewTask<int>("sum", (t, n) => { t.Result = n * 2; return true; }, 21,
                (s, e) => args = e, "state");
            task.ProgressChanged += (s, e) => lastPercent = e.ProgressPercentage;
            task.Start();

            Assert.True(task.WaitDone(5000));
            Assert.True(task.IsCompleted);
            Assert.Equal(42, task.Result);
            Assert.Equal(SyncResult.Success, args.Result);
            Assert.Equal("state", args.UserState);
            Assert.Same(task, args.Task);
            Assert.Equal(100, lastPercent);
        }

        [Fact]
        public void TaskFailsWithItsError()
        {
            SyncCompletedEventArgs args = null;
            FailingTask task = new FailingTask((s, e) => args = e);
            task.Start();

            Assert.False(task.WaitDone(5000));
            Assert.True(task.IsCompleted);
            Assert.False(task.IsSuccess);
            Assert.Equal(SyncResult.Exception, args.Result);
            Assert.IsType<InvalidOperationException>(args.Error);
            Assert.Equal("disk full", args.ErrorText);
        }

        [Fact]
        public void CancelStopsTheWorkAndReportsCancelled()
        {
            SyncCompletedEventArgs args = null;
            LoopTask task = new LoopTask();
            task.Completed += (s, e) => args = e;
            task.Start();
            Thread.Sleep(100);
            task.Cancel();

            Assert.False(task.WaitDone(5000));
            Assert.True(task.IsCompleted);
            Assert.True(task.IsCancelled);
            Assert.Equal(SyncResult.Cancelled, args.Result);
            Assert.True(args.Cancelled);
        }

        [Fact]
        public void MultiTaskRunsChildrenInOrderAndCountsThem()
        {
            List<string> order = new List<string>();
            List<SyncItemAction> items = new List<SyncItemAction>();
            SyncCompletedEventArgs args = null;
            MultiAsyncTask multi = new MultiAsyncTask(null, (s, e) => args = e, (s, e) => items.Add(e.Action), null);
            multi.Add(AsyncTask.NewTask<string>("a", (t, n) => { Thread.Sleep(50); lock (order) order.Add(n); return true; }, "a"));
            multi.Add(AsyncTask.NewTask<string>("b", (t, n) => { lock (order) order.Add(n); return false; }, "b"));
            multi.Add(new DummyAsyncTask(true));
            multi.Start();

            Assert.False(multi.WaitDone(5000));
            Assert.Equal(new[] { "a", "b" }, order.ToArray());
            Assert.Equal(2, multi.SucceededCount);
            Assert.Equal(1, multi.FailuredCount);
            Assert.Equal(3, items.Count);
            Assert.Equal(SyncResult.Failed, args.Result);
        }

        [Fact]
        public void CancellingTheParentCancelsTheRunningChild()
        {
            LoopTask child = new LoopTask();
            AsyncTask parent = AsyncTask.NewTask("parent", t => t.ExecuteTask(child, 0.5));
            parent.Start();
            for (int i = 0; i < 500 && child.Rounds == 0; i++)
                Thread.Sleep(10);
            parent.Cancel();

            Assert.False(parent.WaitDone(5000));
            Assert.True(child.WaitDone(5000) == false && child.IsCancelled);
        }

        [Fact]
        public void ParentGetsTheSuccessOfAChildStillInItsCompletedHandler()
        {
            // The child's handler (as an app copy's, which deletes the package) outlasts the
            // parent's 100 ms wait steps.
            AsyncTask child = AsyncTask.NewTask("child", t => true, (s, e) => Thread.Sleep(300));
            AsyncTask parent = AsyncTask.NewTask("parent", t => t.ExecuteTask(child, 0.5));
            parent.Start();

            Assert.True(parent.WaitDone(5000));
        }

        [Fact]
        public void WaitingTaskEndsWhenFiredFromOutside()
        {
            WaitAsyncTask wait = new WaitAsyncTask();
            wait.Start();
            Assert.False(wait.WaitDone(100));
            Assert.False(wait.IsCompleted);

            ThreadPool.QueueUserWorkItem(_ => wait.FireCompleted(true));
            Assert.True(wait.WaitDone(5000));
            Assert.True(wait.WaitResult(0).IsSuccess);
        }

        [Fact]
        public void SchedulerRunsOneTaskAtATimeInOrder()
        {
            SingleAsyncTaskScheduler scheduler = new SingleAsyncTaskScheduler();
            int running = 0, maxRunning = 0;
            List<int> order = new List<int>();
            List<AsyncTask> tasks = new List<AsyncTask>();
            for (int i = 0; i < 4; i++)
            {
                AsyncTask task = AsyncTask.NewTask<int>("t" + i, (t, n) =>
                {
                    int now = Interlocked.Increment(ref running);
                    lock (order) { order.Add(n); maxRunning = Math.Max(maxRunning, now); }
                    Thread.Sleep(30);
                    Interlocked.Decrement(ref running);
                    return true;
                }, i);
                scheduler.Add(task);
                tasks.Add(task);
            }
            for (int i = tasks.Count - 1; i >= 0; i--)
                tasks[i].Start();

            Assert.True(scheduler.WaitDone(5000));
            Assert.Equal(new[] { 0, 1, 2, 3 }, order.ToArray());
            Assert.Equal(1, maxRunning);
        }
    }
}
