using System;
using System.Collections;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// A content transfer that copies files (media, app data, wallpapers): its items differ in
    /// size, so the progress and the remaining time go by bytes rather than by item count.
    /// </summary>
    public abstract class FileContentTransferTask : ContentTransferTask
    {
        protected FileContentTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, ICollection transferItems,
            TransferContentType contentType, TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferItems, contentType, options, completed, userState)
        {
            this.estimatingMode = ContentEstimatingMode.Size;
        }
    }
}
