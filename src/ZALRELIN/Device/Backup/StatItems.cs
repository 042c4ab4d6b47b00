/*
 * A list of statistic items that is searched linearly by data type, where the first match wins;
 * Find returns null when nothing matches, and Get returns a shared empty item instead.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup
{
    class StatItems : List<IStatItem2>, IStatItems
    {
        public IStatItem2 Find(MobileDataType type)
        {
            foreach (IStatItem2 si in this)
            {
                if (si.Type == type) return si;
            }

            return null;
        }

        public bool Contains(MobileDataType type)
        {
            foreach (IStatItem2 si in this)
            {
                if (si.Type == type) return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike Find, a miss returns the one static emptyStatItem, so callers never get null.
        /// </summary>
        public IStatItem2 Get(MobileDataType type)
        {
            foreach (IStatItem2 si in this)
            {
                if (si.Type == type) return si;
            }

            return emptyStatItem;
        }

        static StatItem emptyStatItem = new StatItem();
    }
}
