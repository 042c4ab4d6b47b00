/*
 * Copies one app's data package from a local file provider to a path on an Android device as a
 * single-step transfer item. OnWork first creates the destination directory when needed (except
 * under /data/data). It then pushes busybox to /data/local/tmp with mode 777 if busybox is absent.
 * Finally it streams the source into a CompressionFileStream opened through the session manager,
 * reporting progress along the way. Both stream factories are virtual so that subclasses can
 * supply other streams; a null from either makes OnWork log an error and return false.
 */
using System;
using ZALRELIN.Device.IO;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Utility;
using ZALRELIN.Core.Conversion;
using System.IO;
using ZALRELIN.Device;
using DORLAVIO.Zip;
using ZALRELIN.Configuration;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android.AppData
{
    /// <summary>
    /// 发送应用程序所有数据到手机
    /// </summary>
    class SendAppDataItem : ZALRELIN.Device.Android.Protocols.TransferItem
    {
        /// <summary>
        /// Local source of the bytes to send; each OnWork call opens it once.
        /// </summary>
        private IFileProvider source;
        /// <summary>
        /// Device path that is written to; OnWork does not create paths under /data/data as
        /// directories.
        /// </summary>
        private string destPath;

        /// <summary>
        /// 发送应用程序所有数据到手机
        /// </summary>
        /// <param name="device"></param>
        /// <param name="source"></param>
        /// <param name="destPath"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        public SendAppDataItem(AndroidDevice device,  IFileProvider source, string destPath, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
            : base(device,completed, userState) 
        {
            this.source = source;
            this.destPath = destPath;
             
        }

        /// <summary>
        /// 创建压缩文件流
        /// </summary>
        /// <returns></returns>
        protected virtual Stream CreateSourceStream() 
        {
            // Sequential-scan hint, since the file is read once from start to end.
            return source.OpenRead(FileOptions.SequentialScan);
        }

        
        protected virtual CompressionFileStream CreateDestStream(long sourceLength)
        {
            // Opens destPath on the device in create mode through the session manager.
            return CompressionFileStream.Create(SessionMgr,
                        this.destPath,
                        FileStreamMode.create,
                        FileOptions.SequentialScan, 20000, null, null);
        }


        /// <summary>
        /// push busybox
        /// 通过package manager restore 安装的app文件 没有执行权限，会导致后续pull操作报exe文件not found，原因是busybox 没有执行权限
        /// 还原安装app之前，把busybox文件push到设备上并修改busybox为777权限
        /// 还原数据之后，把busybox push到app数据restore目录，会push失败，因为设备上已经有busybox，虽然没有执行权限，在这之前已经做了push busybox并修改777权限
        /// </summary>
        private void PushbusyboxAndChmod()
        {
            // Runs only when /data/local/tmp/busybox is missing, so a copy that is already there
            // is neither replaced nor chmodded again.
            if (!this.device.FileManager.Exists(@"/data/local/tmp/busybox"))
            {
                // The source is the busybox file in BaseConfig.MyAppDataPath on the PC, joined
                // with a backslash.
                AsyncTask pushTask = ADBFileHelper.PushFile(this.device.DeviceInfo.PSN, string.Format(@"{0}\busybox", BaseConfig.MyAppDataPath),
                    "/data/local/tmp/busybox");
                this.ExecuteTask(pushTask);

                //追加busybox执行权限
                string chmodResult;
                string cmd = @"shell chmod 777 /data/local/tmp/busybox";
                // The chmod output lands in chmodResult and does not affect what OnWork does next.
                AdbHelper.Execute(null , cmd, this.device.DeviceInfo.PSN, out chmodResult);
            }
        }

        
        protected override bool OnWork(object args)
        {
            // Directories under /data/data are skipped here; any other destPath that does not
            // exist is created before copying.
            if (!this.destPath.StartsWith("/data/data")&&!(this.Device.FileManager.Exists(destPath)))
            {
                this.Device.FileManager.CreateDirectory(destPath);
            }

            // Runs even when the item is already cancelled, because the IsCancelled check comes
            // after it.
            PushbusyboxAndChmod();

            // One step covers the whole copy; IncStep after the copy loop completes it, even when
            // the loop stopped because of cancellation.
            this.StepCount = 1;
            int destStreamReaded = 0;
            string errorMessage = string.Empty;
            bool ret = false;
            if (!IsCancelled)
            {
                using (Stream inStream = this.CreateSourceStream())
                {
                    if (null == inStream)
                    {
                        Loger.WriteLine("CreateSourceStream failed: " + destPath, LogLevel.Error);
                        return false;
                    }

                    long sourceLength = inStream.Length;
                    using (CompressionFileStream destStream = this.CreateDestStream(sourceLength))
                    {
                        if (null == destStream)
                        {
                            Loger.WriteLine("CreateDestStream failed: " + destPath, LogLevel.Error);
                            return false;
                        }

                        int readed = 0;
                        const int bufferSize = 0x10000;
                        int ledtColorRefresh = 0;
                        byte[] writeBuffer = new Byte[bufferSize];
                        // Progress is measured against a fixed 20 MiB (20 × 1024 × 1024), not the
                        // source length. For example, 1,048,576 bytes copied gives 104,857,600 /
                        // 20,971,520 = 5 percent.
                        int maxCount = 20971520;//此处为20M
                        // Reads 64 KiB (0x10000) blocks until the source returns 0 or the item is
                        // cancelled; cancellation is checked again before each read.
                        while (!IsCancelled && (readed = inStream.Read(writeBuffer, 0, writeBuffer.Length)) > 0)
                        {
                            destStream.Write(writeBuffer, 0, readed);
                            destStreamReaded += readed;
                            int curPercent = (destStreamReaded * 100) / maxCount;
                            // OnProgress fires only when the whole-number percentage rises, not
                            // for every block.
                            if (curPercent > ledtColorRefresh)
                            {
                                if (!IsCancelled)
                                {
                                    this.OnProgress(curPercent, inStream);
                                }
                                ledtColorRefresh = curPercent;
                            }
                        }
                    }

                    // Success needs at least one byte copied and no cancellation, so an empty
                    // source reports failure.
                    if (!IsCancelled && destStreamReaded > 0)
                    {
                        ret = true;
                    }

                    IncStep();
                }
            }
            


            return ret;
        }

        /// <summary>
        /// 检查压缩文件失败
        /// </summary>
        /// <param name="SourceZipFile"></param>
        /// <param name="innerFileName"></param>
        /// <returns></returns>
        private bool CheckReadFileFailed(string SourceZipFile, string innerFileName)
        {
            // Returns true when the zip at SourceZipFile has a file entry whose extension equals
            // innerFileName, ignoring case. The extension comes from UnixPath.GetExtension after
            // '/' is replaced by '\\'. Empty arguments, no match or any read error give false.
            bool result = false;
            if (string.IsNullOrEmpty(SourceZipFile) || string.IsNullOrEmpty(innerFileName))
            {
                return false;
            }

            ZipInputStream inStream = null;
            try
            {
                using (var stream = File.OpenRead(SourceZipFile))
                {
                    inStream = new ZipInputStream(stream);
                    ZipEntry entry;
                    byte[] buffer = new byte[2048];

                    while ((entry = inStream.GetNextEntry()) != null)
                    {
                        string fileExtensionStr = System.IO.UnixPath.GetExtension(entry.Name.Replace('/', '\\'));
                        if (entry.IsFile && !string.IsNullOrEmpty(fileExtensionStr) && fileExtensionStr.Equals(innerFileName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            result = true;
                            break;
                        }
                    }

                    inStream.Close();
                }
            }
            catch (Exception)
            {
                // On an exception the zip stream is closed here, and result keeps whatever value
                // it held.
                if (null != inStream)
                {
                    inStream.Close();
                }
            }
            return result;
        }
    }
}
