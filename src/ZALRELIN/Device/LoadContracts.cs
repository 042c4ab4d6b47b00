using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Why a transfer asks a source manager to get ready before (or tidy up after) reading it.
    /// </summary>
    public enum PurposeOfPrepareLoad
    {
        Standard = 0,
        /// <summary>
        /// Before the content is loaded (counted or listed).
        /// </summary>
        LoadContent = 1,
        /// <summary>
        /// Before the content is read for the transfer.
        /// </summary>
        ReadContent = 2,
        /// <summary>
        /// After loading, to check what a restore will need.
        /// </summary>
        RestoreCheckLoadContent = 3,
        /// <summary>
        /// After the transfer: put back what the preparation changed.
        /// </summary>
        Cleanup = 4,
        ForRestore = Cleanup,
    }

    /// <summary>
    /// A manager that prepares the device before its content is read (and tidies up after).
    /// </summary>
    public interface IMobilePrepareLoadSync
    {
        /// <summary>
        /// The preparation task, or null when nothing is needed.
        /// </summary>
        IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// Content read page by page.
    /// </summary>
    public interface IMobilePageReadSync : IMobileReadSync
    {
        IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState);
    }
}
