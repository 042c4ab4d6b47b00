/*
 * Keeps the notes tree of folders, items and attachments, each backed by a record object, and
 * writes it into the device transfer folder. NoteFolderList.OnSave copies the live tree into
 * nested records and serializes them as a plist. It then writes a flat XML export with one node
 * per note, whose content string joins text pieces and attachment paths. New ids come from
 * counters raised by every id seen, either loaded or added. Loading reads nothing: it empties the
 * list and deletes the files and attachment folder that earlier saves wrote.
 */
using System;
using System.IO;
using ZALRELIN.Device.Android.Serialization;
using ZALRELIN.Device.Android.Protocols;
using System.Collections.Generic;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Text;
using System.Xml;

namespace ZALRELIN.Device.Android
{
    internal class NoteFolderList : ReadWriteSyncItemList<NoteFolder, INoteFolder>, INoteFolderList
    {
        private const string NotesListName = "Notes.list";
        private const string HWNotesListName = "Notes.xml";
        private NotesManager owner;
        /// <summary>
        /// Highest folder id seen so far; new folders get the next value.
        /// </summary>
        private int maxId;

        public NoteFolderList(NotesManager owner)
        {
            this.owner = owner;
        }
    
        /// <summary>
        /// Any folder passed here raises maxId to its id if larger, so loaded ids are never given
        /// out again.
        /// </summary>
        protected override void OnAddItem(NoteFolder item)
        {
 	        base.OnAddItem(item);
            if (item.Id > maxId)
                maxId = item.Id;
        }

        /// <summary>
        /// The id is set after Add, from ++maxId. Example: folders with ids 3 and 7 give maxId 7,
        /// so the new folder gets 8.
        /// </summary>
        public INoteFolder Add(string folderName)
        {
            NoteFolder folder = new NoteFolder(owner, folderName);
            this.Add(folder);
            folder.Id = ++maxId;
            return folder;
        }

        /// <summary>
        /// Linear scan returning the first folder with this id, or null.
        /// </summary>
        public INoteFolder Find(int id)
        {
            foreach (var folder in this)
            {
                if (folder.Id == id)
                    return folder;
            }
            return null;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            NotesContent ncontent = new NotesContent();
            // The live objects hold their children in lists, so each folder record gets its item
            // records, and each item record gets its attachment records, before serializing.
            ncontent.Folders = GetRecords<NoteFolderRecord>();
            foreach (var folder in this)
            {
                var fr = folder.Record;
                fr.Items = folder.Items.GetRecords<NoteItemRecord>();
                foreach (var item in folder.Items)
                {
                    var ir = item.Record;
                    ir.Attachments = item.Attachments.GetRecords<NoteAttachmentRecord>();
                }
            }            
            bool result = owner.Device.FileManager.SavePList(NotesListFilePath, ncontent.GetType(), ncontent);
            // Changes are accepted at all three levels only if the plist was written; on failure
            // they stay pending for the next save.
            if (result)
            {
                this.AcceptChanges();
                foreach (var folder in this)
                {
                    folder.Items.AcceptChanges();
                    foreach (var item in folder.Items)
                    {
                        item.Attachments.AcceptChanges();
                    }
                }
            }
            // The XML export is written whatever the plist result was, and the method returns only
            // the plist result.
            SaveToHWXml();

            return result;
        }

        /// <summary>
        /// Puts every item of every folder under one memo element, dropping the folder level. It
        /// creates the target directory through the device file manager if it is missing. Any
        /// exception from XmlDocument.Save propagates.
        /// </summary>
        private bool SaveToHWXml()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode newNode = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            xmlDoc.AppendChild(newNode);
            XmlElement memoNode = xmlDoc.CreateElement("memo");
            foreach (var folder in this)
            {
                foreach (var item in folder.Items)
                {
                    XmlElement newChild = InserNode(item, xmlDoc);
                    memoNode.AppendChild(newChild);
                }
            }
            xmlDoc.AppendChild(memoNode);
            string fileName = HWNotesListFilePath;
            string directoryName = Path.GetDirectoryName(fileName);
            if (!owner.Device.FileManager.Exists(directoryName))
            {
                owner.Device.FileManager.CreateDirectory(directoryName);
            }
            xmlDoc.Save(fileName);
            return true;
        }

        private XmlElement InserNode(NoteItem item, XmlDocument xmlDoc)
        {
            XmlElement nodeItem = xmlDoc.CreateElement("node");
            nodeItem.AppendChild(GetXmlNode(xmlDoc, "title", item.Title));
            // Times use a 24-hour year-month-day pattern with seconds.
            nodeItem.AppendChild(GetXmlNode(xmlDoc, "create-time", item.CurrentRecord.AddedTime.ToString(DateFormat)));
            nodeItem.AppendChild(GetXmlNode(xmlDoc, "modify-time", item.CurrentRecord.ModifiedTime.ToString(DateFormat)));
            nodeItem.AppendChild(GetXmlNode(xmlDoc, "content", GetNoteItemContent(item)));
            return nodeItem;
        }

        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private const string NoteTxtLabel = "Text|";
        private const string NoteSplitLabel = "<>><><<<";
        private const string NoteAttachmentLabel = "Attachment|";
        /// <summary>
        /// Splits the text at each separator character and pairs each piece with the next
        /// attachment in list order. Each segment gets the split label plus Text| or Attachment|.
        /// Example: content "Hello", separator, "World" with one existing non-empty file P gives
        /// Text|Hello, Attachment|P, Text|World, joined by the split label. The leading label is
        /// removed at the end.
        /// </summary>
        private string GetNoteItemContent(NoteItem item)
        {
            bool hasContent = true;
            StringBuilder sb = new StringBuilder();
            string[] contents = item.Content.Split(new string[] { "￼" }, StringSplitOptions.None);
            for (int i = 0, j = 0; i < contents.Length; i++)
            {
                string content = contents[i];
                if (!string.IsNullOrEmpty(content))
                {
                    // Text is only given a new label after an attachment was written, or at the
                    // very start. Text that follows a skipped attachment is appended to the
                    // previous text part with no label; an empty piece leaves the flag as it is.
                    if (hasContent)
                    {
                        sb.Append(NoteSplitLabel);
                        sb.Append(NoteTxtLabel);
                    }
                    sb.Append(content);
                    hasContent = false;
                }
                // Each piece uses at most one attachment or one gallery group; attachments left
                // over after the last piece are not written.
                if (j < item.Attachments.Count)
                {
                    INoteAttachment attachment = item.Attachments[j];
                    j++;
                    if (attachment.MimeType.Contains("com.apple.notes.gallery"))
                    {
                        // The gallery's children follow it with ParentId above zero. The loop
                        // stops on the first attachment that has none and leaves j pointing at it,
                        // so the next piece uses it.
                        for (; j < item.Attachments.Count; j++)
                        {
                            attachment = item.Attachments[j];
                            if (attachment.ParentId <= 0)
                                break;
                            // Only files that exist locally with non-zero length are written; a
                            // skipped file does not set hasContent.
                            if (!string.IsNullOrEmpty(attachment.Path) && File.Exists(attachment.Path) && new FileInfo(attachment.Path).Length > 0)
                            {
                                hasContent = true;
                                sb.Append(NoteSplitLabel);
                                sb.Append(NoteAttachmentLabel);
                                sb.Append(attachment.Path);
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(attachment.Path) && File.Exists(attachment.Path) && new FileInfo(attachment.Path).Length > 0)
                        {
                            hasContent = true;
                            sb.Append(NoteSplitLabel);
                            sb.Append(NoteAttachmentLabel);
                            sb.Append(attachment.Path);
                        }
                    }
                }
            }
            // Every segment starts with the split label, so removing one label length from the
            // front leaves the first Text| or Attachment|. With nothing written, the result is
            // empty.
            if (sb.Length > 0)
                sb.Remove(0, NoteSplitLabel.Length);
            return sb.ToString();
        }

        private XmlElement GetXmlNode(XmlDocument xmlDoc,string name, string value)
        {
            XmlElement node = xmlDoc.CreateElement(name);
            node.InnerText=value;
            return node;
        }

        /// <summary>
        /// Reads nothing from disk. It empties the list and deletes the plist, the Notes folder
        /// with the attachment copies under it, and the XML file, so a later save starts from
        /// scratch.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            this.ListClear();
            if (File.Exists(NotesListFilePath))
                File.Delete(NotesListFilePath);
            string attachmentRootPath= UnixPath.Combine(owner.Device.SDCardRootTransfer, "Notes");
            if (Directory.Exists(attachmentRootPath))
                Directory.Delete(attachmentRootPath, true);
            if (File.Exists(HWNotesListFilePath))
                File.Delete(HWNotesListFilePath);
            return true;
        }

        private string NotesListFilePath
        {
            get { return UnixPath.Combine(owner.Device.SDCardRootTransfer, NotesListName); }
        }

        private string HWNotesListFilePath
        {
            get { return UnixPath.Combine(owner.Device.SDCardRootTransfer, HWNotesListName); }
        }
    }

    internal class NoteItem : DataItem<NoteItemRecord>, INoteItem
    {
        private NoteFolder owner;
        private NoteAttachmentList attachments;

        /// <summary>
        /// New notes take the next id from the counter reached through the folder's Owner, and the
        /// added and modified times share one DateTime.Now value.
        /// </summary>
        public NoteItem(NoteFolder owner, string title, string content) 
        {            
            this.owner = owner;
            Record.Id = ++owner.Owner.maxId;
            attachments = new NoteAttachmentList(this);
            this.Record.Title = title;
            this.Record.Content = content;
            this.Record.AddedTime = this.Record.ModifiedTime = DateTime.Now;
        }

        /// <summary>
        /// Raises that same counter to the loaded id so new notes get higher ids. It then wraps
        /// each attachment record and accepts its changes right away.
        /// </summary>
        public NoteItem(NoteFolder owner, NoteItemRecord record)
            : base(record)
        {
            this.owner = owner;
            if (record.Id > owner.Owner.maxId)
                owner.Owner.maxId = record.Id;
            attachments = new NoteAttachmentList(this);
            if (record.Attachments != null)
            {
                foreach (var ar in record.Attachments)
                {
                    NoteAttachment item = new NoteAttachment(this, ar);
                    attachments.ListAdd(item);
                    item.AcceptChanges();
                }
            }
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, completed, userState);
        }

        /// <summary>
        /// Copies only the six text and time fields from an INoteItem. Id, Encryption and
        /// attachments are kept, and any other source is ignored.
        /// </summary>
        public void Assign(object src)
        {
            INoteItem item = src as INoteItem;
            if (item != null)
            {
                this.Title = item.Title;
                this.Author = item.Author;
                this.Content = item.Content;
                this.AddedTime = item.AddedTime;
                this.ModifiedTime = item.ModifiedTime;
                this.Summary = item.Summary;
            }
        }

        public NoteFolder Owner
        {
            get { return owner; }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
            set { Record.AddedTime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
            set { Record.ModifiedTime = value; }
        }

        public string Author
        {
            get { return Record.Author; }
            set { Record.Author = value; }
        }

        public string Summary
        {
            get { return Record.Summary; }
            set { Record.Summary = value; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public string Content
        {
            get { return Record.Content; }
            set { Record.Content = value; }
        }

        public bool Encryption
        {
            get { return Record.Encryption; }
            set { Record.Encryption = value; }
        }

        public int FolderId
        {
            get { return owner.Id; }
        }

        INoteAttachmentList INoteItem.Attachments
        {
            get { return attachments; }
        }
        public NoteAttachmentList Attachments
        {
            get { return attachments; }
        }

        #region IIntIdKeyDataItem 成员

        public int Id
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

        #endregion
    }

    internal class NoteItemList : DataItemList<NoteItem, INoteItem>, INoteItemList
    {
        private NoteFolder owner;

        public NoteItemList(NoteFolder owner)
        {
            this.owner = owner;
        }

        public INoteItem Add(string title, string content)
        {
            NoteItem item = new NoteItem(owner, title, content);
            this.Add(item);
            return item;
        }

        public INoteItem Find(int id)
        {
            foreach (var item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

        public int FolderId
        {
            get { return owner.Id; }
        }
    }

    internal class NoteAttachment : FileMedia<NoteAttachmentRecord>, INoteAttachment
    {
        private NoteItem owner;
        public NoteAttachment(NoteItem owner, NoteAttachmentRecord record)
            : base(record)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The random 32-hex-digit folder between Notes/Attachments and the file name keeps two
        /// attachments with the same name apart. With an empty name, no path is set here.
        /// </summary>
        public NoteAttachment(NoteItem owner, string fileName)
            : base(fileName)
        {
            this.owner = owner;
            if (!string.IsNullOrEmpty(fileName))
                this.Record.Path = UnixPath.Combine(owner.Owner.Owner.Device.SDCardRootTransfer, "Notes/Attachments", Guid.NewGuid().ToString("N"), Record.FileName);
        }

        /// <summary>
        /// Table and gallery entries from a device source have no file to copy, so they report
        /// success at once. Everything else is copied to LocalPath through the owning device's
        /// FileManager.
        /// </summary>
        protected override IAsyncTask DoPut(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            DeviceFileProvider dsource = source as DeviceFileProvider;
            if (dsource != null)
            {
                if (dsource.MimeType.Contains("com.apple.notes.table") || dsource.MimeType.Contains("com.apple.notes.gallery"))
                    return new DummyAsyncTask(true, completed, userState);
            }
	        return FileManager.PutFile(LocalPath, source, completed, userState);
        }

        /// <summary>
        /// ParentId and MimeType are copied too, because the XML export uses them to group gallery
        /// children under their gallery.
        /// </summary>
        public override void Assign(object source)
        {
         	base.Assign(source);
            INoteAttachment attachment = source as INoteAttachment;
            if (attachment != null)
            {
                Record.ParentId = attachment.ParentId;
                Record.MimeType = attachment.MimeType;
            }
        }

        public int Id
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

        public int ParentId
        {
            get
            {
                return Record.ParentId;
            }
            set
            {
                Record.ParentId = value;
            }
        }

        /// <summary>
        /// Resolved through item, folder and the folder's Owner to the device's file manager.
        /// </summary>
        public override FileManager  FileManager
        {
            get { return owner.Owner.Owner.Device.FileManager; }
        }
    }

    internal class NoteAttachmentList : ReadWriteSyncItemList<NoteAttachment, INoteAttachment>, INoteAttachmentList
    {
        private NoteItem owner;
        /// <summary>
        /// Counter for this item only: it starts at 0 and rises only in Add below.
        /// </summary>
        private int maxId;

        public NoteAttachmentList(NoteItem owner)
        {
            this.owner = owner;
        }
    
        /// <summary>
        /// Attachments are stored inside the folder list's plist, so this list has nothing of its
        /// own to load or save.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            return true;
        }

        /// <summary>
        /// Unlike NoteFolderList.Add, the id is set before Add: 1, 2, 3 in the order of calls on
        /// this list.
        /// </summary>
        public INoteAttachment Add(string fileName)
        {
            NoteAttachment attachment = new NoteAttachment(owner, fileName);
            attachment.Id= ++maxId;
            this.Add(attachment);
            return attachment;
        }

        public INoteAttachment Find(int id)
        {
            foreach (var attachment in this)
            {
                if (attachment.Id == id)
                    return attachment;
            }
            return null;
        }
    }
}
