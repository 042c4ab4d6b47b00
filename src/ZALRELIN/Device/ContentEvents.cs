using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// A person's name in parts. When no full name is given it is made from the given, middle and
	/// family names, in that order, joined by single spaces.
	/// </summary>
	public struct ContactName
	{
		public string First;
		public string Middle;
		public string Last;
		public string Full;
		public string Prefix;
		public string Suffix;

		/// <summary>
		/// The full name as stored, not built from the parts (another version's name for Full).
		/// </summary>
		public string FullInternal
		{
			get { return this.Full; }
			set { this.Full = value; }
		}

		public ContactName(string full, string first, string middle, string last)
		{
			this.First = first;
			this.Middle = middle;
			this.Last = last;
			this.Full = string.IsNullOrEmpty(full) ? Join(first, middle, last) : full;
		}

		/// <summary>
		/// The name to show: the stored full name when preferFullName is set and it is not empty,
		/// otherwise the parts joined by single spaces in the given order, with the prefix first
		/// and the suffix last.
		/// </summary>
		public static string GetFullName(string full, string first, string middle, string last, string prefix, string suffix, bool preferFullName, NameOrder order)
		{
			if (preferFullName && !string.IsNullOrEmpty(full))
			{
				return full;
			}
			if (order == NameOrder.FamilyFirst)
			{
				return Join(prefix, last, first, middle, suffix);
			}
			return Join(prefix, first, middle, last, suffix);
		}

		private static string Join(params string[] parts)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (string part in parts)
			{
				if (string.IsNullOrEmpty(part)) continue;
				string text = part.Trim();
				if (text.Length == 0) continue;
				if (sb.Length > 0) sb.Append(' ');
				sb.Append(text);
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// The order of the name parts in a built full name.
	/// </summary>
	public enum NameOrder
	{
		GivenFirst,
		FamilyFirst,
	}

	/// <summary>
	/// One party of a message thread: the number and, where the number belongs to a contact, that
	/// contact's id and name.
	/// </summary>
	public class SmsContactName
	{
		public string Number;
		public int ContactId;
		public string ContactName;
	}

	/// <summary>
	/// Whether a message came to the phone or went out from it.
	/// </summary>
	public enum SmsDirection
	{
		Inbox = 0,
		Incoming = Inbox,
		Outbox = 1,
	}

	/// <summary>
	/// A message that arrived at or left the phone while it was connected.
	/// </summary>
	public class SmsNotificationEventArgs : EventArgs
	{
		public SmsNotificationEventArgs(ISmsThread thread, ISmsItem item, string number, string name, string body, SmsDirection direction)
		{
			this.Thread = thread;
			this.Item = item;
			this.Number = number;
			this.Name = name;
			this.Body = body;
			this.Direction = direction;
		}

		public ISmsThread Thread { get; private set; }
		public ISmsItem Item { get; private set; }
		public string Number { get; private set; }
		public string Name { get; private set; }
		public string Body { get; private set; }
		public SmsDirection Direction { get; private set; }
	}

	public delegate void SmsNotificationEventHandler(object sender, SmsNotificationEventArgs e);

	/// <summary>
	/// A call coming in; Action is the phone's own code for what happened to it.
	/// </summary>
	public class CallInEventArgs : EventArgs
	{
		public CallInEventArgs(string number, string name, int action)
		{
			this.Number = number;
			this.Name = name;
			this.Action = action;
		}

		public string Number { get; private set; }
		public string Name { get; private set; }
		public int Action { get; private set; }
	}

	public delegate void CallInEventHandler(object sender, CallInEventArgs e);
}
