/*
 * Represents a device directory by its Unix path and turns its pending state into device
 * operations. GetSaveTask builds one composite task from the directory's own create, delete or
 * rename step plus the save task of its cached child list, so children are saved only once the
 * list has been loaded. Item lookups ask the owning FileManager2 about the combined path and wrap
 * the answer in new directory or file objects. GetContents creates the child list lazily and
 * caches it in the items field, which also feeds the save path.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IO;

namespace ZALRELIN.Device.Android
{
	partial class AndroidDirectoryInfo : AndroidFileSystemInfo,
		IDeviceDirectoryInfo, IDirectoryInfoCreation,
		IDirectoryInfoDeletion, IDirectoryInfoMakeLink
	{
		/// <summary>
		/// Child list cache, created on first access to the contents; while it stays null,
		/// GetSaveTask saves only this directory.
		/// </summary>
		private AndroidFileInfoList items;

		public AndroidDirectoryInfo(FileManager2 owner, AndroidDirectoryInfo parent, string path) 
			: base(owner, parent, path)
		{
			// Marks the entry as a directory both in FileType and in the Directory attribute flag,
			// keeping any attribute bits the base constructor set.
			FileType = FileSystemType.Directory;
			Attributes |= FileAttributes.Directory;
		}

		public override AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			// Composite task: for example, a new directory with a loaded child list gets the
			// create step first and the list's save task second; an unchanged directory with no
			// list yields an empty composite.
			MultiAsyncTask mTask = new MultiAsyncTask(null, null);
			AsyncTask addTask = null;
			// States other than New, Deleted and Modified add no step of their own for this
			// directory.
			switch(ItemState)
			{
				case DataItemState.New:
					addTask = new SyncItemAsyncTask(AddWorker, null, null, null, completed, this);break;
				case DataItemState.Deleted:
					addTask = new SyncItemAsyncTask(DeleteWorker, null, null, null, completed, this);break;
				case DataItemState.Modified:
					addTask = new SyncItemAsyncTask(ChangeWorker, null, null, null, completed, this);break;
			}

			if(addTask != null)
			{
				mTask.Add(addTask);
			}

			if(items != null)
			{
				AsyncTask subTask = items.GetSaveTask(null, completed, userState); 
				mTask.Add(subTask);
			}

			return mTask;
		}

		private bool AddWorker(AsyncTask task, object userState)
		{
			bool ret = task.ExecuteTask(FileOperator.CreateDirectory(owner.Device.Session, FullName, null, null, null));
			return ret;
		}

		private bool DeleteWorker(AsyncTask task, object userState)
		{
			return task.ExecuteTask(FileOperator.DeleteDirectory(owner.Device, FullName, null));
		}

		private bool ChangeWorker(AsyncTask task, object userState)
		{
			// Renames from the path recorded when the item was loaded, passing only the new Name
			// rather than a full path.
			return task.ExecuteTask(FileOperator.RenameFile(owner.Device, OriginalRecord.FullName, Name, null));
		}
		#region IDeviceDirectoryInfo Members

		public void Create()
		{
			this.owner.CreateDirectory(FullName);
		}

		public void Delete(bool recursive)
		{
			this.owner.DeleteDirectory(FullName, recursive);
		}

		/// <summary>
		/// Each call returns a new wrapper for the combined path, whether or not that directory
		/// exists on the device.
		/// </summary>
		public IMutableDirectoryInfo GetDirectory(string directoryName)
		{
			return new AndroidDirectoryInfo(this.owner, this,
				UnixPath.Combine(this.FullName, directoryName));
		}

		public IMutableFileInfo GetFile(string fileName)
		{
			return new AndroidFileInfo2(this.owner, this, 
				UnixPath.Combine(this.FullName, fileName));
		}

		IFileInfo IDirectoryInfo.GetFile(string fileName)
		{
			return GetFile(fileName);
		}

		IDirectoryInfo IDirectoryInfo.GetDirectory(string directoryName)
		{
			return GetDirectory(directoryName);
		}

		/// <summary>
		/// Returns None when the device reports nothing at that path; folders take priority over a
		/// non-empty ShortCutPath, so only non-folder entries are reported as Link.
		/// </summary>
		public FileSystemType GetItemType(string itemName)
		{
			FileSystemType ret = FileSystemType.None;
			IDeviceFileInfo info = this.owner.GetFileInfo(
				UnixPath.Combine(this.FullName, itemName));
			if (info != null)
			{
				if (info.IsFolder)
				{
					ret = FileSystemType.Directory;
				}
				else if (!String.IsNullOrEmpty(info.ShortCutPath))
				{
					ret = FileSystemType.Link;
				}
				else
				{
					ret = FileSystemType.File;
				}
			}
			
			return ret;
		}

		/// <summary>
		/// An existing entry's real kind decides the wrapper type, and links come back as file
		/// objects; expectFileType only matters when nothing exists yet, for example when creating
		/// a new directory by name.
		/// </summary>
		public IFileSystemInfo GetItem(string itemName, FileSystemType expectFileType)
		{
			IFileSystemInfo ret = null;
			IDeviceFileInfo info = this.owner.GetFileInfo(
				UnixPath.Combine(this.FullName, itemName));
			if (info != null)
			{
				if (info.IsFolder)
				{
					ret = GetDirectory(itemName);
				}
				else
				{
					ret = GetFile(itemName);
				}
			}
			else
			{
				if(expectFileType == FileSystemType.Directory)
				{
					ret = GetDirectory(itemName);
				}
				else
				{
					ret = GetFile(itemName);
				}
			}
			return ret;
		}

		public IDeviceFileInfoList Contents
		{
			get
			{
				return GetContents(string.Empty);
			}
		}

		/// <summary>
		/// The list is built once, so a later call with a different searchPattern returns the list
		/// built with the first pattern.
		/// </summary>
		internal IDeviceFileInfoList GetContents(string searchPattern)
		{
			if(this.items == null)
			{
				this.items = new AndroidFileInfoList(this, searchPattern);
			}
			return this.items;
		}

		public System.Collections.Generic.ICollection<IFileSystemInfo> 
			GetContents(SearchContentOptions searchOptions)
		{
			IDeviceFileInfoList list = this.Contents;
			// Loads in waiting mode and blocks until the load finishes, so the enumeration below
			// sees the device's current entries.
			IAsyncTask loadTask = list.Load(SyncLoadKind.Waiting);
			if (loadTask != null)
			{
				loadTask.WaitDone();
			}
			List<IFileSystemInfo> ret = new List<IFileSystemInfo>();
			foreach(IFileSystemInfo item in this.Contents)
			{
				if (SearchContentOptionsHelper.Matching(searchOptions, item.FileType))
				{
					ret.Add(item);
				}
			}
			return ret;
		}

		IMutableDirectoryInfo IMutableFileSystemInfo.Parent
		{
			get
			{
				return Parent;
			}
		}

		#endregion
	}
}
