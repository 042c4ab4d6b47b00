// Stand-in for an Android phone + adb server: the daemon's file requests (file and filestream
// namespaces) and its file stream ports.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace AndroidPhone
{
	/// <summary>
	/// File requests on the command session, and the file ports the program binds. A stream
	/// request (read, create, write) names a bound port; the next connection to that port carries
	/// the stream: 24-byte headers (id, type, size, offset or result code; little endian) for
	/// read, write, flush and close requests, with the data after a read answer or a write
	/// request's answer.
	/// </summary>
	internal sealed class FileService
	{
		private const int WriteRequest = 1;
		private const int ReadRequest = 2;
		private const int FlushRequest = 3;
		private const int WriteResponse = 4;
		private const int ReadResponse = 5;
		private const int FlushResponse = 6;
		private const int CloseRequest = 7;

		private const int NotEnoughSpace = 21;
		private const int FileDoesNotExist = 24;
		private const int UnauthorizedAccess = 6;

		private readonly Phone phone;
		private readonly XmlDocument doc = new XmlDocument();
		private readonly Dictionary<int, PortHandler> boundPorts = new Dictionary<int, PortHandler>();
		private readonly Dictionary<int, Queue<PendingStream>> pending = new Dictionary<int, Queue<PendingStream>>();
		private int mmsPort;

		/// <summary>
		/// A stream asked for on the command session, waiting for its connection.
		/// </summary>
		private sealed class PendingStream
		{
			public string Path;
			public bool Write;
			public byte[] Data;
			// Bytes that come first on the connection, without a write request.
			public long Raw;
		}

		public FileService(Phone phone)
		{
			this.phone = phone;
		}

		public void Stop()
		{
			lock (boundPorts)
			{
				foreach (KeyValuePair<int, PortHandler> pair in boundPorts)
				{
					phone.Unlisten(pair.Key, pair.Value);
				}
				boundPorts.Clear();
				pending.Clear();
			}
		}

		private XmlElement Value(string name, string text)
		{
			XmlElement e = doc.CreateElement(name);
			e.InnerText = text;
			return e;
		}

		private static string Text(long value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private static long Millis(DateTime time)
		{
			return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		private static bool IsWritable(string path)
		{
			path = FileSystem.Normalize(path);
			return path.StartsWith(FileSystem.SdCard + "/", StringComparison.Ordinal) || path.StartsWith("/data/local/tmp/", StringComparison.Ordinal);
		}

		public Reply Handle(Request request)
		{
			lock (doc)
			{
				string path = request.Text("path");
				Reply reply = new Reply();
				switch (request.Action)
				{
					case "bind":
					case "bindmms":
						{
							int port;
							int.TryParse(request.Text("port"), out port);
							PortHandler handler;
							lock (boundPorts)
							{
								if (!boundPorts.TryGetValue(port, out handler))
								{
									handler = new PortHandler(this, port);
									boundPorts[port] = handler;
									pending[port] = new Queue<PendingStream>();
								}
							}
							phone.Listen(port, handler);
							if (request.Action == "bindmms")
							{
								mmsPort = port;
							}
							reply.Items.Add(Value("port", Text(port)));
							return reply;
						}
					case "unbind":
						{
							int port;
							int.TryParse(request.Text("port"), out port);
							PortHandler handler;
							lock (boundPorts)
							{
								if (boundPorts.TryGetValue(port, out handler))
								{
									boundPorts.Remove(port);
									pending.Remove(port);
									phone.Unlisten(port, handler);
								}
							}
							return reply;
						}
					case "read":
					case "create":
					case "write":
					case "thumbnail":
						return OpenStream(request, path);
					case "initmms":
					case "mmspart":
						return PartStream(request);
					case "dir":
						return Directory(path);
					case "prop":
						return Properties(path);
					case "del":
						if (phone.Files.Stat(path) == null)
						{
							throw new DaemonException(FileDoesNotExist, "java.io.FileNotFoundException: " + path);
						}
						if (!IsWritable(path) || !phone.Files.Delete(path, true))
						{
							throw new DaemonException(UnauthorizedAccess, "java.io.IOException: Permission denied: " + path);
						}
						return reply;
					default:
						break;
				}
				if (request.Action == "rename")
				{
					string target = FileSystem.GetParent(FileSystem.Normalize(path)) + "/" + request.Text("newname");
					if (!IsWritable(path) || !phone.Files.Move(path, target))
					{
						throw new DaemonException(UnauthorizedAccess, "java.io.IOException: cannot rename " + path);
					}
					return reply;
				}
				if (request.Action == "md5")
				{
					byte[] data = phone.Files.ReadAll(path);
					if (data == null)
					{
						throw new DaemonException(FileDoesNotExist, "java.io.FileNotFoundException: " + path);
					}
					StringBuilder sb = new StringBuilder();
					using (MD5 md5 = MD5.Create())
					{
						foreach (byte b in md5.ComputeHash(data))
						{
							sb.Append(b.ToString("x2"));
						}
					}
					reply.Items.Add(Value("MD5", sb.ToString()));
					return reply;
				}
				throw new DaemonException(501, "java.lang.UnsupportedOperationException: file " + request.Action);
			}
		}

		/// <summary>
		/// A stream on a bound port: read (and thumbnail, which is the picture itself) needs the
		/// file; create makes it empty; write opens it for writing. The answer names the length.
		/// </summary>
		private Reply OpenStream(Request request, string path)
		{
			int port;
			int.TryParse(request.Text("port"), out port);
			long length;
			long.TryParse(request.Text("length"), out length);
			bool isCreate = request.Action == "create";
			bool isWrite = isCreate || request.Action == "write";
			if (request.Ns == "file" && request.Action == "create")
			{
				// CreateFileQuery: a directory or an empty file.
				bool isDir = request.Text("isdir") == "true";
				if (!IsWritable(path + "/"))
				{
					throw new DaemonException(UnauthorizedAccess, "java.io.IOException: Permission denied: " + path);
				}
				if (isDir)
				{
					phone.Files.MakeDirectories(path, DateTime.UtcNow);
				}
				else if (phone.Files.Stat(path) == null)
				{
					phone.Files.Write(path, new byte[0], DateTime.UtcNow);
				}
				return new Reply();
			}
			PendingStream stream = new PendingStream { Path = path, Write = isWrite };
			if (isWrite)
			{
				// The stream's data is framed by the length given here, so it has to be known.
				if (length < 0)
				{
					throw new DaemonException(400, "java.lang.IllegalArgumentException: invalid length " + length);
				}
				if (!IsWritable(path))
				{
					throw new DaemonException(UnauthorizedAccess, "java.io.IOException: Permission denied: " + path);
				}
				bool onCard = FileSystem.Normalize(path).StartsWith(FileSystem.SdCard + "/", StringComparison.Ordinal);
				if (length > (onCard ? phone.SdCardFree : phone.DataFree))
				{
					throw new DaemonException(NotEnoughSpace, "java.io.IOException: No space left on device");
				}
				FileSystem.Entry existing = phone.Files.Stat(path);
				if (isCreate || existing == null)
				{
					if (!phone.Files.Write(path, new byte[0], DateTime.UtcNow))
					{
						throw new DaemonException(UnauthorizedAccess, "java.io.IOException: cannot create " + path);
					}
				}
				else
				{
					length = Math.Max(length, existing.Length);
				}
			}
			else
			{
				stream.Data = phone.Files.ReadAll(path);
				if (stream.Data == null)
				{
					throw new DaemonException(FileDoesNotExist, "java.io.FileNotFoundException: " + path);
				}
				length = stream.Data.LongLength;
			}
			return Queue(port, stream, length);
		}

		/// <summary>
		/// A stream on a picture message's part (mediaid), kept at the part's _data path: initmms
		/// writes it, its length bytes following on the connection without a write request;
		/// mmspart reads it. Without a port the stream goes to the port bound by bindmms.
		/// </summary>
		private Reply PartStream(Request request)
		{
			int partId;
			int.TryParse(request.Text("mediaid"), out partId);
			int port;
			int.TryParse(request.Text("port"), out port);
			long length;
			long.TryParse(request.Text("length"), out length);
			string path = phone.Contents.PartPath(partId);
			PendingStream stream = new PendingStream { Path = path, Write = request.Action == "initmms" };
			if (stream.Write && !string.IsNullOrEmpty(path) && length >= 0)
			{
				phone.Files.Write(path, new byte[0], DateTime.UtcNow);
				stream.Raw = length;
			}
			else
			{
				stream.Data = string.IsNullOrEmpty(path) ? null : phone.Files.ReadAll(path);
				if (stream.Data == null)
				{
					throw new DaemonException(FileDoesNotExist, "java.io.FileNotFoundException: content://mms/part/" + partId);
				}
				length = stream.Data.LongLength;
			}
			return Queue(port == 0 ? mmsPort : port, stream, length);
		}

		/// <summary>
		/// Queues the stream for the next connection to its port; the answer names the length.
		/// </summary>
		private Reply Queue(int port, PendingStream stream, long length)
		{
			lock (boundPorts)
			{
				Queue<PendingStream> queue;
				if (!pending.TryGetValue(port, out queue))
				{
					throw new DaemonException(400, "java.lang.IllegalStateException: port " + port + " is not bound");
				}
				queue.Enqueue(stream);
			}
			Reply reply = new Reply();
			reply.Items.Add(Value("length", Text(length)));
			reply.Items.Add(Value("port", Text(port)));
			return reply;
		}

		private Reply Directory(string path)
		{
			List<FileSystem.Entry> entries = phone.Files.List(path);
			if (entries == null)
			{
				throw new DaemonException(FileDoesNotExist, "java.io.FileNotFoundException: " + path);
			}
			Reply reply = new Reply { IsList = true };
			foreach (FileSystem.Entry entry in entries)
			{
				XmlElement e = doc.CreateElement("file");
				e.AppendChild(Value("name", entry.Name));
				e.AppendChild(Value("length", Text(entry.Length)));
				e.AppendChild(Value("addtime", Text(Millis(entry.Mtime))));
				e.AppendChild(Value("lastmodified", Text(Millis(entry.Mtime))));
				e.AppendChild(Value("isdir", entry.IsDir ? "true" : "false"));
				e.AppendChild(Value("canread", "true"));
				e.AppendChild(Value("canwrite", IsWritable(entry.Path) ? "true" : "false"));
				e.AppendChild(Value("isexists", "true"));
				List<FileSystem.Entry> below = entry.IsDir ? phone.Files.List(entry.Path) : null;
				e.AppendChild(Value("haschild", below != null && below.Count > 0 ? "true" : "false"));
				reply.Items.Add(e);
			}
			return reply;
		}

		private Reply Properties(string path)
		{
			FileSystem.Entry entry = phone.Files.Stat(path);
			XmlElement e = doc.CreateElement("file");
			e.AppendChild(Value("name", entry == null ? FileSystem.GetName(FileSystem.Normalize(path)) : entry.Name));
			e.AppendChild(Value("path", FileSystem.Normalize(path)));
			e.AppendChild(Value("canread", entry != null ? "true" : "false"));
			e.AppendChild(Value("canwrite", IsWritable(path) ? "true" : "false"));
			e.AppendChild(Value("length", Text(entry == null ? 0 : entry.Length)));
			e.AppendChild(Value("addtime", Text(entry == null ? 0 : Millis(entry.Mtime))));
			e.AppendChild(Value("lastmodified", Text(entry == null ? 0 : Millis(entry.Mtime))));
			e.AppendChild(Value("isexists", entry != null ? "true" : "false"));
			e.AppendChild(Value("isdir", entry != null && entry.IsDir ? "true" : "false"));
			Reply reply = new Reply();
			reply.Items.Add(e);
			return reply;
		}

		/// <summary>
		/// One bound port: its connections take the streams asked for on it, in order.
		/// </summary>
		private sealed class PortHandler : IPortService
		{
			private readonly FileService owner;
			private readonly int port;

			public PortHandler(FileService owner, int port)
			{
				this.owner = owner;
				this.port = port;
			}

			public void Accept(Socket socket)
			{
				PendingStream stream = null;
				lock (owner.boundPorts)
				{
					Queue<PendingStream> queue;
					if (owner.pending.TryGetValue(port, out queue) && queue.Count > 0)
					{
						stream = queue.Dequeue();
					}
				}
				if (stream == null)
				{
					socket.Close();
					return;
				}
				Thread thread = new Thread(() => owner.Serve(socket, stream)) { IsBackground = true, Name = "file stream" };
				thread.Start();
			}
		}

		private void Serve(Socket socket, PendingStream file)
		{
			using (NetworkStream stream = new NetworkStream(socket, true))
			{
				try
				{
					if (!Receive(stream, file.Path, 0, file.Raw))
					{
						return;
					}
					while (true)
					{
						byte[] header = AdbServer.ReadFully(stream, 24);
						if (header == null)
						{
							return;
						}
						int id = BitConverter.ToInt32(header, 0);
						int type = BitConverter.ToInt32(header, 4);
						long size = BitConverter.ToInt64(header, 8);
						long offset = BitConverter.ToInt64(header, 16);
						switch (type)
						{
							case ReadRequest:
								{
									byte[] data = file.Write ? phone.Files.ReadAll(file.Path) : file.Data;
									if (data == null)
									{
										WriteHeader(stream, id, ReadResponse, 0, FileDoesNotExist);
										break;
									}
									long left = Math.Max(0, data.LongLength - offset);
									long grant = size <= 0 ? left : Math.Min(size, left);
									WriteHeader(stream, id, ReadResponse, grant, 0);
									stream.Write(data, (int)offset, (int)grant);
									stream.Flush();
									break;
								}
							case WriteRequest:
								{
									if (!file.Write)
									{
										WriteHeader(stream, id, WriteResponse, 0, UnauthorizedAccess);
										break;
									}
									WriteHeader(stream, id, WriteResponse, size, 0);
									if (!Receive(stream, file.Path, offset, size))
									{
										return;
									}
									break;
								}
							case FlushRequest:
								WriteHeader(stream, id, FlushResponse, 0, 0);
								break;
							case CloseRequest:
								return;
							default:
								return;
						}
					}
				}
				catch (IOException)
				{
				}
			}
		}

		/// <summary>
		/// Writes size bytes from the connection into the file at offset; false when the
		/// connection ends first.
		/// </summary>
		private bool Receive(Stream stream, string path, long offset, long size)
		{
			long done = 0;
			byte[] buffer = new byte[64 * 1024];
			while (done < size)
			{
				int n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, size - done));
				if (n <= 0)
				{
					return false;
				}
				phone.Files.WriteAt(path, offset + done, buffer, n);
				done += n;
			}
			return true;
		}

		private static void WriteHeader(Stream stream, int id, int type, long size, int code)
		{
			byte[] header = new byte[24];
			BitConverter.GetBytes(id).CopyTo(header, 0);
			BitConverter.GetBytes(type).CopyTo(header, 4);
			BitConverter.GetBytes(size).CopyTo(header, 8);
			BitConverter.GetBytes(code).CopyTo(header, 16);
			stream.Write(header, 0, header.Length);
			stream.Flush();
		}
	}
}
