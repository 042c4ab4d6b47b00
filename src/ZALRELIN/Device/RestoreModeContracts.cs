using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A device that can be put in restore mode while content is written to it: the phone side is
    /// kept running, and the writes are finished (committed or dropped) when the mode is left.
    /// </summary>
    public interface IMobileRestoreMode
    {
        IMobileRestoreManager RestoreManager { get; }
    }

    /// <summary>
    /// Restore mode of one device.
    /// </summary>
    public interface IMobileRestoreManager
    {
        bool InRestoreMode { get; }
        void EnterRestoreMode();
        /// <summary>
        /// Leaves restore mode at once; commit tells whether the restored content is kept.
        /// </summary>
        void LeaveRestoreMode(bool commit);
        /// <summary>
        /// A task that finishes the restore (commit or not) and then leaves restore mode.
        /// </summary>
        IAsyncTask GetRestoreTask(bool commit, SyncCompletedHandler completed, object userState);
    }

    public static class IMobileRestoreModeHelper
    {
        public static void EnterRestoreMode(this IMobileRestoreMode mode)
        {
            mode.RestoreManager.EnterRestoreMode();
        }

        public static IAsyncTask GetRestoreTask(this IMobileRestoreMode mode, bool commit, SyncCompletedHandler completed, object userState)
        {
            return mode.RestoreManager.GetRestoreTask(commit, completed, userState);
        }
    }

    /// <summary>
    /// A device that can be kept alive (its phone-side service kept running) while a job uses it.
    /// </summary>
    public interface IMobileKeepAliveMode
    {
        IMobileKeepAliveManager KeepAliveManager { get; }
    }

    public interface IMobileKeepAliveManager
    {
        /// <summary>
        /// Starts keeping the device alive until the returned object is disposed.
        /// </summary>
        IMobileKeepAlive Begin();
        bool InKeepAliveMode { get; }
    }

    public interface IMobileKeepAlive : IDisposable
    {
    }

    /// <summary>
    /// A device whose cached content can be marked out of date, so the next read goes to the
    /// device again.
    /// </summary>
    public interface IMobileResetSync
    {
        void Reset();
    }

    /// <summary>
    /// Options of a factory reset.
    /// </summary>
    [Flags]
    public enum RestoreFactoryOptions
    {
        None = 0
    }

    /// <summary>
    /// Device settings that can reset the device to its factory state.
    /// </summary>
    public interface IRestoreFactorySettings
    {
        IAsyncTask RestoreFactory(RestoreFactoryOptions options, SyncCompletedHandler completed, object userState);
    }
}
