using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public interface IBookmark : IDataItem, IIntIdKeyDataItem
	{
		string Title { get; }
		string Url { get; }
		BookmarkType Type { get; }
		BookmarkSpecialType SpecialType { get; set; }
		BookmarkKind Kind { get; set; }
		int ChildrenCount { get; set; }
		int Position { get; set; }
		bool Read { get; set; }
		/// <summary>
		/// The id of the folder holding the bookmark; 0 at the top.
		/// </summary>
		int ParentId { get; set; }
	}

	public interface IBookmarkList : IList<IBookmark>, IMobileListSync
	{
		void RejectChanges();
		IBookmark Add(string title, string url, int parentId, BookmarkType type);
		IBookmark Find(int id);
	}

	public interface IBrowserMarkManager : IMobileResManager, IMobilePrepareSaveSync
	{
		IBookmarkList Bookmarks { get; }
		IAsyncTask ClearAll(SyncCompletedHandler completed, object userState);
	}

	public interface IBrowserHistory : IDataItem, IIntIdKeyDataItem, IMobileItemSync
	{
		bool LoadSuccessful { get; set; }
		string Title { get; set; }
		string Url { get; set; }
		DateTime VisitTime { get; set; }
		int VisitCount { get; }
	}

	public interface IBrowserHistoryList : IList<IBrowserHistory>, IMobileListSync
	{
		void RejectChanges();
		IBrowserHistory Add(string title, string url, DateTime visitTime);
		IBrowserHistory Find(int id);
	}

	public interface IBrowserHistoryManager : IMobileResManager, IMobilePrepareSaveSync
	{
		IBrowserHistoryList Histories { get; }
		IStatItem StatItem { get; }
		IAsyncTask ClearAll(SyncCompletedHandler callback, object userState);
		IAsyncTask LoadStat(SyncCompletedHandler completed, object userState);
	}

	public interface IFavoriteFolder : IDataItem, IObjectIdKeyDataItem
	{
		string Title { get; }
		object CoverMediaId { get; set; }
		object DefaultFolderId { get; set; }
		FavoriteSubClass SubClass { get; }
		IFavoriteItems Items { get; }
		IAsyncTask SetThumbnail(IFileProvider provider, SyncCompletedHandler completed, object userState);
	}

	public interface IFavoriteFolders : IList<IFavoriteFolder>, IDataItemList, IMobileWriteSync
	{
		new int Count { get; }
		new int SyncVersion { get; }
		IFavoriteFolder Add(object defaultFolderId, FavoriteSubClass subClass, string name);
		IFavoriteFolder Add(object defaultFolderId, string name);
		IFavoriteFolder Find(object id);
	}

	public interface IFavoriteItem : IDataItem, IObjectIdKeyDataItem
	{
		IMediaFolder Folder { get; set; }
		object FolderId { get; set; }
		IMedia Media { get; set; }
		object MediaId { get; set; }
		int Order { get; set; }
	}

	public interface IFavoriteItems : IList<IFavoriteItem>
	{
		IFavoriteItem Add(object folderId, object photoId);
		IFavoriteItem FindById(object id);
		bool RemoveById(object id);
	}
}
