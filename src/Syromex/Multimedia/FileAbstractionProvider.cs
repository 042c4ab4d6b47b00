/*
 * Adapts a device file provider to the meta-tag library's file abstraction so tags can be read
 * from it. Each ReadStream access opens a new random-access read stream, which CloseStream closes
 * if it is not null; writing throws NotSupportedException.
 */
using System;
using System.IO;

namespace Syromex.Multimedia
{
    /// <summary>
    /// Stream适配器，支持文件系统中的文件
    /// </summary>
    public class FileAbstractionProvider : MetaTags.AbstractMetaFile.IFileAbstraction
    {
        private ZALRELIN.Device.IFileProvider fileSource;

        public FileAbstractionProvider(ZALRELIN.Device.IFileProvider fileSource)
        {
            this.fileSource = fileSource;
        }

        public string Name
        {
            get { return fileSource.Name; }
        }

        public Stream ReadStream
        {
            get { return fileSource.OpenRead(FileOptions.RandomAccess); }
        }

        public Stream WriteStream
        {
            get { throw new NotSupportedException(); }
        }

        public void CloseStream(Stream stream) 
        {
            if (stream != null)
            {
                stream.Close();
            }
        }
    }
}
