// Stand-in for an Android phone + adb server: the phone's sync: service (adb push and pull).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AndroidPhone
{
	/// <summary>
	/// The file service on a sync: connection. Each request is a four-letter id and a little
	/// endian length, then that many bytes of path: STAT, LIST, SEND (path,mode then DATA chunks
	/// and DONE with the time), RECV (answered with DATA chunks and DONE), QUIT. A failure is FAIL
	/// with a length and the reason, and ends the service.
	/// </summary>
	internal sealed class SyncService
	{
		private const int MaxChunk = 64 * 1024;

		// POSIX file types, in the octal form stat gives them.
		private const uint RegularFile = 0x8000;
		private const uint Directory = 0x4000;

		private readonly Phone phone;
		private readonly Stream stream;

		public SyncService(Phone phone, Stream stream)
		{
			this.phone = phone;
			this.stream = stream;
		}

		public void Run()
		{
			while (true)
			{
				byte[] header = AdbServer.ReadFully(stream, 8);
				if (header == null)
				{
					return;
				}
				string id = Encoding.ASCII.GetString(header, 0, 4);
				int length = BitConverter.ToInt32(header, 4);
				if (id == "QUIT")
				{
					return;
				}
				if (length < 0 || length > 1024)
				{
					Fail("path too long");
					return;
				}
				byte[] pathBytes = AdbServer.ReadFully(stream, length);
				if (pathBytes == null)
				{
					return;
				}
				string path = Encoding.UTF8.GetString(pathBytes);
				bool goOn;
				switch (id)
				{
					case "STAT":
						goOn = Stat(path);
						break;
					case "LIST":
						goOn = List(path);
						break;
					case "SEND":
						goOn = Send(path);
						break;
					case "RECV":
						goOn = Receive(path);
						break;
					default:
						Fail("unknown sync request " + id);
						goOn = false;
						break;
				}
				stream.Flush();
				if (!goOn)
				{
					return;
				}
			}
		}

		private void WriteHeader(string id, uint a)
		{
			byte[] buffer = new byte[8];
			Encoding.ASCII.GetBytes(id, 0, 4, buffer, 0);
			BitConverter.GetBytes(a).CopyTo(buffer, 4);
			stream.Write(buffer, 0, buffer.Length);
		}

		private void WriteUInt(uint value)
		{
			stream.Write(BitConverter.GetBytes(value), 0, 4);
		}

		private void Fail(string reason)
		{
			byte[] text = Encoding.UTF8.GetBytes(reason);
			WriteHeader("FAIL", (uint)text.Length);
			stream.Write(text, 0, text.Length);
			stream.Flush();
		}

		private static uint Mode(FileSystem.Entry entry)
		{
			// rw-rw---- for files, rwxrwx--x for directories, as on the shared storage.
			return entry.IsDir ? Directory | 0x1F9 : RegularFile | 0x1B0;
		}

		private static uint Epoch(DateTime time)
		{
			return (uint)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		/// <summary>
		/// STAT mode size time; all zero for a path that does not exist.
		/// </summary>
		private bool Stat(string path)
		{
			FileSystem.Entry entry = phone.Files.Stat(path);
			WriteHeader("STAT", entry == null ? 0 : Mode(entry));
			WriteUInt(entry == null ? 0 : (uint)entry.Length);
			WriteUInt(entry == null ? 0 : Epoch(entry.Mtime));
			return true;
		}

		private bool List(string path)
		{
			List<FileSystem.Entry> entries = phone.Files.List(path) ?? new List<FileSystem.Entry>();
			foreach (FileSystem.Entry entry in entries)
			{
				byte[] name = Encoding.UTF8.GetBytes(entry.Name);
				WriteHeader("DENT", Mode(entry));
				WriteUInt((uint)entry.Length);
				WriteUInt(Epoch(entry.Mtime));
				WriteUInt((uint)name.Length);
				stream.Write(name, 0, name.Length);
			}
			WriteHeader("DONE", 0);
			WriteUInt(0);
			WriteUInt(0);
			WriteUInt(0);
			return true;
		}

		/// <summary>
		/// SEND "path,mode": the file's bytes follow as DATA chunks, then DONE with its time. The
		/// file is written when DONE comes; the answer is OKAY or FAIL.
		/// </summary>
		private bool Send(string spec)
		{
			int comma = spec.LastIndexOf(',');
			string path = comma >= 0 ? spec.Substring(0, comma) : spec;
			MemoryStream data = new MemoryStream();
			while (true)
			{
				byte[] header = AdbServer.ReadFully(stream, 8);
				if (header == null)
				{
					return false;
				}
				string id = Encoding.ASCII.GetString(header, 0, 4);
				uint value = BitConverter.ToUInt32(header, 4);
				if (id == "DATA")
				{
					if (value > MaxChunk)
					{
						Fail("data chunk too large");
						return false;
					}
					byte[] chunk = AdbServer.ReadFully(stream, (int)value);
					if (chunk == null)
					{
						return false;
					}
					data.Write(chunk, 0, chunk.Length);
				}
				else if (id == "DONE")
				{
					DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(value);
					string reason = WriteFile(path, data.ToArray(), time);
					if (reason != null)
					{
						Fail(reason);
						return false;
					}
					WriteHeader("OKAY", 0);
					return true;
				}
				else
				{
					Fail("invalid data message");
					return false;
				}
			}
		}

		private string WriteFile(string path, byte[] data, DateTime time)
		{
			string normalized = FileSystem.Normalize(path);
			if (!normalized.StartsWith(FileSystem.SdCard + "/", StringComparison.Ordinal) && !normalized.StartsWith("/data/local/tmp/", StringComparison.Ordinal))
			{
				return string.Format("couldn't create file: Permission denied");
			}
			bool isSdCard = normalized.StartsWith(FileSystem.SdCard + "/", StringComparison.Ordinal);
			FileSystem.Entry old = phone.Files.Stat(normalized);
			long free = (isSdCard ? phone.SdCardFree : phone.DataFree) + (old == null ? 0 : old.Length);
			if (data.LongLength > free)
			{
				return "write failed: No space left on device";
			}
			if (!phone.Files.Write(normalized, data, time))
			{
				return "couldn't create file: Is a directory";
			}
			return null;
		}

		/// <summary>
		/// RECV path: the file's bytes as DATA chunks, then DONE; FAIL when it is missing.
		/// </summary>
		private bool Receive(string path)
		{
			byte[] data = phone.Files.ReadAll(path);
			if (data == null)
			{
				Fail("No such file or directory");
				return false;
			}
			for (int offset = 0; offset < data.Length; offset += MaxChunk)
			{
				int count = Math.Min(MaxChunk, data.Length - offset);
				WriteHeader("DATA", (uint)count);
				stream.Write(data, offset, count);
			}
			WriteHeader("DONE", 0);
			return true;
		}
	}
}
