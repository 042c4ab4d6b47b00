using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace ZALRELIN.Device
{
	/// <summary>
	/// A file on a phone as a data item: its changes are saved to the phone, and its content is
	/// sent and fetched through the phone's file manager.
	/// </summary>
	public interface IDeviceFileInfo2 : IMutableFileInfo, IDataItem, IMobileItemSync
	{
		IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState);

		IAsyncTask Get(IFileConsumer destination, SyncCompletedHandler completed, object userState);

		/// <summary>
		/// Copies or moves the file on the phone.
		/// </summary>
		IAsyncTask MoveTo(string destFileName, bool copy, SyncCompletedHandler completed, object userState);

		IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState);
	}

	/// <summary>
	/// A folder on a phone as a data item, with its listing.
	/// </summary>
	public interface IDeviceDirectoryInfo : IMutableDirectoryInfo, IDataItem, IMobileItemSync
	{
		IDeviceFileInfoList Contents { get; }
	}

	/// <summary>
	/// The entries of a phone folder (IDeviceFileInfo2 and IDeviceDirectoryInfo items), loaded
	/// from the phone and saved back.
	/// </summary>
	public interface IDeviceFileInfoList : IEnumerable, IMobileListSync
	{
		IDeviceFileInfo2 AddFile(string fileName);

		IDeviceDirectoryInfo AddDirectory(string directoryName);
	}

	/// <summary>
	/// A storage volume of a phone.
	/// </summary>
	public interface IDeviceDriveInfo : IDriveInfo
	{
		new IDeviceDirectoryInfo RootDirectory { get; }

		StoreMedium StoreMedium { get; }
	}

	public interface IDeviceDriveList : IList<IDeviceDriveInfo>, IMobileReadSync
	{
		/// <summary>
		/// The volume whose root is the path, or null.
		/// </summary>
		IDeviceDriveInfo Find(string path);
	}

	/// <summary>
	/// A phone's file manager with its volumes and folder listings.
	/// </summary>
	public interface IFileManager2 : IFileManager
	{
		IPathService PathUtils { get; }

		IDeviceDriveList Drives { get; }

		IDeviceFileInfoList GetContents(string path, string searchPattern);
	}
}
