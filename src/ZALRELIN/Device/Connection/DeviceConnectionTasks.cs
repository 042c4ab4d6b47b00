using System;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// Short forms of the connection's task factories, for tasks run as children of another task
    /// (which report through their parent, so they take no completed handler).
    /// </summary>
    public static class DeviceConnectionTasks
    {
        /// <summary>
        /// The task that waits until the device reaches the state.
        /// </summary>
        public static AsyncTask GetWaitReadyTask(this DeviceConnection connection, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            return connection.GetWaitReadyTask(expectState, wndOwner, options, null, null);
        }
    }
}
