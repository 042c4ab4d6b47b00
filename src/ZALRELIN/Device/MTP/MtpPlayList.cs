/*
 * Playlist object that caches its entries in memory. Reading loads them from the device once, the
 * add methods change only the cache, and the update methods write the cache to the device.
 * createPlayList writes a new playlist and, on success, takes the device's returned id and keeps
 * the given list as the cache.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using ZALRELIN.Device.Platform;
using ZALRELIN.Utilities;
using ZALRELIN.Device.MTP;

namespace ZALRELIN.Device.MTP
{
    /// <summary>
    /// 连接mtp设备后，修改的值就会为null
    /// 可使用MtpDevice.GetMtpObjectByPath 重新查找
    /// </summary>
    public class MtpPlayList : MtpObject
    {
        private List<string> mPlayList;

        public MtpPlayList(MtpDevice device, MtpObject parent, string fullpath, string objectid)
            : base(device, parent, fullpath, objectid, MTP_File_Type.MTP_playlist)
        {
            // Null means not read yet; readMtpPlayList fills it on the first call.
            this.mPlayList = null;
        }

        /// <summary>
        /// 读取歌单
        /// </summary>
        /// <returns></returns>
        public List<string> readMtpPlayList()
        {
            if (this.mPlayList == null)
            {
                // If the adapter returns null, the cache stays null and the next read asks the
                // device again.
                this.mPlayList = PlatformAdapter.ReadPlaylistFile(this);
            }
            return this.mPlayList;
        }

        /// <returns>返回false，表示已经存在歌单, 设置了也不会修改，包括objictid值.</returns>
        public bool createPlayList(List<string> playList)
        {
            string newValue = null;
            bool state = PlatformAdapter.WritePlaylistFile(this, playList, out newValue);
            if (state)
            {
                if (!string.IsNullOrEmpty(newValue))
                {
                    // A non-empty id from the device replaces the local one, so ObjectID then
                    // names the object created on the device.
                    objectid = newValue;
                }
                // The cache keeps the caller's list itself, so later changes to that list also
                // show up in the cache.
                this.mPlayList = playList;
            }
            return state;
        }

        /// <summary> 更新歌单，缓存数据修改不会影响设备歌单。这个方法是确认更新的。</summary>
        public bool updatePlayList()
        {
            // Sends the current cache as it is, which is null if nothing has been read, created or
            // added yet.
            return PlatformAdapter.UpdatePlaylistFile(this, this.mPlayList);
        }

        /// <summary>新歌单会覆盖旧的。</summary>
        public bool updatePlayList(List<string> playList)
        {
            this.mPlayList = playList;
            return PlatformAdapter.UpdatePlaylistFile(this, this.mPlayList);
        }

        /// <summary> 添加新的歌单项到缓存，需调用 updatePlayList 才会写入设备。</summary>
        public void addPlayListItem(List<string> playList)
        {
            // readMtpPlayList already stores into mPlayList; the ?? ensures a list exists even
            // when the device returns none.
            if (this.mPlayList == null) this.mPlayList = readMtpPlayList() ?? new List<string>();
            this.mPlayList.AddRange(playList);
        }

        public void addPlayListItem(string playList)
        {
            if (this.mPlayList == null) this.mPlayList = readMtpPlayList() ?? new List<string>();
            this.mPlayList.Add(playList);
        }

    }

}
