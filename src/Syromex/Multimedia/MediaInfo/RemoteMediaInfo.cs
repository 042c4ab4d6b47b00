using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Syromex.COM;
using Syromex.Multimedia.Interfaces;
using Syromex.Remoting;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace Syromex.Multimedia.MediaInfo
{
	/// <summary>
	/// Probes media files (format, programs, streams, tags) and takes thumbnails of videos.
	/// </summary>
	public interface IRemoteMediaInfo
	{
		/// <summary>
		/// The media information of source (read through its provider; by fileName when source is
		/// null), or null when the engine recognises nothing.
		/// </summary>
		IMediaFileInfo GetMediaInfo(string fileName, IFileProvider source, FILE_TYPE fileType, DEC_MODEL decModel);

		/// <summary>
		/// A frame of the video at timeStamp seconds, fitted into width x height with its aspect
		/// ratio kept; null when the media has no video.
		/// </summary>
		IMarshalBitmapData GetThumbnail(string fileName, IFileProvider source, int width, int height, DEC_MODEL decModel, ref double timeStamp);
	}

	public static class RemoteMediaInfoHelper
	{
		/// <summary>
		/// A media-info object in this process (ConnectionType Local); release it with
		/// RemotingHelper.DisposeRemotingObject or COMHelper.DisposeComObject.
		/// </summary>
		public static IRemoteMediaInfo CreateInstance()
		{
			return new RemoteMediaInfo();
		}
	}

	class RemoteMediaInfo : RemotingObject, IRemoteMediaInfo
	{
		public RemoteMediaInfo()
		{
			connectionType = ComRegistrationConnectionType.Local;
		}

		public IMediaFileInfo GetMediaInfo(string fileName, IFileProvider source, FILE_TYPE fileType, DEC_MODEL decModel)
		{
			ComFileProviderAdapter comSource = source != null ? new ComFileProviderAdapter(source, false) : null;
			try
			{
				IMediaInfo info = comSource != null
					? MediaDecodeManager.GetMediaInfo(fileName, comSource, fileType, decModel)
					: MediaDecodeManager.GetMediaInfo(fileName, fileType, decModel);
				if (info == null)
				{
					return null;
				}
				try
				{
					// The path lets the tags be read from the file itself when the engine has none.
					return new MediaFileInfo(info, comSource == null ? fileName : string.Empty);
				}
				finally
				{
					Marshal.FinalReleaseComObject(info);
				}
			}
			finally
			{
				if (comSource != null)
				{
					comSource.Dispose();
				}
			}
		}

		public IMarshalBitmapData GetThumbnail(string fileName, IFileProvider source, int width, int height, DEC_MODEL decModel, ref double timeStamp)
		{
			ComFileProviderAdapter comSource = source != null ? new ComFileProviderAdapter(source, false) : null;
			IMarshalBitmapData frame;
			try
			{
				frame = MediaDecodeManager.GetThumbnail(fileName, comSource, null, decModel, timeStamp, true);
			}
			finally
			{
				if (comSource != null)
				{
					comSource.Dispose();
				}
			}
			if (frame == null || width <= 0 || height <= 0)
			{
				return frame;
			}
			using (Bitmap image = MarshalBitmapData.ToBitmap(frame))
			{
				double scale = Math.Min((double)width / image.Width, (double)height / image.Height);
				Size size = new Size(Math.Max(1, (int)Math.Round(image.Width * scale)), Math.Max(1, (int)Math.Round(image.Height * scale)));
				using (Bitmap fitted = ImageUtils.StretchImage(image, size, StretchSizeMode.Stretch))
				{
					return MarshalBitmapData.FromBitmap(fitted);
				}
			}
		}
	}
}
