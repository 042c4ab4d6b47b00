using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public interface INoteItem : IDataItem, IIntIdKeyDataItem, IMobileAssignable
	{
		DateTime AddedTime { get; set; }
		INoteAttachmentList Attachments { get; }
		string Author { get; set; }
		string Content { get; set; }
		bool Encryption { get; set; }
		int FolderId { get; }
		DateTime ModifiedTime { get; set; }
		string Summary { get; set; }
		string Title { get; set; }
	}

	public interface INoteItemList : IList<INoteItem>
	{
		int FolderId { get; }
		INoteItem Add(string title, string content);
		INoteItem Find(int id);
	}

	public interface INoteFolder : IDataItem, IBaseFolder, IMobileAssignable
	{
		int Id { get; set; }
		MediaAttributes Attributes { get; }
		INoteItemList Items { get; }
		MediaFolderKind Kind { get; set; }
		int ParentId { get; set; }
		string Title { get; set; }
		MediaFolderCategory Category { get; }
	}

	public interface INoteFolderList : IList<INoteFolder>
	{
		INoteFolder Add(string folderName);
		INoteFolder Find(int id);
	}

	public interface INotesManager : IMobileReadSync, IMobileResManager, IMobilePrepareSaveSync
	{
		INoteFolderList Folders { get; }
		IStatItem StatItem { get; }
		IAsyncTask ClearAll(SyncCompletedHandler callback, object userState);
		IAsyncTask LoadStat(SyncCompletedHandler completed, object userState);
	}

	public interface INoteAttachment : IFileMedia
	{
		int Id { get; }
		int ParentId { get; set; }
		string MimeType { get; }
	}

	public interface INoteAttachmentList : IList<INoteAttachment>
	{
		INoteAttachment Add(string fileName);
		INoteAttachment Find(int id);
	}
}
