using System.ComponentModel;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android.Protocols
{
    /// <summary>
    /// A pass-through stream over the file's source stream. It exists so that closing it after a
    /// write updates the media record on the phone.
    /// </summary>
    internal class MediaFileStream : Stream
    {
        private AndroidDevice device;
        private IAndroidFileMedia media;
        private Stream sourceStream;
        private string deviceFilePath;

        public MediaFileStream(AndroidDevice device, IAndroidFileMedia media, Stream sourceStream, string deviceFilePath)
        {
            this.device = device;
            this.media = media;
            this.sourceStream = sourceStream;
            this.deviceFilePath = deviceFilePath;
        }

        protected override void Dispose(bool disposing)
        {
            // CanWrite is read before Close, because a closed stream reports false. Reading it
            // after Close would skip the size update and rescan.
            bool bWritable = sourceStream.CanWrite;
            if (bWritable)
            {
                // After a write, the size is copied from the final stream length and the media is
                // rescanned so the phone's media index reflects the new content.
                media.Size = sourceStream.Length;
                media.Scan(null, null);
            }

            sourceStream.Close();

            // The source is closed whether or not it was written, so this wrapper owns the stream
            // it wraps.
            base.Dispose(disposing);
        }

        public Stream Source
        {
            get
            {
                return sourceStream;
            }
        }

        #region Stream Override

        public override bool CanRead
        {
            get
            {
                return sourceStream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return sourceStream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return sourceStream.CanWrite;
            }
        }

        public override bool CanTimeout
        {
            get
            {
                return sourceStream.CanTimeout;
            }
        }

        public override int ReadTimeout
        {
            get
            {
                return sourceStream.ReadTimeout;
            }
            set
            {
                sourceStream.ReadTimeout = value;
            }
        }

        public override int WriteTimeout
        {
            get
            {
                return sourceStream.WriteTimeout;
            }
            set
            {
                sourceStream.WriteTimeout = value;
            }
        }

        public override long Position
        {
            get
            {
                return sourceStream.Position;
            }
            set
            {
                sourceStream.Position = value;
            }
        }

        public override long Length
        {
            get
            {
                return sourceStream.Length;
            }
        }

        public override void Flush()
        {
            sourceStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return sourceStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return sourceStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            sourceStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            sourceStream.Write(buffer, offset, count);
        }
        
        #endregion

        /// <summary>
        /// Progress handlers are attached to the source stream itself. Subscribers never hold a
        /// reference to this wrapper.
        /// </summary>
        public event ProgressChangedEventHandler BufferedProgressChanged
        {
            add
            {
                sourceStream.AddBufferedProgressHandler(value);
            }
            remove
            {
                sourceStream.RemoveBufferedProgressHandler(value);
            }
        }

        public StreamBufferedLevel BufferedLevel
        {
            get
            {
                return sourceStream.GetBufferedLevel();
            }
        }
    }
}
