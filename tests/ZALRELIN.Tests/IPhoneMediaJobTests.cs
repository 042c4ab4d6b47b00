using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.COM;
using ZALRELIN.Device.Transfer;
using ZALRELIN.UI.Transfer;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// The iPhone's media jobs against two stand-in phones (stubs/iPhone, both seeded alike with a
	/// camera roll, a media library, a ringtone, a voice memo and a wallpaper): each content type
	/// copies through the transfer task the program makes and lands in the destination phone's
	/// own files and databases.
	/// </summary>
	[Collection("usbmuxd")]
	public class IPhoneMediaJobTests
	{
		private const int Wait = 120000;

		public IPhoneMediaJobTests()
		{
			if (BaseConfig.Instance == null)
			{
				new BaseConfig(Path.Combine(Path.GetTempPath(), "iphone-tests-" + Guid.NewGuid().ToString("N") + ".ini"), 1, "t", "t");
			}
		}

		private static void Copy(IMobileDevice source, IMobileDevice dest, TransferContentType content, TransferOptions options)
		{
			using (MobileDeviceTransferTask task = new MobileDeviceTransferTask(source, dest, content, options, null, null))
			{
				task.Start();
				Assert.True(task.WaitDone(Wait) && task.IsSuccess, task.ErrorText);
				Assert.Equal(0, task.FailuredCount);
			}
		}

		/// <summary>
		/// The tracks (title, location) of a phone's iTunesDB as the program's reader parses it, and
		/// its playlists with the titles of their tracks.
		/// </summary>
		internal static List<KeyValuePair<string, string>> ReadLibrary(string path, out Dictionary<string, string[]> playlists)
		{
			byte[] data = File.ReadAllBytes(path);
			iTunesCDB db = (iTunesCDB)IOSFactory.CreateObject(typeof(iTunesCDB));
			Assert.Equal(0, db.Parse(data, data.Length, iTunesCDBVersion.iPod, 0));
			List<KeyValuePair<string, string>> tracks = new List<KeyValuePair<string, string>>();
			Dictionary<long, string> titles = new Dictionary<long, string>();
			for (int i = 0; i < iTunesCDBHelper.GetMediaAllCount(db); i++)
			{
				iTunesDB_Track track;
				Assert.True(iTunesCDBHelper.GetMediaTrack(i, db, out track));
				tracks.Add(new KeyValuePair<string, string>(track.title, track.path));
				titles[track.ituensdb_track.pid] = track.title;
			}
			playlists = new Dictionary<string, string[]>();
			foreach (var list in iTunesCDBHelper.GetAllPlayLists(db))
			{
				long[] pids;
				int count;
				iTunesCDBHelper.GetPlaylistItemPids(list.Id, db, out pids, out count);
				playlists[list.Title] = pids.Take(count).Select(pid => titles[pid]).ToArray();
			}
			return tracks;
		}

		private static string SeedFile(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "media", name);
		}

		[Fact]
		public void PhotosAndTheCameraVideoCopyIntoTheOtherPhonesCameraRoll()
		{
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				Copy(phones.Connect(0), phones.Connect(1), TransferContentType.Photos, TransferOptions.Default);

				// The two copies join the destination's own two camera assets, their files beside them.
				DataTable assets = phones.Query(1, "Media/PhotoData/Photos.sqlite",
					"SELECT ZDIRECTORY, ZFILENAME, ZKIND, ZSAVEDASSETTYPE FROM ZGENERICASSET ORDER BY Z_PK");
				Assert.Equal(4, assets.Rows.Count);
				DataRow photo = assets.Rows[2];
				DataRow video = assets.Rows[3];
				Assert.Equal(0L, Convert.ToInt64(photo["ZKIND"]));
				Assert.Equal(1L, Convert.ToInt64(video["ZKIND"]));
				Assert.Equal(3L, Convert.ToInt64(video["ZSAVEDASSETTYPE"]));
				Assert.NotEqual("IMG_0001.JPG", photo["ZFILENAME"]);
				Assert.Equal(File.ReadAllBytes(SeedFile("IMG_0001.JPG")), File.ReadAllBytes(phones.MediaFile(1, photo["ZDIRECTORY"] + "/" + photo["ZFILENAME"])));
				Assert.Equal(File.ReadAllBytes(SeedFile("IMG_0002.MOV")), File.ReadAllBytes(phones.MediaFile(1, video["ZDIRECTORY"] + "/" + video["ZFILENAME"])));
			}
		}

		[Fact]
		public void VideosCopyIntoTheOtherPhonesMediaLibrary()
		{
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				Copy(phones.Connect(0), phones.Connect(1), TransferContentType.Videos, TransferOptions.Default);

				Dictionary<string, string[]> playlists;
				List<KeyValuePair<string, string>> tracks = ReadLibrary(phones.MediaFile(1, "iTunes_Control/iTunes/iTunesDB"), out playlists);
				string copy = tracks.Where(t => t.Key == "Holiday Film").Select(t => t.Value).Single(p => p != ":iTunes_Control:Music:F01:EFGH.m4v");
				Assert.StartsWith(":iTunes_Control:Music:", copy);
				Assert.Equal(File.ReadAllBytes(SeedFile("EFGH.m4v")), File.ReadAllBytes(phones.MediaFile(1, copy.Substring(1).Replace(':', '/'))));
			}
		}

		[Fact]
		public void AVideoNewlyAddedToAFolderReadsYearZeroAndDropsASetYear()
		{
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(1))
			{
				IMobileDevice device = phones.Connect(0);
				IPhoneJobTests.Run(device.VideoManager.Load(null, null));
				IVideo video = device.VideoManager.Folders[0].Items.Add("Clip.m4v");
				video.Year = 2020;
				Assert.Equal(0, video.Year);
			}
		}

		[Fact]
		public void SongsCopyWithTheirPlaylistIntoTheOtherPhonesClearedMusic()
		{
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				Copy(phones.Connect(0), phones.Connect(1), TransferContentType.Music, TransferOptions.Default | TransferOptions.ClearDest);

				// The destination's own song went (its video stayed); the copy is in "Road Trip".
				Dictionary<string, string[]> playlists;
				List<KeyValuePair<string, string>> tracks = ReadLibrary(phones.MediaFile(1, "iTunes_Control/iTunes/iTunesDB"), out playlists);
				string song = tracks.Where(t => t.Key == "Morning Song").Select(t => t.Value).Single();
				Assert.NotEqual(":iTunes_Control:Music:F00:ABCD.mp3", song);
				Assert.Contains(tracks, t => t.Key == "Holiday Film");
				Assert.Equal(new[] { "Morning Song" }, playlists["Road Trip"]);
				Assert.Equal(File.ReadAllBytes(SeedFile("ABCD.mp3")), File.ReadAllBytes(phones.MediaFile(1, song.Substring(1).Replace(':', '/'))));
			}
		}

		[Fact]
		public void RingtoneCopiesIntoTheOtherPhonesRingtoneList()
		{
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				Copy(phones.Connect(0), phones.Connect(1), TransferContentType.Ringtones, TransferOptions.Default);

				ZALRELIN.Serialization.NSDictionary tones = ZALRELIN.Serialization.NSDictionary.FromFile(
					phones.MediaFile(1, "iTunes_Control/iTunes/Ringtones.plist")).TryGetDict("Ringtones", null);
				string copy = tones.Keys.Single(k => k != "QWER.m4r");
				ZALRELIN.Serialization.NSDictionary entry = (ZALRELIN.Serialization.NSDictionary)tones[copy];
				Assert.Equal("Bell", entry.TryGetString("Name"));
				Assert.True(entry.TryGetValue<long>("Total Time", 0) > 500);
				Assert.Equal(File.ReadAllBytes(SeedFile("Bell.m4r")), File.ReadAllBytes(phones.MediaFile(1, "iTunes_Control/Ringtones/" + copy)));
			}
		}

		[Fact]
		public void VoiceMemoCopiesIntoTheOtherPhonesRecordings()
		{
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				Copy(phones.Connect(0), phones.Connect(1), TransferContentType.Recordings, TransferOptions.Default);

				DataTable memos = phones.Query(1, "Media/Recordings/Recordings.db", "SELECT ZCUSTOMLABEL, ZPATH, ZDURATION FROM ZRECORDING ORDER BY Z_PK");
				Assert.Equal(2, memos.Rows.Count);
				DataRow copy = memos.Rows[1];
				Assert.Equal("Shopping list", copy["ZCUSTOMLABEL"]);
				string path = (string)copy["ZPATH"];
				Assert.StartsWith("/var/mobile/Media/Recordings/", path);
				Assert.True(Convert.ToDouble(copy["ZDURATION"]) > 0.5);
				Assert.Equal(File.ReadAllBytes(SeedFile("memo.m4a")), File.ReadAllBytes(phones.MediaFile(1, path.Substring("/var/mobile/Media/".Length))));
			}
		}

		[Fact]
		public void SoundSettingsThePhoneDoesNotGiveFailSayingTheyCannotBeBackedUp()
		{
			string path = Path.Combine(Path.GetTempPath(), "iphone-tests-" + Guid.NewGuid().ToString("N") + ".bak");
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(1))
			{
				IMobileDevice phone = phones.Connect(0);
				IMobileDevice backup = BackupFileManager.CreateDevice(path, string.Empty, BackupRestoreMode.Backup);
				try
				{
					Assert.True(backup.Connection.BeginConnect(DeviceConnectionToStatus.Idle, IntPtr.Zero, ConnectionOptions.None, null, null).WaitDone(Wait));
					using (SoundSettingTransferTask task = new SoundSettingTransferTask(phone, backup, TransferOptions.Default, null, null))
					{
						task.Start();
						Assert.False(task.WaitDone(Wait));
						Assert.True(task.IsCompleted);
						Assert.Equal("This type of data cannot be backed up to the computer yet.", task.ErrorText);
					}
				}
				finally
				{
					backup.Dispose();
					File.Delete(path);
				}
			}
		}

		[Fact]
		public void WallpaperSetOnOnePhoneCopiesToTheOther()
		{
			const string LockBackground = "86736007d0166a18c646c567279b75093fc066fe";
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				IMobileDevice source = phones.Connect(0);
				IMobileDevice dest = phones.Connect(1);
				// A red lock screen set on the source through the program.
				IWallpaperSetting wallpaper = source.Settings.WallpapaperSetting;
				IPhoneJobTests.Run(wallpaper.PrepareSave(PurposeOfPrepareSave.Merge, null, null));
				IWallpaper red = wallpaper.Items.Add("Red.png", WallpaperType.Locked);
				using (MemoryStream png = new MemoryStream())
				{
					using (Bitmap picture = new Bitmap(30, 40))
					{
						using (Graphics g = Graphics.FromImage(picture))
						{
							g.Clear(Color.Red);
						}
						picture.Save(png, ImageFormat.Png);
					}
					png.Position = 0;
					IPhoneJobTests.Run(red.Put(new StreamProvider(png, false), null, null));
				}
				IPhoneJobTests.Run(wallpaper.Save(null, null));

				Copy(source, dest, TransferContentType.Wallpaper, TransferOptions.Default);

				using (Bitmap screen = CPBitmap.FromFile(phones.PhoneFile(1, LockBackground)))
				{
					Assert.Equal(Color.Red.ToArgb(), screen.GetPixel(screen.Width / 2, screen.Height / 2).ToArgb());
				}
			}
		}

		[Fact]
		public void TheCopyPagesTaskListsEveryMediaRowWithItsCountAndKeepsItCopyable()
		{
			using (IPhoneJobTests.Phones phones = new IPhoneJobTests.Phones(2))
			{
				IMobileDevice source = phones.Connect(0);
				IMobileDevice dest = phones.Connect(1);
				// As the copy page makes and loads it (a row is "Not supported" unless it loads and saves).
				IMobileDeviceTransferTask task = MobileTransferTaskManager.GetTransferTask(source, dest,
					TransferContentType.Photo | TransferContentType.Music | TransferContentType.Video | TransferContentType.Ringtone
					| TransferContentType.Recordings | TransferContentType.Wallpaper,
					TransferOptions.ContactsDedupe | TransferOptions.MediaOverwrite | TransferOptions.ClearCallLog);
				try
				{
					Dictionary<TransferContentType, int> counts = new Dictionary<TransferContentType, int>
					{
						{ TransferContentType.Photos, 2 }, { TransferContentType.Music, 1 }, { TransferContentType.Videos, 1 },
						{ TransferContentType.Ringtones, 1 }, { TransferContentType.Recordings, 1 }, { TransferContentType.Wallpaper, 2 },
					};
					Func<TransferContentType, IContentTransferTask> row = type =>
						task.Tasks.OfType<IContentTransferTask>().Single(t => t.ContentType == type);
					foreach (TransferContentType type in counts.Keys)
					{
						Assert.True(row(type).CanLoad() && row(type).CanSave(), type + " before loading");
					}

					IPhoneJobTests.Run(MobileTransferLoadManager.LoadContent(task, SyncLoadKind.Normal, TransferLoadContentMode.File, null, null));

					foreach (KeyValuePair<TransferContentType, int> pair in counts)
					{
						IContentTransferTask content = row(pair.Key);
						Assert.True(content.CanLoad() && content.CanSave(), pair.Key + " once loaded");
						Assert.Equal(pair.Value, content.ContentCount);
					}
				}
				finally
				{
					MobileTransferTaskManager.RemoveTransferTask(source);
				}
			}
		}
	}
}
