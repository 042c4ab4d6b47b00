/*
 * Exposes a device's wallpaper list and makes the list's load and save run as part of this
 * manager's own ReadWriteSync load and save.
 */
using ZALRELIN.Device.Backup;

namespace ZALRELIN.Device.Backup
{
    internal class WallpaperSettingManager
        : ReadWriteSync, IWallpaperSetting
    {
        private BackupDevice device;
        private WallpaperList wallpapers;

        internal WallpaperSettingManager(BackupDevice device)
        {
            this.device = device;
            this.wallpapers = new WallpaperList(this);
        }

        #region Implement SyncItem

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // The list's load task runs inside the current task with no callback or state of its
            // own, and its result is returned as the result of this load.
            AsyncTask loadTask = wallpapers.GetLoadTask(null, null);
            return task.ExecuteTask(loadTask);
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            AsyncTask saveTask = wallpapers.GetSaveTask(null, null, null);
            return task.ExecuteTask(saveTask);
        }
        #endregion

        public BackupDevice Device
        {
            get { return device; }
        }

        public IWallpaperList Items
        {
            get { return wallpapers; }
        }
    }
}
