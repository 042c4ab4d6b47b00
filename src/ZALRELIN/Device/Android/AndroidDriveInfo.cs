/*
 * Wraps one storage area reported by the device as a drive. The constructor copies size, free
 * space, mount state, medium and name from the storage info once, so the properties never show
 * later changes on the device until a new instance is built. The root directory is built from the
 * storage root path with the owning file manager and no parent. When the storage gives no name, a
 * fixed name is chosen from the medium.
 */
using System;
using ZALRELIN.Device.Base;
using System.IO;

namespace ZALRELIN.Device.Android
{
	class AndroidDriveInfo : IDeviceDriveInfo
	{
		private FileManager2 owner;
		private string name;
		private long totalSize;
		private long totalFreeSpace;
		private long availableFreeSpace;
		private bool isReady;
		private StoreMedium medium;
		private IDeviceDirectoryInfo rootDirectory;

		public AndroidDriveInfo(FileManager2 owner, IStorageSpaceInfo storage)
		{
			this.owner = owner;
			this.totalSize = storage.Total;
			this.totalFreeSpace = storage.Available;
			this.availableFreeSpace = storage.Available;
			// Only a Mounted state counts as ready; any other mount state gives false.
			this.isReady = storage.MountState == StorageMountState.Mounted;
			this.rootDirectory = new AndroidDirectoryInfo(owner, null, storage.RootPath);
			medium = storage.StoreMedium;
			this.name = storage.Name;

			// AndroidVolumeNode 的 name 似乎一定是 "root" 
			// AndroidStorageNode 的 name 字段为空
			// 统一采用如下方式
			// memory: System
			// card: Card
			// externalcard: Card
			if (string.IsNullOrEmpty(this.name))
			{
				// A medium outside the three listed cases leaves the name null or empty, as
				// received.
				switch (storage.StoreMedium)
				{
					case StoreMedium.Memory:
						this.name = "System";
						break;
					case StoreMedium.Card:
					case StoreMedium.ExternalCard:
						this.name = "Card";
						break;
				}
			}
		}

		#region IDriveInfo 成员

		public IDeviceDirectoryInfo RootDirectory
		{
			get { return this.rootDirectory; }
		}

		IDirectoryInfo IDriveInfo.RootDirectory
		{
			get { return this.RootDirectory; }
		}

		public long TotalSize
		{
			get { return this.totalSize; }
		}

		public long TotalFreeSpace
		{
			get { return this.totalFreeSpace; }
		}

		public long AvailableFreeSpace
		{
			get { return this.availableFreeSpace; }
		}

		public string Name
		{
			get { return this.name; }
		}

		public string VolumeLabel
		{
			get { return string.Empty; }
		}

		#endregion

		#region IDriveInfo 成员

		public DriveType DriveType
		{
			get { return DriveType.Removable; }
		}

		public string DriveFormat
		{
			get { return string.Empty; }
		}

		#endregion

		#region IDeviceDriveInfo 成员

		public StoreMedium StoreMedium
		{
			get { return this.medium; }
		}

		public bool IsReady
		{
			get { return this.isReady; }
		}

		#endregion
	}
}
