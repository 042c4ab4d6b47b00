/*
 * Represents one MMS part of an SMS item and keeps its fields in an AttachmentRecord, which fills
 * itself from a protocol part node and builds part nodes for new or updated items. Reads go
 * through the owning SMS item's thread manager and device: Open streams the part by Id and Get
 * downloads it by Path. Put starts an upload and keeps the task in uploadTask. Save and
 * GetSaveTask hand that task back until the upload's completion callback clears it. The added and
 * modified times both come from the owning SMS item.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols.Debugging;

namespace ZALRELIN.Device.Android
{
	internal class Attachment : DataItem<Attachment.AttachmentRecord>, IAttachment, IMobileAssignable, IRemapIntIdItem
	{
		public class AttachmentRecord : DataRecord
		{
			public string path = string.Empty;
			public string fileName = string.Empty;
			public string mimeType = string.Empty;
			public string title = string.Empty;
			/// <summary>
			/// Has no default, so it stays null when neither the file name nor the MIME type gives
			/// an extension.
			/// </summary>
			public string extension;

			public int id;
			public DateTime createTime;
			public DateTime modifiedTime;
			public long fileSize;
			public MediaType mediaType;

			public void FromNode(SmsResponse.part node)
			{
				id = node.id;
				path = node.data;
				mimeType = node.ct;
				title = node.text;
				mediaType = MediaTypeHelper.MediaTypeByMimeType(node.ct);
				// The file name falls back to the content-location value when the part has no
				// name, for example name "" and cl "img.jpg" give "img.jpg".
				fileName = string.IsNullOrEmpty(node.name) ? node.cl : node.name;
				mimeType = node.ct;
				try
				{
					// GetExtension returns the leading dot (".jpg"), while the MIME lookup result
					// is joined with "." here, so TrimStart makes both forms end up as "jpg". Any
					// exception in this block leaves fileName and extension as they were set
					// before it.
					string ext = System.IO.Path.GetExtension(fileName);
					if (string.IsNullOrEmpty(ext))
					{
						ext = ZALRELIN.Common.MimeTypes.ExtensionByMimeType(mimeType);
						if (!string.IsNullOrEmpty(ext))
							fileName += "." + ext;
					}
					if (!string.IsNullOrEmpty(ext))
						extension = ext.TrimStart('.');
				}
				catch
				{
				}
			}

			/// <summary>
			/// Only New and Updated items get a filled node; for other states the node carries just
			/// the id. Non-text parts with a file name get cid "&lt;name&gt;", and other parts get
			/// names from index, so index 2 gives "&lt;text_2&gt;" and "text_2.txt" and the title
			/// goes in as the text.
			/// </summary>
			public SmsResponse.part ToNode(DataItemState itemState, int index)
			{
				SmsResponse.part node = new SmsResponse.part();

				node.id = id;

				if (itemState == DataItemState.New || itemState == DataItemState.Updated)
				{
					if (mediaType != MediaType.Text && !string.IsNullOrEmpty(fileName))
					{
						node.cid = "<" + System.IO.Path.GetFileNameWithoutExtension(fileName) + ">";
						node.cl = fileName;
						node.name = fileName;
						// The random part is drawn from 10000 up to 999999998 with a fresh seed
						// taken from a new Guid's hash, so "a.jpg" gives something like
						// ".../PART_48213377_a.jpg".
						node.data = "/data/data/com.android.providers.telephony/app_parts/PART_" +
							new Random(Guid.NewGuid().GetHashCode()).Next(10000, 999999999) + "_" + fileName;
					}
					else
					{
						node.cid = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "<text_{0}>", index);
						node.cl = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "text_{0}.txt", index);
						node.name = node.cl;
						node.data = string.Empty;
						node.text = title;
					}
					// The record's path is overwritten with the node's data, so text parts end up
					// with an empty Path and Get later uses the generated path.
					path = node.data;
					node.ct = mimeType;
				}

				return node;
			}
		}

		private SmsItem smsItem;

		public Attachment(SmsItem smsItem)
		{
			this.smsItem = smsItem;
		}

		public Attachment(SmsItem smsItem, SmsResponse.part partNode)
		{
			this.smsItem = smsItem;
			Record.FromNode(partNode);
		}

		/// <summary>
		/// Always returns null.
		/// </summary>
		public System.Drawing.Image GetThumbnailImage(System.Drawing.Size size)
		{
			return null;
		}

		/// <summary>
		/// Returns a stream only for non-text parts opened for reading; every other case returns
		/// null.
		/// </summary>
		public Stream Open(FileStreamAccess mode, FileOptions options)
		{
			if (MediaType == MediaType.Text)
				return null;
			if (mode == FileStreamAccess.Read)
				return AndroidFileStream.OpenRENVATECAttachmentStream(smsItem.Thread.Owner.Device.SessionMgr, Id);
			return null;
		}

		public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
		{
			return smsItem.Thread.Owner.Device.FileManager.GetFile(Path, storage, completed, userState);
		}

		/// <summary>
		/// Holds the upload started by Put; OnUploadCompleted sets it back to null.
		/// </summary>
		IAsyncTask uploadTask;
		public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
		{
			if (MediaType == MediaType.Text)
				return null;
			
			Size = source.Length;
			AsyncTask task;
			// Delegates run in the order they were combined, so uploadTask is cleared before the
			// caller's handler runs.
			SyncCompletedHandler callback = new SyncCompletedHandler(OnUploadCompleted);
			callback += completed;

			// Inside the owner's transaction the upload is created and, if it is not null,
			// registered for delayed commit; outside a transaction it is sent at once.
			if (smsItem.Thread.Owner.InTransaction)
			{
				task = smsItem.Thread.Owner.Device.FileManager.GetSendRENVATECAttachment(source, this, callback, userState);

				if (task != null)
				{
					smsItem.Thread.Owner.AddTaskDelayCommit(task);
				}
			}
			else
			{
				task = smsItem.Thread.Owner.Device.FileManager.SendRENVATECAttachment(source, this, callback, userState);
			}
			uploadTask = task;
			return task;
		}

		public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
		{
			throw new NotImplementedException();
		}

		public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}

		#region IMobileSync<IFileMedia> Members

		/// <summary>
		/// Starts nothing and returns the pending upload from Put, or null if there is none or it
		/// has already completed.
		/// </summary>
		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			return uploadTask;	
		}

		public IAsyncTask GetSaveTask(SyncItemCompletedHandler callback, object userState)
		{
			return uploadTask;
		}

		#endregion

		private void OnUploadCompleted(object sender, SyncCompletedEventArgs e)
		{
			uploadTask = null;
		}

		#region IMobileAssignable Members

		/// <summary>
		/// Assign the source item to current
		/// </summary>
		/// <param name="src">Source data item</param>
		public virtual void Assign(object src)
		{
			// Only size and times are copied, and only from an IAttachment; any other source is
			// ignored.
			IAttachment attachment = src as IAttachment;
			if (attachment != null)
			{
				Record.fileSize = attachment.Size;
				Record.createTime = attachment.AddedTime;
				Record.modifiedTime = attachment.ModifiedTime;
			}
		}

		#endregion


		internal bool WaitSaveDone()
		{
			// True when there is no owning SMS item; otherwise it waits on that item's save.
			return smsItem == null || smsItem.WaitSaveDone();
		}

		/// <summary>
		/// Arguments are (newId, oldId). The id changes only when the two differ and the current id
		/// equals oldId, and the change is made inside an edit that is accepted at once.
		/// </summary>
		public void RemapId(int newId, int oldId)
		{
			if (newId != oldId && oldId == Id)
			{
				BeginEdit();
				Id = newId;
				EndEdit();
				AcceptChanges();
			}
		}

		#region IAttachment Members

		public SmsItem Owner { get { return smsItem; } }
		public int Id { get { return Record.id; } set { Record.id = value; } }
		object IObjectIdKeyDataItem.Id { get { return Record.id; } }
		public string MimeType { get { return Record.mimeType; } set { Record.mimeType = value; } }
		/// <summary>
		/// Location and Path read the same record field.
		/// </summary>
		public string Location { get { return Record.path; } }
		public string FileName { get { return Record.fileName; } set { Record.fileName = value; } }
		public string Path { get { return Record.path; } set { Record.path = value; } }
		public string Extension { get { return Record.extension; } set { Record.extension = value; } }
		public StoreMedium StoreMedium { get { return StoreMedium.Internal; } }
		public MediaAttributes Attributes { get { return MediaAttributes.None; } }
		public string Title { get { return Record.title; } set { Record.title = value; } }
		public MediaType MediaType { get { return Record.mediaType; } set { Record.mediaType = value; } }
		public long Size { get { return Record.fileSize; } internal set { Record.fileSize = value; } }
		#endregion


		#region IMobileDateTimeInfo Members

		/// <summary>
		/// Both times are the owning SMS item's time, so they need a non-null smsItem.
		/// </summary>
		public DateTime AddedTime { get { return smsItem.Time; } }
		public DateTime ModifiedTime { get { return smsItem.Time; } }

		#endregion
	}
}
