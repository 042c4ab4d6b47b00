/*
 * Exposes an already open stream and a caller-given name to the meta-tag library as a read-only
 * file abstraction; asking for a write stream throws.
 */
using System;
using System.IO;

namespace Syromex.Multimedia
{
    /// <summary>
    /// Stream适配器
    /// </summary>
    public class StreamAbstractionProvider : MetaTags.AbstractMetaFile.IFileAbstraction
    {
        private string fileName;
        private Stream stream;
        public StreamAbstractionProvider(string fileName, Stream stream)
        {
            this.fileName = fileName;
            this.stream = stream;
        }

        public string Name
        {
            get { return fileName; }
        }

        public Stream ReadStream
        {
            get { return stream; }
        }

        public Stream WriteStream
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Does nothing, so the wrapped stream stays open and whoever created it must close it.
        /// </summary>
        public void CloseStream(Stream stream) 
        {
        }
    }


}
