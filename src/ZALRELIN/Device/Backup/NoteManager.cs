/*
 * Keeps a device backup's notes in memory as a tree of folders, notes and attachments, and reads
 * and writes the whole tree as one plist file. NoteFolderList.OnLoad rebuilds the folders and
 * notes from the file, and each NoteItem constructor rebuilds its own attachments. OnSave copies
 * note and attachment records back into their parents' records, writes the file, and accepts
 * changes at all three levels only if the write succeeds. Folder ids count up in the folder list,
 * note ids in the maxId on the NotesManager reached through the folder, and attachment ids
 * separately for each note.
 */
using System;
using System.IO;
using ZALRELIN.Device.Backup.Serialization;
using DORLAVIO;

namespace ZALRELIN.Device.Backup
{
	/// <summary>
	/// A notes folder whose title, category, kind, id and parent id are all stored in its record,
	/// so they are saved with it.
	/// </summary>
	class NoteFolder : DataItem<NoteFolderRecord>, INoteFolder
	{
		private NotesManager owner;
		private MediaAttributes attrs;
		private NoteItemList items;

		/// <summary>
		/// Builds a new folder. Its Id stays unset here; NoteFolderList.Add assigns it right after
		/// adding the folder.
		/// </summary>
		public NoteFolder(NotesManager owner, string folderName)
		{
			this.owner = owner;
			this.items = new NoteItemList(this);
			this.Record.Title = folderName;
		}

		/// <summary>
		/// Wraps a record loaded from the plist. The id comes from the record, and the empty note
		/// list is filled afterwards by NoteFolderList.OnLoad.
		/// </summary>
		public NoteFolder(NotesManager owner, NoteFolderRecord record)
			: base(record)
		{
			this.owner = owner;
			this.items = new NoteItemList(this);
		}

		#region IAssignable<INoteFolder> Members

		/// <summary>
		/// Copies only title, category and kind. Id, ParentId and the notes are kept, and a source
		/// that is not an INoteFolder is ignored.
		/// </summary>
		public void Assign(object source)
		{
			INoteFolder src = source as INoteFolder;
			if (src != null)
			{
				this.Title = src.Title;
				this.Category = src.Category;
				this.Kind = src.Kind;
			}
		}

		#endregion

		#region IMobileItemSync Members

		/// <summary>
		/// Does no work of its own. Folder data reaches the device only through
		/// NoteFolderList.OnSave, which writes the whole list.
		/// </summary>
		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(true, completed, userState);
		}

		#endregion

		public NotesManager Owner
		{
			get { return this.owner; }
		}


		public NoteItemList Items
		{
			get { return this.items; }
		}

		INoteItemList INoteFolder.Items
		{
			get { return this.items; }
		}


		#region IRenamableFolder Members

		public string Title
		{
			get { return this.Record.Title; }
			set { this.Record.Title = value; }
		}

		#endregion

		#region IMediaFolder Members

		public MediaFolderCategory Category
		{
			get { return this.Record.Category; }
			set { this.Record.Category = value; }
		}

		public MediaFolderKind Kind
		{
			get { return this.Record.Kind; }
			set { this.Record.Kind = value; }
		}

		public MediaAttributes Attributes
		{
			get { return this.attrs; }
		}

		#endregion

		#region IIdKeyDataItem Members

		public int Id
		{
			get { return this.Record.Id; }
			set { this.Record.Id = value; }
		}

		#endregion

		#region INoteFolder Members

		public int ParentId
		{
			get { return this.Record.ParentId; }
			set { this.Record.ParentId = value; }
		}

		#endregion
	}

	/// <summary>
	/// The top of the notes tree. Its OnLoad and OnSave read and write every folder, note and
	/// attachment in one plist.
	/// </summary>
	class NoteFolderList : ReadWriteSyncItemList<NoteFolder, INoteFolder>, INoteFolderList
	{
		private const string NotesListName = "Notes.list";
		private NotesManager owner;
		/// <summary>
		/// Highest folder id seen, raised by OnAddItem and OnLoad. ListClear never lowers it, so
		/// ids keep climbing across reloads.
		/// </summary>
		private int maxId;


		public NoteFolderList(NotesManager owner)
		{
			this.owner = owner;
		}

		protected override void OnAddItem(NoteFolder item)
		{
			base.OnAddItem(item);
			if (item.Id > this.maxId)
				this.maxId = item.Id;
		}


		#region INoteFolderList Members

		/// <summary>
		/// The id is given after Add. With folders 1 and 4 loaded, maxId is 4 and the new folder
		/// gets 5.
		/// </summary>
		public INoteFolder Add(string folderName)
		{
			NoteFolder item = new NoteFolder(this.owner, folderName);
			this.Add(item);
			item.Id = ++this.maxId;
			return item;
		}

		public INoteFolder Find(int id)
		{
			foreach (NoteFolder folder in this)
			{
				if (folder.Id == id)
					return folder;
			}
			return null;
		}

		#endregion


		#region IMediaListSync Members

		/// <summary>
		/// Gathers the nested records first. Each folder record takes its notes' records, and each
		/// note record takes its attachments' records, so the plist holds the whole tree.
		/// </summary>
		protected override bool OnSave(AsyncTask task, object userState)
		{
			NotesContent content = new NotesContent();
			content.Folders = this.GetRecords<NoteFolderRecord>();
			foreach (NoteFolder folder in this)
			{
				folder.Record.Items = folder.Items.GetRecords<NoteItemRecord>();
				foreach (NoteItem note in folder.Items)
				{
					note.Record.Attachments = note.Attachments.GetRecords<NoteAttachmentRecord>();
				}
			}

			bool bRet = this.owner.Device.FileManager.SavePList(NotesListName, content);
			// Changes are accepted at every level only after a successful write. After a failed
			// write the pending state stays, so a later save sends it again.
			if (bRet)
			{
				this.AcceptChanges();
				foreach (NoteFolder folder in this)
				{
					folder.Items.AcceptChanges();
					foreach (INoteItem note in folder.Items)
					{
						((NoteItem)note).Attachments.AcceptChanges();
					}
				}
			}
			return bRet;
		}

		/// <summary>
		/// Missing content or a null folder array leaves the list empty but still reports success.
		/// </summary>
		protected override bool OnLoad(AsyncTask task, object userState)
		{
			this.ListClear();
			NotesContent content = this.owner.Device.FileManager.LoadPList<NotesContent>(NotesListName);
			if (content != null && content.Folders != null)
			{
				foreach (NoteFolderRecord folderRecord in content.Folders)
				{
					NoteFolder folder = new NoteFolder(this.owner, folderRecord);
					this.ListAdd(folder);
					if (folder.Id > this.maxId)
						this.maxId = folder.Id;
					// Each note is accepted after it is added, and the folder after all its notes,
					// so a freshly loaded tree has no pending changes.
					foreach (NoteItemRecord noteRecord in folderRecord.Items)
					{
						NoteItem note = new NoteItem(folder, noteRecord);
						folder.Items.ListAdd(note);
						note.AcceptChanges();
					}
					folder.AcceptChanges();
				}
			}
			return true;
		}

		#endregion
	}

	/// <summary>
	/// A single note stored in its record. Its FolderId is not stored but read from the owning
	/// folder.
	/// </summary>
	class NoteItem : DataItem<NoteItemRecord>, INoteItem
	{
		private NoteFolder owner;
		private NoteAttachmentList attachments;

		/// <summary>
		/// Takes the next id from the maxId reached through the folder's NotesManager, so note ids
		/// do not depend on the folder. It stamps the added and modified times with the same local
		/// time.
		/// </summary>
		public NoteItem(NoteFolder owner, string title, string content)
		{
			this.owner = owner;
			this.Record.Id = ++owner.Owner.maxId;
			this.attachments = new NoteAttachmentList(this);
			this.Record.Title = title;
			this.Record.Content = content;
			this.Record.AddedTime = this.Record.ModifiedTime = DateTime.Now;
		}

		/// <summary>
		/// Raises the shared note counter past a loaded id so new notes cannot reuse it, then
		/// rebuilds and accepts the attachments held in the record.
		/// </summary>
		public NoteItem(NoteFolder owner, NoteItemRecord record)
			: base(record)
		{
			this.owner = owner;
			if (record.Id > owner.Owner.maxId)
				owner.Owner.maxId = record.Id;
			this.attachments = new NoteAttachmentList(this);
			if (record.Attachments != null)
			{
				foreach (NoteAttachmentRecord attachmentRecord in record.Attachments)
				{
					NoteAttachment attachment = new NoteAttachment(this, attachmentRecord);
					this.attachments.ListAdd(attachment);
					attachment.AcceptChanges();
				}
			}

		}

		#region IMobileItemSync Members

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			return new DummyAsyncTask(false, completed, userState);
		}

		#endregion
		#region IAssignable<INoteItem> Members

		/// <summary>
		/// Copies the text and time fields. Id, Encryption and attachments are left as they are.
		/// </summary>
		public void Assign(object src)
		{
			INoteItem source = src as INoteItem;
			if (source != null)
			{
				Title = source.Title;
				Author = source.Author;
				Content = source.Content;
				AddedTime = source.AddedTime;
				ModifiedTime = source.ModifiedTime;
				Summary = source.Summary;
			}
		}
		#endregion

		public NoteFolder Owner
		{
			get
			{
				return this.owner;
			}
		}

		public DateTime AddedTime
		{
			get
			{
				return this.Record.AddedTime;
			}
			set { this.Record.AddedTime = value; }
		}


		public DateTime ModifiedTime
		{
			get
			{
				return this.Record.ModifiedTime;
			}
			set { this.Record.ModifiedTime = value; }
		}

		public string Author
		{
			get { return this.Record.Author; }
			set { this.Record.Author = value; }
		}

		public string Summary
		{
			get { return this.Record.Summary; }
			set { this.Record.Summary = value; }
		}

		public string Title
		{
			get { return this.Record.Title; }
			set { this.Record.Title = value; }
		}

		public string Content
		{
			get { return this.Record.Content; }
			set { this.Record.Content = value; }
		}

		public bool Encryption
		{
			get { return this.Record.Encryption; }
			set { this.Record.Encryption = value; }
		}


		public int FolderId
		{
			get
			{
				return this.owner.Id;
			}
		}

		INoteAttachmentList INoteItem.Attachments
		{
			get { return this.Attachments; }
		}

		public NoteAttachmentList Attachments
		{
			get { return this.attachments; }
		}

		#region IIdKeyDataItem Members

		public int Id
		{
			get
			{
				return this.Record.Id;
			}
			set
			{
				this.Record.Id = value;
			}
		}

		#endregion
	}

	class NoteItemList : DataItemList<NoteItem, INoteItem>, INoteItemList
	{
		private NoteFolder owner;

		public NoteItemList(NoteFolder owner)
		{
			this.owner = owner;
		}

		#region INoteItemList Members

		public INoteItem Add(string title, string content)
		{
			NoteItem item = new NoteItem(this.owner, title, content);
			this.Add(item);
			return item;
		}

		public INoteItem Find(int id)
		{
			foreach (INoteItem note in this)
			{
				if (note.Id == id)
					return note;
			}
			return null;
		}

		#endregion

		#region INoteContainer Members

		public int FolderId
		{
			get { return this.owner.Id; }
		}

		#endregion
	}

	/// <summary>
	/// A file attachment of one note. It reaches the device file manager through the chain note →
	/// folder → NotesManager.
	/// </summary>
	class NoteAttachment : FileMedia<NoteAttachmentRecord>, INoteAttachment
	{
		private static readonly string basicPath = "NoteAttachments";
		private NoteItem owner;

		public NoteAttachment(NoteItem owner, NoteAttachmentRecord record)
			: base(record)
		{
			this.owner = owner;
		}

		/// <summary>
		/// A non-empty name gets the path NoteAttachments/&lt;32 hex digits of a new
		/// Guid&gt;/&lt;record FileName&gt;, so attachments with the same name do not collide. A
		/// null or empty name leaves Path unset.
		/// </summary>
		public NoteAttachment(NoteItem owner, string fileName)
			: base(fileName)
		{
			this.owner = owner;
			if (!String.IsNullOrEmpty(fileName))
				Record.Path = UnixPath.Combine(basicPath, Guid.NewGuid().ToString("N"), Record.FileName);
		}


		public int Id
		{
			get
			{
				return this.Record.Id;
			}
			set
			{
				this.Record.Id = value;
			}
		}
		public int ParentId
		{
			get
			{
				return this.Record.ParentId;
			}
			set
			{
				this.Record.ParentId = value;
			}
		}

		public override FileManager FileManager
		{
			get { return this.owner.Owner.Owner.Device.FileManager; }
		}
	}

	/// <summary>
	/// Holds one note's attachments. They are loaded by the NoteItem constructor and saved within
	/// NoteFolderList.OnSave, so this list's own load and save report success without any I/O.
	/// </summary>
	class NoteAttachmentList : ReadWriteSyncItemList<NoteAttachment, INoteAttachment>, INoteAttachmentList
	{
		private NoteItem owner;
		private int maxId;

		public NoteAttachmentList(NoteItem owner)
		{
			this.owner = owner;
		}


		#region IMediaListSync Members

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			return true;
		}

		protected override bool OnSave(AsyncTask task, object userState)
		{
			return true;
		}

		#endregion


		#region INoteAttachmentList Members

		public INoteAttachment Add(string fileName)
		{
			NoteAttachment item = new NoteAttachment(this.owner, fileName);
			// The id counts up only within this note's list, above every id already in it.
			foreach (NoteAttachment attach in this)
			{
				if (attach.Id > maxId)
					maxId = attach.Id;
			}
			item.Id = ++maxId;
			this.Add(item);
			return item;
		}

		/// <summary>
		/// Linear scan that returns null when no attachment has the id.
		/// </summary>
		public INoteAttachment Find(int id)
		{
			foreach (NoteAttachment attach in this)
			{
				if (attach.Id == id)
					return attach;
			}
			return null;
		}

		#endregion
	}
}
