using System;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// A notes folder (or account root). parentid is the folder it sits in; isdelete marks a
	/// folder the phone keeps only as deleted.
	/// </summary>
	public class BaseIOSNoteFolderRecord : DataRecord
	{
		public int id;
		public int parentid;
		public string title;
		public string syncid;
		public bool isdelete;
		public MediaFolderKind kind;
		public MediaFolderCategory category;
	}

	/// <summary>
	/// One note. content is its plain text (the title stands in for a locked note's text).
	/// </summary>
	public class BaseNoteRecord : DataRecord
	{
		public int id;
		public string syncId;
		public string title;
		public string summary;
		public string content;
		public bool encryption;
		public DateTime addedTime;
		public DateTime modifiedTime;
	}

	/// <summary>
	/// A note's attachment: its file on the phone and, for a gallery page, the gallery it belongs
	/// to (parentid). thumbname is the identifier its thumbnails are stored under.
	/// </summary>
	public class BaseIOSNoteAttachmentRecord : DataRecord
	{
		public int id;
		public int parentid;
		public string thumbname;
		public string folder;
		public int width;
		public int height;
		public string Title;
		public string FileName;
		public string Extension;
		public string Path;
		public string MimeType;
		public MediaType MediaType;
	}

	/// <summary>
	/// A thumbnail of a note attachment.
	/// </summary>
	public class BaseIOSNoteAttachmentThumbnailRecord : DataRecord
	{
		public int id;
		public int attachmentid;
		public string typename;
		public string thumbname;
		public int width;
		public int height;
	}

	/// <summary>
	/// A note attachment as a data item over its record.
	/// </summary>
	public abstract class BaseIOSNoteAttachment<T> : DataItem<T> where T : BaseIOSNoteAttachmentRecord, new()
	{
		protected BaseIOSNoteAttachment()
		{
		}

		protected BaseIOSNoteAttachment(T record)
			: base(record)
		{
		}
	}

	/// <summary>
	/// A ringtone, alert tone or other playable sound of the phone.
	/// </summary>
	public class BasePlayableMediaRecord : DataRecord
	{
	}
}
