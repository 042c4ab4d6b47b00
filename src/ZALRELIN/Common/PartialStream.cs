using System;
using System.IO;

namespace ZALRELIN.Common
{
	/// <summary>
	/// A read-only window of <c>length</c> bytes of another stream, starting at <c>offset</c>; it
	/// reads through to the source and leaves it open. Seeks stay inside the window.
	/// </summary>
	public class PartialStream : Stream
	{
		readonly Stream source;
		readonly long offset;
		readonly long length;
		long position;

		public PartialStream(Stream source, long offset, long length)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset");
			if (length < 0)
				throw new ArgumentOutOfRangeException("length");
			this.source = source;
			this.offset = offset;
			this.length = length;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return source.CanSeek; } }
		public override bool CanWrite { get { return false; } }

		public override long Length
		{
			get { return length; }
		}

		public override long Position
		{
			get { return position; }
			set { Seek(value, SeekOrigin.Begin); }
		}

		public override int Read(byte[] buffer, int index, int count)
		{
			long remaining = length - position;
			if (remaining <= 0 || count <= 0)
				return 0;
			if (count > remaining)
				count = (int)remaining;
			if (source.CanSeek && source.Position != offset + position)
				source.Seek(offset + position, SeekOrigin.Begin);
			int read = source.Read(buffer, index, count);
			position += read;
			return read;
		}

		public override long Seek(long value, SeekOrigin origin)
		{
			long target;
			switch (origin)
			{
				case SeekOrigin.Current:
					target = position + value;
					break;
				case SeekOrigin.End:
					target = length + value;
					break;
				default:
					target = value;
					break;
			}
			if (target < 0)
				throw new IOException("Seek before the start of the stream.");
			position = target;
			return position;
		}

		public override void Flush()
		{
			source.Flush();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("The stream is read-only.");
		}

		public override void Write(byte[] buffer, int index, int count)
		{
			throw new NotSupportedException("The stream is read-only.");
		}
	}
}
