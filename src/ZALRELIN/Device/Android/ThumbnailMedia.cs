/*
 * Base for device media with a thumbnail, reading it either from bytes held in the record or from
 * a file under a Thumbnails folder through the abstract FileManager. Setting a thumbnail reserves
 * a path on first use and uploads the source there.
 */
using System;
using System.IO;
using System.Drawing;

using ZALRELIN.Net;
using ZALRELIN.Device.Android.Serialization;
using ZALRELIN.Device;
using ZALRELIN.Device.IO;
using ZALRELIN.IO;

namespace ZALRELIN.Device.Android
{
    abstract class ThumbnailMedia<T> : DeviceObject<T>
        where T : ThumbnailMediaRecord, new()
	{
		private const string thumbnailsPath = "Thumbnails";

		public abstract FileManager FileManager { get; }

		#region Constructor
		public ThumbnailMedia()
		{
		}

		public ThumbnailMedia(T record) : base(record)
		{
		}
		#endregion


		#region IFileMedia Members

		public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution,
			SyncCompletedHandler completed, object userState)
		{
            AsyncTask task = AsyncTask.NewTask<IFileConsumer, Size>(string.Empty,
                    DoGetThumbnail, storage, resolution, completed, userState);
            task.Start();
            return task;
		}

		private bool DoGetThumbnail(AsyncTask task, IFileConsumer storage, Size resolution)
		{
            bool ret = false;
			byte[] data = Record.Thumbnail;
			// The assignment makes ret true exactly when inline bytes exist; in that case they are
			// written to the consumer and no file transfer happens.
			if(ret = data != null && data.Length != 0)
			{
				using (Stream stream = storage.Create(FileOptions.SequentialScan))
				{
					stream.Write(data, 0, data.Length);
				}
			}
			else if(!String.IsNullOrEmpty(Record.ThumbnailPath))
			{
				// The path is tried only without inline bytes; when neither is present the result
				// stays false.
				ret = task.ExecuteTask(FileManager.GetFile(Record.ThumbnailPath, storage, null, null));
			}
            return ret;
		}

		public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
		{
			if (String.IsNullOrEmpty(Record.ThumbnailPath))
			{
				// A GUID in N format gives 32 hex digits, so a name like 3fa2….jpg becomes
				// Thumbnails/3f/3fa2….jpg, spreading files over subfolders by their first two
				// characters.
				string thumbnailName = Guid.NewGuid().ToString("N") + ".jpg";
				string shortPath = thumbnailName.Substring(0, 2);
				Record.ThumbnailPath = UnixPath.Combine(ThumbnailMedia<T>.thumbnailsPath,
					shortPath, thumbnailName);
			}
			// The path is stored in the record before the upload and kept even if it fails, so
			// later calls reuse the same path.
			return FileManager.PutFile(Record.ThumbnailPath, source, completed, userState);
		}

		#endregion
	}
}
