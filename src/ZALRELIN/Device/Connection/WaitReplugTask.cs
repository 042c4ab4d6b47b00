/*
 * Waits, as an async task, for a USB device to be plugged back in. While waiting it blocks several
 * kinds of connection events. A Plugged event completes the task with true. A Losted event starts
 * a one-shot 20-second timer that completes the task with false unless a replug arrives first.
 */
using System;

namespace ZALRELIN.Device.Connection
{
    class WaitReplugTask : AsyncTask
    {
        private USBDeviceConnection connection;
        private bool isLosted;
        private System.Threading.Timer lostTimer;

        public WaitReplugTask(USBDeviceConnection connection)
        {
            this.connection = connection;
        }

        protected override bool OnWork(object workUserState)
        {
            DeviceNodeInfo nodeInfo = connection.DeviceInfo.DeviceNode;
            // Starts as lost if the node already reports a Hub connection status; IsLosted exposes
            // this flag.
            this.isLosted = nodeInfo.ConnectionStatus == USBConnectionStatus.Hub;

            connection.Plugged += new EventHandler(OnPlugged);
            connection.Losted += new EventHandler(OnLosted);
            connection.BeginPreventEvents(PreventingEvents.Device | PreventingEvents.Volume | PreventingEvents.ABMInterrupt |
                PreventingEvents.ADBInterrupt | PreventingEvents.DriverSetup | PreventingEvents.CloudDriverSetup);
            try
            {
                // Blocks until one of the handlers below fires completion.
                return base.WaitDone();
            }
            finally
            {
                // Removing a freshly created delegate works because delegate equality compares
                // target and method.
                connection.Plugged -= new EventHandler(OnPlugged);
                connection.Losted -= new EventHandler(OnLosted);

                connection.EndPreventEvents(true);

                if (this.lostTimer != null)
                {
                    this.lostTimer.Dispose();
                    this.lostTimer = null;
                }
            }
        }

        private void OnLostTimeout(object state)
        {
            base.FireCompleted(false);
        }

        private void OnPlugged(object sender, EventArgs e)
        {
            base.FireCompleted(true);
        }

        private void OnLosted(object sender, EventArgs e)
        {
            this.isLosted = true;
            // Only the first Losted event creates the timer, so repeated losses do not push the
            // 20-second deadline back.
            if (this.lostTimer == null)
                this.lostTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnLostTimeout), null, 20000, System.Threading.Timeout.Infinite);
        }

        public bool IsLosted { get { return this.isLosted; } }
    }
}
