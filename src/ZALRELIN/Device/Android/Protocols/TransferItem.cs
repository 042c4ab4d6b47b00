using ZALRELIN.Device.Android.Protocols;

namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// The base class for one transfer. It records the device, plus the device's session manager as
    /// it was at construction time.
    /// </summary>
    internal class TransferItem : AsyncTask
    {
        protected AndroidDevice device;
        protected SessionManager sessionMgr;

        public TransferItem(AndroidDevice device, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.sessionMgr = device.SessionMgr;
        }

        public void Failed()
        {
            // This only marks the item as failed. It does not stop or cancel a transfer that is in
            // progress.
            this.IsSuccess = false;
        }

        public AndroidDevice Device
        {
            get
            {
                return device;
            }
        }

        public SessionManager SessionMgr
        {
            get
            {
                return sessionMgr;
            }
        }

        public Session CommandSession
        {
            get
            {
                // The command session is read on every access, so it follows the manager's current
                // session instead of keeping one from construction.
                return sessionMgr.Session;
            }
        }
    }
}
