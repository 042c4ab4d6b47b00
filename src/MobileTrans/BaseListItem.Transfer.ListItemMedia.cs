/*
 * Transfers single media files between devices, converting them on the way when asked.
 * TransferMediaListItem is a group base that forwards each file to its current detail item,
 * curItem, which must be set before TransferMedia or OnMediaProgress is called.
 * TransferMediaDetailItem.TransferMedia first checks that both devices are online. It then runs
 * CheckConvertMedia to produce a local converted file when needed: HEIC photos go through HEIF,
 * and other media go through a ConversionTaskItem, being downloaded first when not on the device
 * medium. Finally it picks an upload source and puts it to the destination media, with progress
 * spread over stepCount stages. Inside a transaction the upload ends asynchronously in
 * OnUploadCompleted, which closes the kept source and settles Step on the main thread; outside one
 * the call waits and rejects destination changes unless Step reached Finish.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using ZALRELIN.Device;
using ZALRELIN.Conversion;
using DORLAVIO.Localization;
using ZALRELIN.Common;
using ZALRELIN.Configuration.Web;
using ZALRELIN.Configuration;
using ZALRELIN.Tasks.Transfer;

using MobileTrans.UI;
using System.IO;

using ZALRELIN.Conversion.Core;
using ZALRELIN.Configuration.MT;
using MonoMac.AppKit;
using MonoMac.Foundation;


namespace MobileTrans
{
    public class TransferMediaListItem : TransferListItem
    {
        /// <summary>
        /// Detail item that receives the next TransferMedia call and media progress; subclasses
        /// assign it per file, and it is not checked for null.
        /// </summary>
        protected TransferMediaDetailItem curItem;

        
        public TransferMediaListItem( int initialID, IMobileDevice srcDevice, IMobileDevice dstDevice, IRootTransferTask rootTask)
            : base(initialID, srcDevice, dstDevice, rootTask) {            
        }

        #region protected members
        protected bool TransferMedia(IFileMedia sourceMedia, IFileMedia destMedia, 
            string sourcefileName, string destFileName, IMediaCapacitability srcMediaMgr,
            IMediaCapacitability destMediaMgr, bool needConvert, bool inTransaction)
        {
            // The batch flag follows inTransaction, so OnUploadProgress and SafeUploadComplete
            // treat the item as part of a batch.
            curItem.IsBatch = inTransaction;
            return curItem.TransferMedia(rootTask, sourceDevice, destDevice, sourceMedia, destMedia, sourcefileName,
                destFileName, srcMediaMgr, destMediaMgr, needConvert, inTransaction);
        }

        /// <summary>
        /// Progress lands on whichever file curItem holds when the event arrives.
        /// </summary>
        protected void OnMediaProgress(object sender, ProgressChangedEventArgs e)
        {
            curItem.OnMediaProgress(sender, e);
        }               
        #endregion
    }

    public class TransferMediaDetailItem : TransferDetailItem
    {
        /// <summary>
        /// Number of stages the transfer is divided into for progress; TransferMedia starts it at 1
        /// for the upload, and CheckConvertMedia adds one per download or conversion stage.
        /// </summary>
        internal int stepCount;
        /// <summary>
        /// Stages already completed; together with stepCount it turns one stage's percent into an
        /// overall percent.
        /// </summary>
        internal int currentStep;
        /// <summary>
        /// Upload source kept only during a transaction, so that OnUploadCompleted can dispose it
        /// after the asynchronous put ends.
        /// </summary>
        private IFileProvider uploadSource;

        public TransferMediaDetailItem(TransferListItem parentItem, int nItemID, string strTitle, int nOwnerID, Object transferObject)
            :base(parentItem, nItemID, strTitle, nOwnerID, transferObject)
        {
        }

        /// <summary>
        /// Produces a local file to upload in convertedFileName, or leaves it null or empty so the
        /// caller uploads the original. Returns false only when downloading the media to the cache
        /// fails; a failed conversion still returns true.
        /// </summary>
        bool CheckConvertMedia(IRootTransferTask rootTask, IMobileDevice sourceDevice, IFileMedia sourceMedia,
            string sourcefileName, string destFileName, IMediaCapacitability srcMediaMgr, IMediaCapacitability destMediaMgr, bool needConvert, out string convertedFileName)
        {
            convertedFileName = null;

            if (needConvert)
            {
                string cache = String.Empty;
                // Conversion adds a stage: a photo makes stepCount 2, and other media make it 2
                // when read from the device medium and 3 when downloaded first.
                stepCount++;
                if (sourceMedia.MediaType == MediaType.Photo)
                {
                    Step = DetialStepStates.Converting;

                    string cachePath = BaseConfig.Instance.WorkingDirectory.TransferCachePath;
                    cache = TransferUtils.GetCacheFile(cachePath, destFileName);
                    
                    System.IO.Stream iosStream = null;
                    var iosPhoto = sourceMedia as IIOSPhoto;
                    // For an iOS photo flagged HEIC, conversion goes on only if its HEIF file
                    // really is HEIC; otherwise needConvert becomes false, and the caller uploads
                    // that HEIF file as it is.
                    if (iosPhoto != null && (iosPhoto.PhotoState & IOSPhotoState.HEIC) == IOSPhotoState.HEIC)
                    {
                        var heifFile = iosPhoto.GetFile(IOSPhotoFileType.HEIF);
                        needConvert = HEIF.IsHEICFile(heifFile.GetFileName());
                        if (needConvert)
                        {
                            iosStream = heifFile.OpenRead(FileOptions.RandomAccess);
                        }
                    }

                    if (needConvert)
                    {
                        // Photos without a HEIC stream are converted from the media's own stream.
                        if (iosStream == null)
                            iosStream = sourceMedia.Open(FileStreamAccess.ReadOnly, FileOptions.RandomAccess);
                        using (iosStream)
                        {
                            // If conversion fails, convertedFileName stays null and the caller
                            // falls back to uploading the original.
                            if (HEIF.ConvertTo(new StreamProvider(iosStream, false), new FileConsumer(cache), destMediaMgr.EncodeParams.ImageFormat))
                            {
                                convertedFileName = cache;
                            }
                        }
                    }

                    // The conversion stage is counted as done whether or not it succeeded.
                    currentStep++;
                }
                else
                {
                    string path;

                    // Media on the device medium is converted from its local path when that file
                    // exists; otherwise cache stays empty, and StartConvertFile reads through a
                    // DeviceFileProvider instead.
                    if (sourceMedia.StoreMedium == StoreMedium.Device)
                    {
                        path = sourceMedia.Path;

                        if (!String.IsNullOrEmpty(path) && File.Exists(path))
                        {
                            cache = path;
                        }                        
                    }
                    else
                    {
                        // Other media are first downloaded to the transfer cache, which is an
                        // extra stage whose progress feeds OnMediaProgress.
                        stepCount++;
                        cache = TransferUtils.GetCacheFile(rootTask.TransferCachePath, sourcefileName);
                        // Kept in curTask so that Cancel can stop the download while WaitDone
                        // blocks.
                        curTask = sourceMedia.Get(FileConsumer.FromFile(cache), null, null);
                        curTask.ProgressChanged += new ProgressChangedEventHandler(OnMediaProgress);
                        // A failed download fails the item, and it is the only case in which this
                        // method returns false.
                        if (!curTask.WaitDone())
                        {
                            curTask = null;
                            Step = DetialStepStates.Failed;
                            FailToolTip = ML.GetText("INF_Transfer_Error_File", "Error file!");
                            return false;
                        }
                        curTask = null;
                        currentStep++;
                    }

                    Step = DetialStepStates.Converting;
                    ConversionTaskItem item = StartConvertFile(sourceMedia, cache, destMediaMgr);
                    item.ProgressChanged += new ProgressChangedEventHandler(OnMediaProgress);
                    curTask = item;
                    // On success the converter's output file is used. On failure convertedFileName
                    // falls back to cache, which holds the downloaded copy, the local path or an
                    // empty string, and true is returned; the caller then uploads the unconverted
                    // file, or the original media when cache is empty.
                    if (item.WaitDone())
                    {
                        currentStep++;
                        convertedFileName = item.OutputFileName;
                    }
                    else
                    {
                        convertedFileName = cache;
                        curTask = null;
                        return true;
                    }
                    curTask = null;
                    item = null;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Copies one media file to destMedia and returns whether it succeeded. Outside a
        /// transaction that means Step reached Finish, which only SafeUploadComplete sets; inside
        /// one it means the item is not Failed or Cancelled, since the upload may still be running.
        /// </summary>
        public bool TransferMedia(IRootTransferTask rootTask, IMobileDevice sourceDevice, IMobileDevice destDevice, 
            IFileMedia sourceMedia, IFileMedia destMedia, string sourcefileName,
            string destFileName, IMediaCapacitability srcMediaMgr, IMediaCapacitability destMediaMgr, bool needConvert, bool inTransaction)
        {
            // check is devices are online
            if (rootTask != null && !rootTask.IsDevicesOnline)
            {
                System.Console.WriteLine("sourceDevice or destDevice is removed...");
                PhoneTransferTrace.Log(string.Format("sourceDevice or destDevice is removed..."));
                // Offline devices fail the item before any stream is opened or destination
                // touched.
                this.Step = DetialStepStates.Failed;
                return false;
            }

            var uploadSource = default(IFileProvider);

            try
            {
                Step = DetialStepStates.Start;

                // Destination media that is IMobileAssignable is assigned from the source before
                // the upload.
                var file = destMedia as IMobileAssignable;
                if (file != null)
                    file.Assign(sourceMedia);

                // Progress restarts for each file with one upload stage, to which
                // CheckConvertMedia may add download or conversion stages.
                currentStep = 0;
                stepCount = 1;

                String localFileName;
                bool statsRet = CheckConvertMedia(rootTask, sourceDevice, sourceMedia, sourcefileName,
                    destFileName, srcMediaMgr, destMediaMgr, needConvert, out localFileName);
                if (statsRet == false)
                    return false;

                // A converted or local file is preferred; otherwise an iOS photo uploads its HEIF
                // file, and any other media streams straight from the source device.
                if (statsRet == true)
                {
                    if (!String.IsNullOrEmpty(localFileName) && File.Exists(localFileName))
                    {
                        uploadSource = new FileProvider(localFileName);
                    }
                    else
                    {
                        var iosPhoto = sourceMedia as IIOSPhoto;
                        if (iosPhoto != null)
                        {
                            uploadSource = iosPhoto.GetFile(IOSPhotoFileType.HEIF);
                        }
                        else
                        {
                            uploadSource = new DeviceFileProvider(sourceMedia, false);
                        }
                    }
                }

                // A cancelled root task stops here, before the upload; outside a transaction the
                // finally block still disposes the source and rejects destination changes.
                if (rootTask.IsCanceled)
                    return false;

                if (uploadSource != null)
                {
                    // Kept in the field only in a transaction, where the put completes later and
                    // OnUploadCompleted disposes it; outside one, the local variable is disposed
                    // in finally.
                    if (inTransaction)
                        this.uploadSource = uploadSource;

                    // OnUploadCompleted is the completion callback that settles Step.
                    curTask = destMedia.Put(uploadSource, OnUploadCompleted, null);
                    if (curTask != null)
                    {
                        curTask.ProgressChanged += OnUploadProgress;
                    }
                    // Outside a transaction the call blocks until the put is done, then counts the
                    // upload stage.
                    if (!inTransaction)
                    {
                        if (curTask != null)
                            curTask.WaitDone();

                        currentStep++;
                        curTask = null;
                    }                        
                }
                else 
                {
                    if (uploadSource != null)
                    {
                        uploadSource.Dispose();
                        uploadSource = null;
                    }
                    this.CloseUploadStream();
                    // With no upload source there is nothing to send, so the item fails.
                    this.Step = DetialStepStates.Failed;
                    FailToolTip = ML.GetText("INF_Transfer_Error_File", "Error file!");
                }
            }
            catch (Exception ex)
            {
                // Any exception fails the item, with its message as the tooltip, and is not
                // rethrown.
                this.Step = DetialStepStates.Failed;
                FailToolTip = ex.Message;
                Loger.Write("TransferMedia Error: ", ex);
            }
            finally
            {
                // Outside a transaction, destination changes are rolled back unless the upload
                // finished. Inside one, only a failed or cancelled item is rolled back and its
                // stream closed here, since success is settled later by OnUploadCompleted.
                if (!inTransaction)
                {
                    if (uploadSource != null)
                        uploadSource.Dispose();

                    if (Step != DetialStepStates.Finish)
                        destMedia.RejectChanges();
                }
                else
                {
                    if (Step == DetialStepStates.Failed || Step == DetialStepStates.Cancelled)
                    {
                        destMedia.RejectChanges();
                        StepProgress();
                        CloseUploadStream();
                    }
                }
            }

            if (inTransaction)
                return (Step != DetialStepStates.Failed && Step != DetialStepStates.Cancelled);
            else
                return Step == DetialStepStates.Finish;
        }

        #region protected members

        public void OnMediaProgress(object sender, ProgressChangedEventArgs e)
        {
            // Overall percent = (completed stages × 100 + stage percent) / stages: with
            // currentStep 1, stepCount 2 and the stage at 50%, it reports 75.
            int progress = (currentStep * 100 + e.ProgressPercentage) / stepCount;
            OnSaveProgress(this, new ProgressChangedEventArgs(progress, this));
        }

        protected void OnUploadProgress(object sender, ProgressChangedEventArgs e)
        {
            // In a batch, upload progress switches the item to Uploading.
            if (IsBatch)
                Step = DetialStepStates.Uploading;
            int progress = (currentStep * 100 + e.ProgressPercentage) / stepCount;
            OnSaveProgress( this, new ProgressChangedEventArgs(progress, this));
        }

        public override void Cancel()
        {
            base.Cancel();
        }

        #endregion

        #region private members

        /// <summary>
        /// Called when the put finishes: the stream is closed at once, while Step and the data item
        /// are updated on the main thread.
        /// </summary>
        internal void OnUploadCompleted(object sender, SyncCompletedEventArgs e)
        {
            CloseUploadStream();
            InvokeOnMainThread( () => { SafeUploadComplete(sender, e); } );
        }

        void SafeUploadComplete( object sender , SyncCompletedEventArgs e)
        {
            // Any result other than Succeeded or Cancelled fails the item with the reported error
            // text.
            switch (e.Result)
            {
                case SyncResult.Succeeded:
                    OnSaveProgress(this, new ProgressChangedEventArgs(100, this));
                    this.Step = DetialStepStates.Finish;
                    break;
                case SyncResult.Cancelled:
                    this.Step = DetialStepStates.Cancelled;
                    break;
                case SyncResult.Failed:
                case SyncResult.ErrorData:
                default:
                    this.Step = DetialStepStates.Failed;
                    FailToolTip = e.ErrorText;
                    Console.WriteLine("Media uploadComplete with error: "
                                            + e.ErrorText
                                            + " and error code: "
                                            + e.ErrorCode);
                    break;
            }
            // Any result other than success rolls back the transferred data item; TransferObject
            // must implement IDataItem here, or the cast throws.
            if (e.Result != SyncResult.Succeeded)
                ((IDataItem)TransferObject).RejectChanges();

            // In a batch, each finished upload, successful or not, advances the group's step count
            // by one.
            if (IsBatch)
                ShowProgressStep(1);
        }

        private void StepProgress()
        {
        }

        /// <summary>
        /// Disposes the kept upload source and clears it, so a second call does nothing.
        /// </summary>
        private void CloseUploadStream()
        {
            var disposable = uploadSource as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
                uploadSource = null;
            }
        }
        #endregion

        #region public static methods

        /// <summary>
        /// Builds and starts a conversion to the target's encode parameters, writing to the
        /// configured converter output directory; the caller waits on the returned task. With an
        /// empty cacheFileName, the source is read from the device through a DeviceFileProvider and
        /// named by sourceMedia.FileName.
        /// </summary>
        public static ConversionTaskItem StartConvertFile(IFileMedia sourceMedia, string cacheFileName, IMediaCapacitability targetMediaCapacita)
        {
            IEncodeParams encoderParams = targetMediaCapacita.EncodeParams;        
            IConvertSettings settings = new ConvertSettings(encoderParams);
            settings.OutputLocation = ZalrelinConfig.AppConfig.Converter.OutputDir;
            ConversionTaskItem item;
            if (!String.IsNullOrEmpty(cacheFileName))
            {                
                item = new ConversionTaskItem(cacheFileName, settings);
            }
            else{
                item = new ConversionTaskItem(new DeviceFileProvider(sourceMedia, false), sourceMedia.FileName, settings);
            }

            item.Start();
            return item;
        }

        /// <summary>
        /// Converts straight from the device, since no cache file is given.
        /// </summary>
        public static ConversionTaskItem StartConvertFile(IFileMedia sourceMedia, IMediaCapacitability targetMediaCapacita)
        {
            return StartConvertFile(sourceMedia, String.Empty, targetMediaCapacita);
        }
        #endregion
    }
}
