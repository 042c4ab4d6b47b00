/*
 * Stream types for MTP file transfer. AutoDelFileStream is a local FileStream that deletes its
 * file once it is disposed or finalized. MtpFileStream has two forms: one built around an existing
 * object, and one made by Create that writes a new item named under a parent folder and flushes on
 * Close. The positioning and capability members, Read and Write all throw NotSupportedException.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.MTP
{
    /// <summary>
    /// Removes its backing file when the stream is disposed, whether through Dispose, Close or the
    /// finalizer.
    /// </summary>
    public class AutoDelFileStream : FileStream
    {
        string filePath;
        public AutoDelFileStream(string path, FileMode mode)
            : base(path, mode)
        {
            filePath = path;
        }

        ~AutoDelFileStream()
        {
            // Close already leads to Dispose(true), so the explicit Dispose(true) runs a second
            // time; the File.Exists check turns the repeated delete into a no-op.
            this.Close();
            this.Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            // The base closes the handle first, so this stream no longer holds the file open when
            // it is deleted.
            base.Dispose(disposing);
            // Runs on both the disposing path and the finalizer path.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }

    class MtpFileStream : Stream
    {
        private MtpFileObject mtpObject;
        private MtpFileObject parentObject;
        private bool isWriting;
        private string name;
        private string path;

        private MtpFileStream(MtpFileObject mtpObject)
        {
            this.mtpObject = mtpObject;
        }
        private MtpFileStream(MtpFileObject parentObject, string name)
        {
            this.parentObject = parentObject;
            // Only the parent-and-name form is a writing stream; the read form leaves isWriting
            // false.
            isWriting = true;
            this.name = name;
            // The target path is the parent's path joined with the name in Unix style.
            this.path = System.IO.UnixPath.Combine(parentObject.FullPath, name);
        }

        public override void Close()
        {
            if (this.isWriting)
            {
                // A writing stream gets one last flush before the base close releases it.
                this.Flush();
            }
            base.Close();
        }

        public override void SetLength(long value)
        {
        }

        private void CreateStream(long length)
        {

        }

        public static MtpFileStream OpenRead(MtpFileObject mtpObject)
        {
            return null;
        }

        /// <summary>
        /// Makes a writing stream. The parent must be non-null because the constructor reads its
        /// FullPath.
        /// </summary>
        public static MtpFileStream Create(MtpFileObject parentObject, string name)
        {
            return new MtpFileStream(parentObject, name);
        }

        public MtpObject Handle
        {
            get
            {
                return this.mtpObject;
            }
        }

        public override bool CanRead
        {
            // Capability checks throw instead of returning false, so callers that probe CanRead,
            // CanSeek or CanWrite get NotSupportedException.
            get { throw new NotSupportedException(); }
        }

        public override bool CanSeek
        {
            get { throw new NotSupportedException(); }
        }

        public override bool CanWrite
        {
            get { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
