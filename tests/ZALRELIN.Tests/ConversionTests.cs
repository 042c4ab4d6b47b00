using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Syromex.COM;
using Syromex.Multimedia;
using Syromex.Multimedia.Converter;
using Syromex.Remoting;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Conversion;
using ZALRELIN.Device;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// Run apart from the other tests: EPEncodeParams.Build reads the program's settings
	/// (BaseConfig.Instance), which these tests set.
	/// </summary>
	[CollectionDefinition("Conversion", DisableParallelization = true)]
	public class ConversionCollection
	{
	}

	[Collection("Conversion")]
	public class ConversionTests
	{
		public ConversionTests()
		{
			string dir = Path.Combine(Path.GetTempPath(), "conversion-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// Default settings: normal quality, mp4 video, mp3 audio.
			new BaseConfig(Path.Combine(dir, "app.ini"), 1, "t", "t");
		}

		[Fact]
		public void BuildGivesVideoSettingsForThePhoneScreen()
		{
			EPEncodeParams p = EPEncodeParams.Build(new Size(240, 320), MediaType.Video, MobilePlatformID.Android);

			Assert.Equal("AVC ", MediaUtils.StringFromFourCC(p.FileFourCC));
			Assert.Equal(MediaUtils.MakeFourCC("H264"), p.VideoEncoder);
			// Portrait sizes are turned so the width is the longer side.
			Assert.Equal(320, p.VideoWidth);
			Assert.Equal(240, p.VideoHeight);
			// 240*320 pixels * 1.5 * 24 fps / 12 bits at normal quality.
			Assert.Equal(230400, p.VideoBitrate);
			Assert.Equal(MediaUtils.MakeFourCC("AAC "), p.AudioEncoder);
			Assert.Equal(44100, p.SampleRate);
			Assert.Equal("mp4", p.FormatExt);
			Assert.False(p.KeepOriginalResolution);
		}

		[Fact]
		public void BuildGivesAudioAndImageSettings()
		{
			EPEncodeParams audio = EPEncodeParams.Build(Size.Empty, MediaType.Audio, MobilePlatformID.Android);
			Assert.Equal("MP3 ", MediaUtils.StringFromFourCC(audio.FileFourCC));
			Assert.Equal(audio.FileFourCC, audio.AudioEncoder);
			Assert.Equal(0u, audio.VideoEncoder);
			Assert.Equal(128000, audio.AudioBitrate);
			Assert.Equal(2, audio.Channel);
			Assert.Equal("mp3", audio.FormatExt);

			EPEncodeParams image = EPEncodeParams.Build(Size.Empty, MediaType.Image, MobilePlatformID.Android);
			Assert.Equal("JPG", image.FormatExt);
			Assert.Equal(ImageFormat.Jpeg, image.ImageFormat);
			Assert.Equal(0u, image.FileFourCC);
		}

		[Fact]
		public void ConvertSettingsRoundTripThroughXml()
		{
			EPEncodeParams encode = EPEncodeParams.Build(new Size(640, 480), MediaType.Video, MobilePlatformID.Android);
			encode.MaxDuration = TimeSpan.FromSeconds(90);
			ConvertSettings settings = new ConvertSettings(encode);
			settings.OutputLocation = "/tmp/out";
			settings.DeleteOriginalFile = true;
			settings.MergedFilename = "all.mp4";
			settings.FadeInLength = 1.5;

			XmlDocument doc = new XmlDocument();
			XmlElement node = doc.CreateElement("ConvertSettings");
			doc.AppendChild(node);
			settings.SaveToXml(node);
			ConvertSettings read = new ConvertSettings(doc.DocumentElement);

			// A MaxDuration becomes a clip from the start.
			Assert.Equal(0.0, read.ClipStartTime);
			Assert.Equal(90.0, read.ClipLength);
			Assert.Equal("/tmp/out", read.OutputLocation);
			Assert.True(read.DeleteOriginalFile);
			Assert.False(read.Merge);
			Assert.Equal("all.mp4", read.MergedFilename);
			Assert.Equal(1.5, read.FadeInLength);
			IEncodeParams p = read.EncodeParams;
			Assert.Equal(encode.FileFourCC, p.FileFourCC);
			Assert.Equal(encode.VideoEncoder, p.VideoEncoder);
			Assert.Equal(encode.AudioEncoder, p.AudioEncoder);
			Assert.Equal(640, p.VideoWidth);
			Assert.Equal(480, p.VideoHeight);
			Assert.Equal(24.0, p.FrameRate);
			Assert.Equal(TimeSpan.FromSeconds(90), p.MaxDuration);
			Assert.Equal("mp4", p.FormatExt);
		}

		[Fact]
		public void ConverterRunsInItsOwnProcessAndEndsWhenReleased()
		{
			HashSet<int> before = new HashSet<int>(ConverterProcesses());
			IRemoteMediaConverter converter = RemoteMediaConverterHelper.CreateInstance();
			int server = ConverterProcesses().Single(id => !before.Contains(id));
			try
			{
				Assert.True(RemotingHelper.IsRemotingObject(converter));
				Assert.Equal(HRESULT.S_OK, ((IComObjectAlive)converter).IsAlive());
				converter.OutputFile = "/tmp/out/a.mp4";
				Assert.Equal("/tmp/out/a.mp4", converter.OutputFile);
				converter.SplitParams.Style = SplitStyle.ByTime;
				Assert.Equal(SplitStyle.ByTime, converter.SplitParams.Style);
				// No conversion started yet: nothing to pause.
				Assert.NotEqual(HRESULT.S_OK, converter.Pause());
			}
			finally
			{
				COMHelper.DisposeComObject(converter);
			}

			Stopwatch watch = Stopwatch.StartNew();
			while (ConverterProcesses().Contains(server) && watch.ElapsedMilliseconds < 20000)
			{
				Thread.Sleep(100);
			}
			Assert.DoesNotContain(server, ConverterProcesses());
		}

		/// <summary>
		/// A video and a song the destination phone can't play are converted as the copy path
		/// converts them (ConversionTaskItem from a local file into the transfer cache): in the
		/// converter process, to the phone's size, codecs and rates, with progress coming back to
		/// the program; the converter ends when released.
		/// </summary>
		[Fact]
		public void ConvertsAVideoAndASongInTheConverterProcess()
		{
			string dir = Path.Combine(Path.GetTempPath(), "conversion-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string video = Path.Combine(dir, "clip.avi");
			string song = Path.Combine(dir, "song.wav");
			Run("ffmpeg", "-v error -f lavfi -i testsrc=size=640x480:rate=25:duration=3 -f lavfi -i sine=duration=3 -c:v mpeg4 -c:a libmp3lame \"" + video + "\"");
			Run("ffmpeg", "-v error -f lavfi -i sine=frequency=660:duration=3:sample_rate=22050 \"" + song + "\"");
			HashSet<int> before = new HashSet<int>(ConverterProcesses());

			string convertedVideo = Convert(video, EPEncodeParams.Build(new Size(240, 320), MediaType.Video, MobilePlatformID.Android), dir);
			Assert.Equal(Path.Combine(dir, "out", "clip.mp4"), convertedVideo);
			Assert.Equal("h264,320,240\naac,44100,2", Run("ffprobe", "-v error -show_entries stream=codec_name,width,height,sample_rate,channels -of csv=p=0 \"" + convertedVideo + "\""));
			string convertedSong = Convert(song, EPEncodeParams.BuildAudioEncodeParams(MobilePlatformID.Android), dir);
			Assert.Equal("mp3,44100,2,128000", Run("ffprobe", "-v error -show_entries stream=codec_name,sample_rate,channels,bit_rate -of csv=p=0 \"" + convertedSong + "\""));

			Stopwatch watch = Stopwatch.StartNew();
			while (ConverterProcesses().Any(id => !before.Contains(id)) && watch.ElapsedMilliseconds < 20000)
			{
				Thread.Sleep(100);
			}
			Assert.DoesNotContain(ConverterProcesses(), id => !before.Contains(id));
		}

		private static string Convert(string input, IEncodeParams encodeParams, string dir)
		{
			ConvertSettings settings = new ConvertSettings(encodeParams);
			settings.OutputLocation = Path.Combine(dir, "out");
			int progress = 0;
			using (ConversionTaskItem item = new ConversionTaskItem(new FileProvider(input), Path.GetFileName(input), settings))
			{
				item.ProgressChanged += (sender, e) => Interlocked.Increment(ref progress);
				item.Start();
				Assert.True(item.WaitDone(120000));
				Assert.True(item.IsSuccess, item.ErrorText);
				Assert.True(progress > 0);
				return item.OutputFileName;
			}
		}

		/// <summary>
		/// A HEIC photo becomes a JPEG as the copy path turns it (HEIF.ConvertTo from the photo's
		/// stream into a cache file), one the program opens as a picture with the photo's pixels.
		/// </summary>
		[Fact]
		public void TurnsAHeicPhotoIntoAJpeg()
		{
			string jpeg = Path.Combine(Path.GetTempPath(), "heic-" + Guid.NewGuid().ToString("N") + ".jpg");
			// 64x48, red, green, blue and white quarters (written by ImageMagick with libheif).
			byte[] heic = System.Convert.FromBase64String("AAAAHGZ0eXBoZWljAAAAAG1pZjFoZWljbWlhZgAAAaptZXRhAAAAAAAAACFoZGxyAAAAAAAAAABwaWN0AAAAAAAAAAAAAAAAAAAAAA5waXRtAAAAAAACAAAAEGlkYXQAAAAAAEAAMAAAADhpbG9jAQAAAERAAAIAAQAAAAAAAAHOAAEAAAAAAAAAqQACAAEAAAAAAAAAAQAAAAAAAAAIAAAAOGlpbmYAAAAAAAIAAAAVaW5mZQIAAAEAAQAAaHZjMQAAAAAVaW5mZQIAAAAAAgAAZ3JpZAAAAADVaXBycAAAALNpcGNvAAAAc2h2Y0MBA3AAAAAAAAAAAAAe8AD8/fj4AAAPAyAAAQAYQAEMAf//A3AAAAMAkAAAAwAAAwAeugJAIQABACdCAQEDcAAAAwCQAAADAAADAB6gIIEFlurkprmwIAAAAwAgAAADACEiAAEABkQBwXPAiQAAABRpc3BlAAAAAAAAAEAAAABAAAAAFGlzcGUAAAAAAAAAQAAAADAAAAAQcGl4aQAAAAADCAgIAAAAGmlwbWEAAAAAAAAAAgABAoECAAICA4QAAAAaaXJlZgAAAAAAAAAOZGltZwACAAEAAQAAALFtZGF0AAAApSgBrxOA5TH3/8ONP+n+T/XcmZOoMQv/M+PvD67/CXLEG46eJ+UhP99tP9ediCjQmef/mzt3cwjgok9RBQ3nS9rPiKnw5sH3k/OxNoH3dnoW29wP/F7oACa+LTs1hOMClBxzrwODACoWTT8QA7Y+lcS+jVF+GC/fttYXDKBvhloAF0f415YAnGBQOjYGu0/FxsNxcEBz/Mt6GtaWkag5AOW/PlV/VA==");
			using (MemoryStream stream = new MemoryStream(heic))
			{
				Assert.True(HEIF.ConvertTo(new StreamProvider(stream, false), new FileConsumer(jpeg), ImageFormat.Jpeg));
			}
			using (Bitmap picture = new Bitmap(jpeg))
			{
				Assert.Equal(ImageFormat.Jpeg, picture.RawFormat);
				Assert.Equal(new Size(64, 48), picture.Size);
				Color[] expected = { Color.Red, Color.Lime, Color.Blue, Color.White };
				Point[] points = { new Point(8, 8), new Point(56, 8), new Point(8, 40), new Point(56, 40) };
				for (int i = 0; i < points.Length; i++)
				{
					Color pixel = picture.GetPixel(points[i].X, points[i].Y);
					Assert.True(Math.Abs(pixel.R - expected[i].R) < 16 && Math.Abs(pixel.G - expected[i].G) < 16 && Math.Abs(pixel.B - expected[i].B) < 16, pixel.ToString());
				}
			}
			File.Delete(jpeg);
		}

		/// <summary>
		/// Runs a tool of Debian's ffmpeg; its trimmed output.
		/// </summary>
		private static string Run(string tool, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(tool, arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
				return output.Trim();
			}
		}

		/// <summary>
		/// The running converter processes (SolroTor.exe under the runtime), from /proc.
		/// </summary>
		private static List<int> ConverterProcesses()
		{
			List<int> ids = new List<int>();
			foreach (string dir in Directory.GetDirectories("/proc"))
			{
				int id;
				if (!int.TryParse(Path.GetFileName(dir), out id))
					continue;
				try
				{
					string commandLine = File.ReadAllText(Path.Combine(dir, "cmdline"));
					if (commandLine.Contains("SolroTor.exe") && commandLine.Contains(RemotingServer.ServerArgument))
						ids.Add(id);
				}
				catch (IOException)
				{
					// The process ended while it was looked at.
				}
				catch (UnauthorizedAccessException)
				{
					// Not a process of this user.
				}
			}
			return ids;
		}
	}
}
