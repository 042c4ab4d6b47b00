using System;
using ZALRELIN.Device;

namespace ZALRELIN.Control.SE
{
    /// <summary>
    /// How thoroughly free space is overwritten when blank data is filled in: DEFAULT once, High
    /// three times.
    /// </summary>
    public enum WipeLevel
    {
        DEFAULT,
        High
    }

    /// <summary>
    /// One part of an erase. NONE and FindIPhone only check that an iPhone can be erased (no
    /// backup password or passcode; Find My iPhone off).
    /// </summary>
    public enum WipeCategory
    {
        NONE,
        FindIPhone,
        Apps,
        Media,
        Photo,
        ResetSettings,
        FillBlankData,
        Reset
    }

    /// <summary>
    /// The step an erase is in: the part it works on, or SHUTDOWN while an erased iPhone
    /// restarts.
    /// </summary>
    public enum WipeStep
    {
        NONE,
        CHECKING,
        APPLICATIONS,
        MEDIAFILES,
        PHOTOS,
        PERSONALDATA,
        FILLBLANKDATA,
        SHUTDOWN
    }

    public class WipeStepChangedEventArgs : EventArgs
    {
        public WipeStepChangedEventArgs(WipeStep step)
        {
            Step = step;
        }

        public WipeStep Step { get; private set; }
    }

    public delegate void WipeStepChangedEventHandler(object sender, WipeStepChangedEventArgs e);

    /// <summary>
    /// Erases a phone one part at a time.
    /// </summary>
    public interface IWipeManager
    {
        /// <summary>
        /// Starts erasing the category; stepChanged hears the step before the work starts. A
        /// failed check completes with the reason in ErrorCode (-31 backup password, -35 passcode,
        /// -37 Find My iPhone).
        /// </summary>
        IAsyncTask FullWipe(WipeLevel level, WipeCategory category, SyncCompletedHandler completed, WipeStepChangedEventHandler stepChanged, object userState);
    }

    /// <summary>
    /// A connected phone as the erase sees it.
    /// </summary>
    public interface IWipeDevice
    {
        IWipeManager WipeManager { get; }
        IDeviceInfo DeviceInfo { get; }
        IDeviceConnection Connection { get; }
    }
}
