/*
 * Enumerations and a double-precision rectangle for stream kinds, work tasks, deinterlacing, scan
 * types, aspect ratios, file types, attribute data types and image formats.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Syromex.Multimedia
{
	public enum AV_STREAM_TYPE
	{
		NONE,
		DVDNAV,
		VIDEO,
		AUDIO,
		SUBPIC_INTERNAL,
		SUBPIC_EXTERNAL,
		IMAGE
	} ;

	public enum AV_WORKTASK_TYPE
	{
		NONE,
		CODEC,
		PLAYER
	} ;
	/// <summary>
	/// Fields run Top, Bottom, Left, Right, unlike the left, top, right, bottom order of Win32
	/// RECT, so copy members by name.
	/// </summary>
	[ComVisible(true)]
	public struct D_RECT 
	{
		public double   Top;
		public double   Bottom;
		public double   Left;
		public double   Right;
	};

	[ComVisible(true)]
	public enum DeInterlaceStyle 
	{
		None = 0,
		Odd,
		Even,
		OddInterpolate,
		EvenInterpolate,
		Auto
	};
	[ComVisible(true)]
	public enum AV_SCAN_TYPE 
	{
		PROGRESSIVE,
		INTERLACED,
		UNKNOWN,
		RESERVED
	};

	[ComVisible(true)]
	public enum AspectRatio
	{
		/// <summary>
		/// Undefine, FullScreen and Aspect_Disabled all equal 0, so a stored 0 cannot tell them
		/// apart.
		/// </summary>
		Undefine = 0,
		FullScreen = 0,
		AR1x1 = 1,
		AR4x3 = 2,
		AR16x9 = 3,
		AR2x1 = 4,
		Aspect_Disabled = FullScreen
	}

	public enum Definition
	{
		SD = 0,
		HD = 1
	}

	public enum IMAGE_FORMAT
	{
		RGB, 
		YUV,
		COMPRESSED
	}

	[ComVisible(true)]
	public enum FILE_TYPE
	{
		MEDIA_FILE,
		SUB_PIC,
		FT_NULL = MEDIA_FILE,
		FILE_UNKNOWN = MEDIA_FILE
	} ;
	
	public enum AttrDataType
	{
		DWORD   = 0,
		STRING  = 1,
		BINARY  = 2,
		BOOL    = 3,
		QWORD   = 4,
		WORD    = 5,
		GUID    = 6
	}

	[ComVisible(true)]
	public enum EMImageFormat
	{
		JPEG = 0,
		BMP,
		PNG
	};

}
