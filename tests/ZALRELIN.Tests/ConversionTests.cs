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
			ConvertSettings read = new ConvertSettings((XmlElement)doc.DocumentElement);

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

		[Fact]
		public void ConversionWithoutTheMediaEngineFailsAndReleasesTheConverter()
		{
			string dir = Path.Combine(Path.GetTempPath(), "conversion-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string input = Path.Combine(dir, "clip.mov");
			File.WriteAllBytes(input, new byte[4096]);
			ConvertSettings settings = new ConvertSettings(EPEncodeParams.Build(new Size(320, 240), MediaType.Video, MobilePlatformID.Android));
			settings.OutputLocation = Path.Combine(dir, "out");
			HashSet<int> before = new HashSet<int>(ConverterProcesses());

			using (ConversionTaskItem item = new ConversionTaskItem(input, settings))
			{
				Assert.Equal(Path.Combine(dir, "out", "clip.mp4"), item.OutputFileName);
				item.Start();
				item.WaitDone(60000);
				Assert.True(item.IsCompleted);
				// The native engine is not installed here: the conversion fails, so callers fall
				// back to the original file.
				Assert.False(item.IsSuccess);
			}

			Stopwatch watch = Stopwatch.StartNew();
			while (ConverterProcesses().Any(id => !before.Contains(id)) && watch.ElapsedMilliseconds < 20000)
			{
				Thread.Sleep(100);
			}
			Assert.DoesNotContain(ConverterProcesses(), id => !before.Contains(id));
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
