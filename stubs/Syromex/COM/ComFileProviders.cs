// Stand-in for the Syromex.COM file adapters: files and streams given to the media engine through
// IComFileProvider / IComFileConsumer.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Syromex.COM
{
	/// <summary>
	/// An IComFileProvider over a managed stream that is opened on first use.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public abstract class ComStreamFileProvider : IComFileProvider, IDisposable
	{
		private Stream stream;

		protected abstract Stream OpenStream();

		public abstract string GetFileName();

		protected Stream Stream
		{
			get
			{
				if (stream == null)
					stream = OpenStream();
				return stream;
			}
		}

		public virtual long GetLength()
		{
			return Stream.Length;
		}

		public int Read(byte[] buffer, int count)
		{
			return Stream.Read(buffer, 0, Math.Min(count, buffer.Length));
		}

		public long Seek(long offset, int origin)
		{
			return Stream.Seek(offset, (SeekOrigin)origin);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && stream != null)
			{
				stream.Dispose();
				stream = null;
			}
		}
	}

	/// <summary>
	/// A local file for the media engine.
	/// </summary>
	public class ComFileProvider : ComStreamFileProvider
	{
		private readonly string fileName;

		public ComFileProvider(string fileName)
		{
			this.fileName = fileName;
		}

		public override string GetFileName()
		{
			return fileName;
		}

		protected override Stream OpenStream()
		{
			return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024, FileOptions.RandomAccess);
		}
	}

	/// <summary>
	/// A COM IStream for the media engine; with ownsStream the stream is released when this is
	/// disposed.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class ComIStreamProvider : IComFileProvider, IDisposable
	{
		private const int STATFLAG_NONAME = 1;
		private IStream stream;
		private readonly string fileName;
		private readonly bool ownsStream;

		public ComIStreamProvider(IStream stream, string fileName, bool ownsStream)
		{
			this.stream = stream;
			this.fileName = fileName;
			this.ownsStream = ownsStream;
		}

		public string GetFileName()
		{
			return fileName;
		}

		public long GetLength()
		{
			System.Runtime.InteropServices.ComTypes.STATSTG stat;
			stream.Stat(out stat, STATFLAG_NONAME);
			return stat.cbSize;
		}

		public int Read(byte[] buffer, int count)
		{
			IntPtr read = Marshal.AllocCoTaskMem(sizeof(int));
			try
			{
				stream.Read(buffer, Math.Min(count, buffer.Length), read);
				return Marshal.ReadInt32(read);
			}
			finally
			{
				Marshal.FreeCoTaskMem(read);
			}
		}

		public long Seek(long offset, int origin)
		{
			IntPtr position = Marshal.AllocCoTaskMem(sizeof(long));
			try
			{
				stream.Seek(offset, origin, position);
				return Marshal.ReadInt64(position);
			}
			finally
			{
				Marshal.FreeCoTaskMem(position);
			}
		}

		public void Dispose()
		{
			IStream tmp = stream;
			stream = null;
			if (ownsStream && tmp != null && Marshal.IsComObject(tmp))
				Marshal.ReleaseComObject(tmp);
		}
	}

	/// <summary>
	/// An IComFileConsumer writing into a managed stream, which Close disposes.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class ComStreamFileConsumer : IComFileConsumer, IDisposable
	{
		private Stream stream;
		private readonly string fileName;

		public ComStreamFileConsumer(Stream stream, string fileName)
		{
			this.stream = stream;
			this.fileName = fileName;
		}

		public string GetFileName()
		{
			return fileName;
		}

		public void Write(byte[] buffer, int count)
		{
			stream.Write(buffer, 0, Math.Min(count, buffer.Length));
		}

		public long Seek(long offset, int origin)
		{
			return stream.Seek(offset, (SeekOrigin)origin);
		}

		public void Close()
		{
			Stream tmp = stream;
			stream = null;
			if (tmp != null)
				tmp.Dispose();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
