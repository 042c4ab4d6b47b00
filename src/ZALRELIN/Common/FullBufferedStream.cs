using System;
using System.IO;

namespace ZALRELIN.Common
{
	/// <summary>
	/// A read-only stream that keeps everything read from its source in memory, so a forward-only
	/// source (a file on a phone) can be read with seeks, e.g. by media parsers. The source is read
	/// only as far as a read or seek needs.
	/// </summary>
	public class FullBufferedStream : Stream
	{
		readonly Stream source;
		readonly MemoryStream buffer = new MemoryStream();
		long position;
		bool sourceEnded;

		public FullBufferedStream(Stream source)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			this.source = source;
		}

		/// <summary>The source wrapped in a <see cref="FullBufferedStream"/> (unless it is one already).</summary>
		public static Stream Buffered(Stream source)
		{
			if (source == null || source is FullBufferedStream)
				return source;
			return new FullBufferedStream(source);
		}

		/// <summary>Wraps the source only when the options ask for random access without write-through.</summary>
		public static Stream Buffered(Stream source, FileOptions options)
		{
			if ((options & FileOptions.RandomAccess) == FileOptions.RandomAccess && (options & FileOptions.WriteThrough) == 0)
				return Buffered(source);
			return source;
		}

		/// <summary>Reads from the source until <paramref name="length"/> bytes are buffered or it ends.</summary>
		void Fill(long length)
		{
			if (sourceEnded || buffer.Length >= length)
				return;
			byte[] chunk = new byte[81920];
			buffer.Seek(0, SeekOrigin.End);
			while (buffer.Length < length)
			{
				int read = source.Read(chunk, 0, chunk.Length);
				if (read <= 0)
				{
					sourceEnded = true;
					break;
				}
				buffer.Write(chunk, 0, read);
			}
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return true; } }
		public override bool CanWrite { get { return false; } }

		public override long Length
		{
			get
			{
				Fill(long.MaxValue);
				return buffer.Length;
			}
		}

		public override long Position
		{
			get { return position; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");
				position = value;
			}
		}

		public override int Read(byte[] array, int offset, int count)
		{
			Fill(position + count);
			if (position >= buffer.Length)
				return 0;
			buffer.Position = position;
			int read = buffer.Read(array, offset, count);
			position += read;
			return read;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
				case SeekOrigin.Begin:
					Position = offset;
					break;
				case SeekOrigin.Current:
					Position = position + offset;
					break;
				case SeekOrigin.End:
					Position = Length + offset;
					break;
			}
			return position;
		}

		public override void Flush()
		{
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] array, int offset, int count)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				source.Dispose();
				buffer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
