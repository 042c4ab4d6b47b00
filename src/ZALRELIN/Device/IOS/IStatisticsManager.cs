/*
 * LoadCount takes a completion callback and returns an IAsyncTask; StatItem is aliased from
 * ZALRELIN.Device.Backup.
 */
using StatItem = ZALRELIN.Device.Backup.StatItem;

namespace ZALRELIN.Device.IOS
{
    interface IStatisticsManager
    {
        IAsyncTask LoadCount(SyncCompletedHandler callback);
        StatItem StatItem { get; }
    }
}
