using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Where a contact account lives.
	/// </summary>
	public enum AccountKind
	{
		Other = 0,
		Phone = 1,
		Sim = 2,
		Local = 3,
		Online = 4
	}

	/// <summary>
	/// What a device's contact store can hold. Plural and singular spellings of the same
	/// capacity come from different versions and share one bit.
	/// </summary>
	[Flags]
	public enum ContactCapacitabilities : long
	{
		Group = 0x1,
		Groups = Group,
		Account = 0x2,
		Accounts = Account,
		Labels = 0x4,
		PhoneType = 0x8,
		EmailType = 0x10,
		AddressType = 0x20,
		UrlType = 0x40,
		NickName = 0x80,
		NickNames = NickName,
		Note = 0x100,
		Notes = Note,
		Event = 0x200,
		Photo = 0x400,
		PicWithMultiSize = 0x800,
		Ringtone = 0x1000,
		CompleteProperty = 0x2000,
		All = 0x3FFF
	}

	/// <summary>
	/// The kind of contact property a label names. Spellings from different versions that mean
	/// the same property share one value.
	/// </summary>
	public enum PropertyLabelType
	{
		Unknown = 0,
		Any = Unknown,
		Phone = 1,
		PhoneNumber = Phone,
		PhoneType = Phone,
		Numbers = Phone,
		TelePhone = Phone,
		FaxPhone = 2,
		Email = 3,
		EmailType = Email,
		Emails = Email,
		ContactEmail = Email,
		InternetAddress = Email,
		Address = 4,
		AddressType = Address,
		Addresses = Address,
		IM = 5,
		ImType = IM,
		IMAddresses = IM,
		InstantMessage = IM,
		IMRole = 6,
		Url = 7,
		UrlType = Url,
		Website = Url,
		Date = 8,
		DateType = Date,
		Dates = Date,
		DateTime = Date,
		Organization = 9,
		Organizations = Organization,
		Orzanization = Organization,
		Sip = 10,
		SIP = Sip,
		SipType = Sip,
		RelatedName = 11,
		Text = 12,
		WorkHome = 13
	}

	/// <summary>
	/// Who defined a property label.
	/// </summary>
	public enum PropertyLabelKind
	{
		Unknown = 0,
		System = 1,
		Internal = System,
		SmartPhone = 2,
		Local = 3,
		User = 4,
		UserDefined = User,
		All = 0xFF
	}

	/// <summary>
	/// The transport or box of a message.
	/// </summary>
	public enum SmsType
	{
		None = 0,
		Auto = None,
		Sms = 1,
		SMS = Sms,
		PhoneSMS = Sms,
		IMessage = 2,
		AppleSMS = IMessage,
		Renvatec = 3,
		RENVATEC = Renvatec,
		CDMA2000 = 4,
		/// <summary>
		/// The Symbian parts read text messages as Inbox and multimedia messages as Outbox, and
		/// open the message stores by these values, so they are the same as Sms and Renvatec.
		/// </summary>
		Inbox = Sms,
		Outbox = Renvatec
	}

	/// <summary>
	/// The send or receive state of a message.
	/// </summary>
	public enum SmsSendState
	{
		Unknow = 0,
		Received = 1,
		Recived = Received,
		Recv = Received,
		Incoming = Received,
		Sent = 2,
		Send = Sent,
		Success = Sent,
		Completed = Sent,
		Confirmed = 3,
		Sending = 4,
		Pending = 5,
		Waiting = Pending,
		Failed = 6,
		Fail = Failed,
		Error = Failed,
		SendFailed = Failed,
		Draft = 7,
		NotSend = 8,
		NotSent = NotSend
	}

	/// <summary>
	/// What a device's message store can do.
	/// </summary>
	[Flags]
	public enum SmsCapacitabilities
	{
		None = 0,
		Read = 0x1,
		ReadAll = Read,
		Add = 0x2,
		AddNew = Add,
		Save = 0x4,
		Delete = 0x8,
		ClearAll = 0x10,
		Send = 0x20,
		Receive = 0x40,
		AddReadState = 0x80,
		Thread = 0x100,
		PDU = 0x200,
		CONTACTS = 0x400,
		RENVATEC = 0x800
	}

	/// <summary>
	/// The direction or result of a call.
	/// </summary>
	public enum CallType
	{
		Unknown = 0,
		none = Unknown,
		Incoming = 1,
		In = Incoming,
		Inbound = Incoming,
		incoming = Incoming,
		Outgoing = 2,
		Out = Outgoing,
		dialed = Outgoing,
		Missed = 3,
		missed = Missed,
		/// <summary>
		/// An outgoing call nobody answered (the Android code tells it from Missed).
		/// </summary>
		Unanswered = 6,
		NoAnswer = Missed,
		Rejected = 4,
		cancled = Rejected,
		Busy = 5
	}

	/// <summary>
	/// Which network a call log entry came through.
	/// </summary>
	public enum ExtCallType
	{
		Normal = 0,
		iphone = 1
	}

	/// <summary>
	/// What a device's call log can do.
	/// </summary>
	[Flags]
	public enum CallCapacitabilities
	{
		None = 0,
		Load = 0x1,
		ClearItems = 0x2
	}

	/// <summary>
	/// Which screen a wallpaper is shown on.
	/// </summary>
	[Flags]
	public enum WallpaperType
	{
		Home = 0x1,
		Lock = 0x2,
		Locked = Lock
	}

	/// <summary>
	/// What a wallpaper is made of.
	/// </summary>
	public enum WallpaperKind
	{
		Normal = 0,
		/// <summary>
		/// A picture the user set: a normal wallpaper (the phone's built-in ones are Video).
		/// </summary>
		Picture = Normal,
		Video = 2
	}

	/// <summary>
	/// The days an alarm clock repeats on.
	/// </summary>
	[Flags]
	public enum AlarmRepeats
	{
		Sun = 0x1,
		Mon = 0x2,
		Tue = 0x4,
		Wed = 0x8,
		Thu = 0x10,
		Fri = 0x20,
		Sat = 0x40,
		Always = 0x7F
	}

	/// <summary>
	/// A reminder's priority as the phone's reminder store keeps it (0 none, 1 high, 5 medium, 9 low).
	/// </summary>
	public enum ReminderPriorityLevel
	{
		None = 0,
		High = 1,
		Medium = 5,
		Low = 9
	}

	/// <summary>
	/// How a reminder repeats.
	/// </summary>
	public enum ReminderRepeatType
	{
		NoRepeat = 0,
		OnlyOnce = NoRepeat,
		Daily = 1,
		Weekly = 2,
		WeekOfMonth = 3,
		Yearly = 4
	}

	/// <summary>
	/// The week of the month a monthly reminder falls in, as the repeat rule's number gives it
	/// (-1 the last week).
	/// </summary>
	public enum ReminderRepeatWeekOfMonth
	{
		Last = -1,
		None = 0,
		First = 1,
		Second = 2,
		Third = 3,
		Fourth = 4
	}

	/// <summary>
	/// What a ringtone is used for.
	/// </summary>
	public enum RingtoneType
	{
		Default = 0,
		SMS = 1
	}

	/// <summary>
	/// Whether a voicemail has been listened to.
	/// </summary>
	public enum VoicemailState
	{
		Unread = 0,
		Read = 1
	}

	/// <summary>
	/// Whether a bookmark entry is a link or a folder.
	/// </summary>
	public enum BookmarkType
	{
		Url = 0,
		Bookmark = Url,
		Folder = 1
	}

	public enum BookmarkKind
	{
		Normal = 0
	}

	public enum BookmarkSpecialType
	{
		None = 0
	}

	/// <summary>
	/// How a calendar event repeats. Lower-case names come from another version's spelling.
	/// </summary>
	public enum CalendarEventRepeatType
	{
		None = 0,
		none = None,
		Daily = 1,
		onceIn2Day = 2,
		Weekly = 3,
		weekly = Weekly,
		Biweekly = 4,
		onceIn2Week = Biweekly,
		Weekdays = 5,
		workingDay = Weekdays,
		Monthly = 6,
		onceInMotnh = Monthly,
		onceIn2Month = 7,
		Yearly = 8,
		onceInYear = Yearly
	}

	public enum CalendarEventStatus
	{
		Tentative = 0,
		Confirmed = 1,
		Canceled = 2
	}

	public enum CalendarEventTransparency
	{
		Unknown = 0,
		Opaque = 1,
		Transparent = 2
	}

	public enum CalendarEventVisibility
	{
		Default = 0,
		Confidential = 1,
		Private = 2,
		Public = 3
	}

	/// <summary>
	/// The kind of a chat message's content.
	/// </summary>
	public enum WeChatAttachmentType
	{
		Unknown = 0,
		Default = Unknown,
		Text = 1,
		Image = 2,
		Img = Image,
		Picture = Image,
		AVVoice = 3,
		Music = 4,
		Video = 5,
		AVVideo = 6,
		Card = 7,
		Contact = Card,
		Position = 8,
		Zuobiao = Position,
		EmotionPackage = 9,
		Link = 10,
		File = 11,
		RedPocket = 12,
		Redbag = RedPocket,
		Turnmoney = 13,
		Notice = 14
	}

	/// <summary>
	/// Whether a chat thread is with one person or a group.
	/// </summary>
	public enum WeChatThreadType
	{
		Normal = 0,
		GroupChat = 1
	}

	public enum WechatContactType
	{
		Normal = 0,
		GroupChat = 1,
		Biz = 2
	}

	/// <summary>
	/// How an app is installed.
	/// </summary>
	[Flags]
	public enum AppInstallOptions
	{
		None = 0,
		Default = None,
		OverWrite = 0x1,
		ReInstall = 0x2,
		AcceptUnknownSign = 0x4,
		SystemApp = 0x8
	}

	/// <summary>
	/// Where an app is installed.
	/// </summary>
	public enum AppInstallMedia
	{
		None = 0,
		Auto = 1,
		InternalMemory = 2,
		ExternalMemory = 3
	}

	[Flags]
	public enum AppAttributes
	{
		None = 0,
		System = 0x1,
		IsSystem = System,
		CanntUninstall = 0x2,
		Running = 0x4,
		BootApp = 0x8,
		Daemon = 0x10,
		EffectiveHelperUI = 0x20,
		IsIllegal = 0x40,
		NonExchange = 0x80,
		Encrypted = 0x100,
		IsAppleApp = 0x200
	}

	public enum AppUninstallOptions
	{
		None = 0,
		Standard = 1
	}

	/// <summary>
	/// The smart album a photo folder stands for.
	/// </summary>
	public enum FavoriteSubClass
	{
		None = 0,
		NoClass = None,
		General = 1,
		UserAlbum = 2,
		Favorites = 3,
		Photo = 4,
		Video = 5,
		Videos = Video,
		FavoriteVideo = 6,
		Movie = 7,
		LastImport = 8,
		AllImport = 9,
		Panoramas = 10,
		TimeLapse = 11,
		Slomotion = 12,
		Bursts = 13,
		Screenshots = 14,
		Selfies = 15,
		LivePhoto = 16,
		DepthEffect = 17,
		Animated = 18,
		// An album of faces (its photos by album id) apart from a person (the iOS database readers query People).
		Faces = 19,
		Places = 20,
		Albums = 21,
		People = 22
	}
}
