using System.Net.NetworkInformation;

using ZALRELIN.Common;
using ZALRELIN.Device;

namespace MobileTrans
{
    /// <summary>
    /// Whether a phone is attached to a side of the transfer screen.
    /// </summary>
    public enum DeviceStates
    {
        NoConnect, 
        Connected,
    }
    
    public enum ConnectionPageType
    {
        Welcome,
        Connecting,
        Info,
        Error,
        winphone,
    }

    /// <summary>
    /// Negative values are outcomes that did not come from a button; Button1 to Button3 are
    /// zero-based button indexes.
    /// </summary>
    public enum ModalResult{
        Stopped = -1000,
        Aborted = -1001,
        Continues = -1002,
        None = -1,
        Button1 = 0,
        OK = Button1,
        Button2 = 1,
        Button3 = 2
    };

    // UI
    public enum DeviceTypes
    {
        Source,
        Destination
    } 
    public enum DetialStepStates
    {
        Normal,
        Loading,
        Start ,
        Converting,
        Uploading,
        Failed,
        Cancelled,
        Finish,
    }

    /// <summary>
    /// Stages of one transfer step as shown in the UI.
    /// </summary>
    public enum StepStates
    {
        Normal,
        Loading,
        Loaded,
        Start ,
        Synchron,
        Finish,
        Failed
    }

    // Interfaces
    public interface IRootTransferTask
    {
        bool IsCompleted
        {
            get ;
        }

        bool IsCanceled
        {
            get;
        }

        bool IsDevicesOnline { get; }

        void Cancel();
        
        /// <summary>
        /// needSpace is compared with the destination phone's free space; false means the data will
        /// not fit.
        /// </summary>
        bool CheckDestDeviceFreeSpace(long needSpace);
        void UpdateProgress(int nGroupID, int step);

        string TransferCachePath { get; }
        
        bool CleanBeforeTransfer { get ;  }

        TransferWorkState CurrentState { get ; }


        string TransferTipInfo
        {
            get;
            set;
        }

        MobileTrans.UI.Transface TransferUI { get; }
    }

    public enum TransferWorkState
    {
        None,
        Working,
        Completed,
        Failed,
        Canceled,
    }
}
