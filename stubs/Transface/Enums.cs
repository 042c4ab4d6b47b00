// Stand-in for the enums of the native transfer-screen framework (Transface). Where the program's
// versions spell a member in more than one way, the spellings are aliases of one value.
namespace MobileTrans.UI
{
	/// <summary>
	/// The kinds of content on the transfer screen.
	/// </summary>
	public enum TransferContent
	{
		CONTACTS = 1,
		SMS = 2,
		CALLLOG = 3,
		CALENDAR = 4,
		PHOTO = 5,
		MUSIC = 6,
		VIDEO = 7,
		APPS = 8,
		Notes = 9,
		Bookmark = 10,
		History = 11,
		Reminder = 12,

		Contact = CONTACTS,
		Address = CONTACTS,
		KTransferContent_Contact = CONTACTS,
		Sms = SMS,
		KTransferContent_SMS = SMS,
		CallLog = CALLLOG,
		Calllog = CALLLOG,
		KTransferContent_CallLog = CALLLOG,
		Calendar = CALENDAR,
		KTransferContent_Calendar = CALENDAR,
		Photo = PHOTO,
		TRANS_ITEM_PHOTO = PHOTO,
		KTransferContent_Photo = PHOTO,
		Music = MUSIC,
		KTransferContent_Music = MUSIC,
		Video = VIDEO,
		Movie = VIDEO,
		TransferContent_Movie = VIDEO,
		KTransferContent_Video = VIDEO,
		App = APPS,
		Apps = APPS,
		KTransferContent_App = APPS,
	}

	public enum TransferContentState
	{
		Normal,
		PRE_LOADING,
		Loading,
		Ready,
		Scanning,
		Scanned,
		Disable,
		DisableScan,
		ErrorState,

		Noraml = Normal,
	}

	public enum TransferTaskState
	{
		Normal,
		Ready,
		Transfering,
		WaitingToDone,
		Transfered,
		TransFail,

		TransNormalFinish = Transfered,
	}

	public enum TransferGroupState
	{
		Normal,
		Start,
		Loading,
		Loaded,
		Synchron,
		WaitingToDone,
		Finish,
		Failed,

		Started = Start,
		Completed = Finish,
	}

	public enum TransferState
	{
		Normal,
		WantToStop,
		ContinueTransfer,
		Cancelling,
		Cancelled,
		Completed,
		Reboot,

		none = Normal,
		onDeviceRebooting = Reboot,
	}

	/// <summary>
	/// The side of the screen a phone is shown on.
	/// </summary>
	public enum MobileIdentifier
	{
		Source,
		Destination,

		Target = Destination,
	}

	public enum MobileState
	{
		Welcome,
		Normal,
		Connecting,
		Connected,
		Profiling,
		Info,
		Winphone,
		Monopolize,
		AuthorizeError,
		Error,
		Disconnected,
	}

	public enum MobileSystemType
	{
		Unknown,
		iOS,
		Android,
	}

	/// <summary>
	/// The icon shown for a phone.
	/// </summary>
	public enum DeviceSystem
	{
		ios,
		android,
		winphone,
	}

	/// <summary>
	/// The screen's work modes; Invalid (also None, Unknown) is the start page.
	/// </summary>
	public enum TransMode
	{
		Invalid,
		OneClick,
		Backup,
		Restore,
		Erase,

		None = Invalid,
		Unknown = Invalid,
		Cross = OneClick,
	}

	/// <summary>
	/// Where a restore reads from; Unknown (also Unassigned) is none chosen.
	/// </summary>
	public enum RestoreMode
	{
		Unknown,
		SyroMex,
		iTunes,
		iTunesMusic,
		iCloud,
		OneDrive,
		BlackBerry,

		Unassigned = Unknown,
	}

	public enum TransferAlertID
	{
		StopTransferAlert,
		NoEnoughSpace,
		NoEnoughSpaceFail,
		NotEnoughFreespace,
		NeedManualRestart,
		NotTransferNoInstalledApp,
		NeedCancelBackupEncryption,
		CheckIosAuthorizeState,
		CheckIos11AuthorizeState,
		CheckIosUnlockState,
		iTunesDBNotFound,
		iTunesDBCorrupted,
		iTunesIsOpenAlert,
		DecryptRecordAlert,
		DecryptiTunesAfterSelectBackup,
		dbLock,
		dbMissing,
		SmsSetDefaultApp,
		SmsRestoreDefaultApp,
		SyncBackupPasswordFailed,
		SyncFindMyIPhoneFailed,
		SynciOSBackupPswdError,
		MessageMaxBandedDevice,
		Alert_AccountDeviceOut,
		Alert_AccountEmailOut,
		ANDROID_WIPING_CONNECT_LOST,
		BACKUP_ENCRYPT_IPHONE,
		FIND_MY_PHONE_IPHONE,
		PASSWORD_SETTING_IPHONE,
		SDCARD_UNMOUNT,
	}

	/// <summary>
	/// Why one transfer task failed, as the screen explains it.
	/// </summary>
	public enum KnowedTaskErrorCode
	{
		NotSupportTransfer,
		FailAlreadyExists,
		FailConflictingProvider,
		FailContainerError,
		FailDexopt,
		FailErrorFile,
		FailInconsistentCertificates,
		FailManifestMalformed,
		FailMissComponent,
		FailNoCertificates,
		FailNoSpace,
		FailOlderSdk,
		FailSharedUserIncompatible,
		FailUnexpectedException,
		FailUpdateIncompatible,
		InstallFailedInvalidApk,
		InstallFailedMediaUnavailable,
	}

	/// <summary>
	/// The state of one erase category.
	/// </summary>
	public enum WipeStatus
	{
		DOING,
		COMPLETED,
		FAILED,
	}

	public enum DataCollectType
	{
		Common,
		Autocreate,
		Custom,
	}

	/// <summary>
	/// Where the register or buy window was opened from.
	/// </summary>
	public enum FunctionOrderFrontPlace
	{
		Normal,
		Unknown,
		In_Menu,
		CopyBtn,
		Transfer,
		TransferWithRecommond,
	}

	/// <summary>
	/// The outcome of an iCloud sign-in; its members come with the restore control that reports it.
	/// </summary>
	public enum LogoinAuthResult
	{
		/// <summary>
		/// The Apple ID and password were not accepted.
		/// </summary>
		Failed,
	}

	/// <summary>
	/// The outcome of an iCloud backup download; its members come with the restore control that
	/// reports it.
	/// </summary>
	public enum DownloadBackupResult
	{
		/// <summary>
		/// The backup was not downloaded (no signed-in account, or the service refused).
		/// </summary>
		Failed,
	}

	/// <summary>
	/// The outcome of reading an iCloud backup's file list; its members come with the restore
	/// control that reports it.
	/// </summary>
	public enum ParseBackupInfoResult
	{
		/// <summary>
		/// The account's backup list could not be read.
		/// </summary>
		Failed,
	}
}
