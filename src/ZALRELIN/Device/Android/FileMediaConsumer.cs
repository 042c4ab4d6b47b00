/*
 * Exposes a media entry on the Android device as a file consumer that transfers can write into.
 * Name, path, size and times are read from the media record, and all setters ignore their values.
 * A local file object is built only for local connections and backs Parent, Directory, Refresh and
 * Delete there. When scanning is requested, write streams are wrapped in MediaFileStream with the
 * device and media.
 */
using System;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.IO;

namespace ZALRELIN.Device.Android
{
	class FileMediaConsumer : IFileConsumer
	{
		private AndroidDevice device;
		IAndroidFileMedia destMedia;
		/// <summary>
		/// When true, every write stream, including one from Open with Write access, is wrapped for
		/// media scanning.
		/// </summary>
		bool needScanMedia;
		/// <summary>
		/// Stays null unless the connection is local, in which case Parent and Directory return
		/// null and Refresh does nothing.
		/// </summary>
		MutableFileInfo localFileInfo;

		public FileMediaConsumer(AndroidDevice device, IAndroidFileMedia media, 
			bool needScanMedia)
		{
			this.device = device;
			this.destMedia = media;
			this.needScanMedia = needScanMedia;

			if (device.Connection.IsLocalConnection)
			{
				localFileInfo = new MutableFileInfo(media.Path);
			}
		}

		#region IFileInfo Members

		public string Name
		{
			get { return destMedia.FileName; }
		}

		public string FullName
		{
			get { return destMedia.Path; }
		}

		public string LinkTarget
		{
			get { return destMedia.Path; }
		}
		
		public string Extension
		{
			get { return destMedia.Extension; }
		}

		public long Length
		{
			get { return destMedia.Size; }
		}

		public string MimeType
		{
			get { return destMedia.MimeType; }
		}

		public DateTime CreationTime
		{
			get { return destMedia.AddedTime;  }
			set { }
		}

		public DateTime LastWriteTime
		{
			get { return destMedia.ModifiedTime; }
			set { }
		}

		/// <summary>
		/// Falls back to AddedTime when no modification time is set, for example a media record
		/// with only an added time.
		/// </summary>
		public DateTime LastAccessTime
		{
			get
			{
				DateTime ret = destMedia.ModifiedTime;
				if(ret == DateTime.MinValue)
				{
					ret = destMedia.AddedTime;
				}
				return ret;
			}
			set { }
		}

		public FileAttributes Attributes
		{
			get
			{
				return FileAttributes.Normal;
			}
			set { }
		}
		#endregion


		#region IDeviceFileSystemInfo Members

		/// <summary>
		/// New or Deleted media count as not existing; only Modified or Unchanged records do.
		/// </summary>
		public bool Exists
		{
			get
			{
				return destMedia != null && 
					(destMedia.ItemState == DataItemState.Modified ||
					 destMedia.ItemState == DataItemState.Unchanged);
			}
		}

		public bool IsHosted
		{
			get
			{
				return false;
			}
		}

		IDirectoryInfo IFileSystemInfo.Parent
		{
			get { return Parent; }
		}

		public IMutableDirectoryInfo Parent
		{
			get
			{
				if(localFileInfo != null)
				{
					return localFileInfo.Parent;
				}
				return null;
			}
		}

		public IDirectoryInfo Directory
		{
			get
			{
				if (localFileInfo != null)
				{
					return localFileInfo.Directory;
				}
				return null;
			}
		}

		public void Refresh()
		{
			if (localFileInfo != null)
			{
				localFileInfo.Refresh();
			}
		}

		public FileSystemType FileType
		{
			get { return FileSystemType.File; }
		}

		public IPathService PathUtils
		{
			get { return UnixPathUtilsBase.Instance; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		#endregion


		#region IFileSystemInfoDeletion Members

        /// <summary>
        /// A local connection deletes the file directly; otherwise the media record is marked
        /// deleted and saved without a completion callback.
        /// </summary>
        public void Delete()
        {
            if (localFileInfo != null)
            {
                localFileInfo.Delete();
            }
            else 
            {
                destMedia.Delete();
                destMedia.Save(null, null);
            }
        }

		#endregion


		#region IFileContainer Members

		public Stream Create(FileOptions options)
		{
			if (needScanMedia)
			{
				return new MediaFileStream(this.device, destMedia,
					destMedia.Open(FileStreamAccess.Write, options), 
					destMedia.Path);
			}
			else
			{
				return destMedia.Open(FileStreamAccess.Write, options);
			}
		}

		public Stream OpenRead(FileOptions options)
		{
			return destMedia.Open(FileStreamAccess.Read, options);
		}

		public Stream Open(FileStreamAccess access, FileOptions options)
		{
			if (access == FileStreamAccess.Write)
			{
				// Write access goes through Create so the scan wrapper is applied consistently.
				return this.Create(options);
			}
			return destMedia.Open(access, options);
		}

		#endregion
	}
}
