using System;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// The short forms of the content-task calls (no completion handler) the device-wide load,
    /// check and prepare tasks use.
    /// </summary>
    internal static class TransferExtensions
    {
        public static IAsyncTask CheckLoad(this IContentTransferTask task, ExpectTaskState expectState, bool beforeAll, PurposeOfPrepareLoad purpose)
        {
            return task.CheckLoad(expectState, beforeAll, purpose, null, null);
        }

        public static IAsyncTask CheckSave(this IContentTransferTask task, ExpectTaskState expectState, bool beforeAll)
        {
            return task.CheckSave(expectState, beforeAll, null, null);
        }

        public static IAsyncTask PrepareSave(this IContentTransferTask task, ExpectTaskState expectState, bool beforeAll)
        {
            return task.PrepareSave(expectState, beforeAll, null, null);
        }

        public static IAsyncTask LoadContent(this IContentTransferTask task, SyncLoadKind loadKind, MobileResLoadWay loadWay)
        {
            return task.LoadContent(loadKind, loadWay, null, null);
        }

        public static IAsyncTask LoadCount(this IContentTransferTask task, SyncLoadKind loadKind, MobileResLoadWay loadWay)
        {
            return task.LoadCount(loadKind, loadWay, null, null);
        }

        /// <summary>
        /// The time the content task still needs; TimeSpan.MaxValue when it cannot tell.
        /// </summary>
        public static TimeSpan EstimatingRemainingTime(this IContentTransferTask task)
        {
            AsyncTask asyncTask = task as AsyncTask;
            return asyncTask == null ? TimeSpan.MaxValue : asyncTask.EstimatingRemainingTime();
        }
    }
}
