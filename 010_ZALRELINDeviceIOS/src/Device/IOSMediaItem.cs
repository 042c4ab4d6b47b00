using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// An item whose content is a file of the device's media folder (photos, ringtones, voice
    /// memos), read and written over AFC. A file put is written at DevicePath, its folder made
    /// when missing; the item's size is then the file's.
    /// </summary>
    internal abstract class IOSMediaItem<T> : DataItem<T>
        where T : class, ICloneable, new()
    {
        private readonly AMDevice device;

        protected IOSMediaItem(AMDevice device, T record)
            : base(record)
        {
            this.device = device;
        }

        /// <summary>
        /// The file's path on the device, from the AFC root (/var/mobile/Media).
        /// </summary>
        public abstract string DevicePath { get; }

        /// <summary>
        /// Called when the file was put, with its size.
        /// </summary>
        protected abstract void OnPut(long size);

        private AFCFileService Service
        {
            get { return IOSDeviceFileManager.ServiceOf(this.device); }
        }

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            return this.Service.Open(this.DevicePath, access == FileStreamAccess.Read ? AFCFileMode.ReadOnly : AFCFileMode.WriteNew);
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return this.Service.GetFile(this.DevicePath, storage, completed, userState);
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            AFCFileService service = this.Service;
            string folder = UnixPath.GetDirectoryName(this.DevicePath);
            if (!string.IsNullOrEmpty(folder) && !service.DirectoryExists(folder))
            {
                service.CreateDirectory(folder);
            }
            long size = source.Length;
            SyncCompletedHandler put = delegate(object sender, SyncCompletedEventArgs e)
            {
                if (e.IsSuccessCompleted)
                {
                    this.OnPut(size);
                }
            };
            return service.PutFile(this.DevicePath, source, (SyncCompletedHandler)Delegate.Combine(put, completed), userState);
        }

        /// <summary>
        /// The picture scaled to resolution, as a JPEG; a file that is no picture has none.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask<IFileConsumer>("iOS thumbnail", delegate(AsyncTask t, IFileConsumer consumer)
            {
                using (Stream file = this.Open(FileStreamAccess.Read, FileOptions.SequentialScan))
                using (MemoryStream data = new MemoryStream())
                {
                    file.CopyTo(data);
                    data.Position = 0;
                    using (Image picture = Image.FromStream(data))
                    using (Bitmap thumbnail = ImageUtils.StretchImage(picture, resolution, StretchSizeMode.Stretch))
                    using (Stream output = consumer.Create(FileOptions.SequentialScan))
                    {
                        thumbnail.Save(output, ImageFormat.Jpeg);
                    }
                }
                return true;
            }, storage, completed, userState);
            task.Start();
            return task;
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(false, "The device makes the pictures of its media itself.", completed, userState);
        }
    }
}
