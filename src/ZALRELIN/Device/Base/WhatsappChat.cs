using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZALRELIN.Device.Base
{
	internal class WhatsappChat
	{
		[Obfuscation]
		public int chatid;

		[Obfuscation]
		public int flag;

		[Obfuscation]
		public ChatType chattype;

		[Obfuscation]
		public int groupid;

		[Obfuscation]
		public int lastmsgid;

		[Obfuscation]
		public DateTime modifytime;

		[Obfuscation]
		public string contactuid;

		[Obfuscation]
		public string contactwhatsappid;

		[Obfuscation]
		public string chatname;

		/// <summary>
		/// The snippet is the text of the last message in query order. An empty list leaves snippet
		/// unset.
		/// </summary>
		public void Fill(BaseWhatsappMsgThreadRecord record, List<BaseWhatsappMessageRecord> msglist)
		{
			record.msglist = msglist;
			record.chatname = this.chatname;
			record.chattype = this.chattype;
			record.contactuid = this.contactuid;
			record.contactwhatsappid = this.contactwhatsappid;
			record.flag = this.flag;
			record.groupid = this.groupid;
			record.id = this.chatid;
			record.lastmsgid = this.lastmsgid;
			record.modifytime = this.modifytime;
			record.contactslist = this.GetAllContactlist(msglist);
			if (msglist != null && msglist.Count > 0)
			{
				record.snippet = msglist[msglist.Count - 1].text;
			}
		}

		/// <summary>
		/// Builds a list of distinct toJID values in first-seen order. A null toJID is kept once. A
		/// null msglist throws here, before the null check in Fill runs.
		/// </summary>
		private List<string> GetAllContactlist(List<BaseWhatsappMessageRecord> msglist)
		{
			List<string> list = new List<string>();
			foreach (BaseWhatsappMessageRecord msg in msglist)
			{
				if (list.IndexOf(msg.toJID) < 0)
				{
					list.Add(msg.toJID);
				}
			}
			return list;
		}
	}
}
