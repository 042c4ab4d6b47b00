using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public interface IAppManager : IMobileResManager
	{
		IAppItemList Applications { get; }
		bool IsAllowUnMarketInstall { get; }
		string[] SupportFileExtensions { get; }
		IAsyncTask ClearAll(SyncCompletedHandler completed, object userState);
	}

	public interface IAppItemList : IList<IDeviceAppItem>, ICollection, IMobileSync
	{
		new int Count { get; }
		IDeviceAppItem Add(string fileName);
		IDeviceAppItem Find(string packageName);
		bool IsInstalled(IFileProvider source);
	}

	public interface IDeviceAppItem : IDataItem, IIntIdKeyDataItem, IFileMedia
	{
		AppAttributes AppAttributes { get; }
		long CacheSize { get; }
		string DataPath { get; }
		long DataSize { get; }
		string DisplayName { get; }
		bool HasAppdatas { get; }
		bool IsBoot { get; set; }
		bool IsSystem { get; }
		long Memory { get; }
		string PackageName { get; }
		string Version { get; }
		int VersionCode { get; }
		IDictionary<string, string> Permissions { get; }
		IAsyncTask ClearAppdata(SyncCompletedHandler completed, object userState);
		IAsyncTask Put(IFileProvider source, AppInstallMedia installMedia, AppInstallOptions options, SyncCompletedHandler completed, object userState);
	}

	public interface IAppListManager : IMobileReadSync, IMobileResManager, IMobilePrepareSaveSync
	{
		IAppListItemList AppList { get; }
		IAppItemList Applications { get; }
		bool IsAllowUnMarketInstall { get; }
		IAsyncTask ClearAll(SyncCompletedHandler callback, object userState);
	}

	public interface IAppListItem : IDataItem
	{
		string Name { get; set; }
		string Version { get; }
	}

	public interface IAppListItemList : IList<IAppListItem>
	{
		IAppListItem Add(string id, string name, string version);
		IAppListItem Find(string id);
	}

	public interface IAppDataItem : IDataItem, IFileMedia
	{
		string Directory { get; }
	}

	public interface IAppDataItemList : IList<IAppDataItem>, IMobileWriteSync
	{
		IAppDataItem Add(string directory, string fullName, StoreMedium storeMedium);
	}

	public interface IAppDataAppItem : IDeviceAppItem
	{
		IAppDataItemList Appdatas { get; }
		MediaAttributes Attributes { get; }
		string MimeType { get; }
		IAsyncTask SetThumbnail(IFileProvider sourceStream, SyncCompletedHandler completed, object userState);
	}

	public interface IAppDocumentManager : IMobileReadSync, IMobileResManager
	{
		IAppDocumentList Apps { get; }
		string[] SupportFileExtensions { get; }
	}

	public interface IAppDocumentItem : IDataItem
	{
		string AppId { get; }
		string AppName { get; }
		IAppDocumentFileList Documents { get; }
		string RootPath { get; }
		string SandBoxName { get; }
	}

	public interface IAppDocumentList : IList<IAppDocumentItem>, IMobileSync
	{
		IAppDocumentItem Add(string appId, string appName, string sandboxName);
		IAppDocumentItem Find(string appId);
	}

	public interface IAppDocumentFile : IFileMedia
	{
		IAppDocumentItem Owner { get; }
		string RemotePath { get; }
	}

	public interface IAppDocumentFileList : IList<IAppDocumentFile>
	{
		IAppDocumentFile AddFile(string fileName);
		IAppDocumentFile Find(string path);
	}

	public interface IAppDocumentDomain : IAppDocumentItem
	{
		string AppId { get; }
		string AppName { get; }
		string RootPath { get; }
		string SandBoxName { get; }
		string DomainName { get; }
		IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState);
	}

	public interface IAppDocumentDomainList : IList<IAppDocumentDomain>, IMobileListSync
	{
		void RejectChanges();
		IAppDocumentDomain AddFile(string domain);
		IAppDocumentDomain Find(string domain);
	}
}
