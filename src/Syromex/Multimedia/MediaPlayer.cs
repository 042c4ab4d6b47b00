using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;
using Syromex.COM;

namespace Syromex.Multimedia
{
	/// <summary>
	/// Represents the media player.
	/// </summary>
	public class MediaPlayer : DisposableObject
	{
		static readonly object EventPlayStatusChanged = new object();
		static readonly object EventProcessChanged = new object();
		static readonly object EventCompleted = new object();
		PlayerCallback callback;
		MediaPlayerStatus status = MediaPlayerStatus.None;
		string playingFileName;
		double playBegin;
		double playLength;
		double playTime;
		double fadeInLength = 0;
		double fadeOutLength = 0;
		double fadeInTime = 0;
		int volume = 100;
		int lastPercent = 0;
		bool isMute = false;
		IntPtr hplayer = IntPtr.Zero;
		IVideoSource videoSource;
		IAudioSource audioSource;
		AudioVolumeAdjustment audioVolumeAdjust;
		AudioProcess audioProcess;
		AudioFade audioFade;
		CWSVideoInfo videoInfo;
		CWSAudioInfo audioInfo;
		EventHandlerList Events = new EventHandlerList();
		MediaPlayerViewCollection views;

		/// <summary>
		/// Create an instance of <see cref="MediaPlayer"/>.
		/// </summary>
		public MediaPlayer()
		{
			// The third argument is 1 here but 0 in VideoProcessBase; the player instance is
			// created with a different flag from the filters.
			int hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CMediaPlayer, null,
				1, mmids.IID_IMediaPlayer, out hplayer);
			if(hr != WSErrors.S_OK) {
				throw new CreateInterfaceException("Error on create MediaPlayer interface.", hr);
			}
			
			IMediaPlayer player = (IMediaPlayer)COMHelper.SafeGetObjectForIUnknown(hplayer);
			// The delegate is held in a field so it stays reachable while native code may still
			// call it; a local would let the garbage collector free it under the player.
			this.callback = new PlayerCallback(CallbackHandler);
			player.SetCallBack(callback, IntPtr.Zero);

			views = new MediaPlayerViewCollection(this);
			// Only the runtime wrapper is released; hplayer keeps its own reference until Dispose.
			Marshal.ReleaseComObject(player);
		}

		/// <summary>
		/// Dispose this instance and release the resource.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if(disposing) {
				// Close runs first so the streams are detached and the sources disposed while the
				// player handle is still valid.
				Close();
				if(views != null) {
					views.Dispose();
				}

				IntPtr hintf = hplayer;
				if(hintf != IntPtr.Zero) {
					IMediaPlayer player = (IMediaPlayer)Marshal.GetObjectForIUnknown(hintf);
					// The callback is detached before the last release so native code cannot call
					// into a collected or disposed object.
					player.SetCallBack(null, IntPtr.Zero);
					Marshal.ReleaseComObject(player);
					// The field is cleared before the release so a re-entrant call sees a closed
					// player rather than a released pointer.
					hplayer = IntPtr.Zero;
					Marshal.Release(hintf);
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Native progress callback. wParam carries the message kind and, for Progress, lParam
		/// points to the current time as a double.
		/// </summary>
		int CallbackHandler(IntPtr pUserObj, int uMsg, IntPtr wParam, IntPtr lParam)
		{
			MediaPlayer self = this;
			PlayerMessage msg = (PlayerMessage)wParam.ToInt32();
			switch(msg) {
			case PlayerMessage.Progress:
				double time = (double)Marshal.PtrToStructure(lParam, typeof(double));
				// A time past the known length extends the length, so the percentage never goes
				// above 100.
				if(time > this.playLength) this.playLength = time;
				int percent = 0;
				if(playLength > 0)
					percent = (int)Math.Round((time * 100) / playLength);
				// Events are raised only when the whole percentage changes or at least one second
				// has passed since the last report, which limits the event rate on long files.
				if(percent != lastPercent || (time - this.playTime >= 1)) {
					this.playTime = time;
					lastPercent = percent;
					self.OnProcessChanged(new ProgressChangedEventArgs(percent, null));
				}
				break;
			case PlayerMessage.Finish:
				// Finish always reports 100 first, so listeners see a full bar before the status
				// turns to Stop and Completed fires.
				OnProcessChanged(new ProgressChangedEventArgs(100, null));
				self.Status = MediaPlayerStatus.Stop;
				self.OnCompleted(EventArgs.Empty);
				break;
			}
			return 0;
		}

		/// <summary>
		/// Close the media file.
		/// </summary>
		public void Close()
		{
			// Stop goes first so the native player is not running when its input streams are set
			// to null.
			this.Stop();

			if(hplayer != IntPtr.Zero) {
				IMediaPlayer player = this.Player;
				player.SetInputVideoStream(null);
				player.SetInputAudioStream(null);
				Marshal.ReleaseComObject(player);
			}
			if(this.audioFade != null) {
				this.audioFade.Dispose();
				this.audioFade = null;
			}
			if(this.audioProcess != null) {
				this.audioProcess.Dispose();
				this.audioProcess = null;
			}
			if(this.audioVolumeAdjust != null) {
				this.audioVolumeAdjust.Dispose();
				this.audioVolumeAdjust = null;
			}
			// A single IMediaSource passed through SetMediaSource is stored in both fields; it is
			// disposed only once here.
			if(this.videoSource == this.audioSource && this.videoSource != null) {
				COMHelper.DisposeComObject(videoSource);
			} else {
				if(videoSource != null) {
					COMHelper.DisposeComObject(videoSource);
				}
				if(audioSource != null) {
					COMHelper.DisposeComObject(audioSource);
				}
			}
			this.videoSource = null;
			this.audioSource = null;
			// Close leaves Status at None, so Play does nothing until a source is loaded again.
			this.playingFileName = string.Empty;
			this.playLength = 0;
			this.Status = MediaPlayerStatus.None;
		}

		/// <summary>
		/// Open the multimedia file.
		/// </summary>
		/// <param name="fileName">multimedia file name.</param>
		/// <returns>If this method success, returns true; otherwise returns false.</returns>
		public bool OpenFile(string fileName)
		{
			return OpenFile(fileName, DEC_MODEL.AVDEC, null, null);
		}

		/// <summary>
		/// Open a multimedia file.
		/// </summary>
		/// <param name="fileName">multimedia file name.</param>
		/// <param name="decModel"></param>
		/// <param name="vidParam"></param>
		/// <param name="audParam"></param>
		/// <returns>If this method success, returns true; otherwise returns false.</returns>
		public bool OpenFile(string fileName, DEC_MODEL decModel, DecParam vidParam, DecParam audParam)
		{
			// Any earlier file is closed first, which drops the previous source and the audio
			// chain.
			this.Close();
			MediaDecoder source = new MediaDecoder(fileName, FILE_TYPE.MEDIA_FILE, vidParam, audParam, decModel);
			if(source != null) {
				this.playingFileName = fileName;
				return this.SetMediaSource(source);
			}
			return false;
		}

		/// <summary>
		/// Open a multimedia file.
		/// </summary>
		/// <param name="fileName">multimedia file name.</param>
		/// <param name="stream"></param>
		/// <param name="decModel"></param>
		/// <param name="vidParam"></param>
		/// <param name="audParam"></param>
		/// <returns>If this method success, returns true; otherwise returns false.</returns>
		public bool OpenFile(string fileName, IComFileProvider stream, DEC_MODEL decModel, DecParam vidParam, DecParam audParam)
		{
			this.Close();
			MediaDecoder source = new MediaDecoder(fileName, stream, FILE_TYPE.MEDIA_FILE, vidParam, audParam, decModel);
			if(source != null) {
				this.playingFileName = fileName;
				return this.SetMediaSource(source);
			}
			return false;
		}

		/// <summary>
		/// Set the video and audio source.
		/// </summary>
		/// <param name="mediaSource">An instance of <see cref="IMediaSource"/> interface.</param>
		/// <returns>If this method success, returns true; otherwise returns false.</returns>
		public bool SetMediaSource(IMediaSource mediaSource)
		{
			// The same object serves as both the video and the audio source; Close relies on this
			// to dispose it only once.
			return SetMediaSource(mediaSource, mediaSource);
		}

		/// <summary>
		/// Set the video and audio source.
		/// </summary>
		/// <param name="videoSource">An instance of <see cref="IVideoSource"/> interface.</param>
		/// <param name="audioSource">An instance of <see cref="IAudioSource"/> interface.</param>
		/// <returns>If this method success, returns true; otherwise returns false.</returns>
		public virtual bool SetMediaSource(IVideoSource videoSource, IAudioSource audioSource)
		{
			bool playOk = false;
			if(this.hplayer == IntPtr.Zero) {
				return false;
			}
			IMediaPlayer player = this.Player;
			// The status is read before the player is stopped, so playback can restart on the new
			// source if it was running.
			bool wasPlay = this.Status == MediaPlayerStatus.Playing;
			this.playBegin = 0;
			this.playLength = 0;
			
			if(this.status == MediaPlayerStatus.Playing || this.status == MediaPlayerStatus.Pause) {
				player.Stop();
			}

			if(audioSource != null) {
				// The audio chain runs volume adjustment, then processing, then fade; the player
				// reads only from the fade stage, so volume and fade apply to everything it plays.
				this.audioSource = audioSource;
				if(this.audioVolumeAdjust == null) {
					this.audioVolumeAdjust = new AudioVolumeAdjustment(audioSource);
					// A new volume stage takes the stored volume, or 0 when muted; a reused one keeps its current
					// setting, which Mute may have set to 0.
					this.audioVolumeAdjust.Volume = this.isMute ? 0 : this.volume;
				} else {
					this.audioVolumeAdjust.Source = audioSource;
				}
				if(this.audioProcess == null) {
					this.audioProcess = new AudioProcess(this.audioVolumeAdjust);
				} else {
					this.audioProcess.Source = this.audioVolumeAdjust;
				}
				if(this.audioFade == null) {
					this.audioFade = new AudioFade(this.audioProcess);
				} else {
					this.audioFade.Source = this.audioProcess;
				}
				// The processing stage is always set to two channels, whatever the source layout.
				this.audioProcess.Channels = 2;
				IMediaStream audioStream = this.audioFade.AudioStream;
				if(audioStream != null) {
					IStreamInfo info = audioStream.GetStreamInfo();
					if(info != null) {
						playOk = true;
						this.playLength = info.GetLength();
						IntPtr pInfo = info.GetAudioInfo();
						this.audioInfo = (CWSAudioInfo)Marshal.PtrToStructure(pInfo, typeof(CWSAudioInfo));
					}
					player.SetInputAudioStream(audioStream);
				}
			}
			if(videoSource != null) {
				IMediaStream videoStream = videoSource.VideoStream;
				if(videoStream != null) {
					// The video source is stored only when it yields a stream, unlike the audio
					// source, which is stored before its stream is checked.
					this.videoSource = videoSource;
					IStreamInfo info = videoStream.GetStreamInfo();
					if(info != null) {
						playOk = true;
						double length = info.GetLength();
						// The longer of the audio and video lengths becomes the play length.
						if(length > this.playLength) this.playLength = length;
						IntPtr pInfo = info.GetVideoInfo();
						this.videoInfo = (CWSVideoInfo)Marshal.PtrToStructure(pInfo, typeof(CWSVideoInfo));
					}
					player.SetInputVideoStream(videoStream);
				}
			}

			Marshal.ReleaseComObject(player);

			//check play_status
			if(playOk) {
				Status = MediaPlayerStatus.Loaded;
				if(wasPlay)
					this.Play();
			}
			return playOk;
		}

		/// <summary>
		/// Fade points are absolute times. Example: begin 10, length 60, fade-out length 5 puts the
		/// fade-out start at 65.
		/// </summary>
		void SetFade()
		{
			if(this.audioFade != null) {
				// The fade-in start uses fadeInTime, which nothing shown assigns, so it stays 0
				// plus the begin offset.
				this.audioFade.FadeInTime = this.fadeInTime + this.playBegin;
				this.audioFade.FadeOutTime = this.playBegin + this.playLength - this.fadeOutLength;
				this.audioFade.FadeInLength = this.fadeInLength;
				this.audioFade.FadeOutLength = this.fadeOutLength;
			}
		}

		/// <summary>
		/// Play the media file.
		/// </summary>
		public void Play()
		{
			Play(0, 0);
		}

		/// <summary>
		/// Play a media file from the specified position.
		/// </summary>
		/// <param name="begin">The position where the playback begins.</param>
		/// <param name="length">The length of the play time.(<=0 indicate the end of the file).</param>
		public void Play(double begin, double length)
		{
			if(this.hplayer != IntPtr.Zero) {
				IMediaPlayer player = this.Player;
				// From Pause, Play resumes from the paused position and ignores begin and length.
				if(this.status == MediaPlayerStatus.Pause) {
					this.Resume();
				} else if(this.status == MediaPlayerStatus.Loaded || this.status == MediaPlayerStatus.Stop) {
					// A length of zero or less plays to the end. Example: movie length 100 from
					// begin 40 gives 60, and at least 1 when begin is at or past the end.
					if(length <= 0) {
						double movieLen = player.GetMovieLength(); 
						if(movieLen > 0) {
							length = Math.Max(movieLen - begin, 1);
						} else {
							length = this.playLength;
						}
					}
					// The range is passed to the player, whether the length was given or
					// computed.
					player.SetPlayTime(begin, length);
					this.playBegin = begin;
					this.playLength = length;
					// The fade must be set after playBegin and playLength, since it is computed
					// from them.
					this.SetFade();
					player.Play();
					this.Status = MediaPlayerStatus.Playing;
				}
				Marshal.ReleaseComObject(player);
			}
		}

		/// <summary>
		/// Pause the playback.
		/// </summary>
		public void Pause()
		{
			if(this.hplayer != IntPtr.Zero && this.status == MediaPlayerStatus.Playing) {
				IMediaPlayer player = this.Player;
				player.Pause(false);
				Marshal.ReleaseComObject(player);
				this.Status = MediaPlayerStatus.Pause;
			}
		}

		/// <summary>
		/// Resume the playback.
		/// </summary>
		public void Resume()
		{
			if(this.hplayer != IntPtr.Zero && this.status == MediaPlayerStatus.Pause) {
				IMediaPlayer player = this.Player;
				player.Resume(false);
				Marshal.ReleaseComObject(player);
				this.Status = MediaPlayerStatus.Playing;
			}
		}

		/// <summary>
		/// Stop the playback.
		/// </summary>
		public void Stop()
		{
			if(this.hplayer != IntPtr.Zero) {
				if(this.status == MediaPlayerStatus.Pause || this.status == MediaPlayerStatus.Playing) {
					IMediaPlayer player = this.Player;
					player.Stop();
					Marshal.ReleaseComObject(player);
					this.Status = MediaPlayerStatus.Stop;
				}
			}
		}

		/// <summary>
		/// Seek to the position(in seconds).
		/// </summary>
		/// <param name="time">The position in seconds.</param>
		/// <param name="accurate">
		/// If you need accurate speed, please specifiy the parameter as true, 
		/// but this maybe will be slower, other wise please specifiy as false.</param>
		public void Seek(double time, bool accurate)
		{
			if(this.hplayer != IntPtr.Zero) {
				IMediaPlayer player = this.Player;
				player.Seek(time, accurate);
				Marshal.ReleaseComObject(player);
			}
		}
		/// <summary>
		/// This currently makes the same call as Seek.
		/// </summary>
		public void SyncSeek(double time, bool accurate)
		{
			if(this.hplayer != IntPtr.Zero) {
				IMediaPlayer player = this.Player;
				player.Seek(time, accurate);
				Marshal.ReleaseComObject(player);
			}
		}

		/// <summary>
		/// Seek forward from the current position.
		/// </summary>
		/// <returns></returns>
		public bool Forward()
		{
			if(this.hplayer != IntPtr.Zero) {
				IMediaPlayer player = this.Player;
				player.Forward();
				Marshal.ReleaseComObject(player);
				return true;
			} else {
				return false;
			}
		}
		public bool SyncForward()
		{
			if(this.hplayer != IntPtr.Zero) {
				IMediaPlayer player = this.Player;
				player.Forward();
				Marshal.ReleaseComObject(player);
				return true;
			} else {
				return false;
			}
		}

		public void CaptureCurrentImage(CaptureImageInfo pImageInfo, string filePath)
		{
			if(this.hplayer != IntPtr.Zero) {
				IMediaPlayer player = this.Player;
				player.CaptureCurrentImage(pImageInfo, filePath);
				Marshal.ReleaseComObject(player);
			}
		}

		/// <summary>
		/// Refresh screen.
		/// </summary>
		/// <param name="force">force refresh screen.</param>
		public void Update(bool force)
		{
			if(this.hplayer != IntPtr.Zero) {
				IMediaPlayer player = this.Player;
				player.Update(force);
				Marshal.ReleaseComObject(player);
			}
		}

		/// <summary>
		/// Raises the PlayStatusChanged event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnPlayStatusChanged(MediaPlayerStatusChangedEventArgs e)
		{
			MediaPlayerStatusChangedEventHandler handler = (MediaPlayerStatusChangedEventHandler)Events[EventPlayStatusChanged];
			if(handler != null) handler(this, e);
		}

		/// <summary>
		/// Raises the ProcessChanged event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnProcessChanged(ProgressChangedEventArgs e)
		{
			ProgressChangedEventHandler handler  = (ProgressChangedEventHandler)Events[EventProcessChanged];
			if(handler != null) handler(this, e);
		}

		/// <summary>
		/// Raises the Completed event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnCompleted(EventArgs e)
		{
			EventHandler handler = (EventHandler)Events[EventCompleted];
			if(handler != null) handler(this, e);
		}

		/// <summary>
		/// Each read returns a new runtime wrapper; every caller releases it after use.
		/// </summary>
		internal IMediaPlayer Player
		{
			get {
				return (IMediaPlayer)COMHelper.SafeGetObjectForIUnknown(this.hplayer);
			}
		}

		/// <summary>
		/// Get the file name of the media file which played begin.
		/// </summary>
		public string PlayingFileName
		{
			get {
				return this.playingFileName;
			}
		}
		
		/// <summary>
		/// Get the number of the position where the playback begins(in seconds).
		/// </summary>
		public double PlayBegin
		{
			get { 
				return this.playBegin;
			}
		}

		/// <summary>
		/// Get the duration of the play time(in seconds).
		/// </summary>
		public double PlayLength
		{
			get { 
				return this.playLength;
			}
		}

		/// <summary>
		/// Gets the current position(in seconds) when played.
		/// </summary>
		public double PlayTime
		{
			get {
				return this.playTime;
			}
		}

		/// <summary>
		/// Gets or sets the length of the fade in time.
		/// </summary>
		public double FadeInLength
		{
			get {	
				return this.fadeInLength;
			}
			// A new fade length takes effect only at the next Play, where SetFade is called.
			set {
				if(value != this.fadeInLength) {
					this.fadeInLength = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the length of the fade out time.
		/// </summary>
		public double FadeOutLength
		{
			get {
				return this.fadeOutLength;
			}
			set{
				if(value != this.fadeOutLength) {
					this.fadeOutLength = value;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the media file is playing or paused now.
		/// </summary>
		public bool IsPlayingOrPause
		{
			get {
				return this.status == MediaPlayerStatus.Playing || this.status == MediaPlayerStatus.Pause;
			}
		}

		/// <summary>
		/// Gets the status of the media file being played.
		/// </summary>
		public MediaPlayerStatus Status
		{
			get { 
				return this.status;
			}
			// Listeners are told only of real changes; setting the same status raises no event.
			private set {
				MediaPlayerStatus old  = this.status;
				if(this.status != value) {
					this.status = value;
					this.OnPlayStatusChanged(new MediaPlayerStatusChangedEventArgs(old, value));
				}
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether the sound being played mute.
		/// </summary>
		public bool Mute
		{
			get {
				return this.isMute;
			}
			set {
				if(value != this.isMute) {
					this.isMute = value;
					if(this.audioVolumeAdjust != null) {
						if(value) {
							// Muting sets the stage volume to 0 but keeps the stored volume, so
							// unmuting restores it.
							this.audioVolumeAdjust.Volume = 0;
						} else {
							this.audioVolumeAdjust.Volume = this.volume;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the volume.
		/// </summary>
		public int Volume
		{
			get {
				return this.volume;
			}
			set {
				if(value != this.volume) {
					// A new volume while muted is sent to the stage anyway, so the sound returns
					// even though Mute stays true.
					this.volume = value;
					if(this.audioVolumeAdjust != null) {
						this.audioVolumeAdjust.Volume = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets the collection of the <see cref="MediaPlayerView"/>.
		/// </summary>
		public MediaPlayerViewCollection Views
		{
			get {
				return this.views;
			}
		}

		/// <summary>
		/// Gets the information of the audio stream being played.
		/// </summary>
		public CWSAudioInfo AudioInfo
		{
			get {
				return this.audioInfo;
			}
		}

		/// <summary>
		/// Gets the information of the video of the media file being played.
		/// </summary>
		public CWSVideoInfo VideoInfo
		{
			get {
				return this.videoInfo;
			}
		}
		#region Events

		/// <summary>
		/// Occurs when the playing status changed.
		/// </summary>
		public event MediaPlayerStatusChangedEventHandler StatusChanged
		{
			add {
				Events.AddHandler(EventPlayStatusChanged, value);
			}
			remove {
				Events.RemoveHandler(EventPlayStatusChanged, value);
			}
		}

		/// <summary>
		/// Occurs when the processing status of the <see cref="MediaPlayer"/> changed.
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged
		{
			add {
				Events.AddHandler(EventProcessChanged, value);
			}
			remove {
				Events.RemoveHandler(EventProcessChanged, value);
			}
		}

		/// <summary>
		/// Occurs when the playback has completed.
		/// </summary>
		public event EventHandler Completed
		{
			add {
				Events.AddHandler(EventCompleted, value);
			}
			remove {
				Events.RemoveHandler(EventCompleted, value);
			}
		}
		#endregion

		/// <summary>
		/// Represents the collection of the play view on a <see cref="MediaPlayer"/>.
		/// </summary>
		/// <see cref="MediaPlayer.Views"/>
		public class MediaPlayerViewCollection : DisposableObject, IList
		{
			MediaPlayer player;
			IPlayerViewMgr viewMgr;
			private ArrayList viewList;

			/// <summary>
			/// Views that already exist in the native manager are wrapped in the same order, so
			/// indexes match the manager's.
			/// </summary>
			internal MediaPlayerViewCollection(MediaPlayer aplayer)
			{
				this.player = aplayer;
				IMediaPlayer playInterface = aplayer.Player;
				viewMgr = playInterface.GetPlayerViewMgr();
				int len = viewMgr.GetCount();
				viewList = new ArrayList(len);
				if(len > 0) {
					for(int i = 0; i < len; i++) {
						IPlayerView view = viewMgr.GetItem(i);
						MediaPlayerView pv = new MediaPlayerView(aplayer, view);
						viewList.Add(pv);
					}
					//Mark the first view as source view.
					this[0].IsSourceView = true;
				}
				Marshal.ReleaseComObject(playInterface);
			}

			protected override void Dispose(bool disposing)
			{
				this.player = null;
				if(disposing) {
					// Views are released before the manager, since each view is removed from it by
					// index.
					Clear();
				}
				if(viewMgr != null) {
					Marshal.FinalReleaseComObject(viewMgr);
					viewMgr = null;
				}
				base.Dispose (disposing);
			}

			/// <summary>
			/// Adds a view to the end of the collection.
			/// </summary>
			/// <param name="parentWnd"></param>
			/// <param name="rect"></param>
			/// <returns></returns>
			public MediaPlayerView Add(IntPtr parentWnd, RECT rect)
			{
				IPlayerView view = viewMgr.CreatePlayView(parentWnd, ref rect);
				MediaPlayerView pv = new MediaPlayerView(this.player, view);
				//Mark the first view as source view.
				if(this.Count == 0) pv.IsSourceView = true;
				viewList.Add(pv);
				return pv;
			}

			/// <summary>
			/// Unlike the RECT overload, this one does not mark the first view as the source view.
			/// </summary>
			public MediaPlayerView Add(IntPtr parentWnd, int left, int top, int width, int height)
			{
				RECT rect = RECT.FromXYWH(left, top, width, height);
				IPlayerView view = viewMgr.CreatePlayView(parentWnd, ref rect);
				MediaPlayerView pv = new MediaPlayerView(this.player, view);
				viewList.Add(pv);
				return pv;
			}

			int IList.Add(object value)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Removes all elements from the <see cref="MediaPlayerViewCollection"/>.
			/// </summary>
			public void Clear()
			{
				// Removal runs from the last index down so the managed and native indexes stay in
				// step as items are removed.
				for(int i = this.viewList.Count - 1; i >= 0; i--) {
					MediaPlayerView pv = (MediaPlayerView)viewList[i];
					viewMgr.Remove(i);
					viewList.RemoveAt(i);
					pv.Dispose();
				}
				viewList.Clear();
			}

			bool IList.Contains(object value)
			{
				return viewList.Contains(value);
			}

			int IList.IndexOf(object value)
			{
				return viewList.IndexOf(value);
			}

			void IList.Insert(int index, object value)
			{
				throw new NotSupportedException();
			}

			bool IList.IsFixedSize
			{
				get {
					return false;
				}
			}
 
			bool IList.IsReadOnly
			{
				get {
					return false;
				}
			}

			void IList.Remove(object value)
			{
				this.Remove((MediaPlayerView)value);
			}

			/// <summary>
			/// Searches for the specified View and returns the zero-based index of the first occurrence within the entire collection.
			/// </summary>
			/// <param name="value"></param>
			/// <returns></returns>
			public int IndexOf(MediaPlayerView value)
			{
				return viewList.IndexOf(value);
			}

			/// <summary>
			/// Determines whether a view is in the <see cref="MediaPlayerViewCollection"/>.
			/// </summary>
			/// <param name="value"></param>
			/// <returns></returns>
			public bool Contains(MediaPlayerView value)
			{
				return viewList.Contains(value);
			}

			/// <summary>
			/// Removes a specific view from the collection.
			/// </summary>
			/// <param name="value"></param>
			public void Remove(MediaPlayerView value)
			{
				int index = viewList.IndexOf(value);
				if(index >= 0) {
					this.RemoveAt(index);
				}
			}

			/// <summary>
			/// Removes the view at the specified index location.
			/// </summary>
			/// <param name="index"></param>
			public void RemoveAt(int index)
			{
				// The managed and native lists are both removed at the same index, so the two
				// orders must never diverge.
				MediaPlayerView pv = (MediaPlayerView)viewList[index];
				this.viewList.RemoveAt(index);
				this.viewMgr.Remove(index);
				pv.Dispose();
			}

			/// <summary>
			/// Gets the element at specified index.
			/// </summary>
			public MediaPlayerView this[int index]
			{
				get {
					return (MediaPlayerView)this.viewList[index];
				}
				set {
					throw new NotSupportedException();
				}
			}

			object IList.this[int index]
			{
				get {
					return this.viewList[index];
				}
				set {
					throw new NotSupportedException();
				}
			}

			public void CopyTo(Array array, int index)
			{
				this.viewList.CopyTo(array, index);
			}

			public int Count
			{
				get {
					return this.viewList.Count;
				}
			}

			public bool IsSynchronized
			{
				get {
					return this.viewList.IsSynchronized;
				}
			}

			public object SyncRoot
			{
				get {
					return this.viewList.SyncRoot;
				}
			}
			#region IEnumerable
			public IEnumerator GetEnumerator()
			{
				return this.viewList.GetEnumerator();
			}
			#endregion
		}
	}

	/// <summary>
	/// Represents the view on a <see cref="MediaPlayer"/>.
	/// </summary>
	public class MediaPlayerView : DisposableObject
	{
		MediaPlayer player;
		IPlayerView view;
		bool isSourceView = false;

		internal MediaPlayerView(MediaPlayer player, IPlayerView view)
		{
			this.player = player;
			this.view = view;
		}

		/// <summary>
		/// The view is cleared before the final release, so a second Dispose does nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			IPlayerView pv = this.view;
			if(pv != null) {
				this.view = null;
				Marshal.FinalReleaseComObject(pv);
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// Gets the <see cref="MediaPlayer"/>.
		/// </summary>
		public MediaPlayer Player
		{
			get {
				return this.player;
			}
		}

		/// <summary>
		/// Gets the handle(HWND) of the view.
		/// </summary>
		public IntPtr Hwnd
		{
			get {
				return view.GetWND();
			}
		}

		/// <summary>
		/// Gets the handle(HWND) of parent window of the view.
		/// </summary>
		public IntPtr ParentHwnd
		{
			get {
				return this.view.GetParentWND();
			}
		}

		/// <summary>
		/// Gets the bounds of the view.
		/// </summary>
		public RECT Bounds
		{
			get {
				return this.view.GetRect();
			}
		}

		/// <summary>
		/// Specifies whether the view is the view of the source.
		/// </summary>
		public bool IsSourceView
		{
			get {
				return this.isSourceView;
			}
			set {
				this.isSourceView = value;
			}
		}
	}

	/// <summary>
	///	The arguments for the <see cref="MediaPlayer.StatusChanged"/> events.
	/// </summary>
	public class MediaPlayerStatusChangedEventArgs : EventArgs
	{
		private MediaPlayerStatus newStatus;
		private MediaPlayerStatus oldStatus;

		public MediaPlayerStatusChangedEventArgs(MediaPlayerStatus oldStatus, MediaPlayerStatus newStatus)
		{
			this.oldStatus = oldStatus;
			this.newStatus = newStatus;
		}

		/// <summary>
		/// The old status.
		/// </summary>
		public MediaPlayerStatus OldStatus
		{
			get { 
				return this.oldStatus;
			}
		}

		/// <summary>
		/// The new status.
		/// </summary>
		public MediaPlayerStatus NewStatus
		{
			get { 
				return newStatus;
			}
		}
	}
}
