using System;
using System.Drawing;

namespace ZALRELIN.Device.Base.Photos
{
	/// <summary>
	/// What the photo database tells about a photo beyond its plain fields.
	/// </summary>
	[Flags]
	internal enum IOSPhotoStates
	{
		None = 0,
		IsEdited = 0x1,
		IsLivePhoto = 0x2,
		IsHEICImage = 0x4,
		IsFavorite = 0x8,
		IsBurstPick = 0x10
	}

	/// <summary>
	/// One photo or video of the photo library. The times are as stored (seconds since
	/// 2001-01-01); latitude and longitude are PositiveInfinity when the photo has no location.
	/// </summary>
	internal class IOSPhotoRecord : DataRecord
	{
		public int id;
		public string uid;
		public string title;
		public string syntitle;
		public string filename;
		public string originalfilename;
		public string path;
		public string extension;
		public string mimetype;
		public MediaType mediaType;
		public StoreMedium storeMedium;
		public MediaAttributes attrs;
		public IOSPhotoStates state;
		public double addeddbTime;
		public double datecreated;
		public double datemodified;
		public long filesize;
		public int thumbnailindex;
		public Size resolution;
		public double duration;
		public double latitude;
		public double longitude;
		public string LivePhotoPath;
		public string LivePhotoName;
		public string burstuid;
	}

	/// <summary>
	/// An album of the photo library. albumType tells a real folder from a virtual one (a view
	/// onto photos kept elsewhere).
	/// </summary>
	internal class IOSPhotoFolderRecord : DataRecord
	{
		public int id;
		public string uid;
		public string title;
		public string keyPhotoId;
		public MediaFolderKind kind;
		public MediaFolderCategory category;
		public AlbumType albumType;

		public IOSPhotoFolderRecord()
		{
		}

		public IOSPhotoFolderRecord(int id, string uid, string title, MediaFolderCategory category, AlbumType albumType)
		{
			this.id = id;
			this.uid = uid;
			this.title = title;
			this.category = category;
			this.albumType = albumType;
		}
	}

	/// <summary>
	/// An album shown among the favorite folders, with the kind of album it is (subClass).
	/// </summary>
	internal class IOSFavoriteFolderRecord : IOSPhotoFolderRecord
	{
		public FavoriteSubClass subClass;
	}

	/// <summary>
	/// A photo's place in a favorite folder: mediaId is the photo's uid, order its position.
	/// </summary>
	internal class IOSFavoriteItemRecord : DataRecord
	{
		public string id;
		public string mediaId;
		public int order;
		public MediaFolderCategory category;
	}
}
