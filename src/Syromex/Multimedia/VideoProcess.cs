/*
 * Wraps native video-processing components, each created from a class id and interface id, that
 * read frames from an upstream IVideoSource and expose their own output as a video stream, so
 * stages can be chained. VideoProcessBase owns the component pointer and connects input lazily:
 * the first read of VideoStream hands the source's stream to the component, and a later change of
 * Source reconnects it at once. Each derived class picks a component and exposes its settings as
 * properties. Each property gets a fresh interface wrapper and releases it before returning.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;
using Syromex.COM;

namespace Syromex.Multimedia
{
	#region VideoProcessBase
	public class VideoProcessBase : DisposableObject, IVideoSource
	{
		private IVideoSource source;
		/// <summary>
		/// Raw component pointer owned by this object; Dispose releases it once and zeroes it, so a
		/// second Dispose does nothing.
		/// </summary>
		protected IntPtr hintf = IntPtr.Zero;
		/// <summary>
		/// Set only after the component has accepted the upstream stream; the Source setter reads
		/// it to decide whether to reconnect right away.
		/// </summary>
		protected bool inputInited;

		public VideoProcessBase(IVideoSource source, Guid clsid, Guid iid)
		{
			this.source = source;
			int hr = WSInterfaceFactory.CreateInstance(clsid, null, 
				0, iid, out hintf);
			// Any result other than S_OK throws, so construction succeeds only when the native
			// call reports success.
			if(hr != WSErrors.S_OK) {
				throw new CreateInterfaceException("Error on create VideoResizer interface.", hr);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing) {
				IntPtr hintf = this.hintf;
				if(hintf != IntPtr.Zero) {
					this.hintf = IntPtr.Zero;
					Marshal.Release(hintf);
				}
			}

			base.Dispose (disposing);
		}

		public object Interface
		{
			get {
				// Every read wraps the pointer in a new runtime wrapper, which the caller must
				// release with ReleaseComObject, as each property in this file does.
				return Marshal.GetObjectForIUnknown(this.hintf);
			}
		}

		protected bool InitInput()
		{
			// Connects at most once. If the component lacks IVideoInput, the flag stays false and
			// the next call tries again. With a null source, a null stream is passed as input.
			if(!this.inputInited && this.hintf != IntPtr.Zero) {
				IMediaStream stream = null;
				if(this.source != null) {
					stream = this.source.VideoStream;
				}
				object obj = this.Interface;
				IVideoInput input = obj as IVideoInput;
				if(input != null) {
					input.SetVideoInput(stream);
					this.inputInited = true;
				}
				// The local wrapper of the upstream stream is released once it has been handed to
				// the component.
				if(stream != null) {
					Marshal.ReleaseComObject(stream);
				}
				Marshal.ReleaseComObject(obj);
			}
			return this.inputInited;
		}

		public IVideoSource Source
		{
			get {
				return this.source;
			}
			set {
				if(value != this.source) {
					this.source = value;
					// Reconnect only if a stream was already connected; otherwise the new source
					// is picked up on the first VideoStream read.
					if(this.inputInited) {
						this.inputInited = false;
						this.InitInput();
					}
				}
			}
		}

		public IMediaStream VideoStream 
		{
			get {
				// Returns null when the input cannot be connected or the component lacks
				// IVideoOutput. The returned stream is not released here, so the caller takes
				// ownership of it.
				if(this.InitInput()) {
					IMediaStream output = null;
					object obj = this.Interface;
					IVideoOutput vout = obj as IVideoOutput;
					if(vout != null) {
						output = vout.GetVideoOutput();
					}
					Marshal.ReleaseComObject(obj);
					return output;
				}
				return null;
			}
		}
	}
	#endregion

	#region VideoResizer class
	/// <summary>
	/// Rsepresents the resizer of video.
	/// </summary>
	public class VideoResizer : VideoProcessBase
	{
		public VideoResizer(IVideoSource source) : base(
			source,
			mmids.CLSID_CVideoResizer,
			mmids.IID_IVideoResizer)
		{
		}

		/// <summary>
		/// Gets the instance of <see cref="IVideoResizer"/>.
		/// </summary>
		public new IVideoResizer Interface
		{
			get {
				return (IVideoResizer)base.Interface;
			}
		}

		/// <summary>
		/// Gets or sets the output frame size.
		/// </summary>
		public Size OutputSize {
			get {
				IVideoResizer pThis = Interface;
				int width, height;
				// Width and height come back through out parameters and are packed into a Size,
				// for example 640 and 480 into Size(640, 480).
				pThis.GetOutputSize(out width, out height);
				Marshal.ReleaseComObject(pThis);
				return new Size(width, height);
			}
			set {
				IVideoResizer pThis = Interface;
				pThis.SetOutputSize(value.Width, value.Height);
				Marshal.ReleaseComObject(pThis);
			}
		}

		/// <summary>
		/// Gets or sets the image correction algorithm.
		/// </summary>
		public VideoInterpolationMode InterpolationMode
		{
			get {
				IVideoResizer pThis = Interface;
				VideoInterpolationMode mode = pThis.GetInterpolationMode();
				Marshal.ReleaseComObject(pThis);
				return mode;
			}
			set {
				IVideoResizer pThis = Interface;
				pThis.SetInterpolationMode(value);
				Marshal.ReleaseComObject(pThis);
			}
		}

		/// <summary>
		/// Gets or sets the resize mode.
		/// </summary>
		public VideoZoomMode ZoomMode
		{
			get {
				IVideoResizer pThis = Interface;
				VideoZoomMode mode = pThis.GetResizeMode();
				Marshal.ReleaseComObject(pThis);
				return mode;
			}
			set {
				IVideoResizer pThis = Interface;
				pThis.SetResizeMode(value);
				Marshal.ReleaseComObject(pThis);
			}
		}
	}
	#endregion

	#region VideoSlider class
	public class VideoSlider : VideoProcessBase
	{
		public VideoSlider(IVideoSource source) : base(
			source,
			mmids.CLSID_CVideoSlider,
			mmids.IID_IVideoSlider)
		{
		}

		/// <summary>
		/// Gets the instance of <see cref="IVideoSlider"/>.
		/// </summary>
		public new IVideoSlider Interface
		{
			get {
				return (IVideoSlider)base.Interface;
			}
		}

		/// <summary>
		/// Gets or sets the output frame rate.
		/// </summary>
		public double OutputFrameRate
		{
			get {
				IVideoSlider pThis = Interface;
				double rate = pThis.GetOutputFrameRate();
				Marshal.ReleaseComObject(pThis);
				return rate;
			}
			set {
				IVideoSlider pThis = Interface;
				pThis.SetOutputFrameRate(value);
				Marshal.ReleaseComObject(pThis);
			}
		}

		/// <summary>
		/// Gets or sets the align-head setting of the slider.
		/// </summary>
		public bool AlignHead
		{
			get {
				IVideoSlider pThis = Interface;
				bool align = pThis.GetAlignHead();
				Marshal.ReleaseComObject(pThis);
				return align;
			}
			set {
				IVideoSlider pThis = Interface;
				pThis.SetAlignHead(value);
				Marshal.ReleaseComObject(pThis);
			}
		}
	}
	#endregion 

	#region VideoCopy class
	/// <summary>
	/// Rsepresents the copy of video.
	/// </summary>
	public class VideoCopy : VideoProcessBase
	{
		public VideoCopy(IVideoSource source) : base(
			source,
			mmids.CLSID_CVideoCopy,
			mmids.IID_IVideoCopy)
		{
		}

		/// <summary>
		/// Gets the instance of <see cref="IVideoCopy"/>.
		/// </summary>
		public new IVideoCopy Interface
		{
			get {
				return (IVideoCopy)base.Interface;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether frames need to be copied.
		/// </summary>
		public bool  NeedCopyFrame
		{
			get {
				IVideoCopy pThis = Interface;
				bool ret = pThis.GetNeedCopyFrame();
				Marshal.ReleaseComObject(pThis);
				return ret;
			}
			set {
				IVideoCopy pThis = Interface;
				pThis.SetNeedCopyFrame(value);
				Marshal.ReleaseComObject(pThis);
			}
		}

	}
	#endregion

	#region  VideoCrop class
	/// <summary>
	/// Rsepresents the cropping of video.
	/// </summary>
	public class VideoCrop : VideoProcessBase
	{
		public VideoCrop(IVideoSource source) : base(
			source,
			mmids.CLSID_CVideoCrop,
			mmids.IID_IVideoCrop)
		{
		}

		/// <summary>
		/// Gets the instance of <see cref="IVideoCrop"/>.
		/// </summary>
		public new IVideoCrop Interface
		{
			get {
				return (IVideoCrop)base.Interface;
			}
		}

		/// <summary>
		/// Gets or sets the crop rectangle.
		/// </summary>
		public Rectangle CropRect
		{
			get {
				IVideoCrop pThis = Interface;
				// The native RECT is converted to a System.Drawing.Rectangle. The setter builds a
				// RECT from the Rectangle before passing it to the component.
				Rectangle rect = pThis.GetCropRect().ToRectangle();
				Marshal.ReleaseComObject(pThis);
				return rect;
			}
			set {
				IVideoCrop pThis = Interface;
				RECT rect = new RECT(value);
				pThis.SetCropRect(rect);
				Marshal.ReleaseComObject(pThis);
			}
		}
	}
	#endregion
}
