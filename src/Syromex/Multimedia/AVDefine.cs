using System.Runtime.InteropServices;
using System.Xml.Serialization;
using ZALRELIN.Common.Helpers;

namespace Syromex.Multimedia
{
	// For ID3 libarary used.
	public enum FileInfoType 
	{
		ID3
	} ;
	
	[ComVisible(true)]
	public enum DEC_MODEL
	{
		None = 0,
		DSHOW,
		FFDEC,
		DVD,
		/// <summary>
		/// Explicit values break the sequence: SWF is 5, the members after it go up to NO_SET at 10,
		/// and MPDEC follows at 11, the same value as AVDEC.
		/// </summary>
		AVDEC = 11,
		SWF = 5,
		MTXML,
		IMAGE,
		QTML,
		SUBPIC,
		NO_SET,
		MPDEC,
		/// <summary>
		/// AUTO is an alias of MPDEC, so they compare equal.
		/// </summary>
		AUTO = MPDEC,
		AUTO_DEC_MODEL = AUTO,
		DEC_MODEL_S = AUTO,
		UNKNOWN = None
	}
	/// <summary>
	/// Content Rating Class.
	/// </summary>
	public enum ContentRating
	{
		/// <summary>
		/// Media files of this type have no rating.
		/// </summary>
		Norated = 0,
		/// <summary>
		/// There is no real upper line for this class. However some closed-captioning programs do not utilize lower classes.
		/// </summary>
		G = 1,
		/// <summary>
		/// Parents Guide
		/// </summary>
		PG = 2,
		/// <summary>
		/// Parents Guide Customs
		/// </summary>
		PG13 = 3,
		/// <summary>
		/// Restricted.
		/// </summary>
		R = 4,
		/// <summary>
		/// No under 17 admission.
		/// </summary>
		NC17 = 5,
		/// <summary>
		/// Unrated.
		/// </summary>
		Unrated = 6,
		/// <summary>
		/// Television Content For All Youth.
		/// </summary>
		TVY = 7,
		/// <summary>
		/// Television Content For Children Seven And Older.
		/// </summary>
		TVY7 = 8,
		/// <summary>
		/// Television Content, Designed For General Audience.
		/// </summary>
		TVG = 9,
		/// <summary>
		/// Television Content, Might Be Unsuitable For Children Under Ten.
		/// </summary>
		TVPG = 10,
		/// <summary>
		/// Television Content, Designed Exclusively For Age Fourteen And Older.
		/// </summary>
		TV14 = 11,
		/// <summary>
		/// Television Content, Defigned For Mature Audiences.
		/// </summary>
		TVMA = 12
	}
}
