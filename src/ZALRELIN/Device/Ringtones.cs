using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public interface IRingtone : IPlayableMedia
	{
		RingtoneType Type { get; set; }
	}

	public interface IRingtoneList : IList<IRingtone>
	{
		long TotalSize { get; }
		IRingtone Add(string destFileName, MediaCategoryType category);
		IRingtone Add(string destFileName);
	}

	public interface IRingtoneManager : IMobileReadSync, IMobilePrepareSaveSync, IMobileResManager
	{
		IRingtoneList Ringtones { get; }
		IStatItem StatItem { get; }
		string[] SupportFileExtensions { get; }
		IAsyncTask LoadStat(SyncCompletedHandler completed, object userState);
	}

	public interface IVoicemail : IPlayableMedia
	{
		string Name { get; set; }
		string Number { get; set; }
		VoicemailState State { get; set; }
	}

	public interface IVoicemailList : IList<IVoicemail>
	{
		IVoicemail Add(string fileName, string number, DateTime time, double duration, VoicemailState state);
		IVoicemail Find(object id);
	}

	public interface IVoicemailManager : IMobileResManager, IMobilePrepareSaveSync
	{
		string[] SupportFileExtensions { get; }
		IVoicemailList Voicemails { get; }
		IAsyncTask ClearAll(SyncCompletedHandler completed, object userState);
	}

	public interface IRecordingManager : IMobileReadSync, IMobilePrepareSaveSync, IMobileResManager
	{
		IRecordingList Recordings { get; }
		IStatItem StatItem { get; }
		string[] SupportFileExtensions { get; }
		IAsyncTask LoadStat(SyncCompletedHandler completed, object userState);
	}

	public interface IRecordingList : IList<IRecordingMedia>
	{
		long TotalSize { get; }
		IRecordingMedia Add(string destFileName, MediaCategoryType category);
		IRecordingMedia Add(string destFileName);
	}

	public interface IRecordingMedia : IPlayableMedia
	{
	}
}
