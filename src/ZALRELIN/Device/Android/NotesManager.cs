/*
 * Manages the notes of one Android device through a NoteFolderList, whose sync state and version
 * this class reports as its own. Load marks the list as loading and starts the list's load task;
 * ClearAll empties it locally and bumps the version; Save delegates to the list. PrepareSave
 * reloads or clears depending on the purpose. LoadStat reuses loaded folders or loads first, and
 * OnStatLoaded then totals notes and attachment bytes into a StatItem.
 */
using System;

using ZALRELIN.Device.Transfer;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android
{
    internal class NotesManager : INotesManager, IMobileSync, IMobileStatistics
    {
        private AndroidDevice device;
        
        private NoteFolderList folders;
        internal int maxId ;

        StatItem statItem = new StatItem();

        public NotesManager(AndroidDevice device)
        {
            this.device = device;
            folders = new NoteFolderList(this);
        }

        /// <summary>
        /// With the state Unknown and the list empty, the next LoadStat goes through Load instead
        /// of reusing old folders.
        /// </summary>
        internal void Reset()
        {
            this.folders.SyncState = SyncState.Unknown;
            this.folders.ListClear();
        }

        internal void MarkDirty()
        {
            this.folders.SyncState = SyncState.Dirty;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // The state is set before the task starts, so it already reads Loading when Load
            // returns.
            this.folders.SyncState = SyncState.Loading;
            AsyncTask task = this.folders.GetLoadTask(completed, userState);
            task.Start();
            return task;
        }

        public SyncState SyncState
        {
            get { return folders.SyncState; }
        }

        public int SyncVersion
        {
            get { return folders.SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read | MobileSyncSupports.WriteAll ; }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            this.folders.ListClear();
            this.folders.SyncState = SyncState.Completed;
            // Clearing is local only: the list is emptied, marked Completed and its version
            // raised, and a task carrying a true result is returned.
            this.folders.IncVersion();
            return new DummyAsyncTask(true, callback, userState);
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Comparing, copying to another device, overwriting and merging need the current
            // notes, so they reload; saving to this device or clearing start from an empty list;
            // any other value throws.
            switch (purpose)
            {
                case PurposeOfPrepareSave.Compare:
                case PurposeOfPrepareSave.ToOtherDevice:
                case PurposeOfPrepareSave.Overwrite:
                case PurposeOfPrepareSave.Merge:
                    return this.Load(completed, userState);
                case PurposeOfPrepareSave.ToSelfDevice:
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public AndroidDevice Device
        {
            get { return device; }
        }
        INoteFolderList INotesManager.Folders
        {
            get { return this.folders; }
        }

        public NoteFolderList Folders
        {
            get { return this.folders; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.ByPath; }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            IAsyncTask task = this.folders.Save(completed, userState);
            return task;
        }


        public IStatItem StatItem
        {
            get { return statItem; }
        }

        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            // Already loaded folders are not reloaded; in both branches OnStatLoaded is combined
            // ahead of the caller's handler, so the statistics are set before completed runs.
            if (this.SyncState == SyncState.Completed)
            {
                return new DummyAsyncTask(true, new SyncCompletedHandler(this.OnStatLoaded) + completed, userState);
            }
            else
            {
                this.statItem.SyncState = SyncState.Loading;
                return Load(new SyncCompletedHandler(this.OnStatLoaded) + completed, userState);
            }
        }

        void OnStatLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                int count = 0;
                long size = 0;

                // Count totals notes, not folders, and Size sums only attachment sizes, e.g. two
                // folders with 3 and 2 notes whose attachments are 100 and 50 bytes give Count 5
                // and Size 150.
                foreach (NoteFolder folder in this.folders)
                {
                    count += folder.Items.Count;

                    foreach (NoteItem item in folder.Items)
                    {
                        foreach (NoteAttachment attachment in item.Attachments)
                        {
                            size += attachment.Size;
                        }
                    }
                }
                this.statItem.Count = count;
                this.statItem.Size = size;
                this.statItem.SyncState = SyncState.Completed;
            }
            else
            {
                this.statItem.SyncState = SyncState.Error;
            }
        }
    }


}
