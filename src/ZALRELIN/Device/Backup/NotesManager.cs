/*
 * Exposes the device's note folders for loading, clearing and saving, and hands sync state,
 * version, loading and saving to the NoteFolderList it owns. PrepareSave chooses, by purpose,
 * between doing nothing, loading the folders and clearing them. LoadStat fills the statistics item
 * with the number of notes and the total size of their attachments, loading first when the folders
 * are not yet loaded.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    class NotesManager : INotesManager, IMobilePrepareSaveSync, IMobileStatistics
    {
        BackupDevice device;
        NoteFolderList folders;
        internal int maxId;
        private StatItem statItem = new StatItem();
        public NotesManager(BackupDevice device)
        {
            this.device = device;
            folders = new NoteFolderList(this);
        }

        #region IMobileNotesManager members

        /// <summary>
        /// The state is set to Loading before the task is created and started, so a caller checking
        /// SyncState during the load sees Loading.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed,
            object userState)
        {
            folders.SyncState = SyncState.Loading;
            AsyncTask task = folders.GetLoadTask(completed, userState);
            task.Start();
            return task;
        }

        public SyncState SyncState
        {
            get
            {
                return folders.SyncState;
            }
        }

        public int SyncVersion
        {
            get
            {
                return folders.SyncVersion;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Read | MobileSyncSupports.Write;
            }
        }

        /// <summary>
        /// Runs synchronously: the folders are emptied, marked Loaded and given a new version
        /// before a dummy task reports success. Because the state is Loaded, a later PrepareSave
        /// for Saving or Merge does not reload them.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            folders.ListClear();
            folders.SyncState = SyncState.Loaded;
            folders.IncVersion();
            return new DummyAsyncTask(true, callback, userState);
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose,
            SyncCompletedHandler completed,
            object userState)
        {
            // Cursoring and Overwrite need nothing. Saving and Merge need the current folders and
            // load them unless they are already Loaded or Completed. ReSaving and Clear start from
            // an empty list, and any other value throws ArgumentOutOfRangeException.
            switch (purpose)
            {
                case PurposeOfPrepareSave.Cursoring:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);

                case PurposeOfPrepareSave.Saving:
                case PurposeOfPrepareSave.Merge:

                    if (this.SyncState == SyncState.Loaded || this.SyncState == SyncState.Completed)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return Load(completed, userState);
                    }

                case PurposeOfPrepareSave.ReSaving:
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);

                default:
                    throw new ArgumentOutOfRangeException("Purpose");

            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose,
            SyncCompletedHandler completed,
            object userState)
        {
            return null;
        }

        #endregion

        #region INotesManager members

        public BackupDevice Device
        {
            get
            {
                return device;
            }
        }
        INoteFolderList INotesManager.Folders
        {
            get
            {
                return folders;
            }
        }

        public NoteFolderList Folders
        {
            get
            {
                return folders;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Full;
            }
        }


        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler completed,
            object userState)
        {
            return folders.Save(completed, userState);
        }
        #endregion

        #region IMobileStatistics 成员
        public IStatItem StatItem
        {
            get { return statItem; }
        }

        /// <summary>
        /// Unlike the music manager, both Loaded and Completed count as loaded here, so stats taken
        /// after ClearAll read the empty list without loading.
        /// </summary>
        public IAsyncTask LoadStat(SyncCompletedHandler completed,
               object userState)
        {
            if (SyncState == SyncState.Loaded || SyncState == SyncState.Completed)
            {
                return new DummyAsyncTask(true,
                    OnStatLoaded + completed, userState);
            }
            else
            {
                statItem.statState = SyncState.Loading;
                return Load(OnStatLoaded + completed, userState);
            }
        }

        /// <summary>
        /// Count is the number of notes across all folders, and Size adds up only attachment sizes.
        /// For example, two folders holding 3 and 1 notes, with attachments of 100 and 50 bytes,
        /// give Count 4 and Size 150. On failure the old figures are kept.
        /// </summary>
        void OnStatLoaded(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                int notes = 0;
                long size = 0;
                foreach (INoteFolder f in folders)
                {
                    notes += f.Items.Count;
                    foreach (INoteItem n in f.Items)
                    {
                        foreach (INoteAttachment a in n.Attachments)
                        {
                            size += a.Size;
                        }
                    }
                }
                statItem.Count = notes;
                statItem.Size = size;
                statItem.statState = SyncState.Loaded;
                statItem.IsDirtied = false;
            }
            else
            {
                statItem.statState = SyncState.LastLoadingFailed;
            }
        }
        #endregion

    }
}
