using System;
using System.Reflection;

using ZALRELIN.Multimedia;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    #region Required basic enum types

    /// <summary>
    /// Flags: each content kind is one bit, so a selection is a bitwise OR of kinds.
    /// </summary>
    [Flags]
    public enum TransferContentType
    {
        /// <summary>
        /// None needed transfer
        /// </summary>
        [Obfuscation]
        None = 0x00000000,
        Unknow = None,

        /// <summary>
        /// -1 has every bit set, so a flag test such as HasFlag for Custom is true only when every
        /// bit is set.
        /// </summary>
        [Obfuscation]
        Custom = -1,
        /// <summary>
        /// Transfer permission to Contacts
        /// </summary>
        [Obfuscation]
        Contacts = 0x00000001,
        
        /// <summary>
        /// Messages and the other kinds below without a summary are single bits like those with
        /// one.
        /// </summary>
        [Obfuscation]
        Messages = 0x00000002,

        /// <summary>
        /// Transfer permission to Calendar
        /// </summary>
        [Obfuscation]
        Calendar = 0x00000004,

        /// <summary>
        /// Transfer permission to Reminders
        /// </summary>
        [Obfuscation]
        Reminders = 0x00000008,

        /// <summary>
        /// Transfer permission to Call Logs
        /// </summary>
        [Obfuscation]
        CallLogs = 0x00000010,

        /// <summary>
        /// Transfer permission to Camera photos
        /// </summary>
        [Obfuscation]
        CameraPhotos = 0x00000020,

        /// <summary>
        /// Transfer permission to camera videos
        /// </summary>
        [Obfuscation]
        CameraVideos = 0x00000040,

        /// <summary>
        /// Transfer permission to Photos
        /// </summary>
        [Obfuscation]
        Photos = CameraPhotos + CameraVideos,

        /// <summary>
        /// Each following kind takes the next free bit, so none overlap.
        /// </summary>
        [Obfuscation]
        Music = 0x00000080,
        
        [Obfuscation]
        Videos = 0x00000100,
        
        [Obfuscation]
        Apps = 0x00000200,
        
        [Obfuscation]
        AppData = 0x00000400,

        Ringtones = 0x00000800,

        [Obfuscation]
        Recordings = 0x00001000,

        [Obfuscation]
        Voicemail = 0x00002000,
        
        [Obfuscation]
        BrowserMark = 0x00004000,
        
        [Obfuscation]
        BrowserHistory = 0x00008000,
        
        [Obfuscation]
        Notes = 0x00010000,

        [Obfuscation]
        AppPhotos = 0x00020000,
        [Obfuscation]
        AppVideos = 0x00040000,
        [Obfuscation]
        AppDocuments = 0x00080000,
        /// <summary>
        /// 0x20000 | 0x40000 | 0x80000 = 0xE0000.
        /// </summary>
        [Obfuscation]
        AllAppFiles = AppPhotos | AppVideos | AppDocuments,
        [Obfuscation]
        BlockedList = 0x00100000,
        /// <summary>
        /// An alias: BlockedNumber and BlockedList are the same value and cannot be told apart.
        /// </summary>
        [Obfuscation]
        BlockedNumber = BlockedList,
        [Obfuscation]
        AlarmClock = 0x00200000,
        [Obfuscation]
        Wallpaper = 0x00400000,
        [Obfuscation]
        AppList = 0x00800000,
        [Obfuscation]
        WhatsApp = 0x01000000,
        [Obfuscation]
        WeChat = 0x02000000,
        [Obfuscation]
        SoundSetting = 0x04000000,

        /// <summary>
        /// The parts are distinct bits, so + equals |: 0x80 + 0x100 + 0x800 + 0x1000 = 0x1980.
        /// </summary>
        [Obfuscation]
        Media = Music + Videos + Ringtones + Recordings,
        /// <summary>
        /// 0x1980 + 0x60 = 0x19E0, covering media plus camera photos and videos.
        /// </summary>
        [Obfuscation]
        AllMedia = Media + Photos,
        /// <summary>
        /// Covers bits 0 to 26, through SoundSetting at 0x04000000; a new kind above that bit needs
        /// All widened.
        /// </summary>
        [Obfuscation]
        All = 0x07FFFFFF,

        // The names the UI uses for the same kinds.
        Contact = Contacts, Message = Messages, Calendars = Calendar, Reminder = Reminders,
        Bookmarks = BrowserMark, History = BrowserHistory, Histories = BrowserHistory, Note = Notes,
        Ringtone = Ringtones, VoiceMemos = Recordings, Audio = Music, Video = Videos, App = Apps,
        Photo = Photos, Camera = CameraPhotos, CameraRoll = CameraPhotos, PhotoLibrary = Photos,
    }

    /// <summary>
    /// Device transfer Step
    /// </summary>
    public enum DeviceTransferStep
    {
        /// <summary>
        /// Steps are numbered in the order a device transfer runs.
        /// </summary>
        None = 0,

        Check = 1,
        Load = 2,         // Load Source Content, check source 
        Transfer = 3,     // lock and transfer
        RestoreCheck = 4,
        Restore = 5,      // save 
        TransferFinish = 6,
        ClearCacheFiles = 7,
        AllFinish = 8,
        // the UI names.
        InitializeReadTask = Load, InitializeWriteTask = Transfer, PrepareToWrite = RestoreCheck,
        PrepareToWriteDone = Restore, Finished = TransferFinish
    }

    /// <summary>
    /// Transfer Load content mode
    /// </summary>
    public enum TransferLoadContentMode
    {
        /// <summary>
        /// Selects what a device-wide load fetches.
        /// </summary>
        Content,
        Count,
        BackupContent,
        ContentForPrepareTransfer,
        BackupContentForPrepareTransfer,
        ContentForPrepareTransferNoCheck,
        // the UI names: by file, or by the device's backup (its Udid).
        File = Content, Udid = BackupContent
    }


    /// <summary>
    /// Transfer option
    /// </summary>
    [Flags]
    public enum TransferOptions
    {
        [Obfuscation]
        None = 0x00,

        /// <summary>
        /// 2 + 4 + 8 = 14; the parts are distinct bits, so + equals |.
        /// </summary>
        [Obfuscation]
        Default = Merge + ConvertOnDemand + TransferThumbnail,

        /// <summary>
        /// Each option is one bit, so options combine with |.
        /// </summary>
        [Obfuscation]
        ClearDest = 1 << 0,

        [Obfuscation]
        Merge = 1 << 1,

        [Obfuscation]
        ConvertOnDemand = 1 << 2,

        [Obfuscation]
        TransferThumbnail = 1 << 3,

        [Obfuscation]
        TransferDeleted = 1 << 4,

        /// <summary>
        /// Do not lost Vcard or other duplicated khind.
        /// </summary>
        [Obfuscation]
        SkipDuplicate = 1 << 5,

        [Obfuscation]
        ParallelTransfer = 1 << 6,

		/// <summary>
		/// Continues the bit sequence from ParallelTransfer.
		/// </summary>
		[Obfuscation]
		EstimateRemaining = 1 << 7,

		[Obfuscation]
		ClearCacheFilesOnSuccess = 1 << 8,
		/// <summary>
		/// Each member is one bit, so this can be set together with ClearCacheFilesOnSuccess.
		/// </summary>
		[Obfuscation]
		ClearCacheFilesOnCompleted = 1 << 9,

		// the UI names. ContactsDedupe is SkipDuplicate; MediaOverwrite has media copies write
		// over a destination file of the same name, ClearCallLog has the call-log copy empty the
		// destination's call log first.
		ContactsDedupe = SkipDuplicate,
		MediaOverwrite = 1 << 10, ClearCallLog = 1 << 11, Gallery_AlbumLost = 1 << 12, Gallery_AlbumExists = 1 << 13,
		Apps_SameVersion = 1 << 14, Apps_Install = 1 << 15, SkipOption = 1 << 16
    }

    /// <summary>
    /// Content Type transfer Result
    /// </summary>
    public enum ContentItemTransferStep
    {
        /// <summary>
        /// idle
        /// </summary>
        [Obfuscation]
        None = 0,

        /// <summary>
        /// Add it to transfer queue
        /// </summary>
        [Obfuscation]
        Waiting,

        /// <summary>
        /// bagin to load content 
        /// </summary>
        [Obfuscation]
        Start,

        /// <summary>
        /// Load content 
        /// </summary>
        [Obfuscation]
        Loading,
        /// <summary>
        /// Members from Waiting on take their value from the one before: Waiting is 1 and Success
        /// is 11.
        /// </summary>
        [Obfuscation]
        Loaded,

        /// <summary>
        /// Download content
        /// </summary>
        [Obfuscation]
        Downloading,

        /// <summary>
        /// Convert
        /// </summary>
        [Obfuscation]
        Converting,

        /// <summary>
        /// Upload
        /// </summary>
        [Obfuscation]
        Uploading,

        /// <summary>
        /// CancelTask
        /// </summary>
        Cancelled,

        /// <summary>
        /// item error, such as no permission
        /// </summary>
        Failure,
        
        /// <summary>
        /// Finish
        /// </summary>
        [Obfuscation]
        Success,
        // the UI names.
        Begin = Start, Encoding = Converting, End = Success, Error = Failure
    }

    /// <summary>
    /// Transfer Content Type Transfer step
    /// </summary>
    public enum ContentTransferStep
    {
        /// <summary>
        /// idle
        /// </summary>
        [Obfuscation]
        None = 0,
        Unknown = None,

        /// <summary>
        /// Must lock before save to backup,restore to device when source or dest is device.
        /// </summary>
        [Obfuscation]
        CheckingSource = 100,
        /// <summary>
        /// Numbers start at 100, so these cannot be confused with ContentItemTransferStep values.
        /// </summary>
        [Obfuscation]
        CheckingDest = 101,

        /// <summary>
        /// Load source content, check is loaded or task running
		/// load task will not do cache.
        /// </summary>
        [Obfuscation]
        LoadingSource = 102,
        [Obfuscation]
        Loaded = 103,
        
        [Obfuscation]
        PrepareSave = 104,

        /// <summary>
        /// DetermineTasks follows CheckSpacing with value 106, filling the gap before Start at 107.
        /// </summary>
        CheckSpacing = 105,
        DetermineTasks,
        
        /// <summary>
        /// Compare and begin to save to dest, check is task start.
        /// </summary>
        [Obfuscation]
        Start = 107,
        [Obfuscation]
        Finish = 108,

		/// <summary>
		/// cleanup resource files
		/// </summary>
		[Obfuscation]
		Cleanup = 109,
		// the UI names.
		BackupDataConnlect = CheckingSource, BackupToDeviceSyncing = LoadingSource, BackupProcessed = Loaded,
		RestoreToDeviceSyncing = Start
    }

    /// <summary>
    /// Transfer Content type clear cache file mode
    /// </summary>
    public enum TransferClearCacheFilesOptions
    {
		/// <summary>
		/// Always clear cachefile when backup or recover
		/// if after backup need to open or preview the backuped file,
		/// and after recover need to open or preview the recovered file.
		/// </summary>
		Default,
    }

    #endregion
}
