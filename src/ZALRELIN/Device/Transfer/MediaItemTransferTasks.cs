namespace ZALRELIN.Device.Transfer
{
	/// <summary>
	/// The item task of one photo, for a photo transfer whose items the UI lists one by one: it
	/// copies between the source's and the destination's photo managers.
	/// </summary>
	public class PhotoItemTransferTask : MediaItemTransferTask
	{
		public PhotoItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IPhoto photo, TransferOptions options)
			: base(sourceDevice, destDevice, photo, TransferContentType.Photos, options,
				sourceDevice.PhotoManager, destDevice.PhotoManager)
		{
		}
	}

	/// <summary>
	/// The item task of one video (the video managers).
	/// </summary>
	public class VideoItemTransferTask : MediaItemTransferTask
	{
		public VideoItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IVideo video, TransferOptions options)
			: base(sourceDevice, destDevice, video, TransferContentType.Videos, options,
				sourceDevice.VideoManager, destDevice.VideoManager)
		{
		}
	}

	/// <summary>
	/// The item task of one song (the music managers).
	/// </summary>
	public class MusicItemTransferTask : MediaItemTransferTask
	{
		public MusicItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IPlayableMedia music, TransferOptions options)
			: base(sourceDevice, destDevice, music, TransferContentType.Music, options,
				sourceDevice.MusicManager, destDevice.MusicManager)
		{
		}
	}

	/// <summary>
	/// The item task of one ringtone (the ringtone managers).
	/// </summary>
	public class RingtoneItemTransferTask : MediaItemTransferTask
	{
		public RingtoneItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IRingtone ringtone, TransferOptions options)
			: base(sourceDevice, destDevice, ringtone, TransferContentType.Ringtones, options,
				sourceDevice.RingtoneManager, destDevice.RingtoneManager)
		{
		}
	}

	/// <summary>
	/// The item task of one voice recording (the recording managers).
	/// </summary>
	public class RecordingItemTransferTask : MediaItemTransferTask
	{
		public RecordingItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IRecordingMedia recording, TransferOptions options)
			: base(sourceDevice, destDevice, recording, TransferContentType.Recordings, options,
				sourceDevice.RecordingManager, destDevice.RecordingManager)
		{
		}
	}

	/// <summary>
	/// The item task of one voicemail (the voicemail managers).
	/// </summary>
	public class VoicemailItemTransferTask : MediaItemTransferTask
	{
		public VoicemailItemTransferTask(IMobileDevice sourceDevice, IMobileDevice destDevice, IVoicemail voicemail, TransferOptions options)
			: base(sourceDevice, destDevice, voicemail, TransferContentType.Voicemail, options,
				sourceDevice.VoicemailManager, destDevice.VoicemailManager)
		{
		}
	}
}
