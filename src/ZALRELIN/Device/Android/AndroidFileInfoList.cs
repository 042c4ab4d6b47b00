/*
 * Holds one folder's child listing and keeps it in step with the phone. Load starts a background
 * task whose worker clears the list, asks the phone for every entry under the owning folder's
 * path, and turns each response node into a folder or file object through OnLoadFiles. Loaded
 * items are accepted at once, so only later edits or items added through AddFile and AddDirectory
 * count as changes. Saving gathers each changed item's own save task into one multi-task and
 * queues it on the file manager for a delayed commit.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IO;

namespace ZALRELIN.Device.Android
{
	class AndroidFileInfoList : BaseDeviceFileInfoList, IDeviceFileInfoList
	{
		/// <summary>
		/// The folder whose full path prefixes every child path and whose Owner supplies the device
		/// session and the file manager.
		/// </summary>
		private AndroidDirectoryInfo owner;
		private string searchPattern;

		public AndroidFileInfoList(AndroidDirectoryInfo owner, string searchPattern)
			: base(MobileSyncSupports.ReadWrite,
				MobileSyncMethods.Load | MobileSyncMethods.Completed | MobileSyncMethods.ItemCompleted)
		{
			this.owner = owner;
			this.searchPattern = searchPattern;
		}

		public IDeviceFileInfo2 AddFile(string fileName)
		{
			AndroidFileInfo2 item = new AndroidFileInfo2(
				owner.Owner, owner,
				UnixPath.Combine(owner.FullName, fileName));
			Add(item);
			return item;
		}

		public IDeviceDirectoryInfo AddDirectory(string directoryName)
		{
			AndroidDirectoryInfo item = new AndroidDirectoryInfo(
				owner.Owner, owner,
				UnixPath.Combine(owner.FullName, directoryName));
			Add(item);
			return item;
		}

		#region IDataItemList Members

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			// The state reads Synchronizing from here until the worker sets Synchronized or
			// Faulted.
			syncState = SyncState.Synchronizing;
			AsyncTask task = AsyncTask.NewTask(string.Empty, LoadWorker,
				null, completed, userState);
			task.Start();
			return task;
		}

		/// <summary>
		/// The current items are cleared before the request, so a failed load leaves the list
		/// empty.
		/// </summary>
		private bool LoadWorker(AsyncTask task, object userState)
		{
			bool ret = false;

			// Clear current list and nodes
			ListClear();

			List<AndroidFileInfo> nodes = new List<AndroidFileInfo>();
			// The listing arrives through OnLoadFiles as response packets, with 50 passed as the
			// batch argument.
			IIQAsyncResult result = FileOperator.GetFiles(owner.Owner.Device.Session,
				50, owner.FullName, FileSearchOption.all,
				true, OnLoadFiles, null, null, null);
			// The result is checked only after ExecuteTask returns; the list's state and version
			// are then set from it.
			ret = task.ExecuteTask(result);
			if(ret)
			{
				syncState = SyncState.Synchronized;
				// The version is raised only after a successful load.
				IncVersion();
			}
			else
			{
				syncState = SyncState.Faulted;
				// The wait of -1 is passed so the call waits for the error details without a time
				// limit before the code is checked.
				IAsyncTaskCompletedEventArgs subEventArgs = result.WaitResult(-1);
				// Only error code 6 turns into an exception; other failures just return false with
				// the list marked Faulted.
				if (subEventArgs.ErrorCode == 6)
				{
					throw new MobileIOException(subEventArgs.ErrorText, subEventArgs.ErrorCode);
				}
			}
			return ret;
		}

		private void OnLoadFiles(object sender, IQResponseEventArgs e)
		{
			if(e.State == IQResponseType.response)
			{
				FileResponse res = e.GetResponse<FileResponse>();
				if(res.items != null)
				{
					foreach(FileResponse.FileNode node in res.items)
					{
						BaseDeviceFileSystemInfo info;
						// Each node's name is combined with the folder path, so every child gets a
						// full path under the owner.
						String fullPath = UnixPath.Combine(owner.FullName, node.name);
						if (node.isdir)
						{
							AndroidDirectoryInfo dirInfo = new AndroidDirectoryInfo(owner.Owner,
								owner, fullPath);
							info = dirInfo;
						}
						else
						{
							AndroidFileInfo2 fileInfo = new AndroidFileInfo2(owner.Owner,
								owner, fullPath);
							info = fileInfo;
						}
						info.Length = node.length;
						// Only the creation and write times come from the node; the access time
						// stays as the constructor left it.
						info.CreationTime = AndroidUtils.UTCToDateTime(node.addtime);
						info.LastWriteTime = AndroidUtils.UTCToDateTime(node.lastmodified);
						info.IsReadOnly = !node.canwrite;
						if (node.isdir)
						{
							// The type is set again here because a file node may turn into a Link,
							// overriding the File set by the constructor.
							info.FileType = FileSystemType.Directory;
						}
						else
						{
							// A shortcut path equal to the item's own path counts as a plain file,
							// not a link.
							if (!String.IsNullOrEmpty(node.shortcutpath) &&
								node.shortcutpath != fullPath)
							{
								info.FileType = FileSystemType.Link;
							}
							else
							{
								info.FileType = FileSystemType.File;
							}
						}
						ListAdd(info);
                        // Freshly loaded items are marked unchanged, so only later edits show up
                        // in GetChanges and get saved.
                        info.AcceptChanges();
						
					}
				}
			}
		}

		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			return Save(completed, null, userState);
		}

		public IAsyncTask Save(SyncCompletedHandler completed, 
			SyncItemCompletedHandler itemCompleted, object userState)
		{
            AsyncTask task = this.GetSaveTask(completed, itemCompleted, userState);
            // The task is queued for a delayed commit, not started here.
            owner.Owner.AddTaskDelayCommit(task);
            return task;
		}

        public AsyncTask GetSaveTask(SyncCompletedHandler completed,
            SyncItemCompletedHandler itemCompleted, object userState)
        {
            MultiAsyncTask mTask = new MultiAsyncTask(completed, userState);
            // Only items returned by GetChanges add a sub-task, and a changed folder's task also
            // covers its own loaded children.
            foreach (AndroidFileSystemInfo item in GetChanges())
            {
                AsyncTask subTask = item.GetSaveTask(itemCompleted, userState);
                mTask.Add(subTask);
            }
            return mTask;
        }

		#endregion
	}
}
