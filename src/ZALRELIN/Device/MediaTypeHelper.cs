using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
	/// <summary>
	/// The kind of media a file is, told from its MIME type, its extension or its name: image/*
	/// is a photo, video/* a video, audio/* audio, text/plain text, a vCard a card and anything
	/// else known (PDF, office files, archives, other text) a document. Empty or unknown input
	/// gives Unknown.
	/// </summary>
	public static class MediaTypeHelper
	{
		public static MediaType MediaTypeByMimeType(string mimeType)
		{
			if (string.IsNullOrEmpty(mimeType))
			{
				return MediaType.Unknown;
			}
			string mime = mimeType.Trim().ToLowerInvariant();
			int semicolon = mime.IndexOf(';');
			if (semicolon >= 0)
			{
				mime = mime.Substring(0, semicolon).Trim();
			}
			if (mime.StartsWith("image/", StringComparison.Ordinal))
			{
				return MediaType.Photo;
			}
			if (mime.StartsWith("video/", StringComparison.Ordinal))
			{
				return MediaType.Video;
			}
			if (mime.StartsWith("audio/", StringComparison.Ordinal))
			{
				return MediaType.Audio;
			}
			if (mime == "text/vcard" || mime == "text/x-vcard" || mime == "text/directory")
			{
				return MediaType.Vcard;
			}
			if (mime == "text/plain")
			{
				return MediaType.Text;
			}
			if (mime.StartsWith("text/", StringComparison.Ordinal) || mime.StartsWith("application/", StringComparison.Ordinal))
			{
				return MediaType.document;
			}
			return MediaType.Unknown;
		}

		/// <summary>
		/// E.g. "jpg" or ".jpg" gives Photo.
		/// </summary>
		public static MediaType MediaTypeByExtension(string extension)
		{
			return MediaTypeByMimeType(MimeTypes.MimeTypeByExtension(extension));
		}

		public static MediaType MediaTypeByFileName(string fileName)
		{
			return MediaTypeByMimeType(MimeTypes.MimeTypeByFileName(fileName));
		}
	}
}
