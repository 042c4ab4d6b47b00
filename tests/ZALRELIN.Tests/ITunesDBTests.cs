using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.COM;
using ZALRELIN.Device.IOS.iPod;
using ZALRELIN.Device.IOS.Utility;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// An iPod's music library is its iTunes database (iPod_Control/iTunes/iTunesDB): the tracks
	/// and playlists written into it are what the program reads back as the player's library, and
	/// a playlist made through the media database reaches the player's file.
	/// </summary>
	public class ITunesDBTests : IDisposable
	{
		private const long SongId = 1001;
		private const string Product = "iPod Video";
		private readonly string root;
		private readonly List<string> players = new List<string>();

		public ITunesDBTests()
		{
			root = Path.Combine(Path.GetTempPath(), "ipod-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "iPod_Control", "iTunes"));
			if (BaseConfig.Instance == null)
			{
				new BaseConfig(Path.Combine(root, "app.ini"), 1, "t", "t");
			}
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
			// The media database keeps working copies per player in the program's cache.
			foreach (string udid in players)
			{
				string cache = Path.Combine(iPodConfig.LocalTempPath, udid);
				if (Directory.Exists(cache))
				{
					Directory.Delete(cache, true);
				}
			}
		}

		private iPodDevice NewPlayer()
		{
			string udid = Guid.NewGuid().ToString("N");
			players.Add(udid);
			return new iPodDevice(root, Product, udid);
		}

		/// <summary>
		/// Writes a database holding one song, in the master playlist and in "Road Trip".
		/// </summary>
		private void WriteLibrary()
		{
			iTunesCDB db;
			Assert.True(iTunesCDBHelper.RepairediTunesCDBFile(1, Product, "Ann's iPod", string.Empty, out db));
			iPodMedia song = new iPodMedia();
			song.Id = SongId;
			song.Name = "Song";
			song.Artist = "Band";
			song.Album = "Disc";
			song.Path = "/iPod_Control/Music/F00/ABCD.mp3";
			song.FileSize = 12345;
			song.Duration = 215000;
			song.TrackNumber = 3;
			song.MediaType = MediaDBType.Audio;
			song.NanoType = NanoMediaType.Music;
			Assert.True(iTunesCDBHelper.AddiPodMedia(db, song, MediaDBCategoryType.Music, 0, 0, 0));
			Assert.True(iTunesCDBHelper.AddMediaToDefaultPlaylist(db, SongId));
			Assert.True(iTunesCDBHelper.AddPlayList(db, new PlayListBase(2002, "Road Trip", string.Empty, DateTime.Now, DateTime.Now,
				false, false, false, null, null, DistinguishedKind.Common)));
			Assert.True(iTunesCDBHelper.AddMediaToPlayList(db, 2002, SongId));
			using (Stream file = File.Create(Path.Combine(root, "iPod_Control", "iTunes", "iTunesDB")))
			{
				Assert.True(iTunesCDBHelper.ReadCDBContent(db, Product, string.Empty, file));
			}
		}

		private MediaDB OpenLibrary(iPodDevice device)
		{
			MediaDB library = device.MediaDBCore;
			Assert.True(library.Refresh(true, null));
			return library;
		}

		[Fact]
		public void TracksAndPlaylistsWrittenToTheDatabaseAreThePlayersLibrary()
		{
			WriteLibrary();
			iPodDevice device = NewPlayer();
			try
			{
				MediaDB library = OpenLibrary(device);

				var song = library.GetMedias(MediaDBCategoryType.Music).Single();
				Assert.Equal(SongId, song.Id);
				Assert.Equal("Song", song.Name);
				Assert.Equal("Band", song.Artist);
				Assert.Equal(215000, song.Duration);
				Assert.Equal(3, song.TrackNumber);
				Assert.Equal(Path.Combine(root, "iPod_Control", "Music", "F00", "ABCD.mp3"), song.Path);
				int count;
				Assert.True(library.GetMediaCount(out count, MediaDBCategoryType.Music));
				Assert.Equal(1, count);

				// The master playlist is the player's name and is not listed among its playlists.
				Assert.Equal("Ann's iPod", device.DeviceName);
				IPlayListInfo roadTrip = library.GetPlaylists().Single();
				Assert.Equal("Road Trip", roadTrip.Title);
				Assert.Equal(new[] { SongId }, library.GetPlaylistMedias(roadTrip.Id, MediaDBCategoryType.All));
			}
			finally
			{
				device.Dispose();
			}
		}

		[Fact]
		public void PlaylistMadeThroughTheMediaDatabaseIsWrittenToThePlayer()
		{
			WriteLibrary();
			iPodDevice device = NewPlayer();
			try
			{
				MediaDB library = OpenLibrary(device);
				IPlayListInfo gym;
				Assert.True(library.AddPlaylist(0, "Gym", out gym, new Progress()));
				Assert.True(library.AddMediaToPlaylist(gym.Id, SongId, new Progress()));
			}
			finally
			{
				device.Dispose();
			}

			iPodDevice again = NewPlayer();
			try
			{
				MediaDB library = OpenLibrary(again);
				IPlayListInfo gym = library.GetPlaylists().Single(p => p.Title == "Gym");
				Assert.Equal(new[] { SongId }, library.GetPlaylistMedias(gym.Id, MediaDBCategoryType.All));
				Assert.Contains(library.GetPlaylists(), p => p.Title == "Road Trip");
			}
			finally
			{
				again.Dispose();
			}
		}

		[Fact]
		public void TrackArtworkStoredInTheArtworkDatabaseIsReadBackAsAPicture()
		{
			string artworkRoot = Path.Combine(root, "iPod_Control", "Artwork");
			Directory.CreateDirectory(artworkRoot);
			// The player wants its pictures 100x100 in format 1028 (RGB565, 20000 bytes).
			IArtWork created = (IArtWork)IOSFactory.CreateObject(typeof(IArtWork));
			Assert.Equal(0, created.AddMhif(1028, 100 * 100 * 2));
			using (Bitmap cover = new Bitmap(300, 300))
			{
				using (Graphics g = Graphics.FromImage(cover))
				{
					g.Clear(Color.Red);
				}
				int id = ArtworkHelper.GetNexArtworkID(created);
				Assert.True(ArtworkHelper.AddArtworkItem(new[] { "F1028_1.ithmb" }, created, cover, SongId, id, artworkRoot));
			}
			byte[] database;
			using (MemoryStream stream = new MemoryStream())
			{
				Assert.True(ArtworkHelper.WriteArtworkDB(created, stream));
				database = stream.ToArray();
			}

			IArtWork read = (IArtWork)IOSFactory.CreateObject(typeof(IArtWork));
			Assert.Equal(0, read.Parse(database, database.Length));
			int count;
			ArtworkItem item = ArtworkHelper.GetProperArtWorkItem(64, 64,
				ArtworkHelper.GetAtrworkItems(320, read, SongId, 0, artworkRoot, out count));
			Assert.Equal(100, item.Width);
			using (Stream ithmb = File.OpenRead(item.ArtworkFilePath))
			using (MemoryStream png = new MemoryStream())
			{
				Assert.True(ArtworkHelper.ReadArtwork(item, ithmb, png, null));
				png.Position = 0;
				using (Bitmap picture = new Bitmap(png))
				{
					Assert.Equal(100, picture.Width);
					Assert.Equal(Color.Red.ToArgb(), picture.GetPixel(50, 50).ToArgb());
				}
			}
		}

		/// <summary>
		/// Titles sort with letters and Chinese first, then other characters above 255 (kana),
		/// then digits.
		/// </summary>
		[Fact]
		public void TitlesStartingWithChineseSortBeforeKanaAndKanaBeforeDigits()
		{
			List<IComparetor> titles = new List<IComparetor> { new Comparetor("1 Song"), new Comparetor("\u304B Song"), new Comparetor("\u4E2D Song"), new Comparetor("a Song") };
			titles.Sort(new CustomComparer());
			Assert.Equal(new[] { "a Song", "\u4E2D Song", "\u304B Song", "1 Song" }, titles.Select(t => t.SortName));
		}
	}
}
