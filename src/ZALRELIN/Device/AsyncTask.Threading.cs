using System;
using System.Threading;

namespace ZALRELIN.Device
{
    public partial class AsyncTask
    {
        /// <summary>
        /// Starts the task on a background thread of its own instead of the thread pool, for work
        /// that runs as long as the program (a listener loop).
        /// </summary>
        public void StartInThread()
        {
            Thread thread = new Thread(delegate ()
            {
                this.runInline = true;
                Start();
            });
            thread.IsBackground = true;
            thread.Name = string.IsNullOrEmpty(Name) ? GetType().Name : Name;
            thread.Start();
        }

        /// <summary>
        /// Cancels this task, its running child and every task it runs under.
        /// </summary>
        public void CancelAll()
        {
            IAsyncTaskControl parent = ParentTask;
            Cancel();
            while (parent != null)
            {
                parent.Cancel();
                parent = parent.ParentTask;
            }
        }
    }
}
