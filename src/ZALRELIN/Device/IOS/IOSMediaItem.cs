using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Syromex.Multimedia.MetaTags;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// An item whose content is a file of the device's media folder (photos, ringtones, voice
    /// memos), read and written over AFC. A file put is written at DevicePath, its folder made
    /// when missing; the item's size is then the file's. Get and Put give their task started.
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

        /// <summary>
        /// The file's content read into memory (the readers of pictures and tags seek in it).
        /// </summary>
        protected MemoryStream ReadContent()
        {
            MemoryStream data = new MemoryStream();
            using (Stream file = this.Open(FileStreamAccess.Read, FileOptions.SequentialScan))
            {
                file.CopyTo(data);
            }
            data.Position = 0;
            return data;
        }

        /// <summary>
        /// The length in seconds of the file, from its tags; zero when they don't tell it. A
        /// ringtone (.m4r) is read as the MPEG-4 audio file it is.
        /// </summary>
        protected double ReadDuration()
        {
            try
            {
                using (MemoryStream data = this.ReadContent())
                {
                    string name = UnixPath.GetFileName(this.DevicePath);
                    if (string.Equals(UnixPath.GetExtensionWithoutDot(name), "m4r", StringComparison.OrdinalIgnoreCase))
                    {
                        name = UnixPath.ChangeExtension(name, ".m4a");
                    }
                    using (AbstractMetaFile tags = StreamMetaFile.Create(name, data))
                    {
                        return tags.Properties.Duration.TotalSeconds;
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Read the length of " + this.DevicePath + ": ", ex);
                return 0;
            }
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = this.Service.GetFile(this.DevicePath, storage, completed, userState);
            task.Start();
            return task;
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
            AsyncTask task = service.PutFile(this.DevicePath, source, (SyncCompletedHandler)Delegate.Combine(put, completed), userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// The picture scaled to resolution, as a JPEG; a file that is no picture has none.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = AsyncTask.NewTask<IFileConsumer>("iOS thumbnail", delegate(AsyncTask t, IFileConsumer consumer)
            {
                using (MemoryStream data = this.ReadContent())
                using (Image picture = Image.FromStream(data))
                using (Bitmap thumbnail = ImageUtils.StretchImage(picture, resolution, StretchSizeMode.Stretch))
                using (Stream output = consumer.Create(FileOptions.SequentialScan))
                {
                    thumbnail.Save(output, ImageFormat.Jpeg);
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
