/*
 * Presents a zip archive split across several host files as one seekable stream, so the zip
 * library can read and write it like a single file. Part 0 is the file at the given path, and part
 * i (i ≥ 1) is named by replacing the extension with its first letter and a two-digit number, e.g.
 * backup.zip, backup.z01, backup.z02. A logical position maps to part position / segmentSize, with
 * the remainder as the offset inside that part. Each part's FileStream is opened only when first
 * touched. The constructor first picks the part size, then finds existing parts and the total
 * length according to the file mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DORLAVIO.Zip;

namespace ZALRELIN.Device.Backup.Archive
{
    internal class SegmentedFileStream : Stream, IZipSegmentStream
    {
        /// <summary>
        /// Path of part 0; the names of all other parts are derived from it.
        /// </summary>
        private string path;
        /// <summary>
        /// Bytes per part. A negative value on entry means it is chosen from the drive, 0 keeps
        /// everything in part 0, and opening existing numbered parts replaces it with the length of
        /// part 0.
        /// </summary>
        private long segmentSize;
        /// <summary>
        /// Parts in order, so a part's index in the list is its part number.
        /// </summary>
        private List<Segment> segments;
        private FileMode fileMode;
        private FileAccess fileAccess;
        private FileShare fileShare;
        /// <summary>
        /// Extension of path without the dot, e.g. "zip"; an empty extension leaves
        /// firstExtensionChar at 'z'.
        /// </summary>
        private string zipExtension;
        private char firstExtensionChar;
        /// <summary>
        /// Logical position across all parts; changing it does not touch any part's stream until
        /// the next Read or Write.
        /// </summary>
        private long position;
        /// <summary>
        /// Logical length: the sum of the part sizes found at open, raised by writes past the end,
        /// or set by SetLength.
        /// </summary>
        private long length;

        public SegmentedFileStream(string path, FileMode mode, FileAccess access, FileShare share, long segmentSize)
        {
            this.path = path;
            this.fileMode = mode;
            this.fileAccess = access;
            this.fileShare = share;
            this.segmentSize = segmentSize;
            this.segments = new List<Segment>();
            // Order matters: InitSegments may overwrite the computed size with the length of an
            // existing part 0.
            this.AutoCalcSegmentSize();
            this.InitSegments();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Parts whose stream was never opened hold no handle, and Segment.Dispose skips
                // them.
                foreach(var seg in this.segments)
                {
                    seg.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public override void Flush()
        {
            foreach(var seg in this.segments)
            {
                seg.Flush();
            }
        }

        public static FileInfo[] GetSegmentFiles(FileInfo fileInfo)
        {
            var dir = fileInfo.Directory;
            var extension = fileInfo.Extension.TrimStart(new char[] { '.' });
            char firstext = 'z';
            if(extension.Length > 0) firstext = extension[0];
            // Base name, a dot, the first extension letter and one '?' for each remaining letter:
            // "backup.zip" gives "backup.z??", which matches backup.zip and backup.z01 up to
            // backup.z99 in the same folder, as well as any other file fitting that pattern.
            var matchctx = System.IO.Path.ChangeExtension(fileInfo.Name, null)+"."+firstext+new string('?', extension.Length-1);
            var files = dir.GetFiles(matchctx, SearchOption.TopDirectoryOnly);
            return files;
        }

        public void Delete()
        {
            foreach(var seg in this.segments)
            {
                File.Delete(seg.Path);
            }
        }


        public bool NeedSegment
        {
            get { return this.segmentSize > 0; }
        }

        public int SegmentIndex
        {
            get
            {
                var value = 0;
                if (this.segmentSize > 0)
                {
                    // Same mapping as GetCurrentSegment: with 100-byte parts, position 250 lies in
                    // part 2.
                    value = (int)(this.position / this.segmentSize);
                }
                return value;
            }
        }

        public override bool CanRead
        {
            get { return (this.fileAccess & FileAccess.Read) == FileAccess.Read; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return (this.fileAccess & FileAccess.Write) == FileAccess.Write; }
        }

        public override long Length
        {
            get { return this.length; }
        }

        public override long Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.Seek(value, SeekOrigin.Begin);
            }
        }

        private void AutoCalcSegmentSize()
        {
            // Runs only for a negative size; a size of 0 or above from the caller is kept.
            if (this.segmentSize < 0)
            {
                string driverFormat = "FAT";
                try
                {
                    FileInfo fi = new FileInfo(this.path);
                    DriveInfo di = new DriveInfo(fi.Directory.Root.Name);
                    // Format of the drive holding the path's root; if it cannot be read, the "FAT"
                    // default stays.
                    driverFormat = di.DriveFormat;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("GetDriveFormat Error: " +e.Message);
                }
                // Each known format gets a fixed part size; ((long)1 << 32) - 1 is 4294967295
                // bytes and ((long)1 << 31) - 1 is 2147483647 bytes.
                switch (driverFormat.ToUpper())
                {
                    case "NTFS":
                        this.segmentSize = 2199023254528L;
                        break;
                    case "FAT32":
                        this.segmentSize = ((long)1 << 32) - 1;
                        break;
                    case "APFS":
                    case "HFS":
                        this.segmentSize = 9223372034707292160L;
                        break;
                    case "FAT":
                        this.segmentSize = ((long)1 << 31) - 1;
                        break;
                    case "EXFAT":
                        this.segmentSize = 9223372034707292160L;
                        break;
                    default:
                        // For unknown formats, a read-only stream is effectively never split,
                        // while writable streams use the 2147483647-byte size.
                        if (this.fileAccess == FileAccess.Read)
                        {
                            this.segmentSize = long.MaxValue;
                        }
                        else
                        {
                            this.segmentSize = ((long)1 << 31) - 1;
                        }
                        break;
                }
            }
        }

        private void InitSegments()
        {
            var fileInfo = new FileInfo(this.path);
            var dir = fileInfo.Directory;
            FileInfo[] files;
            // A missing folder is created unless the mode is Open, and in that case there are no
            // parts to inspect.
            if (!fileInfo.Directory.Exists && this.fileMode != FileMode.Open)
            {
                dir.Create();
                files = new FileInfo[0];
            }
            else
            {
                files = GetSegmentFiles(fileInfo);
            }
            this.zipExtension = fileInfo.Extension.TrimStart(new char[] { '.' });
            this.firstExtensionChar = 'z';
            if(this.zipExtension.Length>0)this.firstExtensionChar = this.zipExtension[0];
            switch (this.fileMode)
            {
                case FileMode.CreateNew:
                    if (files.Length > 0)
                    {
                        // CreateNew refuses when any matching part file already exists.
                        throw new MobileIOException(string.Format("File '{0}' Exists.", files[0]));
                    }
                    break;
                case FileMode.Create:
                case FileMode.Truncate:
                    // Create and Truncate delete every matching part, and fileMode becomes Create
                    // so that parts opened later also start empty.
                    foreach (var file in files)
                    {
                        file.Delete();
                    }
                    this.fileMode = FileMode.Create;
                    break;
                case FileMode.Open:
                case FileMode.OpenOrCreate:
                    //为了加快打开速度，只访问第一个分段zip文件和.zip在最后面的分段文件
                    var segFiles = new SortedList<int, FileInfo>();
                    foreach (var file in files)
                    {
                        var extension = file.Extension.TrimStart(new char[] { '.' });
                        // The file with the original extension is part 0, and its size counts
                        // toward the length.
                        if (string.Equals(extension, this.zipExtension, StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.AddFirstSegment();
                            this.length += file.Length;
                        }
                        int index;
                        // Leading copies of the first extension letter, in either case, are
                        // stripped before parsing: "z01" gives 1, while "zip" leaves "ip", which
                        // does not parse.
                        if (int.TryParse(extension.TrimStart(new char[]{char.ToUpper(this.firstExtensionChar), char.ToLower(this.firstExtensionChar)} ), out index))
                        {
                            // The SortedList keeps numbered parts in numeric order, so they are
                            // appended after part 0 as z01, z02 and so on.
                            segFiles.Add(index, file);
                        }
                    }
                    // Numbered parts are used only when part 0 was found; the part size is then
                    // the length of part 0, so a part 0 of 1000 bytes makes position 2500 fall in
                    // z02 at offset 500.
                    if (segFiles.Count > 0 && this.segments.Count > 0)
                    {
                        this.segmentSize = this.segments[0].Stream.Length;
                        foreach(var segfile in segFiles)
                        {
                            var segment = new Segment(this, segfile.Value.FullName);
                            this.segments.Add(segment);
                            this.length += segfile.Value.Length;
                        }
                    }
                    break;
                case FileMode.Append:
                    // Append is rejected.
                    throw new ArgumentException(null, "fileMode");
            }
        }

        /// <summary>
        /// One part file, whose stream is opened on first access with the owner's mode, access and
        /// share settings.
        /// </summary>
        private class Segment
        {
            private SegmentedFileStream owner;
            private string path;
            private Stream stream;

            public Segment(SegmentedFileStream owner, string path)
            {
                this.owner = owner;
                this.path = path;
            }

            public void Dispose()
            {
                var stream = this.stream;
                if (stream != null)
                {
                    this.stream = null;
                    stream.Dispose();
                }
            }

            public void Flush()
            {
                if(this.stream!=null && this.stream.CanWrite)
                {
                    this.stream.Flush();
                }
            }

            public Stream Stream
            {
                get
                {
                    if (this.stream == null)
                    {
                        // The owner's FileMode is reused, so Create (Truncate is turned into Create
                        // above) also applies to every part opened later.
                        this.stream = new FileStream(this.path, owner.fileMode, owner.fileAccess, owner.fileShare, 65536);
                    }
                    return this.stream;
                }
            }

            public string Path
            {
                get
                {
                    return path;
                }
            }
        }

        /// <summary>
        /// Part 0 is added on demand, so a new or empty archive still gets a first part at path.
        /// </summary>
        private Segment AddFirstSegment()
        {
            if (this.segments.Count == 0)
            {
                var segment = new Segment(this, this.path);
                this.segments.Add(segment);
                return segment;
            }
            return this.segments[0];
        }

        private Segment GetSegment(int index)
        {
            if (index == 0)
            {
                return this.AddFirstSegment();
            }
            var count = this.segments.Count;
            if (index >= count)
            {
                // The last existing part is flushed before new parts are added after it.
                this.segments[count-1].Flush();
                // Every missing part up to index is added, so the list index always equals the
                // part number; with parts 0 and 1 present, asking for 3 adds parts 2 and 3.
                for (var i = count; i <= index; ++i)
                {
                    // For path backup.zip and i = 3 this gives backup.z03.
                    var path = System.IO.Path.ChangeExtension(this.path, string.Format(this.firstExtensionChar + "{0:D2}", i));
                    var segment = new Segment(this, path);
                    this.segments.Add(segment);
                }
            }
            return this.segments[index];
        }

        private Segment GetCurrentSegment(out long segPosition)
        {
            int index = 0;
            if (this.segmentSize > 0)
            {
                // Example: with segmentSize 100, position 250 gives part 2 at offset 50.
                index = (int)(this.position / this.segmentSize);
                segPosition = this.position % this.segmentSize;
            }
            else
            {
                segPosition = this.position;
            }
            return this.GetSegment(index);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var readCount = 0;
            var remain = count;
            do
            {
                long segPosition;
                var stream = this.GetCurrentSegment(out segPosition).Stream;
                // The part stream is repositioned only when it differs, because Seek or work in
                // other parts may have moved the logical position.
                if (segPosition != stream.Position)
                {
                    stream.Position = segPosition;
                }
                // How many bytes can be read before the next part starts.
                long segRemain = this.segmentSize - segPosition;
                if (!this.CanWrite) 
                {
                    // Read-only streams use the real part length instead, so a part shorter than
                    // segmentSize ends where its file ends.
                    segRemain = stream.Length - segPosition;
                }
                // A size of 0 means a single unbounded part.
                if (this.segmentSize <= 0)
                {
                    segRemain = long.MaxValue;
                }
                int read;
                if (remain <= segRemain)
                {
                    read = stream.Read(buffer, offset, remain);
                }
                else
                {
                    read = stream.Read(buffer, offset, (int)segRemain);
                }
                // A zero read ends the loop, so the returned count can be smaller than requested
                // when the data runs out.
                if (read <= 0) break;
                readCount += read;
                remain -= read;
                offset += read;
                this.position += read;
            } while (remain > 0);
            return readCount;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            var newpos = this.position;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    newpos = offset;
                    break;
                case SeekOrigin.Current:
                    newpos += offset;
                    break;
                case SeekOrigin.End:
                    // Measured from the logical length, so End with offset 0 lands just past the
                    // last byte.
                    newpos = this.length + offset;
                    break;
            }
            // Positions past the end are allowed; only negative positions throw.
            if(newpos < 0)
            {
                throw new MobileIOException("An attempt was made to move the position before the beginning of the stream.");
            }
            this.position = newpos;
            return newpos;
        }

        public override void SetLength(long value)
        {
            // Only the logical length and position change; no part file is resized.
            this.length = value;
            if (this.position > value) this.position = value;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            int remain = count;
            do
            {
                long segPosition;
                var stream = this.GetCurrentSegment(out segPosition).Stream;
                // Always repositioned, because an earlier call may have left this part's stream
                // somewhere else.
                stream.Position = segPosition;
                long segRemain = this.segmentSize - segPosition;
                if (this.segmentSize <= 0)
                {
                    segRemain = long.MaxValue;
                }
                int writeCount = 0;
                // A write stops at the part boundary, and the loop sends the rest to the next
                // part: with segmentSize 100, position 90 and 30 bytes, 10 bytes go to the current
                // part and 20 go to the start of the next.
                if (remain <= segRemain)
                {
                    writeCount = remain;
                    stream.Write(buffer, offset, remain);
                }
                else
                {
                    writeCount = (int)segRemain;
                    stream.Write(buffer, offset, writeCount);
                }
                remain -= writeCount;
                offset += writeCount;
                this.position += writeCount;
                // The length grows only when writing past the current end; overwriting existing
                // bytes keeps it.
                if (this.position > this.length)
                {
                    this.length = this.position;
                }
            } while (remain > 0);
        }
    }
}
