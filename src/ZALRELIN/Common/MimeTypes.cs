using System;

namespace ZALRELIN.Common
{
	/// <summary>
	/// The mapping between file extensions, MIME types and Apple's uniform type identifiers (UTIs) of
	/// the media and documents phones exchange. Lookups ignore case; unknown values give null.
	/// </summary>
	public static class MimeTypes
	{
		/// <summary>extension (no dot), MIME type, UTI. The first row for a MIME type or UTI gives its extension.</summary>
		static readonly string[,] table = new string[,]
		{
			{ "jpg", "image/jpeg", "public.jpeg" },
			{ "jpeg", "image/jpeg", "public.jpeg" },
			{ "png", "image/png", "public.png" },
			{ "gif", "image/gif", "com.compuserve.gif" },
			{ "bmp", "image/bmp", "com.microsoft.bmp" },
			{ "tif", "image/tiff", "public.tiff" },
			{ "tiff", "image/tiff", "public.tiff" },
			{ "heic", "image/heic", "public.heic" },
			{ "heif", "image/heif", "public.heif" },
			{ "webp", "image/webp", "org.webmproject.webp" },
			{ "mp4", "video/mp4", "public.mpeg-4" },
			{ "m4v", "video/x-m4v", "com.apple.m4v-video" },
			{ "mov", "video/quicktime", "com.apple.quicktime-movie" },
			{ "3gp", "video/3gpp", "public.3gpp" },
			{ "avi", "video/x-msvideo", "public.avi" },
			{ "wmv", "video/x-ms-wmv", "com.microsoft.windows-media-wmv" },
			{ "mkv", "video/x-matroska", "org.matroska.mkv" },
			{ "mp3", "audio/mpeg", "public.mp3" },
			{ "m4a", "audio/mp4", "com.apple.m4a-audio" },
			{ "m4r", "audio/x-m4r", "com.apple.m4a-audio" },
			{ "aac", "audio/aac", "public.aac-audio" },
			{ "wav", "audio/wav", "com.microsoft.waveform-audio" },
			{ "amr", "audio/amr", "org.3gpp.adaptive-multi-rate-audio" },
			{ "caf", "audio/x-caf", "com.apple.coreaudio-format" },
			{ "ogg", "audio/ogg", "org.xiph.ogg" },
			{ "flac", "audio/flac", "org.xiph.flac" },
			{ "wma", "audio/x-ms-wma", "com.microsoft.windows-media-wma" },
			{ "vcf", "text/vcard", "public.vcard" },
			{ "vcf", "text/x-vcard", "public.vcard" },
			{ "ics", "text/calendar", "com.apple.ical.ics" },
			{ "vcs", "text/x-vcalendar", "public.calendar-event" },
			{ "txt", "text/plain", "public.plain-text" },
			{ "html", "text/html", "public.html" },
			{ "htm", "text/html", "public.html" },
			{ "pdf", "application/pdf", "com.adobe.pdf" },
			{ "zip", "application/zip", "public.zip-archive" },
			{ "apk", "application/vnd.android.package-archive", "com.android.package-archive" },
			{ "doc", "application/msword", "com.microsoft.word.doc" },
			{ "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "org.openxmlformats.wordprocessingml.document" },
			{ "xls", "application/vnd.ms-excel", "com.microsoft.excel.xls" },
			{ "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "org.openxmlformats.spreadsheetml.sheet" },
			{ "ppt", "application/vnd.ms-powerpoint", "com.microsoft.powerpoint.ppt" },
			{ "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation", "org.openxmlformats.presentationml.presentation" },
		};

		const int Ext = 0, Mime = 1, Uti = 2;

		/// <summary>Column <paramref name="to"/> of the first row whose column <paramref name="from"/> is <paramref name="value"/>.</summary>
		static string Lookup(int from, string value, int to)
		{
			if (string.IsNullOrEmpty(value))
				return null;
			value = value.Trim();
			for (int i = 0; i < table.GetLength(0); i++)
			{
				if (string.Equals(table[i, from], value, StringComparison.OrdinalIgnoreCase))
					return table[i, to];
			}
			return null;
		}

		static string NoDot(string extension)
		{
			return extension == null ? null : extension.TrimStart('.');
		}

		/// <summary>E.g. "jpg" or ".jpg" gives "image/jpeg".</summary>
		public static string MimeTypeByExtension(string extension)
		{
			return Lookup(Ext, NoDot(extension), Mime);
		}

		public static string MimeTypeByFileName(string fileName)
		{
			return MimeTypeByExtension(System.IO.UnixPath.GetExtensionWithoutDot(fileName));
		}

		/// <summary>E.g. "image/jpeg" gives "jpg" (no dot).</summary>
		public static string ExtensionByMimeType(string mimeType)
		{
			return Lookup(Mime, mimeType, Ext);
		}

		/// <summary>E.g. "image/jpeg" gives "public.jpeg".</summary>
		public static string UTIByMimeType(string mimeType)
		{
			return Lookup(Mime, mimeType, Uti);
		}

		/// <summary>E.g. "jpg" gives "public.jpeg".</summary>
		public static string UTIByExtension(string extension)
		{
			return Lookup(Ext, NoDot(extension), Uti);
		}

		/// <summary>The MIME type of a UTI, e.g. "public.jpeg" gives "image/jpeg".</summary>
		public static string FromUTIType(string uti)
		{
			return Lookup(Uti, uti, Mime);
		}
	}
}
