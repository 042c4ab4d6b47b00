using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// One message thread read from the phone's message database. Ids keeps every chat or group
	/// row the thread was merged from (one thread can stand for an iMessage chat and an SMS group
	/// with the same numbers). numbers are the participants as stored; numberInfos the same
	/// numbers with their raw form and country where the database has them.
	/// </summary>
	public class IOSThreadRecord : DataRecord
	{
		public int id;
		public List<int> Ids;
		public int msgcount;
		public int unreadcount;
		public string snippet;
		public bool ismadrid;
		public DateTime time;
		public bool read;
		public string[] numbers;
		public MsgNumberList numberInfos;
		public string roomName;
		public string chatId;
		public string accountId;
		public string accountLogin;
		public string group_id;
		public string displayname;

		public IOSThreadRecord()
		{
			this.Ids = new List<int>();
			this.numberInfos = new MsgNumberList();
		}

		/// <summary>
		/// The copy gets its own id and number lists, so changing the thread leaves its original
		/// record as it was.
		/// </summary>
		public override object Clone()
		{
			IOSThreadRecord copy = (IOSThreadRecord)base.Clone();
			copy.Ids = new List<int>(this.Ids);
			copy.numberInfos = new MsgNumberList();
			copy.numberInfos.Assign(this.numberInfos);
			if (this.numbers != null)
			{
				copy.numbers = (string[])this.numbers.Clone();
			}
			return copy;
		}
	}

	/// <summary>
	/// One message. chat_id is the thread row it belongs to and handle_id the sender or receiver
	/// row; mimeType and payload carry an app message's bundle id and data.
	/// </summary>
	public class IOSSmsRecord : BaseBaseSmsRecord
	{
		public int chat_id;
		public int handle_id;
		public string guid;
		public DateTime readTime;
		public DateTime deliveredTime;
		public int error;
		public byte[] attachmentInfo;
		public string mimeType;
		public byte[] payload;
	}

	/// <summary>
	/// The fields every message attachment has: the text shown for it, its file on the phone and
	/// what kind of file it is.
	/// </summary>
	public class BaseAttachmentRecord : DataRecord
	{
		public int id;
		public string text;
		public string fileName;
		public string path;
		public string extension;
		public string mimeType;
		public MediaType mediaType;
		public long fileSize;
		public DateTime createTime;
		public DateTime modifiedTime;
	}

	/// <summary>
	/// A message attachment with its GUID, the local copies of the file and of its preview, and
	/// the preview's path on the phone.
	/// </summary>
	public class IOSAttachmentRecord : BaseAttachmentRecord
	{
		public string guid;
		public string localPath;
		public string locpreviewPath;
		public string previewPath;
		public bool needFlipPreview;
	}
}
