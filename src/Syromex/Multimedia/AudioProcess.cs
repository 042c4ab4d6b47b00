using System;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
	#region AudioProcessBase
	/// <summary>
	/// Base for audio filters, the audio counterpart of VideoProcessBase: the native filter is
	/// created at construction and wired to its source when its output is first asked for.
	/// </summary>
	public class AudioProcessBase : DisposableObject, IAudioSource
	{
		private IAudioSource source;
		protected IntPtr hintf = IntPtr.Zero;
		protected bool inputInited;

		public AudioProcessBase(IAudioSource source, Guid clsid, Guid iid)
		{
			this.source = source;
			int hr = WSInterfaceFactory.CreateInstance(clsid, null, 0, iid, out hintf);
			if (hr != WSErrors.S_OK)
			{
				throw new CreateInterfaceException("Error on create audio filter interface.", hr);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				IntPtr hintf = this.hintf;
				if (hintf != IntPtr.Zero)
				{
					this.hintf = IntPtr.Zero;
					Marshal.Release(hintf);
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Each read returns a new runtime wrapper that the caller must release.
		/// </summary>
		public object Interface
		{
			get { return Marshal.GetObjectForIUnknown(this.hintf); }
		}

		/// <summary>
		/// Wires the source's audio stream into the filter, at most once.
		/// </summary>
		protected bool InitInput()
		{
			if (!this.inputInited && this.hintf != IntPtr.Zero)
			{
				IMediaStream stream = null;
				if (this.source != null)
				{
					stream = this.source.AudioStream;
				}
				object obj = this.Interface;
				IAudioInput input = obj as IAudioInput;
				if (input != null)
				{
					input.SetAudioInput(stream);
					this.inputInited = true;
				}
				if (stream != null)
				{
					Marshal.ReleaseComObject(stream);
				}
				Marshal.ReleaseComObject(obj);
			}
			return this.inputInited;
		}

		public IAudioSource Source
		{
			get { return this.source; }
			set
			{
				if (value != this.source)
				{
					this.source = value;
					if (this.inputInited)
					{
						this.inputInited = false;
						this.InitInput();
					}
				}
			}
		}

		public IMediaStream AudioStream
		{
			get
			{
				if (this.InitInput())
				{
					IMediaStream output = null;
					object obj = this.Interface;
					IAudioOutput aout = obj as IAudioOutput;
					if (aout != null)
					{
						output = aout.GetAudioOutput();
					}
					Marshal.ReleaseComObject(obj);
					return output;
				}
				return null;
			}
		}
	}
	#endregion

	#region AudioProcess class
	/// <summary>
	/// Resamples audio to a sample rate and channel count.
	/// </summary>
	public class AudioProcess : AudioProcessBase
	{
		public AudioProcess(IAudioSource source)
			: base(source, mmids.CLSID_CAudioProcess, mmids.IID_IAudioProcess)
		{
		}

		public new IAudioProcess Interface
		{
			get { return (IAudioProcess)base.Interface; }
		}

		public int SampleRate
		{
			set
			{
				IAudioProcess pThis = Interface;
				pThis.SetSampleRate(value);
				Marshal.ReleaseComObject(pThis);
			}
		}

		public int Channels
		{
			set
			{
				IAudioProcess pThis = Interface;
				pThis.SetChannels(value);
				Marshal.ReleaseComObject(pThis);
			}
		}
	}
	#endregion

	#region AudioFade class
	/// <summary>
	/// Fades audio in and out. The four times are sent to the filter together, so each setter
	/// sends them all.
	/// </summary>
	public class AudioFade : AudioProcessBase
	{
		double fadeInTime;
		double fadeInLength;
		double fadeOutTime;
		double fadeOutLength;

		public AudioFade(IAudioSource source)
			: base(source, mmids.CLSID_CAudioFade, mmids.IID_IAudioFade)
		{
		}

		public new IAudioFade Interface
		{
			get { return (IAudioFade)base.Interface; }
		}

		void Apply()
		{
			IAudioFade pThis = Interface;
			pThis.SetFadeInOutTime(fadeInTime, fadeInLength, fadeOutTime, fadeOutLength);
			Marshal.ReleaseComObject(pThis);
		}

		/// <summary>
		/// Where the fade-in starts, in seconds.
		/// </summary>
		public double FadeInTime
		{
			set
			{
				fadeInTime = value;
				Apply();
			}
		}

		public double FadeInLength
		{
			set
			{
				fadeInLength = value;
				Apply();
			}
		}

		/// <summary>
		/// Where the fade-out starts, in seconds.
		/// </summary>
		public double FadeOutTime
		{
			set
			{
				fadeOutTime = value;
				Apply();
			}
		}

		public double FadeOutLength
		{
			set
			{
				fadeOutLength = value;
				Apply();
			}
		}
	}
	#endregion

	#region AudioVolumeAdjustment class
	/// <summary>
	/// Sets the volume of audio, in percent.
	/// </summary>
	public class AudioVolumeAdjustment : AudioProcessBase
	{
		public AudioVolumeAdjustment(IAudioSource source)
			: base(source, mmids.CLSID_CVolumeSetting, mmids.IID_IVolumeSetting)
		{
		}

		public new IVolumeSetting Interface
		{
			get { return (IVolumeSetting)base.Interface; }
		}

		public int Volume
		{
			set
			{
				IVolumeSetting pThis = Interface;
				pThis.SetVolume(value);
				Marshal.ReleaseComObject(pThis);
			}
		}
	}
	#endregion
}
