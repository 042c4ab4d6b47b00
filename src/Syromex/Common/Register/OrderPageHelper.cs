/*
 * Downloads a file over HTTP into a local path in fixed-size chunks, and keeps a local order-page
 * XML file current. DownloadFile serializes downloads on the instance lock. DoDownload first asks
 * GetDownloadLength for the size with a separate request, then streams the body into a FileStream
 * and reports progress, completion or failure through the delegate fields. Pause, Resume and Stop
 * only flip flags that the read loop checks between chunks. CheckOrderPageFile queues a background
 * job that downloads the XML to the temp folder, checks that it parses, and copies it into the app
 * resources folder, where JumpToolkitOrderPage reads /root/orderpage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ZALRELIN.Configuration;

namespace Syromex.Common.Register
{
    public class OrderPageHelper
    {
        /// <summary>
        /// Chunk size in bytes for each read from the response stream and each write to the file.
        /// </summary>
        const int BUFFER_SIZE = 10240;

        /// <summary>
        /// Called after each written chunk with the bytes written so far and the size returned by
        /// GetDownloadLength.
        /// </summary>
        public DownloadProgress DownloadProgress;
        public MethodInvoker DownloadComplete;
        /// <summary>
        /// Called when the size lookup returns 0 or when any step inside the download's try block
        /// throws.
        /// </summary>
        public MethodInvoker DownloadFail;

        private Stream fileStream = null;

        private bool pauseDownload = false;
        private bool stopDownload = false;
        private bool downloading = false;

        /// <summary>
        /// 每秒下载的大小
        /// </summary>
        private long readlengthSec = 0;

        /// <summary>
        /// True from just before the output file is opened until DoDownload's finally block runs.
        /// </summary>
        public bool Downloading
        {
            get
            {
                return downloading;
            }
        }

        public OrderPageHelper()
        {
        }

        public void Pause()
        {
            pauseDownload = true;
        }

        public void Resume()
        {
            pauseDownload = false;
        }

        public void Stop()
        {
            stopDownload = true;
        }

        private void ReleaseFile()
        {
            if (fileStream != null)
            {
                fileStream.Close();
                fileStream.Dispose();
                fileStream = null;
            }
        }

        /// <summary>
        /// 获取要下载的文件大小
        /// </summary>
        /// <returns></returns>
        public static long GetDownloadLength(string url)
        {
            try
            {
                //创建一个new HttpWebRequest
                WebRequest Web = WebRequest.Create(url);
                //返回一个WebResponse对象，用来接收服务器的“回复
                WebResponse Response = Web.GetResponse();
                //关闭new ResponseStream
                Response.Close();

                // Any exception from creating the request or getting the response is logged and
                // mapped to 0, which DoDownload treats as a failure.
                return Response.ContentLength;
            }
            catch (Exception e)
            {
                Trace.WriteLine("HttpDownload - Get remote ramdisk file size fail! err=" + e.Message);
                return 0;
            }
        }

        public void DownloadFile(string url, string fileName)
        {
            // Because of the instance lock, a second DownloadFile call on the same helper waits
            // until the first download has returned.
            lock (this)
            {
                DoDownload(url, fileName);
            }
        }

        private void DoDownload(string url, string fileName)
        {
            long totalLength = GetDownloadLength(url);
            // A size of 0, whether it comes from an error or an empty response, ends the call here
            // with DownloadFail and no file created.
            if (totalLength == 0)
            {
                if (DownloadFail != null)
                {
                    DownloadFail();
                }
                return;
            }

            readlengthSec = 0;
            long totalReadLength = 0;
            long readPos = 0;
            Stream responseStream = null;
            try
            {
                downloading = true;

                // Errors from the delete are ignored, and FileMode.Create truncates any remaining
                // file, so each call starts from an empty file.
                if (File.Exists(fileName))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch { }
                }
                fileStream = new FileStream(fileName, FileMode.Create);
                readPos = 0;

                pauseDownload = false;
                stopDownload = false;

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                // Both the wait for the response and each stream read time out after 30000 ms; a
                // timeout throws and ends in DownloadFail.
                httpRequest.Timeout = 30000;
                httpRequest.ReadWriteTimeout = 30000;

                if (readPos > 0)
                {
                    httpRequest.AddRange((int)readPos);
                }

                responseStream = httpRequest.GetResponse().GetResponseStream();

                byte[] btContent = new byte[BUFFER_SIZE];
                int length = responseStream.Read(btContent, 0, BUFFER_SIZE);

                // Each pass writes the chunk already read and then reads the next one, so the loop
                // ends when Read returns 0. While paused, nothing is read or written, and the loop
                // keeps checking the flags until Resume or Stop.
                while (length > 0)
                {
                    //检查是否取消下载
                    if (stopDownload)
                    {
                        // Stop returns without calling DownloadComplete or DownloadFail. The
                        // finally block still closes the file, so the partial data stays on disk.
                        httpRequest.Abort();
                        return;
                    }

                    //下载过程中暂停
                    if (!pauseDownload)
                    {
                        //记录下每秒下载的大小
                        readlengthSec += length;

                        totalReadLength += length;

                        fileStream.Write(btContent, 0, length);

                        length = responseStream.Read(btContent, 0, BUFFER_SIZE);

                        if (DownloadProgress != null)
                            DownloadProgress(totalReadLength, totalLength);

                        // The loop also stops as soon as more bytes have been written than the
                        // reported size.
                        if (totalReadLength > totalLength)
                        {
                            break;
                        }
                    }
                }

                // The file is closed before DownloadComplete so the handler can open it. The
                // second ReleaseFile in finally then does nothing, because fileStream is already
                // null.
                ReleaseFile();

                if (DownloadComplete != null)
                {
                    DownloadComplete();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("HttpWebRequest downad {0} fail, err = {1}", fileName, e.Message));
                if (DownloadFail != null)
                {
                    DownloadFail();
                }
            }
            finally
            {
                downloading = false;
                ReleaseFile();
                if (responseStream != null)
                {
                    responseStream.Close();
                    responseStream.Dispose();
                }
            }
        }

        public static void CheckOrderPageFile()
        {
            DownloadConfXml("http://download.store.example/drfonefull/orderpage.xml");
        }

        public static bool JumpToolkitOrderPage()
        {
            // Defaults to true when the file is missing or has no /root/orderpage node. Otherwise
            // it is true only if the node text is "toolkit" in any letter case. A malformed file
            // makes Load throw to the caller.
            bool jump = true;
            string orderPageFile = Path.Combine(BaseConfig.AppResourcesPath, "OrderPage.xml");
            if (File.Exists(orderPageFile))
            {
                XmlDocument doc = new XmlDocument();
                // A null XmlResolver keeps Load from fetching external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(orderPageFile);
                XmlNode node = doc.SelectSingleNode("/root/orderpage");
                if (node != null)
                {
                    jump = node.InnerText.Equals("toolkit", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            return jump;
        }

        private static void DownloadConfXml(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // Returns at once; the download and the copy run on a thread-pool thread.
                ThreadPool.QueueUserWorkItem(DoDownloadConfXml, url);
            }
        }

        private static void DoDownloadConfXml(object obj)
        {
            try
            {
                string url = (string)obj;
                // GetTempPath ends with a directory separator, so plain concatenation forms the
                // path.
                string tempFile = Path.GetTempPath() + "OrderPage.xml";
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
                OrderPageHelper opHelper = new OrderPageHelper();
                opHelper.DownloadFile(url, tempFile);
                // The temp file exists whenever DoDownload got past the size check, even if the
                // transfer then failed. Loading it as XML first makes truncated or non-XML content
                // throw before the copy, so only parsable content replaces the resources copy.
                if (File.Exists(tempFile))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(tempFile);

                    string file = Path.Combine(BaseConfig.AppResourcesPath, "OrderPage.xml");

                    // Overwrites any existing copy; the empty catch below swallows every error in
                    // this job.
                    File.Copy(tempFile, file,true);
                }
            }
            catch
            { }
        }
    }

}
