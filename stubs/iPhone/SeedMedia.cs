// Stand-in phone (see iPhone.csproj): the media the phone holds at its first start, made from
// seed.json (the files under media/ beside the program), kept where and as an iPhone keeps them:
//   DCIM/100APPLE/, PhotoData/Photos.sqlite            the camera roll and the photo library's
//                                                      database (ZGENERICASSET and its albums)
//   iTunes_Control/Music/Fxx/, iTunes_Control/iTunes/iTunesDB
//                                                      the media library: songs, videos, playlists
//   iTunes_Control/Ringtones/, iTunes_Control/iTunes/Ringtones.plist   the ringtones
//   Recordings/, Recordings/Recordings.db (CloudRecordings.db from iOS 12)   the voice memos
//   Library/SpringBoard/*.cpbitmap and Library/Preferences/com.apple.springboard.plist of the
//   HomeDomain (in the backup store)                   the lock and home screen wallpaper
// The media folder is served by AFC, so what the program writes there is what the phone holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Claunia.PropertyList;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace StandIn.Phone
{
	internal partial class Seed
	{
		private static readonly DateTime Epoch1904 = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private static string SeedFile(JObject item)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)item["file"]);
		}

		private int IOSMajor
		{
			get { return int.Parse(this.DeviceString("ProductVersion", "10.3.3").Split('.')[0], CultureInfo.InvariantCulture); }
		}

		#region camera roll

		private static readonly string[] photosSchema =
		{
			"CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER)",
			"CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB)",
			"CREATE TABLE ZGENERICALBUM (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZKIND INTEGER, ZCACHEDCOUNT INTEGER, ZKEYASSET INTEGER, ZCLOUDLOCALSTATE INTEGER, ZTRASHEDSTATE INTEGER, ZTITLE VARCHAR, ZUUID VARCHAR)",
			"CREATE TABLE ZGENERICASSET (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZADDITIONALATTRIBUTES INTEGER, ZAVALANCHEPICKTYPE INTEGER, ZCOMPLETE INTEGER, ZCUSTOMRENDEREDVALUE INTEGER, ZFAVORITE INTEGER, ZHASADJUSTMENTS INTEGER, ZHEIGHT INTEGER, ZHIDDEN INTEGER, ZKIND INTEGER, ZKINDSUBTYPE INTEGER, ZMOMENT INTEGER, ZSAVEDASSETTYPE INTEGER, ZTHUMBNAILINDEX INTEGER, ZTRASHEDSTATE INTEGER, ZWIDTH INTEGER, ZADDEDDATE TIMESTAMP, ZDATECREATED TIMESTAMP, ZDURATION FLOAT, ZMODIFICATIONDATE TIMESTAMP, ZSORTTOKEN FLOAT, ZTRASHEDDATE TIMESTAMP, ZAVALANCHEUUID VARCHAR, ZDIRECTORY VARCHAR, ZFILENAME VARCHAR, ZUNIFORMTYPEIDENTIFIER VARCHAR, ZUUID VARCHAR, ZLOCATIONDATA BLOB)",
			"CREATE TABLE ZADDITIONALASSETATTRIBUTES (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZASSET INTEGER, ZCAMERACAPTUREDEVICE INTEGER, ZLOCATIONHASH INTEGER, ZORIGINALFILESIZE INTEGER, ZORIGINALHEIGHT INTEGER, ZORIGINALWIDTH INTEGER, ZEDITORBUNDLEID VARCHAR, ZIMPORTSESSIONID VARCHAR, ZORIGINALFILENAME VARCHAR, ZTITLE VARCHAR)",
			"CREATE TABLE Z_26ASSETS (Z_26ALBUMS INTEGER, Z_34ASSETS INTEGER, Z_FOK_34ASSETS INTEGER, PRIMARY KEY (Z_26ALBUMS, Z_34ASSETS))",
			"INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (26, 'GenericAlbum', 0, 0), (27, 'Album', 26, 0), (28, 'FaceAlbum', 26, 0), (34, 'GenericAsset', 0, 0), (35, 'Asset', 34, 0), (40, 'AdditionalAssetAttributes', 0, 0)",
		};

		/// <summary>
		/// The camera roll: the photos' files in DCIM/100APPLE and their rows in Photos.sqlite.
		/// </summary>
		private void BuildCameraRoll(string mediaDir)
		{
			string dbPath = Path.Combine(mediaDir, "PhotoData", "Photos.sqlite");
			using (SqliteConnection db = Open(dbPath))
			{
				foreach (string sql in photosSchema)
				{
					Execute(db, sql);
				}
				Execute(db, "INSERT INTO Z_METADATA (Z_VERSION, Z_UUID, Z_PLIST) VALUES (1, @uuid, NULL)", "@uuid", NewGuid());
				JArray photos = this.List("photos");
				Execute(db, "INSERT INTO ZGENERICALBUM (Z_PK, Z_ENT, Z_OPT, ZKIND, ZCACHEDCOUNT, ZCLOUDLOCALSTATE, ZTRASHEDSTATE, ZUUID) VALUES (1, 26, 1, 1000, @count, 0, 0, @uuid)",
					"@count", photos.Count, "@uuid", NewGuid());
				foreach (JObject photo in photos)
				{
					string name = (string)photo["name"];
					string target = Path.Combine(mediaDir, "DCIM", "100APPLE", name);
					File.Copy(SeedFile(photo), target, true);
					double date = Seconds2001((string)photo["date"]);
					bool video = Path.GetExtension(name).Equals(".MOV", StringComparison.OrdinalIgnoreCase);
					long asset = Insert(db, "INSERT INTO ZGENERICASSET (Z_ENT, Z_OPT, ZCOMPLETE, ZCUSTOMRENDEREDVALUE, ZFAVORITE, ZHASADJUSTMENTS, ZHEIGHT, ZHIDDEN, ZKIND, ZKINDSUBTYPE, ZMOMENT, ZSAVEDASSETTYPE, ZTHUMBNAILINDEX, ZTRASHEDSTATE, ZWIDTH, ZADDEDDATE, ZDATECREATED, ZDURATION, ZMODIFICATIONDATE, ZSORTTOKEN, ZDIRECTORY, ZFILENAME, ZUNIFORMTYPEIDENTIFIER, ZUUID) " +
						"VALUES (35, 1, 1, 0, 0, 0, @height, 0, @kind, 0, 0, 3, 0, 0, @width, @date, @date, @duration, @date, @date, 'DCIM/100APPLE', @name, @uti, @uuid)",
						"@height", (int?)photo["height"] ?? 0, "@kind", video ? 1 : 0, "@width", (int?)photo["width"] ?? 0, "@date", date,
						"@duration", (double?)photo["duration"] ?? 0.0, "@name", name, "@uti", video ? "com.apple.quicktime-movie" : "public.jpeg", "@uuid", NewGuid());
					long attributes = Insert(db, "INSERT INTO ZADDITIONALASSETATTRIBUTES (Z_ENT, Z_OPT, ZASSET, ZCAMERACAPTUREDEVICE, ZORIGINALFILESIZE, ZORIGINALHEIGHT, ZORIGINALWIDTH, ZORIGINALFILENAME) VALUES (40, 1, @asset, 0, @size, @height, @width, @name)",
						"@asset", asset, "@size", new FileInfo(target).Length, "@height", (int?)photo["height"] ?? 0, "@width", (int?)photo["width"] ?? 0, "@name", name);
					Execute(db, "UPDATE ZGENERICASSET SET ZADDITIONALATTRIBUTES = @attributes WHERE Z_PK = @asset", "@attributes", attributes, "@asset", asset);
				}
				Execute(db, "UPDATE Z_PRIMARYKEY SET Z_MAX = (SELECT count(*) FROM ZGENERICASSET) WHERE Z_NAME = 'GenericAsset'");
				Execute(db, "UPDATE Z_PRIMARYKEY SET Z_MAX = (SELECT count(*) FROM ZADDITIONALASSETATTRIBUTES) WHERE Z_NAME = 'AdditionalAssetAttributes'");
				Execute(db, "UPDATE Z_PRIMARYKEY SET Z_MAX = 1 WHERE Z_NAME = 'GenericAlbum'");
			}
		}

		#endregion

		#region media library (iTunesDB)

		/// <summary>
		/// The songs and videos in iTunes_Control/Music and the library's database, an iTunesDB
		/// (mhbd) of the tracks (mhit with their texts) and the playlists (the master playlist,
		/// named after the phone, and the seed's), as the phone's media library reads it.
		/// </summary>
		private void BuildMediaLibrary(string mediaDir)
		{
			List<byte[]> tracks = new List<byte[]>();
			Dictionary<string, int> trackIds = new Dictionary<string, int>(StringComparer.Ordinal);
			uint added = (uint)(DateTime.UtcNow - Epoch1904).TotalSeconds;
			int id = 100;
			foreach (JObject item in this.List("songs"))
			{
				tracks.Add(this.Track(mediaDir, item, ++id, false, added));
				trackIds[(string)item["title"]] = id;
			}
			foreach (JObject item in this.List("movies"))
			{
				tracks.Add(this.Track(mediaDir, item, ++id, true, added));
				trackIds[(string)item["title"]] = id;
			}

			List<byte[]> playlists = new List<byte[]>();
			playlists.Add(Playlist(this.DeviceString("DeviceName", "Stand-in phone"), true, new List<int>(trackIds.Values)));
			foreach (JObject list in this.List("playlists"))
			{
				List<int> items = new List<int>();
				foreach (JToken title in (JArray)list["items"] ?? new JArray())
				{
					items.Add(trackIds[(string)title]);
				}
				playlists.Add(Playlist((string)list["name"], false, items));
			}

			byte[] trackSection = Section(1, Chunk("mhlt", 0x5C, tracks.Count, tracks));
			byte[] playlistSection = Section(2, Chunk("mhlp", 0x5C, playlists.Count, playlists));
			byte[] header = new byte[0xBC];
			Tag(header, 0, "mhbd");
			Int(header, 4, header.Length);
			Int(header, 8, header.Length + trackSection.Length + playlistSection.Length);
			Int(header, 0x10, 0x19);
			Int(header, 0x14, 2);
			Long(header, 0x18, BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0));
			string dbPath = Path.Combine(mediaDir, "iTunes_Control", "iTunes", "iTunesDB");
			using (FileStream file = File.Create(dbPath))
			{
				file.Write(header, 0, header.Length);
				file.Write(trackSection, 0, trackSection.Length);
				file.Write(playlistSection, 0, playlistSection.Length);
			}
		}

		private byte[] Track(string mediaDir, JObject item, int id, bool video, uint added)
		{
			string location = (string)item["location"];
			string target = Path.Combine(mediaDir, "iTunes_Control", "Music", location.Replace('/', Path.DirectorySeparatorChar));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(SeedFile(item), target, true);
			byte[] mhit = new byte[0x184];
			Tag(mhit, 0, "mhit");
			Int(mhit, 4, mhit.Length);
			Int(mhit, 0x10, id);
			Int(mhit, 0x14, 1);
			Int(mhit, 0x24, (int)new FileInfo(target).Length);
			Int(mhit, 0x28, (int?)item["duration"] ?? 0);
			Int(mhit, 0x34, (int?)item["year"] ?? 0);
			Int(mhit, 0x68, (int)added);
			Int(mhit, 0x20, (int)added);
			Long(mhit, 0x70, 0x1000 + id);
			mhit[0xB1] = (byte)(video ? 1 : 0);
			Int(mhit, 0xD0, video ? 2 : 1);
			List<byte[]> texts = new List<byte[]>();
			texts.Add(Text(1, (string)item["title"]));
			texts.Add(Text(2, ":iTunes_Control:Music:" + location.Replace('/', ':')));
			texts.Add(Text(6, Path.GetExtension(location).TrimStart('.').ToUpperInvariant() + (video ? " video file" : " audio file")));
			foreach (KeyValuePair<int, string> tag in new[] { new KeyValuePair<int, string>(3, "album"), new KeyValuePair<int, string>(4, "artist"), new KeyValuePair<int, string>(5, "genre") })
			{
				if (item[tag.Value] != null)
				{
					texts.Add(Text(tag.Key, (string)item[tag.Value]));
				}
			}
			Int(mhit, 12, texts.Count);
			return Join(mhit, texts);
		}

		private static byte[] Playlist(string name, bool master, List<int> trackIds)
		{
			byte[] mhyp = new byte[0x6C];
			Tag(mhyp, 0, "mhyp");
			Int(mhyp, 4, mhyp.Length);
			Int(mhyp, 12, 1);
			Int(mhyp, 16, trackIds.Count);
			mhyp[0x14] = (byte)(master ? 1 : 0);
			Long(mhyp, 0x1C, BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 8) & long.MaxValue);
			List<byte[]> children = new List<byte[]>();
			children.Add(Text(1, name));
			foreach (int trackId in trackIds)
			{
				byte[] mhip = new byte[0x4C];
				Tag(mhip, 0, "mhip");
				Int(mhip, 4, mhip.Length);
				Int(mhip, 8, mhip.Length);
				Int(mhip, 0x18, trackId);
				children.Add(mhip);
			}
			return Join(mhyp, children);
		}

		/// <summary>
		/// A text mhod: the header, then position, byte length, encoding (1: UTF-16) and the text.
		/// </summary>
		private static byte[] Text(int type, string text)
		{
			byte[] value = Encoding.Unicode.GetBytes(text ?? string.Empty);
			byte[] mhod = new byte[0x18 + 16 + value.Length];
			Tag(mhod, 0, "mhod");
			Int(mhod, 4, 0x18);
			Int(mhod, 8, mhod.Length);
			Int(mhod, 12, type);
			Int(mhod, 0x18, 1);
			Int(mhod, 0x18 + 4, value.Length);
			Int(mhod, 0x18 + 8, 1);
			Buffer.BlockCopy(value, 0, mhod, 0x18 + 16, value.Length);
			return mhod;
		}

		private static byte[] Chunk(string tag, int headerLength, int count, List<byte[]> children)
		{
			byte[] header = new byte[headerLength];
			Tag(header, 0, tag);
			Int(header, 4, headerLength);
			Int(header, 8, count);
			return Join(header, children, false);
		}

		private static byte[] Section(int type, byte[] list)
		{
			byte[] mhsd = new byte[0x60];
			Tag(mhsd, 0, "mhsd");
			Int(mhsd, 4, mhsd.Length);
			Int(mhsd, 12, type);
			return Join(mhsd, new List<byte[]> { list });
		}

		/// <summary>
		/// The header followed by the children, the total length written at offset 8 of the header.
		/// </summary>
		private static byte[] Join(byte[] header, List<byte[]> children, bool writeTotal = true)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(header, 0, header.Length);
				foreach (byte[] child in children)
				{
					stream.Write(child, 0, child.Length);
				}
				byte[] result = stream.ToArray();
				if (writeTotal)
				{
					Int(result, 8, result.Length);
				}
				return result;
			}
		}

		private static void Tag(byte[] data, int offset, string tag)
		{
			Encoding.ASCII.GetBytes(tag, 0, 4, data, offset);
		}

		private static void Int(byte[] data, int offset, int value)
		{
			BitConverter.GetBytes(value).CopyTo(data, offset);
		}

		private static void Long(byte[] data, int offset, long value)
		{
			BitConverter.GetBytes(value).CopyTo(data, offset);
		}

		#endregion

		#region ringtones and voice memos

		/// <summary>
		/// The ringtones in iTunes_Control/Ringtones, listed in iTunes_Control/iTunes/Ringtones.plist
		/// (file name: name, GUID, PID, protection, length in milliseconds).
		/// </summary>
		private void BuildRingtones(string mediaDir)
		{
			Directory.CreateDirectory(Path.Combine(mediaDir, "iTunes_Control", "Ringtones"));
			NSDictionary tones = new NSDictionary();
			foreach (JObject tone in this.List("ringtones"))
			{
				string location = (string)tone["location"];
				File.Copy(SeedFile(tone), Path.Combine(mediaDir, "iTunes_Control", "Ringtones", location), true);
				NSDictionary entry = new NSDictionary();
				entry["Name"] = new NSString((string)tone["name"]);
				entry["GUID"] = new NSString(Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant());
				entry["PID"] = new NSNumber(BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue);
				entry["Protected Content"] = new NSNumber(false);
				entry["Total Time"] = new NSNumber((int?)tone["duration"] ?? 0);
				tones[location] = entry;
			}
			NSDictionary root = new NSDictionary();
			root["Ringtones"] = tones;
			Plist.SaveXml(root, Path.Combine(mediaDir, "iTunes_Control", "iTunes", "Ringtones.plist"));
		}

		/// <summary>
		/// The voice memos in Recordings and their rows in Recordings.db (ZRECORDING; from iOS 12
		/// CloudRecordings.db, ZCLOUDRECORDING). ZDATE counts seconds from 2001, ZPATH is the
		/// file's path on the phone.
		/// </summary>
		private void BuildRecordings(string mediaDir)
		{
			bool cloud = this.IOSMajor >= 12;
			string table = cloud ? "ZCLOUDRECORDING" : "ZRECORDING";
			using (SqliteConnection db = Open(Path.Combine(mediaDir, "Recordings", cloud ? "CloudRecordings.db" : "Recordings.db")))
			{
				Execute(db, "CREATE TABLE " + table + " (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZITUNESPERSISTENTID INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZCUSTOMLABEL VARCHAR, ZPATH VARCHAR)");
				Execute(db, "CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER)");
				Execute(db, "CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB)");
				Execute(db, "INSERT INTO Z_METADATA (Z_VERSION, Z_UUID, Z_PLIST) VALUES (1, @uuid, NULL)", "@uuid", NewGuid());
				JArray memos = this.List("recordings");
				foreach (JObject memo in memos)
				{
					DateTime date = Time((string)memo["date"]);
					string name = date.ToString("yyyyMMdd HHmmss", CultureInfo.InvariantCulture) + ".m4a";
					File.Copy(SeedFile(memo), Path.Combine(mediaDir, "Recordings", name), true);
					Execute(db, "INSERT INTO " + table + " (Z_ENT, Z_OPT, ZDATE, ZDURATION, ZCUSTOMLABEL, ZPATH) VALUES (1, 1, @date, @duration, @label, @path)",
						"@date", Seconds2001((string)memo["date"]), "@duration", (double?)memo["duration"] ?? 0.0, "@label", (string)memo["label"],
						"@path", cloud ? name : "/var/mobile/Media/Recordings/" + name);
				}
				Execute(db, "INSERT INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (1, @name, 0, @max)", "@name", cloud ? "CloudRecording" : "Recording", "@max", memos.Count);
			}
		}

		#endregion

		#region wallpaper

		/// <summary>
		/// The wallpaper of both screens as SpringBoard keeps it: the picture's pixels (4 bytes each,
		/// B, G, R, A, rows padded to 8 pixels) followed by width, height, 1, 0, 0 as 32-bit numbers
		/// (.cpbitmap), with SpringBoard's preferences (a binary plist) beside it.
		/// </summary>
		private void BuildWallpaper(BackupStore store, string temp)
		{
			JObject wallpaper = (JObject)this.seed["wallpaper"];
			if (wallpaper == null)
			{
				return;
			}
			int width = (int?)wallpaper["width"] ?? 48;
			int height = (int?)wallpaper["height"] ?? 64;
			int rgb = int.Parse((string)wallpaper["color"] ?? "000000", NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			int stride = (width + 7) / 8 * 8 * 4;
			byte[] data = new byte[stride * height + 20];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int offset = y * stride + x * 4;
					data[offset] = (byte)rgb;
					data[offset + 1] = (byte)(rgb >> 8);
					data[offset + 2] = (byte)(rgb >> 16);
					data[offset + 3] = 0xFF;
				}
			}
			Int(data, stride * height, width);
			Int(data, stride * height + 4, height);
			Int(data, stride * height + 8, 1);
			string bitmap = Path.Combine(temp, "wallpaper.cpbitmap");
			File.WriteAllBytes(bitmap, data);
			store.PutFile("HomeDomain", "Library/SpringBoard/HomeBackground.cpbitmap", bitmap, null);
			store.PutFile("HomeDomain", "Library/SpringBoard/LockBackground.cpbitmap", bitmap, null);

			NSDictionary springboard = new NSDictionary();
			springboard["XBRecentScreenSize"] = new NSString("{375, 667}");
			springboard["SBWallpaperNameHomeScreenKey"] = new NSString(string.Empty);
			springboard["SBWallpaperNameLockScreenKey"] = new NSString(string.Empty);
			string preferences = Path.Combine(temp, "com.apple.springboard.plist");
			File.WriteAllBytes(preferences, BinaryPropertyListWriter.WriteToArray(springboard));
			store.PutFile("HomeDomain", "Library/Preferences/com.apple.springboard.plist", preferences, null);
		}

		#endregion
	}
}
