// Stand-in for the outside COM adapters that hand the program's own file contracts
// (ZALRELIN.Device.IFileProvider / IDirectoryConsumer) to the media engine. They bind types of the
// program's assembly, so they are compiled into it rather than into stubs/Syromex.
using System;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Device;

namespace Syromex.COM
{
	/// <summary>
	/// A file provider (a local file, a stream or a file on a phone) for the media engine. With
	/// ownsSource the provider is released with this adapter.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class ComFileProviderAdapter : ComStreamFileProvider
	{
		private IFileProvider source;
		private readonly bool ownsSource;

		public ComFileProviderAdapter(IFileProvider source, bool ownsSource)
		{
			this.source = source;
			this.ownsSource = ownsSource;
		}

		public override string GetFileName()
		{
			return source.Name;
		}

		public override long GetLength()
		{
			return source.Length;
		}

		protected override Stream OpenStream()
		{
			return source.OpenRead(FileOptions.RandomAccess);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing && ownsSource)
			{
				COMHelper.DisposeComObject(source);
				source = null;
			}
		}
	}

	/// <summary>
	/// A directory consumer for the media engine: each output file it creates is a file of the
	/// consumer.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class ComDirectoryConsumerAdapter : IComDirectoryConsumer
	{
		private readonly IDirectoryConsumer storage;

		public ComDirectoryConsumerAdapter(IDirectoryConsumer storage)
		{
			this.storage = storage;
		}

		public IComFileConsumer CreateFile(string fileName)
		{
			IFileConsumer file = storage.GetFile(fileName);
			return new ComStreamFileConsumer(file.Create(FileOptions.SequentialScan), file.Name);
		}
	}
}
