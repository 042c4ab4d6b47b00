using System;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
	/// <summary>
	/// Takes frames of a video source for a preview, and passes the video on unchanged.
	/// </summary>
	public class VideoPreview : VideoProcessBase
	{
		public VideoPreview(IVideoSource source)
			: base(source, mmids.CLSID_CVideoPreview, mmids.IID_IVideoPreview)
		{
		}

		public new IVideoPreview Interface
		{
			get { return (IVideoPreview)base.Interface; }
		}

		/// <summary>
		/// The latest frame, or null before the source has given one.
		/// </summary>
		public IDibImage GetFrame()
		{
			if (!InitInput())
			{
				return null;
			}
			IVideoPreview pThis = Interface;
			IDibImage frame = pThis.GetFrame();
			Marshal.ReleaseComObject(pThis);
			return frame;
		}
	}
}
