using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Kinds of media. The parts spell some kinds several ways; those names are the same values.
	/// </summary>
	[Flags]
	public enum MediaType
	{
		None = 0,
		Unknown = None,
		Audio = 0x1,
		audio = Audio,
		AUDIO = Audio,
		Music = Audio,
		mp3 = Audio,
		Video = 0x2,
		video = Video,
		VIDEO = Video,
		Movie = Video,
		Photo = 0x4,
		photo = Photo,
		Image = Photo,
		image = Photo,
		IMAGE = Photo,
		Picture = Photo,
		PhotoAlbumImage = 0x8 | Photo,
		InstantCapture = 0x10 | Photo,
		Recording = 0x20 | Audio,
		Voicemail = 0x40 | Audio,
		HD_Video = 0x80 | Video,
		Text = 0x100,
		Txt = Text,
		TextTemplate = 0x200 | Text,
		document = 0x400,
		Vcard = 0x800,
		BusinessCard = Vcard,
		History = 0x1000,
		Attachment = 0x2000,
		Application = 0x4000,
		App = Application,
		Other = 0x8000,
	}

	public enum PhotoOrientation
	{
		None = 0,
		Normal = 1,
		Rotate90 = 6,
		Rotate180 = 3,
		Rotate270 = 8,
	}

	public enum PlaylistType
	{
		Normal = 0,
		Shuffle = 1,
		ShuffleItems = 2,
	}

	/// <summary>
	/// Where a phone keeps an item.
	/// </summary>
	public enum StoreMedium
	{
		None = 0,
		Unknown = None,
		Undefined = None,
		Auto = None,
		Memory = 1,
		MEMORY = Memory,
		Internal = Memory,
		InternalMemory = Memory,
		BuildInStorage = Memory,
		Device = Memory,
		local = Memory,
		LocalStorage = Memory,
		// Android app data keeps the app's private folder (memory) apart from its folder on the card (MassStorage).
		MemoryCard = Memory,
		Card = 2,
		SDCard = Card,
		CF = Card,
		MassStorage = Card,
		ExternalCard = 3,
		ExtTCard = ExternalCard,
		ExternalStorage = ExternalCard,
		ExternalMemory = ExternalCard,
		// the Symbian code tells a file off the C: drive (Mobile) from one on it (Device), as ExternalStorage from BuildInStorage.
		Mobile = ExternalCard,
		Disk = 4,
		Remote = 5,
		Syncd = 6,
		MDset = 7,
		AppAndGroup = 8,
	}

	public enum StorageMountState
	{
		Unmounted = 0,
		Mounted = 1,
		Shared = 2,
	}
}
