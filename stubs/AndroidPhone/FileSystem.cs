// Stand-in for an Android phone + adb server: the phone's file system, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AndroidPhone
{
	/// <summary>
	/// The phone's files and directories by absolute path. /sdcard is the shared storage; the
	/// other names Android gives it (/storage/emulated/0, /mnt/sdcard, /storage/self/primary)
	/// lead to the same entries. Every member locks the instance.
	/// </summary>
	internal sealed class FileSystem
	{
		public const string SdCard = "/sdcard";

		private static readonly string[] sdCardAliases = { "/storage/emulated/0", "/storage/self/primary", "/mnt/sdcard" };

		private readonly SortedDictionary<string, Node> nodes = new SortedDictionary<string, Node>(StringComparer.Ordinal);

		internal sealed class Node
		{
			public bool IsDir;
			public byte[] Data;
			public DateTime Mtime;
		}

		/// <summary>
		/// A file or directory as stat reports it.
		/// </summary>
		internal sealed class Entry
		{
			public string Path;
			public string Name;
			public bool IsDir;
			public long Length;
			public DateTime Mtime;
		}

		public FileSystem()
		{
			foreach (string dir in new[] { "/data/local/tmp", "/data/app", "/system/app", SdCard + "/DCIM/Camera", SdCard + "/Pictures", SdCard + "/Music", SdCard + "/Movies", SdCard + "/Download" })
			{
				MakeDirectories(dir, DateTime.UtcNow);
			}
		}

		/// <summary>
		/// The absolute form of a path: "." and ".." resolved, doubled and trailing slashes
		/// dropped, the shared storage's other names turned into /sdcard.
		/// </summary>
		public static string Normalize(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return "/";
			}
			List<string> parts = new List<string>();
			foreach (string part in path.Replace('\\', '/').Split('/'))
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
			string result = "/" + string.Join("/", parts);
			foreach (string alias in sdCardAliases)
			{
				if (result == alias || result.StartsWith(alias + "/", StringComparison.Ordinal))
				{
					result = SdCard + result.Substring(alias.Length);
				}
			}
			return result;
		}

		public static string GetParent(string path)
		{
			int index = path.LastIndexOf('/');
			return index <= 0 ? "/" : path.Substring(0, index);
		}

		public static string GetName(string path)
		{
			return path.Substring(path.LastIndexOf('/') + 1);
		}

		public Entry Stat(string path)
		{
			path = Normalize(path);
			lock (this)
			{
				if (path == "/")
				{
					return new Entry { Path = "/", Name = string.Empty, IsDir = true, Mtime = DateTime.UtcNow };
				}
				Node node;
				if (!nodes.TryGetValue(path, out node))
				{
					return null;
				}
				return ToEntry(path, node);
			}
		}

		private static Entry ToEntry(string path, Node node)
		{
			return new Entry { Path = path, Name = GetName(path), IsDir = node.IsDir, Length = node.IsDir ? 0 : node.Data.LongLength, Mtime = node.Mtime };
		}

		public byte[] ReadAll(string path)
		{
			path = Normalize(path);
			lock (this)
			{
				Node node;
				if (!nodes.TryGetValue(path, out node) || node.IsDir)
				{
					return null;
				}
				return node.Data;
			}
		}

		/// <summary>
		/// Writes a whole file, making the directories above it. False when the path is a
		/// directory or lies below a file.
		/// </summary>
		public bool Write(string path, byte[] data, DateTime mtime)
		{
			path = Normalize(path);
			lock (this)
			{
				Node node;
				if (path == "/" || (nodes.TryGetValue(path, out node) && node.IsDir))
				{
					return false;
				}
				if (!MakeDirectories(GetParent(path), mtime))
				{
					return false;
				}
				nodes[path] = new Node { IsDir = false, Data = data, Mtime = mtime };
				return true;
			}
		}

		/// <summary>
		/// Writes bytes into a file at an offset, growing it as needed.
		/// </summary>
		public bool WriteAt(string path, long offset, byte[] buffer, int count)
		{
			path = Normalize(path);
			lock (this)
			{
				Node node;
				if (!nodes.TryGetValue(path, out node) || node.IsDir)
				{
					return false;
				}
				long end = offset + count;
				if (end > node.Data.LongLength)
				{
					byte[] grown = new byte[end];
					Buffer.BlockCopy(node.Data, 0, grown, 0, node.Data.Length);
					node.Data = grown;
				}
				Buffer.BlockCopy(buffer, 0, node.Data, (int)offset, count);
				node.Mtime = DateTime.UtcNow;
				return true;
			}
		}

		/// <summary>
		/// Makes the directory and the ones above it. False when a file is in the way.
		/// </summary>
		public bool MakeDirectories(string path, DateTime mtime)
		{
			path = Normalize(path);
			lock (this)
			{
				if (path == "/")
				{
					return true;
				}
				Node node;
				if (nodes.TryGetValue(path, out node))
				{
					return node.IsDir;
				}
				if (!MakeDirectories(GetParent(path), mtime))
				{
					return false;
				}
				nodes[path] = new Node { IsDir = true, Mtime = mtime };
				return true;
			}
		}

		/// <summary>
		/// Removes a file, or a directory with all below it when recursive is set (an empty
		/// directory otherwise). False when there is nothing to remove or a directory is not empty.
		/// </summary>
		public bool Delete(string path, bool recursive)
		{
			path = Normalize(path);
			lock (this)
			{
				Node node;
				if (path == "/" || !nodes.TryGetValue(path, out node))
				{
					return false;
				}
				List<string> below = new List<string>();
				foreach (string key in nodes.Keys)
				{
					if (key.StartsWith(path + "/", StringComparison.Ordinal))
					{
						below.Add(key);
					}
				}
				if (below.Count > 0 && !recursive)
				{
					return false;
				}
				foreach (string key in below)
				{
					nodes.Remove(key);
				}
				nodes.Remove(path);
				return true;
			}
		}

		/// <summary>
		/// Moves a file or directory with all below it. False when the source is missing or the
		/// target exists.
		/// </summary>
		public bool Move(string from, string to)
		{
			from = Normalize(from);
			to = Normalize(to);
			lock (this)
			{
				if (!nodes.ContainsKey(from) || nodes.ContainsKey(to) || !MakeDirectories(GetParent(to), DateTime.UtcNow))
				{
					return false;
				}
				List<string> keys = new List<string>();
				foreach (string key in nodes.Keys)
				{
					if (key == from || key.StartsWith(from + "/", StringComparison.Ordinal))
					{
						keys.Add(key);
					}
				}
				foreach (string key in keys)
				{
					Node node = nodes[key];
					nodes.Remove(key);
					nodes[to + key.Substring(from.Length)] = node;
				}
				return true;
			}
		}

		/// <summary>
		/// The entries directly in a directory, or null when it is not one.
		/// </summary>
		public List<Entry> List(string path)
		{
			path = Normalize(path);
			lock (this)
			{
				Node node;
				if (path != "/" && (!nodes.TryGetValue(path, out node) || !node.IsDir))
				{
					return null;
				}
				string prefix = path == "/" ? "/" : path + "/";
				List<Entry> result = new List<Entry>();
				foreach (KeyValuePair<string, Node> pair in nodes)
				{
					if (pair.Key.StartsWith(prefix, StringComparison.Ordinal) && pair.Key.IndexOf('/', prefix.Length) < 0)
					{
						result.Add(ToEntry(pair.Key, pair.Value));
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Every file below a directory, at any depth.
		/// </summary>
		public List<Entry> Files(string path)
		{
			path = Normalize(path);
			string prefix = path == "/" ? "/" : path + "/";
			lock (this)
			{
				List<Entry> result = new List<Entry>();
				foreach (KeyValuePair<string, Node> pair in nodes)
				{
					if (!pair.Value.IsDir && pair.Key.StartsWith(prefix, StringComparison.Ordinal))
					{
						result.Add(ToEntry(pair.Key, pair.Value));
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The bytes the files below a directory take.
		/// </summary>
		public long UsedBytes(string path)
		{
			long used = 0;
			foreach (Entry entry in Files(path))
			{
				used += entry.Length;
			}
			return used;
		}
	}
}
