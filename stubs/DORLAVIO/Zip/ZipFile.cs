// Stand-in for DORLAVIO.Zip (the program's zip library): a zip archive over a seekable stream that
// can be read by entry and updated (add, add by writing a stream, delete, commit), handed on to
// SharpZipLib's ZipFile.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Sharp = ICSharpCode.SharpZipLib.Zip;

namespace DORLAVIO.Zip
{
	/// <summary>
	/// How an entry's data is stored.
	/// </summary>
	public enum CompressionMethod
	{
		Stored = 0,
		Deflated = 8,
	}

	/// <summary>
	/// A stream that spreads one archive over several part files; the archive sees it as one
	/// seekable stream.
	/// </summary>
	public interface IZipSegmentStream
	{
		/// <summary>
		/// Whether the stream splits its data into parts at all.
		/// </summary>
		bool NeedSegment { get; }

		/// <summary>
		/// The part that holds the current position.
		/// </summary>
		int SegmentIndex { get; }
	}

	/// <summary>
	/// A zip archive on a seekable stream. Reading works at any time; changes are made between
	/// BeginUpdate and CommitUpdate. Data given to Add, or written to a stream from AddStream, is
	/// kept in a temporary file until the update is committed.
	/// </summary>
	public class ZipFile : IEnumerable, IDisposable
	{
		private readonly Sharp.ZipFile inner;
		private readonly List<string> pendingFiles = new List<string>();
		private readonly Dictionary<string, Sharp.ZipEntry> pendingEntries = new Dictionary<string, Sharp.ZipEntry>();
		private string password;
		private int compressLevel = 5;

		public ZipFile(Stream stream)
		{
			try
			{
				inner = new Sharp.ZipFile(stream);
			}
			catch (Sharp.ZipException ex)
			{
				throw new ZipException(ex.Message, ex);
			}
		}

		private ZipFile(Sharp.ZipFile inner)
		{
			this.inner = inner;
		}

		/// <summary>
		/// A new, empty archive written to the stream (entries are added between BeginUpdate and
		/// CommitUpdate).
		/// </summary>
		public static ZipFile Create(Stream stream)
		{
			return new ZipFile(Sharp.ZipFile.Create(stream));
		}

		public string Password
		{
			get { return password; }
			set
			{
				password = value;
				inner.Password = string.IsNullOrEmpty(value) ? null : value;
			}
		}

		/// <summary>
		/// 0 stores new entries without compression; any other level deflates them.
		/// </summary>
		public int CompressLevel
		{
			get { return compressLevel; }
			set { compressLevel = value; }
		}

		public bool IsUpdating
		{
			get { return inner.IsUpdating; }
		}

		public void BeginUpdate()
		{
			inner.BeginUpdate();
		}

		public void CommitUpdate()
		{
			try
			{
				inner.CommitUpdate();
			}
			catch (Sharp.ZipException ex)
			{
				throw new ZipException(ex.Message, ex);
			}
			finally
			{
				DeletePendingFiles();
			}
		}

		/// <summary>
		/// The named entry, one added by the update under way included; null when there is none.
		/// </summary>
		public ZipEntry GetEntry(string name)
		{
			Sharp.ZipEntry entry;
			lock (pendingFiles)
			{
				pendingEntries.TryGetValue(name, out entry);
			}
			entry = entry ?? inner.GetEntry(name);
			return entry == null ? null : new ZipEntry(entry);
		}

		/// <summary>
		/// The index of the named entry, or -1.
		/// </summary>
		public int FindEntry(string name, bool ignoreCase)
		{
			return inner.FindEntry(name, ignoreCase);
		}

		public Stream GetInputStream(long entryIndex)
		{
			try
			{
				return inner.GetInputStream(entryIndex);
			}
			catch (Sharp.ZipException ex)
			{
				throw new ZipException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Adds an entry, or replaces the pending one of the same name, with the content of the
		/// source stream read from its current position.
		/// </summary>
		public void Add(Stream source, string entryName, CompressionMethod method)
		{
			string tempFile = NewPendingFile();
			using (FileStream output = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
			{
				source.CopyTo(output);
			}
			AddPending(tempFile, entryName, method, null);
		}

		/// <summary>
		/// Gives a stream to write an entry's content into; the entry is added when the stream is
		/// closed.
		/// </summary>
		public Stream AddStream(string entryName, CompressionMethod method)
		{
			return new PendingEntryStream(this, NewPendingFile(), entryName, method, null);
		}

		public void AddStream(string entryName, CompressionMethod method, DateTime dateTime, out Stream stream)
		{
			stream = new PendingEntryStream(this, NewPendingFile(), entryName, method, dateTime);
		}

		public void AddDirectory(string directoryName)
		{
			inner.AddDirectory(directoryName);
		}

		public bool Delete(string entryName)
		{
			lock (pendingFiles)
			{
				pendingEntries.Remove(entryName);
			}
			return inner.Delete(entryName);
		}

		public void Close()
		{
			inner.Close();
			DeletePendingFiles();
		}

		public void Dispose()
		{
			Close();
		}

		public IEnumerator GetEnumerator()
		{
			foreach (Sharp.ZipEntry entry in inner)
			{
				yield return new ZipEntry(entry);
			}
		}

		private string NewPendingFile()
		{
			string tempFile = Path.GetTempFileName();
			lock (pendingFiles)
			{
				pendingFiles.Add(tempFile);
			}
			return tempFile;
		}

		private void AddPending(string tempFile, string entryName, CompressionMethod method, DateTime? dateTime)
		{
			Sharp.ZipEntry entry = inner.EntryFactory.MakeFileEntry(entryName, false);
			entry.CompressionMethod = (compressLevel == 0) ? Sharp.CompressionMethod.Stored : (Sharp.CompressionMethod)method;
			entry.Size = new FileInfo(tempFile).Length;
			if (dateTime.HasValue)
			{
				entry.DateTime = dateTime.Value;
			}
			inner.Add(new PendingDataSource(tempFile), entry);
			lock (pendingFiles)
			{
				pendingEntries[entryName] = entry;
			}
		}

		private void DeletePendingFiles()
		{
			lock (pendingFiles)
			{
				foreach (string file in pendingFiles)
				{
					try
					{
						File.Delete(file);
					}
					catch (IOException)
					{
					}
				}
				pendingFiles.Clear();
				pendingEntries.Clear();
			}
		}

		private class PendingDataSource : Sharp.IStaticDataSource
		{
			private readonly string path;

			public PendingDataSource(string path)
			{
				this.path = path;
			}

			public Stream GetSource()
			{
				return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}

		/// <summary>
		/// Writes into a temporary file; closing it hands the file to the pending update.
		/// </summary>
		private class PendingEntryStream : FileStream
		{
			private readonly ZipFile owner;
			private readonly string entryName;
			private readonly CompressionMethod method;
			private readonly DateTime? dateTime;
			private bool added;

			public PendingEntryStream(ZipFile owner, string tempFile, string entryName, CompressionMethod method, DateTime? dateTime)
				: base(tempFile, FileMode.Create, FileAccess.ReadWrite)
			{
				this.owner = owner;
				this.entryName = entryName;
				this.method = method;
				this.dateTime = dateTime;
			}

			protected override void Dispose(bool disposing)
			{
				string tempFile = this.Name;
				base.Dispose(disposing);
				if (disposing && !added)
				{
					added = true;
					owner.AddPending(tempFile, entryName, method, dateTime);
				}
			}
		}
	}
}
