/*
 * Declares a disposable notes store that is read as a hierarchy: folders from GetFolders, notes
 * per folder, attachments per note, and thumbnails per attachment record. Folders, notes and
 * attachments each have their own Update method.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Connection;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    public interface INotesDB : IDisposable
    {
        bool Exists { get; }
        int GetNotesCount();
        int GetNotesAttachmentsCount();
        IList<BaseIOSNoteAttachmentRecord> GetAttachments(INoteItem item);
        IList<BaseIOSNoteAttachmentThumbnailRecord> GetThumbnails(BaseIOSNoteAttachmentRecord item);
        IList<BaseIOSNoteFolderRecord> GetFolders();
        IList<BaseNoteRecord> GetItems(INoteFolder folder);
        int UpdateFolder(INoteFolder folder);
        int UpdateItem(INoteItem item);
        int UpdateAttachment(BaseIOSNoteAttachment<BaseIOSNoteAttachmentRecord> attachment);
        int ClearAll();
        void Commit();
        /// <summary>
        /// Returns the largest primary key as an int.
        /// </summary>
        int GetMaxPK();
    }
}
