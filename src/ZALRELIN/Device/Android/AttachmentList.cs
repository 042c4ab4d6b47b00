/*
 * Holds the attachments of one SMS item. Add normalizes the MIME type, media type, file name and
 * extension, then creates and appends an Attachment. Find searches the list linearly by object id.
 * Save gathers each attachment's pending upload task into one MultiAsyncTask and starts it.
 */
using System;
using System.Linq;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
	internal class AttachmentList : DataItemList<Attachment, IAttachment>, IAttachmentList
	{
		SmsItem smsItem;
		SyncState syncState;

		public AttachmentList(SmsItem smsItem)
		{
			this.smsItem = smsItem;
		}

		/// <summary>
		/// The mediaType argument is always replaced by the value derived from the final MIME type.
		/// </summary>
		public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
		{
			// An empty MIME type is looked up from the file name and falls back to
			// application/octet-stream.
			if (string.IsNullOrEmpty(mimeType))
			{
				mimeType = ZALRELIN.Common.MimeTypes.MimeTypeByFileName(fileName);
				if (string.IsNullOrEmpty(mimeType))
					mimeType = "application/octet-stream";	// generic mime type
			}
			mediaType = MediaTypeHelper.MediaTypeByMimeType(mimeType);

			// Some types are rewritten before use, for example "video/quicktime" becomes
			// "video/3gpp" and "audio/flac" becomes "audio/mp3".
			if (mediaType == MediaType.BusinessCard)
				mimeType = "text/x-vcard";
			else if (mimeType.IndexOf("quicktime", StringComparison.OrdinalIgnoreCase) >= 0)
				mimeType = mimeType.Replace("quicktime", "3gpp");
			else if (mimeType.ToLower().Contains("flac"))
				mimeType = mimeType.Replace("flac", "mp3");
			// A SMIL part first gets "smil.xml" and is then renamed below to a GUID name ending in
			// ".xml".
			if (mimeType == "application/smil")
				fileName = "smil.xml";

			string extension = string.Empty;
			// For anything other than text/plain, the name becomes 32 hex digits plus an extension
			// taken from the file name, then the title, then the MIME type. If none is found the
			// name is kept. Extension keeps the dot only when it came from GetExtension.
			if (mimeType != "text/plain")
			{   
				extension = System.IO.Path.GetExtension(fileName);
				if (string.IsNullOrEmpty(extension))
				{
					// A title that GetExtension rejects throws, and the exception is ignored so
					// the extension stays empty.
					try
					{
						extension = System.IO.Path.GetExtension(title);
					}
					catch { }
				}
				if (string.IsNullOrEmpty(extension))
				{
					extension = ZALRELIN.Common.MimeTypes.ExtensionByMimeType(mimeType);
					if (!string.IsNullOrEmpty(extension))
						fileName = Guid.NewGuid().ToString().Replace("-", string.Empty) + "." + extension;
				}
				else fileName = Guid.NewGuid().ToString().Replace("-", string.Empty) + extension;
			}
			

			Attachment attachment = new Attachment(smsItem);
			attachment.MimeType = mimeType;
			attachment.Title = title;
			attachment.MediaType = mediaType;
			attachment.FileName = fileName;
			attachment.Extension = extension;
			Add(attachment);
			return attachment;
		}

		/// <summary>
		/// Ids are compared with object.Equals, so the boxed type must match: a long 5 does not
		/// find an int 5.
		/// </summary>
		public IAttachment Find(object id)
		{
			foreach (IAttachment a in this)
			{
				if (object.Equals(((IObjectIdKeyDataItem)a).Id, id))
					return a;
			}
			return null;
		}

		public SmsItem SmsItem { get { return smsItem; } }

		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
			return Save(callback, null, userState);
		}

		/// <summary>
		/// Each attachment's task may be null when no upload is pending, and it is added as it is.
		/// </summary>
		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			MultiAsyncTask task = new MultiAsyncTask(allCompleted, userState);
			foreach (Attachment attachment in this)
			{
				task.Add(attachment.GetSaveTask(itemCompleted, userState));
			}
			task.Start();
			return task;
		}
		#region IMobileReadSync<IFileMedia> Members

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			throw new System.NotImplementedException();
		}

		#endregion

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Add | MobileSyncMethods.Update | MobileSyncMethods.Delete; }
		}

		#region IMobileSync Members


		public SyncState SyncState
		{
			get { return syncState; }
			internal set { syncState = value; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.AddItem | MobileSyncSupports.RemoveItem; }
		}

		#endregion
	}
}
