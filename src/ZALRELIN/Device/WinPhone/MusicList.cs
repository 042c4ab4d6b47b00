/*
 * Keeps the Music items of a MusicManager and creates them either from MTP objects found on the
 * device or from a destination file name for a new upload. For new names it picks the Music
 * folder, sanitizes the file name and appends a counter until no listed item has the same path.
 */
namespace ZALRELIN.Device.WinPhone  
{
    using System;
    using System.IO;
    using ZALRELIN.Device.MTP;


    class MusicList : DataItemList<Music, IAudio>, IAudioList
    {
        private MusicManager owner;

        public MusicList(MusicManager owner)
        {
            this.owner = owner;
        }


        public MusicManager MusicManager
        {
            get { return owner; }
        }

        public IAudio Add(MtpFileObject wpd)
        {
            Music music = new Music(this, wpd);           
            base.Add(music);
            return music;
        }




        /// <summary>
        /// Compares against each item's Path, which reflects the MTP object's full path when one is
        /// attached.
        /// </summary>
        private bool FileIsExist(string filePath) {
            foreach (IAudio audio in this) {
                Music music = (Music)audio;
                if (music.Path == filePath)
                    return true;
            }
            return false;

        }

        private string MakeUsableName(String filePath)
        {
            int i = 1;
            String strPath = Path.GetDirectoryName(filePath);
            // Path.GetDirectoryName may return backslash separators, so they are turned into '/'
            // to match device paths built with '/'.
            strPath = strPath.Replace('\\', '/');
            String strExt = Path.GetExtension(filePath);
            String strFileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
            String strNewFile = strFileNameWithoutExt + strExt;
            // If "/S/Music/song.mp3" is taken the candidates are "song(1).mp3", "song(2).mp3" and
            // so on; only the file name is returned.
            while (FileIsExist(strPath + "/" + strNewFile))
            {
                strNewFile = String.Format("{0}({1}){2}", strFileNameWithoutExt, i, strExt);
                i++;
            }
            return strNewFile;
        }

        public IAudio Add(String destFilePath) {
            
            String strFileName = Path.GetFileName(destFilePath);

            strFileName = WinPhoneBackupDevice.ReplaceFileNameInvalidChars(strFileName, '_');
            string strPath = "";
            // With storage info loaded the folder comes from the first MTP storage, otherwise from
            // the fixed Windows Phone music directory.
            if (SyncState.Unloaded != owner.Device.StorageInfos.SyncState) {
                strPath = owner.Device.MTPDevice.StorageMtpObjects[0].FullPath + "/" + "Music";
            }
            else {
                strPath = this.owner.Device.StorageInfos.WINPHONE_DIRECTORY_MUSIC;
            }
            destFilePath = strPath + "/" + strFileName;

            strFileName = MakeUsableName(destFilePath);
            destFilePath = strPath + "/" + strFileName;

            Music music = new Music(this, destFilePath, 0);           
            music.FileName = strFileName;
            music.Path = destFilePath;

            base.Add(music);
            return music;
        }

        public IAudio Add(String destFileName, MediaCategoryType category) {
            return Add(destFileName);
        }


        public IAudio Find(string path)
        {
            foreach (Music music in this)
            {
                if (music.Path == path)
                    return music;
            }
            return null;
        }

        /// <summary> 查找 </summary>
        public IAudio Find(Object id) {
            foreach (Music music in this) {
                // The id must be a string or null, or the cast throws; a null id matches the first
                // item that has no MTP object.
                if (music.Id == (String)id)
                    return music;
            }
            return null;
        }
    }
}
