using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A device whose content can be read from (or written through) one backup of the device: in
    /// backup mode the content loads wait for the backup, which GetBackupTask runs.
    /// </summary>
    public interface IMobileBackupMode
    {
        void EnterBackupMode();

        /// <summary>
        /// The task that makes the backup (commit) or leaves backup mode without one.
        /// </summary>
        IAsyncTask GetBackupTask(bool commit);
    }

    /// <summary>
    /// Content kept in a database on the device, whose file size is its size.
    /// </summary>
    public interface IMobileResDBSize
    {
        long DBSize { get; }
    }

    /// <summary>
    /// Content that can be read in a chosen way (directly or through a backup).
    /// </summary>
    public interface IMobileWayReadSync : IMobileReadSync
    {
        IAsyncTask Load(SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// Statistics that can be read in a chosen way (directly or through a backup).
    /// </summary>
    public interface IMobileWayStatistics : IMobileStatistics
    {
        IAsyncTask LoadStat(SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// App documents whose kinds of file can be narrowed before they are read.
    /// </summary>
    public interface IAppDocumentCapacitability
    {
        /// <summary>
        /// The file extensions (without dots) read; null for all.
        /// </summary>
        string[] SupportFileExtensions { get; set; }

        /// <summary>
        /// The kinds of media read.
        /// </summary>
        MediaType SupportMediaTypes { get; set; }
    }

    public static class IMobileSyncHelper
    {
        /// <summary>
        /// Saves the content, without handlers.
        /// </summary>
        public static IAsyncTask Save(this IMobileWriteSync sync)
        {
            return sync.Save(null, null);
        }
    }

    public static class IMobileStatisticsHelper
    {
        /// <summary>
        /// Reads the statistics as the kind asks: NoLoad never; ReLoad, Force, All, Complete and
        /// Sync always; the other kinds when none have been read yet.
        /// </summary>
        public static IAsyncTask LoadStat(this IMobileStatistics statistics, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
        {
            IStatItem item = statistics.StatItem;
            bool loaded = item != null && item.Count >= 0 && !item.IsDirtied;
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
                return statistics.LoadStat(completed, userState);
            }
            return new DummyAsyncTask(loaded, completed, userState);
        }
    }

    public static class IStorageSpaceInfosExtensions
    {
        /// <summary>
        /// The storage of the medium: the phone memory, its card or the external card; null for
        /// other media.
        /// </summary>
        public static IStorageSpaceInfo GetStorage(this IStorageSpaceInfos infos, StoreMedium medium)
        {
            switch (medium)
            {
                case StoreMedium.Memory:
                    return infos.Memory;
                case StoreMedium.Card:
                    return infos.Card;
                case StoreMedium.ExternalCard:
                    return infos.ExternalCard;
                default:
                    return null;
            }
        }
    }
}
