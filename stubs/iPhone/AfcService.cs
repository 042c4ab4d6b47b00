// Stand-in phone (see iPhone.csproj): AFC (com.apple.afc) over the phone's media folder. Each
// packet is a 40-byte little-endian header ("CFA6LPAA", entire length, this length, packet
// number, operation), the operation's header data (up to "this length") and its payload. Replies
// carry the request's packet number: STATUS with an 8-byte error code, DATA with the answer
// after the header, FILE_OPEN_RES / FILE_TELL_RES with an 8-byte value in the header data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace StandIn.Phone
{
	internal class AfcService
	{
		private const ulong Magic = 0x4141504C36414643;
		private const int HeaderSize = 40;

		private const long OpStatus = 0x01;
		private const long OpData = 0x02;
		private const long OpReadDir = 0x03;
		private const long OpRemovePath = 0x08;
		private const long OpMakeDir = 0x09;
		private const long OpGetFileInfo = 0x0A;
		private const long OpGetDeviceInfo = 0x0B;
		private const long OpFileOpen = 0x0D;
		private const long OpFileOpenResult = 0x0E;
		private const long OpFileRead = 0x0F;
		private const long OpFileWrite = 0x10;
		private const long OpFileSeek = 0x11;
		private const long OpFileTell = 0x12;
		private const long OpFileTellResult = 0x13;
		private const long OpFileClose = 0x14;
		private const long OpFileSetSize = 0x15;
		private const long OpRenamePath = 0x18;
		private const long OpFileLock = 0x1B;
		private const long OpGetFileHash = 0x1D;
		private const long OpSetFileModTime = 0x1E;
		private const long OpRemovePathAndContents = 0x22;

		private const long ErrSuccess = 0;
		private const long ErrUnknown = 1;
		private const long ErrInvalidArgument = 7;
		private const long ErrNotFound = 8;
		private const long ErrIsDirectory = 9;
		private const long ErrUnsupported = 15;
		private const long ErrFileExists = 16;
		private const long ErrIoError = 20;
		private const long ErrDirNotEmpty = 33;

		private readonly Phone phone;
		private readonly string root;
		private readonly Dictionary<long, FileStream> handles = new Dictionary<long, FileStream>();
		private long lastHandle;
		private Stream stream;

		public AfcService(Phone phone)
		{
			this.phone = phone;
			this.root = Path.GetFullPath(phone.MediaDir);
		}

		public void Serve(Stream stream)
		{
			this.stream = stream;
			try
			{
				byte[] header = new byte[HeaderSize];
				while (true)
				{
					int read = 0;
					while (read < HeaderSize)
					{
						int n = stream.Read(header, read, HeaderSize - read);
						if (n <= 0)
						{
							return;
						}
						read += n;
					}
					if (BitConverter.ToUInt64(header, 0) != Magic)
					{
						return;
					}
					long entire = BitConverter.ToInt64(header, 8);
					long thisLength = BitConverter.ToInt64(header, 16);
					long packet = BitConverter.ToInt64(header, 24);
					long operation = BitConverter.ToInt64(header, 32);
					if (thisLength < HeaderSize || entire < thisLength || entire > 0x10000000)
					{
						return;
					}
					byte[] data = new byte[thisLength - HeaderSize];
					PlistStream.ReadExactly(stream, data, 0, data.Length);
					byte[] payload = new byte[entire - thisLength];
					PlistStream.ReadExactly(stream, payload, 0, payload.Length);
					this.Handle(packet, operation, data, payload);
				}
			}
			finally
			{
				foreach (FileStream file in this.handles.Values)
				{
					file.Dispose();
				}
				this.handles.Clear();
			}
		}

		private void Handle(long packet, long operation, byte[] data, byte[] payload)
		{
			try
			{
				switch (operation)
				{
					case OpGetDeviceInfo:
						this.SendData(packet, Pairs(this.DeviceInfo()));
						return;
					case OpGetFileInfo:
						{
							string path = this.Resolve(CString(data, 0));
							List<string> info = FileInfoPairs(path);
							if (info == null)
							{
								this.SendStatus(packet, ErrNotFound);
							}
							else
							{
								this.SendData(packet, Pairs(info));
							}
							return;
						}
					case OpReadDir:
						{
							string path = this.Resolve(CString(data, 0));
							if (!Directory.Exists(path))
							{
								this.SendStatus(packet, File.Exists(path) ? ErrInvalidArgument : ErrNotFound);
								return;
							}
							List<string> names = new List<string> { ".", ".." };
							foreach (string entry in Directory.GetFileSystemEntries(path))
							{
								names.Add(Path.GetFileName(entry));
							}
							this.SendData(packet, Strings(names));
							return;
						}
					case OpMakeDir:
						{
							string path = this.Resolve(CString(data, 0));
							if (File.Exists(path))
							{
								this.SendStatus(packet, ErrFileExists);
								return;
							}
							Directory.CreateDirectory(path);
							this.SendStatus(packet, ErrSuccess);
							return;
						}
					case OpRemovePath:
					case OpRemovePathAndContents:
						{
							string path = this.Resolve(CString(data, 0));
							if (path == this.root)
							{
								this.SendStatus(packet, ErrInvalidArgument);
							}
							else if (File.Exists(path))
							{
								File.Delete(path);
								this.SendStatus(packet, ErrSuccess);
							}
							else if (Directory.Exists(path))
							{
								if (operation == OpRemovePath && Directory.GetFileSystemEntries(path).Length > 0)
								{
									this.SendStatus(packet, ErrDirNotEmpty);
									return;
								}
								Directory.Delete(path, true);
								this.SendStatus(packet, ErrSuccess);
							}
							else
							{
								this.SendStatus(packet, ErrNotFound);
							}
							return;
						}
					case OpRenamePath:
						{
							string from = CString(data, 0);
							string to = CString(data, Encoding.UTF8.GetByteCount(from) + 1);
							string source = this.Resolve(from);
							string target = this.Resolve(to);
							if (File.Exists(source))
							{
								if (File.Exists(target))
								{
									File.Delete(target);
								}
								File.Move(source, target);
							}
							else if (Directory.Exists(source))
							{
								Directory.Move(source, target);
							}
							else
							{
								this.SendStatus(packet, ErrNotFound);
								return;
							}
							this.SendStatus(packet, ErrSuccess);
							return;
						}
					case OpSetFileModTime:
						{
							long nanoseconds = BitConverter.ToInt64(data, 0);
							string path = this.Resolve(CString(data, 8));
							if (!File.Exists(path) && !Directory.Exists(path))
							{
								this.SendStatus(packet, ErrNotFound);
								return;
							}
							File.SetLastWriteTimeUtc(path, new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(nanoseconds / 100));
							this.SendStatus(packet, ErrSuccess);
							return;
						}
					case OpGetFileHash:
						{
							string path = this.Resolve(CString(data, 0));
							if (!File.Exists(path))
							{
								this.SendStatus(packet, ErrNotFound);
								return;
							}
							using (SHA1 sha1 = SHA1.Create())
							using (FileStream file = File.OpenRead(path))
							{
								this.SendData(packet, sha1.ComputeHash(file));
							}
							return;
						}
					case OpFileOpen:
						this.Open(packet, BitConverter.ToInt64(data, 0), this.Resolve(CString(data, 8)));
						return;
					case OpFileRead:
						{
							FileStream file = this.Find(BitConverter.ToInt64(data, 0));
							if (file == null)
							{
								this.SendStatus(packet, ErrInvalidArgument);
								return;
							}
							long size = BitConverter.ToInt64(data, 8);
							byte[] buffer = new byte[(int)Math.Max(0, Math.Min(size, 0x400000))];
							int count = 0;
							int n;
							while (count < buffer.Length && (n = file.Read(buffer, count, buffer.Length - count)) > 0)
							{
								count += n;
							}
							byte[] result = new byte[count];
							Buffer.BlockCopy(buffer, 0, result, 0, count);
							this.SendData(packet, result);
							return;
						}
					case OpFileWrite:
						{
							FileStream file = this.Find(BitConverter.ToInt64(data, 0));
							if (file == null)
							{
								this.SendStatus(packet, ErrInvalidArgument);
								return;
							}
							file.Write(payload, 0, payload.Length);
							file.Flush();
							this.SendStatus(packet, ErrSuccess);
							return;
						}
					case OpFileSeek:
						{
							FileStream file = this.Find(BitConverter.ToInt64(data, 0));
							if (file == null)
							{
								this.SendStatus(packet, ErrInvalidArgument);
								return;
							}
							file.Seek(BitConverter.ToInt64(data, 16), (SeekOrigin)BitConverter.ToInt64(data, 8));
							this.SendStatus(packet, ErrSuccess);
							return;
						}
					case OpFileTell:
						{
							FileStream file = this.Find(BitConverter.ToInt64(data, 0));
							if (file == null)
							{
								this.SendStatus(packet, ErrInvalidArgument);
								return;
							}
							this.Send(packet, OpFileTellResult, BitConverter.GetBytes(file.Position), null);
							return;
						}
					case OpFileSetSize:
						{
							FileStream file = this.Find(BitConverter.ToInt64(data, 0));
							if (file == null)
							{
								this.SendStatus(packet, ErrInvalidArgument);
								return;
							}
							file.SetLength(BitConverter.ToInt64(data, 8));
							this.SendStatus(packet, ErrSuccess);
							return;
						}
					case OpFileLock:
						this.SendStatus(packet, this.Find(BitConverter.ToInt64(data, 0)) != null ? ErrSuccess : ErrInvalidArgument);
						return;
					case OpFileClose:
						{
							long handle = BitConverter.ToInt64(data, 0);
							FileStream file = this.Find(handle);
							if (file == null)
							{
								this.SendStatus(packet, ErrInvalidArgument);
								return;
							}
							file.Dispose();
							this.handles.Remove(handle);
							this.SendStatus(packet, ErrSuccess);
							return;
						}
					default:
						this.SendStatus(packet, ErrUnsupported);
						return;
				}
			}
			catch (UnauthorizedAccessException)
			{
				this.SendStatus(packet, ErrInvalidArgument);
			}
			catch (IOException ex)
			{
				if (ex is EndOfStreamException)
				{
					throw;
				}
				this.SendStatus(packet, ex is FileNotFoundException || ex is DirectoryNotFoundException ? ErrNotFound : ErrIoError);
			}
		}

		/// <summary>
		/// Opens a file in one of the AFC modes (1 r, 2 r+, 3 w, 4 w+, 5 a, 6 a+).
		/// </summary>
		private void Open(long packet, long mode, string path)
		{
			if (Directory.Exists(path))
			{
				this.SendStatus(packet, ErrIsDirectory);
				return;
			}
			FileMode fileMode;
			FileAccess access;
			switch (mode)
			{
				case 1:
					fileMode = FileMode.Open;
					access = FileAccess.Read;
					break;
				case 2:
					fileMode = FileMode.Open;
					access = FileAccess.ReadWrite;
					break;
				case 3:
				case 4:
					fileMode = FileMode.Create;
					access = FileAccess.ReadWrite;
					break;
				case 5:
				case 6:
					fileMode = FileMode.OpenOrCreate;
					access = FileAccess.ReadWrite;
					break;
				default:
					this.SendStatus(packet, ErrInvalidArgument);
					return;
			}
			if (fileMode == FileMode.Open && !File.Exists(path))
			{
				this.SendStatus(packet, ErrNotFound);
				return;
			}
			string dir = Path.GetDirectoryName(path);
			if (!Directory.Exists(dir))
			{
				this.SendStatus(packet, ErrNotFound);
				return;
			}
			FileStream file = new FileStream(path, fileMode, access, FileShare.ReadWrite | FileShare.Delete);
			if (mode >= 5)
			{
				file.Seek(0, SeekOrigin.End);
			}
			long handle = ++this.lastHandle;
			this.handles[handle] = file;
			this.Send(packet, OpFileOpenResult, BitConverter.GetBytes(handle), null);
		}

		private FileStream Find(long handle)
		{
			FileStream file;
			return this.handles.TryGetValue(handle, out file) ? file : null;
		}

		/// <summary>
		/// The local path of an AFC path; paths stay inside the media folder.
		/// </summary>
		private string Resolve(string afcPath)
		{
			List<string> parts = new List<string>();
			foreach (string part in (afcPath ?? string.Empty).Replace('\\', '/').Split('/'))
			{
				if (part.Length == 0 || part == ".")
				{
					continue;
				}
				if (part == "..")
				{
					if (parts.Count > 0)
					{
						parts.RemoveAt(parts.Count - 1);
					}
					continue;
				}
				parts.Add(part);
			}
			return parts.Count == 0 ? this.root : Path.Combine(this.root, string.Join(Path.DirectorySeparatorChar.ToString(), parts.ToArray()));
		}

		/// <summary>
		/// The phone's model and storage: its capacity, and the space it had free at first start
		/// less what its media folder and its content hold now.
		/// </summary>
		private List<string> DeviceInfo()
		{
			string error;
			Claunia.PropertyList.NSObject model = this.phone.GetValue(string.Empty, "ProductType", true, out error);
			Claunia.PropertyList.NSDictionary disk = this.phone.GetValue("com.apple.disk_usage", null, true, out error) as Claunia.PropertyList.NSDictionary;
			long total = Plist.GetLong(disk, "TotalDiskCapacity", 0);
			long free = Plist.GetLong(disk, "AmountDataAvailable", 0) - FolderSize(this.root) - FolderSize(this.phone.Store.Dir);
			return new List<string>
			{
				"Model", model is Claunia.PropertyList.NSString ? ((Claunia.PropertyList.NSString)model).Content : string.Empty,
				"FSTotalBytes", total.ToString(),
				"FSFreeBytes", Math.Max(0, free).ToString(),
				"FSBlockSize", "4096",
			};
		}

		private static long FolderSize(string dir)
		{
			long size = 0;
			if (Directory.Exists(dir))
			{
				foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					size += new FileInfo(file).Length;
				}
			}
			return size;
		}

		private static List<string> FileInfoPairs(string path)
		{
			FileSystemInfo info;
			string type;
			long size;
			if (File.Exists(path))
			{
				FileInfo file = new FileInfo(path);
				info = file;
				type = "S_IFREG";
				size = file.Length;
			}
			else if (Directory.Exists(path))
			{
				info = new DirectoryInfo(path);
				type = "S_IFDIR";
				size = 64 + 32 * Directory.GetFileSystemEntries(path).Length;
			}
			else
			{
				return null;
			}
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			long mtime = (info.LastWriteTimeUtc - epoch).Ticks * 100;
			long birth = (info.CreationTimeUtc - epoch).Ticks * 100;
			return new List<string>
			{
				"st_size", size.ToString(),
				"st_blocks", ((size + 511) / 512).ToString(),
				"st_nlink", type == "S_IFDIR" ? "2" : "1",
				"st_ifmt", type,
				"st_mtime", mtime.ToString(),
				"st_birthtime", birth.ToString(),
			};
		}

		private static byte[] Pairs(List<string> values)
		{
			return Strings(values);
		}

		private static byte[] Strings(List<string> values)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string value in values)
			{
				sb.Append(value).Append('\0');
			}
			return Encoding.UTF8.GetBytes(sb.ToString());
		}

		private static string CString(byte[] data, int offset)
		{
			int end = offset;
			while (end < data.Length && data[end] != 0)
			{
				end++;
			}
			return Encoding.UTF8.GetString(data, offset, end - offset);
		}

		private void SendStatus(long packet, long code)
		{
			this.Send(packet, OpStatus, BitConverter.GetBytes(code), null);
		}

		private void SendData(long packet, byte[] data)
		{
			this.Send(packet, OpData, null, data);
		}

		private void Send(long packet, long operation, byte[] headerData, byte[] payload)
		{
			int dataLength = headerData != null ? headerData.Length : 0;
			int payloadLength = payload != null ? payload.Length : 0;
			byte[] buffer = new byte[HeaderSize + dataLength + payloadLength];
			BitConverter.GetBytes(Magic).CopyTo(buffer, 0);
			BitConverter.GetBytes((long)buffer.Length).CopyTo(buffer, 8);
			BitConverter.GetBytes((long)(HeaderSize + dataLength)).CopyTo(buffer, 16);
			BitConverter.GetBytes(packet).CopyTo(buffer, 24);
			BitConverter.GetBytes(operation).CopyTo(buffer, 32);
			if (dataLength > 0)
			{
				Buffer.BlockCopy(headerData, 0, buffer, HeaderSize, dataLength);
			}
			if (payloadLength > 0)
			{
				Buffer.BlockCopy(payload, 0, buffer, HeaderSize + dataLength, payloadLength);
			}
			this.stream.Write(buffer, 0, buffer.Length);
			this.stream.Flush();
		}
	}
}
