/*
 * Carries the settings for a transfer and the data for a change of device. TransferParam holds one
 * flag per kind of content, plus a clean-before flag, all false by default; ChangeDeviceEventArgs
 * exposes the previous and new device.
 */
using System;
using ZALRELIN.Device;

namespace MobileTrans
{
    public class TransferParam
    {
        public bool ContactNeedTransfer = false;
        public bool CalendarNeedTransfer = false;
        public bool SMSNeedTransfer = false;
        public bool CallLogNeedTransfer = false;
        public bool AppNeedTransfer = false;
        public bool PhotoNeedTransfer = false;
        public bool MusicNeedTransfer = false;
        public bool VideoNeedTransfer = false;
        /// <summary>
        /// Names no content kind, unlike the flags above; it stays off unless set.
        /// </summary>
        public bool CleanBeforeTransfer = false;
    }
    
    public class ChangeDeviceEventArgs : EventArgs
    {
        public ChangeDeviceEventArgs(IMobileDevice oldDevice, IMobileDevice newDevice)
        {
            this.oldDevice = oldDevice;
            this.newDevice = newDevice;
        }

        /// <summary>
        /// Assigned only in the constructor, with no setters, so both devices stay fixed for the
        /// event's life.
        /// </summary>
        private IMobileDevice oldDevice = null;
        private IMobileDevice newDevice = null;
        public IMobileDevice OldDeivice
        {
            get { return oldDevice; }
        }

        public IMobileDevice NewDeice
        {
            get { return newDevice; }
        }
    }
}
