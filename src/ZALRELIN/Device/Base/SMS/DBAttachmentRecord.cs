/*
 * Holds one attachment row read from the SMS database and copies it into an IOSAttachmentRecord.
 * The text constructor builds a text-only row with no filename. Fill treats such a row as plain
 * text. A row that has a filename is mapped to a device path, resolved to local file and preview
 * paths, and sized from the local file when the row stores zero bytes.
 */
namespace ZALRELIN.Device.Base.SMS {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    internal class DBAttachmentRecord {
        [Obfuscation]
        public int msg_id;
        [Obfuscation]
        public int id;
        [Obfuscation]
        public string guid;
        [Obfuscation]
        public string name;
        [Obfuscation]
        public string filename;
        [Obfuscation]
        public string mime_type;
        [Obfuscation]
        public long created_date;
        [Obfuscation]
        public long start_date;
        [Obfuscation]
        public int transfer_state;
        [Obfuscation]
        public long total_bytes;

        public DBAttachmentRecord() {
        }

        /// <summary>
        /// Builds a text-only row: the id is random, seeded from a fresh GUID's hash, and filename
        /// stays null, so Fill takes its text-only branch.
        /// </summary>
        public DBAttachmentRecord(string text) {
            id = new Random(Guid.NewGuid().GetHashCode()).Next();
            guid = Guid.NewGuid().ToString().ToUpper();
            mime_type = "text/plain";
            name = text;
        }

        public void Fill(IBaseIOSSmsItem item, IOSAttachmentRecord record, string smsRootPath, bool useHashFileName) {
            record.id = this.id;
            record.guid = this.guid;
            if (!string.IsNullOrEmpty(filename)) {
                string filteredFileName = PathUtils.ReplacePathInvalidChars(filename, ' ');
                // Display text uses the stored name if there is one, otherwise the last path
                // segment with invalid characters turned into spaces; fileName copies this text,
                // not the path.
                if (!string.IsNullOrEmpty(name)) {
                    record.text = name;
                }
                else {
                    record.text = Path.GetFileName(filteredFileName);
                }
                record.fileName = record.text;
                // A leading '~' is dropped and the rest is joined to VarMobilePath. Truncating to
                // 248 characters rewrites the field itself, so a later Fill sees the shortened
                // value.
                if (!string.IsNullOrEmpty(this.filename) && this.filename.StartsWith("~"))
                {
                    if (this.filename.Length > 0xf8)
                    {
                        this.filename = this.filename.Substring(0, 0xf8);
                    }
                    record.path = UnixPath.Combine(IOSSMSDBGeneral.VarMobilePath, this.filename.Substring(1));
                }
                else {
                    record.path = this.filename;
                }
                record.fileSize = this.total_bytes;
                // The size is read from disk only when the path resolves and the row stored zero
                // bytes; a failed read is traced and leaves fileSize at zero.
                if (item.DevicePathToLocalPath(smsRootPath, record.path, useHashFileName, ((IMsgItem)item).SendState.Equals(SmsSendState.Sent), out record.localPath, out record.locpreviewPath, out record.extension, out record.needFlipPreview)) {
                    if (total_bytes == 0) {
                        try {
                            FileInfo f = new FileInfo(record.localPath);
                            if (f.Exists) {
                                record.fileSize = f.Length;
                            }
                        }
                        catch (Exception e) {
                            Trace.WriteLine(e);
                        }
                    }
                }
            }
            else {
                record.text = name;
            }

            record.mimeType = mime_type;
            record.createTime = DateTimeUtils.DateTimeFrom2001(this.created_date);
            record.modifiedTime = DateTimeUtils.DateTimeFrom2001(this.start_date);
            record.mediaType = MediaTypeHelper.MediaTypeByMimeType(this.mime_type);
        }
    }
}
