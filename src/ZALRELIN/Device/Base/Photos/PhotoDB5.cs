/*
 * Reads a device photo-library SQLite database and turns its album and asset rows into folder,
 * favorite-folder, favorite-item and photo records. The constructor stores the path and version,
 * opens the helper connection and builds the version-dependent SQL text in InitSqls; after that,
 * the major version decides which queries run. Rows are read into small holder classes (AlbumInfo,
 * FavoriteInfo, PhotoInfo), whose Fill methods classify them and copy them into the output
 * records. Queries that list album members need the super numbers from Z_PRIMARYKEY, which
 * InitPrimaryKeys loads on first use and which are formatted into the join-table names. GetAlbums,
 * GetFavoriteAlbums, GetPhotos and GetPhoto are the public entry points, and Dispose releases the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;

using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Conversion;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Base.Photos
{
	internal class PhotoDB5 : IPhotoDB, IDisposable
	{
		/// <summary>
		/// Its Major number chooses the SQL: 7 and up adds subtype and editor columns, 8 and up
		/// adds trash filters, titles, favorites and burst columns, and later majors turn on
		/// selfies, people, places, depth effect, animated and hidden folders.
		/// </summary>
		private Version dbVersion;
		/// <summary>
		/// Created in the constructor with Unix-epoch date handling, disposed in Dispose(true), and
		/// also closed by GetCameraPhotos.
		/// </summary>
		private SqliteHelper connection;
		private string dbPath;
		/// <summary>
		/// Stays null until InitPrimaryKeys runs while the database file exists, so a null value
		/// also means the super numbers have not been loaded yet.
		/// </summary>
		private List<PrimaryKey> primaryKeys;
		private int albumsuper;
		/// <summary>
		/// Z_SUPER of the FaceAlbum entity, or of LegacyFaceAlbum when FaceAlbum is absent,
		/// formatted as {0} into join-table names such as Z_{0}ASSETS; it stays 0 if no matching
		/// key row is found.
		/// </summary>
		private int facealbumsuper;
		/// <summary>
		/// Z_SUPER of the Asset entity, formatted as {1} into member-column names such as
		/// Z_{1}ASSETS and Z_FOK_{1}ASSETS.
		/// </summary>
		private int assetsuper;
		private const int PHOTOLIB_ID = -1;

		#region column struct
		/// <summary>
		/// Receives each distinct nonzero ZKINDSUBTYPE value, which selectCameraVirtualAlbumType
		/// returns under the alias cameratype.
		/// </summary>
		private class CameraType
		{
			[Obfuscation]
			public int cameratype;
		}
		/// <summary>
		/// Receives one person key (ZPERSON) per row from the people-id queries under the alias
		/// pid; QueryPeopleAlbums runs one album query for each.
		/// </summary>
		private class PeopleID
		{
			[Obfuscation]
			public int pid;
		}
		/// <summary>
		/// Receives one distinct ZAVALANCHEUUID per burst; QueryCameraBursts runs one photo query
		/// for each.
		/// </summary>
		private class CameraBurstsUUID
		{
			[Obfuscation]
			public string burstsuuid;
		}

		/// <summary>
		/// One Z_PRIMARYKEY row. InitPrimaryKeys finds entries by name and keeps only their super
		/// values.
		/// </summary>
		private class PrimaryKey
		{
			[Obfuscation]
			public int id;
			[Obfuscation]
			public string name;
			[Obfuscation]
			public int super;
			[Obfuscation]
			public int max;
		}

		/// <summary>
		/// Positive values are compared with ZGENERICALBUM.ZKIND. Negative values are the synthetic
		/// kinds that the Recently Deleted and Hidden album queries return in their kind column
		/// (-6, -16), so those rows take the matching branches in Fill.
		/// </summary>
		public enum AlbumKind
		{
			None = 0,
			User = 2,
			Face = 15,
			Camera = 1000,
			VirtualCamera = 3999,
			Generic = 1550,
			Event = 1551,
			MyStream = 1500,
			SharedStream = 1505,
			PhotoLib = 1552,
			LastImport = 1603,
			RecentlyDeleted = (-6),
			People = (-12),
			DepthEffect = (-14),
			Animated = -15,
			Hidden = -16,
		}

		/// <summary>
		/// One album row, taken either from ZGENERICALBUM or from a synthetic single-row query. uid
		/// and keyphotouid are object because the column may come back as bytes or as text, and
		/// ValueToGuidString turns either into a string.
		/// </summary>
		private class AlbumInfo
		{
			[Obfuscation]
			public int id;
			[Obfuscation]
			public object uid;
			[Obfuscation]
			public AlbumKind kind;
			[Obfuscation]
			public Kindsubtype subtype;
			[Obfuscation]
			public string title;
			[Obfuscation]
			public int photocount;
			[Obfuscation]
			public int keyphoto;
			[Obfuscation]
			public object keyphotouid;
			[Obfuscation]
			public int icloudstate;

			/// <summary>
			/// Copies id, uid, title and key photo first, then lets the kind override kind,
			/// category, album type and sometimes id and title. RecentlyDeleted, Hidden and People
			/// get a fixed negative id and a fresh random uid on every call, so their uid changes
			/// between calls. Any kind classified Virtual is later dropped by GetAlbums, which
			/// keeps only Real folders.
			/// </summary>
			public void Fill(IOSPhotoFolderRecord record)
			{
				record.id = id;

				record.uid = ValueToGuidString(uid);
				record.title = title;
				record.keyPhotoId = ValueToGuidString(keyphotouid);
				switch (kind)
				{
					case AlbumKind.User:
					case AlbumKind.Face:
					case AlbumKind.Event:
					case AlbumKind.Generic:
						record.kind = MediaFolderKind.Album;
						record.category = MediaFolderCategory.None;
						record.albumType = AlbumType.Virtual;
						break;
					case AlbumKind.Camera:
						record.kind = MediaFolderKind.Real;
						record.category = MediaFolderCategory.CameraRoll;
						record.albumType = AlbumType.Real;
						// The stored title is replaced by the localized Camera Roll text.
						record.title = ML.GetText("INF_PhotoCameraRoll", "Camera Roll");
						break;
					case AlbumKind.VirtualCamera:
						record.kind = MediaFolderKind.Real;
						record.category = MediaFolderCategory.CameraRoll;
						record.albumType = AlbumType.Real;
						// icloudstate comes from ZCLOUDLOCALSTATE and is read only by the version
						// 8+ album query. Zero keeps the Camera Roll text. Any other value asks
						// for the same text key with the default "All Photos", and GetPhotos
						// compares a folder title against that exact call to decide the store
						// medium.
						if (icloudstate == 0)
						{
							record.title = ML.GetText("INF_PhotoCameraRoll", "Camera Roll");
						}
						else
						{                          
							record.title = ML.GetText("INF_PhotoCameraRoll", "All Photos");
						}
						break;
					case AlbumKind.SharedStream:
						record.kind = MediaFolderKind.Virtual;
						record.category = MediaFolderCategory.Shared;
						record.albumType = AlbumType.Real;
						break;
					case AlbumKind.MyStream:
						record.kind = MediaFolderKind.Real;
						record.category = MediaFolderCategory.PhotoStream;
						record.albumType = AlbumType.Real;
						record.title = ML.GetText("INF_PhotoStream", "My Photo Stream");
						break;
					case AlbumKind.PhotoLib:
						record.kind = MediaFolderKind.Real;
                        // The library folder is given id 0 in place of its table key.
                        record.id = 0;
						record.category = MediaFolderCategory.AllPhotos;
						record.albumType = AlbumType.Real;
						record.title = ML.GetText("INF_PhotoLibrary", "Photo Libary");
						break;
					case AlbumKind.LastImport:
						record.kind = MediaFolderKind.Real;
						record.albumType = AlbumType.Virtual;
						record.category = MediaFolderCategory.None;
						break;
					case AlbumKind.RecentlyDeleted:
						record.kind = MediaFolderKind.Real;
						record.id = -6;
						record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
						record.albumType = AlbumType.Real;
						record.category = MediaFolderCategory.RecentlyDeleted;
						record.title = ML.GetText("INF_RecentlyDeleted", "Recently Deleted");
						break;
					case AlbumKind.Hidden:
						record.kind = MediaFolderKind.Real;
						record.id = -16;
						record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
						record.albumType = AlbumType.Real;
						record.category = MediaFolderCategory.Hidden;
						record.title = ML.GetText("INF_Hidden", "Hidden");
						break;
					case AlbumKind.People:
						record.kind = MediaFolderKind.Virtual;
						record.id = -12;
						record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
						record.albumType = AlbumType.Real;
						record.category = MediaFolderCategory.CameraRoll;
						record.title = ML.GetText("INF_People", "People");
						break;
					// Kinds not listed, such as None or the negative virtual kinds, become
					// Virtual, so GetAlbums leaves them out.
					default:
						record.kind = MediaFolderKind.Virtual;
						record.albumType = AlbumType.Virtual;
						record.category = MediaFolderCategory.None;
						break;
				}
			}

			/// <summary>
			/// Kinds from the album table are mapped directly. For any other kind the row's subtype
			/// decides, and the virtual-album queries supply that subtype under the alias subtype.
			/// Each smart folder gets a fixed negative id and a fixed uid, so the same folder keeps
			/// the same identity between calls.
			/// </summary>
			public void Fill(IOSFavoriteFolderRecord record)
			{
				record.id = id;

				record.uid = ValueToGuidString(uid);
				record.title = title;
				record.keyPhotoId = ValueToGuidString(keyphotouid);
				switch (kind)
				{
					case AlbumKind.Generic:
						record.kind = MediaFolderKind.Album;
						record.category = MediaFolderCategory.AllPhotos;
						record.subClass = FavoriteSubClass.UserAlbum;
						record.albumType = AlbumType.Virtual;
						break;
					case AlbumKind.Face:
						record.kind = MediaFolderKind.Album;
						record.category = MediaFolderCategory.AllPhotos;
						record.subClass = FavoriteSubClass.Faces;
						record.albumType = AlbumType.Virtual;
						break;
					case AlbumKind.Event:
						record.kind = MediaFolderKind.Album;
						record.category = MediaFolderCategory.AllPhotos;
						record.subClass = FavoriteSubClass.Albums;
						record.albumType = AlbumType.Virtual;
						break;
					case AlbumKind.User:
						record.kind = MediaFolderKind.Album;
						record.category = MediaFolderCategory.CameraRoll;
						record.subClass = FavoriteSubClass.None;
						record.albumType = AlbumType.Virtual;
						break;
					case AlbumKind.LastImport:
						record.kind = MediaFolderKind.Real;
						// LastImport gets a fixed uid in place of the row's own uid.
						record.uid = "53CA8F81-666D-40D5-B492-4BA1F6B8F341";
						record.subClass = FavoriteSubClass.LastImport;
						record.albumType = AlbumType.Virtual;
						record.category = MediaFolderCategory.CameraRoll;
						record.title = ML.GetText("INF_LastImport", "LastImport");
						break;
					// Reached by rows whose kind is not one of the five album kinds above, which
					// includes every synthetic virtual-album row, since those select a subtype
					// rather than a kind.
					default:
						switch (subtype)
						{
							case Kindsubtype.Selfies:
								record.kind = MediaFolderKind.Smart;
								record.id = -5;
								record.uid = "97693223-2B08-4A95-B09F-8BDEFE113C07";
								record.subClass = FavoriteSubClass.Selfies;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_Selfies", "Selfies");
								break;
							case Kindsubtype.Panoramas:
								record.kind = MediaFolderKind.Smart;
								record.id = -1;
								record.uid = "428B64AA-0D5A-4AA8-969B-A3F02DE1E0D6";
								record.subClass = FavoriteSubClass.Panoramas;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_Panoramas", "Panoramas");
								break;
							case Kindsubtype.Videos:
								record.kind = MediaFolderKind.Smart;
								record.id = -7;
								record.uid = "5E223119-2205-4EA4-A8DF-FDC4E330549D";
								record.subClass = FavoriteSubClass.Videos;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_Videos", "Videos");
								break;
							case Kindsubtype.Screenshots:
								record.kind = MediaFolderKind.Smart;
								record.id = -2;
								record.uid = "72F0E12B-03EA-411E-A47A-1DD6FF834A02";
								record.subClass = FavoriteSubClass.Screenshots;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_Screenshot", "Screenshots");
								break;
							case Kindsubtype.Bursts:
								record.kind = MediaFolderKind.Smart;
								record.id = -8;
								record.uid = "C2E905F4-18F4-40C2-BC13-5300BD648807";
								record.subClass = FavoriteSubClass.Bursts;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_Bursts", "Bursts");
								break;
							case Kindsubtype.AllImport:
								record.kind = MediaFolderKind.Smart;
								record.id = -9;
								record.uid = "3F556EAE-B072-4055-B41E-BEDA118386C5";
								record.subClass = FavoriteSubClass.AllImport;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_AllImport", "AllImport");
								break;
							case Kindsubtype.LivePhotos:
								record.kind = MediaFolderKind.Smart;
								record.id = -11;
								record.uid = "41FB45A6-8AFA-4538-A24B-CB6EDBFFC8DC";
								record.subClass = FavoriteSubClass.LivePhoto;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_LivePhotos", "LivePhotos");
								break;
							case Kindsubtype.SloMo:
								record.kind = MediaFolderKind.Smart;
								record.id = -3;
								record.uid = "B9F97794-70FC-4C86-A0EA-355C7A7AFD4B";
								record.subClass = FavoriteSubClass.Slomotion;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_SloMo", "Slo-mo");
								break;
							case Kindsubtype.TimeLapse:
								record.kind = MediaFolderKind.Smart;
								record.id = -4;
								record.uid = "840F7216-F10E-4D47-9935-10AF08046573";
								record.subClass = FavoriteSubClass.TimeLapse;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_TimeLapse", "Time-lapse");
								break;
							case Kindsubtype.Favorites:
								record.kind = MediaFolderKind.Smart;
								record.id = -10;
								record.uid = "F1792C63-3E10-44AB-8072-1387CD383467";
								record.subClass = FavoriteSubClass.Favorites;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_Favorites", "Favorites");
								break;
							case Kindsubtype.Places:
								record.kind = MediaFolderKind.Smart;
								record.id = -11;
								record.uid = "13A4349C-0597-416c-8A82-043D83AB3A54";
								record.subClass = FavoriteSubClass.Places;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_Places", "Places");
								break;
							// The row's id and uid are kept; they are the person's Z_PK and
							// ZPERSONUUID. selectCameraPeople later matches that Z_PK against
							// ZDETECTEDFACE.ZPERSON. An empty name is filled in by
							// GetFolderRecords.
							case Kindsubtype.People:
								record.kind = MediaFolderKind.Smart;
								record.subClass = FavoriteSubClass.People;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
                                if (!string.IsNullOrEmpty(title))
                                {
                                    record.title = title;
                                }
								break;
							case PhotoDB5.Kindsubtype.DepthEffect:
								record.kind = MediaFolderKind.Smart;
								record.id = -14;
								record.uid = "695E1439-3C26-4d54-9AB3-488B86FED069";
								record.subClass = FavoriteSubClass.DepthEffect;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_DepthEffect", "DepthEffect");
								break;
							case PhotoDB5.Kindsubtype.Animated:
								record.kind = MediaFolderKind.Smart;
								record.id = -15;
								record.uid = "E451A714-8C6D-4906-B59A-13728F824A04";
								record.subClass = FavoriteSubClass.Animated;
								record.albumType = AlbumType.Virtual;
								record.category = MediaFolderCategory.CameraRoll;
								record.title = ML.GetText("INF_Animated", "Animated");
								break;
							// An unknown subtype gives a Real record with a random uid.
							// GetFolderRecords keeps only Virtual records, so such a row never
							// reaches the caller.
							default:
								record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
								record.albumType = AlbumType.Real;
								record.category = MediaFolderCategory.None;
								record.subClass = FavoriteSubClass.None;
								break;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Matches ZKIND. The value 1 is also what the video queries filter on.
		/// </summary>
		private enum AssetKind
		{
			Photo = 0,
			Video = 1,
			Audio = 2,
		}

		/// <summary>
		/// Matches ZSAVEDASSETTYPE. The camera-roll photo queries select the saved types 0, 1, 3, 5
		/// and 6.
		/// </summary>
		private enum AssetType
		{
			None = 0,
			MyStream = 2,
			Camera = 3,
			ShareStream = 4,
			Import = 5,
			iCloudCamera = 6,
			PhotoLib = 256,
		}

		/// <summary>
		/// Positive values are raw ZKINDSUBTYPE values (1, 2, 10, 101, 102), and QueryPhotos passes
		/// these same numbers to QueryCameraVirtualAlbumPhotos. Negative values are the synthetic
		/// subtypes that the smart-album count queries return, for example -5 for selfies or -7 for
		/// bursts.
		/// </summary>
		private enum Kindsubtype
		{
			None = 0,
			Selfies = -5,
			Panoramas = 1,
			Videos = -1,
			LivePhotos = 2,
			SloMo = 101,
			TimeLapse = 102,
			Bursts = -7,
			Screenshots = 10,
			AllImport = -8,
			LastImport = -9,
			Favorites = -10,
			Places = -11,
			People = -12,
			DepthEffect = -14,
			Animated = -15,
		}

		/// <summary>
		/// One member of a favorite folder. order is filled only by selectVirtualAlbumPhotosSql,
		/// which reads it from Z_FOK_{1}ASSETS; the other favorite queries select no order column.
		/// </summary>
		private class FavoriteInfo
		{
			[Obfuscation]
			public int id;
			[Obfuscation]
			public object uid;
			[Obfuscation]
			public int order;
			[Obfuscation]
			public AssetType assetype;

			/// <summary>
			/// The item id is a new random UUID on every call, so only mediaId links the item to a
			/// photo uid. The saved asset type picks the category, and Import counts as camera
			/// roll.
			/// </summary>
			public void Fill(IOSFavoriteItemRecord record)
			{
				record.id = GuidHelper.ToUUIDString(Guid.NewGuid());
				record.order = order;
				record.mediaId = ValueToGuidString(uid);
				switch (assetype)
				{
					case AssetType.PhotoLib:
						record.category = MediaFolderCategory.AllPhotos;
						break;
					case AssetType.None:
					case AssetType.Camera:
					case AssetType.Import:
						record.category = MediaFolderCategory.CameraRoll;
						break;
					case AssetType.MyStream:
						record.category = MediaFolderCategory.PhotoStream;
						break;
					case AssetType.ShareStream:
						record.category = MediaFolderCategory.Shared;
						break;
					case AssetType.iCloudCamera:
						record.category = MediaFolderCategory.Cloud;
						break;
					default:
						record.category = MediaFolderCategory.AllPhotos;
						break;
				}
			}
		}

		/// <summary>
		/// One asset row joined with its additional attributes. The date columns are cast to double
		/// in SQL so they land in the double fields without conversion. Columns that exist only on
		/// version 8+ databases are read under their raw names (ZFAVORITE, ZAVALANCHEUUID, and the
		/// rest), which match the field names.
		/// </summary>
		private class PhotoInfo
		{
			[Obfuscation]
			public int id;
			[Obfuscation]
			public object uid;
			[Obfuscation]
			public string title; //title
			[Obfuscation]
			public string filename;
			[Obfuscation]
			public string directory;
			[Obfuscation]
			public string uti;
			[Obfuscation]
			public long filesize;
			[Obfuscation]
			public AssetKind kind;
			[Obfuscation]
			public double addeddbTime;
			[Obfuscation]
			public double datecreated;
			[Obfuscation]
			public double datemodified;
			[Obfuscation]
			public AssetType assetype;
			[Obfuscation]
			public int thumbnailIndex;
			/// <summary>
			/// Raw ZLOCATIONDATA. Fill reads it only when it is exactly 16 bytes long.
			/// </summary>
			[Obfuscation]
			public byte[] locationdata;
			[Obfuscation]
			public int width;
			[Obfuscation]
			public int height;
			[Obfuscation]
			public int complete;
			[Obfuscation]
			public double duration;
			[Obfuscation]
			public string originalfilename;
			[Obfuscation]
			public int isadjustments;
			[Obfuscation]
			public string editorid;
			[Obfuscation]
			public Kindsubtype kindsubtype;
			[Obfuscation]
			public int ZFAVORITE;
			[Obfuscation]
			public string ZAVALANCHEUUID;
			[Obfuscation]
			public int ZAVALANCHEPICKTYPE;
            [Obfuscation]
            public int ZMOMENT;

			/// <summary>
			/// Maps one asset into a photo record: identity and names, path and extension, store
			/// medium, dates and size, location, media type, and finally the state flags, which are
			/// OR-ed onto whatever state the record already has.
			/// </summary>
			public void Fill(IOSPhotoRecord record)
			{
				record.id = id;
				record.uid = ValueToGuidString(uid);
				record.syntitle = title;
				record.filename = filename;
                record.originalfilename = originalfilename;
				// When the record has no title, the filename without its extension is used; for
				// example IMG_0001.JPG gives IMG_0001. syntitle keeps the database title
				// separately.
				if (String.IsNullOrEmpty(record.title))
				{
					record.title = UnixPath.GetFileNameWithoutExtension(filename);
				}
				// 注意：有些文件没有后缀，例如：random.bin
				record.path = UnixPath.Combine(directory, filename);
				if (!String.IsNullOrEmpty(filename))
				{
					record.extension = UnixPath.GetExtensionWithoutDot(filename);
				}
				record.mimetype = MimeTypes.FromUTIType(uti);

				record.storeMedium = StoreMedium.Disk;
				// An asset counts as on disk when its saved type is PhotoLib or its path starts
				// with DCIM. For example, a Camera asset at DCIM/.../IMG_0001.JPG stays Disk,
				// while a Camera asset whose path starts anywhere else becomes AppAndGroup.
				if ((assetype != AssetType.PhotoLib) && !record.path.StartsWith("DCIM"))
				{
					record.storeMedium = StoreMedium.AppAndGroup;
				}

				record.addeddbTime = addeddbTime;
				record.datecreated = datecreated;
				record.datemodified = datemodified;
				record.filesize = filesize;
				record.thumbnailindex = thumbnailIndex;
				record.resolution = new Size(width, height);
				record.duration = duration;
				// The 16 bytes are two doubles in machine byte order: latitude at offset 0 and
				// longitude at offset 8. Any other length, or no data, gives PositiveInfinity for
				// both, which marks the record as having no location.
				if ((locationdata?.Length ?? 0) == 16)
				{
					record.latitude = BitConverter.ToDouble(locationdata, 0);
					record.longitude = BitConverter.ToDouble(locationdata, 8);
				}
				else
				{
					record.latitude = Double.PositiveInfinity;
					record.longitude = Double.PositiveInfinity;
				}
				switch (kind)
				{
					case AssetKind.Video:
						// A video-kind asset whose extension is JPG in any letter case is reported
						// as a photo.
						if (String.Equals(record.extension, "JPG", StringComparison.OrdinalIgnoreCase))
						{
							record.mediaType = MediaType.Photo;
						}
						else
						{
							record.mediaType = MediaType.Video;
						}
						break;
					case AssetKind.Photo:
						record.mediaType = MediaType.Photo;
						break;
					case AssetKind.Audio:
						record.mediaType = MediaType.Audio;
						break;
				}

                //adj & isedited
                if (isadjustments != 0 || !String.IsNullOrEmpty(editorid))
                {
                    // An asset counts as edited when it has adjustments or an editor bundle id.
                    // Below version 7 neither column is selected, so the flag is not set.
                    record.state |= IOSPhotoStates.IsEdited;
                }
                //liveped
                if (kindsubtype == PhotoDB5.Kindsubtype.LivePhotos)
                {
                    // The companion video path is found by swapping the extension, so
                    // DCIM/.../IMG_0001.HEIC pairs with DCIM/.../IMG_0001.MOV.
                    record.state |= IOSPhotoStates.IsLivePhoto;
                    record.LivePhotoPath = UnixPath.ChangeExtension(record.path, ".MOV");
                    record.LivePhotoName = UnixPath.ChangeExtension(record.filename, ".MOV");
                }
                //heif
                if (HEIF.IsHEICFile(filename))
                {
                    // This check uses only the filename, so it works on every database version.
                    record.state |= IOSPhotoStates.IsHEICImage;
                }

                //fav
                if (ZFAVORITE != 0)
                {
                    // ZFAVORITE is selected only from version 8, so on older databases it stays 0
                    // and the flag is never set.
                    record.state |= IOSPhotoStates.IsFavorite;
                }

                //bursts
                if (!String.IsNullOrEmpty(ZAVALANCHEUUID))
                {
                    // A burst member always records its burst id, and only the picked frames,
                    // those with a nonzero pick type, get the IsBurstPick flag.
                    if(ZAVALANCHEPICKTYPE != 0)
                    {
                        record.state |= IOSPhotoStates.IsBurstPick;
                    }
                    record.burstuid = ZAVALANCHEUUID;
                }
			}

			/// <summary>
			/// Same mapping as FavoriteInfo.Fill but without order. Here Import falls through to
			/// the default AllPhotos instead of CameraRoll.
			/// </summary>
			public void Fill(IOSFavoriteItemRecord record)
			{
				record.id = GuidHelper.ToUUIDString(Guid.NewGuid());
				record.mediaId = ValueToGuidString(uid);
				switch (assetype)
				{
					case AssetType.PhotoLib:
						record.category = MediaFolderCategory.AllPhotos;
						break;
					case AssetType.None:
					case AssetType.Camera:
						record.category = MediaFolderCategory.CameraRoll;
						break;
					case AssetType.MyStream:
						record.category = MediaFolderCategory.PhotoStream;
						break;
					case AssetType.ShareStream:
						record.category = MediaFolderCategory.Shared;
						break;
					case AssetType.iCloudCamera:
						record.category = MediaFolderCategory.Cloud;
						break;
					default:
						record.category = MediaFolderCategory.AllPhotos;
						break;
				}
			}
		}
		#endregion

		#region query sql
        /// <summary>
        /// Uid given to the Photo Library folder that GetAlbums creates with id -1 when the
        /// database has no PhotoLib album.
        /// </summary>
        private readonly string LIBALBUM_GUID = "00000000-0000-0000-0000-000000000064";
        /// <summary>
        /// Uid given to the Camera Roll folder that GetAlbums creates with id -2 when no Camera or
        /// VirtualCamera album was found.
        /// </summary>
        private readonly string CameraAlbumGUID = "00000000-0000-0000-0000-000000000063";

		/// <summary>
		/// The aliases match the PrimaryKey field names id, name, max and super.
		/// </summary>
		private const string selectPrimaryKeySql =
		   "select Z_ENT as id, Z_NAME as name, Z_MAX as max, Z_SUPER as super from Z_PRIMARYKEY";

		private const string selectPhotoCountSql =
	 "select count(*) as count from ZGENERICASSET";

		private const string selectAlbumFieldsSql =
		"select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid ";

		/// <summary>
		/// Album query for databases below version 8: no trash filter, and no icloudstate column,
		/// so icloudstate stays 0. The left join keeps albums that have no key asset, with a null
		/// keyphotouid.
		/// </summary>
		private const string selectAlbumsSql =
		selectAlbumFieldsSql + " from ZGENERICALBUM as album left join ZGENERICASSET as asset on album.ZKEYASSET=asset.Z_PK ";

		/// <summary>
		/// Version 8+ album query. It adds ZCLOUDLOCALSTATE as icloudstate and skips albums whose
		/// ZTRASHEDSTATE is not 0.
		/// </summary>
		private const string selectIOS8AlbumsSql =
		"select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid , album.ZCLOUDLOCALSTATE as icloudstate " +
		" from ZGENERICALBUM as album left join ZGENERICASSET as asset on album.ZKEYASSET=asset.Z_PK  where album.ZTRASHEDSTATE = 0 ";


		private string selectPhotoFieldsSql;

		/// <summary>
		/// The left join brings in the original file size and dimensions; an asset with no
		/// attributes row still appears, with those fields null.
		/// </summary>
		private const string selectPhotoFromSql = " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET ";


		private string selectPhotosSql;

		private string selectAlbumPhotosSql;

		private string selectPhotoByZUUIDSql;


		//IOS5
		private string selectUserAlbumPhotosSql;
		//IOS8.0
		private string selectiOS8UserAlbumPhotoSql;
		//IOS8.1
		private string selectUserAlbumPhotosSqlIOS8;

		private string selectUserCameraPhotosSql_SE;
		private string selectUserCameraPhotosSqlIOS8_SE;
 
		private string selectRecentlyDeletedPhotos;

		#endregion

		#region iTunes virtual folder sql

		/// <summary>
		/// From version 12, every ZPERSON value in ZFACECROP is taken as a person to list.
		/// </summary>
		private const string selectPeopleAlbumId12 = "select ZPERSON as pid from ZFACECROP";
		/// <summary>
		/// Before version 12, a person is listed when they have faces and either no associated face
		/// group, or a key face while some face has no group-key marker. The people with the most
		/// faces come first.
		/// </summary>
		private const string selectPeopleAlbumId = @"select distinct(ZPERSON) as pid from ZDETECTEDFACE as face left join ZPERSON as people on face.[ZPERSON] = people.Z_PK  where ((people.ZASSOCIATEDFACEGROUP is null and people.ZFACECOUNT > 0)  or (face.ZFACEGROUPBEINGKEYFACE is null and people.Z_PK in (select Z_PK from ZPERSON where ZFACECOUNT > 0 and ZKEYFACE is not null)))  order by people.[ZFACECOUNT] DESC";

		/// <summary>
		/// Album row for one person. photocount is ZFACECOUNT, the title is the full name, and the
		/// key photo uid comes from an untrashed asset that holds one of the person's detected
		/// faces. If no untrashed asset matches, the row is filtered out.
		/// </summary>
		private const string selectPeopleAlbum =
			"select people.Z_PK as id, people.[ZPERSONUUID] as uid, -12 as subtype, " +
			" people.ZFACECOUNT as photocount, people.ZFULLNAME as title, 0 as keyphoto, asset.[ZUUID] as keyphotouid " +
			" from ZPERSON as people left join ZDETECTEDFACE as face on people.[Z_PK] = face.ZPERSON " +
			" left join ZGENERICASSET as asset on face.[ZASSET] = asset.Z_PK " +
			" where asset.ZTRASHEDSTATE = 0 And people.Z_PK = @id";
		/// <summary>
		/// Like every synthetic count query below, this one aggregates without GROUP BY, so SQLite
		/// returns exactly one row even when nothing matches: the count is then 0 and the bare
		/// ZUUID is null. When there are matches, ZUUID comes from one of the counted rows and
		/// serves as the key photo.
		/// </summary>
		private const string selectDepthEffectAlbum =
			"select -14 as id, '695E1439-3C26-4d54-9AB3-488B86FED069' as uid, -14 as subtype, count(*) as photocount, 'DepthEffect' as title, 0 as keyphoto, ZUUID as keyphotouid " +
			" from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and (a.ZCUSTOMRENDEREDVALUE = 8 or a.ZCUSTOMRENDEREDVALUE = 9)";

        /// <summary>
        /// Assets count as placed when ZLOCATIONHASH is neither null nor 0.
        /// </summary>
        private const string selectPlaceAlbum =
            "select -11 as id, 'D1E81625-C464-4558-AA79-7BE6EDE70590' as uid, -11 as subtype, count(*) as photocount, 'Places' as title, 0 as keyphoto, ZUUID as keyphotouid " +
            " from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and b.ZLOCATIONHASH != 0 and b.ZLOCATIONHASH is not null";

		/// <summary>
		/// Returns kind -6, so Fill takes the RecentlyDeleted branch, and counts assets with
		/// ZTRASHEDSTATE = 1.
		/// </summary>
		private const string selectRecentlyDeletedAlbum =
		"select -6 as id, '34626B4F-FE67-4249-B054-DD5C920EBA95' as uid, -6 as kind, count(*) as photocount, 'Recently Deleted' as title, -6 as keyphoto, ZUUID as keyphotouid " +
		" from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 1 ";

		/// <summary>
		/// Returns kind -16 and counts hidden assets that are not trashed.
		/// </summary>
		private const string selectHiddenAlbum =
		"select -16 as id, 'E0359E41-3DEC-4682-9D1C-EA778714B724' as uid, -16 as kind, count(*) as photocount, 'Hidden' as title, -16 as keyphoto, ZUUID as keyphotouid " +
		" from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZHIDDEN = 1 and a.ZTRASHEDSTATE = 0 ";

		/// <summary>
		/// Counts untrashed assets whose ZCAMERACAPTUREDEVICE is 1, returned with subtype -5.
		/// </summary>
		private const string selectSelfiesAlbum =
			"select -5 as id, '97693223-2B08-4A95-B09F-8BDEFE113C07' as uid, -5 as subtype, count(*) as photocount, 'Selfies' as title, -5 as keyphoto, ZUUID as keyphotouid " +
			" from ZGENERICASSET, ZADDITIONALASSETATTRIBUTES where ZGENERICASSET.ZADDITIONALATTRIBUTES = ZADDITIONALASSETATTRIBUTES.[Z_PK]  and ZTRASHEDSTATE = 0 and ZADDITIONALASSETATTRIBUTES.ZCAMERACAPTUREDEVICE = 1";

		private const string selectFavoritesAlbum =
		 "select -10 as id, 'F1792C63-3E10-44AB-8072-1387CD383467' as uid, -10 as subtype, count(*) as photocount, 'Favorites' as title, 0 as keyphoto, ZUUID as keyphotouid " +
		 " from ZGENERICASSET where ZTRASHEDSTATE = 0 and ZFAVORITE=1";

		/// <summary>
		/// Lists each distinct nonzero subtype among untrashed assets. QueryCameraVirtualAlbums
		/// then builds one album per value.
		/// </summary>
		private const string selectCameraVirtualAlbumType = "select DISTINCT ZKINDSUBTYPE as cameratype from ZGENERICASSET where ZKINDSUBTYPE != 0 and ZTRASHEDSTATE = 0 ";
		/// <summary>
		/// {0} is filled with one subtype value. The id 0, the shared uid and the empty title are
		/// replaced in Fill from the subtype; for example 101 becomes id -3 with the Slo-mo title.
		/// A value missing from Kindsubtype falls to the inner default and is dropped.
		/// </summary>
		private const string selectCameraVirtualAlbums =
			"select 0 as id, '18B063AD-8852-46C3-AEC3-F591F3FDDC3D' as uid, ZKINDSUBTYPE as subtype, count(*) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid " +
			" from ZGENERICASSET where ZTRASHEDSTATE = 0 and ZKINDSUBTYPE = {0}";

		/// <summary>
		/// Counts untrashed assets with ZKIND = 1; only assets that have an additional-attributes
		/// row are counted.
		/// </summary>
		private const string selectCameraVideosAlbums =
			"select -7 as id, '5E223119-2205-4EA4-A8DF-FDC4E330549D' as uid, -1 as subtype, count(*) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid " +
			" from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and  ZKIND = 1";

		/// <summary>
		/// photocount counts distinct burst ids, so it is the number of bursts, not the number of
		/// frames.
		/// </summary>
		private const string selectCameraBurstsAlbums =
			"select -8 as id, 'C2E905F4-18F4-40C2-BC13-5300BD648807' as uid, -7 as subtype, count(DISTINCT ZAVALANCHEUUID) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid " +
			" from ZGENERICASSET where ZTRASHEDSTATE = 0 and ZAVALANCHEUUID is not null order by  ZADDITIONALATTRIBUTES asc ";
		private const string selectCameraBurstsUUID =
			"select DISTINCT ZAVALANCHEUUID as burstsuuid from ZGENERICASSET WHERE  ZTRASHEDSTATE = 0 and  ZAVALANCHEUUID is not null";


		/// <summary>
		/// Base import count with no trash filter. The _8 variant adds ZTRASHEDSTATE = 0, and the
		/// _12 variant also tests the asset's ZIMPORTSESSION instead of the attributes'
		/// ZIMPORTSESSIONID.
		/// </summary>
		private const string selectCameraAllImportAlbums =
		    "select -9 as id, '3F556EAE-B072-4055-B41E-BEDA118386C5' as uid, -8 as subtype, count(b.Z_PK) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid " +
		    " from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and b.ZIMPORTSESSIONID is not null";

		private const string selectCameraAllImportAlbums_8 =
			"select -9 as id, '3F556EAE-B072-4055-B41E-BEDA118386C5' as uid, -8 as subtype, count(b.Z_PK) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid " +
			" from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and b.ZIMPORTSESSIONID is not null";

		private const string selectCameraAllImportAlbums_12 =
			"select -9 as id, '3F556EAE-B072-4055-B41E-BEDA118386C5' as uid, -8 as subtype, count(b.Z_PK) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid " +
			" from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and a.ZIMPORTSESSION is not null";

		private const string selectCameraAlbumId = "select Z_PK from ZGENERICALBUM where ZKIND = 1000";

        /// <summary>
        /// Counts untrashed assets whose type identifier is the GIF UTI.
        /// </summary>
        private const string selectGifAnimatedAlbums =
            "select -15 as id, 'E451A714-8C6D-4906-B59A-13728F824A04' as uid, -15 as subtype, count(*) as photocount, 'Animated' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET where ZTRASHEDSTATE = 0 and ZUNIFORMTYPEIDENTIFIER = 'com.compuserve.gif'";

		#endregion

		#region query virtual album photo sql

		/// <summary>
		/// Member query of a favorite folder. {0} and {1} are the face-album and asset super
		/// numbers, filled in by QueryVirtualAlbumPhotos.
		/// </summary>
		private string selectVirtualAlbumPhotosSql;

		private string selectVirtualAlbumPhotosOrderSql;

		/// <summary>
		/// {0} is a ZKINDSUBTYPE value, filled in by QueryCameraVirtualAlbumPhotos.
		/// </summary>
		private string selectCameraVirtualAlbumPhotos;

		private string selectCameraSelfies;
		private string selectCameraFavorites;

		private string selectCameraVideos;
		private string selectCameraBursts;

		private string selectCameraAllImport12;
		private string selectCameraAllImport;

		private string selectCameraLastImport;

		private string selectCameraPlaces;
		private string selectCameraPeople;
		private string selectDepthEffect;
        private string selectAnimatedGif;
		private string selectHiddenPhotos;


		#endregion

        /// <summary>
        /// Finalizer path. Dispose(false) leaves the managed connection alone.
        /// </summary>
        ~PhotoDB5()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose() releases the connection.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && connection != null)
            {
                connection.Dispose();
            }
        }

		/// <summary>
		/// The helper is created without checking Exists. InitSqls has to run here because every
		/// non-constant SQL field is null until it does.
		/// </summary>
		public PhotoDB5(string dbPath, Version dbVersion)
		{
			this.dbPath = dbPath;
			this.dbVersion = dbVersion;
			connection = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Unspecified);
			InitSqls(dbVersion);
		}
      
		#region assetsuper/albumsuper
		/// <summary>
		/// Runs at most once per instance, because primaryKeys being non-null ends it. If the file
		/// is missing nothing is loaded and the supers stay 0, so a formatted join reads Z_0ASSETS.
		/// The face-album super prefers FaceAlbum and falls back to LegacyFaceAlbum.
		/// </summary>
		private void InitPrimaryKeys()
		{
			if (Exists && primaryKeys == null)
			{
				primaryKeys = GetPrimayKeys();
				PrimaryKey pk = primaryKeys.Find(IsAlbumKey);
				if (pk != null)
				{
					albumsuper = pk.super;
				}

                pk = primaryKeys.Find(IsFaceAlbumKey);
                if (pk != null)
				{
					facealbumsuper = pk.super;
				}
                else
                {
                    pk = primaryKeys.Find(IsLegacyFaceAlbumKey);
                    if (pk != null)
                    {
                        facealbumsuper = pk.super;
                    }
                }

				pk = primaryKeys.Find(IsAssetKey);
				if (pk != null)
				{
					assetsuper = pk.super;
				}
			}
		}
		/// <summary>
		/// Entity names are matched without regard to case.
		/// </summary>
		private bool IsAlbumKey(PrimaryKey key)
		{
			return String.Equals(key.name, "Album", StringComparison.CurrentCultureIgnoreCase);
		}
        private bool IsFaceAlbumKey(PrimaryKey key)
        {
            return String.Equals(key.name, "FaceAlbum", StringComparison.CurrentCultureIgnoreCase);
        }
        private bool IsLegacyFaceAlbumKey(PrimaryKey key)
        {
            return String.Equals(key.name, "LegacyFaceAlbum", StringComparison.CurrentCultureIgnoreCase);
        }
		private bool IsAssetKey(PrimaryKey key)
		{
			return String.Equals(key.name, "Asset", StringComparison.CurrentCultureIgnoreCase);
		}
		#endregion

		#region Properties and method

		public bool Exists
		{
			get
			{
				return File.Exists(dbPath);
			}
		}

		/// <summary>
		/// Counts every ZGENERICASSET row, including trashed and hidden ones.
		/// </summary>
		public int GetPhotoCount()
		{
			return Convert.ToInt32(connection.ExecuteScalar(selectPhotoCountSql));
		}

		/// <summary>
		/// Looks up ZKIND by album uid. Any exception is logged and returns PhotoLib.
		/// </summary>
		public AlbumKind GetAlbumKind(string uid)
		{
			return QueryAlbumKind(uid);
		}

		/// <summary>
		/// Builds the real-folder list. The album-table rows plus the synthetic Recently Deleted
		/// and Hidden rows are filled, the first camera-type and the first library album are kept,
		/// empty untitled folders are dropped, and then a library and a camera roll are added if
		/// missing, with the camera folder moved to the front.
		/// </summary>
		public IList<IOSPhotoFolderRecord> GetAlbums()
		{
			List<IOSPhotoFolderRecord> records = new List<IOSPhotoFolderRecord>();

			IOSPhotoFolderRecord ephoto = null;
			IOSPhotoFolderRecord sphoto = null;

			List<AlbumInfo> albums;
			
			// The cast needs QueryAlbums to return a List, which ExecuteDataList provides, because
			// the extra rows are appended to it below.
			albums = (List<AlbumInfo>)QueryAlbums();

			// Each of these returns null below its version (8 for Recently Deleted, 12 for
			// Hidden). Otherwise it returns a single count row, even one with a count of 0.
			AlbumInfo recent = QueryRecentlyDeletedAlbums();
			if (recent != null)
			{
				albums.Add(recent);
			}

			AlbumInfo hidden = QueryHiddenAlbums();
			if (hidden != null)
			{
				albums.Add(hidden);
			}


			foreach (AlbumInfo record in albums)
			{
				try
				{
					IOSPhotoFolderRecord iosrec = new IOSPhotoFolderRecord();
					record.Fill(iosrec);

					// Only the first Camera or VirtualCamera album and the first PhotoLib album
					// are kept. continue skips any later one before it can be added.
					switch (record.kind)
					{
						case AlbumKind.Camera:
						case AlbumKind.VirtualCamera:
							if (ephoto != null)
							{
								continue;
							}
							ephoto = iosrec;
							break;
						case AlbumKind.PhotoLib:
							if (sphoto!=null)
							{
							    continue;
							}
							if (String.IsNullOrEmpty(iosrec.title))
							{
								iosrec.title = ML.GetText("INF_PhotoLibrary", "Photo Library");
							}
							sphoto = iosrec;							
							break;
						case AlbumKind.Hidden:
							if (String.IsNullOrEmpty(iosrec.title))
							{
								iosrec.title = ML.GetText("INF_Hidden", "Hidden");
							}
							break;
						case AlbumKind.RecentlyDeleted:
							// Recently Deleted is listed only when it holds at least one asset.
							if (record.photocount == 0)
							{
								continue;
							}
							else
							{
								if (String.IsNullOrEmpty(iosrec.title))
								{
									iosrec.title = ML.GetText("INF_RecentlyDeleted", "Recently Deleted");
								}
							}
							break;
						case AlbumKind.People:
							if (String.IsNullOrEmpty(iosrec.title))
							{
								iosrec.title = ML.GetText("INF_People", "People");
							}
							break;
						default:
							break;
					}
                    // Only Real folders are returned, and only those that have a title or a
                    // nonzero count.
                    if (iosrec.albumType == AlbumType.Real)
                    {
                        if (!String.IsNullOrEmpty(iosrec.title) || record.photocount != 0)
                        {
							records.Add(iosrec);
						}
                    }
				}
				catch (Exception ex)
				{
					// A failure on one album is logged and the loop goes on with the next.
					Loger.WriteLine(string.Format("Parse Album {0} Error: ", record.title), ex);
				}
			}

			// With no library album, one is created with id -1. It is placed at index 1 when a
			// camera folder exists and at 0 otherwise.
			if (sphoto == null)
			{
                sphoto = new IOSPhotoFolderRecord(-1, LIBALBUM_GUID, ML.GetText("INF_PhotoLibrary", "Photo Library"), MediaFolderCategory.AllPhotos, AlbumType.Real);

				if (ephoto != null)
				{
					records.Insert(1, sphoto);
				}
				else
				{
					records.Insert(0, sphoto);
				}
			}

			// For example, [A, Camera] becomes [A, Library, Camera] after the insert and [Camera,
			// A, Library] after the move. A list of one, or one that already starts with the
			// camera folder, is left as is.
			if (ephoto != null)
			{
				if (records.Count >1 && records[0] != ephoto)
				{
					records.Remove(ephoto);
					records.Insert(0, ephoto);
				}
			}
			else if (ephoto == null)
			{
                // With no camera album, a Camera Roll with id -2 is put at index 0. With neither
                // album the result starts with [Camera Roll, Photo Library].
                sphoto = new IOSPhotoFolderRecord(-2, CameraAlbumGUID, ML.GetText("INF_PhotoCameraRoll", "Camera Roll"), MediaFolderCategory.CameraRoll, AlbumType.Real);
                records.Insert(0, sphoto);
			}
			return records;
		}

		/// <summary>
		/// Fills favorite-folder records. Unnamed people are numbered in order, so two of them
		/// become People1 and People2. From version 12, imports and depth-effect folders are
		/// renamed. Only Virtual records are kept.
		/// </summary>
		private IList<IOSFavoriteFolderRecord> GetFolderRecords(List<AlbumInfo> albums)
		{
			int peoplesCount = 0;
			List<IOSFavoriteFolderRecord> records = new List<IOSFavoriteFolderRecord>();
			foreach (AlbumInfo record in albums)
			{
				if (record != null)
				{
					try
					{
						IOSFavoriteFolderRecord iosrec = new IOSFavoriteFolderRecord();
						record.Fill(iosrec);
						if (iosrec.subClass == FavoriteSubClass.People)
						{
							if (String.IsNullOrEmpty(record.title))
							{
								++peoplesCount;
								iosrec.title = string.Format("People{0}", peoplesCount);
							}
						}
                        // From version 12 these two folders get the Imports and Portrait titles in
                        // place of the ones Fill set.
                        if (dbVersion.Major >= 12)
                        {
                            if (iosrec.subClass == FavoriteSubClass.AllImport)
                            {
                                iosrec.title = ML.GetText("INF_Imports", "Imports");
                            }
                            else if (iosrec.subClass == FavoriteSubClass.DepthEffect)
                            {
                                iosrec.title = ML.GetText("INF_Portrait", "Portrait");
                            }
                        }
                        if (iosrec.albumType == AlbumType.Virtual)
                        {
                            // A folder whose kind is LastImport or DepthEffect is kept only when
                            // its count is nonzero; every other Virtual folder is kept whatever
                            // its count.
                            if ((record.kind != AlbumKind.LastImport && record.kind != AlbumKind.DepthEffect) || record.photocount != 0)
                            {
                                records.Add(iosrec);
                            }
                        }
					}
					catch (Exception ex)
					{
						Loger.WriteLine("Parse favorite album error: ", ex);
					}
				}
			}
			return records;
		}

		/// <summary>
		/// Collects the smart folders in display order: favorites, selfies, videos, bursts,
		/// animated, camera-subtype folders, all imports, places, people, depth effect. The
		/// synthetic count queries always return one row, so a count check is what drops empty
		/// ones. Places, people and depth effect are added without that check.
		/// </summary>
		private IList<IOSFavoriteFolderRecord> GetVirtualFavoriteAlbums()
		{
			List<AlbumInfo> albums = new List<AlbumInfo>();
			AlbumInfo fav = QueryFavoritesAlbum();
			if ((fav != null) && (fav.photocount > 0))
			{
				albums.Add(fav);
			}
            AlbumInfo selfies = QuerySelfiesAlbum();
            if ((selfies != null) && (selfies.photocount > 0))
			{
                albums.Add(selfies);
			}
            AlbumInfo videos = QueryCameraVideosAlbum();
            if (videos != null && videos.photocount > 0)
            {
                albums.Add(videos);
            }
            AlbumInfo bursts = QueryCameraBurstsAlbum();
            if (bursts != null && bursts.photocount > 0)
            {
                albums.Add(bursts);
            }

            AlbumInfo animated = QueryCameraGifAnimatedAlbum();
            if (animated != null && animated.photocount>0)
            {
                albums.Add(animated);
            }

			IList<AlbumInfo> cameras = QueryCameraVirtualAlbums();
            if (cameras != null)
            {
				foreach(AlbumInfo info in cameras){
                    if (info.photocount > 0)
                    {
                        albums.Add(info);
                    }
                }
            }

			AlbumInfo import = QueryCameraAllImportAlbum();
            if (import != null && import.photocount > 0)
            {
                albums.Add(import);
            }

			AlbumInfo places = QueryPlacesAlbum();
			if (places != null)
			{
				albums.Add(places);
			}

			IList<AlbumInfo> peoples = QueryPeopleAlbums();
			if (peoples != null)
			{
				foreach(AlbumInfo info in peoples){
				
					albums.Add(info);
                }
			}

			AlbumInfo deffect = QueryDepthEffectAlbum();
			if (deffect != null)
			{
				albums.Add(deffect);
			}

			// GetFolderRecords applies the per-kind titles and the Virtual-only filter.
			return GetFolderRecords(albums);
		}

		/// <summary>
		/// Smart folders come first, followed by album-table rows passed through the same filter,
		/// where user, face, event, generic and last-import albums qualify.
		/// </summary>
		public IList<IOSFavoriteFolderRecord> GetFavoriteAlbums()
		{
			List<IOSFavoriteFolderRecord> records = new List<IOSFavoriteFolderRecord>();

			List<AlbumInfo> albums = new List<AlbumInfo>(QueryAlbums());
			records.AddRange(GetVirtualFavoriteAlbums());

			records.AddRange(GetFolderRecords(albums));

			return records;
		}

		/// <summary>
		/// Runs the folder's query and fills one record per row. Some categories force the
		/// AppAndGroup store medium, and a row that fails is logged and skipped.
		/// </summary>
		public IList<IOSPhotoRecord> GetPhotos(IBaseIOSPhotoFolder folder)
		{
			List<IOSPhotoRecord> records = new List<IOSPhotoRecord>();

			IList<PhotoInfo> photoList = QueryPhotos(folder);
			

			foreach (PhotoInfo info in photoList)
			{
				try
				{
					IOSPhotoRecord record = new IOSPhotoRecord();
					info.Fill(record);
					switch (folder.Category)
					{
						case MediaFolderCategory.CameraRoll:
							// The camera-roll folder is treated as app storage only when its title
							// equals the text the VirtualCamera branch of Fill gives for a nonzero
							// cloud state.
							if (String.Equals(folder.Title, ML.GetText("INF_PhotoCameraRoll", "All Photos")))
							{
								record.storeMedium = StoreMedium.AppAndGroup;
							}
							break;
						case MediaFolderCategory.Cloud:
						case MediaFolderCategory.VideoCamera:
							record.storeMedium = StoreMedium.AppAndGroup;
							break;
					}


					// For the Recently Deleted and Hidden folders the Hidden attribute bit is
					// removed from each record. The check before the mask only avoids a write when
					// the bit is already clear.
					if ((folder.Category == MediaFolderCategory.RecentlyDeleted) || (folder.Category == MediaFolderCategory.Hidden))
					{
						if ((record.attrs & MediaAttributes.Hidden) == MediaAttributes.Hidden)
						{
							record.attrs &= ~MediaAttributes.Hidden;
						}
					}

					records.Add(record);
				}
				catch (Exception ex)
				{
					Loger.WriteLine(string.Format("Parse Photo {0} Error: ", info.title), ex);
				}
			}

			return records;
		}

		/// <summary>
		/// Each member becomes an item with a new random id. A row that fails is logged with its
		/// uid and skipped.
		/// </summary>
		public IList<IOSFavoriteItemRecord> GetPhotos(IBaseIOSFavoriteFolder folder)
		{
			List<IOSFavoriteItemRecord> records = new List<IOSFavoriteItemRecord>();

			IList<FavoriteInfo> photoList = QueryPhotos(folder);

			foreach (FavoriteInfo info in photoList)
			{
				try
				{
					IOSFavoriteItemRecord record = new IOSFavoriteItemRecord();
					info.Fill(record);
					records.Add(record);
				}
				catch (Exception ex)
				{
					Loger.WriteLine(string.Format("Parse Photo {0} Error: ", info.uid), ex);
				}
			}

			return records;
		}

		public IOSPhotoRecord GetPhoto(string uid)
		{
			object olduid;
			// From version 8 the uid is matched as text; older databases store ZUUID as bytes, so
			// the string is converted before matching.
			if (dbVersion.Major >= 8)
			{
				olduid = uid;
			}
			else
			{
				olduid = GuidHelper.GetBytes(uid);
			}
			
            IList<PhotoInfo> info = connection.ExecuteDataList<PhotoInfo>(selectPhotoByZUUIDSql, new SQLiteParameter("@id", olduid));
			// Returns the first matching row, or null when nothing matches.
			if (info != null && info.Count > 0)
			{
				IOSPhotoRecord newinfo = new IOSPhotoRecord();
				info[0].Fill(newinfo);
				return newinfo;
			}
			return null;
		}
		#endregion

		#region Private


	 #region query photo album
		/// <summary>
		/// Linear search by id. A null or empty list, or no match, returns null.
		/// </summary>
		private IOSPhotoRecord FindLiveRecord(List<IOSPhotoRecord> list, int id)
		{
			if (list != null && list.Count > 0)
			{
				foreach (IOSPhotoRecord record in list)
				{
					if (record.id == id)
					{
						return record;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Runs one count query per distinct subtype, so three subtypes cost four queries in total.
		/// It returns null below version 8 or when no subtype is present.
		/// </summary>
		private IList<AlbumInfo> QueryCameraVirtualAlbums()
		{
			if (dbVersion.Major >= 8)
			{
				List<CameraType> ctype = connection.ExecuteDataList<CameraType>(selectCameraVirtualAlbumType);
				if (ctype != null && ctype.Count > 0)
				{
					List<AlbumInfo> albums = new List<AlbumInfo>();
					foreach (CameraType type in ctype)
					{
                        string sql = string.Format(selectCameraVirtualAlbums, type.cameratype);
						albums.AddRange(connection.ExecuteDataList<AlbumInfo>(sql));
					}
					return albums;
				}
			}
			return null;
		}

		/// <summary>
		/// Each synthetic-album query below returns null when the version is too low (8 here, 11
		/// animated, 9 selfies, 10 people, places and depth, 12 hidden) and otherwise returns the
		/// single count row.
		/// </summary>
		private AlbumInfo QueryCameraBurstsAlbum()
		{
			if (dbVersion.Major >= 8)
			{
				return connection.ExecuteDataItem<AlbumInfo>(selectCameraBurstsAlbums);
			}
			return null;
		}

        private AlbumInfo QueryCameraGifAnimatedAlbum()
        {
            if (dbVersion.Major >= 11)
            {
                return connection.ExecuteDataItem<AlbumInfo>(selectGifAnimatedAlbums);
            }
            return null;
        }

		private AlbumInfo QueryCameraVideosAlbum()
		{
			if (dbVersion.Major >= 8)
			{
				return connection.ExecuteDataItem<AlbumInfo>(selectCameraVideosAlbums);
			}
			return null;
		}

		private AlbumInfo QueryFavoritesAlbum()
		{
			if (dbVersion.Major >= 8)
			{
				return connection.ExecuteDataItem<AlbumInfo>(selectFavoritesAlbum);
			}
			return null;
		}

		private AlbumInfo QuerySelfiesAlbum()
		{
			if (dbVersion.Major >= 9)
			{
				return connection.ExecuteDataItem<AlbumInfo>(selectSelfiesAlbum);
			}
			return null;
		}
 
		/// <summary>
		/// Reads the person keys with the query for this version, then runs one album query per key
		/// and skips any key whose query finds no row.
		/// </summary>
		private IList<AlbumInfo> QueryPeopleAlbums()
		{
			if (dbVersion.Major >= 10)
			{
                string sql = selectPeopleAlbumId;
                if (dbVersion.Major >= 12)
                {
                    sql = selectPeopleAlbumId12;
                }
                List<PeopleID> ids = connection.ExecuteDataList<PeopleID>(sql);
				if (ids != null && ids.Count > 0)
				{
					List<AlbumInfo> albums = new List<AlbumInfo>();
					foreach (PeopleID id in ids)
					{
						AlbumInfo album = connection.ExecuteDataItem<AlbumInfo>(selectPeopleAlbum, new SQLiteParameter("@id", id.pid));
                        if (album != null)
                        {
                            albums.Add(album);
                        }
					}
					return albums;
				}
			}
			return null;
		}

		private AlbumInfo QueryDepthEffectAlbum()
		{
			if (dbVersion.Major >= 10)
			{
				return connection.ExecuteDataItem<AlbumInfo>(selectDepthEffectAlbum);
			}
			return null;
		}

		private AlbumInfo QueryPlacesAlbum()
		{
			if (dbVersion.Major >= 10)
			{
				return connection.ExecuteDataItem<AlbumInfo>(selectPlaceAlbum);
			}
			return null;
		}


		private AlbumInfo QueryRecentlyDeletedAlbums()
		{
			if (dbVersion.Major >= 8)
			{
				return connection.ExecuteDataItem<AlbumInfo>(selectRecentlyDeletedAlbum);
			}
			return null;
		}

		private AlbumInfo QueryHiddenAlbums()
		{
			if (dbVersion.Major >= 12)
			{
				return connection.ExecuteDataItem<AlbumInfo>(selectHiddenAlbum);
			}
			return null;
		}
		
		/// <summary>
		/// Chooses the import count by version: 12+, 8 to 11, or older. Any exception is logged and
		/// returns null, so the import folder is left out.
		/// </summary>
		private AlbumInfo QueryCameraAllImportAlbum()
		{
			//-9
			try
			{
                InitPrimaryKeys();
                if (dbVersion.Major >= 12)
                {
                    return connection.ExecuteDataItem<AlbumInfo>(selectCameraAllImportAlbums_12);
                }
				if (dbVersion.Major >= 8)
				{
                    return connection.ExecuteDataItem<AlbumInfo>(selectCameraAllImportAlbums_8);
				}
				return connection.ExecuteDataItem<AlbumInfo>(selectCameraAllImportAlbums);
			}
			catch (Exception ex)
			{
				Loger.WriteLine("QueryCameraAllImportAlbum failed: ", ex);
				return null;
			}
		}

		private AlbumKind QueryAlbumKind(string uid)
		{
			try
			{
				// The kind comes straight from ZKIND and is cast to AlbumKind without checking
				// that the value is defined.
				string selectAlbumLastImport = "select ZKIND from ZGENERICALBUM where ZUUID = @uid";
				return (AlbumKind)connection.ExecuteIntScalar(selectAlbumLastImport, new SQLiteParameter("@uid", uid));
			}
			catch (Exception ex)
			{
				Loger.WriteLine("QueryAlbumKind failed: " + ex, LogLevel.Error);
				return AlbumKind.PhotoLib;
			}
		}

		/// <summary>
		/// Version 8+ uses the query that excludes trashed albums and adds the cloud state.
		/// </summary>
		private IList<AlbumInfo> QueryAlbums()
		{
			if (dbVersion.Major >= 8)
			{
				return connection.ExecuteDataList<AlbumInfo>(selectIOS8AlbumsSql);
			}
			return connection.ExecuteDataList<AlbumInfo>(selectAlbumsSql);
		}

		/// <summary>
		/// Chooses the photo query by folder category. Library folders filter on saved type 256,
		/// camera roll uses the saved-type list, trash and hidden have their own filters, and any
		/// other category is treated as an album whose members are looked up by IntId.
		/// </summary>
		private IList<PhotoInfo> QueryPhotos(IBaseIOSPhotoFolder folder)
		{
			switch (folder.Category)
			{
				case MediaFolderCategory.AllPhotos:
					return connection.ExecuteDataList<PhotoInfo>(selectAlbumPhotosSql, new SQLiteParameter("@savedassettype", (int)AssetType.PhotoLib));
				case MediaFolderCategory.None:
					return connection.ExecuteDataList<PhotoInfo>(selectAlbumPhotosSql, new SQLiteParameter("@savedassettype", DbType.AnsiString));
				case MediaFolderCategory.RecentlyDeleted:
					return connection.ExecuteDataList<PhotoInfo>(selectRecentlyDeletedPhotos);
				case MediaFolderCategory.Hidden:
					return connection.ExecuteDataList<PhotoInfo>(selectHiddenPhotos);
				case MediaFolderCategory.CameraRoll:
					return QueryCameraPhotos();
				default:
					return QueryPhotos(folder.IntId);
			}
		}

		private IList<PhotoInfo> QueryPhotos(int albumId)
		{
			InitPrimaryKeys();
			if (dbVersion.Major >= 8)
			{
				string sqlpgr8 = string.Format(selectUserAlbumPhotosSqlIOS8, facealbumsuper, assetsuper);
				return connection.ExecuteDataList<PhotoInfo>(sqlpgr8, new SQLiteParameter("@id", albumId));
			}
			return connection.ExecuteDataList<PhotoInfo>(string.Format(selectUserAlbumPhotosSql, facealbumsuper, assetsuper), new SQLiteParameter("@id", albumId));			
		}
 
		/// <summary>
		/// From version 8 the query reads only id, uid, saved type and member order. Older
		/// databases reuse the full user-album photo query, which selects no order column.
		/// </summary>
		private IList<FavoriteInfo> QueryVirtualAlbumPhotos(int albumId)
		{
			InitPrimaryKeys();
			if (dbVersion.Major >= 8)
			{
				string sqlpgr8 = string.Format(selectVirtualAlbumPhotosOrderSql, facealbumsuper, assetsuper);
				return connection.ExecuteDataList<FavoriteInfo>(sqlpgr8, new SQLiteParameter("@id", albumId));
			}
			return connection.ExecuteDataList<FavoriteInfo>(string.Format(selectUserAlbumPhotosSql, facealbumsuper, assetsuper), new SQLiteParameter("@id", albumId));
		}
		#endregion

		#region 直接读取相册
		/// <summary>
		/// Loads camera-roll photos without a per-row catch and closes the connection once every
		/// row is filled.
		/// </summary>
		public IList<IOSPhotoRecord> GetCameraPhotos()
		{
			List<IOSPhotoRecord> records = new List<IOSPhotoRecord>();

			IList<PhotoInfo> photoList = QueryCameraPhotos();

			foreach (PhotoInfo info in photoList)
			{
				IOSPhotoRecord record = new IOSPhotoRecord();
				info.Fill(record);
				records.Add(record);
			}
			connection.Close();
			return records;
		}


		/// <summary>
		/// Selects saved types 0, 1, 3, 5 and 6. Version 8+ leaves out trashed assets and orders by
		/// added date; older databases order by sort token. The leading DISTINCT collapses the
		/// duplicate rows the album join would give an asset that belongs to several albums.
		/// </summary>
		private IList<PhotoInfo> QueryCameraPhotos()
		{
			InitPrimaryKeys();
			if (dbVersion.Major >= 8)
			{
				return connection.ExecuteDataList<PhotoInfo>(string.Format(selectUserCameraPhotosSqlIOS8_SE, facealbumsuper, assetsuper));
			}
			return connection.ExecuteDataList<PhotoInfo>(string.Format(selectUserCameraPhotosSql_SE, facealbumsuper, assetsuper));
		}

		private IList<FavoriteInfo> QueryCameraVideos()
		{
			if (dbVersion.Major >= 8)
			{
				InitPrimaryKeys();
				return connection.ExecuteDataList<FavoriteInfo>(selectCameraVideos);
			}
			return null;
		}

        private IList<FavoriteInfo> QueryAnimatedGif()
        {
            if (dbVersion.Major >= 11)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataList<FavoriteInfo>(selectAnimatedGif);
            }
            return null;
        }

		private IList<FavoriteInfo> QueryPeople(int folderid)
		{
			if (dbVersion.Major >= 10)
			{
				InitPrimaryKeys();
				return connection.ExecuteDataList<FavoriteInfo>(selectCameraPeople, new SQLiteParameter("@folderid", folderid));
			}
			return null;
		}

		private IList<FavoriteInfo> QueryDepthEffect()
		{
			if (dbVersion.Major >= 10)
			{
				InitPrimaryKeys();
				return connection.ExecuteDataList<FavoriteInfo>(selectDepthEffect);
			}
			return null;
		}

		private IList<FavoriteInfo> QueryPlaces()
		{
			if (dbVersion.Major >= 10)
			{
				InitPrimaryKeys();
				return connection.ExecuteDataList<FavoriteInfo>(selectCameraPlaces);
			}
			return null;
		}

		private IList<FavoriteInfo> QuerySelfies()
		{
			if (dbVersion.Major >= 9)
			{
				InitPrimaryKeys();
				return connection.ExecuteDataList<FavoriteInfo>(selectCameraSelfies);
			}
			return null;
		}

		private IList<FavoriteInfo> QueryFavorites()
		{
			if (dbVersion.Major >= 8)
			{
				InitPrimaryKeys();
				return connection.ExecuteDataList<FavoriteInfo>(selectCameraFavorites);
			}
			return null;
		}

		private IList<FavoriteInfo> QueryCameraAllImport()
		{
			InitPrimaryKeys();
			if (dbVersion.Major >= 12)
			{
                return connection.ExecuteDataList<FavoriteInfo>(selectCameraAllImport12);
			}
			return connection.ExecuteDataList<FavoriteInfo>(selectCameraAllImport);
		}

		private IList<PhotoInfo> QueryHidden()
		{
			if (dbVersion.Major >= 12)
			{
				InitPrimaryKeys();
				return connection.ExecuteDataList<PhotoInfo>(selectHiddenPhotos);
			}
			return null;
		}

		private IList<PhotoInfo> QueryRecentlyDeleted()
		{
			if (dbVersion.Major >= 8)
			{
				InitPrimaryKeys();
				return connection.ExecuteDataList<PhotoInfo>(selectRecentlyDeletedPhotos);
			}
			return null;

		}

		private IList<FavoriteInfo> QueryCameraVirtualAlbumPhotos(int cameratype)
		{
			if (dbVersion.Major >= 8)
			{
				InitPrimaryKeys();
				string sql = string.Format(selectCameraVirtualAlbumPhotos, cameratype);
				return connection.ExecuteDataList<FavoriteInfo>(sql);
			}
			return null;
		}

		/// <summary>
		/// Runs one query per burst id. Each query groups by ZAVALANCHEUUID, so it yields one
		/// representative asset per burst and the result holds one item per burst.
		/// </summary>
		private IList<FavoriteInfo> QueryCameraBursts()
		{
			if (dbVersion.Major >= 8)
			{
				InitPrimaryKeys();
				List<CameraBurstsUUID> burstsUUIDList = connection.ExecuteDataList<CameraBurstsUUID>(selectCameraBurstsUUID);
				List<FavoriteInfo> listInfo = new List<FavoriteInfo>();
				foreach (CameraBurstsUUID burData in burstsUUIDList)
				{
					string sqlBursts = string.Format(selectCameraBursts, facealbumsuper, assetsuper);
					listInfo.AddRange(connection.ExecuteDataList<FavoriteInfo>(sqlBursts, new SQLiteParameter("@burstsuuid", burData.burstsuuid)));
				}
				return listInfo;
			}
			return null;
		}

		/// <summary>
		/// Chooses the query by subclass. The numbers passed for live photos, time-lapse, slo-mo,
		/// screenshots and panoramas are the raw ZKINDSUBTYPE values (2, 102, 101, 10, 1).
		/// LastImport and any subclass not listed fall through to the album-member query with
		/// folder.IntId.
		/// </summary>
		private IList<FavoriteInfo> QueryPhotos(IBaseIOSFavoriteFolder folder)
		{
			switch (folder.SubClass)
			{
                case FavoriteSubClass.Animated:
                    return QueryAnimatedGif();
				case FavoriteSubClass.DepthEffect:
					return QueryDepthEffect();
				case FavoriteSubClass.People:
					return QueryPeople(folder.IntId);
				case FavoriteSubClass.Places:
					return QueryPlaces();
				case FavoriteSubClass.Favorites:
					return QueryFavorites();
				case FavoriteSubClass.LivePhoto:
					return QueryCameraVirtualAlbumPhotos(2);
				case FavoriteSubClass.LastImport:
					break;
				case FavoriteSubClass.AllImport:
					return QueryCameraAllImport();
				case FavoriteSubClass.TimeLapse:
					return QueryCameraVirtualAlbumPhotos(102);
				case FavoriteSubClass.Slomotion:
					return QueryCameraVirtualAlbumPhotos(101);
				case FavoriteSubClass.Videos:
                    return QueryCameraVideos();
				case FavoriteSubClass.Bursts:
					IList<FavoriteInfo> photos = QueryCameraBursts();
					if (photos!=null && photos.Count>0)
					{
						// The bursts folder's key photo is set to the first representative
						// returned.
						folder.KeyPhotoId = ValueToGuidString(photos[0].uid);
					}
					return photos;
				case FavoriteSubClass.Screenshots:
					return QueryCameraVirtualAlbumPhotos(10);
				case FavoriteSubClass.Panoramas:
					return QueryCameraVirtualAlbumPhotos(1);
				case FavoriteSubClass.Selfies:
					return QuerySelfies();
			}
			return QueryVirtualAlbumPhotos(folder.IntId);
		}
		#endregion

		/// <summary>
		/// A byte array is parsed as a GUID and a Guid is formatted as a UUID string, while a
		/// string is returned unchanged. Any other value, null included, gives an empty string.
		/// </summary>
		private static string ValueToGuidString(object value)
		{
			if (value is byte[])
			{
                return GuidHelper.ToUUIDString(GuidHelper.Parse((byte[])value));
			}
            else if (value is String)
            {
                return (string)value;
            }
			else if (value is Guid)
			{
                return GuidHelper.ToUUIDString((Guid)value);
			}
			else
			{
				return string.Empty;
			}
		}


		private List<PrimaryKey> GetPrimayKeys()
		{
			return connection.ExecuteDataList<PrimaryKey>(selectPrimaryKeySql);
		}
		#endregion
        
        /// <summary>
        /// Builds every non-constant query from one field list that grows with the version. Below 7
        /// the list has only the base columns, 7 adds kindsubtype and editorid, and 8 adds title,
        /// added date, adjustments, favorite, burst and moment columns. Fields a version does not
        /// select keep their defaults in PhotoInfo.
        /// </summary>
        private void InitSqls(Version version)
		{
			selectPhotoFieldsSql = "select DISTINCT asset.Z_PK as id, ZUUID as uid, ZKIND as kind, ZDIRECTORY as directory, ZFILENAME as filename, ZTHUMBNAILINDEX as thumbnailindex,";
			selectPhotoFieldsSql += " cast(ZDATECREATED as double) as datecreated, cast(ZMODIFICATIONDATE as double) as datemodified, ZSAVEDASSETTYPE as assetype, ZCOMPLETE as complete, addasset.ZORIGINALFILESIZE as filesize, asset.ZLOCATIONDATA as locationdata, addasset.ZORIGINALWIDTH as width, addasset.ZORIGINALHEIGHT as height, ZDURATION as duration,";
			selectPhotoFieldsSql += " ZORIGINALFILENAME as originalfilename, ZUNIFORMTYPEIDENTIFIER as uti ";
			if (version.Major >= 7)
			{
                selectPhotoFieldsSql += ", ZKINDSUBTYPE as kindsubtype, ZEDITORBUNDLEID as editorid  ";
			}
			if (version.Major >= 8)
			{
				selectPhotoFieldsSql += ", ZTITLE as title, cast(asset.ZADDEDDATE as double) as addeddbTime, ZHASADJUSTMENTS as isadjustments, ZFAVORITE, ZAVALANCHEUUID, ZAVALANCHEPICKTYPE, ZMOMENT ";
			}
			selectPhotosSql = selectPhotoFieldsSql + selectPhotoFromSql;
			// The saved type is bound as a parameter and the rows follow the asset sort token.
			selectAlbumPhotosSql = selectPhotosSql + " where ZFILENAME is not null and  asset.ZSAVEDASSETTYPE = @savedassettype order by asset.ZSORTTOKEN ASC";
			// Matches one asset by uid, binding text or bytes as GetPhoto decides.
			selectPhotoByZUUIDSql = selectPhotosSql + " where ZFILENAME is not null and [ZUUID] = @id";
			// {0} and {1} are left in the text and filled by string.Format at query time, so this
			// text must not contain other braces.
			selectUserAlbumPhotosSql = selectPhotoFieldsSql + " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET " +
						" left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and assets.Z_{0}ALBUMS = @id order by assets.Z_FOK_{1}ASSETS ASC";

			selectiOS8UserAlbumPhotoSql = selectPhotoFieldsSql + ", ZTRASHEDSTATE as deletestate  from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET ";
			// The version 8 form of the member query, which also keeps only untrashed assets.
			selectUserAlbumPhotosSqlIOS8 = selectiOS8UserAlbumPhotoSql + " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and ZTRASHEDSTATE = 0 and assets.Z_{0}ALBUMS = @id order by assets.Z_FOK_{1}ASSETS ASC ";

			// The older camera-roll query has no trash filter and orders by sort token; the next
			// one adds the filter and orders by added date.
			selectUserCameraPhotosSql_SE = selectPhotosSql + " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and (asset.ZSAVEDASSETTYPE = 3 or asset.ZSAVEDASSETTYPE = 6 or asset.ZSAVEDASSETTYPE = 1 or asset.ZSAVEDASSETTYPE = 5 or asset.ZSAVEDASSETTYPE = 0) order by asset.ZSORTTOKEN ASC";
			selectUserCameraPhotosSqlIOS8_SE = selectPhotosSql + " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and ZTRASHEDSTATE = 0 and (asset.ZSAVEDASSETTYPE = 3 or asset.ZSAVEDASSETTYPE = 6 or asset.ZSAVEDASSETTYPE = 1 or asset.ZSAVEDASSETTYPE = 5 or asset.ZSAVEDASSETTYPE = 0) order by asset.ZADDEDDATE ASC";

			// Trashed assets, most recently trashed first.
			selectRecentlyDeletedPhotos = selectPhotosSql + " where ZTRASHEDSTATE = 1 order by asset.ZTRASHEDDATE DESC";

			// Minimal member projection for favorite folders; order is read from the asset's
			// position column in the join table.
			string s = "select DISTINCT asset.Z_PK as id, ZUUID as uid, ZSAVEDASSETTYPE as assetype, assets.Z_FOK_{1}ASSETS as [order] ";
			selectVirtualAlbumPhotosSql = s + " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET " +
						 " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and assets.Z_{0}ALBUMS = @id";
			// The same projection ordered by member position, which version 8+ uses.
			selectVirtualAlbumPhotosOrderSql = selectVirtualAlbumPhotosSql + " order by assets.Z_FOK_{1}ASSETS ASC";

			selectCameraSelfies = selectPhotosSql + " where ZTRASHEDSTATE = 0 and addasset.ZCAMERACAPTUREDEVICE = 1 order by asset.ZSORTTOKEN ASC";
			selectCameraFavorites = selectPhotosSql + " where ZTRASHEDSTATE = 0 and ZFAVORITE=1 order by asset.ZSORTTOKEN ASC";

			// {0} receives a raw ZKINDSUBTYPE value, for example 101 for the slo-mo folder.
			selectCameraVirtualAlbumPhotos = selectPhotosSql + " where ZTRASHEDSTATE = 0  and ZKINDSUBTYPE = {0} order by asset.ZSORTTOKEN ASC";

			//检索视频
			selectCameraVideos = selectPhotosSql + "  where ZTRASHEDSTATE = 0 and ZKIND = 1 order by asset.ZSORTTOKEN ASC";
            //检索GIF
            selectAnimatedGif = selectPhotosSql + " where ZTRASHEDSTATE = 0 and ZUNIFORMTYPEIDENTIFIER = 'com.compuserve.gif'";
			// Placeholders and the @burstsuuid parameter are both used here. The GROUP BY leaves
			// one row per burst.
			selectCameraBursts = selectPhotosSql +
				" left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK  where ZTRASHEDSTATE = 0 and ZAVALANCHEUUID = @burstsuuid group by ZAVALANCHEUUID order by asset.ZSORTTOKEN ASC";


		    selectCameraAllImport = selectPhotosSql + " where ZTRASHEDSTATE = 0 and addasset.ZIMPORTSESSIONID is not null";
			
			// From version 12 imports are found through the asset's ZIMPORTSESSION instead of the
			// attributes' ZIMPORTSESSIONID.
			selectCameraAllImport12 = selectPhotosSql + " where ZTRASHEDSTATE = 0 and ZIMPORTSESSION is not null";

			selectCameraLastImport = selectPhotosSql + " where ZTRASHEDSTATE = 0 and addasset.ZIMPORTSESSIONID = (select ZIMPORTSESSIONID from ZADDITIONALASSETATTRIBUTES where ZIMPORTSESSIONID is not null  order by Z_PK desc)";

			// Same location test as the Places count query, so the member list agrees with that
			// count.
			selectCameraPlaces = selectPhotosSql + " where ZTRASHEDSTATE = 0 and addasset.ZLOCATIONHASH != 0 and addasset.ZLOCATIONHASH is not null";

			// Lists untrashed assets with at least one detected face for the person whose key is
			// bound to @folderid.
			selectCameraPeople = selectPhotosSql + "where ZTRASHEDSTATE = 0 and asset.Z_PK in (select distinct ZASSET from ZDETECTEDFACE where ZPERSON = @folderid)";

			// Depth-effect members use the same rendered values, 8 or 9, as the count query.
			selectDepthEffect = selectPhotosSql + " where ZTRASHEDSTATE = 0 and (ZCUSTOMRENDEREDVALUE = 8 or ZCUSTOMRENDEREDVALUE = 9)";

			// Hidden members exclude trashed assets, matching the Hidden count query.
			selectHiddenPhotos = selectPhotosSql + " where ZTRASHEDSTATE = 0 and ZHIDDEN = 1";

		}
	}
}
