/*
 * Extends the device file manager with drive listing, Unix-style paths, a transaction wrapper and
 * property-list files. Transaction calls pass through to one Transaction instance, which tasks
 * join through AddTaskDelayCommit until Commit runs them in batches. The PList helpers read XML
 * property lists into a new or an existing object. They write by serializing to an NSDictionary,
 * using PutFile for external card paths on ADB connections.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using System.IO;

namespace ZALRELIN.Device.Android
{
	internal class FileManager2 : FileManager, IFileManager2, IMobileResManager, IMobileTransaction
	{
		DriveList drives;
		Transaction transaction;

		public FileManager2(AndroidDevice device)
			: base(device)
		{
			this.drives = new DriveList(this);
			this.transaction = new Transaction();
		}

		public IPathService PathUtils
		{
			get { return UnixPathUtilsBase.Instance; }
		}

		public IDeviceDriveList Drives
		{
			get { return this.drives; }
		}

		public IDeviceFileInfoList GetContents(string path, string searchPattern)
		{
			var d = new AndroidDirectoryInfo(this, null, path);
			var list = d.GetContents(searchPattern);
			return list;
		}


		public bool BeginTransaction()
		{
			this.transaction.Begin();
			return true;
		}

		public void Rollback()
		{
			this.transaction.Rollback();
		}

		public void AddTaskDelayCommit(AsyncTask task)
		{
			this.transaction.AddTaskDelayCommit(task);
		}

		public IAsyncTask Commit(int batchCount, SyncCompletedHandler completed, object userState)
		{
			return this.transaction.Commit(batchCount, completed, userState);
		}

		public bool InTransaction
		{
			get { return this.transaction.InTransaction; }
		}

		public int BatchCount
		{
			get { return -1; }
		}

		public T LoadPList<T>(string fileName)
		{
			object o = LoadPList(fileName, typeof(T));
			// A missing file, bad content or any exception all give default(T), so callers cannot
			// tell a missing file from a failed parse.
			if (o != null)
				return (T)o;
			else
				return default(T);
		}

		public bool LoadPList<T>(string fileName, out T content)
		{
			object o = LoadPList(fileName, typeof(T));
			// The bool only reports whether a non-null object was produced.
			if (o != null)
			{
				content = (T)o;
				return true;
			}
			else
			{
				content = default(T);
				return false;
			}
		}

		public object LoadPList(string fileName, Type typeInfo)
		{
			try
			{
				ZALRELIN.Serialization.NSDictionary root = null;

				// A file that does not exist is not an error: root stays null and null is returned
				// without logging.
				if (this.Exists(fileName))
				{
					using (var stream = this.Open(fileName, FileStreamAccess.ReadOnly, System.IO.FileOptions.RandomAccess))
					{
						root = ZALRELIN.Serialization.NSDictionary.FromStream(stream, ZALRELIN.Serialization.NSPropertyListFormat.Xml);
					}
				}

				if (root != null)
				{
					var deserializer = new ZALRELIN.Serialization.PListSerializer();
					return deserializer.Deserialize(root, typeInfo);
				}
			}
			catch (Exception ex)
			{
				ZALRELIN.Common.Loger.Error(ex);
			}
			return null;
		}

		public void LoadPList(string fileName, Type typeInfo, object content)
		{
			try
			{
				ZALRELIN.Serialization.NSDictionary root = null;

				if (this.Exists(fileName))
				{
					using (var stream = this.Open(fileName, FileStreamAccess.ReadOnly, System.IO.FileOptions.RandomAccess))
					{
						root = ZALRELIN.Serialization.NSDictionary.FromStream(stream, ZALRELIN.Serialization.NSPropertyListFormat.Xml);
					}
				}

				if (root != null)
				{
					var deserializer = new ZALRELIN.Serialization.PListSerializer();
					// Fills the given content object in place instead of creating one; a failure
					// is reported only to the log.
					deserializer.Deserialize(root, content, typeInfo);
				}
			}
			catch (Exception ex)
			{
				ZALRELIN.Common.Loger.Error(ex);
			}
		}

		public bool SavePList(string fileName, object content)
		{
			// The runtime type of content is used, so null content throws before any file is
			// touched.
			return this.SavePList(fileName, content.GetType(), content);
		}

		public bool SavePList(string fileName, Type contentType, object content)
		{
			bool result = false;
			var serializer = new ZALRELIN.Serialization.PListSerializer();
			var root = new ZALRELIN.Serialization.NSDictionary();
			serializer.Serialize(root, contentType, content);

			// 如果连接到 Android 并且是操作存储卡的文件, 用下面的方法,
			// 以避免异常 Failure calling list: No such file or directory 
			if (this.device.Connection.IsSupportADB && this.IsExternalCardPath(fileName))
			{
				using (var stream = new System.IO.MemoryStream())
				{
					root.Save(stream, ZALRELIN.Serialization.NSPropertyListFormat.Xml);
					stream.Position = 0;
					// The XML is built in memory and pushed whole; the result is whatever the
					// transfer reports when waited on.
					result = this.PutFile(fileName, new StreamProvider(stream), null, null).WaitDone();
				}
			}
			else
			{
				// Unlike loading, exceptions here are not caught; result becomes true once the
				// stream closes.
				using (var stream = this.Open(fileName, FileStreamAccess.WriteOnly, System.IO.FileOptions.None))
				{
					root.Save(stream, ZALRELIN.Serialization.NSPropertyListFormat.Xml);
				}
				result = true;
			}
			return result;
		}
	}
}
