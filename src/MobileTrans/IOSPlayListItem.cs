using System;

using Transface;
using System.ComponentModel;
using ZALRELIN.Device.iTunesBackup;
using ZALRELIN.Device;

namespace MobileTrans
{   
    /// <summary>
    /// Represents the ios ipod playlist item.
    /// </summary>
    [ToolboxItem(false)]
    public class IOSPlayListItem : IListItem
    {
        #region some field varibles
        private PlayListInfo plInfo;
        private bool isAll;
        private bool Checked;
        private IMobileDevice device;
        public string playListName;
        public string allSize;
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="MobileTrans.IOSPlayListItem"/> class.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="isAll">If set to <c>true</c> is all.</param>
        public IOSPlayListItem(IMobileDevice device, PlayListInfo info, bool isAll)
        {
            this.device = device;
            this.plInfo = info;
            this.isAll = isAll;
            playListName = info.Name;

            // Only the "all" item computes a size; for any other item allSize stays null, so
            // readers must allow for that.
            if (isAll)
            {
                // Byte total is summed first and then formatted with a base of 1000, not 1024.
                allSize = TransferUtils.GetFileSizeStr(this.GetMusicsSize(), 1000L);
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Occurs when play list item check event.
        /// </summary>
        public event EventHandler<PlayListItemEventArgs> PlayListItemCheckEvent;
        #endregion
        #region font color
        public void ResetFontColor(bool? isChecked)
        {
        }
        #endregion
        #region check state
        /// <summary>
        /// Updates the local flag and the backup selection for this playlist's ID together, so the
        /// two stay in step.
        /// </summary>
        public void ResetCheck(bool isChecked)
        {
            this.Checked = isChecked;
            BackupDiretoryManager.ResetPlaylist(isChecked, plInfo.ID);
        }

        public void ResetThreeState()
        {
        }
        #endregion
        #region check state changed

        void rbPlayListName_CheckedChanged(object sender, EventArgs e)
        {
        }

        #endregion

        #region properties
        public bool IsAll
        {
            get{ return isAll; }
        }

        public IMobileDevice Device { get { return device; } }

        /// <summary>
        /// Gets the play list info.
        /// </summary>
        /// <value>The play list info.</value>
        public PlayListInfo PlaylistInfo
        {
            get{ return plInfo; }
        }

        /// <summary>
        /// The playList is checked.
        /// </summary>
        public bool IsPlayListChecked
        {
            // Reflects only what ResetCheck last set; it starts false until ResetCheck is called.
            get{ return Checked; }
        }

        public void SetSize(long size) { }

        #endregion

        #region private functions

        /// <summary>
        /// Gets the total size of the musics.
        /// </summary>
        /// <returns>The musics size.</returns>
        private long GetMusicsSize()
        {
            // Running total in bytes as a long; a playlist with no Musics list yields 0 rather
            // than failing.
            long i = 0;
            if (plInfo.Musics != null)
            {
                foreach (MusicDetail m in plInfo.Musics)
                {
                    // Sizes are added without an overflow check; for example, tracks of 3000 and
                    // 5000 give 8000.
                    i += m.Size;
                }
            }
            return i;
        }

        private void OnIsChecked()
        {
        }

        #endregion
    }

    /// <summary>
    /// Pairs a check state with the playlist it applies to, for PlayListItemCheckEvent handlers.
    /// </summary>
    public class PlayListItemEventArgs : EventArgs
    {
        public PlayListItemEventArgs(bool isChecked, PlayListInfo info)
        {
            this.isChecked = isChecked;
            this.info = info;
        }

        private PlayListInfo info = null;
        /// <summary>
        /// Gets the info.
        /// </summary>
        /// <value>The info.</value>
        public PlayListInfo Info
        {
            get { return info; }
        }
        private bool isChecked = false;
        /// <summary>
        /// Gets a value indicating whether this instance is checked.
        /// </summary>
        /// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>.</value>
        public bool IsChecked
        {
            get { return isChecked; }
        }
    }
}
