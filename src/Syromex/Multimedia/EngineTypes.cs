using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
	/// <summary>
	/// Steps of an encoding job, as the engine wrapper raises them, the converter process forwards
	/// them and the program reads them. Names from the program's other version stand beside the
	/// engine's: a first-pass progress is VideoEncoding, a second-pass progress AudioEncoding, the
	/// finished task Closing (its output file is closed), a cancel Cancel and a failure Error.
	/// </summary>
	[Serializable]
	public enum MediaEncodingStep
	{
		Unknown = 0,
		Encoding = 1,
		VideoEncoding = Encoding,
		Transcoding = 2,
		AudioEncoding = Transcoding,
		FileCreated = 3,
		FileStarted = 4,
		FileFinished = 5,
		Completed = 6,
		Finished = 7,
		Closing = Finished,
		Stopped = 8,
		Canceled = 9,
		Cancel = Canceled,
		Failed = 10,
		Error = Failed,
	}

	public delegate void MediaEncodeProgressEventHandler(object sender, MediaEncodeProgressEventArgs e);

	/// <summary>
	/// How the output is cut into several files.
	/// </summary>
	[Serializable]
	public enum SplitStyle
	{
		None = 0,
		/// <summary>
		/// The limit is a duration in milliseconds.
		/// </summary>
		ByTime = 1,
		/// <summary>
		/// The limit is a file size.
		/// </summary>
		BySize = 2,
	}

	/// <summary>
	/// How a source reaches the decode manager: ST_VF_STREAM reads it through its file provider (or
	/// its path when it has none).
	/// </summary>
	public enum SOURCE_TYPE
	{
		ST_VF_STREAM = 1,
	}

	/// <summary>
	/// How several sources of one work task are decoded; INDEPENDENT decodes each on its own, one
	/// after the other on the output timeline.
	/// </summary>
	public enum MULTI_SOURCE_MODEL
	{
		INDEPENDENT = 0,
	}

	/// <summary>
	/// Notices the native converter sends to its callback.
	/// </summary>
	public enum ConverterMessage
	{
		PROGRESSUPDATE = 0,
		TASKFINISH = 1,
		SOURCE_EXCEPTION = 2,
		STREAM_EXCEPTION = 3,
		FILE_EXCEPTION = 4,
		FILE_CREATE = 5,
		FILE_START = 6,
		FILE_FINISH = 7,
		VIEWDRAWAFRAM = 8,
	}

	/// <summary>
	/// The native converter's callback; returning 1 asks it to cancel.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate int ConverterCallback(ConverterMessage msg, Int64 wParam, IntPtr lpParam, IntPtr pPrivate);

	/// <summary>
	/// Result codes of the native components.
	/// </summary>
	public enum ResCode
	{
		NOERROR = 0,
	}

	public static class WSErrors
	{
		public const int S_OK = 0;
	}

	/// <summary>
	/// Which program and tracks a decoder reads. Track and SubTrack of -1 mean "none"; Size is the
	/// marshalled size, which the native side checks.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class DecParam
	{
		public int Size;
		public int ProgramID;
		public int Track;
		public int SubTrack;
		[MarshalAs(UnmanagedType.Bool)]
		public bool DirectCopy;
	}

	/// <summary>
	/// A part of a source to encode, in native time units (10,000,000 a second). An end of 0 means
	/// the end of the source.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct STrimSegment
	{
		public long StartTime;
		public long EndTime;
	}

	/// <summary>
	/// Where a clip sits on a slide decoder's timeline (Start to End) and which part of its source
	/// it plays (TrimFrom to TrimTo), in seconds.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CLIP_TIME
	{
		public double Start;
		public double End;
		public double TrimFrom;
		public double TrimTo;
	}

	/// <summary>
	/// Whether a slide decoder opens or closes a clip's stream.
	/// </summary>
	public enum SlideClipFlags
	{
		Open = 0,
		Close = 1,
	}

	/// <summary>
	/// Asked by a slide decoder for a clip's stream of one kind (Open; null when the clip has none)
	/// and told when it no longer needs it (Close).
	/// </summary>
	public delegate Syromex.Multimedia.Interfaces.IMediaStream SlideClipCallback(ZALRELIN.Device.MediaType mediaType, SlideClipFlags flags);

	/// <summary>
	/// Output settings of a slide decoder's video and audio, passed to it as they are.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct VideoSlideParam
	{
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct AudioSlideParam
	{
	}

	/// <summary>
	/// Called by a slide decoder for each clip it reaches; returns the clip's stream.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate IntPtr SDEXVideoCallBack(IntPtr userObj, IntPtr userClipObj, int flags);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate IntPtr SDEXAudioCallBack(IntPtr userObj, IntPtr userClipObj, int flags);

	/// <summary>
	/// What a stream allows; CAN_SEEK when it can be positioned.
	/// </summary>
	[Flags]
	public enum MEDIA_CAPABILITIES
	{
		NONE = 0,
		CAN_SEEK = 1,
	}

	/// <summary>
	/// A video stream's details as the engine lays them out.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CWSVideoInfo
	{
		public int Width;
		public int Height;
		public double FrameRate;
		public int TotalFrames;
		public int xratio;
		public int yratio;
		public uint Compression;
		public int BitsDepth;
		public MEDIA_CAPABILITIES CapsFlag;
	}

	/// <summary>
	/// An audio stream's details as the engine lays them out.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CWSAudioInfo
	{
		public int SampleRate;
		public int Channels;
		public int BitSperSample;
		public int ByteSperSecond;
		public MEDIA_CAPABILITIES CapsFlag;
	}

	/// <summary>
	/// Kind of a subtitle track: inside the media file or in a file of its own.
	/// </summary>
	public enum SubPicType
	{
		Internal = 0,
		External = 1,
	}

	/// <summary>
	/// How the picture is fitted into the output size. None scales it to the output size; the
	/// ResizeTo modes keep the picture and give the output that display ratio.
	/// </summary>
	[Serializable]
	public enum VideoZoomMode
	{
		None = 0,
		ResizeTo16_9 = 1,
		ResizeTo4_3 = 2,
	}

	/// <summary>
	/// The scaling algorithm of the resizer; Default leaves the choice to the engine.
	/// </summary>
	[Serializable]
	public enum VideoInterpolationMode
	{
		Default = 0,
	}

	/// <summary>
	/// The television norm of an MPEG output; Auto follows the source.
	/// </summary>
	[Serializable]
	public enum TVNorm
	{
		Auto = 0,
	}

	/// <summary>
	/// The MPEG flavour of an MPEG output; Auto lets the encoder choose.
	/// </summary>
	[Serializable]
	public enum MPEGFormat
	{
		Auto = 0,
	}

	/// <summary>
	/// A subtitle shadow, passed to the engine as it is.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct SHADOWPARAM
	{
	}

	/// <summary>
	/// How the subtitle's distance to the picture is measured.
	/// </summary>
	[Serializable]
	public enum SUBPCI_DISTANCE_MODE
	{
	}

	/// <summary>
	/// How several subtitle lines are aligned.
	/// </summary>
	public enum SUBPCI_LINES_ALIGN
	{
	}

	/// <summary>
	/// The subtitle style as the engine takes it; szFontName is a zero-terminated wide string.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct SubPicStyle
	{
		public int bUseDefaultStype;
		public char[] szFontName;
		public int nFountSize;
		public uint uStyle;
		public int Color;
		public int bShadow;
		public SHADOWPARAM paramShadow;
		public int nHalation;
		public int crHalation;
		public int bIsUseOutline;
		public int nOutLineWidth;
		public int crOutLineColor;
		public int nAngle;
		public int nLeftTopX;
		public int nLeftTopY;
		public int nToVideoPicDis;
		public SUBPCI_DISTANCE_MODE eSubpicDistanceMode;
	}

	/// <summary>
	/// Tags written into the output; each is a zero-terminated wide string in a buffer of 256
	/// characters.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct MetaDataInfo
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public char[] Title;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public char[] Artist;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public char[] Album;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public char[] TrackNumber;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public char[] Year;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public char[] Genre;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public char[] Publisher;
	}

	/// <summary>
	/// The video part of an encoding setting as the other version of the converter fills it.
	/// </summary>
	public partial struct VideoParam
	{
		public double FrameRate;
		[MarshalAs(UnmanagedType.Bool)]
		public Boolean IsVBR;
		public int MaxBitrate;
		public VideoZoomMode ResizeStyle;
		public VideoInterpolationMode Interpolation;
		public uint Compression;
		public int BitsDepth;
		public MPEGFormat Format;
		public TVNorm Norm;
		public AspectRatio Aspect;
		[MarshalAs(UnmanagedType.Bool)]
		public Boolean FieldEnc;
		/// <summary>
		/// Extended settings; TwoPass is read from here.
		/// </summary>
		public EncodeParamEx VideoParamEx;
	}

	/// <summary>
	/// Extended video settings inside EncodeParamEx.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct VideoParamEx
	{
	}

	/// <summary>
	/// A Win32 rectangle.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}

		public RECT(Rectangle rect)
			: this(rect.Left, rect.Top, rect.Right, rect.Bottom)
		{
		}

		public static RECT FromXYWH(int x, int y, int width, int height)
		{
			return new RECT(x, y, x + width, y + height);
		}

		public int Width
		{
			get { return right - left; }
		}

		public int Height
		{
			get { return bottom - top; }
		}

		public Rectangle ToRectangle()
		{
			return Rectangle.FromLTRB(left, top, right, bottom);
		}
	}

	/// <summary>
	/// The Win32 RECT as the watermark parameter declares it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct tagRECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	/// <summary>
	/// A rectangle in fractions of the picture (0 to 1).
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct RECTF
	{
		public float left;
		public float top;
		public float right;
		public float bottom;
	}

	/// <summary>
	/// Where a watermark sits on the picture.
	/// </summary>
	[Serializable]
	public enum WatermarkAlign
	{
	}

	/// <summary>
	/// A watermark as the engine takes it: a DIB header and pixels, its place and opacity.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct WatermarkParam
	{
		public IntPtr Module;
		public string ID;
		public WatermarkAlign Align;
		public int Opacity;
		public tagRECT Rect;
		public IntPtr lpbi;
		public IntPtr lpBits;
	}

	/// <summary>
	/// The Win32 BITMAPINFOHEADER. A positive height is a bottom-up DIB, a negative one top-down.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct BITMAPINFOHEADER
	{
		public int biSize;
		public int biWidth;
		public int biHeight;
		public short biPlanes;
		public short biBitCount;
		public int biCompression;
		public int biSizeImage;
		public int biXPelsPerMeter;
		public int biYPelsPerMeter;
		public int biClrUsed;
		public int biClrImportant;

		/// <summary>
		/// A bottom-up DIB with rows padded to 4 bytes.
		/// </summary>
		public BITMAPINFOHEADER(int width, int height, int bitCount)
			: this(width, height, bitCount, -(((width * bitCount) + 31) / 32 * 4))
		{
		}

		/// <summary>
		/// stride is the row length in bytes; negative for bottom-up rows (a positive biHeight),
		/// positive for top-down rows (a negative biHeight). A stride of 0 means padded rows,
		/// bottom-up.
		/// </summary>
		public BITMAPINFOHEADER(int width, int height, int bitCount, int stride)
		{
			if (stride == 0)
				stride = -(((width * bitCount) + 31) / 32 * 4);
			biSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
			biWidth = width;
			biHeight = stride < 0 ? Math.Abs(height) : -Math.Abs(height);
			biPlanes = 1;
			biBitCount = (short)bitCount;
			biCompression = 0;
			biSizeImage = Math.Abs(stride) * Math.Abs(height);
			biXPelsPerMeter = 0;
			biYPelsPerMeter = 0;
			biClrUsed = 0;
			biClrImportant = 0;
		}
	}

	/// <summary>
	/// The media player's state.
	/// </summary>
	public enum MediaPlayerStatus
	{
		None = 0,
		Loaded = 1,
		Playing = 2,
		Pause = 3,
		Stop = 4,
	}

	/// <summary>
	/// Notices of the native player, carried in its callback's wParam.
	/// </summary>
	public enum PlayerMessage
	{
		Progress = 0,
		Finish = 1,
	}

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate int PlayerCallback(IntPtr pUserObj, int uMsg, IntPtr wParam, IntPtr lParam);

	public delegate void MediaPlayerStatusChangedEventHandler(object sender, MediaPlayerStatusChangedEventArgs e);

	/// <summary>
	/// How a player view shows the picture.
	/// </summary>
	public enum PlayViewMode
	{
	}

	/// <summary>
	/// Settings of a frame capture, passed to the player as they are.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class CaptureImageInfo
	{
	}

	/// <summary>
	/// A text item of the engine's text overlays.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct TEXTITEM
	{
	}

	/// <summary>
	/// One block of a stream's codec extra data.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct StreamExtraData
	{
	}

	/// <summary>
	/// Tags the engine hands back for release.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct AgileMetaDataInfo
	{
	}

	/// <summary>
	/// Rights asked for when a WM-format reader is created.
	/// </summary>
	[Flags]
	public enum Rights
	{
	}
}
