/*
 * Lists of data items searched one by one, either by object id with Object.Equals so boxed values
 * compare by value, or, for media, by path ignoring case under the current culture; each search
 * returns the first match, or null when none matches.
 */
using System;

namespace ZALRELIN.Device.Android
{
    internal class ObjectKeyDataItemList<T, TI> : DataItemList<T, TI>
        where T : class, TI, IDataItem
        where TI : class, IObjectIdKeyDataItem
    {
        public TI Find(object id)
        {
            foreach (TI item in this)
            {
                if (Object.Equals(item.Id, id)) {
                    return item;
                }
            }
            return null;
        }

    }

    internal class ObjectKeyMediaList<T, TI> : ObjectKeyDataItemList<T, TI>
       where T : class, TI, IDataItem
       where TI : class, IObjectIdKeyDataItem, IFileMedia
    {
        public TI Find(String path)
        {
            foreach (TI item in this)
            {
                if (string.Equals(item.Path, path, StringComparison.CurrentCultureIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }
    }

}
