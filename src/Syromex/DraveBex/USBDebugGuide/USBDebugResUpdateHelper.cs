/*
 * Keeps the local guide resources current from a web service, across two runs of the application.
 * Check either applies a zip downloaded earlier, if the flag file written after a complete
 * download exists, or starts a background thread that clears the temp folder and requests version
 * information. Responses arrive in RequestCallBack, which reads the static step to decide whether
 * the body is the version JSON or the zip. GetJson sets step to DownloadRes before requesting the
 * zip, and DownloadRes saves the zip and then writes the flag. The zip is therefore unpacked and
 * copied into the skin folder only on the next Check. Errors are logged through Trace and never
 * reach the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DORLAVIO.Zip;
using System.Net;

namespace Syromex.DraveBex.USBDebugGuide
{
    /// <summary>
    /// usb debug resource update helper
    /// </summary>
    public class USBDebugResUpdateHelper
    {
        /// <summary>
        /// download steps
        /// </summary>
        private enum DownloadStep
        {
            /// <summary>
            /// The response to the first request is the version JSON.
            /// </summary>
            Start,
            /// <summary>
            /// The response to the second request is the zip body.
            /// </summary>
            DownloadRes,
            Finish
        }

        /// <summary>
        /// the url of server
        /// </summary>
        private const string URL = "http://resource-api.example/mgconnect/index.php/spublic/usb_resource";

        /// <summary>
        /// debug res zip file file name
        /// </summary>
        private const string ZipFileName = "usb_debug.zip";

        /// <summary>
        /// zip download flag file name
        /// </summary>
        private const string FlagFileName = "usb_debug.dat";

        private const string DownloadIniName = "usb_debug.ini";

        /// <summary>
        /// current step
        /// </summary>
        private static DownloadStep step;

        /// <summary>
        /// The flag file decides between applying a finished download and starting a new one, so a
        /// download finishes in one run and is applied in the next.
        /// </summary>
        public static void Check()
        {
            try
            {
                string downloadTempDir = GetDownloadDirPath();
                if (string.IsNullOrEmpty(downloadTempDir)) return;

                string flagPath = Path.Combine(downloadTempDir, FlagFileName);

                if (File.Exists(flagPath))
                {
                    Trace.WriteLine("<USB DEBUG> zip was downladed, start fetching...");
                    // The flag is removed before unpacking, so a zip that fails to apply is not
                    // retried on every start. The next Check starts a fresh download instead.
                    File.Delete(flagPath);
                    FetchRes(Path.Combine(downloadTempDir, ZipFileName));
                }
                else
                {
                    // The request runs on its own thread so Check returns at once. No result is
                    // reported back, and new resources take effect only after a later Check and
                    // Parse.
                    Thread chThread = new Thread(new ThreadStart(() => 
                    {
                        // step is reset before the first request so the callback treats its
                        // response as the version JSON.
                        step = DownloadStep.Start;
                        Trace.WriteLine("<USB DEBUG> start requesting...");

                        try
                        {
                            if (Directory.Exists(downloadTempDir))
                            {
                                // The whole temp folder, including any old zip and unpacked files,
                                // is removed so stale files are not copied later. If the delete
                                // fails, the folder is reused as it is.
                                Directory.Delete(downloadTempDir, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("<USB DEBUG> Error:" + ex.Message);
                            Trace.WriteLine(ex.StackTrace);
                        }

                        // The folder is created again because the delete above removed the one
                        // GetDownloadDirPath made.
                        if (!Directory.Exists(downloadTempDir)) Directory.CreateDirectory(downloadTempDir);
                        InitRequest(URL);
                    }));

                    chThread.Start();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("<USB DEBUG> Check Error:" + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// get the temp folder dir path
        /// </summary>
        /// <returns></returns>
        private static string GetDownloadDirPath()
        {
            // The folder is created on every call, so callers always get an existing path under
            // MyAppDataPath.
            string path = PathUtils.Combine(ZALRELIN.Configuration.BaseConfig.MyAppDataPath, "USBResTemp");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// get json
        /// </summary>
        /// <param name="response"></param>
        private static void GetJson(HttpWebResponse response)
        {
            try
            {
                Trace.WriteLine("<USB DEBUG> start parsing json...");

                // The whole body is read here, because RequestCallBack disposes the response and
                // its stream as soon as this method returns.
                StreamReader srResponse = new StreamReader(response.GetResponseStream());

                var sJSONvals = srResponse.ReadToEnd();
                var serializerSettings = new JsonSerializerSettings();
                serializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
                serializerSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                // With DateParseHandling.None, date-like strings stay plain strings.
                serializerSettings.DateParseHandling = DateParseHandling.None;

                var result = JsonConvert.DeserializeObject(sJSONvals, serializerSettings) as JObject;

                if (result != null)
                {
                    var versionCodeVal = result["version_code"] as JValue;
                    if (versionCodeVal != null)
                    {
                        // A version_code that is not an integer makes int.Parse throw. The handler
                        // below then ends the check without downloading.
                        int newVal = int.Parse(versionCodeVal.ToString());

                        // The local version is read fresh from the file, so it reflects resources
                        // applied by an earlier Check even if Parse has not run since. A missing
                        // file gives 0.
                        int oldVal = DebugXmlParser.GetVersonCode();
                        Trace.WriteLine(string.Format("<USB DEBUG> value compare: {0}-{1}", newVal, oldVal) );

                        if (newVal > oldVal)
                        {// res is updated

                            var dicCompatibility = result["compatibility"] as JObject;
                            // The compatibility object is keyed by the local version. For example,
                            // with local 3 and server 5 the download proceeds only if
                            // "versioncode_3" is "1". A missing compatibility object throws, is
                            // logged, and ends the check.
                            var value = dicCompatibility[string.Format("versioncode_{0}", oldVal)] as JValue;

                            if (value != null && value.ToString() == "1")
                            {// support compatibility
                                var urlUpdate = result["download_url"] as JValue;
                                if (urlUpdate != null)
                                {// get the download url

                                    string sUrlUpdate = urlUpdate.ToString();
                                    // step must change before the second request starts, because
                                    // its callback reads step to choose DownloadRes.
                                    step = DownloadStep.DownloadRes;
                                    InitRequest(sUrlUpdate);
                                }
                            }


                        }

                    }//end of if (versionCodeVal != null)
                }//end of if (result != null)


            }
            catch (Exception ex)
            {
                Trace.WriteLine("<USB DEBUG> GetJson Error:" + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// zip resource
        /// </summary>
        /// <param name="response"></param>
        private static void DownloadRes(HttpWebResponse response)
        {
            try
            {
                Trace.WriteLine("<USB DEBUG> start downloading...");

                // FileMode.Create truncates any earlier zip of the same name. The body is then
                // copied in 1024-byte chunks until Read returns 0.
                using (FileStream fs = new FileStream(Path.Combine(GetDownloadDirPath(), ZipFileName), FileMode.Create, FileAccess.ReadWrite))
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        byte[] buffer = new byte[1024];
                        int k = 0;
                        while ((k = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fs.Write(buffer, 0, k);
                        }
                    }

                    fs.Flush();
                    fs.Close();
                }

                // The flag is written only after the whole body is saved, so an interrupted
                // download leaves no flag and the next Check downloads again. Only the flag file's
                // existence is tested, never its text.
                RecordDownloadSuccess("fighting...");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("<USB DEBUG> DownloadRes Error:" + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// write a flag file, it is a flag that tells application 'i am ok, fetch it'
        /// </summary>
        /// <param name="flag"></param>
        private static void RecordDownloadSuccess(string flag)
        {
            Trace.WriteLine("<USB DEBUG> start recording...");

            // OpenOrCreate does not truncate, but Check deletes any flag before a new download
            // starts.
            using (FileStream fs = new FileStream(Path.Combine(GetDownloadDirPath(), FlagFileName), FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.Write(flag);
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// fetch the zip
        /// </summary>
        private static void FetchRes(string filePath)
        {
            try
            {
                // The zip is unpacked beside itself in the temp folder. Only the USBDebugGuide and
                // Skin subfolders of its contents are then copied.
                UnZipFile(filePath);

                // copy 'USBDebugGuide' folder files to App/Resources/Skin/Default/USBDebugGuide
                string debugTempDir = Path.Combine(Path.GetDirectoryName(filePath), "USBDebugGuide");
                // Files under the unpacked USBDebugGuide folder go to the folder that
                // DebugXmlParser reads.
                string debugDestDir = DebugXmlParser.GetDebugDirPath();
                CopyRes(debugTempDir, debugDestDir, DebugXmlParser.DebugDirName);

                // copy 'skin' folder files to App/Resources/Skin/Default
                string skinTempdir = Path.Combine(Path.GetDirectoryName(filePath), "Skin");
                // The parent of the debug folder is Skin\Default, so files under the unpacked Skin
                // folder land in the default skin.
                string skinDestDir = Path.GetDirectoryName(debugDestDir);
                CopyRes(skinTempdir, skinDestDir, "Skin");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("<USB DEBUG> DownloadRes Error:" + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// copy files
        /// </summary>
        /// <param name="srcDir"></param>
        /// <param name="destDir"></param>
        private static void CopyRes(string srcDir, string destDir, string splitDirName)
        {
            // A source folder that the zip did not contain is skipped without logging.
            if (Directory.Exists(srcDir))
            {
                string[] files = Directory.GetFiles(srcDir, "*.*", SearchOption.AllDirectories);
                foreach (string filePath in files)
                {
                    try
                    {
                        // The destination-relative path is whatever follows the first
                        // case-insensitive occurrence of splitDirName plus one separator. Example:
                        // ...\USBResTemp\Skin\img\a.png with "Skin" gives img\a.png, which is
                        // copied to destDir\img\a.png.
                        int index = filePath.IndexOf(splitDirName, StringComparison.OrdinalIgnoreCase);
                        if (index > -1)
                        {
                            string subPath = filePath.Substring(index + splitDirName.Length + 1);
                            string destPath = Path.Combine(destDir, subPath);

                            string destFolderPath = Path.GetDirectoryName(destPath);
                            if (!Directory.Exists(destFolderPath)) Directory.CreateDirectory(destFolderPath);

                            // Existing files are overwritten. Each file has its own try, so one
                            // failed copy does not stop the rest.
                            File.Copy(filePath, destPath, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("<USB DEBUG> CopyRes Error:" + ex.Message);
                        Trace.WriteLine(ex.StackTrace);
                    }
                }
            }
        }

        #region Network Util
        /// <summary>
        /// Request
        /// </summary>
        private static void InitRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 10000;
            request.Method = "GET";

            // InitRequest returns at once, and RequestCallBack later runs on a thread-pool thread
            // with the request passed as its state.
            request.BeginGetResponse(new AsyncCallback(RequestCallBack), request);
        }

        /// <summary>
        /// Request CallBack
        /// </summary>
        /// <param name="asyncResult"></param>
        private static void RequestCallBack(IAsyncResult asyncResult)
        {
            var request = asyncResult.AsyncState as HttpWebRequest;
            try
            {
                // The response is disposed when the handler returns, so GetJson and DownloadRes
                // must finish reading its stream first.
                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResult))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Trace.WriteLine("<USB DEBUG> Error:" + response.StatusCode.ToString());
                        Trace.WriteLine(response.StatusDescription);
                        return;
                    }

                    // Both requests share this callback, so the static step is the only thing that
                    // tells the version JSON apart from the zip.
                    switch (step)
                    {
                        case DownloadStep.Start:
                            GetJson(response);
                            break;
                        case DownloadStep.DownloadRes:
                            DownloadRes(response);
                            break;
                        default: break;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("<USB DEBUG> RequestCallBack Error:" + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }
        #endregion

        #region Zip Util

        /// <summary>
        /// UN ZIP
        /// </summary>
        /// <param name="SourceZipFile"></param>
        private static void UnZipFile(string SourceZipFile)
        {
            // The bool result is discarded, so FetchRes goes on to copy even when nothing was
            // extracted.
            UnZipFile(SourceZipFile, Path.GetDirectoryName(SourceZipFile));
        }

        /// <summary>
        /// 解压缩 一个 zip 文件。
        /// </summary>
        /// <param name="SourceZipFile"> zip 文件名。</param>
        /// <param name="UnZipPath">要解压到的目录。</param>
        /// <returns>返回是否成功。</returns>
        private static bool UnZipFile(string SourceZipFile, string UnZipPath)
        {
            using (Stream aStream = System.IO.File.OpenRead(SourceZipFile))
            {
                return UnZipStream(aStream, UnZipPath);
            }
        }

        /// <summary>
        /// 解压缩一个 zip 文件。
        /// </summary>
        /// <param name="inStream"> zip 文件的流。</param>
        /// <param name="unZipPath">要解压到的目录。</param>
        /// <returns>返回是否成功。</returns>
        private static bool UnZipStream(Stream inStream, string unZipPath)
        {
            // Returns false for a null stream or an empty target without reading anything.
            if (inStream == null || string.IsNullOrEmpty(unZipPath)) return false;

            bool returnResult = false; //必须返回一个值

            // A trailing separator is added so the prefix check below cannot accept a sibling
            // folder whose name only starts with the same text, such as USBResTemp2 beside
            // USBResTemp.
            string baseFullPath = Path.GetFullPath(unZipPath);
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFullPath += Path.DirectorySeparatorChar;
            }

            ZipInputStream zipInputStream = new ZipInputStream(inStream);
            try
            {
                ZipEntry theEntry;
                byte[] data = new byte[2048];

                while ((theEntry = zipInputStream.GetNextEntry()) != null)
                {
                    string entryPath = Path.GetFullPath(Path.Combine(unZipPath, theEntry.Name));
                    // Entries whose names resolve outside the target folder, for example through
                    // ".." segments or an absolute path, are skipped instead of written.
                    if (!entryPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        Trace.WriteLine("<USB DEBUG> skip zip entry outside target folder: " + theEntry.Name);
                        continue;
                    }

                    // create directory
                    string folderPath = Path.GetDirectoryName(entryPath);
                    // Directory entries have an empty file name, so they only create their folder.
                    string fileName = Path.GetFileName(theEntry.Name);

                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    if (!string.IsNullOrEmpty(fileName))
                    {
                        using (FileStream fileStream = System.IO.File.Create(entryPath))
                        {
                            int count;
                            long totalSize = 0;
                            try
                            {
                                long length = zipInputStream.Length;
                            }
                            catch { }
                            while (true)
                            {
                                count = zipInputStream.Read(data, 0, data.Length);
                                if (count > 0)
                                {
                                    totalSize += count;

                                    fileStream.Write(data, 0, count);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            fileStream.Close();

                            // This is overwritten for each file, so the result reflects only the
                            // last file written. A zip ending with an empty file returns false
                            // even if earlier files were extracted.
                            returnResult = totalSize > 0;
                        }
                    }
                }
            }
            finally
            {
                zipInputStream.Close();
            }

            return returnResult;
        }
        #endregion
    }
}
