/*
 * Keeps the wallpapers of a backup device in the plist file Wallpaper.list: OnLoad rebuilds the
 * list from that file, and OnSave writes all records back, accepting changes only on success. New
 * wallpapers are added through the IWallpaperList interface, which builds their target path first.
 */
using System;
using ZALRELIN.Device.Backup;

namespace ZALRELIN.Device.Backup
{
	internal class WallpaperList
		: ReadWriteSyncItemList<Wallpaper, IWallpaper>, IWallpaperList
    {
        const string ListFileName = "Wallpaper.list";
        const string FileFolder = "Wallpapers";
        private WallpaperSettingManager owner;
		public WallpaperList(WallpaperSettingManager owner)
        {
            this.owner = owner;
        }
        #region IWallpaperList Members

        IWallpaper IWallpaperList.Add(string fileName, WallpaperType category)
        {
            string fullFileName;
            // A bare name goes into the Wallpapers folder under the card root. For a name with a
            // directory, the directory stays as given and only the file name part has its invalid
            // characters replaced.
            if (System.String.IsNullOrEmpty(UnixPath.GetDirectoryName(fileName)))
            {
                fullFileName = UnixPath.Combine(owner.Device.StorageInfos.Card.RootPath, UnixPath.Combine(FileFolder, PathUtils.ReplaceFileNameInvalidChars(fileName)));
            }
            else
            {
                fullFileName = UnixPath.Combine(UnixPath.GetDirectoryName(fileName), PathUtils.ReplaceFileNameInvalidChars(UnixPath.GetFileName(fileName)));
            }

            Wallpaper wallpaper = new Wallpaper(owner, fullFileName, category);
            this.Add(wallpaper);
            return wallpaper;
        }

        #endregion

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // A null plist result leaves the list empty, and the load still succeeds.
            this.ListClear();
			Serialization.WallpaperContent content = owner.Device.FileManager.LoadPList<Serialization.WallpaperContent>(ListFileName);
			if (content != null)
			{
				foreach (Serialization.WallpaperRecord record in content.Items)
				{
					Wallpaper wallpaper = new Wallpaper(owner, record);
					this.ListAdd(wallpaper);
					// Loaded items are marked unchanged, so only later edits are saved as changes.
					wallpaper.AcceptChanges();
				}
			}
			return true;
        }

        protected override bool OnSave(AsyncTask task, object userState)
        {
            Serialization.WallpaperContent content = new Serialization.WallpaperContent();
            content.Items = this.GetRecords<Serialization.WallpaperRecord>();

            bool isSuccess = owner.Device.FileManager.SavePList(ListFileName, content);
            if (isSuccess)
            {
                this.AcceptChanges();
            }
            return isSuccess;
        }
    }
}
