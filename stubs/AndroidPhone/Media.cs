// Stand-in for an Android phone + adb server: the phone's media store (pictures, music, videos),
// worked out from the files on its shared storage, and the daemon's requests on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace AndroidPhone
{
	/// <summary>
	/// The media store: every picture, music and video file below /sdcard, by its extension. A
	/// file keeps the id it got when first seen, a directory its folder (bucket) id.
	/// </summary>
	internal sealed class Media
	{
		private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" }, { ".gif", "image/gif" }, { ".bmp", "image/bmp" }, { ".webp", "image/webp" },
			{ ".mp3", "audio/mpeg" }, { ".m4a", "audio/mp4" }, { ".aac", "audio/aac" }, { ".ogg", "audio/ogg" }, { ".wav", "audio/x-wav" }, { ".flac", "audio/flac" }, { ".amr", "audio/amr" },
			{ ".mp4", "video/mp4" }, { ".3gp", "video/3gpp" }, { ".mkv", "video/x-matroska" }, { ".webm", "video/webm" }, { ".avi", "video/avi" }, { ".mov", "video/quicktime" },
		};

		private readonly Phone phone;
		private readonly XmlDocument doc = new XmlDocument();
		private readonly Dictionary<string, int> ids = new Dictionary<string, int>(StringComparer.Ordinal);
		private readonly Dictionary<string, int> folderIds = new Dictionary<string, int>(StringComparer.Ordinal);
		private int lastId;

		public Media(Phone phone)
		{
			this.phone = phone;
		}

		/// <summary>
		/// "image", "audio" or "video" for a file name, or null for other files.
		/// </summary>
		public static string KindOf(string path)
		{
			string mime;
			if (!mimeTypes.TryGetValue(Path.GetExtension(path), out mime))
			{
				return null;
			}
			return mime.Substring(0, mime.IndexOf('/'));
		}

		public bool Handles(string ns)
		{
			return ns == "image" || ns == "audio" || ns == "video" || ns == "mediascanner";
		}

		private static long Millis(DateTime time)
		{
			return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		/// <summary>
		/// The media files of one kind, oldest first.
		/// </summary>
		public List<FileSystem.Entry> Files(string kind)
		{
			List<FileSystem.Entry> result = phone.Files.Files(FileSystem.SdCard).FindAll(f => KindOf(f.Path) == kind);
			result.Sort((a, b) => a.Mtime.CompareTo(b.Mtime));
			return result;
		}

		public long Size(string kind)
		{
			long size = 0;
			foreach (FileSystem.Entry entry in Files(kind))
			{
				size += entry.Length;
			}
			return size;
		}

		private int IdOf(string path)
		{
			lock (ids)
			{
				int id;
				if (!ids.TryGetValue(path, out id))
				{
					id = ++lastId;
					ids[path] = id;
				}
				return id;
			}
		}

		private int FolderIdOf(string dir)
		{
			lock (ids)
			{
				int id;
				if (!folderIds.TryGetValue(dir, out id))
				{
					id = folderIds.Count + 1;
					folderIds[dir] = id;
				}
				return id;
			}
		}

		private string PathOf(int id)
		{
			lock (ids)
			{
				foreach (KeyValuePair<string, int> pair in ids)
				{
					if (pair.Value == id && phone.Files.Stat(pair.Key) != null)
					{
						return pair.Key;
					}
				}
				return null;
			}
		}

		private XmlElement Value(XmlElement parent, string name, string text)
		{
			XmlElement e = doc.CreateElement(name);
			e.InnerText = text;
			parent.AppendChild(e);
			return e;
		}

		/// <summary>
		/// A media file as the daemon lists it (an image, audio or video element).
		/// </summary>
		private XmlElement ToNode(string kind, FileSystem.Entry file)
		{
			XmlElement e = doc.CreateElement(kind);
			e.SetAttribute("id", IdOf(file.Path).ToString(CultureInfo.InvariantCulture));
			Value(e, "name", Path.GetFileNameWithoutExtension(file.Name));
			Value(e, "path", file.Path);
			Value(e, "size", file.Length.ToString(CultureInfo.InvariantCulture));
			if (kind == "audio")
			{
				Value(e, "filesize", file.Length.ToString(CultureInfo.InvariantCulture));
			}
			if (kind != "audio")
			{
				string dir = FileSystem.GetParent(file.Path);
				XmlElement folder = Value(e, "folder", FileSystem.GetName(dir));
				folder.SetAttribute("id", FolderIdOf(dir).ToString(CultureInfo.InvariantCulture));
			}
			if (kind == "image")
			{
				Value(e, "orientation", "0");
			}
			Value(e, "addtime", Millis(file.Mtime).ToString(CultureInfo.InvariantCulture));
			Value(e, "lastmodified", Millis(file.Mtime).ToString(CultureInfo.InvariantCulture));
			Value(e, "mimetype", mimeTypes[Path.GetExtension(file.Name)]);
			return e;
		}

		public Reply Handle(Request request)
		{
			if (request.Ns == "mediascanner")
			{
				return Scan(request);
			}
			string kind = request.Ns;
			if (!request.IsSet)
			{
				Reply list = new Reply { IsList = true };
				foreach (FileSystem.Entry file in Files(kind))
				{
					list.Items.Add(ToNode(kind, file));
				}
				return list;
			}
			XmlElement item = Request.Child(request.Query, kind);
			if (request.Action == "remove" && item == null)
			{
				foreach (FileSystem.Entry file in Files(kind))
				{
					phone.Files.Delete(file.Path, false);
				}
				return new Reply();
			}
			if (item == null)
			{
				throw new DaemonException(400, "java.lang.IllegalArgumentException: no " + kind);
			}
			int id = Contents.IdOf(item);
			string path = PathOf(id);
			if (path == null)
			{
				throw new DaemonException(404, string.Format("java.lang.Exception:content://media/external/{0}/media/{1} not found", kind == "image" ? "images" : kind, id));
			}
			switch (request.Action)
			{
				case "remove":
					phone.Files.Delete(path, false);
					return new Reply();
				case "update":
					// A new name renames the file; its extension stays.
					XmlElement name = Request.Child(item, "name");
					if (name != null && name.InnerText.Length > 0)
					{
						string target = FileSystem.GetParent(path) + "/" + name.InnerText + Path.GetExtension(path);
						if (target != path)
						{
							if (!phone.Files.Move(path, target))
							{
								throw new DaemonException(409, "java.io.IOException: cannot rename " + path);
							}
							lock (ids)
							{
								ids.Remove(path);
								ids[target] = id;
							}
						}
					}
					Reply reply = new Reply();
					reply.Items.Add(ToNode(kind, phone.Files.Stat(PathOf(id))));
					return reply;
				default:
					throw new DaemonException(400, "java.lang.IllegalArgumentException: unknown action " + request.Action);
			}
		}

		/// <summary>
		/// Adds a file that was written to the media store and answers its details.
		/// </summary>
		private Reply Scan(Request request)
		{
			XmlElement scanner = Request.Child(request.Query, "mediascanner");
			XmlElement pathNode = scanner == null ? null : Request.Child(scanner, "path");
			FileSystem.Entry file = pathNode == null ? null : phone.Files.Stat(pathNode.InnerText);
			string kind = file == null ? null : KindOf(file.Path);
			if (kind == null)
			{
				throw new DaemonException(404, "java.io.FileNotFoundException: " + (pathNode == null ? string.Empty : pathNode.InnerText));
			}
			XmlElement e = doc.CreateElement("mediascanner");
			Value(e, "id", IdOf(file.Path).ToString(CultureInfo.InvariantCulture));
			Value(e, "name", Path.GetFileNameWithoutExtension(file.Name));
			Value(e, "path", file.Path);
			Value(e, "mediatype", kind);
			Value(e, "size", file.Length.ToString(CultureInfo.InvariantCulture));
			Value(e, "capturetime", Millis(file.Mtime).ToString(CultureInfo.InvariantCulture));
			Value(e, "addtime", Millis(file.Mtime).ToString(CultureInfo.InvariantCulture));
			Value(e, "lastmodified", Millis(file.Mtime).ToString(CultureInfo.InvariantCulture));
			Reply reply = new Reply();
			reply.Items.Add(e);
			return reply;
		}
	}
}
