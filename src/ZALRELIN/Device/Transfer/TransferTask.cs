/*
 * Declares the contracts for device transfers at three levels. A whole-device task groups
 * per-content-type tasks, a content task handles one TransferContentType, and item tasks handle
 * single data items or file media. Each level reports progress as count and size pairs at
 * successive stages: everything loaded, what was chosen to transfer, what has been processed, and
 * what succeeded. Content tasks expose the source and destination resource managers and move
 * through ContentTransferStep values, while item tasks use ContentItemTransferStep. Narrower
 * interfaces add message threads, media counts or filtering on top of the content task contract.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using ZALRELIN.Multimedia;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// MobileDevice transfer interface
    /// </summary>
    public interface IMobileTransferTask : IAsyncTask, ISyncTaskEvents
    {
        /// <summary>
        /// Only the destination can be replaced after creation; the source is read-only.
        /// </summary>
        IMobileDevice DestDevice { get; set; }
        IMobileDevice SourceDevice { get; }
    }

    /// <summary>
    /// MobileDevice transfer interface
    /// </summary>
    public interface IMobileDeviceTransferTask : IMobileTransferTask, IMultiAsyncTask
    {
        TransferOptions Options { get; set; }
        TransferContentType Contents { get; }

        /// <summary>
        /// Device-level count and size pairs for all content, the part selected for transfer, the
        /// processed part and the succeeded part. Duplicates have only a count.
        /// </summary>
        int TotalContentCount { get; }
        long TotalContentSize { get; }

        int TotalTransferCount { get; }
        long TotalTransferSize { get; }

        int TotalProcessedCount { get; }
        long TotalProcessedSize { get; }

        int TotalSucceededCount { get; }
        long TotalSucceededSize { get; }

        int TotalDuplicatedCount { get; }

        /// <summary>
        /// Looks up the content task responsible for one content type.
        /// </summary>
        IContentTransferTask GetContentTask(TransferContentType contentType);
        /// <summary>
        /// Unlike the content task's LoadContent, this overload also takes an expected task state
        /// and a TransferLoadContentMode.
        /// </summary>
        IAsyncTask LoadContent(ExpectTaskState expectState, SyncLoadKind loadKind,
            TransferLoadContentMode loadMode, MobileResLoadWay loadWay, SyncCompletedHandler completed,
            object userState);
        /// <summary>
        /// Estimates time for only the chosen content types; SoundSettingTransferTask, for example,
        /// returns a flat ten seconds.
        /// </summary>
        TimeSpan EstimatingRemainingTime(TransferContentType choosedTypes);
        IAsyncTask ClearCacheFiles(ExpectTaskState expectState, TransferClearCacheFilesOptions options, 
			SyncCompletedHandler completed, object userState);
        void AddLoadTask(IAsyncTask loadTask);

        event ProgressChangedEventHandler LoadProgressChanged;
    }
	
	/// <summary>
	/// Device load interface
	/// </summary>
	public interface IMobileDeviceLoadTask : IAsyncTask, ISyncTaskEvents
	{
		/// <summary>
		/// Returns a task that waits on the given content types, with the usual completion callback
		/// and user state.
		/// </summary>
		IAsyncTask GetContentWaitTask(ExpectTaskState taskState, TransferContentType types, 
			SyncCompletedHandler completed, object userState);
	}

    /// <summary>
    /// Content transfer interface
    /// </summary>
    public interface IContentTransferTask : IMobileTransferTask, IMultiAsyncTask
    {
        #region properties
        TransferContentType ContentType { get; }
        TransferOptions Options { get; }
        bool SupportTransfer { get; }

        bool HasLoaded { get; }
        bool HasStatLoaded { get; }
        bool HasPrepareSave { get; }

        // means all sequenced tasks numbers
        int ContentCount { get; }
        long ContentSize { get; }

        // means needed to transfer tasks numbers
        int TransferCount { set; get; }
        long TransferSize { get; }

        int ProcessedCount { get; }
        long ProcessedSize { get; }

        long SucceededSize { get; }
        int DuplicatedCount { get; }

		/// <summary>
		/// test whether the transfer item has associated attachment
		/// </summary>
		bool HasAttachment { get; }

        MobileResLoadWays DisableLoadWays { get; set; }
        bool SourceHaveLoadWays(MobileResLoadWays loadWays);
        bool DestHaveLoadWays(MobileResLoadWays loadWays);

        /// <summary>
        /// The shorter constructors of SoundSettingTransferTask and WeChatTransferTask pass null
        /// here. WeChatTransferTask then copies every source thread instead of a selection.
        /// </summary>
        ICollection TransferItems { get; set; }
        ContentTransferStep Step { get; }

        /// <summary>
        /// Concrete tasks return the device manager for their content, such as
        /// Settings.SoundSetting or WeChatManager, so callers can reach it without knowing the
        /// content type.
        /// </summary>
        IMobileResManager SourceContentManager { get; }
        IMobileResManager DestContentManager { get; }
        #endregion

        #region basic calculating methods
        IAsyncTask LoadCount(SyncLoadKind loadKind, MobileResLoadWay loadWays,
            SyncCompletedHandler completed, object userState);
        IAsyncTask LoadContent(SyncLoadKind loadKind, MobileResLoadWay loadWays,
            SyncCompletedHandler completed, object userState);
        /// <summary>
        /// The overload taking a weight returns a success flag instead of an asynchronous task.
        /// </summary>
        bool LoadContent(SyncLoadKind loadKind, MobileResLoadWay loadWays, double weight);

        /// <summary>
        /// Check content 
        /// </summary>
        IAsyncTask CheckLoad(ExpectTaskState expectState, bool beforeAll, PurposeOfPrepareLoad purpose, 
            SyncCompletedHandler completed, object userState);
		
        /// <summary>
        /// CheckSave and PrepareSave share one shape: an expected state, a beforeAll flag, and a
        /// completion callback with user state.
        /// </summary>
        IAsyncTask CheckSave(ExpectTaskState expectState, bool beforeAll,
            SyncCompletedHandler completed, object userState);
        IAsyncTask PrepareSave(ExpectTaskState expectState, bool beforeAll,
            SyncCompletedHandler completed, object userState);
		
		/// <summary>
		/// Cleanup before Complete
		/// </summary>
		IAsyncTask Cleanup(ExpectTaskState expectState, 
			SyncCompletedHandler completed, object userState);

        void EstimatingInit();
        bool CanLoad();
        /// <summary>
        /// WeChatTransferTask's override also requires the destination's thread list to exist and
        /// to support Write.
        /// </summary>
        bool CanSave();

        event SyncCompletedHandler LoadStatCompleted;
        event EventHandler DetermineTasks;
        event EventHandler ConfirmTasks;

        event ProgressChangedEventHandler LoadProgressChanged;
        event SyncCompletedHandler LoadCompleted;
        event SyncCompletedHandler ItemCompleted;
        #endregion

    }

    #region Content Item Transfer
    /// <summary>
    /// Content Item transfer interface
    /// </summary>
    public interface IContentItemTransferTask : IMobileTransferTask
    {
        IDataItem SourceItem { get; }
        IDataItem DestItem { get; }

        TransferContentType ContentType { get; }
        TransferOptions Options { get; }

        /// <summary>
        /// Item tasks move through ContentItemTransferStep values, from Waiting through loading,
        /// downloading, converting and uploading to Success, Failure or Cancelled.
        /// </summary>
        ContentItemTransferStep Step { get; }

        // item size
        long ContentSize { get; }
        long ProcessedSize { get; }
    }
    #endregion

    #region file media content item transfer interface
    /// <summary>
    /// File media Content Item transfer interface
    /// </summary>
    public interface IFileMediaItemTransferTask : IContentItemTransferTask
    {
        IFileMedia SourceMedia { get; }
        IFileMedia DestMedia { get; }
        IEncodeParams EncodeParams { get; }
        
        /// <summary>
        /// means the encode formate is not match the source.
        /// </summary>
        bool NeedConvert { get; }

		TimeSpan ConvertElapsedTime { get; }
    }
    #endregion

    /// <summary>
    /// Internal-only view of a content task: its load task and a way to report step changes.
    /// </summary>
    internal interface IInnerContentTransferTask
    {
        IAsyncTask LoadTask { get; }
        void ReportStepChanged(IAsyncTaskStepEventArgs e);
    }

    /// <summary>
    /// Message transfer task interface
    /// </summary>
    public interface IMesssageTransferTask : IContentTransferTask
    {
        ICollection TransferThreads { get; set; }
    }

    /// <summary>
    /// Media transfer
    /// </summary>
    public interface IMediaContentTransferTask : IContentTransferTask
    {
        int DRMContentCount { get; }
        int CloudContentCount { get; }
    }

    /// <summary>
    /// Filter-able content transfer task
    /// </summary>
    public interface IFilterContentTransferTask : IContentTransferTask
    {
        int FilterContentCount { get; }
    }

    /// <summary>
    /// Three points where filtering can apply: counting, task initialization and the transfer
    /// itself.
    /// </summary>
    public enum ContentFilterKind
    {
        Count,
        InitTask,
        Transfer
    }
}
