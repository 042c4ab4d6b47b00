/*
 * Models message attachments kept in a backup. Attachment wraps a MsgAttachmentRecord through its
 * FileMedia base and reaches files through the file manager of the device that owns its message's
 * thread. AttachmentList holds one message's attachments and numbers new ones. An attachment is
 * built either from an existing record, whose path loses its leading slashes, or from a file name,
 * which gets a fresh folder under Attachments. Load and save on the list do no work and report
 * success.
 */
using System;
using System.IO;

using DORLAVIO.Multimedia;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Utility;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
	internal class Attachment : FileMedia<MsgAttachmentRecord>, IAttachment
	{
		private static readonly string basicPath = "Attachments";
		private SmsItem owner;
		
		public Attachment(SmsItem owner)
		{
			this.owner = owner;
		}
		
		public Attachment(SmsItem owner, MsgAttachmentRecord record)
			: this(owner)
		{
			Record = record;
			if (!string.IsNullOrEmpty(Record.Path))
			{
				// Stored paths are kept relative, so "/Attachments/a.jpg" becomes
				// "Attachments/a.jpg"; TrimStart removes every leading slash, not just one.
				Record.Path = Record.Path.TrimStart('/');
			}
		}
		
		public Attachment(SmsItem owner, string title, string fileName,
			string mimeType, MediaType mediaType)
			: base(UnixPath.ReplaceFileNameInvalidChars(fileName))
		{
			this.owner = owner;
			Record.Title = title;
			
			// A media type given by the caller wins. Only Unknown triggers detection, from the
			// MIME type when present, else from the file name; the MIME type is stored as given
			// either way.
			if(mediaType == MediaType.Unknown )
			{
				if(!string.IsNullOrEmpty(mimeType))
				{
					mediaType = MediaTypeHelper.MediaTypeByMimeType(mimeType);
				}
				else
				{
					mediaType = MediaTypeHelper.MediaTypeByFileName(fileName);
				}
			}
			Record.MimeType = mimeType;
			Record.MediaType = mediaType;
			if(!string.IsNullOrEmpty(fileName))
			{
				// Each new attachment gets its own folder named by a GUID in "N" form (32 hex
				// digits, no dashes), giving Attachments/<guid>/<name>, so two attachments with
				// the same file name get different paths.
				Record.Path = UnixPath.Combine(basicPath, Guid.NewGuid().ToString("N"), Record.FileName);
			}
		}
		
		#region IMobileAssignable

		public override void Assign(object source)
		{
			base.Assign(source);
			IIOSAttachment iosAttachment = source as IIOSAttachment;
			if (iosAttachment != null)
			{
				// Besides what the base copies, the UID is taken only when the source is an
				// IIOSAttachment.
				UID = iosAttachment.UID;
			}
		}

		#endregion

		#region FileMedia

		public override FileManager FileManager
		{
			get
			{
				// Resolved through the message, its thread, the thread's owner and the device on
				// every read, so the owner chain must be set before any file work.
				return owner.Thread.Owner.Device.FileManager;
			}
		}

		#endregion

		#region IObjectIdKeyDataItem
		
		object IObjectIdKeyDataItem.Id
		{
			get
			{
				return Record.Id;
			}
		}
		
		#endregion

		#region IIOSAttachment
		
		public long Id
		{
			get
			{
				return Record.Id;
			}
			set
			{
				Record.Id = value;
			}
		}
		
		public string UID
		{
			get
			{
				return Record.UID;
			}
			set
			{
				Record.UID = value;
			}
		}
		#endregion
	}

	internal class AttachmentList : ReadWriteSyncItemList<Attachment, IAttachment>, IAttachmentList
	{
		private SmsItem smsItem;
		/// <summary>
		/// Highest id handed out by Add. Add also looks past the ids of attachments already in the
		/// list, so new ids do not clash with theirs.
		/// </summary>
		private long maxId;
		
		public AttachmentList(SmsItem smsItem)
		{
			this.smsItem = smsItem;
		}
		
		#region override
		
		protected override bool OnLoad(AsyncTask task, object userState)
		{
			return true;
		}
		
		protected override bool OnSave(AsyncTask task, object userState)
		{
			return true;
		}
		
		#endregion
		
		public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
		{
			Attachment attachment = new Attachment(smsItem, title, fileName, mimeType, mediaType);
			foreach (Attachment item in this)
			{
				if (item.Id > maxId)
				{
					maxId = item.Id;
				}
			}
			// Ids continue from the larger of maxId and the ids present: with ids 3 and 7 in the
			// list the new attachment gets 8, and a later one gets 9 even if 8 was removed
			// meanwhile.
			attachment.Id = ++maxId;
			Add(attachment);
			return attachment;
		}

		public IAttachment Find(object id)
		{
			foreach(IAttachment item in this)
			{
				// The boxed long Id is compared with id by object.Equals, so an int 5 does not
				// match an Id of 5; a long must be passed. Returns null when nothing matches.
				if (object.Equals(item.Id, id))
				{
					return item;
				}
			}
			return null;
		}
	}
}
