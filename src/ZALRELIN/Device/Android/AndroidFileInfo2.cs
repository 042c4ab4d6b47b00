/*
 * Represents a single device file by its Unix path and maps its pending state and transfer
 * requests onto owner and device calls. GetSaveTask handles delete and rename-or-touch changes,
 * while new file content is sent through Put, which queues its upload on the owner for a delayed
 * commit. After a successful upload the source's timestamps and length are copied in and the
 * changes accepted. Reads, writes, thumbnails and moves go straight to the owning FileManager2 or
 * the device session using FullName.
 */
using System.IO;
using System.Drawing;

using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IO;

namespace ZALRELIN.Device.Android
{
	class AndroidFileInfo2 : AndroidFileSystemInfo,
		IDeviceFileInfo2 
	{
		public AndroidFileInfo2(FileManager2 owner, AndroidDirectoryInfo parent, string path)
			: base(owner, parent, path)
		{
			FileType = FileSystemType.File;
		}

		#region Save Task
		public override AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			// A New file gets a task with no worker, so saving it sends nothing; its content has
			// to arrive through Put.
			SyncItemAsyncTask task = null;
			// Any other state returns null, meaning there is nothing to save.
			switch(ItemState)
			{
				case DataItemState.New:
					task = new SyncItemAsyncTask(null, null, null, null, completed, this);break;
				case DataItemState.Deleted:
					task = new SyncItemAsyncTask(DeleteWorker, null, null, null, completed, this);break;
				case DataItemState.Modified:
					task = new SyncItemAsyncTask(ChangeWorker, null, null, null, completed, this);break;
			}

			return task;
		}

		private bool DeleteWorker(AsyncTask task, object userState)
		{
			return task.ExecuteTask(FileOperator.DeleteFile(owner.Device, FullName, null));
		}

		/// <summary>
		/// The rename runs first; the time is then set on the current path only when the rename
		/// succeeded or was not needed.
		/// </summary>
		private bool ChangeWorker(AsyncTask task, object userState)
		{
			bool ret = true;
			string oldName = OriginalRecord.FullName;
			if (OriginalRecord.Name != Name)
			{
				ret = task.ExecuteTask(FileOperator.RenameFile(owner.Device, oldName, Name, null));
			}

			// SetFileModifyTime uses FullName, which after a rename is the new path.
			if(ret && OriginalRecord.LastWriteTime != LastWriteTime)
			{
				ret = owner.SetFileModifyTime(FullName, LastWriteTime);
			}
			return ret;
		}
		#endregion

		/// <summary>
		/// Accepts changes only for a completed transfer, and leaves an item still in PendingAdd
		/// state untouched.
		/// </summary>
		private void OnUploadCompleted(object sender, SyncCompletedEventArgs e)
		{
			if ((e.Result == SyncResult.Completed) && 
				(ItemState != DataItemState.PendingAdd))
			{
				AcceptChanges();
			}
		}

		#region IDeviceFileInfo2 Members
		
		public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
		{
			// Length is taken from the source before the upload starts, so it is visible while the
			// task waits in the queue.
			this.Length = (source as IFileSystemInfoLength).Length;
			AsyncTask task = AsyncTask.NewTask<IFileProvider>(string.Empty, PutWorker,
				source, completed, userState);
			// The task is handed to the owner's delayed-commit queue rather than started here.
			owner.AddTaskDelayCommit(task);
			return task;
		}

		private bool PutWorker(AsyncTask task, IFileProvider source)
		{
			// Only on success are the source's creation, write and access times and its length
			// copied in; a source that is not an IFileInfo keeps the length set in Put.
			bool ret = task.ExecuteTask(owner.PutFile(FullName, source, null, null));
			if(ret)
			{
				IFileInfo info = source as IFileInfo;
				if(info != null)
				{
					CreationTime = info.CreationTime;
					LastWriteTime = info.LastWriteTime;
					LastAccessTime = info.LastAccessTime;
					Length = info.Length;
				}
				AcceptChanges();
			}
			return ret;
		}

		public IAsyncTask Get(IFileConsumer destination, SyncCompletedHandler completed, object userState)
		{
			return owner.GetFile(FullName, destination, completed, userState);
		}

		/// <summary>
		/// The copy flag picks between the copy and move actions in one set query; this object's
		/// own path is not changed by the call.
		/// </summary>
		public IAsyncTask MoveTo(string destFileName, bool copy,
			SyncCompletedHandler completed, object userState)
		{
			IQPacket packet = new IQPacket(IQPacketType.set, 
				new CopyFileQuery(copy ? FileAction.copy : FileAction.move, FullName, destFileName));
			return owner.Device.Session.SendIQPacket(packet, completed, userState);
		}

		public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, 
			SyncCompletedHandler completed, object userState)
		{
			return owner.GetThumbnail(storage, FullName, resolution, completed, userState);
		}

		#endregion

		#region IFileInfo Members
    
        IMutableDirectoryInfo IMutableFileSystemInfo.Parent
        {
            get { return Parent; } 
        }

        IDirectoryInfo IFileInfo.Directory
        {
            get { return Parent; }
        }

        string IFileInfo.MimeType
        {
            get { return MimeType; }
        }

        bool IFileInfo.IsReadOnly
        {
            get { return IsReadOnly; }
        }

		/// <summary>
		/// All three open methods pass FullName to the owner and differ only in the access mode
		/// requested.
		/// </summary>
		public Stream OpenRead(FileOptions options)
		{
            return owner.Open(this.FullName, FileStreamAccess.Read, options);
		}

		public Stream Create(FileOptions options)
		{
			return owner.Open(this.FullName, FileStreamAccess.Write, options);
		}

		public Stream Open(FileStreamAccess access, FileOptions options)
		{
			return owner.Open(this.FullName, access, options);
		}

        #endregion

		#region IFileSystemInfoLength Members

		long IFileSystemInfoLength.Length
		{
			get { return Length; }
		}

		#endregion
	}
}
