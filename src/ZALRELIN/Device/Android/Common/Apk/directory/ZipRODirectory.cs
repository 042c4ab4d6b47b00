/*
 * Gives read-only, by-name access to the entries of a zip archive held in one seekable stream,
 * which is either opened from a path or supplied by the caller. Each lookup rewinds that stream to
 * the start and reads entries forward with a ZipInputStream until a name matches, ignoring case
 * under the current culture. ContainsFile and GetFileInput both move the same stream's Position,
 * so calls on one instance must not overlap.
 */
using System;
using System.IO;
using DORLAVIO.Zip;

namespace ZALRELIN.Device.Android.Common.Apk.directory
{
    /// <summary>
    /// zip适配接口
    /// </summary>
    public class ZipRODirectory
    {
        /// <summary>
        /// Shared by every lookup. It must support seeking, because each call sets Position back to
        /// 0 before scanning.
        /// </summary>
        private Stream zipStream;

        public ZipRODirectory(string zipFile)
        {
            // Opened read-only with FileShare.Read, so other readers may open the same file while
            // writers are refused.
            zipStream = new FileStream(zipFile, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public ZipRODirectory(Stream zipStream)
        {
            this.zipStream = zipStream;
        }

        /// <summary>
        /// 检查是否存在包含path
        /// </summary>
        /// <param name="path">检查的路径</param>
        /// <returns></returns>
        public bool ContainsFile(string path)
        {
            bool hasEntry = false;
            try
            {
                zipStream.Position = 0;
                ZipInputStream zipInput = new ZipInputStream(zipStream);
                // The reader does not take ownership of the shared stream, which later lookups go
                // on reading.
                zipInput.IsStreamOwner = false;
                ZipEntry entry;
                while ((entry = zipInput.GetNextEntry()) != null)
                {
                    if (path.Equals(entry.Name, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        hasEntry = true;
                        zipInput.CloseEntry();
                        break;
                    }
                }
            }
            catch
            {
                // Any failure while scanning, such as a stream that is not a valid archive,
                // reports the entry as absent instead of throwing.
                return false;
            }

            return hasEntry;
        }

        /// <summary>
        /// 从zip文件读取输入流
        /// </summary>
        /// <param name="path">zip根及zip子文件夹路径</param>
        /// <returns></returns>
        public MemoryStream GetFileInput(string path)
        {
            // Stays null when no entry name matches, and the caller then receives null.
            MemoryStream ms = null;
            zipStream.Position = 0;
            ZipInputStream zipInput = new ZipInputStream(zipStream);
            zipInput.IsStreamOwner = false;
            ZipEntry entry;
            while ((entry = zipInput.GetNextEntry()) != null)
            {
                if (path.Equals(entry.Name, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    ms = new MemoryStream();
                    try
                    {
                        byte[] buffer = new byte[2048];
                        long pos = 0;
                        while (true)
                        {
                            // Copies the matched entry in 2048-byte chunks until Read returns 0 at
                            // the end of the entry.
                            int nRet = zipInput.Read(buffer, 0, 2048);
                            if (nRet <= 0)
                                break;

                            pos += nRet;
                            ms.Write(buffer, 0, nRet);
                        }
                        break;
                    }
                    catch (Exception)
                    {
                        // A read failure ends the search. The caller gets the bytes copied so far,
                        // rewound by the finally block.
                        break;
                    }
                    finally
                    {
                        // Rewinds the copy so the caller reads it from the start.
                        ms.Position = 0;
                        zipInput.CloseEntry();
                    }
                }
            }

            // Leaves the archive stream at its start after GetFileInput. Unlike ContainsFile,
            // exceptions raised while locating entries are not caught here.
            zipStream.Position = 0;
            return ms;
        }
    }
}
