/*
 * Runs one media conversion as an asynchronous task: OnWork calls DoConvert, which validates the
 * encode settings, builds a remote media converter from the sources and settings, checks disk
 * space and then blocks in StartConverter until the converter finishes. The nested progress agent
 * is the converter's callback; it forwards percentage progress to the task, turns a cancel request
 * into its return value, and on completion sets IsSuccess and signals convertDoneEvent, the event
 * StartConverter waits on. Cancel sets that event too. After a failed or cancelled run the output
 * file is deleted; after a successful one CleanUp may delete the inputs and open the output
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using System.Threading;
using System.Drawing;
using Syromex.COM;
using Syromex.Multimedia;
using Syromex.Multimedia.Converter;
using Syromex.Multimedia.MediaInfo;
using Syromex.Remoting;

namespace ZALRELIN.Conversion
{
    #region ConversionTaskItem

    public class ConversionTaskItem : AsyncTask
    {
        /// <summary>
        /// Callback object handed to the converter; as a MarshalByRefObject it is called by
        /// reference across the remoting boundary, so the events reach this task instance.
        /// </summary>
        private class ConvertProgressAgent : MarshalByRefObject, IMediaConvertProgress
        {
            private ConversionTaskItem owner;

            public ConvertProgressAgent(ConversionTaskItem owner)
            {
                this.owner = owner;
            }

            #region IMediaConvertProgress Members
            /// <summary>
            /// Returning null gives the remoting lease an unlimited lifetime, so the callback is
            /// not disconnected during a long conversion.
            /// </summary>
            public override Object InitializeLifetimeService() { return null; }

            /// <summary>
            /// A return value of 0 lets encoding continue and 1 asks the converter to cancel.
            /// </summary>
            int IMediaConvertProgress.OnProgress(MediaEncodingStep step, int progress, int progressMax)
            {
                int result = 0; //不取消
                switch (step)
                {
                    case MediaEncodingStep.VideoEncoding:
                    case MediaEncodingStep.AudioEncoding:
                        {
                            // Percent is progress scaled to 0..100, e.g. 50 of 200 gives 25.0; any
                            // handler of OnProgress can set Cancel to stop the job.
                            CancelableProgressChangedEventArgs args = new CancelableProgressChangedEventArgs(
                                100.0f * progress / progressMax, owner.WorkingTime, TimeSpan.MaxValue);
                            owner.OnProgress(args);
                            if (args.Cancel)
                            {
                                result = 1; //要求取消
                            }
                        }
                        break;
                    // Cancel and Error end the job as failed. Completed and Closing mark
                    // success. Every case wakes the wait in StartConverter.
                    case MediaEncodingStep.Completed:
                        owner.OnConvertCompleted(true);
                        break;
                    case MediaEncodingStep.Cancel:
                    case MediaEncodingStep.Error:
                        owner.OnConvertCompleted(false);
                        break;
                    case MediaEncodingStep.Closing:
                        owner.OnConvertCompleted(true);
                        break;
                }
                return result;
            }
            #endregion
        }
        /// <summary>
        /// One scheduler instance shared by every ConversionTaskItem; in the shown code only the
        /// first constructor adds the task to it.
        /// </summary>
        private static readonly IAsyncTaskScheduler scheduler = new SingleAsyncTaskScheduler();

        /// <summary>
        /// Input files; when there are several, they are laid end to end on the converter timeline.
        /// </summary>
        private ICollection<IFileProvider> sources;
        private IConvertSettings convertSettings;
        private IRemoteMediaConverter converter;
        /// <summary>
        /// Output sink; when it is null the converter writes straight to outputFileName instead.
        /// </summary>
        private IFileConsumer storage;
        private string outputFileName;
        /// <summary>
        /// Exists only while StartConverter runs: created there, set by OnConvertCompleted or
        /// Cancel, then closed and cleared, so other code reads it into a local and checks for null
        /// first.
        /// </summary>
        private AutoResetEvent convertDoneEvent;


        private bool convertOk;
        /// <summary>
        /// Set to NoEnoughSpace by CheckDiskSpace; no other shown code assigns it.
        /// </summary>
        private ConversionTaskErrorReason errorReason;
        #region Constructor
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sources">输入的文件列表</param>
        /// <param name="storage">输出的文件流</param>
        /// <param name="convertSettings">转换设置</param>
        public ConversionTaskItem(ICollection<IFileProvider> sources, IFileConsumer storage, IConvertSettings convertSettings)
        {
            this.sources = sources;
            this.storage = storage;
            this.convertSettings = convertSettings;

            scheduler.Add(this);
        }
        /// <summary>
        /// Converts one local file to a new file in OutputLocation named after the input with the
        /// target extension; storage stays null, so InitConverter writes directly to that path.
        /// </summary>
        public ConversionTaskItem(string inputFile, IConvertSettings convertSettings)
        {
            sources = new IFileProvider[] { new FileProvider(inputFile) };
            this.convertSettings = convertSettings;
            IEncodeParams encodeParams = convertSettings.EncodeParams;
            //不合并转码的多个文件。
            if (!convertSettings.Merge)
            {
                //指定的输出文件路径
                outputFileName = GenerateOutputFileName(convertSettings.OutputLocation, Path.GetFileName(inputFile), encodeParams.FormatExt);
            }
            else
            {
                // Single-source constructors reject settings that ask for several inputs to be
                // merged.
                throw new ArgumentException("argument 'inputFiles' error.");
            }
        }
        public ConversionTaskItem(IFileProvider source, string outFileName, IConvertSettings convertSettings)
        {
            sources = new IFileProvider[] { source };
            this.convertSettings = convertSettings;
            IEncodeParams encodeParams = convertSettings.EncodeParams;
            //不合并转码的多个文件。
            if (!convertSettings.Merge)
            {
                // An explicit output name contributes only its file-name part, placed in
                // OutputLocation; otherwise the source's own name is used.
                if (!string.IsNullOrEmpty(outFileName))
                {
                    //指定的输出文件路径
                    outputFileName = GenerateOutputFileName(convertSettings.OutputLocation, Path.GetFileName(outFileName), encodeParams.FormatExt);
                }
                else
                {
                    outputFileName = GenerateOutputFileName(convertSettings.OutputLocation, IFileProviderHelper.GetFileName(source), encodeParams.FormatExt);
                }
                // Output goes through a FileConsumer on the generated path.
                storage = new FileConsumer(outputFileName);
            }
            else
            {
                throw new ArgumentException("argument 'inputFiles' error.");
            }
        }
        public ConversionTaskItem(IFileProvider source, IFileConsumer outputStorage, IConvertSettings convertSettings)
        {
            sources = new IFileProvider[] { source };
            this.convertSettings = convertSettings;
            IEncodeParams encodeParams = convertSettings.EncodeParams;
            //不合并转码的多个文件。
            if (!convertSettings.Merge)
            {
                // The caller supplies the sink; its name is kept for the failure cleanup and the
                // disk-space check.
                outputFileName = IFileConsumerHelper.GetFileName(outputStorage);
                storage = outputStorage;
            }
            else
            {
                throw new ArgumentException("argument 'inputFiles' error.");
            }
        }
        #endregion
        /// <summary>
        /// 对象释放
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the converter only on explicit disposal, not on the finalizer path.
                DisposeConverter();
            }
            base.Dispose(disposing);
        }

        public override void Cancel()
        {
            // Mark the task cancelled, then wake the wait loop so StartConverter stops waiting and can stop the converter.
            base.Cancel();
            // Local copy because StartConverter may clear the field at the same time.
            AutoResetEvent doneEvent = convertDoneEvent;
            if (doneEvent != null)
            {
                doneEvent.Set();
            }
        }

        /// <summary>
        /// Clears the field before releasing, so a repeated call finds null and does nothing;
        /// release errors are logged rather than thrown.
        /// </summary>
        private void DisposeConverter()
        {
            if (converter != null)
            {
                IRemoteMediaConverter conv = converter;
                converter = null;
                try
                {
                    COMHelper.DisposeComObject(conv);
                } 
                catch (Exception ex)
                {
                    Loger.Write(ex);
                }
            }
        }

        /// <summary>
        /// Builds the path from dir, the input's base name and fileExt; if that file exists it
        /// tries the name with (2), then (3) and so on, since count is raised before its first use.
        /// E.g. when the plain name and the (2) name are both taken, the (3) name is returned. A
        /// missing directory is created so the converter can write there.
        /// </summary>
        private string GenerateOutputFileName(string dir, string fileName, string fileExt)
        {
            string nameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
            string baseName = Path.Combine(dir, PathUtils.CombineExtension(nameWithoutExt, fileExt));
            int count = 1;
            while (File.Exists(baseName))
            {
                count++;
                baseName = Path.Combine(dir, PathUtils.CombineExtension(string.Format("{0}({1})", nameWithoutExt, count), fileExt));
            }
            FileInfo info = new FileInfo(baseName);
            if (!info.Directory.Exists)
            {
                info.Directory.Create();
            }
            return baseName;
        }

        /// <summary>
        /// Accepts the profile only if the container FourCC is set and at least one encoder is
        /// chosen; a chosen video encoder also needs frame rate and bitrate, and a chosen audio
        /// encoder needs sample rate, bitrate and channel count. An audio-only profile with
        /// VideoEncoder 0 passes without any video values.
        /// </summary>
        private bool CheckEncoderParams(IEncodeParams source)
        {
            if (source.FileFourCC == 0)
            {
                return false;
            }
            if (source.VideoEncoder == 0 && source.AudioEncoder == 0)
            {
                return false;
            }
            if (source.VideoEncoder != 0)
            {
                if (source.FrameRate == 0 || source.VideoBitrate == 0)
                {
                    return false;
                }
            }
            if (source.AudioEncoder != 0)
            {
                if (source.SampleRate == 0 || source.AudioBitrate == 0 || source.Channel == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the largest width and the largest height over all sources independently, so
        /// sources of 1920x800 and 1440x1080 give 1920x1080. Returns Size.Empty when there is no
        /// converter, no source or no video info.
        /// </summary>
        private Size GetSourceVideoResolution(IRemoteMediaConverter converter)
        {
            Size maxResolution = Size.Empty;
            if (converter != null && converter.Sources.Count > 0)
            {
                for (int i = 0; i < converter.Sources.Count; i++)
                {
                    IMediaVideoInfo videoInfo = converter.Sources[i].VideoInfo;
                    if (videoInfo != null)
                    {
                        Size currentResolution = new Size(videoInfo.Width, videoInfo.Height);
                        if (currentResolution.Width > maxResolution.Width)
                        {
                            maxResolution.Width = currentResolution.Width;
                        }
                        if (currentResolution.Height > maxResolution.Height)
                        {
                            maxResolution.Height = currentResolution.Height;
                        }
                    }
                }
            }
            return maxResolution;
        }

        /// <summary>
        /// Copies the task's encode profile into the converter's parameters; it reads the
        /// converter's sources for the resolution, so it must run after they are added, as
        /// InitConverter does.
        /// </summary>
        private void InitEncodeParams(IMediaEncodeParams encodeParams, IEncodeParams source)
        {
            encodeParams.FileFourCC = source.FileFourCC;
            encodeParams.UseTwoPass = false;
            encodeParams.DisableVideo = source.VideoEncoder == 0;
            if (source.VideoEncoder != 0)
            {
                IVideoEncodeParams videoParams = encodeParams.VideoEncodeParams;
                videoParams.FourCC = source.VideoEncoder;
                videoParams.FrameRate = source.FrameRate;
                videoParams.Compression = MediaUtils.CompressionYV12;
                videoParams.BitsDepth = MediaUtils.FourCCToBpp(MediaUtils.CompressionYV12);
                videoParams.Bitrate = source.VideoBitrate;

                // Resolution rule: the source size when KeepOriginalResolution is set and the size
                // is known; the custom size when it is set and fits within the source in both
                // dimensions; otherwise the source size. So a 1920x1080 request on a 1280x720
                // source yields 1280x720.
                Size sourceResolution = GetSourceVideoResolution(converter);
                //强制保持原视频分辨率
                if (source.KeepOriginalResolution && sourceResolution.Width > 0 && sourceResolution.Height > 0)
                {
                    videoParams.Width = sourceResolution.Width;
                    videoParams.Height = sourceResolution.Height;
                }
                //如果了自定义视频分辨率
                else if (source.VideoWidth > 0 && source.VideoHeight > 0
                    && sourceResolution.Width >= source.VideoWidth && sourceResolution.Height >= source.VideoHeight)
                {
                    videoParams.Width = source.VideoWidth;
                    videoParams.Height = source.VideoHeight;
                }
                //否则视频质量设置不起作用，却会按原视频所有分辨率进行，以免浪费空间（不知为什么不起作用）
                else
                {
                    videoParams.Width = sourceResolution.Width;
                    videoParams.Height = sourceResolution.Height;
                }

                videoParams.InterpolationMode = (VideoInterpolationMode)source.Interpolation;
                videoParams.ZoomMode = (VideoZoomMode)source.ResizeStyle;
                videoParams.Norm = (TVNorm)source.TVNorm;
                videoParams.MpegFormat = (MPEGFormat)source.MPEGFormat;
                videoParams.UseVBR = source.VideoVBR;
                // Peak bitrate for VBR is twice the target, e.g. 1500 gives 3000; the audio side
                // below follows the same rule.
                videoParams.MaxBitrate = source.VideoBitrate * 2;

                //不保持原始比例
                videoParams.Aspect = AspectRatio.Aspect_Disabled;
                //渐进式，非隔行
                videoParams.FieldEnc = false;
            }
            encodeParams.DisableAudio = source.AudioEncoder == 0;
            // Audio fields are filled even when audio is disabled, with a fixed 16 bits per
            // sample.
            IAudioEncodeParams audioParams = encodeParams.AudioEncodeParams;
            audioParams.FourCC = source.AudioEncoder;
            audioParams.SampleRate = source.SampleRate;
            audioParams.Bitrate = source.AudioBitrate;
            audioParams.Channels = source.Channel;
            audioParams.UseVBR = source.AudioVBR;
            audioParams.MaxBitrate = source.AudioBitrate * 2;
            audioParams.BitsPerSample = 16;
        }

        /// <summary>
        /// Creates a new converter, attaches the progress callback, chooses the output target, adds
        /// the sources, then applies clip, fade and encode settings; DoConvert releases any earlier
        /// converter before calling this.
        /// </summary>
        private void InitConverter()
        {
            converter = RemoteMediaConverterHelper.CreateInstance();
            converter.Progress = new ConvertProgressAgent(this);

            // With a sink, the converter writes through it; without one, it writes the file
            // itself, so the directory must exist first.
            if (storage != null)
            {
                converter.OutputFile = outputFileName;
                converter.OutputStorage = new FileDirectoryConsumer(storage);
            }
            else
            {
                FileInfo fileInfo = new FileInfo(outputFileName);
                if (!fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }
                converter.OutputFile = outputFileName;
            }
            double startPos = 0.0;
            if (sources != null)
            {
                foreach (var item in sources)
                {
                    IConvertSource convertSource;
                    IFileInfo localFileInfo = item as IFileInfo;
                    string fileName = String.Empty;
                    string path = localFileInfo != null ? localFileInfo.FullName : null;
                    // Existing local files are added by path; anything else is added through the
                    // provider, with its name, or an empty name when the provider has no file
                    // info.
                    if (!String.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        convertSource = converter.Sources.Add(path, DEC_MODEL.AUTO_DEC_MODEL, startPos);
                    }
                    else
                    {
                        if (localFileInfo != null)
                        {
                            fileName = localFileInfo.Name;
                        }
                        convertSource = converter.Sources.Add(fileName, item, DEC_MODEL.AUTO_DEC_MODEL, startPos);
                    }
                    // With several sources each starts where the previous one ends: lengths of 60
                    // and 30 give start positions 0 and 60.
                    if (sources.Count > 1)
                    {
                        startPos += convertSource.TimeLength;
                    }
                }
            }
            // A clip is applied only for a positive length; fades are applied for zero or more, so
            // a negative value leaves the converter's default.
            if (convertSettings.ClipLength > 0)
            {
                converter.ClipTime = new EncodeClipTime(convertSettings.ClipStartTime, convertSettings.ClipLength);
            }
            if (convertSettings.FadeInLength >= 0)
            {
                converter.FadeParams.FadeInLength = convertSettings.FadeInLength;
            }
            if (convertSettings.FadeOutLength >= 0)
            {
                converter.FadeParams.FadeOutLength = convertSettings.FadeOutLength;
            }
            IMediaEncodeParams encodeParams = converter.EncodeParams;
            InitEncodeParams(encodeParams, convertSettings.EncodeParams);

        }

        /// <summary>
        /// True only when the converter answers S_OK from IsAlive; a converter without that
        /// interface, or a remoting failure, counts as not alive.
        /// </summary>
        private bool CheckConverterAlive()
        {
            bool success = false;
            try
            {
                IComObjectAlive alive = converter as IComObjectAlive;
                if (alive != null)
                {
                    success = alive.IsAlive() == HRESULT.S_OK;
                }
            }
            catch (System.Runtime.Remoting.RemotingException ex)
            {
                Loger.Write(ex);
            }
            return success;
        }

        /// <summary>
        /// Does nothing without a converter. Otherwise it marks the task failed with NoEnoughSpace
        /// when the output drive's free space is below the converter's estimate or below 1 MiB
        /// (1024*1024 bytes); any error during the check is ignored and leaves the state unchanged.
        /// </summary>
        private void CheckDiskSpace()
        {
            if (converter != null)
            {
                try
                {
                    DriveInfo info = new DriveInfo(Path.GetPathRoot(outputFileName));
                    if (info.AvailableFreeSpace < converter.EncodeParams.EstimateDiskSpace)
                    {
                        errorReason = ConversionTaskErrorReason.NoEnoughSpace;
                        this.Failed();
                    }
                    else if (info.AvailableFreeSpace < 1024 * 1024)
                    {
                        errorReason = ConversionTaskErrorReason.NoEnoughSpace;
                        this.Failed();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Starts the converter and waits in 10-second slices until OnConvertCompleted or Cancel
        /// sets the event. On each timeout the converter is probed; if it no longer answers, the
        /// task fails and the loop ends instead of waiting on.
        /// </summary>
        private bool StartConverter()
        {
            convertDoneEvent = new AutoResetEvent(false);
            if (converter.Start() == HRESULT.S_OK)
            {
                bool signaled;
                do
                {
                    if (convertDoneEvent == null)
                    {
                        //转化过程应该被“Stop”或是别的因素关闭（比如硬盘空间不足等）
                        break;
                    }
                    signaled = convertDoneEvent.WaitOne(10000, false);
                    if (!signaled && !CheckConverterAlive())
                    {
                        Failed();
                        convertDoneEvent.Set();
                        signaled = true;
                    }
                }
                while (!signaled);
            }
            else
            {
                Failed();
            }
            // The event is closed and cleared before the outcome is handled, so later callbacks
            // and Cancel find null and skip it.
            AutoResetEvent doneEvent = convertDoneEvent;
            if (doneEvent != null)
            {
                doneEvent.Close();
                convertDoneEvent = null;
            }
            // A cancelled converter is detached from progress and stopped but kept; otherwise it
            // is released.
            if (IsCancelled)
            {
                //为了避免调用时，“确保取消后不发生进度通知”
                converter.Progress = null; 
                converter.Stop();
            }
            else
            {
                DisposeConverter();
                if (IsSuccess)
                {
                    CheckDiskSpace();
                }
            }
            return IsSuccess;
        }

        /// <summary>
        /// Runs the steps in order, reporting each step name, and marks the task failed if
        /// validation fails or any step throws. Returns true only if StartConverter reports
        /// success.
        /// </summary>
        private bool DoConvert()
        {
            bool retval = false;
            convertOk = false;
            this.OnStepChanging("CheckEncoderParams", 0);
            if (CheckEncoderParams(convertSettings.EncodeParams))
            {
                try
                {
                    this.OnStepChanging("InitConverter", 0);
                    DisposeConverter();
                    InitConverter();
                    this.OnStepChanging("CheckDiskSpace", 0);
                    CheckDiskSpace();

                    this.OnStepChanging("StartConverter", 0);
                    retval = StartConverter();
                    convertOk = retval;
                    // A failed or cancelled run can leave a partial output, which is deleted here;
                    // errors during deletion are ignored.
                    if (!retval || IsCancelled)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(outputFileName))
                            {
                                ZALRELIN.Common.FileUtils.SafeDeleteFile(outputFileName, 3);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from setup or conversion mark the task failed and are traced
                    // instead of propagating.
                    Failed();
                    Trace.TraceError(string.Format("Convert to {0} error:", outputFileName) + ex.Message);
                    Trace.Write(ex.StackTrace);
                }
            }
            else
            {
                Failed();
            }
            return retval;
        }

        protected override bool OnWork(object workUserState)
        {
            // The start time is what CalcRemainingTime measures elapsed time from.
            this.startTime = DateTime.Now;
            return DoConvert();
        }

        /// <summary>
        /// Extrapolates linearly from the average rate so far: remaining = (100 - p) / (p /
        /// elapsed). At 25 percent after 60 s the rate is 25/60 percent per second, giving 180 s.
        /// Returns TimeSpan.MaxValue before any progress or while the start time is unset.
        /// </summary>
        public TimeSpan CalcRemainingTime()
        {
            if (this.LastPercent > 0 && this.startTime != DateTime.MinValue)
            {
                DateTime now = DateTime.Now;
                TimeSpan elapsed = now.Subtract(this.startTime);
                double elapsedSeconds = elapsed.TotalSeconds;
                return TimeSpan.FromSeconds((100 - this.LastPercent) / (this.LastPercent / elapsedSeconds));
            }
            return TimeSpan.MaxValue;
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            base.OnCompleted(e);
            // Inputs are deleted and the folder opened only on a successful completion.
            if (e.Status == TaskCompletedStatus.Succeed)
            {
                CleanUp();
            }

        }

        /// <summary>
        /// Pause and Resume return false when no converter exists or it does not answer S_OK.
        /// </summary>
        public bool Pause()
        {
            bool retval = false;
            if (converter != null)
            {
                retval = converter.Pause() == HRESULT.S_OK;
            }
            return retval;
        }
        public bool Resume()
        {
            bool retval = false;
            if (converter != null)
            {
                retval = converter.Resume() == HRESULT.S_OK;
            }
            return retval;
        }
        /// <summary>
        /// Each deletable source gets up to three attempts, with a 3-second pause after each failed
        /// one; sources without IFileSystemInfoDeletion are skipped.
        /// </summary>
        private void CleanUp()
        {
            //删除原始文件？
            if (!convertSettings.Merge && convertSettings.DeleteOriginalFile)
            {
                foreach (IFileProvider source in sources)
                {
                    int retryTimes = 3;
                    do
                    {
                        try
                        {
                            IFileSystemInfoDeletion remove = source as IFileSystemInfoDeletion;
                            if (remove != null)
                            {
                                remove.Delete();
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            Loger.Write("Delete input File Error:", ex);
                        }
                        retryTimes--;
                        Sleep(3 * 1000);
                    }
                    while (retryTimes > 0);
                }
            }

            //激活输出文件夹
            if (convertSettings.OpenFolderOnComplete)
            {
                FileUtils.ExplorerFile(OutputFileName);
            }

        }

        /// <summary>
        /// Only sets the flag; it does not wake the wait in StartConverter.
        /// </summary>
        public void Failed()
        {
            IsSuccess = false;
        }

        /// <summary>
        /// Sets the result before waking the wait, so StartConverter reads the final value.
        /// </summary>
        private void OnConvertCompleted(bool succeeded)
        {
            this.IsSuccess = succeeded;
            AutoResetEvent doneEvent = convertDoneEvent;
            if (doneEvent != null)
            {
                doneEvent.Set();
            }
        }

        public string OutputFileName
        {
            get { return outputFileName; }
        }
        public ConversionTaskErrorReason ErrorReason
        {
            get { return errorReason; }
        }
    }
    #endregion
}
