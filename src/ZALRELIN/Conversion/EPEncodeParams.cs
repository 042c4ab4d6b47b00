/*
 * Holds one set of output encoding settings for video, audio or image conversion, and produces it
 * in three ways. The static Build methods fill defaults from BaseConfig.Instance.Converter and the
 * target media type. FromXml reads every setting from attributes of an XML element. Clone copies
 * an existing set. SaveToXml writes the same attribute names that the XML constructor reads, so a
 * saved element can be loaded back. KeepOriginalResolution treats zero video dimensions as a
 * request to keep the source size.
 */
using System;
using System.Xml;
using System.Drawing.Imaging;

using Syromex.Multimedia;
using ZALRELIN.Device;
using ZALRELIN.Configuration;
using System.Drawing;
using ZALRELIN.Common;

namespace ZALRELIN.Conversion
{
	public sealed class EPEncodeParams : IEncodeParams, ICloneable
	{
		public uint FileFourCC {
			get;
			set;
		}

		public String FormatExt {
			get;
			set;
		}

		public String FormatName;

		public String FormatIcon;

		public string ProfileIcon;

		public int SampleRate {
			get;
			set;
		}

		public EPVideoResizeStyle ResizeStyle {
			get;
			set;
		}

		public EPVideoInterpolationStyle Interpolation {
			get;
			set;
		}

		public int VideoWidth {
			get;
			set;
		}

        public int VideoHeight {
			get;
			set;
		}

		public int AudioBitrate {
			get;
			set;
		}

		public int Channel {
			get;
			set;
		}

		public double FrameRate {
			get;
			set;
		}

		public int VideoBitrate {
			get;
			set;
		}

		public uint AudioEncoder {
			get;
			set;
		}

		public uint VideoEncoder {
			get;
			set;
		}

		public EPTVNorm TVNorm {
			get;
			set;
		}

		public EPMPEGFormat MPEGFormat {
			get;
			set;
		}

		public bool VideoVBR {
			get;
			set;
		}

		public bool AudioVBR {
			get;
			set;
		}

		public TimeSpan MaxDuration {
			get;
			set;
		}

		/// <summary>
		/// Set only by BuildImageEncodeParams; neither the XML constructor nor SaveToXml carries
		/// it.
		/// </summary>
		public System.Drawing.Imaging.ImageFormat ImageFormat {
			get;
			set;
		}

		public EPEncodeParams ()
		{
		}

		/// <summary>
		/// Picks settings by media type; the platform argument is passed on to the audio and image
		/// builders only.
		/// </summary>
		public static EPEncodeParams Build(Size videoSize, MediaType outputMediaType, MobilePlatformID platform)
		{
			switch (outputMediaType) 
			{
				case MediaType.VIDEO:
					{
						string formatExt = BaseConfig.Instance.Converter.DefaultVideoFormat;
						EPEncodeParams encodeParams;

						encodeParams = new EPEncodeParams();

						encodeParams.FileFourCC = MediaUtils.MakeFourCC("AVC ");
						encodeParams.VideoEncoder = MediaUtils.MakeFourCC("H264");
						var bitPerPixel = 12;
						var extra = 1.0;
						// Quality scales the video bitrate: High multiplies it by 1.5, Low by 0.5,
						// and any other value leaves the factor at 1.0.
						switch (BaseConfig.Instance.Converter.Quality) {
							case VideoQuality.High:
							extra = 1.5;
							break;
						case VideoQuality.Low:
							extra = 0.5;
							break;
						}

						// An empty size, with both dimensions zero, falls back to 240 wide by 320
						// high before the bitrate and dimensions are derived.
						if( videoSize.IsEmpty )
							videoSize = new Size(240, 320);

						// Bitrate is width times height times 1.5 times 24 times the quality
						// factor, divided by 12 and floored at 90000. For the default 240x320 at
						// normal quality that is 76800*1.5*24/12 = 230400; High gives 345600 and
						// Low 115200, while a 100x100 frame's 30000 is raised to 90000. The int
						// cast truncates any fraction.
						int videoBitRate = (int)Math.Max(90000, videoSize.Height * videoSize.Width * 1.5 * 24 * extra / bitPerPixel);
						encodeParams.VideoBitrate = videoBitRate;
						encodeParams.ResizeStyle = EPVideoResizeStyle.FIT_NONE;
						encodeParams.FrameRate = 24.0;
						// Dimensions are stored landscape, with the larger one as VideoWidth: a
						// 240x320 input yields 320x240, while a square or wider input is kept as
						// is.
						if (videoSize.Height > videoSize.Width) {
							encodeParams.VideoWidth = videoSize.Height;
							encodeParams.VideoHeight = videoSize.Width;
						} else {
							encodeParams.VideoWidth = videoSize.Width;
							encodeParams.VideoHeight = videoSize.Height;
						}

						encodeParams.AudioEncoder = MediaUtils.MakeFourCC("AAC ");
						encodeParams.SampleRate = 44100;
						encodeParams.Channel = 2;
						encodeParams.AudioBitrate = 128000;
						encodeParams.FormatExt = formatExt;
						return encodeParams;
					}
				case MediaType.AUDIO:
					return BuildAudioEncodeParams(platform);
				case MediaType.IMAGE:
					return BuildImageEncodeParams(platform);
			}
			// Any media type other than VIDEO, AUDIO or IMAGE gets a fresh instance with no
			// setting filled in.
			return new EPEncodeParams();
		}

		/// <summary>
		/// Fixed MP3 settings at 44100 Hz, two channels and 128000 bits per second, with only the
		/// extension taken from configuration.
		/// </summary>
		public static EPEncodeParams BuildAudioEncodeParams(MobilePlatformID platform)
		{
			var encodeParams = new EPEncodeParams();
			var formatExt = BaseConfig.Instance.Converter.DefaultAudioFormat;
			encodeParams.FileFourCC = MediaUtils.MakeFourCC("MP3 ");
			encodeParams.SampleRate = 44100;
			encodeParams.Channel = 2;
			encodeParams.AudioBitrate = 128000;
			encodeParams.AudioEncoder = MediaUtils.MakeFourCC("MP3 ");
			encodeParams.FormatExt = formatExt;
			return encodeParams;
		}
		
		/// <summary>
		/// Image output is JPEG with extension JPG; no audio or video field is set.
		/// </summary>
		public static EPEncodeParams BuildImageEncodeParams(MobilePlatformID platform)
		{
			var encodeParams = new EPEncodeParams();
			
			encodeParams.FormatExt = "JPG";
			encodeParams.ImageFormat = ImageFormat.Jpeg;
			return encodeParams;
		}

		/// <summary>
		/// Numeric, enum and boolean attributes go through Parse, so a missing or malformed one
		/// throws and no instance is produced. Enums are read as their integer values, and TVNorm
		/// and MPEGFormat come from the attributes VideoNorm and VideoFormat.
		/// </summary>
		EPEncodeParams (XmlElement node)
		{
			this.FileFourCC = MediaUtils.MakeFourCC (node.GetAttribute ("FileFourCC"));
			this.SampleRate = int.Parse (node.GetAttribute ("SampleRate"));
			this.ResizeStyle = (EPVideoResizeStyle)int.Parse (node.GetAttribute ("ResizeStyle"));
			this.Interpolation = (EPVideoInterpolationStyle)int.Parse (node.GetAttribute ("Interpolation"));
			this.VideoWidth = int.Parse (node.GetAttribute ("VideoWidth"));
			this.VideoHeight = int.Parse (node.GetAttribute ("VideoHeight"));
			this.AudioBitrate = int.Parse (node.GetAttribute ("AudioBitrate"));
			this.Channel = int.Parse (node.GetAttribute ("Channel"));
			this.FrameRate = double.Parse (node.GetAttribute ("FrameRate"));
			this.VideoBitrate = int.Parse (node.GetAttribute ("VideoBitrate"));
			this.AudioEncoder = MediaUtils.MakeFourCC (node.GetAttribute ("AudioEncoder"));
			this.VideoEncoder = MediaUtils.MakeFourCC (node.GetAttribute ("VideoEncoder"));
			this.TVNorm = (EPTVNorm)int.Parse (node.GetAttribute ("VideoNorm"));
			this.MPEGFormat = (EPMPEGFormat)int.Parse (node.GetAttribute ("VideoFormat"));
			this.VideoVBR = bool.Parse (node.GetAttribute ("VideoVBR"));
			this.AudioVBR = bool.Parse (node.GetAttribute ("AudioVBR"));
			this.FormatExt = node.GetAttribute ("FormatExt");
			this.FormatName = node.GetAttribute ("FormatName");
			this.FormatIcon = node.GetAttribute ("FormatIcon");
			this.ProfileIcon = node.GetAttribute ("ProfileIcon");
			// Only MaxDuration is optional: if its attribute does not parse, it keeps the default
			// TimeSpan.Zero.
			TimeSpan maxDuration;
			if (TimeSpan.TryParse (node.GetAttribute ("MaxDuration"), out maxDuration)) 
				this.MaxDuration = maxDuration;
		}

		public static EPEncodeParams FromXml(XmlElement node)
		{
			return new EPEncodeParams(node);
		}

		/// <summary>
		/// Mirrors the XML constructor attribute for attribute, so FromXml on the same node
		/// restores the values. Encoders and the file FourCC are written as strings through
		/// StringFromFourCC, and enums as integers.
		/// </summary>
		public void SaveToXml(XmlElement node)
		{
			node.SetAttribute ("FileFourCC", MediaUtils.StringFromFourCC (FileFourCC));
			node.SetAttribute ("SampleRate", SampleRate.ToString());
			node.SetAttribute ("ResizeStyle", ((int)ResizeStyle).ToString());
			node.SetAttribute ("Interpolation", ((int)Interpolation).ToString());
			node.SetAttribute ("VideoWidth", VideoWidth.ToString());
			node.SetAttribute ("VideoHeight", VideoHeight.ToString());
			node.SetAttribute ("AudioBitrate", AudioBitrate.ToString());
			node.SetAttribute ("Channel", Channel.ToString());
			node.SetAttribute ("FrameRate", FrameRate.ToString());
			node.SetAttribute ("VideoBitrate", VideoBitrate.ToString());
			node.SetAttribute ("AudioEncoder", MediaUtils.StringFromFourCC(AudioEncoder));
			node.SetAttribute ("VideoEncoder", MediaUtils.StringFromFourCC(VideoEncoder));
			node.SetAttribute ("VideoNorm", ((int)TVNorm).ToString());
			node.SetAttribute ("VideoFormat", ((int)MPEGFormat).ToString());
			node.SetAttribute ("VideoVBR", VideoVBR.ToString());
			node.SetAttribute ("AudioVBR", AudioVBR.ToString());
			node.SetAttribute ("FormatExt", FormatExt);
			node.SetAttribute ("FormatName", FormatName);
			node.SetAttribute ("FormatIcon", FormatIcon);
			node.SetAttribute ("ProfileIcon", ProfileIcon);
			node.SetAttribute ("MaxDuration", MaxDuration.ToString());
		}

		public object Clone()
		{
			// Shallow copy: strings are immutable so sharing them is harmless, but the ImageFormat
			// object is the same instance in the original and the clone.
			return MemberwiseClone();
		}

		/// <summary>
		/// True only when a video encoder is set and at least one dimension is zero, so settings
		/// without a video encoder never report it. Setting true zeroes both dimensions; setting
		/// false changes nothing, so restoring a size means assigning VideoWidth and VideoHeight
		/// directly.
		/// </summary>
		public bool KeepOriginalResolution {
			get {
				return VideoEncoder != 0 && (VideoWidth == 0 || VideoHeight == 0);
			}
			set {
				if (value) {
					VideoWidth = 0;
					VideoHeight = 0;
				}
			}
		}
	}
}
