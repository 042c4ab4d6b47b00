/*
 * Parses one file record from a byte buffer into a FileRecord. After the base block header, the
 * record is a sequence of children, each a 2-byte length, a 1-byte property type and a payload.
 * Types 0x01, 0x03 and 0x05 set path, size and path type. Type 0x07 either gives the file length
 * or, with length -1, carries the file bytes, which are written to a fresh uniquely named folder
 * under the transfer cache. The parsed record is returned through Data.
 */
using System;
using System.Text;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Configuration;
using System.Diagnostics;

namespace ZALRELIN.Device.WinPhone
{
    class LoadPhotoBlock<T> : BaseLoadBlock<T>
        where T : class
    {
        private FileRecord fileContent;

        public LoadPhotoBlock(string databaseName)
            : base(databaseName)
        {

        }

        /// <summary>
        /// if解析失败,返回失败之前的下标位置start
        /// </summary>
        public override int ParseBlock(byte[] datas, int start)
        {
            try
            {
                start = base.ParseBlock(datas, start);
                // Bytes of the record accounted for so far, starting at 7; each child adds 3 for
                // its length and type plus its payload, so a 20-byte path moves it from 7 to 30,
                // and the loop ends once it reaches TotalRecordLength.
                int recordLength = 7;
                Int16 childLength;
                Int64 fileLength = 0;

                this.fileContent = new FileRecord();
                while (recordLength < this.TotalRecordLength)
                {
                    childLength = BitConverter.ToInt16(datas, start);
                    start += 2;
                    byte propertyType = datas[start];
                    start++;

                    switch (propertyType)
                    {
                        case 0x01:
                            fileContent.Path = Encoding.UTF8.GetString(datas, start, childLength).Trim('\0');
                            break;
                        case 0x03:
                            this.fileContent.Size = BitConverter.ToInt32(datas, start);
                            break;
                        case 0x05:
                            fileContent.PathType = Encoding.UTF8.GetString(datas, start, childLength);
                            break;
                        // The file bytes are read with the length taken from an earlier 0x07 child
                        // of normal length holding an 8-byte value; content is saved only when a
                        // path was already parsed.
                        case 0x07:
                            if (childLength == -1)//读取文件内容
                            {
                                if (!string.IsNullOrEmpty(fileContent.Path))
                                {
                                    // A new GUID-named folder per file keeps same-named files from
                                    // different records apart; an existing file of that name in it
                                    // is deleted before writing.
                                    String dir = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.TransferCachePath, "BlackBerryFile", Guid.NewGuid().ToString().Replace("-", ""));
                                    if (!Directory.Exists(dir))
                                    {
                                        Directory.CreateDirectory(dir);
                                    }
                                    String path = Path.Combine(dir, Path.GetFileName(fileContent.Path));
                                    if (File.Exists(path))
                                    {
                                        File.Delete(path);
                                    }
                                    using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                                    {
                                        byte[] content = new byte[fileLength];
                                        Array.Copy(datas, start, content, 0, content.Length);
                                        fs.Write(content, 0, content.Length);
                                        fileContent.Size = fileLength;
                                        fileContent.LocalPath = path;
                                    }
                                }
                            }
                            else
                            {
                                fileLength = BitConverter.ToInt64(datas, start);
                            }
                            break;
                    }
                    if (childLength >= 0)
                    {
                        recordLength += 3 + childLength;
                        start += childLength;
                    }
                    else if (propertyType == 0x07)
                    {
                        // The content child carries no length of its own, so the saved file length
                        // is used and start jumps to the end of the record: with TotalRecordLength
                        // 100 and fileLength 50 bringing recordLength to 90, start advances 50 +
                        // 10 = 60 and the loop ends.
                        recordLength += 3 + (int)fileLength;
                        start += (int)(fileLength + this.TotalRecordLength - recordLength);
                        recordLength = this.TotalRecordLength;
                    }
                }
                return start;
            }
            catch (Exception ex)
            {
                // Exceptions are only traced; the method then returns the position reached when
                // the exception was thrown, and Data holds whatever fields were parsed by then.
                Trace.WriteLine("wp Parse BBB Contact error:" + ex.Message);
            }
            return start;
        }

        internal override T Data
        {
            // Null when T is not compatible with FileRecord.
            get { return this.fileContent as T; }
        }
    }

    class FileRecord
    {
        public String Path { get; set; }

        public Int64 Size { get; set; }

        public String PathType { get; set; }

        public String LocalPath { get; set; }
        public FileRecord()
        { }
    }
}
