/*
 * Writes a version-5 mbdb manifest describing the device's camera roll, record by record, through
 * one BinaryWriter. GetBuildTask picks this class unless the target file is named Manifest.db, in
 * which case MdbFileBuildTask is used. OnWork creates the file and WriteManifestmbdb writes the
 * header. Unless an empty database was requested, it then adds CameraRollDomain directory records,
 * PhotoData, PhotoStreamsData and hidden DCIM entries listed over AFC, the DCIM subdirectories,
 * and one record with properties per photo from the camera database. Each record takes the next
 * inode from maxNodeId, and cancellation is checked between steps, which leaves a shorter file;
 * any exception deletes the file and is thrown on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS;
using ZALRELIN.IO;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    internal class MbdbFileBuildTask : AsyncTask
    {
        private AMDevice device;
        private IMutableFileInfo manifestDbFileInfo;
        /// <summary>
        /// Set in OnWork and valid only while the created stream is open; all Write helpers go
        /// through it.
        /// </summary>
        private BinaryWriter writer;
        /// <summary>
        /// Starts at 0 and is pre-incremented for each record, so the first record gets inode 1,
        /// the second gets 2, and so on.
        /// </summary>
        private uint maxNodeId;
        /// <summary>
        /// When true, only the 6-byte header is written.
        /// </summary>
        private bool buildEmptydb;

        public MbdbFileBuildTask(AMDevice device, IMutableFileInfo manifestDbFileInfo, bool buildEmptydb)
        {
            this.device = device;
            this.manifestDbFileInfo = manifestDbFileInfo;
            this.buildEmptydb = buildEmptydb;
        }

        public static AsyncTask GetBuildTask(AMDevice device, IMutableFileInfo manifestDbFileInfo, bool buildEmptydb)
        {
            // The name comparison ignores case, so "manifest.DB" also selects MdbFileBuildTask;
            // any other name, such as Manifest.mbdb, gets this class.
            if (string.Equals(manifestDbFileInfo.Name, "Manifest.db", StringComparison.OrdinalIgnoreCase))
            {
                return new MdbFileBuildTask(device, manifestDbFileInfo, buildEmptydb);
            }
            return new MbdbFileBuildTask(device, manifestDbFileInfo, buildEmptydb);
        }

        protected override bool OnWork(object workUserState)
        {
            bool ok = false;
            Loger.WriteLine("Build Mbdb Start");
            try
            {
                // Writing happens inside the using block, so the stream is closed before the file
                // is deleted on error.
                using (Stream stream = this.manifestDbFileInfo.Create())
                {
                    this.writer = new BinaryWriter(stream);
                    this.WriteManifestmbdb();
                }

                Loger.WriteLine("Build Mbdb Finished.");
                ok = true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Build Mbdb Error: ", ex);
                //build fail, delete this file
                this.manifestDbFileInfo.Delete();
                // Because the exception is rethrown, the method never returns false; callers see
                // either true or the exception.
                throw;
            }
            return ok;
        }

        private const string cameraDomain = "CameraRollDomain";

        private void WriteManifestmbdb()
        {
            // Six bytes: the four-character signature followed by version 05 00, as laid out in
            // the format notes of WriteMbdbFileNode.
            byte[] header = new byte[] { 0x6D, 0x62, 0x64, 0x62, 0x05, 0 };
            Write(header);

            if (this.buildEmptydb)
            {
                return;
            }

            if (IsCancelled)
            {
                return;
            }

            //备份CameraRoll子域
            WriteCameraRollDomain();
        }

        private void WriteCameraRollDomain()
        {
            // 主目录 root only (directory, 0711)
            WriteMbdbDirNode(MbdbFileBuildTask.cameraDomain, string.Empty, MbdbProtectionClass.Link, 0x41C9);

            // Media目录 root only (directory, 0750)
            WriteMbdbDirNode(MbdbFileBuildTask.cameraDomain, "Media", MbdbProtectionClass.Link, 0x41E8);
            // DCIM目录 root only (directory, 0750)
            WriteMbdbDirNode(MbdbFileBuildTask.cameraDomain, "Media/DCIM", MbdbProtectionClass.Link, 0x41E8);

            // Root, Media and Media/DCIM are written before the first cancel check, so even a
            // cancelled non-empty build holds these three records.
            if (IsCancelled)
            {
                return;
            }

            //PhotoData 和 DCIM/MISC 目录
            IList<IFileSystemInfo> mfiles = GetPhotoDataFiles();
            // Entries with an empty FullName are skipped; each other entry is written under Media
            // with no properties, and entries that are neither a file nor a directory produce no
            // record.
            foreach (var item in mfiles)
            {
                if (IsCancelled)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(item.FullName))
                    this.WriteMbdbFileNode(MbdbFileBuildTask.cameraDomain, "Media", item, 0);
            }

            if (IsCancelled)
            {
                return;
            }

            //DCIM/100APPLE 等目录
            foreach (var item in GetCameraRollDomainDirs())
            {
                if (IsCancelled)
                {
                    return;
                }

                // Each DCIM subdirectory is written as a 0755 directory under Media.
                this.WriteMbdbDirNode(MbdbFileBuildTask.cameraDomain, UnixPath.Combine("Media", item), MbdbProtectionClass.Link, 0x41ED);
            }

            // Tells the catch block whether photo records had started to be written.
            bool writingRecords = false;
            try
            {
                //CameraRollDB 例如: 100__007GCameraDB (不加密 用 CameraRollDomain 子域下面的 /Media/PhotoData/Photos.sqlite )
                string dbRebuildUuid = string.Empty;
                IList<CameraDB.PhotoInfo> files = null;
                // Stays false here, so photo times come from the camera database rather than from
                // AFC file info.
                bool useFileTime = false;
                // The photo resource lock is held while the camera database is loaded and queried,
                // and it is released before any photo record is written.
                lock (this.device.GetResLock(AMDeviceResKey.Photo))
                {
                    lock (this.device.GetResLock(AMDeviceResKey.Photo))
                    {
                        CameraDBLoadTask task = new CameraDBLoadTask(this.device, true, null, null);
                        if (ExecuteTask(task))
                        {
                            using (CameraDB camerDB = task.CameraDB)
                            {
                                // If the database does not exist, files stays null and no photo
                                // records are written.
                                if (camerDB.Exists)
                                {
                                    dbRebuildUuid = camerDB.GetRebuildUuid();

                                    files = camerDB.QueryCameraPhotos();
                                }
                            }
                        }
                    }
                }
                if (files != null)
                {
                    writingRecords = true;
                    foreach (var item in files)
                    {
                        if (IsCancelled)
                        {
                            return;
                        }

                        this.WriteMbdbCameraRollFileNode(MbdbFileBuildTask.cameraDomain, "Media", item, dbRebuildUuid, useFileTime);
                    }
                }
            }
            catch (Exception ex)
            {
                // Camera-db errors are logged and swallowed, so the manifest still holds the
                // directory records; an error while writing the photo records is thrown on, as it
                // leaves a half-written record.
                Loger.Write("Build CameraRollDB Files Error: ", ex);
                if (writingRecords)
                {
                    throw;
                }
            }

            if (IsCancelled)
            {
                return;
            }
        }

        private void WriteMbdbCameraRollFileNode(string domain, string suffix, CameraDB.PhotoInfo photo, string dbRebuildUuid, bool useFileTime)
        {
            string filePath = UnixPath.Combine(photo.directory, photo.filename);

            // A zero DateTime equals default(DateTime), so unless useFileTime supplies a value,
            // WriteMbdbFileNode replaces the access time with the modify time.
            DateTime accessTime = new DateTime(0);
            DateTime modifyTime = photo.TimeModified;
            DateTime createTime = photo.TimeCreated;

            IFileSystemInfo info;
            if (useFileTime)
            {
                AFCFileInfo fileInfo = this.device.FileService.GetFileInfo(filePath);
                info = fileInfo;
                if (fileInfo != null && info.Exists)
                {
                    accessTime = info.LastAccessTime;
                    modifyTime = info.LastWriteTime;
                    createTime = info.CreationTime;
                }
            }

            //通过反复修改备份出来的mbdb文件，找到此处不同字节会导致没有下面的属性获取不了（iOS8）,但导数据时按没有checksum计算的而且没有trashed或3属性也还是会导出照片列表(getvalue for ijwhkbcfjbiujsdf returned 2)
            //所以需直接填0xFFFF，这样前面的mbdbreader会stream.Seek(checksumSize, SeekOrigin.Current);整个checksum都不会被解析,就算checksum其实有若干字节,5.4.1
            //而如果是填0x1234形式则mbdbreader解析checksum时会把后面的字节都当成checksum, 5.5.2
            byte[] checksum = null;

            // The count must equal the property nodes written below: seven always, plus trashed
            // and customLocation when present; a trashed photo without location data gives 8.
            byte modifyCount; //有多少属性 //7 8 9
                              //属性
                              //com.apple.assetsd.assetType
                              //com.apple.assetsd.avalanche.type  //有元素
                              //com.apple.assetsd.UUID			       
                              //com.apple.assetsd.dbRebuildUuid		
                              //com.apple.assetsd.originalFilename			
                              //com.apple.assetsd.addedDate			
                              //com.apple.assetsd.customCreationDate		
                              //com.apple.assetsd.trashed (只有删除的照片才有)
                              //com.apple.assetsd.customLocation (可选)
            modifyCount = (byte)(7 + (photo.trashed > 0 ? 1 : 0) + (photo.locationdata != null ? 1 : 0));

            int mode = 0x81A4; // regular file, 0644
            // Photo records use protection class 3 and the database file size, and the path is
            // filePath joined under the Media suffix.
            this.WriteMbdbFileNode(domain, UnixPath.Combine(suffix, filePath), accessTime, modifyTime, createTime, (ulong)photo.filesize, mode, MbdbProtectionClass.ProtectionClass3, modifyCount, checksum);

            //com.apple.assetsd.assetType
            this.WriteMbdbPropertyNode("com.apple.assetsd.assetType", (ushort)photo.assetype);
            //ushort  3-normal 5-live photo
            //com.apple.assetsd.avalanche.type  //
            this.WriteMbdbPropertyNode("com.apple.assetsd.avalanche.type", (ushort)0);
            //com.apple.assetsd.UUID
            this.WriteMbdbPropertyNode("com.apple.assetsd.UUID", CameraDB.GuidFrom(photo.uid).GetBytes());

            // A string value goes through the object overload and is written as UTF-8 bytes.
            this.WriteMbdbPropertyNode("com.apple.assetsd.dbRebuildUuid", dbRebuildUuid);

            //com.apple.assetsd.originalFilename
            this.WriteMbdbPropertyNode("com.apple.assetsd.originalFilename", photo.originfilename);
            //com.apple.assetsd.addedDate
            this.WriteMbdbPropertyNode("com.apple.assetsd.addedDate", new NSPropertyList(photo.TimeAdded).ToPlist());
            //com.apple.assetsd.customCreationDate
            this.WriteMbdbPropertyNode("com.apple.assetsd.customCreationDate", new NSPropertyList(photo.TimeCreated).ToPlist());
            // Only trashed values above zero add a property, matching the count computed above.
            if (photo.trashed > 0)
            {
                //com.apple.assetsd.trashed
                this.WriteMbdbPropertyNode("com.apple.assetsd.trashed", (ushort)photo.trashed);
            }
            if (photo.locationdata != null)
            {
                //com.apple.assetsd.customLocation
                this.WriteMbdbPropertyNode("com.apple.assetsd.customLocation", photo.locationdata);
            }
        }

        private void AddDirs(IList<string> dirs, ICollection<IFileSystemInfo> files)
        {
            // Copies only each entry's FullName; the caller later joins these under Media.
            foreach (var item in files)
            {
                dirs.Add(item.FullName);
            }
        }

        private IList<string> GetCameraRollDomainDirs()
        {
            List<string> dirs = new List<string>();
            // Lists only directory entries under DCIM.
            ICollection<IFileSystemInfo> files = this.device.FileService.GetFilesInfo(this, "DCIM", AFCFileType.Directory, false);
            AddDirs(dirs, files);
            return dirs;
        }

        private IList<IFileSystemInfo> GetPhotoDataFiles()
        {
            List<IFileSystemInfo> r = new List<IFileSystemInfo>();
            //PhotoData目录
            AFCDirectoryInfo dir = this.device.FileService.GetDirectoryInfo("PhotoData");
            // A missing directory is skipped; the directory itself is added before its listed
            // contents, so its record comes first.
            if (dir != null)
            {
                r.Add(dir);
            }
            // On cancel, the entries gathered so far are returned, and the caller checks
            // cancellation again before writing each one.
            if (IsCancelled)
            {
                return r;
            }

            ICollection<IFileSystemInfo> files = this.device.FileService.GetFilesInfo(this, "PhotoData", AFCFileType.File | AFCFileType.Directory, "Sync", true);
            r.AddRange(files);
            if (IsCancelled)
            {
                return r;
            }

            //PhotoStreams
            dir = this.device.FileService.GetDirectoryInfo("PhotoStreamsData");
            if (dir != null)
            {
                r.Add(dir);
            }

            if (IsCancelled)
            {
                return r;
            }
            files = this.device.FileService.GetFilesInfo(this, "PhotoStreamsData", AFCFileType.File | AFCFileType.Directory, true);
            r.AddRange(files);

            if (IsCancelled)
            {
                return r;
            }
            //DCIM/.MISC
            files = this.device.FileService.GetFilesInfo(this, "DCIM/.MISC", AFCFileType.File | AFCFileType.Directory, true);
            r.AddRange(files);

            if (IsCancelled)
            {
                return r;
            }
            //DCIM/.THMB
            files = this.device.FileService.GetFilesInfo(this, "DCIM/.THMB", AFCFileType.File | AFCFileType.Directory, true);
            r.AddRange(files);
            return r;
        }

        private void WriteMbdbDirNode(string domain, string filePath, MbdbProtectionClass protection, int mode)
        {
            DateTime time = DateTime.Now; //时间太旧 导致ios提示不够存储空间
            // Directory records have size 0, no properties and the same current time for all three
            // timestamps.
            this.WriteMbdbFileNode(domain, filePath, time, time,
                time, 0, mode, protection, 0);
        }

        private void WriteMbdbFileNode(string domain, string suffix, IFileSystemInfo file, int propertyCount)
        {
            string path = UnixPath.Combine(suffix, file.FullName);
            int mode;
            // Directories get mode 0755 and the default protection class; files get 0644, class 4
            // and their length; any other type writes nothing.
            if (file.FileType == FileSystemType.Directory)
            {
                mode = 0x41ED; // directory, 0755
                this.WriteMbdbFileNode(domain, path, file.LastAccessTime, file.LastWriteTime, file.CreationTime, 0, mode, default(MbdbProtectionClass), propertyCount);
            }
            else if (file.FileType == FileSystemType.File)
            {
                mode = 0x81A4; // regular file, 0644
                this.WriteMbdbFileNode(domain, path, file.LastAccessTime, file.LastWriteTime, file.CreationTime, (ulong)file.GetLength(), mode, MbdbProtectionClass.ProtectionClass4, propertyCount);
            }
        }

        private void WriteMbdbFileNode(string domain, string filePath, DateTime accessTime, DateTime modifyTime, DateTime createTime, ulong fileSize, int mode, MbdbProtectionClass protectionClass, int propertyCount, byte[] dataHash = null)
        {
            /* Byte # (0 on first byte in file) | Length (bytes) | Data Type | Field */
            //0|4|4 byte word|mbdb (just the characters 'mbdb')
            //4|2|uint8[2] 05 00 (mbdb version) 
            //--|string|App domain
            //--|string|relative filename path
            //--|string|link target (FF FF if not linked)
            //--|data|data hash (FF FF if none)
            //--|string|encryption key (FF FF if not encrypted)
            //--|2|uint16|mode
            //--|4|uint32_t|unknown (always 0x00)
            //--|4|uint32_t|inode number (increments for each node)
            //--|4|uint32_t|user ID (501)
            //--|4|uint32_t|Group ID (501)
            //--|4|uint32_t|last modification time (UTC)
            //--|4|uint32_t|last access time (UTC)
            //--|4|uint32_t|file created time (UTC)
            //--|8|uint64_t|filesize in bytes
            //--|1|uint8	|protection class
            //--|1|uint8	|Number of properties to follow

            //Properties
            //Byte # (0 on first byte in file)|Length (bytes)|Data Type|Field
            //0|2|uint16|Length of property name
            //2|nameLen|char|Property name
            //2+nameLen|2|uint16|Length of property value
            //2+nameLen+2|valueLen|char|Property value

            //写核心数据文件记录
            this.WriteString(domain);
            this.WriteString(filePath);
            this.WriteString(null);
            this.WriteData(dataHash);
            this.WriteString(null);
            // All header integers are big-endian, unlike property values, which
            // WriteMbdbPropertyNode encodes little-endian.
            this.Write(BEBitConverter.GetBytes((ushort)mode));
            this.Write(BEBitConverter.GetBytes((uint)0));

            uint inode = ++this.maxNodeId;
            this.Write(BEBitConverter.GetBytes(inode));
            this.Write(BEBitConverter.GetBytes(501u)/*uid*/);
            this.Write(BEBitConverter.GetBytes(501u)/*gid*/);

            // Callers that pass no access time, such as photo records, get the modify time
            // instead.
            if (accessTime == default(DateTime))
            {
                accessTime = modifyTime;
            }
            // The order is modify, access, created, as in the format notes above, and each value
            // is cast to a 32-bit unsigned count of seconds.
            this.Write(BEBitConverter.GetBytes((uint)modifyTime.ToEpoch1970()));
            this.Write(BEBitConverter.GetBytes((uint)accessTime.ToEpoch1970()));
            this.Write(BEBitConverter.GetBytes((uint)createTime.ToEpoch1970()));
            this.Write(BEBitConverter.GetBytes(fileSize));
            this.Write((byte)protectionClass);
            // Cast to a byte, so a count above 255 wraps; exactly this many property nodes must
            // follow before the next record.
            this.Write((byte)propertyCount);
        }

        private void WriteMbdbPropertyNode(string propertyName, object value)
        {
            byte[] bytes;

            // Maps each supported numeric type to little-endian bytes, so ushort 3 becomes 03 00;
            // a string becomes UTF-8, and an unsupported type becomes null, which is written as
            // the 0xFFFF marker.
            if (value is byte)
            {
                bytes = new byte[] { (byte)value };

            }
            else if (value is short)
            {
                bytes = LEBitConverter.GetBytes((short)value);
            }
            else if (value is int)
            {
                bytes = LEBitConverter.GetBytes((int)value);
            }
            else if (value is ushort)
            {
                bytes = LEBitConverter.GetBytes((ushort)value);

            }
            else if (value is uint)
            {
                bytes = LEBitConverter.GetBytes((uint)value);
            }

            else if (value is string)
            {
                bytes = Encoding.UTF8.GetBytes((string)value);

            }
            else if (value is Guid)
            {
                bytes = ((Guid)value).GetBytes();
            }
            else
            {
                bytes = null;

            }

            WriteMbdbPropertyNode(propertyName, bytes);
        }

        private void WriteMbdbPropertyNode(string propertyName, byte[] value)
        {
            // A null name writes nothing at all, not even the value.
            if (propertyName != null)
            {
                this.WriteString(propertyName); //种类
                this.WriteData(value); //值
            }
        }

        private void Write(byte[] data)
        {
            this.writer.Write(data);
        }

        private void Write(byte data)
        {
            this.writer.Write(data);
        }

        private void WriteData(byte[] value)
        {
            if (value != null)
            {
                // The length is capped at 65534, so the 0xFFFF marker stays reserved for null;
                // 70000 bytes are cut to their first 65534.
                int len = Math.Min(ushort.MaxValue - 1, value.Length);
                this.writer.Write(BEBitConverter.GetBytes((ushort)len));
                this.writer.Write(value, 0, len);
            }
            else
            {
                //nil
                this.writer.Write(BEBitConverter.GetBytes((ushort)0xFFFF));
            }
        }

        private void WriteString(string value)
        {
            if (value != null)
            {
                byte[] valueBuffer = Encoding.UTF8.GetBytes(value);
                // The cap applies to the UTF-8 byte count, not the character count, with the same
                // 65534 limit as WriteData.
                int len = Math.Min(ushort.MaxValue - 1, valueBuffer.Length);
                this.writer.Write(BEBitConverter.GetBytes((ushort)len));
                this.writer.Write(valueBuffer, 0, len);
            }
            else
            {
                //nil
                this.writer.Write(BEBitConverter.GetBytes((ushort)0xFFFF));
            }
        }
    }
}
