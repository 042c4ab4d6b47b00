/*
 * Wraps an async work callback and can report completion either through the usual sync handler or
 * through a per-item handler tagged with a sync action. The item constructor gives the base class
 * a null handler and keeps its own; OnCompleted wraps the result with the action, calls the item
 * handler, then runs the base completion.
 */
using System;

using ZALRELIN.Device;
namespace ZALRELIN.Device.Symbian
{
    /// <summary>
    /// Summary description for SymbianTask.
    /// </summary>
    internal class SymbianTask : AsyncTask
    {
        private SyncItemAction action;
        private SyncItemCompletedHandler itemCompletedHandler;
        public SymbianTask(SyncItemAction action, AsyncTaskWorkCallback taskMethod, object workUserState, SyncItemCompletedHandler completed, object userState)
            : base(taskMethod, workUserState, null, userState)
        {
            this.action = action;
            this.itemCompletedHandler = completed;
        }
        /// <summary>
        /// Here action keeps its default and no item handler is set, so OnCompleted only does the
        /// base completion.
        /// </summary>
        public SymbianTask(AsyncTaskWorkCallback workProc, object workUserState, SyncCompletedHandler completed, object userState)
            : base(workProc, workUserState, completed, userState)
        {
        }
        #region AsyncCompleted
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            SyncItemCompletedHandler itemCompleted = this.itemCompletedHandler;
            if (itemCompleted != null)
            {
                SyncItemCompletedEventArgs eventArgs = new SyncItemCompletedEventArgs(e, this.action);
                itemCompleted(this, eventArgs);
            }

            base.OnCompleted(e);
        }
        #endregion

        #region Properties
        public SyncItemAction Action
        {
            get
            {
                return action;
            }
        }
        #endregion
    }
}
