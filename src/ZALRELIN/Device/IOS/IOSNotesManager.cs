using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The device's notes (iOS 9 and later: NoteStore.sqlite of the notes app group, through
    /// NotesDB9), by folder, with their attachments taken from the backup. Added folders and
    /// added and removed notes (their text) are written into the backed-up store and restored to
    /// the device on Save; clearing removes the notes.
    /// </summary>
    internal class IOSNotesManager : IOSWritableContentManager, INotesManager
    {
        internal const string NotesGroupDomain = "AppDomainGroup-group.com.apple.notes";
        private const string NoteStorePath = "NoteStore.sqlite";
        private readonly FolderList folders;

        public IOSNotesManager(IOSDevice device)
            : base(device)
        {
            this.folders = new FolderList(this);
        }

        protected override CustomContentTypes ContentTypes
        {
            get { return CustomContentTypes.Notes; }
        }

        public INoteFolderList Folders
        {
            get { return this.folders; }
        }

        protected override bool OnSave(AsyncTask task, ICollection<KeyValuePair<string, string>> files)
        {
            bool changed = this.folders.HasChanges;
            foreach (Folder folder in this.folders)
            {
                changed |= folder.NoteItems.HasChanges;
            }
            if (!changed)
            {
                return true;
            }
            string dbPath = this.GetDBFile(NotesGroupDomain, NoteStorePath);
            if (dbPath == null)
            {
                task.ErrorText = "The device has no notes store.";
                return false;
            }
            using (NotesDB9 db = new NotesDB9(dbPath, this.IOSVersion, false))
            {
                foreach (Folder folder in this.folders.GetChanges())
                {
                    if (folder.ItemState == DataItemState.New)
                    {
                        folder.Id = db.GetMaxPK() + 1;
                    }
                    db.UpdateFolder(folder);
                }
                foreach (Folder folder in this.folders)
                {
                    foreach (NoteItem note in folder.NoteItems.GetChanges())
                    {
                        if (task.IsCancelled)
                        {
                            return false;
                        }
                        if (note.ItemState == DataItemState.New)
                        {
                            note.FolderId = folder.Id;
                            note.Record.id = db.GetMaxPK() + 1;
                            note.Title = note.Title ?? string.Empty;
                            note.Content = note.Content ?? string.Empty;
                        }
                        db.UpdateItem(note);
                    }
                }
                db.Commit();
            }
            files.Add(new KeyValuePair<string, string>(NotesGroupDomain, NoteStorePath));
            return true;
        }

        protected override void OnClear()
        {
            foreach (Folder folder in this.folders)
            {
                folder.NoteItems.Clear();
            }
        }

        /// <summary>
        /// The written store gives the new folders' and notes' places: it is read again.
        /// </summary>
        protected override void OnAccepted()
        {
            this.OnLoad(null);
        }

        protected override bool OnLoad(AsyncTask task)
        {
            List<Folder> folderItems = new List<Folder>();
            int count = 0;
            string dbPath = this.GetDBFile(NotesGroupDomain, NoteStorePath);
            if (dbPath == null && this.IOSVersion.Major < 9)
            {
                Loger.WriteLine("iOS notes before iOS 9 (notes.sqlite) are not read.", LogLevel.Error);
                return false;
            }
            if (dbPath != null)
            {
                using (NotesDB9 db = new NotesDB9(dbPath, this.IOSVersion, false))
                {
                    if (!db.Exists)
                    {
                        return false;
                    }
                    foreach (BaseIOSNoteFolderRecord record in db.GetFolders())
                    {
                        if (record.isdelete)
                        {
                            continue;
                        }
                        Folder folder = new Folder(this, record);
                        List<NoteItem> notes = new List<NoteItem>();
                        foreach (BaseNoteRecord noteRecord in db.GetItems(folder))
                        {
                            if (task != null && task.IsCancelled)
                            {
                                return false;
                            }
                            NoteItem note = new NoteItem(record.id, noteRecord);
                            foreach (BaseIOSNoteAttachmentRecord attachment in db.GetAttachments(note))
                            {
                                note.AttachmentItems.AddRecord(new NoteAttachment(this, attachment));
                            }
                            note.AttachmentItems.AcceptChanges();
                            notes.Add(note);
                        }
                        folder.NoteItems.Reload(notes);
                        count += notes.Count;
                        folderItems.Add(folder);
                    }
                }
            }
            this.folders.Reload(folderItems);
            this.statItem.Set(count, 0);
            return true;
        }

        /// <summary>
        /// The backed-up copy of an attachment file, or null.
        /// </summary>
        internal string GetAttachmentFile(BaseIOSNoteAttachmentRecord record)
        {
            string path = record.Path;
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(record.FileName))
            {
                path = UnixPath.Combine(record.folder ?? string.Empty, record.FileName);
            }
            return string.IsNullOrEmpty(path) ? null : this.GetDBFile(NotesGroupDomain, path.TrimStart('/'));
        }

        internal class Folder : DataItem<BaseIOSNoteFolderRecord>, INoteFolder
        {
            private readonly NoteList items;

            public Folder(IOSNotesManager owner, BaseIOSNoteFolderRecord record)
                : base(record)
            {
                this.items = new NoteList(this);
            }

            internal NoteList NoteItems
            {
                get { return this.items; }
            }

            public int Id { get { return this.Record.id; } set { this.Record.id = value; } }
            public MediaAttributes Attributes { get { return MediaAttributes.None; } }
            public INoteItemList Items { get { return this.items; } }
            public MediaFolderKind Kind { get { return this.Record.kind; } set { this.Record.kind = value; } }
            public int ParentId { get { return this.Record.parentid; } set { this.Record.parentid = value; } }
            public string Title { get { return this.Record.title; } set { this.Record.title = value; } }
            public MediaFolderCategory Category { get { return this.Record.category; } }
        }

        internal class FolderList : IOSItemList<Folder, INoteFolder>, INoteFolderList
        {
            private readonly IOSNotesManager owner;

            public FolderList(IOSNotesManager owner)
                : base(owner)
            {
                this.owner = owner;
            }

            public INoteFolder Add(string folderName)
            {
                BaseIOSNoteFolderRecord record = new BaseIOSNoteFolderRecord();
                record.title = folderName;
                record.kind = MediaFolderKind.Note;
                Folder folder = new Folder(this.owner, record);
                this.Add(folder);
                return folder;
            }

            /// <summary>
            /// The folder with the id (a folder is not an int-keyed item, so the list's Find does
            /// not know it).
            /// </summary>
            INoteFolder INoteFolderList.Find(int id)
            {
                foreach (Folder folder in this)
                {
                    if (folder.Id == id)
                    {
                        return folder;
                    }
                }
                return null;
            }
        }

        internal class NoteItem : DataItem<BaseNoteRecord>, INoteItem
        {
            private int folderId;
            private readonly AttachmentList attachments = new AttachmentList();
            private string author;

            public NoteItem(int folderId, BaseNoteRecord record)
                : base(record)
            {
                this.folderId = folderId;
            }

            internal AttachmentList AttachmentItems
            {
                get { return this.attachments; }
            }

            public int Id { get { return this.Record.id; } }
            public DateTime AddedTime { get { return this.Record.addedTime; } set { this.Record.addedTime = value; } }
            public INoteAttachmentList Attachments { get { return this.attachments; } }
            /// <summary>
            /// The device's notes keep no author.
            /// </summary>
            public string Author { get { return this.author; } set { this.author = value; } }
            public string Content { get { return this.Record.content; } set { this.Record.content = value; } }
            public bool Encryption { get { return this.Record.encryption; } set { this.Record.encryption = value; } }
            public int FolderId { get { return this.folderId; } internal set { this.folderId = value; } }
            public DateTime ModifiedTime { get { return this.Record.modifiedTime; } set { this.Record.modifiedTime = value; } }
            public string Summary { get { return this.Record.summary; } set { this.Record.summary = value; } }
            public string Title { get { return this.Record.title; } set { this.Record.title = value; } }

            /// <summary>
            /// Takes the text and times of a note of any device; the note keeps its id and
            /// folder.
            /// </summary>
            public override void Assign(object source)
            {
                INoteItem item = source as INoteItem;
                if (item == null || object.ReferenceEquals(item, this))
                {
                    return;
                }
                this.Title = item.Title;
                this.Content = item.Content;
                this.Summary = item.Summary;
                this.Author = item.Author;
                this.AddedTime = item.AddedTime;
                this.ModifiedTime = item.ModifiedTime;
                this.Encryption = item.Encryption;
                this.OnItemChanged(DataItemAction.Modify);
            }
        }

        internal class NoteList : IOSItemList<NoteItem, INoteItem>, INoteItemList
        {
            private readonly Folder folder;

            public NoteList(Folder folder)
            {
                this.folder = folder;
            }

            public int FolderId
            {
                get { return this.folder.Id; }
            }

            public INoteItem Add(string title, string content)
            {
                BaseNoteRecord record = new BaseNoteRecord();
                record.title = title;
                record.content = content;
                record.addedTime = DateTime.Now;
                record.modifiedTime = record.addedTime;
                NoteItem item = new NoteItem(this.folder.Id, record);
                this.Add(item);
                return item;
            }

            INoteItem INoteItemList.Find(int id)
            {
                return this.Find(id);
            }
        }

        /// <summary>
        /// An attachment of a note; its content is the backed-up file.
        /// </summary>
        internal class NoteAttachment : BaseIOSNoteAttachment<BaseIOSNoteAttachmentRecord>, INoteAttachment
        {
            private readonly IOSNotesManager owner;
            private string localFile;

            public NoteAttachment(IOSNotesManager owner, BaseIOSNoteAttachmentRecord record)
                : base(record)
            {
                this.owner = owner;
            }

            private string LocalFile
            {
                get
                {
                    if (this.localFile == null && this.owner != null)
                    {
                        this.localFile = this.owner.GetAttachmentFile(this.Record);
                    }
                    return this.localFile;
                }
            }

            public int Id { get { return this.Record.id; } }
            public int ParentId { get { return this.Record.parentid; } set { this.Record.parentid = value; } }
            public string Title { get { return this.Record.Title; } set { this.Record.Title = value; } }
            string ITitledObject.Title { get { return this.Record.Title; } }
            public long Size
            {
                get
                {
                    string file = this.LocalFile;
                    return file != null ? new FileInfo(file).Length : 0;
                }
            }
            public DateTime AddedTime
            {
                get
                {
                    string file = this.LocalFile;
                    return file != null ? File.GetCreationTime(file) : DateTime.MinValue;
                }
            }
            public DateTime ModifiedTime
            {
                get
                {
                    string file = this.LocalFile;
                    return file != null ? File.GetLastWriteTime(file) : DateTime.MinValue;
                }
            }
            public string Path { get { return this.Record.Path; } }
            public string FileName { get { return this.Record.FileName; } }
            public string Extension { get { return this.Record.Extension; } }
            public string MimeType { get { return this.Record.MimeType; } }
            public MediaType MediaType { get { return this.Record.MediaType; } }
            public StoreMedium StoreMedium { get { return StoreMedium.Memory; } }

            public Stream Open(FileStreamAccess access, FileOptions options)
            {
                if (access != FileStreamAccess.Read)
                {
                    throw new NotSupportedException(ReadOnlyText);
                }
                string file = this.LocalFile;
                if (file == null)
                {
                    throw new MobileFileNotFoundException(this.Record.FileName);
                }
                return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, options);
            }

            public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
            {
                string file = this.LocalFile;
                if (file == null)
                {
                    return new DummyAsyncTask(false, "The attachment is not in the backup.", completed, userState);
                }
                AsyncTask task = IFileProviderHelper.CopyToAsync(new FileProvider(file), storage, completed, userState);
                task.Start();
                return task;
            }

            public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
            {
                return new DummyAsyncTask(false, ReadOnlyText, completed, userState);
            }
        }

        internal class AttachmentList : DataItemList<NoteAttachment, INoteAttachment>, INoteAttachmentList
        {
            internal void AddRecord(NoteAttachment attachment)
            {
                this.ListAdd(attachment);
            }

            public INoteAttachment Add(string fileName)
            {
                BaseIOSNoteAttachmentRecord record = new BaseIOSNoteAttachmentRecord();
                record.FileName = UnixPath.GetFileName(fileName);
                record.Title = record.FileName;
                record.Extension = UnixPath.GetExtensionWithoutDot(fileName);
                record.Path = fileName;
                NoteAttachment item = new NoteAttachment(null, record);
                this.Add(item);
                return item;
            }

            INoteAttachment INoteAttachmentList.Find(int id)
            {
                return this.Find(id);
            }
        }
    }
}
