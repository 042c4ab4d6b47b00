// Stand-in for an Android phone + adb server: the phone's content stores (accounts, contact
// groups, contacts, messages and their threads, call logs, calendars, events, blocked numbers),
// kept as elements in the daemon's wire form, and the daemon's requests on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace AndroidPhone
{
	/// <summary>
	/// An error the daemon answers a request with (an iq of type error).
	/// </summary>
	internal sealed class DaemonException : Exception
	{
		public DaemonException(int code, string message)
			: base(message)
		{
			Code = code;
		}

		public int Code { get; private set; }
	}

	/// <summary>
	/// A request to the daemon: the iq type (get or set), the query element with its ns, the
	/// action child and the paging the param attribute asks for.
	/// </summary>
	internal sealed class Request
	{
		public string Type;
		public string Ns;
		public string Action;
		public XmlElement Query;
		public int PageSize;

		public Request(string type, XmlElement query)
		{
			Type = type;
			Query = query;
			Ns = query.GetAttribute("ns");
			XmlElement action = Child(query, "action");
			Action = action == null ? string.Empty : action.InnerText.Trim();
			PageSize = DecodePageSize(query.GetAttribute("param"));
		}

		public bool IsSet
		{
			get { return Type == "set"; }
		}

		/// <summary>
		/// The page size in the param attribute: the low byte of one hex number, or the last of a
		/// '|' separated hex list. 0 when there is none.
		/// </summary>
		private static int DecodePageSize(string param)
		{
			if (string.IsNullOrEmpty(param))
			{
				return 0;
			}
			try
			{
				int bar = param.LastIndexOf('|');
				if (bar >= 0)
				{
					return Convert.ToInt32(param.Substring(bar + 1), 16);
				}
				return Convert.ToInt32(param, 16) & 0xff;
			}
			catch (FormatException)
			{
				return 0;
			}
		}

		public static XmlElement Child(XmlElement e, string name)
		{
			foreach (XmlNode node in e.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				if (child != null && child.Name == name)
				{
					return child;
				}
			}
			return null;
		}

		public static List<XmlElement> Children(XmlElement e, string name)
		{
			List<XmlElement> result = new List<XmlElement>();
			foreach (XmlNode node in e.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				if (child != null && (name == null || child.Name == name))
				{
					result.Add(child);
				}
			}
			return result;
		}

		public string Text(string name)
		{
			XmlElement child = Child(Query, name);
			return child == null ? null : child.InnerText;
		}
	}

	/// <summary>
	/// The daemon's answer to a request: the children of its response element. A list answer
	/// is sent in pages when the request asked for a page size.
	/// </summary>
	internal sealed class Reply
	{
		public readonly List<XmlElement> Items = new List<XmlElement>();
		public bool IsList;
	}

	/// <summary>
	/// The content stores. Each record is an element as the daemon sends it, with its id
	/// attribute; list elements (a contact's numbers, an event's reminders) hold item elements
	/// with their own ids, taken from one counter as Android's data rows are.
	/// </summary>
	internal sealed class Contents
	{
		private readonly XmlDocument doc = new XmlDocument();
		private readonly Dictionary<string, Store> stores = new Dictionary<string, Store>(StringComparer.Ordinal);
		private int lastDataId;
		private int lastPartId;

		/// <summary>
		/// The records of one kind and the last id given to one.
		/// </summary>
		private sealed class Store
		{
			public readonly string Name;
			public readonly HashSet<string> Lists;
			public readonly List<XmlElement> Items = new List<XmlElement>();
			public int LastId;

			public Store(string name, params string[] lists)
			{
				Name = name;
				Lists = new HashSet<string>(lists, StringComparer.Ordinal);
			}

			public XmlElement Find(int id)
			{
				foreach (XmlElement item in Items)
				{
					if (IdOf(item) == id)
					{
						return item;
					}
				}
				return null;
			}
		}

		public Contents()
		{
			Add(new Store("account"));
			Add(new Store("contactgroup"));
			Add(new Store("contact", "number", "email", "im", "groups", "address", "organization", "nickname", "website", "note", "date", "sip"));
			Add(new Store("thread"));
			Add(new Store("sms"));
			Add(new Store("calllog"));
			Add(new Store("calendar"));
			Add(new Store("event", "attendees", "reminder", "alert"));
			Add(new Store("blocked"));
		}

		private void Add(Store store)
		{
			stores.Add(store.Name, store);
		}

		/// <summary>
		/// Whether the daemon's ns is one of these stores.
		/// </summary>
		public bool Handles(string ns)
		{
			return stores.ContainsKey(ns);
		}

		/// <summary>
		/// Takes a seeded record (an element named after its store).
		/// </summary>
		public void LoadSeed(XmlElement e)
		{
			Store store;
			if (!stores.TryGetValue(e.Name, out store))
			{
				throw new FormatException("unknown seed element " + e.Name);
			}
			lock (this)
			{
				XmlElement record = (XmlElement)doc.ImportNode(e, true);
				int id = IdOf(record);
				if (id == 0 && store.Name != "account")
				{
					id = store.LastId + 1;
					record.SetAttribute("id", id.ToString(CultureInfo.InvariantCulture));
				}
				store.LastId = Math.Max(store.LastId, id);
				foreach (XmlElement list in ListsOf(store, record))
				{
					foreach (XmlElement item in Request.Children(list, "item"))
					{
						int itemId = IdOf(item);
						if (itemId == 0)
						{
							itemId = ++lastDataId;
							item.SetAttribute("id", itemId.ToString(CultureInfo.InvariantCulture));
						}
						lastDataId = Math.Max(lastDataId, itemId);
					}
				}
				if (store.Name == "contact")
				{
					SetText(record, "nameid", TextOf(record, "nameid") ?? (++lastDataId).ToString(CultureInfo.InvariantCulture));
					lastDataId = Math.Max(lastDataId, IntOf(record, "nameid"));
				}
				store.Items.Add(record);
			}
		}

		#region counts

		/// <summary>
		/// How many records a store holds.
		/// </summary>
		public int Count(string name)
		{
			lock (this)
			{
				return stores[name].Items.Count;
			}
		}

		/// <summary>
		/// The bytes the store's records take in their wire form.
		/// </summary>
		public long Size(string name)
		{
			lock (this)
			{
				long size = 0;
				foreach (XmlElement item in stores[name].Items)
				{
					size += Encoding.UTF8.GetByteCount(item.OuterXml);
				}
				return size;
			}
		}

		/// <summary>
		/// Messages that are picture messages (they carry a pdu) or text ones.
		/// </summary>
		public int CountMessages(bool pictureMessages)
		{
			lock (this)
			{
				int count = 0;
				foreach (XmlElement sms in stores["sms"].Items)
				{
					if ((Request.Child(sms, "pdu") != null) == pictureMessages)
					{
						count++;
					}
				}
				return count;
			}
		}

		/// <summary>
		/// Each record of a store as column values, in the order given (column name, then the
		/// record's element that holds it; "#id" for its id). The messages are split as the
		/// providers split them: "sms" the text messages, "mms" the picture messages (with a pdu),
		/// "part" the picture messages' parts.
		/// </summary>
		public List<List<KeyValuePair<string, string>>> Rows(string name, params string[] columns)
		{
			lock (this)
			{
				List<List<KeyValuePair<string, string>>> rows = new List<List<KeyValuePair<string, string>>>();
				IEnumerable<XmlElement> records = name == "part" ? Parts() : name == "mms" ? stores["sms"].Items.FindAll(m => Request.Child(m, "pdu") != null)
					: name == "sms" ? stores["sms"].Items.FindAll(m => Request.Child(m, "pdu") == null) : stores[name].Items;
				foreach (XmlElement record in records)
				{
					List<KeyValuePair<string, string>> row = new List<KeyValuePair<string, string>>();
					for (int i = 0; i + 1 < columns.Length; i += 2)
					{
						string value = columns[i + 1] == "#id" ? IdOf(record).ToString(CultureInfo.InvariantCulture) : (TextOf(record, columns[i + 1]) ?? "NULL");
						row.Add(new KeyValuePair<string, string>(columns[i], value));
					}
					rows.Add(row);
				}
				return rows;
			}
		}

		#endregion

		/// <summary>
		/// Answers a request on one of the stores.
		/// </summary>
		public Reply Handle(Request request)
		{
			lock (this)
			{
				Store store = stores[request.Ns];
				switch (request.Ns)
				{
					case "sms":
						return request.IsSet ? SetMessages(request) : GetMessages(request);
					case "thread":
						return request.IsSet ? SetThread(request) : GetThreads(request);
					case "account":
						if (request.IsSet)
						{
							throw new DaemonException(403, "java.lang.SecurityException: accounts are read only");
						}
						return List(store.Items);
				}
				if (!request.IsSet)
				{
					return List(store.Items);
				}
				XmlElement item = Request.Child(request.Query, store.Name);
				switch (request.Action)
				{
					case "add":
						if (store.Name == "event")
						{
							CheckEvent(Required(item, store));
						}
						return Single(AddRecord(store, Required(item, store)));
					case "update":
						return Single(UpdateRecord(store, Required(item, store)));
					case "remove":
						if (item == null)
						{
							RemoveAll(store);
							return new Reply();
						}
						RemoveRecord(store, item);
						return new Reply();
					default:
						throw new DaemonException(400, "java.lang.IllegalArgumentException: unknown action " + request.Action);
				}
			}
		}

		/// <summary>
		/// The calendar provider takes a new event only in a calendar it has and with a start.
		/// </summary>
		private void CheckEvent(XmlElement item)
		{
			int calendarId = IntOf(item, "calendarid");
			if (stores["calendar"].Find(calendarId) == null)
			{
				throw new DaemonException(400, string.Format("java.lang.IllegalArgumentException: Calendar id {0} does not exist", calendarId));
			}
			if (LongOf(item, "starttime") == 0)
			{
				throw new DaemonException(400, "java.lang.IllegalArgumentException: DTSTART cannot be empty.");
			}
		}

		private static XmlElement Required(XmlElement item, Store store)
		{
			if (item == null)
			{
				throw new DaemonException(400, "java.lang.IllegalArgumentException: no " + store.Name);
			}
			return item;
		}

		private static Reply List(IEnumerable<XmlElement> items)
		{
			Reply reply = new Reply { IsList = true };
			reply.Items.AddRange(items);
			return reply;
		}

		private static Reply Single(XmlElement item)
		{
			Reply reply = new Reply();
			reply.Items.Add(item);
			return reply;
		}

		#region records

		internal static int IdOf(XmlElement e)
		{
			int id;
			return int.TryParse(e.GetAttribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id) ? id : 0;
		}

		private static string TextOf(XmlElement e, string name)
		{
			XmlElement child = Request.Child(e, name);
			return child == null ? null : child.InnerText;
		}

		private static int IntOf(XmlElement e, string name)
		{
			int value;
			return int.TryParse(TextOf(e, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		private static long LongOf(XmlElement e, string name)
		{
			long value;
			return long.TryParse(TextOf(e, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		private static void SetText(XmlElement e, string name, string value)
		{
			XmlElement child = Request.Child(e, name);
			if (child == null)
			{
				child = e.OwnerDocument.CreateElement(name);
				e.AppendChild(child);
			}
			child.InnerText = value;
		}

		private XmlElement NewElement(string name, int id, int oldId)
		{
			XmlElement e = doc.CreateElement(name);
			e.SetAttribute("id", id.ToString(CultureInfo.InvariantCulture));
			if (oldId != 0)
			{
				e.SetAttribute("oldid", oldId.ToString(CultureInfo.InvariantCulture));
			}
			return e;
		}

		private static IEnumerable<XmlElement> ListsOf(Store store, XmlElement record)
		{
			foreach (XmlElement child in Request.Children(record, null))
			{
				if (store.Lists.Contains(child.Name))
				{
					yield return child;
				}
			}
		}

		/// <summary>
		/// A new record: it gets the next id (the id it came with, a placeholder of the sender, is
		/// answered as oldid), and its list items get data ids the same way. The answer names
		/// the new ids.
		/// </summary>
		private XmlElement AddRecord(Store store, XmlElement incoming)
		{
			XmlElement record = (XmlElement)doc.ImportNode(incoming, true);
			int oldId = IdOf(record);
			int id = ++store.LastId;
			record.SetAttribute("id", id.ToString(CultureInfo.InvariantCulture));
			record.RemoveAttribute("oldid");
			record.RemoveAttribute("state");
			XmlElement answer = NewElement(store.Name, id, oldId);
			foreach (XmlElement list in ListsOf(store, record))
			{
				XmlElement answerList = doc.CreateElement(list.Name);
				foreach (XmlElement item in Request.Children(list, "item"))
				{
					if (item.GetAttribute("state") == "-")
					{
						list.RemoveChild(item);
						continue;
					}
					answerList.AppendChild(NewItem(item));
				}
				answer.AppendChild(answerList);
			}
			switch (store.Name)
			{
				case "contact":
					// The raw contact joins an aggregate of its own, gets its name row and is
					// filed under the phone's default account unless it names one.
					SetText(record, "contactid", id.ToString(CultureInfo.InvariantCulture));
					SetText(record, "nameid", (++lastDataId).ToString(CultureInfo.InvariantCulture));
					SetText(record, "version", "1");
					if (string.IsNullOrEmpty(TextOf(record, "accountname")))
					{
						XmlElement account = stores["account"].Items.Count > 0 ? stores["account"].Items[0] : null;
						SetText(record, "accountname", account == null ? "Phone" : TextOf(account, "name"));
						SetText(record, "accounttype", account == null ? "com.android.localphone" : TextOf(account, "type"));
					}
					ComposeDisplayName(record);
					foreach (string name in new[] { "nameid", "contactid", "accountname", "accounttype" })
					{
						XmlElement value = doc.CreateElement(name);
						value.InnerText = TextOf(record, name);
						answer.AppendChild(value);
					}
					break;
				case "contactgroup":
					SetText(record, "version", "1");
					break;
			}
			store.Items.Add(record);
			return answer;
		}

		/// <summary>
		/// A contact without a display name gets the one the contacts provider makes from the
		/// name's parts (prefix, given, middle, family, suffix).
		/// </summary>
		private static void ComposeDisplayName(XmlElement contact)
		{
			if (!string.IsNullOrEmpty(TextOf(contact, "name")))
			{
				return;
			}
			List<string> parts = new List<string>();
			foreach (string part in new[] { "prefix", "givenname", "middlename", "familyname", "suffix" })
			{
				string text = TextOf(contact, part);
				if (!string.IsNullOrEmpty(text))
				{
					parts.Add(text.Trim());
				}
			}
			if (parts.Count > 0)
			{
				SetText(contact, "name", string.Join(" ", parts));
			}
		}

		/// <summary>
		/// Gives a new list item its data id; the answer's item carries it with the placeholder as
		/// oldid.
		/// </summary>
		private XmlElement NewItem(XmlElement item)
		{
			int oldId = IdOf(item);
			int id = ++lastDataId;
			item.SetAttribute("id", id.ToString(CultureInfo.InvariantCulture));
			item.RemoveAttribute("oldid");
			item.RemoveAttribute("state");
			return NewElement("item", id, oldId);
		}

		/// <summary>
		/// Changes a record: the values sent replace the stored ones; in lists, items marked +
		/// are added, items marked - removed, the others replace the stored item of their id.
		/// </summary>
		private XmlElement UpdateRecord(Store store, XmlElement incoming)
		{
			int id = IdOf(incoming);
			XmlElement record = store.Find(id);
			if (record == null)
			{
				throw new DaemonException(404, string.Format("java.lang.Exception:content://{0}/{1} not found", store.Name, id));
			}
			XmlElement answer = NewElement(store.Name, id, 0);
			foreach (XmlAttribute a in incoming.Attributes)
			{
				if (a.Name != "id" && a.Name != "oldid" && a.Name != "state")
				{
					record.SetAttribute(a.Name, a.Value);
				}
			}
			foreach (XmlElement child in Request.Children(incoming, null))
			{
				if (!store.Lists.Contains(child.Name))
				{
					XmlElement value = (XmlElement)doc.ImportNode(child, true);
					XmlElement old = Request.Child(record, child.Name);
					if (old != null)
					{
						record.ReplaceChild(value, old);
					}
					else
					{
						record.AppendChild(value);
					}
					continue;
				}
				XmlElement list = Request.Child(record, child.Name);
				if (list == null)
				{
					list = doc.CreateElement(child.Name);
					record.AppendChild(list);
				}
				XmlElement answerList = doc.CreateElement(child.Name);
				foreach (XmlElement sent in Request.Children(child, "item"))
				{
					XmlElement item = (XmlElement)doc.ImportNode(sent, true);
					XmlElement stored = FindItem(list, IdOf(item));
					switch (item.GetAttribute("state"))
					{
						case "+":
							list.AppendChild(item);
							answerList.AppendChild(NewItem(item));
							break;
						case "-":
							if (stored != null)
							{
								list.RemoveChild(stored);
							}
							break;
						default:
							if (stored != null)
							{
								list.ReplaceChild(item, stored);
							}
							else
							{
								list.AppendChild(item);
								answerList.AppendChild(NewItem(item));
							}
							break;
					}
				}
				answer.AppendChild(answerList);
			}
			if (store.Name == "contact" || store.Name == "contactgroup")
			{
				SetText(record, "version", (IntOf(record, "version") + 1).ToString(CultureInfo.InvariantCulture));
			}
			if (store.Name == "contact")
			{
				ComposeDisplayName(record);
			}
			return answer;
		}

		private static XmlElement FindItem(XmlElement list, int id)
		{
			foreach (XmlElement item in Request.Children(list, "item"))
			{
				if (IdOf(item) == id)
				{
					return item;
				}
			}
			return null;
		}

		private void RemoveRecord(Store store, XmlElement incoming)
		{
			int id = IdOf(incoming);
			XmlElement record = store.Find(id);
			if (record == null)
			{
				throw new DaemonException(404, string.Format("java.lang.Exception:content://{0}/{1} not found", store.Name, id));
			}
			store.Items.Remove(record);
			if (store.Name == "contactgroup")
			{
				// The group's memberships go with it.
				foreach (XmlElement contact in stores["contact"].Items)
				{
					XmlElement groups = Request.Child(contact, "groups");
					if (groups == null)
					{
						continue;
					}
					foreach (XmlElement item in Request.Children(groups, "item"))
					{
						if (item.InnerText.Trim() == id.ToString(CultureInfo.InvariantCulture))
						{
							groups.RemoveChild(item);
						}
					}
				}
			}
			else if (store.Name == "calendar")
			{
				stores["event"].Items.RemoveAll(e => IntOf(e, "calendarid") == id);
			}
		}

		private void RemoveAll(Store store)
		{
			if (store.Name == "contactgroup")
			{
				foreach (XmlElement group in store.Items.ToArray())
				{
					RemoveRecord(store, group);
				}
				return;
			}
			if (store.Name == "calendar")
			{
				stores["event"].Items.Clear();
			}
			store.Items.Clear();
		}

		#endregion

		#region messages and threads

		/// <summary>
		/// A thread's messages (action all with the thread's id), or without a thread the
		/// messages that belong to none; oldest first.
		/// </summary>
		private Reply GetMessages(Request request)
		{
			XmlElement threadNode = Request.Child(request.Query, "thread");
			int threadId = threadNode == null ? 0 : IdOf(threadNode);
			List<XmlElement> result = stores["sms"].Items.FindAll(m => IntOf(m, "threadid") == threadId);
			result.Sort((a, b) => MillisOf(a).CompareTo(MillisOf(b)));
			return List(result);
		}

		/// <summary>
		/// The threads as the phone works them out from its messages: the count, the unread
		/// count, the last message's text and time, the numbers.
		/// </summary>
		private Reply GetThreads(Request request)
		{
			XmlElement only = Request.Child(request.Query, "thread");
			Reply reply = new Reply { IsList = true };
			foreach (XmlElement thread in stores["thread"].Items)
			{
				int id = IdOf(thread);
				if (only != null && IdOf(only) != id)
				{
					continue;
				}
				List<XmlElement> messages = stores["sms"].Items.FindAll(m => IntOf(m, "threadid") == id);
				if (messages.Count == 0 && only == null)
				{
					continue;
				}
				int unread = messages.FindAll(m => TextOf(m, "type") == "1" && IntOf(m, "read") == 0).Count;
				XmlElement last = null;
				foreach (XmlElement m in messages)
				{
					if (last == null || MillisOf(m) >= MillisOf(last))
					{
						last = m;
					}
				}
				XmlElement e = NewElement("thread", id, 0);
				AppendValue(e, "msgcount", messages.Count.ToString(CultureInfo.InvariantCulture));
				AppendValue(e, "unreadcount", unread.ToString(CultureInfo.InvariantCulture));
				AppendValue(e, "snippet", last == null ? string.Empty : TextOf(last, "content"));
				AppendValue(e, "time", last == null ? "0" : MillisOf(last).ToString(CultureInfo.InvariantCulture));
				AppendValue(e, "number", TextOf(thread, "number"));
				AppendValue(e, "read", unread == 0 ? "1" : "0");
				reply.Items.Add(e);
			}
			return reply;
		}

		private void AppendValue(XmlElement e, string name, string value)
		{
			XmlElement child = doc.CreateElement(name);
			child.InnerText = value ?? string.Empty;
			e.AppendChild(child);
		}

		/// <summary>
		/// The thread for a set of numbers, made when there is none (as Android's
		/// getOrCreateThreadId does).
		/// </summary>
		private int ThreadFor(string numbers)
		{
			string key = NumbersKey(numbers);
			foreach (XmlElement thread in stores["thread"].Items)
			{
				if (NumbersKey(TextOf(thread, "number")) == key)
				{
					return IdOf(thread);
				}
			}
			Store store = stores["thread"];
			XmlElement created = NewElement("thread", ++store.LastId, 0);
			AppendValue(created, "number", numbers ?? string.Empty);
			store.Items.Add(created);
			return store.LastId;
		}

		private static string NumbersKey(string numbers)
		{
			List<string> parts = new List<string>();
			foreach (string n in (numbers ?? string.Empty).Split(';', ','))
			{
				StringBuilder digits = new StringBuilder();
				foreach (char c in n)
				{
					if (char.IsDigit(c) || c == '+')
					{
						digits.Append(c);
					}
				}
				if (digits.Length > 0)
				{
					parts.Add(digits.ToString());
				}
			}
			parts.Sort(StringComparer.Ordinal);
			return string.Join(";", parts);
		}

		/// <summary>
		/// A thread add, update (the read flag) or remove.
		/// </summary>
		private Reply SetThread(Request request)
		{
			XmlElement node = Request.Child(request.Query, "thread");
			if (node == null)
			{
				if (request.Action == "remove")
				{
					stores["thread"].Items.Clear();
					stores["sms"].Items.RemoveAll(m => IntOf(m, "threadid") != 0);
					return new Reply();
				}
				throw new DaemonException(400, "java.lang.IllegalArgumentException: no thread");
			}
			Dictionary<int, int> map = new Dictionary<int, int>();
			XmlElement answer = ApplyThread(node, request.Action, map);
			Reply reply = new Reply();
			if (answer != null)
			{
				reply.Items.Add(answer);
			}
			return reply;
		}

		private XmlElement ApplyThread(XmlElement node, string action, Dictionary<int, int> map)
		{
			int id = IdOf(node);
			string state = node.GetAttribute("state");
			if (action == "add" || state == "+")
			{
				int newId = ThreadFor(TextOf(node, "number"));
				map[id] = newId;
				return NewElement("thread", newId, id);
			}
			XmlElement thread = stores["thread"].Find(id);
			if (thread == null)
			{
				throw new DaemonException(404, string.Format("java.lang.Exception:content://mms-sms/conversations/{0} not found", id));
			}
			if (action == "remove" || state == "-")
			{
				stores["thread"].Items.Remove(thread);
				stores["sms"].Items.RemoveAll(m => IntOf(m, "threadid") == id);
				return null;
			}
			if (IntOf(node, "read") == 1)
			{
				foreach (XmlElement m in stores["sms"].Items.FindAll(x => IntOf(x, "threadid") == id))
				{
					SetText(m, "read", "1");
				}
			}
			return NewElement("thread", id, 0);
		}

		/// <summary>
		/// A message add, update or remove, or a batch of thread and message changes (each node
		/// marked + or - or unmarked for a change; thread nodes come before the messages that
		/// name their placeholder ids).
		/// </summary>
		private Reply SetMessages(Request request)
		{
			Reply reply = new Reply();
			Dictionary<int, int> threadMap = new Dictionary<int, int>();
			if (request.Action == "batch")
			{
				foreach (XmlElement node in Request.Children(request.Query, null))
				{
					if (node.Name == "action")
					{
						continue;
					}
					bool isMessage = node.Name == "sms" || (node.Name != "thread" && (Request.Child(node, "content") != null || Request.Child(node, "threadid") != null));
					bool isThread = node.Name == "thread" || (!isMessage && (Request.Child(node, "msgcount") != null || Request.Child(node, "snippet") != null || Request.Child(node, "number") != null));
					if (!isMessage && !isThread && node.GetAttribute("state") == "-")
					{
						// A bare removal: a message of that id, else a thread.
						isMessage = stores["sms"].Find(IdOf(node)) != null;
						isThread = !isMessage;
					}
					XmlElement answer = isThread ? ApplyThread(node, string.Empty, threadMap) : ApplyMessage(node, string.Empty, threadMap);
					if (answer != null)
					{
						reply.Items.Add(answer);
					}
				}
				return reply;
			}
			XmlElement sms = Request.Child(request.Query, "sms");
			if (sms == null)
			{
				if (request.Action == "remove")
				{
					stores["sms"].Items.Clear();
					stores["thread"].Items.Clear();
					return reply;
				}
				throw new DaemonException(400, "java.lang.IllegalArgumentException: no sms");
			}
			XmlElement result = ApplyMessage(sms, request.Action, threadMap);
			if (result != null)
			{
				reply.Items.Add(result);
			}
			return reply;
		}

		private XmlElement ApplyMessage(XmlElement node, string action, Dictionary<int, int> threadMap)
		{
			Store store = stores["sms"];
			int id = IdOf(node);
			string state = node.GetAttribute("state");
			if (action == "add" || state == "+")
			{
				XmlElement record = (XmlElement)doc.ImportNode(node, true);
				if (record.Name != "sms")
				{
					XmlElement renamed = doc.CreateElement("sms");
					while (record.HasChildNodes)
					{
						renamed.AppendChild(record.FirstChild);
					}
					record = renamed;
				}
				int newId = ++store.LastId;
				record.SetAttribute("id", newId.ToString(CultureInfo.InvariantCulture));
				record.RemoveAttribute("state");
				record.RemoveAttribute("oldid");
				int threadId = IntOf(node, "threadid");
				int mapped;
				if (threadMap.TryGetValue(threadId, out mapped))
				{
					threadId = mapped;
				}
				else if (stores["thread"].Find(threadId) == null)
				{
					threadId = ThreadFor(TextOf(node, "number"));
				}
				SetText(record, "threadid", threadId.ToString(CultureInfo.InvariantCulture));
				store.Items.Add(record);
				XmlElement answer = NewElement("sms", newId, id);
				AppendValue(answer, "threadid", threadId.ToString(CultureInfo.InvariantCulture));
				XmlElement parts = AddParts(record, newId);
				if (parts != null)
				{
					answer.AppendChild(parts);
				}
				return answer;
			}
			XmlElement stored = store.Find(id);
			if (stored == null)
			{
				throw new DaemonException(404, string.Format("java.lang.Exception:content://sms/{0} not found", id));
			}
			if (action == "remove" || state == "-")
			{
				store.Items.Remove(stored);
				return null;
			}
			foreach (XmlElement child in Request.Children(node, null))
			{
				if (child.Name == "threadid")
				{
					continue;
				}
				SetText(stored, child.Name, child.InnerText);
			}
			return NewElement("sms", id, 0);
		}

		/// <summary>
		/// A picture message's parts go into the part table: each gets the next part id and the
		/// message's id as mid. The answer lists the new ids in the order the parts came.
		/// </summary>
		private XmlElement AddParts(XmlElement record, int messageId)
		{
			XmlElement parts = Request.Child(record, "parts");
			if (parts == null)
			{
				return null;
			}
			XmlElement answer = doc.CreateElement("parts");
			foreach (XmlElement part in Request.Children(parts, "part"))
			{
				string id = (++lastPartId).ToString(CultureInfo.InvariantCulture);
				SetText(part, "id", id);
				SetText(part, "mid", messageId.ToString(CultureInfo.InvariantCulture));
				XmlElement answerPart = doc.CreateElement("part");
				AppendValue(answerPart, "id", id);
				answer.AppendChild(answerPart);
			}
			return answer;
		}

		/// <summary>
		/// Where a part's data is kept (its _data path), or null when no message has that part.
		/// </summary>
		public string PartPath(int partId)
		{
			lock (this)
			{
				foreach (XmlElement part in Parts())
				{
					if (IntOf(part, "id") == partId)
					{
						return TextOf(part, "data") ?? string.Empty;
					}
				}
				return null;
			}
		}

		private IEnumerable<XmlElement> Parts()
		{
			foreach (XmlElement sms in stores["sms"].Items)
			{
				XmlElement parts = Request.Child(sms, "parts");
				if (parts != null)
				{
					foreach (XmlElement part in Request.Children(parts, "part"))
					{
						yield return part;
					}
				}
			}
		}

		/// <summary>
		/// The time of a message in milliseconds: a picture message's (it has a pdu) is kept in
		/// seconds, as the mms table keeps it.
		/// </summary>
		private static long MillisOf(XmlElement message)
		{
			return Request.Child(message, "pdu") != null ? LongOf(message, "time") * 1000 : LongOf(message, "time");
		}

		#endregion
	}
}
