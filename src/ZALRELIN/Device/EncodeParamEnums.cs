namespace ZALRELIN.Device
{
	/// <summary>
	/// The encode settings' names for how the picture is fitted, the scaling algorithm, the TV norm
	/// and the MPEG flavour, as they are saved; each value is the media engine's setting of the same
	/// number (Syromex.Multimedia.VideoZoomMode, VideoInterpolationMode, TVNorm, MPEGFormat).
	/// </summary>
	public enum EPVideoResizeStyle
	{
		/// <summary>
		/// The picture is scaled to the output size.
		/// </summary>
		FIT_NONE = 0,
	}

	public enum EPVideoInterpolationStyle
	{
		Default = 0,
	}

	public enum EPTVNorm
	{
		Auto = 0,
	}

	public enum EPMPEGFormat
	{
		Auto = 0,
	}
}
