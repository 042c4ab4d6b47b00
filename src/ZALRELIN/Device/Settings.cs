using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public interface IWallpaper : IDataItem, IFileMedia
	{
		WallpaperType Type { get; set; }
		WallpaperKind Kind { get; }
		string Title { get; }
		string Path { get; }
		string FileName { get; }
		string Extension { get; }
		string MimeType { get; }
		MediaType MediaType { get; }
		StoreMedium StoreMedium { get; }
		DateTime AddedTime { get; }
		DateTime ModifiedTime { get; }
		long Size { get; }
	}

	public interface IWallpaperList : IList<IWallpaper>
	{
		void RejectChanges();
		IWallpaper Add(string fileName, WallpaperType wallpaperType);
	}

	public interface IWallpaperSetting : IMobileResManager, IMobileSync, IMobilePrepareSaveSync
	{
		IWallpaperList Items { get; }
	}

	public interface IDeviceSettings
	{
		IBrightnessSetting BrightnessSetting { get; }
		IDatetimeSetting DatetimeSetting { get; }
		ISoundSetting SoundSetting { get; }
		IWallpaperSetting WallpapaperSetting { get; }
	}

	public interface ISoundSetting : IMobileResManager, IMobileSync
	{
		string AirDropRingtone { get; set; }
		string CalendarAlartRingtone { get; set; }
		string CallRingtone { get; set; }
		string FacebookPostRingtone { get; set; }
		bool KeyboardSound { get; set; }
		bool LockSound { get; set; }
		int MediaVolume { get; set; }
		string NewmailRingtone { get; set; }
		string ReminderAlertRingtone { get; set; }
		bool RingVibrate { get; set; }
		int RingerVolume { get; set; }
		string SentMailRingtone { get; set; }
		string SentTweetRingtone { get; set; }
		bool SilentVibrate { get; set; }
		string SmsRingtone { get; set; }
		string VoicemailRingtone { get; set; }
	}

	public interface IBrightnessSetting
	{
	}

	public interface IDatetimeSetting
	{
	}
}
