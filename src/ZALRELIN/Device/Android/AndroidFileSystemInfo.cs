/*
 * Wraps one path on an Android device as a file or folder entry whose deletion, metadata reads and
 * saves all go through the FileManager2 owner. Each subclass supplies its own save task. Refresh
 * copies the owner's current metadata onto the base properties inside one BeginEdit/EndEdit pair.
 * Paths use Unix rules throughout.
 */
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.IO;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Saves are not sent right away; they are queued on the owner's transaction and go out on
    /// Commit.
    /// </summary>
    abstract class AndroidFileSystemInfo : BaseDeviceFileSystemInfo, IMobileItemSync, IFileSystemInfo, IFileSystemInfoDeletion
    {
        protected FileManager2 owner;
        protected AndroidDirectoryInfo parent;

        public AndroidFileSystemInfo(FileManager2 owner, AndroidDirectoryInfo parent, string path)
            : base(path)
        {
            this.owner = owner;
            this.parent = parent;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            // The caller gets back the same task object that is queued, so it can track the save
            // before Commit runs it.
            var task = this.GetSaveTask(completed, userState);
            this.owner.AddTaskDelayCommit(task);
            return task;
        }

        public abstract AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState);

        void IFileSystemInfoDeletion.Delete()
        {
            this.owner.Delete(this.FullName);
        }

        #region IFileSystemInfo 成员

        public void Refresh()
        {
            var info = this.owner.GetFileInfo(this.FullName);
            // A null result from the owner leaves every property unchanged and opens no edit.
            if (info != null)
            {
                this.BeginEdit();
                this.Name = info.Name;
                this.Extension = UnixPath.GetExtensionWithoutDot(info.Name);
                this.CreationTime = info.CreationTime;
                this.LastWriteTime = info.LastWriteTime;
                this.FileType = info.IsFolder ? FileSystemType.Folder : FileSystemType.File;
                // ReadOnly is set to true when the phone does not report the file as writable.
                this.IsReadOnly = ((info.FileAttributes & FileAttribute.NormalW) != FileAttribute.NormalW);
                // Only AndroidFileInfo2 entries take a length; other entries keep whatever Length
                // they had.
                AndroidFileInfo2 em = this as AndroidFileInfo2;
                if (em != null)
                {
                    em.Length = info.Length;
                }
                // EndEdit must follow every assignment above, since it closes the edit opened
                // before them.
                this.EndEdit();
            }
        }

        #endregion

        #region IFileSystemInfo 成员

        public IPathService PathUtils
        {
            get { return UnixPathUtilsBase.Instance; }
        }

        #endregion

        public FileManager2 Owner
        {
            get { return this.owner; }
        }

        /// <summary>
        /// With no parent given, builds one from the path's directory name on first access and
        /// caches it.
        /// </summary>
        public AndroidDirectoryInfo Parent
        {
            get
            {
                if (this.parent == null)
                {
                    // The built parent also gets a null parent, so walking upward resolves each
                    // level the same lazy way.
                    this.parent = new AndroidDirectoryInfo(this.owner, null, UnixPath.GetDirectoryName(this.FullName));
                }
                return this.parent;
            }
        }

        #region IFileSystemInfo 成员

        IDirectoryInfo IFileSystemInfo.Parent
        {
            get { return this.Parent; }
        }

        #endregion
    }
}
