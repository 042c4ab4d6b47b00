/*
 * Maps a path to a storage medium by checking which storage area's root path it starts with.
 */
using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Backup
{
	static class Util
	{
        public static StoreMedium GetStoreMedium(IStorageSpaceInfos storageInfos, string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // The prefixes are tested in the order Card, ExternalCard, Memory, and the first
                // match wins. A path that matches none, or is null or empty, gives Undefined.
                if (path.StartsWith(storageInfos.Card.RootPath)) return StoreMedium.Card;
                else if (path.StartsWith(storageInfos.ExternalCard.RootPath)) return StoreMedium.ExternalCard;
                else if (path.StartsWith(storageInfos.Memory.RootPath)) return StoreMedium.Memory;
                else return StoreMedium.Undefined;
            }
            else
            {
                return StoreMedium.Undefined;
            }
        }
	}
}
