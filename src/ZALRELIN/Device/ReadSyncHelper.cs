using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Loading with a kind: a content already read is read again only when the kind asks for it.
    /// </summary>
    public static class IMobileReadSyncHelper
    {
        /// <summary>
        /// Whether the content holds what was read (and is not marked out of date).
        /// </summary>
        public static bool IsLoaded(SyncState state)
        {
            switch (state)
            {
                case SyncState.Loaded:
                case SyncState.Synced:
                case SyncState.Completed:
                case SyncState.Success:
                case SyncState.Ready:
                case SyncState.Valid:
                case SyncState.Saved:
                    return true;
                default:
                    return false;
            }
        }

        public static IAsyncTask Load(this IMobileReadSync sync)
        {
            return Load(sync, SyncLoadKind.Normal, null, null);
        }

        public static IAsyncTask Load(this IMobileReadSync sync, SyncLoadKind loadKind)
        {
            return Load(sync, loadKind, null, null);
        }

        /// <summary>
        /// NoLoad never reads; ReLoad, Force, All, Complete and Sync always read; the other kinds
        /// read only when the content is not loaded yet (or is out of date). When nothing is read
        /// the returned task has completed at once, succeeding when the content is loaded.
        /// </summary>
        public static IAsyncTask Load(this IMobileReadSync sync, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
        {
            bool loaded = IsLoaded(sync.SyncState);
            bool read;
            switch (loadKind)
            {
                case SyncLoadKind.NoLoad:
                    read = false;
                    break;
                case SyncLoadKind.ReLoad:
                case SyncLoadKind.Force:
                case SyncLoadKind.All:
                case SyncLoadKind.Complete:
                case SyncLoadKind.Sync:
                    read = true;
                    break;
                default:
                    read = !loaded;
                    break;
            }
            if (read)
            {
                return sync.Load(completed, userState);
            }
            return new DummyAsyncTask(loaded, completed, userState);
        }
    }

    public static class IStorageSpaceInfosHelper
    {
        /// <summary>
        /// The root of the mounted, writable storage with the most free space (the phone memory,
        /// its card or the external card), or null when none is. A storage without a root (an
        /// iPhone's, whose CanWrite is not to be read) is passed over before its writability is asked.
        /// </summary>
        public static string GetMaxAvailableStorageRootPath(IStorageSpaceInfos infos)
        {
            IStorageSpaceInfo best = null;
            foreach (IStorageSpaceInfo info in new IStorageSpaceInfo[] { infos.Memory, infos.Card, infos.ExternalCard })
            {
                if (info != null && info.MountState == StorageMountState.Mounted
                    && !String.IsNullOrEmpty(info.RootPath) && info.CanWrite
                    && (best == null || info.Available > best.Available))
                {
                    best = info;
                }
            }
            return best == null ? null : best.RootPath;
        }
    }
}
