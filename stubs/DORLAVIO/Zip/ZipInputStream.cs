// Stand-in for DORLAVIO.Zip (the program's zip library): reading zip archives entry by entry,
// handed on to SharpZipLib.
using System;
using System.IO;
using Sharp = ICSharpCode.SharpZipLib.Zip;

namespace DORLAVIO.Zip
{
	[Serializable]
	public class ZipException : IOException
	{
		public ZipException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}

	/// <summary>
	/// One entry of an archive.
	/// </summary>
	public class ZipEntry
	{
		private readonly Sharp.ZipEntry inner;

		internal ZipEntry(Sharp.ZipEntry inner)
		{
			this.inner = inner;
		}

		public string Name
		{
			get { return inner.Name; }
		}

		public bool IsFile
		{
			get { return inner.IsFile; }
		}

		/// <summary>
		/// Uncompressed size, -1 when the archive does not say.
		/// </summary>
		public long Size
		{
			get { return inner.Size; }
		}

		public DateTime DateTime
		{
			get { return inner.DateTime; }
		}
	}

	/// <summary>
	/// Reads an archive from a stream: GetNextEntry moves to the next entry, and Read gives that
	/// entry's uncompressed bytes.
	/// </summary>
	public class ZipInputStream : Stream
	{
		private readonly Sharp.ZipInputStream inner;

		public ZipInputStream(Stream baseInputStream)
		{
			inner = new Sharp.ZipInputStream(baseInputStream);
		}

		public bool IsStreamOwner
		{
			get { return inner.IsStreamOwner; }
			set { inner.IsStreamOwner = value; }
		}

		public ZipEntry GetNextEntry()
		{
			try
			{
				Sharp.ZipEntry entry = inner.GetNextEntry();
				return entry == null ? null : new ZipEntry(entry);
			}
			catch (Sharp.ZipException ex)
			{
				throw new ZipException(ex.Message, ex);
			}
		}

		public void CloseEntry()
		{
			inner.CloseEntry();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			try
			{
				return inner.Read(buffer, offset, count);
			}
			catch (Sharp.ZipException ex)
			{
				throw new ZipException(ex.Message, ex);
			}
		}

		public override bool CanRead { get { return inner.CanRead; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }

		/// <summary>
		/// The current entry's uncompressed size.
		/// </summary>
		public override long Length { get { return inner.Length; } }

		public override long Position
		{
			get { return inner.Position; }
			set { throw new NotSupportedException("A zip input stream cannot seek."); }
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("A zip input stream cannot seek.");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("A zip input stream is read only.");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("A zip input stream is read only.");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
