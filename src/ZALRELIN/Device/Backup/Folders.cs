/*
 * Folder items that keep their fields in a record and save through an asynchronous task.
 * BaseFolder sets default attributes and category, copies title, category and kind from another
 * folder in Assign, and accepts its changes once a save task reports success. MediaFolder adds a
 * path, derived from the full name and stored with its leading slashes already removed.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    abstract class BaseFolder<T> : DataItem<T>, IMobileAssignable
        where T : BaseFolderRecord, new()
    {
        protected abstract FileManager FileManager { get;}
        public BaseFolder()
        {
            Record.Attributes = MediaAttributes.Modifiable | MediaAttributes.SupportArtwork | MediaAttributes.Available;
            Record.Category = MediaFolderCategory.GeneralRoot;
        }
        public BaseFolder(T record) : base(record) { }

        public BaseFolder(string name, MediaFolderCategory category)
            : this()
        {

            Record.Title = name;
            Record.Category = category;
        }

        /// <summary>
        /// The task is started before it is returned. Its work step is OnSaveWork, which only
        /// returns true here, so unless a subclass overrides it a save goes straight on to
        /// OnSaveCompleted.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed,
            object userState)
        {
            SyncItemAsyncTask task = new SyncItemAsyncTask(OnSaveWork, null,
                OnSaveCompleted, userState,
            completed, this);

            task.Start();
            return task;
        }

        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            return true;
        }


        /// <summary>
        /// AcceptChanges runs only for SyncResult.SuccessCompleted; any other result leaves the
        /// changes unaccepted.
        /// </summary>
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.SuccessCompleted)
            {
                AcceptChanges();
            }
        }
        #region IMobileAssignable members
        /// <summary>
        /// Unlike the file media Assign, this overwrites the title even when the folder already has
        /// one; Attributes are not copied.
        /// </summary>
        public virtual void Assign(object source)
        {
            IBaseFolder mf = source as IBaseFolder;
            if (mf != null)
            {
                Title = mf.Title;
                Category = mf.Category;
                Kind = mf.Kind;
            }


        }
        #endregion

        #region IBaseFolder 成员

        public string Title
        {
            get
            {
                return Record.Title;
            }

            set
            {
                Record.Title = value;
            }
        }

        public MediaFolderCategory Category
        {
            get
            {
                return Record.Category;
            }

            set
            {
                Record.Category = value;
            }
        }

        public MediaFolderKind Kind
        {
            get
            {
                return Record.Kind;
            }

            set
            {
                Record.Kind = value;
            }
        }
        public MediaAttributes Attributes
        {
            get
            {
                return Record.Attributes;
            }
        }
        #endregion
    }

    /// <summary>
    /// Represents a managed folder.
    /// </summary>
    abstract class MediaFolder<T> : BaseFolder<T>
        where T : MediaFolderRecord, new()
    {
        public MediaFolder(T record) : base(record) { }

        public MediaFolder(string fullName,
            MediaFolderCategory category)
            : base(UnixPath.GetFileNameWithoutExtension(fullName), category)
        {
            // Unlike FileMedia, the leading slashes are stripped when the path is stored, so
            // "/Music" is kept as "Music" and Path already has the trimmed form.
            Record.Path = fullName.TrimStart(new char[] { '/' });
        }

        public string Path
        {
            get
            {
                return Record.Path;
            }
        }
    }

}
