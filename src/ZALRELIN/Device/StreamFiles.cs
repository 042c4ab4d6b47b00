using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device
{
	/// <summary>
	/// A stream seen as a file. Where the stream is not owned, the streams handed out leave it open
	/// when they are closed, so the caller can go on using it.
	/// </summary>
	public abstract class StreamFileBase : IMutableFileInfo
	{
		protected readonly Stream stream;
		private readonly bool ownsStream;
		private readonly long startPosition;
		private readonly string name;
		private DateTime creationTime = DateTime.Now;
		private DateTime lastWriteTime = DateTime.Now;
		private DateTime lastAccessTime = DateTime.Now;
		private FileAttributes attributes = FileAttributes.Normal;

		protected StreamFileBase(Stream stream, string fileName, bool ownsStream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			this.stream = stream;
			this.ownsStream = ownsStream;
			this.name = fileName ?? string.Empty;
			this.startPosition = stream.CanSeek ? stream.Position : 0;
		}

		public string Name
		{
			get { return Path.GetFileName(name); }
		}

		public string FullName
		{
			get { return name; }
		}

		public string Extension
		{
			get { return Path.GetExtension(name).TrimStart('.'); }
		}

		public bool Exists
		{
			get { return stream.CanRead || stream.CanWrite; }
		}

		/// <summary>
		/// The bytes from the start position to the end; -1 where the stream cannot tell.
		/// </summary>
		public long Length
		{
			get { return stream.CanSeek ? stream.Length - startPosition : -1; }
		}

		public string MimeType
		{
			get { return MutableFileInfo.MimeTypeOf(Extension); }
		}

		public bool IsReadOnly
		{
			get { return !stream.CanWrite; }
		}

		public DateTime CreationTime
		{
			get { return creationTime; }
			set { creationTime = value; }
		}

		public DateTime LastWriteTime
		{
			get { return lastWriteTime; }
			set { lastWriteTime = value; }
		}

		public DateTime LastAccessTime
		{
			get { return lastAccessTime; }
			set { lastAccessTime = value; }
		}

		public FileAttributes Attributes
		{
			get { return attributes; }
			set { attributes = value; }
		}

		public bool IsHosted
		{
			get { return true; }
		}

		public FileSystemType FileType
		{
			get { return FileSystemType.File; }
		}

		public IPathService PathUtils
		{
			get { return LocalPathUtils.Instance; }
		}

		public string LinkTarget
		{
			get { return name; }
		}

		/// <summary>
		/// A stream has no folder.
		/// </summary>
		public IMutableDirectoryInfo Parent
		{
			get { return null; }
		}

		IDirectoryInfo IFileSystemInfo.Parent
		{
			get { return null; }
		}

		public IDirectoryInfo Directory
		{
			get { return null; }
		}

		public void Refresh()
		{
		}

		/// <summary>
		/// Drops what was written after the start position.
		/// </summary>
		public void Delete()
		{
			if (stream.CanSeek && stream.CanWrite)
			{
				stream.SetLength(startPosition);
			}
		}

		/// <summary>
		/// The stream from its start position, for reading.
		/// </summary>
		public Stream OpenRead(FileOptions options)
		{
			if (stream.CanSeek)
			{
				stream.Position = startPosition;
			}
			return Wrap();
		}

		/// <summary>
		/// The stream cut back to its start position, for writing.
		/// </summary>
		public Stream Create(FileOptions options)
		{
			if (stream.CanSeek)
			{
				stream.SetLength(startPosition);
				stream.Position = startPosition;
			}
			lastWriteTime = DateTime.Now;
			return Wrap();
		}

		public Stream Open(FileStreamAccess access, FileOptions options)
		{
			switch (access)
			{
				case FileStreamAccess.Read:
					return OpenRead(options);
				case FileStreamAccess.Write:
				case FileStreamAccess.Create:
					return Create(options);
				case FileStreamAccess.Append:
					if (stream.CanSeek)
					{
						stream.Seek(0, SeekOrigin.End);
					}
					return Wrap();
			}
			if (stream.CanSeek)
			{
				stream.Position = startPosition;
			}
			return Wrap();
		}

		private Stream Wrap()
		{
			return ownsStream ? stream : new KeepOpenStream(stream);
		}

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>
	/// A stream given to a reader.
	/// </summary>
	public class StreamProvider : StreamFileBase, IFileProvider
	{
		public StreamProvider(Stream stream)
			: base(stream, null, false)
		{
		}

		public StreamProvider(Stream stream, bool ownsStream)
			: base(stream, null, ownsStream)
		{
		}

		public StreamProvider(Stream stream, string fileName, bool ownsStream)
			: base(stream, fileName, ownsStream)
		{
		}

		public StreamProvider(Stream stream, bool ownsStream, string fileName)
			: base(stream, fileName, ownsStream)
		{
		}
	}

	/// <summary>
	/// A stream given to a writer.
	/// </summary>
	public class StreamConsumer : StreamFileBase, IFileConsumer
	{
		public StreamConsumer(Stream stream)
			: base(stream, null, false)
		{
		}

		public StreamConsumer(Stream stream, bool ownsStream)
			: base(stream, null, ownsStream)
		{
		}

		public StreamConsumer(Stream stream, string fileName, bool ownsStream)
			: base(stream, fileName, ownsStream)
		{
		}
	}

	/// <summary>
	/// Passes everything to the inner stream except closing it.
	/// </summary>
	internal class KeepOpenStream : Stream
	{
		private readonly Stream inner;
		private bool closed;

		public KeepOpenStream(Stream inner)
		{
			this.inner = inner;
		}

		public override bool CanRead
		{
			get { return !closed && inner.CanRead; }
		}

		public override bool CanSeek
		{
			get { return !closed && inner.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return !closed && inner.CanWrite; }
		}

		public override long Length
		{
			get { return inner.Length; }
		}

		public override long Position
		{
			get { return inner.Position; }
			set { inner.Position = value; }
		}

		public override void Flush()
		{
			inner.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckOpen();
			return inner.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			CheckOpen();
			return inner.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			CheckOpen();
			inner.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckOpen();
			inner.Write(buffer, offset, count);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !closed)
			{
				closed = true;
				if (inner.CanWrite)
				{
					inner.Flush();
				}
			}
			base.Dispose(disposing);
		}

		private void CheckOpen()
		{
			if (closed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
		}
	}

	/// <summary>
	/// A media file or app item on a phone given to a reader; the bytes come from the item's own
	/// stream, through a buffer where asked.
	/// </summary>
	public class DeviceFileProvider : IFileProvider
	{
		private readonly IFileMedia media;
		private readonly bool buffered;

		public DeviceFileProvider(IDataItem item, bool buffered)
		{
			this.media = item as IFileMedia;
			if (this.media == null)
			{
				throw new ArgumentException("The item has no file.", "item");
			}
			this.buffered = buffered;
		}

		public IFileMedia Media
		{
			get { return media; }
		}

		public string Name
		{
			get
			{
				if (!string.IsNullOrEmpty(media.FileName))
				{
					return media.FileName;
				}
				return UnixPathName(media.Path);
			}
		}

		public string FullName
		{
			get { return media.Path; }
		}

		public string Extension
		{
			get
			{
				if (!string.IsNullOrEmpty(media.Extension))
				{
					return media.Extension.TrimStart('.');
				}
				return Path.GetExtension(Name).TrimStart('.');
			}
		}

		public bool Exists
		{
			get { return media.ItemState != DataItemState.Deleted; }
		}

		public long Length
		{
			get { return media.Size; }
		}

		public string MimeType
		{
			get { return MutableFileInfo.MimeTypeOf(Extension); }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		public DateTime CreationTime
		{
			get { return media.AddedTime; }
			set { }
		}

		public DateTime LastWriteTime
		{
			get { return media.ModifiedTime; }
			set { }
		}

		public DateTime LastAccessTime
		{
			get { return media.ModifiedTime == DateTime.MinValue ? media.AddedTime : media.ModifiedTime; }
			set { }
		}

		public FileAttributes Attributes
		{
			get { return FileAttributes.Normal; }
			set { }
		}

		public bool IsHosted
		{
			get { return false; }
		}

		public IDirectoryInfo Parent
		{
			get { return null; }
		}

		public IDirectoryInfo Directory
		{
			get { return null; }
		}

		public FileSystemType FileType
		{
			get { return FileSystemType.File; }
		}

		public IPathService PathUtils
		{
			get { return UnixPathUtilsBase.Instance; }
		}

		public string LinkTarget
		{
			get { return media.Path; }
		}

		public void Refresh()
		{
		}

		public Stream OpenRead(FileOptions options)
		{
			Stream ret = media.Open(FileStreamAccess.Read, options);
			if (buffered && ret != null)
			{
				return new BufferedStream(ret, 64 * 1024);
			}
			return ret;
		}

		private static string UnixPathName(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return string.Empty;
			}
			int index = path.LastIndexOfAny(new char[] { '/', '\\' });
			return index < 0 ? path : path.Substring(index + 1);
		}
	}

	/// <summary>
	/// Sends a writer's output file to the given consumer; other files it makes go beside it where
	/// the consumer is a local file.
	/// </summary>
	public class FileDirectoryConsumer : MarshalByRefObject, IDirectoryConsumer
	{
		private readonly IFileConsumer storage;

		public FileDirectoryConsumer(IFileConsumer storage)
		{
			this.storage = storage;
		}

		public IFileConsumer GetFile(string fileName)
		{
			if (string.IsNullOrEmpty(fileName)
				|| string.Equals(Path.GetFileName(fileName), storage.Name, StringComparison.OrdinalIgnoreCase)
				|| storage.Parent == null)
			{
				return storage;
			}
			return (IFileConsumer)storage.Parent.GetFile(Path.GetFileName(fileName));
		}
	}

	public static class IFileProviderHelper
	{
		public static string GetFileName(this IFileProvider source)
		{
			return source.Name;
		}

		public static string GetFullFileName(this IFileProvider source)
		{
			return source.FullName;
		}

		/// <summary>
		/// The extension without its dot.
		/// </summary>
		public static string GetFileExtension(this IFileProvider source)
		{
			string ext = source.Extension;
			if (string.IsNullOrEmpty(ext))
			{
				ext = Path.GetExtension(source.Name ?? string.Empty);
			}
			return (ext ?? string.Empty).TrimStart('.');
		}

		/// <summary>
		/// Copies all bytes of the source into the storage.
		/// </summary>
		public static void CopyTo(this IFileProvider source, IFileConsumer storage)
		{
			using (Stream input = source.OpenRead(FileOptions.SequentialScan))
			using (Stream output = storage.Create(FileOptions.SequentialScan))
			{
				input.CopyTo(output, 64 * 1024);
			}
		}

		/// <summary>
		/// Copies the source into the storage on a task; the task fails if the copy throws.
		/// </summary>
		public static AsyncTask CopyToAsync(IFileProvider source, IFileConsumer storage, SyncCompletedHandler completed, object userState)
		{
			return AsyncTask.NewTask<IFileProvider, IFileConsumer>("CopyTo", DoCopy, source, storage, completed, userState);
		}

		private static bool DoCopy(AsyncTask task, IFileProvider source, IFileConsumer storage)
		{
			CopyTo(source, storage);
			return true;
		}
	}

	public static class IFileConsumerHelper
	{
		public static string GetFileName(this IFileConsumer storage)
		{
			return storage.Name;
		}

		public static Stream Create(this IFileConsumer storage)
		{
			return storage.Create(FileOptions.SequentialScan);
		}
	}
}
