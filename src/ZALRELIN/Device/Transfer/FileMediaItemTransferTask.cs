using System;
using System.ComponentModel;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Conversion;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Transfer
{
    /// <summary>
    /// The copy of one file to a destination item: the source file is read from the source
    /// device, converted first when encode parameters are given (the destination does not take
    /// its format), and put into the destination item.
    /// </summary>
    public abstract class FileMediaItemTransferTask : ContentItemTransferTask, IFileMediaItemTransferTask
    {
        private IEncodeParams encodeParams;
        private TimeSpan convertElapsedTime = TimeSpan.Zero;
        private string convertedFile;

        protected FileMediaItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IFileMedia sourceItem,
            TransferContentType contentType, TransferOptions options)
            : base(sourceDevice, destDevice, sourceItem, contentType, options)
        {
            if (sourceItem != null)
            {
                this.Name = sourceItem.FileName;
            }
        }

        public IFileMedia SourceMedia
        {
            get { return this.sourceItem as IFileMedia; }
        }

        public IFileMedia DestMedia
        {
            get { return this.destItem as IFileMedia; }
            set { this.destItem = value; }
        }

        public IEncodeParams EncodeParams
        {
            get { return this.encodeParams; }
        }

        public bool NeedConvert
        {
            get { return this.encodeParams != null; }
        }

        public TimeSpan ConvertElapsedTime
        {
            get { return this.convertElapsedTime; }
        }

        /// <summary>
        /// Copies sourceMedia into destMedia (named destName on the destination). With encode
        /// parameters the file is converted into the transfer cache first. skipDup reports the
        /// item done without copying (the destination already has it). Inside a transaction the
        /// upload is left to the commit and true is returned; the item completes when the upload
        /// does.
        /// </summary>
        protected bool TransferMedia(IFileMedia sourceMedia, IFileMedia destMedia, string sourceName, string destName,
            IEncodeParams encodeParams, bool skipDup, bool inTransaction)
        {
            this.destItem = destMedia;
            this.encodeParams = encodeParams;

            if (skipDup)
            {
                Loger.Warn(string.Format("Transfer skip duplicate file {0}", sourceName));
                FireCompleted(new SyncItemCompletedEventArgs(null, destMedia, SyncResult.Success, 0, string.Empty, SyncItemAction.NoAction));
                return true;
            }

            IFileProvider provider = new DeviceFileProvider(sourceMedia, false);
            if (encodeParams != null)
            {
                provider = Convert(provider, destName, encodeParams);
                if (provider == null)
                {
                    if (string.IsNullOrEmpty(this.ErrorText))
                    {
                        this.ErrorText = ML.GetText("INF_Transfer_ConvertFailed", "Failed to convert the file.");
                    }
                    FireCompleted(false);
                    return false;
                }
            }

            if (!inTransaction)
            {
                this.Step = ContentItemTransferStep.Uploading;
            }
            bool result = false;
            this.curTask = destMedia.Put(provider, new SyncCompletedHandler(OnPutCompleted), null);
            if (this.curTask != null)
            {
                if (inTransaction)
                {
                    this.curTask.ProgressChanged += new ProgressChangedEventHandler(OnUploadProgress);
                    result = true;
                }
                else
                {
                    result = ExecuteTask(this.curTask, this.RemainWeight);
                }
                this.curTask = null;
            }
            else
            {
                DeleteConvertedFile();
                FireCompleted(false);
            }
            return result;
        }

        /// <summary>
        /// Converts the source into a file of the transfer cache; null when the conversion failed.
        /// The converter process reads local files, so the source is copied into the cache first.
        /// </summary>
        private IFileProvider Convert(IFileProvider source, string destName, IEncodeParams encodeParams)
        {
            this.Step = ContentItemTransferStep.Converting;
            string folder = BaseConfig.Instance.WorkingDirectory.TransferCachePath;
            Directory.CreateDirectory(folder);
            string extension = string.IsNullOrEmpty(encodeParams.FormatExt) ? Path.GetExtension(destName) : "." + encodeParams.FormatExt.TrimStart('.');
            string name = Guid.NewGuid().ToString("N");
            FileProvider localSource = new FileProvider(Path.Combine(folder, name + "-source" + Path.GetExtension(source.Name)));
            ConvertSettings settings = new ConvertSettings(encodeParams);
            settings.OutputLocation = folder;

            DateTime start = DateTime.Now;
            ConversionTaskItem conversion;
            bool ok;
            try
            {
                source.CopyTo(localSource);
                conversion = new ConversionTaskItem(localSource, name + extension, settings);
                this.convertedFile = conversion.OutputFileName;
                this.curTask = conversion;
                ok = ExecuteTask(conversion, 0.5);
            }
            finally
            {
                this.curTask = null;
                File.Delete(localSource.FullName);
            }
            this.convertElapsedTime = DateTime.Now - start;
            if (!ok || !File.Exists(this.convertedFile))
            {
                this.ErrorText = conversion.ErrorText;
                DeleteConvertedFile();
                return null;
            }
            return new FileProvider(this.convertedFile);
        }

        private void OnUploadProgress(object sender, ProgressChangedEventArgs e)
        {
            this.Step = ContentItemTransferStep.Uploading;
            ReportStepProgress(e);
        }

        private void OnPutCompleted(object sender, SyncCompletedEventArgs e)
        {
            DeleteConvertedFile();
            FireCompleted(e);
        }

        private void DeleteConvertedFile()
        {
            string file = this.convertedFile;
            this.convertedFile = null;
            if (file != null && File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException e)
                {
                    Loger.Warn(string.Format("Delete converted file {0} failed: {1}", file, e.Message));
                }
            }
        }
    }
}
