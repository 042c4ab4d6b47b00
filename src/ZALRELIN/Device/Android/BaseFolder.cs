/*
 * Folder items whose properties live on a serialized record: BaseFolder reads and writes title,
 * category and kind straight through Record, and MediaFolder adds a device path. Save starts a
 * SyncItemAsyncTask that runs the overridable OnSaveWork and then OnSaveCompleted. OnSaveCompleted
 * calls AcceptChanges only when the result is Succeed. Assign copies folder fields from any
 * IBaseFolder source.
 */
using System;

using ZALRELIN.Device.Transfer;
using ZALRELIN.Common;
using ZALRELIN.Common.Utility;

namespace ZALRELIN.Device.Android
{
    internal abstract class BaseFolder<T> : DataItem<T>, IMobileAssignable
        where T : Android.Serialization.BaseFolderRecord, new()
    {
        protected abstract FileManager FileManager
        {
            get;
        }

        public BaseFolder() 
            : base()
        {
            // A new folder defaults to a normal folder that can be renamed, moved and explored,
            // with read-only properties; the record constructor skips this and keeps whatever the
            // record holds.
            Record.Attributes =
                MediaAttributes.Renamable |
                MediaAttributes.Moveable |
                MediaAttributes.Explorable |
                MediaAttributes.ReadOnlyProperty;
            Record.Category = MediaFolderCategory.NormalFolder;

        }

        public BaseFolder(T record)
            : base(record)
        {
        }

        public BaseFolder(string name, MediaFolderCategory category) 
            : this()
        {
            Record.Title = name;
            Record.Category = category;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            SyncItemAsyncTask task = new SyncItemAsyncTask(this.OnSaveWork, null, this.OnSaveCompleted, userState, completed, this);
            task.Start();
            return task;
        }

        /// <summary>
        /// The base work step does nothing and reports true; subclasses override it to do their own
        /// work before completion.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            return true;
        }

        /// <summary>
        /// Changes are accepted only on Succeed, so any other result leaves the item's pending
        /// changes in place.
        /// </summary>
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeed)
            {
                AcceptChanges();
            }
        }

        public virtual void Assign(object source)
        {
            IBaseFolder folder = source as IBaseFolder;
            if (folder != null)
            {
                Title = folder.Title;
                Category = folder.Category;
                Kind = folder.Kind;
            }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public MediaFolderCategory Category
        {
            get { return Record.Category; }
            set { Record.Category = value; }
        }

        public MediaFolderKind Kind
        {
            get { return Record.Kind; }
            set { Record.Kind = value; }
        }

        public MediaAttributes Attributes
        {
            get { return Record.Attributes; }
        }

    }

    internal abstract class MediaFolder<T>: BaseFolder<T>
        where T : Android.Serialization.MediaFolderRecord, new()
    {
        public MediaFolder(T record)
            : base(record)
        {
        }

        /// <summary>
        /// The title comes from UnixPath.GetFileNameWithoutExtension of the full name, while the
        /// stored path has every leading slash removed, so "/sdcard/Music" is kept as
        /// "sdcard/Music".
        /// </summary>
        public MediaFolder(string fullName, MediaFolderCategory category)
            : base(UnixPath.GetFileNameWithoutExtension(fullName), category)
        {
            Record.Path = fullName.TrimStart('/');
        }

        public string Path
        {
            get { return Record.Path; }
        }

    }

}
