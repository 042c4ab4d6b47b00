// Stand-in for an Android phone + adb server: the phone-side daemon app while it runs: its
// command port (an XML session of iq requests and answers) and the device facts it reports.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace AndroidPhone
{
	/// <summary>
	/// The running daemon. Each connection to its port is a session: the program opens a session
	/// element, the daemon answers with its own, then each iq element the program sends is
	/// answered with an iq of the same id (type response, or error), in pages for long lists.
	/// Closing the session element, or the daemon stopping, ends the session.
	/// </summary>
	internal sealed class Daemon : IPortService
	{
		private readonly Phone phone;
		private readonly Package package;
		private readonly Media media;
		private readonly FileService fileService;
		private readonly List<Socket> sessions = new List<Socket>();
		private volatile bool stopped;

		public Daemon(Phone phone, Package package)
		{
			this.phone = phone;
			this.package = package;
			this.media = new Media(phone);
			this.fileService = new FileService(phone);
		}

		public void Accept(Socket socket)
		{
			lock (sessions)
			{
				if (stopped)
				{
					socket.Close();
					return;
				}
				sessions.Add(socket);
			}
			Thread thread = new Thread(() => RunSession(socket)) { IsBackground = true, Name = "daemon session" };
			thread.Start();
		}

		/// <summary>
		/// The daemon ends: its sessions are closed with the end of the session element, its file
		/// ports stop listening.
		/// </summary>
		public void Stop()
		{
			List<Socket> open;
			lock (sessions)
			{
				stopped = true;
				open = new List<Socket>(sessions);
				sessions.Clear();
			}
			foreach (Socket socket in open)
			{
				try
				{
					byte[] end = Encoding.UTF8.GetBytes("</session>");
					socket.Send(end);
				}
				catch (SocketException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
				socket.Close();
			}
			fileService.Stop();
		}

		#region session

		private void RunSession(Socket socket)
		{
			NetworkStream stream = new NetworkStream(socket, true);
			object writeLock = new object();
			try
			{
				XmlTextReader reader = new XmlTextReader(stream);
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				reader.DtdProcessing = DtdProcessing.Prohibit;
				// The program's open tag: <session connectmode=".." port=".." product="..">.
				if (!reader.Read() || !MoveToElement(reader) || reader.Name != "session")
				{
					return;
				}
				if (reader.IsEmptyElement)
				{
					return;
				}
				Send(stream, writeLock, "<session>");
				while (!stopped && reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						XmlElement packet = ReadPacket(reader);
						string answer = Answer(packet);
						if (answer != null)
						{
							Send(stream, writeLock, answer);
						}
					}
					else if (reader.NodeType == XmlNodeType.EndElement)
					{
						// </session>: the program ends the session.
						Send(stream, writeLock, "</session>");
						return;
					}
				}
			}
			catch (XmlException)
			{
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			finally
			{
				lock (sessions)
				{
					sessions.Remove(socket);
				}
				stream.Close();
			}
		}

		private static bool MoveToElement(XmlTextReader reader)
		{
			while (reader.NodeType != XmlNodeType.Element)
			{
				if (!reader.Read())
				{
					return false;
				}
			}
			return true;
		}

		private static void Send(Stream stream, object writeLock, string text)
		{
			byte[] bytes = new UTF8Encoding(false).GetBytes(text);
			lock (writeLock)
			{
				stream.Write(bytes, 0, bytes.Length);
				stream.Flush();
			}
		}

		/// <summary>
		/// Reads one packet, the reader being on its start tag, and leaves the reader on its end
		/// tag, so the packet is answered before anything after it is waited for.
		/// </summary>
		private static XmlElement ReadPacket(XmlTextReader reader)
		{
			XmlDocument doc = new XmlDocument();
			XmlNode parent = doc;
			int depth = 0;
			while (true)
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						{
							XmlElement e = doc.CreateElement(reader.Name);
							bool empty = reader.IsEmptyElement;
							if (reader.MoveToFirstAttribute())
							{
								do
								{
									e.SetAttribute(reader.Name, reader.Value);
								}
								while (reader.MoveToNextAttribute());
								reader.MoveToElement();
							}
							parent.AppendChild(e);
							if (empty)
							{
								if (depth == 0)
								{
									return e;
								}
							}
							else
							{
								parent = e;
								depth++;
							}
						}
						break;
					case XmlNodeType.EndElement:
						depth--;
						if (depth == 0)
						{
							return (XmlElement)parent;
						}
						parent = parent.ParentNode;
						break;
					case XmlNodeType.Text:
					case XmlNodeType.CDATA:
					case XmlNodeType.SignificantWhitespace:
						parent.AppendChild(doc.CreateTextNode(reader.Value));
						break;
				}
				if (!reader.Read())
				{
					throw new XmlException("session ended inside a packet");
				}
			}
		}

		#endregion

		#region requests

		/// <summary>
		/// The answer to a packet, as XML text: an iq answer (several for a list sent in pages),
		/// or an error msg for a msg packet.
		/// </summary>
		private string Answer(XmlElement packet)
		{
			string id = packet.GetAttribute("id");
			if (packet.Name == "msg")
			{
				return string.Format("<msg id=\"{0}\" type=\"error\"><error code=\"501\">java.lang.UnsupportedOperationException: messages cannot be sent from this phone</error></msg>", Escape(id));
			}
			if (packet.Name != "iq")
			{
				return null;
			}
			XmlElement query = Request.Child(packet, "query");
			string ns = query == null ? string.Empty : query.GetAttribute("ns");
			try
			{
				if (query == null)
				{
					throw new DaemonException(400, "java.lang.IllegalArgumentException: no query");
				}
				Request request = new Request(packet.GetAttribute("type"), query);
				Reply reply = Handle(request);
				return Format(id, ns, reply, request.PageSize);
			}
			catch (DaemonException ex)
			{
				return string.Format("<iq id=\"{0}\" type=\"error\"><error code=\"{1}\">{2}</error></iq>", Escape(id), ex.Code, Escape(ex.Message));
			}
		}

		private static string Escape(string text)
		{
			return (text ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		/// <summary>
		/// The response element(s). A list answer to a request with a page size goes in pages,
		/// each naming total|index|count|size (hex) in its param.
		/// </summary>
		private static string Format(string id, string ns, Reply reply, int pageSize)
		{
			StringBuilder sb = new StringBuilder();
			if (!reply.IsList || pageSize <= 0)
			{
				AppendResponse(sb, id, ns, null, reply.Items, 0, reply.Items.Count);
				return sb.ToString();
			}
			int total = reply.Items.Count;
			int pageCount = Math.Max(1, (total + pageSize - 1) / pageSize);
			for (int page = 0; page < pageCount; page++)
			{
				string param = string.Format(CultureInfo.InvariantCulture, "{0:x}|{1:x}|{2:x}|{3:x}", total, page, pageCount, pageSize);
				int start = page * pageSize;
				AppendResponse(sb, id, ns, param, reply.Items, start, Math.Min(pageSize, total - start));
			}
			return sb.ToString();
		}

		private static void AppendResponse(StringBuilder sb, string id, string ns, string param, List<XmlElement> items, int start, int count)
		{
			sb.AppendFormat("<iq id=\"{0}\" type=\"response\"><response ns=\"{1}\"", Escape(id), Escape(ns));
			if (param != null)
			{
				sb.AppendFormat(" param=\"{0}\"", param);
			}
			sb.Append('>');
			for (int i = start; i < start + count; i++)
			{
				sb.Append(items[i].OuterXml);
			}
			sb.Append("</response></iq>");
		}

		private Reply Handle(Request request)
		{
			if (phone.Contents.Handles(request.Ns))
			{
				if (request.Ns == "sms" && request.IsSet)
				{
					CheckMessageWrites();
				}
				return phone.Contents.Handle(request);
			}
			if (media.Handles(request.Ns))
			{
				return media.Handle(request);
			}
			switch (request.Ns)
			{
				case "daemon":
					return DaemonInfo();
				case "deviceinfo":
					return DeviceInfo(request);
				case "storageinfo":
					return StorageInfo();
				case "notify":
					return Notify(request);
				case "installedappinfo":
					return Apps(request);
				case "file":
				case "filestream":
					return fileService.Handle(request);
			}
			throw new DaemonException(501, "java.lang.UnsupportedOperationException: " + request.Ns);
		}

		/// <summary>
		/// From Android 4.4 only the default messaging app may write messages.
		/// </summary>
		private void CheckMessageWrites()
		{
			int sdk;
			int.TryParse(phone.GetProp("ro.build.version.sdk"), out sdk);
			if (sdk >= 19 && phone.GetSetting("sms_default_application") != package.Name)
			{
				throw new DaemonException(403, "java.lang.SecurityException: " + package.Name + " is not the default SMS app");
			}
		}

		private XmlDocument doc = new XmlDocument();

		private XmlElement Element(string name, params string[] namesAndValues)
		{
			XmlElement e = doc.CreateElement(name);
			for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
			{
				XmlElement child = doc.CreateElement(namesAndValues[i]);
				child.InnerText = namesAndValues[i + 1] ?? string.Empty;
				e.AppendChild(child);
			}
			return e;
		}

		private static Reply Single(XmlElement e)
		{
			Reply reply = new Reply();
			reply.Items.Add(e);
			return reply;
		}

		private static string Text(long value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private Reply DaemonInfo()
		{
			return Single(Element("daemon", "versionname", package.VersionName, "versioncode", Text(package.VersionCode)));
		}

		private Reply DeviceInfo(Request request)
		{
			switch (request.Action)
			{
				case "":
					{
						lock (doc)
						{
							return Single(Element("deviceinfo",
								"manufacturer", phone.GetProp("ro.product.manufacturer"),
								"brand", phone.GetProp("ro.product.brand"),
								"model", phone.GetProp("ro.product.model"),
								"number", phone.GetHardware("number"),
								"imei", phone.GetHardware("imei"),
								"bootloader", phone.GetProp("ro.bootloader"),
								"radio", phone.GetProp("gsm.version.baseband"),
								"operator", phone.GetProp("gsm.operator.alpha"),
								"osversion", phone.GetProp("ro.build.version.release"),
								"heightpixels", phone.GetHardware("heightpixels"),
								"widthpixels", phone.GetHardware("widthpixels"),
								"locale", phone.GetProp("persist.sys.locale"),
								"batterylevel", phone.GetHardware("batterylevel"),
								"phoneroot", "0",
								"myroot", "0",
								"deviceid", phone.GetHardware("androidid"),
								"googleaccount", phone.GetHardware("account"),
								"processor", phone.GetHardware("processor"),
								"memtotal", phone.GetHardware("memtotal"),
								"memfree", phone.GetHardware("memfree"),
								"sdk", phone.GetProp("ro.build.version.sdk"),
								"haspermanent", "false"));
						}
					}
				case "length":
					return Statistics();
				case "screen":
					return Single(Element("deviceinfo", "rotation", "0"));
				case "root":
					return Single(Element("deviceinfo", "myroot", "0"));
				default:
					throw new DaemonException(403, "java.lang.SecurityException: " + request.Action + " not permitted");
			}
		}

		/// <summary>
		/// How many of each kind the phone holds and the bytes they take (media files on the
		/// shared storage count as on the memory card).
		/// </summary>
		private Reply Statistics()
		{
			lock (doc)
			{
				XmlElement info = doc.CreateElement("deviceinfo");
				Contents c = phone.Contents;
				int userApps = phone.GetPackages().FindAll(p => !p.IsSystem).Count;
				info.AppendChild(Stat("contact", c.Count("contact"), c.Size("contact"), 0));
				info.AppendChild(Stat("sms", c.CountMessages(false), c.Size("sms"), 0));
				info.AppendChild(Stat("renvatec", c.CountMessages(true), 0, 0));
				info.AppendChild(Stat("installedappinfo", userApps, 0, 0));
				info.AppendChild(Stat("allinstalledappinfo", userApps, 0, 0));
				info.AppendChild(Stat("image", media.Files("image").Count, media.Size("image"), media.Size("image")));
				info.AppendChild(Stat("audio", media.Files("audio").Count, media.Size("audio"), media.Size("audio")));
				info.AppendChild(Stat("video", media.Files("video").Count, media.Size("video"), media.Size("video")));
				info.AppendChild(Stat("event", c.Count("event"), c.Size("event"), 0));
				info.AppendChild(Stat("calllog", c.Count("calllog"), c.Size("calllog"), 0));
				return Single(info);
			}
		}

		private XmlElement Stat(string name, int length, long size, long sdSize)
		{
			return Element(name, "length", Text(length), "size", Text(size), "sdPathSize", Text(sdSize), "sdextPathSize", "0");
		}

		private Reply StorageInfo()
		{
			lock (doc)
			{
				return Single(Element("storageinfo",
					"memtotal", Text(phone.DataSize),
					"memavailable", Text(phone.DataFree),
					"sdtotal", Text(phone.SdCardSize),
					"sdavailable", Text(phone.SdCardFree),
					"state", "2",
					"path", FileSystem.SdCard,
					"pathcanwrite", "true",
					"sdexttotal", "0",
					"sdextavail", "0",
					"sdextpath", string.Empty,
					"sdextpathcanwrite", "false"));
			}
		}

		private Reply Notify(Request request)
		{
			lock (doc)
			{
				Reply reply = Single(Element("notify", "isrunning", "true"));
				reply.Items.Add(Value("isrunning", "true"));
				return reply;
			}
		}

		private XmlElement Value(string name, string text)
		{
			XmlElement e = doc.CreateElement(name);
			e.InnerText = text;
			return e;
		}

		/// <summary>
		/// The installed apps (action read, user apps unless issystem), one app (prop), whether
		/// one is installed (exist), the default messaging app (smsapp; set asks the user, who
		/// agrees).
		/// </summary>
		private Reply Apps(Request request)
		{
			XmlElement item = Request.Child(request.Query, "installedappinfo");
			string packageName = item == null ? null : Request.Child(item, "packagename")?.InnerText;
			lock (doc)
			{
				switch (request.Action)
				{
					case "read":
						{
							bool system = request.Text("issystem") == "true";
							Reply list = new Reply { IsList = true };
							foreach (Package p in phone.GetPackages())
							{
								if (system || !p.IsSystem)
								{
									list.Items.Add(AppNode(p));
								}
							}
							return list;
						}
					case "bootapp":
						return new Reply { IsList = true };
					case "exist":
						return Single(Value("exist", phone.GetPackage(packageName ?? string.Empty) != null ? "true" : "false"));
					case "prop":
						{
							Package p = phone.GetPackage(packageName ?? string.Empty);
							if (p == null)
							{
								throw new DaemonException(404, "android.content.pm.PackageManager$NameNotFoundException: " + packageName);
							}
							return Single(AppNode(p));
						}
					case "smsapp":
						if (request.IsSet)
						{
							if (packageName == null || phone.GetPackage(packageName) == null)
							{
								throw new DaemonException(404, "android.content.pm.PackageManager$NameNotFoundException: " + packageName);
							}
							phone.SetSetting("sms_default_application", packageName);
							return new Reply();
						}
						{
							Package p = phone.GetPackage(phone.GetSetting("sms_default_application"));
							if (p == null)
							{
								throw new DaemonException(404, "java.lang.Exception:no default SMS app");
							}
							return Single(AppNode(p));
						}
					default:
						throw new DaemonException(501, "java.lang.UnsupportedOperationException: installedappinfo " + request.Action);
				}
			}
		}

		private XmlElement AppNode(Package p)
		{
			FileSystem.Entry apk = phone.Files.Stat(p.ApkPath);
			return Element("installedappinfo",
				"packagename", p.Name,
				"versionname", p.VersionName,
				"appname", p.Name.Substring(p.Name.LastIndexOf('.') + 1),
				"issystem", p.IsSystem ? "1" : "0",
				"sourcedir", p.ApkPath,
				"versioncode", Text(p.VersionCode),
				"size", Text(apk == null ? 0 : apk.Length),
				"installdate", Text(apk == null ? 0 : (long)(apk.Mtime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds),
				"cachesize", "0",
				"datasize", "0",
				"isrunning", phone.IsDaemonPackage(p.Name) ? "1" : "0",
				"isextstorage", "0",
				"iscanmove", "0",
				"isbootapp", "0");
		}

		#endregion
	}
}
