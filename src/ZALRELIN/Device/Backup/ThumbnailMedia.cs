/*
 * Base for device objects whose record carries a thumbnail, either as inline bytes or as a path to
 * a file in the archive under Thumbnails. GetThumbnail starts a task that prefers the inline bytes
 * and otherwise fetches the file through the subclass's FileManager. SetThumbnail assigns a path
 * once and writes through PutFile.
 */
using System;
using System.IO;
using System.Drawing;

using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal abstract class ThumbnailMedia<T> : DeviceObject<T>
        where T : ThumbnailMediaRecord, new()
    {
        private const string thumbnailsPath = "Thumbnails";

        public ThumbnailMedia()
            : base()
        { }

        public ThumbnailMedia(T record)
            : base(record)
        { }

        public abstract FileManager FileManager { get; }

        #region IThumbnailMedia Members

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask<IFileConsumer, Size>(string.Empty,
                DoGetThumbnail, storage, resolution, completed, userState);
            task.Start();
            return task;
        }

        private bool DoGetThumbnail(AsyncTask task, IFileConsumer storage, Size resolution)
        {
            byte[] thumbnail = Record.Thumbnail;
            // An empty array counts as no thumbnail; with neither bytes nor a path, the result
            // stays false.
            bool result = (thumbnail != null) && (thumbnail.Length != 0);
            if (result)
            {
                using (Stream writeStream = storage.Create(FileOptions.SequentialScan))
                {
                    writeStream.Write(thumbnail, 0, thumbnail.Length);
                }
            }
            else if (!string.IsNullOrEmpty(Record.ThumbnailPath))
            {
                // The nested GetFile task is run through task.ExecuteTask, and its outcome becomes
                // this task's result.
                result = task.ExecuteTask(FileManager.GetFile(Record.ThumbnailPath, storage, null, null));
            }
            return result;
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            if (string.IsNullOrEmpty(this.Record.ThumbnailPath))
            {
                // The N format gives 32 hex digits without hyphens, and the first two name a
                // subfolder: a name beginning 3f lands in Thumbnails/3f/. Once set, the path is
                // reused, so later calls overwrite the same file.
                string fileName = Guid.NewGuid().ToString("N") + ".jpg";
                string typeName = fileName.Substring(0, 2);
                Record.ThumbnailPath = UnixPath.Combine(thumbnailsPath, typeName, fileName);
            }
            return FileManager.PutFile(Record.ThumbnailPath, source, completed, userState);
        }
        #endregion
    }
}
