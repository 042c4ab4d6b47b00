/*
 * Converts one or more media sources into encoded output through a native converter reached over
 * COM, and reports progress to managed handlers. Callers add sources, fill the lazily created
 * encoder, split, sub-picture and fade settings, set an output file or output storage, then call
 * Start. StartInternal registers each source with the decode manager, selects and trims its
 * streams, and adds encoder channels. It then chains resize, overlay, resample and fade filters
 * between the decoder and sink streams and starts the task. The native side calls
 * ConverterCallback, which filters progress updates, maps each message to a step and raises
 * ProgressChanged; a handler's Cancel flag goes back through the return value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using VirtualFS;
using Syromex.COM;
using Syromex.Multimedia.Interfaces;
using ZALRELIN.Common;

namespace Syromex.Multimedia
{
    public class MediaConverter : DisposableObject
    {

        /// <summary>
        /// Seconds are multiplied by this to build trim times. For example, 5 seconds becomes
        /// 50,000,000.
        /// </summary>
        private const long TIME_SCALE = 10000000L;

        /// <summary>
        /// Raw pointer holding the reference returned by CreateInstance; it is released separately
        /// from the managed wrapper in Dispose, and the Interface property rebuilds a wrapper from
        /// it.
        /// </summary>
        IntPtr converterPtr;
        IMediaConverterEx converter;
        IDecMgrExBase decodeMgr;
        IEncodeCtrlBase encodeCtrl;

        /// <summary>
        /// The settings objects below stay null until their property is first read; reading the
        /// property creates them.
        /// </summary>
        SplitParams split;
        EncoderParams encParams;
        SubPicTitleParams subPicParams;
        string outputFile;
        IComDirectoryConsumer outputStorage;

        /// <summary>
        /// Handlers added through the ProgressChanged event; ConverterCallback raises them through
        /// OnProgressChanged.
        /// </summary>
        MediaEncodeProgressEventHandler progressChanged;
        /// <summary>
        /// Held in a field so the delegate given to SetCallBack stays reachable while the native
        /// side may still call it; a delegate that is only referenced inline could be collected by
        /// the garbage collector.
        /// </summary>
        ConverterCallback callback;
        /// <summary>
        /// Sum of the clipped lengths of all used sources, rebuilt by each StartInternal call; it
        /// is the denominator of the progress percent.
        /// </summary>
        double totalLength = 0;
        /// <summary>
        /// lastpercent, lastTime and lastwparam gate progress events so that only rising,
        /// spaced-out updates reach handlers; StartInternal resets them before each run.
        /// </summary>
        double lastpercent = 0;
        System.Diagnostics.Stopwatch convertWatch;
        TimeSpan lastTime;


        /// <summary>
        /// Minimum time in milliseconds between two Encoding progress events; updates arriving
        /// sooner are dropped, not queued.
        /// </summary>
        int progressInterval = 100;
        List<Source> sources = new List<Source>();
        CFadeParams fadeParams = null;

        /// <summary>
        /// Starts at -1 so that any first update, including one with wParam 0, passes the
        /// rising-value check.
        /// </summary>
        long lastwparam = -1;

        /// <summary>
        /// Fade lengths use the same time unit as the clip values given to Start; a value of 0
        /// means no fade on that side.
        /// </summary>
        public class CFadeParams
        {
            public double FadeInLength = 0;
            public double FadeOutLength = 0;
        }

        public MediaConverter()
        {
            // Creates the in-process converter; on any HRESULT other than S_OK, construction
            // throws and no sub-interfaces are fetched.
            int hr = WSInterfaceFactory.CreateInstance(
                mmids.CLSID_CMediaConverterEx,
                null,
                (uint)CLSCTX.CLSCTX_INPROC_SERVER,
                mmids.IID_IMediaConverterEx,
                out converterPtr);

            if (hr != WSErrors.S_OK)
            {
                throw new CreateInterfaceException("Could not init media converter.", hr);
            }

            // The decode-manager and encode-control interfaces are both taken from this converter,
            // so all source and output settings apply to the same native task.
            converter = (IMediaConverterEx)Marshal.GetObjectForIUnknown(converterPtr);
            decodeMgr = converter.GetDecMgrExBaseInterface();
            encodeCtrl = converter.GetEncodeCtrlBaseInterface();

            callback = this.ConverterCallback;
        }

        /// <summary>
        /// Releases the sub-interfaces first and then the converter wrapper. It closes the output
        /// storage, then drops the raw CreateInstance reference. The fields are nulled last so
        /// later property reads see no interfaces.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (decodeMgr != null)
            {
                Marshal.ReleaseComObject(decodeMgr);
            }
            if (decodeMgr != null)
            {
                Marshal.ReleaseComObject(encodeCtrl);
            }

            if (converter != null)
            {
                IMediaConverterEx tmp = converter;
                converter = null;
                Marshal.FinalReleaseComObject(tmp);
            }

            CloseOutputStream();



            if (converterPtr != IntPtr.Zero)
            {
                IntPtr tmp = converterPtr;
                converterPtr = IntPtr.Zero;
                Marshal.Release(tmp);
            }

            converter = null;
            decodeMgr = null;
            encodeCtrl = null;

            base.Dispose(disposing);
        }

        public void AddSource(string mediaPath, DEC_MODEL mode, SOURCE_TYPE sourceType)
        {
            sources.Add(new Source(mediaPath, null, mode, sourceType));
        }

        public void AddSource(IComFileProvider source, DEC_MODEL mode, SOURCE_TYPE sourceType)
        {
            sources.Add(new Source(null, source, mode, sourceType));
        }

        #region Intenal call back

        /// <summary>
        /// Disposes the caller-supplied output storage and forgets it, so a later start without new
        /// storage writes to a directory instead.
        /// </summary>
        void CloseOutputStream()
        {
            if (outputStorage != null)
            {
                COMHelper.DisposeComObject(outputStorage);
                outputStorage = null;
            }
        }

        /// <summary>
        /// Called from native code during the task. Only PROGRESSUPDATE computes a new percent;
        /// every other reported step reuses the last accepted percent. VIEWDRAWAFRAM and unknown
        /// messages return 0 without raising an event. The method returns 1 when a handler sets
        /// Cancel, otherwise 0.
        /// </summary>
        int ConverterCallback(ConverterMessage msg, Int64 wParam, IntPtr lpParam, IntPtr pPrivate)
        {
            MediaEncodingStep step;
            MediaEncodeProgressEventArgs args;
            double percent = lastpercent;

            switch (msg)
            {
                case ConverterMessage.PROGRESSUPDATE:
                    // wParam is in 1/TIME_SCALE units of the output, so dividing by 100000 and
                    // then by totalLength gives a percent. Example: wParam 300,000,000 with
                    // totalLength 60 gives 3000 / 60 = 50.
                    percent = (double)wParam / 100000 / totalLength;
                    // An update is dropped if wParam did not grow, if the percent did not grow, or
                    // if fewer than progressInterval milliseconds have passed since the last
                    // accepted one.
                    if (lastwparam >= wParam)
                    {
                        return 0;
                    }

                    if (percent <= lastpercent)
                    {
                        return 0;
                    }

                    if ((convertWatch.Elapsed - lastTime).TotalMilliseconds < progressInterval)
                    {
                        return 0;
                    }
                    // The values are saved before clamping, so later comparisons use the unclamped
                    // percent.
                    lastwparam = wParam;
                    lastpercent = percent;
                    lastTime = convertWatch.Elapsed;
                    // Clamps into 0..100 in case wParam runs past the computed total length.
                    percent = Math.Max(0, Math.Min(100, percent));
                    step = MediaEncodingStep.Encoding;
                    break;
                case ConverterMessage.TASKFINISH:
                    step = MediaEncodingStep.Finished;
                    break;
                case ConverterMessage.SOURCE_EXCEPTION:
                case ConverterMessage.STREAM_EXCEPTION:
                case ConverterMessage.FILE_EXCEPTION:
                    step = MediaEncodingStep.Error;
                    break;
                case ConverterMessage.FILE_CREATE:
                    step = MediaEncodingStep.FileCreated;
                    break;
                case ConverterMessage.FILE_START:
                    step = MediaEncodingStep.FileStarted;
                    break;
                case ConverterMessage.FILE_FINISH:
                    step = MediaEncodingStep.FileFinished;
                    break;
                case ConverterMessage.VIEWDRAWAFRAM:
                    return 0;
                default:
                    step = MediaEncodingStep.Unknown;
                    return 0;
            }


            // A new args object is created for each event, so one handler's Cancel is seen only
            // for this message.
            args = new MediaEncodeProgressEventArgs(step, percent);
            OnProgressChanged(args);
            if (args.Cancel)
            {
                return 1;
            }

            return 0;
        }

        void OnProgressChanged(MediaEncodeProgressEventArgs e)
        {
            if (progressChanged != null)
            {
                progressChanged(this, e);
            }
        }

        #endregion

        #region Start Internal
        /// <summary>
        /// Builds and starts one conversion. Sources are added and trimmed in list order, then
        /// encoder channels are added, then filter chains are built. The converter's
        /// Begin/Confirm/End configuration calls bracket these steps in that order. Returns
        /// StartWorkTask's result.
        /// </summary>
        int StartInternal(double clipStart, double clipLen)
        {
            IMediaConverterEx converterHandle = Interface;

            converterHandle.BeginConfigConverterWorkTask();
            converterHandle.SetWorktaskType(AV_WORKTASK_TYPE.CODEC);

            decodeMgr.SetMultiSourceModel(MULTI_SOURCE_MODEL.INDEPENDENT);
            // The callback is registered before the task starts, so progress from this run reaches
            // ConverterCallback.
            converterHandle.SetCallBack(callback, IntPtr.Zero);

            // Stream numbers are handed out from one counter across all sources. For example, two
            // sources that each have video and audio get 0 and 1, then 2 and 3; the last source's
            // numbers are kept in videoTrack and audioTrack.
            int nextTrack = -1;
            int videoTrack = -1;
            int audioTrack = -1;

            // Reading EncodeParams creates default encoder settings if none were set. That also
            // makes the encParams field non-null when SetOutputFormat reads it later.
            EncodeParam encParam = EncodeParams.encParam;

            bool videoDisable = encParam.VideoDisable;
            bool audioDisable = encParam.AudioDisable;

            // orgTime is where the current source begins on the joined timeline; clip bounds are
            // measured against it.
            double orgTime = 0;

            totalLength = 0;

            foreach (Source source in sources)
            {
                IntPtr sourceIUnk = IntPtr.Zero;
                if (source.source != null)
                {
                    // Holds an extra COM reference on the provider while the native manager uses
                    // it. The reference is released after the source is processed, and if it was
                    // the last one the provider is disposed.
                    sourceIUnk = Marshal.GetIUnknownForObject(source.source);
                }
                IntPtr hsource = decodeMgr.AddSource(source.fileName, source.source, source.mode, source.sourceType);

                source.hsource = hsource;

                IMediaInfo inMediaInfo = decodeMgr.GetMediaInfo(hsource);

                if (inMediaInfo != null)
                {
                    MediaFileInfo inMediaFileInfo = new MediaFileInfo(inMediaInfo);
                    DecParam inVideoParam = null;
                    DecParam inAudioParam = null;

                    inMediaFileInfo.GetDecodeParam(ref inVideoParam, ref inAudioParam);

                    Marshal.FinalReleaseComObject(inMediaInfo);

                    // Disabling is sticky: once one source lacks a video or audio stream, later
                    // sources get no stream of that kind selected, and no channel of that kind is
                    // encoded.
                    if (inVideoParam == null)
                    {
                        videoDisable = true;
                    }

                    if (!videoDisable)
                    {
                        videoTrack = ++nextTrack;
                        decodeMgr.SelectStream(hsource,
                            inVideoParam.Track,
                            false,
                            videoTrack);
                    }

                    if (inAudioParam == null)
                    {
                        audioDisable = true;
                    }

                    if (!audioDisable)
                    {
                        audioTrack = ++nextTrack;
                        decodeMgr.SelectStream(hsource,
                            inAudioParam.Track,
                            false,
                            audioTrack);
                    }

                    double duration = inMediaFileInfo.Length;
                    source.length = duration;

                    double lengthInClip = duration;

                    // Trim example: sources of 10 and 20 seconds, with clipStart 5 and clipLen 20,
                    // so the clip ends at 25. The first source starts at 5 and counts 5. The
                    // second ends at 25 - 10 = 15 and counts 15. totalLength becomes 20.
                    if (clipLen > 0)
                    {
                        STrimSegment segment = new STrimSegment();

                        if (clipStart > orgTime)
                        {
                            segment.StartTime = (long)((clipStart - orgTime) * TIME_SCALE);
                            lengthInClip -= clipStart - orgTime;
                        }

                        if (clipStart + clipLen < orgTime + duration)
                        {
                            segment.EndTime = (long)((clipStart + clipLen - orgTime) * TIME_SCALE);
                            lengthInClip -= (orgTime + duration) - (clipStart + clipLen);
                        }

                        IMediaSetting mediaSetting = decodeMgr.GetMediaSettingInterace(hsource);
                        // Existing trim segments are cleared first, so each source keeps only the
                        // segment built here.
                        mediaSetting.RemoveAllTrimSegments();
                        STrimSegment nTrimSegment;
                        mediaSetting.AddTrimSegment(out nTrimSegment, segment, true, true);
                        Marshal.ReleaseComObject(mediaSetting);
                    }

                    // Sources with zero or unknown length add nothing to the total and do not move
                    // the timeline.
                    if (duration > 0)
                    {
                        totalLength += lengthInClip;
                        orgTime += duration;
                    }
                }

                if (sourceIUnk != IntPtr.Zero)
                {
                    if (Marshal.Release(sourceIUnk) <= 0)
                    {
                        COMHelper.DisposeComObject(source.source);
                    }
                }

                // Stops adding sources once the clip end is reached. With Start() (0, 0) no clip
                // end is set, so every source is used.
                if(clipLen > 0 && orgTime >= clipStart + clipLen)
                {
                    break;
                }
            }

            // Falls back to 180 when nothing gave a length, so the percent division never uses
            // zero or a negative total.
            if (totalLength <= 0)
            {
                totalLength = 3 * 60;
            }

            // When no clip length was given, the whole joined length becomes the clip; the audio
            // fade-out position below is computed from it.
            if (clipLen <= 0)
            {
                clipStart = 0;
                clipLen = totalLength;
            }


            converterHandle.ConfirmDecMgrSetting();

            encodeCtrl.SetOutputFormat(encParams.FourCC);

            // With output storage set, only the file name is passed and the storage supplies the
            // location. Otherwise the directory gets a trailing separator, so "/out/a.mp4" becomes
            // directory "/out/" and file "a.mp4".
            if (!string.IsNullOrEmpty(outputFile))
            {
                FileInfo fileHandle = new FileInfo(outputFile);
                if (outputStorage != null)
                {
                    encodeCtrl.SetOutputStorage(outputStorage);
                }
                else
                {
                    string outputDirectory = fileHandle.DirectoryName;
                    if (!outputDirectory.EndsWith(new string(Path.DirectorySeparatorChar, 1), StringComparison.Ordinal))
                    {
                        outputDirectory += Path.DirectorySeparatorChar;
                    }
                    encodeCtrl.SetOutputDirectory(outputDirectory);
                }
                encodeCtrl.SetOutputFile(fileHandle.Name);
            }

            // Each channel is added with only its own kind enabled: the video channel has audio
            // disabled and the audio channel has video disabled.
            if (!videoDisable)
            {
                // Gives the channel a fresh number when no source selected a video stream.
                if (videoTrack < 0)
                {
                    videoTrack = ++nextTrack;
                }

                encParam.VideoDisable = videoDisable;
                encParam.AudioDisable = true;

                encodeCtrl.AddChannel(videoTrack, ref encParam, IntPtr.Zero);
                // Only the 16:9 and 4:3 resize styles set a display aspect ratio; other styles
                // leave it unset.
                switch (encParam.Video.ResizeStyle)
                {
                    case VideoZoomMode.ResizeTo16_9:
                        encodeCtrl.SetDisplayResulotion(0, 16, 9);
                        break;
                    case VideoZoomMode.ResizeTo4_3:
                        encodeCtrl.SetDisplayResulotion(0, 4, 3);
                        break;
                }
            }

            if (!audioDisable)
            {
                if (audioTrack < 0)
                {
                    audioTrack = ++nextTrack;
                }

                encParam.VideoDisable = true;
                encParam.AudioDisable = audioDisable;

                encodeCtrl.AddChannel(audioTrack, ref encParam, IntPtr.Zero);
            }

            converterHandle.ConfirmEncMgrSetting();

            if (!videoDisable)
            {
                //Video part

                VideoFilterBuilder videoFilterBuilder = new VideoFilterBuilder();

                IMediaStream decVStream = converterHandle.GetDecoderStream(videoTrack);
                videoFilterBuilder.SetInputVideoStream(decVStream);
                // On non-Windows, each intermediate stream wrapper is released right after it is
                // handed on; on Windows it is left to the runtime.
                if(!OSUtils.IsWindows && decVStream != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(decVStream);
                }
                IVideoResizer videoResizer = videoFilterBuilder.GetVideoResizer();

                videoResizer.SetOutputSize(encParam.Video.Width, encParam.Video.Height);
                videoResizer.SetInterpolationMode(encParam.Video.Interpolation);
                videoResizer.SetResizeMode(encParam.Video.ResizeStyle);

                //Sub pic

                if (File.Exists(SubPicParams.subPicFileName))
                {
                    // The overlay is added only when the sub-picture file exists. File.Exists
                    // returns false for a null name, so no overlay is added until a file name is
                    // set.
                    IImagePost subPicPost = videoFilterBuilder.GetVideoCompositor().
                        AddByFileName(subPicParams.subPicFileName, new ComFileProvider(subPicParams.subPicFileName));
                    subPicPost.SetOpacity(subPicParams.opacity);
                }

                IMediaStream decVFinalStream = videoFilterBuilder.GetOutPutVideoStream();
                converterHandle.SetInputStream(videoTrack, decVFinalStream);
                if (!OSUtils.IsWindows && decVFinalStream != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(decVFinalStream);
                }

                ISinkMediaStream sinkVStream = converterHandle.GetSinkStream(videoTrack);
                converterHandle.SetOutputStream(videoTrack, sinkVStream);
                if (!OSUtils.IsWindows && sinkVStream != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sinkVStream);
                }
            }

            if (!audioDisable)
            {
                //Audio part
                AudioFilteBuilder audioFilterBuilder = new AudioFilteBuilder();

                IMediaStream decAStream = converterHandle.GetDecoderStream(audioTrack);
                audioFilterBuilder.SetInputAudioStream(decAStream);
                if (!OSUtils.IsWindows && decAStream != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(decAStream);
                }
                IAudioProcess audioResample = audioFilterBuilder.GetAudioProcess();

                audioResample.SetSampleRate(encParam.Audio.SampleRate);
                audioResample.SetChannels(encParam.Audio.Channels);

                IAudioFade audioFade = audioFilterBuilder.GetAudioFade();
                // Fade-out begins at clipLen minus its length. For example, clipLen 60 with a
                // 3-second fade-out starts fading at 57.
                if (fadeParams != null)
                {
                    if (fadeParams.FadeInLength > 0 ||
                        fadeParams.FadeOutLength > 0)
                    {
                        audioFade.SetFadeInOutTime(0,
                            fadeParams.FadeInLength,
                            clipLen - fadeParams.FadeOutLength,
                            fadeParams.FadeOutLength);
                    }
                }

                IMediaStream decAFinalStream = audioFilterBuilder.GetOutPutAudioStream();

                converterHandle.SetInputStream(audioTrack, decAFinalStream);
                if (!OSUtils.IsWindows && decAFinalStream != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(decAFinalStream);
                }

                ISinkMediaStream sinkAStream = converterHandle.GetSinkStream(audioTrack);
                converterHandle.SetOutputStream(audioTrack, sinkAStream);
                if (!OSUtils.IsWindows && sinkAStream != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sinkAStream);
                }
            }



            converterHandle.EndConfigConverterWorkTask();


            // Progress state is reset and the stopwatch started before StartWorkTask, because the
            // callback reads convertWatch as soon as the first update arrives.
            lastwparam = -1;
            lastpercent = 0;
            lastTime = TimeSpan.Zero;
            convertWatch = System.Diagnostics.Stopwatch.StartNew();
            return converterHandle.StartWorkTask();
        }
        #endregion

        /// <summary>
        /// Start and finish between given times 
        /// </summary>
        public int Start(double beginTime, double length)
        {
            // A length of 0 or less skips trimming and uses every source in full.
            return StartInternal(beginTime, length);
        }

        public int Start()
        {
            // Clears the media time before converting all sources in full.
            SetMediaInfoTime(0);

            return this.StartInternal(0, 0);
        }

        public int Pause()
        {
            return this.Interface.PauseWorkTask();
        }

        public int Resume()
        {
            return this.Interface.ResumeWorkTask();
        }

        public int Stop()
        {
            return this.Interface.StopWorkTask();
        }


        #region Properties

        /// <summary>
        /// Rebuilds a wrapper from converterPtr on every read instead of using the converter field.
        /// Starting, pausing, resuming and stopping therefore need the pointer that Dispose clears.
        /// </summary>
        IMediaConverterEx Interface
        {
            get
            {
                return (IMediaConverterEx)Marshal.GetObjectForIUnknown(converterPtr);
            }
        }

        public void SetMediaInfoTime(double mediaTime)
        {
        }

        public string OutputFile
        {
            get { return outputFile; }
            set
            {
                // null is stored as an empty string, and an empty name skips all output path
                // settings in StartInternal.
                if (value == null)
                {
                    value = string.Empty;
                }

                if (value != outputFile)
                {
                    outputFile = value;
                }
            }
        }

        /// <summary>
        /// The stored storage object is disposed by CloseOutputStream and by Dispose.
        /// </summary>
        public IComDirectoryConsumer OutputStorage
        {
            get { return outputStorage; }
            set
            {
                if (value != outputStorage)
                {
                    outputStorage = value;
                }
            }
        }

        public SplitParams Split
        {
            get
            {
                if (split == null)
                {
                    // Bound to the encode control fetched in the constructor, so split limits go
                    // straight to the native side when SplitBy is called.
                    split = new SplitParams(encodeCtrl);
                }
                return split;
            }
        }

        public EncoderParams EncodeParams
        {
            get
            {
                if (encParams == null)
                {
                    encParams = new EncoderParams(converter);
                }
                return encParams;
            }
        }

        public SubPicTitleParams SubPicParams
        {
            get
            {
                if (subPicParams == null)
                {
                    subPicParams = new SubPicTitleParams();
                }
                return subPicParams;
            }
        }

        public CFadeParams FadeParams
        {
            get
            {
                if (fadeParams == null)
                {
                    fadeParams = new CFadeParams();
                }
                return fadeParams;
            }
        }

        public int ProgressInterval
        {
            get { return progressInterval; }
            set { progressInterval = value; }
        }

        public event MediaEncodeProgressEventHandler ProgressChanged
        {
            add { progressChanged += value; }
            remove { progressChanged -= value; }
        }
        #endregion

        #region Nested types

        /// <summary>
        /// Stores the chosen split style and limit, and forwards the limit to the encoder. Only
        /// ByTime and BySize are forwarded; any other style is stored but not sent. Count and the
        /// indexer query the encoder's result files live.
        /// </summary>
        public class SplitParams
        {
            IEncodeCtrlBase converter;
            SplitStyle splitStyle;
            uint limit;

            internal SplitParams(IEncodeCtrlBase converter)
            {
                this.converter = converter;
            }

            public void SplitBy(SplitStyle style, uint limit)
            {
                splitStyle = style;
                this.limit = limit;

                switch (style)
                {
                    case SplitStyle.ByTime:
                        converter.SetFileDurationLimitation(limit);
                        break;
                    case SplitStyle.BySize:
                        converter.SetFileSizeLimitation(limit);
                        break;
                }
            }

            public void SplitByTime(uint limitTime)
            {
                SplitBy(SplitStyle.ByTime, limitTime);
            }

            public void SplitByTime(double duration)
            {
                // Multiplies by 1000 before the cast, so 2.5 becomes 2500 and fractions below
                // 0.001 become 0. The uint overload passes its value unchanged, so it takes this
                // thousandths form directly.
                uint limitTime = (uint)(duration * 1000);
                SplitBy(SplitStyle.ByTime, limitTime);
            }

            public void SplitBySize(uint limitSize)
            {
                SplitBy(SplitStyle.BySize, limitSize);
            }

            public SplitStyle SplitStyle
            {
                get { return splitStyle; }
            }

            public uint Limit
            {
                get { return limit; }
            }

            public int Count
            {
                get { return converter.GetResultFileCount(); }
            }

            public string this[int index]
            {
                get { return converter.GetResultFile(index); }
            }
        }

        /// <summary>
        /// Wraps the EncodeParam that StartInternal reads. The converter reference is stored here
        /// but not used by these members.
        /// </summary>
        public class EncoderParams
        {
            IMediaConverterEx converter;
            internal EncodeParam encParam;

            internal EncoderParams(IMediaConverterEx converter)
            {
                this.converter = converter;
                encParam = new EncodeParam();
            }

            public uint FourCC
            {
                get { return encParam.FourCC; }
                set { encParam.FourCC = value; }
            }

            public bool TwoPassMode
            {
                get { return encParam.Video.VideoParamEx.TwoPass; }
                set
                {
                    // Sets two-pass for both video and audio; the getter reports only the video
                    // flag.
                    encParam.Video.VideoParamEx.TwoPass = value;
                    encParam.Audio.AudioParamEx.TwoPass = value;
                }
            }

            public EncodeParam Param
            {
                get { return encParam; }
                set { encParam = value; }
            }

            public long EstimateDiskSpace
            {
                // Always returns -1.
                get { return -1; }
            }
        }

        /// <summary>
        /// One queued input, given either as a path or as a provider. StartInternal fills hsource
        /// with the manager's handle and length with the source's duration.
        /// </summary>
        public class Source
        {
            public string fileName;
            public IComFileProvider source;
            public DEC_MODEL mode;
            public SOURCE_TYPE sourceType;
            internal IntPtr hsource;
            internal double length;

            public Source(string fileName, IComFileProvider source, DEC_MODEL mode, SOURCE_TYPE sourceType)
            {
                // A null file name becomes empty, so provider-only sources reach the native
                // AddSource with an empty path.
                this.fileName = fileName != null ? fileName : string.Empty;
                this.source = source;
                this.mode = mode;
                this.sourceType = sourceType;
            }
        }

        public class SubPicTitleParams
        {
            public string subPicFileName;
            public int opacity;
            internal SubPicStyle subPicStyle;

            /// <summary>
            /// A fresh SubPicStyle is created so SubStyle is not null before a caller assigns one.
            /// </summary>
            public SubPicTitleParams()
            {
                subPicStyle = new SubPicStyle();
            }

            public SubPicStyle SubStyle
            {
                get { return subPicStyle; }
                set { subPicStyle = value; }
            }
        }

        #endregion
    }




    # region EventArgs

    /// <summary>
    /// Represents a progress changed event.
    /// </summary>
    public class MediaEncodeProgressEventArgs : CancelEventArgs
    {
        MediaEncodingStep step;
        double percent;

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaEncodeProgressEventArgs"/> class.
        /// </summary>
        /// <param name="step">Current progress step.</param>
        /// <param name="percent">Current progress percent.</param>
        public MediaEncodeProgressEventArgs(MediaEncodingStep step, int percent)
        {
            this.step = step;
            // The integer overload widens the percent to double, so Percent and HiPercent agree
            // for whole values.
            this.percent = (double)percent;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaEncodeProgressEventArgs"/> class.
        /// </summary>
        /// <param name="step">Current progress step.</param>
        /// <param name="percent">Current progress percent.</param>
        public MediaEncodeProgressEventArgs(MediaEncodingStep step, double percent)
        {
            this.step = step;
            this.percent = percent;
        }

        /// <summary>
        /// Gets the current progress step
        /// </summary>
        public MediaEncodingStep Step
        {
            get { return step; }
        }

        /// <summary>
        /// Gets the current progress percent.
        /// </summary>
        public int Percent
        {
            // Truncates toward zero, so 49.9 is reported as 49; HiPercent keeps the fraction.
            get { return (int)percent; }
        }

        public double HiPercent
        {
            get { return percent; }
        }
    }
    #endregion
}
