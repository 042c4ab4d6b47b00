/*
 * Runs queued tasks one at a time on a single background worker thread per channel. Start puts a
 * task in the TransferQueue and makes sure the worker exists and is signalled through an
 * AutoResetEvent. The worker drains the queue and records the running task in workingItem, so
 * IsWorking and CancelWorking can see it from other threads. Cancel empties the queue, cancelling
 * each pending task, and then cancels the running one. Dispose sets the terminated flag, wakes the
 * worker, waits for it to exit and closes the event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup {
    public class AsyncChannel : IDisposable {
        private string channelName;
        /// <summary>
        /// Shared between callers and the worker thread; every member takes its own lock.
        /// </summary>
        private TransferQueue queue;
        private Thread workerThread;
        /// <summary>
        /// Created lazily by InitThread. One Set releases one WaitOne in the worker, and a signal
        /// set while the worker is busy stays pending, so the worker checks the queue again after
        /// draining it.
        /// </summary>
        private AutoResetEvent workEvent;
        /// <summary>
        /// Set by the worker only while a task's Start(true) call is running, and null otherwise.
        /// </summary>
        private IAsyncTask workingItem;
        /// <summary>
        /// Checked by both worker loops and never reset, so once disposed the channel runs no more
        /// tasks even if Start is called again.
        /// </summary>
        private bool terminated;

        public AsyncChannel() : this(String.Empty) {
        }

        public AsyncChannel(string channelName) {
            this.channelName = channelName;
            queue = new TransferQueue();
        }

        #region IDisposable Member

        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Order matters. The queue is cleared first so the woken worker finds nothing left to run;
        /// then the worker is signalled and joined; only after that is the event closed, since the
        /// worker waits on it. A second call finds workerThread and workEvent already null and only
        /// clears the queue again. The disposing argument is not consulted.
        /// </summary>
        protected void Dispose(bool disposing) {
            queue.Clear();
            EventWaitHandle waitHandle = workEvent;
            if (workerThread != null) {
                Thread t = workerThread;
                workerThread = null;
                terminated = true;
                if (t.IsAlive) {
                    // Unlock worker thread
                    waitHandle.Set();

                    // wait for thread terminated
                    t.Join();

                    waitHandle.Reset();
                }
            }
            waitHandle = workEvent;
            if (waitHandle != null) {
                workEvent = null;
                waitHandle.Close();
            }
        }

        #endregion

        #region Public Methods

        public void Cancel() {
            // Step 1: Clear the channel's work queue and cancel work
            lock (queue.SyncRoot) {
                // Holding SyncRoot for the whole drain makes Start's Enqueue wait until it ends;
                // Dequeue re-enters the same lock.
                while (queue.Count > 0) {
                    ((BaseAsyncTask)queue.Dequeue()).Cancel();
                }
            }

            // The field is read once, so the null check and the Set use the same reference.
            EventWaitHandle waitHandle = workEvent;
            if (waitHandle != null) {
                // Step 2: Unlock channel worker may blocked
                waitHandle.Set();
            }

            // Step 3: cancelling current working item
            CancelWorking();
        }

        /// <summary>
        /// The task is queued before InitThread, so it is already there when the signal reaches the
        /// worker.
        /// </summary>
        public void Start(AsyncTask item) {
            queue.Enqueue(item);
            InitThread();
        }

        #endregion

        #region Thread Support

        private void InitThread() {
            if (workEvent == null) {
                workEvent = new AutoResetEvent(false);
            }
            // A new worker starts when none exists or the previous one has returned, because
            // ThreadWorkProc clears workerThread on exit. As a background thread it does not keep
            // the process alive.
            if ((workerThread == null) || (!workerThread.IsAlive)) {
                workerThread = new Thread(new ThreadStart(ThreadWorkProc));
                workerThread.Name = channelName;
                workerThread.IsBackground = true;
                workerThread.TrySetApartmentState(ApartmentState.MTA);
                workerThread.Start();
            }
            // Reset followed by Set leaves the event signalled once: a waiting worker is released,
            // or the worker's next WaitOne returns at once.
            workEvent.Reset();
            workEvent.Set();
        }

        private void ThreadWorkProc() {
            try {
                // Wait for an event
                while ((!terminated) && workEvent.WaitOne()) {
                    // The inner loop drains everything queued, including tasks added while it
                    // runs. terminated is checked again before each task, so Dispose stops the
                    // worker after the current task.
                    while ((!terminated) && (queue.Count > 0)) {
                        AsyncTask task = queue.Dequeue();

                        workingItem = task;
                        // An exception from one task is traced and the loop goes on to the next;
                        // finally clears workingItem in that case too.
                        try {
                            task.Start(true);
                        }
                        catch (Exception ex) {
                            System.Diagnostics.Trace.WriteLine(String.Format("Async Channel happend Exception {0}", ex.Message));
                        }
                        finally {
                            workingItem = null;
                        }
                    }
                }
            }
            catch (Exception ex) {
                // An exception escaping the loops, for example from WaitOne, is traced and ends
                // the worker.
                System.Diagnostics.Trace.WriteLine(String.Format("Async Channel happend Exception {0}", ex.Message));
            }
            // Clearing the field lets the next InitThread start a fresh worker.
            workerThread = null;
        }
        #endregion

        /// <summary>
        /// Reference comparison against the task running at the moment of the call; the answer can
        /// change as soon as it returns.
        /// </summary>
        public bool IsWorking(AsyncTask item) {
            return item == workingItem;
        }

        public bool CancelWorking() {
            // workingItem is read once, so the worker clearing it in between cannot make the null
            // check and the Cancel call see different values.
            IAsyncTask working = workingItem;
            if (working != null) {
                working.Cancel();
                // true only reports that a task was running and Cancel was called on it.
                return true;
            }
            return false;
        }

        public TransferQueue Queue {
            get { return queue; }
        }


#pragma warning disable 1591
        /// <summary>
        /// FIFO wrapper in which every member locks root. root is also exposed as SyncRoot, so
        /// callers can hold it across several calls, as Cancel does.
        /// </summary>
        public class TransferQueue : ICollection {
            Queue innerQueue;
            object root;

            public TransferQueue() {
                innerQueue = new Queue();
                // root is captured once from the first inner queue and kept when Remove replaces
                // innerQueue with a rebuilt one, so all members go on locking the same object.
                root = innerQueue.SyncRoot;
            }

            public void Clear() {
                lock (root) {
                    object[] array = innerQueue.ToArray();
                    innerQueue.Clear();
                }
            }

            public object Clone() {
                lock (root) {
                    return innerQueue.Clone();
                }
            }

            /// <summary>
            /// Rebuilds the queue without every entry that is the same reference as obj and keeps
            /// the others in order. For example, removing A from A,B,A leaves B and returns true;
            /// false when nothing matched.
            /// </summary>
            public bool Remove(AsyncTask obj) {
                bool result = false;
                lock (root) {
                    Queue q = new Queue();
                    while (innerQueue.Count > 0) {
                        object t = innerQueue.Dequeue();
                        if (t != obj) {
                            q.Enqueue(t);
                        }
                        else {
                            result = true;
                        }
                    }
                    innerQueue = q;
                }
                return result;
            }

            public bool Contains(AsyncTask obj) {
                lock (root) {
                    return innerQueue.Contains(obj);
                }
            }

            /// <summary>
            /// Throws InvalidOperationException on an empty queue, as Queue.Dequeue does;
            /// ThreadWorkProc and Cancel check Count first.
            /// </summary>
            public AsyncTask Dequeue() {
                lock (root) {
                    return (AsyncTask)innerQueue.Dequeue();
                }
            }

            public void Enqueue(AsyncTask obj) {
                lock (root) {
                    innerQueue.Enqueue(obj);
                }
            }

            public AsyncTask Peek() {
                lock (root) {
                    return (AsyncTask)innerQueue.Peek();
                }
            }

            #region ICollection Members

            public void CopyTo(Array array, int index) {
                lock (root) {
                    innerQueue.CopyTo(array, index);
                }
            }

            #endregion

            #region IEnumerable Members

            public IEnumerator GetEnumerator() {
                lock (root) {
                    return innerQueue.GetEnumerator();
                }
            }

            #endregion

            /// <summary>
            /// 请求列表项数量
            /// </summary>
            public int Count {
                get {
                    lock (root) {
                        return innerQueue.Count;
                    }
                }
            }

            /// <summary>
            /// Reports true because every member locks root.
            /// </summary>
            public bool IsSynchronized {
                get {
                    return true;
                }
            }

            public object SyncRoot {
                get {
                    return root;
                }
            }
        }
#pragma warning restore 1591
    }
}
