/*
 * Exposes the settings of a backup device. The wallpaper and sound managers are built from the
 * device on first read and cached in their fields for later reads. Brightness and date-time
 * settings throw NotSupportedException on any read.
 */
#region Using directives

using System;

using ZALRELIN.Device;

#endregion

namespace ZALRELIN.Device.Backup
{
    internal class DeviceSettingManager : IDeviceSettings
    {
        #region Private fields

        private BackupDevice device;
        private WallpaperSettingManager wallpaperSettings;
        private SoundSettingManager soundSettings;

        #endregion

        #region Ctor

        public DeviceSettingManager(BackupDevice device)
        {
            this.device = device;
        }

        #endregion

        #region IDeviceSettings Members

        public IBrightnessSetting BrightnessSetting
        {
            get { throw new System.NotSupportedException(); }
        }

        public IWallpaperSetting WallpapaperSetting
        {
            get
            {
                // Created on first access with the device given to the constructor; the sound
                // setting follows the same pattern.
                if (wallpaperSettings == null) {
                    wallpaperSettings = new WallpaperSettingManager(device);
                }
                return wallpaperSettings;
            }
        }

        public ISoundSetting SoundSetting
        {
            get
            {
                if (soundSettings == null) {
                    soundSettings = new SoundSettingManager(device);
                }
                return soundSettings;
            }
        }

        public IDatetimeSetting DatetimeSetting
        {
            get { throw new System.NotSupportedException(); }
        }

        #endregion
    }
}
