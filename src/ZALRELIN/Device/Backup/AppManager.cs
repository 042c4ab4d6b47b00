/*
 * Backup-device side of app management: it owns one AppItemList and answers the prepare-save
 * protocol for it. Depending on the purpose, PrepareSave does nothing, loads the list from the
 * device file when it is not yet in step, or empties it. ClearAll empties the list synchronously
 * and then returns an already-completed task.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    internal class AppManager : IAppManager, IMobilePrepareSaveSync, IMediaCapacitability
    {
        BackupDevice device;
        AppItemList appItemList;
        public AppManager(BackupDevice device)
        {
            this.device = device;
            appItemList = new AppItemList(this);
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            // The list is emptied before the task is created, so it is already empty when the
            // callback runs.
            appItemList.ListClear();
            // The Synchronized state keeps a later Add, Merge or ReadContent PrepareSave from
            // reloading the file over the cleared list; IncVersion records the change.
            appItemList.SyncState = SyncState.Synchronized;
            appItemList.IncVersion();
            return new DummyAsyncTask(true, callback, userState);
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.ScanAll:
                case PurposeOfPrepareSave.Overwrite:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.Add:
                case PurposeOfPrepareSave.Merge:
                // ReadContent also triggers a load, unless the list is already Synchronized or
                // Completed, in which case a finished dummy task is returned.
                case PurposeOfPrepareSave.ReadContent:
                    if (appItemList.SyncState == SyncState.Synchronized || appItemList.SyncState == SyncState.Completed)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return appItemList.Load(completed, userState);
                case PurposeOfPrepareSave.Sync:
                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Returns null, so this manager provides no save-check task.
            return null;
        }

        #region --应用程序管理--

        public BackupDevice Device { get { return device; } }

        public IAppItemList Applications
        {
            get
            {
                return appItemList;
            }
        }

        /// <summary>
        /// Always true for this device.
        /// </summary>
        public bool IsAllowUnMarketInstall { get { return true; } }

        #endregion --应用程序管理--

        #region --扩展方法--

        /// <summary>
        /// "*" sits alongside "ipa" and "apk", so any file extension is offered to the media layer.
        /// </summary>
        private static readonly string[] supportFileExtensions = new string[] { "*", "ipa", "apk" };

        public string[] SupportFileExtensions { get { return supportFileExtensions; } }

        public IEncodeParams EncodeParams { get { return null; } }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Open
                    | MediaCapacitability.Put | MediaCapacitability.Manage;
            }
        }

        #endregion --扩展方法--
    }
}
