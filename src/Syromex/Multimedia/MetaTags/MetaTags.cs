using System;
using System.Globalization;
using System.IO;

namespace Syromex.Multimedia.MetaTags
{
	// Tags and stream properties of media files (MP3, AAC/MP4, WMA, FLAC, OGG, video containers,
	// pictures). The reading itself is handed on to the tag library package the program references.

	/// <summary>
	/// What a file holds; a file can hold several.
	/// </summary>
	[Flags]
	public enum MediaTypes
	{
		None = 0,
		Audio = 1,
		Video = 2,
		Photo = 4,
		Text = 8,
		/// <summary>
		/// A picture stream beside the other media.
		/// </summary>
		Picture = 16,
	}

	/// <summary>
	/// Kinds of tag blocks a file can carry (the bits of the tag library).
	/// </summary>
	[Flags]
	public enum TagTypes : uint
	{
		None = 0,
		ID3v2 = 4,
		Apple = 16,
	}

	/// <summary>
	/// The bytes of a tag field.
	/// </summary>
	public class MetaData
	{
		internal MetaData(byte[] data)
		{
			Data = data;
		}

		public byte[] Data { get; private set; }
	}

	/// <summary>
	/// A picture in a tag (cover art).
	/// </summary>
	public class MetaPicture
	{
		internal MetaPicture(TagLib.IPicture picture)
		{
			Data = new MetaData(picture.Data != null ? picture.Data.Data : null);
		}

		public MetaData Data { get; private set; }
	}

	/// <summary>
	/// The tag fields of a file (or of one of its tag blocks).
	/// </summary>
	public class MetaTag
	{
		private static readonly TagLib.ByteVector PurchaseDateBox = new TagLib.ByteVector(new byte[] { (byte)'p', (byte)'u', (byte)'r', (byte)'d' });
		private static readonly TagLib.ByteVector FeedUrlBox = new TagLib.ByteVector(new byte[] { (byte)'p', (byte)'u', (byte)'r', (byte)'l' });
		private static readonly TagLib.ByteVector ReleaseDateBox = new TagLib.ByteVector(new byte[] { 0xA9, (byte)'d', (byte)'a', (byte)'y' });

		private readonly TagLib.Tag tag;

		internal MetaTag(TagLib.Tag tag)
		{
			this.tag = tag;
		}

		public MetaPicture[] Pictures
		{
			get
			{
				TagLib.IPicture[] pictures = tag.Pictures ?? new TagLib.IPicture[0];
				MetaPicture[] result = new MetaPicture[pictures.Length];
				for (int i = 0; i < pictures.Length; i++)
				{
					result[i] = new MetaPicture(pictures[i]);
				}
				return result;
			}
		}

		public string Title { get { return tag.Title; } }

		public string TitleSort { get { return tag.TitleSort; } }

		public string Album { get { return tag.Album; } }

		public string AlbumSort { get { return tag.AlbumSort; } }

		public string[] AlbumArtists { get { return tag.AlbumArtists; } }

		public string[] AlbumArtistsSort { get { return tag.AlbumArtistsSort; } }

		public string[] Performers { get { return tag.Performers; } }

		public string[] PerformersSort { get { return tag.PerformersSort; } }

		public string FirstComposer { get { return tag.FirstComposer; } }

		public string FirstComposerSort { get { return tag.FirstComposerSort; } }

		public string FirstGenre { get { return tag.FirstGenre; } }

		public string Comment { get { return tag.Comment; } }

		public string Grouping { get { return tag.Grouping; } }

		public uint Year { get { return tag.Year; } }

		public uint Track { get { return tag.Track; } }

		public uint TrackCount { get { return tag.TrackCount; } }

		public uint Disc { get { return tag.Disc; } }

		public uint DiscCount { get { return tag.DiscCount; } }

		/// <summary>
		/// The podcast feed address (MP4 "purl", ID3v2 "WFED"), or null.
		/// </summary>
		public string FeedUrl
		{
			get
			{
				TagLib.Mpeg4.AppleTag apple = tag as TagLib.Mpeg4.AppleTag;
				if (apple != null)
				{
					return FirstText(apple, FeedUrlBox);
				}
				TagLib.Id3v2.Tag id3 = tag as TagLib.Id3v2.Tag;
				if (id3 != null)
				{
					TagLib.Id3v2.UrlLinkFrame frame = TagLib.Id3v2.UrlLinkFrame.Get(id3, "WFED", false);
					if (frame != null && frame.Text != null && frame.Text.Length > 0)
					{
						return frame.Text[0];
					}
					TagLib.Id3v2.TextInformationFrame text = TagLib.Id3v2.TextInformationFrame.Get(id3, "WFED", false);
					if (text != null && text.Text.Length > 0)
					{
						return text.Text[0];
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The release date (MP4 "©day" with a full date, ID3v2 "TDRL"), or default(DateTime).
		/// </summary>
		public DateTime ReleaseDate
		{
			get
			{
				TagLib.Mpeg4.AppleTag apple = tag as TagLib.Mpeg4.AppleTag;
				if (apple != null)
				{
					return ParseDate(FirstText(apple, ReleaseDateBox));
				}
				TagLib.Id3v2.Tag id3 = tag as TagLib.Id3v2.Tag;
				if (id3 != null)
				{
					TagLib.Id3v2.TextInformationFrame text = TagLib.Id3v2.TextInformationFrame.Get(id3, "TDRL", false);
					if (text != null && text.Text.Length > 0)
					{
						return ParseDate(text.Text[0]);
					}
				}
				return default(DateTime);
			}
		}

		/// <summary>
		/// When the file was bought from a store (MP4 "purd"), or default(DateTime).
		/// </summary>
		public DateTime PurchaseDate
		{
			get
			{
				TagLib.Mpeg4.AppleTag apple = tag as TagLib.Mpeg4.AppleTag;
				if (apple != null)
				{
					return ParseDate(FirstText(apple, PurchaseDateBox));
				}
				return default(DateTime);
			}
		}

		private static string FirstText(TagLib.Mpeg4.AppleTag apple, TagLib.ByteVector box)
		{
			string[] text = apple.GetText(box);
			return text != null && text.Length > 0 ? text[0] : null;
		}

		/// <summary>
		/// A date such as "2011-05-01 12:00:00" or "2011-05-01T07:00:00Z"; a bare year is no date.
		/// </summary>
		private static DateTime ParseDate(string text)
		{
			DateTime date;
			if (!string.IsNullOrEmpty(text) && text.Length > 4
				&& DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
			{
				return date;
			}
			return default(DateTime);
		}
	}

	/// <summary>
	/// The stream properties of a file.
	/// </summary>
	public class MetaProperties
	{
		private readonly TagLib.Properties properties;

		internal MetaProperties(TagLib.Properties properties)
		{
			this.properties = properties;
		}

		public MediaTypes MediaTypes
		{
			get { return properties != null ? (MediaTypes)(int)properties.MediaTypes : MediaTypes.None; }
		}

		public TimeSpan Duration
		{
			get { return properties != null ? properties.Duration : TimeSpan.Zero; }
		}

		/// <summary>
		/// In kilobits a second.
		/// </summary>
		public int AudioBitrate
		{
			get { return properties != null ? properties.AudioBitrate : 0; }
		}

		public int AudioSampleRate
		{
			get { return properties != null ? properties.AudioSampleRate : 0; }
		}

		/// <summary>
		/// The codecs, e.g. "MPEG Version 1 Audio, Layer 3".
		/// </summary>
		public string Description
		{
			get { return properties != null ? properties.Description : null; }
		}
	}

	/// <summary>
	/// A media file opened for its tags. The kind of file comes from its name's extension.
	/// </summary>
	public abstract class AbstractMetaFile : IDisposable
	{
		/// <summary>
		/// Where the file's bytes come from. ReadStream may be asked for more than once; each stream
		/// is given back to CloseStream.
		/// </summary>
		public interface IFileAbstraction
		{
			string Name { get; }

			Stream ReadStream { get; }

			Stream WriteStream { get; }

			void CloseStream(Stream stream);
		}

		private TagLib.File file;

		protected AbstractMetaFile(IFileAbstraction abstraction)
		{
			file = TagLib.File.Create(new FileAbstractionAdapter(abstraction));
		}

		/// <summary>
		/// Reads the tags and properties; throws when the file's kind is not supported or it is
		/// corrupt.
		/// </summary>
		public static AbstractMetaFile Create(IFileAbstraction abstraction)
		{
			return new StreamMetaFile(abstraction);
		}

		/// <summary>
		/// All the file's tag blocks, read as one.
		/// </summary>
		public MetaTag Tag
		{
			get { return new MetaTag(file.Tag); }
		}

		public MetaProperties Properties
		{
			get { return new MetaProperties(file.Properties); }
		}

		/// <summary>
		/// The kinds of tag blocks the file has.
		/// </summary>
		public TagTypes TagTypes
		{
			get { return (TagTypes)(uint)file.TagTypes; }
		}

		/// <summary>
		/// The first of the file's tag blocks of the given kinds (in bit order), or null.
		/// </summary>
		public MetaTag GetTag(TagTypes types)
		{
			for (int bit = 0; bit < 32; bit++)
			{
				uint kind = 1u << bit;
				if (((uint)types & kind) != 0)
				{
					TagLib.Tag tag = file.GetTag((TagLib.TagTypes)kind, false);
					if (tag != null)
					{
						return new MetaTag(tag);
					}
				}
			}
			return null;
		}

		public void Dispose()
		{
			TagLib.File tmp = file;
			if (tmp != null)
			{
				file = null;
				tmp.Dispose();
			}
		}

		private class FileAbstractionAdapter : TagLib.File.IFileAbstraction
		{
			private readonly IFileAbstraction abstraction;

			public FileAbstractionAdapter(IFileAbstraction abstraction)
			{
				this.abstraction = abstraction;
			}

			public string Name
			{
				get { return abstraction.Name; }
			}

			public Stream ReadStream
			{
				get { return abstraction.ReadStream; }
			}

			public Stream WriteStream
			{
				get { return abstraction.WriteStream; }
			}

			public void CloseStream(Stream stream)
			{
				abstraction.CloseStream(stream);
			}
		}
	}

	/// <summary>
	/// A media file read from a stream or a file abstraction.
	/// </summary>
	public class StreamMetaFile : AbstractMetaFile
	{
		internal StreamMetaFile(IFileAbstraction abstraction)
			: base(abstraction)
		{
		}

		/// <summary>
		/// Reads the tags of stream, named fileName; the stream stays open and owned by the caller.
		/// </summary>
		public static AbstractMetaFile Create(string fileName, Stream stream)
		{
			return new StreamMetaFile(new StreamAbstractionProvider(fileName, stream));
		}
	}
}
