/*
 * Lists the device's mounted storage areas as drives. Load runs a task that first loads the
 * storage space info completely. It then rebuilds the list with memory, card and external card in
 * that order, skipping any that is not mounted, and bumps SyncVersion so callers can tell a reload
 * happened.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
	class DriveList : List<IDeviceDriveInfo>, IDeviceDriveList
	{
		private FileManager2 owner;
		SyncState syncState;
		int syncVersion;

		public DriveList(FileManager2 owner)
		{
			this.owner = owner;
		}

		public IDeviceDriveInfo Find(string path)
		{
			foreach (var item in this)
			{
				// 这里必须使用 ((IPathService)owner.PathUtils) 而不是 owner.PathUtils 否则 Windows 调用时会当作带有引用的结构
				if (((IPathService)owner.PathUtils).PathEqual(path, item.RootDirectory.FullName))
					return item;
			}
			// Null when no drive root matches the path under the path service's comparison.
			return null;
		}

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			var task = AsyncTask.NewTask(string.Empty, this.LoadWorker, null, completed, userState);
			task.Start();
			return task;
		}

		bool LoadWorker(AsyncTask task, object userState)
		{
			var device = this.owner.Device;
			var storageSpaceInfos = device.StorageInfos;
			task.ExecuteTask(IMobileReadSyncHelper.Load(storageSpaceInfos, SyncLoadKind.Complete));

			//获取手机存储信息
			this.Clear();
			var memoryInfo = storageSpaceInfos.Memory;
			if (memoryInfo.MountState == StorageMountState.Mounted)
			{
				this.Add(new AndroidDriveInfo(this.owner, memoryInfo));
			}

			//获取机身存储卡信息
			var simInfo = storageSpaceInfos.Card;
			if (simInfo.MountState == StorageMountState.Mounted)
			{
				this.Add(new AndroidDriveInfo(this.owner, simInfo));
			}

			//获取SD卡信息
			var sdInfo = storageSpaceInfos.ExternalCard;
			if (sdInfo.MountState == StorageMountState.Mounted)
			{
				this.Add(new AndroidDriveInfo(this.owner, sdInfo));
			}

			this.syncState = SyncState.Value;
			// SyncVersion rises by one for each completed load; it goes from 0 to 1 after the
			// first.
			this.syncVersion++;
			return true;
		}

		public SyncState SyncState
		{
			get { return this.syncState; }
		}

		public int SyncVersion
		{
			get { return this.syncVersion; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Load; }
		}
	}
}
