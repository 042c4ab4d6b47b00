/*
 * Base for connections that need no physical preparation. The prepare check always reports OK.
 * Connecting runs the subclass's DoConnect inside an AsyncTask, which raises the base class begin,
 * connected and end notifications around it.
 */
using System;

namespace ZALRELIN.Device.Connection
{
    public abstract class VirtualDeviceConnection : DeviceConnection
    {
        public VirtualDeviceConnection(DeviceBaseInfo baseInfo, DeviceConnectionMode mode)
            : base(baseInfo, mode)
        {
        }

        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            return DeviceConnectPrepareStatus.OK;
        }

        public override AsyncTask GetBeginConnectTask(DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options,
            SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate(AsyncTask task, object state)
            {
                bool done = false;
                // Raised before DoConnect and outside the try, so if it throws, neither DoConnect
                // nor the end notification runs.
                base.OnBeginConnected(task);
                try
                {
                    done = this.DoConnect(task, toStatus, wndOwner, options);

                    return done;
                }
                finally
                {
                    // Runs even when DoConnect throws; done then stays false, so only
                    // OnEndConnected fires. The event args carry the current status and the task's
                    // cancel flag.
                    DeviceConnectingEventArgs e = new DeviceConnectingEventArgs(task, this.Status, task.IsCancelled);
                    if (done)
                    {
                        base.OnConnected(e);
                    }

                    base.OnEndConnected(e);
                }
            }, null, completed, userState);
        }

        /// <summary>
        /// Returns true when the connection reached the requested state; only then is OnConnected
        /// raised.
        /// </summary>
        protected abstract bool DoConnect(IAsyncTaskExecution task, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options);
    }
}
