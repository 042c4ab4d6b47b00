/*
 * Lists that look items up by a linear scan and return the first match or null.
 */
using System;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup
{
    class ObjectKeyDataItemList<T, TI>:DataItemList<T, TI>
                where T : class, TI, IDataItem
        where TI : class, IObjectIdKeyDataItem
    {
        public TI Find(object id)
        {
            foreach (TI item in this)
            {
                // object.Equals compares the boxed type too, so a long id of 5 is not found by
                // Find(5) with an int; pass 5L instead.
                if (object.Equals(item.Id, id))
                {
                    return item;
                }
            }
            return null;
        }
    }

    class ObjectKeyMediaList<T, TI> : ObjectKeyDataItemList<T,TI>
        where T : class, TI, IDataItem
        where TI : class, IObjectIdKeyDataItem, IFileMedia
    {
        /// <summary>
        /// Matches the raw Path, case-insensitively under the current culture; a string argument
        /// picks this overload rather than Find(object).
        /// </summary>
        public TI Find(string path)
        {
            foreach (TI item in this)
            {
                if (string.Equals(item.Path, path, 
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }
    }


}
