using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device
{
	public interface IStorageSpaceInfo
	{
		string Name { get; }

		StoreMedium StoreMedium { get; }

		string RootPath { get; }

		long Total { get; }

		long Available { get; }

		long Used { get; }

		bool CanWrite { get; }

		StorageMountState MountState { get; }
	}

	public interface IStorageSpaceInfos : IMobileReadSync
	{
		IStorageSpaceInfo Memory { get; }

		IStorageSpaceInfo Card { get; }

		IStorageSpaceInfo ExternalCard { get; }

		event EventHandler MountedChanged;
	}

	/// <summary>
	/// How media must be encoded for a phone.
	/// </summary>
	public interface IEncodeParams : ICloneable
	{
		string FormatExt { get; }

		/// <summary>
		/// FourCC of the container; 0 when not set.
		/// </summary>
		uint FileFourCC { get; }

		/// <summary>
		/// FourCC of the video encoder; 0 for no video.
		/// </summary>
		uint VideoEncoder { get; }

		int VideoWidth { get; }

		int VideoHeight { get; }

		/// <summary>
		/// True when the output keeps the source's picture size.
		/// </summary>
		bool KeepOriginalResolution { get; }

		double FrameRate { get; }

		/// <summary>
		/// Bits a second.
		/// </summary>
		int VideoBitrate { get; }

		bool VideoVBR { get; }

		EPVideoResizeStyle ResizeStyle { get; }

		EPVideoInterpolationStyle Interpolation { get; }

		EPTVNorm TVNorm { get; }

		EPMPEGFormat MPEGFormat { get; }

		/// <summary>
		/// FourCC of the audio encoder; 0 for no audio.
		/// </summary>
		uint AudioEncoder { get; }

		int SampleRate { get; }

		int Channel { get; }

		/// <summary>
		/// Bits a second.
		/// </summary>
		int AudioBitrate { get; }

		bool AudioVBR { get; }

		/// <summary>
		/// The longest output the phone takes; zero for no limit.
		/// </summary>
		TimeSpan MaxDuration { get; }

		/// <summary>
		/// The picture format for images.
		/// </summary>
		System.Drawing.Imaging.ImageFormat ImageFormat { get; }

		void SaveToXml(System.Xml.XmlElement node);
	}

	public interface IMediaCapacitability
	{
		MediaCapacitability Capacitabilities { get; }

		string[] SupportFileExtensions { get; }

		IEncodeParams EncodeParams { get; }
	}

	/// <summary>
	/// An item that has a picture of itself.
	/// </summary>
	public interface IThumbnailMedia
	{
		IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState);

		IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState);
	}

	/// <summary>
	/// A titled (renamable) item with its times and size. The title and the times come from
	/// IRenamableTitledObject and ITimeObject, so an item listing those too is not ambiguous.
	/// </summary>
	public interface IBaseMedia : IRenamableTitledObject, ITimeObject
	{
		long Size { get; }
	}

	/// <summary>
	/// A data item that is a file on the phone.
	/// </summary>
	/// <summary>
	/// (Title, Size and the times come from IBaseMedia, so an item that is both is not
	/// ambiguous.)
	/// </summary>
	public interface IFileMedia : IDataItem, IBaseMedia
	{
		string Path { get; }

		string FileName { get; }

		string Extension { get; }

		MediaType MediaType { get; }

		StoreMedium StoreMedium { get; }

		Stream Open(FileStreamAccess access, FileOptions options);

		IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState);

		IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState);
	}

	public interface IMediaFileProvidable
	{
		IFileProvider GetFileProvider(bool buffered);

		IFileConsumer GetFileConsumer(bool buffered);
	}

	public interface IMedia : IFileMedia, IThumbnailMedia, IObjectIdKeyDataItem
	{
		MediaCategoryType Category { get; }
	}

	public interface IPlayableMedia : IMedia
	{
		string Album { get; set; }

		string Artist { get; set; }

		string Genre { get; set; }

		int Year { get; set; }

		double Duration { get; }
	}

	public interface IPhoto : IMedia
	{
		Size Resolution { get; }

		PhotoOrientation Orientation { get; }

		double Latitude { get; }

		double Longitude { get; }
	}

	/// <summary>
	/// What an iPhone's photo library records about a photo.
	/// </summary>
	[Flags]
	public enum IOSPhotoState
	{
		None = 0,
		/// <summary>
		/// Edited on the phone: the edited picture is a separate, converted file.
		/// </summary>
		Edited = 0x1,
		/// <summary>
		/// Kept as a HEIC image.
		/// </summary>
		HEIC = 0x4,
	}

	/// <summary>
	/// The files an iPhone keeps for one photo.
	/// </summary>
	public enum IOSPhotoFileType
	{
		/// <summary>
		/// The edited rendition.
		/// </summary>
		Converted,
		/// <summary>
		/// The HEIF/HEIC original.
		/// </summary>
		HEIF,
	}

	/// <summary>
	/// A photo on an iPhone, with its library state and the files kept for it.
	/// </summary>
	public interface IIOSPhoto : IPhoto
	{
		IOSPhotoState PhotoState { get; }

		/// <summary>
		/// The file of that kind, or null when the photo has none.
		/// </summary>
		IFileProvider GetFile(IOSPhotoFileType fileType);
	}

	public interface IAudio : IPlayableMedia
	{
	}

	public interface IVideo : IPlayableMedia
	{
		Size Resolution { get; }
	}

	/// <summary>
	/// What every folder of media or notes has: its title, category and kind.
	/// </summary>
	public interface IBaseFolder
	{
		string Title { get; }

		MediaFolderCategory Category { get; }

		MediaFolderKind Kind { get; }
	}

	public interface IMediaFolder : IDataItem, IBaseFolder
	{
		string Title { get; set; }

		string Path { get; }

		MediaFolderCategory Category { get; }
	}

	public interface IPhotoList : IList<IPhoto>
	{
		void RejectChanges();

		IPhoto Add(string destFileName);

		IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime);

		IPhoto Find(object id);
	}

	public interface IPhotoFolder : IMediaFolder, IThumbnailMedia, IObjectIdKeyDataItem
	{
		IPhotoList Items { get; }

		IAsyncTask Save(SyncItemCompletedHandler completed, object userState);
	}

	public interface IPhotoFolderList : IList<IPhotoFolder>
	{
		void RejectChanges();

		IPhotoFolder CameraFolder { get; }

		IPhotoFolder Find(string path);

		IPhotoFolder Add(string path, MediaFolderCategory category);
	}

	public interface IPhotoManager : IMobileListSync, IMediaCapacitability, IMobileResManager
	{
		IPhotoFolderList Folders { get; }

		IFavoriteFolders FavoriteFolders { get; }

		int PhotoCount { get; }
	}

	public interface IAudioList : IList<IAudio>
	{
		/// <summary>
		/// A new track for a file to be written at the path (saved with the list).
		/// </summary>
		IAudio Add(string fileName);

		/// <summary>
		/// As Add(fileName), the track filed under the category.
		/// </summary>
		IAudio Add(string destFileName, MediaCategoryType category);

		/// <summary>
		/// Drops the changes not saved yet.
		/// </summary>
		void RejectChanges();
	}

	public interface IAudioCategory
	{
		string Title { get; }
	}

	/// <summary>
	/// Artists, albums or genres: a read-only collection (the implementers in the Windows Phone, iPod and Android code
	/// are collections with an indexer, not lists).
	/// </summary>
	public interface IAudioCategoryList : System.Collections.ICollection
	{
		IAudioCategory this[int index] { get; }

		bool Contains(IAudioCategory value);

		IAudioCategory Find(string title);
	}

	public interface IPlaylistItem : IDataItem, IObjectIdKeyDataItem
	{
		object MediaId { get; }
	}

	public interface IPlaylistItems : IList<IPlaylistItem>
	{
		IPlaylistItem Add(object mediaId);

		IPlaylistItem FindById(object id);

		bool RemoveById(object id);
	}

	public interface IPlaylist : IDataItem, IObjectIdKeyDataItem, IMobileItemSync
	{
		string Title { get; set; }

		object ParentId { get; }

		IPlaylistItems Items { get; }

		int PlayOrder { get; }

		MediaFolderCategory Category { get; }

		PlaylistType Type { get; }

		MediaFolderKind Kind { get; }

		byte[] SmartCriteria { get; }

		byte[] SmartInfo { get; }

		DateTime AddedTime { get; }

		DateTime ModifiedTime { get; }
	}

	public interface IPlaylists : IList<IPlaylist>, IMobileSync
	{
		void RejectChanges();
		IPlaylist Add(string name);
		IPlaylist Find(object id);
	}

	public interface IPlaylistManager
	{
		IPlaylists Playlists { get; }
	}

	/// <summary>
	/// Playlists come from IPlaylistManager.
	/// </summary>
	public interface IMusicManager : IMobileSync, IMediaCapacitability, IPlaylistManager, IMobileResManager
	{
		IAudioList Musics { get; }
	}

	public interface IVideoList : IList<IVideo>
	{
		void RejectChanges();

		/// <summary>
		/// A new video for a file to be written at the path (saved with the list).
		/// </summary>
		IVideo Add(string fileName);

		/// <summary>
		/// As Add(fileName), the video filed under the category.
		/// </summary>
		IVideo Add(string destFileName, MediaCategoryType category);
	}

	public interface IVideoFolder : IMediaFolder, IObjectIdKeyDataItem
	{
		IVideoList Items { get; }

		IAsyncTask Save(SyncItemCompletedHandler completed, object userState);
	}

	public interface IVideoFolderList : IList<IVideoFolder>
	{
		void RejectChanges();

		IVideoFolder Add(string path, MediaFolderCategory category);

		IVideoFolder CameraFolder { get; }

		IVideoFolder Find(string path);
	}

	public interface IVideoManager : IMobileListSync, IMediaCapacitability, IMobileResManager
	{
		int VideoCount { get; }
		IVideoFolderList Folders { get; }
	}

	public interface IPlayableMediaList : IList<IPlayableMedia>
	{
		IPlayableMedia Find(object id);
	}

	/// <summary>
	/// One category of a media library (music, movies, podcasts...) with its shown title.
	/// </summary>
	public interface IMediaCategory
	{
		int Id { get; }

		string Title { get; }

		MediaCategoryType CategoryType { get; }
	}

	/// <summary>
	/// The categories a media library has.
	/// </summary>
	public interface IMediaCategoryList : System.Collections.ICollection
	{
		IMediaCategory this[int index] { get; }

		bool Contains(IMediaCategory value);
	}

	/// <summary>
	/// A manager that files media by category; what it can do is given by its capacitabilities.
	/// </summary>
	public interface IMediaCategoryManager : IMediaCapacitability
	{
	}

	public interface IMediaLibManager
	{
		IMediaCategoryList Categories { get; }
	}
}
