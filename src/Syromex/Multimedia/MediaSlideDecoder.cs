using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;
using ZALRELIN.Device;

namespace Syromex.Multimedia
{
	/// <summary>
	/// Joins clips one after another on one timeline (native slide decoder). Each clip gives its
	/// streams through a callback, which is told to close them when the decoder is disposed.
	/// </summary>
	public class MediaSlideDecoder : DisposableObject
	{
		private IntPtr hintf;
		private readonly List<SlideClipCallback> clips = new List<SlideClipCallback>();

		public MediaSlideDecoder()
		{
			int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CSlideDecode, null, 0, mmids.IID_ISlideDecoder, out hintf);
			if (hr != WSErrors.S_OK)
			{
				throw new CreateInterfaceException("Error on create SlideDecoder interface.", hr);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (SlideClipCallback clip in clips)
				{
					clip(MediaType.Video, SlideClipFlags.Close);
					clip(MediaType.Audio, SlideClipFlags.Close);
				}
				clips.Clear();
				IntPtr tmp = hintf;
				if (tmp != IntPtr.Zero)
				{
					hintf = IntPtr.Zero;
					Marshal.Release(tmp);
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Adds a clip of length seconds at time; its video and audio streams (either may be
		/// missing) are opened through callback. A trim end past the clip's length is cut to it.
		/// </summary>
		public void AddClip(double length, CLIP_TIME time, SlideClipCallback callback)
		{
			if (time.TrimTo <= 0 || time.TrimTo > length)
			{
				time.TrimTo = length;
			}
			ISlideDecoder decoder = (ISlideDecoder)Marshal.GetObjectForIUnknown(hintf);
			try
			{
				IMediaStream video = callback(MediaType.Video, SlideClipFlags.Open);
				if (video != null)
				{
					IStreamInfo info = video.GetStreamInfo();
					CWSVideoInfo videoInfo = (CWSVideoInfo)Marshal.PtrToStructure(info.GetVideoInfo(), typeof(CWSVideoInfo));
					decoder.AddVideoClip(video, videoInfo, time, IntPtr.Zero);
				}
				IMediaStream audio = callback(MediaType.Audio, SlideClipFlags.Open);
				if (audio != null)
				{
					IStreamInfo info = audio.GetStreamInfo();
					CWSAudioInfo audioInfo = (CWSAudioInfo)Marshal.PtrToStructure(info.GetAudioInfo(), typeof(CWSAudioInfo));
					decoder.AddAudioClip(audio, audioInfo, time, IntPtr.Zero);
				}
				// Kept so the callback stays reachable and its streams are closed on dispose.
				clips.Add(callback);
			}
			finally
			{
				Marshal.ReleaseComObject(decoder);
			}
		}
	}
}
