/*
 * Wraps one file or folder item on an MTP device, and delegates every read, write, delete and
 * metadata query to PlatformAdapter, passing itself so the adapter can use its device, path and
 * id. The file size is cached in a field after the first non-zero answer, while the timestamps are
 * fetched anew on each access.
 */
using System;
using System.IO;
using ZALRELIN.Utilities;
using ZALRELIN.Device.Platform;
using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.MTP
{
    public class MtpFileObject : MtpObject
    {
        private long msize;

        public MtpFileObject(MtpDevice device, MtpObject parent,
        string fullpath, string objectid, MTP_File_Type filetype)
            : base(device, parent, fullpath, objectid, filetype)
        {
        }

        public Stream readMtpFile(AsyncTask task)
        {
            return PlatformAdapter.ReadFileToStream(this, task);
        }


        public bool writeMtpFile(AsyncTask task, Stream sourceStream)
        {
            string newValue = null;
            // The write may assign a new device id; it replaces the local one only on success with
            // a non-empty value.
            bool state = PlatformAdapter.WriteMtpFile(this, task, sourceStream, out newValue);
            if (state && !string.IsNullOrEmpty(newValue))
            {
                // objectid is the inherited field first set through the base constructor, so the
                // object now carries the id the write returned.
                objectid = newValue;
            }
            return state;
        }

        public bool deleteMtpFile(bool recursive)
        {
            return PlatformAdapter.DeleteMtpFile(this, recursive);
        }

        //
        // 属性
        //
        public long FileSize
        {
            get
            {
                // Zero means "not fetched", so an empty file is queried again on every read.
                if (msize == 0)
                {
                    msize = PlatformAdapter.GetMtpFileSize(this);
                }
                return msize;
            }
            // Setting a non-zero size skips the adapter query on the next read; setting zero makes
            // the next read query again.
            set
            {
                msize = value;
            }
        }

        /// <summary>
        /// Not cached: each read of either timestamp calls the adapter again.
        /// </summary>
        public DateTime CreationTime
        {
            get
            {
                return PlatformAdapter.GetFileCreationTime(this);
            }
        }

        public DateTime LastWriteTime
        {
            get
            {
                return PlatformAdapter.GetFileLastWriteTime(this);
            }
        }

    }
}
