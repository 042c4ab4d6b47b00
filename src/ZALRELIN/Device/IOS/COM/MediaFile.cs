/*
 * Adapts a name and an already open stream to the tag library's file abstraction, handing back
 * that same stream for both reading and writing.
 */
using System.IO;

namespace ZALRELIN.Device.IOS.COM
{
    class MediaFile : Syromex.Multimedia.MetaTags.AbstractMetaFile.IFileAbstraction
    {
        private string name;
        private Stream stream;
        public MediaFile(string name, Stream stream)
        {
            this.name = name;
            this.stream = stream;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public Stream ReadStream
        {
            get
            {
                return stream;
            }
        }

        public Stream WriteStream
        {
            get
            {
                return stream;
            }
        }

        /// <summary>
        /// Does nothing, so the stream stays open after the tag library finishes and whoever passed
        /// it in must close it.
        /// </summary>
        public void CloseStream(Stream stream)
        {
        }
    }
}
