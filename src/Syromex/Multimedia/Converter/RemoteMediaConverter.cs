/*
 * Exposes a media conversion job as a remoting object. Callers fill in the output target and the
 * encode, split, subtitle, fade, watermark and source settings, then Start builds a fresh
 * MediaConverter from them and runs it. All settings objects are created in the constructor and
 * last for the object's life, while the inner converter is replaced on every Start. Progress from
 * the converter flows through ConvertProgress, which puts two-pass percentages on one scale and
 * forwards them to the caller's sink. A sink failure, or a return value of 1 from the sink,
 * becomes a cancellation.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Text;
using Syromex.COM;
using Syromex.Multimedia.Interfaces;
using Syromex.Remoting;
using ZALRELIN.Device;

namespace Syromex.Multimedia.Converter
{
	class RemoteMediaConverter : RemotingObject, IRemoteMediaConverter, IMediaConvertControl
	{
		const int E_FAIL = unchecked((int)0x80004005);
		string outputFile;
		IDirectoryConsumer outputStorage;

		MediaConverter converter;
		ConverterPreview converterPreview;
		MediaEncodeParams mediaEncodeParams;
		EncodeClipTime clipTime;
		SplitParams splitParams;
		ConvertSourceList sourceList;
		ConvertProgress progress;
		Watermark watermark;
		SubPicParams subPicParams;

		FadeParams fadeParams;

		/// <summary>
		/// Bridges converter progress events to the caller's IMediaConvertProgress and records when
		/// a run has ended. InitConverter sets progresstotal to 200 for two-pass runs or 100
		/// otherwise, and resets lastPercent to 0.
		/// </summary>
		private class ConvertProgress
		{
			public IMediaConvertProgress progress;
			public bool Completed;
			ConverterPreview preview;
			internal int lastPercent = 0;

			internal int progresstotal = 0;
			public ConvertProgress(ConverterPreview preview)
			{
				this.preview = preview;
			}

			public void Dispose()
			{
				progress = null;
			}

            /// <summary>
            /// Reports are forwarded only while a sink is set. Each one is bracketed by the
            /// preview's EnterSafe and LeaveSafe, with LeaveSafe in finally so it runs even when
            /// the sink throws.
            /// </summary>
            public void OnProgress(object sender, MediaEncodeProgressEventArgs e)
            {
                if (progress != null)
                {
                    preview.EnterSafe();
                    try
                    {
                        int result = 0;
                        int curpercent = e.Percent;

                        switch (e.Step)
                        {
                            case MediaEncodingStep.Encoding:
                            case MediaEncodingStep.Transcoding:
                                {
                                    // Transcoding percentages are shifted up by 100, so
                                    // Transcoding at 40 reports 140 against a total of 200.
                                    if (e.Step == MediaEncodingStep.Transcoding)
                                        curpercent = 100 + e.Percent;
                                    // Drops reports that would move the bar backwards. lastPercent
                                    // only rises during a run and is reset when a run starts.
                                    if (curpercent >= lastPercent)
                                    {
                                        result = progress.OnProgress(e.Step, curpercent, this.progresstotal);
                                        lastPercent = curpercent;
                                    }
                                }
                                break;
                            // Failed, cancelled and stopped runs report the last forwarded
                            // percentage and mark the run completed.
                            case MediaEncodingStep.Failed:
                            case MediaEncodingStep.Canceled:
                            case MediaEncodingStep.Stopped:
                                {
                                    result = progress.OnProgress(e.Step, this.lastPercent, this.progresstotal);
                                    this.Completed = true;
                                }
                                break;
                            // Finished and completed runs report the full total so the bar fills,
                            // for example 200 of 200 in a two-pass run.
                            case MediaEncodingStep.Finished:
                            case MediaEncodingStep.Completed:
                                {
                                    result = progress.OnProgress(e.Step, this.progresstotal, this.progresstotal);
                                    this.Completed = true;
                                }
                                break;
                        }

                        // A return value of 1 from the sink tells the converter to cancel.
                        if (result == 1)
                            e.Cancel = true; //cancel the process.
                    }
                    catch (RemotingException)
                    {
                        // When the call to the sink fails, the run is cancelled and the sink is
                        // dropped, so later events skip forwarding.
                        e.Cancel = true;
                        this.Completed = true;
                        this.progress = null;
                    }
                    catch (COMException)
                    {
                        e.Cancel = true;
                        this.Completed = true;
                        this.progress = null;
                    }
                    finally
                    {
                        preview.LeaveSafe();
                    }
                }
            }
		}

		public RemoteMediaConverter()
		{
			// Uses single-use registration, matching RegisterFactory.
			connectionType = ComRegistrationConnectionType.SingleUse;
			mediaEncodeParams = new MediaEncodeParams(this);
			clipTime = new EncodeClipTime();
			splitParams = new SplitParams(this);
			sourceList = new ConvertSourceList(this);
			watermark = new Watermark();
			converterPreview = new ConverterPreview();
			progress = new ConvertProgress(converterPreview);
			subPicParams = new SubPicParams(this);

			fadeParams = new FadeParams(this);
		}

		/// <summary>
		/// Tears down in order: it drops the progress sink so no further reports go out, then
		/// disposes the inner converter. It then releases the output storage COM object and
		/// disposes the watermark, the preview and every listed source.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (progress != null)
				progress.Dispose();

			DisposeConverter();
			COMHelper.DisposeComObject(outputStorage);
			outputStorage = null;
			watermark.Dispose();
			if (converterPreview != null)
				converterPreview.Dispose();
			foreach (ConvertSource convert in sourceList)
			{
				convert.Dispose();
			}
			base.Dispose(disposing);
		}

		public static bool RegisterFactory()
		{
			return RegisterClassFactory(MethodBase.GetCurrentMethod().DeclaringType,
				RegistrationConnectionType.SingleUse);
		}

		#region IRemoteMediaConverter
		public string OutputFile
		{
			get { return outputFile; }
			set { outputFile = value; }
		}

		public IDirectoryConsumer OutputStorage
		{
			get { return outputStorage; }
			set { outputStorage = value; }
		}

		public IMediaEncodeParams EncodeParams { get { return mediaEncodeParams; } }

		public EncodeClipTime ClipTime
		{
			get { return clipTime; }
			set { clipTime = value; }
		}


		public ISplitParams SplitParams
		{
			get { return splitParams; }
		}

		public IConvertSourceList Sources
		{
			get
			{
				return sourceList;
			}
		}

		public IMediaConvertProgress Progress { get { return progress.progress; } set { progress.progress = value; } }
		#region IWaterMark
		public IWatermark Watermark
		{
			get
			{
				return watermark;
			}
		}
		
		#endregion

		public ISubPicParams SubPicParams
		{
			get
			{
				return subPicParams;
			}
		}
		#endregion

		#region IMediaConvertControl
		void DisposeConverter()
		{
			MediaConverter tmp = converter;
			if (tmp != null)
			{
				tmp.Dispose();
				converter = null;
			}
		}

		/// <summary>
		/// Builds the inner converter only if none exists; StartInternal disposes the old one
		/// first, so every Start uses the current settings. Sources are added in list order, using
		/// the COM adapter for provider-backed sources and the file name for the others.
		/// </summary>
		public void InitConverter()
		{
			if (converter == null)
			{
				converter = new MediaConverter();
				foreach (ConvertSource source in this.sourceList)
				{
					if (source.Source != null)
						converter.AddSource(source.ComSource, source.DecodeModel, SOURCE_TYPE.ST_VF_STREAM);
					else
						converter.AddSource(source.FileName, source.DecodeModel, SOURCE_TYPE.ST_VF_STREAM);
				}

				converter.ProgressInterval = 100;
				converter.OutputFile = OutputFile;
				// The storage is wrapped in a COM adapter only when one has been set.
				if (OutputStorage != null)
					converter.OutputStorage = new ComDirectoryConsumerAdapter(OutputStorage);
				

				#region SubPic
				converter.SubPicParams.subPicFileName = this.subPicParams.SubPicFileName;
				converter.SubPicParams.opacity = this.subPicParams.Opacity;
				converter.SubPicParams.SubStyle = this.subPicParams.ToSubPicStyle();
				#endregion

				converter.EncodeParams.TwoPassMode = this.mediaEncodeParams.UseTwoPass;
				converter.EncodeParams.Param = this.mediaEncodeParams.ToEncodeParam();
				#region FadeParam
				// Fade lengths are copied only when the fade settings are not empty.
				if (!fadeParams.IsEmpty)
				{
					converter.FadeParams.FadeInLength = fadeParams.FadeInLength;
					converter.FadeParams.FadeOutLength = fadeParams.FadeOutLength;
				}
				#endregion

                // Resets progress scaling for the new run: a total of 200 with two-pass or 100
                // without, and no percentage forwarded yet.
                progress.progresstotal = this.mediaEncodeParams.UseTwoPass ? 200 : 100;
                progress.lastPercent = 0;
				if (splitParams.Style != SplitStyle.None)
				{
					converter.Split.SplitBy(splitParams.Style, splitParams.Limit);
				}

				// The progress handler is attached last, after all the settings have been applied.
				converter.ProgressChanged += progress.OnProgress;
			}

		}

		/// <summary>
		/// Discards any previous converter, rebuilds it from the current settings and prepares the
		/// preview's first image. It then converts only the clip window, for example Start 5 and
		/// Length 20 runs Start(5, 20). When the clip length is 0 or negative, it converts the
		/// whole input instead.
		/// </summary>
		int StartInternal(object userState)
		{
			DisposeConverter();
			InitConverter();

			converterPreview.PrepareFirstImage();
			if ( clipTime.Length > 0 )
			{
				return converter.Start(clipTime.Start, clipTime.Length);
			}
			else
			{
				return converter.Start();
			}
		}

		public int Start()
		{
			return StartInternal(null);
		}

		/// <summary>
		/// Pause, Resume and Stop forward to the converter and return E_FAIL when none has been
		/// created yet.
		/// </summary>
		public int Pause()
		{
			if (converter != null)
				return converter.Pause();
			else
				return E_FAIL;
		}

		public int Resume()
		{
			if (converter != null)
				return converter.Resume();
			else
				return E_FAIL;
		}

		public int Stop()
		{
			if (converter != null)
				return converter.Stop();
			else
				return E_FAIL;
		}
		#endregion

		/// <summary>
		/// Derived from the video encode width and height, not from the sources.
		/// </summary>
		public Size OutputVideoSize
		{
			get { return new Size(mediaEncodeParams.VideoEncodeParams.Width, mediaEncodeParams.VideoEncodeParams.Height); }
		}

        /// <summary>
        /// Null until InitConverter runs; MediaEncodeParams and SplitParams read through it.
        /// </summary>
        internal MediaConverter InnerConverter { get { return converter; } }

		#region IMediaConvertControl Members


		public IConverterPreview Preview
		{
			get
			{
				return converterPreview;
			}
		}

		#endregion

		#region IRemoteMediaConverter Members


		public IFadeParams FadeParams
		{
			get
			{
				return fadeParams;
			}
		}

		#endregion
	}
}
