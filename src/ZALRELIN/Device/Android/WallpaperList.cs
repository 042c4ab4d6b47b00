/*
 * Keeps the wallpaper list in a property-list file at the transfer root and pushes changed
 * wallpapers to the device. Saving gathers the changed items into one setting node and sends it as
 * an update request over the device session. The list file is written only if that send succeeds.
 * Loading rebuilds the list from the file and skips entries whose image is missing.
 */
namespace ZALRELIN.Device.Android
{
	using Protocols.Packets;
	using Serialization;
	using System.IO;
	using ZALRELIN.Device;

	/// <summary>
    /// Wallpaper
	/// </summary>
    internal class WallpaperList : ZALRELIN.Device.Backup.ReadWriteSyncItemList<Wallpaper, IWallpaper>, IWallpaperList
	{
        private const string WallpaperListName = "Wallpapers.list";
        private const string WallpaperPathName = "Wallpapers";
		private WallpaperSettingManager owner;

        public WallpaperList(WallpaperSettingManager owner)
		{
			this.owner = owner;
		}

		protected override bool OnSave(AsyncTask task, object userState)
		{
            this.syncState = SyncState.Saving;
            bool result = false;
            WallpaperSettingNode setting = new WallpaperSettingNode();
            // Only changed items are sent. If several changed items share a type, the last one in
            // list order supplies the path.
            foreach (var item in this)
            {
                if (item.HasChange)
                {
                    switch (item.Type)
                    {
                        case WallpaperType.Home:
                            setting.homescreenwallpaper = item.Path;
                            break;
                        case WallpaperType.Lock:
                            setting.lockscreenwallpaper = item.Path;
                            break;
                    }
                }
            }
            var sendTask = owner.Device.Session.SendIQPacket(new IQPacket(IQPacketType.set, new WallpaperSettingQuery(MediaAction.update, setting)), null, null, userState);
            // When the send fails, the list file is not written and false is returned.
            if (task.ExecuteTask(sendTask))
            {
                WallpaperContent content = new WallpaperContent();
                content.Wallpapers = base.GetRecords<WallpaperRecord>();
                result = this.owner.Device.FileManager.SavePList(WallpaperListFilePath, content);
                if (result)
                {
                    base.AcceptChanges();
                    // Ready or ErrorOccurred here reflects the plist write, not the device update.
                    this.syncState = SyncState.Ready;
                }
                else
                {
                    this.syncState = SyncState.ErrorOccurred;
                }
            }
			return result;
		}

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			base.ListClear();
            WallpaperContent content = this.owner.Device.FileManager.LoadPList<WallpaperContent>(WallpaperListFilePath);
			if (content != null)
			{
				if (content.Wallpapers != null)
				{
					foreach (var record in content.Wallpapers)
					{
						if (owner.Device.FileManager.Exists(record.Path))
						{
							Wallpaper wallpaper = new Wallpaper(owner, record);
							base.ListAdd(wallpaper);
							wallpaper.AcceptChanges();
						}
					}
				}
				// A list file that loads sets no state here; only a missing file marks the list
				// Ready directly.
				return true;
			}
			this.syncState = SyncState.Ready;
			return true;
		}

        IWallpaper IWallpaperList.Add(string fileName, WallpaperType wallpaperType)
        {
            // A bare file name is placed in <transfer root>/Wallpapers, while a name with a
            // directory is used unchanged. For example, "a.jpg" becomes <transfer
            // root>/Wallpapers/a.jpg.
            if (string.IsNullOrEmpty(System.IO.UnixPath.GetDirectoryName(fileName)))
            {
                fileName =  System.IO.UnixPath.Combine(WallpaperFilePath, fileName);
            }
            Wallpaper item = new Wallpaper(owner, fileName, wallpaperType);
            this.Add(item);
            return item;
        }

        public string WallpaperFilePath
        {
            get { return UnixPath.Combine(owner.Device.SDCardRootTransfer, WallpaperPathName); }
        }

        public string WallpaperListFilePath
        {
            get { return UnixPath.Combine(owner.Device.SDCardRootTransfer, WallpaperListName); }
        }
    }
}
