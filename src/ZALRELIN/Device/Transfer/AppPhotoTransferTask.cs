/*
 * Transfers app photos by reusing the app document transfer, with the AppPhotos content type and a
 * localized task name.
 */
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Connection.Device;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    public class AppPhotoTransferTask : AppDocumentTransferTask
    {
        public AppPhotoTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, System.Collections.ICollection transferApps,
            TransferOptions options, SyncCompletedHandler completed, object userState)
            : base(sourceDevice, destDevice, transferApps, TransferContentType.AppPhotos, options, completed, userState)
        {
            Name = ML.GetText("INF_TranferAppPhotos", "App Photos");
        }

        /// <summary>
        /// Passes a null app collection, leaving the base to decide which apps to transfer.
        /// </summary>
        public AppPhotoTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, TransferOptions options,
            SyncCompletedHandler completed, object userState)
            : this(sourceDevice, destDevice, null as System.Collections.ICollection, options, completed, userState) { }
       
    }
}
