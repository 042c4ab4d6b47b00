using System;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// A file on the device opened over AFC. With a start and a length the stream is a window of
    /// the file: position 0 is the file's byte at start, and reads end after length bytes.
    /// </summary>
    public class IOSFileStream : Stream
    {
        private readonly AFCFileService service;
        private readonly string path;
        private readonly AFCFileMode mode;
        private readonly long start;
        private readonly long windowLength;
        private long handle;
        private bool opened;
        private long position;

        public IOSFileStream(AFCFileService service, string path, AFCFileMode mode)
            : this(service, path, mode, 0, -1)
        {
        }

        /// <summary>
        /// length -1 means up to the end of the file.
        /// </summary>
        public IOSFileStream(AFCFileService service, string path, AFCFileMode mode, long start, long length)
        {
            this.service = service;
            this.path = path;
            this.mode = mode;
            this.start = start;
            this.windowLength = length;

            AFCErrorCode error = service.Client.FileOpen(path, mode, out this.handle);
            if (error != AFCErrorCode.Success)
            {
                if (error == AFCErrorCode.NotFound)
                {
                    throw new MobileFileNotFoundException(path);
                }
                throw new MobileIOException(string.Format("AFC open '{0}' failed: {1}", path, error), (int)error);
            }
            this.opened = true;
            if (start > 0)
            {
                this.Check(service.Client.FileSeek(this.handle, SeekOrigin.Begin, start), "seek");
            }
        }

        private AFCClient Client
        {
            get
            {
                if (!this.opened)
                {
                    throw new ObjectDisposedException(this.path);
                }
                return this.service.ClientInternal ?? this.service.Client;
            }
        }

        private void Check(AFCErrorCode error, string operation)
        {
            if (error != AFCErrorCode.Success)
            {
                throw new MobileIOException(string.Format("AFC {0} '{1}' failed: {2}", operation, this.path, error), (int)error);
            }
        }

        public override bool CanRead
        {
            get { return this.opened && this.mode != AFCFileMode.WriteNew && this.mode != AFCFileMode.Truncate && this.mode != AFCFileMode.Append; }
        }

        public override bool CanSeek
        {
            get { return this.opened; }
        }

        public override bool CanWrite
        {
            get { return this.opened && this.mode != AFCFileMode.ReadOnly; }
        }

        public override long Length
        {
            get
            {
                long fileLength = this.service.GetFileLength(this.path);
                if (fileLength < 0)
                {
                    fileLength = 0;
                }
                long available = Math.Max(0, fileLength - this.start);
                return this.windowLength >= 0 ? Math.Min(available, this.windowLength) : available;
            }
        }

        public override long Position
        {
            get { return this.position; }
            set { this.Seek(value, SeekOrigin.Begin); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (this.windowLength >= 0)
            {
                count = (int)Math.Min(count, Math.Max(0, this.windowLength - this.position));
            }
            int total = 0;
            while (total < count)
            {
                int chunk = Math.Min(count - total, IOSBufferConfig.DefaultReadBufferSize);
                int read;
                this.Check(this.Client.FileRead(this.handle, buffer, offset + total, chunk, out read), "read");
                if (read <= 0)
                {
                    break;
                }
                total += read;
                this.position += read;
                if (read < chunk)
                {
                    break;
                }
            }
            return total;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            int total = 0;
            while (total < count)
            {
                int chunk = Math.Min(count - total, IOSBufferConfig.MaxWriteBufferSize);
                int written;
                this.Check(this.Client.FileWrite(this.handle, buffer, offset + total, chunk, out written), "write");
                if (written <= 0)
                {
                    throw new MobileIOException(string.Format("AFC write '{0}' wrote nothing.", this.path));
                }
                total += written;
                this.position += written;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            long target;
            switch (origin)
            {
                case SeekOrigin.Current:
                    target = this.position + offset;
                    break;
                case SeekOrigin.End:
                    target = this.Length + offset;
                    break;
                default:
                    target = offset;
                    break;
            }
            if (target < 0)
            {
                throw new IOException("Seek before the start of the stream.");
            }
            this.Check(this.Client.FileSeek(this.handle, SeekOrigin.Begin, this.start + target), "seek");
            this.position = target;
            return target;
        }

        public override void SetLength(long value)
        {
            this.Check(this.Client.SetFileSize(this.handle, this.start + value), "truncate");
            if (this.position > value)
            {
                this.Seek(value, SeekOrigin.Begin);
            }
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Copies the rest of the stream into destination on a started task.
        /// </summary>
        public new AsyncTask CopyToAsync(Stream destination)
        {
            AsyncTask task = StreamHelper.CopyToAsync(this, destination, IOSBufferConfig.DefaultReadBufferSize);
            task.Start();
            return task;
        }

        protected override void Dispose(bool disposing)
        {
            if (this.opened)
            {
                this.opened = false;
                AFCClient client = this.service.ClientInternal;
                if (client != null && client.Connected)
                {
                    client.FileClose(this.handle);
                }
            }
            base.Dispose(disposing);
        }
    }
}
