using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// What is known about one entry of a phone's file system. The full path is the entry's key.
	/// </summary>
	public class DeviceFileSystemRecord : DataRecord
	{
		public string FullName;
		public string Name;
		public string Extension;
		public DateTime CreationTime;
		public DateTime LastWriteTime;
		public DateTime LastAccessTime;
		public long Length;
		public bool IsReadOnly;
		public FileSystemType FileType;
		public FileAttributes Attributes;
		public string MimeType;
		public string LinkTarget;
	}

	/// <summary>
	/// An entry of a phone's file system as a data item: a rename or a new time shows as a
	/// modified record, and the original record keeps the path the entry has on the phone.
	/// </summary>
	public abstract class BaseDeviceFileSystemInfo : DataItem<DeviceFileSystemRecord>
	{
		protected BaseDeviceFileSystemInfo(string path)
		{
			Record.FullName = path;
			Record.Name = UnixPath.GetFileName(path);
			Record.Extension = UnixPath.GetExtensionWithoutDot(Record.Name);
			Record.MimeType = MimeTypes.MimeTypeByExtension(Record.Extension);
		}

		public string FullName
		{
			get { return Record.FullName; }
		}

		/// <summary>
		/// A new name keeps the entry in its folder; the full path follows it.
		/// </summary>
		public string Name
		{
			get { return Record.Name; }
			set
			{
				Record.Name = value;
				Record.FullName = UnixPath.Combine(UnixPath.GetDirectoryName(Record.FullName), value);
			}
		}

		public string Extension
		{
			get { return Record.Extension; }
			set { Record.Extension = value; }
		}

		/// <summary>
		/// An entry read from the phone exists; one made here exists only once it has been saved.
		/// </summary>
		public bool Exists
		{
			get { return ItemState != DataItemState.New && ItemExists; }
		}

		public DateTime CreationTime
		{
			get { return Record.CreationTime; }
			set { Record.CreationTime = value; }
		}

		public DateTime LastWriteTime
		{
			get { return Record.LastWriteTime; }
			set { Record.LastWriteTime = value; }
		}

		public DateTime LastAccessTime
		{
			get { return Record.LastAccessTime; }
			set { Record.LastAccessTime = value; }
		}

		public long Length
		{
			get { return Record.Length; }
			set { Record.Length = value; }
		}

		public bool IsReadOnly
		{
			get { return Record.IsReadOnly; }
			set { Record.IsReadOnly = value; }
		}

		public FileSystemType FileType
		{
			get { return Record.FileType; }
			set { Record.FileType = value; }
		}

		public FileAttributes Attributes
		{
			get { return Record.Attributes; }
			set { Record.Attributes = value; }
		}

		public string MimeType
		{
			get { return Record.MimeType; }
			set { Record.MimeType = value; }
		}

		public string LinkTarget
		{
			get { return Record.LinkTarget; }
			set { Record.LinkTarget = value; }
		}

		/// <summary>
		/// Entries of a phone's file system are never on the computer.
		/// </summary>
		public bool IsHosted
		{
			get { return false; }
		}
	}

	/// <summary>
	/// The entries of a phone folder with the list's sync state; the derived list loads and saves
	/// them.
	/// </summary>
	public abstract class BaseDeviceFileInfoList : DataItemList<BaseDeviceFileSystemInfo, IDataItem>
	{
		private readonly MobileSyncSupports syncSupports;
		private readonly MobileSyncMethods syncMethods;
		protected SyncState syncState;

		protected BaseDeviceFileInfoList(MobileSyncSupports syncSupports, MobileSyncMethods syncMethods)
		{
			this.syncSupports = syncSupports;
			this.syncMethods = syncMethods;
		}

		public SyncState SyncState
		{
			get { return syncState; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return syncSupports; }
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get { return syncMethods; }
		}
	}
}
