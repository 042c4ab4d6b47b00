/*
 * Opens a zip archive stored as one or more host files through SegmentedFileStream, and acts as
 * the root directory for listing its entries. The ZipFile is opened lazily by Initial on first
 * use: reads open it as it is, while every write call also starts an update batch. Added streams,
 * directories and deletions are only written when Flush commits and closes the zip, which Dispose
 * and Delete both call; the next access then reopens the file. SyncRoot is the lock that Flush
 * takes, and callers on other threads can share it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing.Imaging;
using DORLAVIO.Zip;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Backup.Archive
{
    public class ArchiveInfo : ArchiveDirectoryInfo, IDisposable
    {
        /// <summary>
        /// Lock exposed as SyncRoot; Flush takes it, but no other member here does.
        /// </summary>
        private object syncObject = new object();
        private FileAccess access;
        private string password;
        /// <summary>
        /// Applied to the zip on every Initial call, not only when the zip is opened.
        /// </summary>
        private int compresslevel;
        private ZipFile zipFile;
        /// <summary>
        /// The default of -1 lets SegmentedFileStream choose a part size from the drive's file
        /// system, while a positive value splits the archive into parts of that many bytes.
        /// </summary>
        private long segmentSize;
        private const int DefaultComplressLevel = 5;
        private const long DefaultSegmentSize = -1;

        public ArchiveInfo(string path, FileAccess access)
            : this(path, access, string.Empty, DefaultComplressLevel, DefaultSegmentSize)
        {
        }

        public ArchiveInfo(string path, FileAccess access, string password)
            : this(path, access, password, DefaultComplressLevel, DefaultSegmentSize)
        {
        }

        public ArchiveInfo(string path, FileAccess access, string password, int compresslevel)
            : this(path, access, password, compresslevel, DefaultSegmentSize)
        {
        }

        public ArchiveInfo(string path, FileAccess access, string password, int compresslevel, long segmentSize)
            : base(path)
        {
            // Pointing archive at itself lets the inherited listing methods read this zip's
            // entries, and the empty root path makes listings start at the top level.
            this.archive = this;
            this.access = access;
            this.password = password;
            this.compresslevel = compresslevel;
            this.segmentSize = segmentSize;
        }

        ~ArchiveInfo()
        {
            // Nothing is committed from the finalizer; only Dispose(true) flushes pending updates.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Flush();
            }
        }

        public override void Create()
        {
            this.Initial(true);
        }

        public override void Delete()
        {
            // The zip is committed and closed first, so no part file is still held open by it when
            // the matching part files are deleted.
            this.Flush();
            var files = SegmentedFileStream.GetSegmentFiles(new FileInfo(this.FullName));
            foreach (var f in files)
            {
                f.Delete();
            }
        }

        /// <summary>
        /// Commits any pending update and closes the zip. If another thread holds SyncRoot, it
        /// waits for it before committing and closing. Returns false when the commit or close fails.
        /// </summary>
        public bool Flush()
        {
            // The field is read once into a local, so it can be cleared while the captured
            // instance is committed and closed.
            var zipfile = this.zipFile;
            if (zipfile != null)
            {
                if (System.Threading.Monitor.TryEnter(this.SyncRoot, System.Threading.Timeout.Infinite))
                {
                    try
                    {
                        // Cleared before committing, so even when the commit or close throws, the
                        // next access opens the file anew.
                        this.zipFile = null;
                        if (zipfile.IsUpdating)
                        {
                            zipfile.CommitUpdate();
                        }
                        zipfile.Close();
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and reported to the caller by the result.
                        Loger.Write("Close ArchiveInfo Error: ", e);
                        return false;
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(this.SyncRoot);
                    }
                }
            }
            return true;
        }

        public string Password
        {
            get
            {
                return this.password;
            }
        }

        private void Initial(bool forWrite)
        {
            if (this.zipFile == null)
            {
                // Writers use OpenOrCreate and allow others only to read; without write access the
                // file must already exist, and it is shared for both reading and writing.
                FileShare fshare = FileShare.Read;
                FileMode fmode = FileMode.OpenOrCreate;
                if ((this.access & FileAccess.Write) != FileAccess.Write)
                {
                    fshare = FileShare.ReadWrite;
                    fmode = FileMode.Open;
                }
                var zipstream = new SegmentedFileStream(this.FullName, fmode, this.access, fshare, this.segmentSize);
                this.zipFile = new ZipFile(zipstream);
                this.zipFile.Password = this.password;
            }
            this.zipFile.CompressLevel = this.compresslevel;
            // BeginUpdate runs once per opened zip, and later write calls join the same pending
            // batch until Flush.
            if (forWrite && !this.zipFile.IsUpdating)
            {
                this.zipFile.BeginUpdate();
            }
        }

        internal ZipEntry[] GetEntries()
        {
            this.Initial(false);
            var list = new List<ZipEntry>();
            foreach (ZipEntry entry in this.zipFile)
            {
                list.Add(entry);
            }
            return list.ToArray();
        }

        internal ZipEntry GetEntry(string entryName)
        {
            this.Initial(false);
            return this.zipFile.GetEntry(entryName);
        }

        public void Delete(string entryName)
        {
            this.Initial(true);
            this.zipFile.Delete(entryName);
        }

        public Stream OpenRead(string entryName)
        {
            // The host archive file is checked first, and a missing file is reported with the
            // archive's path.
            if (!this.Exists) throw new MobileFileNotFoundException(this.FullName);
            this.Initial(false);
            // A negative index means no such entry, and the error then names the archive path
            // combined with the entry name.
            var index = this.zipFile.FindEntry(entryName, true);
            if (index >= 0)
            {
                return this.zipFile.GetInputStream(index);
            }
            else
            {
                throw new MobileFileNotFoundException(UnixPath.Combine(this.FullName, entryName));
            }
        }

        public Stream Create(string entryName)
        {
            this.Initial(true);
            // New entries are always stored with Deflate; the level comes from compresslevel set
            // in Initial.
            return this.zipFile.AddStream(entryName, CompressionMethod.Deflated);
        }

        public Stream Create(string entryName, DateTime dateTime)
        {
            this.Initial(true);
            Stream stream;
            this.zipFile.AddStream(entryName, CompressionMethod.Deflated, dateTime, out stream);
            return stream;
        }

        public void Create(Stream sourceStream, string entryName)
        {
            this.Initial(true);
            this.zipFile.Add(sourceStream, entryName, CompressionMethod.Deflated);
        }

        internal void AddDirectory(string entryName)
        {
            this.Initial(true);
            this.zipFile.AddDirectory(entryName);
        }

        public IArchiveDirectoryInfo[] GetDirectories(string path, SearchOption searchOption)
        {
            // The path is relative to the archive root and given without a trailing slash, because
            // GetDirectoryInfo adds one.
            var info = this.GetDirectoryInfo(path);
            if (info.Exists)
            {
                return info.GetDirectories(searchOption);
            }
            else
            {
                // A missing directory entry yields an empty array instead of an exception.
                IArchiveDirectoryInfo[] dirs = new ArchiveDirectoryInfo[0];
                return dirs;
            }
        }

        public IArchiveFileInfo[] GetFiles(string path, SearchOption searchOption)
        {
            var info = this.GetDirectoryInfo(path);
            if (info.Exists)
            {
                return info.GetFiles(searchOption);
            }
            else
            {
                IArchiveFileInfo[] files = new ArchiveFileInfo[0];
                return files;
            }
        }

        public override bool Exists
        {
            // Tests the host file at the archive path, which is the first part, not any entry
            // inside it.
            get { return !string.IsNullOrEmpty(this.FullName) && File.Exists(this.FullName); }
        }

        public bool IsUpdating
        {
            get
            {
                // False before the zip is opened, and again after Flush until the next write call.
                return this.zipFile != null && this.zipFile.IsUpdating;
            }
        }

        public object SyncRoot { get { return this.syncObject; } }

        /// <summary>
        /// Read from the host file on every call.
        /// </summary>
        public DateTime ModifiedTime { get { return File.GetLastWriteTime(this.FullName); } }
    }
}
