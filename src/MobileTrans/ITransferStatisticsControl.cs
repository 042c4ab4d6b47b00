/*
 * Contract for a statistics view bound to a device and an opposite device: it resets or loads
 * counts, raises DeviceStateLoaded, and builds transfer parameters.
 */
using System;

using ZALRELIN.Device;

namespace MobileTrans
{
    interface ITransferStatisticsControl
    {
        IMobileDevice Device { get; set; }
        IMobileDevice OppositeDevice { get; set; }
        event EventHandler DeviceStateLoaded;
        bool StatLoaded { get; }
        void ResetStatisticsInfo(bool forced);
        void LoadStatisticsInfo(IMobileDevice destDevice, bool forceReload);
        void CBSDataCollectTransInfo(MobileTrans.UI.TransMode currentMode); 
        TransferParam GetTransferParam();
        bool HaveCopy { get; }
        bool CanCopyContacts { get; }
        void SetTransferContentChecked(MobileTrans.UI.TransferContent content, bool bChecked);
    }
}
