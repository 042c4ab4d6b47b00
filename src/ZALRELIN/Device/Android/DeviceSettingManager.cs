/*
 * Groups a device's settings behind one object. Sound settings are built in the constructor,
 * wallpaper settings on first access, and MarkDirty forwards to whichever of them exist.
 * Brightness and date-time settings are not provided and throw NotSupportedException.
 */
using System;
using ZALRELIN.Device.Android.Protocols;

namespace ZALRELIN.Device.Android
{
    class DeviceSettingManager : IDeviceSettings, IRestoreFactorySettings
    {
        SoundSettingManager soundSettings;
        AndroidDevice device;
        WallpaperSettingManager wallpaperSettings;

        public DeviceSettingManager(AndroidDevice device)
        {
            this.device = device;
            this.soundSettings = new SoundSettingManager(device);
        }

        public void MarkDirty()
        {
            this.soundSettings.MarkDirty();
            if (this.wallpaperSettings != null)
            {
                wallpaperSettings.MarkDirty();
            }
        }

        public IBrightnessSetting BrightnessSetting
        {
            get { throw new NotSupportedException(); }
        }

        public IWallpaperSetting WallpapaperSetting
        {
            get 
            {
                if (wallpaperSettings == null)
                {
                    this.wallpaperSettings = new WallpaperSettingManager(device);
                }
                return wallpaperSettings;
            }
        }

        public ISoundSetting SoundSetting
        {
            get 
            {
                if (this.soundSettings == null)
                {
                    this.soundSettings = new SoundSettingManager(device);
                }
                return this.soundSettings;
            }
        }

        public IDatetimeSetting DatetimeSetting
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Delegates to OthersOperator.ResetFactory on the device session and returns its task, and
        /// the options argument is not passed on.
        /// </summary>
        public IAsyncTask RestoreFactory(RestoreFactoryOptions options, SyncCompletedHandler completed, Object userState)
        {
            IAsyncTask task = OthersOperator.ResetFactory(device.Session, null, completed, userState);
            return task;
        }
    }
}
